// Stand-in for Microsoft SQL Server, for the tests and the example only; it is not SQL Server.
// TDS 7.4 data types ([MS-TDS] 2.2.5): the column types sent back, how their values are
// written, and how the typed RPC parameters of SqlClient are read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Turns declared column types into a small set of kinds and converts stored values to them.
    /// Column metadata and row values are then written as TDS bytes through TdsWriter, and
    /// TdsReader reads login fields, batch text and typed RPC parameters back into stored form.
    /// </summary>
    enum K { Int, BigInt, SmallInt, TinyInt, Bit, Decimal, Float, Real, DateTime, NVarChar, VarBinary, Guid }

    /// <summary>A SQL Server column type as the stand-in sends it.</summary>
    class SqlType
    {
        public K Kind; public byte Prec = 18, Scale; public bool Max;
        public SqlType(K kind, byte prec = 18, byte scale = 0) { Kind = kind; Prec = prec; Scale = scale; }

        public int StorageGuess => Kind <= K.Bit ? 0 : Kind <= K.Real ? 1 : Kind == K.VarBinary ? 3 : 2;

        /// <summary>The type a declared column type stands for; null when there is none (an expression).</summary>
        public static SqlType FromDecl(string decl)
        {
            if (string.IsNullOrWhiteSpace(decl)) return null;
            string d = decl.Trim().ToLowerInvariant();
            int paren = d.IndexOf('(');
            string b = (paren < 0 ? d : d.Substring(0, paren)).Split(' ')[0];
            var args = paren < 0 ? new string[0] : d.Substring(paren + 1).TrimEnd(')', ' ').Split(',');
            byte Arg(int i, byte def) => args.Length > i && byte.TryParse(args[i].Trim(), out var v) ? v : def;
            switch (b)
            {
                case "int": case "integer": return new SqlType(K.Int);
                case "bigint": return new SqlType(K.BigInt);
                case "smallint": return new SqlType(K.SmallInt);
                case "tinyint": return new SqlType(K.TinyInt);
                case "bit": return new SqlType(K.Bit);
                case "decimal": case "numeric": return new SqlType(K.Decimal, Arg(0, 18), Arg(1, 0));
                // money and smallmoney go out as decimal(19,4) and decimal(10,4) here, while SQL
                // Server sends them as its own money types.
                case "money": return new SqlType(K.Decimal, 19, 4);
                case "smallmoney": return new SqlType(K.Decimal, 10, 4);
                // Any float(n) argument is ignored, so float(24) stays an 8-byte float here,
                // whereas SQL Server stores float with n from 1 to 24 as real.
                case "float": case "double": return new SqlType(K.Float);
                case "real": return new SqlType(K.Real);
                // date, smalldatetime and datetime2 all become datetime here, while SQL Server
                // returns each as its own type with its own range and precision.
                case "datetime": case "smalldatetime": case "date": case "datetime2": return new SqlType(K.DateTime);
                case "uniqueidentifier": return new SqlType(K.Guid);
                // binary and image are sent as varbinary here, while SQL Server sends them as
                // binary and image.
                case "varbinary": case "binary": case "image": case "blob": return new SqlType(K.VarBinary) { Max = b == "image" || paren < 0 };
            }
            if (TSql.IsCharType(b)) return new SqlType(K.NVarChar) { Max = b.Contains("text") || b == "xml" || paren < 0 };
            return null;
        }

        /// <summary>The type of an expression column, from its values.</summary>
        public static SqlType Infer(List<object[]> rows, int i)
        {
            bool str = false, dbl = false, lng = false, blob = false, big = false, date = true;
            foreach (var r in rows)
            {
                var v = r[i];
                // text in the stored datetime form (MAX(datetime column) and the like) reads as datetime
                if (v is string s) { str = true; date &= s.Length == 23 && DateTime.TryParseExact(s, Engine.DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _); } else if (v is double) dbl = true; else if (v is byte[]) blob = true;
                else if (v is long l) { lng = true; big |= l > int.MaxValue || l < int.MinValue; }
            }
            return blob ? new SqlType(K.VarBinary) : str && date && !lng && !dbl ? new SqlType(K.DateTime) : str ? new SqlType(K.NVarChar) : dbl ? new SqlType(K.Float)
                : lng ? new SqlType(big ? K.BigInt : K.Int) : new SqlType(K.NVarChar);
        }

        /// <summary>Converts a stored value (long, double, string, byte[]) to the .NET value of this type.</summary>
        public object Coerce(object v)
        {
            if (v == null || v is DBNull) return null;
            var inv = CultureInfo.InvariantCulture;
            switch (Kind)
            {
                case K.Int: case K.BigInt: case K.SmallInt: case K.TinyInt:
                    // A string with a fraction, such as "1.5", is truncated to 1 here, while SQL
                    // Server fails the conversion of such a string to an integer type.
                    long l = v is string s ? (s.Trim() == "" ? 0L : decimal.ToInt64(decimal.Truncate(decimal.Parse(s.Trim(), NumberStyles.Float, inv))))
                        : v is double d ? (long)d : Convert.ToInt64(v, inv);
                    long max = Kind == K.Int ? int.MaxValue : Kind == K.SmallInt ? short.MaxValue : Kind == K.TinyInt ? 255 : long.MaxValue;
                    long min = Kind == K.Int ? int.MinValue : Kind == K.SmallInt ? short.MinValue : Kind == K.TinyInt ? 0 : long.MinValue;
                    if (l > max || l < min) throw new TSqlError(8115, $"Arithmetic overflow error converting expression to data type {Kind.ToString().ToLowerInvariant()}.");
                    return l;
                case K.Bit:
                    if (v is string b) return b.Trim() == "1" || b.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                    return Convert.ToDouble(v, inv) != 0;
                case K.Decimal:
                    decimal m = v is string ds ? decimal.Parse(ds.Trim(), NumberStyles.Float, inv) : Convert.ToDecimal(v, inv);
                    return Math.Round(m, Scale, MidpointRounding.AwayFromZero);
                case K.Float: case K.Real: return v is string fs ? double.Parse(fs, inv) : Convert.ToDouble(v, inv);
                case K.DateTime:
                    return Functions.ParseDate(v) ?? throw new TSqlError(241, "Conversion failed when converting date and/or time from character string.");
                case K.NVarChar: return v is byte[] bytes ? Encoding.UTF8.GetString(bytes) : v is double dv ? dv.ToString("R", inv) : Convert.ToString(v, inv);
                case K.VarBinary: return v is byte[] ? v : Encoding.UTF8.GetBytes(Convert.ToString(v, inv));
                default: return v is byte[] g ? new Guid(g) : Guid.Parse(v.ToString());
            }
        }

        /// <summary>Switches text and binary columns to the (max) form when a value is too long for the short form.</summary>
        public void FitTo(List<object[]> rows, int i)
        {
            if (Kind == K.NVarChar) Max |= rows.Any(r => r[i] is string s && s.Length > 4000);
            if (Kind == K.VarBinary) Max |= rows.Any(r => r[i] is byte[] b && b.Length > 8000);
        }

        // ---------- on the wire ----------
        public static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 }; // Chinese_PRC_CI_AS (LCID 0x0804, code page 936)

        public void WriteInfo(TdsWriter w)
        {
            switch (Kind)
            {
                case K.Int: w.B(0x26); w.B(4); break;
                case K.BigInt: w.B(0x26); w.B(8); break;
                case K.SmallInt: w.B(0x26); w.B(2); break;
                case K.TinyInt: w.B(0x26); w.B(1); break;
                case K.Bit: w.B(0x68); w.B(1); break;
                // decimal always announces and writes 17 bytes here, while SQL Server uses 5, 9,
                // 13 or 17 bytes depending on the precision.
                case K.Decimal: w.B(0x6A); w.B(17); w.B(Prec); w.B(Scale); break;
                case K.Float: w.B(0x6D); w.B(8); break;
                case K.Real: w.B(0x6D); w.B(4); break;
                case K.DateTime: w.B(0x6F); w.B(8); break;
                // The short form always announces 8000 bytes whatever length was declared, and
                // every character kind goes out as nvarchar, while SQL Server sends the declared
                // length and keeps varchar, char and text as their own types.
                case K.NVarChar: w.B(0xE7); w.U16(Max ? 0xFFFF : 8000); w.Bytes(Collation); break;
                case K.VarBinary: w.B(0xA5); w.U16(Max ? 0xFFFF : 8000); break;
                case K.Guid: w.B(0x24); w.B(16); break;
            }
        }

        /// <summary>Writes a value already converted by Coerce.</summary>
        public void WriteValue(TdsWriter w, object v)
        {
            if (Kind == K.NVarChar || Kind == K.VarBinary)
            {
                byte[] data = v == null ? null : v is string s ? Encoding.Unicode.GetBytes(s) : (byte[])v;
                if (!Max) { if (data == null) w.U16(0xFFFF); else { w.U16(data.Length); w.Bytes(data); } return; }
                if (data == null) { w.I64(-1); return; }
                w.I64(data.Length); if (data.Length > 0) { w.I32(data.Length); w.Bytes(data); } w.I32(0);
                return;
            }
            if (v == null) { w.B(0); return; }
            switch (Kind)
            {
                case K.Int: w.B(4); w.I32(checked((int)(long)v)); break;
                case K.BigInt: w.B(8); w.I64((long)v); break;
                case K.SmallInt: w.B(2); w.U16(checked((short)(long)v) & 0xFFFF); break;
                case K.TinyInt: w.B(1); w.B(checked((byte)(long)v)); break;
                case K.Bit: w.B(1); w.B((bool)v ? (byte)1 : (byte)0); break;
                case K.Float: w.B(8); w.Bytes(BitConverter.GetBytes((double)v)); break;
                case K.Real: w.B(4); w.Bytes(BitConverter.GetBytes((float)(double)v)); break;
                case K.Guid: w.B(16); w.Bytes(((Guid)v).ToByteArray()); break;
                case K.DateTime:
                    var dt = (DateTime)v; var day = new DateTime(1900, 1, 1);
                    long ticks = (long)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3);
                    int days = (int)(dt.Date - day).TotalDays;
                    if (ticks >= 25920000) { ticks = 0; days++; }
                    w.B(8); w.I32(days); w.I32((int)ticks); break;
                case K.Decimal:
                    decimal m = (decimal)v;
                    for (int i = 0; i < Scale; i++) m *= 10;
                    int[] bits = decimal.GetBits(decimal.Truncate(m));
                    w.B(17); w.B(m >= 0 ? (byte)1 : (byte)0); w.I32(bits[0]); w.I32(bits[1]); w.I32(bits[2]); w.I32(0); break;
            }
        }
    }

    /// <summary>Builds a TDS token stream.</summary>
    class TdsWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        public void B(byte b) => ms.WriteByte(b);
        public void U16(int v) { ms.WriteByte((byte)v); ms.WriteByte((byte)(v >> 8)); }
        public void I32(int v) { U16(v & 0xFFFF); U16((v >> 16) & 0xFFFF); }
        public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
        public void Bytes(byte[] b) => ms.Write(b, 0, b.Length);
        public void BVar(string s) { B((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public byte[] ToArray() => ms.ToArray();
        public int Length => (int)ms.Length;
    }

    /// <summary>Reads a client message: LOGIN7 fields, SQL batch text and RPC parameters.</summary>
    class TdsReader
    {
        readonly byte[] b; public int P;
        public TdsReader(byte[] data, int pos = 0) { b = data; P = pos; }
        public bool More => P < b.Length;
        public byte B() => b[P++];
        public int U16() { int v = b[P] | b[P + 1] << 8; P += 2; return v; }
        public int I32() { int v = BitConverter.ToInt32(b, P); P += 4; return v; }
        public long I64() { long v = BitConverter.ToInt64(b, P); P += 8; return v; }
        public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(b, P, r, 0, n); P += n; return r; }
        public string Ucs2(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
        public string Ucs2At(int offset, int chars) => Encoding.Unicode.GetString(b, offset, chars * 2);
        public void SkipAllHeaders() { if (b.Length >= 4 && BitConverter.ToInt32(b, 0) <= b.Length) P = BitConverter.ToInt32(b, 0); }

        /// <summary>One RPC parameter value: its T-SQL type name and the value as SQLite stores it.</summary>
        public Var Param()
        {
            byte id = B(); int len = 0, maxLen = 0; byte prec = 0, scale = 0; Encoding enc = Encoding.Unicode;
            switch (id)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: len = B(); break;
                case 0x6A: case 0x6C: len = B(); prec = B(); scale = B(); break;
                case 0x28: break;
                case 0x29: case 0x2A: case 0x2B: scale = B(); break;
                case 0xE7: case 0xEF: maxLen = U16(); Bytes(5); break;
                case 0xA7: case 0xAF: maxLen = U16(); enc = CodePage(Bytes(5)); break;
                case 0xA5: case 0xAD: maxLen = U16(); break;
                case 0x22: maxLen = I32(); break;
                case 0x63: maxLen = I32(); Bytes(5); break;
                case 0x23: maxLen = I32(); enc = CodePage(Bytes(5)); break;
                default: throw new TSqlError(8009, $"Parameter type 0x{id:X2} is not supported by this stand-in.");
            }
            // date, time, datetime2 and datetimeoffset parameters all get the type name datetime
            // here, while SQL Server keeps each as its own type.
            string type = id == 0x26 ? (len == 1 ? "tinyint" : len == 2 ? "smallint" : len == 8 ? "bigint" : "int")
                : id == 0x68 ? "bit" : id == 0x6D ? (len == 4 ? "real" : "float") : id == 0x6A || id == 0x6C ? $"decimal({prec},{scale})"
                : id == 0x6E ? "money" : id == 0x24 ? "uniqueidentifier" : id == 0xE7 || id == 0xEF || id == 0x63 ? "nvarchar"
                : id == 0xA7 || id == 0xAF || id == 0x23 ? "varchar" : id == 0xA5 || id == 0xAD || id == 0x22 ? "varbinary" : "datetime";
            byte[] data;
            if (id == 0x22 || id == 0x23 || id == 0x63) { int n = I32(); data = n < 0 ? null : Bytes(n); }
            else if (maxLen == 0xFFFF) data = Plp();
            else if (maxLen > 0) { int n = U16(); data = n == 0xFFFF ? null : Bytes(n); }
            else { int n = B(); data = n == 0 ? null : Bytes(n); }
            if (data == null) return new Var(type, null);
            var r = new TdsReader(data);
            object v;
            switch (id)
            {
                case 0x26: v = data.Length == 1 ? data[0] : data.Length == 2 ? BitConverter.ToInt16(data, 0) : data.Length == 4 ? BitConverter.ToInt32(data, 0) : BitConverter.ToInt64(data, 0); v = Convert.ToInt64(v); break;
                case 0x68: v = data[0] != 0 ? 1L : 0L; break;
                case 0x6D: v = data.Length == 4 ? BitConverter.ToSingle(data, 0) : BitConverter.ToDouble(data, 0); break;
                case 0x6E: v = (double)(data.Length == 4 ? r.I32() / 10000m : ((long)r.I32() << 32 | (uint)r.I32()) / 10000m); break;
                case 0x6A: case 0x6C:
                    var mag = new int[3]; for (int i = 0; i < 3 && 1 + i * 4 < data.Length; i++) mag[i] = BitConverter.ToInt32(data, 1 + i * 4);
                    v = (double)new decimal(mag[0], mag[1], mag[2], data[0] == 0, scale); break;
                case 0x6F: v = new DateTime(1900, 1, 1).AddDays(r.I32()).AddMilliseconds(Math.Round((uint)r.I32() / 0.3)); break;
                case 0x28: v = Day(data, 0); break;
                // The two offset bytes that end a datetimeoffset value are never read, so the
                // value stays in UTC and its offset is lost, while SQL Server keeps the offset.
                case 0x29: case 0x2A: case 0x2B:
                    int tl = scale <= 2 ? 3 : scale <= 4 ? 4 : 5; long units = 0;
                    for (int i = tl - 1; i >= 0; i--) units = units << 8 | data[i];
                    var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
                    v = id == 0x29 ? new DateTime(1900, 1, 1) + time : Day(data, tl) + time; break;
                case 0x24: v = new Guid(data).ToString().ToUpperInvariant(); break;
                case 0xA5: case 0xAD: case 0x22: v = data; break;
                default: v = enc.GetString(data); break;
            }
            if (v is DateTime dt) v = dt.ToString(Engine.DateFormat, CultureInfo.InvariantCulture);
            if (v is float f) v = (double)f;
            return new Var(type, v);
        }

        static DateTime Day(byte[] d, int at) => new DateTime(1, 1, 1).AddDays(d[at] | d[at + 1] << 8 | d[at + 2] << 16);

        byte[] Plp()
        {
            long total = I64();
            if (total == -1) return null;
            var ms = new MemoryStream();
            for (int n = I32(); n > 0; n = I32()) ms.Write(Bytes(n), 0, n);
            return ms.ToArray();
        }

        static Encoding CodePage(byte[] collation)
        {
            int lcid = (collation[0] | collation[1] << 8 | collation[2] << 16) & 0xFFFFF;
            try { return Encoding.GetEncoding(CultureInfo.GetCultureInfo(lcid).TextInfo.ANSICodePage); }
            catch (Exception) { return Encoding.GetEncoding(1252); }
        }
    }
}
