/*
 * Holds one device result with command type, JSON text, device number, time, task ID and state.
 */
using System;

namespace Model.CountriesFace
{
    /// <summary>DevicRecord: a device execution result.</summary>
    public class DevicRecord
    {
        /// <summary>
        /// Nullable, so a NULL column maps to null instead of 0.
        /// </summary>
        public int? ComType { get; set; }
        public string JsonText { get; set; }
        public string DeviceNumber { get; set; }
        public DateTime? AddTime { get; set; }
        public string TaskID { get; set; }
        public int? State { get; set; }
    }
}
