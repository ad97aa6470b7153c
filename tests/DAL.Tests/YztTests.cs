/*
 * Tests how the Yzt request builder turns the next pending command of a terminal into the JSON
 * message it sends, and what status that command is left with. Each test seeds the database
 * through Face, queues one or more commands by number, then calls Poll, which concatenates the
 * output of every GetRequest builder for the terminal. The reply side is driven directly: the
 * tests set cache entries for person status by hand, or call Updata on a second GetRequest.
 * Assertions then read the command's status back through Face.Status.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// The Yzt terminal: the next pending command as the JSON message it is sent, and the status written back.
    /// </summary>
    [Collection("db")]
    public class YztTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a reset database;
        /// the shared "db" collection keeps these tests from running in parallel with others that
        /// use it.
        /// </summary>
        public YztTests()
        {
            Database.Reset();
        }

        /// <summary>One poll of a new instance, with the old (three-step) or the new (pushPerson) enrolment; the Timestamp becomes "T".</summary>
        private static string Poll(bool pushPerson = false)
        {
            Yzt.GetRequest r = new Yzt.GetRequest(cache.GetCache(Face.Sn));
            string sn = Face.Sn;
            // A builder with nothing to send adds an empty string, so an idle terminal polls to ""
            // in total, as IdleDeviceGetsNothing checks.
            string json = (pushPerson ? r.GetAddempsItemNew(sn) : r.GetAddempsItem(sn)) + r.GetDeleteempsItem(sn) + r.GetDeleteallemps(sn) + r.GetStartdev(sn)
                + r.GetDownjl(sn) + r.GetDevsUser(sn) + r.GetOpenDoor(sn) + r.GetDevsInform(sn) + r.GetDeleteAll(sn) + r.upgradedevs(sn) + r.GetdevTime(sn);
            // The timestamp is generated at call time, so it is masked to make the expected
            // strings exact.
            return Regex.Replace(json, "\"Timestamp\":\"\\d+\"", "\"Timestamp\":\"T\"");
        }

        /// <summary>
        /// Builds the expected pushChangePersons message; here req_id is a bare number, while
        /// pushPerson sends it quoted.
        /// </summary>
        private static string Change(int id, string insert, string update, string remove)
        {
            return "{\"method\":\"pushChangePersons\",\"req_id\":" + id + ",\"params\":{\"Timestamp\":\"T\",\"SyncMode\":2,\"InsertPersons\":[" + insert
                + "],\"UpdatePersons\":[" + update + "],\"RemovePersons\":[" + remove + "]}}";
        }

        [Fact]
        public void EnrolsPersonInThreeSteps()
        {
            Face.Setup("2");
            Face.Person(1, "1001");
            int id = Face.Cmd(105);
            string person = "{\"PersonID\":\"1001\",\"PersonType\":1}";

            // The first poll only asks the terminal for the person, and it caches the full record
            // under the database name and person ID.
            Assert.Equal("{\"method\":\"loadPersonInfo\",\"req_id\":" + id + ",\"params\":{\"PersonID\":\"1001\"}}", Poll());
            Model.Yzt.BasePersons p = cache.GetCacheEmp("HRServer|1001", null);
            Assert.Equal("张三 110101199001011234 12345678 1 AQID", string.Join(" ", p.PersonName, p.IDCardNo, p.ICCardID, p.Authority, p.PersonPicture));
            // The command ID is also mapped to the person it enrols, so the reply handler can find
            // the person again.
            Assert.Equal("1001", cache.GetCacheEmpComid(Face.Sn, id, ""));

            // The reply handler moves the person on: 1 when the terminal lacks the person, 2 when it has it.
            cache.GetCacheEmpStatus(Face.Sn, "1001", 1);
            Assert.Equal(Change(id, person, "", ""), Poll());
            cache.RemoveCacheEmpStatus(Face.Sn, "1001");
            cache.GetCacheEmpStatus(Face.Sn, "1001", 2);
            // Status 2 turns the same person into an update instead of an insert, and the command
            // then reads "0 ".
            Assert.Equal(Change(id, "", person, ""), Poll());
            Assert.Equal("0 ", Face.Status(id));
        }

        [Fact]
        public void IdleDeviceGetsNothing()
        {
            Face.Setup("1");

            Assert.Equal("", Poll() + Poll(true));
            Assert.Equal("", new Yzt.GetRequest(cache.GetCache(Face.Sn), true).GetOpenDoor(Face.Sn));
        }

        [Theory]
        [InlineData("HRServer")]
        [InlineData("")] // "" is the name the cache gives when the connection string names no database
        public void EnrolsPersonInOneStep(string db)
        {
            Face.Setup("2").DBName = db;
            Face.Person(1, "1001");
            int id = Face.Cmd(105);

            // In one-step mode the whole record, picture included, goes out in a single pushPerson
            // message.
            Assert.Equal("{\"method\":\"pushPerson\",\"req_id\":\"" + id + "\",\"params\":{\"Person\":{\"PersonID\":\"1001\",\"PersonType\":1,\"PersonName\":\"张三\",\"IDCardNo\":\"110101199001011234\","
                + "\"ICCardID\":\"12345678\",\"Password\":\"\",\"Authority\":1,\"PersonPicture\":\"AQID\"},\"DeviceId\":\"SN8\"}}", Poll(true));
            Assert.Equal("100 执行中...", Face.Status(id));
            // Once the command is marked as executing (100), it is not sent again.
            Assert.Equal("", Poll(true));
        }

        [Theory]
        [InlineData("1", "12345678", 1, false, "\"ICCardID\":\"12345678\",\"Password\":\"\",\"Authority\":1,\"PersonPicture\":\"CQgH\"")]
        [InlineData("3", "12345678", 1, false, "\"ICCardID\":\"12345678\",\"Password\":\"\",\"Authority\":1,\"PersonPicture\":\"CQgH\"")]
        [InlineData("2", "110101199001011234", 1, false, "\"ICCardID\":\"\"")]
        [InlineData("2", "FK0001", 0, true, "\"ICCardID\":\"\"")]
        [InlineData("2", "12345678", 2, false, "-100 人员已删除或离职")]
        public void ChecksPersonAndCard(string mode, string card, int status, bool fk, string expected)
        {
            Database.Exec("insert into Enterprise(Code,DBName) values('E1','HRServer')");
            Face.Setup(mode);
            Face.Person(1, "1001", card, null, true, status, fk);
            int id = Face.Cmd(105);

            string json = Poll(true);

            // The cases that expect -100 are the ones where nothing must be sent.
            if (expected.StartsWith("-100"))
            {
                Assert.Equal("", json);
                Assert.Equal(expected, Face.Status(id));
            }
            else
            {
                Assert.Contains(expected, json);
                Assert.Equal("100 执行中...", Face.Status(id));
            }
        }

        [Fact]
        public void AnswersDeviceCommandsInTurn()
        {
            Face.Setup("2");
            Face.Person(1, "1001");
            Yzt.GetRequest reply = new Yzt.GetRequest(cache.GetCache(Face.Sn), true);
            int id = Face.Cmd(106);
            Assert.Equal(Change(id, "", "", "{\"PersonID\":\"1001\",\"PersonType\":1}"), Poll());
            // Until a reply arrives, the same removal is sent again on every poll.
            Assert.Equal(Change(id, "", "", "{\"PersonID\":\"1001\",\"PersonType\":1}"), Poll());
            Assert.Equal(1, reply.Updata(1, id, "ok"));
            id = Face.Cmd(107);
            // Command 107 removes everyone, which is shown by the PersonID "-1".
            Assert.Equal(Change(id, "", "", "{\"PersonID\":\"-1\",\"PersonType\":1}"), Poll());
            reply.Updata(1, id, "ok");
            id = Face.Cmd(114);
            Assert.Equal("{\"method\":\"pushRebootDevice\",\"req_id\":" + id + ",\"params\":{\"Delay\":10}}", Poll());
            reply.Updata(1, id, "ok");
            id = Face.Cmd(133);
            Assert.Equal("{\"method\":\"pushGetAllPersonID\",\"req_id\":" + id + "}", Poll());
            reply.Updata(1, id, "ok");
            Assert.Equal("1 ok", Face.Status(id));

            // None of these commands is ever sent. Each one is closed with a -100 reason instead.
            int[] closed = { Face.Cmd(102), Face.Cmd(101), Face.Cmd(203), Face.Cmd(111), Face.Cmd(117), Face.Cmd(201), Face.Cmd(119), Face.Cmd(100) };
            foreach (int c in closed) Assert.Equal("", Poll());
            // The first six are refused as unsupported by the device. Command 119 is refused
            // because that information already comes with registration, and command 100 because
            // the heartbeat keeps the time in sync.
            for (int i = 0; i < 6; i++) Assert.Equal("-100 设备不支持此指令", Face.Status(closed[i]));
            Assert.Equal("-100 设备注册时已获取相关信息", Face.Status(closed[6]));
            Assert.Equal("-100 设备心跳会实时同步时间", Face.Status(closed[7]));
        }
    }
}
