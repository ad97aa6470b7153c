/*
 * Holds one command record with type, JSON text, device, time, task ID and issuing account.
 */
using System;

namespace Model.CountriesFace
{
    /// <summary>UserRecord: a queued user command.</summary>
    public class UserRecord
    {
        /// <summary>
        /// Nullable, so NULL columns stay null.
        /// </summary>
        public int? CmdType { get; set; }
        public string JsonText { get; set; }
        public string DeviceNumber { get; set; }
        public DateTime? AddTime { get; set; }
        public string TaskID { get; set; }
        public string Account { get; set; }
    }
}
