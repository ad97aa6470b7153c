/*
 * Flattens a card row and its holder's Empid, Name and DeptID into one object. Money fields are
 * decimal.
 */
using System;

namespace Model.WelleTra
{
    /// <summary>Canteen card with its holder (cyCard).</summary>
    public class cyCard
    {
        /// <summary>
        /// id, Empid, KH, Glkh and Lsh are five separate ints with no link between them enforced
        /// here.
        /// </summary>
        public int id { get; set; }
        public int Empid { get; set; }
        public string Kaoqinhao { get; set; }
        public string Name { get; set; }
        public int DeptID { get; set; }
        public int KH { get; set; }
        public string CardName { get; set; }
        public int State { get; set; }
        public int CardLevel { get; set; }
        public decimal YJ { get; set; }
        /// <summary>
        /// Every date here is a non-nullable DateTime, so one left unset reads as
        /// DateTime.MinValue. This differs from tb_iocar_emp.XFTime, which can be null.
        /// </summary>
        public DateTime FKDate { get; set; }
        public DateTime yxrq { get; set; }
        public decimal ssje { get; set; }
        public decimal zsje { get; set; }
        public decimal khje { get; set; }
        public decimal SXF { get; set; }
        public int Glkh { get; set; }
        public int Lsh { get; set; }
        /// <summary>
        /// YE and BZYE are separate decimal balances that are never summed here.
        /// </summary>
        public decimal YE { get; set; }
        public string bak { get; set; }
        public decimal yj2 { get; set; }
        public string STid { get; set; }
        public decimal BZYE { get; set; }
        public DateTime LastJCTime { get; set; }
        public DateTime bzyxq { get; set; }
    }
}
