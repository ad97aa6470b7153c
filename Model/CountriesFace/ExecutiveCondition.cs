/*
 * Records which account issued a command of a given type to a device, under which task ID and
 * when.
 */
using System;

namespace Model.CountriesFace
{
    /// <summary>ExecutiveCondition: a logged user command.</summary>
    public class ExecutiveCondition
    {
        public int? ComType { get; set; }
        public string DeviceNumber { get; set; }
        public DateTime? AddTime { get; set; }
        public string TaskID { get; set; }
        public string Account { get; set; }
    }
}
