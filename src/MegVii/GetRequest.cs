/*
 * Turns one pending device command into raw HTTP request text for the device, and writes each
 * command's progress back to the MachineOperComm table. The constructor loads at most one pending
 * row (OperSing 0) for the device's serial and type into dtCommand, using a query chosen by the
 * SiteAndAttendance setting. Each lookup method searches dtCommand for its own CommandNum. If it
 * finds a row, it builds a JSON body, wraps it with GetRetStr as a request line plus headers, and
 * calls Updata to move the row to a new OperSing value. Some command kinds are instead rejected
 * with -100. Person payloads and record-paging state are kept in DataCache under keys built from
 * sn and comid, so a later step can read them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Model;

namespace DAL.MegVii
{
    /// <summary>
    /// Holds the one command row for a single device. Because the query takes only the top row, at
    /// most one of the methods that read dtCommand finds work on a given instance.
    /// </summary>
    public class GetRequest
    {


        /// <summary>
        /// Read once per instance. The values "1" to "4" choose both the query shape and the
        /// payload branch. Any other value leaves dtCommand with only a CommandNum column, so every
        /// lookup finds nothing.
        /// </summary>
        String SiteAndAttendance = DBUtility.Util.SiteAndAttendance;

        /// <summary>
        /// Device context taken from the caller. Its DBName, machine_sn, devType, DeptID, Area and
        /// MacYzfs are read in this class.
        /// </summary>
        LTPCache LTPCacheInfo = null;
        /// <summary>
        /// Database name used to qualify table names through DbPrefix. When it is empty, the tables
        /// are named without a database prefix.
        /// </summary>
        protected string DBName = "";
        /// <summary>
        /// The pending command rows. Every path leaves a CommandNum column in it, so the Select
        /// filters in the lookup methods stay valid even when no row was loaded.
        /// </summary>
        protected System.Data.DataTable dtCommand = new System.Data.DataTable();
        public int count = 0;



        /// <summary>
        /// Loads the device's next pending command. Later calls must go through the lookup methods,
        /// which only read this table.
        /// </summary>
        public GetRequest(LTPCache _LTPCacheInfo)
        {
            LTPCacheInfo = _LTPCacheInfo;
            // In mode "1", the query only runs when cache.GetCacheHasCommad returns true. Area
            // goes through int.Parse, so a non-numeric Area throws FormatException here.
            if (SiteAndAttendance == "1")
            {
                DBName = _LTPCacheInfo.DBName;
                if (cache.GetCacheHasCommad(SiteAndAttendance, int.Parse(_LTPCacheInfo.Area), DBName))
                {
                    // Mode "1" query. EmpInfo and MachineUser are LEFT joins, so a command whose
                    // employee is gone still comes back, with null person fields. MachineRight is
                    // remapped 2→1, 3→2, 4→3, and anything else, including null, →1. The device is
                    // matched by serial, type and Area = DeptID, and the lowest ID comes first.
                    // Text values are quoted by doubling single quotes.
                    String sql = String.Format(@"SELECT top 1  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mp.remark,mc.Area,'' as start,'' as endtime,
                ef.Status,mp.kaoqinhao AS user_id,ma.EmpCard AS ic,EF.Shenfenzheng AS id_card,ma.Password,CASE ISNULL(ma.MachineRight,1) WHEN 2 THEN 1  WHEN 3 THEN 2  WHEN 4 THEN 3  ELSE 1 END AS MachineRight,
                ef.EmpPhotoNow,ma.yzfs AS enroll_type,'' as finger_template,'' as face_template,0 as FK,mc.edition,isnull(ef.ShoujiHaoma,'')  AS phone
                FROM {1}dbo.MachineOperComm mp 
                INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
                left JOIN {1}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                where mp.OperSing=0 and mp.OperSing !=100 and mc.machine_sn='{0}' and  mc.devType='{2}' AND mc.Area='{3}'
                order by  mp.ID", ("" + _LTPCacheInfo.machine_sn).Replace("'", "''"), DbPrefix(DBName), ("" + _LTPCacheInfo.devType).Replace("'", "''"), ("" + LTPCacheInfo.DeptID).Replace("'", "''"));
                    // Tables[0] holds zero or one row because of TOP 1.
                    dtCommand = DBUtility.DbHelperSQL.Query(sql).Tables[0];
                }
                else
                {
                    // Empty table with just the CommandNum column, so each later Select returns no
                    // rows instead of throwing.
                    dtCommand = new DataTable { Columns = { "CommandNum" } };
                }
            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {
                // Modes 2 to 4 query every time, with no cache check and no Area filter.
                DBName = _LTPCacheInfo.DBName;
	            
                // EmpInfo is an INNER join here, so commands without an employee row are never
                // returned. The face comes from RsEmpPhoto.ByteData as a binary value. Style 108
                // turns the time columns into hh:mm:ss text. The card comes from ef.cardnumber.
                // Rows are sorted by FK descending and then by ID, so a row with FK set is taken
                // before older rows without it.
                String sql = String.Format(@" SELECT top 1  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mp.remark,
                ef.Status,mp.kaoqinhao AS user_id,ef.cardnumber AS ic,EF.Shenfenzheng AS id_card,ma.Password,CASE ISNULL(ma.MachineRight,1) WHEN 2 THEN 1  WHEN 3 THEN 2  WHEN 4 THEN 3  ELSE 1 END AS MachineRight, 
                r.ByteData AS face_template,'' as finger_template,ma.yzfs AS enroll_type,ef.RuzhiRq,ef.LiZhiRq,
                '' as start,'' as endtime,
                isnull(TimeID,1) as TimeID,CONVERT(VARCHAR(8),bTime1,108) as bTime1,CONVERT(VARCHAR(8),bTime2,108) as bTime2,CONVERT(VARCHAR(8),bTime3,108) as bTime3,
                CONVERT(VARCHAR(8),eTime1,108) as eTime1,CONVERT(VARCHAR(8),eTime2,108) as eTime2,CONVERT(VARCHAR(8),eTime3,108) as eTime3,ef.FK,mc.edition, isnull(ef.ShoujiHaoma,'') AS phone
                FROM {1}dbo.MachineOperComm mp 
                INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
                INNER JOIN {1}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}dbo.RsEmpPhoto r ON ef.EmpId=r.EmpID 
                left JOIN {1}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                left JOIN {1}dbo.wmAcTime time ON mp.TimeID=time.ID 
                where mp.OperSing=0 and mp.OperSing !=100 and mc.machine_sn='{0}' and  mc.devType='{2}'  
                order by   ef.FK desc,mp.ID", ("" + _LTPCacheInfo.machine_sn).Replace("'", "''"), DbPrefix(DBName), ("" + _LTPCacheInfo.devType).Replace("'", "''"));
                // Zero or one row, as in mode "1".
                dtCommand = DBUtility.DbHelperSQL.Query(sql).Tables[0];
            }
            else
            {
                // Unknown mode: nothing is queried, and every lookup method returns "".
                dtCommand = new DataTable { Columns = { "CommandNum" } };
            }
        }

        /// <summary>
        /// Wraps the name in brackets, doubles any closing bracket and appends a dot. For example,
        /// HR gives [HR]. and a]b gives [a]]b]. An empty name gives "", so table names stay
        /// unqualified.
        /// </summary>
        private static string DbPrefix(string dbName)
        {
            return dbName == "" ? "" : "[" + ("" + dbName).Replace("]", "]]") + "].";
        }

        /// <summary>
        /// Builds an instance without querying. The bool argument is not read. dtCommand stays
        /// empty, so only the methods that do not read dtCommand (HasEpsItem, SetGetUserJosn,
        /// GetJLFomrat, formatTxt, Updata) do useful work.
        /// </summary>
        public GetRequest(LTPCache _LTPCacheInfo, Boolean bol)
        {
            LTPCacheInfo = _LTPCacheInfo;
            DBName = _LTPCacheInfo.DBName;
            dtCommand = new DataTable { Columns = { "CommandNum" } };
        }

        /// <summary>
        /// 加载人员
        /// </summary>
        /// <returns></returns>
        public string HasEpsItem(String sn, String PersonID, int comid)
        {
            // Builds a loadPersonInfo JSON message directly from the arguments. It does not read
            // dtCommand, and req_id carries comid.
            Model.Yzt.loadPersonInfo.Root rootInfo = new Model.Yzt.loadPersonInfo.Root();
            rootInfo.method = "loadPersonInfo";
            rootInfo.req_id = comid;
            rootInfo.@params = new Model.Yzt.loadPersonInfo.Params();
            rootInfo.@params.PersonID = PersonID;

            #region 读指令状态，如果读过表示已做过一次
            // Both cache calls run only for their effect, and their return values are dropped.
            // PersonID is trimmed for these keys but sent untrimmed in the payload. A null
            // PersonID throws at Trim.
            cache.GetCacheEmpStatus(sn, PersonID.Trim(), 3);  //获取工号是否存在缓存
            cache.GetCacheEmpComid(sn, comid, PersonID.Trim());
            #endregion

            String result = Newtonsoft.Json.JsonConvert.SerializeObject(rootInfo);

            return result;
        }

        /// <summary>
        /// 增加人员
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="comid"></param>
        /// <returns></returns>
        public string GetAddempsItem(String sn, ref int comid)
        {
            // Stays "" both when no add-person row exists and when validation rejects the row.
            // Callers therefore cannot tell these two cases apart from the return value.
            string retJson = "";
            string Empjob_no = "";
            string imgBase64 = "";
            string yzfs = "";
            // Matches the command kind by comparing CommandNum to the enum's integer value written
            // as a quoted literal.
            System.Data.DataRow[] drs = dtCommand.Select(String.Format("CommandNum='{0}'", (int)Model.CommandNum.AEmp));
            if (drs.Length > 0)
            {
                Model.MegVii.persons.Root_Add rootInfo = new Model.MegVii.persons.Root_Add();
                rootInfo.group_list = new List<string>();
                // Every added person is put in group "1", the same group that GetDevsUser lists.
                rootInfo.group_list.Add("1");
                rootInfo.face_list = new List<Model.MegVii.persons.Face_listItem>();

                String BSPath = DBUtility.Util.BSPath;

                // comid is handed back through ref before validation, so the caller knows which
                // command was handled even when "" is returned.
                comid = int.Parse(drs[0]["comid"].ToString());

                string ic = "";
                string remark = "";
                int MachineRight = 0;
                string face_template = "";
                string status = "";
                if (SiteAndAttendance.Equals("1"))
                {
                    // The attendance number (user_id) is used for id, person_id and person_code
                    // alike. Empjob_no keeps it for the cached copy built later.
                    rootInfo.id = Empjob_no = drs[0]["user_id"].ToString().Trim();
                    rootInfo.person_id = drs[0]["user_id"].ToString().Trim();
                    rootInfo.person_code = drs[0]["user_id"].ToString().Trim();
                    rootInfo.recognition_type = "staff";
                    rootInfo.person_name = drs[0]["name"].ToString().Trim();

                    ic = drs[0]["IC"].ToString().Trim();
                    // A 15- or 18-character value is kept off the device as a card number. The
                    // local ic keeps the value, though, so the auth checks below still count it as
                    // a card. For example, an 18-character ic with enroll type "5" passes the card
                    // check but sends card_number "".
                    if (ic.Length == 15 || ic.Length == 18)  //是身份证，需要注释
                        rootInfo.card_number = "";
                    else
                        rootInfo.card_number = ic;

                    rootInfo.password = "";
                    // The SQL has already mapped MachineRight into 1 to 3 and never returns null.
                    // Here 0 or 1 means not admin, and 2 or 3 means admin.
                    MachineRight = int.Parse(drs[0]["MachineRight"].ToString());
                    if (MachineRight == 0 || MachineRight == 1)
                        rootInfo.is_admin = false;
                    else
                        rootInfo.is_admin = true;

                    string photoPath = drs[0]["EmpPhotoNow"].ToString();  //人员照片路径   

                    // The stored photo path is made Windows-style and joined to BSPath with a
                    // backslash before the image is read as Base64.
                    string Picrpath = photoPath.Replace("/", "\\");  //存储的是完整照片路径   ,需要将/替换为\

                    imgBase64 = DBUtility.Util.GetBase64FromImage(BSPath + "\\" + Picrpath);
                    // A face entry is added only when an image was read, always at idx 0.
                    // Otherwise face_list stays an empty list.
                    if (!string.IsNullOrWhiteSpace(imgBase64))
                    {
                        rootInfo.face_list.Add(new Model.MegVii.persons.Face_listItem()
                        {
                            idx = 0,
                            data = imgBase64
                        });
                    }
                    // A null or empty enroll type falls back to "3".
                    yzfs = drs[0]["enroll_type"].ToString();

                    if (yzfs == "")
                        yzfs = "3";

                    // Auth rules: "0" needs a photo, "5" needs a card that is neither empty nor
                    // ten zeros, "2" needs both, and "3" needs either one. A failed rule writes
                    // -100 with a message and returns "". Any other value leaves auth_mode at its
                    // default and still sends the person.
                    if (yzfs == "0")
                    {
                        if (string.IsNullOrEmpty(imgBase64))
                        {
                            Updata(-100, comid, "验证方式为人脸，但无注册照");
                            return "";
                        }

                        rootInfo.auth_mode = (int)Model.MegVii.auth_modeEnum.人脸; //人脸
                    }
                    else if (yzfs == "5")
                    {
                        if (string.IsNullOrEmpty(ic) || ic == "0000000000")
                        {
                            Updata(-100, comid, "验证方式为卡号，但无卡号");
                            return "";
                        }
                        rootInfo.auth_mode = (int)Model.MegVii.auth_modeEnum.IC卡号;//卡号
                    }
                    else if (yzfs == "2")
                    {
                        if (string.IsNullOrEmpty(ic) || ic == "0000000000" || string.IsNullOrEmpty(imgBase64))
                        {
                            Updata(-100, comid, "验证方式为人脸卡号，无卡号或人脸");
                            return "";
                        }
                        rootInfo.auth_mode = (int)Model.MegVii.auth_modeEnum.人脸_AND_卡号;
                    }
                    else if (yzfs == "3")
                    {
                        // Example: ic is ten zeros but a photo exists. The AND condition is false,
                        // so the person is sent with the face-or-card mode.
                        if ((string.IsNullOrEmpty(ic) || ic == "0000000000") && string.IsNullOrEmpty(imgBase64))
                        {
                            Updata(-100, comid, "验证方式为人脸或卡号，无卡号和人脸");
                            return "";
                        }
                        rootInfo.auth_mode = (int)Model.MegVii.auth_modeEnum.人脸_OR_卡号; //人脸或者卡号
                    }
                    retJson = Newtonsoft.Json.JsonConvert.SerializeObject(rootInfo);
                    // Called after a payload is built, with its result dropped. It passes DeptID,
                    // whereas the constructor passed the parsed Area.
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                }
                else if (SiteAndAttendance.Equals("3"))
                {
                    rootInfo.id = Empjob_no = drs[0]["user_id"].ToString().Trim();
                    rootInfo.person_id = drs[0]["user_id"].ToString().Trim();
                    rootInfo.person_code = drs[0]["user_id"].ToString().Trim();
                    rootInfo.recognition_type = "staff";
                    rootInfo.person_name = drs[0]["name"].ToString().Trim();

                    ic = drs[0]["IC"].ToString().Trim();
                    if (ic.Length == 15 || ic.Length == 18)  //是身份证，需要注释
                        rootInfo.card_number = "";
                    else
                        rootInfo.card_number = ic;

                    rootInfo.password = "";
                    MachineRight = int.Parse(drs[0]["MachineRight"].ToString());
                    if (MachineRight == 0 || MachineRight == 1)
                        rootInfo.is_admin = false;
                    else
                        rootInfo.is_admin = true;
                    // A byte[] value's ToString gives its type name, and DBNull gives "". This
                    // check therefore passes exactly when a photo blob exists, which makes the
                    // cast below safe.
                    face_template = drs[0]["face_template"].ToString();
                    if (face_template != "")
                    {
                        byte[] byteStrValue = (byte[])drs[0]["face_template"];//照片流
                        imgBase64 = Convert.ToBase64String(byteStrValue);
                        if (!string.IsNullOrWhiteSpace(imgBase64))
                        {
                            rootInfo.face_list.Add(new Model.MegVii.persons.Face_listItem()
                            {
                                idx = 0,
                                data = imgBase64
                            });
                        }
                    }
                    yzfs = drs[0]["enroll_type"].ToString();

                    if (yzfs == "")
                        yzfs = "3";

                    if (yzfs == "0")
                    {
                        if (string.IsNullOrEmpty(imgBase64))
                        {
                            Updata(-100, comid, "验证方式为人脸，但无注册照");
                            return "";
                        }

                        rootInfo.auth_mode = (int)Model.MegVii.auth_modeEnum.人脸; //人脸
                    }
                    else if (yzfs == "5")
                    {
                        if (string.IsNullOrEmpty(ic) || ic == "0000000000")
                        {
                            Updata(-100, comid, "验证方式为卡号，但无卡号");
                            return "";
                        }
                        rootInfo.auth_mode = (int)Model.MegVii.auth_modeEnum.IC卡号; //卡号
                    }
                    else if (yzfs == "2")
                    {
                        if (string.IsNullOrEmpty(ic) || ic == "0000000000" || string.IsNullOrEmpty(imgBase64))
                        {
                            Updata(-100, comid, "验证方式为人脸卡号，无卡号或人脸");
                            return "";
                        }
                        rootInfo.auth_mode = (int)Model.MegVii.auth_modeEnum.人脸_AND_卡号;
                    }
                    else if (yzfs == "3")
                    {
                        if ((string.IsNullOrEmpty(ic) || ic == "0000000000") && string.IsNullOrEmpty(imgBase64))
                        {
                            Updata(-100, comid, "验证方式为人脸或卡号，无卡号和人脸");
                            return "";
                        }
                        rootInfo.auth_mode = (int)Model.MegVii.auth_modeEnum.人脸_OR_卡号; //人脸或者卡号
                    }
                    retJson = Newtonsoft.Json.JsonConvert.SerializeObject(rootInfo);
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                }
                else
                {
                    rootInfo.id = Empjob_no = drs[0]["user_id"].ToString().Trim();
                    rootInfo.person_id = drs[0]["user_id"].ToString().Trim();
                    rootInfo.person_code = drs[0]["user_id"].ToString().Trim();
                    rootInfo.person_name = drs[0]["name"].ToString().Trim();

                    // A DBNull FK becomes "", and bool.Parse throws on it. Non-visitor rows whose
                    // Status is not "1" are rejected with -100. Visitors (FK true) skip the status
                    // check.
                    Boolean FK = bool.Parse(drs[0]["FK"].ToString());
                    //人员在职

                    if (drs[0]["Status"].ToString() != "1" && !FK)
                    {
                        Updata(-100, int.Parse(drs[0]["comid"].ToString()), "人员已删除或离职");
                        return "";
                    }

                    // A visitor is valid from the start of RuzhiRq to the end of LiZhiRq, with a
                    // fixed +08:00 offset. The column text is used as is, so it must be date-only
                    // text for the result to be a valid timestamp.
                    if (FK)
                    {
                        rootInfo.recognition_type = "visitor";
                        rootInfo.visit_begin_time = drs[0]["RuzhiRq"].ToString().Trim() + "T00:00:00+08:00";
                        rootInfo.visit_end_time = drs[0]["LiZhiRq"].ToString().Trim() + "T23:59:59+08:00";
                    }
                    else
                    {
                        rootInfo.recognition_type = "staff";
                        rootInfo.visit_begin_time = "";
                        rootInfo.visit_end_time = "";
                    }

                    ic = drs[0]["IC"].ToString().Trim();
                    if (ic.Length == 15 || ic.Length == 18)  //是身份证，需要注释
                        rootInfo.card_number = "";
                    else
                        rootInfo.card_number = ic;

                    // No pass or password is ever sent from this branch.
                    rootInfo.pass = "";
                    rootInfo.password = "";
                    MachineRight = int.Parse(drs[0]["MachineRight"].ToString());
                    if (MachineRight == 0 || MachineRight == 1)
                        rootInfo.is_admin = false;
                    else
                        rootInfo.is_admin = true;

                    // enabled is sent as false for every person built in this branch.
                    rootInfo.enabled = false;
                    //人脸照片
                    face_template = drs[0]["face_template"].ToString();
                    if (face_template != "")
                    {
                        byte[] byteStrValue = (byte[])drs[0]["face_template"];//照片流
                        imgBase64 = Convert.ToBase64String(byteStrValue);
                        if (!string.IsNullOrWhiteSpace(imgBase64))
                        {
                            rootInfo.face_list.Add(new Model.MegVii.persons.Face_listItem()
                            {
                                idx = 0,
                                data = imgBase64
                            });
                        }
                    }
                    yzfs = drs[0]["enroll_type"].ToString();

                    if (yzfs == "")
                        yzfs = "3";

                    // A device-level MacYzfs other than -1 replaces each person's enroll type. For
                    // example, MacYzfs 0 forces face-only, so a person without a photo is
                    // rejected.
                    if (LTPCacheInfo.MacYzfs != -1)
                    {
                        yzfs = LTPCacheInfo.MacYzfs.ToString();
                    }

                    if (yzfs == "0")
                    {
                        if (string.IsNullOrEmpty(imgBase64))
                        {
                            Updata(-100, comid, "验证方式为人脸，但无注册照");
                            return "";
                        }

                        rootInfo.auth_mode = (int)Model.MegVii.auth_modeEnum.人脸; //人脸
                    }
                    else if (yzfs == "5")
                    {
                        if (string.IsNullOrEmpty(ic) || ic == "0000000000")
                        {
                            Updata(-100, comid, "验证方式为卡号，但无卡号");
                            return "";
                        }
                        rootInfo.auth_mode = (int)Model.MegVii.auth_modeEnum.IC卡号; //卡号
                    }
                    else if (yzfs == "2")
                    {
                        if (string.IsNullOrEmpty(ic) || ic == "0000000000" || string.IsNullOrEmpty(imgBase64))
                        {
                            Updata(-100, comid, "验证方式为人脸卡号，无卡号或人脸");
                            return "";
                        }
                        rootInfo.auth_mode = (int)Model.MegVii.auth_modeEnum.人脸_AND_卡号;
                    }
                    else if (yzfs == "3")
                    {
                        if ((string.IsNullOrEmpty(ic) || ic == "0000000000") && string.IsNullOrEmpty(imgBase64))
                        {
                            Updata(-100, comid, "验证方式为人脸或卡号，无卡号和人脸");
                            return "";
                        }
                        rootInfo.auth_mode = (int)Model.MegVii.auth_modeEnum.人脸_OR_卡号; //人脸或者卡号
                    }
                    retJson = Newtonsoft.Json.JsonConvert.SerializeObject(rootInfo);
                    // Result dropped, as in the other branches.
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                }

            }
            // The request is only built and the row moved to 100 when a payload exists. Rejected
            // rows were already set to -100 above.
            if (!string.IsNullOrWhiteSpace(retJson))
            {
                // Caches "user_id*|*json" for two minutes under GetUserJosn_sn_comid, so the body
                // can be looked up by the device serial and comid.
                SetGetUserJosn(sn, comid, Empjob_no + "*|*" + retJson);

                // For example, comid 57 gives the prefix "57&POST /api/persons/item HTTP/1.1\r\n"
                // ahead of the headers and body.
                retJson = GetRetStr(comid.ToString() + "&POST /api/persons/item HTTP/1.1\r\n", retJson);
                Updata(100, comid, "上传中请稍后");
            }
            return retJson;
        }

        public string SetGetUserJosn(String sn, int comid, string bodyJson)
        {
            // Works as both a read and a write. An empty bodyJson returns the cached text, or null
            // if nothing is cached. A non-empty bodyJson is stored for two minutes with no sliding
            // expiry and returned.
            string name = string.Format("GetUserJosn_{0}_{1}", sn, comid);
            object cacheEmp = LTP.Common.DataCache.GetCache(name);
            string Empjson = null;
            if (cacheEmp != null && bodyJson == "")
            {
                Empjson = cacheEmp.ToString();
            }
            else
            {
                try
                {
                    if (bodyJson != "")
                    {
                        // Assigned before SetCache, so the body is still returned even if caching
                        // throws and the exception is swallowed.
                        Empjson = bodyJson;
                        LTP.Common.DataCache.SetCache(name, bodyJson, DateTime.Now.AddMinutes(2), TimeSpan.Zero);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                }
            }
            return Empjson;
        }

        /// <summary>
        ///  15位卡号，前面的空格加0
        /// </summary>
        /// <param name="src"></param>
        /// <param name="len"></param>
        /// <param name="addC"></param>
        /// <param name="isAppend"></param>
        /// <returns></returns>

        public static string formatTxt(string src, int len, string addC, bool isAppend)
        {
            // Pads src to len with addC, before it or after it. For example, ("123", 6, "0",
            // false) gives "000123". A src already at least len long comes back unchanged, because
            // howmany is zero or negative. Null becomes "".
            if (src == null || src == "")
                src = "";
            string result = src;
            int howmany = len - result.Length;
            // One copy of addC is added per missing character, so a multi-character addC makes the
            // result longer than len.
            for (int i = 0; i < howmany; i++)
            {
                if (isAppend)
                    result += addC;
                else
                {
                    result = addC + result;
                }
            }
            return result;
        }

        /// <summary>
        /// 删除人员
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="comid"></param>
        /// <returns></returns>
        public string GetDeleteempsItem(String sn, ref int comid)
        {
            // Handles the delete-person command. It returns "" when no such row is loaded.
            System.Data.DataRow[] drs = dtCommand.Select(String.Format("CommandNum='{0}'", (int)Model.CommandNum.DEMP));
            string result = "";
            if (drs.Length > 0)
            {
                string User_id = drs[0]["user_id"].ToString().Trim();
                comid = int.Parse(drs[0]["comid"].ToString());

                // Body shape is {"person_list":[{"id":"<user_id>"}]}, built by plain string
                // formatting.
                string json = String.Format("{{\"person_list\":[{{\"id\":\"{0}\"}}]}}", User_id);
                result = GetRetStr(comid.ToString() + String.Format("&DELETE /api/persons/item HTTP/1.1\r\n", User_id), json);

                // Marked 100 as soon as the request text is built.
                Updata(100, comid, "执行中");
                return result;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 删除人员
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string GetDeleteallemps(String sn)
        {
            // This device kind rejects delete-all. A matching row is set to -100 with a message,
            // and both branches return "".
            System.Data.DataRow[] drs = dtCommand.Select(String.Format("CommandNum='{0}'", (int)Model.CommandNum.BDelPerson));
            if (drs.Length > 0)
            {
                Updata(-100, int.Parse(drs[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 重启命令
        /// </summary>
        /// <param name="sn"></param>
        public string GetStartdev(String sn)
        {
            string result = "";
            System.Data.DataRow[] drs = dtCommand.Select(String.Format("CommandNum='{0}'", (int)Model.CommandNum.Startdev));
            if (drs.Length > 0)
            {
                int comid = int.Parse(drs[0]["comid"].ToString());
                // Reboot is a GET with an empty body, so Content-Length is 0.
                result = GetRetStr(comid.ToString() + "&GET /api/devices/reboot HTTP/1.1\r\n", "");
                // Marked 1 right away, without waiting for any reply.
                Updata(1, comid, "设备重启成功");
                return result;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 获取记录
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="comid"></param>
        /// <returns></returns>
        public string GetDownjl(String sn, ref int comid)
        {
            string result = "";
            string json = "";
            string json2 = "";
            // Page size for every record query and for the cached paging task.
            int limit = 10;
            // Three record-command kinds are tried in order: DATDjl, QTXJL, then HQJLBC. The first
            // one found sets json, and that skips the others.
            System.Data.DataRow[] drs = dtCommand.Select(String.Format("CommandNum='{0}'", (int)Model.CommandNum.DATDjl));
            if (drs.Length > 0)
            {
                comid = int.Parse(drs[0]["comid"].ToString());

                // DATDjl window: begin is day 01 of the month two months back, at 00:00:00, and
                // end is tomorrow at 23:59:59. For example, a day in the fifth month gives a begin
                // on the first of the third month.
                DateTime dtBegin = DateTime.Today;
                dtBegin = dtBegin.AddMonths(-2);
                string begin = dtBegin.ToString("yyyy-MM-01T00:00:00");
                DateTime dtEnd = DateTime.Today;
                dtEnd = dtEnd.AddDays(1);

                string end = dtEnd.ToString("yyyy-MM-ddT23:59:59");
                // json asks for the first page at offset 0. json2 is the same text with an
                // @offset@ placeholder, kept so later pages can be requested. request_id is
                // DBUtility.Util.GetMD5LowerCode applied to the comid text.
                json = String.Format("{{\"request_id\":\"{0}\",\"limit\":{3},\"offset\":0,\"sort\":\"asc\",\"begin_time\":\"{1}\",\"end_time\":\"{2}\",\"query_string\":\"\",\"query_person_idx\":\"\",\"query_nopass\":false}}", DBUtility.Util.GetMD5LowerCode(comid.ToString()), begin, end, limit);

                json2 = String.Format("{{\"request_id\":\"{0}\",\"limit\":{3},\"offset\":@offset@,\"sort\":\"asc\",\"begin_time\":\"{1}\",\"end_time\":\"{2}\",\"query_string\":\"\",\"query_person_idx\":\"\",\"query_nopass\":false}}", DBUtility.Util.GetMD5LowerCode(comid.ToString()), begin, end, limit);
                Updata(100, int.Parse(drs[0]["comid"].ToString()), "执行中");
            }

            if (json == "")
            {
                drs = dtCommand.Select(String.Format("CommandNum='{0}'", (int)Model.CommandNum.QTXJL));
                if (drs.Length > 0)
                {
                    comid = int.Parse(drs[0]["comid"].ToString());

                    DateTime dtBegin = DateTime.Today;
                    // QTXJL reaches three months back, again snapped to day 01 by the format
                    // string.
                    dtBegin = dtBegin.AddMonths(-3);
                    string begin = dtBegin.ToString("yyyy-MM-01T00:00:00");
                    DateTime dtEnd = DateTime.Today;
                    dtEnd = dtEnd.AddDays(1);

                    string end = dtEnd.ToString("yyyy-MM-ddT23:59:59");
                    json = String.Format("{{\"request_id\":\"{0}\",\"limit\":{3},\"offset\":0,\"sort\":\"asc\",\"begin_time\":\"{1}\",\"end_time\":\"{2}\",\"query_string\":\"\",\"query_person_idx\":\"\",\"query_nopass\":false}}", DBUtility.Util.GetMD5LowerCode(comid.ToString()), begin, end, limit);

                    json2 = String.Format("{{\"request_id\":\"{0}\",\"limit\":{3},\"offset\":@offset@,\"sort\":\"asc\",\"begin_time\":\"{1}\",\"end_time\":\"{2}\",\"query_string\":\"\",\"query_person_idx\":\"\",\"query_nopass\":false}}", DBUtility.Util.GetMD5LowerCode(comid.ToString()), begin, end, limit);
                    Updata(100, int.Parse(drs[0]["comid"].ToString()), "执行中");
                }
            }

            if (json == "")
            {
                drs = dtCommand.Select(String.Format("CommandNum='{0}'", (int)Model.CommandNum.HQJLBC));
                if (drs.Length > 0)
                {
                    comid = int.Parse(drs[0]["comid"].ToString());

                    DateTime dtBegin = DateTime.Today;
                    // Only three days are subtracted, but the format still forces day 01. For
                    // example, on day 2 of a month, three days back falls in the previous month,
                    // so begin is the first of the previous month.
                    dtBegin = dtBegin.AddDays(-3);
                    string begin = dtBegin.ToString("yyyy-MM-01T00:00:00");
                    DateTime dtEnd = DateTime.Today;
                    dtEnd = dtEnd.AddDays(1);

                    string end = dtEnd.ToString("yyyy-MM-ddT23:59:59");
                    json = String.Format("{{\"request_id\":\"{0}\",\"limit\":{3},\"offset\":0,\"sort\":\"asc\",\"begin_time\":\"{1}\",\"end_time\":\"{2}\",\"query_string\":\"\",\"query_person_idx\":\"\",\"query_nopass\":false}}", DBUtility.Util.GetMD5LowerCode(comid.ToString()), begin, end, limit);

                    json2 = String.Format("{{\"request_id\":\"{0}\",\"limit\":{3},\"offset\":@offset@,\"sort\":\"asc\",\"begin_time\":\"{1}\",\"end_time\":\"{2}\",\"query_string\":\"\",\"query_person_idx\":\"\",\"query_nopass\":false}}", DBUtility.Util.GetMD5LowerCode(comid.ToString()), begin, end, limit);
                    Updata(100, int.Parse(drs[0]["comid"].ToString()), "执行中");
                }
            }

            // comid > 0 guards against the caller's initial ref value being used when it was not
            // set from a row.
            if (json != "" && comid > 0)
            {
                // Paging state starts at offset 0 and total 0, with json2 as the template. It is
                // stored by GetJLFomrat so a later step can fetch further pages.
                Model.MegVii.SubscribePush_Down.DownJLTask downTask = new Model.MegVii.SubscribePush_Down.DownJLTask();
                downTask.limit = limit;
                downTask.offset = 0;
                downTask.total = 0;
                downTask.JsonFormat = json2;


                // Record queries are POSTed to /api/passes/query with the first-page body.
                result = GetRetStr(comid.ToString() + String.Format("&POST /api/passes/query HTTP/1.1\r\n"), json);
                GetJLFomrat(sn, comid, downTask);

                Updata(100, comid, "执行中");
            }
            return result;
        }

        //获取每次取记录的信息
        public Model.MegVii.SubscribePush_Down.DownJLTask GetJLFomrat(string sn, int comid, Model.MegVii.SubscribePush_Down.DownJLTask downTask)
        {
            // Same read/write pattern as SetGetUserJosn. A null downTask returns the cached task,
            // or null if there is none. A non-null task is stored for eight minutes and returned
            // even if caching throws.
            string name = string.Format("GetJLFomrat_{0}_{1}", sn, comid);
            object cacheTask = LTP.Common.DataCache.GetCache(name);
            Model.MegVii.SubscribePush_Down.DownJLTask task = null;
            if (cacheTask != null && downTask == null)
            {
                task = (Model.MegVii.SubscribePush_Down.DownJLTask)cacheTask;
            }
            else
            {
                try
                {
                    if (downTask != null)
                    {
                        task = downTask;
                        LTP.Common.DataCache.SetCache(name, downTask, DateTime.Now.AddMinutes(8), TimeSpan.Zero);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                }
            }
            return task;
        }





        /// <summary>
        /// 查看设备内的所有
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="comid"></param>
        /// <returns></returns>
        public string GetDevsUser(String sn, ref int comid)
        {
            // Lists the persons in group "1", the group GetAddempsItem puts every added person in.
            System.Data.DataRow[] drs = dtCommand.Select(String.Format("CommandNum='{0}'", (int)Model.CommandNum.SUSER));
            string result = "";

            if (drs.Length > 0)
            {
                comid = int.Parse(drs[0]["comid"].ToString());

                string json = "";
                // A GET with an empty body, so Content-Length is 0.
                result = GetRetStr(comid.ToString() + String.Format("&GET /api/groups/item/1/person HTTP/1.1\r\n"), json);
                Updata(100, comid, "执行中");
                return result;

            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 设备信息
        /// </summary>
        /// <returns></returns>
        public string GetDevsInform(String sn, ref int comid)
        {
            string result = "";

            // Device-info commands are rejected with -100 for this device kind, and "" is returned
            // either way.
            System.Data.DataRow[] drs = dtCommand.Select(String.Format("CommandNum='{0}'", (int)Model.CommandNum.SDEV));
            if (drs.Length > 0)
            {
                Updata(-100, int.Parse(drs[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 远程开门
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string GetOpenDoor(String sn)
        {
            // Matches CommandNum 201 by literal value rather than through the enum, and rejects it
            // with -100.
            System.Data.DataRow[] drs = dtCommand.Select(String.Format("CommandNum='{0}'", 201));
            if (drs.Length > 0)
            {
                Updata(-100, int.Parse(drs[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        ///清空数据
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string GetDeleteAll(String sn)
        {
            // Clear-data commands are rejected with -100, and "" is returned either way.
            System.Data.DataRow[] drs = dtCommand.Select(String.Format("CommandNum='{0}'", (int)Model.CommandNum.CSJ));
            if (drs.Length > 0)
            {
                Updata(-100, int.Parse(drs[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }
            else
            {
                return "";
            }
        }

        public string upgradedevs(String sn)
        {
            // Upgrade commands are rejected with -100, and "" is returned either way.
            System.Data.DataRow[] drs = dtCommand.Select(String.Format("CommandNum='{0}'", (int)Model.CommandNum.upd));

            if (drs.Length > 0)
            {
                Updata(-100, int.Parse(drs[0]["comid"].ToString()), "设备不支持此指令");
                return "";
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// 设置设备时间
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string GetdevTime(String sn)
        {
            string result = "";
            System.Data.DataRow[] drs = dtCommand.Select(String.Format("CommandNum='{0}'", (int)Model.CommandNum.SYSTIME));

            if (drs.Length > 0)
            {
                int comid = int.Parse(drs[0]["comid"].ToString());
                // The server's local clock is sent with a fixed +08:00 offset. ntp mode is false,
                // so the device is given local_time, and the NTP settings ride along in the body.
                string systime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss+08:00");
                string json = String.Format("{{\"local_time\":\"{0}\",\"ntp\":{{\"mode\":false,\"time_zone\":\"GMT+08:00:00\",\"server_port\":123,\"sync_interval\":60,\"server_address\":\"cn.pool.ntp.org\"}}}}", systime);

                result = GetRetStr(comid.ToString() + "&PUT /api/devices/time HTTP/1.1\r\n", json);
                // Marked 1 as soon as the request is built.
                Updata(1, comid, "执行成功");
                return result;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 拼接返回设备的字符块
        /// </summary>
        /// <param name="retUrl"></param>
        /// <param name="retJson"></param>
        /// <returns></returns>
        private string GetRetStr(string retUrl, string retJson)
        {
            // Builds the device reply: retUrl (comid, &, and a request line ending in CRLF), then
            // Host, Content-Length and Content-Type headers, a blank line, and the body.
            string retStr = "";
            if (retJson != "")
            {
                // Content-Length counts UTF-8 bytes, not characters. For example, a name of two
                // CJK characters is 2 chars but 6 bytes, and a wrong length would cut the body
                // short.
                byte[] retbyte = System.Text.Encoding.UTF8.GetBytes(retJson);

                retStr = retUrl + "Host:localhost\r\nContent-Length:" + retbyte.Length + "\r\nContent-Type:application/json\r\n\r\n" + retJson;
            }
            else
            {
                // Reached only with an empty body, so Content-Length is written as 0.
                retStr = retUrl + "Host:localhost\r\nContent-Length:" + retJson.Length + "\r\nContent-Type:application/json\r\n\r\n" + retJson;
            }
            return retStr;
        }

        /// <summary>
        /// Sets OperSing, remark and OperTime on one MachineOperComm row. This class writes 100
        /// once a request is handed out, 1 for reboot and time commands, and -100 for rejected
        /// commands. It returns DbHelperSQL.ExecuteSql's result.
        /// </summary>
        public int Updata(int newOperSing, int comid, string mge)
        {
            if (mge == null)
                mge = "";
            string sql = "";
            if (SiteAndAttendance.Equals("1"))
            {
                // Single quotes are removed from the message, not doubled. OperTime is the
                // server's local time as yyyy-MM-dd HH:mm:ss.
                sql = string.Format("UPDATE  {4}dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}", newOperSing, mge.Replace("'", ""), System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DbPrefix(DBName));
            }
            else
            {
                sql = string.Format("UPDATE  {4}dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}", newOperSing, mge.Replace("'", ""), System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DbPrefix(DBName));
            }
            return DBUtility.DbHelperSQL.ExecuteSql(sql);
        }



    }
}
