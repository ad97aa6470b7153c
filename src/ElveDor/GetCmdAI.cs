/*
 * Reads a batch of pending vehicle commands from tb_iocar_cmd, sends each one to an HTTP parking
 * service, and writes the result back to its row. The constructor picks one of several SELECTs
 * based on the SiteAndAttendance setting and CmdType, and caches the rows in dtCommand. AddChepai,
 * DeleteChepai, OpenDoor and CloseDoor each filter that table by CommandNum, so a caller builds
 * one instance and then calls whichever of them it needs. Each row that passes its checks gets its
 * own JSON POST, signed through GetSign and sent through GenHttpJson. Updata stamps OperSing,
 * remark and OperTime on that row. The static Updata variants and UpdataHasAdd write the same
 * table without needing an instance.
 */
using DBUtility;
using LTP.Common;
using Model;
using static Model.AccessLog;
using Model.ElveDor;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Security;

namespace DAL.ElveDor
{
    /// <summary>
    /// An instance holds one batch. The table is fixed at construction, so rows added or changed
    /// later are only seen by a new instance.
    /// </summary>
    public class GetCmdAI
    {
        /// <summary>
        /// 区分 考勤点 站点
        /// </summary>
        string SiteAndAttendance = DBUtility.Util.SiteAndAttendance;
        /// <summary>
        /// Upper limit on rows fetched per construction. The SELECTs order by mp.ID, so with 25
        /// pending rows the first instance takes the 10 lowest IDs, and later instances take the
        /// rest once these rows leave OperSing=0.
        /// </summary>
        private int TOPcount = 10;
        Model.ElveDor.tb_iocar_dev LTPCacheInfo = null;
        /// <summary>
        /// Database name taken from the device record. The SELECTs prefix it as name followed by a
        /// dot, and Updata passes it through DbPrefix. An empty value keeps both in the current
        /// database.
        /// </summary>
        protected string DBName = "";
        /// <summary>
        /// Starts as an empty table, so the action methods simply return when no query runs or when
        /// the second constructor is used.
        /// </summary>
        protected DataTable dtCommand = new DataTable();

        #region 无感vip车辆管理接口
      
        //无感vip车辆管理登记vip车辆信息
        private string strwhiteCarAddUrl = "/public/vip/white";
        #endregion

        #region 无感手动開閘
        /// <summary>
        /// One relative path serves both opening and closing. OpenDoor and CloseDoor differ only in
        /// the operate value they send.
        /// </summary>
        private string strgateControlUrl = "/public/gate/liftrod";
        #endregion
        #region 比森 无感 车场下的人
        private string gateControl = "/public/visitor/do";
        //无感vip车辆管理登记vip车辆信息
        private string strBlackCarAddUrl = "/public/vip/downBlack";
        #endregion

        public int count = 0;

