namespace Model.ElveDor
{
    /// <summary>Mitenix gate request (operateType "1" open, "2" close).</summary>
    public class gateControl
    {
        public string parkingId { get; set; }
        public string laneId { get; set; }
        public string operateType { get; set; }
        public string token { get; set; }
    }
}
