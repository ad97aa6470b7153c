/*
 * Checks the record window that DtSelectTop, in both GetRequest and torvoZa.GetRequest, writes for
 * a queued records command. Commands builds a two-row queue: the first row (comid 7) carries the
 * command under test and the second carries 100. Each test expects only the first row back, cut
 * down to comid, comtype, start and endtime. The expected window is rebuilt from today's date with
 * Month and Tomorrow.
 */
using System;
using System.Data;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// The record windows that the two DtSelectTop forms write for the records commands.
    /// </summary>
    public class DtSelectTopTests
    {
        /// <summary>
        /// CommandNum and comtype both hold the command number, and start and endtime start empty,
        /// so any window value in the result was written by DtSelectTop.
        /// </summary>
        private static DataTable Commands(int commandNum, string sn, string edition)
        {
            DataTable dt = new DataTable();
            foreach (string c in new[] { "comid", "comtype", "CommandNum", "machine_sn", "edition", "start", "endtime", "name" })
                dt.Columns.Add(c);
            dt.Rows.Add("7", commandNum.ToString(), commandNum.ToString(), sn, edition, "", "", "x");
            dt.Rows.Add("8", "100", "100", sn, edition, "", "", "y");
            return dt;
        }

        /// <summary>
        /// The format pins the day: Month(2, "yyyy-MM-01") on any day of month 5 gives month 3, day
        /// 01, whatever today's day of the month is.
        /// </summary>
        private static string Month(int back, string format) { return DateTime.Today.AddMonths(-back).ToString(format); }
        private static string Tomorrow(string format) { return DateTime.Today.AddDays(1).ToString(format); }

        [Theory]
        [InlineData(101, "SN01", "")]
        [InlineData(102, "SN01", "")]
        [InlineData(203, "SN01", "")]
        [InlineData(234, "SN01", "")]
        [InlineData(101, "YF01", "V6.7")]
        [InlineData(203, "YF01", "V6.7")]
        public void AttendanceTerminalWindows(int cmd, string sn, string edition)
        {
            DataTable dt = GetRequest.DtSelectTop(5, cmd, Commands(cmd, sn, edition));

            Assert.Single(dt.Rows);
            Assert.Equal(new[] { "comid", "comtype", "start", "endtime" }, ColumnNames(dt));
            DataRow row = dt.Rows[0];
            Assert.Equal("7", row["comid"]);
            // This form reports comtype 102 for every command number in the data, while the
            // torvoZa form keeps the command's own number.
            Assert.Equal("102", row["comtype"]);
            bool yf67 = edition.Contains("67");
            string expectedStart = cmd == 101 ? Month(6, yf67 ? "yyyy-MM-01 00:01:01" : "yyyy-MM-01")
                : cmd == 102 ? Month(2, "yyyy-MM-01")
                : cmd == 203 ? DateTime.Today.AddDays(-2).ToString(yf67 ? "yyyy-MM-dd 00:01:01" : "yyyy-MM-dd")
                : "2000-01-01";
            // Command 234 gets a fixed window on both ends; every other case ends on tomorrow's
            // date.
            string expectedEnd = cmd == 234 ? "2000-01-10" : Tomorrow(yf67 ? "yyyy-MM-dd 23:59:59" : "yyyy-MM-dd");
            Assert.Equal(expectedStart, row["start"]);
            Assert.Equal(expectedEnd, row["endtime"]);
        }

        [Theory]
        [InlineData(101, "101")]
        [InlineData(102, "102")]
        [InlineData(203, "203")]
        public void TaskTerminalWindows(int cmd, string comtype)
        {
            DataTable dt = torvoZa.GetRequest.DtSelectTop(5, cmd, Commands(cmd, "SN01", ""));

            Assert.Single(dt.Rows);
            Assert.Equal(new[] { "comid", "comtype", "start", "endtime" }, ColumnNames(dt));
            DataRow row = dt.Rows[0];
            Assert.Equal(comtype, row["comtype"]);
            // Here the start always carries 00:01:01 and the end 23:59:59, with no edition value
            // to switch them off.
            string expectedStart = cmd == 101 ? Month(6, "yyyy-MM-01 00:01:01")
                : cmd == 102 ? Month(2, "yyyy-MM-01 00:01:01")
                : DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd 00:01:01");
            Assert.Equal(expectedStart, row["start"]);
            Assert.Equal(Tomorrow("yyyy-MM-dd 23:59:59"), row["endtime"]);
        }

        private static string[] ColumnNames(DataTable dt)
        {
            string[] names = new string[dt.Columns.Count];
            for (int i = 0; i < names.Length; i++) names[i] = dt.Columns[i].ColumnName;
            return names;
        }
    }
}
