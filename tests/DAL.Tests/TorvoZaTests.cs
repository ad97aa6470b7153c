/*
 * Drives the torvoZa GetRequest in two roles. Built from the cached device entry, it is the pull
 * side that turns queued commands into task JSON. Built from a database name plus serial, it is
 * the reply side that updates command status and the task lists. Face sets up the device, the
 * persons and the MachineOperComm commands. Progress lives in four static task dictionaries that
 * outlive any one GetRequest, so every test clears them along with the database. Person
 * registration is a four-step exchange whose stepNum the tests advance by hand. Other commands are
 * handed out once, handed out in pages, or written back into MachineEmp and Machines.
 */
using System;
using System.Collections.Generic;
using Xunit;
using DAL.torvoZa;
using PersonInfos = Model.torvoZa.macpersonPage.PersonInfos;

namespace DAL.Tests
{
    /// <summary>
    /// The torvoZa terminal: the task it pulls, the per-terminal task lists, and what the reply handlers write.
    /// </summary>
    [Collection("db")]
    public class TorvoZaTests
    {
        /// <summary>
        /// The serial of the device Face sets up. PersonRegistLock, MacPersonLock and
        /// AttendanceLock are keyed by it directly, while MacTaskLock keys take the form
        /// serial_commandId.
        /// </summary>
        private const string Sn = Face.Sn;

        public TorvoZaTests()
        {
            Database.Reset();
            // The dictionaries are static. Without clearing them, tasks handed out in an earlier
            // test would still be pending here.
            MacTaskLock.taskList.Clear();
            PersonRegistLock.taskList.Clear();
            MacPersonLock.taskList.Clear();
            AttendanceLock.taskList.Clear();
        }

        /// <summary>
        /// A fresh instance on every call. Page indexes and registration steps still advance
        /// between calls, which shows that this state is kept in the static lists and not in the
        /// instance.
        /// </summary>
        private static torvoZa.GetRequest Pull()
        {
            return new torvoZa.GetRequest(cache.GetCache(Sn));
        }

        private static torvoZa.GetRequest Reply()
        {
            // The reply side gets only a database name and the serial, not the cached device
            // entry.
            return new torvoZa.GetRequest("HRServer", Sn);
        }

        /// <summary>The reply handler's part: on the terminal's answer the person moves to the next step.</summary>
        private static string Step(int step)
        {
            // Sets stepNum on the first pending person and asks for the next registration task: 1
            // gives passtime, 2 gives permissions and 3 gives the face.
            PersonRegistLock.taskList[Sn][0].stepNum = step;
            return Pull().GetAddempsItem(Sn);
        }

        private static string Task(int id, string name)
        {
            // Builds the trailing fields that every task carries, for example Task(7, "setTime")
            // gives "taskNo":"7","interfaceName":"setTime","result":true, and callers wrap the
            // whole task in braces.
            return "\"taskNo\":\"" + id + "\",\"interfaceName\":\"" + name + "\",\"result\":true";
        }

        [Fact]
        public void RegistersPersonInFourSteps()
        {
            Face.Setup("2");
            Face.Person(1, "1001");
            DateTime day = new DateTime(1900, 1, 1);
            // Time profile 2 has windows 08–12 and 13–18, and a third that starts and ends at the
            // base time. That zero-length third window is left out of the passtime sent at step 1.
            Database.Exec("insert into wmAcTime(ID,bTime1,eTime1,bTime2,eTime2,bTime3,eTime3) values(2,@p0,@p1,@p2,@p3,@p4,@p4)", day.AddHours(8), day.AddHours(12), day.AddHours(13), day.AddHours(18), day);
            int id = Face.Cmd(105);
            Database.Exec("update MachineOperComm set TimeID=2 where ID=@p0", id);

            // Step 0 is person/create. It carries the person's fields and the permission flags
            // that result from mode 2 with the default person.
            Assert.Equal("{\"person\":{\"id\":\"1001\",\"name\":\"张三\",\"idcardNum\":\"12345678\",\"iDNumber\":\"110101199001011234\",\"phone\":\"13800000000\",\"facePermission\":2,\"idCardPermission\":2,"
                + "\"faceAndCardPermission\":1,\"iDPermission\":1,\"passwordPermission\":1,\"fingerPermission\":2,\"tag\":\"\"}," + Task(id, "person/create") + "}", Pull().GetAddempsItem(Sn));
            // GetTaskByNo maps a taskNo back to the interface of the step in flight. It answers
            // person/create here and face/create after step 3.
            Assert.Equal("person/create", Reply().GetTaskByNo(id.ToString(), Sn));
            Assert.Equal("{\"passtime\":{\"personId\":\"1001\",\"passtime\":\"08:00:00,12:00:00,13:00:00,18:00:00\"}," + Task(id, "person/createPasstime") + "}", Step(1));
            Assert.Equal("{\"personId\":\"1001\",\"time\":\"2099-12-31 23:59:59\"," + Task(id, "person/permissionsCreate") + "}", Step(2));
            Assert.Equal("{\"personId\":\"1001\",\"faceId\":\"1001\",\"url\":\"http://127.0.0.1:8080/upload/1001.jpg\",\"base64\":\"\",\"isEasyWay\":false," + Task(id, "face/create") + "}", Step(3));
            Assert.Equal("face/create", Reply().GetTaskByNo(id.ToString(), Sn));

            // Removing the person's task and marking the command successful empties the list.
            // After that the pull side has nothing left and returns "".
            Reply().RemoveEmpResTask(Sn, id.ToString());
            Assert.Equal(1, Reply().UpdateSuccess(id.ToString()));

            Assert.Empty(PersonRegistLock.taskList[Sn]);
            Assert.Equal("1 执行成功", Face.Status(id));
            Assert.Equal("", Pull().GetAddempsItem(Sn));
        }

