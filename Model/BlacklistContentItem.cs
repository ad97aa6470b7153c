using System;

namespace Model
{
    /// <summary>Blacklist face hit reported by a terminal.</summary>
    public class BlacklistContentItem
    {
        public string sn { get; set; }
        public DateTime recog_time { get; set; }
        public string photo { get; set; }
    }
}
