namespace Model.FaceLock
{
    /// <summary>Face-lock person deletion item (command 106).</summary>
    public class Delquery
    {
        public int ID { get; set; }
        public int comtype { get; set; }
        public int deleteType { get; set; }
        public int userFlag { get; set; }
    }
}