        [Fact]
        public void FinishesPersonWithoutFaceAtTheFaceStep()
        {
            Face.Setup("2");
            Face.Person(1, "1001", face: false);
            int id = Face.Cmd(105);
            // TimeID 0 means no profile, which yields the passtime pair 00:00:01,00:00:02.
            Database.Exec("update MachineOperComm set TimeID=0 where ID=@p0", id);

            Assert.Contains(Task(id, "person/create"), Pull().GetAddempsItem(Sn));
            Assert.StartsWith("{\"passtime\":{\"personId\":\"1001\",\"passtime\":\"00:00:01,00:00:02\"}", Step(1));
            // A person without a face returns "" at step 3, and the command is already marked
            // successful at that point.
            Assert.Equal("", Step(3));

            Assert.Equal("1 执行成功", Face.Status(id));
            Face.Person(2, "1002");
            // The next registration command is handed out immediately, so the finished person no
            // longer blocks the per-serial list.
            int next = Face.Cmd(105, 2, "1002");
            Assert.Contains(Task(next, "person/create"), Pull().GetAddempsItem(Sn));
        }

        [Theory]
        [InlineData("2", "110101199001011234", null, true, 1, false, "-100 IC卡110101199001011234必须为10位以内整数")]
        [InlineData("2", "12345678", null, true, 2, false, "-100 人员已删除或离职")]
        [InlineData("2", "12345678", "0", false, 1, false, "-100 验证方式为人脸，但无注册照")]
        [InlineData("2", "", "5", true, 1, false, "-100 验证方式为卡号，但无卡号")]
        [InlineData("2", "12345678", "2", false, 1, false, "-100 验证方式为人脸卡号，无卡号或人脸")]
        [InlineData("2", "0", "3", false, 1, false, "-100 验证方式为人脸或卡号，无卡号和人脸")]
        [InlineData("2", "FK01", null, false, 0, true, "\"idcardNum\":\"\"")]
        [InlineData("2", "12345678", "0", true, 1, false, "\"facePermission\":2,\"idCardPermission\":1,")]
        [InlineData("2", "12345678", "5", false, 1, false, "\"facePermission\":1,\"idCardPermission\":2,")]
        [InlineData("2", "12345678", "2", true, 1, false, "\"facePermission\":1,\"idCardPermission\":1,\"faceAndCardPermission\":2,\"iDPermission\":1,\"passwordPermission\":1,\"fingerPermission\":1,")]
        [InlineData("1", "12345678", "2", true, 1, false, "\"facePermission\":1,\"idCardPermission\":1,\"faceAndCardPermission\":2,")]
        [InlineData("1", "110101199001011234", "3", true, 1, false, "\"idcardNum\":\"\",\"iDNumber\":\"110101199001011234\",\"phone\":\"13800000000\",\"facePermission\":2,\"idCardPermission\":2,"
            + "\"faceAndCardPermission\":1,\"iDPermission\":1,\"passwordPermission\":1,\"fingerPermission\":0,\"tag\":null}")]
        public void ChecksPersonBeforeRegistering(string mode, string card, string yzfs, bool face, int status, bool fk, string expected)
        {
            Face.Setup(mode);
            Face.Person(1, "1001", card, yzfs, face, status, fk);
            int id = Face.Cmd(105);

            string task = Pull().GetAddempsItem(Sn);

            // A result starting with -100 means the pull side rejects the person: it sends nothing
            // and writes that text as the command status. Otherwise it sends person/create, the
            // status stays "0 ", and the expected fragment must appear in the task.
            if (expected.StartsWith("-100"))
            {
                Assert.Equal("", task);
                Assert.Equal(expected, Face.Status(id));
            }
            else
            {
                Assert.Contains(expected, task);
                Assert.Equal("0 ", Face.Status(id));
            }
        }

