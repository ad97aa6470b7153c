/*
 * Holds one name/value settings row grouped by SysType. ParaValue and ParaValueNew are separate
 * strings with no rule here linking them.
 */
namespace Model.WelleTra
{
    /// <summary>System parameter row (SysParam).</summary>
    public class SysParam
    {
        public int SysType { get; set; }
        public string ParaName { get; set; }
        public string ParaValue { get; set; }
        public string ParaValueNew { get; set; }
        public string Reserver { get; set; }
    }
}
