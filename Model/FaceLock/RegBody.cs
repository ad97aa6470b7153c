/*
 * Holds one key registration item: flags, role, key type, ID, key info, registration type and
 * force-add value.
 */
namespace Model.FaceLock
{
    /// <summary>Face-lock key registration item (command 105).</summary>
    public class RegBody
    {
        public int userFlag { get; set; }
        public int userRole { get; set; }
        public int keyType { get; set; }
        public int ID { get; set; }
        public int comtype { get; set; }
        public string keyInfo { get; set; }
        public int registerType { get; set; }
        /// <summary>
        /// A string, unlike the other int flags, so whatever text the caller sets is sent as it
        /// stands.
        /// </summary>
        public string forceAdd { get; set; }
    }
}
