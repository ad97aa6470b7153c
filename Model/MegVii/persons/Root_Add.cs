/*
 * Shapes the JSON body for adding one person. It carries identity fields, a card number and two
 * password strings, admin and enabled flags, an auth mode, a visit window, and lists of group
 * names and face images. Face_listItem pairs an index with a data string for each face.
 */
using System.Collections.Generic;
namespace Model.MegVii.persons
{
    /// <summary>Body of POST /api/persons/item.</summary>
    public class Root_Add
    {
        public string id { get; set; }
        public string person_id { get; set; }
        public string person_code { get; set; }
        public string person_name { get; set; }
        public string recognition_type { get; set; }
        public string card_number { get; set; }
        public string password { get; set; }
        public string pass { get; set; }
        public bool is_admin { get; set; }
        public bool enabled { get; set; }
        /// <summary>
        /// This is a plain int, so nothing here limits it to the auth_modeEnum values 1, 2, 3 and
        /// 6. Callers cast from the enum to stay in range.
        /// </summary>
        public int auth_mode { get; set; }
        /// <summary>
        /// The visit window bounds are free-form strings with no format enforced here.
        /// </summary>
        public string visit_begin_time { get; set; }
        public string visit_end_time { get; set; }
        /// <summary>
        /// Both lists stay null until assigned.
        /// </summary>
        public List<string> group_list { get; set; }
        public List<Face_listItem> face_list { get; set; }
    }

    public class Face_listItem
    {
        public int idx { get; set; }
        public string data { get; set; }
    }
}
