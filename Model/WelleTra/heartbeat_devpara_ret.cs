/*
 * Builds the parameters reply for a face-pay terminal. It holds the envelope fields, a model
 * value, WeChat and Alipay settings blocks, typed device settings, meal periods and enabled person
 * groups. devPara's shorter constructors chain to the full one and fill unused values with false,
 * 0 and 0m. timePara and empType are built through constructors that take every field.
 */
using System.Collections.Generic;

namespace Model.WelleTra
{
    /// <summary>Parameters reply (api "parameters") for a face-pay terminal.</summary>
    public class heartbeat_devpara_ret
    {
        public string time { get; set; }
        public string api { get; set; }
        public int interval { get; set; }
        /// <summary>
        /// model is an int on top of the usual envelope fields.
        /// </summary>
        public int model { get; set; }
        public string noncestr { get; set; }
        public string sign { get; set; }
        public string transaction_id { get; set; }
        /// <summary>
        /// The weixinPara and zfbPara fields mirror the ParaNames keys without the Cy_ prefix, and
        /// each block adds a param_id.
        /// </summary>
        public weixinPara weixin { get; set; }
        public zfbPara zfb { get; set; }
        /// <summary>
        /// All three lists stay null until assigned.
        /// </summary>
        public List<devPara> dev_set { get; set; }
        public List<timePara> time_period { get; set; }
        public List<empType> emp_type { get; set; }
    }

    public class weixinPara
    {
        public string wx_stop { get; set; }
        public string wx_mode { get; set; }
        public string wx_key { get; set; }
        public string wx_appid { get; set; }
        public string wx_mch_id { get; set; }
        public string wx_sub_mch_id { get; set; }
        public string param_id { get; set; }
    }

    public class zfbPara
    {
        public string zfb_stop { get; set; }
        public string zfb_mode { get; set; }
        public string zfb_app_id { get; set; }
        public string zfb_rsa_private_key { get; set; }
        public string zfb_sys_service_provider_id { get; set; }
        public string param_id { get; set; }
    }

    /// <summary>One device setting; type 1 string, 2 bool, 3 int, 4 decimal.</summary>
    public class devPara
    {
        /// <summary>
        /// This overload fixes type to 1 and zeroes the other values. For example, devPara("x",
        /// "abc", "p") gives type 1, str_value "abc", bool_value false, int_value 0, dec_value 0.
        /// </summary>
        public devPara(string name, string str_value, string param_id) : this(1, name, str_value, false, 0, 0, param_id) { }
        /// <summary>
        /// Here int_value and dec_value become 0. This suits type 2, and callers still pass a
        /// str_value.
        /// </summary>
        public devPara(int type, string name, string str_value, bool bool_value, string param_id) : this(type, name, str_value, bool_value, 0, 0, param_id) { }
        /// <summary>
        /// Here dec_value becomes 0. This suits type 3.
        /// </summary>
        public devPara(int type, string name, string str_value, bool bool_value, int int_value, string param_id) : this(type, name, str_value, bool_value, int_value, 0, param_id) { }
        /// <summary>
        /// Every other overload ends here. It stores each argument as given, with no check that
        /// type is between 1 and 4.
        /// </summary>
        public devPara(int type, string name, string str_value, bool bool_value, int int_value, decimal dec_value, string param_id)
        {
            this.type = type; this.name = name; this.str_value = str_value; this.bool_value = bool_value;
            this.int_value = int_value; this.dec_value = dec_value; this.param_id = param_id;
        }
        /// <summary>
        /// type says which value field counts. All of them are still present on the object.
        /// </summary>
        public int type { get; set; }
        public string name { get; set; }
        public string str_value { get; set; }
        public bool bool_value { get; set; }
        public int int_value { get; set; }
        public decimal dec_value { get; set; }
        public string param_id { get; set; }
    }

    /// <summary>One meal period; money in fen, groups a bitmask of person groups.</summary>
    public class timePara
    {
        /// <summary>
        /// money is in fen, so 12.50 is passed as 1250. groups is a bitmask: for example, 5 (binary
        /// 101) sets the first and third bits.
        /// </summary>
        public timePara(string id, string begin_time, string end_time, string flag, int groups, int limit_times, int money, int consume_type)
        {
            this.id = id; this.begin_time = begin_time; this.end_time = end_time; this.flag = flag;
            this.groups = groups; this.limit_times = limit_times; this.money = money; this.consume_type = consume_type;
        }
        public string id { get; set; }
        public string begin_time { get; set; }
        public string end_time { get; set; }
        /// <summary>
        /// flag is a string, unlike the int fields around it.
        /// </summary>
        public string flag { get; set; }
        public int groups { get; set; }
        public int limit_times { get; set; }
        public int money { get; set; }
        public int consume_type { get; set; }
    }

    /// <summary>One person group enabled on the terminal.</summary>
    public class empType
    {
        /// <summary>
        /// Both values are ints, and the constructor is the only way to build one.
        /// </summary>
        public empType(int group, int discount)
        {
            this.group = group; this.discount = discount;
        }
        public int group { get; set; }
        public int discount { get; set; }
    }
}
