/*
 * Request with a method name, a numeric req_id, and a params object holding the one PersonID to
 * load.
 */
namespace Model.Yzt.loadPersonInfo
{
    /// <summary>loadPersonInfo request.</summary>
    public class Root
    {
        public string method { get; set; }
        public int req_id { get; set; }
        public Params @params { get; set; }
    }

    public class Params
    {
        public string PersonID { get; set; }
    }
}
