/*
 * Holds one device record with identity, area, department, type, direction, custom code and
 * database fields, plus two nested objects. Its properties are all public and settable and it has
 * a parameterless constructor, so ModelConvertHelper can fill the scalar ones from a row.
 */
namespace Model
{
    /// <summary>Cached device (machine) record, looked up by serial number.</summary>
    public class LTPCache
    {
        public int ID { get; set; }
        public string machine_sn { get; set; }
        public string MachineAlias { get; set; }
        public string Area { get; set; }
        public string AreaName { get; set; }
        public int DeptID { get; set; }
        public int devType { get; set; }
        public string devTypeUse { get; set; }
        public int inout { get; set; }
        public string wz { get; set; }
        public string EnableFk { get; set; }
        public int MacYzfs { get; set; }
        public string PZNO { get; set; }
        public int InSchool { get; set; }
        public string FromTable { get; set; }
        public string CustomCode { get; set; }
        public string SiteAndAttendance { get; set; }
        public string DBName { get; set; }
        public string DBNameStr { get; set; }
        public string MachinesProduct { get; set; }
        public int FeeRuleID { get; set; }
        public int FKZYAddress { get; set; }
        /// <summary>
        /// These two are complex types. ModelConvertHelper cannot convert a column into them, so
        /// they stay null until code assigns them.
        /// </summary>
        public Model.WelleTra.cyDEVICE smCyDEVICE { get; set; }
        public Model.WelleTra.cyFaceFeeRule smCyFaceFeeRule { get; set; }
    }
}