        [Fact]
        public void RegistersInSingleSiteModeWithPhotoUrl()
        {
            // In mode 1 without a time profile the window is the whole day, 00:00:00 to 23:59:59.
            // The face URL also has no upload path segment, unlike in mode 2.
            Face.Setup("1");
            Face.Person(1, "1001");
            int id = Face.Cmd(105);

            Assert.Contains(Task(id, "person/create"), Pull().GetAddempsItem(Sn));
            Assert.StartsWith("{\"passtime\":{\"personId\":\"1001\",\"passtime\":\"00:00:00,23:59:59\"}", Step(1));
            Assert.StartsWith("{\"personId\":\"1001\",\"faceId\":\"1001\",\"url\":\"http://127.0.0.1:8080/1001.jpg\"", Step(3));
        }

        [Fact]
        public void HandsOutSingleTasksOnce()
        {
            Face.Setup("2");
            Face.Person(1, "1001");
            // Seven command codes are queued, and each getter below hands out only its own command
            // and records it in MacTaskLock.
            int time = Face.Cmd(100), restart = Face.Cmd(114), reset = Face.Cmd(111), all = Face.Cmd(107), one = Face.Cmd(106), door = Face.Cmd(201), info = Face.Cmd(119);
            torvoZa.GetRequest r = Pull();
            string comid = "";

            // The timestamp must be 13 digits starting with 1.
            Assert.Matches("^\\{\"timestamp\":\"1\\d{12}\"," + Task(time, "setTime") + "\\}$", r.GetServertime(Sn));
            Assert.Equal("", Pull().GetServertime(Sn)); // not sent again within two minutes
            // GetStartdev also returns the handed-out command ID through comid.
            Assert.Equal("{" + Task(restart, "restartDevice") + "}", r.GetStartdev(Sn, ref comid));
            Assert.Equal(restart.ToString(), comid);
            Assert.Equal("{\"delete\":false," + Task(reset, "device/reset") + "}", r.DeleteAllData(Sn));
            Assert.Equal("{\"personId\":\"-1\",\"id\":\"-1\"," + Task(all, "person/delete") + "}", r.DeleteAllEmp(Sn));
            Assert.Equal("{\"personId\":\"1001\",\"id\":\"1001\"," + Task(one, "person/delete") + "}", r.DeleteEmp(Sn));
            Assert.Equal("{\"type\":1,\"content\":\"您好\"," + Task(door, "device/openDoorControl") + "}", r.GetOpenDoor(Sn));
            Assert.Equal("{" + Task(info, "device/information") + "}", r.GetDevsInform(Sn));
            Assert.Equal("device/reset", r.GetTaskByNo(reset.ToString(), Sn));
            // One entry for each of the seven commands handed out.
            Assert.Equal(7, MacTaskLock.taskList.Count);

            // UpdateSuccess marks the command and removes its MacTaskLock entry.
            Assert.Equal(1, Reply().UpdateSuccess(time.ToString()));
            // UpdateIn takes a comma-separated ID list and returns 2 for the two rows it changed,
            // writing the code and text as status. It leaves the MacTaskLock entries in place, as
            // the restart check below shows.
            Assert.Equal(2, Reply().UpdateIn(-1, restart + "," + reset, "closed"));
            // An unknown command ID changes no row and returns 0.
            Assert.Equal(0, Reply().Update(1, "999999", "none"));

            Assert.False(MacTaskLock.taskList.ContainsKey(Sn + "_" + time));
            Assert.True(MacTaskLock.taskList.ContainsKey(Sn + "_" + restart));
            Assert.Equal("1 执行成功", Face.Status(time));
            Assert.Equal("-1 closed", Face.Status(reset));
        }

