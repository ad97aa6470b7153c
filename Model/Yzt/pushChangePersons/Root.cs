/*
 * Request that pushes person changes to the Yzt terminal. Root wraps a Params holding a timestamp,
 * a sync mode, and separate insert, update and remove lists. Each list entry is a PersonID with a
 * PersonType.
 */
using System.Collections.Generic;
namespace Model.Yzt.pushChangePersons
{
    /// <summary>pushChangePersons request (insert/update/remove person lists).</summary>
    public class Root
    {
        public Root()
        {
            @params = new Params();
        }
        public string method { get; set; }
        public int req_id { get; set; }
        public Params @params { get; set; }
    }

    public class Params
    {
        public Params()
        {
            // All three lists start empty rather than null, so an unused list is sent as an empty
            // array.
            InsertPersons = new List<InsertPersons>();
            UpdatePersons = new List<UpdatePersons>();
            RemovePersons = new List<RemovePersons>();
        }
        /// <summary>
        /// Timestamp is a string, with no format enforced here.
        /// </summary>
        public string Timestamp { get; set; }
        public int SyncMode { get; set; }
        public List<InsertPersons> InsertPersons { get; set; }
        public List<UpdatePersons> UpdatePersons { get; set; }
        public List<RemovePersons> RemovePersons { get; set; }
    }

    /// <summary>
    /// The three entry classes have the same shape but are distinct types, so they cannot be mixed
    /// between lists.
    /// </summary>
    public class InsertPersons
    {
        public string PersonID { get; set; }
        public int PersonType { get; set; }
    }

    public class UpdatePersons
    {
        public string PersonID { get; set; }
        public int PersonType { get; set; }
    }

    public class RemovePersons
    {
        public string PersonID { get; set; }
        public int PersonType { get; set; }
    }
}
