namespace Model.MegVii.SubscribePush_Down
{
    /// <summary>Paging state of a pass-record download (cached per sn and comid).</summary>
    public class DownJLTask
    {
        public int limit { get; set; }
        public int offset { get; set; }
        public int total { get; set; }
        public string JsonFormat { get; set; }
    }
}
