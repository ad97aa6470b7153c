namespace Model.Yzt
{
    /// <summary>Request for all person IDs on the terminal.</summary>
    public class pushGetAllPersonID
    {
        public string method { get; set; }
        public int req_id { get; set; }
    }
}
