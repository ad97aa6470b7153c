// Stand-in for Microsoft SQL Server, for the tests and the example only; it is not SQL Server.
// T-SQL functions SQLite lacks, registered with Mono.Data.Sqlite: DATEDIFF, DATEADD,
// CONVERT with a date style, CHARINDEX, RIGHT and NEWID.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Functions
    {
        public static void Register()
        {
            foreach (var t in new[] { typeof(DateDiff), typeof(DateAdd), typeof(ConvertStyle), typeof(CharIndex2), typeof(CharIndex3), typeof(Right), typeof(NewId) })
                SqliteFunction.RegisterFunction(t);
            SqliteFunction.RegisterFunction(typeof(DateText));
        }

        static readonly string[] Formats = { "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
            "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff", "yyyy/MM/dd HH:mm:ss", "yyyy/M/d H:mm:ss", "yyyy/M/d", "yyyyMMdd", "HH:mm:ss", "HH:mm" };

        /// <summary>A stored or literal datetime ('' is 1900-01-01, as SQL Server reads it); null when it is not a date.</summary>
        public static DateTime? ParseDate(object v)
        {
            if (v is DateTime d) return d;
            if (!(v is string s)) return null;
            s = s.Trim();
            if (s == "") return new DateTime(1900, 1, 1);
            if (DateTime.TryParseExact(s, Formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return s.Length <= 8 && s.Contains(":") ? new DateTime(1900, 1, 1) + d.TimeOfDay : d;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            return null;
        }

        static DateTime Date(object v) => ParseDate(v) ?? throw new FormatException("Conversion failed when converting date and/or time from character string.");

        static string Unit(object u)
        {
            switch (u.ToString().ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "month": case "mm": case "m": return "month";
                case "day": case "dd": case "d": case "dayofyear": case "dy": return "day";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                case "millisecond": case "ms": return "ms";
                case "week": case "wk": case "ww": return "week";
                // Quarter, weekday, microsecond and nanosecond parts throw here, though SQL Server
                // accepts them in DATEDIFF and DATEADD.
                default: throw new ArgumentException("Unsupported date part " + u);
            }
        }

        [SqliteFunction(Name = "tsql_datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
        class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a[1] is DBNull || a[2] is DBNull) return null;
                DateTime x = Date(a[1]), y = Date(a[2]);
                // SQL Server counts the unit boundaries crossed between the two values.
                switch (Unit(a[0]))
                {
                    case "year": return (long)(y.Year - x.Year);
                    case "month": return (long)(y.Year * 12 + y.Month - x.Year * 12 - x.Month);
                    case "day": return (long)(y.Date - x.Date).TotalDays;
                    case "week": return (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).TotalDays / 7);
                    case "hour": return y.Ticks / TimeSpan.TicksPerHour - x.Ticks / TimeSpan.TicksPerHour;
                    case "minute": return y.Ticks / TimeSpan.TicksPerMinute - x.Ticks / TimeSpan.TicksPerMinute;
                    case "second": return y.Ticks / TimeSpan.TicksPerSecond - x.Ticks / TimeSpan.TicksPerSecond;
                    // Results are 64-bit integers, so a span too large for int gives a number here
                    // where SQL Server's DATEDIFF raises an overflow error.
                    default: return y.Ticks / TimeSpan.TicksPerMillisecond - x.Ticks / TimeSpan.TicksPerMillisecond;
                }
            }
        }

        [SqliteFunction(Name = "tsql_dateadd", Arguments = 3, FuncType = FunctionType.Scalar)]
        class DateAdd : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a[1] is DBNull || a[2] is DBNull) return null;
                DateTime d = Date(a[2]); double n = Convert.ToDouble(a[1], CultureInfo.InvariantCulture);
                switch (Unit(a[0]))
                {
                    case "year": d = d.AddYears((int)n); break;
                    case "month": d = d.AddMonths((int)n); break;
                    case "day": d = d.AddDays((int)n); break;
                    case "week": d = d.AddDays(7 * (int)n); break;
                    case "hour": d = d.AddHours((int)n); break;
                    case "minute": d = d.AddMinutes((int)n); break;
                    case "second": d = d.AddSeconds((int)n); break;
                    default: d = d.AddMilliseconds((int)n); break;
                }
                // The sum comes back as text in the stored form, whereas SQL Server's DATEADD
                // returns a value of the date argument's type.
                return d.ToString(Engine.DateFormat, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>tsql_convert(value, style, length): CONVERT(varchar(length), value, style).</summary>
        [SqliteFunction(Name = "tsql_convert", Arguments = 3, FuncType = FunctionType.Scalar)]
        class ConvertStyle : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a[0] is DBNull) return null;
                string s;
                var d = ParseDate(a[0]);
                if (d == null) s = Convert.ToString(a[0], CultureInfo.InvariantCulture);
                else
                {
                    string f;
                    switch (Convert.ToInt32(a[1]))
                    {
                        case 23: f = "yyyy-MM-dd"; break;
                        case 20: case 120: f = "yyyy-MM-dd HH:mm:ss"; break;
                        case 21: case 121: f = "yyyy-MM-dd HH:mm:ss.fff"; break;
                        case 108: case 8: f = "HH:mm:ss"; break;
                        case 112: f = "yyyyMMdd"; break;
                        case 111: f = "yyyy/MM/dd"; break;
                        case 102: f = "yyyy.MM.dd"; break;
                        case 114: f = "HH:mm:ss:fff"; break;
                        // SQL Server accepts many more styles, such as 101 or 103; here they
                        // throw.
                        default: throw new ArgumentException("CONVERT style " + a[1] + " is not supported by this stand-in.");
                    }
                    s = d.Value.ToString(f, CultureInfo.InvariantCulture);
                }
                int n = Convert.ToInt32(a[2]);
                return s.Length > n ? s.Substring(0, n) : s;
            }
        }

        static object IndexOf(object find, object where, object start)
        {
            if (find is DBNull || where is DBNull) return null;
            int from = Math.Max(1, Convert.ToInt32(start)) - 1;
            string w = Convert.ToString(where, CultureInfo.InvariantCulture);
            if (from >= w.Length) return 0L;
            // An empty search string yields the start position here, while SQL Server's CHARINDEX
            // returns 0 for it.
            return (long)(w.IndexOf(Convert.ToString(find, CultureInfo.InvariantCulture), from, StringComparison.OrdinalIgnoreCase) + 1);
        }

        [SqliteFunction(Name = "tsql_charindex", Arguments = 2, FuncType = FunctionType.Scalar)]
        class CharIndex2 : SqliteFunction { public override object Invoke(object[] a) => IndexOf(a[0], a[1], 1); }

        [SqliteFunction(Name = "tsql_charindex", Arguments = 3, FuncType = FunctionType.Scalar)]
        class CharIndex3 : SqliteFunction { public override object Invoke(object[] a) => IndexOf(a[0], a[1], a[2]); }

        [SqliteFunction(Name = "tsql_right", Arguments = 2, FuncType = FunctionType.Scalar)]
        class Right : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a[0] is DBNull || a[1] is DBNull) return null;
                // A negative length gives an empty string here, whereas SQL Server's RIGHT raises
                // an invalid length error.
                string s = Convert.ToString(a[0], CultureInfo.InvariantCulture); int n = Math.Max(0, Convert.ToInt32(a[1]));
                return n >= s.Length ? s : s.Substring(s.Length - n);
            }
        }

        /// <summary>tsql_datetime(text): other date text as SQL Server reads it into a datetime column (e.g. '05/01/2024 08:00:00', month first), in the stored form.</summary>
        [SqliteFunction(Name = "tsql_datetime", Arguments = 1, FuncType = FunctionType.Scalar)]
        class DateText : SqliteFunction
        {
            /// <summary>
            /// Text that is not a date passes through unchanged instead of failing conversion as in
            /// SQL Server.
            /// </summary>
            public override object Invoke(object[] a) => ParseDate(a[0]) is DateTime d ? d.ToString(Engine.DateFormat, CultureInfo.InvariantCulture) : a[0];
        }

        [SqliteFunction(Name = "tsql_newid", Arguments = 0, FuncType = FunctionType.Scalar)]
        class NewId : SqliteFunction { public override object Invoke(object[] a) => Guid.NewGuid().ToString().ToUpperInvariant(); }
    }
}
