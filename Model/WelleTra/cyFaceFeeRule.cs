/*
 * Holds one face-payment fee rule as a flat row. It covers admin credentials, consume type and
 * fixed amount, group selection, switches per payment method, timeouts, recognition settings, four
 * numbered meal-slot sets and soft-delete fields. The fields use the four kinds a devPara can
 * carry: string, bool, int and decimal.
 */
using System;

namespace Model.WelleTra
{
    /// <summary>Face-payment terminal fee rule (cyFaceFeeRule).</summary>
    public class cyFaceFeeRule
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string title { get; set; }
        public string admin_pwd { get; set; }
        public string admin_id { get; set; }
        public string admin_card { get; set; }
        public int consume_type { get; set; }
        public decimal fix_money { get; set; }
        /// <summary>
        /// groups and groupNameS are two separate strings, and nothing here keeps them consistent.
        /// </summary>
        public string groups { get; set; }
        public string groupNameS { get; set; }
        public decimal per_maxconsume { get; set; }
        /// <summary>
        /// Some switches, such as disp_holding and enable_consume_password, are ints, while the
        /// payment switches below are bools. A value must be converted to match the kind it is sent
        /// as.
        /// </summary>
        public int disp_holding { get; set; }
        public int same_card { get; set; }
        public int repeat_face_time { get; set; }
        public int free_card { get; set; }
        public int qrcode_passtime { get; set; }
        /// <summary>
        /// One bool per payment or mode switch. Each can be set on its own.
        /// </summary>
        public bool off_line_consum_enable { get; set; }
        public bool face_pay_enable { get; set; }
        public bool cloud_card_enable { get; set; }
        public bool card_enable { get; set; }
        public bool wx_enable { get; set; }
        public bool zfb_enable { get; set; }
        public int enable_consume_password { get; set; }
        /// <summary>
        /// restart_type is a bool paired with restart_time, which is a string.
        /// </summary>
        public bool restart_type { get; set; }
        public string restart_time { get; set; }
        public int realtime_to_offline_out_time { get; set; }
        public int consume_communication_out_time { get; set; }
        /// <summary>
        /// cosine_default is the only decimal among the recognition settings.
        /// </summary>
        public decimal cosine_default { get; set; }
        public bool live_test { get; set; }
        public int sys_dormancy_time { get; set; }
        public int depth_perception { get; set; }
        public decimal device_total_offline_consumemoney { get; set; }
        public bool qrcode_switch { get; set; }
        public bool pot_test { get; set; }
        public bool qr_code_pass { get; set; }
        /// <summary>
        /// Slot N (1 to 4) has a CCLimitN count, a CCDEN amount and a CCXFTyeN type. These mirror
        /// cyCardClass's numbered slots.
        /// </summary>
        public int CCLimit1 { get; set; }
        public int CCLimit2 { get; set; }
        public int CCLimit3 { get; set; }
        public int CCLimit4 { get; set; }
        public decimal CCDE1 { get; set; }
        public decimal CCDE2 { get; set; }
        public decimal CCDE3 { get; set; }
        public decimal CCDE4 { get; set; }
        public int CCXFTye1 { get; set; }
        public int CCXFTye2 { get; set; }
        public int CCXFTye3 { get; set; }
        public int CCXFTye4 { get; set; }
        /// <summary>
        /// Modifytime is non-nullable and reads DateTime.MinValue until it is set.
        /// </summary>
        public DateTime Modifytime { get; set; }
        /// <summary>
        /// Deleted is the soft-delete marker. DeleteDate always holds some date, even when Deleted
        /// is false, because it cannot be null.
        /// </summary>
        public bool Deleted { get; set; }
        public DateTime DeleteDate { get; set; }
    }
}
