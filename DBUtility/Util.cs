/*
 * Holds shared helpers: configuration settings read on demand, string hashing and random codes,
 * file-to-Base64, DataTable to JSON, Unix timestamps, a reflection mapper from DataTable rows to
 * objects, and a daily text log. Every member is static, and none depends on another except the
 * settings, which all go through one reader that turns a missing key into an empty string. The
 * mapper, the JSON helper and the timestamp methods work on data another layer passes in.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace DBUtility
{
    /// <summary>
    /// Settings (appSettings keys of the same names) and small helpers shared by the DAL.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// A missing key gives "" rather than null, so callers can compare or concatenate without
        /// null checks.
        /// </summary>
        private static string Setting(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }

        public static string SiteAndAttendance { get { return Setting("SiteAndAttendance"); } }
        public static string BSUrl { get { return Setting("BSUrl"); } }
        public static string BSPath { get { return Setting("BSPath"); } }
        public static string DownloadUrl { get { return Setting("DownloadUrl"); } }
        public static string DownloadFaceFeeUrl { get { return Setting("DownloadFaceFeeUrl"); } }
        public static string MitenixUrl { get { return Setting("MitenixUrl"); } }
        public static string MitenixUrlAI { get { return Setting("MitenixUrlAI"); } }
        /// <summary>
        /// The boolean settings are true only when the value is exactly "1". "true", " 1" or a
        /// missing key all give false.
        /// </summary>
        public static bool FaceCyMustPhoto { get { return Setting("FaceCyMustPhoto") == "1"; } }
        public static bool WriteDebugLog { get { return Setting("WriteDebugLog") == "1"; } }
        public static string AdminMendPassword { get { return Setting("AdminMendPassword"); } }

        /// <summary>
        /// Whether the serial belongs to a YuFan-made terminal (their serials start with "YF").
        /// </summary>
        public static bool IsYuFan(string sn)
        {
            // Null gives false, and the prefix test ignores case, so "yf123" matches too.
            return sn != null && sn.StartsWith("YF", StringComparison.OrdinalIgnoreCase);
        }

        public static string GetMD5LowerCode(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                // The string is hashed as UTF-8 and each of the 16 bytes becomes two lowercase hex
                // digits, giving 32 characters. A null argument throws from GetBytes.
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        public static string GetBase64FromImage(string imagefile)
        {
            // A missing file gives an empty string, not an exception. The whole file is read into
            // memory before encoding.
            if (!File.Exists(imagefile)) return "";
            return Convert.ToBase64String(File.ReadAllBytes(imagefile));
        }

        public static string getJsonStr(DataTable dt)
        {
            // Json.NET writes a DataTable as a JSON array with one object per row, keyed by column
            // name.
            return JsonConvert.SerializeObject(dt);
        }

        /// <summary>
        /// Unix time of dt: seconds when bflag is true, milliseconds when false.
        /// </summary>
        public static string GetTimeStamp(DateTime dt, bool bflag)
        {
            // ToUniversalTime treats Unspecified and Local values as local time, so the same
            // wall-clock value gives different stamps on servers in different time zones.
            TimeSpan ts = dt.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Convert.ToInt64 rounds to the nearest whole number, unlike the truncating cast in
            // DateTimeToTimeStamp. For 10.6 seconds past the epoch, this gives "11", or "10600" in
            // milliseconds, while the other method gives 10.
            return bflag ? Convert.ToInt64(ts.TotalSeconds).ToString() : Convert.ToInt64(ts.TotalMilliseconds).ToString();
        }

        /// <summary>
        /// One Random is shared by all callers, because new instances created close together can
        /// repeat a sequence. Random is not thread-safe, hence the lock below.
        /// </summary>
        private static readonly Random random = new Random();

        public static string GenerateRandomNumber(int Length)
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            StringBuilder sb = new StringBuilder(Length);
            lock (random)
            {
                // Each character is drawn from the 62 letters and digits. A Length of 0 gives "",
                // and a negative Length has already thrown in the StringBuilder constructor.
                for (int i = 0; i < Length; i++) sb.Append(chars[random.Next(chars.Length)]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fills one T per row, matching columns to properties by name, ignoring case.
        /// </summary>
        public class ModelConvertHelper<T> where T : new()
        {
            public static List<T> ConvertToModel(DataTable dt)
            {
                List<T> ts = new List<T>();
                foreach (DataRow dr in dt.Rows)
                {
                    T t = new T();
                    foreach (DataColumn col in dt.Columns)
                    {
                        // The property lookup runs for every column of every row. A column "empid"
                        // fills a property EmpID because case is ignored.
                        PropertyInfo pi = typeof(T).GetProperty(col.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        object value = dr[col];
                        // Columns without a matching writable property are skipped, as are NULL
                        // values, which leave the property at its default.
                        if (pi == null || !pi.CanWrite || value == DBNull.Value) continue;
                        // Nullable properties are converted to their underlying type. A column
                        // holding 5 fills an int? property with 5, and a value that cannot convert
                        // throws from ChangeType.
                        Type type = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
                        pi.SetValue(t, Convert.ChangeType(value, type), null);
                    }
                    ts.Add(t);
                }
                return ts;
            }
        }
    }

    public static class DateTimeUtil
    {
        public static long DateTimeToTimeStamp(DateTime dt)
        {
            // The cast truncates fractional seconds toward zero, so 10.6 seconds past the epoch
            // gives 10.
            return (long)(dt.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }

    public static class LogManage
    {
        public static void WriteLog11(string type, string msg)
        {
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                Directory.CreateDirectory(dir);
                // Appends to Log/<yyyyMMdd>.log under the application base directory, one file per
                // local day, creating the folder when it is missing. Any I/O error is swallowed,
                // so logging never interrupts the caller.
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + type + "] " + msg + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
