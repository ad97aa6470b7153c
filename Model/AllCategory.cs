namespace Model
{
    /// <summary>AllCategory: a category row (parking lots, lanes, ...), grouped by GroupName.</summary>
    public class AllCategory
    {
        /// <summary>GroupName values of the category groups.</summary>
        public static class CategoryGroup
        {
            public const string Park = "ParkType";
            public const string Lane = "ParkLane";
        }

        public int CategoryID { get; set; }
        public string CategoryCode { get; set; }
        public string CategoryName { get; set; }
        public string GroupName { get; set; }
        public string Remark { get; set; }
        public bool Deleted { get; set; }
        public int Rank { get; set; }
        public string M1 { get; set; }
        public string M2 { get; set; }
        public string M3 { get; set; }
        public string M4 { get; set; }
    }
}
