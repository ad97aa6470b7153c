/*
 * Defines a VIP/whitelist request: a service name, a park ID, a signature and nested card, car,
 * owner, location and validity fields.
 */
namespace Model.ElveDorAst.white_vip
{
    /// <summary>AI platform VIP/whitelist request; sign covers the serialized data.</summary>
    public class Root
    {
        public string service_name { get; set; }
        public string park_id { get; set; }
        public Data data { get; set; }
        public string sign { get; set; }
    }

    public class Data
    {
        public int operate_type { get; set; }
        public string card_id { get; set; }
        public string car_number { get; set; }
        public string user_name { get; set; }
        public string mobile { get; set; }
        public string car_location { get; set; }
        public int end_type { get; set; }
        /// <summary>
        /// Both times are long, the same type DateTimeUtil.DateTimeToTimeStamp returns.
        /// Util.GetTimeStamp returns a string and would need parsing first.
        /// </summary>
        public long e_time { get; set; }
        public long b_time { get; set; }
        public string auth_pass_id { get; set; }
    }
}
