/*
 * Exercises the canteen data layer over one seeded terminal. cyDevCmd turns pending cyMacEmp rows
 * into signed JSON commands, DevCallBackMethod writes the terminal's replies back onto those rows,
 * heartbeat answers keep-alives, and cyBill's procedures charge and credit cards and log bills.
 * The constructor's rows tie these parts together: SN200 names fee rule 1, whose admin_pwd signs
 * the parameter, record and heartbeat replies; cyDEVICE links the serial to terminal number 3 and,
 * through cyQiYu, to canteen J1; and the two meal periods, one crossing midnight, decide which
 * period a charge is booked to.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DAL.WelleTra;
using DBUtility;
using Model.WelleTra.DevBack;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// Canteen terminals (WelleTra): command poll, device replies, heartbeat, charges through the
    /// billing procedures, and the card and fee data, on a terminal SN200 (devType 200, fee rule 1).
    /// </summary>
    [Collection("db")]
    public class CanteenTests
    {
        /// <summary>
        /// Card 1's CardName, held by employee 7 with KH 5 and a balance of 88.50.
        /// </summary>
        const string Card = "0001234567";
        /// <summary>
        /// Uses the same format as the bcjcRq day column, so the two compare as strings.
        /// </summary>
        static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

        public CanteenTests()
        {
            Database.Reset();
            Row("Machines", "ID,machine_sn,devType,devTypeUse,inout,Deleted,FeeRuleID", 1, "SN200", 200, "1", 1, false, 1);
            // groups "1,2" are the card levels served. Limits and prices are set for periods 1 and
            // 4 (CCDE1 5.5, CCDE4 3), with wx_enable false and zfb_enable true.
            Row("cyFaceFeeRule", "ID,title,admin_pwd,groups,consume_type,fix_money,wx_enable,zfb_enable,CCLimit1,CCDE1,CCXFTye1,CCLimit4,CCDE4,CCXFTye4",
                1, "Hall", "123456", "1,2", 1, 5m, false, true, 1, 5.5m, 1, 2, 3m, 1);
            Row("cyQiYu", "QyNO,JgNO", "Q1", "J1");
            Row("cyJG", "Jgbh,JgName", "J1", "Canteen");
            // Ties terminal number 3 to serial SN200 through bak, and to enterprise Q1, whose JgNO
            // is canteen J1.
            Row("cyDEVICE", "MacID,JH,DeviceNO,PZNO,bak,PauseUse", 3, 3, "D3", "Q1", "SN200", false);
            Row("cyCanCi", "XH,CCName,BeginTime,EndTime,BcEnable", "C001", "Breakfast", "06:00", "09:00", true);
            // C001 covers the morning; C004 runs from 22:00 over midnight to 02:00 and has
            // BcEnable off.
            Row("cyCanCi", "XH,CCName,BeginTime,EndTime,BcEnable", "C004", "Night", "22:00", "02:00", false);
            Row("EmpInfo", "EmpID,DeptID,Name,Kaoqinhao,Status", 7, 2, "Li", "0007", 1);
            // Card level 1 is inside the fee rule's groups.
            Row("cyCard", "id,empid,KH,CardName,State,CardLevel,YE", 1, 7, 5, Card, 0, 1, 88.50m);
        }

        static void Row(string table, string columns, params object[] values)
        {
            Database.Exec(string.Format("insert into {0}({1}) values({2})", table, columns,
                string.Join(",", values.Select((v, i) => "@p" + i))), values);
        }

        static DataTable Query(string sql, params object[] args) { return Database.Query(sql, args); }

        /// <summary>The cyMacEmp IDs in order; identities go on counting after Database.Reset.</summary>
        static string[] Ids() { return Query("select ID from cyMacEmp order by ID").Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray(); }

        /// <summary>
        /// Read through cache.GetCache on each access.
        /// </summary>
        static Model.LTPCache Mac { get { return cache.GetCache("SN200"); } }

        /// <summary>
        /// A signed reply carries sign = lowercase MD5 of time, then noncestr, then the fee rule's
        /// admin_pwd.
        /// </summary>
        static void AssertSigned(JObject o)
        {
            Assert.Equal(Util.GetMD5LowerCode((string)o["time"] + (string)o["noncestr"] + "123456"), (string)o["sign"]);
        }

        [Fact]
        public void PollAnswersEachPendingCommand()
        {
            // Adds type-22 system parameters for the zfb group, each valued "z-" plus its name.
            foreach (string p in new[] { "stop", "mode", "app_id", "rsa_private_key", "sys_service_provider_id" })
                Row("SysParam", "SysType,ParaName,ParaValue", 22, "Cy_zfb_" + p, "z-" + p);
            // Six commands in this order, so id[i] is the transaction of the i-th: parameters,
            // records, add, delete, upgrade and user list.
            foreach (int c in new[] { 300, 304, 105, 106, 301, 133 })
                Row("cyMacEmp", "MachineID,machine_sn,EmpID,EmpName,kaoqinhao,CommandNum,OperSing", 1, "SN200", 7, "Li", "0007", c, 0);
            string[] id = Ids();
            cyDevCmd cmd = new cyDevCmd(Mac);
            bool has = false;

            // has turns true when a command was found.
            JObject para = JObject.Parse(cmd.GetMacPara("SN200", 200, ref has));
            Assert.True(has);
            Assert.Equal(id[0], (string)para["transaction_id"]);
            Assert.Equal("parameters", (string)para["api"]);
            Assert.Equal(5, (int)para["model"]);
            AssertSigned(para);
            Assert.Equal("z-app_id", (string)para["zfb"]["zfb_app_id"]);
            // wx_stop reads "1" while the fee rule has wx_enable false.
            Assert.Equal("1", (string)para["weixin"]["wx_stop"]);
            Assert.Equal("3", (string)para["dev_set"].First(d => (string)d["name"] == "groups")["str_value"]);
            // Periods 1 and 4 of the fee rule are sent, plus period 5.
            Assert.Equal(new[] { "1", "4", "5" }, para["time_period"].Select(t => (string)t["id"]));
            // Money is in cents: CCDE1 5.5 becomes 550.
            Assert.Equal(550, (int)para["time_period"][0]["money"]);
            // End times get 59 seconds, so 09:00 becomes 09:00:59; period 4 ends at 23:59:59.
            Assert.Equal("09:00:59", (string)para["time_period"][0]["end_time"]);
            Assert.Equal("23:59:59", (string)para["time_period"][1]["end_time"]);
            Assert.Equal(new[] { 1, 2 }, para["emp_type"].Select(t => (int)t["group"]));
            // Five admin_mend_password entries are sent, all with the same value.
            Assert.Equal(Enumerable.Repeat("97531", 5), para["dev_set"].Where(d => ((string)d["name"]).StartsWith("admin_mend_password")).Select(d => (string)d["str_value"]));

            JObject records = JObject.Parse(cmd.GetMacJL("SN200", ref has));
            Assert.Equal(id[1], (string)records["transaction_id"]);
            AssertSigned(records);
            // The record command asks for restore_record 1.
            Assert.Equal(1, (int)records["dev_set"].First(d => (string)d["name"] == "restore_record")["int_value"]);
            Assert.Equal("97531", (string)records["dev_set"].First(d => (string)d["name"] == "admin_mend_password1")["str_value"]);

            JObject add = JObject.Parse(cmd.GetAddempsItem("SN200", 200, ref has));
            Assert.Equal(id[2], (string)add["transaction_id"]);
            Assert.Equal("addperson", (string)add["api"]);
            JToken person = add["whitelist"].Single();
            Assert.Equal(Card, (string)person["card_sn"]);
            Assert.Equal("0007", (string)person["emp_id"]);
            // groups is the card's level 1.
            Assert.Equal("1", (string)person["groups"]);

            JObject del = JObject.Parse(cmd.GetDeleteempsItem("SN200", 200, ref has));
            Assert.Equal(id[3], (string)del["transaction_id"]);
            Assert.Equal("0007", (string)del["whitelist"].Single()["emp_id"]);

            JObject upgrade = JObject.Parse(cmd.upgradedevs("SN200", 200, ref has));
            Assert.Equal(id[4], (string)upgrade["transaction_id"]);
            // With no upgrade file address set, the upgrade goes out with result_code "1" and its
            // command is failed, as shown below.
            Assert.Equal("1", (string)upgrade["result_code"]);

            Assert.Equal(id[5], (string)JArray.Parse(cmd.GetDevsUser("SN200", 200)).Single()["comid"]);
            // All six commands count.
            Assert.Equal(6, cmd.count);

            DevCallBackMethod.DealParam(new DevCallBack { transaction_id = (string)para["transaction_id"] }, Mac);
            DataTable status = Query("select ID,OperSing,remark from cyMacEmp order by ID");
            // Only the reply to the parameter command marks a row done (1). The upgrade row was
            // already failed with -100, and the rest stay pending.
            Assert.Equal(new[] { 1, 0, 0, 0, -100, 0 }, status.Rows.Cast<DataRow>().Select(r => (int)r["OperSing"]));
            Assert.Equal("未设置升级文件地址", status.Rows[4]["remark"]);
        }

        [Fact]
        public void EnrolmentSendsThePhotoAndRejectsWhomTheTerminalCannotServe()
        {
            // Employee 7 has a 2000-byte photo, no ImageUrl yet and Random 0.
            Row("RsEmpPhoto", "EmpID,ByteData,ImageUrl,Random", 7, new byte[2000], "", 0);
            Row("EmpInfo", "EmpID,Name,Status", 9, "Zhao", 1);
            // Employee 9's card level 3 is outside the fee rule's groups.
            Row("cyCard", "id,empid,KH,CardName,State,CardLevel", 2, 9, 6, "0000000009", 0, 3);
            Row("EmpInfo", "EmpID,Name,Status", 10, "Sun", 1);
            // Employee 10 is level 2 with no photo; employee 11 is level 2 with a 500-byte photo.
            Row("cyCard", "id,empid,KH,CardName,State,CardLevel", 3, 10, 7, "0000000010", 0, 2);
            Row("EmpInfo", "EmpID,Name,Status", 11, "Zhou", 1);
            Row("cyCard", "id,empid,KH,CardName,State,CardLevel", 4, 11, 8, "0000000011", 0, 2);
            Row("RsEmpPhoto", "EmpID,ByteData,ImageUrl,Random", 11, new byte[500], "", 0);
            foreach (int e in new[] { 7, 9, 10, 11 })
                Row("cyMacEmp", "MachineID,machine_sn,EmpID,CommandNum,OperSing", 1, "SN200", e, 105, 0);
            string photos = System.IO.Path.Combine(Database.Dir, "Resources", "RsEmpPhoto");
            System.IO.Directory.CreateDirectory(photos);
            bool has = false;
            // FaceCyMustPhoto 1 makes a photo required. The finally block sets it back to 0 even
            // if the poll throws.
            Database.Set("FaceCyMustPhoto", "1");
            JObject add;
            try { add = JObject.Parse(new cyDevCmd(Mac).GetAddempsItem("SN200", 200, ref has)); }
            finally { Database.Set("FaceCyMustPhoto", "0"); }

            Assert.Equal(Ids()[0], (string)add["transaction_id"]);
            // Only employee 7 goes out; the url is the server address plus the path the photo was
            // written to.
            Assert.Equal("http://127.0.0.1:8080/Resources/RsEmpPhoto/7.jpg", (string)add["whitelist"].Single()["url"]);
            // The bytes are written to Resources/RsEmpPhoto/7.jpg under Database.Dir.
            Assert.Equal(2000, new System.IO.FileInfo(System.IO.Path.Combine(photos, "7.jpg")).Length);
            DataTable rows = Query("select r.ImageUrl,r.Random,e.editdate from RsEmpPhoto r join EmpInfo e on e.EmpID=r.EmpID");
            // ImageUrl is filled in with that path, Random becomes 1 and EmpInfo.editdate is
            // stamped.
            Assert.Equal(new object[] { "/Resources/RsEmpPhoto/7.jpg", 1 }, rows.Rows[0].ItemArray.Take(2));
            Assert.NotEqual(DBNull.Value, rows.Rows[0]["editdate"]);
            // The sent row has no remark. The others are failed in turn with a level remark, a
            // no-face remark and a no-photo remark, so the 500-byte photo counts as none.
            Assert.Equal(new[] { "", "设备参数未授权该类卡消费", "无人脸照片", "无照片" }, Query("select remark from cyMacEmp order by ID").Rows.Cast<DataRow>().Select(r => r[0] as string ?? ""));
        }

        [Fact]
        public void ParametersGoOutOnlyWithAPendingCommand()
        {
            bool has = true;
            // With no 300 or 304 command pending, the replies are empty objects and has is reset
            // to false.
            Assert.Equal("{}", new cyDevCmd(Mac).GetMacPara("SN200", 200, ref has));
            Assert.False(has);
            Assert.Equal("{}", new cyDevCmd(Mac).GetMacJL("SN200", ref has));
            Assert.False(has);
        }

        [Fact]
        public void DeviceRepliesMarkTheirCommands()
        {
            // Five enrol commands to receive the replies below.
            for (int i = 0; i < 5; i++)
                Row("cyMacEmp", "MachineID,machine_sn,EmpID,CommandNum,OperSing", 1, "SN200", 7, 105, 0);
            string[] id = Ids();
            Model.LTPCache mac = Mac;

            DevCallBackMethod.DealParam(new DevCallBack { transaction_id = id[0] }, mac);
            // One reply may name several commands joined by commas. Code 401 counts as success
            // with a no-photo note, for both rows.
            DevCallBackMethod.DealAddperson(Reply(id[1] + "," + id[2], 401), mac);
            // Code 402 fails the command with -100 and the device's reason.
            DevCallBackMethod.DealAddperson(Reply(id[3], 402), mac);
            // A failed delete carries its code in the remark, here 3.
            DevCallBackMethod.DealDeletePerson(Reply(id[4], 3), mac);

            DataTable rows = Query("select OperSing,remark from cyMacEmp order by ID");
            Assert.Equal(new[] { 1, 1, 1, -100, -100 }, rows.Rows.Cast<DataRow>().Select(r => (int)r["OperSing"]));
            Assert.Equal(new[] { "执行成功", "执行成功,但是人员无照片,[401]:没有个人相片", "执行成功,但是人员无照片,[401]:没有个人相片", "[402]:没有检测到人脸", "执行失败，错误码:3" },
                rows.Rows.Cast<DataRow>().Select(r => (string)r["remark"]));
        }

        /// <summary>
        /// Builds a reply with one whitelist entry carrying code; ids is used as the transaction_id
        /// exactly as given.
        /// </summary>
        static DevCallBack_Addperson Reply(string ids, int code)
        {
            return new DevCallBack_Addperson { transaction_id = ids, whitelist = new List<Model.WelleTra.Whitelist> { new Model.WelleTra.Whitelist { result_code = code } } };
        }

        [Fact]
        public void HeartbeatIsSignedAndEchoesItsTransaction()
        {
            // The heartbeat reply echoes the incoming transaction_id, reports result 0 and carries
            // no records.
            JObject o = JObject.Parse(heartbeat.HetHeart(new Model.WelleTra.heartbeat { transaction_id = "T1" }, Mac));

            Assert.Equal("heartbeat", (string)o["api"]);
            Assert.Equal("T1", (string)o["transaction_id"]);
            Assert.Equal("0", (string)o["result_code"]);
            Assert.Empty(o["records"]);
            AssertSigned(o);
        }

        [Fact]
        public void ChargeWithinBalanceLowersItAndWritesBillsOneBeyondIsRefused()
        {
            // cyBill works in the terminal's database.
            cyBill bill = new cyBill(Mac.DBName);
            DateTime breakfast = DateTime.Today.AddHours(7), night = DateTime.Today.AddHours(23);

            // The _Valid form checks the charge and writes nothing, as the empty cyBill shows.
            Assert.Equal(0, bill.P_CyBillSm_Valid(Card, 11.50m, "3", 6, 1, 101, breakfast));
            Assert.Equal(0, Query("select * from cyBill").Rows.Count);
            // A charge of 11.50 with order T1 at 07:00, inside C001.
            Assert.Equal(0, bill.P_CyBillSm(Card, 11.50m, "3", 6, 1, 101, breakfast, "SN200", "T1"));
            // A 2.00 charge at 23:00, inside C004, with no order ID.
            Assert.Equal(0, bill.P_CyBill(Card, 2m, "3", 6, 102, night, 0, "SN200"));
            // 80 is more than the 75.00 left, so both the check and the charge return 2 and write
            // nothing.
            Assert.Equal(2, bill.P_CyBillSm_Valid(Card, 80m, "3", 6, 1, 103, breakfast));
            Assert.Equal(2, bill.P_CyBillSm(Card, 80m, "3", 6, 1, 103, breakfast, "SN200", "T3"));
            // An unknown card returns 1.
            Assert.Equal(1, bill.P_CyBill("0009999999", 1m, "3", 6, 104, breakfast, 0, "SN200"));

            // 88.50 − 11.50 − 2.00 = 75.00.
            Assert.Equal(75.00m, Query("select YE from cyCard where id=1").Rows[0]["YE"]);
            DataTable bills = Query("select empid,KH,CardName,je,type,jh,out_trade_id from cyBill order by je desc");
            Assert.Equal(2, bills.Rows.Count);
            // Each bill carries the employee, KH, card, amount, type 6 and terminal number 3 from
            // cyDEVICE.
            Assert.Equal(new object[] { 7, 5, Card, 11.50m, 6, 3, "T1" }, bills.Rows[0].ItemArray);
            DataTable days = Query("select je,cc,bcjcRq,macStream,out_trade_id from cyBill1Days order by je desc");
            // The daily table records the period, today's date, the terminal's stream number and
            // the order ID. The 23:00 charge is booked to C004 on today's date.
            Assert.Equal(new object[] { 11.50m, "C001", Today, 101, "T1" }, days.Rows[0].ItemArray);
            Assert.Equal(new object[] { 2.00m, "C004", Today, 102, DBNull.Value }, days.Rows[1].ItemArray);
        }

        [Fact]
        public void TopUpRaisesEvenALowBalance()
        {
            Database.Exec("update cyCard set YE=5 where id=1");

            // A type 2 top-up at noon, outside both meal periods: 5 + 50 = 55.
            Assert.Equal(0, new cyBill(Mac.DBName).P_CyBill(Card, 50m, "3", 2, 105, DateTime.Today.AddHours(12), 0, "SN200"));

            Assert.Equal(55.00m, Query("select YE from cyCard where id=1").Rows[0]["YE"]);
            Assert.Equal(new object[] { 50.00m, 2, 3 }, Query("select je,type,jh from cyBill").Rows[0].ItemArray);
            // The daily row is written even though no period applies.
            Assert.Equal(new object[] { 50.00m, 2, 105 }, Query("select je,type,macStream from cyBill1Days").Rows[0].ItemArray);
        }

        [Fact]
        public void DuplicateAndMealChecksReadTheBillsWritten()
        {
            cyBill bill = new cyBill(Mac.DBName);
            DateTime at = DateTime.Today.AddHours(7);
            // Writes one bill: employee 7, terminal 3, stream 101, order T1, at 07:00 today.
            Assert.Equal(0, bill.P_CyBillSm(Card, 11.50m, "3", 6, 1, 101, at, "SN200", "T1"));

            // With the same day and stream, the check is true on terminal 3 and false on terminal
            // 4.
            Assert.True(bill.HasSameRec(7, Today, 3, 101));
            Assert.False(bill.HasSameRec(7, Today, 4, 101));
            // The time must match to the second.
            Assert.True(bill.HasSameRec(7, at, 101));
            Assert.False(bill.HasSameRec(7, at.AddSeconds(1), 101));
            Assert.True(bill.HasSameRec(7, "T1"));
            Assert.False(bill.HasSameRec(7, "T2"));
            // Out2Days also looks the order up by employee, so employee 8 finds nothing.
            Assert.True(bill.HasSameRecOut2Days(7, "T1"));
            Assert.False(bill.HasSameRecOut2Days(8, "T1"));
            // The period and day look-up finds the C001 charge, and HasFeeRecordInt counts it.
            Assert.True(bill.HasFeeRecord(7, "C001", Today));
            Assert.False(bill.HasFeeRecord(7, "C002", Today));
            Assert.Equal(1, bill.HasFeeRecordInt(7, "C001", Today));
            // One charge between 06:00 and 09:00 for this card and KH 5.
            Assert.Equal(1, new cyCanCi(Mac.DBName).GetXiaoFei("06:00", "09:00", Card, 5));
            // A period across midnight: whichever night it is now, one of these two falls in it.
            Row("cyBill", "type,KH,CardName,je,rq", 6, 5, Card, 1m, DateTime.Today.AddHours(1));
            Row("cyBill", "type,KH,CardName,je,rq", 6, 5, Card, 1m, DateTime.Today.AddHours(23));
            Assert.Equal(1, new cyCanCi(Mac.DBName).GetXiaoFei("22:00", "02:00", Card, 5));

            // The type 6 charge does not count. After the type 11 and 12 rows are added, the
            // result is 3 + (−1) = 2.
            Assert.Equal(0m, bill.GenYK(7, "C001", Today));
            Row("cyBill1Days", "empid,je,type,rq,cc,bcjcRq", 7, 3m, 11, DateTime.Now, "C001", Today);
            Row("cyBill1Days", "empid,je,type,rq,cc,bcjcRq", 7, -1m, 12, DateTime.Now, "C001", Today);
            Assert.Equal(2m, bill.GenYK(7, "C001", Today));

            Row("cybcjl", "empid,bbjl,ccid,bcrq", 7, 0, "C001", Today);
            // A cybcjl row with bbjl 0 does not count; one with bbjl 1 does.
            Assert.False(bill.HasBC(7, "C001", Today));
            Row("cybcjl", "empid,bbjl,ccid,bcrq", 7, 1, "C001", Today);
            Assert.True(bill.HasBC(7, "C001", Today));
        }

        [Fact]
        public void TodaysTotalsForATerminal()
        {
            // A second terminal, number 4 on SN201, whose bills must stay out of SN200's device
            // total.
            Row("cyDEVICE", "MacID,JH,bak", 4, 4, "SN201");
            // Stamps each bill at noon on the given day offset.
            void Bill(int type, decimal je, int jh, int day = 0) { Row("cyBill", "type,je,jh,rq", type, je, jh, DateTime.Today.AddDays(day).AddHours(12)); }
            Bill(6, 10m, 3);
            Bill(6, 5m, 4);
            Bill(2, 100m, 0);
            Bill(3, -20m, 0);
            // Yesterday's bill on terminal 3 is counted in no total.
            Bill(6, 9m, 3, -1);

            DataTable sum = new cyBill(Mac.DBName).GetSum("SN200");

            // Traced: device total 10 (one bill on terminal 3 today) and day total 15 over two
            // type 6 bills. Top-up is 100, and refund is 20 from the −20 type 3 bill with its sign
            // turned. The remaining totals are zero.
            Assert.Equal(new[] { "设备汇总", "今日汇总", "今日充值", "今日账户退款", "消餐退款", "扣错退款", "今日发卡" }, sum.Rows.Cast<DataRow>().Select(r => (string)r["DataType"]));
            Assert.Equal(new[] { 10m, 15m, 100m, 20m, 0m, 0m, 0m }, sum.Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["je"])));
            Assert.Equal(new[] { 1, 2, 1, 1, 0, 0, 0 }, sum.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["n"])));
        }

        [Fact]
        public void TerminalLogKeepsOneRowPerOrder()
        {
            cyBill bill = new cyBill(Mac.DBName);
            DateTime at = DateTime.Today.AddHours(7);

            // The second call with order T1 is ignored, so T1 keeps its first values (balance 77,
            // payFee 1150, stream 101); T2 adds a second row.
            bill.AddCyBill_Mac(Card, 77m, 1150, "3", 6, 101, at, true, "T1");
            bill.AddCyBill_Mac(Card, 70m, 700, "3", 6, 102, at, true, "T1");
            bill.AddCyBill_Mac(Card, 70m, 700, "3", 6, 102, at, false, "T2");

            DataTable rows = Query("select type,ye,payFee,MacID,CardName,macStream,online,out_trade_id from cyBill_Mac order by out_trade_id");
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal(new object[] { 6, 77.00m, 1150, "3", Card, 101, true, "T1" }, rows.Rows[0].ItemArray);
        }

        [Fact]
        public void CardsAndTheirHolders()
        {
            // Employee 8 in department 9 holds one card in state 2 and one in state 0. The cyBZ
            // row is two minutes old and the cyCZ row ten.
            Row("EmpInfo", "EmpID,DeptID,Name,Kaoqinhao,Status", 8, 9, "Wang", "1234", 1);
            Row("DeptInfo", "DeptID,DeptName", 9, "Visitors");
            Row("cyCard", "id,empid,KH,CardName,State,CardLevel,YE", 2, 8, 6, "0007654321", 2, 2, 10m);
            Row("cyCard", "id,empid,KH,CardName,State,CardLevel,YE", 3, 8, 7, "0000000008", 0, 2, 20m);
            Row("cyBZ", "CardName,EmpID,bzje,czrq", Card, 7, 5m, DateTime.Now.AddMinutes(-2));
            Row("cyCZ", "CardName,EmpID,JyType,JyRQ", Card, 7, 2, DateTime.Now.AddMinutes(-10));
            WelleTra.cyCard cards = new WelleTra.cyCard(Mac.DBName);

            Model.WelleTra.cyCard c = cards.GetModel(Card, 0);
            // The state 0 look-up reads department 2 from EmpInfo but leaves Name null.
            Assert.Equal(new object[] { 7, 2, 5, 0, 1, 88.50m, Card, null }, new object[] { c.Empid, c.DeptID, c.KH, c.State, c.CardLevel, c.YE, c.CardName, c.Name });
            // Card is in state 0, so a state 2 look-up misses it.
            Assert.Null(cards.GetModel(Card, 2));
            // The one-argument GetModel finds the state 2 card and misses the state 0 one.
            Assert.Equal(6, cards.GetModel("0007654321").KH);
            Assert.Null(cards.GetModel(Card));
            // Both the ten-digit "0000000007" and the stored "0007" find employee 7.
            Assert.Equal(new object[] { "Li", "0007" }, new object[] { cards.GetModelByKaoqinhao("0000000007", 0).Name, cards.GetModelByKaoqinhao("0007", 0).Kaoqinhao });
            Assert.Equal(6, cards.GetModelByKaoqinhao("1234").KH);
            // With state 0, employee 8's KH 7 card is picked over the state 2 one.
            Assert.Equal(7, cards.GetModelByEmpID(8, 0).KH);
            Assert.Equal(7, cards.GetModel(7).Empid);
            // Exists finds Card but not the state 2 card.
            Assert.True(cards.Exists(Card));
            Assert.False(cards.Exists("0007654321"));
            Assert.True(cards.ExistsZCK(8));
            // The two-minute-old cyBZ row is found; the ten-minute-old cyCZ row of type 2 is not.
            Assert.True(cards.ExistsBZ(7, Card));
            Assert.False(cards.ExistsCZ(7, Card, 2));
            // The three cards have levels 1, 2 and 2: "1" counts 1 and "1,2" counts 2.
            Assert.Equal(1, cards.GetEmpCount("1"));
            Assert.Equal(2, cards.GetEmpCount("1,2"));

            // GetList lists only employee 7.
            Assert.Equal(new[] { 7 }, new WelleTra.cyCard(Mac.DBName).GetList().Tables[0].Rows.Cast<DataRow>().Select(r => (int)r["Empid"]));
        }

        [Fact]
        public void CardClassesAndMealPeriods()
        {
            // Class 1 has MaxJeOnce 30 and price 3.50, class 2 costs 4, class 3 costs 2, and class
            // 4 has no price.
            Row("cyCardClass", "ClassNO,ClassName,wbyxjc,MaxJeOnce,dje2", "1", "Staff", true, 30m, 3.50m);
            Row("cyCardClass", "ClassNO,ClassName,wbyxjc,dje2", "2", "Guest", false, 4m);
            Row("cyCardClass", "ClassNO,ClassName,wbyxjc,dje2", "3", "Vip", false, 2m);
            Row("cyCardClass", "ClassNO,ClassName,wbyxjc", "4", "NoPrice", false);
            WelleTra.cyCardClass classes = new WelleTra.cyCardClass(Mac.DBName);

            Model.WelleTra.cyCardClass staff = classes.GetModelByCache("1");
            Assert.Equal(new object[] { "Staff", true, 30m, 3.50m }, new object[] { staff.ClassName, staff.wbyxjc, staff.MaxJeOnce, staff.dje2 });
            Database.Exec("update cyCardClass set ClassName=@p0 where ClassNO=@p1", "Changed", "1");
            // GetModelByCache still returns the first read after the update, while GetModel reads
            // the table.
            Assert.Equal("Staff", classes.GetModelByCache("1").ClassName);
            Assert.Equal("Changed", classes.GetModel("1").ClassName);
            Assert.Null(classes.GetModel("9"));
            Assert.True(classes.Exists(2));
            // Prices come back in cents. "1,2" gives 350 from 3.50 rather than 4, "" gives 200
            // from class 3's 2, and "1,4" gives 350 because class 4 has no price.
            Assert.Equal(350, classes.GetModelbyCCDj("dje2", "1,2"));
            Assert.Equal(200, classes.GetModelbyCCDj("dje2", ""));
            Assert.Equal(350, classes.GetModelbyCCDj("dje2", "1,4"));

            WelleTra.cyCanCi periods = new WelleTra.cyCanCi(Mac.DBName);
            Assert.Equal(new[] { "C001", "C004" }, periods.GetList().Select(p => p.XH));
            Assert.True(periods.GetModelCache60()[0].BcEnable);
            // 09:00 is the end of C001 and still inside it. 23:30 and 01:15 both fall in C004
            // across midnight, and 10:00 is in no period.
            Assert.Equal("C001", periods.GetModel("09:00").XH);
            Assert.Equal("C004", periods.GetModel("23:30").XH);
            Assert.Equal("C004", periods.GetModel("01:15").XH);
            Assert.Null(periods.GetModel("10:00"));
        }

        [Fact]
        public void TerminalCarriesItsDeviceFeeRuleAndSystemParameters()
        {
            Model.LTPCache mac = Mac;
            // The cached terminal carries its fee rule and its cyDEVICE row, with JgNO reached
            // through enterprise Q1.
            Assert.Equal(new object[] { 3, 3, "J1", "SN200" }, new object[] { mac.smCyDEVICE.MacID, mac.smCyDEVICE.JH, mac.smCyDEVICE.JgNO, mac.smCyDEVICE.bak });
            Model.WelleTra.cyFaceFeeRule rule = mac.smCyFaceFeeRule;
            Assert.Equal(new object[] { "Hall", "1,2", 5.5m, false, true }, new object[] { rule.title, rule.groups, rule.CCDE1, rule.wx_enable, rule.zfb_enable });
            // An unknown serial or rule ID gives null.
            Assert.Null(new WelleTra.cyDEVICE(mac.DBName).GetModelCache60("SN999"));
            Assert.Null(new WelleTra.cyFaceFeeRule(mac.DBName).GetModelCache60(9));

            Row("SysParam", "SysType,ParaName,ParaValue", 22, "Cy_wx_mode", "1");
            Row("SysParam", "SysType,ParaName,ParaValue", 22, "Cy_wx_stop", "0");
            // A NULL ParaValue of type 23, read back below as an empty string.
            Row("SysParam", "SysType,ParaName,ParaValue", 23, "Other", null);
            WelleTra.SysParam param = new WelleTra.SysParam(mac.DBName);
            // Only type 22 names and values go into the dictionary.
            Assert.Equal(new Dictionary<string, string> { { "Cy_wx_mode", "1" }, { "Cy_wx_stop", "0" } }, param.GetParaDictionary(22));
            Assert.Equal("0", param.GetModel(22, "Cy_wx_stop").ParaValue);
            Assert.Null(param.GetModel(23, "Cy_wx_stop"));
            Assert.Equal("", param.GetModelList(23).Single().ParaValue);
            Assert.Equal(2, param.GetModelCache60(22).Count);
        }
    }
}
