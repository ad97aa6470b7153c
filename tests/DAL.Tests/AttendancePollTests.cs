/*
 * Drives the attendance and face-lock command poll against a freshly reset database. Device
 * registers terminal 5 and returns it as cache.GetCache finds it. Emp seeds an employee with a
 * verification mode and photo, and Cmd queues a pending MachineOperComm row for that terminal.
 * Each test builds a GetRequest or FaceLock.GetRequest over the device, calls the method for one
 * command type, compares the JSON it returns, and reads each command's OperSing and remark back
 * through State. The SiteAndAttendance setting is written before Device is called and selects the
 * mode whose rules a test checks.
 */
using System;
using System.Data;
using System.IO;
using Newtonsoft.Json;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// The command poll of attendance terminals (GetRequest) and face locks (FaceLock.GetRequest).
    /// </summary>
    [Collection("db")]
    public class AttendancePollTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the reset runs before every test; the
        /// shared "db" collection keeps these classes from running side by side on the one
        /// database.
        /// </summary>
        public AttendancePollTests()
        {
            Database.Reset();
        }

        /// <summary>Terminal 5 in area 12, seen just now, found as the handlers find it.</summary>
        internal static Model.LTPCache Device(string sn, int macYzfs = -1)
        {
            // In mode 3 an Enterprise row naming the HRServer database is inserted before the
            // machine, so it is in place when GetCache runs.
            if (cache.GetSiteAndAttendance() == "3") Database.Exec("insert into Enterprise(Code,DBName) values('E1','HRServer')");
            // ID 5 is the MachineID that Cmd writes, so every queued command belongs to this
            // terminal; CNTTimes=getdate() marks it as seen now. MacYzfs defaults to -1; the first
            // enrol test passes 5 and gets enroll_type "5" for an employee whose own yzfs is 0.
            Database.Exec("insert into Machines(ID,machine_sn,MachineAlias,Area,AreaName,devType,devTypeUse,inout,Deleted,CNTTimes,edition,MacYzfs) values(5,@p0,'Gate','12','Hall',103,'1',1,0,getdate(),'V1',@p1)", sn, macYzfs);
            return cache.GetCache(sn);
        }

        /// <summary>
        /// Status 1 is an active employee, and the enrol poll rejects status 0 with -100. yzfs goes
        /// to MachineUser, and a RsEmpPhoto row is written only when face bytes or an image URL are
        /// given.
        /// </summary>
        private static void Emp(int id, int status, string card, int yzfs, byte[] face = null, string url = null, string photo = null, bool fk = false)
        {
            // photo fills EmpPhotoNow, the path mode 1 reads: attendance terminals take it
            // relative to Database.Dir, and face locks append it to the server address. fk fills
            // FK, the visitor mark.
            Database.Exec("insert into EmpInfo(EmpID,Name,Shenfenzheng,cardnumber,Status,ShoujiHaoma,EmpPhotoNow,FK) values(@p0,'x','110101199001011234',@p1,@p2,'13800000000',@p3,@p4)", id, card, status, photo, fk);
            Database.Exec("insert into MachineUser(EmpID,EmpCard,yzfs) values(@p0,@p1,@p2)", id, card, yzfs);
            // The cast to object lets ?? fall back to DBNull.Value, so an image URL with no bytes
            // stores a NULL ByteData.
            if (face != null || url != null) Database.Exec("insert into RsEmpPhoto(EmpID,ByteData,ImageUrl) values(@p0,@p1,@p2)", id, (object)face ?? DBNull.Value, url);
        }

        /// <summary>A pending command for terminal 5 and employee emp; returns its ID.</summary>
        private static int Cmd(int num, int emp = 1, object timeId = null)
        {
            // OperSing 0 marks the command pending. For emp 1 the name is "Emp1" and the kaoqinhao
            // "1001", which the expected replies carry as name and user_id. timeId fills TimeID,
            // which the 600 and 601 commands use to pick a MachinesPsPara row.
            Database.Exec("insert into MachineOperComm(MachineID,EmpID,EmpName,kaoqinhao,CommandNum,OperSing,TimeID) values(5,@p0,@p1,@p2,@p3,0,@p4)", emp, "Emp" + emp, "100" + emp, num, timeId);
            // Rows are inserted one at a time, so the largest ID is the row just added.
            return (int)Database.Query("select max(ID) from MachineOperComm").Rows[0][0];
        }

        private static string State(int id)
        {
            // An untouched command reads "0 ": a NULL remark concatenates as an empty string,
            // since DBNull.ToString() is empty.
            DataRow r = Database.Query("select OperSing,remark from MachineOperComm where ID=@p0", id).Rows[0];
            return r["OperSing"] + " " + r["remark"];
        }

        /// <summary>
        /// Builds the expected reply to one 105 command for employee 1. face is the Base64 of the
        /// photo bytes, so {1,2,3} gives "AQID". passtime is inserted raw: an empty JSON string by
        /// default, or null for mode 1.
        /// </summary>
        private static string Enrolled(int comid, string ic, string type, string face, string passtime = "\"\"")
        {
            return "[{\"empid\":\"1\",\"comid\":\"" + comid + "\",\"comtype\":\"105\",\"phone\":\"13800000000\",\"name\":\"Emp1\",\"user_id\":\"1001\",\"id_card\":\"110101199001011234\",\"ic\":\"" + ic
                + "\",\"finger_template\":\"\",\"enroll_type\":\"" + type + "\",\"face_template\":\"" + face + "\",\"passtime\":" + passtime + "}]";
        }

        [Fact]
        public void EnrolSendsFaceAndPaddedCardAndRejectsTheUnfit()
        {
            Model.LTPCache device = Device("SN001", 5);
            Emp(1, 1, "12345", 0, new byte[] { 1, 2, 3 });
            Emp(2, 0, "777", 5);
            // Employee 3 is active but has an empty card; under the terminal's mode 5 the command
            // is rejected for the missing card.
            Emp(3, 1, "", 0, new byte[] { 4 });
            int c1 = Cmd(105, 1), c2 = Cmd(105, 2), c3 = Cmd(105, 3);

            GetRequest poll = new GetRequest(device);

            // Only the active employee with a card is sent. "12345" is left-padded with zeros to
            // ten characters, enroll_type is the terminal's 5 rather than the employee's 0, and
            // the face is the RsEmpPhoto bytes.
            Assert.Equal(Enrolled(c1, "0000012345", "5", "AQID"), poll.GetAddempsItem("SN001", device.devType));
            // count is 3 although only one item is returned, because the two rejected commands are
            // counted too.
            Assert.Equal(3, poll.count);
            // A sent command keeps OperSing 0 with no remark; the rejected ones get -100 and a
            // reason.
            Assert.Equal("0 ", State(c1));
            Assert.Equal("-100 人员已删除或离职", State(c2));
            Assert.Equal("-100 验证方式为卡号，但无卡号", State(c3));
        }

        [Fact]
        public void EnrolInModeOneReadsPhotoFileAndCutsLeadingZerosOfPSerialCard()
        {
            Database.Set("SiteAndAttendance", "1");
            Model.LTPCache device = Device("P0000000000001");
            Directory.CreateDirectory(Path.Combine(Database.Dir, "faces"));
            // Only employee 1's photo file exists; employee 2's path points at nothing.
            File.WriteAllBytes(Path.Combine(Database.Dir, "faces", "1.jpg"), new byte[] { 1, 2, 3 });
            Emp(1, 1, "0012345600", 0, photo: "faces/1.jpg");
            Emp(2, 1, "1", 0, photo: "faces/2.jpg");
            int c1 = Cmd(105, 1), c2 = Cmd(105, 2);

            GetRequest poll = new GetRequest(device);

            // On a serial starting with P the leading zeros are dropped and the trailing ones
            // stay, so "0012345600" becomes "12345600". The face comes from the file, enroll_type
            // is the employee's 0 since MacYzfs is -1, and passtime is null in mode 1.
            Assert.Equal(Enrolled(c1, "12345600", "0", "AQID", "null"), poll.GetAddempsItem(device.machine_sn, device.devType));
            // A missing photo file rejects the command with -100.
            Assert.Equal("-100 验证方式为人脸，但无注册照", State(c2));
        }

        [Theory]
        [InlineData("2")]
        [InlineData("3")]
        public void EnrolCutsOnlyLeadingZerosOfPSerialCard(string mode)
        {
            Database.Set("SiteAndAttendance", mode);
            Model.LTPCache device = Device("P0000000000001");
            Emp(1, 1, "0012345600", 5, new byte[] { 1, 2, 3 });
            int c1 = Cmd(105);

            // Modes 2 and 3 strip the same leading zeros, but they read the face from the
            // RsEmpPhoto bytes and send the employee's yzfs 5.
            Assert.Equal(Enrolled(c1, "12345600", "5", "AQID"), new GetRequest(device).GetAddempsItem(device.machine_sn, device.devType));
        }

        [Theory]
        [InlineData("1", "P0000000000001", "110101199001011234", false, "")]
        [InlineData("1", "SN001", "110101199001011234", false, "0000000000")]
        [InlineData("2", "P0000000000001", "FK0001", true, "")]
        [InlineData("2", "SN001", "FK0001", true, "0000000000")]
        public void EnrolSendsNoCardForIdNumberOrVisitorMark(string mode, string sn, string card, bool fk, string ic)
        {
            Database.Set("SiteAndAttendance", mode);
            Model.LTPCache device = Device(sn);
            Directory.CreateDirectory(Path.Combine(Database.Dir, "faces"));
            File.WriteAllBytes(Path.Combine(Database.Dir, "faces", "1.jpg"), new byte[] { 1, 2, 3 });
            // The card is either the employee's ID number (mode 1 rows) or a visitor mark with FK
            // set (mode 2 rows). Both a photo file and photo bytes exist, so either mode finds a
            // face.
            Emp(1, 1, card, 0, new byte[] { 1, 2, 3 }, photo: "faces/1.jpg", fk: fk);
            int c1 = Cmd(105);

            // No card is sent. On a P serial ic is empty; on SN001 it is ten zeros, an empty card
            // padded the way "12345" is. passtime is null only in mode 1.
            Assert.Equal(Enrolled(c1, ic, "0", "AQID", mode == "1" ? "null" : "\"\""), new GetRequest(device).GetAddempsItem(sn, device.devType));
        }

        [Fact]
        public void DeleteAndUserListCommands()
        {
            Model.LTPCache device = Device("SN001");
            Emp(1, 1, "1", 5);
            // One command of each type is queued, and each is answered by its own method below.
            int del = Cmd(106), all = Cmd(107), wipe = Cmd(111), send = Cmd(103), user = Cmd(133);

            GetRequest poll = new GetRequest(device);

            // Commands 106 and 103 carry the name and user_id taken from EmpName and kaoqinhao.
            // Here comid is a bare number, unlike the quoted comid of the device-control replies.
            Assert.Equal("[{\"comid\":" + del + ",\"comtype\":106,\"name\":\"Emp1\",\"user_id\":\"1001\"}]", poll.GetDeleteempsItem("SN001", 103));
            Assert.Equal("[{\"comid\":" + all + ",\"comtype\":107}]", poll.GetDeleteallemps("SN001", 103));
            Assert.Equal("[{\"comid\":" + wipe + ",\"comtype\":111}]", poll.GetDeleteAll("SN001", 103));
            Assert.Equal("[{\"comid\":" + send + ",\"comtype\":103,\"name\":\"Emp1\",\"user_id\":\"1001\"}]", poll.GetDownempsItem("SN001", 103));
            Assert.Equal("[{\"comid\":" + user + ",\"comtype\":133}]", poll.GetDevsUser("SN001", 103));
            // count adds up over all the calls made on one GetRequest.
            Assert.Equal(5, poll.count);
        }

        [Fact]
        public void RecordsUploadSendsOneCommandWithItsWindow()
        {
            Model.LTPCache device = Device("SN001");
            Emp(1, 1, "1", 5);
            // Commands 234 and 203 sit on either side of the 101, showing that GetDownjl picks out
            // only 101.
            Cmd(234);
            int all = Cmd(101);
            Cmd(203);

            GetRequest poll = new GetRequest(device);

            // The window runs from the first day of the month six months back to tomorrow;
            // "yyyy-MM-01" fixes the day at 01.
            string start = DateTime.Today.AddMonths(-6).ToString("yyyy-MM-01"), end = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            // The 101 command is answered with comtype 102.
            Assert.Equal("[{\"comid\":" + all + ",\"comtype\":102,\"start\":\"" + start + "\",\"endtime\":\"" + end + "\"}]", poll.GetDownjl("SN001", 103));
            // The 234 and 203 commands are not counted.
            Assert.Equal(1, poll.count);
        }

        [Fact]
        public void DeviceControlCommands()
        {
            Model.LTPCache device = Device("SN001");
            Emp(1, 1, "1", 5);
            int time = Cmd(100), reboot = Cmd(114), upgrade = Cmd(117), notice = Cmd(119), door = Cmd(201);

            GetRequest poll = new GetRequest(device);

            string reply = poll.GetServertime("SN001", 103);
            // These replies quote comid and comtype and put a space after each colon.
            Assert.StartsWith("[{\"comid\": \"" + time + "\",\"comtype\": \"100\",\"time\": \"", reply);
            // The reply ends with the 19-character timestamp followed by a quote and "}]", so the
            // timestamp starts 22 characters from the end. It must fall within the last minute.
            Assert.InRange(DateTime.Parse(reply.Substring(reply.Length - 22, 19)), DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Equal("[{\"comid\": \"" + reboot + "\",\"comtype\": \"114\",\"start\": \"true\"}]", poll.GetStartdev("SN001", 103));
            // The url is the DownloadUrl setting, the value the next test restores.
            Assert.Equal("[{\"comid\": \"" + upgrade + "\",\"comtype\": \"117\",\"url\": \"http://127.0.0.1:8080/upgrade.bin\"}]", poll.upgradedevs("SN001", 103));
            Assert.Equal("[{\"comid\":" + notice + ",\"comtype\":119}]", poll.GetDevsInform("SN001", 103));
            Assert.Equal("[{\"comid\":" + door + ",\"comtype\":201}]", poll.GetOpenDoor("SN001", 103));
            Assert.Equal(5, poll.count);
            // Reboot is marked 1 with a remark once it is sent; the open-door command stays
            // pending.
            Assert.Equal("1 重启已下发", State(reboot));
            Assert.Equal("0 ", State(door));
        }

        [Fact]
        public void RebootSkipsLongPSerialAndUpgradeWithoutAddressIsRejected()
        {
            // A P serial of 16 characters, two longer than the one the enrol tests use.
            Model.LTPCache device = Device("P000000000000001");
            Emp(1, 1, "1", 5);
            int reboot = Cmd(114), upgrade = Cmd(117);
            // Sets an empty DownloadUrl. The finally block puts the address back even if an
            // assertion fails, so DeviceControlCommands still sees it.
            Database.Set("DownloadUrl", "");
            try
            {
                GetRequest poll = new GetRequest(device);

                // Reboot sends nothing for this serial and leaves its command untouched at "0 ".
                Assert.Equal("[]", poll.GetStartdev(device.machine_sn, 103));
                Assert.Equal("[]", poll.upgradedevs(device.machine_sn, 103));
                // Only the rejected upgrade is counted; the skipped reboot is not.
                Assert.Equal(1, poll.count);
                Assert.Equal("0 ", State(reboot));
                Assert.Equal("-100 未设置升级地址", State(upgrade));
            }
            finally
            {
                Database.Set("DownloadUrl", "http://127.0.0.1:8080/upgrade.bin");
            }
        }

        [Fact]
        public void PollAddressAndParametersComeFromTheParameterSet()
        {
            Model.LTPCache device = Device("SN001");
            Emp(1, 1, "1", 5);
            // Inserts parameter set 3. Cmd's third argument puts 3 in TimeID, so both commands
            // read this row.
            Database.Exec("insert into MachinesPsPara(ID,Name,url,wsurl,txfs,txfsgs,sbjl,gjglypsd,glypsd,mjjspsd,htjc,dbfz,kzfz,htfz,chdfz,zlfz,Deleted) values(3,'P','http://127.0.0.1/poll','ws://127.0.0.1/ws',1,2,3,'a','b','c',1,1.5,2.5,3.5,4.5,5.5,0)");
            int url = Cmd(600, 1, 3), para = Cmd(601, 1, 3);

            GetRequest poll = new GetRequest(device);

            Assert.Equal("[{\"comid\":\"" + url + "\",\"comtype\":\"600\",\"url\":\"http://127.0.0.1/poll\",\"wsurl\":\"ws://127.0.0.1/ws\"}]", poll.AddPsUrl("SN001", 103));
            // Numbers go out unquoted and the decimals get two places (1.5 becomes 1.50); htjc 1
            // becomes true.
            Assert.Equal("[{\"comid\":\"" + para + "\",\"comtype\":\"601\",\"txfs\":1,\"txfsgs\":2,\"sbjl\":3,\"gjglypsd\":\"a\",\"glypsd\":\"b\",\"mjjspsd\":\"c\",\"htjc\":true,\"dbfz\":1.50,\"kzfz\":2.50,\"htfz\":3.50,\"chdfz\":4.50,\"zlfz\":5.50}]", poll.AddPsPara("SN001", 103));
            Assert.Equal(2, poll.count);
        }

        [Fact]
        public void SettingsCommandsWithoutUsableParameterSetAreRejected()
        {
            Model.LTPCache device = Device("SN001");
            Emp(1, 1, "1", 5);
            // Set 4 has a poll address but an empty WS address.
            Database.Exec("insert into MachinesPsPara(ID,url,wsurl) values(4,'http://127.0.0.1/poll','')");
            // TimeID 0 names no parameter set at all.
            int noWs = Cmd(600, 1, 4), none = Cmd(601, 1, 0);

            GetRequest poll = new GetRequest(device);
            Assert.Equal("[]", poll.AddPsUrl("SN001", 103));
            Assert.Equal("[]", poll.AddPsPara("SN001", 103));
            // TimeID 9 names a set that does not exist. This command is queued after the first
            // poll and answered by a new GetRequest.
            int missing = Cmd(600, 1, 9);
            Assert.Equal("[]", new GetRequest(device).AddPsUrl("SN001", 103));

            // Each case gets its own remark: an empty WS address, no set chosen, and a set that is
            // missing.
            Assert.Equal("-100 未设置轮询地址和WS地址", State(noWs));
            Assert.Equal("-100 未设置参数", State(none));
            Assert.Equal("-100 设置的参数无效", State(missing));
        }

        [Theory]
        [InlineData("1", 12)]
        [InlineData("2", null)]
        public void OutcomeAndBlacklistHitAreWritten(string mode, int? dept)
        {
            Database.Set("SiteAndAttendance", mode);
            Model.LTPCache device = Device("SN001");
            int c = Cmd(105);
            GetRequest ack = new GetRequest(device, true);

            // Updata writes OperSing and remark for one command and returns 1 here. The apostrophe
            // in the remark is dropped, leaving "its refused".
            Assert.Equal(1, ack.Updata(-100, c, "it's refused"));
            Assert.True(ack.Add(new Model.BlacklistContentItem { sn = "SN001", recog_time = new DateTime(2024, 5, 15, 10, 0, 0), photo = "b/1.jpg" }));

            Assert.Equal("-100 its refused", State(c));
            // OperTime is stamped with the current time.
            Assert.InRange((DateTime)Database.Query("select OperTime from MachineOperComm").Rows[0][0], DateTime.Now.AddMinutes(-1), DateTime.Now);
            DataRow hit = Database.Query("select sn,recog_time,photo,DeptID from FaceBlacklist").Rows[0];
            // DeptID is the device's department 12 in mode 1 and NULL in mode 2.
            Assert.Equal(new object[] { "SN001", new DateTime(2024, 5, 15, 10, 0, 0), "b/1.jpg", (object)dept ?? DBNull.Value }, hit.ItemArray);
        }

        [Theory]
        [InlineData("HRServer")]
        [InlineData("")] // "" is the name the cache gives when the connection string names no database
        public void FaceLockGetsPhotoAddressesDeletesAndDoorCommands(string db)
        {
            Model.LTPCache device = Device("FL001");
            // An empty DBName must give the same replies as HRServer.
            device.DBName = db;
            // Employee 1 has an image URL, employee 2 has no photo row, and employee 3 has a URL
            // but status 0.
            Emp(1, 1, "1", 0, url: "/Resources/1.jpg");
            Emp(2, 1, "2", 0);
            Emp(3, 0, "3", 0, url: "/Resources/3.jpg");
            int c1 = Cmd(105, 1), c2 = Cmd(105, 2), c3 = Cmd(105, 3), del = Cmd(106, 2), door = Cmd(201), wipe = Cmd(111);

            FaceLock.GetRequest poll = new FaceLock.GetRequest(device);

            // FaceLock returns objects, which are serialized here. keyInfo is the server address
            // followed by ImageUrl, and ID holds the command ID.
            Assert.Equal("[{\"userFlag\":1,\"userRole\":1,\"keyType\":27,\"ID\":" + c1 + ",\"comtype\":105,\"keyInfo\":\"http://127.0.0.1:8080/Resources/1.jpg\",\"registerType\":1,\"forceAdd\":\"true\"}]",
                JsonConvert.SerializeObject(poll.GetAddempsItem("FL001", 103)));
            // The delete for employee 2 goes out with deleteType 1 and userFlag 2.
            Assert.Equal("[{\"ID\":" + del + ",\"comtype\":106,\"deleteType\":1,\"userFlag\":2}]", JsonConvert.SerializeObject(poll.GetDeleteempsItem("FL001", 103)));
            Assert.Equal("[{\"comid\":" + door + ",\"comtype\":201}]", poll.GetOpenDoor("FL001", 103));
            Assert.Equal("[{\"comid\":" + wipe + ",\"comtype\":111}]", poll.GetDeleteAll("FL001", 103));
            // All six commands count, including the two rejected enrolments.
            Assert.Equal(6, poll.count);
            Assert.Equal("-100 注册钥匙无人脸照", State(c2));
            Assert.Equal("-100 人员已删除或离职", State(c3));
        }

        [Fact]
        public void FaceLockInModeOneUsesTheEmployeePhoto()
        {
            Database.Set("SiteAndAttendance", "1");
            Model.LTPCache device = Device("FL001");
            // In mode 1 keyInfo is built from EmpPhotoNow; these employees have no RsEmpPhoto row.
            // The inactive employee 2 is still rejected.
            Emp(1, 1, "1", 0, photo: "/faces/1.jpg");
            Emp(2, 0, "2", 0, photo: "/faces/2.jpg");
            int c1 = Cmd(105, 1), c2 = Cmd(105, 2);

            FaceLock.GetRequest poll = new FaceLock.GetRequest(device);

            Assert.Equal("[{\"userFlag\":1,\"userRole\":1,\"keyType\":27,\"ID\":" + c1 + ",\"comtype\":105,\"keyInfo\":\"http://127.0.0.1:8080/faces/1.jpg\",\"registerType\":1,\"forceAdd\":\"true\"}]",
                JsonConvert.SerializeObject(poll.GetAddempsItem("FL001", 103)));
            Assert.Equal("-100 人员已删除或离职", State(c2));
        }
    }
}
