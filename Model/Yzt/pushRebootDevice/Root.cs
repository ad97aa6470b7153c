/*
 * Request asking the Yzt terminal to reboot, with an int Delay inside params.
 */
namespace Model.Yzt.pushRebootDevice
{
    /// <summary>pushRebootDevice request.</summary>
    public class Root
    {
        public string method { get; set; }
        public int req_id { get; set; }
        public Params @params { get; set; }
    }

    public class Params
    {
        public int Delay { get; set; }
    }
}
