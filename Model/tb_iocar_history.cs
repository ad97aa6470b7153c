/*
 * Holds one pass event: the node passed (name, flag, address), the plate, the time, an image name
 * and URL, and two id strings.
 */
using System;

namespace Model
{
    /// <summary>tb_iocar_history: a vehicle pass record.</summary>
    public class tb_iocar_history
    {
        public int ID { get; set; }
        public string nodeName { get; set; }
        public string nodeflag { get; set; }
        public string nodeaddr { get; set; }
        public string CarPlate { get; set; }
        /// <summary>
        /// ioTime is non-nullable, so it reads DateTime.MinValue until set.
        /// </summary>
        public DateTime ioTime { get; set; }
        public string ImgName { get; set; }
        public string ImgUrl { get; set; }
        public string DataID { get; set; }
        public string WebSerId { get; set; }
    }
}
