/*
 * Holds a camera's name, ID, IP, parking lot, lane and token.
 */
namespace Model.ElveDor.get_device
{
    /// <summary>Camera registration push.</summary>
    public class Data
    {
        public string deviceName { get; set; }
        public string deviceId { get; set; }
        public string deviceIp { get; set; }
        public string parkingId { get; set; }
        public string laneId { get; set; }
        public string token { get; set; }
    }
}
