namespace Model.WelleTra.DevBack
{
    /// <summary>Terminal acknowledgement; transaction_id echoes the command ids ("12,13").</summary>
    public class DevCallBack
    {
        public string transaction_id { get; set; }
    }
}
