/*
 * Holds one verification event: the stored and live photos, comparison and open results, device,
 * person, direction, temperature, blacklist flag, and area and health-check fields.
 */
using System;

namespace Model
{
    /// <summary>MachineYzList: one verification event at a terminal.</summary>
    public class MachineYzList
    {
        public string EmpPhoto { get; set; }
        public string EmpPhotoNow { get; set; }
        public int JKM { get; set; }
        public int CompareResult { get; set; }
        /// <summary>
        /// The open decision is a bool, separate from the int comparison result, so the two can
        /// disagree.
        /// </summary>
        public bool AllowOpen { get; set; }
        public int DeptID { get; set; }
        public int MachineID { get; set; }
        public string machine_sn { get; set; }
        public DateTime CheckTime { get; set; }
        public string Name { get; set; }
        public string Shenfenzheng { get; set; }
        public int inout { get; set; }
        public int InSchool { get; set; }
        public int YzType { get; set; }
        public decimal temperature { get; set; }
        public bool IsBlack { get; set; }
        public int EmpID { get; set; }
        public string region { get; set; }
        public string szAreaCode { get; set; }
        public string szVersion { get; set; }
        public string nucleicAcidTest { get; set; }
        public string nucleicAcidOrgan { get; set; }
        /// <summary>
        /// The only nullable time; NULL or unset stays null, while CheckTime defaults to
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? nucleicAcidTime { get; set; }
        public string vaccineStatus { get; set; }
        public string guoKangCodeAddr { get; set; }
        /// <summary>
        /// This date is a string, unlike nucleicAcidTime, so its format is not checked.
        /// </summary>
        public string guoKangCodeDate { get; set; }
    }
}
