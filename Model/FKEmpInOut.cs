/*
 * Holds one passage record: check time, photo path and name, machine, direction, employee,
 * temperature and added time.
 */
using System;

namespace Model
{
    /// <summary>FKEmpInOut: one visitor/employee passage.</summary>
    public class FKEmpInOut
    {
        public DateTime Checktime { get; set; }
        public string Photopath { get; set; }
        public string Photoname { get; set; }
        public int EveryDay { get; set; }
        public int MachineID { get; set; }
        public int inout { get; set; }
        public int EmpID { get; set; }
        public string Kaoqinhao { get; set; }
        public DateTime addtime { get; set; }
        /// <summary>
        /// decimal keeps a reading such as 36.5 exact.
        /// </summary>
        public decimal temperature { get; set; }
        public int JKM { get; set; }
    }
}
