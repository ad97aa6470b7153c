/*
 * Reply that sends persons to a terminal. It holds the shared envelope fields plus a whitelist
 * with one Whitelist entry per person. DevCallBack_Addperson reuses Whitelist for the terminal's
 * answer, with result_code set per person.
 */
using System.Collections.Generic;

namespace Model.WelleTra
{
    /// <summary>Person enrolment reply (api "addperson").</summary>
    public class heartbeat_addperson_ret
    {
        public string time { get; set; }
        public string api { get; set; }
        public int interval { get; set; }
        public string noncestr { get; set; }
        public string sign { get; set; }
        public string transaction_id { get; set; }
        /// <summary>
        /// The list stays null until assigned.
        /// </summary>
        public List<Whitelist> whitelist { get; set; }
    }

    /// <summary>One person sent to a terminal; result_code comes back in the terminal's reply.</summary>
    public class Whitelist
    {
        /// <summary>
        /// Every Whitelist field except result_code is a string, including ids, dates and state.
        /// Their formatting is left to whoever fills them.
        /// </summary>
        public string rec_id { get; set; }
        public string emp_id { get; set; }
        public string account_id { get; set; }
        public string emp_fname { get; set; }
        public string depart_name { get; set; }
        public string job_name { get; set; }
        public string tel { get; set; }
        public string sex { get; set; }
        public string birth_date { get; set; }
        public string valid_date { get; set; }
        public string level_id { get; set; }
        public string card_sn { get; set; }
        public string door_right { get; set; }
        public string groups { get; set; }
        public string access_pwd { get; set; }
        public string state { get; set; }
        public string twins { get; set; }
        public string url { get; set; }
        public string retain_photo { get; set; }
        /// <summary>
        /// result_code is the only int field. It is 0 unless set, so an entry built for sending
        /// carries 0 here.
        /// </summary>
        public int result_code { get; set; }
    }
}
