/*
 * Looks up time periods stored in cyCanCi and counts a card's type 6 bills within a period.
 * GetModelCache60 loads all rows through GetList, ordered by XH, and keeps them in DataCache under
 * a key tied to the database prefix. GetModel searches that list for the first period whose HH:mm
 * range contains a given time, including ranges that cross midnight. GetXiaoFei applies the same
 * midnight rule to build a dated window for its count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using DBUtility;//Please add references
using Model.WelleTra;
namespace DAL.WelleTra
{
    /// <summary>
    /// 数据访问类:cyCanCi
    /// </summary>
    public partial class cyCanCi
    {
        string ThisDBName = "";
        public cyCanCi(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }
        public int GetXiaoFei(string bTime, string eTime, string cardName, int kh)
        {

            // Today's date is joined with the given times, so the result is a string comparison
            // that SQL Server converts. A period that crosses midnight (start later than end, as in
            // GetModel) runs from its start on one day to its end on the next: from today when the
            // start has passed, otherwise from yesterday.
            System.DateTime bDay = System.DateTime.Now, eDay = bDay;
            // Example: bTime 22:00 and eTime 02:00. At 23:30 the window is today 22:00 to tomorrow
            // 02:00; at 01:00 the start has not passed, so it is yesterday 22:00 to today 02:00.
            // The string comparison works only for zero-padded HH:mm values.
            if (string.Compare(bTime, eTime) > 0)
            {
                if (string.Compare(bDay.ToString("HH:mm"), bTime) >= 0) eDay = eDay.AddDays(1); else bDay = bDay.AddDays(-1);
            }
            string bTime2 = bDay.ToString("yyyy-MM-dd") + " " + bTime;
            string eTime2 = eDay.ToString("yyyy-MM-dd") + " " + eTime;
            StringBuilder sb = new StringBuilder();
            // Both ends are inclusive, so a bill stamped exactly at eTime is counted.
            sb.AppendFormat("SELECT COUNT(1) a  FROM {0}cyBill WHERE type=6 AND KH=@KH AND rq >= @BeginTime AND rq <=@EndTime AND CardName=@CardName   ", ThisDBName);

            SqlParameter[] parameters = {
					new SqlParameter("@BeginTime", SqlDbType.VarChar,20) ,            
					new SqlParameter("@EndTime", SqlDbType.VarChar,20) ,
                    new SqlParameter("@CardName", SqlDbType.VarChar,10) ,
                    new SqlParameter("@KH", SqlDbType.Int,10)};
            parameters[0].Value = bTime2;
            parameters[1].Value = eTime2;
            parameters[2].Value = cardName;
            parameters[3].Value = kh;

            DataSet ds = DbHelperSQL.Query(sb.ToString(), parameters);
            DataTable dt = ds.Tables[0];
            // COUNT always returns one row, so row 0 exists, and its alias a is parsed back to
            // int.
            return int.Parse(dt.Rows[0]["a"].ToString());
        }
        /// <summary>
        /// 获取当前时间返回参数
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public Model.WelleTra.cyCanCi GetModel(string time)
        {
            // DateTime.Parse throws on text it cannot read; the time is then cut to HH:mm so it
            // compares as a string with the stored times.
            string dq = System.DateTime.Parse(time).ToString("HH:mm");
            List<Model.WelleTra.cyCanCi> list = GetModelCache60();
            if (list == null) return null;
            // Periods are tested in XH order and the first match wins, so when two ranges share a
            // boundary minute the lower XH takes it.
            foreach (Model.WelleTra.cyCanCi s in list)
            {
                if (string.Compare(s.BeginTime, s.EndTime) > 0)  //如09--1，4--5
                {
                    // A range that wraps past midnight matches from BeginTime to the end of the
                    // day or from midnight to EndTime; 22:00 to 02:00 contains 23:30 and 01:00 but
                    // not 12:00. Every HH:mm value is below 24:00, so the first half reduces to dq
                    // >= BeginTime.
                    if ((string.Compare(s.BeginTime, dq) <= 0 && string.Compare(dq, "24:00") <= 0) || (string.Compare("00:00", dq) <= 0 && string.Compare(dq, s.EndTime) <= 0))
                        return s;
                }
                else
                {
                    if ((string.Compare(s.BeginTime, dq) <= 0 && string.Compare(dq, s.EndTime) <= 0))
                        return s;
                }
            }
            return null;
        }
        public Model.WelleTra.cyCanCi RowToModel(DataRow dr)
        {
            Model.WelleTra.cyCanCi s = new Model.WelleTra.cyCanCi();
            s.XH = dr["XH"].ToString();
            s.CCName = dr["CCName"].ToString();
            s.BeginTime = dr["BeginTime"].ToString();
            s.EndTime = dr["EndTime"].ToString();
            // Empty text, which DBNull also yields, leaves a numeric field at its model default
            // instead of failing in Parse.
            if (dr["AutoDE"].ToString() != "")
            {
                s.AutoDE = decimal.Parse(dr["AutoDE"].ToString());
            }
            s.bak = dr["bak"].ToString();
            if (dr["wbyxjc"].ToString() != "")
            {
                // Flags accept "1" or "true" in any case; other non-empty text sets false, and an
                // empty value leaves the default.
                if ((dr["wbyxjc"].ToString() == "1") || (dr["wbyxjc"].ToString().ToLower() == "true"))
                {
                    s.wbyxjc = true;
                }
                else
                {
                    s.wbyxjc = false;
                }
            }
            if (dr["wbdkje"].ToString() != "")
            {
                s.wbdkje = decimal.Parse(dr["wbdkje"].ToString());
            }
            s.BcBeginTime = dr["bcBeginTime"].ToString();
            s.BcEndTime = dr["bcEndTime"].ToString();
            if (dr["bcje"].ToString() != "")
            {
                s.bcje = decimal.Parse(dr["bcje"].ToString());
            }
            if (dr["bccs"].ToString() != "")
            {
                s.bccs = int.Parse(dr["bccs"].ToString());
            }

            if (dr["bctqfz"].ToString() != "")
            {
                s.bctqfz = int.Parse(dr["bctqfz"].ToString());
            }
            if (dr["bcyxkc"].ToString() != "")
            {
                if ((dr["bcyxkc"].ToString() == "1") || (dr["bcyxkc"].ToString().ToLower() == "true"))
                {
                    s.bcyxkc = true;
                }
                else
                {
                    s.bcyxkc = false;
                }
            }
            if (dr["BcEnable"].ToString() != "")
            {
                if ((dr["BcEnable"].ToString() == "1") || (dr["BcEnable"].ToString().ToLower() == "true"))
                {
                    s.BcEnable = true;
                }
                else
                {
                    s.BcEnable = false;
                }
            }
            return s;
        }

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public List<Model.WelleTra.cyCanCi> GetList(string strWhere = "", string strOrderby = " XH ")
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("select XH,CCName,BeginTime,EndTime,AutoDE,bak,wbyxjc,wbdkje,bcBeginTime,bcEndTime,bcje,bccs,bctqfz,bcyxkc,BcEnable from {0}cyCanCi ", ThisDBName);
            // strWhere and strOrderby are appended as written and must not be null, since their
            // Length is read; an empty string skips its clause.
            if (strWhere.Length > 0)
            {
                sb.Append(" where " + strWhere);
            }
            if (strOrderby.Length > 0)
            {
                sb.Append(" ORDER by  " + strOrderby);
            }
            DataTable dt = (DbHelperSQL.Query(sb.ToString())).Tables[0];
            // An empty table returns null rather than an empty list, and GetModel checks for that.
            if (dt == null || dt.Rows.Count == 0) return null;
            IList<Model.WelleTra.cyCanCi> list = DBUtility.Util.ModelConvertHelper<Model.WelleTra.cyCanCi>.ConvertToModel(dt);
            return list.ToList();
        }
        /// <summary>
        /// 5分钟缓存
        /// </summary>
        /// <returns></returns>
        public List<Model.WelleTra.cyCanCi> GetModelCache60()
        {
            // The key includes the prefix, so each database keeps its own cached list.
            string CacheKey = string.Format("cyCanCi_{0}", ThisDBName);
            List<Model.WelleTra.cyCanCi> list = null;
            // Any exception is swallowed and list is returned as it stood, which is null when the
            // load itself failed.
            try
            {
                object objModel = LTP.Common.DataCache.GetCache(CacheKey);
                if (objModel == null)
                {
                    list = GetList("", " XH ");
                    // The loaded list is assigned before SetCache runs, so if caching throws, the
                    // caller still gets the fresh list.
                    LTP.Common.DataCache.SetCache(CacheKey, list, DateTime.Now.AddMinutes(5), TimeSpan.Zero);

                }
                else
                {
                    list = (List<Model.WelleTra.cyCanCi>)objModel;
                }
            }
            catch (Exception)
            {
            }
            return list;
        }
    }
}
