/*
 * Tests the CountriesFace data classes against rows inserted straight into the database. It covers
 * account and device lookups through LTP, and command, result and condition records that
 * CheckMemorySpam reloads into the static PulicResultData lists. It also covers the ProjectUser
 * add-or-update and the AccessTime writes driven by CheckMemorySpam.dicMac. Static lists and
 * dictionaries outlive a test, so tests that read them clear them first; the constructor gives
 * every test one project and two devices.
 */
using System;
using System.Data;
using Model.CountriesFace;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// The device platform of CountriesFace/: cached accounts and devices, command and result records,
    /// and the last-seen bookkeeping.
    /// </summary>
    [Collection("db")]
    public class DevicePlatformTests
    {
        public DevicePlatformTests()
        {
            Database.Reset();
            Database.Exec("insert into ProjectInformation(ID,HttpUrl,UnregisteredUrl) values(1,'http://127.0.0.1/cb','http://127.0.0.1/un')");
            // D002 has DeleteFlag 1, so device lookups skip it.
            Database.Exec("insert into Device(DeviceNumber,DeviceName,DeviceAreaName,CompanyId,CompanyCode,DeleteState,DevicState,DeleteFlag) values('D001','Gate','Hall',1,100,1,1,0),('D002','Old','Hall',1,100,1,1,1)");
        }

        [Fact]
        public void LogsInAccountsAndFindsDevicesFromCache()
        {
            Database.Exec("insert into UserInformation(Account,Password,Token,CompanyId,CompanyCode,DeleteState,UserType) values('acc','pwd','tok',1,100,1,2),('gone','pwd','t2',1,100,0,2),('web','pwd','t3',1,100,1,1)");
            CountriesFace.LTP ltp = new CountriesFace.LTP();

            ltp.SetUserInformationCache();
            // Only accounts with DeleteState 1 and UserType 2 are offered, and a password, when
            // given, must match: acc passes, gone (DeleteState 0) and web (UserType 1) do not.
            UserInformation user = ltp.GetUserInformationCache("acc", "pwd");
            Assert.Equal(new object[] { "acc", "pwd", "tok", 1, "100" }, new object[] { user.Account, user.Password, user.Token, user.CompanyId, user.CompanyCode });
            Assert.Null(ltp.GetUserInformationCache("acc", "bad"));
            Assert.Null(ltp.GetUserInformationCache("gone"));
            Assert.Null(ltp.GetUserInformationCache("web"));
            // This row is added after SetUserInformationCache, yet the lookup still finds it.
            Database.Exec("insert into UserInformation(Account,Password,Token,CompanyId,CompanyCode,DeleteState,UserType) values('new','p','t4',2,200,1,2)");
            Assert.Equal("t4", ltp.GetUserInformationCache("new").Token);

            Device device = ltp.GetDeviceInformationCache("D001");
            // CompanyCode comes back as text, and HttpUrl and UnregisteredUrl are taken from
            // ProjectInformation.
            Assert.Equal(new object[] { "Gate", "Hall", 1, "100", "http://127.0.0.1/cb", "http://127.0.0.1/un" }, new object[] { device.DeviceName, device.DeviceAreaName, device.CompanyId, device.CompanyCode, device.HttpUrl, device.UnregisteredUrl });
            Assert.Null(ltp.GetDeviceInformationCache("D002"));
        }

        [Fact]
        public void QueuesCommandsAndResultsAndLoadsPendingOnes()
        {
            // These static lists keep entries from earlier tests.
            PulicResultData.UserDataList.Clear();
            PulicResultData.ExecutionResult.Clear();
            DateTime t = new DateTime(2024, 5, 1, 8, 0, 0);

            int queued = new CountriesFace.UserRecord().Add(new Model.CountriesFace.UserRecord { CmdType = 1, JsonText = "{\"a\":1}", DeviceNumber = "D001", AddTime = t, TaskID = "T1", Account = "acc" });
            // DevicRecord sends AddTime as text in the current culture; the server orders by the date it reads.
            foreach (string task in new[] { "T1", "T1", "T2" })
                new CountriesFace.DevicRecord().Add(new Model.CountriesFace.DevicRecord { ComType = 2, JsonText = "{}", DeviceNumber = "D001", AddTime = task == "T2" ? t.AddMonths(-5) : t, TaskID = task, State = 0 });
            new CountriesFace.ExecutiveCondition().Add(new Model.CountriesFace.ExecutiveCondition { ComType = 1, DeviceNumber = "D001", AddTime = t, TaskID = "T1", Account = "acc" });
            Database.Exec("insert into UserRecord(TaskID,CmdType,AddTime,State) values('T0',1,@p0,1),('T9',null,@p0,0)", t); // done, and unreadable: both left out
            CountriesFace.CheckMemorySpam spam = new CountriesFace.CheckMemorySpam();
            // GetDBUserCmdData loads pending command rows into UserDataList, and
            // GetDBExecutionData loads result records into ExecutionResult.
            spam.GetDBUserCmdData();
            spam.GetDBExecutionData();

            Assert.Equal(1, queued);
            // T0 is done (State 1) and T9 has no CmdType, so only T1 is loaded.
            UserDataList cmd = Assert.Single(PulicResultData.UserDataList);
            Assert.Equal(new object[] { "T1", 0, "{\"a\":1}", "D001", 1, t, "acc" }, new object[] { cmd.TaskID, cmd.State, cmd.JsonText, cmd.DeviceNumbe, cmd.CmdType, cmd.AddTime, cmd.Account });
            // The two T1 result records become one entry, and T2, five months older, comes first;
            // CmdType carries ComType.
            Assert.Equal(new[] { "T2", "T1" }, PulicResultData.ExecutionResult.ConvertAll(r => r.TaskID));
            Assert.Equal(new object[] { 2, t }, new object[] { PulicResultData.ExecutionResult[1].CmdType, PulicResultData.ExecutionResult[1].AddTime });
            // Columns are TaskID, ComType, DeviceNumber, AddTime and Account.
            Assert.Equal(new object[] { "T1", 1, "D001", t, "acc" }, Database.Query("select * from ExecutiveCondition").Rows[0].ItemArray);
        }

        [Fact]
        public void AddsOrUpdatesProjectUser()
        {
            CountriesFace.UserRecord dal = new CountriesFace.UserRecord();

            int added = dal.Add(100, "2024-05-01", "Zhang", "IC1", "110101", "U1", 1, "/p/u1.jpg", "acc", "D001");
            int updated = dal.Add(100, "2024-06-01", "Zhang San", "IC2", "110101", "U1", 2, "/p/u1.jpg", "acc", "D001");
            dal.Add(200, "2024-06-01", "Other", "IC3", "", "U1", 1, "", "acc", "D001");

            // The second call changes the first row instead of adding one: Name, Ic and UserType
            // are replaced, AddTime keeps its first value and UpdateTime becomes now.
            Assert.Equal(new[] { 1, 1 }, new[] { added, updated });
            DataRow row = Database.Query("select * from ProjectUser where CompanyCode=@p0", 100).Rows[0];
            Assert.Equal(new object[] { "Zhang San", "IC2", 2, new DateTime(2024, 5, 1) }, new[] { row["Name"], row["Ic"], row["UserType"], row["AddTime"] });
            Assert.True((DateTime.Now - (DateTime)row["UpdateTime"]).TotalMinutes < 1);
            // CompanyCode 200 gets its own row although U1 repeats, so the match takes CompanyCode
            // into account, giving 2 rows.
            Assert.Equal(2, Database.Query("select * from ProjectUser").Rows.Count);
        }

        [Fact]
        public void WritesLastSeenOnlyForDevicesDue()
        {
            // dicMac is static and keeps devices marked by earlier tests.
            CountriesFace.CheckMemorySpam.dicMac.Clear();
            Device device = new CountriesFace.LTP().GetDeviceInformationCache("D001");
            CountriesFace.CheckMemorySpam spam = new CountriesFace.CheckMemorySpam();

            // AddMacTime marks the device due, and UpdateConTime writes AccessTime for marked
            // devices and clears the mark.
            spam.AddMacTime(device);
            spam.UpdateConTime();
            object first = Database.Query("select AccessTime from Device where DeviceNumber='D001'").Rows[0][0];
            Database.Exec("update Device set AccessTime=null");
            // No device is marked now, so nothing is written.
            spam.UpdateConTime();
            // Within MacTime of the last write the device is not marked again, so AccessTime stays
            // null.
            spam.AddMacTime(device);
            spam.UpdateConTime();
            object second = Database.Query("select AccessTime from Device where DeviceNumber='D001'").Rows[0][0];

            Assert.True((DateTime.Now - (DateTime)first).TotalMinutes < 1);
            Assert.Equal(DBNull.Value, second);
            // MacTime minutes after the last write a call marks the device due again; the write clears the mark.
            CountriesFace.CheckMemorySpam.dicMac["D001"].dte = DateTime.Now.AddMinutes(-6);
            // Worked: 6 minutes back is more than MacTime 5, so this call marks D001 again.
            spam.AddMacTime(device);
            spam.UpdateConTime();
            Assert.False(CountriesFace.CheckMemorySpam.dicMac["D001"].update);
            Assert.NotEqual(DBNull.Value, Database.Query("select AccessTime from Device where DeviceNumber='D001'").Rows[0][0]);
        }
    }
}
