/*
 * Turns pending terminal commands stored in MachineOperComm into JSON task payloads for one device
 * serial, and writes each command's outcome back to the same table. A constructor loads up to 30
 * unsent rows into dtCommand, picking its query by the SiteAndAttendance mode. Each Get method
 * then calls DtSelectTop to take rows of one command number and serialises a task object. Person
 * registration, paged user lookup and paged record download keep their progress in static
 * per-serial lists, so later calls continue the same work. HasSend throttles resends per serial
 * and command id. Update, UpdateIn and UpdateSuccess set OperSing and remark, and clear that
 * throttle key when a row changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using Model.torvoZa;
using System.Data;

namespace DAL.torvoZa
{
    /// <summary>
    /// One instance serves one device serial. Build it with one of the LTPCache constructors before
    /// calling any Get method, because those methods read only dtCommand and never query the
    /// database themselves.
    /// </summary>
    public class GetRequest
    {
        #region 考勤和通道模式相关
        /// <summary>
        /// Anchored at both ends, so Match(value, strRegexInt) is true only for exactly ten digits:
        /// "0123456789" passes, while "123" and "12345678901" fail.
        /// </summary>
        public const string strRegexInt = "^\\d{10}$";//表示匹配任意数字字符位数为10
        /// <summary>
        /// The deployment mode, read once per instance. "1" selects the area-filtered queries and
        /// unprefixed tables, "2" to "4" select the database-prefixed forms with time-slot data,
        /// and any other value leaves dtCommand empty.
        /// </summary>
        private string SiteAndAttendance = DBUtility.Util.SiteAndAttendance;
        /// <summary>
        /// The most commands of one number that GetAddempsItem and GetDevsInform take from
        /// dtCommand per call.
        /// </summary>
        int TOPcount = 5;
        private LTPCache LTPCacheInfo = null;
        /// <summary>
        /// The database name used as a table prefix. When it is empty, SQL statements refer to
        /// tables with no prefix.
        /// </summary>
        protected string DBName = "";
        /// <summary>
        /// The device serial. It filters the SQL statements and is the first half of every HasSend
        /// throttle key, "serial_comid".
        /// </summary>
        protected string Ssn = "";
        /// <summary>
        /// Pending command rows loaded once by the constructor. DtSelectTop rewrites some of these
        /// rows in place, so later calls on the same instance see the changed values.
        /// </summary>
        protected DataTable dtCommand = new DataTable();
        /// <summary>
        /// A running total of rows fetched by GetAddempsItem and GetDownjl, counted before any row
        /// is rejected. This class never resets it.
        /// </summary>
        public int count = 0;
        #endregion
        /// <summary>
        /// Only sets DBName and Ssn. dtCommand keeps its empty initial table and LTPCacheInfo stays
        /// null, so every Get method here finds no rows and GetAddempsItem can only continue tasks
        /// already held in PersonRegistLock.
        /// </summary>
        public GetRequest(string _DBName, string _Sn)
        {
            DBName = _DBName;
            Ssn = _Sn;
        }
        /// <summary>
        /// Loads the terminal's unsent commands (OperSing=0) into dtCommand. The query form depends
        /// on SiteAndAttendance, and any other mode yields an empty table.
        /// </summary>
        public GetRequest(LTPCache _LTPCacheInfo)
        {
            LTPCacheInfo = _LTPCacheInfo;
            Ssn = _LTPCacheInfo.machine_sn;
            if (SiteAndAttendance == "1")
            {
                DBName = _LTPCacheInfo.DBName;
                // int.Parse throws when Area is not an integer. The query runs only when this
                // cache check returns true; otherwise dtCommand is replaced with an empty table.
                if (cache.GetCacheHasCommad(SiteAndAttendance, int.Parse(_LTPCacheInfo.Area), DBName))
                {
                    // The placeholders are {0} the serial with its quotes doubled, {1} either
                    // "DBName." or nothing, {2} the devType, and {3} DeptID compared against
                    // Machines.Area. Rows come out oldest command id first. The start, endtime and
                    // face_template columns are empty strings, and FK is a constant 0.
                    string sql = string.Format(@"SELECT top 30  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mc.Area,'' as start,'' as endtime,
                ef.Status,mp.kaoqinhao AS user_id,ma.EmpCard AS ic,EF.Shenfenzheng AS id_card,
                ef.EmpPhotoNow,ma.yzfs AS enroll_type,'' as finger_template,'' as face_template,0 as FK,mc.edition, isnull(ef.ShoujiHaoma,'') AS phone
                FROM {1}dbo.MachineOperComm mp 
                INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
                left JOIN {1}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                where mp.OperSing=0 and mc.machine_sn='{0}' and  mc.devType={2} AND mc.Area='{3}'
                order by  mp.ID", SqlStr(_LTPCacheInfo.machine_sn), DBName == "" ? "" : DBName + ".", _LTPCacheInfo.devType, LTPCacheInfo.DeptID);
                    // Takes the first result table. Its column names are the aliases used by
                    // DtSelectTop and the Get methods.
                    dtCommand = DBUtility.DbHelperSQL.Query(sql).Tables[0];
                }
                else
                {
                    dtCommand = new DataTable();
                }
            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {
                // This form has no area filter. It inner-joins EmpInfo, so a command whose EmpID
                // has no EmpInfo row is not loaded. It adds the photo URL, the TimeID with its
                // three begin/end pairs formatted as hh:mm:ss, and FK. Rows are ordered by FK
                // descending and then by command id.
                DBName = _LTPCacheInfo.DBName;
                string sql = string.Format(@" SELECT top 30  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,
                ef.Status,mp.kaoqinhao AS user_id,ef.cardnumber AS ic,EF.Shenfenzheng AS id_card,r.ImageUrl AS EmpPhotoNow,'' as finger_template,ma.yzfs AS enroll_type,
                '' as start,'' as endtime,
                isnull(TimeID,1) as TimeID,CONVERT(VARCHAR(8),bTime1,108) as bTime1,CONVERT(VARCHAR(8),bTime2,108) as bTime2,CONVERT(VARCHAR(8),bTime3,108) as bTime3,
                CONVERT(VARCHAR(8),eTime1,108) as eTime1,CONVERT(VARCHAR(8),eTime2,108) as eTime2,CONVERT(VARCHAR(8),eTime3,108) as eTime3,ef.FK,mc.edition, isnull(ef.ShoujiHaoma,'') AS phone
                FROM {1}dbo.MachineOperComm mp 
                INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
                INNER JOIN {1}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}dbo.RsEmpPhoto r ON ef.EmpId=r.EmpID 
                left JOIN {1}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                left JOIN {1}dbo.wmAcTime time ON mp.TimeID=time.ID 
                where mp.OperSing=0 and mc.machine_sn='{0}' and  mc.devType={2}  
                order by   ef.FK desc,mp.ID", SqlStr(_LTPCacheInfo.machine_sn), DBName == "" ? "" : DBName + ".", _LTPCacheInfo.devType);
                // TimeID falls back to 1 through isnull when the command has none. GetAddempsItem
                // reads 1 as the whole-day slot.
                dtCommand = DBUtility.DbHelperSQL.Query(sql).Tables[0];
            }
            else
            {
                // In an unknown mode no rows are loaded, so the Get methods return empty strings.
                dtCommand = new DataTable();
            }
        }
        /// <summary>
        /// Builds no command list. Every Get method then finds no rows; Ssn is the terminal's
        /// serial, as in the other constructors.
        /// </summary>
        public GetRequest(LTPCache _LTPCacheInfo, bool bol)
        {
            LTPCacheInfo = _LTPCacheInfo;
            DBName = _LTPCacheInfo.DBName;
            Ssn = _LTPCacheInfo.machine_sn;
            dtCommand = new DataTable();
        }
        /// <summary>
        /// 在从DB查询前N条指令
        /// </summary>
        /// <param name="TopItem"></param>
        /// <param name="CommandNum">读取指令</param>
        /// <returns></returns>
        public static DataTable DtSelectTop(int TopItem, int CommandNum, DataTable oDT)
        {
            //-堆栈溢出异常，修改成克隆一个表
            DataTable dtResult = oDT == null ? null : oDT.Clone();
            // A null source gives a new table with no columns. An empty source gives the cloned
            // schema with no rows. Either way the caller sees Rows.Count == 0.
            if (oDT == null)
            {
                dtResult = new DataTable();
                return dtResult;
            }
            else if (oDT.Rows.Count == 0)
            {
                return dtResult;
            }
            else
            {
                // The filter compares CommandNum as text. The DataRows returned belong to oDT
                // itself, so the field edits below persist in the caller's table.
                DataRow[] dataArr = oDT.Select(string.Format("CommandNum='{0}'", CommandNum));
                int TotalRow = dataArr.Length;
                DataRow myDR = null;
                string edition = "";
                string end = "";
                string start = "";
                // The loop runs TopItem times and skips indices past the match count. With TopItem
                // 5 and 2 matches, only rows 0 and 1 are imported, in the order the constructor's
                // ORDER BY produced.
                for (int i = 0; i < TopItem; i++)
                {
                    // continue rather than break keeps the loop harmless once the matches run out.
                    // Each extra pass does nothing.
                    if (i > TotalRow - 1) { continue; }
                    myDR = dataArr[i];
                    edition = myDR["edition"].ToString();
                    if (CommandNum == 101)
                    {
                        // The end and start locals hold the old values but are not read again. The
                        // row's own start and endtime cells are overwritten on the next lines.
                        end = myDR["endtime"].ToString();
                        start = myDR["start"].ToString();
                        // For command 101 the range opens at 00:01:01 on day 1 of the month six
                        // months before today, and closes at 23:59:59 tomorrow. If today is the
                        // 20th of month 8, start is the 1st of month 2.
                        myDR["start"] = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01 00:01:01");
                        myDR["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                        dataArr[i]["comtype"] = 101;            //间歇下发要修改指令
                    }
                    else if (CommandNum == 102)
                    {
                        end = myDR["endtime"].ToString();
                        start = myDR["start"].ToString();
                        // Command 102 uses the same form but goes back two months. Its comtype is
                        // left as loaded.
                        myDR["start"] = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01 00:01:01");
                        myDR["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                    }
                    else if (CommandNum == 203)
                    {
                        end = myDR["endtime"].ToString();
                        start = myDR["start"].ToString();
                        // Command 203 starts two days before today at 00:01:01, keeping the day of
                        // the month, and also ends tomorrow at 23:59:59.
                        myDR["start"] = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd 00:01:01");
                        myDR["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                        dataArr[i]["comtype"] = 203;            //间歇下发要修改指令
                    }
                    // ImportRow copies the row, with the values just written, into the cloned
                    // result table. That leaves dataArr[i] in oDT unchanged by later column
                    // removal.
                    dtResult.ImportRow(dataArr[i]);
                }

                //-如果是读取指令的话，那就先只保留需要的列
                List<string> dcNames = new List<string>();
                
                // Each listed command number keeps only the columns its payload needs. Numbers not
                // listed fall to default, leave dcNames empty, and keep every column.
                switch (CommandNum)
                {
                    case 107: dcNames.Add("comid"); dcNames.Add("comtype"); break;
                    case 100: dcNames.Add("comid"); dcNames.Add("comtype"); break;
                    case 114: dcNames.Add("comid"); dcNames.Add("comtype"); break;
                    case 119: dcNames.Add("comid"); dcNames.Add("comtype"); break;
                    case 133: dcNames.Add("comid"); dcNames.Add("comtype"); break;

                    case 117: dcNames.Add("comid"); dcNames.Add("comtype"); break;
                    case 201: dcNames.Add("comid"); dcNames.Add("comtype"); break;
                    case 111: dcNames.Add("comid"); dcNames.Add("comtype"); break;

                    case 106: dcNames.Add("comid"); dcNames.Add("comtype"); dcNames.Add("name"); dcNames.Add("user_id"); break;
                    case 103: dcNames.Add("comid"); dcNames.Add("comtype"); dcNames.Add("name"); dcNames.Add("user_id"); break;

                    case 101: dcNames.Add("comid"); dcNames.Add("comtype"); dcNames.Add("start"); dcNames.Add("endtime"); break;
                    case 102: dcNames.Add("comid"); dcNames.Add("comtype"); dcNames.Add("start"); dcNames.Add("endtime"); break;
                    case 203: dcNames.Add("comid"); dcNames.Add("comtype"); dcNames.Add("start"); dcNames.Add("endtime"); break;

                    //人员注册
                    case 105:
                        dcNames.Add("EmpID"); dcNames.Add("comid"); dcNames.Add("comtype"); dcNames.Add("name");
                        dcNames.Add("Status"); dcNames.Add("user_id"); dcNames.Add("ic");
                        dcNames.Add("id_card"); dcNames.Add("phone");
                        dcNames.Add("enroll_type"); dcNames.Add("face_template"); dcNames.Add("finger_template"); dcNames.Add("EmpPhotoNow");
                        dcNames.Add("Shenfenzheng");
                        // FK and TimeID are checked first because only the second constructor
                        // query returns them. Asking for a missing column is harmless anyway,
                        // since only existing columns are removed.
                        if (oDT.Columns.Contains("FK")) { dcNames.Add("FK"); }
                        if (oDT.Columns.Contains("TimeID"))
                        { dcNames.Add("TimeID"); dcNames.Add("bTime1"); dcNames.Add("bTime2"); dcNames.Add("bTime3"); dcNames.Add("eTime1"); dcNames.Add("eTime2"); dcNames.Add("eTime3"); }
                        break;
                    default:
                        break;
                }
                // Pruning acts on dtResult only. oDT keeps its full set of columns.
                if (dcNames.Count > 0)
                {
                    string colName = "";
                    // The loop walks the columns from last to first, so removing one does not
                    // shift the indices still to be visited.
                    for (int i = dtResult.Columns.Count - 1; i >= 0; i--)
                    {
                        colName = dtResult.Columns[i].ColumnName;
                        if (!dcNames.Contains(colName)) { dtResult.Columns.Remove(colName); }
                    }
                }
            }
            return dtResult;
        }

        /// <summary>
        /// Plain Regex.Match. match is a pattern, not a literal, and a null value or pattern
        /// throws.
        /// </summary>
        public bool Match(string value, string match)
        {
            return System.Text.RegularExpressions.Regex.Match(value, match).Success;
        }
        /// <summary>
        /// Pads src to len by repeating addC, appending when isAppend is true and prepending
        /// otherwise. formatTxt("7", 3, "0", false) gives "007". A null src is treated as "", and a
        /// src already at or beyond len comes back unchanged.
        /// </summary>
        public static string formatTxt(string src, int len, string addC, bool isAppend)
        {
            if (src == null || src == "") src = "";
            string re = src;

            // The loop runs len - src.Length times whatever the length of addC. With addC "ab",
            // formatTxt("x", 3, "ab", true) gives "xabab".
            for (int i = len - re.Length; i > 0; i--)
            {
                if (isAppend) re += addC;
                else
                {
                    re = addC + re;
                }
            }
            return re;
        }

        /// <summary>
        /// 已生成未执行的任务
        /// </summary>
        /// <param name="taskNo"></param>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string GetTaskByNo(string taskNo, string sn)
        {
            // Reads the interface name recorded by SetTaskByNo under "TaskByNo_taskNo_sn". It
            // returns "" when nothing is cached under that key.
            string taskKey = $"TaskByNo_{taskNo}_{sn}";
            object Obj = LTP.Common.DataCache.GetCache(taskKey);
            string name = "";
            if (Obj != null)
            {
                name = Obj.ToString();
            }
            return name;
        }
        /// <summary>
        /// 设置任务
        /// </summary>
        /// <param name="taskNo"></param>
        /// <param name="sn"></param>
        /// <param name="taskName"></param>
        public void SetTaskByNo(string taskNo, string sn, string taskName)
        {
            string taskKey = $"TaskByNo_{taskNo}_{sn}";
            object Obj = LTP.Common.DataCache.GetCache(taskKey);
            try
            {
                // Stores the interface name under the same key form that GetTaskByNo reads, with
                // an expiry five minutes ahead. Any exception from the cache is swallowed, so a
                // failed store leaves GetTaskByNo returning "".
                LTP.Common.DataCache.SetCache(taskKey, taskName, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
            }
            catch (Exception ex)
            {

            }
            finally
            {

            }

        }
        /// <summary>
        /// 添加人员-批量
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string GetAddempsItem(string sn)
        {
            string re = "";
            Model.torvoZa.personRegist.personRegistStep stepInfo = null;
            List<Model.torvoZa.personRegist.personRegistStep> tmpMacTask = new List<Model.torvoZa.personRegist.personRegistStep>();
            // A non-empty list for this serial means a registration is in progress. That list is
            // reused, and no new commands are taken from dtCommand until it empties.
            if (PersonRegistLock.taskList.ContainsKey(sn) && PersonRegistLock.taskList[sn].Count > 0)
            {
                //继续判断,失败了就重新创建
                tmpMacTask = PersonRegistLock.taskList[sn];
                // The entry with the smallest comid is worked on first, whatever order the entries
                // were added in.
                stepInfo = tmpMacTask.OrderBy(c => c.comid).FirstOrDefault();
            }
            else
            {
                Model.torvoZa.personRegist.personRegistStep tmpMacEmp = new Model.torvoZa.personRegist.personRegistStep();
                string strPeopTime = "";
                string myCommanID = "";
                
                // commType is overwritten from every row read. Its initial value is not used
                // afterwards.
                int commType = 10;         //默认为广播
                int itemNum = 0;
                #region -联网-
                string IC = "";
                string facePhoto = "";//现场照路径
                string curType = "";

                long tmp1 = 0;
                // Mode "1" builds entries from the first query form. Every other mode takes the
                // else branch below, which expects the FK and TimeID columns.
                if (SiteAndAttendance.Equals("1"))
                {
                    // Takes up to TOPcount AEmp rows. Each row that passes the checks becomes one
                    // personRegistStep, with steps 0 to 3 starting unfinished.
                    DataTable dtTop = DtSelectTop(TOPcount, (int)Model.CommandNum.AEmp, dtCommand);
                    if (dtTop.Rows.Count > 0)
                    {
                        // count grows by every row fetched, including rows rejected below.
                        count = count + dtTop.Rows.Count;
                        for (int i = 0; i < dtTop.Rows.Count; i++)
                        {
                            myCommanID = dtTop.Rows[i]["comid"].ToString();
                            commType = int.Parse(dtTop.Rows[i]["comtype"].ToString());
                            try
                            {
                                tmpMacEmp = new Model.torvoZa.personRegist.personRegistStep();
                                tmpMacEmp.comid = int.Parse(dtTop.Rows[i]["comid"].ToString());
                                tmpMacEmp.stepNum = 0;
                                tmpMacEmp.key = "" + tmpMacEmp.comid + "_" + DBName;
                                tmpMacEmp.stepMsg = "人员注册";
                                tmpMacEmp.steup1 = false;   //等待创建人员
                                tmpMacEmp.steup2 = false;   //等待创建通行时间段
                                tmpMacEmp.steup3 = false;   //等待创建人员有效期
                                tmpMacEmp.steup4 = false;   //等待下发现场照片
                                tmpMacEmp.stepObj1 = new Model.torvoZa.personRegist.personObj();
                                tmpMacEmp.stepObj1.person = new Model.torvoZa.personRegist.personInfo();
                                tmpMacEmp.stepObj2 = new Model.torvoZa.personRegist.createPasstime();
                                tmpMacEmp.stepObj2.passtime = new Model.torvoZa.personRegist.passtimeInfo();
                                tmpMacEmp.stepObj3 = new Model.torvoZa.personRegist.permissionsCreate(); //人员有效期
                                tmpMacEmp.stepObj4 = new Model.torvoZa.personRegist.face();
                                tmpMacEmp.stepObj1.person.id = dtTop.Rows[i]["user_id"].ToString().Trim();
                                tmpMacEmp.stepObj1.person.name = dtTop.Rows[i]["name"].ToString().Trim();
                                IC = dtTop.Rows[i]["ic"].ToString();
                                // An "0" card value is treated as no card.
                                if (IC == "0") IC = "";
                                if (IC != ""&&IC!="0")
                                {
                                    // A card value that parses as a long and has at most ten
                                    // characters is kept. For example, "1234567" is kept.
                                    if (long.TryParse(IC, out tmp1) && IC.Length <= 10) { }
                                    else
                                    {
                                        // In this mode a non-numeric or overlong value of 15 or 18
                                        // characters is dropped and the person is still registered
                                        // without a card. Any other bad value fails the command
                                        // with -100 and moves to the next row.
                                        if (IC.Length == 15 || IC.Length == 18)
                                        {
                                            IC = "";
                                        }
                                        else
                                        {
                                            Update(-100, myCommanID, string.Format("IC卡{0}必须为10位以内整数", IC)); continue;
                                        }
                                    }
                                }
                                // The person must be active (Status "1"). Otherwise the command is
                                // closed with -100 and no entry is built.
                                if (dtTop.Rows[i]["Status"].ToString() != "1")//0=删除，1=在职，2=离职
                                {
                                    Update(-100, myCommanID, "人员已删除或离职"); continue;
                                }
                                tmpMacEmp.stepObj1.person.idcardNum = IC;
                                tmpMacEmp.stepObj1.person.iDNumber = dtTop.Rows[i]["id_card"].ToString().Trim();
                                tmpMacEmp.stepObj1.person.phone = dtTop.Rows[i]["phone"].ToString().Trim();

                                curType = dtTop.Rows[i]["enroll_type"].ToString();
                                // These are the permission defaults. The enroll_type branches
                                // below lower the ones that mode does not use. Types other than 0,
                                // 5, 2 and 3 keep the defaults and pass no credential check.
                                tmpMacEmp.stepObj1.person.facePermission = 2;
                                tmpMacEmp.stepObj1.person.idCardPermission = 2;
                                tmpMacEmp.stepObj1.person.faceAndCardPermission = 1;
                                tmpMacEmp.stepObj1.person.iDPermission = 1;

                                facePhoto = dtTop.Rows[i]["EmpPhotoNow"].ToString();

                                // Each enroll_type requires its credential. Type 0 needs a photo,
                                // type 5 a card, type 2 both, and type 3 either one. A command
                                // whose credential is missing is closed with -100.
                                if (curType == "0")//0是人脸
                                {
                                    tmpMacEmp.stepObj1.person.idCardPermission = 1;
                                    if (string.IsNullOrEmpty(facePhoto))
                                    {
                                        Update(-100, myCommanID, "验证方式为人脸，但无注册照"); continue;
                                    }
                                }                                
                                else if (curType == "5")//5是卡号
                                {
                                    tmpMacEmp.stepObj1.person.facePermission = 1;
                                    if (string.IsNullOrEmpty(IC))
                                    {
                                        Update(-100, myCommanID, "验证方式为卡号，但无卡号"); continue;
                                    }
                                }
                                else if (curType == "2")
                                {
                                    tmpMacEmp.stepObj1.person.faceAndCardPermission = 2;
                                    tmpMacEmp.stepObj1.person.facePermission = 1;
                                    tmpMacEmp.stepObj1.person.idCardPermission = 1;
                                    if (string.IsNullOrEmpty(IC) || string.IsNullOrEmpty(facePhoto))
                                    {
                                        Update(-100, myCommanID, "验证方式为人脸卡号，无卡号或人脸"); continue;
                                    }
                                }
                                else if (curType == "3")
                                {
                                    //功能要求id卡号或人脸 任一成功，即通行
                                    if (string.IsNullOrEmpty(IC) && string.IsNullOrEmpty(facePhoto))
                                    {
                                        Update(-100, myCommanID, "验证方式为人脸或卡号，无卡号和人脸"); continue;
                                    }
                                }
                                // This runs after the branches, so passwordPermission is always 1.
                                // Every person gets the same validity end, and in this mode always
                                // the whole-day pass time.
                                tmpMacEmp.stepObj1.person.passwordPermission = 1;
                                tmpMacEmp.stepObj3.time = "2099-12-31 23:59:59";
                                tmpMacEmp.stepObj3.personId = tmpMacEmp.stepObj1.person.id;

                                tmpMacEmp.stepObj2.passtime.passtime = "00:00:00,23:59:59";
                                tmpMacEmp.stepObj2.passtime.personId = tmpMacEmp.stepObj1.person.id;
                                //首次下发头像
                                if (facePhoto == "")
                                {
                                    // With no photo there is no face step. stepObj4 is null and
                                    // steup4 is marked done, so step 3 later finishes the command
                                    // as a success without sending anything.
                                    tmpMacEmp.stepObj4 = null;
                                    tmpMacEmp.steup4 = true;
                                }
                                else
                                {
                                    // The photo path is appended to BSUrl with a slash and no
                                    // trimming. A path that already starts with "/" therefore
                                    // gives a double slash, unlike the channel branch.
                                    tmpMacEmp.stepObj4.url = DBUtility.Util.BSUrl+ "/" + facePhoto;
                                    tmpMacEmp.stepObj4.base64 = "";
                                    tmpMacEmp.stepObj4.faceId = tmpMacEmp.stepObj1.person.id;
                                    tmpMacEmp.stepObj4.personId = tmpMacEmp.stepObj1.person.id;
                                    tmpMacEmp.stepObj4.isEasyWay = false;
                                }
                                // Only rows that passed every check reach the list. Rejected rows
                                // were already written back to the database.
                                tmpMacTask.Add(tmpMacEmp);
                            }
                            catch (Exception e)
                            {
                                // The command is written back with OperSing 0, which is the unsent
                                // state the constructor selects. It can therefore be loaded again
                                // by a later instance.
                                Update(0, myCommanID, "人员下发异常:" + e.Message); continue;
                            }
                        }
                    }
                }
                #endregion
                #region -通道-
                else
                {
                    // This is the same AEmp selection for modes other than "1". These rows carry
                    // FK, the photo URL from RsEmpPhoto, and TimeID with its slot times.
                    DataTable dtTop = DtSelectTop(TOPcount, (int)Model.CommandNum.AEmp, dtCommand);
                    if (dtTop.Rows.Count > 0)
                    {
                        count = count + dtTop.Rows.Count;
                        int tempTimeID = 0;
                        bool bfk = false;

                        for (int i = 0; i < dtTop.Rows.Count; i++)
                        {
                            myCommanID = dtTop.Rows[i]["comid"].ToString();
                            commType = int.Parse(dtTop.Rows[i]["comtype"].ToString());

                            try
                            {
                                //该处直接用临时表中的DEL状态标记去判断
                                bfk = bool.Parse(dtTop.Rows[i]["FK"].ToString());

                                tmpMacEmp = new Model.torvoZa.personRegist.personRegistStep();
                                tmpMacEmp.comid = int.Parse(dtTop.Rows[i]["comid"].ToString());
                                tmpMacEmp.stepMsg = "人员注册";
                                tmpMacEmp.stepNum = 0;
                                tmpMacEmp.key = "" + tmpMacEmp.comid + "_" + DBName;
                                tmpMacEmp.stepMsg = "人员注册";
                                tmpMacEmp.steup1 = false;   //等待创建人员
                                tmpMacEmp.steup2 = false;   //等待创建通行时间段
                                tmpMacEmp.steup3 = false;   //等待创建人员有效期
                                tmpMacEmp.steup4 = false;   //等待下发现场照片
                                tmpMacEmp.stepObj1 = new Model.torvoZa.personRegist.personObj();
                                tmpMacEmp.stepObj1.person = new Model.torvoZa.personRegist.personInfo();
                                tmpMacEmp.stepObj2 = new Model.torvoZa.personRegist.createPasstime();
                                tmpMacEmp.stepObj2.passtime = new Model.torvoZa.personRegist.passtimeInfo();
                                tmpMacEmp.stepObj3 = new Model.torvoZa.personRegist.permissionsCreate(); //人员有效期
                                tmpMacEmp.stepObj4 = new Model.torvoZa.personRegist.face();
                                tmpMacEmp.stepObj1.person.id = dtTop.Rows[i]["user_id"].ToString().Trim();
                                tmpMacEmp.stepObj1.person.name = dtTop.Rows[i]["name"].ToString().Trim();
                                IC = dtTop.Rows[i]["ic"].ToString();
                                if (IC == "0") IC = "";
                                if(IC!="" && IC != "0")
                                {
                                    if (long.TryParse(IC, out tmp1) && IC.Length <= 10) { }
                                    else
                                    {
                                        // bfk comes from bool.Parse of the FK column, and a value
                                        // that is not "True" or "False" throws into the catch
                                        // below. When bfk is true, a card value containing "FK" is
                                        // dropped instead of failing the command. Any other bad
                                        // card value still fails with -100.
                                        if (bfk == true && IC.IndexOf("FK") >= 0) { IC = ""; }
                                        else { Update(-100, myCommanID, string.Format("IC卡{0}必须为10位以内整数", IC)); continue; }
                                    }
                                }
                                // When bfk is true the Status check is skipped, so the entry is
                                // built whatever the person's status.
                                if (dtTop.Rows[i]["Status"].ToString() != "1" && bfk != true) //0=删除，1=在职，2=离职
                                {
                                    Update(-100, myCommanID, "人员已删除或离职"); continue;
                                }
                                tmpMacEmp.stepObj1.person.idcardNum = IC;
                                tmpMacEmp.stepObj1.person.iDNumber = dtTop.Rows[i]["id_card"].ToString().Trim();
                                tmpMacEmp.stepObj1.person.phone = dtTop.Rows[i]["phone"].ToString().Trim();
                                curType = dtTop.Rows[i]["enroll_type"].ToString();
                                tmpMacEmp.stepObj1.person.facePermission = 2;
                                tmpMacEmp.stepObj1.person.idCardPermission = 2;
                                // This branch also defaults password and finger permissions to 2.
                                // Type 2 lowers both to 1, and passwordPermission is forced to 1
                                // after the branches in every case.
                                tmpMacEmp.stepObj1.person.passwordPermission = 2;
                                tmpMacEmp.stepObj1.person.fingerPermission = 2;
                                tmpMacEmp.stepObj1.person.faceAndCardPermission = 1;
                                tmpMacEmp.stepObj1.person.iDPermission = 1;
                                tmpMacEmp.stepObj1.person.tag = "";
                                facePhoto = dtTop.Rows[i]["EmpPhotoNow"].ToString();

                                if (curType == "0")//0是人脸
                                {
                                    tmpMacEmp.stepObj1.person.idCardPermission = 1;
                                    if (string.IsNullOrEmpty(facePhoto))
                                    {
                                        Update(-100, myCommanID, "验证方式为人脸，但无注册照"); continue;
                                    }
                                }
                                else if (curType == "5")//5是卡号
                                {
                                    tmpMacEmp.stepObj1.person.facePermission = 1;
                                    if (string.IsNullOrEmpty(IC))
                                    {
                                        Update(-100, myCommanID, "验证方式为卡号，但无卡号"); continue;
                                    }
                                }
                                else if (curType == "2")
                                {
                                    tmpMacEmp.stepObj1.person.faceAndCardPermission = 2;
                                    tmpMacEmp.stepObj1.person.facePermission = 1;
                                    tmpMacEmp.stepObj1.person.idCardPermission = 1;
                                    tmpMacEmp.stepObj1.person.passwordPermission = 1;
                                    tmpMacEmp.stepObj1.person.fingerPermission = 1;
                                    if (string.IsNullOrEmpty(IC) || string.IsNullOrEmpty(facePhoto))
                                    {
                                        Update(-100, myCommanID, "验证方式为人脸卡号，无卡号或人脸"); continue;
                                    }
                                }
                                else if (curType == "3")
                                {
                                    //功能要求id卡号或人脸 任一成功，即通行
                                    if (string.IsNullOrEmpty(IC) && string.IsNullOrEmpty(facePhoto))
                                    {
                                        Update(-100, myCommanID, "验证方式为人脸或卡号，无卡号和人脸"); continue;
                                    }
                                }
                                // Password permission and the validity end are the same for every
                                // person, as in the mode "1" branch.
                                tmpMacEmp.stepObj1.person.passwordPermission = 1;
                                tmpMacEmp.stepObj3.time = "2099-12-31 23:59:59";
                                tmpMacEmp.stepObj3.personId = tmpMacEmp.stepObj1.person.id;

                                // TimeID picks the pass time. 0 gives a two-second window, 1 gives
                                // the whole day, and above 1 builds the string from the slot
                                // pairs. A negative value keeps the whole-day default set on the
                                // next line.
                                tempTimeID = int.Parse(dtTop.Rows[i]["TimeID"].ToString());
                                strPeopTime = "00:00:00,23:59:59";
                                if (tempTimeID == 0)
                                {
                                    strPeopTime = "00:00:01,00:00:02";//禁止通行    
                                }
                                else if (tempTimeID == 1)
                                {
                                    strPeopTime = "00:00:00,23:59:59";//-无限制通行
                                }
                                else if (tempTimeID > 1)//自定义时间段
                                {
                                    // Only pairs whose begin and end differ are added, each
                                    // followed by a comma. An empty pair is skipped because ""
                                    // equals "".
                                    strPeopTime = "";
                                    string strB1 = dtTop.Rows[i]["bTime1"].ToString();
                                    string strB2 = dtTop.Rows[i]["bTime2"].ToString();
                                    string strB3 = dtTop.Rows[i]["bTime3"].ToString();
                                    string strE1 = dtTop.Rows[i]["eTime1"].ToString();
                                    string strE2 = dtTop.Rows[i]["eTime2"].ToString();
                                    string strE3 = dtTop.Rows[i]["eTime3"].ToString();

                                    // For example, bTime1 08:00:00 and eTime1 12:00:00 with both
                                    // other pairs empty give "08:00:00,12:00:00,", and the
                                    // trailing comma is trimmed below.
                                    if (strB1 != strE1)
                                    {
                                        strPeopTime += $"{strB1},{strE1},";
                                    }

                                    if (strB2 != strE2)
                                    {
                                        strPeopTime += $"{strB2},{strE2},";
                                    }

                                    if (strB3 != strE3)
                                    {
                                        strPeopTime += $"{strB3},{strE3},";
                                    }
                                }
                                // A custom slot whose three pairs are all equal leaves the string
                                // empty. It then falls back to the whole day.
                                if (strPeopTime == "")
                                {
                                    strPeopTime = "00:00:00,23:59:59";
                                }
                                // Trim(',') removes the trailing separator left by the pair loop.
                                tmpMacEmp.stepObj2.passtime.passtime = strPeopTime.Trim(',');
                                tmpMacEmp.stepObj2.passtime.personId = tmpMacEmp.stepObj1.person.id;


                                //首次下发头像
                                if (facePhoto == "")
                                {
                                    tmpMacEmp.stepObj4 = null;
                                    tmpMacEmp.steup4 = true;
                                }
                                else
                                {
                                    // Leading and trailing slashes are trimmed from the photo path
                                    // before joining. "/upload/p.jpg" becomes BSUrl +
                                    // "/upload/p.jpg".
                                    tmpMacEmp.stepObj4.url = DBUtility.Util.BSUrl + "/" + facePhoto.Trim('/');
                                    tmpMacEmp.stepObj4.base64 = "";
                                    tmpMacEmp.stepObj4.faceId = tmpMacEmp.stepObj1.person.id;
                                    tmpMacEmp.stepObj4.personId = tmpMacEmp.stepObj1.person.id;
                                    tmpMacEmp.stepObj4.isEasyWay = false;
                                }
                                tmpMacTask.Add(tmpMacEmp);
                            }
                            catch (Exception e)
                            {
                                // The command is written back with OperSing 0. Parse errors on
                                // comid, FK or TimeID land here, as do missing columns.
                                Update(0, myCommanID, "人员下发异常:" + e.Message); continue;
                            }
                        }
                    }
                }
                #endregion

                // The new list is ordered by comid, like the reused one. If every row was
                // rejected, stepInfo is null and nothing is stored for this serial.
                stepInfo = tmpMacTask.OrderBy(c => c.comid).FirstOrDefault();
            }
            if (stepInfo != null)
            {
                // stepNum picks which step object is serialised. This method moves stepNum forward
                // only from 1 to 2 and from 2 to 3, when those steps have nothing to send.
                // Otherwise the same step's payload is built on each call.
                if (stepInfo.stepNum == 0)
                {
                    if (stepInfo.stepObj1 != null)
                    {
                        // taskNo carries the comid, so a reply can be matched back to this
                        // command.
                        stepInfo.stepObj1.taskNo = stepInfo.comid.ToString();
                        stepInfo.stepObj1.result = true;
                        if (string.IsNullOrWhiteSpace(stepInfo.stepObj1.interfaceName))
                        {
                            stepInfo.stepObj1.interfaceName = TaskEnum.personcreate;
                        }
                        re = Newtonsoft.Json.JsonConvert.SerializeObject(stepInfo.stepObj1);
                        // Records the interface name under comid and serial, so GetTaskByNo can
                        // report which step was last issued.
                        SetTaskByNo(stepInfo.comid.ToString(), sn, stepInfo.stepObj1.interfaceName);
                    }
                    else
                    {
                        // A step-0 entry without a person object is dropped, and the command is
                        // closed with -1.
                        tmpMacTask.Remove(stepInfo);
                        Update(-1, stepInfo.comid.ToString(), "人员无效");
                    }

                }
                else if (stepInfo.stepNum == 1)
                {
                    //时段创建
                    if (stepInfo.stepObj2 != null && stepInfo.stepObj2.passtime != null && !string.IsNullOrEmpty(stepInfo.stepObj2.passtime.passtime))
                    {
                        stepInfo.stepObj2.taskNo = stepInfo.comid.ToString();
                        stepInfo.stepObj2.result = true;
                        stepInfo.stepObj2.interfaceName = TaskEnum.createPasstime;
                        re = Newtonsoft.Json.JsonConvert.SerializeObject(stepInfo.stepObj2);
                        SetTaskByNo(stepInfo.comid.ToString(), sn, TaskEnum.createPasstime);
                    }
                    else
                    {
                        // With no pass-time data the step is skipped. This call returns "" and the
                        // next call handles step 2.
                        stepInfo.stepNum = 2;
                    }
                }
                //人员有效期
                else if (stepInfo.stepNum == 2)
                {
                    if (stepInfo.stepObj3 != null && !string.IsNullOrEmpty(stepInfo.stepObj3.time))
                    {
                        stepInfo.stepObj3.taskNo = stepInfo.comid.ToString();
                        stepInfo.stepObj3.result = true;
                        stepInfo.stepObj3.interfaceName = TaskEnum.permissionsCreate;
                        re = Newtonsoft.Json.JsonConvert.SerializeObject(stepInfo.stepObj3);
                        SetTaskByNo(stepInfo.comid.ToString(), sn, TaskEnum.permissionsCreate);
                    }
                    else
                    {
                        // With no validity time the step is skipped to the face step, again
                        // returning "" for this call.
                        stepInfo.stepNum = 3;
                    }
                }
                //人脸创建
                else if (stepInfo.stepNum == 3)
                {
                    // A null stepObj4 means the person has no photo, as set when the entry was
                    // built.
                    if (stepInfo.stepObj4 != null)
                    {
                        stepInfo.stepObj4.taskNo = stepInfo.comid.ToString();
                        stepInfo.stepObj4.result = true;
                        if (string.IsNullOrWhiteSpace(stepInfo.stepObj4.interfaceName))
                        {
                            stepInfo.stepObj4.interfaceName = TaskEnum.facecreate;
                        }
                        re = Newtonsoft.Json.JsonConvert.SerializeObject(stepInfo.stepObj4);
                        SetTaskByNo(stepInfo.comid.ToString(), sn, stepInfo.stepObj4.interfaceName);
                    }
                    else
                    {
                        // The face step is the last one. Once there is nothing to send, the
                        // command is written back as successful and leaves the step list.
                        tmpMacTask.Remove(stepInfo);
                        UpdateSuccess(stepInfo.comid.ToString());
                    }
                }

                // The list is stored back under the serial, whether it was reused or newly built.
                // When it was reused this is the same list object, so any removal above is already
                // reflected.
                if (PersonRegistLock.taskList.ContainsKey(sn)) PersonRegistLock.taskList[sn] = tmpMacTask;
                else PersonRegistLock.taskList.Add(sn, tmpMacTask);
            }


            return re;
        }
        /// <summary>
        /// 任务完成的要删除
        /// </summary>
        public void RemoveEmpResTask(string machine_sn, string comid)
        {
            List<Model.torvoZa.personRegist.personRegistStep> tmpMacTask;
            Model.torvoZa.personRegist.personRegistStep mactask;
            if (PersonRegistLock.taskList.ContainsKey(machine_sn))
            {
                tmpMacTask = PersonRegistLock.taskList[machine_sn];
                // Matches on the comid converted to text. The first matching entry is removed, and
                // a serial or comid not found changes nothing.
                mactask = tmpMacTask.Where(c => c.comid.ToString().Equals(comid)).FirstOrDefault();
                if (mactask != null)
                {
                    PersonRegistLock.taskList[machine_sn].Remove(mactask);
                }
            }
        }
        /// <summary>
        /// 服务器时间
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string GetServertime(string sn)
        {
            string ret = "";
            // Only the first SYSTIME row is used. When HasSend reports a recent send, "" is
            // returned and no payload is built.
            DataTable dtTop = DtSelectTop(1, (int)Model.CommandNum.SYSTIME, dtCommand);
            if (dtTop.Rows.Count > 0)
            {
                string myCommanID = dtTop.Rows[0]["comid"].ToString();
                if (HasSend(myCommanID)) { return ret; }
                Model.torvoZa.taskInfo_setTime retObj = new Model.torvoZa.taskInfo_setTime(myCommanID, TaskEnum.setTime, true);
                // The timestamp is milliseconds since the Unix epoch in UTC, sent as a string.
                retObj.timestamp = CurrentUTCTimeStamp(true).ToString();
                ret = Newtonsoft.Json.JsonConvert.SerializeObject(retObj);
                SetTaskByNo(myCommanID, sn, TaskEnum.setTime);
            }
            return ret;
        }
        public Int64 CurrentUTCTimeStamp(bool isMinseconds = false)
        {
            var timeSpan = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Convert.ToInt64 rounds the double to the nearest whole number instead of truncating,
            // so 1.6 seconds gives 2.
            var timestamp = Convert.ToInt64(isMinseconds ? timeSpan.TotalMilliseconds : timeSpan.TotalSeconds);
            return timestamp;
        }
        /// <summary>
        /// 启动设备
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string GetStartdev(string sn, ref string comid)
        {
            // comid is cleared first, so the caller gets "" when there is no Startdev command. It
            // gets the id even when HasSend throttles the send and "" is returned.
            comid = "";
            string ret = "";
            DataTable dtTop = DtSelectTop(1, (int)Model.CommandNum.Startdev, dtCommand);
            if (dtTop.Rows.Count > 0)
            {
                comid = dtTop.Rows[0]["comid"].ToString();
                if (HasSend(comid)) { return ret; }
                Model.torvoZa.taskInfo_back retObj = new Model.torvoZa.taskInfo_back(comid, TaskEnum.restartDevice, true);
                ret = Newtonsoft.Json.JsonConvert.SerializeObject(retObj);
                SetTaskByNo(comid, sn, TaskEnum.restartDevice);
            }
            return ret;
        }

        /// <summary>
        /// 复位设备
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string DeleteAllData(string sn)
        {
            string ret = "";
            DataTable dtTop = DtSelectTop(1, (int)Model.CommandNum.CSJ, dtCommand);
            if (dtTop.Rows.Count > 0)
            {
                string myCommanID = dtTop.Rows[0]["comid"].ToString();
                if (HasSend(myCommanID)) { return ret; }
                Model.torvoZa.taskInfo_deleteAllData retObj = new Model.torvoZa.taskInfo_deleteAllData(myCommanID, TaskEnum.devicereset, true);
                // The reset task is sent with delete set to false on every call.
                retObj.delete = false;
                ret = Newtonsoft.Json.JsonConvert.SerializeObject(retObj);
                SetTaskByNo(myCommanID, sn, TaskEnum.devicereset);
            }
            return ret;
        }



        /// <summary>
        /// 删除所有人员-测试用
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string DeleteAllEmp(string sn)
        {
            string ret ="";
            DataTable dtTop = DtSelectTop(1, (int)Model.CommandNum.BDelPerson, dtCommand);
            if (dtTop.Rows.Count > 0)
            {
                string myCommanID = dtTop.Rows[0]["comid"].ToString();
                if (HasSend(myCommanID)) { return ret; }
               
                Model.torvoZa.taskInfo_deleteAllEmp retObj = new Model.torvoZa.taskInfo_deleteAllEmp(myCommanID, TaskEnum.persondelete, true);
                // id and personId are both "-1" on the person-delete task.
                retObj.personId = retObj.id = "-1";
                ret = Newtonsoft.Json.JsonConvert.SerializeObject(retObj);
                SetTaskByNo(myCommanID, sn, TaskEnum.persondelete);
            }
            return ret;
        }
        /// <summary>
        /// 删除人员
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string DeleteEmp(string sn)
        {
            string ret = "";
            DataTable dtTop = DtSelectTop(1, (int)Model.CommandNum.DEMP, dtCommand);
            if (dtTop.Rows.Count > 0)
            {
                string ids = "";
                string users = "";
                // DtSelectTop is asked for one row here, so the loop runs at most once and ids and
                // users each hold a single value.
                for(int i = 0; i < dtTop.Rows.Count; i++)
                {
                    ids = ids + "," + dtTop.Rows[0]["comid"].ToString();
                    users = users + "," + dtTop.Rows[0]["user_id"].ToString();
                }
                ids = ids.Trim(',');
                users = users.Trim(',');
                // The throttle key uses the ids string. UpdateIn clears the key built from the
                // same string.
                if (HasSend(ids)) { return ret; }
                Model.torvoZa.taskInfo_deleteAllEmp retObj = new Model.torvoZa.taskInfo_deleteAllEmp(ids.Trim(','), TaskEnum.persondelete, true);
                retObj.personId = retObj.id = users.Trim(',');
                ret = Newtonsoft.Json.JsonConvert.SerializeObject(retObj);
                SetTaskByNo(ids, sn, TaskEnum.persondelete);
            }
            return ret;
        }
        /// <summary>
        /// 开闸
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string GetOpenDoor(string sn)
        {
            string ret = "";
            // The command number 201 is written as a literal rather than through Model.CommandNum.
            // Its payload has type 1 and a fixed greeting text.
            DataTable dtTop = DtSelectTop(1, 201, dtCommand);
            if (dtTop.Rows.Count > 0)
            {
                string myCommanID = dtTop.Rows[0]["comid"].ToString();
                if (HasSend(myCommanID)) { return ret; }
                Model.torvoZa.taskInfo_opendoor retObj = new Model.torvoZa.taskInfo_opendoor(myCommanID, TaskEnum.opendoor, true);
                retObj.type = 1;
                retObj.content = "您好";
                ret = Newtonsoft.Json.JsonConvert.SerializeObject(retObj);
                SetTaskByNo(myCommanID, sn, TaskEnum.opendoor);
            }
            return ret;
        }
        /// <summary>
        /// 下载设备参数
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string GetDevsInform(string sn)
        {
            string ret = "";
            // Up to TOPcount rows are selected, but only the first row's comid is sent and
            // throttled. Any other selected rows wait for later calls.
            DataTable dtTop = DtSelectTop(TOPcount, (int)Model.CommandNum.SDEV, dtCommand);
            if (dtTop.Rows.Count > 0)
            {
                string myCommanID = dtTop.Rows[0]["comid"].ToString();
                if (HasSend(myCommanID)) { return ret; }
                Model.torvoZa.taskInfo_back retObj = new Model.torvoZa.taskInfo_back(myCommanID, TaskEnum.information, true);
                ret = Newtonsoft.Json.JsonConvert.SerializeObject(retObj);
                SetTaskByNo(myCommanID, sn, TaskEnum.information);
            }
            return ret;
        }
        /// <summary>
        /// 任务完成的要删除
        /// </summary>
        public void RemoveMacEmpPageTask(string machine_sn, string comid)
        {
            List<Model.torvoZa.macperson.macpersonPage> tmpMacTask;
            Model.torvoZa.macperson.macpersonPage mactask;
            if (MacPersonLock.taskList.ContainsKey(machine_sn))
            {
                tmpMacTask = MacPersonLock.taskList[machine_sn];
                // Works like RemoveEmpResTask, but on the paged person-lookup lists held in
                // MacPersonLock.
                mactask = tmpMacTask.Where(c => c.comid.ToString().Equals(comid)).FirstOrDefault();
                if (mactask != null)
                {
                    MacPersonLock.taskList[machine_sn].Remove(mactask);
                }
            }
        }
        /// <summary>
        /// 全部人员识别--分页查询
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string GetDevsUser(string sn)
        {
            string re = "";
            Model.torvoZa.macperson.macpersonPage stepInfo = null;
            List<Model.torvoZa.macperson.macpersonPage> tmpMacTask = new List<Model.torvoZa.macperson.macpersonPage>();
            // A non-empty list for this serial continues the paged lookup. Each call sends the
            // next page of the entry with the smallest comid.
            if (MacPersonLock.taskList.ContainsKey(sn)&& MacPersonLock.taskList[sn].Count>0)
            {
                //继续判断,失败了就重新创建
                tmpMacTask = MacPersonLock.taskList[sn];
                stepInfo = tmpMacTask.OrderBy(c => c.comid).FirstOrDefault();
            }
            else
            {
                DataTable dtTop = DtSelectTop(1, (int)Model.CommandNum.SUSER, dtCommand);
                if (dtTop.Rows.Count > 0)
                {
                    stepInfo = new Model.torvoZa.macperson.macpersonPage();
                    stepInfo.comid = int.Parse(dtTop.Rows[0]["comid"].ToString());
                    stepInfo.key = "" + stepInfo.comid + "_" + DBName;
                    
                    // A throttled command returns "" before the entry is added, so nothing is
                    // stored for this serial.
                    if (HasSend(stepInfo.comid.ToString())) { return re; }

                    stepInfo.index = 0;
                    stepInfo.totalPage = 100;
                    stepInfo.stepObj1 = new Model.torvoZa.macperson.taskInfo_personfindByPage(stepInfo.comid.ToString(), TaskEnum.personfindByPage,true);
                    stepInfo.stepObj1.length = 500;
                    stepInfo.length = 500;
                    stepInfo.stepObj1.personId = "-1";
                    // index starts at -1 because it is incremented before each send, so the first
                    // page sent is 0. Pages are 500 people long, and personId "-1" is sent with
                    // them.
                    stepInfo.stepObj1.index = -1;
                    tmpMacTask.Add(stepInfo);
                }
            }
            if (stepInfo != null)
            {
                if (stepInfo.stepObj1 != null)
                {
                    // Every call moves the page forward by one. The first call sends 0, the second
                    // 1, and so on. This method never stops on totalPage; the entry leaves the
                    // list only through RemoveMacEmpPageTask, or when stepObj1 is null.
                    stepInfo.stepObj1.index = stepInfo.stepObj1.index + 1;
                    re = Newtonsoft.Json.JsonConvert.SerializeObject(stepInfo.stepObj1);
                    SetTaskByNo(stepInfo.comid.ToString(), sn, stepInfo.stepObj1.interfaceName);
                }
                else
                {
                    tmpMacTask.Remove(stepInfo);
                    Update(-1, stepInfo.comid.ToString(), "分页查询识别");
                }

                // The list is stored back under the serial so the next call finds it.
                if (MacPersonLock.taskList.ContainsKey(sn)) MacPersonLock.taskList[sn] = tmpMacTask;
                else MacPersonLock.taskList.Add(sn, tmpMacTask);
            }


            return re;
        }
        /// <summary>
        /// 任务完成的要删除
        /// </summary>
        public void RemoveDownJLPageTask(string machine_sn, string comid)
        {
            List<Model.torvoZa.attendance.attendancePage> tmpMacTask;
            Model.torvoZa.attendance.attendancePage mactask;
            if (AttendanceLock.taskList.ContainsKey(machine_sn))
            {
                tmpMacTask = AttendanceLock.taskList[machine_sn];
                mactask = tmpMacTask.Where(c => c.comid.ToString().Equals(comid)).FirstOrDefault();
                if (mactask != null)
                {
                    AttendanceLock.taskList[machine_sn].Remove(mactask);
                }
            }
        }
        /// <summary>
        /// 下载考勤记录
        /// </summary>
        /// <returns></returns>
        public string GetDownjl(string sn)
        {
            string re = "";
            Model.torvoZa.attendance.attendancePage stepInfo = null;
            List<Model.torvoZa.attendance.attendancePage> tmpMacTask = new List<Model.torvoZa.attendance.attendancePage>();
            if (AttendanceLock.taskList.ContainsKey(sn) && AttendanceLock.taskList[sn].Count > 0)
            {
                //继续判断,失败了就重新创建
                tmpMacTask = AttendanceLock.taskList[sn];
                stepInfo = tmpMacTask.OrderBy(c => c.comid).FirstOrDefault();
            }
            else
            {
                // The first pending command among DATDjl, QTXJL and HQJLBC, tried in that order,
                // starts a record download. Only one command is taken per call.
                DataTable dtTop = DtSelectTop(1, (int)Model.CommandNum.DATDjl, dtCommand);
                if (dtTop.Rows.Count == 0)
                {
                    dtTop = DtSelectTop(1, (int)Model.CommandNum.QTXJL, dtCommand);
                    if (dtTop.Rows.Count == 0)
                    {
                        dtTop = DtSelectTop(1, (int)Model.CommandNum.HQJLBC, dtCommand);
                    }
                }

                if (dtTop.Rows.Count > 0)
                {
                    stepInfo = new Model.torvoZa.attendance.attendancePage();
                    stepInfo.comid = int.Parse(dtTop.Rows[0]["comid"].ToString());
                    stepInfo.key = "" + stepInfo.comid + "_" + DBName;
                    stepInfo.stepObj1 = new Model.torvoZa.attendance.taskInfo_attendancefindByPage(stepInfo.comid.ToString(), TaskEnum.newFindRecords,true);
                    // A throttled command returns "" before the entry is added, so the next
                    // attempt builds a fresh entry.
                    if (HasSend(stepInfo.comid.ToString()))
                    { return re; }
                    // The time range comes straight from the row. DtSelectTop has already
                    // rewritten start and endtime for command numbers 101, 102 and 203.
                    stepInfo.stepObj1.startTime = dtTop.Rows[0]["start"].ToString();
                    stepInfo.stepObj1.endTime = dtTop.Rows[0]["endtime"].ToString();
                    stepInfo.stepObj1.order = 1;
                    stepInfo.stepObj1.model = -1;
                    stepInfo.index = 0;
                    // Records are paged 50 at a time in order 1 with model -1. Like the person
                    // lookup, index starts at -1 so the first page sent is 0.
                    stepInfo.totalPage = 100000;
                    stepInfo.stepObj1.length = 50;
                    stepInfo.length = 50;
                    stepInfo.stepObj1.personId = "-1";
                    stepInfo.stepObj1.index = -1;
                    tmpMacTask.Add(stepInfo);
                    re = Newtonsoft.Json.JsonConvert.SerializeObject(stepInfo);
                }
                // count grows by the rows fetched, which is at most one.
                count = count + dtTop.Rows.Count;
            }
            if (stepInfo != null)
            {
                if (stepInfo.stepObj1 != null)
                {
                    // The page index is bumped and the page request is serialised. This replaces
                    // any earlier value of re.
                    stepInfo.stepObj1.index = stepInfo.stepObj1.index + 1;
                    re = Newtonsoft.Json.JsonConvert.SerializeObject(stepInfo.stepObj1);
                    SetTaskByNo(stepInfo.comid.ToString(), sn, stepInfo.stepObj1.interfaceName);
                }
                else
                {
                    tmpMacTask.Remove(stepInfo);
                    Update(-1, stepInfo.comid.ToString(), "分页查询识别");
                }

                if (AttendanceLock.taskList.ContainsKey(sn)) AttendanceLock.taskList[sn] = tmpMacTask;
                else AttendanceLock.taskList.Add(sn, tmpMacTask);
            }


            return re;
        }
        #region 公共方法
        public bool HasSend(string comid)
        {
            // Uses a two-minute window.
            return HasSend(comid, 2);
        }
        /// <summary>
        /// Throttles repeat sends of the same command on one device. The key is device serial plus
        /// comid. On the first call the key is stored and false is returned. Later calls return
        /// true until more than min minutes have passed since the stored createTime. After that
        /// they return false and restart the clock. Every caller returns an empty task when this
        /// returns true.
        /// </summary>
        public bool HasSend(string comid,int min)
        {
            try
            {
                string key = Ssn + "_" + comid;
                if (!MacTaskLock.taskList.ContainsKey(key))
                {
                    MacTaskLock.taskList.Add(key, new MacTask(0));
                    return false;
                }
                else
                {
                    MacTask tmpMacTask = MacTaskLock.taskList[key];
                    // Minutes since the stored createTime. With min 2, a key stored at 10:00
                    // blocks a call at 10:01 (1 minute, not over 2). A call at 10:03 (3 minutes)
                    // is let through and restarts the clock.
                    double elapsedMinutes = new TimeSpan(DateTime.Now.Ticks - tmpMacTask.createTime.Ticks).TotalMinutes;
                    if (elapsedMinutes > min)
                    {
                        tmpMacTask.createTime = DateTime.Now;
                        MacTaskLock.taskList[key] = tmpMacTask;
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                DBUtility.LogManage.WriteLog11("HasSend任务执行判断异常", "HasSend任务执行判断异常" + ex.Message + ex.StackTrace);
                // If the check itself throws, the send is allowed rather than blocked.
                return false;
            }
            finally
            {
            }
        }
        /// <summary>
        /// 清除任务发送标记
        /// </summary>
        /// <param name="key"></param>
        public void RemoveSendKey(string key)
        {
            // key must be in the "serial_comid" form that HasSend builds, or nothing is removed.
            if (MacTaskLock.taskList.ContainsKey(key))
            {
                MacTaskLock.taskList.Remove(key);
            }
        }
        /// <summary>
        /// 执行成功，并更新到DB
        /// </summary>
        /// <param name="comid"></param>
        /// <returns></returns>
        public int UpdateSuccess(string comid)
        {
            // OperSing 1 marks success. In this file other callers write -100 for failed person
            // checks, -1 for invalid or unfinished tasks, and 0 to put a command back into the
            // unsent state.
            return Update(1, comid, "执行成功");
        }
        public int UpdateMacVer(string edition,int usercount,string ip,int DeptID)
        {
            string sql = "";
            // Mode "1" writes to the unprefixed Machines table filtered by serial and Area. Other
            // modes use the bracketed "[DBName]." prefix and filter by serial only.
            if (SiteAndAttendance.Equals("1"))
            {
                sql = string.Format("UPDATE Machines SET edition='{0}',usercount={1}, ip='{2}' WHERE machine_sn='{3}' and Area='{4}'", SqlStr(edition), usercount, SqlStr(ip), SqlStr(Ssn), DeptID);
            }
            else
            {
                sql = string.Format("UPDATE {0}dbo.Machines SET edition='{1}',usercount={2}, ip='{3}' WHERE machine_sn='{4}'", DBName == "" ? "" : "[" + DBName + "].", SqlStr(edition), usercount, SqlStr(ip), SqlStr(Ssn));
            }
            // Returns the affected-row count. 0 means no machine row matched.
            int re = DBUtility.DbHelperSQL.ExecuteSql(sql);
            return re;
        }
        /// <summary>
        /// 主要更新了 OperSing=1 是成功
        /// OperSing=2 是失败
        /// remark是反馈
        /// </summary>
        /// <param name="comid"></param>
        /// <returns></returns>
        public int Update(int newOperSing, string comid, string mge)
        {

            if (mge == null) mge = "";
            string sql = "";
            // comid must be a single integer. long.Parse throws on empty text or a comma list,
            // which UpdateIn handles instead.
            long comNo = long.Parse(comid);
            if (SiteAndAttendance.Equals("1"))
            {
                // Single quotes are removed from the remark rather than doubled. OperTime is the
                // local time as yyyy-MM-dd HH:mm:ss.
                sql = string.Format("UPDATE  dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comNo);
            }
            else
            {
                sql = string.Format("UPDATE  {4}dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comNo, DBName == "" ? "" : "[" + DBName + "].");
            }
            int re = DBUtility.DbHelperSQL.ExecuteSql(sql);
            string key = Ssn + "_" + comid;
            // Only when a row was updated is the HasSend key dropped, so a later resend of this
            // comid is not throttled.
            if (re > 0)
            {
                if (MacTaskLock.taskList.ContainsKey(key))
                {
                    MacTaskLock.taskList.Remove(key);
                }
            }
            return re;
        }
        /// <summary>
        /// 主要更新了 OperSing=1 是成功
        /// OperSing=2 是失败
        /// remark是反馈
        /// </summary>
        /// <param name="comids"></param>
        /// <returns></returns>
        public int UpdateIn(int newOperSing, string comids, string mge)
        {

            if (mge == null) mge = "";
            string sql = "";
            // SqlIdList parses every id, so the IN list can hold only integers. Empty text throws.
            string idList = SqlIdList(comids);
            if (SiteAndAttendance.Equals("1"))
            {
                sql = string.Format("UPDATE  dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID in({3}) ", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), idList);
            }
            else
            {
                sql = string.Format("UPDATE  {4}dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE   ID in({3}) ", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), idList, DBName == "" ? "" : "[" + DBName + "].");
            }
            DBUtility.LogManage.WriteLog11("sql",sql);
            int re = DBUtility.DbHelperSQL.ExecuteSql(sql);
            // The throttle key is built from the raw comids text. It matches only a HasSend call
            // made with that exact string, as DeleteEmp does.
            string key = Ssn + "_" + comids;
            if (re > 0)
            {
                if (MacTaskLock.taskList.ContainsKey(key))
                {
                    MacTaskLock.taskList.Remove(key);
                }
            }
            return re;
        }
        /// <summary>
        /// 不循环执行,调用前先删除了所有人
        /// </summary>
        /// <param name="cmdID">更新指令编号</param>
        /// <param name="DeptID">区域</param>
        /// <param name="index">人员索引</param>
        public void WriteMacEmp(string cmdID,int DeptID, int index,List<Model.torvoZa.macpersonPage.PersonInfos> list)
        {
            Model.torvoZa.macpersonPage.PersonInfos item = null;
            string sql = "";
            string Kaoqinhao = "";
            string IC = "";
            string IdCard = "";
            int hasface = -1;
            try
            {               
                // A non-numeric cmdID throws before any write and is logged by the catch below.
                long cmdNo = long.Parse(cmdID);
                for (int i = 0; i < list.Count; i++)
                {
                    item = list[i];
                    Kaoqinhao = item.id;
                    IC = item.idcardNum;
                    IdCard = item.iDNumber;
                    if (SiteAndAttendance == "1")
                    {
                        // The device's stored people are cleared only on the first item of page 0.
                        // Later pages add to that set, rows tagged with this cmdNo survive, and an
                        // empty list deletes nothing.
                        if (i == 0&&index==0)
                        {
                            sql = string.Format("DELETE dbo.MachineEmp WHERE machine_sn='{0}' AND DeptID={1} AND ISNULL(comid,0) !={2} ",SqlStr(Ssn), DeptID, cmdNo);
                            DBUtility.DbHelperSQL.ExecuteSql(sql);
                        }
                        // Mode "1" inserts every item without checking for duplicates. The name is
                        // empty, hasface is -1, and the command id is stored in comid.
                        sql = string.Format("INSERT INTO dbo.MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,DeptID,hasface,comid) VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}',{8})",SqlStr(Ssn), SqlStr(Kaoqinhao), "",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),SqlStr(IC),SqlStr(IdCard),DeptID,hasface,cmdNo);
                    }
                    else
                    {
                        if (i == 0&& index == 0)
                        {
                            sql = string.Format("DELETE {1}dbo.MachineEmp WHERE machine_sn='{0}'  AND ISNULL(comid,0) !={2}",SqlStr(Ssn),DBName == "" ? "" : "[" + DBName + "].", cmdNo);
                            DBUtility.DbHelperSQL.ExecuteSql(sql);
                        }
                        // Other modes insert only when this serial has no row with the same
                        // Kaoqinhao. A repeated id on a later page is therefore skipped.
                        sql = string.Format(@"
                                    IF NOT EXISTS(SELECT 8 FROM {6}dbo.MachineEmp WHERE Kaoqinhao ='{1}' AND machine_sn='{0}')
                                    begin
                                    INSERT INTO {6}dbo.MachineEmp(machine_sn,Kaoqinhao,MacEmpName,AddTime,IC,IdCard,hasface,comid,face_template) VALUES('{0}','{1}','{2}','{3}','{4}','{5}','{7}',{8},'{9}')
                                    end ", SqlStr(Ssn), SqlStr(Kaoqinhao), "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), SqlStr(IC), SqlStr(IdCard),DBName == "" ? "" : "[" + DBName + "].",hasface, cmdNo,"");
                    }
                    DBUtility.DbHelperSQL.ExecuteSql(sql);
                }
            }
            catch(Exception e)
            {
                // An exception stops the remaining inserts for this page. Rows already written
                // stay, and the error is only logged.
                DBUtility.LogManage.WriteLog11("yf任务接口-WriteMacEmp", "设备" + Ssn + "人员写入异常:" + e.Message);
            }
            finally
            {

            }
        }
        /// <summary>
        /// SQL字符串值转义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlStr(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal. "a'b"
            // becomes "a''b", and null becomes "".
            return value == null ? "" : value.Replace("'", "''");
        }
        /// <summary>
        /// 逗号分隔的指令编号列表
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private static string SqlIdList(string ids)
        {
            // Each comma-separated id is parsed as a long and written back. " 12,15" gives
            // "12,15", and a non-numeric part throws FormatException.
            return string.Join(",", (ids ?? "").Split(',').Select(s => long.Parse(s).ToString()));
        }
        #endregion
    }
}
