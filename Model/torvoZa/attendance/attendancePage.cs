/*
 * Tracks a paged record download. comid and key identify it, index, totalPage and length track
 * progress, and stepObj1 holds the task being sent.
 */
namespace Model.torvoZa.attendance
{
    /// <summary>Paging state of a recognition-record download.</summary>
    public class attendancePage
    {
        public int comid { get; set; }
        public string key { get; set; }
        public int index { get; set; }
        public int totalPage { get; set; }
        public int length { get; set; }
        public taskInfo_attendancefindByPage stepObj1 { get; set; }
    }
}
