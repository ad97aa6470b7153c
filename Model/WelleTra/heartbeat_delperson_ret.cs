/*
 * Reply that removes persons from a terminal. It holds the shared envelope fields plus a whitelist
 * of Whitelist_Delete entries. Each entry carries only rec_id, emp_id, account_id and state.
 */
using System.Collections.Generic;

namespace Model.WelleTra
{
    /// <summary>Person deletion reply (api "delperson").</summary>
    public class heartbeat_delperson_ret
    {
        public string time { get; set; }
        public string api { get; set; }
        public int interval { get; set; }
        public string noncestr { get; set; }
        public string sign { get; set; }
        public string transaction_id { get; set; }
        public List<Whitelist_Delete> whitelist { get; set; }
    }

    public class Whitelist_Delete
    {
        /// <summary>
        /// This is the only constructor, so there is no parameterless one. Every entry is created
        /// with all four values given in this order.
        /// </summary>
        public Whitelist_Delete(string rec_id, string emp_id, string account_id, string state)
        {
            this.rec_id = rec_id; this.emp_id = emp_id; this.account_id = account_id; this.state = state;
        }
        public string rec_id { get; set; }
        public string emp_id { get; set; }
        public string account_id { get; set; }
        public string state { get; set; }
    }
}
