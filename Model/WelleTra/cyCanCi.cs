/*
 * Holds one meal period row: a name, begin and end times, an amount, and a second time window with
 * its own switch, amount and counts.
 */
namespace Model.WelleTra
{
    /// <summary>Meal period (cyCanCi).</summary>
    public class cyCanCi
    {
        public string XH { get; set; }
        public string CCName { get; set; }
        /// <summary>
        /// Times are strings, so comparing them needs parsing or a fixed format.
        /// </summary>
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
        public decimal AutoDE { get; set; }
        public string bak { get; set; }
        public bool wbyxjc { get; set; }
        public decimal wbdkje { get; set; }
        /// <summary>
        /// BcEnable sits beside the Bc window fields, but nothing here ties their use to it.
        /// </summary>
        public bool BcEnable { get; set; }
        public string BcBeginTime { get; set; }
        public string BcEndTime { get; set; }
        public bool bcyxkc { get; set; }
        public decimal bcje { get; set; }
        public int bccs { get; set; }
        public int bctqfz { get; set; }
    }
}
