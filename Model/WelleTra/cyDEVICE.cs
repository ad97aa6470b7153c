/*
 * Holds one canteen device row: several identifiers, network address fields, int state fields and
 * boolean switches.
 */
namespace Model.WelleTra
{
    /// <summary>Canteen device (cyDEVICE).</summary>
    public class cyDEVICE
    {
        public int MacID { get; set; }
        public int JH { get; set; }
        public string DeviceNO { get; set; }
        public string PZNO { get; set; }
        public string JgNO { get; set; }
        public string DevType { get; set; }
        public string XH { get; set; }
        public string xh2 { get; set; }
        /// <summary>
        /// DNS and IP are both plain strings next to an int Port. Nothing here chooses between the
        /// two address fields.
        /// </summary>
        public string DNS { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// DevState, IsBusy and sbyt are ints rather than enums, so any int value is accepted.
        /// </summary>
        public int DevState { get; set; }
        public int CardClass { get; set; }
        public int IsBusy { get; set; }
        public int sbyt { get; set; }
        /// <summary>
        /// PauseUse, AutoDE and XiaoCan are independent switches with no rule between them here.
        /// </summary>
        public bool PauseUse { get; set; }
        public bool AutoDE { get; set; }
        public bool XiaoCan { get; set; }
        public string yxClass { get; set; }
        public string bak { get; set; }
    }
}
