/*
 * Turns one device's pending commands into JSON payloads for that device. The first constructor
 * reads the device's unsent MachineOperComm rows (OperSing=0) into dtCommand, using the query that
 * matches the SiteAndAttendance setting. Each Get method then takes the leading rows of one
 * command number through DtSelectTop, converts them to JSON and adds the number of rows it took to
 * count. Rows that cannot be sent are written back through Updata with state -100 and a reason
 * text, and Add stores face blacklist records. The second constructor runs no query, so its Get
 * methods find no rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Text;
using Model;
using DBUtility;

namespace DAL
{
    /// <summary>
    /// An instance belongs to one device and one polling round. dtCommand is loaded once when the
    /// instance is built, and count keeps growing across the Get calls made on that instance.
    /// </summary>
    public class GetRequest
    {

        /// <summary>
        /// Read in the field initializer, so it is already set when either constructor body runs.
        /// "1" selects the first query and the unqualified Updata/Add SQL. "2", "3" and "4" select
        /// the second query. Any other value leaves no commands at all.
        /// </summary>
        string SiteAndAttendance = cache.GetSiteAndAttendance();

        /// <summary>
        /// Batch size that most Get methods pass to DtSelectTop. int.Parse throws if the "count"
        /// appSetting is missing or not numeric, so construction fails before any query runs.
        /// </summary>
        int TOPcount = int.Parse(ConfigurationManager.AppSettings["count"]);
        /// <summary>
        /// Set by both constructors. Later code reads DeptID, DBName and MacYzfs from it.
        /// </summary>
        Model.LTPCache LTPCacheInfo = null;
        /// <summary>
        /// Database name used as a prefix. When it is empty, the select queries drop the prefix.
        /// Otherwise "{1}" becomes "name." so tables resolve as name.dbo.Table.
        /// </summary>
        protected string DBName = "";

        /// <summary>
        /// 命令执行表
        /// </summary>
        protected DataTable dtCommand = new DataTable();

        /// <summary>
        /// 总下发数，判断是否能下载下一批命令
        /// </summary>
        public int count = 0;




        /// <summary>
        /// 重载构造函数
        /// </summary>
        /// <param name="_LTPCacheInfo"></param>
        public GetRequest(Model.LTPCache _LTPCacheInfo)
        {
            // Kept so that GetAddempsItem, the parameter methods and Add can read DeptID, DBName
            // and MacYzfs later.
            LTPCacheInfo = _LTPCacheInfo;

            string strSql = "";

            //sqlserver考勤
            if (SiteAndAttendance == "1")
            {
                // In this mode the query prefix comes from the cache info, while Updata and Add
                // still use unqualified table names.
                DBName = _LTPCacheInfo.DBName;

                // The query runs only when cache.GetCacheHasCommad reports commands for this area.
                // Area goes through int.Parse, so a non-numeric Area throws here.
                if (cache.GetCacheHasCommad(SiteAndAttendance,int.Parse(_LTPCacheInfo.Area), DBName))
                {
                    // Selects at most 20 unsent rows for this serial, device type and department
                    // (mc.Area matched against DeptID), with the oldest command ID first. start,
                    // endtime, finger_template and face_template come back as empty strings and FK
                    // as 0, so later code finds the same column names it expects from the other
                    // query. Single quotes in the serial are doubled inside the literal.
                    strSql = string.Format(@"SELECT top 20  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mc.Area,'' as start,'' as endtime,
                ef.Status,mp.kaoqinhao AS user_id,ma.EmpCard AS ic,EF.Shenfenzheng AS id_card,
                ef.EmpPhotoNow,ma.yzfs AS enroll_type,'' as finger_template,'' as face_template,0 as FK,mc.edition,isnull(ef.ShoujiHaoma,'')  AS phone
                FROM {1}dbo.MachineOperComm mp 
                INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
                left JOIN {1}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                where mp.OperSing=0 and mc.machine_sn='{0}' and  mc.devType={2} AND mc.Area='{3}'
                order by  mp.ID", _LTPCacheInfo.machine_sn == null ? null : _LTPCacheInfo.machine_sn.Replace("'", "''"), DBName == "" ? "" : DBName + ".", _LTPCacheInfo.devType, LTPCacheInfo.DeptID);
                    // Only the first result set of the query is kept.
                    this.dtCommand = DbHelperSQL.Query(strSql).Tables[0];
                }
                else
                {
                    // An empty table with no columns makes every DtSelectTop call return zero
                    // rows.
                    this.dtCommand = new DataTable();
                }                
            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {
                // The second query below has no Area filter and returns at most 7 rows. Because of
                // the inner join on EmpInfo, a command whose EmpID matches no employee row is not
                // returned. ORDER BY ef.FK desc puts rows with FK set ahead of the others, then
                // orders by command ID.
                DBName = _LTPCacheInfo.DBName;
                /*将ByteData作为face_template */
                strSql = string.Format(@" SELECT top 7  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,
                ef.Status,mp.kaoqinhao AS user_id,ef.cardnumber AS ic,EF.Shenfenzheng AS id_card,r.ByteData AS face_template,'' as finger_template,ma.yzfs AS enroll_type,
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
                order by   ef.FK desc,mp.ID", _LTPCacheInfo.machine_sn == null ? null : _LTPCacheInfo.machine_sn.Replace("'", "''"), DBName == "" ? "" : DBName + ".", _LTPCacheInfo.devType);
                // In this result face_template is the binary RsEmpPhoto.ByteData. TimeID falls
                // back to 1 when null, and the time columns are CONVERT style 108 strings in
                // HH:mm:ss form.
                this.dtCommand = DbHelperSQL.Query(strSql).Tables[0];
            }
            else
            {
                // A setting outside "1" to "4" means the device gets no commands from this
                // instance.
                this.dtCommand = new DataTable();
            }
            
        }

        
        /// <summary>
        /// 重载构造函数
        /// </summary>
        /// <param name="_LTPCacheInfo"></param>
        public GetRequest(Model.LTPCache _LTPCacheInfo,bool bol)
        {
            // This constructor keeps the device data and DBName but runs no query. Its Get methods
            // find nothing, while Updata and Add still work.
            LTPCacheInfo = _LTPCacheInfo;
            DBName = _LTPCacheInfo.DBName;
            this.dtCommand = new DataTable();
        }



        /// <summary>
        /// 取前几条记录
        /// </summary>
        /// <param name="TopItem"></param>
        /// <param name="CommandNum"></param>
        /// <param name="oDT"></param>
        /// <returns></returns>
        public static DataTable DtSelectTop(int TopItem, int CommandNum, DataTable oDT)
        {

            // Clone copies only the schema. Imported rows therefore fit, and the result starts
            // with the same columns as the source.
            DataTable dtTopItem = oDT == null ? null : oDT.Clone();

            // A null source gives a new table with no columns, and an empty source gives the empty
            // clone. Callers get zero rows instead of null.
            if (oDT == null)
            {
                dtTopItem = new DataTable();
                return dtTopItem;
            }
            else
            {
                if (oDT.Rows.Count == 0)
                {
                    return dtTopItem;
                }
            }
            // The filter matches the CommandNum column against the number written as a string
            // literal. The DataRow objects returned still belong to oDT.
            DataRow[] dr = oDT.Select(string.Format("CommandNum='{0}'", CommandNum));

            int drLength = dr.Length;

            DataRow row = null;

            string version = "";
            string endtime = "";
            string start = "";

            // The loop imports min(TopItem, matching rows) rows. For example, TopItem 5 with 3
            // matches imports 3 rows, and TopItem 0 imports none.
            for (int i = 0; i < TopItem; i++)
            {
                if (i <= drLength - 1)
                {
                    row = dr[i];
                    // The version test below only asks whether the edition string contains the
                    // substring "67" anywhere.
                    version = row["edition"].ToString();
                    #region 全体考勤数据

                    if (CommandNum == 101)  //全体注册考勤记录
                    {
                        #region if
                        endtime = row["endtime"].ToString();
                        start = row["start"].ToString();

                        // Full timestamps are written only when Util.IsYuFan accepts the serial
                        // and the edition contains "67". Every other device gets date-only
                        // strings.
                        if (Util.IsYuFan(row["machine_sn"].ToString()))
                        {
                            if (version.IndexOf("67")>=0) //6.7版本机器
                            {
                                // AddMonths(-6) followed by the "yyyy-MM-01" pattern gives day 01
                                // of the month six months back, with the time fixed at 00:01:01.
                                // Whatever the day of the current month, the window starts on day
                                // 01 of month M-6.
                                row["start"] =  DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01 00:01:01");

                                // The end is tomorrow at 23:59:59, so records made today fall
                                // inside the window.
                                row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                            }
                            else
                            {
                                // Same six-month window, written as dates only.
                                row["start"] = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01");

                                row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                            }
                        }
                        else
                        {
                            row["start"] = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01");

                            row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                        }

                        // The write goes into the row of oDT itself, so dtCommand also keeps
                        // comtype 102, along with the start/endtime values set above. Commands
                        // 101, 203 and 234 all reach the device as comtype 102.
                        dr[i]["comtype"] = 102;
                        #endregion

                    }
                    else if (CommandNum == 102)    //近两月考勤记录
                    {
                        #region if
                        endtime = row["endtime"].ToString();
                        start = row["start"].ToString();

                        if (Util.IsYuFan(row["machine_sn"].ToString()))
                        {
                            if (version.IndexOf("67") >= 0)  //6.7版本机器
                            {
                                // The window starts on day 01 of the month two months back.
                                row["start"] = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01 00:01:01");

                                row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                            }
                            else
                            {
                                
                                row["start"] =  DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01");

                                row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                            }
                        }
                        else
                        {
                            
                            row["start"] = DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01");

                            row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                        }

                        #endregion

                    }
                    else if (CommandNum == 203)    //最近两天考勤记录
                    {
                        #region if
                        endtime = row["endtime"].ToString();
                        start = row["start"].ToString();

                        if (Util.IsYuFan(row["machine_sn"].ToString()))
                        {
                            if (version.IndexOf("67") >= 0) //6.7版本机器
                            {
                                // Starts on the day two days before today, so the window spans
                                // today minus 2 through tomorrow.
                                row["start"] = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd 00:01:01");

                                row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
                            }
                            else
                            {
                                row["start"] = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd");

                                row["endtime"] =  DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                            }

                        }
                        else
                        {
                            
                            row["start"] = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd");

                            row["endtime"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                        }

                        dr[i]["comtype"] = 102;
                        #endregion

                    }
                    else if (CommandNum == 234)    //指定时间段考勤记录
                    {
                        #region if
                        endtime = row["endtime"].ToString();
                        start = row["start"].ToString();

                        if (Util.IsYuFan(row["machine_sn"].ToString()))
                        {
                            if (version.IndexOf("67") >= 0) //6.7版本机器
                            {
                                // These start and end values are constants. The row's own
                                // start/endtime, which the queries return as empty strings, are
                                // not used.
                                row["start"] ="2000-01-01 00:01:01";

                                row["endtime"] = "2000-01-10 23:59:59";
                            }
                            else
                            {
                                row["start"] = "2000-01-01";

                                row["endtime"] = "2000-01-10";
                            }
                        }
                        else
                        {
                            row["start"] = "2000-01-01";

                            row["endtime"] = "2000-01-10";
                        }

                        dr[i]["comtype"] = 102;
                        #endregion

                    }

                    #endregion


                    // ImportRow copies the row, including the values rewritten above, into the
                    // cloned table.
                    dtTopItem.ImportRow(dr[i]);
                }
            }
            #region  保留需要的字段

            // Lists the columns each command keeps. A command number not in the switch leaves ls
            // empty and keeps all columns, which is how 600 and 601 keep the TimeID that AddPsUrl
            // and AddPsPara read.
            List<string> ls = new List<string>();
            switch (CommandNum)
            {
                case 107:   //消除所有数据
                case 100:   //获取服务器时间
                case 114:   //设备重启
                case 119:   //下发通知
                case 133:   //下发设备默认用户
                case 117:   //下发升级
                case 201:   //开门
                case 111:   //清空设备内用户和考勤数据
                    {
                        ls.Add("comid");
                        ls.Add("comtype");
                    }
                    break;
                case 106:   //删除人员
                case 103:   //下发人员
                    {

                        ls.Add("comid");
                        ls.Add("comtype");
                        ls.Add("name");
                        ls.Add("user_id");
                    }
                    break;
                case 102:   //下载近两个月人员考勤记录
                case 101:   //下载全体注册考勤记录
                case 203:   //下载最近两日考勤记录
                case 234:   //下载指定时间段考勤记录
                    {
                        ls.Add("comid");
                        ls.Add("comtype");
                        ls.Add("start");
                        ls.Add("endtime");
                    }
                    break;
                case 105:   //下发人员考勤

                    {
                        ls.Add("EmpID");
                        ls.Add("comid");
                        ls.Add("comtype");
                        ls.Add("name");
                        ls.Add("Status");
                        ls.Add("user_id");
                        ls.Add("ic");
                        ls.Add("phone");
                        ls.Add("id_card");
                        ls.Add("enroll_type");
                        ls.Add("face_template");
                        ls.Add("finger_template");
                        ls.Add("EmpPhotoNow");
                        // FK comes from both queries, but the TimeID and time-window columns come
                        // only from the second one. These names are added only when the source
                        // actually has them.
                        if (oDT.Columns.Contains("FK"))
                        {
                            ls.Add("FK");
                        }
                        if (oDT.Columns.Contains("TimeID") )
                        {
                            ls.Add("TimeID");
                            ls.Add("bTime1");
                            ls.Add("bTime2");
                            ls.Add("bTime3");
                            ls.Add("eTime1");
                            ls.Add("eTime2");
                            ls.Add("eTime3");
                        }
                    }
                    break;
            }

            if (ls.Count > 0)
            {
                string colname = "";
                // Columns are removed from the highest index down. Going forward, each removal
                // would shift the next column into the current index and it would be skipped.
                for (int i = dtTopItem.Columns.Count - 1; i >= 0; i--)
                {
                    colname = dtTopItem.Columns[i].ColumnName;
                    if (!ls.Contains(colname))
                        dtTopItem.Columns.Remove(colname);
                }
            }

            #endregion


            return dtTopItem;

        }


#region 下发人员

        /// <summary>
        /// 下发人员
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public string GetAddempsItem(string sn, int devtype)
        {
            // One model is built per row. Rows that fail a check are marked through Updata and
            // left out of lis, so they never reach the device.
            Model.AddempsItem model = new AddempsItem();
            List<AddempsItem> lis = new List<AddempsItem>();

            string BSPath = Util.BSPath;

            string ret = "[]";
            // Card numbers are left-padded with zeros to this width for devices that are not
            // handled by the serial test below.
            int id_cardLen = 10;

            string txt_icNumber = "";

            //sqlserver考勤
            if (SiteAndAttendance.Equals("1"))
            {
                // Applies the column whitelist of the AEmp command number, which keeps the person
                // fields read below.
                DataTable dt = DtSelectTop(TOPcount, (int)Model.CommandNum.AEmp, dtCommand);

                if (dt.Rows.Count > 0)
                {
                    // The count includes rows that are skipped further down. A rejected row still
                    // counts as taken.
                    count += dt.Rows.Count;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        model = new AddempsItem();
                        model.empid = dt.Rows[i]["EmpID"].ToString();
                        model.comid = dt.Rows[i]["comid"].ToString();
                        model.comtype = dt.Rows[i]["comtype"].ToString();
                        model.phone = dt.Rows[i]["phone"].ToString();
                        // Any Status other than "1" marks the command -100 with a reason and skips
                        // the person.
                        if (dt.Rows[i]["Status"].ToString() != "1")//无权限或离职
                        {
                            // comid is the MachineOperComm ID, so Updata changes exactly this
                            // command row.
                            Updata(-100, int.Parse(model.comid), "人员已删除或离职");
                            continue;
                        }

                        model.name = dt.Rows[i]["name"].ToString().Trim();
                        model.user_id = dt.Rows[i]["user_id"].ToString().Trim();
                        model.id_card = dt.Rows[i]["id_card"].ToString().Trim();


                        // The column is named "ic", but DataTable column lookup ignores case when
                        // the name is not ambiguous, so "IC" finds it.
                        txt_icNumber = dt.Rows[i]["IC"].ToString().Trim();
                        // A value of 15 or 18 characters is taken as an ID card number, as the
                        // inline note says, and cleared so it is not sent as a card.
                        if (txt_icNumber.Length == 15 || txt_icNumber.Length == 18)//15、18位是身份证号
                        {
                            txt_icNumber = "";
                        }

                        // For a serial that starts with "P" and is longer than 10 characters, a
                        // 10-character card loses its leading zeros ("0001234567" becomes
                        // "1234567") and other lengths pass unchanged. Otherwise "12345" becomes
                        // "0000012345" and an empty card becomes "0000000000", which is why the
                        // checks below treat that value as no card.
                        if (sn.StartsWith("P") && sn.Length > 10)
                        {
                            model.ic = txt_icNumber.Length != 10 ? txt_icNumber : txt_icNumber.TrimStart('0');//去前面的0
                        }
                        else
                        {
                            model.ic = formatTxt(txt_icNumber, id_cardLen, "0", false).Trim();
                        }

                        model.finger_template = "";
                        // An empty enroll_type, including a null from the left join, falls back to
                        // "0".
                        model.enroll_type = dt.Rows[i]["enroll_type"].ToString();

                        if (model.enroll_type == "")
                            model.enroll_type = "0";

                        // EmpPhotoNow is a path with forward slashes. Converted to backslashes and
                        // appended to Util.BSPath, it is handed to Util.GetBase64FromImage, and a
                        // null or empty result counts as no photo.
                        string f = dt.Rows[i]["EmpPhotoNow"].ToString();
                        string p = f.Replace("/", "\\");

                        model.face_template = Util.GetBase64FromImage(BSPath + "\\" + p);

                        // Checks before sending: type 0 needs a face, 5 needs a card, 2 needs both
                        // and 3 needs at least one. Any other type is sent without a check.
                        if (model.enroll_type == "0")
                        {
                            // 验证方式为人脸，但无注册照
                            if (string.IsNullOrEmpty(model.face_template))
                            {
                                Updata(-100, int.Parse(model.comid), "验证方式为人脸，但无注册照");
                                continue;
                            }
                        }
                        else if (model.enroll_type == "5")
                        {
                            //验证方式为卡号，但无卡号
                            if (string.IsNullOrEmpty(model.ic) || model.ic == "0000000000")
                            {
                                Updata(-100, int.Parse(model.comid), "验证方式为卡号，但无卡号");
                                continue;

                            }
                        }
                        else if (model.enroll_type == "2")
                        {
                            //验证方式为人脸卡号，无卡号或人脸
                            if (string.IsNullOrEmpty(model.ic) || model.ic == "0000000000" || string.IsNullOrEmpty(model.face_template))
                            {
                                Updata(-100, int.Parse(model.comid), "验证方式为人脸卡号，无卡号或人脸");
                                continue;
                            }
                        }
                        else if (model.enroll_type == "3")
                        {
                            //验证方式为人脸或卡号，无卡号和人脸
                            if ((string.IsNullOrEmpty(model.ic) || model.ic == "0000000000") && string.IsNullOrEmpty(model.face_template))
                            {
                                Updata(-100, int.Parse(model.comid), "验证方式为人脸或卡号，无卡号和人脸");
                                continue;
                            }
                        }


                        lis.Add(model);

                    }
                    // Serializes only the people that passed. If every row was rejected, the empty
                    // list serializes to "[]".
                    ret = Newtonsoft.Json.JsonConvert.SerializeObject(lis);
                    //已下发
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                }
                // When no rows matched, the initial "[]" is returned.
                return ret;
            }
            else if (SiteAndAttendance.Equals("3"))    //门禁
            {
                //门禁

                DataTable dt = DtSelectTop(TOPcount, (int)Model.CommandNum.AEmp, dtCommand);

                // This branch handles setting "3" and expects the columns of the second query,
                // including FK, TimeID and the binary face_template.
                int TimeID = 0;



                if (dt.Rows.Count > 0)
                {
                    count += dt.Rows.Count;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        model = new AddempsItem();

                        model.empid = dt.Rows[i]["EmpID"].ToString();
                        model.comid = dt.Rows[i]["comid"].ToString();
                        model.comtype = dt.Rows[i]["comtype"].ToString();

                        // A person is skipped only when Status is not "1" and FK is false. With FK
                        // true the person is sent whatever the Status. bool.Parse reads the
                        // "True"/"False" text of the FK bit.
                        if (dt.Rows[i]["Status"].ToString() != "1" && !bool.Parse(dt.Rows[i]["FK"].ToString()))//无权限或离职
                        {
                            Updata(-100, int.Parse(model.comid), "人员已删除或离职");
                            continue;
                        }

                        model.name = dt.Rows[i]["name"].ToString();
                        model.user_id = dt.Rows[i]["user_id"].ToString();
                        model.id_card = dt.Rows[i]["id_card"].ToString();

                        // Unlike setting "1", this branch does not clear 15- or 18-character
                        // values.
                        txt_icNumber = dt.Rows[i]["IC"].ToString().Trim();
                        if (sn.StartsWith("P") && sn.Length > 10)
                        {
                            model.ic = txt_icNumber.Length != 10 ? txt_icNumber : txt_icNumber.TrimStart('0');//去前面的0
                        }
                        else
                        {
                            model.ic = formatTxt(dt.Rows[i]["IC"].ToString(), id_cardLen, "0", false).Trim();
                        }


                        model.phone = dt.Rows[i]["phone"].ToString();
                        model.finger_template = "";
                        model.enroll_type = dt.Rows[i]["enroll_type"].ToString();

                        if (model.enroll_type == "")
                            model.enroll_type = "0";

                        // A null ByteData turns into an empty string, which leaves face_template
                        // unset. Otherwise the value is cast to byte[] and Base64-encoded.
                        string faceTemplate = dt.Rows[i]["face_template"].ToString();
                        byte[] faceBytes;

                        if (faceTemplate != "")
                        {
                            faceBytes = (byte[])dt.Rows[i]["face_template"];
                            model.face_template = Convert.ToBase64String(faceBytes);
                        }


                        //设置允许通过时间段
                        TimeID = int.Parse(dt.Rows[i]["TimeID"].ToString());
                        if (TimeID == 0)
                        {
                            model.passtime = "00:00:01,00:00:02";
                        }
                        else if (TimeID == 1)
                        {
                            model.passtime = "00:00:00,23:59:59";
                        }
                        else if (TimeID > 1)
                        {
                            model.passtime = "";

                            string btime1 = dt.Rows[i]["bTime1"].ToString();
                            string btime2 = dt.Rows[i]["bTime2"].ToString();
                            string btime3 = dt.Rows[i]["bTime3"].ToString();

                            string etime1 = dt.Rows[i]["eTime1"].ToString();
                            string etime2 = dt.Rows[i]["eTime2"].ToString();
                            string etime3 = dt.Rows[i]["eTime3"].ToString();

                            if (btime1 != etime1)
                            {
                                model.passtime += string.Format("{0},{1},", btime1, etime1);
                            }
                            if (btime2 != etime2)
                            {
                                model.passtime += string.Format("{0},{1},", btime2, etime2);
                            }
                            if (btime3 != etime3)
                            {
                                model.passtime += string.Format("{0},{1},", btime3, etime3);
                            }

                            model.passtime = model.passtime.Trim(',');
                            if (model.passtime == "")
                            {
                                model.passtime = "00:00:00,23:59:59";
                            }
                        }
                        //设置允许通过时间段

                        model.passtime = "";
                        // This branch performs no enroll-type checks, so the person is added even
                        // without a card or face.
                        lis.Add(model);
                    }
                    // Only people kept in lis are serialized. If every row was skipped, the result
                    // is "[]".
                    ret = Newtonsoft.Json.JsonConvert.SerializeObject(lis);
                }
                return ret;
            }
            else
            {

                // Reached for settings "2" and "4". For unknown settings dtCommand is empty, so no
                // rows are found.
                DataTable dt = DtSelectTop(TOPcount, (int)Model.CommandNum.AEmp, dtCommand);

                int TimeID = 0;
                bool UseFk = false;

                if (dt.Rows.Count > 0)
                {
                    count += dt.Rows.Count;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        model = new AddempsItem();
                        // FK decides two things below: whether a card value containing "FK" is
                        // cleared, and whether a non-active Status still lets the person through.
                        UseFk = bool.Parse(dt.Rows[i]["FK"].ToString());

                        model.empid = dt.Rows[i]["EmpID"].ToString();
                        model.comid = dt.Rows[i]["comid"].ToString();
                        model.comtype = dt.Rows[i]["comtype"].ToString();

                        if (dt.Rows[i]["Status"].ToString() != "1" && !bool.Parse(dt.Rows[i]["FK"].ToString()))//无权限或离职
                        {
                            Updata(-100, int.Parse(model.comid), "人员已删除或离职");
                            continue;
                        }

                        model.name = dt.Rows[i]["name"].ToString();
                        model.user_id = dt.Rows[i]["user_id"].ToString();
                        model.id_card = dt.Rows[i]["id_card"].ToString();

                        txt_icNumber = dt.Rows[i]["IC"].ToString().Trim();
                        // When FK is set, a card value containing the text "FK" is sent as no
                        // card, which after padding becomes "0000000000".
                        if (UseFk && txt_icNumber.IndexOf("FK") >= 0)
                        {
                            txt_icNumber = "";
                        }

                        model.phone = dt.Rows[i]["phone"].ToString();
                        if (sn.StartsWith("P") && sn.Length > 10)
                        {
                            model.ic = txt_icNumber.Length != 10 ? txt_icNumber : txt_icNumber.TrimStart('0');//去前面的0
                        }
                        else
                        {
                            model.ic = formatTxt(txt_icNumber, id_cardLen, "0", false).Trim();
                        }
                        model.finger_template = "";
                        model.enroll_type = dt.Rows[i]["enroll_type"].ToString();

                        if (model.enroll_type == "")
                            model.enroll_type = "0";

                        // Binary photo handling is the same as in the "3" branch: DBNull gives an
                        // empty string, so no Base64 is produced.
                        string faceTemplate = dt.Rows[i]["face_template"].ToString();
                        byte[] faceBytes;

                        if (faceTemplate != "")
                        {
                            faceBytes = (byte[])dt.Rows[i]["face_template"];
                            model.face_template = Convert.ToBase64String(faceBytes);
                        }

                        // A device-wide MacYzfs other than -1 replaces each person's enroll_type
                        // before the checks. The checks then follow the device setting; for
                        // example, MacYzfs 5 requires a card from everyone.
                        if (LTPCacheInfo.MacYzfs != -1)
                        {
                            model.enroll_type = LTPCacheInfo.MacYzfs.ToString();
                        }

                        // Same four enroll-type checks as in setting "1". They run on the possibly
                        // overridden type.
                        if (model.enroll_type == "0")
                        {
                            // 验证方式为人脸，但无注册照
                            if (string.IsNullOrEmpty(model.face_template))
                            {
                                Updata(-100, int.Parse(model.comid), "验证方式为人脸，但无注册照");
                                continue;
                            }
                        }
                        else if (model.enroll_type == "5")
                        {
                            //验证方式为卡号，但无卡号
                            if (string.IsNullOrEmpty(model.ic) || model.ic == "0000000000")
                            {
                                Updata(-100, int.Parse(model.comid), "验证方式为卡号，但无卡号");
                                continue;

                            }
                        }
                        else if (model.enroll_type == "2")
                        {
                            //验证方式为人脸卡号，无卡号或人脸
                            if (string.IsNullOrEmpty(model.ic) || model.ic == "0000000000" || string.IsNullOrEmpty(model.face_template))
                            {
                                Updata(-100, int.Parse(model.comid), "验证方式为人脸卡号，无卡号或人脸");
                                continue;
                            }
                        }
                        else if (model.enroll_type == "3")
                        {
                            //验证方式为人脸或卡号，无卡号和人脸
                            if ((string.IsNullOrEmpty(model.ic) || model.ic == "0000000000") && string.IsNullOrEmpty(model.face_template))
                            {
                                Updata(-100, int.Parse(model.comid), "验证方式为人脸或卡号，无卡号和人脸");
                                continue;
                            }
                        }


                        //设置允许通过时间段
                        TimeID = int.Parse(dt.Rows[i]["TimeID"].ToString());
                        if (TimeID == 0)
                        {
                            model.passtime = "00:00:01,00:00:02";
                        }
                        else if (TimeID == 1)
                        {
                            model.passtime = "00:00:00,23:59:59";
                        }
                        else if (TimeID > 1)
                        {
                            model.passtime = "";

                            string btime1 = dt.Rows[i]["bTime1"].ToString();
                            string btime2 = dt.Rows[i]["bTime2"].ToString();
                            string btime3 = dt.Rows[i]["bTime3"].ToString();

                            string etime1 = dt.Rows[i]["eTime1"].ToString();
                            string etime2 = dt.Rows[i]["eTime2"].ToString();
                            string etime3 = dt.Rows[i]["eTime3"].ToString();

                            if (btime1 != etime1 )
                            {
                                model.passtime +=  string.Format("{0},{1},",btime1,etime1);
                            }
                            if (btime2 != etime2)
                            {
                                model.passtime += string.Format("{0},{1},", btime2, etime2);
                            }
                            if (btime3 != etime3)
                            {
                                model.passtime += string.Format("{0},{1},", btime3, etime3);
                            }

                            model.passtime = model.passtime.Trim(',');
                            if (model.passtime == "")
                            {
                                model.passtime = "00:00:00,23:59:59";
                            }
                        }
                        //设置允许通过时间段

                        model.passtime = "";

                        // Only rows that passed the status and enroll checks reach this line.
                        lis.Add(model);
                    }
                    // Serializes the kept models. An all-rejected batch gives "[]".
                    ret = Newtonsoft.Json.JsonConvert.SerializeObject(lis);
                }
                return ret;
            }

            
        }

        /// <summary>
        /// 按位补齐长度
        /// </summary>
        /// <param name="src">需要补齐的字符串</param>
        /// <param name="len">补齐后的长度</param>
        /// <param name="addC">需要补齐的字符</param>
        /// <param name="isAppend">是否补在字符的后面</param>
        /// <returns></returns>
        public static string formatTxt(String src, int len, string addC, bool isAppend)
        {
            // A null source is treated as empty, so padding then yields a string made only of
            // addC.
            if (src == null || src == "")
                src = "";
            string temp = src;
            // When src is already len or longer, alen is zero or negative and src is returned
            // untouched, not cut. ("123", 5, "0", false) gives alen 2 and returns "00123".
            int alen = len - temp.Length;

            for (int i = 0; i < alen; i++)
            {
                if (isAppend)
                    temp += addC;
                else
                {
                    // Each pass adds the whole addC string, so an addC longer than one character
                    // makes the result longer than len.
                    temp = addC + temp;
                }
            }
            return temp;
        }

