/*
 * Checks the data-access classes that persist terminal output by calling each one against the
 * shared test database and reading the affected table back with raw SQL. MachineYzList.Add and
 * AddHS write one model as consecutive rows, and AddHS also stores region, nucleicAcidTest and
 * vaccineStatus. RsEmpPhoto is judged by its return codes and the resulting photo and card rows,
 * wmMjHeimindan by one seeded entry, and AccessLog.Add by what lands in SysLog. The "db"
 * collection stops these tests running in parallel with others on the same database, and the
 * constructor resets it before every test.
 */
using System;
using System.Data;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// What attendance and door terminals leave behind: verification list, photos and cards,
    /// door blacklist hits and log entries.
    /// </summary>
    [Collection("db")]
    public class TerminalRecordTests
    {
        /// <summary>
        /// One fixed timestamp serves as CheckTime, LogDate and the blacklist stamp, so read-back
        /// rows can be compared by exact equality.
        /// </summary>
        private static readonly DateTime Seen = new DateTime(2024, 5, 15, 10, 0, 0);

        /// <summary>
        /// xUnit creates a new instance for each test, so the reset runs before every test and no
        /// IDs or rows carry over between them.
        /// </summary>
        public TerminalRecordTests()
        {
            Database.Reset();
        }

        [Fact]
        public void VerificationListKeepsEachCheck()
        {
            MachineYzList list = new MachineYzList(AttendancePollTests.Device("SN001"));
            // machine_sn matches the serial the list was built for.
            Model.MachineYzList m = new Model.MachineYzList { EmpPhoto = "a.jpg", EmpPhotoNow = "b.jpg", JKM = 1, CompareResult = 90, AllowOpen = true, DeptID = 12, MachineID = 5, machine_sn = "SN001",
                CheckTime = Seen, Name = "Li", Shenfenzheng = "110101199001011234", inout = 1, InSchool = 0, YzType = 2, temperature = 36.5m, IsBlack = false, EmpID = 7 };

            // The same model is written twice. After Add, three extra fields are set so that AddHS
            // can store them, and nucleicAcidTime is left unset.
            int first = list.Add(m);
            m.region = "BJ"; m.nucleicAcidTest = "neg"; m.vaccineStatus = "3";
            int second = list.AddHS(m);

            // Consecutive IDs show that both calls insert into one identity sequence and that each
            // returns the new row's ID.
            Assert.Equal(first + 1, second);
            DataTable rows = Database.Query("select ID,EmpPhoto,EmpPhotoNow,JKM,CompareResult,AllowOpen,DeptID,MachineID,machine_sn,CheckTime,Name,Shenfenzheng,inout,InSchool,YzType,temperature,IsBlack,EmpID,region,nucleicAcidTest,nucleicAcidTime,vaccineStatus from MachineYzList order by ID");
            // These are the seventeen values both rows share, in the query's column order after
            // ID. The model's 36.5 is compared as 36.50m, which decimal equality treats as the
            // same value.
            object[] common = { "a.jpg", "b.jpg", 1, 90, true, 12, 5, "SN001", Seen, "Li", "110101199001011234", 1, 0, 2, 36.50m, false, 7 };
            // Add leaves all four trailing columns null. AddHS fills three of them and still
            // leaves nucleicAcidTime null.
            Assert.Equal(Row(first, common, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value), rows.Rows[0].ItemArray);
            Assert.Equal(Row(second, common, "BJ", "neg", DBNull.Value, "3"), rows.Rows[1].ItemArray);
        }

        /// <summary>
        /// Builds an expected row as ID, then the shared values, then the tail. With 17 shared and
        /// 4 tail values the array has 22 slots, and the tail starts at index 18.
        /// </summary>
        private static object[] Row(int id, object[] common, params object[] rest)
        {
            object[] r = new object[1 + common.Length + rest.Length];
            r[0] = id;
            common.CopyTo(r, 1);
            rest.CopyTo(r, 1 + common.Length);
            return r;
        }

        [Fact]
        public void PhotoIsStoredOnceAndCardOnlyWhenNoneIsSet()
        {
            RsEmpPhoto dal = new RsEmpPhoto();
            // Three employees, with an empty card, an all-zero card and card 555, to show which
            // cards count as unset.
            Database.Exec("insert into EmpInfo(EmpID,cardnumber) values(1,''),(2,'00000000'),(3,'555')");

            Assert.Equal(1, dal.AddPhoto(new Model.RsEmpPhoto { EmpID = 1, ByteData = new byte[] { 1, 2 }, ImageUrl = "/p/1.jpg", QRCode = "q1" }, "HRServer"));
            // A second photo for employee 1 returns -1, and the stored bytes stay 1,2, so an
            // existing EmpID is not overwritten.
            Assert.Equal(-1, dal.AddPhoto(new Model.RsEmpPhoto { EmpID = 1, ByteData = new byte[] { 9 }, ImageUrl = "/p/x.jpg" }, "HRServer"));
            // An empty database name is accepted as well. Fields left unset on the model read back
            // as null.
            Assert.Equal(1, dal.AddPhoto(new Model.RsEmpPhoto { EmpID = 2, ImageUrl = "/p/2.jpg" }, ""));
            // AddCard returns 1 and writes the card when the current one is '' or '00000000'. It
            // returns 0 and keeps 555 when a card is already set.
            Assert.Equal(1, dal.AddCard(1, "111", "HRServer"));
            Assert.Equal(1, dal.AddCard(2, "222", ""));
            Assert.Equal(0, dal.AddCard(3, "333", "HRServer"));

            DataTable photos = Database.Query("select EmpID,ByteData,ImageUrl,ByteZJ,QRCode from RsEmpPhoto order by EmpID");
            // ByteZJ is never supplied, so it stays null in both rows.
            Assert.Equal(new object[] { 1, new byte[] { 1, 2 }, "/p/1.jpg", DBNull.Value, "q1" }, photos.Rows[0].ItemArray);
            Assert.Equal(new object[] { 2, DBNull.Value, "/p/2.jpg", DBNull.Value, DBNull.Value }, photos.Rows[1].ItemArray);
            Assert.Equal("111 222 555", string.Join(" ", Array.ConvertAll(Database.Query("select cardnumber from EmpInfo order by EmpID").Select(), r => r[0])));
        }

        [Fact]
        public void DoorBlacklistHitIsFoundAndStamped()
        {
            wmMjHeimindan list = new wmMjHeimindan(AttendancePollTests.Device("SN001"));
            Database.Exec("insert into wmMjHeimindan(Shenfenzheng) values('110101199001011234')");

            // Exists matches the exact stored value only. The second value differs just in its
            // last four digits.
            Assert.True(list.Exists("110101199001011234"));
            Assert.False(list.Exists("110101199001019999"));
            Assert.True(list.Update("110101199001011234", Seen));
            // Update returns false when no row matches.
            Assert.False(list.Update("110101199001019999", Seen));

            // The matching row's LastTime gets the passed time, and inout reads 1 afterwards.
            Assert.Equal(new object[] { Seen, 1 }, Database.Query("select LastTime,inout from wmMjHeimindan").Rows[0].ItemArray);
        }

        [Fact]
        public void LogEntryIsWritten()
        {
            Model.AccessLog entry = new Model.AccessLog { Category = "device", UserID = 3, UserName = "admin", ClientIP = "127.0.0.1", ClientName = "pc", Level = "Info", LogDate = Seen, Message = "登录 ok", LogType = "heartbeat" };
            AccessLog log = new AccessLog();

            // One entry is written once with an empty database name and once with a named one.
            // Both rows appear in the same SysLog table with consecutive IDs.
            int first = log.Add(entry, "");
            int second = log.Add(entry, "HRServer");

            Assert.Equal(first + 1, second);
            DataTable rows = Database.Query("select ID,Category,UserID,UserName,ClientIP,ClientName,Level,LogDate,Message,LogType from SysLog order by ID");
            // Every field round-trips unchanged, including the non-ASCII message text.
            Assert.Equal(new object[] { first, "device", 3, "admin", "127.0.0.1", "pc", "Info", Seen, "登录 ok", "heartbeat" }, rows.Rows[0].ItemArray);
            Assert.Equal(second, rows.Rows[1][0]);
        }
    }
}
