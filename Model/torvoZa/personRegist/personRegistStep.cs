/*
 * Tracks one person's registration across four tasks. stepObj1 to stepObj4 hold the person,
 * passtime, permissions and face tasks, and steup1 to steup4 hold one bool each. stepNum and
 * stepMsg sit alongside them.
 */
namespace Model.torvoZa.personRegist
{
    /// <summary>One person's 4-step registration (person, passtime, validity, face).</summary>
    public class personRegistStep
    {
        public int comid { get; set; }
        public int stepNum { get; set; }
        /// <summary>
        /// key is a string beside the int comid.
        /// </summary>
        public string key { get; set; }
        public string stepMsg { get; set; }
        public bool steup1 { get; set; }
        public bool steup2 { get; set; }
        public bool steup3 { get; set; }
        public bool steup4 { get; set; }
        public personObj stepObj1 { get; set; }
        public createPasstime stepObj2 { get; set; }
        public permissionsCreate stepObj3 { get; set; }
        public face stepObj4 { get; set; }
    }
}