#endregion

        /// <summary>
        /// 删除人员
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public string GetDeleteempsItem(string sn, int devtype)
        {
            // Only comid, comtype, name and user_id survive the column whitelist for this command.
            DataTable dt = DtSelectTop(TOPcount, (int)Model.CommandNum.DEMP, dtCommand);



            if (dt.Rows.Count > 0)
            {
                //已下发
                cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
            }

            // Added even when no rows matched, which then adds zero.
            count += dt.Rows.Count;

            // The trimmed table is handed to Util.getJsonStr as it is, with no per-row checks.
            string result = Util.getJsonStr(dt);

            return result;
        }


        /// <summary>
        /// 删除所有人员
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public string GetDeleteallemps(string sn, int devtype)
        {
            // Keeps only comid and comtype for this command and sends them without checks.
            DataTable dt = DtSelectTop(TOPcount, (int)Model.CommandNum.BDelPerson, dtCommand);



            string result = Util.getJsonStr(dt);
            // Adds the number of rows taken, whether or not any were found.
            count += dt.Rows.Count;
            return result;
        }

        /// <summary>
        /// 下发考勤所需的用户信息
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public string GetDownempsItem(string sn, int devtype)
        {
            // Command 103 keeps comid, comtype, name and user_id, and the rows are sent without
            // checks.
            DataTable dt = DtSelectTop(TOPcount, 103, dtCommand);
            string result = Util.getJsonStr(dt);

            count += dt.Rows.Count;

            return result;
        }


        /// <summary>
        /// 下发获取服务器时间
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public string GetServertime(string sn, int devtype)
        {
            string result = "[]";
            // At most one time command is answered per call.
            DataTable dt = DtSelectTop(1, (int)Model.CommandNum.SYSTIME, dtCommand);
            if (dt.Rows.Count > 0)
            {
                string comid = dt.Rows[0]["comid"].ToString();
                string comtype = dt.Rows[0]["comtype"].ToString();
                // Uses the server's local clock at the moment of the call, not the time the
                // command was created.
                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // The doubled braces are string.Format escapes for literal braces. The result
                // looks like [{"comid": "12","comtype": "100","time": "..."}].
                result = string.Format("[{{\"comid\": \"{0}\",\"comtype\": \"{1}\",\"time\": \"{2}\"}}]", comid, comtype, time);

                
            }

            count += dt.Rows.Count;

            return result;
        }

        /// <summary>
        /// 下发设备重启
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public string GetStartdev(string sn, int devtype)
        {
            string result = "[]";
            // At most one restart is sent per call.
            DataTable dt = DtSelectTop(1, (int)Model.CommandNum.Startdev, dtCommand);
            if (dt.Rows.Count > 0)
            {
                // For a 16-character serial starting with "P", the method returns "[]" before
                // count is increased and without marking the command, which stays pending in the
                // database.
                if (sn.Length == 16 && sn.IndexOf('P') == 0)
                {
                    return result;
                }
                string comid = dt.Rows[0]["comid"].ToString();
                string comtype = dt.Rows[0]["comtype"].ToString();
                result = string.Format("[{{\"comid\": \"{0}\",\"comtype\": \"{1}\",\"start\": \"true\"}}]", comid, comtype);

                // Marks the command with state 1 as soon as the payload is built, so the next load
                // of dtCommand no longer returns it.
                Updata(1, int.Parse(comid), "重启已下发");
            }

            count += dt.Rows.Count;

            return result;
        }

        /// <summary>
        /// 下发考勤记录
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public string GetDownjl(string sn, int devtype)
        {
            DataTable dt;

            // Tries one command number after another and stops at the first that has a pending
            // row. Each call therefore sends at most one record-download request, whose comtype
            // and date window DtSelectTop has already rewritten.
            dt = DtSelectTop(1, (int)Model.CommandNum.DATDjl, dtCommand);
            if (dt.Rows.Count == 0)
                dt = DtSelectTop(1, (int)Model.CommandNum.QTXJL, dtCommand);
            if (dt.Rows.Count == 0)
                dt = DtSelectTop(1, (int)Model.CommandNum.HQJLBC, dtCommand);
            if (dt.Rows.Count == 0)
                dt = DtSelectTop(1, 234, dtCommand);

            string result = Util.getJsonStr(dt);
            // Adds 0 or 1, because every attempt above takes at most one row.
            count += dt.Rows.Count;
            return result;
        }


        /// <summary>
        /// 下发设备默认用户
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public string GetDevsUser(string sn, int devtype)
        {
            // The rows are sent as the trimmed comid/comtype table, with no per-row checks.
            DataTable dt = DtSelectTop(TOPcount, (int)Model.CommandNum.SUSER, dtCommand);
            string result = Util.getJsonStr(dt);
            count += dt.Rows.Count;
            return result;
        }

        /// <summary>
        /// 下发设备通知
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public string GetDevsInform(string sn, int devtype)
        {


            Model.LTPCache LTPCacheInfo = cache.GetCache(sn);


            // The column whitelist keeps only comid and comtype for this command.
            DataTable dt = DtSelectTop(TOPcount, (int)Model.CommandNum.SDEV, dtCommand);


            string result = Util.getJsonStr(dt);
            count += dt.Rows.Count;
            return result;
        }

        /// <summary>
        /// 下发开门
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public string GetOpenDoor(string sn, int devtype)
        {


            Model.LTPCache LTPCacheInfo = cache.GetCache(sn);


            // Command 201 keeps only comid and comtype, and every pending row up to TOPcount is
            // sent.
            DataTable dt = DtSelectTop(TOPcount, 201, dtCommand);

            

                
            string result = Util.getJsonStr(dt);
            count += dt.Rows.Count;
            return result;
        }

        /// <summary>
        /// 删除设备上的用户和所有考勤记录
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public string GetDeleteAll(string sn, int devtype)
        {
            Model.LTPCache LTPCacheInfo = cache.GetCache(sn);


            // Sent as comid/comtype pairs, with no check or status update here.
            DataTable dt = DtSelectTop(TOPcount, (int)Model.CommandNum.CSJ, dtCommand);


            string result = Util.getJsonStr(dt);
            count += dt.Rows.Count;
            return result;
        }

        /// <summary>
        /// 下发升级
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public string upgradedevs(string sn, int devtype)
        {
            string ret = "[]";
            // Up to TOPcount rows are taken, but only the first becomes a payload, while count
            // grows by every row taken.
            DataTable dt = DtSelectTop(TOPcount, (int)Model.CommandNum.upd, dtCommand);

            if (dt.Rows.Count > 0)
            {
                string comid = dt.Rows[0]["comid"].ToString();
                string comtype = dt.Rows[0]["comtype"].ToString();
                string url = Util.DownloadUrl;
                // An empty Util.DownloadUrl marks the command -100 with a reason, and the method
                // returns "[]".
                if (string.IsNullOrEmpty(url))
                {
                    Updata(-100, int.Parse(comid), "未设置升级地址");
                }
                else
                {
                    // Builds the JSON by hand. The url is inserted as it is, without JSON
                    // escaping.
                    ret = string.Format("[{{\"comid\": \"{0}\",\"comtype\": \"{1}\",\"url\": \"{2}\"}}]", comid, comtype, url);
                }
            }

            count += dt.Rows.Count;

            return ret;
        }


        /// <summary>
        /// 设置ws
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public string AddPsUrl(string sn, int devtype)
        {
            string ret = "[]";

            // Command 600 has no whitelist entry, so all columns stay, including the TimeID read
            // below.
            DataTable dt = DtSelectTop(TOPcount, 600, dtCommand);

            if (dt.Rows.Count > 0)
            {
                string comid = dt.Rows[0]["comid"].ToString();
                string comtype = dt.Rows[0]["comtype"].ToString();
                int mpspTimeID = 0;
                // TimeID is used here as the ID of a parameter set. A missing or non-numeric value
                // leaves 0, which leads to the "未设置参数" branch.
                int.TryParse(dt.Rows[0]["TimeID"].ToString(), out mpspTimeID);
                if (mpspTimeID > 0)
                {
                    // Loads the parameter set from the device's database. A null result marks the
                    // command -100 as invalid.
                    Model.MachinesPsPara modelPz = new DAL.MachinesPsPara(LTPCacheInfo.DBName).GetModelCache60(mpspTimeID);
                    if (modelPz == null)
                    {
                        Updata(-100, int.Parse(comid), "设置的参数无效");
                    }
                    else
                    {
                        // Both the polling URL and the WS URL must be non-empty. If either is
                        // empty, the command is rejected and nothing is sent.
                        if (modelPz.wsurl == "" || modelPz.url == "")
                        {
                            Updata(-100, int.Parse(comid), "未设置轮询地址和WS地址");
                        }
                        else
                        {
                            Model.AddPsUrl model = new Model.AddPsUrl();
                            model.comid = comid;
                            model.comtype = comtype;
                            model.url = modelPz.url;
                            model.wsurl = modelPz.wsurl;
                            // The single object is wrapped in brackets so the device gets the same
                            // JSON array shape as the other commands.
                            ret = "[" + Newtonsoft.Json.JsonConvert.SerializeObject(model) + "]";
                        }

                    }
                }
                else
                {
                    Updata(-100, int.Parse(comid), "未设置参数");
                }
            }

            count += dt.Rows.Count;

            return ret;
        }

        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="devtype"></param>
        /// <returns></returns>
        public string AddPsPara(string sn, int devtype)
        {
            string ret = "[]";

            // Command 601 also keeps every column, so TimeID is available below to name the
            // parameter set.
            DataTable dt = DtSelectTop(TOPcount, 601, dtCommand);

            if (dt.Rows.Count > 0)
            {
                string comid = dt.Rows[0]["comid"].ToString();
                string comtype = dt.Rows[0]["comtype"].ToString();
                int mpspTimeID = 0;
                // Same lookup as AddPsUrl: a value that does not parse, or is not above zero,
                // rejects the command with "未设置参数".
                int.TryParse(dt.Rows[0]["TimeID"].ToString(), out mpspTimeID);
                if (mpspTimeID > 0)
                {
                    Model.MachinesPsPara modelPz = new DAL.MachinesPsPara(LTPCacheInfo.DBName).GetModelCache60(mpspTimeID);
                    if (modelPz == null)
                    {
                        Updata(-100, int.Parse(comid), "设置的参数无效");
                    }
                    else
                    {
                        // Copies each device parameter field from the stored set into the outgoing
                        // model, with no change to the values.
                        Model.AddPsPara model = new Model.AddPsPara();
                        model.comid = comid;
                        model.comtype = comtype;
                        model.txfs = modelPz.txfs;
                        model.txfsgs = modelPz.txfsgs;
                        model.sbjl = modelPz.sbjl;
                        model.gjglypsd = modelPz.gjglypsd;
                        model.glypsd = modelPz.glypsd;
                        model.mjjspsd = modelPz.mjjspsd;
                        model.htjc = modelPz.htjc;
                        model.dbfz = modelPz.dbfz;
                        model.kzfz = modelPz.kzfz;
                        model.htfz = modelPz.htfz;
                        model.chdfz = modelPz.chdfz;
                        model.zlfz = modelPz.zlfz;

                        // One command yields a one-element array. Any further rows taken in the
                        // batch only add to count.
                        ret = "[" + Newtonsoft.Json.JsonConvert.SerializeObject(model) + "]";
                    }
                }
                else
                {
                    Updata(-100, int.Parse(comid), "未设置参数");
                }
            }

            count += dt.Rows.Count;

            return ret;
        }

        /// <summary>
        /// 更新MachineOperComm的下发状态
        /// </summary>
        public int Updata(int newOperSing, int comid, string mge)
        {
            // A null reason is stored as an empty remark.
            if (mge == null)
                mge = "";
            string strSql = "";

            // Setting "1" uses the unqualified table name. Every other setting writes to
            // [DBName].dbo, so DBName must be filled in for those settings.
            if (SiteAndAttendance.Equals("1"))
            {
                // Single quotes are removed from the remark, not doubled. OperTime is the server's
                // local time, and callers pass -100 for rejected commands and 1 for a sent
                // restart.
                strSql = string.Format("UPDATE  dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}"
                                           , newOperSing
                                           ,mge.Replace("'","")
                                           , DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                                            , comid);
            }
            else
            {
                strSql = string.Format("UPDATE  [{4}].dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}"
                                           , newOperSing
                                           , mge.Replace("'", "")
                                           , DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                            comid
                                            , DBName);
            }

            // Returns the affected-row count from DbHelperSQL.ExecuteSql, which none of the
            // callers in this class inspect.
            return DbHelperSQL.ExecuteSql(strSql);
            
        }

        /// <summary>
        /// 增加黑名单记录
        /// </summary>
        public bool Add(BlacklistContentItem model)
        {
            // The sn, time and photo values go in as parameters. Only DeptID or DBName is written
            // into the SQL text.
            StringBuilder strSql = new StringBuilder();
            if (SiteAndAttendance.Equals("1")) 
            {
                // Setting "1" also stores the department, written into the SQL as a literal value.
                strSql.AppendFormat("insert into FaceBlacklist(sn,recog_time,photo,DeptID) values (@sn,@recog_time,@photo,{0})", LTPCacheInfo.DeptID);
            }
            else
            {
                // Other settings qualify the table with DBName and store no department.
                strSql.AppendFormat("insert into [{0}].dbo.FaceBlacklist(sn,recog_time,photo) values (@sn,@recog_time,@photo)", DBName);                
            }

            // Typed parameters: sn as varchar(50), recog_time as datetime and photo as
            // varchar(300).
            SqlParameter[] parameters = {
					new SqlParameter("@sn", SqlDbType.VarChar,50),
					new SqlParameter("@recog_time", SqlDbType.DateTime),
					new SqlParameter("@photo", SqlDbType.VarChar,300)
                                        };
            parameters[0].Value = model.sn;
            parameters[1].Value = model.recog_time;
            parameters[2].Value = model.photo;

            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            // Reports success when at least one row was inserted.
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
