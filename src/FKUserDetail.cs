/*
 * Reads and writes visitor and employee matching data for face-recognition snapshots, in the
 * database named by the instance's ThisDBName prefix. AddOrUpdate upserts a record into
 * FKUserDetail keyed by Shenfenzheng. The three ByCache methods each load a whole result set into
 * DataCache under a key built from _mac.DBName, then answer lookups from that cached list, writing
 * their outcome into ref parameters or an AISnapRec. RowToModel turns FKUserDetail rows into
 * FKUserDetailBase items for one of those caches. SafeSql escapes the one string that is spliced
 * into SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Model;
using Model.MegVii;
using DBUtility;
using System.Data.SqlClient;
using LTP.Common;

namespace DAL
{
    //黑名单
    public class FKUserDetail
    {
        /// <summary>
        /// Prefix put in front of every table name; empty means table names stay unqualified and
        /// resolve against the connection's default database.
        /// </summary>
        string ThisDBName = "";
        public FKUserDetail(string _ThisDBName)
        {
            ThisDBName = _ThisDBName;
            // A name such as Main becomes "[Main].dbo.", so "{0}FKUserDetail" expands to
            // "[Main].dbo.FKUserDetail".
            if (!string.IsNullOrEmpty(ThisDBName))
            {
                ThisDBName = string.Format("[{0}].dbo.", ThisDBName);
            }
        }
        public FKUserDetail()
        { }
        #region  BasicMethod
        /// <summary>
        /// 增加或更新一条数据
        /// </summary>
        public int AddOrUpdate(Model.FKUserDetail model)
        {
            // model.dbName is used verbatim as the prefix, without the bracket wrapping the
            // constructor applies, and it stays on this instance for any later calls.
            if (!string.IsNullOrWhiteSpace(model.dbName))
            {
                ThisDBName = model.dbName;
            }
            StringBuilder strSql = new StringBuilder();


            // One batch does both paths: it inserts when no row has this Shenfenzheng, otherwise
            // it runs the update below.
            strSql.AppendFormat("if not exists(select 8 from  {0}FKUserDetail where Shenfenzheng= @Shenfenzheng ) ", ThisDBName);
            strSql.Append("begin ");

            strSql.AppendFormat("insert into {0}FKUserDetail(", ThisDBName);
            strSql.Append("Name,Shenfenzheng,IsBlack,ImageZJUrl,ImageUrl,Remark,AddTime,HasDeal");
            strSql.Append(") values (");
            strSql.Append("@Name,@Shenfenzheng,@IsBlack,@ImageZJUrl,@ImageUrl,@Remark,@AddTime,@HasDeal ");
            strSql.Append(") ");
            // Only the insert branch selects a value, the new identity, which becomes the return
            // value.
            strSql.Append(";select @@IDENTITY ");

            strSql.Append("end ");
            strSql.Append("else ");
            strSql.Append("begin ");
            strSql.AppendFormat("update {0}FKUserDetail set ", ThisDBName);
            strSql.Append(" Name = @Name , ");
            strSql.Append(" ImageZJUrl = @ImageZJUrl , ");
            strSql.Append(" ImageUrl = @ImageUrl , ");
            strSql.Append(" AddTime = @AddTime  ");
            // The update changes a row only when its stored AddTime is more than 12 calendar
            // months before the new AddTime and HasDeal is 0; IsBlack, Remark and HasDeal are
            // never updated here.
            strSql.Append(" where  Shenfenzheng = @Shenfenzheng and  DATEDIFF(MONTH,AddTime,@AddTime)>12  and HasDeal=0 ");
            strSql.Append("end ");

            SqlParameter[] parameters = {
					new SqlParameter("@EmpID", SqlDbType.Int,4){Value = model.EmpID},
					new SqlParameter("@Name", SqlDbType.VarChar,100){Value = model.Name},
					new SqlParameter("@Shenfenzheng", SqlDbType.VarChar,36){Value = model.Shenfenzheng},
					new SqlParameter("@IsBlack", SqlDbType.Bit,1){Value = model.IsBlack},

					new SqlParameter("@ImageZJUrl", SqlDbType.VarChar,300){Value = model.ImageZJUrl},
					new SqlParameter("@ImageUrl", SqlDbType.VarChar,300){Value = model.ImageUrl},

					new SqlParameter("@Remark", SqlDbType.VarChar,200){Value = model.Remark},
					new SqlParameter("@AddTime", SqlDbType.DateTime){Value = model.AddTime},
					new SqlParameter("@HasDeal", SqlDbType.Bit){Value = model.HasDeal}
                                        };
            object obj = DbHelperSQL.GetSingle(strSql.ToString(), parameters);
            // A null result maps to 0; otherwise the selected identity is converted to int.
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }
        #endregion  BasicMethod


        #region//缓存
        /// <summary>
        /// Sets info.ValidStatus to 0 when the employee is linked to the device's area (_mac.Area)
        /// and to 1 otherwise; on an exception the error is logged and info is left as it was.
        /// </summary>
        public void GetEmpByCache(LTPCache _mac, int EmpID, ref AISnapRec info)
        {
            // The key uses _mac.DBName while the query uses ThisDBName, so both must refer to the
            // same database for cached data to match.
            string strKey = string.Format("GetEmpAreaDetailBaseCache_{0}", _mac.DBName);
            List<EmpAreaDetailBase> list = null;
            try
            {
                var cacheInfo = DataCache.GetCache(strKey);
                if (cacheInfo == null)
                {
                    // The first half takes employees assigned to an AI group directly. The second
                    // splits each department's comma list AIDGroupIDs with spt_values numbers: for
                    // "3,7" the commas in ",3,7" sit at positions 1 and 3, giving "3" and "7", and
                    // every employee of that department gets those groups' areas.
                    string strSql = string.Format(@"SELECT a.DeptID,a.EmpId,a.Name,c.AreaID FROM {0}EmpInfo a
                INNER JOIN {0}AIGroup b ON a.AIGroupID=b.ID
                INNER JOIN {0}AIGroupList c ON b.ID=c.HeadID
                WHERE (a.Status=1 or (a.Status=0 and a.LiZhiRq>='1990-01-01'))  AND AIGroupID>0
                UNION 
                SELECT a.DeptID,d.EmpId,d.Name,c.AreaID FROM (
                select DeptID,a.DeptName, 'AIGroupID'=substring(a.AIDGroupIDs,b.number,charindex(',',a.AIDGroupIDs+',',b.number)-b.number)
                from  {0}DeptInfo  a
                inner join master.dbo.spt_values b on b.number between 1 and len(a.AIDGroupIDs)
                and substring(','+a.AIDGroupIDs,b.number,1)=','
                where b.type='P'  and a.deleted=0
                ) a
                INNER JOIN {0}AIGroup b ON a.AIGroupID=b.ID
                INNER JOIN {0}AIGroupList c ON b.ID=c.HeadID
                INNER JOIN {0}EmpInfo d ON a.DeptID=d.DeptID
                where d.Status=1 or (d.Status=0 and d.LiZhiRq>='1990-01-01') ", ThisDBName);
                    DataTable dt = DbHelperSQL.Query(strSql).Tables[0];
                    list = new List<EmpAreaDetailBase>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        list.Add(new EmpAreaDetailBase
                        {
                            AreaID = dt.Rows[i]["AreaID"].ToString(),
                            EmpID = int.Parse(dt.Rows[i]["EmpID"].ToString()),
                            Name = dt.Rows[i]["Name"].ToString()
                        });
                    }
                    // Absolute 30-minute expiry, so changes to groups or employees show up only
                    // after the entry expires.
                    DataCache.SetCache(strKey, list, DateTime.Now.AddMinutes(30), TimeSpan.Zero);
                }
                else
                {
                    list = (List<EmpAreaDetailBase>)cacheInfo;
                }

                //人员比对
                var empArea = list.Where(c => c.EmpID.Equals(EmpID)).FirstOrDefault();
                if (empArea != null)
                {
                    // An employee may have several AreaID rows; any one equal to the device area
                    // gives 0, and both miss cases give 1.
                    var empAreaOfDevice = list.Where(c => c.EmpID.Equals(EmpID) && _mac.Area.Equals(c.AreaID)).FirstOrDefault();
                    if (empAreaOfDevice != null)
                    {
                        info.ValidStatus = 0;
                    }
                    else
                    {
                        info.ValidStatus = 1;
                    }
                }
                else
                {
                    info.ValidStatus = 1;
                }
            }
            catch (Exception ex)
            {
                LogManage.WriteLog11("MegViiAI人脸识别-FaceReport-数据-FaceReport-ip", string.Format("设备-{0}预警记录写入人员异常匹配处理00:{1}", _mac.machine_sn, ex.Message + ex.StackTrace));
            }
        }
        /// <summary>
        /// Both outputs are reset first, so a miss or an exception leaves Shenfenzheng empty and
        /// IsBlack false.
        /// </summary>
        public void GetFKUserDetailByCache(LTPCache _mac, string EmpID, ref string Shenfenzheng, ref bool IsBlack)
        {
            string strKey = string.Format("GetFKUserDetailCache_{0}", _mac.DBName);
            Shenfenzheng = "";
            IsBlack = false;
            List<FKUserDetailBase> list = null;
            try
            {
                var cacheInfo = DataCache.GetCache(strKey);
                if (cacheInfo == null)
                {
                    string strSql = string.Format(@"SELECT EmpID, Name, Shenfenzheng, IsBlack, HasDeal, ImageZJUrl, ImageUrl, Remark, AddTime FROM {0}FKUserDetail", ThisDBName);
                    DataTable dt = DbHelperSQL.Query(strSql).Tables[0];
                    list = new List<FKUserDetailBase>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        list.Add(RowToModel(dt.Rows[i]));
                    }
                    DataCache.SetCache(strKey, list, DateTime.Now.AddMinutes(60), TimeSpan.Zero);
                }
                else
                {
                    list = (List<FKUserDetailBase>)cacheInfo;
                }
                // EmpID is matched by comparing the int's text with the given string, so "007"
                // does not match 7.
                var info = list.Where(c => c.EmpID.ToString().Equals(EmpID)).FirstOrDefault();
                if (info != null)
                {
                    Shenfenzheng = info.Shenfenzheng;
                    IsBlack = info.IsBlack;
                }
            }
            catch (Exception ex)
            {
                LogManage.WriteLog11("MegViiAI人脸识别-FaceReport-数据-FaceReport-ip", string.Format("设备-{0}预警记录写入访客异常匹配处理00:{1}", _mac.machine_sn, ex.Message + ex.StackTrace));
            }
        }
        #endregion

        #region 后勤访客协同(添加策略，硬件写入卡号模式)
        /// <summary>
        /// Sets ValidStatus to 0 when the person has a visitor record for CheckTime's day covering
        /// the device's FKZYAddress, 1 when records exist but none cover it, and 2 when there are
        /// none.
        /// </summary>
        public void GetEmpHLFKByCache(LTPCache _mac, DateTime CheckTime, string Shenfenzheng, ref AISnapRec info)
        {
            // The key includes Shenfenzheng, so each person gets a separate 20-minute entry; an
            // empty list is also passed to SetCache, so a miss is reused until expiry.
            string strKey = string.Format("GetEmpHLFKByCache_{0}_{1}",_mac.DBName, Shenfenzheng);
            List<FKUserDetailBase_HL> list = null;
            // Set before the try, so it holds even if the lookup throws.
            info.SourceTable = "FKUserDetail";
            try
            {
                var cacheInfo = DataCache.GetCache(strKey);
                FKUserDetailBase_HL info_fk = null;
                if (cacheInfo == null)
                {
                    // The four conditions keep any record whose validity window FKYXkssj–FKYXjssj
                    // overlaps CheckTime's calendar day (from midnight to 23:59). Status keeps -1
                    // and 1 and maps null or any other value to 0.
                    string strSql = string.Format(@" SELECT EmpId,FKCQ,FKZYAddressIDS,FKZYAddress,CASE ISNULL(Status,3) WHEN -1 THEN -1 WHEN 1 THEN 1  ELSE 0 END AS Status FROM {2}FKInfo WHERE SFZHM='{1}' and  (
                                    FKYXkssj between '{0}' and  '{0} 23:59' 
                                    or  FKYXjssj between '{0}' and  '{0} 23:59'  
                                    or '{0}' between  FKYXkssj and  FKYXjssj 
                                    or '{0} 23:59' between  FKYXkssj and  FKYXjssj 
                                    ) ", CheckTime.ToString("yyyy-MM-dd"), SafeSql(Shenfenzheng), ThisDBName);
                    DataTable dt = DbHelperSQL.Query(strSql).Tables[0];
                    list = new List<FKUserDetailBase_HL>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        info_fk = new FKUserDetailBase_HL();
                        info_fk.EmpID = int.Parse(dt.Rows[i]["EmpId"].ToString());
                        info_fk.Status = int.Parse(dt.Rows[i]["Status"].ToString());

                        info_fk.FKCQ = dt.Rows[i]["FKCQ"].ToString();
                        info_fk.FKZYAddressIDS = dt.Rows[i]["FKZYAddressIDS"].ToString();
                        info_fk.FKZYAddress = dt.Rows[i]["FKZYAddress"].ToString();
                        list.Add(info_fk);
                    }
                    DataCache.SetCache(strKey, list, DateTime.Now.AddMinutes(20), TimeSpan.Zero);
                }
                else
                {
                    list = (List<FKUserDetailBase_HL>)cacheInfo;
                }
                if (list!=null && list.Count > 0)
                {
                    // Exact token match: FKZYAddressIDS "3,15" matches a device address of 15 but
                    // not 1. Ordering by Status puts 1 before 0 before -1.
                    var infoQ = list.Where(c => c.FKZYAddressIDS.Split(',').Contains(_mac.FKZYAddress.ToString())).OrderByDescending(c => c.Status).FirstOrDefault();
                    if (infoQ != null)
                    {
                        info.EmpId = infoQ.EmpID;
                        info.SourceTable = "FKInfo";
                        info.ValidStatus = 0;
                        info.Shenfenzheng = Shenfenzheng;
                    }
                    else//有访客但是找不到卡片,则过滤掉
                    {
                        // The first record's EmpID is still reported so the snapshot is tied to
                        // the visitor even though access is refused.
                        info.EmpId = list[0].EmpID;
                        info.SourceTable = "FKInfo";
                        info.ValidStatus = 1;
                    }
                }
                else
                {
                    info.SourceTable = "FKUserDetail";
                    info.ValidStatus = 2;
                }
            }
            catch (Exception ex)
            {
                LogManage.WriteLog11("MegViiAI人脸识别-FaceReport-数据-FaceReport-ip", string.Format("设备-{0}预警记录写入访客异常匹配处理11:{1}", _mac.machine_sn, ex.Message + ex.StackTrace));
            }
            finally
            {
            }
        }
        #endregion

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal, e.g. a'b becomes
        /// a''b; null is returned unchanged.
        /// </summary>
        private static string SafeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Fills only EmpID, Name, Shenfenzheng and IsBlack; other selected columns are ignored. An
        /// empty EmpID or IsBlack leaves the model's default value.
        /// </summary>
        public FKUserDetailBase RowToModel(DataRow dr)
        {
            FKUserDetailBase model = new FKUserDetailBase();
            if (dr["EmpID"].ToString() != "")
            {
                model.EmpID = int.Parse(dr["EmpID"].ToString());
            }
            model.Name = dr["Name"].ToString();
            model.Shenfenzheng = dr["Shenfenzheng"].ToString();
            if (dr["IsBlack"].ToString() != "")
            {
                // "1" or "true" in any letter case gives true; any other non-empty text gives
                // false.
                if ((dr["IsBlack"].ToString() == "1") || (dr["IsBlack"].ToString().ToLower() == "true"))
                {
                    model.IsBlack = true;
                }
                else
                {
                    model.IsBlack = false;
                }

            }
           


            return model;
        }
    }
}
