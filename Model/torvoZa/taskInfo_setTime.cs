namespace Model.torvoZa
{
    /// <summary>setTime task (timestamp in UTC ms).</summary>
    public class taskInfo_setTime : taskInfoBase
    {
        public taskInfo_setTime(string taskNo, string interfaceName, bool result) : base(taskNo, interfaceName, result) { }
        public string timestamp { get; set; }
    }
}
