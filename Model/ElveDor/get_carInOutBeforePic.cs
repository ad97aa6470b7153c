namespace Model.ElveDor
{
    /// <summary>Snapshot/plate image push for an entry (direction 0) or exit event.</summary>
    public class get_carInOutBeforePic
    {
        public long id { get; set; }
        public int direction { get; set; }
        public string parkingId { get; set; }
        public string imgUrl { get; set; }
        public string plateImgUrl { get; set; }
    }
}
