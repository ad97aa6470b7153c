namespace Model.WelleTra
{
    /// <summary>Heartbeat sent by a face-pay terminal.</summary>
    public class heartbeat
    {
        public string transaction_id { get; set; }
    }
}