        [Theory]
        [InlineData("2", "1001 1002 1003")]
        [InlineData("1", "1001 1002 1002 1003")]
        public void PagesDevicePersonsIntoMachineEmp(string mode, string stored)
        {
            Face.Setup(mode);
            Face.Person(1, "1001");
            int id = Face.Cmd(133);
            // A stale row for this serial. It is missing from every expected result, so writing
            // the device's persons replaces what the table held.
            Database.Exec("insert into MachineEmp(machine_sn,Kaoqinhao,DeptID,comid) values(@p0,'0999',12,0)", Sn);

            string page = "\"personId\":\"-1\",\"length\":500,\"index\":";
            // Each pull asks for the next page of 500 people, with index 0 and then 1 from two
            // separate instances.
            Assert.Equal("{" + page + "0," + Task(id, "person/findByPage") + "}", Pull().GetDevsUser(Sn));
            Assert.Equal("{" + page + "1," + Task(id, "person/findByPage") + "}", Pull().GetDevsUser(Sn));
            Reply().WriteMacEmp(id.ToString(), 12, 0, new List<PersonInfos> { new PersonInfos { id = "1001", idcardNum = "12345678", iDNumber = "" }, new PersonInfos { id = "1002", idcardNum = "", iDNumber = "" } });
            // The second page repeats 1002. Mode 2 stores it once and mode 1 stores it twice, as
            // the theory's expected lists show.
            Reply().WriteMacEmp(id.ToString(), 12, 1, new List<PersonInfos> { new PersonInfos { id = "1002", idcardNum = "", iDNumber = "" }, new PersonInfos { id = "1003", idcardNum = "", iDNumber = "" } });
            Reply().RemoveMacEmpPageTask(Sn, id.ToString());

            // RemoveMacEmpPageTask empties the paging list for the serial.
            Assert.Empty(MacPersonLock.taskList[Sn]);
            var rows = Database.Query("select Kaoqinhao,IC,hasface,comid,DeptID from MachineEmp where machine_sn=@p0 order by Kaoqinhao", Sn).Rows;
            string[] numbers = new string[rows.Count];
            for (int i = 0; i < rows.Count; i++) numbers[i] = (string)rows[i][0];
            Assert.Equal(stored, string.Join(" ", numbers));
            // The first row holds the card, hasface -1 and the command ID as comid. DeptID is 12
            // in mode 1 and null in mode 2, and a null joins as an empty string.
            Assert.Equal("12345678 -1 " + id + " " + (mode == "1" ? "12" : ""), string.Join(" ", rows[0][1], rows[0][2], rows[0][3], rows[0][4]));
        }

        [Fact]
        public void PagesRecords()
        {
            Face.Setup("2");
            Face.Person(1, "1001");
            int id = Face.Cmd(102);

            // The window runs from the first of the month two months back, at 00:01:01, to the end
            // of tomorrow. For a day in month M it starts on the 1st of M-2.
            string window = "\"startTime\":\"" + DateTime.Today.AddMonths(-2).ToString("yyyy-MM-01 00:01:01") + "\",\"endTime\":\"" + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd 23:59:59") + "\",\"model\":-1,\"order\":1,";
            // Records come in pages of 50, and the index advances with each pull.
            Assert.Equal("{\"personId\":\"-1\",\"length\":50,\"index\":0," + window + Task(id, "newFindRecords") + "}", Pull().GetDownjl(Sn));
            Assert.Equal("{\"personId\":\"-1\",\"length\":50,\"index\":1," + window + Task(id, "newFindRecords") + "}", Pull().GetDownjl(Sn));
            Reply().RemoveDownJLPageTask(Sn, id.ToString());

            Assert.Empty(AttendanceLock.taskList[Sn]);
        }

        [Fact]
        public void WritesInTheCurrentDatabaseWhenNoneIsNamed()
        {
            Face.Setup("2");
            int id = Face.Cmd(100);
            torvoZa.GetRequest reply = new torvoZa.GetRequest("", Sn); // "" is the name the cache gives when the connection string names no database

            Assert.Equal(1, reply.UpdateSuccess(id.ToString()));
            Assert.Equal(1, reply.UpdateIn(-1, id.ToString(), "closed"));
            // UpdateMacVer with area 0 succeeds here too.
            Assert.Equal(1, reply.UpdateMacVer("V1.2", 30, "127.0.0.1", 0));
            Assert.Equal("-1 closed", Face.Status(id));
        }

        [Theory]
        [InlineData("1", 12, 1)]
        [InlineData("1", 13, 0)]
        [InlineData("2", 0, 1)]
        public void RecordsFirmwareUsersAndAddress(string mode, int area, int changed)
        {
            Face.Setup(mode);

            // Machines row 3 is the device Face sets up. In mode 1 only area 12 updates it and 13
            // changes nothing, while mode 2 updates it with area 0.
            Assert.Equal(changed, Reply().UpdateMacVer("V1.2", 30, "127.0.0.1", area));
            // The pull-side constructor with the extra true argument gives the same count as the
            // reply side.
            Assert.Equal(changed, new torvoZa.GetRequest(cache.GetCache(Sn), true).UpdateMacVer("V1.2", 30, "127.0.0.1", area));

            var row = Database.Query("select edition,usercount,ip from Machines where ID=3").Rows[0];
            // An untouched row has edition, usercount and ip empty, so joining them gives two
            // spaces.
            Assert.Equal(changed == 1 ? "V1.2 30 127.0.0.1" : "  ", string.Join(" ", row.ItemArray));
        }
    }
}