        /// <summary>
        /// Only rows with OperSing=0 are selected. Every processing path then calls Updata with 1
        /// or -100, which removes the row from the next batch. With SiteAndAttendance "1", the
        /// device's cam_id must parse as an int for the cache check, or int.Parse throws here.
        /// </summary>
        public GetCmdAI(Model.ElveDor.tb_iocar_dev _LTPCacheInfo, int CmdType)
        {
            LTPCacheInfo = _LTPCacheInfo;
            string sql = "";
            if (SiteAndAttendance == "1")
            {
                this.DBName = _LTPCacheInfo.DBName;
                // Mac.GetCacheHasCommad acts as a gate. When it returns false, no SQL runs and the
                // table stays empty.
                if (Mac.GetCacheHasCommad(SiteAndAttendance, int.Parse(_LTPCacheInfo.cam_id), DBName))
                {
                    // Mode 1 filters by the device's cam_id, reads token and park_id from the
                    // device row, and labels every row 白名单. The lane columns come through a left
                    // join, so a lane with no ParkLane entry yields a null lane_code. OpenDoor and
                    // CloseDoor then fail to parse it and mark that row -100.
                    sql = string.Format(@"SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,mc.produceType,mp.HasAdd,
                mp.CommandNum,mc.park_id,mp.park_code,mc.cam_id,mc.token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                ef.Status,mp.Chepai ,EF.Shenfenzheng,
                ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,'白名单' as chepaitype,mc.lane_id,H.CategoryCode AS lane_code,H.CategoryName AS lane_name
                FROM {0}dbo.tb_iocar_cmd mp 
                INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                left JOIN {0}dbo.AllCategory H ON H.CategoryID=mc.lane_id AND H.GroupName='ParkLane'
                left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                WHERE mc.produceType=2 AND mc.deleted=0  and mc.cam_id=@cam_id  and mp.OperSing=0
                order by  mp.ID", DBName == "" ? "" : DBName + ".", _LTPCacheInfo.cam_id, TOPcount, _LTPCacheInfo.DeptID);
                    // A null cam_id becomes an empty-string value, because ADO.NET treats a
                    // parameter whose Value is null as not supplied.
                    dtCommand = DbHelperSQL.Query(sql, new SqlParameter("@cam_id", (object)_LTPCacheInfo.cam_id ?? "")).Tables[0];
                }
                else
                {
                    dtCommand = new DataTable();
                }
            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {
                this.DBName = _LTPCacheInfo.DBName;
                // Modes 2 to 4 pass 0 instead of a camera id to the cache check.
                if (Mac.GetCacheHasCommad(SiteAndAttendance, 0, DBName))
                {
                    sql = "";
                    SqlParameter[] parameters = new SqlParameter[0];
                    if (CmdType == 0)
                    {
                        // CmdType 0 selects commands for this camera. The token comes from the
                        // ParkType category's M3 column, not from the device.
                        sql = string.Format(@"SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                    mp.CommandNum,mp.park_id,F.CategoryCode as park_code,mc.cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                    ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                    ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype
                    FROM {0}dbo.tb_iocar_cmd mp 
                    INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                    INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                    left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                    WHERE mc.produceType=2 AND F.deleted=0  and mp.cam_id=@cam_id  and mp.OperSing=0
                    order by  mp.ID", DBName == "" ? "" : DBName + ".", _LTPCacheInfo.cam_id, TOPcount);
                        parameters = new SqlParameter[] { new SqlParameter("@cam_id", (object)_LTPCacheInfo.cam_id ?? "") };
                    }
                    else if (CmdType == 1)
                    {
                        // CmdType 1 selects every pending command of the park. There is no device
                        // join, so cam_id comes back as an empty string and the result has no lane
                        // columns.
                        sql = string.Format(@"SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                    mp.CommandNum,mp.park_id,F.CategoryCode as park_code,'' AS cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                    ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                    ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype
                    FROM {0}dbo.tb_iocar_cmd mp 
                    INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                    left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                    WHERE F.deleted=0  and mp.park_id=@park_id  and mp.OperSing=0
                    order by  mp.ID", DBName == "" ? "" : DBName + ".", _LTPCacheInfo.park_id, TOPcount);
                        parameters = new SqlParameter[] { new SqlParameter("@park_id", (object)_LTPCacheInfo.park_id ?? "") };
                    }
                    else if (CmdType == 2)
                    {
                        // Only this query and mode 1's return lane_id, lane_code and lane_name,
                        // which OpenDoor and CloseDoor read. Rows from the other queries make those
                        // methods throw for each row.
                        sql = string.Format(@"SELECT top {1} mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                        mp.CommandNum,mp.park_id,F.CategoryCode as park_code,mc.cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                        ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                        ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype,mc.lane_id,H.CategoryCode AS lane_code,H.CategoryName AS lane_name
                        FROM {0}dbo.tb_iocar_cmd mp 
                        INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                        INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                        INNER JOIN {0}dbo.AllCategory H ON H.CategoryID=mc.lane_id AND H.GroupName='ParkLane'
                        left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                        WHERE mc.produceType=2 AND F.deleted=0  and mp.park_id=@park_id  and mc.lane_id=@lane_id AND  mp.OperSing=0
                        order by  mp.ID", DBName == "" ? "" : DBName + ".",
                           TOPcount, _LTPCacheInfo.park_id, _LTPCacheInfo.lane_id);
                        parameters = new SqlParameter[]
                        {
                            new SqlParameter("@park_id", (object)_LTPCacheInfo.park_id ?? ""),
                            new SqlParameter("@lane_id", (object)_LTPCacheInfo.lane_id ?? "")
                        };
                    }
                    // Only the first result table is kept, since the command text is a single
                    // SELECT.
                    dtCommand = DbHelperSQL.Query(sql, parameters).Tables[0];
                }
                else
                {
                    dtCommand = new DataTable();
                }
            }
            else
            {
                // Any other SiteAndAttendance value yields an empty batch, so all four action
                // methods return at once.
                dtCommand = new DataTable();
            }

        }

        /// <summary>
        /// Leaves dtCommand empty, DBName empty and LTPCacheInfo null. The action methods then
        /// return without work, and the instance Updata targets the current database. Neither
        /// argument is read.
        /// </summary>
        public GetCmdAI(Model.ElveDor.tb_iocar_dev _LTPCacheInfo, bool bol)
        { }


        #region 調用接口
        // post content type為json
        private string GenHttpJson(string postUrl, string paramData)
        {
            string jsonResult = string.Empty;
            try
            {
                // Each call builds a new RestClient for the full URL and POSTs paramData as the
                // raw JSON body.
                RestClient client = new RestClient(postUrl);
                RestRequest request = new RestRequest(Method.POST);
                request.AddParameter("application/json", paramData, ParameterType.RequestBody);

                request.AddHeader("Content-Type", "application/json");

                // The body is returned whatever the HTTP status. Callers parse it as
                // RequestBackBase and treat any state other than 1 as a failure.
                IRestResponse response = client.Execute(request);
                jsonResult = response.Content;
                return jsonResult;
            }
            catch (Exception ex)
            {
                // The exception message is returned in place of a body. Callers parse it like a
                // body, and text that is not JSON makes DeserializeObject throw into their per-row
                // catch, which marks the row -100.
                return (ex.Message);
            }
        }

        #endregion

        #region 无感vip车辆管理
        /// <summary>
        /// Rows with an empty token or an empty plate are marked -100 with a reason and skipped
        /// without a request. Every other add-whitelist row gets one POST.
        /// </summary>
        public void AddChepai()
        {
            string comid = "", park_code = "";
            if (dtCommand.Rows.Count == 0) return;
            // Select filters the cached batch by CommandNum compared as text. Rows for other
            // actions in the same batch are left for their own methods.
            DataRow[] drs = dtCommand.Select(string.Format(" CommandNum='{0}'", (int)EnuCommandNum.上传车牌白名单));
            if (drs.Length > 0)
            {
                // Default start and end values, used when the row has no Start_date or End_date.
                long TimeStampStart = 1577808000;
                long TimeStampEnd = 2556115140;// Timestamp

                Model.ElveDorAst.white_vip.Root mRoot = null;
                Model.ElveDorAst.white_vip.Data data = null;
                Model.ElveDorAst.RequestBackBase mBase = null;
                // Joins the configured base address with the relative whitelist path. DeleteChepai
                // posts to the same address and differs only in operate_type.
                string postUrl = DBUtility.Util.MitenixUrlAI + strwhiteCarAddUrl;//添加的統一都用这个
                //条件允许，一次提交一个，因为需要标识上传成功失败
                for (int i = 0; i < drs.Length; i++)
                {
                    comid = drs[i]["comid"].ToString().Trim();
                    park_code = drs[i]["park_code"].ToString().Trim();
                    try
                    {
                        mRoot = new Model.ElveDorAst.white_vip.Root();
                        mRoot.service_name = "white_vip";
                        mRoot.park_id = park_code;

                        data = new Model.ElveDorAst.white_vip.Data();
                        data.operate_type = 1;//1表示添加
                        data.card_id = drs[i]["EmpID"].ToString().Trim();

                        // The token is checked before any field is parsed, so a park without a
                        // token never reaches date parsing or the request.
                        string token = drs[i]["token"].ToString().Trim();
                        if (token == "")
                        {
                            Updata(-100, comid, "车场Token不能为空");
                            continue;
                        }

                        data.car_number = drs[i]["Chepai"].ToString().Trim();
                        data.user_name = drs[i]["name"].ToString().Trim();

                        data.mobile = drs[i]["ShoujiHaoma"].ToString().Trim();
                        data.car_location = "";
                        data.end_type = 1;
                        data.e_time = TimeStampEnd;
                        // Both dates arrive as yyyy-MM-dd HH:mm text, from CONVERT style 120 cut
                        // to 16 characters, which DateTime.Parse reads.
                        string End_date = drs[i]["End_date"].ToString().Trim();
                        data.b_time = TimeStampStart;
                        string Start_date = drs[i]["Start_date"].ToString().Trim();
                        #region 時間格式轉化為timestamp
                        if (string.IsNullOrWhiteSpace(Start_date))
                        {
                            data.b_time = TimeStampStart;
                        }
                        if (!string.IsNullOrWhiteSpace(Start_date))
                        {
                            // A non-empty date that fails to parse throws here. The catch then
                            // marks the row with the generic error instead of a field-specific
                            // reason.
                            data.b_time = DBUtility.DateTimeUtil.DateTimeToTimeStamp(DateTime.Parse(Start_date));
                        }
                        if (!string.IsNullOrWhiteSpace(End_date))
                        {
                            data.e_time = DBUtility.DateTimeUtil.DateTimeToTimeStamp(DateTime.Parse(End_date));
                        }
                        #endregion
                        data.auth_pass_id = "";

                        // The plate is checked only after date conversion, so a row with both an
                        // empty plate and a bad date reports the generic error.
                        if (data.car_number == "")
                        {
                            Updata(-100, comid, "车牌号不能为空");
                            continue;
                        }


                        mRoot.data = data;

                        // The signature covers only data's JSON and is computed before the whole
                        // root is serialized. If data changed between these two steps, sign would
                        // no longer match what is sent.
                        mRoot.sign = GetSign(token, JsonConvert.SerializeObject(data));

                        string jsonData = JsonConvert.SerializeObject(mRoot);
                        string jsonResult = GenHttpJson(postUrl, jsonData);
                        // An empty response body deserializes to null. Reading mBase.state then
                        // throws, and the row lands in the catch.
                        mBase = JsonConvert.DeserializeObject<Model.ElveDorAst.RequestBackBase>(jsonResult);

                        //1成功 0失败
                        if (mBase.state == 1)
                        {
                            Updata(1, comid, "上传成功");
                        }
                        else
                        {
                            // The service's errmsg is stored when present. Updata strips single
                            // quotes from it before writing remark.
                            Updata(-100, comid, string.IsNullOrWhiteSpace(mBase.errmsg) ? "失败" : mBase.errmsg);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManage.WriteLog11(AllLogType.Err.ToString(), "车辆出记录信息上报异常:" + ex.Message);
                        Updata(-100, comid, "对接异常,请查看服务日志");
                    }
                }
            }
        }

        /// <summary>
        /// Handles delete-whitelist rows the same way AddChepai handles adds. It sends operate_type
        /// 3 to the same URL with the full vehicle and time fields.
        /// </summary>
        public void DeleteChepai()
        {
            string comid = "", park_code = "";
            if (dtCommand.Rows.Count == 0) return;
            DataRow[] drs = dtCommand.Select(string.Format(" CommandNum='{0}'", (int)EnuCommandNum.删除车牌白名单));
            if (drs.Length > 0)
            {
                long TimeStampStart = 1577808000;
                long TimeStampEnd = 2556115140;// Timestamp

                Model.ElveDorAst.white_vip.Root mRoot = null;
                Model.ElveDorAst.white_vip.Data data = null;
                Model.ElveDorAst.RequestBackBase mBase = null;
                string postUrl = DBUtility.Util.MitenixUrlAI + strwhiteCarAddUrl;//添加的統一都用这个
                //条件允许，一次提交一个，因为需要标识上传成功失败
                for (int i = 0; i < drs.Length; i++)
                {
                    comid = drs[i]["comid"].ToString().Trim();
                    park_code = drs[i]["park_code"].ToString().Trim();
                    try
                    {
                        mRoot = new Model.ElveDorAst.white_vip.Root();
                        mRoot.service_name = "white_vip";
                        mRoot.park_id = park_code;

                        data = new Model.ElveDorAst.white_vip.Data();
                        data.operate_type = 3;//3表示删除
                        data.card_id = drs[i]["EmpID"].ToString().Trim();

                        string token = drs[i]["token"].ToString().Trim();
                        if (token == "")
                        {
                            Updata(-100, comid, "车场Token不能为空");
                            continue;
                        }

                        data.car_number = drs[i]["Chepai"].ToString().Trim();
                        data.user_name = drs[i]["name"].ToString().Trim();

                        data.mobile = drs[i]["ShoujiHaoma"].ToString().Trim();
                        data.car_location = "";
                        data.end_type = 1;
                        data.e_time = TimeStampEnd;
                        string End_date = drs[i]["End_date"].ToString().Trim();
                        data.b_time = TimeStampStart;
                        string Start_date = drs[i]["Start_date"].ToString().Trim();
                        #region 時間格式轉化為timestamp
                        if (string.IsNullOrWhiteSpace(Start_date))
                        {
                            data.b_time = TimeStampStart;
                        }
                        if (!string.IsNullOrWhiteSpace(Start_date))
                        {
                            data.b_time = DBUtility.DateTimeUtil.DateTimeToTimeStamp(DateTime.Parse(Start_date));
                        }
                        if (!string.IsNullOrWhiteSpace(End_date))
                        {
                            data.e_time = DBUtility.DateTimeUtil.DateTimeToTimeStamp(DateTime.Parse(End_date));
                        }
                        #endregion
                        data.auth_pass_id = "";

                        if (data.car_number == "")
                        {
                            Updata(-100, comid, "车牌号不能为空");
                            continue;
                        }


                        mRoot.data = data;

                        mRoot.sign = GetSign(token, JsonConvert.SerializeObject(data));

                        string jsonData = JsonConvert.SerializeObject(mRoot);
                        string jsonResult = GenHttpJson(postUrl, jsonData);
                        mBase = JsonConvert.DeserializeObject<Model.ElveDorAst.RequestBackBase>(jsonResult);

                        //1成功 0失败
                        if (mBase.state == 1)
                        {
                            // The success text is the same as for an add.
                            Updata(1, comid, "上传成功");
                        }
                        else
                        {
                            Updata(-100, comid, string.IsNullOrWhiteSpace(mBase.errmsg) ? "失败" : mBase.errmsg);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManage.WriteLog11(AllLogType.Err.ToString(), "车辆出记录信息上报异常:" + ex.Message);
                        Updata(-100, comid, "对接异常,请查看服务日志");
                    }
                }
            }
        }
        /// <summary>
        /// Sends operate 1 for each CommandNum 201 row. It needs the lane columns that only the
        /// mode 1 and CmdType 2 queries return.
        /// </summary>
        public void OpenDoor()
        {
            string comid = "", park_code = "";
            if (dtCommand.Rows.Count == 0) return;
            DataRow[] drs = dtCommand.Select(string.Format(" CommandNum='{0}'", (int)EnuCommandNum.远程开闸));
            if (drs.Length > 0)
            {
                // One Root is reused for every row. Its park_id, service_name, data and sign are
                // all reassigned before each request, so nothing carries over between rows.
                Model.ElveDorAst.operate_liftrod.Root mRoot = new Model.ElveDorAst.operate_liftrod.Root();
                Model.ElveDorAst.operate_liftrod.Data data = null;
                Model.ElveDorAst.RequestBackBase mBase = null;
                string postUrl = DBUtility.Util.MitenixUrlAI + strgateControlUrl;//开闸
                //条件允许，一次提交一个，因为需要标识上传成功失败
                for (int i = 0; i < drs.Length; i++)
                {
                    comid = drs[i]["comid"].ToString().Trim();
                    try
                    {
                        data = new Model.ElveDorAst.operate_liftrod.Data();
                        #region
                        //channel_id	int	（6）	道闸编号			设备号
                        //channel_name	string	（30）	道闸名称			车道登录名（车道名称）
                        //device_id	string	（30）	设备编号			
                        //operate	int	（6）	操作	1开闸2关闸3重启	1开闸2关闸3重启
                        #endregion
                        string token = drs[i]["token"].ToString().Trim();
                        if (token == "")
                        {
                            Updata(-100, comid, "车场Token不能为空");
                            continue;
                        }

                        park_code = drs[i]["park_code"].ToString().Trim();

                        data.channel_name = drs[i]["lane_name"].ToString().Trim();
                        // lane_code must be a whole number; for example, "3" becomes channel_id 3.
                        // Anything else throws, and the catch marks the row -100.
                        data.channel_id = int.Parse(drs[i]["lane_code"].ToString().Trim());
                        data.device_id = drs[i]["cam_id"].ToString().Trim();
                        data.operate = 1;
                        // The command's own ID is sent as liftrod_id.
                        data.liftrod_id = comid;

                        mRoot.data = data;
                        mRoot.park_id = park_code;
                        mRoot.service_name = "operate_liftrod";

                        mRoot.sign = GetSign(token, JsonConvert.SerializeObject(data));

                        string jsonData = JsonConvert.SerializeObject(mRoot);
                        string jsonResult = GenHttpJson(postUrl, jsonData);
                        mBase = JsonConvert.DeserializeObject<Model.ElveDorAst.RequestBackBase>(jsonResult);

                        //1成功 0失败
                        if (mBase.state == 1)
                        {
                            Updata(1, comid, "远程开闸成功");
                        }
                        else
                        {
                            Updata(-100, comid, string.IsNullOrWhiteSpace(mBase.errmsg) ? "失败" : mBase.errmsg);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManage.WriteLog11(AllLogType.Err.ToString(), "远程开闸异常:" + ex.Message);
                        Updata(-100, comid, "对接异常,请查看服务日志");
                    }
                }
            }

        }
        /// <summary>
        /// Follows the same flow as OpenDoor but sends operate 2 for remote-close rows.
        /// </summary>
        public void CloseDoor()
        {
            string comid = "", park_code = "";
            if (dtCommand.Rows.Count == 0) return;
            DataRow[] drs = dtCommand.Select(string.Format(" CommandNum='{0}'", (int)EnuCommandNum.远程关闸));
            if (drs.Length > 0)
            {
                Model.ElveDorAst.operate_liftrod.Root mRoot = new Model.ElveDorAst.operate_liftrod.Root();
                Model.ElveDorAst.operate_liftrod.Data data = null;
                Model.ElveDorAst.RequestBackBase mBase = null;
                string postUrl = DBUtility.Util.MitenixUrlAI + strgateControlUrl;//关闸
                //条件允许，一次提交一个，因为需要标识上传成功失败
                for (int i = 0; i < drs.Length; i++)
                {
                    // This fresh Data is replaced by mRoot.data = data below for every row that
                    // reaches the request.
                    mRoot.data = new Model.ElveDorAst.operate_liftrod.Data();
                    comid = drs[i]["comid"].ToString().Trim();
                    try
                    {
                        data = new Model.ElveDorAst.operate_liftrod.Data();
                        #region
                        //channel_id	int	（6）	道闸编号			设备号
                        //channel_name	string	（30）	道闸名称			车道登录名（车道名称）
                        //device_id	string	（30）	设备编号			
                        //operate	int	（6）	操作	1开闸2关闸3重启	1开闸2关闸3重启
                        #endregion
                        string token = drs[i]["token"].ToString().Trim();
                        if (token == "")
                        {
                            Updata(-100, comid, "车场Token不能为空");
                            continue;
                        }

                        park_code = drs[i]["park_code"].ToString().Trim();

                        data.channel_name = drs[i]["lane_name"].ToString().Trim();
                        data.channel_id = int.Parse(drs[i]["lane_code"].ToString().Trim());
                        data.device_id = drs[i]["cam_id"].ToString().Trim();
                        data.operate = 2;
                        data.liftrod_id = comid;

                        mRoot.data = data;
                        mRoot.park_id = park_code;
                        mRoot.service_name = "operate_liftrod";

                        mRoot.sign = GetSign(token, JsonConvert.SerializeObject(data));

                        string jsonData = JsonConvert.SerializeObject(mRoot);
                        string jsonResult = GenHttpJson(postUrl, jsonData);
                        mBase = JsonConvert.DeserializeObject<Model.ElveDorAst.RequestBackBase>(jsonResult);

                        //1成功 0失败
                        if (mBase.state == 1)
                        {
                            Updata(1, comid, "远程关闸成功");
                        }
                        else
                        {
                            Updata(-100, comid, string.IsNullOrWhiteSpace(mBase.errmsg) ? "失败" : mBase.errmsg);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManage.WriteLog11(AllLogType.Err.ToString(), "远程关闸异常:" + ex.Message);
                        Updata(-100, comid, "对接异常,请查看服务日志");
                    }
                }
            }
        }

        /// <summary>
        /// Example: with data JSON {"a":1} and token t, the hashed text is {"a":1}key=t, and the
        /// result of GetMD5LowerCode is upper-cased to form sign.
        /// </summary>
        private string GetSign(string ukey, string jsonData)
        {
            // 签名: 数据后拼接上key, 进行MD5后转大写
            string sigViaMD5 = jsonData + "key=" + ukey;
            string sign = DBUtility.Util.GetMD5LowerCode(sigViaMD5).ToUpper();
            return sign;
        }

        /// <summary>
        /// Writes the outcome for one command row: OperSing (1 for success, -100 for failure in
        /// this class), remark with single quotes removed, and OperTime as local now. Unlike the
        /// static overload it has no catch, so a comid that IdList cannot parse throws to the
        /// caller.
        /// </summary>
        public int Updata(int newOperSing, string comid, string mge)
        {
            if (mge == null) mge = "";
            string sql = "";
            if (SiteAndAttendance.Equals("1"))
            {
                sql = string.Format(@"UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}"
                    , newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), IdList(comid), DbPrefix(DBName));
            }
            else
            {
                // DbPrefix bracket-quotes the database name, doubling "]" so it cannot close the
                // bracket early. An empty DBName gives no prefix: the current database.
                sql = string.Format(@"UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}"
                  , newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), IdList(comid), DbPrefix(DBName));
            }

            // Returns the affected row count reported by ExecuteSql.
            return DbHelperSQL.ExecuteSql(sql);
        }

        /// <summary>
        /// Parses each comma-separated part as a long and joins them again; for example, " 12, 15"
        /// gives "12,15". A part that is not a number, or an empty part as in "12,", throws
        /// FormatException.
        /// </summary>
        private static string IdList(string ids)
        {
            string[] parts = ids.Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = long.Parse(parts[i].Trim()).ToString();
            }
            return string.Join(",", parts);
        }

        /// <summary>
        /// Turns each comma-separated plate into an N'...' literal. A leading N is dropped, one
        /// pair of surrounding quotes is stripped, and inner quotes are doubled. Example: A1,
        /// N'B2', C'3 gives N'A1',N'B2',N'C''3'.
        /// </summary>
        private static string TextList(string list)
        {
            string[] parts = list.Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                string v = parts[i].Trim();
                if (v.StartsWith("N'")) v = v.Substring(1);
                if (v.Length >= 2 && v.StartsWith("'") && v.EndsWith("'")) v = v.Substring(1, v.Length - 2);
                parts[i] = "N'" + v.Replace("'", "''") + "'";
            }
            return string.Join(",", parts);
        }

        /// <summary>
        /// Example: the name sales]x becomes [sales]]x]. followed by dbo, while null or empty gives
        /// no prefix.
        /// </summary>
        private static string DbPrefix(string dbName)
        {
            return string.IsNullOrEmpty(dbName) ? "" : "[" + dbName.Replace("]", "]]") + "].";
        }
        #region 通用
        /// <summary>
        /// 更改頭碟操作狀態和信息
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="comid"></param>
        /// <param name="mge"></param>
        /// <param name="DBName"></param>
        /// <returns></returns>
        public static int Updata(int newOperSing, string comid, string mge, string DBName)
        {
            try
            {
                string sql = "";
                if (mge == null) mge = "";
                // A comma after the first character selects the IN form; for example, "12,15"
                // gives ID in(12,15). A single id uses ID=.
                if (comid.IndexOf(',') > 0)
                {
                    sql = string.Format(@"UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID in({3}) ", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), IdList(comid), DbPrefix(DBName));
                }
                else
                {
                    sql = string.Format(@"UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), IdList(comid), DbPrefix(DBName));
                }

                return DbHelperSQL.ExecuteSql(sql);
            }
            catch (Exception)
            {
                // Any failure, including a bad id list, returns 0, the same value as an update
                // that matched no row.
                return 0;
            }
        }

        /// <summary>
        /// 如果是 1成功 呢 修改添加狀態
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="comid"></param>
        /// <param name="mge"></param>
        /// <param name="DBName"></param>
        /// <returns></returns>
        public static int UpdataForAdd(int newOperSing, string comid, string mge, string DBName)
        {
            try
            {
                string sql = "";
                if (mge == null) mge = "";
                if (comid.IndexOf(',') > 0)
                {
                    // HasAdd follows the outcome: 1 when newOperSing is 1, otherwise 0, so a
                    // failed add clears it.
                    sql = string.Format(@"UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}',HasAdd={5} WHERE  ID in({3}) ", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), IdList(comid), DbPrefix(DBName), newOperSing == 1 ? 1 : 0);
                }
                else
                {
                    sql = string.Format(@"UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}',HasAdd={5}  WHERE  ID={3}", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), IdList(comid), DbPrefix(DBName), newOperSing == 1 ? 1 : 0);
                }
                return DbHelperSQL.ExecuteSql(sql);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// 删除时更改记录的庄志位 指定车牌
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="MachineID"></param>
        /// <param name="Chepai"></param>
        /// <param name="DBName"></param>
        /// <returns></returns>
        public static int UpdataHasAdd(int newOperSing, int MachineID, string Chepai, string DBName)
        {
            try
            {
                string sql = "";
                // Sets HasAdd to 0 for this machine's rows whose Chepai matches any plate in the
                // list. TextList turns each plate into a quoted literal for the IN clause.
                sql = string.Format(@"UPDATE  {0}dbo.tb_iocar_cmd SET  HasAdd={1} WHERE   MachineID={2} AND Chepai in({3}) ", DbPrefix(DBName), 0, MachineID, TextList(Chepai));

                return DbHelperSQL.ExecuteSql(sql);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// 删除时更改记录的庄志位
        /// </summary>
        /// <param name="newOperSing"></param>
        /// <param name="MachineID"></param>
        /// <param name="DBName"></param>
        /// <returns></returns>
        public static int UpdataHasAdd(int newOperSing, int MachineID, string DBName)
        {
            try
            {
                string sql = "";
                // Sets HasAdd to 0 on every command row of the machine, whatever the plate.
                sql = string.Format(@"UPDATE  {0}dbo.tb_iocar_cmd SET  HasAdd={1} WHERE   MachineID={2} ", DbPrefix(DBName)
                    , 0, MachineID);

                return DbHelperSQL.ExecuteSql(sql);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        #endregion
        #endregion

    }
}
