/*
 * Exercises the visitor data access. FKUserDetail adds or refreshes visitors and, from the cached
 * device, resolves staff and visitor passes. FKEmpInOut stores pass records, MachineEmpJKM does
 * create, read, update and delete with a cached read, and the static HL.FKJKM look-ups query
 * FKInfo in the database named HL and read the device's area. The constructor resets the database
 * and seeds one device, SN001 with Machines ID 5 and Area 12, which each test reads through
 * cache.GetCache. Pass inserts FKInfo rows with a chosen window, area, Status, enable and
 * isSuiCong.
 */
using System;
using System.Data;
using Model.MegVii;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// Visitors and strangers (FKUserDetail), their passes (FKEmpInOut), health codes (MachineEmpJKM)
    /// and the visitor-pass look-ups of HL.FKJKM.
    /// </summary>
    [Collection("db")]
    public class VisitorTests
    {
        public VisitorTests()
        {
            Database.Reset();
            // Area 12 is the area the staff and pass look-ups compare against.
            Database.Exec("insert into Machines(ID,machine_sn,MachineAlias,Area,AreaName,devType,inout,Deleted) values(5,'SN001','Gate','12','Hall',103,1,0)");
        }

        /// <summary>
        /// Kaoqinhao and cardnumber are derived from the ID, so Pass(30, …) gives K30 and C30. isOk
        /// is 1 for every pass.
        /// </summary>
        private static void Pass(int id, string sfz, string name, DateTime from, DateTime to, string fkcq, int? status, int enable, int suiCong, string addressIds = "")
        {
            Database.Exec("insert into FKInfo(EmpID,Kaoqinhao,Name,SFZHM,cardnumber,FKYXkssj,FKYXjssj,FKCQ,FKZYAddressIDS,Status,enable,isOk,isSuiCong) values(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,1,@p11)",
                id, "K" + id, name, sfz, "C" + id, from, to, fkcq, addressIds, status, enable, suiCong);
        }

        [Fact]
        public void AddsVisitorOnceRefreshesAfterAYearAndFindsBlacklist()
        {
            Model.LTPCache mac = cache.GetCache("SN001");
            FKUserDetail dal = new FKUserDetail(mac.DBName);
            Model.FKUserDetail m = new Model.FKUserDetail { Name = "Li", Shenfenzheng = "110101199001011234", IsBlack = true, ImageZJUrl = "zj.jpg", ImageUrl = "a.jpg", Remark = "r", AddTime = new DateTime(2023, 1, 10) };

            // The first call inserts and returns the new EmpID.
            int id = dal.AddOrUpdate(m);
            m.Name = "Li Wei";
            m.AddTime = new DateTime(2023, 12, 1);
            // About eleven months later the same Shenfenzheng returns 0, and the stored name is
            // unchanged.
            Assert.Equal(0, dal.AddOrUpdate(m));
            Assert.Equal("Li", Database.Query("select Name from FKUserDetail").Rows[0][0]);
            m.AddTime = new DateTime(2024, 3, 1);
            // About fourteen months after the first AddTime the call again returns 0, but this
            // time the name and AddTime are replaced, as the checks below show.
            Assert.Equal(0, dal.AddOrUpdate(m));

            DataRow row = Database.Query("select * from FKUserDetail").Rows[0];
            Assert.Equal(id, row["EmpID"]);
            Assert.Equal("Li Wei", row["Name"]);
            Assert.Equal(new DateTime(2024, 3, 1), row["AddTime"]);
            string sfz = null;
            bool black = false;
            // Looks the visitor up by EmpID and returns the Shenfenzheng and blacklist flag
            // through the ref arguments.
            dal.GetFKUserDetailByCache(mac, id.ToString(), ref sfz, ref black);
            Assert.Equal("110101199001011234", sfz);
            Assert.True(black);
            // An unknown ID overwrites both ref values with "" and false rather than leaving them
            // as they were.
            dal.GetFKUserDetailByCache(mac, "999", ref sfz, ref black);
            Assert.Equal("", sfz);
            Assert.False(black);
        }

        [Fact]
        public void GrantsStaffTheAreasOfTheirOwnAndTheirDepartmentsGroups()
        {
            // Employee 1 is in group 5, which covers area 12. Employee 2 has no group, but
            // department 4 lists groups 7 and 8, and 8 covers area 12. Employee 3 is only in group
            // 6, which covers area 13.
            Database.Exec("insert into EmpInfo(EmpID,DeptID,Name,Status,AIGroupID) values(1,3,'A',1,5),(2,4,'B',1,0),(3,3,'C',1,6)");
            Database.Exec("insert into AIGroup(ID) values(5),(6),(8)");
            Database.Exec("insert into AIGroupList(HeadID,AreaID) values(5,12),(6,13),(8,12)");
            Database.Exec("insert into DeptInfo(DeptID,DeptName,AIDGroupIDs,deleted) values(4,'D4','7,8',0)");
            Model.LTPCache mac = cache.GetCache("SN001");
            FKUserDetail dal = new FKUserDetail(mac.DBName);

            int[] status = new int[4];
            int[] emp = { 1, 2, 3, 9 };
            for (int i = 0; i < 4; i++)
            {
                AISnapRec info = new AISnapRec { ValidStatus = -1 };
                dal.GetEmpByCache(mac, emp[i], ref info);
                status[i] = info.ValidStatus;
            }

            // 0 means access to the device's area 12 is granted, through the employee's own group
            // or the department's. Employee 3 (area 13 only) and the missing employee 9 get 1.
            Assert.Equal(new[] { 0, 0, 1, 1 }, status);
        }

        [Fact]
        public void ChecksVisitorPassAgainstTheDeviceAddress()
        {
            DateTime day = new DateTime(2024, 5, 1);
            // Pass 20 has a null Status, pass 21 has Status 1 and lists address 7 among others,
            // and pass 22 starts the next day.
            Pass(20, "S1", "Wang", day.AddHours(8), day.AddHours(18), "North", null, 1, 0, "7");
            Pass(21, "S1", "Wang", day.AddHours(-30), day.AddHours(9), "North", 1, 1, 0, "3,7");
            Pass(22, "S1", "Wang", day.AddDays(1), day.AddDays(2), "North", 1, 1, 0, "7");
            Model.LTPCache mac = cache.GetCache("SN001");
            FKUserDetail dal = new FKUserDetail(mac.DBName);

            AISnapRec info = new AISnapRec();
            dal.GetEmpHLFKByCache(mac, day.AddHours(10), "S1", ref info);
            // Without FKZYAddress on the device, pass 20 is reported with ValidStatus 1 and no
            // Shenfenzheng.
            Assert.Equal(new object[] { 20, "FKInfo", 1, null }, new object[] { info.EmpId, info.SourceTable, info.ValidStatus, info.Shenfenzheng });

            // Nothing in src fills the device's FKZYAddress; with it set, the pass with the highest Status wins.
            mac.FKZYAddress = 7;
            info = new AISnapRec();
            dal.GetEmpHLFKByCache(mac, day.AddHours(10), "S1", ref info);
            Assert.Equal(new object[] { 21, "FKInfo", 0, "S1" }, new object[] { info.EmpId, info.SourceTable, info.ValidStatus, info.Shenfenzheng });

            info = new AISnapRec();
            dal.GetEmpHLFKByCache(mac, day.AddHours(10), "S2", ref info);
            // A Shenfenzheng with no pass falls back to FKUserDetail with ValidStatus 2.
            Assert.Equal(new object[] { "FKUserDetail", 2 }, new object[] { info.SourceTable, info.ValidStatus });
        }

        [Fact]
        public void ChecksVisitorPassInTheSiteDatabase()
        {
            DateTime day = new DateTime(2024, 5, 1);
            Database.Execute("HL", "insert into FKInfo(EmpID,Name,SFZHM,FKYXkssj,FKYXjssj,FKCQ,FKZYAddressIDS,Status,isOk,isSuiCong) values(60,'Zhou','S6',@p0,@p1,'North','7',1,1,0)", day.AddHours(8), day.AddHours(18));
            Model.LTPCache mac = cache.GetCache("SN001");
            mac.FKZYAddress = 7;

            AISnapRec info = new AISnapRec();
            // The pass exists only in HL, so the look-up finds it only because FKUserDetail is
            // built with that database name.
            new FKUserDetail("HL").GetEmpHLFKByCache(mac, day.AddHours(10), "S6", ref info);
            Assert.Equal(new object[] { 60, "FKInfo", 0 }, new object[] { info.EmpId, info.SourceTable, info.ValidStatus });
        }

        [Fact]
        public void RecordsPassWithTemperature()
        {
            Model.LTPCache mac = cache.GetCache("SN001");
            DateTime t = new DateTime(2024, 5, 1, 8, 30, 0);

            // Add returns the new row ID, and MachineID comes from the cached device, which is 5.
            int id = new FKEmpInOut(mac).Add(new Model.FKEmpInOut { Checktime = t, Photopath = "p", Photoname = "a.jpg", EveryDay = 20240501, MachineID = mac.ID, inout = 1, EmpID = 21, Kaoqinhao = "K21", addtime = t, temperature = 37.35m, JKM = 1 });

            DataRow row = Database.Query("select * from FKEmpInOut").Rows[0];
            Assert.Equal(id, row["ID"]);
            // The temperature keeps both decimals.
            Assert.Equal(new object[] { t, 5, 21, "K21", 37.35m, 1 }, new[] { row["Checktime"], row["MachineID"], row["EmpID"], row["Kaoqinhao"], row["temperature"], row["JKM"] });
        }

        [Fact]
        public void StoresReadsChangesAndRemovesHealthCode()
        {
            MachineEmpJKM dal = new MachineEmpJKM(cache.GetCache("SN001").DBName);
            Model.yfCallback.MachineEmpJKM m = new Model.yfCallback.MachineEmpJKM { Shenfenzheng = "S1", JKCode = "green", EveryDay = 20240501, PostJB = "{}", Response = "ok", SourceType = 1 };

            // Rows are identified by Shenfenzheng, code, day and SourceType together.
            Assert.False(dal.Exists("S1", "green", 20240501, 1));
            m.ID = dal.Add(m);
            Assert.True(dal.Exists("S1", "green", 20240501, 1));
            Model.yfCallback.MachineEmpJKM read = dal.GetModelByCache("S1", "green", 20240501, 1);
            Assert.Equal(new object[] { m.ID, "ok", 1 }, new object[] { read.ID, read.Response, read.SourceType });
            // AddTime was never set on the model, yet it reads back as the current time, so Add
            // fills it in.
            Assert.True((DateTime.Now - read.AddTime).TotalMinutes < 1);
            Assert.Equal("ok", dal.GetModelByCache(m.ID).Response);

            m.Response = "changed";
            m.AddTime = new DateTime(2024, 5, 1);
            Assert.True(dal.Update(m));
            // GetModel reads the table directly, so it sees the new Response and AddTime.
            Assert.Equal(new object[] { "changed", new DateTime(2024, 5, 1) }, new object[] { dal.GetModel(m.ID).Response, dal.GetModel("S1", "green", 20240501, 1).AddTime });
            Assert.Equal("ok", dal.GetModelByCache(m.ID).Response); // the cache keeps the old row for 5 minutes
            Assert.True(dal.Delete(m.ID));
            // A second delete finds no row and returns false.
            Assert.False(dal.Delete(m.ID));
            Assert.Null(dal.GetModel(m.ID));
            // A key that never existed returns null from the cached read as well.
            Assert.Null(dal.GetModelByCache("S1", "green", 20240502, 1));
        }

        [Fact]
        public void FindsVisitorPassInTheSecondDatabaseAndTheDeviceParentArea()
        {
            // The pass lives in HL, with a window from an hour before now to an hour after.
            Database.Execute("HL", "insert into FKInfo(EmpID,Name,SFZHM,FKYXkssj,FKYXjssj,isOk,isSuiCong) values(41,'Zhao','S4',@p0,@p1,1,0)", DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1));
            Database.Exec("insert into MachinesArea(ID,AreaNum,AreaName,deleted) values(12,'0102','Hall',0),(1,'01','North',0)");
            int emp = -1;
            string name = null;

            HL.FKJKM.GetFkInfo("S4", ref emp, ref name);

            Assert.Equal(41, emp);
            Assert.Equal("Zhao", name);
            HL.FKJKM.GetFkInfo("S5", ref emp, ref name);
            // An unknown Shenfenzheng sets emp to 0.
            Assert.Equal(0, emp);
            // The device's area 12 has AreaNum 0102. The name returned is that of area 01, whose
            // AreaNum is the first part of 0102.
            Assert.Equal("North", HL.FKJKM.GetAreaNameParent("SN001"));
            // A serial with no device gives "".
            Assert.Equal("", HL.FKJKM.GetAreaNameParent("SN002"));
        }

        [Fact]
        public void ResolvesVisitorAtGateThroughReturnedCardsCompanionsAndNames()
        {
            DateTime day = new DateTime(2024, 5, 1);
            // S1 has three passes: 30 is enabled at the North gate, 31 has enable -1, and 32 is
            // for South. Pass 40 has isSuiCong 30, and pass 50 points at a missing pass 99.
            Pass(30, "S1", "Wang", day, day.AddDays(1), "North", 1, 1, 0);
            Pass(31, "S1", "Wang", day, day.AddDays(1), "North", 1, -1, 0);
            Pass(32, "S1", "Wang", day, day.AddDays(1), "South", 1, 1, 0);
            Pass(40, "S2", "Sun", day, day.AddDays(1), "North", 1, 0, 30);
            Pass(50, "S3", "Qian", day, day.AddDays(1), "North", 1, 1, 99);
            string[] got = Gate(day.AddHours(9), "Wang", "S1");
            // Only pass 30 qualifies for S1 at North.
            Assert.Equal(new[] { "30", "Wang", "K30", "C30", "1", "True", "North", "1" }, got);
            // Pass 40 is returned with its own ID, name and Kaoqinhao, but with the card of pass
            // 30, the pass its isSuiCong names.
            Assert.Equal(new[] { "40", "Sun", "K40", "C30", "1", "True", "North", "1" }, Gate(day.AddHours(9), "Sun", "S2"));
            // A companion of a missing pass sets the last output to 3.
            Assert.Equal("3", Gate(day.AddHours(9), "Qian", "S3")[7]);
            // An unknown Shenfenzheng sets emp 0, name "" and the last output 4, and leaves k, c,
            // e and f as they were.
            Assert.Equal(new[] { "0", "", "k", "c", "e", "False", "f", "4" }, Gate(day.AddHours(9), "Wang", "S9"));
            // Outside the window, emp is 0 and every marker output, the last one included, is left
            // unchanged.
            Assert.Equal(new[] { "0", "", "k", "c", "e", "False", "f", "s" }, Gate(day.AddDays(2), "Wang", "S1"));
        }

        private static string[] Gate(DateTime time, string name, string sfz)
        {
            int emp = -1;
            // Each ref output starts as a marker letter so the asserts can tell which ones the
            // call writes.
            string n = null, k = "k", c = "c", e = "e", f = "f", s = "s";
            bool ok = false;
            HL.FKJKM.GetFkInfo_BS(time, name, sfz, "North", ref emp, ref n, ref k, ref c, ref e, ref ok, ref f, ref s);
            return new[] { emp.ToString(), n, k, c, e, ok.ToString(), f, s };
        }
    }
}
