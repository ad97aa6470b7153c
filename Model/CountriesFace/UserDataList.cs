using System;

namespace Model.CountriesFace
{
    /// <summary>A pending user command or device execution result held in memory.</summary>
    public class UserDataList
    {
        public string TaskID { get; set; }
        public int State { get; set; }
        public string JsonText { get; set; }
        public string DeviceNumbe { get; set; }
        public int CmdType { get; set; }
        public DateTime AddTime { get; set; }
        public string Account { get; set; }
    }
}
