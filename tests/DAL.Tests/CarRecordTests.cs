/*
 * Exercises the data-access classes for car permits, car pass history and AI alarms against the
 * test database. The constructor calls Database.Reset, so every test starts from empty tables and
 * default settings. Tests insert rows through the DAL or through Database.Exec. They then check
 * the outcome through DAL reads or by querying the tables directly with Database.Query.
 */
using System;
using System.Data;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// Car owners' permits (tb_iocar_emp), pass history (tb_iocar_history) and AI alarms (BRINEZA.AIAlarm).
    /// </summary>
    [Collection("db")]
    public class CarRecordTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this reset runs before each one.
        /// </summary>
        public CarRecordTests()
        {
            Database.Reset();
        }

        /// <summary>
        /// Builds a permit with Flag 0 that is still valid today, because EndDate is today's date;
        /// types is the comma-separated park type list that GetXFData and UpdateStatus match on.
        /// </summary>
        private static Model.tb_iocar_emp Permit(int empId, string types)
        {
            return new Model.tb_iocar_emp { EmpID = empId, ParkTypeIDS = types, ParkTypeNames = "East", EndDate = DateTime.Today, Remark = "r", UpdateTime = new DateTime(2024, 5, 1), Flag = 0 };
        }

        [Fact]
        public void AddsReadsChangesAndRemovesPermit()
        {
            tb_iocar_emp dal = new tb_iocar_emp();
            Model.tb_iocar_emp m = Permit(7, "1,3");

            dal.Add(m);
            Assert.True(dal.Exists(7));
            m.Remark = "changed";
            m.Flag = 2;
            Assert.True(dal.Update(m));
            Model.tb_iocar_emp read = dal.GetModel(7);
            // XFTime is still null, since in these tests only UpdateStatus(flag, empId) stamps it.
            Assert.Equal(new object[] { "1,3", "East", DateTime.Today, "changed", new DateTime(2024, 5, 1), 2, null }, new object[] { read.ParkTypeIDS, read.ParkTypeNames, read.EndDate, read.Remark, read.UpdateTime, read.Flag, read.XFTime });
            Assert.Equal(1, dal.GetList("Remark='changed'").Tables[0].Rows.Count);
            // A filter of only whitespace is taken as no filter, so the one permit comes back.
            Assert.Equal(1, dal.GetList(" ").Tables[0].Rows.Count);
            // Delete removes the row for the EmpID passed first; once it is gone, Exists, GetModel
            // and Update all report the row missing.
            Assert.True(dal.Delete(7, null, null, DateTime.Now, null, DateTime.Now, 0, DateTime.Now));
            Assert.False(dal.Exists(7));
            Assert.Null(dal.GetModel(7));
            Assert.False(dal.Update(m));

            // The prefix qualifies the table with database and schema; the connection already
            // points at HRServer, so the row lands in the same table that GetModel reads.
            dal.Add(m, "[HRServer].dbo.");
            Assert.Equal("changed", dal.GetModel(7).Remark);
        }

        [Fact]
        public void ListsValidPermitsByPlateAndParkTypeAndMarksThemSent()
        {
            Database.Exec("insert into EmpInfo(EmpID,Name,DataID,chepai_1,chepai_2) values(7,'Zhang','abc','A12345','B777'),(8,'Li','def','C1',''),(9,'Wu','ghi','D1',null)");
            tb_iocar_emp dal = new tb_iocar_emp();
            dal.Add(Permit(7, "1,3"));
            dal.Add(Permit(8, "13"));
            Model.tb_iocar_emp old = Permit(9, "3");
            old.EndDate = DateTime.Today.AddDays(-1);
            dal.Add(old);

            // Returns one row per non-empty plate, for permits whose type list holds "3" as a
            // whole element, whose EndDate has not passed, and whose UpdateTime the date argument
            // does not exclude.
            DataTable dt = dal.GetXFData("3", "2024-01-01");

            string today = DateTime.Today.ToString("yyyy-MM-dd");
            // Worked: EmpID 7 ("1,3") gives A12345 and B777, 8 ("13") does not match "3", and 9
            // matches but expired yesterday, so 2 rows.
            Assert.Equal(2, dt.Rows.Count);
            // Columns are DataID, Name, plate, ParkTypeIDS and EndDate formatted as yyyy-MM-dd
            // text.
            Assert.Equal(new object[] { "abc", "Zhang", "A12345", "1,3", today }, dt.Select("Chepai='A12345'")[0].ItemArray);
            Assert.Single(dt.Select("Chepai='B777'"));
            // An empty type list matches every type: 7 gives two plates, 8 gives C1 with its empty
            // second plate skipped, and 9 is still expired, so 3 rows. A cutoff one day past the
            // permits' UpdateTime gives none.
            Assert.Equal(3, dal.GetXFData("", "2024-01-01").Rows.Count);
            Assert.Equal(0, dal.GetXFData("", "2024-05-02").Rows.Count);

            // UpdateStatus(flag, types) picks permits the way GetXFData does, so only 7 changes
            // and the expired 9 is skipped.
            Assert.True(dal.UpdateStatus(1, "3"));
            Assert.Equal(new object[] { 1, 0, 0 }, Flags());
            Assert.True(dal.UpdateStatus(1, ""));
            Assert.Equal(new object[] { 1, 1, 0 }, Flags());
            // The int overload targets one EmpID whatever its EndDate and stamps XFTime with the
            // current time; an EmpID with no row makes it return false.
            Assert.True(dal.UpdateStatus(5, 9));
            Assert.Equal(new object[] { 1, 1, 5 }, Flags());
            Assert.True((DateTime.Now - dal.GetModel(9).XFTime.Value).TotalMinutes < 1);
            Assert.False(dal.UpdateStatus(5, 10));
            // The types overload never touches the expired permit 9, so its 5 survives the reset
            // to 0.
            Assert.True(dal.UpdateStatus(0, ""));
            Assert.Equal(new object[] { 0, 0, 5 }, Flags());
        }

        /// <summary>
        /// Reads Flag of every permit ordered by EmpID, so the positions follow 7, 8, 9.
        /// </summary>
        private static object[] Flags()
        {
            return Array.ConvertAll(Database.Query("select Flag from tb_iocar_emp order by EmpID").Select(), r => r[0]);
        }

        [Fact]
        public void RecordsCarPassOnceAndAttachesImages()
        {
            tb_iocar_history dal = new tb_iocar_history();
            Model.tb_iocar_history h = new Model.tb_iocar_history { ID = 1001, nodeName = "East gate", nodeflag = "in", nodeaddr = "1", CarPlate = "A12345", ioTime = new DateTime(2024, 5, 1, 8, 0, 0), ImgName = "a.jpg", ImgUrl = "http://127.0.0.1/a.jpg" };

            // Adding the same pass twice leaves one row; Add also gives h a GUID DataID, which the
            // row stores.
            dal.Add(h);
            dal.Add(h);
            h.ImgName = "b.jpg";
            Assert.True(dal.UpdateImage(h));
            // WebSerId stays null for a pass added without one.
            Assert.Equal(new object[] { 1001, "b.jpg", h.DataID, DBNull.Value }, Database.Query("select ID,ImgName,DataID,WebSerId from tb_iocar_history").Rows[0].ItemArray);
            Assert.True(Guid.TryParse(h.DataID, out _));
            // Update finds the existing row and returns true whether or not any field differs.
            Assert.True(dal.Update(h));
            h.nodeflag = "out";
            Assert.True(dal.Update(h));
            Assert.Equal("out", Database.Query("select nodeflag from tb_iocar_history").Rows[0][0]);

            Model.tb_iocar_history w = new Model.tb_iocar_history { ID = 1001, nodeName = "East gate", CarPlate = "A12345", ioTime = h.ioTime, ImgName = "c.jpg", DataID = "d2", WebSerId = "W1" };
            // A row with the same ID and time but another DataID and a WebSerId still counts as
            // new. The repeat Add is ignored, and the preset DataID d2 is kept.
            dal.Add(w, "[HRServer].dbo.");
            dal.Add(w, "[HRServer].dbo.");
            w.ImgUrl = "http://127.0.0.1/d.jpg";
            Assert.True(dal.UpdateImage(w, "[HRServer].dbo."));
            // A pass with no matching row makes UpdateImage return false.
            Assert.False(dal.UpdateImage(new Model.tb_iocar_history { ID = 1, WebSerId = "W2" }, ""));
            // SQL Server sorts null lowest, so ordering by WebSerId puts h's row first and w's row
            // at index 1.
            DataTable rows = Database.Query("select DataID,ImgUrl from tb_iocar_history where ID=1001 order by WebSerId");
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal(new object[] { "d2", "http://127.0.0.1/d.jpg" }, rows.Rows[1].ItemArray);
        }

        [Fact]
        public void StoresAlarmOncePerDataId()
        {
            BRINEZA.AIAlarm dal = new BRINEZA.AIAlarm();
            Model.BRINEZA.AIAlarm m = new Model.BRINEZA.AIAlarm { DataID = "x1", MachineID = 5, DeptID = 12, CheckTime = new DateTime(2024, 5, 1, 8, 0, 0), AlarmType = "helmet", AlarmPicture1 = "p1.jpg", AlarmPicture2 = "" };

            // Add returns the new row's ID, or 0 when the DataID is already stored; the prefixed
            // and unprefixed calls reach the same table.
            int first = dal.Add(m, "[HRServer].dbo.");
            int again = dal.Add(m, "");
            m.DataID = "x2";
            int second = dal.Add(m, "");

            // Worked: x1 gets ID 1, the repeat of x1 returns 0 and adds no row, and x2 gets ID 2.
            Assert.Equal(new[] { 1, 0, 2 }, new[] { first, again, second });
            // select * yields ID followed by the model's fields in column order.
            Assert.Equal(new object[] { 1, "x1", 5, 12, m.CheckTime, "helmet", "p1.jpg", "" }, Database.Query("select * from AIAlarm where ID=1").Rows[0].ItemArray);
        }
    }
}
