/*
 * Holds one card class's limits and amounts as a flat row. Four meal slots are written out as
 * numbered field sets instead of arrays: ccNTimeS/ccNTimeE, djeN, djeNGs, wbdkjeN and CCCSLimitN,
 * for N from 1 to 4. Code that walks the slots must pick fields by number.
 */
namespace Model.WelleTra
{
    /// <summary>Card class consumption rules (cyCardClass).</summary>
    public class cyCardClass
    {
        public string ClassNO { get; set; }
        public string ClassName { get; set; }
        /// <summary>
        /// DayOnce is the only int among these limits; the others are decimal amounts.
        /// </summary>
        public decimal MaxJeOnce { get; set; }
        public decimal DayTotal { get; set; }
        public int DayOnce { get; set; }
        public int Xfjg { get; set; }
        /// <summary>
        /// Nothing here checks that CardJeMin is not greater than CardJeMax.
        /// </summary>
        public decimal CardJeMin { get; set; }
        public decimal CardJeMax { get; set; }
        public decimal zk { get; set; }
        /// <summary>
        /// je1 to je4 are a numbered group separate from dje1 to dje4.
        /// </summary>
        public decimal je1 { get; set; }
        public decimal je2 { get; set; }
        public decimal je3 { get; set; }
        public decimal je4 { get; set; }
        public decimal bzje { get; set; }
        public bool wbyxjc { get; set; }
        public decimal wbdkje { get; set; }
        /// <summary>
        /// Slot bounds are strings, so a time such as "11:30" must be parsed before it is compared.
        /// </summary>
        public string cc1TimeS { get; set; }
        public string cc1TimeE { get; set; }
        public string cc2TimeS { get; set; }
        public string cc2TimeE { get; set; }
        public string cc3TimeS { get; set; }
        public string cc3TimeE { get; set; }
        public string cc4TimeS { get; set; }
        public string cc4TimeE { get; set; }
        public decimal dje1 { get; set; }
        public decimal dje2 { get; set; }
        public decimal dje3 { get; set; }
        public decimal dje4 { get; set; }
        /// <summary>
        /// Each djeNGs string sits beside the decimal djeN of the same slot number.
        /// </summary>
        public string dje1Gs { get; set; }
        public string dje2Gs { get; set; }
        public string dje3Gs { get; set; }
        public string dje4Gs { get; set; }
        public decimal wbdkje1 { get; set; }
        public decimal wbdkje2 { get; set; }
        public decimal wbdkje3 { get; set; }
        public decimal wbdkje4 { get; set; }
        /// <summary>
        /// Per-slot int limits, numbered 1 to 4 like the other slot groups.
        /// </summary>
        public int CCCSLimit1 { get; set; }
        public int CCCSLimit2 { get; set; }
        public int CCCSLimit3 { get; set; }
        public int CCCSLimit4 { get; set; }
    }
}
