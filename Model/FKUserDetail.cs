/*
 * Holds one captured person with name, ID number, blacklist flag, two image URLs, a remark, a
 * handled flag and a database name.
 */
using System;

namespace Model
{
    /// <summary>FKUserDetail: a captured visitor/stranger identity.</summary>
    public class FKUserDetail
    {
        public int EmpID { get; set; }
        public string Name { get; set; }
        public string Shenfenzheng { get; set; }
        public bool IsBlack { get; set; }
        public string ImageZJUrl { get; set; }
        public string ImageUrl { get; set; }
        public string Remark { get; set; }
        public DateTime AddTime { get; set; }
        public bool HasDeal { get; set; }
        /// <summary>
        /// The only lower-camel-case property; ModelConvertHelper still matches it to a "dbName"
        /// column regardless of case.
        /// </summary>
        public string dbName { get; set; }
    }
}
