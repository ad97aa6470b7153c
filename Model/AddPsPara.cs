/*
 * Carries a set of terminal parameters addressed by comid and comtype. With Json.NET, the property
 * names become the JSON keys unchanged, so renaming one changes the payload.
 */
namespace Model
{
    /// <summary>Device parameters pushed to a terminal (command 601).</summary>
    public class AddPsPara
    {
        public string comid { get; set; }
        public string comtype { get; set; }
        public int txfs { get; set; }
        public int txfsgs { get; set; }
        public int sbjl { get; set; }
        public string gjglypsd { get; set; }
        public string glypsd { get; set; }
        public string mjjspsd { get; set; }
        /// <summary>
        /// Serializes as JSON true/false, while the decimal fields below keep their exact decimal
        /// values.
        /// </summary>
        public bool htjc { get; set; }
        public decimal dbfz { get; set; }
        public decimal kzfz { get; set; }
        public decimal htfz { get; set; }
        public decimal chdfz { get; set; }
        public decimal zlfz { get; set; }
    }
}
