/*
 * Keeps device records and employee lookups in an in-memory cache through DataCache, each entry
 * under a string key with a fixed expiry. Setcache picks one of four SQL queries by the
 * SiteAndAttendance setting ("1" to "4"), turns the rows into LTPCache entries and stores the
 * list, and GetCache answers serial-number lookups from that list, rebuilding it on a miss and
 * recording unknown serials through SaveSn. While building, IniSql adds missing columns to each
 * database it touches, remembered in a static list. Employee helpers load a department's active
 * staff and answer ref-parameter lookups, some falling back to direct queries.
 */
using DAL.WelleTra;
using DBUtility;
using LTP.Common;
using Model;
using Model.Yzt;
using RestSharp;

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Caching;

namespace DAL
{
    /// <summary>
    /// Static holder with no instance state; everything it shares lives in the two static fields
    /// below or in cache entries, so every caller in the process sees the same device list and the
    /// same record of altered databases.
    /// </summary>
    public static class cache
    {
        /// <summary>
        /// Cache key for the List&lt;LTPCache&gt; of devices: Setcache writes it, GetCache reads
        /// it, and ReSetMacCache overwrites it with an empty list.
        /// </summary>
        private static readonly string Macdata = "Macdata";

        /// <summary>
        /// Database names IniSql has already processed; an empty string stands for the default
        /// database reached with unqualified names. Entries stay until the IndexOutOfRangeException
        /// handler in IniSql clears the whole list.
        /// </summary>
        private static List<string> hasIniSqlDB = new List<string>();

