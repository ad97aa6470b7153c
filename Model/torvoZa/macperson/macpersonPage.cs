/*
 * Has the same paging shape as attendancePage, but stepObj1 holds a person/findByPage task instead
 * of a records task.
 */
namespace Model.torvoZa.macperson
{
    /// <summary>Paging state of a device person-list download.</summary>
    public class macpersonPage
    {
        public int comid { get; set; }
        public string key { get; set; }
        public int index { get; set; }
        public int totalPage { get; set; }
        public int length { get; set; }
        public taskInfo_personfindByPage stepObj1 { get; set; }
    }
}
