/*
 * Reset task adding one delete flag. The constructor only forwards the three base values.
 */
namespace Model.torvoZa
{
    /// <summary>device/reset task.</summary>
    public class taskInfo_deleteAllData : taskInfoBase
    {
        public taskInfo_deleteAllData(string taskNo, string interfaceName, bool result) : base(taskNo, interfaceName, result) { }
        public bool delete { get; set; }
    }
}
