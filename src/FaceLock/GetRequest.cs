/*
 * Builds face-lock device commands from pending rows of MachineOperComm, those with OperSing=0.
 * The constructor picks a query by the module mode read from the cache and loads up to 20 or 7
 * pending commands for one machine into dtCommand. Each Get method passes that table to
 * DtSelectTop, which takes the rows of one command number trimmed to the columns that command
 * needs. The method then turns those rows into request objects or JSON. Add rows that cannot be
 * sent are closed at once through Updata with OperSing -100, and count totals the rows taken by
 * all calls on the instance.
 */
using DBUtility;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Data;

namespace DAL.FaceLock
{
    public class GetRequest
    {     
        /// <summary>
        /// Read from the cache each time an instance is built. Its value picks the query in the
        /// constructor and the branch in GetAddempsItem; any value other than "1" to "4" loads
        /// nothing.
        /// </summary>
        private string SiteAndAttendance = cache.GetSiteAndAttendance();//模块1：考勤模块。模块2：门禁模块，模块3：访客模块
        /// <summary>
        /// Maximum rows of one command number taken per Get call. int.Parse throws when the "count"
        /// app setting is missing or not an integer, so construction fails.
        /// </summary>
        int TOPcount = int.Parse(ConfigurationManager.AppSettings["count"]);
        #region 构造函数
        /// <summary>
        /// Kept so the add and delete paths can pass DeptID and DBName back to
        /// cache.GetCacheHasCommad after handling rows.
        /// </summary>
        Model.LTPCache LTPCacheInfo = null;
        /// <summary>
        /// Prefix for table names. Empty leaves the tables in the connection's current database; a
        /// name N gives names such as N.dbo.Machines.
        /// </summary>
        protected string DBName = "";
        /// <summary>
        /// Pending commands loaded by the constructor and shared by every Get method. It stays a
        /// table with no columns or rows when no query runs.
        /// </summary>
        protected DataTable dtCommand = new DataTable();
        /// <summary>
        /// Running total of rows taken by the Get methods on this instance, including rows closed
        /// with -100 instead of being sent.
        /// </summary>
        public int count = 0;
        public GetRequest(Model.LTPCache _LTPCacheInfo)
        {
            LTPCacheInfo = _LTPCacheInfo;
            // Mode 1 queries only when the cache reports pending commands for this area and
            // database; otherwise no database call is made.
            if (SiteAndAttendance=="1")
            {
                DBName = _LTPCacheInfo.DBName;
                //判断是否存在  缓存 并 添加命令
                if (cache.GetCacheHasCommad(SiteAndAttendance,int.Parse(_LTPCacheInfo.Area), DBName))
                {
                    // Takes the 20 lowest-ID pending commands for this machine serial, device type
                    // and area. start, endtime and url are empty placeholders, and DtSelectTop
                    // fills start and endtime for time-range commands. FK is a constant 0, and no
                    // TimeID columns are selected.
                    string sql = string.Format(@"SELECT top 20  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mc.Area,'' as start,'' as endtime,'' as url,
                ef.Status,mp.kaoqinhao AS user_id,ma.EmpCard AS ic,EF.Shenfenzheng AS id_card,
                ef.EmpPhotoNow,ma.yzfs AS enroll_type,'' as finger_template,'' as face_template,0 as FK,mc.edition,isnull(ef.ShoujiHaoma,'')  AS phone
                FROM {0}dbo.MachineOperComm mp 
                INNER JOIN {0}dbo.Machines mc ON mp.MachineID=mc.ID
                left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {0}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                where mp.OperSing=0 and mc.machine_sn=@machine_sn and  mc.devType=@devType AND mc.Area=@Area
                order by  mp.ID", DBName==""?"":DBName+".");
                    // The area filter is bound to DeptID as text, while the cache check above
                    // parses the Area property of the same cache object.
                    SqlParameter[] parameters = {
                        new SqlParameter("@machine_sn", (object)_LTPCacheInfo.machine_sn ?? ""),
                        new SqlParameter("@devType", (object)_LTPCacheInfo.devType ?? DBNull.Value),
                        new SqlParameter("@Area", Convert.ToString(LTPCacheInfo.DeptID))
                    };
                    dtCommand = DbHelperSQL.Query(sql, parameters).Tables[0];
                }
                else
                {
                    dtCommand = new DataTable();
                }

            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3"|| SiteAndAttendance == "4") //2代表只用了门禁模块  3代表是访客
            {
                DBName = _LTPCacheInfo.DBName;
                // Takes at most 7 pending commands. The inner join on EmpInfo leaves out commands
                // without an employee row. Ordering puts FK rows first, then goes by command ID.
                // Face data and the image URL come from RsEmpPhoto; time windows are converted
                // with style 108 to hh:mi:ss, and a null TimeID becomes 1.
                string sql = string.Format(@" SELECT top 7  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,
                ef.Status,mp.kaoqinhao AS user_id,ef.cardnumber AS ic,EF.Shenfenzheng AS id_card,r.ByteData AS face_template,'' as finger_template,ma.yzfs AS enroll_type,r.ImageUrl as url,
                '' as start,'' as endtime,
                isnull(TimeID,1) as TimeID,CONVERT(VARCHAR(8),bTime1,108) as bTime1,CONVERT(VARCHAR(8),bTime2,108) as bTime2,CONVERT(VARCHAR(8),bTime3,108) as bTime3,
                CONVERT(VARCHAR(8),eTime1,108) as eTime1,CONVERT(VARCHAR(8),eTime2,108) as eTime2,CONVERT(VARCHAR(8),eTime3,108) as eTime3,ef.FK,mc.edition, isnull(ef.ShoujiHaoma,'') AS phone
                FROM {0}dbo.MachineOperComm mp 
                INNER JOIN {0}dbo.Machines mc ON mp.MachineID=mc.ID
                INNER JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {0}dbo.RsEmpPhoto r ON ef.EmpId=r.EmpID 
                left JOIN {0}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                left JOIN {0}dbo.wmAcTime time ON mp.TimeID=time.ID 
                where mp.OperSing=0 and mc.machine_sn=@machine_sn and  mc.devType=@devType  
                order by   ef.FK desc,mp.ID", DBName == "" ? "" : DBName + ".");
                // Unlike mode 1, no area filter is applied here.
                SqlParameter[] parameters = {
                    new SqlParameter("@machine_sn", (object)_LTPCacheInfo.machine_sn ?? ""),
                    new SqlParameter("@devType", (object)_LTPCacheInfo.devType ?? DBNull.Value)
                };
                dtCommand = DbHelperSQL.Query(sql, parameters).Tables[0];
            }
            else
            {
                // Other modes leave the table empty, so each Get method returns an empty list or
                // the JSON of an empty table.
                dtCommand = new DataTable();
            }
        }
        /// <summary>
        /// Builds the object without any query; the bool argument is not read and dtCommand starts
        /// empty.
        /// </summary>
        public GetRequest(Model.LTPCache _LTPCacheInfo,bool bol)
        {
            LTPCacheInfo = _LTPCacheInfo;
            DBName = _LTPCacheInfo.DBName;
            dtCommand = new DataTable();
        }
        /// <summary>
        /// 根据优先级 进行数据的筛选
        /// </summary>
        /// <param name="TopItem"></param>
        /// <param name="CommandNum"></param>
        /// <param name="oDT"></param>
        /// <returns></returns>
        public static DataTable DtSelectTop(int TopItem, int CommandNum, DataTable oDT)
        {
            // Clone copies the schema only, so dt has every column of oDT and no rows.
            DataTable dt = oDT.Clone();
            if (oDT == null)
            {
                dt = new DataTable();
                return dt;
            }
            else if (oDT.Rows.Count == 0)
            {
                // An empty source returns a rowless table with the full column set, before any
                // column trimming.
                return dt;
            }
            else
            {
                // Matching rows keep the source table's order, which is the ORDER BY of the
                // constructor's query.
                DataRow[] oDR = oDT.Select(string.Format("CommandNum='{0}'", CommandNum));
                int oDRCount = oDR.Length;
                DataRow dr = null;
                string devtype = "";
                // Only the first min(TopItem, matches) rows are used. For example, TopItem 5 with
                // 3 matches imports rows 0 to 2, and the last two passes do nothing.
                for (int i = 0; i < TopItem; i++)
                {
                    if (i <= oDRCount - 1)
                    {
                        dr = oDR[i];
                        // edition sets the date format below: on machines Util.IsYuFan accepts, an
                        // edition containing "67" gets date-time strings, and every other case
                        // gets plain dates.
                        devtype = dr["edition"].ToString();
                        // Command 101 covers about six months. start is the first day of the month
                        // six months before today, because the format writes 01 in place of the
                        // day, and endtime is tomorrow.
                        if (CommandNum == 101)
                        {
                            //判断是否为羽发 6代备份数据 六个月
                            if (Util.IsYuFan(dr["machine_sn"].ToString()))
                            {
                                //判断是否是第6代
                                if (devtype.IndexOf("67") >= 0)
                                {
                                    // The fixed day and times in these formats put start at the
                                    // first of the month and endtime at the last second of
                                    // tomorrow.
                                    dr["start"] = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01 00:01:01");
                                    dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                                }
                                else
                                {
                                    dr["start"] = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01");
                                    dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                                }
                            }
                            else
                            {
                                dr["start"] = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01");
                                dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                            }
                            // oDR holds the source rows, so this type change and the start and end
                            // values are written into oDT as well as the imported copy.
                            oDR[i]["comtype"] = 102;
                        }
                        else if (CommandNum == 102)
                        {
                            //判断是否为羽发 6代备份数据 两个月
                            if (Util.IsYuFan(dr["machine_sn"].ToString()))
                            {
                                //判断是否是第6代
                                if (devtype.IndexOf("67") >= 0)
                                {
                                    // Command 102 uses the same layout with a two-month window and
                                    // keeps its own command type.
                                    dr["start"] = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01 00:01:01");
                                    dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                                }
                                else
                                {
                                    dr["start"] = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01");
                                    dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                                }
                            }
                            else
                            {
                                dr["start"] = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01");
                                dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                            }
                        }
                        else if (CommandNum == 203)
                        {
                            //判断是否为羽发
                            if (Util.IsYuFan(dr["machine_sn"].ToString()))
                            {
                                //判断是否是第6代
                                if (devtype.IndexOf("67") >= 0)
                                {
                                    // Command 203 uses a day window from two days before today
                                    // through tomorrow, four calendar days in all.
                                    dr["start"] = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd 00:01:01");
                                    dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                                }
                                else
                                {
                                    dr["start"] = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd");
                                    dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                                }
                            }
                            else
                            {
                                dr["start"] = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd");
                                dr["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                            }
                            // As with 101, the row is sent to the device as command type 102.
                            oDR[i]["comtype"] = 102;
                        }
                        // ImportRow copies the row with its current values, so the dates set above
                        // go out with it.
                        dt.ImportRow(oDR[i]);
                    }
                }
                List<string> oColumnList = new List<string>();
                // Keeps only the columns each command needs; a command number not listed here
                // keeps every column of the query.
                switch (CommandNum)
                {
                    // These commands send only the command ID and type.
                    case 100:
                    case 107:
                    case 114:
                    case 111:
                    case 119:
                    case 133:
                    case 117:
                    case 201:
                        oColumnList.Add("comid");
                        oColumnList.Add("comtype");
                        break;
                    // These commands also identify the person by name, user ID and EmpID.
                    case 103:
                    case 106:
                        oColumnList.Add("comid");
                        oColumnList.Add("comtype");
                        oColumnList.Add("name");
                        oColumnList.Add("user_id");
                        oColumnList.Add("EmpID");
                        break;
                    // Time-range commands send the start and end filled in above.
                    case 101:
                    case 102:
                    case 203:
                        oColumnList.Add("comid");
                        oColumnList.Add("comtype");
                        oColumnList.Add("start");
                        oColumnList.Add("endtime");
                        break;
                    // Full registration data. EmpPhotoNow is not in the modes 2 to 4 query, so it
                    // is simply absent there.
                    case 105:
                        oColumnList.Add("EmpID");
                        oColumnList.Add("comid");
                        oColumnList.Add("comtype");
                        oColumnList.Add("name");
                        oColumnList.Add("Status");
                        oColumnList.Add("user_id");
                        oColumnList.Add("ic");
                        oColumnList.Add("phone");
                        oColumnList.Add("id_card");
                        oColumnList.Add("enroll_type");
                        oColumnList.Add("face_template");
                        oColumnList.Add("finger_template");
                        oColumnList.Add("EmpPhotoNow");
                        oColumnList.Add("url");
                        // FK and the time windows stay only when the query produced them; the mode
                        // 1 query has FK but no TimeID columns.
                        if (oDT.Columns.Contains("FK"))
                        {
                            oColumnList.Add("FK");
                        }
                        if (oDT.Columns.Contains("TimeID"))
                        {
                            oColumnList.Add("TimeID");
                            oColumnList.Add("bTime1");
                            oColumnList.Add("bTime2");
                            oColumnList.Add("bTime3");
                            oColumnList.Add("eTime1");
                            oColumnList.Add("eTime2");
                            oColumnList.Add("eTime3");
                        }
                        break;
                }
                if (oColumnList.Count > 0)
                {
                    string colname = "";
                    // Walks the columns from the end so removing one does not shift the indexes
                    // still to visit.
                    for (int i = dt.Columns.Count - 1; i >= 0; i--)
                    {
                        colname = dt.Columns[i].ColumnName;
                        if (!oColumnList.Contains(colname))
                            dt.Columns.Remove(colname);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// 增加人员命令
        /// </summary>
        public List<Model.FaceLock.RegBody> GetAddempsItem(string sn, int devtype)
        {
            Model.FaceLock.RegBody regbodyItem = new Model.FaceLock.RegBody();
            List<Model.FaceLock.RegBody> RegbodyList = new List<Model.FaceLock.RegBody>();
            // BSUrl is put in front of the photo path to form keyInfo; a missing setting throws at
            // ToString.
            string _Url = ConfigurationManager.AppSettings["BSUrl"].ToString(); 
            if (SiteAndAttendance.Equals("1"))
            {
                DataTable dt = DtSelectTop(TOPcount, (int)Model.CommandNum.AEmp, dtCommand);
                if (dt.Rows.Count > 0)
                {
                    count += dt.Rows.Count;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        regbodyItem = new Model.FaceLock.RegBody();
                        // EmpID, comid and comtype must parse as integers; an empty EmpID from an
                        // unmatched left join makes int.Parse throw.
                        regbodyItem.userFlag = int.Parse(dt.Rows[i]["EmpID"].ToString());
                        regbodyItem.userRole = 1;
                        regbodyItem.keyType = 27;
                        string EmpPhotoNow = dt.Rows[i]["EmpPhotoNow"].ToString();
                        regbodyItem.ID = int.Parse(dt.Rows[i]["comid"].ToString());
                        regbodyItem.comtype = int.Parse(dt.Rows[i]["comtype"].ToString());
                        if (!string.IsNullOrWhiteSpace(EmpPhotoNow))
                        {
                            regbodyItem.keyInfo = _Url + EmpPhotoNow;
                        }
                        // Any Status other than "1", including empty from an unmatched join,
                        // closes the command with -100 and the person-deleted-or-left message, and
                        // the row is not sent.
                        if (dt.Rows[i]["Status"].ToString() != "1")//在职
                        {
                            Updata(-100, regbodyItem.comtype, regbodyItem.ID, "人员已删除或离职");
                        }

                        else
                        {
                            regbodyItem.registerType = 1;
                            regbodyItem.forceAdd = "true";
                            if (string.IsNullOrEmpty(EmpPhotoNow))
                            {
                                // Active employees without a photo are closed with -100 as having
                                // no face photo.
                                Updata(-100, regbodyItem.comtype, regbodyItem.ID, "注册钥匙无人脸照");
                            }
                            else
                            {
                                RegbodyList.Add(regbodyItem);

                            }
                        }
                    }
                    //重新拉manager
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                }
                // The list holds only sendable rows. Before this return, mode 1 repeats the cache
                // check with the same arguments and does not use its result.
                return RegbodyList;

            }
            else
            {
                DataTable dt = DtSelectTop(TOPcount, (int)Model.CommandNum.AEmp, dtCommand);
                if (dt.Rows.Count > 0)
                {
                    count += dt.Rows.Count;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        regbodyItem = new Model.FaceLock.RegBody();
                        regbodyItem.userFlag = int.Parse(dt.Rows[i]["EmpID"].ToString());
                        regbodyItem.userRole = 1;
                        regbodyItem.keyType = 27;
                        regbodyItem.ID = int.Parse(dt.Rows[i]["comid"].ToString());
                        regbodyItem.comtype = int.Parse(dt.Rows[i]["comtype"].ToString());
                        // Here a row is rejected only when Status is not "1" and FK is false, so
                        // FK rows register whatever their status. bool.Parse needs FK to read
                        // "True" or "False".
                        if (dt.Rows[i]["Status"].ToString() != "1" && !bool.Parse(dt.Rows[i]["FK"].ToString()))//在职
                        {
                            Updata(-100, regbodyItem.comtype, regbodyItem.ID, "人员已删除或离职");
                        }
                        else
                        {
                            regbodyItem.registerType = 1;
                            regbodyItem.forceAdd = "true";
                            // In these modes the photo path comes from the url column
                            // (RsEmpPhoto.ImageUrl), not EmpPhotoNow.
                            string EmpPhotoNow = dt.Rows[i]["url"].ToString();
                            if (!string.IsNullOrWhiteSpace(EmpPhotoNow))
                            {
                                regbodyItem.keyInfo = _Url + EmpPhotoNow;
                            }
                            else
                            {
                                Updata(-100, regbodyItem.comtype, regbodyItem.ID, "注册钥匙无人脸照");
                                // continue skips the Add below, so closed rows never reach the
                                // list.
                                continue;
                            }
                            RegbodyList.Add(regbodyItem);
                        }
                    }
                }
                return RegbodyList;
            }
        }
        #endregion
        #region 格式化字符串
        /// <summary>
        /// 格式化字符串
        /// </summary>
        /// <param name="src">源字符串</param>
        /// <param name="len">目标长度</param>
        /// <param name="addC">进行追加或前加补充的字符</param>
        /// <param name="isAppend">为 追加或前加</param>
        /// <returns></returns>
        public static string formatTxt(string src, int len, string addC, bool isAppend)
        {
            // A null or empty source becomes "", so padding starts from nothing.
            if (src == null || src == "") src = "";
            string fstr = src;
            // When src already has len or more characters, cnt is zero or negative and src comes
            // back unchanged. For example, formatTxt("7", 3, "0", false) adds two zeros in front
            // to give "007". A multi-character addC is added cnt times, so the result can exceed
            // len.
            int cnt = len - fstr.Length;
            for (int i = 0; i < cnt; i++)
            {
                if (isAppend) fstr = fstr + addC;
                else { fstr = addC + fstr; }
            }
            return fstr;
        }
        /// <summary>
        /// 获取所有删除人员的命令
        /// </summary>
        /// <returns></returns>
        public List<Model.FaceLock.Delquery> GetDeleteempsItem(string sn, int devtype)
        {
            // Each matching delete command becomes a Delquery with deleteType 1 and EmpID as
            // userFlag. None is closed here; as in the add path, the cache check is repeated
            // afterwards.
            DataTable dt = DtSelectTop(TOPcount, (int)Model.CommandNum.DEMP, dtCommand);
            List<Model.FaceLock.Delquery> DelqueryList = new List<Model.FaceLock.Delquery>();
            Model.FaceLock.Delquery DelqueryItem = new Model.FaceLock.Delquery();
            if (dt.Rows.Count > 0)
            {
                count += dt.Rows.Count;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DelqueryItem = new Model.FaceLock.Delquery();
                    DelqueryItem.ID = int.Parse(dt.Rows[i]["comid"].ToString());
                    DelqueryItem.comtype = int.Parse(dt.Rows[i]["comtype"].ToString());
                    DelqueryItem.deleteType = 1;
                    DelqueryItem.userFlag = int.Parse(dt.Rows[i]["EmpID"].ToString());
                    DelqueryList.Add(DelqueryItem);
                }

                //重新拉manager
                cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
            }
            return DelqueryList;
        }
        #endregion
        #region 获取开门命令
        /// <summary>
        /// 获取开门命令
        /// </summary>
        /// <returns></returns>
        public string GetOpenDoor(string sn, int devtype)
        {
            Model.LTPCache m = cache.GetCache(sn);
            // Command 201 is passed as a plain number; DtSelectTop cuts its rows to comid and
            // comtype, and Util.getJsonStr serializes the table.
            DataTable dt = DtSelectTop(TOPcount, 201, dtCommand);
            string tardat = Util.getJsonStr(dt);
            count += dt.Rows.Count;
            return tardat;
        }
        #endregion
        #region 删除所有命令
        /// <summary>
        /// 删除所有命令
        /// </summary>
        /// <returns></returns>
        public string GetDeleteAll(string sn, int devtype)
        {
            Model.LTPCache m = cache.GetCache(sn);
            // CSJ rows are serialized the same way, and count grows by the rows taken.
            DataTable dt = DtSelectTop(TOPcount, (int)Model.CommandNum.CSJ, dtCommand);
            string tardat = Util.getJsonStr(dt);
            count += dt.Rows.Count;
            return tardat;
        }
        #endregion
        #region 更新命令状态
        /// <summary>
        /// 更新命令状态
        /// </summary>
        /// <returns></returns>
        public int Updata(int newOperSing, int CommandNum, int comid, string mge)
        {
            // A null message is stored as an empty remark.
            if (mge == null) mge = "";
            string sql = "";
            if (SiteAndAttendance.Equals("1"))
            {
                // Mode 1 updates the table in the database the constructor read it from.
                sql = string.Format(@"UPDATE  {4}dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}", newOperSing, mge.Replace("'",""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName == "" ? "" : "[" + DBName + "].");
            }
            else
            {
                // Other modes qualify the table with the bracketed DBName; an empty name leaves it
                // in the current database, as the constructor read it.
                sql = string.Format(@"UPDATE  {4}dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName == "" ? "" : "[" + DBName + "].");
            }
            // Setting OperSing away from 0 keeps the constructors' OperSing=0 filter from loading
            // the command again. Single quotes are removed from the remark so it fits the quoted
            // literal, and OperTime is the server's local clock.
            return DbHelperSQL.ExecuteSql(sql);
        }

        #endregion
    }
}
