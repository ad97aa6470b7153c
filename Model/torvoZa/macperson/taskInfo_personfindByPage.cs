/*
 * Task for paging through a device's persons: a personId plus page length and index. The
 * constructor sets only the base fields.
 */
namespace Model.torvoZa.macperson
{
    /// <summary>person/findByPage task.</summary>
    public class taskInfo_personfindByPage : taskInfoBase
    {
        public taskInfo_personfindByPage(string taskNo, string interfaceName, bool result) : base(taskNo, interfaceName, result) { }
        public string personId { get; set; }
        public int length { get; set; }
        public int index { get; set; }
    }
}