        /// <summary>
        /// 設置緩存
        /// </summary>
        public static void Setcache()
        {

            // The mode string decides which SQL branch below runs; for any value other than "1" to
            // "4" no branch matches and strSql stays empty when the query is attempted.
            string rSiteAndAttendance = GetSiteAndAttendance();
            // Used as the database of every entry in the single-database modes 1 and 2; the group
            // modes 3 and 4 take the name from each row's db_name column instead.
            string rDBName = GetDBName();

            // Filled row by row and cached at the end even when empty, so a failed or empty query
            // still replaces whatever list was cached before.
            List<LTPCache> myList = new List<LTPCache>();
            string strSql = "";
            string strSqlAllDB = "";
            System.Data.DataTable dtCom = null;
            //==机司考勤==
            if (rSiteAndAttendance == "1")
            {
                // Mode 1 reads only the machines table, device types 103 and up except 104 and
                // 106, and fills the columns this mode lacks with constants (InSchool 0, MacYzfs
                // -1, EnableFk 0, FeeRuleID 0) so the loop below can read the same column names in
                // every mode.
                strSql = "SELECT  m.Area,m.AreaName,m.devType,\r\n                    m.devTypeUse,m.inout,0 AS InSchool,m.machine_sn,'' AS QyNO,-1 AS MacYzfs,\r\n                    m.MachineAlias,m.Id,'' AS PZNO,'machines'AS FromTable,0 as EnableFk,0 as FeeRuleID\r\n                    FROM  machines  AS m  WHERE m.ID>0  and m.Deleted=0  AND m.devType>=103  AND m.devType !=104  AND m.devType !=106 ";
            }

            //==考勤==
            if (rSiteAndAttendance == "2")
            {
                // Mode 2 appends wmMjDevice rows to machines rows with UNION ALL, so both halves
                // must keep the same column order. Machines rows start at device type 100 and
                // bring the QyNO of any cyQiYu row whose QyNO equals their PZNO. The device number
                // is cast to varchar so it can share the machine_sn column, and FromTable records
                // which table each row came from.
                strSql = "SELECT  m.Area,m.AreaName,m.devType,\r\n                    m.devTypeUse,m.inout,0 AS InSchool,m.machine_sn,c.QyNO,m.MacYzfs,\r\n                    m.MachineAlias,m.Id,m.PZNO,'machines'AS FromTable,m.EnableFk, FeeRuleID\r\n                    FROM  machines  AS m left  JOIN cyQiYu AS c ON m.PZNO=c.QyNO WHERE m.ID>0  and m.Deleted=0  AND m.devType>=100  AND m.devType !=104  AND m.devType !=106 \r\n                    UNION ALL\r\n                    SELECT Area_bh AS Area,DeviceName AS AreaName,devType,'' AS devTypeUse ,\r\n                    0 AS inout,0 AS InSchool,cast(MachineNumber as varchar(50)) AS machine_sn,\r\n                    '' AS QyNO,-1 AS MacYzfs,MachineAlias,ID,'' AS PZNO,'wmMjDevice' AS FromTable,EnableFk,0 as FeeRuleID\r\n                    FROM wmMjDevice WHERE ID>0 ";
            }
            //==集团考勤==
            if (rSiteAndAttendance == "3")
            {
                // Mode 3 reads vv_machines, which carries a db_name column per row, so one query
                // covers several databases; rows whose db_name is 'S1000' are left out, and
                // InSchool is taken from the view.
                strSql = @"select [db_name],m.machine_sn,
                    m.Area,m.AreaName,m.devType,
                    m.devTypeUse,inout,InSchool,m.machine_sn,'' asQyNO,-1 AS MacYzfs,
                    m.MachineAlias,m.Id,'' as PZNO,'machines'AS FromTable,0 as EnableFk,FeeRuleID
                    from vv_machines m where [db_name] !='S1000'  AND m.devType>=103 and m.Deleted=0  AND m.devType !=104  AND m.devType !=106  ";


                // The Enterprise table maps each DBName to a Code; it is read once per build and,
                // in the loop, both fills CustomCode and drops rows whose database has no
                // Enterprise row.
                strSqlAllDB = @"select Code,DBName from dbo.Enterprise";
                dtCom = DbHelperSQL.Query(strSqlAllDB).Tables[0];

            }
            //==集团考勤==
            if (rSiteAndAttendance == "4")
            {
                // Mode 4 uses the same view as mode 3 but leaves out db_name 'E1000', fixes
                // InSchool at 0 and takes MacYzfs and EnableFk from the view instead of constants.
                strSql = @"select [db_name],m.machine_sn,
                    m.Area,m.AreaName,m.devType,
                    m.devTypeUse, inout,0  as InSchool,m.machine_sn,'' asQyNO, MacYzfs,
                    m.MachineAlias,m.Id,'' as PZNO,'machines'AS FromTable, EnableFk, FeeRuleID
                    from vv_machines m where [db_name] !='E1000'  AND m.devType>=103 and m.Deleted=0  AND m.devType !=104  AND m.devType !=106  ";


                strSqlAllDB = @"select Code,DBName from dbo.Enterprise";
                dtCom = DbHelperSQL.Query(strSqlAllDB).Tables[0];


            }

            // Stays null when the query throws, which skips the whole loop and caches an empty
            // device list for this round.
            System.Data.DataTable dt = null;
            try
            {
                dt = DbHelperSQL.Query(strSql).Tables[0];
            }
            catch (Exception)
            {
                // In the single-database modes a failed query runs IniSql on the default database,
                // which adds Machines.FeeRuleID and Machines.MacYzfs, columns the mode 2 query
                // reads. Because an empty list is cached, the next GetCache call rebuilds and can
                // then succeed; the group modes do not take this path.
                if (rSiteAndAttendance != "3" && rSiteAndAttendance != "4")
                {
                    IniSql("", rSiteAndAttendance);
                }


            }



            // Declared once and reassigned on each iteration; rows holds the Enterprise matches
            // for the current row in the group modes only.
            DataRow row = null;
            DataRow[] rows = null;
            if (dt != null && dt.Rows.Count > 0)
            {
                // The instance created here is replaced at the start of every iteration, so no
                // values carry over from one row to the next.
                LTPCache vCache = new LTPCache();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    row = dt.Rows[i];
                    vCache = new LTPCache();
                    vCache.Area = row["Area"].ToString();
                    vCache.AreaName = row["AreaName"].ToString();
                    if (rSiteAndAttendance.Equals("1"))
                    {
                        // In mode 1 the Area text doubles as the department number and must parse
                        // as an integer; a parse failure here sits outside the inner try, so it
                        // leaves Setcache before the list is cached.
                        vCache.DeptID = int.Parse(vCache.Area);
                    }
                    vCache.devType = int.Parse(row["devType"].ToString());
                    vCache.devTypeUse = row["devTypeUse"].ToString();
                    // Outside mode 2 the PZNO text is also copied into wz, but only for entries
                    // whose devTypeUse is "5".
                    if (!rSiteAndAttendance.Equals("2"))
                    {
                        vCache.inout = int.Parse(row["inout"].ToString());
                        if (vCache.devTypeUse.Equals("5"))
                            vCache.wz = row["PZNO"].ToString();
                    }

                    // EnableFk, MacYzfs, inout and the rest are read for every mode. Modes 1 and 3
                    // supply MacYzfs as the constant -1, and the second inout parse also gives
                    // mode 2 entries their value.
                    vCache.EnableFk = row["EnableFk"].ToString();
                    vCache.MacYzfs = int.Parse(row["MacYzfs"].ToString());
                    vCache.inout = int.Parse(row["inout"].ToString());
                    vCache.machine_sn = row["machine_sn"].ToString();
                    vCache.MachineAlias = row["MachineAlias"].ToString();
                    vCache.PZNO = row["PZNO"].ToString();

                    // ID and InSchool must parse as integers in every mode; the wmMjDevice half of
                    // mode 2 supplies InSchool as 0.
                    vCache.ID = int.Parse(row["ID"].ToString());
                    vCache.InSchool = int.Parse(row["InSchool"].ToString());
                    vCache.FromTable = row["FromTable"].ToString();
                    // Starts empty so that single-database entries always carry an empty code;
                    // only the group branch below fills it.
                    vCache.CustomCode = "";
                    vCache.SiteAndAttendance = rSiteAndAttendance;
                    // Group modes only: a row whose db_name has no Enterprise row is dropped by
                    // the continue and never cached. For example, a row with db_name "X" and no
                    // Enterprise row where DBName='X' is skipped, so a later GetCache for its
                    // serial misses and calls SaveSn.
                    if (dtCom != null && (rSiteAndAttendance == "4" || rSiteAndAttendance == "3"))
                    {
                        vCache.DBName = row["db_name"].ToString();
                        rows = dtCom.Select(string.Format("DBName='{0}'", vCache.DBName));
                        if (rows.Length > 0)
                        {
                            // When several Enterprise rows share the DBName, the first one
                            // returned by Select supplies the code.
                            vCache.CustomCode = rows[0]["Code"].ToString();
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // Single-database modes stamp every entry with the site database name from
                        // GetDBName.
                        vCache.DBName = rDBName;
                    }
                    if (!string.IsNullOrEmpty(vCache.DBName))
                    {
                        // Gives callers a ready three-part prefix, e.g. DBName "Site01" becomes
                        // "[Site01].dbo."; with an empty DBName the prefix is not set.
                        vCache.DBNameStr = string.Format("[{0}].dbo.", vCache.DBName);
                    }

                    // Whether a serial counts is decided by DBUtility.Util.IsYuFan; matching
                    // entries get the name of EnuMachinesProduct.Gz as their product text.
                    if (DBUtility.Util.IsYuFan(vCache.machine_sn))
                    {
                        vCache.MachinesProduct = EnuMachinesProduct.Gz.ToString();
                    }

                    // Failures while loading device details or running IniSql are swallowed here,
                    // and the entry is still added below with whatever fields were already set.
                    try
                    {

                        // Only device type 200 in modes 2 to 4 loads its cyDEVICE record by serial
                        // from the entry's own database; mode 1 never loads these details.
                        if ((rSiteAndAttendance == "2" || rSiteAndAttendance == "3" || rSiteAndAttendance == "4") && vCache.devType == 200)
                        {
                            var cyDeviceM = new cyDEVICE(vCache.DBName);
                            vCache.smCyDEVICE = cyDeviceM.GetModelCache60(vCache.machine_sn);

                            // An empty FeeRuleID leaves the field at its default; a non-empty
                            // value must parse as an integer, and only a value above zero loads
                            // the fee rule, so the -99 default that IniSql gives
                            // Machines.FeeRuleID loads nothing.
                            if (row["FeeRuleID"].ToString() != "")
                            {
                                vCache.FeeRuleID = int.Parse(row["FeeRuleID"].ToString());
                                if (vCache.FeeRuleID > 0)
                                {
                                    var cyFaceFeeRuleM = new cyFaceFeeRule(vCache.DBName);
                                    vCache.smCyFaceFeeRule = cyFaceFeeRuleM.GetModelCache60(vCache.FeeRuleID);
                                }
                            }


                        }


                        // Runs for every row, but after the first call for a database the
                        // hasIniSqlDB check turns the repeats into a list lookup; in the group
                        // modes this brings each enterprise database up to date in turn.
                        IniSql(vCache.DBName, rSiteAndAttendance);
                    }
                    catch (Exception)
                    {

                    }
                    myList.Add(vCache);
                }

            }

            // Stored with an absolute expiry eight minutes ahead and no sliding window, so the
            // list is rebuilt at most about eight minutes after a device changes, or sooner
            // through ReSetMacCache or a lookup miss.
            DataCache.SetCache(Macdata, myList, DateTime.Now.AddMinutes(8), TimeSpan.Zero);

        }
        /// <summary>
        /// 重新設置緩存
        /// </summary>
        /// <returns></returns>
        public static void ReSetMacCache()
        {
            // Stores an empty list under the device key with an expiry already one minute in the
            // past; GetCache treats a missing and an empty list alike, so the next lookup rebuilds
            // through Setcache.
            List<LTPCache> myList = new List<LTPCache>();
            DataCache.SetCache(Macdata, myList, DateTime.Now.AddMinutes(-1), TimeSpan.Zero);
        }
        /// <summary>
        /// 取得緩存
        /// </summary>
        /// <returns></returns>
        public static LTPCache GetCache(string sn)
        {
            //暫存層不能在同個方法不能分多次進行

            string rSiteAndAttendance = GetSiteAndAttendance();
            string rDBName = GetDBName();
            List<LTPCache> myList = new List<LTPCache>();
            LTPCache nCache = null;

            // The cached list is read once; its absence or emptiness sends control to the rebuild
            // branch further down.
            myList = (List<LTPCache>)DataCache.GetCache(Macdata);
            if (myList != null && myList.Count > 0)
            {
                // Exact, case-sensitive match on the serial; when two entries share a serial, as
                // the two halves of the mode 2 union can, the first one in list order is returned.
                LTPCache tCache = (from c in myList where c.machine_sn.Equals(sn) select c).FirstOrDefault();
                if (tCache != null)
                {
                    nCache = tCache;
                }
                else
                {//从缓存中找不到机器
                    // A serial missing from a populated list forces a full rebuild on every such
                    // call, then SaveSn records the serial whether or not the rebuild found it.
                    Setcache();
                    SaveSn(sn);
                    // Falls back to the previous list when nothing can be read back after the
                    // rebuild, so the second search still has a list to run over.
                    myList = (List<LTPCache>)DataCache.GetCache(Macdata) ?? myList;
                    nCache = (from c in myList where c.machine_sn.Equals(sn) select c).FirstOrDefault();
                }

            }
            else
            {//==緩存還未設置==
                List<LTPCache> nMyList = new List<LTPCache>();
                // First load: the list is built, then read back from the cache rather than
                // returned by Setcache, which returns nothing.
                Setcache();

                nMyList = (List<LTPCache>)DataCache.GetCache(Macdata);

                LTPCache tCache = (from c in nMyList where c.machine_sn.Equals(sn) select c).FirstOrDefault();
                if (tCache != null)
                {
                    nCache = tCache;
                }
                else
                {
                    // Still unknown after a fresh build, so the serial is recorded and the caller
                    // gets null.
                    SaveSn(sn);
                    nCache = null;
                }

            }
            // Null means the serial is not among the cached devices even after a rebuild.
            return nCache;
        }
        /// <summary>
        /// 保存SN到新機器
        /// </summary>
        /// <param name="sn"></param>
        private static void SaveSn(string sn)
        {
            try
            {
                // The insert runs only when no row holds the serial yet, so repeated lookups of
                // the same unknown device leave a single row.
                string strSql = " if not exists(select 8 from dbo.Machines_sn where machine_sn=@sn) INSERT INTO dbo.Machines_sn ( machine_sn )VALUES ( @sn )";
                // A null serial is sent as an empty string rather than DBNull.
                SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@sn", SqlDbType.NVarChar) { Value = (object)sn ?? string.Empty } };
                // Any database failure is swallowed so that GetCache can still return its result.
                DbHelperSQL.ExecuteSql(strSql, parms);
            }
            catch (Exception)
            {
            }
        }


