/*
 * Reply to a heartbeat that carries no command. It holds the usual envelope fields (time, api,
 * interval, noncestr, sign, transaction_id), a result code and message, and a records list.
 */
using System.Collections.Generic;

namespace Model.WelleTra
{
    /// <summary>Heartbeat reply with no command.</summary>
    public class heartbeat_EmptyBack
    {
        public List<string> records { get; set; }
        public string time { get; set; }
        public string api { get; set; }
        public int interval { get; set; }
        public string noncestr { get; set; }
        public string result_code { get; set; }
        public string result_msg { get; set; }
        public string sign { get; set; }
        public string transaction_id { get; set; }
    }
}
