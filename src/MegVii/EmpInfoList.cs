/*
 * Holds one static string-to-int dictionary shared process-wide; instances carry no state.
 */
using System.Data.SqlClient;
using System.Collections.Generic;

using DBUtility;
namespace DAL.MegVii
{
	public class EmpInfoList
	{
		public EmpInfoList()
		{}

        public static Dictionary<string,int> dicEmp = new Dictionary<string,int>();
        
	}
}
