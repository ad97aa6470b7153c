/*
 * Turns one device's pending command rows into the JSON replies returned on its heartbeat, and
 * writes outcomes and photo paths back to the database. The first constructor loads the device's
 * pending cyMacEmp rows (OperSing 0) into dtCommand with a query chosen by the SiteAndAttendance
 * mode. Each reply builder takes the rows for one command number through DtSelectTop and adds
 * their number to the public count field. It serializes a reply listing their comid values, or
 * returns "{}" when there are none or an exception is caught. Rows that cannot be sent are marked
 * through Updata with OperSing -100 and a remark. GenImagePath_Att writes photo bytes to disk and
 * records the resulting path through UpdateEmpPhoto.
 */
using Model.WelleTra;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DAL.WelleTra
{
    /// <summary>
    /// Holds one device's cached settings and the pending command rows read for it. The Get methods
    /// below all read the same dtCommand and add to the same count, so they act on one snapshot
    /// taken when the instance is built.
    /// </summary>
    public class cyDevCmd
    {
        /// <summary>
        /// Mode string read once per instance when it is created. "1" selects the query that
        /// filters by area, "2" to "4" select the query with photo, department and card data, and
        /// any other value leaves no commands. "1" also disables photo file generation, while "3"
        /// and "4" put photos in a per-database subfolder.
        /// </summary>
        string SiteAndAttendance = cache.GetSiteAndAttendance();
        /// <summary>
        /// Upper bound on rows handed to DtSelectTop for each command number. It is parsed from the
        /// "count" app setting during construction, so a missing or non-integer setting makes
        /// int.Parse throw and the instance is never created.
        /// </summary>
        int TOPcount = int.Parse(System.Configuration.ConfigurationManager.AppSettings["count"]);
        /// <summary>
        /// Cached device information supplying machine_sn, devType, DeptID, DBName, devTypeUse and
        /// the fee rule (smCyFaceFeeRule) used for signing and for the payment flags.
        /// </summary>
        Model.LTPCache LTPCacheInfo = null;

        /// <summary>
        /// Database name used as a prefix in every query. The constructor query omits the prefix
        /// when this is empty, but the update statements always wrap it in brackets.
        /// </summary>
        protected string DBName = "";
        /// <summary>
        /// Snapshot of pending command rows that every Get method filters by CommandNum. It starts
        /// as an empty table with no columns, so the Get methods find no rows unless the first
        /// constructor replaced it.
        /// </summary>
        protected System.Data.DataTable dtCommand = new DataTable();
        /// <summary>
        /// Running total of rows handed out by the Get methods on this instance. It is increased
        /// before a reply is serialized, so it also counts rows in a reply whose later steps threw.
        /// </summary>
        public int count = 0;

        /// <summary>
        /// Loads this device's pending commands in a single query. The query caps the snapshot at
        /// 20 rows whatever TOPcount is set to, so no later DtSelectTop call can return more than
        /// 20.
        /// </summary>
        public cyDevCmd(Model.LTPCache _LTPCacheInfo)
        {
            LTPCacheInfo = _LTPCacheInfo;
            // Mode "1": rows come joined to MachineUser for card data and are also restricted to
            // the device's Area, matched against the cached DeptID.
            if (SiteAndAttendance == "1")
            {
                DBName = _LTPCacheInfo.DBName;
                // The {1} prefix becomes "DBName." or nothing, so tables resolve as DBName.dbo.X
                // or dbo.X. Empty literals stand in for start, endtime and the templates, and a
                // constant 0 stands in for FK, so the column set differs from the other mode's
                // query. Text values pass through SqlText, while devType is formatted as it is.
                // Rows come back in comid order.
                string strSqlComm = string.Format(@"SELECT top 20  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,mc.Area,'' as start,'' as endtime,
                ef.Status,mp.kaoqinhao AS user_id,ma.EmpCard AS ic,EF.Shenfenzheng AS id_card,
                ef.EmpPhotoNow,ma.yzfs AS enroll_type,'' as finger_template,'' as face_template,0 as FK,mc.edition
                FROM {1}dbo.cyMacEmp mp 
                INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
                left JOIN {1}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}dbo.MachineUser ma ON ma.EmpId=ef.EmpId 
                where mp.OperSing=0 and mc.machine_sn='{0}' and  mc.devType={2} AND mc.Area='{3}'
                order by  mp.ID", SqlText(_LTPCacheInfo.machine_sn), DBName == "" ? "" : DBName + ".", _LTPCacheInfo.devType, SqlText(LTPCacheInfo.DeptID));
                // Only the first result table is kept; DtSelectTop filters it later instead of
                // querying once per command.
                dtCommand = DBUtility.DbHelperSQL.Query(strSqlComm).Tables[0];
            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {
                // Modes "2" to "4" add photo bytes and URL, job, department, hire and leave dates,
                // FK and one card per employee. There is no Area filter here, so every pending row
                // for the machine_sn and devType qualifies.
                DBName = _LTPCacheInfo.DBName;
                // The derived table numbers each employee's cyCard rows by State and keeps n=1, so
                // at most one card joins per employee: the one with the lowest State. EmpInfo is
                // an inner join here, so command rows without a matching employee are dropped.
                // Ordering puts rows whose FK is set first, then rows by comid, and the top-20 cap
                // applies after that ordering.
                string strSqlComm = string.Format(@" SELECT top 20  mp.EmpID, mp.ID AS comid,mp.CommandNum AS comtype ,mp.EmpName AS name,mc.devType,mp.CommandNum,mp.machine_sn,
                ef.Status,mp.kaoqinhao AS user_id,ef.cardnumber AS ic,EF.Shenfenzheng AS id_card,r.ImageUrl,ef.Gangwei, dept.DeptName,ef.RuzhiRq,ef.LiZhiRq,ef.FK,mc.edition,
                cy.CardLevel,cy.CardName,cy.State, CONVERT(VARCHAR(10),cy.yxrq,120) AS yxrq,r.ByteData
                FROM {1}dbo.cyMacEmp mp 
                INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
                INNER JOIN {1}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                left JOIN {1}dbo.RsEmpPhoto r ON ef.EmpId=r.EmpID 
                left JOIN {1}dbo.DeptInfo dept ON dept.DeptID=ef.DeptID 
                left JOIN ( 
                SELECT * FROM (
                SELECT empid,State,CardName,CardLevel,yxrq,ROW_NUMBER()OVER(PARTITION BY empid ORDER BY State) AS n FROM {1}dbo.cyCard
                ) t WHERE n=1) cy ON cy.EmpId=ef.EmpId 
                where mp.OperSing=0 and mc.machine_sn='{0}' and  mc.devType={2}   
                order by   ef.FK desc,mp.ID", SqlText(_LTPCacheInfo.machine_sn), DBName == "" ? "" : DBName + ".", _LTPCacheInfo.devType);
                // As in the other branch, the first result table becomes the snapshot shared by
                // all Get methods.
                dtCommand = DBUtility.DbHelperSQL.Query(strSqlComm).Tables[0];
            }
            else
            {
                // Unknown modes get an empty table, so every reply builder returns "{}" and
                // GetDevsUser serializes no rows.
                dtCommand = new System.Data.DataTable();

            }
        }


        /// <summary>
        /// Builds an instance without querying; the bool argument is not read. Only the update and
        /// photo helpers have data to work with, since dtCommand stays empty.
        /// </summary>
        public cyDevCmd(Model.LTPCache _LTPCacheInfo, bool bol)
        {
            LTPCacheInfo = _LTPCacheInfo;
            DBName = _LTPCacheInfo.DBName;
        }

        /// <summary>
        /// Doubles each single quote so a value such as O'Brien becomes O''Brien and stays inside
        /// its SQL string literal. Convert.ToString turns a null object into an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Returns a copy of at most TopItem rows whose CommandNum equals the given number, cut
        /// down to the columns that command's reply reads. A null input yields a new table with no
        /// columns, and an empty input yields an empty clone with the full schema. TopItem of zero
        /// or less returns no rows.
        /// </summary>
        public static System.Data.DataTable DtSelectTop(int TopItem, int CommandNum, System.Data.DataTable oDT)
        {
            // Clone copies only the schema, so rows must be imported one by one below.
            DataTable cResult = oDT == null ? null : oDT.Clone();
            if (oDT == null)
            {
                cResult = new DataTable();
                return cResult;
            }

            if (oDT.Rows.Count == 0) return cResult;
            // The filter compares CommandNum with a quoted number; DataTable expressions convert
            // the literal to the column's type. For example, CommandNum 105 builds the filter
            // CommandNum='105'.
            DataRow[] SelDR = oDT.Select(string.Format("CommandNum='{0}'", CommandNum));
            int RecordCount = SelDR.Length;
            DataRow dr = null;
            string edition = "";
            // Copies the first TopItem matches in the order Select returned them. With TopItem 5
            // and 3 matches, i runs 0 to 4 but only 0 to 2 import rows.
            for (int i = 0; i < TopItem; i++)
            {
                if (i <= RecordCount - 1)
                {
                    dr = SelDR[i];
                    edition = dr["edition"].ToString();
                    cResult.ImportRow(SelDR[i]);
                }
            }
            // Names of the columns to keep for the requested command. If no branch adds any, all
            // columns stay.
            List<string> reserveNames = new List<string>();
            #region cResult

            // Upgrade (301) replies only need the command id and type.
            if (CommandNum == 301)
            {
                #region 设备升级
                reserveNames.Add("comid");
                reserveNames.Add("comtype");
                #endregion
            }
            else if (CommandNum == 106)
            {
                #region 删除人员
                // Delete (106) replies need the employee ids, the name and CardName. A listed name
                // the table does not have is simply absent from the result.
                reserveNames.Add("EmpID");
                reserveNames.Add("comid");
                reserveNames.Add("comtype");
                reserveNames.Add("name");
                reserveNames.Add("user_id");
                reserveNames.Add("CardName");
                #endregion
            }
            else if (CommandNum == 105)
            {
                #region 人员新增
                // Add (105) keeps everything GetAddempsItem reads per row. The columns ImageUrl,
                // ByteData, DeptName, Gangwei and the card fields exist only in the mode "2" to
                // "4" query.
                reserveNames.Add("EmpID");
                reserveNames.Add("comid");
                reserveNames.Add("comtype");
                reserveNames.Add("name");

                reserveNames.Add("Status");
                reserveNames.Add("user_id");
                reserveNames.Add("ic");
                reserveNames.Add("id_card");
                reserveNames.Add("ImageUrl");
                reserveNames.Add("ByteData");
                reserveNames.Add("Gangwei");
                reserveNames.Add("DeptName");
                reserveNames.Add("RuzhiRq");
                reserveNames.Add("LiZhiRq");
                reserveNames.Add("CardLevel");
                reserveNames.Add("CardName");
                reserveNames.Add("yxrq");
                // State and FK are kept only when the source table has them; both queries select
                // FK.
                if (oDT.Columns.Contains("State"))
                {
                    reserveNames.Add("State");
                }
                if (oDT.Columns.Contains("FK"))
                {
                    reserveNames.Add("FK");
                }

                #endregion
            }
            else if (CommandNum == 304 || CommandNum == 305 || CommandNum == 302 || CommandNum == 303)
            {
                #region 参数  离线记录  在线记录
                // Parameter and record commands (302 to 305) keep only comid and comtype. Command
                // 300 has no branch, so GetMacPara receives every column, and 133 likewise keeps
                // all columns.
                reserveNames.Add("comid");
                reserveNames.Add("comtype");
                #endregion
            }

            // Trimming is skipped when nothing was listed, so an unlisted command number returns
            // whole rows.
            if (reserveNames.Count > 0)
            {
                string FieldName = "";
                // Iterates from the last column down so removing one does not shift the indexes
                // still to be visited.
                for (int i = cResult.Columns.Count - 1; i >= 0; i--)
                {
                    FieldName = cResult.Columns[i].ColumnName;
                    if (!reserveNames.Contains(FieldName))
                        cResult.Columns.Remove(FieldName);
                }
            }

            #endregion
            return cResult;

        }

        /// <summary>
        /// 获取设备参数
        /// </summary>
        /// <param name="sn">设备编码</param>
        /// <returns></returns>
        public string GetMacPara(string sn, int devtype, ref bool hasPara)
        {
            // Builds the "parameters" reply from pending 300 commands, combining device settings
            // from the fee rule, payment keys, meal periods and employee types. It returns "{}"
            // with hasPara false when no 300 row is pending. The sn and devtype arguments do not
            // affect the result.
            string result = "{}";
            try
            {
                // Reset first so an early exception leaves the caller with false, unless the row
                // check below has already set it to true.
                hasPara = false;
                heartbeat_devpara_ret pCommandReturn = new heartbeat_devpara_ret();
                heartbeat_devpara_ret ret = pCommandReturn;//心跳返回结果
                // ret and pCommandReturn refer to the same object, so fields set through either
                // name end up in one serialized reply.
                DataTable dt = DtSelectTop(TOPcount, 300, dtCommand);
                if (dt.Rows.Count > 0)
                {
                    hasPara = true;
                    // Counted as soon as rows are found, before any of the steps below that can
                    // throw.
                    count += dt.Rows.Count;
                    List<string> transaction_id = new List<string>();

                    #region 明细列表

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        transaction_id.Add(dt.Rows[i]["comid"].ToString());
                    }

                    #endregion


                    // The header fields (time, api, interval, model, noncestr, sign,
                    // transaction_id) follow the same pattern in every reply builder here.
                    ret.time = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                    ret.api = "parameters";
                    ret.interval = 10000; //请求的时间间隔  以毫秒为单位,为整数
                    // Device model code: 6 when the cached devTypeUse is "11", otherwise 5.
                    if (LTPCacheInfo.devTypeUse == "11")
                    {
                        ret.model = 6;
                    }
                    else
                    {
                        ret.model = 5;
                    }
                    ret.noncestr = DBUtility.Util.GenerateRandomNumber(32);
                    // The sign is GetMD5LowerCode over time, nonce and the cached admin_pwd joined
                    // with no separator. It uses the cached rule, not the freshly loaded model
                    // below, so a changed admin_pwd signs with the cached value until the cache is
                    // refreshed.
                    ret.sign = DBUtility.Util.GetMD5LowerCode(string.Format("{0}{1}{2}", ret.time, ret.noncestr, LTPCacheInfo.smCyFaceFeeRule.admin_pwd));
                    // Each comid covered by this reply, comma-joined, for example "15,16,17".
                    ret.transaction_id = string.Join(",", transaction_id.ToArray());


                    #region 微信支付宝参数
                    // The payment blocks are built only when the cached rule enables WeChat or
                    // Alipay. Otherwise both stay null, and they are turned into empty objects
                    // after serialization.
                    if (LTPCacheInfo.smCyFaceFeeRule.wx_enable || LTPCacheInfo.smCyFaceFeeRule.zfb_enable)
                    {
                        SysParam sysParam = new SysParam(LTPCacheInfo.DBName);
                        // Reads system parameter group 22 into a name-to-value dictionary indexed
                        // by the ParaNames keys below. Indexing a key it lacks throws, and the
                        // outer catch then returns "{}".
                        Dictionary<string, string> plist = sysParam.GetParaDictionary(22);

                        pCommandReturn.weixin = new weixinPara();
                        // WeChat values are read only when enabled and the parameter group is
                        // non-empty; otherwise the block gets fixed defaults.
                        if (LTPCacheInfo.smCyFaceFeeRule.wx_enable && plist.Count > 0)
                        {
                            pCommandReturn.weixin.wx_stop = plist[ParaNames.Cy_wx_stop];
                            pCommandReturn.weixin.wx_mode = plist[ParaNames.Cy_wx_mode];
                            pCommandReturn.weixin.wx_key = plist[ParaNames.Cy_wx_key];
                            pCommandReturn.weixin.wx_appid = plist[ParaNames.Cy_wx_appid];
                            pCommandReturn.weixin.wx_mch_id = plist[ParaNames.Cy_wx_mch_id];
                            pCommandReturn.weixin.wx_sub_mch_id = plist[ParaNames.Cy_wx_sub_mch_id];
                            pCommandReturn.weixin.param_id = "999";
                        }
                        else
                        {

                            // Fallback WeChat block: wx_stop and wx_mode "1" with empty
                            // credentials. param_id is "999" in both branches.
                            pCommandReturn.weixin.wx_stop = "1";
                            pCommandReturn.weixin.wx_mode = "1";
                            pCommandReturn.weixin.wx_key = "";
                            pCommandReturn.weixin.wx_appid = "";
                            pCommandReturn.weixin.wx_mch_id = "";
                            pCommandReturn.weixin.wx_sub_mch_id = "";
                            pCommandReturn.weixin.param_id = "999";
                        }
                        pCommandReturn.zfb = new zfbPara();
                        // Unlike the WeChat branch, this one does not check plist.Count before
                        // indexing.
                        if (LTPCacheInfo.smCyFaceFeeRule.zfb_enable)
                        {
                            pCommandReturn.zfb.zfb_stop = plist[ParaNames.Cy_zfb_stop];
                            pCommandReturn.zfb.zfb_mode = plist[ParaNames.Cy_zfb_mode];
                            pCommandReturn.zfb.zfb_app_id = plist[ParaNames.Cy_zfb_app_id];
                            pCommandReturn.zfb.zfb_rsa_private_key = plist[ParaNames.Cy_zfb_rsa_private_key];
                            pCommandReturn.zfb.zfb_sys_service_provider_id = plist[ParaNames.Cy_zfb_sys_service_provider_id];
                            pCommandReturn.zfb.param_id = "999";
                        }
                        else
                        {
                            // Fallback Alipay block mirroring the WeChat defaults.
                            pCommandReturn.zfb.zfb_stop = "1";
                            pCommandReturn.zfb.zfb_mode = "1";
                            pCommandReturn.zfb.zfb_app_id = "";
                            pCommandReturn.zfb.zfb_rsa_private_key = "";
                            pCommandReturn.zfb.zfb_sys_service_provider_id = "";
                            pCommandReturn.zfb.param_id = "999";
                        }
                    }
                    #endregion
                    pCommandReturn.dev_set = new List<devPara>();
                    // The fee rule is reloaded from the database by the cached rule's ID. dev_set
                    // therefore reflects current values, while the payment flags and the sign come
                    // from the cached copy.
                    cyFaceFeeRule bll = new cyFaceFeeRule(LTPCacheInfo.DBName);
                    Model.WelleTra.cyFaceFeeRule model = bll.GetModel(LTPCacheInfo.smCyFaceFeeRule.ID);

                    // Each devPara carries a setting name, its value and the same trailing
                    // "000000" argument. The overloads that start with 2, 3 or 4 take the value in
                    // another form, such as a bool or a number.
                    pCommandReturn.dev_set.Add(new devPara("title", model.title, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("customer", "yzt", "000000"));
                    pCommandReturn.dev_set.Add(new devPara("admin_pwd", model.admin_pwd, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("consume_type", model.consume_type.ToString(), "000000"));
                    // Money amounts are sent multiplied by 100, as are per_maxconsume,
                    // device_total_offline_consumemoney and the period amounts below.
                    pCommandReturn.dev_set.Add(new devPara("fix_money", (model.fix_money * 100).ToString(), "000000"));
                    // Sends the rule's group list as the decimal value of a bitmask built by
                    // GetGroups.
                    pCommandReturn.dev_set.Add(new devPara("groups", GetGroups(model.groups), "000000"));
                    pCommandReturn.dev_set.Add(new devPara("cardpwd", "0C0C0C0C0C0C", "000000"));
                    pCommandReturn.dev_set.Add(new devPara("per_maxconsume", (model.per_maxconsume * 100).ToString(), "000000"));
                    pCommandReturn.dev_set.Add(new devPara("disp_holding", model.disp_holding.ToString(), "000000"));
                    pCommandReturn.dev_set.Add(new devPara("same_card", model.same_card.ToString(), "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "repeat_face_time", "", false, model.repeat_face_time, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("free_card", model.free_card.ToString(), "000000"));
                    pCommandReturn.dev_set.Add(new devPara("qrcode_passtime", model.qrcode_passtime.ToString(), "000000"));
                    pCommandReturn.dev_set.Add(new devPara("realy_open", "3", "000000"));
                    pCommandReturn.dev_set.Add(new devPara("free_card", model.free_card.ToString(), "000000"));
                    // All five admin_mend_password slots get the same value from
                    // DBUtility.Util.AdminMendPassword.
                    pCommandReturn.dev_set.Add(new devPara("admin_mend_password1", DBUtility.Util.AdminMendPassword, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("admin_mend_password2", DBUtility.Util.AdminMendPassword, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("admin_mend_password3", DBUtility.Util.AdminMendPassword, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("admin_mend_password4", DBUtility.Util.AdminMendPassword, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("admin_mend_password5", DBUtility.Util.AdminMendPassword, "000000"));
                    // Null or empty admin_id and admin_card are sent as empty strings rather than
                    // null.
                    if (string.IsNullOrEmpty(model.admin_id))
                    {
                        pCommandReturn.dev_set.Add(new devPara("admin_id", "", "000000"));
                    }
                    else
                    {
                        pCommandReturn.dev_set.Add(new devPara("admin_id", model.admin_id, "000000"));
                    }

                    if (string.IsNullOrEmpty(model.admin_card))
                    {
                        pCommandReturn.dev_set.Add(new devPara("admin_card", "", "000000"));
                    }
                    else
                    {
                        pCommandReturn.dev_set.Add(new devPara("admin_card", model.admin_card, "000000"));
                    }

                    pCommandReturn.dev_set.Add(new devPara(2, "off_line_consum_enable", "", model.off_line_consum_enable, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "face_pay_enable", "", model.face_pay_enable, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "cloud_card_enable", "", model.cloud_card_enable, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "card_enable", "", model.card_enable, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "wx_enable", "", model.wx_enable, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "zfb_enable", "", model.zfb_enable, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "enable_consume_password", "", false, model.enable_consume_password, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "restart_type", "", model.restart_type, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("restart_time", model.restart_time, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "realtime_to_offline_out_time", "", false, model.realtime_to_offline_out_time, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "consume_communication_out_time", "", false, model.consume_communication_out_time, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "repeat_face_time", "", false, model.repeat_face_time, "000000"));

                    pCommandReturn.dev_set.Add(new devPara(4, "cosine_default", "", false, -1, model.cosine_default, "000000"));

                    pCommandReturn.dev_set.Add(new devPara(2, "live_test", "", model.live_test, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "sys_dormancy_time", "", false, model.sys_dormancy_time, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "light_work_mode", "", false, 0, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "depth_perception", "", false, model.depth_perception, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "audio", "", false, 120, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("device_total_offline_consumemoney", (model.device_total_offline_consumemoney * 100).ToString(), "000000"));
                    pCommandReturn.dev_set.Add(new devPara("password_number", "6", "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "qrcode_switch", "", model.qrcode_switch, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "pot_test", "", model.pot_test, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "qr_code_pass", "", model.qr_code_pass, "000000"));


                    #region 时间段
                    // Meal periods are read in XH order. Only XH values C001 to C004 produce
                    // entries, and any other code is skipped.
                    List<Model.WelleTra.cyCanCi> TimePeriodList = new cyCanCi(LTPCacheInfo.DBName).GetList("", " XH ");
                    pCommandReturn.time_period = new List<timePara>();
                    Model.WelleTra.cyCanCi pcyCanCi = null;
                    for (int i = 0; i < TimePeriodList.Count; i++)
                    {
                        pcyCanCi = TimePeriodList[i];
                        // The period id is XH with "C00" removed, so "C001" becomes "1". Each slot
                        // n takes CCLimitn, CCDEn times 100 rounded to an int, and CCXFTyen from
                        // the fee rule.
                        if (pcyCanCi.XH == "C001")
                        {
                            // Times are extended to seconds: a period of "11:00" to "13:30" is
                            // sent as "11:00:00" to "13:30:59", which assumes BeginTime and
                            // EndTime are stored as hours and minutes.
                            pCommandReturn.time_period.Add(new timePara(pcyCanCi.XH.Replace("C00", ""), pcyCanCi.BeginTime + ":00",
                                       pcyCanCi.EndTime + ":59", "0", 255, model.CCLimit1, Convert.ToInt32(model.CCDE1 * 100), model.CCXFTye1));
                        }
                        else if (pcyCanCi.XH == "C002")
                        {
                            pCommandReturn.time_period.Add(new timePara(pcyCanCi.XH.Replace("C00", ""), pcyCanCi.BeginTime + ":00",
                                      pcyCanCi.EndTime + ":59", "0", 255, model.CCLimit2, Convert.ToInt32(model.CCDE2 * 100), model.CCXFTye2)
                                      );
                        }
                        else if (pcyCanCi.XH == "C003")
                        {
                            pCommandReturn.time_period.Add(new timePara(pcyCanCi.XH.Replace("C00", ""), pcyCanCi.BeginTime + ":00",
                                      pcyCanCi.EndTime + ":59", "0", 255, model.CCLimit3, Convert.ToInt32(model.CCDE3 * 100), model.CCXFTye3));
                        }
                        else if (pcyCanCi.XH == "C004")
                        {
                            // Both times are parsed on the same fixed date only to compare them;
                            // the date itself is never sent.
                            DateTime BeginTime = DateTime.Parse("2000-01-02 " + pcyCanCi.BeginTime);
                            DateTime EndTime = DateTime.Parse("2000-01-02 " + pcyCanCi.EndTime);
                            // A fourth period that ends after it starts is sent as one entry, like
                            // slots 1 to 3.
                            if (EndTime > BeginTime)
                            {
                                pCommandReturn.time_period.Add(new timePara(pcyCanCi.XH.Replace("C00", ""), pcyCanCi.BeginTime + ":00",
                                      pcyCanCi.EndTime + ":59", "0", 255, model.CCLimit4, Convert.ToInt32(model.CCDE4 * 100), model.CCXFTye4));
                            }
                            else
                            {
                                // A period that wraps past midnight, or whose start equals its
                                // end, is split in two. For 22:00 to 02:00 this sends period "4"
                                // from 22:00:00 to 23:59:59 and period "5" from 00:00:01 to
                                // 02:00:59, both with slot 4's limit, amount and type.
                                pCommandReturn.time_period.Add(new timePara(pcyCanCi.XH.Replace("C00", ""), pcyCanCi.BeginTime + ":00",
                                      "23:59:59", "0", 255, model.CCLimit4, Convert.ToInt32(model.CCDE4 * 100), model.CCXFTye4));
                                pCommandReturn.time_period.Add(new timePara("5", "00:00:01",
                                      pcyCanCi.EndTime + ":59", "0", 255, model.CCLimit4, Convert.ToInt32(model.CCDE4 * 100), model.CCXFTye4));
                            }
                        }
                    }
                    #endregion

                    #region 人员类别
                    pCommandReturn.emp_type = new List<empType>();
                    Model.WelleTra.empType pempType = null;
                    // Each comma-separated group becomes one empType with the constant 10000. A
                    // non-numeric entry, or an empty groups string, makes int.Parse throw and the
                    // reply becomes "{}".
                    string[] glist = model.groups.Split(',');
                    for (int i = 0; i < glist.Length; i++)
                    {
                        pempType = new empType(int.Parse(glist[i]), 10000);
                        pCommandReturn.emp_type.Add(pempType);
                    }
                    #endregion
                    // The reply is serialized with Newtonsoft's default settings, so unset payment
                    // blocks appear as null.
                    result = Newtonsoft.Json.JsonConvert.SerializeObject(pCommandReturn);

                    // Null payment blocks are replaced textually with empty objects. This depends
                    // on the serializer writing "zfb":null and "weixin":null with no space after
                    // the colon, as the default unindented formatting does.
                    result = result.Replace("\"zfb\":null", "\"zfb\": {}").Replace("\"weixin\":null", "\"weixin\": {}");
                }

            }
            catch (Exception ex)
            {
                // Any failure is logged with its stack trace and the method returns "{}". hasPara
                // and count keep whatever values were set before the failure.
                DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.heartbeat.ToString(), "heartbeat-GetMacPara-人脸参数异常: " + ex.Message + ex.StackTrace);
            }
            finally { }
            return result;
        }

        /// <summary>
        /// 获取设备记录
        /// </summary>
        /// <param name="sn">设备编码</param>
        /// <returns></returns>
        public string GetMacJL(string sn, ref bool hasCmd)
        {
            // Builds the same "parameters" reply as GetMacPara, triggered instead by pending
            // record commands, and adds a restore_record setting. Only one command number is
            // served per call, checked in the order 304, 302, 303, 305, and the first that has
            // rows supplies the transaction ids.
            string result = "{}";
            try
            {
                // Reset first; set to true only once a record command with rows is found.
                hasCmd = false;
                heartbeat_devpara_ret pCommandReturn = new heartbeat_devpara_ret();
                heartbeat_devpara_ret ret = pCommandReturn;//心跳返回结果
                // Only whether getrecords is above zero is used afterwards; the distinct values 1,
                // 3, 7 and 31 are not read again.
                int getrecords = 0;
                // 304 rows win even if 302, 303 or 305 rows are also pending; the others are
                // considered only when every earlier number has none.
                DataTable dt = DtSelectTop(TOPcount, 304, dtCommand);
                if (dt.Rows.Count > 0)
                {
                    getrecords = 1;
                }
                else
                {
                    dt = DtSelectTop(TOPcount, 302, dtCommand);
                    if (dt.Rows.Count > 0)
                    {
                        getrecords = 3;
                    }
                    else
                    {
                        dt = DtSelectTop(TOPcount, 303, dtCommand);
                        if (dt.Rows.Count > 0)
                        {
                            getrecords = 7;
                        }
                        else
                        {
                            dt = DtSelectTop(TOPcount, 305, dtCommand);
                            if (dt.Rows.Count > 0)
                            {
                                getrecords = 31;
                            }
                        }
                    }
                }

                if (getrecords > 0)
                {
                    hasCmd = true;
                    // Counted before the rule and period lookups that can throw, as in GetMacPara.
                    count += dt.Rows.Count;
                    List<string> transaction_id = new List<string>();

                    #region 明细列表

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        transaction_id.Add(dt.Rows[i]["comid"].ToString());

                    }

                    #endregion


                    ret.time = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                    ret.api = "parameters";
                    ret.interval = 10000; //请求的时间间隔  以毫秒为单位,为整数
                    if (LTPCacheInfo.devTypeUse == "11")
                    {
                        ret.model = 6;
                    }
                    else
                    {
                        ret.model = 5;
                    }
                    ret.noncestr = DBUtility.Util.GenerateRandomNumber(32);
                    // Signed with the cached admin_pwd over time and nonce, the same scheme as
                    // every other reply here.
                    ret.sign = DBUtility.Util.GetMD5LowerCode(string.Format("{0}{1}{2}", ret.time, ret.noncestr, LTPCacheInfo.smCyFaceFeeRule.admin_pwd));
                    ret.transaction_id = string.Join(",", transaction_id.ToArray());


                    #region 微信支付宝参数
                    // Payment blocks are filled exactly as in GetMacPara, with the same
                    // missing-key behaviour for Alipay.
                    if (LTPCacheInfo.smCyFaceFeeRule.wx_enable || LTPCacheInfo.smCyFaceFeeRule.zfb_enable)
                    {
                        SysParam sysParam = new SysParam(LTPCacheInfo.DBName);
                        Dictionary<string, string> plist = sysParam.GetParaDictionary(22);

                        pCommandReturn.weixin = new weixinPara();
                        if (LTPCacheInfo.smCyFaceFeeRule.wx_enable && plist.Count > 0)
                        {
                            pCommandReturn.weixin.wx_stop = plist[ParaNames.Cy_wx_stop];
                            pCommandReturn.weixin.wx_mode = plist[ParaNames.Cy_wx_mode];
                            pCommandReturn.weixin.wx_key = plist[ParaNames.Cy_wx_key];
                            pCommandReturn.weixin.wx_appid = plist[ParaNames.Cy_wx_appid];
                            pCommandReturn.weixin.wx_mch_id = plist[ParaNames.Cy_wx_mch_id];
                            pCommandReturn.weixin.wx_sub_mch_id = plist[ParaNames.Cy_wx_sub_mch_id];
                            pCommandReturn.weixin.param_id = "999";
                        }
                        else
                        {

                            pCommandReturn.weixin.wx_stop = "1";
                            pCommandReturn.weixin.wx_mode = "1";
                            pCommandReturn.weixin.wx_key = "";
                            pCommandReturn.weixin.wx_appid = "";
                            pCommandReturn.weixin.wx_mch_id = "";
                            pCommandReturn.weixin.wx_sub_mch_id = "";
                            pCommandReturn.weixin.param_id = "999";
                        }
                        pCommandReturn.zfb = new zfbPara();
                        if (LTPCacheInfo.smCyFaceFeeRule.zfb_enable)
                        {
                            pCommandReturn.zfb.zfb_stop = plist[ParaNames.Cy_zfb_stop];
                            pCommandReturn.zfb.zfb_mode = plist[ParaNames.Cy_zfb_mode];
                            pCommandReturn.zfb.zfb_app_id = plist[ParaNames.Cy_zfb_app_id];
                            pCommandReturn.zfb.zfb_rsa_private_key = plist[ParaNames.Cy_zfb_rsa_private_key];
                            pCommandReturn.zfb.zfb_sys_service_provider_id = plist[ParaNames.Cy_zfb_sys_service_provider_id];
                            pCommandReturn.zfb.param_id = "999";
                        }
                        else
                        {
                            pCommandReturn.zfb.zfb_stop = "1";
                            pCommandReturn.zfb.zfb_mode = "1";
                            pCommandReturn.zfb.zfb_app_id = "";
                            pCommandReturn.zfb.zfb_rsa_private_key = "";
                            pCommandReturn.zfb.zfb_sys_service_provider_id = "";
                            pCommandReturn.zfb.param_id = "999";
                        }
                    }
                    #endregion
                    pCommandReturn.dev_set = new List<devPara>();
                    cyFaceFeeRule bll = new cyFaceFeeRule(LTPCacheInfo.DBName);
                    // Fresh copy of the fee rule by the cached ID; the dev_set entries that follow
                    // match GetMacPara's list one for one.
                    Model.WelleTra.cyFaceFeeRule model = bll.GetModel(LTPCacheInfo.smCyFaceFeeRule.ID);

                    pCommandReturn.dev_set.Add(new devPara("title", model.title, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("customer", "yzt", "000000"));
                    pCommandReturn.dev_set.Add(new devPara("admin_pwd", model.admin_pwd, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("consume_type", model.consume_type.ToString(), "000000"));
                    pCommandReturn.dev_set.Add(new devPara("fix_money", (model.fix_money * 100).ToString(), "000000"));
                    pCommandReturn.dev_set.Add(new devPara("groups", GetGroups(model.groups), "000000"));
                    pCommandReturn.dev_set.Add(new devPara("cardpwd", "0C0C0C0C0C0C", "000000"));
                    pCommandReturn.dev_set.Add(new devPara("per_maxconsume", (model.per_maxconsume * 100).ToString(), "000000"));
                    pCommandReturn.dev_set.Add(new devPara("disp_holding", model.disp_holding.ToString(), "000000"));
                    pCommandReturn.dev_set.Add(new devPara("same_card", model.same_card.ToString(), "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "repeat_face_time", "", false, model.repeat_face_time, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("free_card", model.free_card.ToString(), "000000"));
                    pCommandReturn.dev_set.Add(new devPara("qrcode_passtime", model.qrcode_passtime.ToString(), "000000"));
                    pCommandReturn.dev_set.Add(new devPara("realy_open", "3", "000000"));
                    pCommandReturn.dev_set.Add(new devPara("free_card", model.free_card.ToString(), "000000"));
                    pCommandReturn.dev_set.Add(new devPara("admin_mend_password1", DBUtility.Util.AdminMendPassword, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("admin_mend_password2", DBUtility.Util.AdminMendPassword, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("admin_mend_password3", DBUtility.Util.AdminMendPassword, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("admin_mend_password4", DBUtility.Util.AdminMendPassword, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("admin_mend_password5", DBUtility.Util.AdminMendPassword, "000000"));
                    if (string.IsNullOrEmpty(model.admin_id))
                    {
                        pCommandReturn.dev_set.Add(new devPara("admin_id", "", "000000"));
                    }
                    else
                    {
                        pCommandReturn.dev_set.Add(new devPara("admin_id", model.admin_id, "000000"));
                    }

                    if (string.IsNullOrEmpty(model.admin_card))
                    {
                        pCommandReturn.dev_set.Add(new devPara("admin_card", "", "000000"));
                    }
                    else
                    {
                        pCommandReturn.dev_set.Add(new devPara("admin_card", model.admin_card, "000000"));
                    }

                    pCommandReturn.dev_set.Add(new devPara(2, "off_line_consum_enable", "", model.off_line_consum_enable, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "face_pay_enable", "", model.face_pay_enable, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "cloud_card_enable", "", model.cloud_card_enable, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "card_enable", "", model.card_enable, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "wx_enable", "", model.wx_enable, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "zfb_enable", "", model.zfb_enable, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "enable_consume_password", "", false, model.enable_consume_password, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "restart_type", "", model.restart_type, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("restart_time", model.restart_time, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "realtime_to_offline_out_time", "", false, model.realtime_to_offline_out_time, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "consume_communication_out_time", "", false, model.consume_communication_out_time, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "repeat_face_time", "", false, model.repeat_face_time, "000000"));

                    pCommandReturn.dev_set.Add(new devPara(4, "cosine_default", "", false, -1, model.cosine_default, "000000"));

                    pCommandReturn.dev_set.Add(new devPara(2, "live_test", "", model.live_test, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "sys_dormancy_time", "", false, model.sys_dormancy_time, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "light_work_mode", "", false, 0, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "depth_perception", "", false, model.depth_perception, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(3, "audio", "", false, 120, "000000"));
                    pCommandReturn.dev_set.Add(new devPara("device_total_offline_consumemoney", (model.device_total_offline_consumemoney * 100).ToString(), "000000"));
                    pCommandReturn.dev_set.Add(new devPara("password_number", "6", "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "qrcode_switch", "", model.qrcode_switch, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "pot_test", "", model.pot_test, "000000"));
                    pCommandReturn.dev_set.Add(new devPara(2, "qr_code_pass", "", model.qr_code_pass, "000000"));


                    #region 时间段
                    List<Model.WelleTra.cyCanCi> TimePeriodList = new cyCanCi(LTPCacheInfo.DBName).GetList("", " XH ");
                    pCommandReturn.time_period = new List<timePara>();
                    Model.WelleTra.cyCanCi pcyCanCi = null;
                    // Counts the periods flagged BcEnable, whatever their XH, including codes that
                    // produce no time_period entry.
                    int openenable = 0;
                    for (int i = 0; i < TimePeriodList.Count; i++)
                    {
                        pcyCanCi = TimePeriodList[i];
                        // Counted before the XH check, so an enabled period with a code other than
                        // C001 to C004 still counts.
                        if (pcyCanCi.BcEnable) openenable++;
                        if (pcyCanCi.XH == "C001")
                        {
                            pCommandReturn.time_period.Add(new timePara(pcyCanCi.XH.Replace("C00", ""), pcyCanCi.BeginTime + ":00",
                                       pcyCanCi.EndTime + ":59", "0", 255, model.CCLimit1, Convert.ToInt32(model.CCDE1 * 100), model.CCXFTye1));
                        }
                        else if (pcyCanCi.XH == "C002")
                        {
                            pCommandReturn.time_period.Add(new timePara(pcyCanCi.XH.Replace("C00", ""), pcyCanCi.BeginTime + ":00",
                                      pcyCanCi.EndTime + ":59", "0", 255, model.CCLimit2, Convert.ToInt32(model.CCDE2 * 100), model.CCXFTye2)
                                      );
                        }
                        else if (pcyCanCi.XH == "C003")
                        {
                            pCommandReturn.time_period.Add(new timePara(pcyCanCi.XH.Replace("C00", ""), pcyCanCi.BeginTime + ":00",
                                      pcyCanCi.EndTime + ":59", "0", 255, model.CCLimit3, Convert.ToInt32(model.CCDE3 * 100), model.CCXFTye3));
                        }
                        else if (pcyCanCi.XH == "C004")
                        {
                            // The same midnight-wrap split as in GetMacPara, giving periods "4"
                            // and "5".
                            DateTime BeginTime = DateTime.Parse("2000-01-02 " + pcyCanCi.BeginTime);
                            DateTime EndTime = DateTime.Parse("2000-01-02 " + pcyCanCi.EndTime);
                            if (EndTime > BeginTime)
                            {
                                pCommandReturn.time_period.Add(new timePara(pcyCanCi.XH.Replace("C00", ""), pcyCanCi.BeginTime + ":00",
                                      pcyCanCi.EndTime + ":59", "0", 255, model.CCLimit4, Convert.ToInt32(model.CCDE4 * 100), model.CCXFTye4));
                            }
                            else
                            {
                                pCommandReturn.time_period.Add(new timePara(pcyCanCi.XH.Replace("C00", ""), pcyCanCi.BeginTime + ":00",
                                      "23:59:59", "0", 255, model.CCLimit4, Convert.ToInt32(model.CCDE4 * 100), model.CCXFTye4));
                                pCommandReturn.time_period.Add(new timePara("5", "00:00:01",
                                      pcyCanCi.EndTime + ":59", "0", 255, model.CCLimit4, Convert.ToInt32(model.CCDE4 * 100), model.CCXFTye4));
                            }
                        }
                    }

                    // Employee count for the rule's groups comes from cyCard.GetEmpCount, whose
                    // counting is outside this class.
                    cyCard bllcard = new cyCard(LTPCacheInfo.DBName);
                   int empCount= bllcard.GetEmpCount(model.groups);

                    // restore_record is the employee count times the enabled period count. For
                    // example, 40 employees and 3 enabled periods send 120. It is appended after
                    // all the other dev_set entries.
                    pCommandReturn.dev_set.Add(new devPara(3, "restore_record", "", false, empCount * openenable, "000000"));

                    #endregion

                    #region 人员类别
                    pCommandReturn.emp_type = new List<empType>();
                    Model.WelleTra.empType pempType = null;
                    string[] glist = model.groups.Split(',');
                    for (int i = 0; i < glist.Length; i++)
                    {
                        pempType = new empType(int.Parse(glist[i]), 10000);
                        pCommandReturn.emp_type.Add(pempType);
                    }
                    #endregion
                    // Serialized and patched the same way as GetMacPara, so missing payment blocks
                    // become empty objects.
                    result = Newtonsoft.Json.JsonConvert.SerializeObject(pCommandReturn);

                    result = result.Replace("\"zfb\":null", "\"zfb\": {}").Replace("\"weixin\":null", "\"weixin\": {}");
                }

            }
            catch (Exception ex)
            {
                // Failures are logged under the same message text as GetMacPara, and the method
                // returns "{}".
                DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.heartbeat.ToString(), "heartbeat-GetMacPara-人脸参数异常: " + ex.Message + ex.StackTrace);
            }
            finally { }
            return result;
        }

        /// <summary>
        /// Encodes a comma-separated list of group numbers 1 to 8 as a bitmask where group g sets
        /// bit g-1, returned as decimal text. For "1,3" the slots become "00000101", which is 5. A
        /// group of 0 or above 8 indexes outside the list, and an empty or non-numeric entry fails
        /// int.Parse; either way it throws.
        /// </summary>
        private string GetGroups(string group)
        {
            List<string> list = new List<string>();
            list.Add("0");
            list.Add("0");
            list.Add("0");
            list.Add("0");
            list.Add("0");
            list.Add("0");
            list.Add("0");
            list.Add("0");
            // Repeated groups set the same slot again and leave the value unchanged, so "2,2"
            // gives 2.
            string[] gl = group.Split(',');
            int gp = 0;
            for (int k = 0; k < gl.Length; k++)
            {
                gp = int.Parse(gl[k]);
                // Slot 8-g puts group 1 in the rightmost, least significant position of the binary
                // string.
                list[8 - gp] = "1";
            }

            string s = string.Join("", list.ToArray());
            // Convert.ToInt32 with base 2 reads the eight characters as binary, so the result
            // ranges from 0 to 255.
            return Convert.ToInt32(s, 2).ToString();
        }

        /// <summary>
        /// 获取添加用户命令
        /// </summary>
        /// <param name="sn">设备编码</param>
        /// <returns></returns>
        public string GetAddempsItem(string sn, int devtype, ref bool hasPara)
        {
            // Builds the "addperson" reply from pending 105 rows, keeping only employees who pass
            // the card and photo checks. Rejected rows are marked -100 with a remark and left out
            // of both whitelist and transaction_id. hasPara is true whenever 105 rows existed,
            // even if every row was rejected and the whitelist is empty.
            string result = "{}";
            try
            {
                hasPara = false;
                heartbeat_addperson_ret pCommandReturn = new heartbeat_addperson_ret();
                DataTable dt = DtSelectTop(TOPcount, 105, dtCommand);
                if (dt.Rows.Count > 0)
                {
                    // Groups the cached rule allows, compared as strings with each row's
                    // CardLevel, so "01" does not match "1".
                    string[] GLIST = LTPCacheInfo.smCyFaceFeeRule.groups.Split(',');
                    hasPara = true;
                    //服务启动时加载的水机消费账号缓存同时也会加载水机类型的设备对应的部门信息
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);
                    count += dt.Rows.Count;
                    pCommandReturn.time = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                    pCommandReturn.api = "addperson";
                    pCommandReturn.interval = 10000; //请求的时间间隔  以毫秒为单位,为整数
                    pCommandReturn.noncestr = DBUtility.Util.GenerateRandomNumber(32);
                    pCommandReturn.sign = DBUtility.Util.GetMD5LowerCode(string.Format("{0}{1}{2}", pCommandReturn.time, pCommandReturn.noncestr, LTPCacheInfo.smCyFaceFeeRule.admin_pwd));
                    string ImageUrl = "";
                    string State = "";
                    string CardName = "";
                    string CardLevel = "";
                    int ComID = 0;

                    List<string> transaction_id = new List<string>();

                    pCommandReturn.whitelist = new List<Whitelist>();
                    Whitelist w = null;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // These indexers need the State, CardName and CardLevel columns. A table
                        // without them throws here, outside the row-level try, and the outer catch
                        // returns "{}" for the whole batch.
                        State = dt.Rows[i]["State"].ToString();
                        CardName = dt.Rows[i]["CardName"].ToString();
                        CardLevel = dt.Rows[i]["CardLevel"].ToString();
                        // comid is parsed before the row's try block, so a failure here also ends
                        // the batch rather than marking one row.
                        ComID = int.Parse(dt.Rows[i]["comid"].ToString());
                        #region 判断是否合理的消费对象
                        try
                        {
                            // Checks run in order (card level allowed, card issued, photo bytes
                            // present when photos are required), and each failure writes its own
                            // remark and skips the row.
                            if (!GLIST.Contains(CardLevel))
                            {
                                Updata(-100, ComID, "设备参数未授权该类卡消费");
                                continue;
                            }

                            if (CardName == "")
                            {
                                Updata(-100, ComID, "未发卡");
                                continue;
                            }

                            // Photo bytes are required only when FaceCyMustPhoto is set. With it
                            // set, a row with no bytes never reaches the photo handling below.
                            if ((dt.Rows[i]["ByteData"] == null || dt.Rows[i]["ByteData"] is DBNull) && DBUtility.Util.FaceCyMustPhoto)
                            {
                                Updata(-100, ComID, "无人脸照片");
                                continue;
                            }
                            w = new Whitelist();
                            // The EmpID fills both rec_id and account_id, while emp_id carries the
                            // attendance number selected as user_id.
                            w.rec_id = dt.Rows[i]["EmpID"].ToString();
                            w.emp_id = dt.Rows[i]["user_id"].ToString();
                            w.account_id = dt.Rows[i]["EmpID"].ToString();
                            w.emp_fname = dt.Rows[i]["name"].ToString();
                            w.depart_name = dt.Rows[i]["DeptName"].ToString();
                            w.job_name = dt.Rows[i]["Gangwei"].ToString();
                            w.tel = "";
                            w.sex = "";
                            w.birth_date = "";
                            // Validity date priority: the leave date when FK is true and a leave
                            // date exists, otherwise the card's yxrq date, otherwise valid_date
                            // keeps its default. FK must read as "True" or "False"; anything else
                            // makes bool.Parse throw, and the row is marked through the outer row
                            // catch.
                            if (bool.Parse(dt.Rows[i]["FK"].ToString()) && dt.Rows[i]["LiZhiRq"].ToString() != "")
                            {
                                w.valid_date = dt.Rows[i]["LiZhiRq"].ToString();
                            }
                            else if (dt.Rows[i]["yxrq"].ToString() != "")
                            {
                                w.valid_date = dt.Rows[i]["yxrq"].ToString();
                            }
                            w.level_id = "0";
                            // The card name is sent as the card serial, and the card's single
                            // level becomes a one-bit group mask through GetGroups, for example
                            // level 3 gives "4".
                            w.card_sn = dt.Rows[i]["CardName"].ToString();
                            w.door_right = "";
                            w.groups = GetGroups(dt.Rows[i]["CardLevel"].ToString());
                            w.access_pwd = "0000";
                            w.state = "0";
                            w.twins = "";
                            // Trimmed so a URL of only spaces counts as empty in the checks below.
                            ImageUrl = dt.Rows[i]["ImageUrl"].ToString().Trim();
                            try
                            {
                                if (DBUtility.Util.FaceCyMustPhoto)
                                {
                                    // With photos required and a stored URL, the file is produced
                                    // or reused without deleting it first; the URL becomes BSUrl
                                    // plus the path GenImagePath_Att hands back.
                                    if (ImageUrl != "")
                                    {
                                        // ImageUrl is passed by reference and may be replaced with
                                        // the newly written client path.
                                        Boolean blo = GenImagePath_Att(ref ImageUrl, (byte[])dt.Rows[i]["ByteData"], dt.Rows[i]["EmpID"].ToString(), false);
                                        if (blo == false)
                                        {
                                            Updata(-100, ComID, "照片处理失败GenImagePath_Att");
                                            continue;
                                        }
                                        w.url = DBUtility.Util.BSUrl + ImageUrl;
                                        w.retain_photo = "1";
                                    }
                                    else
                                    {
                                        //判断ByteData；是空的则不传照片路径
                                        byte[] img = (byte[])dt.Rows[i]["ByteData"];
                                        // With no stored URL, only photos longer than 1000 bytes
                                        // are written, deleting any older file first. Smaller ones
                                        // leave the URL empty, and the check after this block then
                                        // rejects the row.
                                        if (img != null && img.Length > 1000)
                                        {
                                            Boolean blo = GenImagePath_Att(ref ImageUrl, (byte[])dt.Rows[i]["ByteData"], dt.Rows[i]["EmpID"].ToString(), true);
                                            if (blo == false)
                                            {
                                                Updata(-100, ComID, "照片处理失败GenImagePath_Att");
                                                continue;
                                            }
                                            w.url = DBUtility.Util.BSUrl + ImageUrl;
                                            w.retain_photo = "1";
                                        }
                                        else
                                        {
                                            // An empty URL with retain_photo "0" marks the entry
                                            // as having no usable photo.
                                            w.url = "";
                                            w.retain_photo = "0";
                                        }
                                    }
                                }
                                else
                                {
                                    //image不为空 则传路径    因为路径存在肯定有图片  不需要验证读取是否成功
                                    if (string.IsNullOrWhiteSpace(ImageUrl))
                                    {
                                        // When photos are optional, a stored URL is passed through
                                        // without touching the file system.
                                        w.url = "";
                                        w.retain_photo = "0";
                                    }
                                    else
                                    {
                                        w.url = DBUtility.Util.BSUrl + ImageUrl;
                                        w.retain_photo = "1";
                                    }
                                }



                            }
                            catch (Exception ex)
                            {
                                // Any photo failure marks the row -100 and skips it, while the
                                // remaining rows are still processed.
                                DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.heartbeat.ToString(), "heartbeat-GetAddempsItem-人脸注册: " + ex.Message);
                                Updata(-100, ComID, "照片处理异常GenImagePath_Att");
                                continue;
                            }
                            finally { }

                            // Final photo gate: with photos required, a row reaches the reply only
                            // if it ended up with a URL.
                            if (DBUtility.Util.FaceCyMustPhoto)
                            {
                                if (string.IsNullOrWhiteSpace(w.url))
                                {
                                    Updata(-100, ComID, "无照片");
                                    continue;
                                }
                            }
                            // Only rows that passed every check are listed, so transaction_id and
                            // whitelist always stay in step.
                            transaction_id.Add(dt.Rows[i]["comid"].ToString());
                            pCommandReturn.whitelist.Add(w);
                        }
                        catch (Exception ex)
                        {
                            // An unexpected error on one row marks it with the exception message
                            // and the loop moves on.
                            DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.heartbeat.ToString(), "heartbeat-GetAddempsItem-人脸注册: " + ex.Message);
                            Updata(-100, ComID, "人员处理异常" + ex.Message);
                        }
                        finally { }
                        #endregion

                    }
                    // Joined after the loop, so an all-rejected batch sends an empty
                    // transaction_id with an empty whitelist.
                    pCommandReturn.transaction_id = string.Join(",", transaction_id.ToArray());
                    result = Newtonsoft.Json.JsonConvert.SerializeObject(pCommandReturn);
                    // The full serialized reply is logged only when WriteDebugLog is on.
                    if (DBUtility.Util.WriteDebugLog)
                        DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.heartbeat.ToString(), "heartbeat-GetAddempsItem-人脸注册: " + result);

                }
            }
            catch (Exception ex)
            {
                DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.heartbeat.ToString(), "heartbeat-GetAddempsItem-人脸注册: " + ex.Message);
            }
            finally { }
            return result;

        }


        /// <summary>
        /// Makes sure EmpID's photo exists as a .jpg under BSPath and returns true when a usable
        /// file is in place. When it writes a new file, ImageUrl is set to the client-relative path
        /// and the database is updated. It returns false in mode "1" and on any exception.
        /// </summary>
        public bool GenImagePath_Att(ref string ImageUrl, byte[] ByteData, string EmpID, bool needDelete)
        {
            bool blo = false;
            string ImagePathServer = "";
            string ImagePathClient = "";
            try
            {
                #region 照片处理
                // Mode "1" never produces photo files, so callers with photos required reject
                // every row there.
                if (SiteAndAttendance == "1") return blo;


                Boolean isFromPerson = false;
                // A stored URL containing ":\" is a local drive path. Its database path is cleared
                // and the file is always rewritten below, even if one exists.
                if (ImageUrl.IndexOf(":\\") >= 0)
                {
                    //表示从人员管理进去 更新图片路径为空 重新生成路径
                    UpdateEmpPhotoEmpty(int.Parse(EmpID));
                    isFromPerson = true;
                }

                DateTime dtNow = DateTime.Now;

                string DBName_code = "";
                // Modes "3" and "4" keep photos in a subfolder named by cache.getDBName_Code,
                // created on first use. Other modes use one flat folder, so file names there are
                // unique only by EmpID.
                if ((SiteAndAttendance == "3" || SiteAndAttendance == "4"))
                {
                    DBName_code = cache.getDBName_Code(SiteAndAttendance, DBName);
                    string Path = string.Format(DBUtility.Util.BSPath + "\\Resources\\RsEmpPhoto\\" + DBName_code);
                    if (!System.IO.Directory.Exists(Path))
                    {
                        System.IO.Directory.CreateDirectory(Path); //不存在则创建
                    }
                    // The server path uses backslashes for the file system, and the client path
                    // uses forward slashes for the URL. For EmpID 12 in a flat folder the client
                    // path is /Resources/RsEmpPhoto/12.jpg.
                    ImagePathServer = Path + string.Format(@"\{0}.jpg", EmpID);
                    ImagePathClient = string.Format(@"/Resources/RsEmpPhoto/{0}/{1}.jpg", DBName_code, EmpID);
                }
                else
                {
                    ImagePathServer = string.Format(DBUtility.Util.BSPath + @"\Resources\RsEmpPhoto\{0}.jpg", EmpID);
                    ImagePathClient = string.Format(@"/Resources/RsEmpPhoto/{0}.jpg", EmpID);
                }

                // needDelete removes an existing file so the check below sees it as missing and
                // writes fresh bytes.
                if (needDelete && System.IO.File.Exists(ImagePathServer))
                {
                    System.IO.File.Delete(ImagePathServer);
                }
                // Writes only when no file exists or a drive path forced a rewrite. An existing
                // file otherwise counts as success, and ImageUrl stays exactly as the caller
                // passed it.
                if (!System.IO.File.Exists(ImagePathServer) || isFromPerson)
                {
                    // FileMode.Create replaces any existing file. Null bytes make the write throw,
                    // which the catch turns into a false result.
                    System.IO.FileStream fs = new System.IO.FileStream(ImagePathServer, System.IO.FileMode.Create);
                    System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs);
                    bw.Write(ByteData);
                    bw.Close();
                    fs.Close();
                    bw.Dispose();
                    // The database path is updated only after the bytes are written, so a failed
                    // write never records a path to a missing file.
                    UpdateEmpPhoto(EmpID, ImagePathClient);
                    ImageUrl = ImagePathClient;
                    blo = true;
                    DBUtility.LogManage.WriteLog11("餐饮照片处理GenImagePath_Att  11", ImagePathClient);
                }
                else
                {
                    // The existing file is reused, and only the log distinguishes this case from a
                    // fresh write.
                    blo = true;
                    DBUtility.LogManage.WriteLog11("餐饮照片处理GenImagePath_Att  22", ImagePathClient);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Errors are logged with the stack trace, and blo stays false.
                DBUtility.LogManage.WriteLog11("餐饮照片处理GenImagePath_Att", "餐饮照片处理GenImagePath_Att 异常:" + ex.Message + ex.StackTrace);
            }
            finally { }

            return blo;
        }

        /// <summary>
        /// 获取删除用户命令
        /// </summary>
        /// <param name="sn">设备编码</param>
        /// <returns></returns>
        public string GetDeleteempsItem(string sn, int devtype, ref bool hasPara)
        {
            // Builds the "delperson" reply from pending 106 rows. Unlike the add reply, every row
            // is included with no checks and none are marked here.
            string result = "{}";
            try
            {
                hasPara = false;
                heartbeat_delperson_ret pCommandReturn = new heartbeat_delperson_ret();
                // The delete rows keep only the columns trimmed for 106, which is all this method
                // reads.
                DataTable dt = DtSelectTop(TOPcount, 106, dtCommand);
                if (dt.Rows.Count > 0)
                {
                    hasPara = true;
                    //服务启动时加载的水机消费账号缓存同时也会加载水机类型的设备对应的部门信息
                    cache.GetCacheHasCommad(SiteAndAttendance, LTPCacheInfo.DeptID, LTPCacheInfo.DBName);


                    count += dt.Rows.Count;
                    pCommandReturn.time = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                    pCommandReturn.api = "delperson";
                    pCommandReturn.interval = 10000; //请求的时间间隔  以毫秒为单位,为整数
                    pCommandReturn.noncestr = DBUtility.Util.GenerateRandomNumber(32);
                    pCommandReturn.sign = DBUtility.Util.GetMD5LowerCode(string.Format("{0}{1}{2}", pCommandReturn.time, pCommandReturn.noncestr, LTPCacheInfo.smCyFaceFeeRule.admin_pwd));

                    List<string> transaction_id = new List<string>();

                    pCommandReturn.whitelist = new List<Whitelist_Delete>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        transaction_id.Add(dt.Rows[i]["comid"].ToString());
                        // Each entry gets EmpID, the attendance number, EmpID again and "0", in
                        // the order the Whitelist_Delete constructor takes them.
                        pCommandReturn.whitelist.Add(new Whitelist_Delete(dt.Rows[i]["EmpID"].ToString(), dt.Rows[i]["user_id"].ToString(), dt.Rows[i]["EmpID"].ToString(), "0"));
                    }
                    pCommandReturn.transaction_id = string.Join(",", transaction_id.ToArray());
                    result = Newtonsoft.Json.JsonConvert.SerializeObject(pCommandReturn);
                }
            }
            catch (Exception ex)
            {
                DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.heartbeat.ToString(), "heartbeat-GetDeleteempsItem-删除人员: " + ex.Message);
            }
            finally { }
            return result;

        }



        /// <summary>
        /// 获取用户权限命令
        /// </summary>
        /// <param name="sn">设备编码</param>
        /// <returns></returns>
        public string GetDevsUser(string sn, int devtype)
        {
            // Serializes any pending 133 rows through getJsonStr with every column kept, since
            // DtSelectTop has no trimming rule for 133. It has no try block and no empty-case
            // shortcut, so it returns whatever getJsonStr produces even for zero rows.
            DataTable dt = DtSelectTop(TOPcount, 133, dtCommand);
            String Adduserright = DBUtility.Util.getJsonStr(dt);
            // Adds the row count, which is zero when nothing is pending.
            count += dt.Rows.Count;
            return Adduserright;

        }



        /// <summary>
        /// Builds the "upgrade" reply from pending 301 rows, pointing the device at
        /// DownloadFaceFeeUrl. Unlike the other reply builders here, it marks its own rows in
        /// cyMacEmp: 1 when a URL is configured, -100 with a remark when it is not.
        /// </summary>
        public string upgradedevs(string sn, int devtype, ref bool hasPara)
        {
            string result = "{}";
            try
            {
                hasPara = false;
                heartbeat_upgrade_ret upgradedevs = new heartbeat_upgrade_ret();
                // 301 rows are trimmed to comid and comtype, which is all the reply needs.
                DataTable dt = DtSelectTop(TOPcount, 301, dtCommand);
                if (dt.Rows.Count > 0)
                {
                    hasPara = true;
                    count += dt.Rows.Count;
                    upgradedevs.time = DBUtility.Util.GetTimeStamp(DateTime.Now, false);
                    upgradedevs.api = "upgrade";
                    upgradedevs.interval = 10000; //请求的时间间隔  以毫秒为单位,为整数
                    upgradedevs.noncestr = DBUtility.Util.GenerateRandomNumber(32);
                    upgradedevs.sign = DBUtility.Util.GetMD5LowerCode(string.Format("{0}{1}{2}", upgradedevs.time, upgradedevs.noncestr, LTPCacheInfo.smCyFaceFeeRule.admin_pwd));


                    List<string> transaction_id = new List<string>();

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        transaction_id.Add(dt.Rows[i]["comid"].ToString());
                    }
                    // The joined ids are reused as the IN list for the string overload of Updata.
                    upgradedevs.transaction_id = string.Join(",", transaction_id.ToArray());


                    #region DownloadFaceFeeUrl
                    // An empty upgrade URL produces a reply with result_code "1" and marks every
                    // listed command as failed.
                    if (DBUtility.Util.DownloadFaceFeeUrl == "")
                    {
                        upgradedevs.url = "";
                        upgradedevs.result_code = "1";
                        upgradedevs.result_msg = "未设置升级文件地址";
                        Updata(-100, upgradedevs.transaction_id, "未设置升级文件地址");
                    }
                    else
                    {
                        upgradedevs.url = DBUtility.Util.DownloadFaceFeeUrl;
                        upgradedevs.result_code = "0";
                        upgradedevs.result_msg = "OK";
                        // With a URL set, all listed commands are marked 1 as soon as the reply is
                        // built, before the device has acted on it.
                        Updata(1, upgradedevs.transaction_id, "获取升级命令成功");
                    }
                    #endregion
                    result = Newtonsoft.Json.JsonConvert.SerializeObject(upgradedevs);
                }
            }
            catch (Exception ex)
            {
                DBUtility.LogManage.WriteLog11(Model.AccessLog.AllLogType.heartbeat.ToString(), "heartbeat-upgradedevs-设备升级: " + ex.Message);
            }
            finally { }
            return result;

        }


        //更新图片路径为空
        public int UpdateEmpPhotoEmpty(int EmpID)
        {
            // Clears the stored photo URL for one employee and returns the affected row count from
            // ExecuteSql.
            string StrSQL = string.Format("UPDATE  [{0}].dbo.RsEmpPhoto set imageurl='' WHERE  empid={1}", DBName, EmpID);
            return DBUtility.DbHelperSQL.ExecuteSql(StrSQL);
        }

        //更新图片路径 + 1
        public int UpdateEmpPhoto(string EmpID, string ImageUrl)
        {
            // Stores the new client path, increments Random and stamps modifytime on the photo
            // row, then stamps editdate and modifytime on the employee row. Both statements run in
            // one ExecuteSql call, which returns the affected row count.
            string StrSQL = string.Format(@"UPDATE  [{0}].dbo.RsEmpPhoto set ImageUrl='{1}',Random=Random+1,modifytime=getdate() WHERE  empid={2};
            UPDATE  [{0}].dbo.empinfo set editdate=getdate(),modifytime=getdate() WHERE  empid={2}; ", DBName, ImageUrl, EmpID);
            return DBUtility.DbHelperSQL.ExecuteSql(StrSQL);
        }

        /// <summary>
        /// Sets one command row's OperSing, remark and OperTime. Single quotes are removed from the
        /// remark, not doubled, so "it's" is stored as "its". A null remark is stored as empty.
        /// </summary>
        public int Updata(int newOperSing, int comid, string mge)
        {
            if (mge == null)
                mge = "";
            // OperTime is written as local time text in yyyy-MM-dd HH:mm:ss form.
            string StrSQLUp = string.Format("UPDATE  [{4}].dbo.cyMacEmp SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID={3}", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName);
            return DBUtility.DbHelperSQL.ExecuteSql(StrSQLUp);
        }
        /// <summary>
        /// Same update for several commands at once. comid is a comma-separated id list such as
        /// "15,16,17", placed directly inside IN(...).
        /// </summary>
        public int Updata(int newOperSing, string comid, string mge)
        {
            if (mge == null)
                mge = "";
            // Every listed row receives the same status, remark and time.
            string StrSQLUp = string.Format("UPDATE  [{4}].dbo.cyMacEmp SET OperSing={0},remark='{1}',OperTime='{2}' WHERE  ID in({3})", newOperSing, mge.Replace("'", ""), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), comid, DBName);
            return DBUtility.DbHelperSQL.ExecuteSql(StrSQLUp);
        }
    }
}
