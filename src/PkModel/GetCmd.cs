/*
 * Reads pending vehicle commands from tb_iocar_cmd for one device, park or lane, and writes their
 * processing results back. The first constructor picks a query from the site mode in
 * SiteAndAttendance and from CmdType. It loads up to TOPcount rows with OperSing=0, in ID order,
 * into dtCommand, or leaves an empty table when the cache check reports no commands. The instance
 * Updata marks a single command. The static Updata and UpdataForAdd mark one ID or a
 * comma-separated list of IDs, and the UpdataHasAdd overloads reset HasAdd for a machine's rows.
 * The static methods paste DBName straight in front of the table name, so callers pass a ready
 * prefix.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using DBUtility;
using Model.ElveDor;
namespace DAL.PkModel
{
    public class GetCmd
    {
        /// <summary>
        /// Mode value taken from DBUtility.Util. "1" selects the per-camera query and an unprefixed
        /// table in the instance Updata; "2", "3" and "4" select the CmdType queries; any other
        /// value leaves dtCommand empty.
        /// </summary>
        string SiteAndAttendance = DBUtility.Util.SiteAndAttendance;
        /// <summary>
        /// Caps the rows loaded per construction through SELECT top, so at most 10 commands come
        /// back in one batch.
        /// </summary>
        private int TOPcount = 10;
        private Model.ElveDor.tb_iocar_dev LTPCacheInfo = null;
        /// <summary>
        ///  远程数据库
        /// </summary>
        protected string DBName = "";

        /// <summary>
        /// Starts as an empty table, so dtCommand is never null, even when no query runs or the
        /// second constructor is used.
        /// </summary>
        protected DataTable dtCommand = new DataTable();
        public int count = 0;

        public GetCmd(tb_iocar_dev _LTPCacheInfo, int CmdType)
        {
            LTPCacheInfo = _LTPCacheInfo;
            string strSql = "";
            if (SiteAndAttendance == "1")
            {
                DBName = _LTPCacheInfo.DBName;
                // Mode 1 passes the camera id to the cache check as an int. int.Parse throws
                // FormatException when cam_id is not a whole number, for example when it is empty.
                if (DAL.ElveDor.Mac.GetCacheHasCommad(SiteAndAttendance, int.Parse(_LTPCacheInfo.cam_id), DBName))
                {
                    // The prefix is built as "name." (for example "Park1." gives
                    // Park1.dbo.tb_iocar_cmd), and an empty DBName gives the current database.
                    // Only non-deleted devices with produceType=1 match. DeptID has no
                    // placeholder, so string.Format ignores it.
                    strSql = string.Format(@"SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,mc.produceType,mp.HasAdd,
                mp.CommandNum,mc.park_id,mc.cam_id,mc.token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                ef.Status,mp.Chepai ,EF.Shenfenzheng,
                ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,'白名单' as chepaitype
                FROM {0}dbo.tb_iocar_cmd mp 
                INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                WHERE mc.produceType=1 AND mc.deleted=0  and mc.cam_id='{1}'  and mp.OperSing=0
                order by  mp.ID", DBName == "" ? "" : DBName + ".", _LTPCacheInfo.cam_id, TOPcount, LTPCacheInfo.DeptID);
                    dtCommand = DbHelperSQL.Query(strSql).Tables[0];
                }
                else
                {
                    dtCommand = new DataTable();
                }
            }
            else if (SiteAndAttendance == "2" || SiteAndAttendance == "3" || SiteAndAttendance == "4")
            {
                DBName = _LTPCacheInfo.DBName;
                // Modes 2 to 4 pass 0 instead of a camera id to the cache check.
                if (DAL.ElveDor.Mac.GetCacheHasCommad(SiteAndAttendance, 0, DBName))
                {
                    strSql = "";
                    // CmdType 0 filters by camera and 1 by park, returning an empty cam_id with no
                    // device join. CmdType 2 filters by park and lane and adds the lane_id and
                    // lane_code columns. All three return the park's M3 value as token, or '' when
                    // it is null.
                    if (CmdType == 0)
                    {
                        strSql = string.Format(@"SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                    mp.CommandNum,mp.park_id,mp.park_code,mc.cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                    ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                    ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype
                    FROM {0}dbo.tb_iocar_cmd mp 
                    INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                    INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                    left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                    WHERE F.deleted=0  and mp.cam_id='{1}'  and mp.OperSing=0
                    order by  mp.ID", DBName == "" ? "" : DBName + ".", _LTPCacheInfo.cam_id, TOPcount);
                    }
                    else if (CmdType == 1)
                    {
                        strSql = string.Format(@"SELECT top {2}  mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                    mp.CommandNum,mp.park_id,mp.park_code,'' AS cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                    ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                    ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype
                    FROM {0}dbo.tb_iocar_cmd mp 
                    INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                    left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                    WHERE F.deleted=0  and mp.park_id='{1}'  and mp.OperSing=0
                    order by  mp.ID"
                            , DBName == "" ? "" : DBName + "."
                            , _LTPCacheInfo.park_id
                            , TOPcount
                            );
                    }
                    else if (CmdType == 2)
                    {
                        // Placeholder order differs from the other queries here: {1} is TOPcount,
                        // {2} the park and {3} the lane. Rows whose lane has no ParkLane category
                        // entry drop out through the inner join.
                        strSql = string.Format(@"SELECT top {1} mp.EmpID, mp.ID AS comid,mp.EmpName AS name,1 AS produceType,mp.HasAdd,
                        mp.CommandNum,mp.park_id,mp.park_code,mc.cam_id,isnull(F.M3,'') AS token,CONVERT(VARCHAR(16), mp.Start_date,120) AS Start_date,CONVERT(VARCHAR(16), mp.End_date,120) AS End_date,
                        ef.Status,mp.Chepai ,EF.Shenfenzheng, ef.RuzhiRq,ef.LiZhiRq,
                        ef.FK,isnull(ef.ShoujiHaoma,'')  AS ShoujiHaoma,ef.chepaitype,mc.lane_id,H.CategoryCode AS lane_code
                        FROM {0}dbo.tb_iocar_cmd mp 
                        INNER JOIN {0}dbo.tb_iocar_dev mc ON mp.MachineID=mc.ID
                        INNER JOIN {0}dbo.AllCategory F ON F.CategoryID=mp.park_id AND F.GroupName='ParkType'
                        INNER JOIN {0}dbo.AllCategory H ON H.CategoryID=mc.lane_id AND H.GroupName='ParkLane'
                        left JOIN {0}dbo.EmpInfo ef  ON mp.EmpID=ef.EmpId 
                        WHERE F.deleted=0  and mp.park_id='{2}'  and mc.lane_id='{3}' AND  mp.OperSing=0
                        order by  mp.ID"
                                    , DBName == "" ? "" : DBName + "."
                                    , TOPcount
                                    , _LTPCacheInfo.park_id
                                    , _LTPCacheInfo.lane_id
                                    );
                    }
                    // Takes the first result set returned by the query helper.
                    dtCommand = DbHelperSQL.Query(strSql).Tables[0];
                }
                else
                {
                    dtCommand = new DataTable();
                }
            }
            else
            {
                dtCommand = new DataTable();
            }
        }

        /// <summary>
        /// Sets only the database prefix and runs no query, so dtCommand stays empty. Used when the
        /// caller only needs the instance Updata.
        /// </summary>
        public GetCmd(string dbNameStr)
        {
            DBName = dbNameStr;
        }

        /// <summary>
        /// Sets OperSing, remark and OperTime for one command ID. In mode 1 it always targets
        /// dbo.tb_iocar_cmd in the current database, whatever DBName holds. In other modes an empty
        /// DBName gives the bare table, "X.dbo." is used as is, and "Park1" becomes "[Park1].dbo.".
        /// OperTime is the local clock formatted to the second.
        /// </summary>
        public int Updata(int newOperSing, string comid, string mge)
        {
            if (mge == null)
                mge = "";
            string strSql1 = "";
            if (SiteAndAttendance.Equals("1"))
            {
                strSql1 = string.Format(@"UPDATE  dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}' WHERE  ID=@ID",
            newOperSing, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
            {
                // GetCmd(dbNameStr) keeps a ready "[name].dbo." prefix; the first constructor keeps
                // the bare database name.
                strSql1 = string.Format(@"UPDATE  {2}tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}' WHERE  ID=@ID",
              newOperSing, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), string.IsNullOrEmpty(DBName) || DBName.EndsWith(".") ? DBName : "[" + DBName + "].dbo.");
            }
            // Single quotes are stripped from the remark before binding, so "it's done" is stored
            // as "its done".
            SqlParameter[] parameters = {
                    new SqlParameter("@remark", mge.Replace("'", "")),
                    new SqlParameter("@ID", comid)};
            return DbHelperSQL.ExecuteSql(strSql1, parameters);
        }

        private static string BuildIdParameters(string comid, List<SqlParameter> parameters)
        {
            string[] ids = comid.Split(',');
            string[] names = new string[ids.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                names[i] = "@ID" + i;
                parameters.Add(new SqlParameter(names[i], ids[i].Trim()));
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// DBName is placed directly before tb_iocar_cmd, so it must already end in a schema prefix
        /// such as "[Park1].dbo.", or be empty.
        /// </summary>
        public static int Updata(int newOperSing, string comid, string mge, string DBName)
        {
            try
            {
                string strSql1 = "";
                if (mge == null)
                    mge = "";
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@remark", mge.Replace("'", "")));
                // IndexOf > 0 requires a comma after the first character. Both "5" and ",5" take
                // the single-ID branch, and ",5" is bound whole as @ID.
                if (comid.IndexOf(',') > 0)
                {
                    strSql1 = string.Format(@"UPDATE  {3}tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}' WHERE  ID in({2}) ",
            newOperSing, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), BuildIdParameters(comid, parameters), DBName);

                }
                else
                {
                    strSql1 = string.Format(@"UPDATE  {2}tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}' WHERE  ID=@ID",
              newOperSing, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DBName);
                    parameters.Add(new SqlParameter("@ID", comid));
                }
                return DbHelperSQL.ExecuteSql(strSql1, parameters.ToArray());
            }
            catch (Exception)
            {
                // Any exception, including a database failure, returns 0. That is the same result
                // as matching no rows, so callers cannot tell the two apart.
                return 0;
            }
        }

        /// <summary>
        /// Unlike the static Updata, this appends "dbo." itself, so DBName here is "Park1." or
        /// empty. HasAdd becomes 1 only when newOperSing is 1 and 0 for any other value.
        /// </summary>
        public static int UpdataForAdd(int newOperSing, string comid, string mge, string DBName)
        {
            try
            {
                string strSql1 = "";
                if (mge == null)
                    mge = "";
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@remark", mge.Replace("'", "")));
                if (comid.IndexOf(',') > 0)
                {
                    strSql1 = string.Format(@"UPDATE  {3}dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}',HasAdd={4} WHERE  ID in({2}) ",
            newOperSing, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), BuildIdParameters(comid, parameters), DBName
            , newOperSing == 1 ? 1 : 0);

                }
                else
                {
                    strSql1 = string.Format(@"UPDATE  {2}dbo.tb_iocar_cmd SET OperSing={0},remark=@remark,OperTime='{1}',HasAdd={3}  WHERE  ID=@ID",
              newOperSing, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DBName
              , newOperSing == 1 ? 1 : 0);
                    parameters.Add(new SqlParameter("@ID", comid));
                }
                return DbHelperSQL.ExecuteSql(strSql1, parameters.ToArray());
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Undoes SQL literal quoting in each plate before binding. For example, "N'AB''C'" loses
        /// the N, then the outer quotes, and doubled quotes collapse, giving AB'C. A plain "ABC"
        /// passes through unchanged. The N is stripped only when at least three characters remain.
        /// </summary>
        private static string BuildChepaiParameters(string chepai, List<SqlParameter> parameters)
        {
            string[] items = chepai.Split(',');
            string[] names = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                string value = items[i].Trim();
                if (value.Length >= 3 && (value[0] == 'N' || value[0] == 'n') && value[1] == '\'')
                    value = value.Substring(1);
                if (value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'')
                    value = value.Substring(1, value.Length - 2).Replace("''", "'");
                names[i] = "@Chepai" + i;
                parameters.Add(new SqlParameter(names[i], value));
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// Sets HasAdd to 0 on this machine's rows whose Chepai matches any plate in the comma
        /// list. MachineID is formatted in directly as an int.
        /// </summary>
        public static int UpdataHasAdd(int newOperSing,  int MachineID,string Chepai,  string DBName)
        {
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                string strSql1 = string.Format(@"UPDATE  {0}tb_iocar_cmd SET  HasAdd={1} WHERE   MachineID={2} AND Chepai in({3}) ",
            DBName ,0, MachineID
             , BuildChepaiParameters(Chepai, parameters));
                return DbHelperSQL.ExecuteSql(strSql1, parameters.ToArray());
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Sets HasAdd to 0 on every command row of the machine, whatever its plate or OperSing.
        /// </summary>
        public static int UpdataHasAdd(int newOperSing, int MachineID, string DBName)
        {
            try
            {
                string strSql1 = string.Format(@"UPDATE  {0}tb_iocar_cmd SET  HasAdd={1} WHERE   MachineID={2} "
            , DBName, 0, MachineID);
                return DbHelperSQL.ExecuteSql(strSql1);
            }
            catch (Exception)
            {
                return 0;
            }
        }

    }
}
