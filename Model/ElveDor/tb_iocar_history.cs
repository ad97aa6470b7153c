using System;

namespace Model.ElveDor
{
    /// <summary>Camera pass-through record (tb_iocar_history).</summary>
    public class tb_iocar_history
    {
        public int ID { get; set; }
        public string nodeName { get; set; }
        public string nodeflag { get; set; }
        public string nodeaddr { get; set; }
        public string CarPlate { get; set; }
        public DateTime ioTime { get; set; }
        public string ImgName { get; set; }
        public string ImgUrl { get; set; }
        public string DataID { get; set; }
        public string WebSerId { get; set; }
        public string car_color { get; set; }
        public string vehicle_type { get; set; }
        public int is_whitelist { get; set; }
        public string plate_color { get; set; }
    }
}
