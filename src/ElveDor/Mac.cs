/*
 * Keeps a cached list of camera devices and looks them up by cam_id or by token, rebuilding the
 * list from the database whenever a lookup misses or finds no cached list. The SiteAndAttendance
 * mode string decides which table or view is read and how each device is tied to a database name
 * and enterprise code. The first local load of a database also runs one-time schema checks
 * (IniSql) before the list is stored. The same DataCache store also holds the site database name,
 * a per-database "commands waiting" flag and per-department employee lists, each under its own key
 * with an absolute expiry between 90 seconds and three hours. Employees are matched by Kaoqinhao
 * or Shenfenzheng, and the cached department list is tried before a direct query.
 */
using DBUtility;
using LTP.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace DAL.ElveDor
{
    /// <summary>
    /// Mac 的摘要说明
    /// </summary>
    public static class Mac
    {
        /// <summary>
        /// Cache key for the device list; Setcache writes it, GetCache and GetCacheByToken read it,
        /// and ReSetMacCache overwrites it to force a reload.
        /// </summary>
        public static readonly string Macdata = "ElveDor_Macdata";

        /// <summary>
        /// 更新摄像头
        /// </summary>
        /// <param name="type">0本地摄像头1车辆云的摄像头</param>
        public static void Setcache(int type)
        {
            // Builds the whole device list in one pass and replaces the cache entry; the mode
            // picks the query. Modes 1 and 2 read tb_iocar_dev with no filter, so deleted rows are
            // kept, and mode 2 reports DeptID as 0. Modes 3 and 4 read the vv_tb_iocar_dev view
            // with Deleted=0 and one db_name excluded, and also load the Enterprise table to map
            // each row's database name to a code.
            var siteAndAttendance = DBUtility.Util.SiteAndAttendance;
            // Database name given to every device in modes 1 and 2, and the name passed to IniSql.
            string dbName = cache.GetDBName();
            List<Model.ElveDor.tb_iocar_dev> cc = new List<Model.ElveDor.tb_iocar_dev>();
            string MacCmdSql = "";
            string dbSql = "";
            DataTable dtDb = null;
            switch (siteAndAttendance)
            {
                case "1":
                    MacCmdSql = @"SELECT '' as [db_name],DeptID, id, park_id,lane_id, cam_name, cam_id, cam_ip, [version], remark, produceType, deleted, deleteDate, addtime,token
                    FROM tb_iocar_dev ";
                    break;

                case "2":
                    MacCmdSql = @"SELECT '' as [db_name],0 as DeptID,id, park_id,lane_id, cam_name, cam_id, cam_ip, [version], remark, produceType, deleted, deleteDate, addtime,token
                    FROM tb_iocar_dev ";
                    break;

                case "3":
                    MacCmdSql = @"select [db_name],0 as DeptID,id, park_id,lane_id, cam_name, cam_id, cam_ip, [version], remark, produceType, deleted, deleteDate, addtime,token
                    from vv_tb_iocar_dev m where [db_name] !='E1000'  and m.Deleted=0 ";
                    dbSql = @"select Code,DBName from dbo.Enterprise";
                    // dtDb is loaded only in modes 3 and 4; the per-row branch below checks both
                    // that it is not null and the mode.
                    dtDb = DbHelperSQL.Query(dbSql).Tables[0];
                    break;

                case "4":
                    MacCmdSql = @"select [db_name],0 as DeptID,id, park_id,lane_id, cam_name, cam_id, cam_ip, [version], remark, produceType, deleted, deleteDate, addtime,token
                    from vv_tb_iocar_dev m where [db_name] !='E1000'  and m.Deleted=0 ";
                    dbSql = @"select Code,DBName from dbo.Enterprise";
                    dtDb = DbHelperSQL.Query(dbSql).Tables[0];
                    break;
            }
            // id and produceType go through int.Parse, so a null or non-numeric value throws out
            // of Setcache before the cache is written, leaving the previous entry in place.
            DataTable dtMac = DbHelperSQL.Query(MacCmdSql).Tables[0];
            DataRow dr = null;
            DataRow[] drDb = null;
            if (dtMac.Rows.Count > 0)
            {
                Model.ElveDor.tb_iocar_dev ed = new Model.ElveDor.tb_iocar_dev();
                for (int i = 0; i < dtMac.Rows.Count; i++)
                {
                    dr = dtMac.Rows[i];

                    ed = new Model.ElveDor.tb_iocar_dev();
                    ed.id = int.Parse(dr["id"].ToString());
                    ed.park_id = dr["park_id"].ToString();
                    ed.lane_id = dr["lane_id"].ToString();
                    ed.cam_name = dr["cam_name"].ToString();
                    ed.cam_id = dr["cam_id"].ToString();
                    ed.version = dr["version"].ToString();
                    ed.remark = dr["remark"].ToString();
                    ed.token = dr["token"].ToString();
                    ed.produceType = int.Parse(dr["produceType"].ToString());
                    // DeptID is read from the row only in mode 1; other modes keep the model's
                    // default.
                    if (siteAndAttendance.Equals("1"))
                    {
                        ed.DeptID = int.Parse(dr["DeptID"].ToString());
                    }

                    // CustomCode starts empty and is filled only in modes 3 and 4.
                    ed.CustomCode = "";
                    ed.SiteAndAttendance = siteAndAttendance;
                    if (dtDb != null && (siteAndAttendance == "4" || siteAndAttendance == "3"))
                    {
                        ed.DBName = dr["db_name"].ToString();
                        // Finds the Enterprise row for this database name. A device whose database
                        // has no Enterprise entry is skipped entirely, so it never reaches the
                        // cache and every lookup for its camera misses.
                        drDb = dtDb.Select(string.Format("DBName='{0}'", ed.DBName));
                        if (drDb.Length > 0)
                        {
                            ed.CustomCode = drDb[0]["Code"].ToString();
                        }
                        else
                        {
                            //没有对应库就跳过
                            continue;
                        }
                    }
                    else
                    {
                        // Local modes tie every device to the site's own database.
                        ed.DBName = dbName;
                    }
                    if (!string.IsNullOrEmpty(ed.DBName))
                    {
                        // A DBName of Park01 gives "[Park01].dbo.", a prefix for qualifying table
                        // names in that database. An empty DBName leaves DBNameStr at the model's
                        // default.
                        ed.DBNameStr = string.Format("[{0}].dbo.", ed.DBName);
                    }

                    cc.Add(ed);
                }
            }
            else
            {
            }

            // Schema checks run only for type 0 loads in modes 1 and 2, and they run before the
            // cache entry is written, so the lookup that triggers the load waits for them. IniSql
            // itself skips a database it has already handled.
            if (type == 0 && (siteAndAttendance == "1" || siteAndAttendance == "2"))
            {
                IniSql(dbName, siteAndAttendance);
            }
            // Absolute expiry five minutes out with no sliding window; once it passes, the next
            // lookup finds no list and rebuilds it.
            DataCache.SetCache(Macdata, cc, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
        }

        /// <summary>
        /// Forces a reload by writing an empty list whose expiry is already past. Whether the store
        /// then returns nothing or that empty list, both lookups treat it as a cold cache and call
        /// Setcache.
        /// </summary>
        public static void ReSetMacCache()
        {
            List<Model.ElveDor.tb_iocar_dev> cc = new List<Model.ElveDor.tb_iocar_dev>();
            DataCache.SetCache(Macdata, cc, DateTime.Now.AddMinutes(-1), TimeSpan.Zero);
        }

        /// <summary>
        /// 根据头标签 获取缓存
        /// </summary>
        /// <param name="cam_id"></param>
        /// <param name="DevregInfo"></param>
        /// <returns></returns>
        public static Model.ElveDor.tb_iocar_dev GetCache(string cam_id, Model.ElveDor.get_device.Data DevregInfo)
        {
            var siteAndAttendance = DBUtility.Util.SiteAndAttendance;
            string dbN = cache.GetDBName();
            string MacCmdSql = "";
            List<Model.ElveDor.tb_iocar_dev> cc = new List<Model.ElveDor.tb_iocar_dev>();
            // The cached object is cast straight to the list type; a missing entry casts to null,
            // which the check below handles as a cold cache.
            var objMac = DataCache.GetCache(Macdata);
            cc = (List<Model.ElveDor.tb_iocar_dev>)(objMac);
            Model.ElveDor.tb_iocar_dev ed = null;
            if (cc != null && cc.Count > 0)
            {
                // Exact, case-sensitive match on cam_id; if two devices share an id, the first in
                // load order wins.
                var Dev = cc.Where(c => c.cam_id.Equals(cam_id)).FirstOrDefault();
                if (Dev != null)
                {
                    ed = Dev;
                }
                else
                {
                    // On a miss the cache is rebuilt from the database and looked up again; a
                    // cam_id still unknown is recorded in tb_iocar_dev_sn, so unregistered cameras
                    // leave a trace even when no device is returned.
                    Setcache(0);
                    cc = (List<Model.ElveDor.tb_iocar_dev>)DataCache.GetCache(Macdata);
                    ed = cc.Where(c => c.cam_id.Equals(cam_id)).FirstOrDefault();
                    if (ed == null) SaveSn(cam_id);
                }
            }
            else
            {
                // Cold cache: rebuild with type 0, so IniSql may run, then search once. A miss
                // records the id and returns null.
                var cch = new List<Model.ElveDor.tb_iocar_dev>();
                Setcache(0);
                var objMac1 = DataCache.GetCache(Macdata);
                cch = (List<Model.ElveDor.tb_iocar_dev>)(objMac1);
                ed = cch.Where(c => c.cam_id.Equals(cam_id)).FirstOrDefault();
                if (ed == null)
                {
                    SaveSn(cam_id);
                    return null;
                }
            }
            return ed;
        }

        /// <summary>
        /// 根据令牌 获取缓存
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static Model.ElveDor.tb_iocar_dev GetCacheByToken(string token)
        {
            var siteAndAttendance = DBUtility.Util.SiteAndAttendance;
            List<Model.ElveDor.tb_iocar_dev> cc = new List<Model.ElveDor.tb_iocar_dev>();
            // Same list as GetCache, searched on token. Tokens come from ToString, so a database
            // null is stored as an empty string, and an empty token argument can match such a
            // device.
            var objMac = DataCache.GetCache(Macdata);
            cc = (List<Model.ElveDor.tb_iocar_dev>)(objMac);
            Model.ElveDor.tb_iocar_dev ed = null;
            if (cc != null && cc.Count > 0)
            {
                var Dev = cc.Where(c => c.token.Equals(token)).FirstOrDefault();
                if (Dev != null)
                {
                    ed = Dev;
                }
                else
                {
                    // A token miss reloads the cache, with type 1 so no schema checks run, and
                    // looks again. It does not record the token the way GetCache records a cam_id.
                    Setcache(1);
                    cc = (List<Model.ElveDor.tb_iocar_dev>)DataCache.GetCache(Macdata);
                    ed = cc.Where(c => c.token.Equals(token)).FirstOrDefault();
                }
            }
            else
            {
                var cch = new List<Model.ElveDor.tb_iocar_dev>();
                // The cold-cache reload also uses type 1, and a miss returns null without
                // recording the token.
                Setcache(1);
                var objMac1 = DataCache.GetCache(Macdata);
                cch = (List<Model.ElveDor.tb_iocar_dev>)(objMac1);
                ed = cch.Where(c => c.token.Equals(token)).FirstOrDefault();
            }
            return ed;
        }

        /// <summary>
        /// 记录摄像头sn
        /// </summary>
        /// <param name="sn"></param>
        private static void SaveSn(string sn)
        {
            // Quotes in the id are doubled before it is formatted into the statement. The
            // if-not-exists guard skips the insert when a row for the id already exists. Any
            // database error is swallowed, so a lookup never fails because of this write. The
            // table name is unqualified, so the row goes to the connection's current database.
            try
            {
                string sql = string.Format(@"if not exists(select 8 from dbo.tb_iocar_dev_sn where cam_id='{0}') INSERT INTO dbo.tb_iocar_dev_sn ( cam_id )VALUES ( '{0}' )", sn == null ? null : sn.Replace("'", "''"));
                DbHelperSQL.ExecuteSql(sql);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Database names IniSql has finished with in this process; being static, the list lasts as
        /// long as the application domain. An empty string is a valid entry and stands for the
        /// unprefixed case.
        /// </summary>
        private static List<string> hasIniSqlDB = new List<string>();

        /// <summary>
        /// 检查库需要更新
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="SiteAndAttendance"></param>
        public static void IniSql(string dbName, string SiteAndAttendance)
        {
            // Each of the five steps has its own IF NOT EXISTS guard and its own try, so reruns
            // change nothing and one failing step does not stop the others. The name is added at
            // the end whether or not the steps succeeded, so later calls do not retry a failed
            // step.
            if (!hasIniSqlDB.Contains(dbName))
            {
                string sql = "";
                try
                {
                    // Prefix rule shared by all five steps: an empty name leaves objects
                    // unqualified; otherwise Park01 becomes "[Park01].", turning
                    // dbo.tb_iocar_history into [Park01].dbo.tb_iocar_history.
                    sql = string.Format(@"IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'tb_iocar_dev_sn') AND type in (N'u'))
	                    BEGIN
		                   CREATE TABLE  {0}dbo.tb_iocar_dev_sn
                            (
                            id INT NOT NULL IDENTITY,
                            cam_id VARCHAR(36) NOT NULL DEFAULT(''),
                            addtime DATETIME NOT NULL  DEFAULT(GETDATE())
                            )
	                    END", dbName == "" ? "" : "[" + dbName + "].");
                    DbHelperSQL.ExecuteSql(sql);
                }
                catch (Exception ex)
                { }
                try
                {
                    // The column check finds the table id in sysobjects and the column in
                    // syscolumns, both through the same prefix, so the check and the ALTER address
                    // the same database.
                    sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='tb_iocar_history') and name= 'car_color' )
                        BEGIN
                        ALTER TABLE {0}dbo.tb_iocar_history ADD car_color  VARCHAR(32)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }
                try
                {
                    sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='tb_iocar_history') and name= 'vehicle_type' )
                        BEGIN
                        ALTER TABLE {0}dbo.tb_iocar_history ADD vehicle_type  VARCHAR(32)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }
                try
                {
                    sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='tb_iocar_history') and name= 'plate_color' )
                        BEGIN
                        ALTER TABLE {0}dbo.tb_iocar_history ADD plate_color  VARCHAR(32)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }
                try
                {
                    // Because the new column is NOT NULL with a default, SQL Server fills existing
                    // history rows with 1 when the column is added.
                    sql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='tb_iocar_history') and name= 'is_whitelist' )
                        BEGIN
                        ALTER TABLE {0}dbo.tb_iocar_history ADD is_whitelist INT NOT NULL DEFAULT(1)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                    DbHelperSQL.ExecuteSqlLongTime(sql);
                }
                catch (Exception ex)
                { }

                hasIniSqlDB.Add(dbName);
            }
        }

        /// <summary>
        /// Two process-wide maps from a string key to a flag, open to any caller. Dictionary does
        /// no locking of its own.
        /// </summary>
        public static class TimerTaskLock
        {
            public static Dictionary<string, bool> dbLock = new Dictionary<string, bool>();
            public static Dictionary<string, bool> dbLockFK = new Dictionary<string, bool>();
        }

        /// <summary>
        /// The site database name is cached for three hours under SiteDBName. An empty name counts
        /// as a miss, so while DbHelperSQL.GetDBName returns empty, every call queries again.
        /// </summary>
        public static string GetDBName()
        {
            string CacheDBName = "";
            string CacheName = "SiteDBName";
            var obj = DataCache.GetCache(CacheName);
            if (obj != null && obj.ToString() != "")
            {
                CacheDBName = (string)obj;
            }
            else
            {
                CacheDBName = DbHelperSQL.GetDBName();
                DataCache.SetCache(CacheName, CacheDBName, DateTime.Now.AddHours(3), TimeSpan.Zero);
            }
            return CacheDBName;
        }

        /// <summary>
        /// The key is built from mode, department and database name: "3", 0, "Park01" gives
        /// CacheComand_3_0_Park01. It must match GetCacheHasCommad's key exactly to clear that
        /// flag.
        /// </summary>
        public static void RemoveCacheHasCommad(string rSiteAndAttendance, int DeptID, string rDBName)
        {
            string CacheName = $@"CacheComand_{rSiteAndAttendance}_{DeptID}_{rDBName}";
            DataCache.SetCache(CacheName, null, DateTime.Now.AddMinutes(-1), TimeSpan.Zero);
        }

        public static bool GetCacheHasCommad(string rSiteAndAttendance, int DeptID, string rDBName)
        {
            string CacheName = $@"CacheComand_{rSiteAndAttendance}_{DeptID}_{rDBName}";
            var obj = DataCache.GetCache(CacheName);
            // has starts true, so if the count query throws, nothing is cached, the caller is told
            // commands may be waiting, and the next call queries again.
            bool has = true;
            if (obj != null)
            {
                has = (bool)obj;
            }
            else
            {
                try
                {
                    //判断下发命令队列是否有数据
                    string sql = "";
                    // The database name is used as given plus a dot, without the brackets IniSql
                    // adds.
                    string dbStr = rDBName == "" ? "" : rDBName + ".";
                    if (rSiteAndAttendance == "1")
                    {
                        // Sums two counts. The first counts unhandled (OperSing=0) DoType 0
                        // commands for non-deleted devices whose connTime is within six hours; a
                        // null connTime is replaced by a fixed past value, so such devices fall
                        // outside the window. The second counts unhandled DoType 1 commands whose
                        // park_id is a non-deleted ParkType category. UNION drops duplicate rows,
                        // so counts of 3 and 3 sum to 3, not 6; only whether the sum exceeds 0 is
                        // used, so the answer is the same.
                        sql = $@"SELECT sum  (n) AS n FROM (
SELECT count(*) AS n
FROM {dbStr}dbo.tb_iocar_cmd mp 
INNER JOIN {dbStr}dbo.tb_iocar_dev mc ON mp.MachineID=mc.id
where  mc.Deleted=0  and mp.OperSing=0  AND mp.DoType=0  and DATEDIFF(HOUR,ISNULL(mc.connTime,'2020-01-01') ,GETDATE())<=6 
UNION
select
count(*)  AS n
from {dbStr}dbo.tb_iocar_cmd A
INNER JOIN {dbStr}dbo.AllCategory F ON F.CategoryID=A.park_id AND F.GroupName='ParkType'
where  F.Deleted=0 and A.OperSing=0 AND A.DoType=1
)t
 ";
                    }
                    else
                    {
                        sql = $@"SELECT sum  (n) AS n FROM (
SELECT count(*) AS n
FROM {dbStr}dbo.tb_iocar_cmd mp 
INNER JOIN {dbStr}dbo.tb_iocar_dev mc ON mp.MachineID=mc.id
where  mc.Deleted=0  and mp.OperSing=0  AND mp.DoType=0  and DATEDIFF(HOUR,ISNULL(mc.connTime,'2020-01-01') ,GETDATE())<=6 
UNION
select
count(*)  AS n
from {dbStr}dbo.tb_iocar_cmd A
INNER JOIN {dbStr}dbo.AllCategory F ON F.CategoryID=A.park_id AND F.GroupName='ParkType'
where  F.Deleted=0 and A.OperSing=0 AND A.DoType=1
)t
 ";
                    }
                    // A null result or a sum of 0 gives false; anything above 0 gives true.
                    var objCount = DbHelperSQL.GetSingle(sql);
                    if (objCount == null)
                    {
                        has = false;
                    }
                    else if (Convert.ToInt32(objCount) > 0)
                    {
                        has = true;
                    }
                    else
                    {
                        has = false;
                    }
                    // Both true and false are cached for 90 seconds, so new commands stay
                    // unreported until then unless RemoveCacheHasCommad clears the key first.
                    DataCache.SetCache(CacheName, has, DateTime.Now.AddSeconds(90), TimeSpan.Zero);
                }
                catch (Exception )
                {
                }
                finally
                {
                }
            }
            return has;
        }

        /// <summary>
        /// 通过账号获取人员信息
        /// </summary>
        /// <param name="user_id"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public static EmpBaseInfo GetEmpByUserID(string user_id, string dbName)
        {
            // Returns an employee only when exactly one active (Status=1) row has this Kaoqinhao;
            // no match, several matches or any database error all give null. An empty dbName
            // queries empinfo in the connection's database; otherwise the table is
            // {dbName}.dbo.empinfo.
            EmpBaseInfo Res = null;
            try
            {
                string dbSql = "";
                string safeUserId = user_id == null ? null : user_id.Replace("'", "''");
                if (dbName == "")
                    dbSql = string.Format("select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,cardnumber from empinfo where Status=1 and Kaoqinhao='{0}'", safeUserId);
                else
                    dbSql = string.Format("select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,cardnumber from {0}.dbo.empinfo where Status=1 and Kaoqinhao='{1}'", dbName, safeUserId);
                DataTable dt = DbHelperSQL.Query(dbSql).Tables[0];
                if (dt.Rows.Count == 1)
                {
                    Res = new EmpBaseInfo
                    {
                        EmpID = int.Parse(dt.Rows[0]["EmpID"].ToString()),
                        Gonghao = dt.Rows[0]["Gonghao"].ToString(),
                        Shenfenzheng = dt.Rows[0]["Shenfenzheng"].ToString(),
                        Name = dt.Rows[0]["Name"].ToString(),
                        cardnumber = dt.Rows[0]["cardnumber"].ToString()
                    };
                }
            }
            catch (Exception )
            {
            }
            return Res;
        }

        /// <summary>
        /// Drops this department's cached list, so DeptID 12 clears GetGongDiEmp_12 and the next
        /// GetGongDiEmp call rereads empinfo.
        /// </summary>
        public static void RemoveGDEmpCache(int DeptID)
        {
            string CacheName = "GetGongDiEmp_" + DeptID.ToString();
            DataCache.SetCache(CacheName, null, DateTime.Now.AddMinutes(-1), TimeSpan.Zero);
        }

        /// <summary>
        /// 获取工地员工
        /// </summary>
        /// <param name="DeptID"></param>
        /// <returns></returns>
        public static List<EmpBaseInfo> GetGongDiEmp(int DeptID)
        {
            // Active employees of one department, cached for 15 minutes. An empty department
            // caches an empty list, which still counts as a hit. If reading fails partway, the
            // rows added so far are returned and nothing is cached.
            List<EmpBaseInfo> Res = new List<EmpBaseInfo>();
            string CacheName = "GetGongDiEmp_" + DeptID.ToString();
            var obj = DataCache.GetCache(CacheName);
            if (obj != null)
            {
                Res = (List<EmpBaseInfo>)obj;
            }
            else
            {
                try
                {
                    // DeptID is an int, so it is formatted into the SQL without quoting.
                    string dbSql = string.Format("select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,UP_GuID_WO from empinfo where Status=1 and DeptID={0}", DeptID);
                    DataTable EmpTable = DbHelperSQL.Query(dbSql).Tables[0];
                    for (int i = 0; i < EmpTable.Rows.Count; i++)
                    {
                        Res.Add(new EmpBaseInfo
                        {
                            DeptID = DeptID,
                            EmpID = int.Parse(EmpTable.Rows[i]["EmpID"].ToString()),
                            Gonghao = EmpTable.Rows[i]["Gonghao"].ToString(),
                            Shenfenzheng = EmpTable.Rows[i]["Shenfenzheng"].ToString(),
                            Name = EmpTable.Rows[i]["Name"].ToString(),
                            Kaoqinhao = EmpTable.Rows[i]["Kaoqinhao"].ToString(),
                            UP_GuID_WO = EmpTable.Rows[i]["UP_GuID_WO"].ToString()
                        });
                    }

                    DataCache.SetCache(CacheName, Res, DateTime.Now.AddMinutes(15), TimeSpan.Zero);
                }
                catch (Exception )
                {
                }
            }
            return Res;
        }

        public static void GetGongDiEmp(int DeptID, string Gonghao, ref int EmpID, ref string Shenfenzheng, ref string Name)
        {
            try
            {
                // EmpID is set to -1 first and stays -1 on any miss or error. Shenfenzheng and
                // Name are written only on a match, so after a miss they keep whatever the caller
                // passed in.
                EmpID = -1;
                var EmpList = GetGongDiEmp(DeptID);
                //记录工号也可以比对
                var cc = EmpList.Where(c => Gonghao != "" && (c.Kaoqinhao.Equals(Gonghao) || c.Shenfenzheng.Equals(Gonghao))).SingleOrDefault();
                if (cc != null)
                {
                    EmpID = cc.EmpID;
                    Shenfenzheng = cc.Shenfenzheng;
                    Name = cc.Name;
                }
                else
                {
                    // Values longer than 18 characters skip the database fallback. Anything up to
                    // 18 characters, including an empty string, is queried by Kaoqinhao within the
                    // department. A null Gonghao throws here and ends in the catch with EmpID -1.
                    if (Gonghao.Length > 18)
                    {
                        //身份证都不是18位以上
                    }
                    else
                    {
                        var empTmp = GetGongDiEmpByUserID(DeptID, Gonghao);
                        if (empTmp != null)
                        {
                            EmpID = empTmp.EmpID;
                            Shenfenzheng = empTmp.Shenfenzheng;
                            Name = empTmp.Name;
                        }
                    }
                }
            }
            catch (Exception )
            { }
            finally
            { }
        }

        public static EmpBaseInfo GetGongDiEmpByUserID(int DeptID, string user_id)
        {
            EmpBaseInfo Res = null;
            try
            {
                // Like GetEmpByUserID, but limited to DeptID and always reading dbo.empinfo in the
                // connection's database. It returns a result only for exactly one active match,
                // and null otherwise or on error.
                string dbSql = string.Format("select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,cardnumber from dbo.empinfo where  DeptID={0} and Status=1 and Kaoqinhao='{1}'", DeptID, user_id == null ? null : user_id.Replace("'", "''"));
                DataTable dt = DbHelperSQL.Query(dbSql).Tables[0];
                if (dt.Rows.Count == 1)
                {
                    Res = new EmpBaseInfo
                    {
                        EmpID = int.Parse(dt.Rows[0]["EmpID"].ToString()),
                        Gonghao = dt.Rows[0]["Gonghao"].ToString(),
                        Shenfenzheng = dt.Rows[0]["Shenfenzheng"].ToString(),
                        Name = dt.Rows[0]["Name"].ToString(),
                        cardnumber = dt.Rows[0]["cardnumber"].ToString()
                    };
                }
            }
            catch (Exception )
            {
            }
            return Res;
        }

        /// <summary>
        /// 获取缓存
        /// </summary>
        /// <param name="CacheName"></param>
        /// <returns></returns>
        public static object GetCache(string CacheName)
        {
            return DataCache.GetCache(CacheName);
        }

        public static void SetCache(string CacheName, object obj)
        {
            // Stores any object under the caller's key for three minutes, absolute. Keys share one
            // space with the fixed keys above, so reusing ElveDor_Macdata here would replace the
            // device list.
            DataCache.SetCache(CacheName, obj, DateTime.Now.AddMinutes(3), TimeSpan.Zero);
        }
    }
    /// <summary>
    /// Employee record filled by the lookups above. GetGongDiEmp sets DeptID, Kaoqinhao and
    /// UP_GuID_WO but not cardnumber. The single-employee queries set cardnumber and leave those
    /// three at their defaults.
    /// </summary>
    public class EmpBaseInfo
    {
        private int _empid;
        private int _deptid;
        private string _gonghao;
        private string _kaoqinhao;
        private string _cardnumber;
        private string _name;
        private string _shenfenzheng;
        private string _up_guid_wo;

        public int EmpID { set { _empid = value; } get { return _empid; } }
        public int DeptID { set { _deptid = value; } get { return _deptid; } }
        /// <summary>
        /// 工号
        /// </summary>
        public string Gonghao { set { _gonghao = value; } get { return _gonghao; } }
        /// <summary>
        /// 考勤号:门禁/车辆/考勤系统比对的号码
        /// </summary>
        public string Kaoqinhao { set { _kaoqinhao = value; } get { return _kaoqinhao; } }
        /// <summary>
        /// 卡号
        /// </summary>
        public string cardnumber { set { _cardnumber = value; } get { return _cardnumber; } }
        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { set { _name = value; } get { return _name; } }
        /// <summary>
        /// 身份证号
        /// </summary>
        public string Shenfenzheng { set { _shenfenzheng = value; } get { return _shenfenzheng; } }
        public string UP_GuID_WO { set { _up_guid_wo = value; } get { return _up_guid_wo; } }
    }
}
