/*
 * Drives MegVii.GetRequest against one face terminal kept in the test database. Face seeds the
 * terminal, a person and queued MachineOperComm commands, and Poll asks a fresh GetRequest for
 * every kind of command. The tests then compare the HTTP request text built and the OperSing and
 * remark status left behind. A request is prefixed with the command ID and "&", which ties the
 * later answer to its row. Each test starts from Database.Reset, and the shared "db" collection
 * keeps these tests from running against the database at the same time.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// One face terminal (ID 3, Area 12, devType 150) and its people and commands, for the face terminal tests.
    /// </summary>
    static class Face
    {
        public const string Sn = "SN8";

        /// <summary>
        /// Writes the site mode before the machine row and the photo file, then reads the terminal
        /// through cache.GetCache, as the handlers do. With the default macYzfs of -1 the person's
        /// own yzfs decides the auth mode, while a machine value of 0 made a person with yzfs 5
        /// fail for lacking a face.
        /// </summary>
        public static Model.LTPCache Setup(string mode, int macYzfs = -1)
        {
            Database.Set("SiteAndAttendance", mode);
            Database.Exec("insert into Machines(ID,machine_sn,Area,devType,inout,Deleted,CNTTimes,MacYzfs) values(3,@p0,'12',150,0,0,@p1,@p2)", Sn, DateTime.Now, macYzfs);
            // The file bytes {9,8,7} differ from the stored photo {1,2,3}, so the face data shows
            // which source was read: base64 "CQgH" for the file and "AQID" for the stored photo.
            File.WriteAllBytes(Path.Combine(Database.Dir, "1001.jpg"), new byte[] { 9, 8, 7 });
            return cache.GetCache(Sn);
        }

        /// <summary>Person emp with job number no; a face is a stored photo {1,2,3} (modes 2-4), /upload/no.jpg (torvoZa) and the file no.jpg (mode 1).</summary>
        public static void Person(int emp, string no, string card = "12345678", object yzfs = null, bool face = true, int status = 1, bool fk = false)
        {
            // The employee, the terminal user and the photo share emp, and EmpPhotoNow is only set
            // when face is true, so face=false leaves the person with no photo anywhere.
            Database.Exec("insert into EmpInfo(EmpID,Name,Kaoqinhao,cardnumber,Shenfenzheng,Status,ShoujiHaoma,EmpPhotoNow,RuzhiRq,LiZhiRq,FK) values(@p0,'张三',@p1,@p2,'110101199001011234',@p3,'13800000000',@p4,'2024-05-01','2024-05-31',@p5)",
                emp, no, card, status, face ? no + ".jpg" : null, fk);
            Database.Exec("insert into MachineUser(EmpID,EmpCard,Password,MachineRight,yzfs) values(@p0,@p1,'',1,@p2)", emp, card, yzfs);
            if (face) Database.Exec("insert into RsEmpPhoto(EmpID,ByteData,ImageUrl) values(@p0,@p1,@p2)", emp, new byte[] { 1, 2, 3 }, "/upload/" + no + ".jpg");
        }

        /// <summary>Queues a pending command for the terminal and returns its ID.</summary>
        public static int Cmd(int num, int emp = 1, string no = "1001")
        {
            // OperSing 0 marks the command as pending; max(ID) is the new row because the
            // collection runs these tests one at a time on a reset database.
            Database.Exec("insert into MachineOperComm(MachineID,machine_sn,EmpID,EmpName,kaoqinhao,CommandNum,OperSing) values(3,@p0,@p1,'张三',@p2,@p3,0)", Sn, emp, no, num);
            return Convert.ToInt32(Database.Query("select max(ID) from MachineOperComm").Rows[0][0]);
        }

        public static string Status(int id)
        {
            DataRow r = Database.Query("select OperSing,remark from MachineOperComm where ID=@p0", id).Rows[0];
            // Joins OperSing and remark with a space, so a pending upload reads as 100 followed by
            // its remark text.
            return r[0] + " " + r[1];
        }

        public static string Http(string head, string body)
        {
            // Content-Length counts UTF-8 bytes, not characters, so each Chinese character in a
            // body adds three; an empty body gives Content-Length:0.
            return head + " HTTP/1.1\r\nHost:localhost\r\nContent-Length:" + Encoding.UTF8.GetByteCount(body) + "\r\nContent-Type:application/json\r\n\r\n" + body;
        }
    }

    /// <summary>
    /// The MegVii terminal: the next pending command as the HTTP request it is sent, and the status written back.
    /// </summary>
    [Collection("db")]
    public class MegViiTests
    {
        public MegViiTests()
        {
            Database.Reset();
        }

        /// <summary>One poll as a handler makes it: every command method of a new instance, one of which finds the loaded command.</summary>
        private static string Poll(ref int comid)
        {
            // A new GetRequest per poll means nothing loaded by an earlier poll carries over.
            // Methods that find no command of their kind return an empty string, so the sum is the
            // one request sent, or empty when nothing is pending.
            MegVii.GetRequest r = new MegVii.GetRequest(cache.GetCache(Face.Sn));
            return r.GetAddempsItem(Face.Sn, ref comid) + r.GetDeleteempsItem(Face.Sn, ref comid) + r.GetStartdev(Face.Sn) + r.GetdevTime(Face.Sn)
                + r.GetDownjl(Face.Sn, ref comid) + r.GetDevsUser(Face.Sn, ref comid) + r.GetDeleteallemps(Face.Sn) + r.GetDevsInform(Face.Sn, ref comid)
                + r.GetOpenDoor(Face.Sn) + r.GetDeleteAll(Face.Sn) + r.upgradedevs(Face.Sn);
        }

        private static string Poll()
        {
            // comid is set by ref by whichever method sends a command; this overload discards it.
            int comid = 0;
            return Poll(ref comid);
        }

        [Fact]
        public void EnrolsPersonWithStoredPhoto()
        {
            Face.Setup("2");
            Face.Person(1, "1001");
            int id = Face.Cmd(105);

            int comid = 0;
            string request = Poll(ref comid);

            string body = "{\"id\":\"1001\",\"person_id\":\"1001\",\"person_code\":\"1001\",\"person_name\":\"张三\",\"recognition_type\":\"staff\",\"card_number\":\"12345678\",\"password\":\"\",\"pass\":\"\","
                + "\"is_admin\":false,\"enabled\":false,\"auth_mode\":3,\"visit_begin_time\":\"\",\"visit_end_time\":\"\",\"group_list\":[\"1\"],\"face_list\":[{\"idx\":0,\"data\":\"AQID\"}]}";
            Assert.Equal(Face.Http(id + "&POST /api/persons/item", body), request);
            Assert.Equal(id, comid);
            // Once sent, the command sits at OperSing 100, so the next poll no longer picks it up
            // and returns empty; SetGetUserJosn rebuilds the same body behind the job number and
            // the *|* separator.
            Assert.Equal("100 上传中请稍后", Face.Status(id));
            Assert.Equal("1001*|*" + body, new MegVii.GetRequest(cache.GetCache(Face.Sn), true).SetGetUserJosn(Face.Sn, id, ""));
            Assert.Equal("", Poll());
        }

        [Theory]
        [InlineData("1", "CQgH")]
        [InlineData("3", "AQID")]
        public void EnrolsPersonInSiteAndGroupModes(string mode, string face)
        {
            Database.Exec("insert into Enterprise(Code,DBName) values('E1','HRServer')");
            Face.Setup(mode);
            Face.Person(1, "1001");
            int id = Face.Cmd(105);

            string request = Poll();

            // Compared with mode 2, modes 1 and 3 write pass and visit_begin_time as JSON null
            // instead of an empty string.
            Assert.Contains("\"card_number\":\"12345678\",\"password\":\"\",\"pass\":null,", request);
            Assert.Contains("\"is_admin\":false,\"enabled\":false,\"auth_mode\":3,\"visit_begin_time\":null", request);
            Assert.EndsWith("\"face_list\":[{\"idx\":0,\"data\":\"" + face + "\"}]}", request);
            Assert.Equal("100 上传中请稍后", Face.Status(id));
        }

        /// <summary>
        /// Each row holds the person's yzfs, the machine's MacYzfs, card, face, status, FK, and
        /// either the expected -100 status or a request fragment. A card of zeros counts as no
        /// card, status 2 rejects the person, and FK true sends a visitor whose window comes from
        /// the person's stored dates, ending at 23:59:59 +08:00.
        /// </summary>
        [Theory]
        [InlineData("0", -1, "12345678", false, 1, false, "-100 验证方式为人脸，但无注册照")]
        [InlineData("5", -1, "0000000000", true, 1, false, "-100 验证方式为卡号，但无卡号")]
        [InlineData("2", -1, "", true, 1, false, "-100 验证方式为人脸卡号，无卡号或人脸")]
        [InlineData("3", -1, "", false, 1, false, "-100 验证方式为人脸或卡号，无卡号和人脸")]
        [InlineData("5", 0, "12345678", false, 1, false, "-100 验证方式为人脸，但无注册照")]
        [InlineData(null, -1, "12345678", true, 2, false, "-100 人员已删除或离职")]
        [InlineData("0", -1, "", true, 0, true, "auth_mode\":1,\"visit_begin_time\":\"2024-05-01T00:00:00+08:00\",\"visit_end_time\":\"2024-05-31T23:59:59+08:00\"")]
        [InlineData("5", -1, "12345678", false, 1, false, "\"recognition_type\":\"staff\",\"card_number\":\"12345678\",\"password\":\"\",\"pass\":\"\",\"is_admin\":false,\"enabled\":false,\"auth_mode\":6")]
        [InlineData("2", -1, "12345678", true, 1, false, "auth_mode\":2")]
        public void ChecksVerificationMode(string yzfs, int macYzfs, string card, bool face, int status, bool fk, string expected)
        {
            Face.Setup("2", macYzfs);
            Face.Person(1, "1001", card, yzfs, face, status, fk);
            int id = Face.Cmd(105);

            int comid = 0;
            string request = Poll(ref comid);

            // comid names the command whether it was sent or refused; a refused command yields no
            // request, and its reason goes into the status instead.
            Assert.Equal(id, comid);
            if (expected.StartsWith("-100"))
            {
                Assert.Equal("", request);
                Assert.Equal(expected, Face.Status(id));
            }
            else
            {
                Assert.Contains(expected, request);
                Assert.Contains(fk ? "\"recognition_type\":\"visitor\"" : "\"recognition_type\":\"staff\"", request);
            }
        }

        [Fact]
        public void AnswersDeviceCommandsInTurn()
        {
            Face.Setup("2");
            Face.Person(1, "1001");
            // Each Poll returns one request, so four polls give delete, reboot, time and list in
            // turn, and the five other command numbers are each answered with an empty request.
            int del = Face.Cmd(106), reboot = Face.Cmd(114), time = Face.Cmd(100), list = Face.Cmd(133);
            int[] rejected = { Face.Cmd(107), Face.Cmd(201), Face.Cmd(119), Face.Cmd(111), Face.Cmd(117) };

            Assert.Equal(Face.Http(del + "&DELETE /api/persons/item", "{\"person_list\":[{\"id\":\"1001\"}]}"), Poll());
            Assert.Equal(Face.Http(reboot + "&GET /api/devices/reboot", ""), Poll());
            // The body is matched by pattern because local_time is the current time; its fixed
            // width keeps Content-Length at 162.
            Assert.Matches("^" + time + "&PUT /api/devices/time HTTP/1.1\r\nHost:localhost\r\nContent-Length:162\r\nContent-Type:application/json\r\n\r\n"
                + @"\{""local_time"":""\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d\+08:00"",""ntp"":\{""mode"":false,""time_zone"":""GMT\+08:00:00"",""server_port"":123,""sync_interval"":60,""server_address"":""cn.pool.ntp.org""\}\}$", Poll());
            Assert.Equal(Face.Http(list + "&GET /api/groups/item/1/person", ""), Poll());
            foreach (int id in rejected) Assert.Equal("", Poll());
            Assert.Equal("", Poll());

            // Reboot and time are marked 1 as soon as they are sent, delete and list stay at 100,
            // and the five unsupported numbers end at -100.
            Assert.Equal("100 执行中", Face.Status(del));
            Assert.Equal("1 设备重启成功", Face.Status(reboot));
            Assert.Equal("1 执行成功", Face.Status(time));
            Assert.Equal("100 执行中", Face.Status(list));
            foreach (int id in rejected) Assert.Equal("-100 设备不支持此指令", Face.Status(id));
        }

        [Fact]
        public void IdleDeviceGetsNothing()
        {
            Face.Setup("1");

            Assert.Equal("", Poll());
            Assert.Equal("", new MegVii.GetRequest(cache.GetCache(Face.Sn), true).GetOpenDoor(Face.Sn));
        }

        [Theory]
        [InlineData(102)]
        [InlineData(101)]
        [InlineData(203)]
        public void QueriesRecordsAndKeepsThePagingTask(int command)
        {
            Face.Setup("2");
            Face.Person(1, "1001");
            int id = Face.Cmd(command);

            int comid = 0;
            string request = Poll(ref comid);

            // Every query begins on the 1st of a month because of the yyyy-MM-01 format. That is
            // two months back for 102, three for 101, and the month of three days ago for 203, so
            // on the 2nd of a month command 203 starts from the 1st of the previous month.
            DateTime begin = command == 102 ? DateTime.Today.AddMonths(-2) : command == 101 ? DateTime.Today.AddMonths(-3) : DateTime.Today.AddDays(-3);
            // request_id is the lowercase MD5 of the command ID. @offset@ is replaced with 0 in
            // the first request, while GetJLFomrat returns the format still holding the
            // placeholder, with limit 10.
            string query = "{\"request_id\":\"" + DBUtility.Util.GetMD5LowerCode(id.ToString()) + "\",\"limit\":10,\"offset\":@offset@,\"sort\":\"asc\",\"begin_time\":\""
                + begin.ToString("yyyy-MM-01T00:00:00") + "\",\"end_time\":\"" + DateTime.Today.AddDays(1).ToString("yyyy-MM-ddT23:59:59")
                + "\",\"query_string\":\"\",\"query_person_idx\":\"\",\"query_nopass\":false}";
            Assert.Equal(Face.Http(id + "&POST /api/passes/query", query.Replace("@offset@", "0")), request);
            Assert.Equal(id, comid);
            Assert.Equal("100 执行中", Face.Status(id));
            Model.MegVii.SubscribePush_Down.DownJLTask task = new MegVii.GetRequest(cache.GetCache(Face.Sn), true).GetJLFomrat(Face.Sn, id, null);
            Assert.Equal(query, task.JsonFormat);
            Assert.Equal(10, task.limit);
        }

        [Theory]
        [InlineData("HRServer")]
        [InlineData("")] // "" is the name the cache gives when the connection string names no database
        public void WritesCommandStatus(string db)
        {
            Face.Setup("2").DBName = db;
            int id = Face.Cmd(105);
            MegVii.GetRequest r = new MegVii.GetRequest(cache.GetCache(Face.Sn), true);

            // Updata returns the number of rows written: 1 for the queued command, 0 for an ID
            // with no row.
            Assert.Equal(1, r.Updata(1, id, "it's done"));
            Assert.Equal(0, r.Updata(1, id + 1, "none"));

            // The apostrophe is dropped from the stored remark, and only the row that matched gets
            // an OperTime.
            Assert.Equal("1 its done", Face.Status(id));
            Assert.Equal(1, Database.Query("select count(*) from MachineOperComm where OperTime is not null").Rows[0][0]);
        }

        [Theory]
        [InlineData("HRServer")]
        [InlineData("")]
        public void StoresSnapshotWithTemperature(string db)
        {
            DateTime at = new DateTime(2024, 5, 15, 8, 0, 0);
            Model.MegVii.AISnapRec snap = new Model.MegVii.AISnapRec { temperature = 36.5m, photoname = "a.jpg", photopath = "/snap/2024/", SourceTable = "KqJLLS", EmpId = 12, Name = "张三",
                CheckTime = at, ValidStatus = 1, Shenfenzheng = "110101199001011234", MachineID = 3, AreaID = 1, addtime = at.AddSeconds(5) };

            // Add returns the new row's ID; adding the same snapshot twice gives two rows with
            // consecutive IDs.
            int id = new MegVii.AISnapRec(db).Add(snap);
            int next = new MegVii.AISnapRec(db).Add(snap);

            Assert.Equal(id + 1, next);
            DataRow row = Database.Query("select * from AISnapRec where ID=@p0", id).Rows[0];
            // Skip(1) drops the ID column; temperature comes back with two decimals, 36.50.
            Assert.Equal(new object[] { 36.50m, "a.jpg", "/snap/2024/", "KqJLLS", 12, "张三", at, 1, "110101199001011234", 3, 1, at.AddSeconds(5) }, row.ItemArray.Skip(1));
        }
    }
}
