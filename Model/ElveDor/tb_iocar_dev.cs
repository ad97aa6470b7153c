/*
 * Describes a parking camera with its department, lot, lane, identity and version, plus the site's
 * custom code and database name fields.
 */
using System;

namespace Model.ElveDor
{
    /// <summary>Parking camera (tb_iocar_dev) with the site it belongs to.</summary>
    public class tb_iocar_dev
    {
        public int id { get; set; }
        public int DeptID { get; set; }
        public string park_id { get; set; }
        public string lane_id { get; set; }
        public string cam_name { get; set; }
        public string cam_id { get; set; }
        public string cam_ip { get; set; }
        public string version { get; set; }
        public string remark { get; set; }
        public int produceType { get; set; }
        /// <summary>
        /// A bool, so a BIT column maps directly.
        /// </summary>
        public bool deleted { get; set; }
        public DateTime addtime { get; set; }
        /// <summary>
        /// Both times are non-nullable. A NULL column leaves DateTime.MinValue when filled by
        /// ModelConvertHelper, which skips DBNull.
        /// </summary>
        public DateTime ConnTime { get; set; }
        public string token { get; set; }
        public string CustomCode { get; set; }
        public string SiteAndAttendance { get; set; }
        public string DBName { get; set; }
        public string DBNameStr { get; set; }
    }
}
