/*
 * Upgrade reply: the shared heartbeat envelope plus a url.
 */
namespace Model.WelleTra
{
    /// <summary>Firmware upgrade reply.</summary>
    public class heartbeat_upgrade_ret
    {
        public string time { get; set; }
        public string api { get; set; }
        public int interval { get; set; }
        public string noncestr { get; set; }
        public string sign { get; set; }
        public string transaction_id { get; set; }
        public string url { get; set; }
        /// <summary>
        /// result_code is a string here, while Whitelist.result_code is an int.
        /// </summary>
        public string result_code { get; set; }
        public string result_msg { get; set; }
    }
}