        #region 緩存hrserver
        /// <summary>
        /// 添加緩存資料
        /// </summary>
        /// <param name="key"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static Model.Yzt.BasePersons GetCacheEmp(string key, Model.Yzt.BasePersons info)
        {



            // One entry per caller key, kept five minutes; while it exists the info argument is
            // ignored, so a newer object passed in does not replace the cached one until it
            // expires.
            string strKey = string.Format("GetCacheEmp_{0}", key);
            object _obj = DataCache.GetCache(strKey);
            Model.Yzt.BasePersons vCache = null;

            if (_obj != null)
            {
                vCache = (Model.Yzt.BasePersons)_obj;
            }
            else
            {
                try
                {
                    // With no cached entry and a null info nothing is stored and null is returned.
                    if (info != null)
                    {
                        vCache = info;
                        DataCache.SetCache(strKey, info, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                    }

                }
                catch (Exception)
                {

                }
                finally
                {
                }

            }
            return vCache;

        }
        /// <summary>
        /// 設置員工狀態
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="userid"></param>
        /// <param name="newStatus"></param>
        /// <returns></returns>
        public static int GetCacheEmpStatus(string sn, string userid, int newStatus)
        {


            // One status per device serial and user id pair, stored as a boxed int so the cast
            // below works for values written here or by RemoveCacheEmpStatus.
            string strKey = string.Format("GetCacheEmpStatus_{0}_{1}", sn, userid);
            object _obj = DataCache.GetCache(strKey);
            int status = 0;
            // The cached value wins when the new status is outside 0 to 3, or when the cached
            // value is 1 or 2. For example, cached 1 with new 0 returns 1 unchanged, and cached 0
            // with new 5 returns 0.
            if (_obj != null && (!(newStatus == 0 || newStatus == 1 || newStatus == 2 || newStatus == 3) || _obj.ToString() == "1" || _obj.ToString() == "2"))
            {
                status = (int)(_obj);
            }
            else
            {
                try
                {
                    // Otherwise the new status is stored when nothing is cached, when it is 1 or
                    // 2, or when the cached value is 0. Cached 0 with new 3 stores 3; cached 3
                    // with new 0 or 3 stores nothing and returns 0.
                    if (_obj == null || newStatus == 1 || newStatus == 2 || _obj.ToString() == "0")
                    {
                        status = newStatus;
                        DataCache.SetCache(strKey, newStatus, DateTime.Now.AddMinutes(5), TimeSpan.Zero);

                    }

                }
                catch (Exception)
                {

                }
                finally
                {
                }

            }
            return status;

        }
        /// <summary>
        /// 移除緩存
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="userid"></param>
        public static void RemoveCacheEmpStatus(string sn, string userid)
        {
            // Must build the same key as GetCacheEmpStatus to reach the same entry.
            string strKey = string.Format("GetCacheEmpStatus_{0}_{1}", sn, userid);
            object _obj = DataCache.GetCache(strKey);

            try
            {


                // Only an existing entry is overwritten, with 0 and an expiry of the current
                // moment, so the next GetCacheEmpStatus sees either nothing or 0 and accepts any
                // new status.
                if (_obj != null)
                {
                    DataCache.SetCache(strKey, 0, DateTime.Now.AddMinutes(0), TimeSpan.Zero);
                }
            }
            catch (Exception)
            {

            }
            finally
            {
            }


        }
        /// <summary>
        /// 獲取企業數據庫
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="comid"></param>
        /// <returns></returns>
        public static string GetCacheEmpComid(string sn, int comid, string userid)
        {

            string re = "";
            // The key is built from the serial and company id only, so userid affects which value
            // is stored, not which entry is read.
            string strKey = string.Format("GetCacheEmpComid_{0}_{1}", sn, comid);
            object _obj = DataCache.GetCache(strKey);
            // A non-empty cached value is kept whatever userid is; the new value is only stored
            // when nothing non-empty is cached, and then even an empty userid is stored and
            // returned.
            if (_obj != null && _obj.ToString() != "" && userid != "")
            {
                re = (string)_obj;
            }
            else
            {
                try
                {
                    // Reached only with an empty userid while a non-empty value is cached; that
                    // value is returned without writing anything.
                    if (_obj != null && _obj.ToString() != "" && userid == "")
                    {
                        re = (string)_obj;
                    }
                    else
                    {
                        re = userid;
                        DataCache.SetCache(strKey, userid, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
                    }

                }
                catch (Exception)
                {

                }
                finally
                {
                }

            }
            return re;
        }
        #endregion

        /// <summary>
        /// 檢查數據庫是否有新的字段
        /// </summary>
        /// <param name="dbName"></param>
        public static void IniSql(string dbName, string SiteAndAttendance)
        {
            try
            {
                // Each database is processed once until the list is cleared; an empty dbName uses
                // unqualified object names in the default database.
                if (!hasIniSqlDB.Contains(dbName))
                {
                    Exception ex = null;
                    string strSql = "";
                    try
                    {
                        // Each column change has its own try so one failure does not stop the
                        // rest. The check looks up the column in syscolumns for the named table
                        // and alters only when absent, so repeating it is harmless; with dbName
                        // "Site01" the objects become "[Site01].dbo.MachineOperComm" and the like.
                        strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='MachineOperComm') and name= 'TimeID' )
	                    BEGIN
		                    ALTER TABLE {0}dbo.MachineOperComm ADD TimeID int 
	                    END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(strSql);
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                    }
                    try
                    {
                        // The new EmpID column is NOT NULL, so existing rows take the DEFAULT -100
                        // when it is added.
                        strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='MachineYzList') and name= 'EmpID' )
	                    BEGIN
		                    ALTER TABLE {0}dbo.MachineYzList ADD EmpID int  NOT NULL DEFAULT(-100)
	                    END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(strSql);
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                    }
                    try
                    {
                        // Existing MachineEmp rows take -1 for the new hasface column.
                        strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='MachineEmp') and name= 'hasface' )
                    BEGIN
                    ALTER TABLE {0}dbo.MachineEmp ADD hasface INT NOT NULL DEFAULT(-1)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(strSql);
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                    }

