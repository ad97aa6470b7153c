/*
 * Holds one log entry with its category, user, client, level, date, message and type, plus a
 * nested enum of three category values.
 */
using System;

namespace Model
{
    /// <summary>SysLog entry.</summary>
    public class AccessLog
    {
        /// <summary>Log categories.</summary>
        public enum AllLogType
        {
            /// <summary>
            /// Enum ToString() gives these names exactly as written, including the lowercase
            /// "heartbeat".
            /// </summary>
            Err,
            Mitenix,
            heartbeat
        }

        public string Category { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string ClientIP { get; set; }
        public string ClientName { get; set; }
        public string Level { get; set; }
        public DateTime LogDate { get; set; }
        public string Message { get; set; }
        public string LogType { get; set; }
    }
}
