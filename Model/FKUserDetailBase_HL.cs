/*
 * Holds a pass's employee ID, status, FKCQ and address IDs with their address text.
 */
namespace Model
{
    /// <summary>Cached visitor pass (FKInfo row).</summary>
    public class FKUserDetailBase_HL
    {
        public int EmpID { get; set; }
        public int Status { get; set; }
        public string FKCQ { get; set; }
        public string FKZYAddressIDS { get; set; }
        public string FKZYAddress { get; set; }
    }
}
