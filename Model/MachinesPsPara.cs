/*
 * Holds one stored parameter set: AddPsPara's fields plus the url and wsurl of AddPsUrl, a name, a
 * modify time and soft-delete fields.
 */
using System;

namespace Model
{
    /// <summary>MachinesPsPara: a terminal parameter set.</summary>
    public class MachinesPsPara
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string url { get; set; }
        public string wsurl { get; set; }
        public int txfs { get; set; }
        public int txfsgs { get; set; }
        public int sbjl { get; set; }
        public string gjglypsd { get; set; }
        public string glypsd { get; set; }
        public string mjjspsd { get; set; }
        public bool htjc { get; set; }
        public decimal dbfz { get; set; }
        public decimal kzfz { get; set; }
        public decimal htfz { get; set; }
        public decimal chdfz { get; set; }
        public decimal zlfz { get; set; }
        public DateTime Modifytime { get; set; }
        /// <summary>
        /// Deletion is a flag plus a date, not a row removal.
        /// </summary>
        public bool Deleted { get; set; }
        /// <summary>
        /// Non-nullable, so a record never deleted reads DateTime.MinValue here.
        /// </summary>
        public DateTime DeleteDate { get; set; }
    }
}
