/*
 * Carries one person's enrolment data for a terminal, with identity fields and optional finger and
 * face template strings.
 */
namespace Model
{
    /// <summary>Person enrolment item sent to a terminal (command 105).</summary>
    public class AddempsItem
    {
        public string empid { get; set; }
        public string comid { get; set; }
        public string comtype { get; set; }
        public string phone { get; set; }
        public string name { get; set; }
        public string user_id { get; set; }
        public string id_card { get; set; }
        /// <summary>
        /// Defaults to "" so an unset value serializes as an empty string, while the other strings
        /// stay null.
        /// </summary>
        public string ic { get; set; } = "";
        public string finger_template { get; set; }
        public string enroll_type { get; set; }
        public string face_template { get; set; }
        public string passtime { get; set; }
    }
}
