namespace Model
{
    /// <summary>Cached staff member with one area they may enter.</summary>
    public class EmpAreaDetailBase
    {
        public string AreaID { get; set; }
        public int EmpID { get; set; }
        public string Name { get; set; }
    }
}
