/*
 * Door-open task with an int type and a content string. Its constructor forwards only the base
 * values.
 */
namespace Model.torvoZa
{
    /// <summary>device/openDoorControl task.</summary>
    public class taskInfo_opendoor : taskInfoBase
    {
        public taskInfo_opendoor(string taskNo, string interfaceName, bool result) : base(taskNo, interfaceName, result) { }
        public int type { get; set; }
        public string content { get; set; }
    }
}
