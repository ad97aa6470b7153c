/*
 * Task asking a terminal for records: a person id, page length and index, start and end times, and
 * int model and order values.
 */
namespace Model.torvoZa.attendance
{
    /// <summary>newFindRecords task.</summary>
    public class taskInfo_attendancefindByPage : taskInfoBase
    {
        /// <summary>
        /// The constructor only forwards the three base values, so the paging and time fields are
        /// set afterwards.
        /// </summary>
        public taskInfo_attendancefindByPage(string taskNo, string interfaceName, bool result) : base(taskNo, interfaceName, result) { }
        public string personId { get; set; }
        public int length { get; set; }
        public int index { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        public int model { get; set; }
        public int order { get; set; }
    }
}
