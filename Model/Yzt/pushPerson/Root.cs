/*
 * Request carrying one full BasePersons record and a DeviceId. Unlike the other Yzt requests, its
 * req_id is a string.
 */
namespace Model.Yzt.pushPerson
{
    /// <summary>pushPerson request (one full person).</summary>
    public class Root
    {
        public string method { get; set; }
        public string req_id { get; set; }
        public @params @params { get; set; }
    }

    public class @params
    {
        public BasePersons Person { get; set; }
        public string DeviceId { get; set; }
    }
}
