/*
 * Loads a batch of pending rows from tb_iocar_cmd (OperSing=0) into a DataTable and forwards each
 * one as a JSON POST to an HTTP service, then writes each row's outcome back to the same table.
 * The constructor picks one of several queries based on Util.SiteAndAttendance and CmdType and
 * fills dtCommand. The caller then invokes the action methods (plate add and delete, group add and
 * delete, gate open and close). Each action picks its own rows out of dtCommand by CommandNum,
 * builds a request model and posts it through GenHttpJson. It then records success (1) or failure
 * (-100) with a message through Updata. The static Updata, UpdataForAdd and UpdataHasAdd overloads
 * need no instance and take the database name as an argument.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DBUtility;
using Model;
using System.Web;
using Newtonsoft.Json;
using RestSharp;

namespace DAL.ElveDor
{
    /// <summary>
    /// An instance is meant for one batch. The constructor decides which rows exist, and the action
    /// methods only consume them, so a new batch needs a new instance.
    /// </summary>
    public class GetCmd
    {
        /// <summary>
        /// Read once when the instance is created. It chooses which query the constructor runs. In
        /// the instance Updata both branches build the same statement, so it has no effect there.
        /// </summary>
        private string SiteAndAttendance = Util.SiteAndAttendance;
        /// <summary>
        /// Caps each batch at 10 commands in every query. Rows beyond the cap keep OperSing=0, so
        /// they are picked up by a later instance once earlier rows have been marked.
        /// </summary>
        int TOPcount = 10;
        /// <summary>
        /// Holds the device row passed to the main constructor. Only that constructor reads it, and
        /// the bool constructor leaves it null.
        /// </summary>
        Model.ElveDor.tb_iocar_dev LTPCacheInfo = null;

        /// <summary>
        /// Optional database name. Empty means the current database. When it is set, the loading
        /// queries prefix the tables with "Name." and the instance Updata prefixes them with
        /// "[Name].".
        /// </summary>
        protected string DBName = "";

        /// <summary>
        /// Shared by every action method and never null. It starts as an empty table, and all three
        /// "nothing to do" paths replace it with another empty table, so the actions return at
        /// once.
        /// </summary>
        protected System.Data.DataTable dtCommand = new System.Data.DataTable(); //业务信息

        public int count = 0;

        /// <summary>
        /// Relative paths appended to Util.MitenixUrl. OpenDoor and CloseDoor both post to the
        /// gateControl path and differ only in operateType.
        /// </summary>
        string strwhiteCarAddUrl = "/insideOpen/api/blackWhiteCar/whiteCar/add";
        string strwhiteCarDeleteUrl = "/insideOpen/api/blackWhiteCar/whiteCar/delete";
        string strgateControlUrl = "/insideOpen/api/device/gateControl";
        string strwhiteCarGroupAddUrl = "/insideOpen/api/fixedCar/add";
        string strwhiteCarGroupDeleteUrl = "/insideOpen/api/fixedCar/delete";


        /// <summary>
        /// Builds the batch. In mode "1" rows are matched by camera on the device row. In modes "2"
        /// to "4" CmdType selects matching by the command's camera (0), by park (1) or by park plus
        /// lane (2). Any other mode leaves dtCommand empty.
        /// </summary>
        public GetCmd(Model.ElveDor.tb_iocar_dev _LTPCacheInfo, int CmdType)
        {
            LTPCacheInfo = _LTPCacheInfo;
            string strsql = "";
            if (SiteAndAttendance == "1")
            {
                DBName = _LTPCacheInfo.DBName;
                // Mode "1" passes cam_id through int.Parse, so a non-numeric cam_id throws a
                // FormatException out of the constructor before any query runs.
                if (Mac.GetCacheHasCommad(SiteAndAttendance, int.Parse(_LTPCacheInfo.cam_id),DBName))
                {
                    // In this query the token comes from the device row (mc.token), not from a
                    // category row. lane_code comes from a LEFT JOIN, so a device without a
                    // matching ParkLane row still loads, with lane_code as DBNull. chepaitype is a
                    // fixed literal for every row.
                    strsql = @" SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,mc.produceType,mp.HasAdd,
                mp.CommandNum,mc.park_id,mp.park_code,mc.cam_id,mc.token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,'白名单' as chepaitype,mc.lane_id,H.CategoryCode AS lane_code
                FROM {0}dbo.tb_iocar_cmd mp 
                INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                left JOIN {0}dbo.AllCategory H ON H.CategoryID=mc.lane_id AND H.GroupName='ParkLane'
                left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                WHERE mc.produceType=1 AND  mc.deleted=0  and mc.cam_id='{1}'  and mp.OperSing=0
                order by  mp.ID";
                    // With DBName "Main" the tables become Main.dbo.tb_iocar_cmd. cam_id passes
                    // through SqlText, so a quote inside it is doubled rather than ending the
                    // literal.
                    strsql = string.Format(strsql, DBName == "" ? "" : DBName + ".", SqlText(_LTPCacheInfo.cam_id), TOPcount,LTPCacheInfo.DeptID);
                    // Only the first result set is used. Its columns are the ones the action
                    // methods read by name.
                    dtCommand = DbHelperSQL.Query(strsql).Tables[0];
                }
                else
                {
                    // Reached when Mac.GetCacheHasCommad returns false. No query is run, and every
                    // action method returns immediately.
                    dtCommand = new System.Data.DataTable();
                }
            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {
                DBName = _LTPCacheInfo.DBName;
                // Unlike mode "1", these modes pass 0 instead of a camera id to the
                // GetCacheHasCommad check.
                if (Mac.GetCacheHasCommad(SiteAndAttendance,0, DBName))
                {
                    strsql = "";
                    // CmdType 0 filters on the command's own cam_id column (mp.cam_id) but still
                    // requires a device row with produceType=1 through the INNER JOIN. The INNER
                    // JOIN on AllCategory also drops commands whose park row is missing or
                    // deleted.
                    if (CmdType == 0)
                    {
                        // The token comes from AllCategory.M3 of the ParkType row whose ID
                        // matches the command's park_id.
                        strsql = string.Format(@" SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                    mp.CommandNum,mp.park_id,mp.park_code,mc.cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                    ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                    ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype
                    FROM {0}dbo.tb_iocar_cmd mp 
                    INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                    INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                    left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                    WHERE mc.produceType=1 AND F.deleted=0  and mp.cam_id='{1}'  and mp.OperSing=0
                    order by  mp.ID",
                     DBName == "" ? "" : DBName + ".", SqlText(_LTPCacheInfo.cam_id), TOPcount);
                    }
                    else if (CmdType == 1)
                    {
                        // CmdType 1 does not join tb_iocar_dev at all. Rows are matched only by
                        // park_id, cam_id is returned as an empty string, and produceType is the
                        // constant 1.
                        strsql = string.Format(@" SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                    mp.CommandNum,mp.park_id,mp.park_code,'' AS cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                    ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                    ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype
                    FROM {0}dbo.tb_iocar_cmd mp 
                    INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                    left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                    WHERE F.deleted=0  and mp.park_id='{1}'  and mp.OperSing=0
                    order by  mp.ID",
                    DBName == "" ? "" : DBName + ".", SqlText(_LTPCacheInfo.park_id), TOPcount);
                    }
                    else if (CmdType == 2)
                    {
                        // Placeholders here are in a different order from the other queries: {1}
                        // is the row limit, {2} the park and {3} the lane.
                        string sqlFormat = @"SELECT top {1} mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                        mp.CommandNum,mp.park_id,mp.park_code,mc.cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                        ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                        ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype,mc.lane_id,H.CategoryCode AS lane_code
                        FROM {0}dbo.tb_iocar_cmd mp 
                        INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                        INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                        INNER JOIN {0}dbo.AllCategory H ON H.CategoryID=mc.lane_id AND H.GroupName='ParkLane'
                        left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                        WHERE mc.produceType=1 AND F.deleted=0  and mp.park_id='{2}'  and mc.lane_id='{3}' AND  mp.OperSing=0
                        order by  mp.ID";

                        // Because the ParkLane join here is INNER, commands whose device lane has
                        // no ParkLane category row are left out of the batch. park_id and lane_id
                        // are both escaped with SqlText.
                        strsql = string.Format(sqlFormat, DBName == "" ? "" : DBName + ".", TOPcount, SqlText(_LTPCacheInfo.park_id), SqlText(_LTPCacheInfo.lane_id));
                    }
                    // The same query call serves all three CmdType branches. Only the SQL text
                    // differs between them.
                    dtCommand = DbHelperSQL.Query(strsql).Tables[0];
                }
                else
                {
                    dtCommand = new System.Data.DataTable();
                }
            }
            else
            {
                // Unknown SiteAndAttendance values load nothing, and the instance then does no
                // work.
                dtCommand = new System.Data.DataTable();
            }

        }

        /// <summary>
        /// Leaves every field at its initializer: an empty dtCommand, an empty DBName and a null
        /// LTPCacheInfo. Any action method called on this instance returns without doing anything.
        /// </summary>
        public GetCmd(Model.ElveDor.tb_iocar_dev _LTPCacheInfo, bool bol)
        {
           
        }

      

        /// <summary>
        /// Sends paramData as the raw JSON body of a POST to postUrl and returns the response body
        /// text. The HTTP status is not inspected, so callers judge success only by the parsed code
        /// field.
        /// </summary>
        private string GenHttpJson(string postUrl, string paramData)
        {
            string strResult = string.Empty;
            try
            {
                var client = new RestSharp.RestClient(postUrl);
                var request = new RestSharp.RestRequest(RestSharp.Method.POST);
                // With ParameterType.RequestBody the first argument acts as the content type, and
                // the JSON string is sent as the body without changes.
                request.AddParameter("application/json", paramData, RestSharp.ParameterType.RequestBody);
                request.AddHeader("Content-Type", "application/json");
                RestSharp.IRestResponse response = client.Execute(request);
                // An empty body comes back as an empty string. JsonConvert.DeserializeObject then
                // yields null, the caller's read of result.code throws, and the row ends up marked
                // -100 in the caller's catch block.
                strResult = response.Content;
                return strResult;
            }
            catch (Exception ex)
            {
                // The exception message is returned in place of a response body. Callers parse it
                // as JSON, so a transport failure normally surfaces in their catch block rather
                // than here.
                return ex.Message;
            }
        }

        /// <summary>
        /// Posts one whiteCar request per row with the "upload plate whitelist" CommandNum.
        /// </summary>
        public void AddChepai()
        {
            string id = "";
            string strcomid = "";
            if (dtCommand.Rows.Count == 0)
            {
                return;
            }
            // DataTable.Select compares the CommandNum column with the enum's integer value
            // written as a quoted literal. Rows with other command numbers are left for the other
            // action methods.
            DataRow[] drows = dtCommand.Select(string.Format(" CommandNum='{0}'", (int)EnuCommandNum.上传车牌白名单));
            if (drows.Length > 0)
            {
                Model.ElveDor.whiteCar whitecar = null;
                Model.ElveDor.PostResult result = null;
                // Util.MitenixUrl is the base address, and the relative path is appended to it.
                string postUrl = Util.MitenixUrl + strwhiteCarAddUrl;
                // Rows are handled independently. Each path through the loop body (missing token,
                // missing plate, success, service error or exception) ends in exactly one Updata
                // call. That moves the row off OperSing=0, so the constructor's queries will not
                // load it again.
                for (int i = 0; i < drows.Length; i++)
                {
                    strcomid = drows[i]["comid"].ToString().Trim();
                    try
                    {
                        whitecar = new Model.ElveDor.whiteCar();
                        whitecar.parkingId = drows[i]["park_code"].ToString().Trim();
                        whitecar.token = drows[i]["token"].ToString().Trim();
                        // The token is checked before the plate, so a row missing both is recorded
                        // with the token message. Neither check makes an HTTP call.
                        if (whitecar.token == "")
                        {
                            Updata(-100, strcomid, "车场Token不能为空");
                            continue;
                        }
                        whitecar.plateNumber = drows[i]["Chepai"].ToString().Trim();
                        whitecar.remark = drows[i]["name"].ToString().Trim();
                        // The name is sent only with the "车主:" prefix, and an empty name stays an
                        // empty remark. DBNull columns read as "" through ToString, so a row with
                        // no EmpInfo match also gets an empty remark.
                        if (whitecar.remark != "") whitecar.remark = "车主:" + whitecar.remark;
                        if (whitecar.plateNumber == "")
                        {
                            Updata(-100, strcomid, "车牌号不能为空");
                            continue;
                        }
                        string json = JsonConvert.SerializeObject(whitecar);
                        //调用接口增加车牌
                        string responseStr = GenHttpJson(postUrl, json);
                        // Success is code 0 and nothing else. Any other code, including a missing
                        // field deserialized as 0 or a real error code, decides the branch below.
                        result = JsonConvert.DeserializeObject<Model.ElveDor.PostResult>(responseStr);
                        if (result.code == 0)
                        {
                            Updata(1, strcomid, "上传成功");
                        }
                        else
                        {
                            // The service's msg is stored as the row remark, with "失败" when it is
                            // blank. Updata removes single quotes from whatever text is stored.
                            Updata(-100, strcomid, string.IsNullOrWhiteSpace(result.msg) ? "失败" : result.msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Both the log entry and the row status are written. The detailed
                        // exception text goes only to the log, and the row gets a fixed message.
                        LogManage.WriteLog11(Model.AccessLog.AllLogType.Mitenix.ToString(), "车辆出记录信息上报异常:" + ex.Message);
                        Updata(-100, strcomid, "对接异常,请查看服务日志");
                    }
                    finally
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Sends the same whiteCar shape as AddChepai, including the remark prefix, to the delete
        /// path. Changes to the fields built here should be mirrored in AddChepai.
        /// </summary>
        public void DeleteChepai()
        {
            string id = "";
            string strcomid = "";
            if (dtCommand.Rows.Count == 0)
            {
                return;
            }
            DataRow[] drows = dtCommand.Select(string.Format(" CommandNum='{0}'", (int)EnuCommandNum.删除车牌白名单));
            if (drows.Length > 0)
            {
                Model.ElveDor.whiteCar whitecar = null;
                Model.ElveDor.PostResult result = null;
                string postUrl = Util.MitenixUrl + strwhiteCarDeleteUrl;
                for (int i = 0; i < drows.Length; i++)
                {
                    strcomid = drows[i]["comid"].ToString().Trim();
                    try
                    {
                        whitecar = new Model.ElveDor.whiteCar();
                        whitecar.parkingId = drows[i]["park_code"].ToString().Trim();
                        whitecar.token = drows[i]["token"].ToString().Trim();
                        if (whitecar.token == "")
                        {
                            Updata(-100, strcomid, "车场Token不能为空");
                            continue;
                        }
                        whitecar.plateNumber = drows[i]["Chepai"].ToString().Trim();
                        whitecar.remark = drows[i]["name"].ToString().Trim();
                        if (whitecar.remark != "") whitecar.remark = "车主:" + whitecar.remark;
                        if (whitecar.plateNumber == "")
                        {
                            Updata(-100, strcomid, "车牌号不能为空");
                            continue;
                        }
                        string json = JsonConvert.SerializeObject(whitecar);
                        string responseStr = GenHttpJson(postUrl, json);
                        result = JsonConvert.DeserializeObject<Model.ElveDor.PostResult>(responseStr);
                        if (result.code == 0)
                        {
                            Updata(1, strcomid, "车牌删除成功");
                        }
                        else
                        {
                            Updata(-100, strcomid, string.IsNullOrWhiteSpace(result.msg) ? "失败" : result.msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManage.WriteLog11(Model.AccessLog.AllLogType.Mitenix.ToString(), "车辆出记录信息删除异常:" + ex.Message);
                        Updata(-100, strcomid, "对接异常,请查看服务日志");
                    }
                    finally
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Posts one fixed-car group per row with the "send vehicle group" CommandNum. Each request
        /// carries a single car, with owner details, charge type and a validity window derived from
        /// the row.
        /// </summary>
        public void AddChepaiGroup()
        {
            string id = "";
            string strcomid = "";
            string chargeTypeId = "";
            string RuzhiRq = "";
            string LiZhiRq = "";
            string Start_date = "";
            string End_date = "";

            if (dtCommand.Rows.Count == 0)
            {
                return;
            }
            DataRow[] drows = dtCommand.Select(string.Format(" CommandNum='{0}'", (int)EnuCommandNum.下发车辆组));
            if (drows.Length > 0)
            {
                Model.ElveDor.fixedCar.Root_Add fixedCar = null;
                Model.ElveDor.fixedCar.CarsItem car = null;
                Model.ElveDor.PostResult result = null;
                string postUrl = Util.MitenixUrl + strwhiteCarGroupAddUrl;
                for (int i = 0; i < drows.Length; i++)
                {
                    strcomid = drows[i]["comid"].ToString().Trim();
                    try
                    {
                        fixedCar = new Model.ElveDor.fixedCar.Root_Add();
                        // A fresh Root_Add and car list are built for every row. No car from an
                        // earlier row can leak into the next request.
                        fixedCar.cars = new List<Model.ElveDor.fixedCar.CarsItem>();
                        car = new Model.ElveDor.fixedCar.CarsItem();
                        fixedCar.parkingId = drows[i]["park_code"].ToString().Trim();
                        fixedCar.token = drows[i]["token"].ToString().Trim();
                        if (fixedCar.token == "")
                        {
                            Updata(-100, strcomid, "车场Token不能为空");
                            continue;
                        }
                        car.plateNumber = drows[i]["Chepai"].ToString().Trim();
                        if (car.plateNumber == "")
                        {
                            Updata(-100, strcomid, "车牌号不能为空");
                            continue;
                        }
                        car.ownerPhone = drows[i]["ShoujiHaoma"].ToString().Trim();

                        car.ownerName = drows[i]["name"].ToString().Trim();
                        car.ownerAddress = "";
                        // The vehicle-type label maps to charge type ids "1" to "7", and the owner
                        // label maps to "2". Anything unmatched also becomes "2": an empty label
                        // from a missing EmpInfo row, or the fixed label the mode "1" query
                        // supplies.
                        chargeTypeId = drows[i]["chepaitype"].ToString().Trim();
                        if (chargeTypeId == "贵宾车")
                        {
                            chargeTypeId = "1";
                        }
                        else if (chargeTypeId == "月租车")
                        {
                            chargeTypeId = "2";
                        }
                        else if (chargeTypeId == "临时车")
                        {
                            chargeTypeId = "3";
                        }
                        else if (chargeTypeId == "储值车")
                        {
                            chargeTypeId = "4";
                        }
                        else if (chargeTypeId == "免费车")
                        {
                            chargeTypeId = "5";
                        }
                        else if (chargeTypeId == "亲属车")
                        {
                            chargeTypeId = "6";
                        }
                        else if (chargeTypeId == "访客车")
                        {
                            chargeTypeId = "7";
                        }
                        else if (chargeTypeId == "业主车")
                        {
                            chargeTypeId = "2";
                        }
                        else
                        {
                            chargeTypeId = "2";
                        }
                        // No lanes are restricted, and every car is sent with the fixed carType
                        // value set just below.
                        fixedCar.laneIds = "";
                        fixedCar.chargeTypeId = chargeTypeId;
                        car.carType = "小型车";
                        fixedCar.remark = "";
                        // The group is named by employee and plate, for example EmpID 12 and plate
                        // A123 give "[12]A123". DeleteChepaiGroup rebuilds the same string to find
                        // the group, so changing this format stops existing groups from being
                        // deleted.
                        fixedCar.groupName = string.Format("[{0}]{1}", drows[i]["EmpID"].ToString().Trim(), car.plateNumber);

                        RuzhiRq = drows[i]["RuzhiRq"].ToString().Trim();
                        LiZhiRq = drows[i]["LiZhiRq"].ToString().Trim();
                        // Start_date and End_date were converted in SQL with style 120 cut to 16
                        // characters, so they hold minutes only. Re-parsing and formatting them
                        // adds ":00" seconds.
                        Start_date = drows[i]["Start_date"].ToString().Trim();
                        End_date = drows[i]["End_date"].ToString().Trim();
                        // Precedence for the start is the command's Start_date, then RuzhiRq, then
                        // a fixed literal. The end mirrors this with End_date, LiZhiRq and a fixed
                        // literal. DateTime.Parse uses the current culture, and a value it cannot
                        // read throws, which marks the row -100.
                        if (Start_date != "")
                        {
                            fixedCar.startTime = DateTime.Parse(Start_date).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else if (RuzhiRq != "")
                        {
                            fixedCar.startTime = DateTime.Parse(RuzhiRq).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            fixedCar.startTime = "2020-01-01 00:00:00";
                        }
                        if (End_date != "")
                        {
                            fixedCar.endTime = DateTime.Parse(End_date).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else if (LiZhiRq != "")
                        {
                            fixedCar.endTime = DateTime.Parse(LiZhiRq).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            fixedCar.endTime = "2050-01-01 00:00:00";
                        }
                        // The car is added only after all checks and dates succeed. A row that
                        // fails earlier sends no request.
                        fixedCar.cars.Add(car);
                        string json = JsonConvert.SerializeObject(fixedCar);
                        //调用接口增加车牌组
                        string responseStr = GenHttpJson(postUrl, json);
                        result = JsonConvert.DeserializeObject<Model.ElveDor.PostResult>(responseStr);
                        if (result.code == 0)
                        {
                            Updata(1, strcomid, "上传成功");
                        }
                        else
                        {
                            Updata(-100, strcomid, string.IsNullOrWhiteSpace(result.msg) ? "失败" : result.msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManage.WriteLog11(Model.AccessLog.AllLogType.Mitenix.ToString(), "车辆出记录信息上报异常:" + ex.Message);
                        Updata(-100, strcomid, "对接异常,请查看服务日志");
                    }
                    finally
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Posts a Root_Delete per row with the "delete vehicle group" CommandNum. The request
        /// identifies the group by park code, token and group name only.
        /// </summary>
        public void DeleteChepaiGroup()
        {
            string id = "";
            string strcomid = "";
            if (dtCommand.Rows.Count == 0)
            {
                return;
            }
            DataRow[] drows = dtCommand.Select(string.Format(" CommandNum='{0}'", (int)EnuCommandNum.删除车辆组));
            if (drows.Length > 0)
            {
                Model.ElveDor.fixedCar.Root_Delete fixedCar = null;
                Model.ElveDor.PostResult result = null;
                string postUrl = Util.MitenixUrl + strwhiteCarGroupDeleteUrl;
                for (int i = 0; i < drows.Length; i++)
                {
                    strcomid = drows[i]["comid"].ToString().Trim();
                    try
                    {
                        fixedCar = new Model.ElveDor.fixedCar.Root_Delete();
                        fixedCar.parkingId = drows[i]["park_code"].ToString().Trim();
                        fixedCar.token = drows[i]["token"].ToString().Trim();
                        if (fixedCar.token == "")
                        {
                            Updata(-100, strcomid, "车场Token不能为空");
                            continue;
                        }
                        // Same "[EmpID]Plate" format as AddChepaiGroup. There is no empty-plate
                        // check here, so a row without a plate sends "[EmpID]" as the group name.
                        fixedCar.groupName = string.Format("[{0}]{1}", drows[i]["EmpID"].ToString().Trim(), drows[i]["Chepai"].ToString().Trim());
                        string json = JsonConvert.SerializeObject(fixedCar);
                        //调用接口删除车牌组
                        string responseStr = GenHttpJson(postUrl, json);
                        result = JsonConvert.DeserializeObject<Model.ElveDor.PostResult>(responseStr);
                        if (result.code == 0)
                        {
                            Updata(1, strcomid, "车牌组删除成功");
                        }
                        else
                        {
                            Updata(-100, strcomid, string.IsNullOrWhiteSpace(result.msg) ? "失败" : result.msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManage.WriteLog11(Model.AccessLog.AllLogType.Mitenix.ToString(), "车辆出记录信息删除异常:" + ex.Message);
                        Updata(-100, strcomid, "对接异常,请查看服务日志");
                    }
                    finally
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Posts a gateControl request with operateType "1" for each row carrying the remote-open
        /// CommandNum.
        /// </summary>
        public void OpenDoor()
        {
            string id = "";
            string strcomid = "";
            if (dtCommand.Rows.Count == 0)
            {
                return;
            }

            // CommandNum 201 opens the gate (operateType "1"), and 200 in CloseDoor closes it
            // (operateType "2"). lane_code exists only in the mode 1 and CmdType 2 queries; with
            // other loads, reading it throws, and the row is marked -100.
            DataRow[] drows = dtCommand.Select(string.Format(" CommandNum='{0}'", (int)EnuCommandNum.远程开闸));
            if (drows.Length > 0)
            {
                Model.ElveDor.gateControl gateControl = null;
                Model.ElveDor.PostResult result = null;
                string postUrl = Util.MitenixUrl + strgateControlUrl;
                for (int i = 0; i < drows.Length; i++)
                {
                    strcomid = drows[i]["comid"].ToString().Trim();
                    try
                    {
                        gateControl = new Model.ElveDor.gateControl();
                        gateControl.parkingId = drows[i]["park_code"].ToString().Trim();
                        // In mode "1" a device without a ParkLane row gives DBNull here, which
                        // becomes an empty laneId in the request rather than an error.
                        gateControl.laneId = drows[i]["lane_code"].ToString().Trim();
                        gateControl.operateType = "1";
                        gateControl.token = drows[i]["token"].ToString().Trim();
                        // The token is checked after lane_code is read. If the table has no
                        // lane_code column, the row fails through the catch block, not through the
                        // token message.
                        if (gateControl.token == "")
                        {
                            Updata(-100, strcomid, "车场Token不能为空");
                            continue;
                        }
                        string json = JsonConvert.SerializeObject(gateControl);
                        //调用接口开闸
                        string responseStr = GenHttpJson(postUrl, json);
                        result = JsonConvert.DeserializeObject<Model.ElveDor.PostResult>(responseStr);
                        if (result.code == 0)
                        {
                            Updata(1, strcomid, "远程开闸成功");
                        }
                        else
                        {
                            Updata(-100, strcomid, string.IsNullOrWhiteSpace(result.msg) ? "失败" : result.msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManage.WriteLog11(Model.AccessLog.AllLogType.Mitenix.ToString(), "远程开闸异常:" + ex.Message);
                        Updata(-100, strcomid, "对接异常,请查看服务日志");
                    }
                    finally
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors OpenDoor, posting to the same gateControl path but with operateType "2" for rows
        /// carrying the remote-close CommandNum.
        /// </summary>
        public void CloseDoor()
        {
            string id = "";
            string strcomid = "";
            if (dtCommand.Rows.Count == 0)
            {
                return;
            }

            DataRow[] drows = dtCommand.Select(string.Format(" CommandNum='{0}'", (int)EnuCommandNum.远程关闸));
            if (drows.Length > 0)
            {
                Model.ElveDor.gateControl gateControl = null;
                Model.ElveDor.PostResult result = null;
                string postUrl = Util.MitenixUrl + strgateControlUrl;
                for (int i = 0; i < drows.Length; i++)
                {
                    strcomid = drows[i]["comid"].ToString().Trim();
                    try
                    {
                        gateControl = new Model.ElveDor.gateControl();
                        gateControl.parkingId = drows[i]["park_code"].ToString().Trim();
                        gateControl.laneId = drows[i]["lane_code"].ToString().Trim();
                        gateControl.operateType = "2";
                        gateControl.token = drows[i]["token"].ToString().Trim();
                        if (gateControl.token == "")
                        {
                            Updata(-100, strcomid, "车场Token不能为空");
                            continue;
                        }
                        string json = JsonConvert.SerializeObject(gateControl);
                        //调用接口关闸
                        string responseStr = GenHttpJson(postUrl, json);
                        result = JsonConvert.DeserializeObject<Model.ElveDor.PostResult>(responseStr);
                        if (result.code == 0)
                        {
                            Updata(1, strcomid, "远程关闸成功");
                        }
                        else
                        {
                            Updata(-100, strcomid, string.IsNullOrWhiteSpace(result.msg) ? "失败" : result.msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManage.WriteLog11(Model.AccessLog.AllLogType.Mitenix.ToString(), "远程关闸异常:" + ex.Message);
                        Updata(-100, strcomid, "对接异常,请查看服务日志");
                    }
                    finally
                    {
                    }
                }
            }
        }

        //更新命令表指令操作状态
        public int Updata(int newOperSing, string comid, string mge)
        {
            // A null message is stored as empty. A comid that fails IsIdList, such as "" or "12a",
            // returns 0 without touching the database.
            if (mge == null) mge = "";
            if (!IsIdList(comid)) return 0;
            string strsql = "";
            // Both branches build identical SQL. The database prefix is bracketed here ("[Main].")
            // while the loading queries use a bare prefix, and both address the same database.
            if (SiteAndAttendance.Equals("1"))
            {
                strsql = @" UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}";
                // Quotes are removed from the message rather than escaped, so "it's" is stored as
                // "its". comid goes into the SQL unquoted, relying on the IsIdList check above.
                strsql = string.Format(strsql, newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName == "" ? "" : "[" + DBName + "].");
            }
            else
            {
                // An empty DBName means the current database, as in the queries that load the rows.
                strsql = @" UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}";
                strsql = string.Format(strsql, newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName == "" ? "" : "[" + DBName + "].");

            }
            // Returns whatever DbHelperSQL.ExecuteSql returns. There is no catch here, so a
            // database error raised while an action method is inside its own catch block
            // propagates out of that action method.
            return DbHelperSQL.ExecuteSql(strsql);
        }

        /// <summary>
        /// Static variant for callers without an instance: the database name is passed in, and any
        /// exception is swallowed, returning 0.
        /// </summary>
        public static int Updata(int newOperSing, string comid, string mge, string DBName)
        {
            try
            {
                string s = "";
                if (mge == null) mge = "";
                if (!IsIdList(comid)) return 0;
                // A comma after the first character switches to an IN list: "3,7" gives "ID
                // in(3,7)" and "5" gives "ID=5". A string starting with a comma takes the "="
                // branch.
                if (comid.IndexOf(',') > 0)
                {
                    s = @" UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID in({3}) ";
                    s = string.Format(s, newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName == "" ? "" : "[" + DBName + "].");
                }
                else
                {
                    s = @" UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}";
                    s = string.Format(s, newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName == "" ? "" : "[" + DBName + "].");
                }

                return DbHelperSQL.ExecuteSql(s);
            }
            catch (Exception)
            {

                return 0;
            }
        }

        /// <summary>
        /// Same as the static Updata, but also writes HasAdd: 1 when newOperSing is 1, and 0 for
        /// any other status such as -100.
        /// </summary>
        public static int UpdataForAdd(int newOperSing, string comid, string mge, string DBName)
        {
            try
            {
                string s = "";
                if (mge == null) mge = "";
                if (!IsIdList(comid)) return 0;
                if (comid.IndexOf(',') > 0)
                {
                    s = @" UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}',HasAdd={5} WHERE  ID in({3}) ";
                    s = string.Format(s, newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName == "" ? "" : "[" + DBName + "].", newOperSing == 1 ? 1 : 0);
                }
                else
                {
                    s = @" UPDATE  {4}dbo.tb_iocar_cmd SET OperSing={0},remark='{1}',OperTime='{2}',HasAdd={5}  WHERE  ID={3}";
                    s = string.Format(s, newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName == "" ? "" : "[" + DBName + "].", newOperSing == 1 ? 1 : 0);
                }

                return DbHelperSQL.ExecuteSql(s);
            }
            catch (Exception)
            {

                return 0;
            }
        }


        /// <summary>
        /// Sets HasAdd to 0 on this machine's commands whose plate is in the list, and returns 0 on
        /// any exception. newOperSing does not appear in the SQL; HasAdd is written as 0 in every
        /// case.
        /// </summary>
        public static int UpdataHasAdd(int newOperSing, int MachineID, string Chepai, string DBName)
        {
            try
            {
                // SqlTextList turns "A1,'B2'" into "'A1','B2'". MachineID is an int, so it can go
                // into the SQL unquoted.
                string s = string.Format(@" UPDATE  {0}dbo.tb_iocar_cmd SET  HasAdd={1} WHERE   MachineID={2} AND Chepai in({3}) ", DBName == "" ? "" : "[" + DBName + "].", 0, MachineID, SqlTextList(Chepai));
                return DbHelperSQL.ExecuteSql(s);
            }
            catch (Exception)
            {
                // A null Chepai makes the Split inside SqlTextList throw, and that case also ends
                // here with 0.
                return 0;
            }
        }

        /// <summary>
        /// Same clearing as the overload above, but for all of the machine's commands regardless of
        /// plate.
        /// </summary>
        public static int UpdataHasAdd(int newOperSing, int MachineID, string DBName)
        {
            try
            {
                string s = string.Format(@" UPDATE  {0}dbo.tb_iocar_cmd SET  HasAdd={1} WHERE   MachineID={2} ", DBName == "" ? "" : "[" + DBName + "].", 0, MachineID);
                return DbHelperSQL.ExecuteSql(s);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        //转义SQL字符串中的单引号
        private static string SqlText(object value)
        {
            // Convert.ToString turns null into "". Doubling each quote keeps the value inside a
            // '...' SQL literal, for example O'Neil becomes O''Neil.
            return Convert.ToString(value).Replace("'", "''");
        }

        //将逗号分隔的字符串列表转为带引号并转义的SQL列表
        private static string SqlTextList(string list)
        {
            List<string> items = new List<string>();
            foreach (string part in list.Split(','))
            {
                string item = part.Trim();
                // An item that is already wrapped in quotes is unwrapped and its doubled quotes
                // restored before re-escaping. Both 'A''B' and A'B therefore become 'A''B' instead
                // of being quoted twice.
                if (item.Length >= 2 && item[0] == '\'' && item[item.Length - 1] == '\'')
                {
                    item = item.Substring(1, item.Length - 2).Replace("''", "'");
                }
                items.Add("'" + SqlText(item) + "'");
            }
            return string.Join(",", items);
        }

        //校验ID列表只含数字、逗号和空格
        private static bool IsIdList(string ids)
        {
            // Only digits, commas and spaces pass, so "12, 15" is accepted and "12;" or "1=1" is
            // rejected. Null or empty input is rejected, which makes every Updata variant return 0
            // without running SQL.
            if (string.IsNullOrEmpty(ids)) return false;
            foreach (char ch in ids)
            {
                if ((ch < '0' || ch > '9') && ch != ',' && ch != ' ') return false;
            }
            return true;
        }



    }
}
