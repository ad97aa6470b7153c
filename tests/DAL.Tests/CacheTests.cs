/*
 * Exercises the static cache class against a reset database holding two machines and one door
 * device. It covers device lookup by serial or door number, the mode and database settings, the
 * column upgrade run by IniSql, the cached pending-command flag, employee look-ups and per-person
 * handshake values. Several tests show that cache keeps the first answer it computes until a
 * matching reset or remove call clears it, so a change in the tables shows up only after that
 * call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// The device registry, site settings, schema upgrade and employee look-ups of cache.cs.
    /// </summary>
    [Collection("db")]
    public class CacheTests
    {
        /// <summary>
        /// SN001 is marked as seen now through CNTTimes, while SN002 has none. The door device is
        /// found by its MachineNumber 77.
        /// </summary>
        public CacheTests()
        {
            Database.Reset();
            Database.Exec("insert into Machines(ID,machine_sn,MachineAlias,Area,AreaName,devType,devTypeUse,inout,PZNO,EnableFk,Deleted,CNTTimes) values(5,'SN001','Gate','12','Hall',103,'1',1,'Q1',1,0,getdate())");
            Database.Exec("insert into Machines(ID,machine_sn,MachineAlias,Area,AreaName,devType,devTypeUse,inout,PZNO,EnableFk,Deleted) values(6,'SN002','Old','12','Hall',100,'1',1,'',0,0)");
            Database.Exec("insert into wmMjDevice(ID,MachineNumber,MachineAlias,Area_bh,DeviceName,devType,EnableFk) values(9,77,'Door','3','Side door',150,0)");
        }

        [Fact]
        public void FindsKnownDeviceAndRecordsUnknownSerial()
        {
            Model.LTPCache device = cache.GetCache("SN001");

            Assert.Equal(5, device.ID);
            Assert.Equal("HRServer", device.DBName);
            // DBNameStr is the bracketed database name plus the dbo schema, ready to prefix table
            // names.
            Assert.Equal("[HRServer].dbo.", device.DBNameStr);
            Assert.Equal("12", device.Area);
            Assert.Equal(103, device.devType);
            Assert.Equal("machines", device.FromTable);
            Assert.Equal("1", device.EnableFk);
            Assert.Equal(100, cache.GetCache("SN002").devType);
            // A number with no Machines row is looked up in wmMjDevice, whose DeviceName becomes
            // AreaName.
            Model.LTPCache door = cache.GetCache("77");
            Assert.Equal("wmMjDevice", door.FromTable);
            Assert.Equal("Side door", door.AreaName);

            Assert.Null(cache.GetCache("XYZ"));
            // Although the unknown serial is asked for twice, it is written to Machines_sn only
            // once.
            Assert.Null(cache.GetCache("XYZ"));
            Assert.Equal(1, Database.Query("select * from Machines_sn where machine_sn='XYZ'").Rows.Count);
        }

        [Fact]
        public void SingleSiteModeReadsMachinesOnlyWithDepartment()
        {
            // Mode 1 reads Machines alone.
            Database.Set("SiteAndAttendance", "1");

            Model.LTPCache device = cache.GetCache("SN001");

            // DeptID comes from the Area text "12". PZNO reads empty although the row holds "Q1",
            // and MacYzfs stays -1.
            Assert.Equal(12, device.DeptID);
            Assert.Equal("", device.PZNO);
            Assert.Equal(-1, device.MacYzfs);
            // SN002 and door 77 are both found in mode 2 but not in mode 1.
            Assert.Null(cache.GetCache("SN002"));
            Assert.Null(cache.GetCache("77"));
        }

        [Fact]
        public void ResetMakesTheNextLookUpRebuild()
        {
            Assert.Equal("Hall", cache.GetCache("SN001").AreaName);
            Database.Exec("update Machines set AreaName='Lobby' where ID=5");
            // The cached device still shows the old name after the table changes.
            Assert.Equal("Hall", cache.GetCache("SN001").AreaName);

            cache.ReSetMacCache();

            Assert.Equal("Lobby", cache.GetCache("SN001").AreaName);
        }

        [Fact]
        public void SiteSettings()
        {
            // These are the values left after Database.Reset: mode "2" and the HRServer database.
            Assert.Equal("2", cache.GetSiteAndAttendance());
            Assert.Equal("HRServer", cache.GetDBName());
        }

        [Fact]
        public void IniSqlAddsMissingColumnsOncePerDatabase()
        {
            Database.Load("Upgrade1");
            // IniSql adds MachineOperComm.TimeID and MachineYzList.EmpID to a database that lacks
            // them.
            cache.IniSql("Upgrade1", "2");
            Assert.Equal(1, Columns("Upgrade1", "MachineOperComm", "TimeID"));
            Assert.Equal(1, Columns("Upgrade1", "MachineYzList", "EmpID"));

            // IniSql runs before Upgrade2 exists and again after it is loaded. The second call
            // adds nothing, so the name is remembered from the first call.
            cache.IniSql("Upgrade2", "2");
            Database.Load("Upgrade2");
            cache.IniSql("Upgrade2", "2");
            Assert.Equal(0, Columns("Upgrade2", "MachineOperComm", "TimeID"));
        }

        private static int Columns(string db, string table, string column)
        {
            // The database name is spliced in with brackets because it cannot be a parameter;
            // table and column are passed as parameters.
            return Database.Query(string.Format("select name from [{0}].dbo.syscolumns where id=(select id from [{0}].dbo.sysobjects where name=@p0) and name=@p1", db), table, column).Rows.Count;
        }

        [Fact]
        public void PendingCommandFlagCountsOnlineDevicesAndIsCached()
        {
            Database.Exec("insert into MachineOperComm(MachineID,machine_sn,EmpID,CommandNum,OperSing) values(6,'SN002',1,105,0)");
            // A command for SN002, which has no CNTTimes, does not set the flag for area 12.
            Assert.False(cache.GetCacheHasCommad("2", 12, "HRServer"));

            Database.Exec("insert into MachineOperComm(MachineID,machine_sn,EmpID,CommandNum,OperSing) values(5,'SN001',1,105,0)");
            // Still false: the earlier answer stays cached for this mode, department and database
            // until it is removed.
            Assert.False(cache.GetCacheHasCommad("2", 12, "HRServer"));
            cache.RemoveCacheHasCommad("2", 12, "HRServer");
            Assert.True(cache.GetCacheHasCommad("2", 12, "HRServer"));
            // Another department reads false, and an empty database name reads the same data as
            // HRServer.
            Assert.False(cache.GetCacheHasCommad("1", 13, "HRServer"));
            Assert.True(cache.GetCacheHasCommad("1", 12, ""));

            Database.Exec("update MachineOperComm set OperSing=1");
            cache.RemoveCacheHasCommad("2", 12, "HRServer");
            // Once every command is marked sent, the rebuilt flag is false again.
            Assert.False(cache.GetCacheHasCommad("2", 12, "HRServer"));
        }

        [Fact]
        public void EmployeeLookUps()
        {
            Database.Exec("insert into EmpInfo(EmpID,DeptID,Name,Kaoqinhao,Gonghao,Shenfenzheng,cardnumber,Status) values(1,12,'Li Lei','1001','G1','110101199001011234','C1',1)");
            Database.Exec("insert into EmpInfo(EmpID,DeptID,Name,Kaoqinhao,Gonghao,Shenfenzheng,cardnumber,Status) values(2,12,'Han Mei','1002','G2','110101199001015678','C2',0)");

            // Employees are found by Kaoqinhao; employee 2, with status 0, is not found.
            Assert.Equal(1, cache.GetEmpByUserID("1001", "").EmpID);
            Assert.Equal("G1", cache.GetEmpByUserID("1001", "HRServer").Gonghao);
            Assert.Null(cache.GetEmpByUserID("1002", ""));

            // Only the active employee of department 12 is listed.
            List<EmpBaseInfo> site = cache.GetGongDiEmp(12);
            Assert.Single(site);
            Assert.Equal("C1", site[0].cardnumber);
            int empId = 0;
            string sfz = "", name = "";
            // Finds the employee by ID number and fills the ref arguments.
            cache.GetGongDiEmp(12, "110101199001011234", ref empId, ref sfz, ref name);
            Assert.Equal(1, empId);
            Assert.Equal("Li Lei", name);
            cache.GetGongDiEmp(12, "1002", ref empId, ref sfz, ref name);
            // The kaoqinhao of the inactive employee yields -1.
            Assert.Equal(-1, empId);
        }

        [Fact]
        public void PersonHandshakeState()
        {
            int[] statuses = { 0, 3, 0, 1, 0 };
            List<int> answers = new List<int>();
            foreach (int s in statuses) answers.Add(cache.GetCacheEmpStatus("SN1", "1001", s));
            // Traced: 0, 3 and 0 come back as given, and 1 comes back as 1. The final 0 also
            // returns 1, so a stored 1 outlasts a later 0 while a stored 3 does not.
            Assert.Equal(new[] { 0, 3, 0, 1, 1 }, answers);
            cache.RemoveCacheEmpStatus("SN1", "1001");
            // After removal a plain 0 comes back.
            Assert.Equal(0, cache.GetCacheEmpStatus("SN1", "1001", 0));

            // The first kaoqinhao stored for the serial and command 55 is returned on later calls,
            // whether they pass an empty or a different one.
            Assert.Equal("1001", cache.GetCacheEmpComid("SN1", 55, "1001"));
            Assert.Equal("1001", cache.GetCacheEmpComid("SN1", 55, ""));
            Assert.Equal("1001", cache.GetCacheEmpComid("SN1", 55, "1002"));

            Model.Yzt.BasePersons first = new Model.Yzt.BasePersons();
            // null is returned and not kept; after that, the first object stored is returned in
            // place of any later one.
            Assert.Null(cache.GetCacheEmp("k1", null));
            Assert.Same(first, cache.GetCacheEmp("k1", first));
            Assert.Same(first, cache.GetCacheEmp("k1", new Model.Yzt.BasePersons()));
        }
    }
}
