/*
 * Turns the next pending device command into a JSON request string, or retires commands the device
 * cannot run. The constructor picks a query by DBUtility.Util.SiteAndAttendance and loads the
 * first MachineOperComm row with OperSing 0 for this device into dtCommand. Modes other than 1 to
 * 4, and mode 1 when the cache reports no commands, get an empty table. Each builder filters
 * dtCommand by its own command number, then either serializes a request model with Json.NET or
 * calls Updata to write a new OperSing and remark back to the row. Because the queries use top 1,
 * each builder sees zero or one row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Model.ConstantField;
using DBUtility;
using Newtonsoft.Json;
using System.Web.UI;




namespace DAL.Yzt
{
    /// <summary>
    /// 执行指令
    /// </summary>
    public class GetRequest
    {
        public int count = 0;


        /// <summary>
        /// Copied from DBUtility.Util when the instance is created; the constructor and builders
        /// branch on its values "1" to "4".
        /// </summary>
        string SiteAndAttendance = DBUtility.Util.SiteAndAttendance;

        /// <summary>
        /// Device context from the caller: DBName, Area, DeptID, machine_sn and devType feed the
        /// queries and cache calls.
        /// </summary>
        Model.LTPCache LTPCacheInfo = null;
        /// <summary>
        /// Table prefix source; it stays empty when the mode is not 1 to 4, and an empty name
        /// leaves tables unqualified.
        /// </summary>
        protected string DBName = "";

        /// <summary>
        /// Pending command rows for this device; each constructor replaces this initial table, and
        /// the top 1 queries keep it to at most one row.
        /// </summary>
        protected DataTable dtCommand = new DataTable();



        /// <summary>
        /// Loads the next pending command for the device in _LTPCacheInfo, choosing the query by
        /// mode. Only rows with OperSing 0 qualify, so once Updata writes 100 or -100 for a command
        /// it is not loaded again.
        /// </summary>
        public GetRequest(Model.LTPCache _LTPCacheInfo)
        {
            LTPCacheInfo = _LTPCacheInfo;
            if (SiteAndAttendance == "1")
            {
                DBName = _LTPCacheInfo.DBName;

                // Mode 1 queries only when cache.GetCacheHasCommad reports commands for this area
                // and database; Area must parse as an integer here.
                if (cache.GetCacheHasCommad(SiteAndAttendance, int.Parse(_LTPCacheInfo.Area), DBName))
                {
                    //人员
                    string str = string.Format(@"SELECT top 1  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mp.remark,mc.Area,'' as start,'' as endtime,
                ef.Status,mp.kaoqinhao AS user_id,ma.EmpCard AS ic,EF.Shenfenzheng AS id_card,ma.Password,CASE ISNULL(ma.MachineRight,1) WHEN 2 THEN 1  WHEN 3 THEN 2  WHEN 4 THEN 3  ELSE 1 END AS MachineRight,
                ef.EmpPhotoNow,ma.yzfs AS enroll_type,'' as finger_template,'' as face_template,0 as FK,mc.edition,isnull(ef.ShoujiHaoma,'')  AS phone
                FROM {1}dbo.MachineOperComm mp 
                INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
                left JOIN {1}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                where mp.OperSing=0 and mp.OperSing !=100 and mc.machine_sn=@machine_sn and  mc.devType=@devType AND mc.Area=@Area
                order by  mp.ID", _LTPCacheInfo.machine_sn, DBName == "" ? "" : QuoteName(DBName) + ".");

                    // The template uses only {1}, the bracketed database prefix; serial number,
                    // device type and DeptID as area are passed as parameters. MachineRight is
                    // remapped: 2 becomes 1, 3 becomes 2, 4 becomes 3, and null or any other value
                    // becomes 1. Employee tables are left-joined, so a command is loaded even
                    // without an employee row, and FK is a constant 0.
                    dtCommand = DbHelperSQL.Query(str,
                        new SqlParameter("@machine_sn", (object)_LTPCacheInfo.machine_sn ?? ""),
                        new SqlParameter("@devType", (object)_LTPCacheInfo.devType ?? DBNull.Value),
                        new SqlParameter("@Area", Convert.ToString((object)LTPCacheInfo.DeptID))).Tables[0];
                }
                else
                {
                    // With no pending commands the table has only a CommandNum column, so every
                    // builder's Select finds nothing and returns an empty string.
                    dtCommand = new DataTable { Columns = { "CommandNum" } };
                }
            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {

                DBName = _LTPCacheInfo.DBName;
                // Modes 2 to 4 skip the cache check and the area filter. EmpInfo is inner-joined
                // here, so a command whose EmpID has no employee row is never loaded. Face bytes
                // come from RsEmpPhoto, and style 108 formats the wmAcTime bounds as hh:mm:ss.
                // Sorting by FK descending takes rows with FK set before older commands.
                string str = string.Format(@" SELECT top 1  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mp.remark,
                ef.Status,mp.kaoqinhao AS user_id,ef.cardnumber AS ic,EF.Shenfenzheng AS id_card,ma.Password,CASE ISNULL(ma.MachineRight,1) WHEN 2 THEN 1  WHEN 3 THEN 2  WHEN 4 THEN 3  ELSE 1 END AS MachineRight, 
                r.ByteData AS face_template,'' as finger_template,ef.EmpPhotoNow,ma.yzfs AS enroll_type,
                '' as start,'' as endtime,
                isnull(TimeID,1) as TimeID,CONVERT(VARCHAR(8),bTime1,108) as bTime1,CONVERT(VARCHAR(8),bTime2,108) as bTime2,CONVERT(VARCHAR(8),bTime3,108) as bTime3,
                CONVERT(VARCHAR(8),eTime1,108) as eTime1,CONVERT(VARCHAR(8),eTime2,108) as eTime2,CONVERT(VARCHAR(8),eTime3,108) as eTime3,ef.FK,mc.edition, isnull(ef.ShoujiHaoma,'') AS phone
                FROM {1}dbo.MachineOperComm mp 
                INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
                INNER JOIN {1}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}dbo.RsEmpPhoto r ON ef.EmpId=r.EmpID 
                left JOIN {1}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                left JOIN {1}dbo.wmAcTime time ON mp.TimeID=time.ID 
                where mp.OperSing=0 and mp.OperSing !=100 and mc.machine_sn=@machine_sn and  mc.devType=@devType  
                order by   ef.FK desc,mp.ID"
                , _LTPCacheInfo.machine_sn, DBName == "" ? "" : QuoteName(DBName) + ".");
                // A null serial number becomes an empty string and a null device type DBNull; an
                // SQL equality test with NULL matches nothing, so the table then stays empty.
                dtCommand = DbHelperSQL.Query(str,
                    new SqlParameter("@machine_sn", (object)_LTPCacheInfo.machine_sn ?? ""),
                    new SqlParameter("@devType", (object)_LTPCacheInfo.devType ?? DBNull.Value)).Tables[0];
            }
            else
            {
                // Any other mode leaves the table empty, so this instance issues no requests.
                dtCommand = new DataTable { Columns = { "CommandNum" } };
            }
        }
        /// <summary>
        /// Bracket-quotes a name for SQL, doubling each "]"; e.g. a]b becomes [a]]b] and null
        /// becomes [].
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Builds an instance without querying: the command table is empty whatever bol is, so
        /// every builder returns an empty string and writes nothing back.
        /// </summary>
        public GetRequest(Model.LTPCache _LTPCacheInfo, bool bol)
        {
            LTPCacheInfo = _LTPCacheInfo;
            DBName = _LTPCacheInfo.DBName;
            dtCommand = new DataTable { Columns = { "CommandNum" } };
        }

        /// <summary>
        /// Builds a loadPersonInfo request for PersonID with comid as req_id. Before serializing,
        /// it passes the trimmed ID to cache.GetCacheEmpStatus with 3 and to cache.GetCacheEmpComid
        /// with comid. Those cache calls happen on every call, even where the caller later discards
        /// the JSON.
        /// </summary>
        public string HasEpsItem(string sn, string PersonID, int comid)
        {

            Model.Yzt.loadPersonInfo.Root loadroot = new Model.Yzt.loadPersonInfo.Root();
            loadroot.method = "loadPersonInfo";
            loadroot.req_id = comid;

            loadroot.@params = new Model.Yzt.loadPersonInfo.Params();
            loadroot.@params.PersonID = PersonID;

            cache.GetCacheEmpStatus(sn, PersonID.Trim(), 3);
            cache.GetCacheEmpComid(sn, comid, PersonID.Trim());


            return Newtonsoft.Json.JsonConvert.SerializeObject(loadroot);
        }

        public string GetAddempsItem(string sn)
        {
            string str = "";
            // DataTable.Select compares CommandNum with the AEmp value as text; only the first
            // match is used.
            DataRow[] tmp = dtCommand.Select(string.Format("CommandNum='{0}'", (int)Model.CommandNum.AEmp));

            if (tmp.Length > 0)
            {
               

                Model.Yzt.pushChangePersons.Root root = new Model.Yzt.pushChangePersons.Root();
               
                string appendpath = DBUtility.Util.BSPath;
                string ic = "";

                string strPersonID = "";
                Model.Yzt.BasePersons bPerson = null;

                Model.Yzt.pushChangePersons.InsertPersons addPerson = new Model.Yzt.pushChangePersons.InsertPersons();
                Model.Yzt.pushChangePersons.RemovePersons remove = new Model.Yzt.pushChangePersons.RemovePersons();
                Model.Yzt.pushChangePersons.UpdatePersons updatePersons = new Model.Yzt.pushChangePersons.UpdatePersons();
               

                int istatus = 0;
                string remark = "";
                // The per-device status for the trimmed user_id, from cache.GetCacheEmpStatus with
                // 0, chooses the request: 0 builds the full person, 1 an insert, 2 an update, and
                // any other value returns an empty string.
                istatus = cache.GetCacheEmpStatus(sn, tmp[0]["user_id"].ToString().Trim(), 0);
                remark = tmp[0]["remark"].ToString();

                // Modes 1 and 3 run the same steps and read the photo file; the final branch,
                // reached in modes 2 and 4, also checks Status and FK and sends the stored face
                // bytes.
                if (SiteAndAttendance.Equals("1"))
                {
                    root.method = "pushChangePersons";

                    root.@params = new Model.Yzt.pushChangePersons.Params();
                    root.@params.Timestamp = Util.GetTimeStamp(DateTime.Now, false);
                    root.@params.SyncMode = 2;
                    // comid must be integer text; it becomes req_id and is passed to HasEpsItem in
                    // the status 0 case.
                    int comid = int.Parse(tmp[0]["comid"].ToString());
                    root.req_id = comid;

                    if (istatus == 0)
                    {
                        bPerson = new Model.Yzt.BasePersons();
                        bPerson.PersonID = tmp[0]["user_id"].ToString().Trim();
                        // For status 0 the returned string is this loadPersonInfo request, not the
                        // pushChangePersons root; the full person built below goes only into the
                        // cache.
                        str = HasEpsItem(sn, bPerson.PersonID, comid);
                        bPerson.PersonType = 1;
                        bPerson.PersonName = tmp[0]["name"].ToString().Trim();
                        bPerson.IDCardNo = tmp[0]["id_card"].ToString().Trim();
                        // The query aliases the column ic; DataRow name lookup falls back to a
                        // case-insensitive match, so "IC" finds it.
                        ic = tmp[0]["IC"].ToString().Trim();
                        // A card value of exactly 15 or 18 characters is sent as empty; e.g. a
                        // 10-character value is kept, an 18-character one is dropped.
                        if (ic.Length == 15 || ic.Length == 18)
                        {
                            bPerson.ICCardID = "";
                        }
                        else
                        {
                            bPerson.ICCardID = ic;

                        }
                        bPerson.Password = tmp[0]["Password"].ToString().Trim();
                        // MachineRight is always 1 to 3 after the query's CASE, so int.Parse gets
                        // a single digit.
                        bPerson.Authority = int.Parse(tmp[0]["MachineRight"].ToString());




                        // The stored path's forward slashes become backslashes and it is joined to
                        // BSPath; e.g. "emp/7.jpg" reads BSPath\emp\7.jpg.
                        string strPhotoPath = tmp[0]["EmpPhotoNow"].ToString();
                        string strPhotoPath2 = strPhotoPath.Replace("/", "\\");
                        string base64 = DBUtility.Util.GetBase64FromImage(appendpath + "\\" + strPhotoPath2);
                        bPerson.PersonPicture = base64;

                        strPersonID = string.Format("{0}|{1}", DBName, bPerson.PersonID);
                        // The person is handed to the cache under the key DBName|PersonID, e.g.
                        // Att|1001, so equal IDs in different databases get separate keys.
                        Model.Yzt.BasePersons bp = cache.GetCacheEmp(strPersonID, bPerson);

                    }
                    else if (istatus == 1)
                    {

                        // Status 1 sends only the ID and type in InsertPersons; status 2 below
                        // does the same in UpdatePersons. Either way the serialized
                        // pushChangePersons root carries a timestamp and SyncMode 2.
                        addPerson.PersonID = tmp[0]["user_id"].ToString().Trim();
                        addPerson.PersonType = 1;


                        root.@params.InsertPersons.Add(addPerson);
                        str = Newtonsoft.Json.JsonConvert.SerializeObject(root);
                    }

                    else if (istatus == 2)
                    {
                        updatePersons.PersonID = tmp[0]["user_id"].ToString().Trim();
                        updatePersons.PersonType = 1;

                        root.@params.UpdatePersons.Add(updatePersons);

                        str = Newtonsoft.Json.JsonConvert.SerializeObject(root);
                    }

                    // Called after building, with DeptID as the area, where the constructor passed
                    // Area.
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                    return str;
                }
                else if (SiteAndAttendance.Equals("3"))
                {
                    // Mode 3 repeats the mode 1 steps unchanged, applied to the row from the modes
                    // 2 to 4 query.
                    root.method = "pushChangePersons";

                    root.@params = new Model.Yzt.pushChangePersons.Params();
                    root.@params.Timestamp = Util.GetTimeStamp(DateTime.Now, false);
                    root.@params.SyncMode = 2;
                    int comid = int.Parse(tmp[0]["comid"].ToString());
                    root.req_id = comid;

                    if (istatus == 0)
                    {
                        bPerson = new Model.Yzt.BasePersons();
                        bPerson.PersonID = tmp[0]["user_id"].ToString().Trim();
                        str = HasEpsItem(sn, bPerson.PersonID, comid);
                        bPerson.PersonType = 1;
                        bPerson.PersonName = tmp[0]["name"].ToString().Trim();
                        bPerson.IDCardNo = tmp[0]["id_card"].ToString().Trim();
                        ic = tmp[0]["IC"].ToString().Trim();
                        if (ic.Length == 15 || ic.Length == 18)
                        {
                            bPerson.ICCardID = "";
                        }
                        else
                        {
                            bPerson.ICCardID = ic;

                        }
                        bPerson.Password = tmp[0]["Password"].ToString().Trim();
                        bPerson.Authority = int.Parse(tmp[0]["MachineRight"].ToString());




                        string strPhotoPath = tmp[0]["EmpPhotoNow"].ToString();
                        string strPhotoPath2 = strPhotoPath.Replace("/", "\\");
                        string base64 = DBUtility.Util.GetBase64FromImage(appendpath + "\\" + strPhotoPath2);
                        bPerson.PersonPicture = base64;

                        strPersonID = string.Format("{0}|{1}", DBName, bPerson.PersonID);
                        Model.Yzt.BasePersons bp = cache.GetCacheEmp(strPersonID, bPerson);

                    }
                    else if (istatus == 1)
                    {

                        addPerson.PersonID = tmp[0]["user_id"].ToString().Trim();
                        addPerson.PersonType = 1;


                        root.@params.InsertPersons.Add(addPerson);
                        str = Newtonsoft.Json.JsonConvert.SerializeObject(root);
                    }

                    else if (istatus == 2)
                    {
                        updatePersons.PersonID = tmp[0]["user_id"].ToString().Trim();
                        updatePersons.PersonType = 1;

                        root.@params.UpdatePersons.Add(updatePersons);

                        str = Newtonsoft.Json.JsonConvert.SerializeObject(root);
                    }
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                    return str;
                }
                else
                {

                    // Reached in modes 2 and 4, since other modes never load a row.
                    root.method = "pushChangePersons";

                    root.@params = new Model.Yzt.pushChangePersons.Params();
                    root.@params.Timestamp = Util.GetTimeStamp(DateTime.Now, false);
                    root.@params.SyncMode = 2;
                    int comid = int.Parse(tmp[0]["comid"].ToString());
                    root.req_id = comid;

                    if (istatus == 0)
                    {

                        // FK's text must parse as a Boolean, as True or False from a bit column
                        // does.
                        bool isfk = bool.Parse(tmp[0]["FK"].ToString());
                        // Anyone whose Status is not "1" and who is not FK gets the command marked
                        // -100 with a fixed remark, and the still empty str is returned.
                        if (tmp[0]["Status"].ToString() != "1" && !isfk)
                        {
                            Updata(-100, comid, "人员已删除或离职");
                            return str;
                        }
                        bPerson = new Model.Yzt.BasePersons();
                        bPerson.PersonID = tmp[0]["user_id"].ToString().Trim();
                        str = HasEpsItem(sn, bPerson.PersonID, comid);
                        bPerson.PersonType = 1;
                        bPerson.PersonName = tmp[0]["name"].ToString().Trim();
                        bPerson.IDCardNo = tmp[0]["id_card"].ToString().Trim();
                        ic = tmp[0]["IC"].ToString().Trim();
                        if (ic.Length == 15 || ic.Length == 18)
                        {
                            bPerson.ICCardID = "";
                        }
                        else
                        {
                            bPerson.ICCardID = ic;

                        }

                        // For FK rows, a card value containing "FK" is also blanked, after the
                        // 15/18-length rule.
                        if (ic.IndexOf("FK") >= 0 && isfk)
                        {
                            //23特殊道理
                            bPerson.ICCardID = "";
                        }

                        bPerson.Password = tmp[0]["Password"].ToString().Trim();
                        bPerson.Authority = int.Parse(tmp[0]["MachineRight"].ToString());

                        // ToString of DBNull is empty, so a missing RsEmpPhoto row skips the
                        // picture; a byte array gives "System.Byte[]", so the cast below runs only
                        // when bytes exist.
                        string face = tmp[0]["face_template"].ToString();

                        if (face != "")
                        {
                            byte[] img = (byte[])tmp[0]["face_template"];
                            bPerson.PersonPicture = Convert.ToBase64String(img);
                        }

                        // Cached under the same DBName|PersonID key as the photo-file branches.
                        strPersonID = string.Format("{0}|{1}", DBName, bPerson.PersonID);
                        Model.Yzt.BasePersons bp = cache.GetCacheEmp(strPersonID, bPerson);

                    }
                    else if (istatus == 1)
                    {

                        addPerson.PersonID = tmp[0]["user_id"].ToString().Trim();
                        addPerson.PersonType = 1;


                        root.@params.InsertPersons.Add(addPerson);
                        str = Newtonsoft.Json.JsonConvert.SerializeObject(root);
                    }

                    else if (istatus == 2)
                    {
                        updatePersons.PersonID = tmp[0]["user_id"].ToString().Trim();
                        updatePersons.PersonType = 1;

                        root.@params.UpdatePersons.Add(updatePersons);

                        str = Newtonsoft.Json.JsonConvert.SerializeObject(root);
                    }

                    // Every branch calls this before returning, even when istatus matched no case.
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                    return str;
                }

            }

            // No AEmp row: the empty string is returned and nothing is written back.
            return str;


        }


        /// <summary>
        /// Builds a pushPerson request carrying the whole person and the device serial, regardless
        /// of cached status, and marks the command 100 when a request was produced. Unlike
        /// GetAddempsItem, req_id is sent as a string.
        /// </summary>
        public string GetAddempsItemNew(string sn)
        {
            string str = "";
            DataRow[] tmp = dtCommand.Select(string.Format("CommandNum='{0}'", (int)Model.CommandNum.AEmp));
            if (tmp.Length > 0)
            {
            
                Model.Yzt.pushPerson.Root root = new Model.Yzt.pushPerson.Root();
                string appendpath = DBUtility.Util.BSPath;
                string ic = "";

                string strPersonID = "";
                Model.Yzt.BasePersons bPerson = null;

                int newcomid = 0;
                // comid is parsed once up front and feeds req_id, HasEpsItem and Updata.
                newcomid = int.Parse(tmp[0]["comid"].ToString());


                string remark = "";

                remark = tmp[0]["remark"].ToString();

                if (SiteAndAttendance.Equals("1"))
                {
                    root.method = "pushPerson";

                    root.@params = new Model.Yzt.pushPerson.@params();
                    root.req_id = newcomid.ToString();

                    bPerson = new Model.Yzt.BasePersons();
                    bPerson.PersonID = tmp[0]["user_id"].ToString().Trim();
                    // Called for its cache effects; str is overwritten by the pushPerson JSON
                    // below.
                    str = HasEpsItem(sn, bPerson.PersonID, newcomid);
                    bPerson.PersonType = 1;
                    bPerson.PersonName = tmp[0]["name"].ToString().Trim();
                    bPerson.IDCardNo = tmp[0]["id_card"].ToString().Trim();
                    ic = tmp[0]["IC"].ToString().Trim();
                    if (ic.Length == 15 || ic.Length == 18)
                    {
                        bPerson.ICCardID = "";
                    }
                    else
                    {
                        bPerson.ICCardID = ic;

                    }
                    bPerson.Password = tmp[0]["Password"].ToString().Trim();
                    bPerson.Authority = int.Parse(tmp[0]["MachineRight"].ToString());




                    string strPhotoPath = tmp[0]["EmpPhotoNow"].ToString();
                    string strPhotoPath2 = strPhotoPath.Replace("/", "\\");
                    string base64 = DBUtility.Util.GetBase64FromImage(appendpath + "\\" + strPhotoPath2);
                    bPerson.PersonPicture = base64;


                    root.@params.Person = bPerson;
                    // DeviceId is the sn argument, not the row's machine_sn.
                    root.@params.DeviceId = sn;

                    str = Newtonsoft.Json.JsonConvert.SerializeObject(root);

                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                }
                else if (SiteAndAttendance.Equals("3"))
                {
                    root.method = "pushPerson";
                    root.@params = new Model.Yzt.pushPerson.@params();
                    root.req_id = newcomid.ToString();

                    bPerson = new Model.Yzt.BasePersons();
                    bPerson.PersonID = tmp[0]["user_id"].ToString().Trim();
                    str = HasEpsItem(sn, bPerson.PersonID, newcomid);
                    bPerson.PersonType = 1;
                    bPerson.PersonName = tmp[0]["name"].ToString().Trim();
                    bPerson.IDCardNo = tmp[0]["id_card"].ToString().Trim();
                    ic = tmp[0]["IC"].ToString().Trim();
                    if (ic.Length == 15 || ic.Length == 18)
                    {
                        bPerson.ICCardID = "";
                    }
                    else
                    {
                        bPerson.ICCardID = ic;

                    }
                    bPerson.Password = tmp[0]["Password"].ToString().Trim();
                    bPerson.Authority = int.Parse(tmp[0]["MachineRight"].ToString());

                    string strPhotoPath = tmp[0]["EmpPhotoNow"].ToString();
                    string strPhotoPath2 = strPhotoPath.Replace("/", "\\");
                    string base64 = DBUtility.Util.GetBase64FromImage(appendpath + "\\" + strPhotoPath2);
                    bPerson.PersonPicture = base64;


                    root.@params.Person = bPerson;
                    root.@params.DeviceId = sn;


                    // The order differs from mode 1, but both steps run before str is tested.
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                    str = Newtonsoft.Json.JsonConvert.SerializeObject(root);
                }
                else
                {

                    root.method = "pushPerson";
                    root.@params = new Model.Yzt.pushPerson.@params();
                    root.req_id = newcomid.ToString();

                    // Same Status and FK gate as GetAddempsItem; the -100 return leaves str empty,
                    // so the 100 marking below is skipped.
                    bool isfk = bool.Parse(tmp[0]["FK"].ToString());
                    if (tmp[0]["Status"].ToString() != "1" && !isfk)
                    {
                        Updata(-100, newcomid, "人员已删除或离职");
                        return str;
                    }
                    bPerson = new Model.Yzt.BasePersons();
                    bPerson.PersonID = tmp[0]["user_id"].ToString().Trim();
                    str = HasEpsItem(sn, bPerson.PersonID, newcomid);
                    bPerson.PersonType = 1;
                    bPerson.PersonName = tmp[0]["name"].ToString().Trim();
                    bPerson.IDCardNo = tmp[0]["id_card"].ToString().Trim();
                    ic = tmp[0]["IC"].ToString().Trim();
                    if (ic.Length == 15 || ic.Length == 18)
                    {
                        bPerson.ICCardID = "";
                    }
                    else
                    {
                        bPerson.ICCardID = ic;

                    }

                    if (ic.IndexOf("FK") >= 0 && isfk)
                    {
                        //23特殊道理
                        bPerson.ICCardID = "";
                    }

                    bPerson.Password = tmp[0]["Password"].ToString().Trim();
                    bPerson.Authority = int.Parse(tmp[0]["MachineRight"].ToString());

                    string face = tmp[0]["face_template"].ToString();

                    if (face != "")
                    {
                        // Stored bytes go out as Base64; without them PersonPicture stays unset.
                        byte[] img = (byte[])tmp[0]["face_template"];
                        bPerson.PersonPicture = Convert.ToBase64String(img);
                    }


                    root.@params.Person = bPerson;
                    root.@params.DeviceId = sn;


                    str = Newtonsoft.Json.JsonConvert.SerializeObject(root);

                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                }


                // Every built request is non-empty, so any row that passes the gate is marked 100
                // with a fixed remark, and the constructor's OperSing 0 filter then skips it.
                if (str != "")
                {
                    Updata(100, newcomid, "执行中...");
                }

            }

            return str;


        }

        /// <summary>
        /// Pads src to len characters with addC, appended when isAppend is true, else prepended;
        /// null becomes empty.
        /// </summary>
        public static string formatTxt(string src, int len, string addC, bool isAppend)
        {
            if (src == null || src == "") src = "";
            string str = src;
            // Each pass adds the whole addC, and the count is fixed up front from src's length:
            // ("7", 3, "0", false) gives "007", ("7", 3, "ab", true) gives "7abab", and a src of
            // len or more characters is returned unchanged.
            for (int i = len - str.Length; i > 0; i--)
            {
                if (isAppend)
                    str += addC;
                else
                    str = addC + str;
            }
            return str;
        }



        /// <summary>
        /// Builds a pushChangePersons request removing this DEMP row's user_id, untrimmed, with
        /// type 1 and SyncMode 2; this method writes nothing back.
        /// </summary>
        public string GetDeleteempsItem(string sn)
        {

            DataRow[] tmp = dtCommand.Select(string.Format("CommandNum='{0}'", (int)Model.CommandNum.DEMP));

            if (tmp.Length > 0)
            {
                Model.Yzt.pushChangePersons.Root root = new Model.Yzt.pushChangePersons.Root();
                root.method = "pushChangePersons";
                root.req_id = int.Parse(tmp[0]["comid"].ToString());


                Model.Yzt.pushChangePersons.RemovePersons remove = new Model.Yzt.pushChangePersons.RemovePersons();
                remove.PersonID = tmp[0]["user_id"].ToString();
                remove.PersonType = 1;


                root.@params.Timestamp = Util.GetTimeStamp(DateTime.Now, false);
                root.@params.SyncMode = 2;

                root.@params.RemovePersons.Add(remove);

                string strJson = Newtonsoft.Json.JsonConvert.SerializeObject(root);

                return strJson;
            }
            else
            {
                return "";
            }

        }

        /// <summary>
        /// The BDelPerson request sends one RemovePersons entry with PersonID "-1" rather than a
        /// row's user_id, and writes nothing back.
        /// </summary>
        public string GetDeleteallemps(string sn)
        {
            DataRow[] tmp = dtCommand.Select(string.Format("CommandNum='{0}'", (int)Model.CommandNum.BDelPerson));
            if (tmp.Length > 0)
            {
                Model.Yzt.pushChangePersons.Root root = new Model.Yzt.pushChangePersons.Root();
                root.method = "pushChangePersons";
                root.req_id = int.Parse(tmp[0]["comid"].ToString());

                root.@params.Timestamp = Util.GetTimeStamp(DateTime.Now, false);
                root.@params.SyncMode = 2;


                Model.Yzt.pushChangePersons.RemovePersons remove = new Model.Yzt.pushChangePersons.RemovePersons();
                remove.PersonID = "-1";
                remove.PersonType = 1;

                root.@params.RemovePersons.Add(remove);


                string strJson = Newtonsoft.Json.JsonConvert.SerializeObject(root);

                return strJson;
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Serializes a pushRebootDevice request with Delay fixed at 10 for a Startdev row.
        /// </summary>
        public string GetStartdev(string sn)
        {

            DataRow[] tmp = dtCommand.Select(string.Format("CommandNum='{0}'", (int)Model.CommandNum.Startdev));

            if (tmp.Length > 0)
            {


                Model.Yzt.pushRebootDevice.Root root = new Model.Yzt.pushRebootDevice.Root();
                root.method = "pushRebootDevice";
                root.req_id = int.Parse(tmp[0]["comid"].ToString());

                root.@params = new Model.Yzt.pushRebootDevice.Params();
                root.@params.Delay = 10;


                string strJson = Newtonsoft.Json.JsonConvert.SerializeObject(root);

                return strJson;

            }
            else
            {
                return "";
            }

        }



        /// <summary>
        /// Retires, rather than sends, the first of the DATDjl, QTXJL and HQJLBC commands found,
        /// checked in that order, marking it -100 with a fixed remark; the result is always empty.
        /// </summary>
        public string GetDownjl(string sn)
        {
            DataRow[] tmp = dtCommand.Select(string.Format("CommandNum='{0}'", (int)Model.CommandNum.DATDjl));

            if (tmp.Length > 0)
            {
                int comid = int.Parse(tmp[0]["comid"].ToString());
                Updata(-100, comid, "设备不支持此指令");
                return "";
            }

            tmp = dtCommand.Select(string.Format("CommandNum='{0}'", (int)Model.CommandNum.QTXJL));

            if (tmp.Length > 0)
            {
                int comid = int.Parse(tmp[0]["comid"].ToString());
                Updata(-100, comid, "设备不支持此指令");
                return "";
            }

            tmp = dtCommand.Select(string.Format("CommandNum='{0}'", (int)Model.CommandNum.HQJLBC));

            if (tmp.Length > 0)
            {
                int comid = int.Parse(tmp[0]["comid"].ToString());
                Updata(-100, comid, "设备不支持此指令");
                return "";
            }

            return "";
        }




        /// <summary>
        /// For an SUSER row, builds a pushGetAllPersonID request with the row's comid as req_id.
        /// </summary>
        public string GetDevsUser(string sn)
        {
            DataRow[] tmp = dtCommand.Select(string.Format("CommandNum='{0}'", (int)Model.CommandNum.SUSER));

            if (tmp.Length > 0)
            {
                Model.Yzt.pushGetAllPersonID map = new Model.Yzt.pushGetAllPersonID();
                map.method = "pushGetAllPersonID";
                map.req_id = int.Parse(tmp[0]["comid"].ToString());

                string strJson = Newtonsoft.Json.JsonConvert.SerializeObject(map);

                return strJson;

            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// SDEV commands are retired with -100 and a fixed remark; nothing is sent.
        /// </summary>
        public string GetDevsInform(string sn)
        {

            DataRow[] tmp = dtCommand.Select(string.Format("CommandNum='{0}'", (int)Model.CommandNum.SDEV));

            if (tmp.Length > 0)
            {


                int comid = int.Parse(tmp[0]["comid"].ToString());
                Updata(-100, comid, "设备注册时已获取相关信息");
                return "";


            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Matches the literal 201, the value of 远程开闸 in both EnuCommandNum enums, and retires it
        /// with -100.
        /// </summary>
        public string GetOpenDoor(string sn)
        {
            DataRow[] tmp = dtCommand.Select(string.Format("CommandNum='{0}'", 201));

            if (tmp.Length > 0)
            {

                int comid = int.Parse(tmp[0]["comid"].ToString());
                Updata(-100, comid, "设备不支持此指令");
                return "";


            }
            else
            {
                return "";
            }
        }



        /// <summary>
        /// CSJ commands are retired with -100; the return is empty either way.
        /// </summary>
        public string GetDeleteAll(string sn)
        {
            DataRow[] tmp = dtCommand.Select(string.Format("CommandNum='{0}'", (int)Model.CommandNum.CSJ));

            if (tmp.Length > 0)
            {
                int comid = int.Parse(tmp[0]["comid"].ToString());
                Updata(-100, comid, "设备不支持此指令");
                return "";
            }
            else
            {
                return "";
            }
        }



        /// <summary>
        /// upd commands get the same -100 treatment.
        /// </summary>
        public string upgradedevs(string sn)
        {
            DataRow[] tmp = dtCommand.Select(string.Format("CommandNum='{0}'", (int)Model.CommandNum.upd));

            if (tmp.Length > 0)
            {
                int comid = int.Parse(tmp[0]["comid"].ToString());
                Updata(-100, comid, "设备不支持此指令");
                return "";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// SYSTIME commands are retired with -100 and a fixed remark.
        /// </summary>
        public string GetdevTime(string sn)
        {
            DataRow[] tmp = dtCommand.Select(string.Format("CommandNum='{0}'", (int)Model.CommandNum.SYSTIME));

            if (tmp.Length > 0)
            {
                int comid = int.Parse(tmp[0]["comid"].ToString());
                Updata(-100, comid, "设备心跳会实时同步时间");
                return "";
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Writes a new OperSing, remark and current time to MachineOperComm row comid, and returns
        /// what DbHelperSQL.ExecuteSql returns. Values are formatted into the SQL text, so the
        /// remark has its single quotes stripped first; e.g. "it's" is stored as "its".
        /// </summary>
        public int Updata(int newOperSing, int comid, string mge)
        {

            // A null remark is stored as empty text.
            if (mge == null) mge = "";

            string str = ""; ;
            if (SiteAndAttendance.Equals("1"))
            {
                // Mode 1 updates the unqualified table in the connection's current database, even
                // when DBName is set.
                str = string.Format("UPDATE  dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}",
                  newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid);
            }
            else
            {
                // Outside mode 1 the table is qualified with the bracketed DBName; an empty name
                // leaves it in the current database, as the constructor read it.
                str = string.Format("UPDATE  {4}dbo.MachineOperComm SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}",
                  newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName == "" ? "" : QuoteName(DBName) + ".");
            }

            return DBUtility.DbHelperSQL.ExecuteSql(str);
        }


    }
}
