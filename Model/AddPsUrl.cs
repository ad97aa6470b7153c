namespace Model
{
    /// <summary>Poll/WS address pushed to a terminal (command 600).</summary>
    public class AddPsUrl
    {
        public string comid { get; set; }
        public string comtype { get; set; }
        public string url { get; set; }
        public string wsurl { get; set; }
    }
}
