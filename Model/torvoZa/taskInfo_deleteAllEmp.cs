/*
 * Deletion task with personId and id strings. The constructor sets only the base fields, so both
 * start null.
 */
namespace Model.torvoZa
{
    /// <summary>person/delete task ("-1" = all).</summary>
    public class taskInfo_deleteAllEmp : taskInfoBase
    {
        public taskInfo_deleteAllEmp(string taskNo, string interfaceName, bool result) : base(taskNo, interfaceName, result) { }
        public string personId { get; set; }
        public string id { get; set; }
    }
}
