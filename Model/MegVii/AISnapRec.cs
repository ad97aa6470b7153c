/*
 * Holds one temperature snapshot row with its photo name and path, the person, device and area it
 * belongs to, and two timestamps. It is a plain data holder with no logic.
 */
using System;
namespace Model.MegVii
{
    /// <summary>AI snapshot / temperature record (table AISnapRec).</summary>
    public class AISnapRec
    {
        /// <summary>
        /// The reading is a decimal, so a value like 36.5 is kept exactly instead of being rounded
        /// in binary.
        /// </summary>
        public decimal temperature { get; set; }
        public string photoname { get; set; }
        public string photopath { get; set; }
        public string SourceTable { get; set; }
        public int EmpId { get; set; }
        public string Name { get; set; }
        public DateTime CheckTime { get; set; }
        public int ValidStatus { get; set; }
        public string Shenfenzheng { get; set; }
        public int MachineID { get; set; }
        public int AreaID { get; set; }
        public DateTime addtime { get; set; }
    }
}
