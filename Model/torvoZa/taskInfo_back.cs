namespace Model.torvoZa
{
    /// <summary>Task with no parameters (restartDevice, device/information).</summary>
    public class taskInfo_back : taskInfoBase
    {
        public taskInfo_back(string taskNo, string interfaceName, bool result) : base(taskNo, interfaceName, result) { }
    }
}
