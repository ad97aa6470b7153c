/*
 * Defines a barrier command request: a service name, a park ID, a signature and nested channel,
 * device, operation and barrier fields.
 */
namespace Model.ElveDorAst.operate_liftrod
{
    /// <summary>AI platform barrier request (operate 1 open, 2 close).</summary>
    public class Root
    {
        public string service_name { get; set; }
        public string park_id { get; set; }
        public Data data { get; set; }
        public string sign { get; set; }
    }

    public class Data
    {
        /// <summary>
        /// The channel ID is an int, while the device and barrier IDs are strings.
        /// </summary>
        public int channel_id { get; set; }
        public string channel_name { get; set; }
        public string device_id { get; set; }
        public int operate { get; set; }
        public string liftrod_id { get; set; }
    }
}
