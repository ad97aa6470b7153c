/*
 * Holds a reduced copy of FKUserDetail: ID, name, ID number and blacklist flag.
 */
namespace Model
{
    /// <summary>Cached FKUserDetail row.</summary>
    public class FKUserDetailBase
    {
        public int EmpID { get; set; }
        public string Name { get; set; }
        public string Shenfenzheng { get; set; }
        public bool IsBlack { get; set; }
    }
}
