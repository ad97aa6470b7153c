/*
 * Holds one alarm record: its identifier, machine, department, time, type and two picture strings.
 */
using System;

namespace Model.BRINEZA
{
    /// <summary>AIAlarm: an AI camera alarm.</summary>
    public class AIAlarm
    {
        /// <summary>
        /// A string identifier, not a number.
        /// </summary>
        public string DataID { get; set; }
        public int MachineID { get; set; }
        public int DeptID { get; set; }
        public DateTime CheckTime { get; set; }
        public string AlarmType { get; set; }
        public string AlarmPicture1 { get; set; }
        public string AlarmPicture2 { get; set; }
    }
}
