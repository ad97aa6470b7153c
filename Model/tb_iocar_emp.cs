/*
 * Holds one permit row per EmpID: parking type IDs and names as parallel strings, an end date, a
 * remark, an update time and a flag.
 */
using System;

namespace Model
{
    /// <summary>tb_iocar_emp: a vehicle parking permit.</summary>
    public class tb_iocar_emp
    {
        public int EmpID { get; set; }
        public string ParkTypeIDS { get; set; }
        public string ParkTypeNames { get; set; }
        public DateTime EndDate { get; set; }
        public string Remark { get; set; }
        public DateTime UpdateTime { get; set; }
        public int Flag { get; set; }
        /// <summary>
        /// XFTime is nullable, so an unset time can be told apart from a real one, unlike the other
        /// dates.
        /// </summary>
        public DateTime? XFTime { get; set; }
    }
}