                    // Mode 1 skips this block, so its databases never get the temperature, photo,
                    // bill, EmpInfo.FK and card-class time columns added below.
                    if (SiteAndAttendance != "1")
                    {
                        try//添加temperature
                        {
                            // Each temperature column is DECIMAL(9,2), NOT NULL with default -1,
                            // added separately to the live, daily and temp attendance and photo
                            // tables.
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS') and name= 'temperature' )
                    BEGIN
                    ALTER TABLE {0}dbo.KqJLLS ADD temperature DECIMAL(9,2) NOT NULL DEFAULT(-1)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try//添加temperature
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS1Days') and name= 'temperature' )
                    BEGIN
                    ALTER TABLE {0}dbo.KqJLLS1Days ADD temperature DECIMAL(9,2) NOT NULL DEFAULT(-1)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try//添加temperature
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS_temp') and name= 'temperature' )
                    BEGIN
                    ALTER TABLE {0}dbo.KqJLLS_temp ADD temperature DECIMAL(9,2) NOT NULL DEFAULT(-1)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try//添加temperature
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='kqphotoes') and name= 'temperature' )
                    BEGIN
                    ALTER TABLE {0}dbo.kqphotoes ADD temperature DECIMAL(9,2) NOT NULL DEFAULT(-1)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try//添加temperature
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='kqphotoes_temp') and name= 'temperature' )
                    BEGIN
                    ALTER TABLE {0}dbo.kqphotoes_temp ADD temperature DECIMAL(9,2) NOT NULL DEFAULT(-1)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try//添加temperature
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='kqphotoes1Days') and name= 'temperature' )
                    BEGIN
                    ALTER TABLE {0}dbo.kqphotoes1Days ADD temperature DECIMAL(9,2) NOT NULL DEFAULT(-1)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try//添加FK
                        {
                            // Existing EmpInfo rows get 0 for the new FK bit column.
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='EmpInfo') and name= 'FK' )
                    BEGIN
                    ALTER TABLE {0}dbo.EmpInfo ADD FK BIT NOT NULL DEFAULT(0)
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try
                        {
                            // The photo name and path columns on KqJLLS and KqJLLS_temp go through
                            // ExecuteSqlLongTime instead of ExecuteSql, and are nullable with no
                            // default.
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS') and name= 'photoname' )
                        BEGIN
                        ALTER TABLE {0}dbo.KqJLLS Add photoname VARCHAR(250)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSqlLongTime(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS') and name= 'photopath' )
                        BEGIN
                        ALTER TABLE {0}dbo.KqJLLS Add photopath VARCHAR(300)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSqlLongTime(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS_temp') and name= 'photoname' )
                        BEGIN
                        ALTER TABLE {0}dbo.KqJLLS_temp Add photoname VARCHAR(250)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSqlLongTime(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS_temp') and name= 'photopath' )
                        BEGIN
                        ALTER TABLE {0}dbo.KqJLLS_temp Add photopath VARCHAR(300)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSqlLongTime(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try
                        {
                            // The same nullable VARCHAR(50) out_trade_id column is added to
                            // cyBill1Days, cyBill and cyBill_Mac.
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyBill1Days') and name= 'out_trade_id' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyBill1Days ADD out_trade_id VARCHAR(50) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyBill') and name= 'out_trade_id' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyBill ADD out_trade_id VARCHAR(50) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyBill_Mac') and name= 'out_trade_id' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyBill_Mac ADD out_trade_id VARCHAR(50) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try
                        {
                            // Four pairs of VARCHAR(5) start and end columns, cc1 to cc4, are
                            // added to cyCardClass one column per statement.
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc1TimeS' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc1TimeS VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc1TimeE' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc1TimeE VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc2TimeS' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc2TimeS VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc2TimeE' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc2TimeE VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc3TimeS' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc3TimeS VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc3TimeE' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc3TimeE VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc4TimeS' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc4TimeS VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                        try
                        {
                            strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='cyCardClass') and name= 'cc4TimeE' )
                    BEGIN
                    ALTER TABLE {0}dbo.cyCardClass ADD cc4TimeE VARCHAR(5) 
                    END", dbName == "" ? "" : "[" + dbName + "].");
                            DbHelperSQL.ExecuteSql(strSql);
                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                        }
                    }


                    try
                    {
                        // Unlike the block above, these changes run in every mode, mode 1
                        // included.
                        strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='MachineEmp') and name= 'comid' )
                        BEGIN
                        ALTER TABLE {0}dbo.MachineEmp ADD comid int
                        END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSqlLongTime(strSql);
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                    }
                    try
                    {
                        // Repeats the MachineEmp.comid check through ExecuteSql; once the first
                        // attempt has added the column, the IF NOT EXISTS guard makes this one do
                        // nothing.
                        strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='MachineEmp') and name= 'comid' )
                        BEGIN
                        ALTER TABLE {0}dbo.MachineEmp ADD comid int
                        END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(strSql);
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                    }
                    try
                    {
                        strSql = string.Format(@" IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='MachineEmp') and name= 'face_template' )
                        BEGIN
                        ALTER TABLE {0}dbo.MachineEmp ADD face_template nvarchar(max)
                        END  ", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(strSql);
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                    }
                    try
                    {
                        // KqJLLS_temp gets comid as nvarchar(20), unlike the int column of the
                        // same name on MachineEmp.
                        strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='KqJLLS_temp') and name= 'comid' )
                        BEGIN
                        ALTER TABLE {0}dbo.KqJLLS_temp ADD comid nvarchar(20)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(strSql);
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                    }

                    //智能消费设备规则 FeeRuleID
                    try
                    {
                        // The -99 default for existing machines is what Setcache's FeeRuleID > 0
                        // test reads as having no fee rule.
                        strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='Machines') and name= 'FeeRuleID' )
                        BEGIN
                        ALTER TABLE {0}dbo.Machines ADD FeeRuleID INT NOT NULL DEFAULT(-99)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(strSql);
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                    }
                    try
                    {
                        // Existing machines get MacYzfs -1, the same value that modes 1 and 3
                        // select as a constant.
                        strSql = string.Format(@"IF NOT EXISTS (select * from {0}dbo.syscolumns where id=(select id from {0}dbo.sysobjects where name='Machines') and name= 'MacYzfs' )
                        BEGIN
                        ALTER TABLE {0}dbo.Machines ADD MacYzfs INT NOT NULL DEFAULT(-1)
                        END", dbName == "" ? "" : "[" + dbName + "].");
                        DbHelperSQL.ExecuteSql(strSql);
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                    }



                    // Reached even when some ALTERs failed, since every one is caught; the
                    // database is then not tried again until the list is cleared.
                    hasIniSqlDB.Add(dbName);



                }
            }
            catch (IndexOutOfRangeException)
            {
                // Clears the record of every processed database, so each one is checked again on
                // its next IniSql call; any other exception is swallowed and leaves the list as it
                // was.
                hasIniSqlDB.Clear();
            }
            catch (Exception)
            {
            }
            finally
            {
            }
        }

        /// <summary>
        /// 獲取設定
        /// </summary>
        public static string GetSiteAndAttendance()
        {
            string setRst = "";
            string setName = "SiteAndAttendance";
            object _obj = DataCache.GetCache(setName);
            if (_obj != null)
            {
                setRst = (string)_obj;
            }
            else
            {
                // The SiteAndAttendance app setting must exist, since .ToString() on a missing key
                // throws; the value is then kept six hours, so a changed setting is not read again
                // while the cached copy is present.
                setRst = System.Configuration.ConfigurationManager.AppSettings["SiteAndAttendance"].ToString();
                DataCache.SetCache(setName, setRst, DateTime.Now.AddHours(6), TimeSpan.Zero);
            }
            return setRst;
        }
        /// <summary>
        /// 獲取設定
        /// </summary>
        public static string GetHRServerPhotoPath()
        {
            string setRst = "";
            string setName = "HRServerPhotoPath";
            object _obj = DataCache.GetCache(setName);
            if (_obj != null)
            {
                setRst = (string)_obj;
            }
            else
            {
                // Same pattern for the photo path setting: read from app settings once, then kept
                // six hours.
                setRst = System.Configuration.ConfigurationManager.AppSettings["HRServerPhotoPath"].ToString();
                DataCache.SetCache(setName, setRst, DateTime.Now.AddHours(6), TimeSpan.Zero);
            }
            return setRst;
        }

        /// <summary>
        /// 獲取設定
        /// </summary>
        public static string GetDBName()
        {
            string setRst = "";
            string setName = "SiteDBName";
            object _obj = DataCache.GetCache(setName);
            // An empty cached name counts as absent, so an empty result from DbHelperSQL.GetDBName
            // is fetched again on every call instead of being held for three hours.
            if (_obj != null && _obj.ToString() != "")
            {
                setRst = (string)_obj;
            }
            else
            {
                setRst = DbHelperSQL.GetDBName();
                DataCache.SetCache(setName, setRst, DateTime.Now.AddHours(3), TimeSpan.Zero);
            }
            return setRst;
        }

        /// <summary>
        /// 設置是否有發送需要驗證的指令
        /// </summary>
        /// <returns></returns>
        public static void RemoveCacheHasCommad(string rSiteAndAttendance, int DeptID, string rDBName)
        {
            // The key has to match GetCacheHasCommad's format exactly (mode, department, database)
            // for the removal to reach the cached flag.
            string strKey = string.Format("CacheComand_{0}_{1}_{2}", rSiteAndAttendance, DeptID, rDBName);
            HttpRuntime.Cache.Remove(strKey);
        }
        /// <summary>
        /// 獲取是否有發送需要驗證的指令
        /// </summary>
        /// <returns></returns>
        public static bool GetCacheHasCommad(string rSiteAndAttendance, int DeptID, string rDBName)
        {
            // Uses a three-minute lifetime for the cached answer.
            return GetCacheHasCommad(rSiteAndAttendance, DeptID, 3, rDBName);
        }

        /// <summary>
        /// 獲取是否有發送需要驗證的指令
        /// </summary>
        /// <returns></returns>
        public static bool GetCacheHasCommad(string rSiteAndAttendance, int DeptID, int cacheMin, string rDBName)
        {
            string strKey = string.Format("CacheComand_{0}_{1}_{2}", rSiteAndAttendance, DeptID, rDBName);
            object _obj = DataCache.GetCache(strKey);
            // Starts true, so when the query throws the caller is told commands may be pending and
            // nothing is cached, which makes the next call query again.
            bool HasCommad_tmp = true;
            if (_obj != null)
            {
                HasCommad_tmp = (bool)_obj;
            }
            else
            {
                //如果沒有緩存撿索是否有數據
                try
                {
                    string strSql = "";
                    if (rSiteAndAttendance == "1")
                    {
                        // Mode 1 counts unsent commands (OperSing=0) only for devices in the given
                        // department, device type 100 and up, not deleted, whose serial does not
                        // start with 'Mobile-face' and that were seen within six hours. A null
                        // CNTTimes is replaced by a fixed early date, so such devices fail the
                        // six-hour test. The database prefix is added without brackets, e.g.
                        // "Site01." gives "Site01.dbo.MachineOperComm".
                        strSql = string.Format(@"SELECT count(*)
            FROM {1}dbo.MachineOperComm mp 
            INNER JOIN {1}dbo.Machines mc ON mp.MachineID=mc.ID
            where mp.OperSing=0 and mc.devType>=100 AND mc.Area={0}  and mc.Deleted=0 and mc.machine_sn not like 'Mobile-face%'  and DATEDIFF(HOUR,ISNULL(mc.CNTTimes,'2020-01-01') ,GETDATE())<=6  ", DeptID, rDBName == "" ? "" : rDBName + ".");
                    }
                    else
                    {
                        // Other modes apply the same filters across all departments of the
                        // database.
                        strSql = string.Format(@"SELECT count(*)
            FROM {0}dbo.MachineOperComm mp 
            INNER JOIN {0}dbo.Machines mc ON mp.MachineID=mc.ID
            where mp.OperSing=0 and mc.devType>=100 and mc.Deleted=0 and mc.machine_sn not like 'Mobile-face%'  and DATEDIFF(HOUR,ISNULL(mc.CNTTimes,'2020-01-01') ,GETDATE())<=6 ", rDBName == "" ? "" : rDBName + ".");
                    }


                    object result = DbHelperSQL.GetSingle(strSql);


                    // A null scalar or a zero count both mean no pending commands; only a count
                    // above zero gives true.
                    if (result == null)
                    {
                        HasCommad_tmp = false;
                    }
                    else if (Convert.ToInt32(result) > 0)
                    {
                        HasCommad_tmp = true;
                    }
                    else
                    {
                        HasCommad_tmp = false;
                    }

                    // The answer is held for cacheMin minutes, so a newly queued command can go
                    // unnoticed until the entry expires or RemoveCacheHasCommad clears it.
                    DataCache.SetCache(strKey, HasCommad_tmp, DateTime.Now.AddMinutes(cacheMin), TimeSpan.Zero);
                }
                catch (Exception)
                {
                }
                finally
                {
                }
            }
            return HasCommad_tmp;

        }
        /// <summary>
        /// 獲取數據庫對應的企業編號
        /// </summary>
        /// <param name="SiteAndAttendance"></param>
        /// <param name="DBName"></param>
        /// <returns></returns>
        public static string getDBName_Code(string SiteAndAttendance, string DBName)
        {
            string re = "";
            // Keyed by both mode and database name, so the same database under two modes gets two
            // entries.
            string strKey = string.Format("Code_{0}_{1}", SiteAndAttendance, DBName);
            object _obj = DataCache.GetCache(strKey);
            if (_obj != null)
            {
                re = _obj.ToString();
            }
            else
            {
                //如果沒有緩存撿索是否有數據
                string strSql = "select Code from dbo.Enterprise where DBName = @DBName";
                SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@DBName", SqlDbType.NVarChar) { Value = (object)DBName ?? string.Empty } };
                System.Data.DataTable dt = DbHelperSQL.Query(strSql, parms).Tables[0];
                // Only a found code is cached, for two hours; an unknown database returns "" and
                // queries again on every call. The query itself has no try, so a database error
                // reaches the caller.
                if (dt.Rows.Count > 0)
                {
                    re = dt.Rows[0]["Code"].ToString();
                    DataCache.SetCache(strKey, re, DateTime.Now.AddHours(2), TimeSpan.Zero);
                }
            }
            return re;

        }

        /// <summary>
        /// 獲取用戶
        /// </summary>
        /// <param name="user_id"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public static EmpBaseInfo GetEmpByUserID(string user_id, string dbName)
        {
            EmpBaseInfo info = null;
            try
            {
                string strSql = "";
                // An empty dbName queries empinfo in the default database; otherwise the name is
                // used as given followed by ".dbo.", without brackets.
                if (dbName == "")
                    strSql = @"select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,cardnumber from empinfo where Status=1 and Kaoqinhao=@user_id";
                else
                    strSql = string.Format(@"select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,cardnumber from {0}.dbo.empinfo where Status=1 and Kaoqinhao=@user_id", dbName);
                SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@user_id", SqlDbType.NVarChar) { Value = (object)user_id ?? string.Empty } };
                System.Data.DataTable dt = DbHelperSQL.Query(strSql, parms).Tables[0];
                // Exactly one active row with that Kaoqinhao is required; none or several give
                // null, as does any exception, since all are swallowed.
                if (dt.Rows.Count == 1)
                {
                    info = new EmpBaseInfo
                    {
                        EmpID = int.Parse(dt.Rows[0]["EmpID"].ToString()),
                        Gonghao = dt.Rows[0]["Gonghao"].ToString(),
                        Shenfenzheng = dt.Rows[0]["Shenfenzheng"].ToString(),
                        Name = dt.Rows[0]["Name"].ToString(),
                        cardnumber = dt.Rows[0]["cardnumber"].ToString()

                    };
                }

            }
            catch (Exception)
            {

            }
            return info;

        }
        /// <summary>
        /// 移除工地員工緩存
        /// </summary>
        /// <param name="DeptID"></param>
        public static void RemoveGDEmpCache(int DeptID)
        {
            // Same key as GetGongDiEmp builds, so removal forces that department's list to be
            // reloaded on the next lookup.
            string strKey = "GetGongDiEmp_" + DeptID.ToString();
            HttpRuntime.Cache.Remove(strKey);
        }

        /// <summary>
        /// 取得賭工地緩存用戶
        /// </summary>
        /// <param name="DeptID">部門</param>
        /// <returns>返回用戶列表</returns>
        public static List<EmpBaseInfo> GetGongDiEmp(int DeptID)
        {
            List<EmpBaseInfo> vCache = new List<EmpBaseInfo>();
            string strKey = "GetGongDiEmp_" + DeptID.ToString();
            object _obj = DataCache.GetCache(strKey);
            if (_obj != null)
            {
                vCache = (List<EmpBaseInfo>)_obj;
            }
            else
            {
                try
                {
                    // All active employees (Status=1) of the department are loaded at once; the
                    // lookups below search this list in memory.
                    string strSql = string.Format(@"select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,UP_GuID_WO,matchRule,violation,cardnumber from empinfo where Status=1 and DeptID={0}", DeptID);
                    System.Data.DataTable dt = DbHelperSQL.Query(strSql).Tables[0];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        vCache.Add(new EmpBaseInfo()
                        {
                            DeptID = DeptID,
                            EmpID = int.Parse(dt.Rows[i]["EmpID"].ToString()),
                            Gonghao = dt.Rows[i]["Gonghao"].ToString(),
                            Shenfenzheng = dt.Rows[i]["Shenfenzheng"].ToString(),
                            Name = dt.Rows[i]["Name"].ToString(),
                            Kaoqinhao = dt.Rows[i]["Kaoqinhao"].ToString(),
                            matchRule = dt.Rows[i]["matchRule"].ToString(),
                            violation = dt.Rows[i]["violation"].ToString(),
                            UP_GuID_WO = dt.Rows[i]["UP_GuID_WO"].ToString(),
                            cardnumber = dt.Rows[i]["cardnumber"].ToString()
                        });
                    }
                    // Kept fifteen minutes; an empty department is cached as an empty list too, so
                    // new hires appear only after expiry or RemoveGDEmpCache.
                    DataCache.SetCache(strKey, vCache, DateTime.Now.AddMinutes(15), TimeSpan.Zero);

                }
                catch (Exception)
                {

                }
                finally
                {
                }

            }
            return vCache;
        }
        /// <summary>
        /// 獲取工號緩存的員工
        /// </summary>
        /// <param name="DeptID">部門</param>
        /// <param name="cardnumber">卡號</param>
        /// <param name="EmpID">返回員工ID</param>
        /// <param name="Shenfenzheng">返回員工身份證號</param>
        /// <param name="Name">返回員工姓名</param>
        public static void GetGongDiEmpByCardnum(int DeptID, string cardnumber, ref int EmpID, ref string Shenfenzheng, ref string Name)
        {
            try
            {
                // Reset to -1 before searching so -1 tells the caller nothing was found; the other
                // ref values keep the caller's input on a miss.
                EmpID = -1;
                List<EmpBaseInfo> vCache = GetGongDiEmp(DeptID);
                // An empty card number matches nothing. When two employees share the card,
                // SingleOrDefault throws, the catch swallows it and EmpID stays -1.
                var info = vCache.Where(c => (cardnumber != "" && c.cardnumber.Equals(cardnumber))).SingleOrDefault();
                if (info != null)
                {
                    EmpID = info.EmpID;
                    Shenfenzheng = info.Shenfenzheng;
                    Name = info.Name;
                }


            }
            catch (Exception)
            {
            }
            finally
            {
            }
        }
        /// <summary>
        /// 獲取工號緩存的員工
        /// </summary>
        /// <param name="DeptID">部門</param>
        /// <param name="Gonghao">卡號</param>
        /// <param name="EmpID">返回員工ID</param>
        /// <param name="Shenfenzheng">返回員工身份證號</param>
        /// <param name="Name">返回員工姓名</param>
        public static void GetGongDiEmp(int DeptID, string Gonghao, ref int EmpID, ref string Shenfenzheng, ref string Name)
        {
            try
            {
                EmpID = -1;
                List<EmpBaseInfo> vCache = GetGongDiEmp(DeptID);
                // Matches the input against Kaoqinhao or the ID number, not against the Gonghao
                // field, and fails the same way as above when more than one employee matches.
                var info = vCache.Where(c => (Gonghao != "" && (c.Kaoqinhao.Equals(Gonghao) || c.Shenfenzheng.Equals(Gonghao)))).SingleOrDefault();
                if (info != null)
                {
                    EmpID = info.EmpID;
                    Shenfenzheng = info.Shenfenzheng;
                    Name = info.Name;
                }
                else
                {
                    // Only inputs of up to 18 characters go to the database, and that query
                    // matches Kaoqinhao alone; this catches employees added since the department
                    // list was cached.
                    if (Gonghao.Length <= 18)
                    {
                        info = GetGongDiEmpByUserID(DeptID, Gonghao);
                        if (info != null)
                        {
                            EmpID = info.EmpID;
                            Shenfenzheng = info.Shenfenzheng;
                            Name = info.Name;
                        }
                    }

                }

            }
            catch (Exception)
            {
            }
            finally
            {
            }
        }
        /// <summary>
        /// 獲取姓名緩存的員工
        /// </summary>
        /// <param name="DeptID">部門</param>
        /// <param name="Name">卡號</param>
        /// <param name="EmpID">返回員工ID</param>
        /// <param name="Shenfenzheng">返回員工身份證號</param>
        /// <param name="Kaoqinhao">返回員工姓名</param>
        public static void GetGongDiEmpByName(int DeptID, string Name, ref int EmpID, ref string Shenfenzheng, ref string Kaoqinhao)
        {
            try
            {
                EmpID = -1;
                List<EmpBaseInfo> vCache = GetGongDiEmp(DeptID);
                // Matching is by exact name with no database fallback; two employees with the same
                // name make SingleOrDefault throw, leaving EmpID at -1.
                var info = vCache.Where(c => (Name != "" && c.Name.Equals(Name))).SingleOrDefault();
                if (info != null)
                {
                    EmpID = info.EmpID;
                    Shenfenzheng = info.Shenfenzheng;
                    // Assigns the parameter its own value from the found entry; only EmpID,
                    // Shenfenzheng and Kaoqinhao reach the caller through ref.
                    Name = info.Name;
                    Kaoqinhao = info.Kaoqinhao;
                }

            }
            catch (Exception)
            {
            }
            finally
            {
            }
        }
        /// <summary>
        /// 獲取工號緩存的員工
        /// </summary>
        /// <param name="DeptID">部門</param>
        /// <param name="Gonghao">卡號</param>
        /// <param name="EmpID">返回員工ID</param>
        /// <param name="Shenfenzheng">返回員工身份證號</param>
        /// <param name="Name">返回員工姓名</param>
        public static void GetGongDiEmp(int DeptID, string Gonghao, ref int EmpID, ref string Shenfenzheng, ref string Name, ref string matchRule, ref string violation)
        {
            try
            {
                EmpID = -1;
                List<EmpBaseInfo> vCache = GetGongDiEmp(DeptID);
                // Same search as the shorter overload, but a hit also returns matchRule and
                // violation, including on the database fallback path.
                var info = vCache.Where(c => (Gonghao != "" && (c.Kaoqinhao.Equals(Gonghao) || c.Shenfenzheng.Equals(Gonghao)))).SingleOrDefault();
                if (info != null)
                {
                    EmpID = info.EmpID;
                    Shenfenzheng = info.Shenfenzheng;
                    Name = info.Name;
                    matchRule = info.matchRule;
                    violation = info.violation;
                }
                else
                {
                    if (Gonghao.Length <= 18)
                    {
                        info = GetGongDiEmpByUserID(DeptID, Gonghao);
                        if (info != null)
                        {
                            EmpID = info.EmpID;
                            Shenfenzheng = info.Shenfenzheng;
                            Name = info.Name;
                            matchRule = info.matchRule;
                            violation = info.violation;
                        }
                    }

                }

            }
            catch (Exception)
            {
            }
            finally
            {
            }
        }


        /// <summary>
        /// 獲取用戶
        /// </summary>
        /// <param name="DeptID">部門ID</param>
        /// <param name="user_id">用戶號碼</param>
        /// <returns></returns>
        public static EmpBaseInfo GetGongDiEmpByUserID(int DeptID, string user_id)
        {
            EmpBaseInfo info = null;
            try
            {
                // The department id is formatted into the SQL as an integer while the user id goes
                // in as a parameter; only a single active match gives a result.
                string strSql = string.Format(@"select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,cardnumber,matchRule,violation from dbo.empinfo where  DeptID={0} and Status=1 and Kaoqinhao=@user_id", DeptID);
                SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@user_id", SqlDbType.NVarChar) { Value = (object)user_id ?? string.Empty } };
                System.Data.DataTable dt = DbHelperSQL.Query(strSql, parms).Tables[0];
                if (dt.Rows.Count == 1)
                {
                    info = new EmpBaseInfo
                    {
                        EmpID = int.Parse(dt.Rows[0]["EmpID"].ToString()),
                        Gonghao = dt.Rows[0]["Gonghao"].ToString(),
                        Shenfenzheng = dt.Rows[0]["Shenfenzheng"].ToString(),
                        Name = dt.Rows[0]["Name"].ToString(),
                        cardnumber = dt.Rows[0]["cardnumber"].ToString(),
                        matchRule = dt.Rows[0]["matchRule"].ToString(),
                        violation = dt.Rows[0]["violation"].ToString()
                    };
                }

            }
            catch (Exception)
            {

            }
            return info;

        }
        /// <summary>
        /// 獲取用戶
        /// </summary>
        /// <param name="DeptID">部門ID</param>
        /// <param name="Shenfenzheng">身份證號碼</param>
        /// <returns></returns>
        public static EmpBaseInfo GetGongDiEmpBySfz(int DeptID, string Shenfenzheng)
        {
            EmpBaseInfo info = null;
            try
            {
                // Looks up by ID number within the department; like the user-id query, several
                // matches or an error give null.
                string strSql = string.Format(@"select EmpID,Kaoqinhao,Gonghao,Shenfenzheng,Name,cardnumber,matchRule,violation from dbo.empinfo where DeptID={0} and Status=1 and Shenfenzheng=@Shenfenzheng", DeptID);
                SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@Shenfenzheng", SqlDbType.NVarChar) { Value = (object)Shenfenzheng ?? string.Empty } };
                System.Data.DataTable dt = DbHelperSQL.Query(strSql, parms).Tables[0];
                if (dt.Rows.Count == 1)
                {
                    info = new EmpBaseInfo
                    {
                        EmpID = int.Parse(dt.Rows[0]["EmpID"].ToString()),
                        Gonghao = dt.Rows[0]["Gonghao"].ToString(),
                        Kaoqinhao = dt.Rows[0]["Kaoqinhao"].ToString(),
                        Shenfenzheng = dt.Rows[0]["Shenfenzheng"].ToString(),
                        Name = dt.Rows[0]["Name"].ToString(),
                        cardnumber = dt.Rows[0]["cardnumber"].ToString(),
                        matchRule = dt.Rows[0]["matchRule"].ToString(),
                        violation = dt.Rows[0]["violation"].ToString()
                    };
                }

            }
            catch (Exception)
            {

            }
            return info;

        }
        /// <summary>
        /// 獲取工號緩存的員工
        /// </summary>
        /// <param name="DeptID">部門</param>
        /// <param name="Shenfenzheng">身份證號碼</param>
        /// <param name="EmpID">返回員工ID</param>
        /// <param name="Gonghao">返回工號</param>
        /// <param name="Kaoqinhao">返回考勤號碼</param>/// 
        /// <param name="Name">返回員工姓名</param>
        public static void GetGongDiEmpByShenFenzheng(int DeptID, string Shenfenzheng, ref int EmpID, ref string Gonghao, ref string Kaoqinhao, ref string Name)
        {
            try
            {
                EmpID = -1;
                List<EmpBaseInfo> vCache = GetGongDiEmp(DeptID);
                // An empty ID number matches nothing, and a duplicate ID number in the cached list
                // throws and leaves EmpID at -1.
                var info = vCache.Where(c => (Shenfenzheng != "" && c.Shenfenzheng.Equals(Shenfenzheng))).SingleOrDefault();
                if (info != null)
                {
                    EmpID = info.EmpID;
                    Shenfenzheng = info.Shenfenzheng;
                    Name = info.Name;
                    Gonghao = info.Gonghao;
                    Kaoqinhao = info.Kaoqinhao;
                }
                else
                {
                    // The database fallback only runs for values of exactly 18 characters; shorter
                    // or longer inputs stop at the cache.
                    if (Shenfenzheng.Length == 18)
                    {
                        info = GetGongDiEmpBySfz(DeptID, Shenfenzheng);
                        if (info != null)
                        {
                            EmpID = info.EmpID;
                            Shenfenzheng = info.Shenfenzheng;
                            Name = info.Name;
                            Gonghao = info.Gonghao;
                            Kaoqinhao = info.Kaoqinhao;
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
            finally
            {
            }
        }

        /// <summary>
        /// 獲取工號緩存的員工
        /// </summary>
        /// <param name="DeptID">部門</param>
        /// <param name="Shenfenzheng">身份證號碼</param>
        /// <param name="EmpID">返回員工ID</param>
        /// <param name="Gonghao">返回工號</param>
        /// <param name="Kaoqinhao">返回考勤號碼</param>/// 
        /// <param name="Name">返回員工姓名</param>
        public static void GetGongDiEmpByShenFenzheng(int DeptID, string Shenfenzheng, ref int EmpID, ref string Gonghao, ref string Kaoqinhao, ref string Name, ref string matchRule, ref string violation)
        {
            try
            {
                EmpID = -1;
                List<EmpBaseInfo> vCache = GetGongDiEmp(DeptID);
                // Same search as the overload above; a hit also fills matchRule and violation.
                var info = vCache.Where(c => (Shenfenzheng != "" && c.Shenfenzheng.Equals(Shenfenzheng))).SingleOrDefault();
                if (info != null)
                {
                    EmpID = info.EmpID;
                    Shenfenzheng = info.Shenfenzheng;
                    Name = info.Name;
                    Gonghao = info.Gonghao;
                    Kaoqinhao = info.Kaoqinhao;
                    matchRule = info.matchRule;
                    violation = info.violation;
                }
                else
                {
                    if (Shenfenzheng.Length == 18)
                    {
                        info = GetGongDiEmpBySfz(DeptID, Shenfenzheng);
                        if (info != null)
                        {
                            EmpID = info.EmpID;
                            Shenfenzheng = info.Shenfenzheng;
                            Name = info.Name;
                            Gonghao = info.Gonghao;
                            Kaoqinhao = info.Kaoqinhao;
                            matchRule = info.matchRule;
                            violation = info.violation;
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
            finally
            {
            }
        }

        /// <summary>
        /// 獲取工號緩存的員工
        /// </summary>
        /// <param name="DeptID">部門</param>
        /// <param name="UP_GuID_WO">考勤號碼</param>
        /// <param name="EmpID">返回員工ID</param>
        /// <param name="Shenfenzheng">返回員工身份證號</param>
        /// <param name="Name">返回員工姓名</param>
        /// <param name="BadgeNumber">返回人事號碼</param>
        public static void GetGongDiEmpWO(int DeptID, string UP_GuID_WO, ref int EmpID, ref string Shenfenzheng, ref string Name, ref string BadgeNumber)
        {
            try
            {
                EmpID = -1;
                List<EmpBaseInfo> vCache = GetGongDiEmp(DeptID);
                // UP_GuID_WO values come from the department list, and a hit returns the
                // employee's Kaoqinhao as BadgeNumber.
                var info = vCache.Where(c => (UP_GuID_WO != "" && c.UP_GuID_WO.Equals(UP_GuID_WO))).SingleOrDefault();
                if (info != null)
                {
                    EmpID = info.EmpID;
                    Shenfenzheng = info.Shenfenzheng;
                    Name = info.Name;
                    BadgeNumber = info.Kaoqinhao;
                }

            }
            catch (Exception)
            {
            }
            finally
            {
            }
        }
        /// <summary>
        /// 獲取工號緩存的員工
        /// </summary>
        /// <param name="DeptID">部門</param>
        /// <param name="UP_GuID_WO">考勤號碼</param>
        /// <param name="EmpID">返回員工ID</param>
        public static void GetGongDiEmpWO(int DeptID, string UP_GuID_WO, ref int EmpID)
        {
            try
            {
                // Unlike the overload above, EmpID is not reset first, so on a miss or error the
                // caller's value is left unchanged.
                List<EmpBaseInfo> vCache = GetGongDiEmp(DeptID);
                var info = vCache.Where(c => (UP_GuID_WO != "" && c.UP_GuID_WO.Equals(UP_GuID_WO))).SingleOrDefault();
                if (info != null)
                {
                    EmpID = info.EmpID;
                }

            }
            catch (Exception)
            {
            }
            finally
            {
            }
        }
        /// <summary>
        /// 取得賭工地緩存用戶
        /// </summary>
        /// <param name="dbName">數據庫</param>
        /// <returns>返回用戶列表</returns>
        public static List<EmpBaseInfo> GetBSEmpWO(string dbName, string UP_GuID_WO)
        {
            List<EmpBaseInfo> vCache = new List<EmpBaseInfo>();
            // The key ignores UP_GuID_WO and joins dbName with no separator, so every work-order
            // lookup for a database shares one list held thirty minutes.
            string strKey = "GetBSEmpWO" + dbName;
            object _obj = DataCache.GetCache(strKey);
            if (_obj != null)
            {
                vCache = (List<EmpBaseInfo>)_obj;
            }
            else
            {
                try
                {
                    // Loads employees of any status whose UP_GuID_WO is non-empty. A plain name is
                    // wrapped as "[name].dbo."; a dbName already containing [ and ] is used as the
                    // whole prefix, so it must end with its schema part, e.g. "[Site01].dbo."
                    // gives "[Site01].dbo.empinfo".
                    string strSql = string.Format(@"select EmpID,DeptID,Kaoqinhao,Gonghao,Shenfenzheng,Name,UP_GuID_WO from {0}empinfo where isnull(UP_GuID_WO,'')<>''", dbName == "" ? "" : "[" + dbName + "].dbo.");
                    if (dbName.IndexOf("[") >= 0 && dbName.IndexOf("]") >= 0)
                    {
                        strSql = string.Format(@"select EmpID,DeptID,Kaoqinhao,Gonghao,Shenfenzheng,Name,UP_GuID_WO from {0}empinfo where isnull(UP_GuID_WO,'')<>''", dbName);
                    }
                    System.Data.DataTable dt = DbHelperSQL.Query(strSql).Tables[0];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        vCache.Add(new EmpBaseInfo()
                        {
                            DeptID = int.Parse(dt.Rows[i]["DeptID"].ToString()),
                            EmpID = int.Parse(dt.Rows[i]["EmpID"].ToString()),
                            Gonghao = dt.Rows[i]["Gonghao"].ToString(),
                            Shenfenzheng = dt.Rows[i]["Shenfenzheng"].ToString(),
                            Name = dt.Rows[i]["Name"].ToString(),
                            Kaoqinhao = dt.Rows[i]["Kaoqinhao"].ToString(),
                            UP_GuID_WO = dt.Rows[i]["UP_GuID_WO"].ToString()
                        });
                    }
                    // A failed load skips this line, so nothing is cached and the next call
                    // queries again, returning whatever rows were added before the failure.
                    DataCache.SetCache(strKey, vCache, DateTime.Now.AddMinutes(30), TimeSpan.Zero);

                }
                catch (Exception)
                {
                }
                finally
                {
                }

            }
            return vCache;
        }

        /// <summary>
        /// 獲取工號緩存的員工
        /// </summary>
        /// <param name="dbName">數據庫</param>
        /// <param name="UP_GuID_WO">考勤號碼</param>
        /// <param name="Shenfenzheng">返回員工身份證號</param>
        /// <param name="Name">返回員工姓名</param>
        /// <param name="BadgeNumber">返回人事號碼</param>
        public static void GetBSEmpWO(string dbName, string UP_GuID_WO, ref string Shenfenzheng, ref string Name, ref string BadgeNumber)
        {
            try
            {
                // The list is shared per database; the work-order value only filters it here.
                List<EmpBaseInfo> vCache = GetBSEmpWO(dbName, UP_GuID_WO);
                // On a miss, a duplicate work order or an error, the ref values are left as the
                // caller passed them, since none is reset first.
                var info = vCache.Where(c => (UP_GuID_WO != "" && c.UP_GuID_WO.Equals(UP_GuID_WO))).SingleOrDefault();
                if (info != null)
                {
                    Shenfenzheng = info.Shenfenzheng;
                    Name = info.Name;
                    BadgeNumber = info.Kaoqinhao;
                }

            }
            catch (Exception)
            {
            }
            finally
            {
            }
        }
    }
}
