/*
 * Reads rows of the cyCardClass table through DbHelperSQL, prefixing the table name with the
 * database set in the constructor. GetModel maps one row into a Model.WelleTra.cyCardClass.
 * GetModelByCache puts that lookup behind a cache entry keyed by class number and database prefix.
 * GetModelbyCCDj finds the smallest non-null value of a column the caller names, optionally
 * limited to a list of class numbers. It returns that value scaled by 100 as an integer, after
 * QuoteColumnName has bracketed the column name for the SQL.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;
using LTP.Common;
namespace DAL.WelleTra
{
	/// <summary>
	/// 数据访问类:cyCardClass
	/// </summary>
	public class cyCardClass
	{
        /// <summary>
        /// Database prefix pasted before cyCardClass in every query. It is also part of the cache
        /// key, so entries for different databases stay apart.
        /// </summary>
        private string ThisDBName = "";
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="_ThisDBName"></param>
        public cyCardClass(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                // For example, "X" becomes "[X].dbo.", and the table is then addressed as
                // "[X].dbo.cyCardClass".
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }
        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool Exists(int ClassNO)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat("select count(1) from {0}cyCardClass", ThisDBName);
            strSql.Append(" where ClassNO=@ClassNO ");
            SqlParameter[] parameters = {
					new SqlParameter("@ClassNO", SqlDbType.VarChar,5)			};
            // The int is sent through a varchar(5) parameter, so 12 is compared as the text "12".
            parameters[0].Value = ClassNO;

            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }

        public Model.WelleTra.cyCardClass GetModelByCache(string ClassNO)
        {
            // For example, class "3" in database "X" uses the key "cyCardClass_3_[X].dbo.". A
            // blank prefix leaves the key ending in the underscore.
            string CacheKey = "cyCardClass_" + ClassNO + "_" + ThisDBName;
            Model.WelleTra.cyCardClass model = null;
            try
            {
                object objModel = LTP.Common.DataCache.GetCache(CacheKey);
                // On a miss the row is loaded from the database and stored with an expiry ten
                // minutes ahead. Later calls with the same key take the cached object instead of
                // querying.
                if (objModel == null)
                {
                    model = GetModel(ClassNO);
                    LTP.Common.DataCache.SetCache(CacheKey, model, DateTime.Now.AddMinutes(10), TimeSpan.Zero);
                }
                else
                {
                    model = (Model.WelleTra.cyCardClass)objModel;
                }
            }
            catch (Exception)
            {

            }
            // Any exception in the cache or database calls is swallowed, and the method returns
            // whatever model it held when the failure came. That is null if loading failed, or the
            // loaded model if only storing it failed.
            return model;
        }
        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Model.WelleTra.cyCardClass GetModel(string ClassNO)
        {

            StringBuilder strSql = new StringBuilder();
            // ClassNO is compared as varchar(5), and TOP 1 limits the result to at most one row.
            strSql.AppendFormat("select  top 1 ClassNO,ClassName,DayOnce,MaxJeOnce,DayTotal,CardJeMin,CardJeMax,Xfjg,zk,je1,je2,je3,je4,bzje,wbyxjc,wbdkje,dje1,dje2,dje3,dje4,wbdkje1,wbdkje2,wbdkje3,wbdkje4, CCCSLimit1, CCCSLimit2, CCCSLimit3, CCCSLimit4  ,dje1Gs,dje2Gs,dje3Gs,dje4Gs,cc1TimeS,cc1TimeE,cc2TimeS,cc2TimeE,cc3TimeS,cc3TimeE,cc4TimeS,cc4TimeE  from {0}cyCardClass ", ThisDBName);

            strSql.Append(" where ClassNO=@ClassNO ");
            SqlParameter[] parameters = {
					new SqlParameter("@ClassNO", SqlDbType.VarChar,5)			};
            parameters[0].Value = ClassNO;

            Model.WelleTra.cyCardClass model = new Model.WelleTra.cyCardClass();
            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                // Text columns are copied without a check, so a NULL becomes an empty string. The
                // numeric columns below are parsed only when their text is non-empty, so a NULL
                // keeps the model default.
                model.ClassNO = ds.Tables[0].Rows[0]["ClassNO"].ToString();
                model.ClassName = ds.Tables[0].Rows[0]["ClassName"].ToString();
                model.dje1Gs = ds.Tables[0].Rows[0]["dje1Gs"].ToString();
                model.dje2Gs = ds.Tables[0].Rows[0]["dje2Gs"].ToString();
                model.dje3Gs = ds.Tables[0].Rows[0]["dje3Gs"].ToString();
                model.dje4Gs = ds.Tables[0].Rows[0]["dje4Gs"].ToString();
                model.cc1TimeS = ds.Tables[0].Rows[0]["cc1TimeS"].ToString();
                model.cc1TimeE = ds.Tables[0].Rows[0]["cc1TimeE"].ToString();
                model.cc2TimeS = ds.Tables[0].Rows[0]["cc2TimeS"].ToString();
                model.cc2TimeE = ds.Tables[0].Rows[0]["cc2TimeE"].ToString();
                model.cc3TimeS = ds.Tables[0].Rows[0]["cc3TimeS"].ToString();
                model.cc3TimeE = ds.Tables[0].Rows[0]["cc3TimeE"].ToString();
                model.cc4TimeS = ds.Tables[0].Rows[0]["cc4TimeS"].ToString();
                model.cc4TimeE = ds.Tables[0].Rows[0]["cc4TimeE"].ToString();
                if (ds.Tables[0].Rows[0]["DayOnce"].ToString() != "")
                {
                    model.DayOnce = int.Parse(ds.Tables[0].Rows[0]["DayOnce"].ToString());
                }
                if (ds.Tables[0].Rows[0]["MaxJeOnce"].ToString() != "")
                {
                    model.MaxJeOnce = decimal.Parse(ds.Tables[0].Rows[0]["MaxJeOnce"].ToString());
                }
                if (ds.Tables[0].Rows[0]["DayTotal"].ToString() != "")
                {
                    model.DayTotal = decimal.Parse(ds.Tables[0].Rows[0]["DayTotal"].ToString());
                }
                if (ds.Tables[0].Rows[0]["CardJeMin"].ToString() != "")
                {
                    model.CardJeMin = decimal.Parse(ds.Tables[0].Rows[0]["CardJeMin"].ToString());
                }
                if (ds.Tables[0].Rows[0]["CardJeMax"].ToString() != "")
                {
                    model.CardJeMax = decimal.Parse(ds.Tables[0].Rows[0]["CardJeMax"].ToString());
                }
                if (ds.Tables[0].Rows[0]["Xfjg"].ToString() != "")
                {
                    model.Xfjg = int.Parse(ds.Tables[0].Rows[0]["Xfjg"].ToString());
                }
                if (ds.Tables[0].Rows[0]["zk"].ToString() != "")
                {
                    model.zk = decimal.Parse(ds.Tables[0].Rows[0]["zk"].ToString());
                }
                if (ds.Tables[0].Rows[0]["je1"].ToString() != "")
                {
                    model.je1 = decimal.Parse(ds.Tables[0].Rows[0]["je1"].ToString());
                }
                if (ds.Tables[0].Rows[0]["je2"].ToString() != "")
                {
                    model.je2 = decimal.Parse(ds.Tables[0].Rows[0]["je2"].ToString());
                }
                if (ds.Tables[0].Rows[0]["je3"].ToString() != "")
                {
                    model.je3 = decimal.Parse(ds.Tables[0].Rows[0]["je3"].ToString());
                }
                if (ds.Tables[0].Rows[0]["je4"].ToString() != "")
                {
                    model.je4 = decimal.Parse(ds.Tables[0].Rows[0]["je4"].ToString());
                }
                if (ds.Tables[0].Rows[0]["bzje"].ToString() != "")
                {
                    model.bzje = decimal.Parse(ds.Tables[0].Rows[0]["bzje"].ToString());
                }
                // No empty check here: a bit value prints as "True" or "False", which bool.Parse
                // accepts, but a NULL prints as "" and bool.Parse throws FormatException on it.
                model.wbyxjc = bool.Parse(ds.Tables[0].Rows[0]["wbyxjc"].ToString());
                if (ds.Tables[0].Rows[0]["wbdkje"].ToString() != "")
                {
                    model.wbdkje = decimal.Parse(ds.Tables[0].Rows[0]["wbdkje"].ToString());
                }
                if (ds.Tables[0].Rows[0]["dje1"].ToString() != "")
                {
                    model.dje1 = decimal.Parse(ds.Tables[0].Rows[0]["dje1"].ToString());
                }
                if (ds.Tables[0].Rows[0]["dje2"].ToString() != "")
                {
                    model.dje2 = decimal.Parse(ds.Tables[0].Rows[0]["dje2"].ToString());
                }
                if (ds.Tables[0].Rows[0]["dje3"].ToString() != "")
                {
                    model.dje3 = decimal.Parse(ds.Tables[0].Rows[0]["dje3"].ToString());
                }
                if (ds.Tables[0].Rows[0]["dje4"].ToString() != "")
                {
                    model.dje4 = decimal.Parse(ds.Tables[0].Rows[0]["dje4"].ToString());
                }
                if (ds.Tables[0].Rows[0]["wbdkje1"].ToString() != "")
                {
                    model.wbdkje1 = decimal.Parse(ds.Tables[0].Rows[0]["wbdkje1"].ToString());
                }
                if (ds.Tables[0].Rows[0]["wbdkje2"].ToString() != "")
                {
                    model.wbdkje2 = decimal.Parse(ds.Tables[0].Rows[0]["wbdkje2"].ToString());
                }
                if (ds.Tables[0].Rows[0]["wbdkje3"].ToString() != "")
                {
                    model.wbdkje3 = decimal.Parse(ds.Tables[0].Rows[0]["wbdkje3"].ToString());
                }
                if (ds.Tables[0].Rows[0]["wbdkje4"].ToString() != "")
                {
                    model.wbdkje4 = decimal.Parse(ds.Tables[0].Rows[0]["wbdkje4"].ToString());
                }
                if (ds.Tables[0].Rows[0]["CCCSLimit1"].ToString() != "")
                {
                    model.CCCSLimit1 = int.Parse(ds.Tables[0].Rows[0]["CCCSLimit1"].ToString());
                }
                if (ds.Tables[0].Rows[0]["CCCSLimit2"].ToString() != "")
                {
                    model.CCCSLimit2 = int.Parse(ds.Tables[0].Rows[0]["CCCSLimit2"].ToString());
                }
                if (ds.Tables[0].Rows[0]["CCCSLimit3"].ToString() != "")
                {
                    model.CCCSLimit3 = int.Parse(ds.Tables[0].Rows[0]["CCCSLimit3"].ToString());
                }
                if (ds.Tables[0].Rows[0]["CCCSLimit4"].ToString() != "")
                {
                    model.CCCSLimit4 = int.Parse(ds.Tables[0].Rows[0]["CCCSLimit4"].ToString());
                }
                return model;
            }
            else
            {
                // An unknown class number gives null, and GetModelByCache passes that on to its
                // own caller.
                return null;
            }
        }

        /// <summary>
        /// Wraps a name in brackets and doubles any closing bracket inside it. "dje1" becomes
        /// "[dje1]", "a]b" becomes "[a]]b]", and null becomes "[]".
        /// </summary>
        private static string QuoteColumnName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Returns the smallest non-null value of the named column in hundredths as an int, so a
        /// minimum of 3.5 returns 350.
        /// </summary>
        public int GetModelbyCCDj(string order, string classNOs)
        {
            string orderColumn = QuoteColumnName(order);
            // Without a class list every class row is considered. The ascending ORDER BY together
            // with TOP 1 picks the minimum.
            string sql = string.Format(@"SELECT TOP 1 {0} FROM {1}cyCardClass WHERE {0} IS NOT NULL ORDER BY {0} ", orderColumn, ThisDBName);
            SqlParameter[] parameters = new SqlParameter[0];
            // A null or empty list keeps the unfiltered query. Otherwise ClassNO has to be among
            // the short_str values that the database split function returns for a list such as
            // "1,3".
            if (!string.IsNullOrEmpty(classNOs))
            {
                sql = string.Format(@"SELECT TOP 1 {0}   FROM {1}cyCardClass where {0} IS NOT NULL AND ClassNO IN(select short_str FROm [dbo].[split](@classNOs, ','))  ORDER BY  {0}", orderColumn, ThisDBName);
                parameters = new SqlParameter[] {
                    new SqlParameter("@classNOs", SqlDbType.VarChar,8000) };
                parameters[0].Value = classNOs;
            }
            try
            {
                // The decimal is multiplied by 100 before Convert.ToInt32, which rounds halves to
                // even. So 3.505 gives 350.5 and then 350, while 3.515 gives 351.5 and then 352.
                DataSet ds = DbHelperSQL.Query(sql, parameters);
                // Reads the column by its raw name, not the quoted one. Nulls are left out, since an
                // ascending sort puts them first; Rows[0] throws when nothing matches.
                return Convert.ToInt32(decimal.Parse(ds.Tables[0].Rows[0][order].ToString()) * 100);
            }
            catch (Exception)
            {
                // No rows (or only nulls), a bad column or a database error all come back as 0, the
                // same as a real minimum of zero.
                return 0;
            }
        }
	}
}
