/*
 * Pulls pending rows from the UserRecord and DevicRecord tables into static lists on
 * Model.CountriesFace.PulicResultData, and throttles updates of device access times. Each loader
 * reads every row with State 0 in AddTime order, turns it into a UserDataList item, and logs and
 * skips rows that fail to convert. AddMacTime records device contacts in the static dicMac
 * dictionary and flags a device when its last write is older than the configured interval.
 * UpdateConTime then writes AccessTime for flagged devices and restarts their interval.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DAL.CountriesFace
{
    /// <summary>
    /// 时时分析内存中的数据
    /// </summary>
    public class CheckMemorySpam
    {
        /// <summary>
        /// 获取db中用户下发指令数据
        /// </summary>
        public void GetDBUserCmdData()
        {
            // Rows are read but their State is not changed here, so each call appends every
            // pending row to the static list again.
            string Sql = "select *  from  UserRecord where State =0 order by AddTime ";
            var drdt = DBUtility.DbHelperSQL.Query(Sql).Tables[0];
            System.Data.DataRow dr = null;
            if (drdt.Rows.Count > 0)
            {
                Model.CountriesFace.UserDataList userCmdData = null;
                for (var i = 0; i < drdt.Rows.Count; i++)
                {
                    dr = drdt.Rows[i];
                    try
                    {
                        userCmdData = new Model.CountriesFace.UserDataList();
                        userCmdData.TaskID = dr["TaskID"].ToString();
                        userCmdData.State = int.Parse(dr["State"].ToString());
                        userCmdData.JsonText = dr["JsonText"].ToString();
                        userCmdData.DeviceNumbe = dr["DeviceNumber"].ToString();
                        userCmdData.CmdType = int.Parse(dr["CmdType"].ToString());
                        userCmdData.AddTime = Convert.ToDateTime(dr["AddTime"].ToString());
                        userCmdData.Account = dr["Account"].ToString();
                        // The item is added only after every field converts. A row that fails
                        // parsing leaves nothing in the list and goes to the text log with a
                        // date-prefixed message.
                        Model.CountriesFace.PulicResultData.UserDataList.Add(userCmdData);
                    }
                    catch (Exception ex)
                    {
                        Model.CountriesFace.PulicResultData pulicResult = new Model.CountriesFace.PulicResultData();
                        pulicResult.AddLgoToTXT(DateTime.Now.ToString("yyyyMMdd") + "获取数据库中用户下发指令数据", ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// 获取执行结果 
        /// </summary>
        public void GetDBExecutionData()
        {
            string Sql = "select   *  from  DevicRecord where State=0 order by AddTime";
            var drdt = DBUtility.DbHelperSQL.Query(Sql).Tables[0];
            System.Data.DataRow dr = null;
            if (drdt.Rows.Count > 0)
            {
                // This first instance is replaced at the top of each iteration before it is used.
                Model.CountriesFace.UserDataList userCmdData = new Model.CountriesFace.UserDataList();
                for (var i = 0; i < drdt.Rows.Count; i++)
                {
                    dr = drdt.Rows[i];
                    try
                    {
                        userCmdData = new Model.CountriesFace.UserDataList();
                        userCmdData.TaskID = dr["TaskID"].ToString();
                        userCmdData.State = int.Parse(dr["State"].ToString());
                        userCmdData.JsonText = dr["JsonText"].ToString();
                        userCmdData.DeviceNumbe = dr["DeviceNumber"].ToString();
                        userCmdData.CmdType = int.Parse(dr["CmdType"].ToString());
                        userCmdData.AddTime = Convert.ToDateTime(dr["AddTime"].ToString());
                        // Same mapping as GetDBUserCmdData but without Account, appended to the
                        // static ExecutionResult list.
                        Model.CountriesFace.PulicResultData.ExecutionResult.Add(userCmdData);
                    }
                    catch (Exception ex)
                    {
                        Model.CountriesFace.PulicResultData pulicResult = new Model.CountriesFace.PulicResultData();
                        pulicResult.AddLgoToTXT(DateTime.Now.ToString("yyyyMMdd") + "获取数据库种设备执行的数据", ex.Message);
                    }
                }
            }
        }
        #region 更新mac连接时间
        /// <summary>
        /// 需要更新的信息
        /// </summary>
        public static Dictionary<string, MacTimeInfo> dicMac = new Dictionary<string, MacTimeInfo>();
        /// <summary>更新缓存
        /// 
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public void AddMacTime(Model.CountriesFace.Device device)
        {
            // Entries are keyed by DeviceNumber in the static dicMac shared by all instances. The
            // stored time dte is the last database write, not the last contact, and only
            // UpdateConTime advances it.
            DateTime time = System.DateTime.Now;
            if (dicMac.ContainsKey(device.DeviceNumber))
            {
                MacTimeInfo info = dicMac[device.DeviceNumber];
                // min comes from the MacTime app setting and is 5 when the setting is absent; a
                // non-numeric value makes int.Parse throw when the class initializes. With min 5
                // and dte 10:00, a contact at 10:03 leaves update false, while one at 10:06 sets
                // it and stores the newest device object.
                if (info.dte.AddMinutes(min) < time)
                {
                    dicMac[device.DeviceNumber].update = true;
                    dicMac[device.DeviceNumber].device = device;
                }
                else
                {
                    dicMac[device.DeviceNumber].update = false;
                }
            }
            else
            {
                // A device seen for the first time is flagged at once, with dte set to now.
                dicMac.Add(device.DeviceNumber, new MacTimeInfo(device, time, true));
            }
        }
        /// <summary>
        /// 每 MacTime分钟 更新
        /// </summary>
        private static int min = ConfigurationManager.AppSettings["MacTime"] == null ? 5 : int.Parse(ConfigurationManager.AppSettings["MacTime"]);
        /// <summary>
        /// 更新连接时间
        /// </summary>
        public void UpdateConTime()
        {
            MacTimeInfo info;
            string sql;
            // Only properties of the stored MacTimeInfo objects change inside the loop, not the
            // dictionary itself, so enumerating Keys is not invalidated.
            foreach (var item in dicMac.Keys)
            {
                info = dicMac[item];
                if (info.update)
                {
                    sql = "update Device set AccessTime=GETDATE() where DeviceNumber=@DeviceNumber and DeleteState=1 ";
                    // AccessTime takes the server's GETDATE(), and only rows with DeleteState=1
                    // are touched. A null DeviceNumber is sent as DBNull.
                    DBUtility.DbHelperSQL.ExecuteSql(sql, new SqlParameter("@DeviceNumber", (object)info.device.DeviceNumber ?? DBNull.Value));
                    // Clearing the flag and restarting dte at local time means the device is
                    // written again only after another min minutes pass and AddMacTime flags it.
                    info.update = false;
                    info.dte = DateTime.Now;
                }

            }
        }
        #endregion
    }

    /// <summary>
    /// Mutable per-device entry in dicMac. Because it is a class, changes made through dicMac[key]
    /// or through a local reference alter the stored entry.
    /// </summary>
    public class MacTimeInfo
    {

        private bool _update;
        /// <summary>
        /// 是否需要更新
        /// </summary>
        public bool update
        {
            get { return _update; }
            set { _update = value; }
        }
        private DateTime _dte;
        /// <summary>
        /// mac最后通讯时间
        /// </summary>
        public DateTime dte
        {
            get { return _dte; }
            set { _dte = value; }
        }
        private Model.CountriesFace.Device _device;
        /// <summary>
        /// 设备数据
        /// </summary>
        public Model.CountriesFace.Device device
        {
            get { return _device; }
            set { _device = value; }
        }

        public MacTimeInfo(Model.CountriesFace.Device device, DateTime dte, bool update)
        {
            this.update = update;
            this.dte = dte;
            this.device = device;
        }
    }
}
