/*
 * Holds one record as settable properties with no logic or validation: an integer ID, several
 * strings, two integers and the time it was added.
 */
using System;

namespace Model.yfCallback
{
    /// <summary>MachineEmpJKM: a stored health-code query result.</summary>
    public class MachineEmpJKM
    {
        public int ID { get; set; }
        public string Shenfenzheng { get; set; }
        public string JKCode { get; set; }
        public int EveryDay { get; set; }
        public string PostJB { get; set; }
        public string Response { get; set; }
        public int SourceType { get; set; }
        public DateTime AddTime { get; set; }
    }
}
