/*
 * Exposes one static string-to-int dictionary, shared process-wide by every caller.
 */
using System.Collections.Generic;

namespace DAL.Yzt
{
    /// <summary>
    /// 人员
    /// </summary>
    public class EmpInfoList
    {
        public EmpInfoList()
        { }

       public static Dictionary<string, int> dicEmp = new Dictionary<string, int>();

    }


}
