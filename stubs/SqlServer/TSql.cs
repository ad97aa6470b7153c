// Stand-in for Microsoft SQL Server, for the tests and the example only; it is not SQL Server.
// T-SQL text handling: a tokenizer, the statement splitter and the rewrites that turn one
// T-SQL statement into SQLite SQL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    enum T { Word, Quoted, Var, Str, Num, Op, Raw }

    class Tok
    {
        public T Type; public string Text; public bool IsText; // IsText: a Raw piece known to yield text
        public Tok(T type, string text, bool isText = false) { Type = type; Text = text; IsText = isText; }
        public bool Is(string word) => (Type == T.Word || Type == T.Op) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsName => Type == T.Word || Type == T.Quoted;
        public bool Named(string name) => IsName && string.Equals(Text, name, StringComparison.OrdinalIgnoreCase);
        public override string ToString() => Type == T.Quoted ? "[" + Text.Replace("]", "]]") + "]"
            : Type == T.Str ? "N'" + Text.Replace("'", "''") + "'" : Text;
        public string Sqlite() => Type == T.Quoted ? "\"" + Text.Replace("\"", "\"\"") + "\""
            : Type == T.Str ? "'" + Text.Replace("'", "''") + "' COLLATE NOCASE" : Text; // text compares case-insensitively, as SQL Server's default collation does
    }

    static class TSql
    {
        // ---------- tokenizer ----------
        public static List<Tok> Tokenize(string s)
        {
            var r = new List<Tok>(); int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; continue; }
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    var sb = new StringBuilder(); i++;
                    while (i < n) { if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } break; } sb.Append(s[i++]); }
                    if (i >= n) throw new TSqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                    i++; r.Add(new Tok(T.Str, sb.ToString())); continue;
                }
                if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"'; var sb = new StringBuilder(); i++;
                    while (i < n) { if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } break; } sb.Append(s[i++]); }
                    i++; r.Add(new Tok(T.Quoted, sb.ToString())); continue;
                }
                // Binary constants such as 0x1F are not read as one literal here but split into a
                // number and a word, unlike in SQL Server.
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int st = i; while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+')) { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                    r.Add(new Tok(T.Num, s.Substring(st, i - st))); continue;
                }
                if (c == '@' || c == '#' || char.IsLetter(c) || c == '_')
                {
                    int st = i; i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    string w = s.Substring(st, i - st);
                    r.Add(new Tok(c == '@' ? T.Var : T.Word, w)); continue;
                }
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" || two == "||") { r.Add(new Tok(T.Op, two)); i += 2; continue; }
                r.Add(new Tok(T.Op, c.ToString())); i++;
            }
            return r;
        }

        public static string Join(IEnumerable<Tok> toks) => string.Join(" ", toks.Select(t => t.ToString()));

        // ---------- statement splitting ----------
        static readonly HashSet<string> StmtStart = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "BEGIN", "DECLARE", "SET", "EXEC", "EXECUTE", "RETURN",
            "CREATE", "ALTER", "DROP", "COMMIT", "ROLLBACK", "PRINT", "WHILE", "TRUNCATE", "USE", "GO" };

        public static bool IsStmtStart(Tok t) => t.Type == T.Word && StmtStart.Contains(t.Text);

        /// <summary>Reads one plain statement from p: up to ';', END/ELSE, GO or the next statement's keyword.</summary>
        public static List<Tok> ReadStatement(List<Tok> t, ref int p)
        {
            int start = p, depth = 0, cases = 0; bool sawSet = false, sawValues = false;
            string head = t[p].Text.ToUpperInvariant();
            for (; p < t.Count; p++)
            {
                var k = t[p];
                if (k.Is("(")) depth++;
                else if (k.Is(")")) depth--;
                if (depth > 0 || p == start) continue;
                // GO ends a statement here, whereas SQL Server itself rejects GO; only client
                // tools treat it as a batch separator.
                if (k.Is(";") || k.Is("GO")) break;
                if (k.Is("CASE")) cases++;
                else if (k.Is("END")) { if (cases == 0) break; cases--; }
                else if (k.Is("ELSE") && cases == 0) break;
                else if (k.Is("VALUES")) sawValues = true;
                else if (k.Is("SELECT"))
                {
                    var prev = t[p - 1];
                    if (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("AS")
                        || (head == "INSERT" && !sawValues)) continue;
                    break;
                }
                else if (k.Is("SET") && head == "UPDATE" && !sawSet) { sawSet = true; continue; }
                else if (IsStmtStart(k)) break;
            }
            return t.GetRange(start, p - start);
        }

        /// <summary>Splits a list at commas outside parentheses.</summary>
        public static List<List<Tok>> SplitCommas(List<Tok> t)
        {
            var r = new List<List<Tok>> { new List<Tok>() }; int depth = 0;
            foreach (var k in t)
            {
                if (k.Is("(")) depth++; else if (k.Is(")")) depth--;
                if (depth == 0 && k.Is(",")) r.Add(new List<Tok>()); else r[r.Count - 1].Add(k);
            }
            return r;
        }

        public static int Close(List<Tok> t, int open)
        {
            for (int d = 0, i = open; i < t.Count; i++) { if (t[i].Is("(")) d++; else if (t[i].Is(")") && --d == 0) return i; }
            throw new TSqlError(102, "Incorrect syntax near '('.");
        }

        // ---------- types ----------
        public static bool IsCharType(string type)
        {
            string b = type.ToLowerInvariant();
            return b.Contains("char") || b.Contains("text") || b == "sysname" || b == "xml";
        }
    }

    /// <summary>Rewrites one T-SQL statement into SQLite SQL for a given database context.</summary>
    class Rewriter
    {
        readonly Engine.Ctx ctx; readonly Engine eng;
        /// <summary>The variables the rewritten statement refers to, to be bound as parameters.</summary>
        public readonly HashSet<string> UsedVars = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public Rewriter(Engine eng, Engine.Ctx ctx) { this.eng = eng; this.ctx = ctx; }

        public const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

        public string Sql(List<Tok> toks) => string.Join(" ", Expr(Structure(Names(toks))).Select(t => t.Sqlite()));

        static Tok Raw(string s, bool text = false) => new Tok(T.Raw, s, text);

        /// <summary>Schema name SQLite knows a database by, attaching it when needed.</summary>
        public string Schema(string db) => eng.SchemaFor(ctx, db);

        // Multi-part names: [Db].dbo.T, Db..T, dbo.T, and the catalogue objects.
        public List<Tok> Names(List<Tok> t)
        {
            var r = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                bool afterDot = i > 0 && t[i - 1].Is(".");
                Tok Next(int k) => i + k < t.Count ? t[i + k] : new Tok(T.Op, "");
                if (!t[i].IsName || afterDot) { r.Add(t[i]); continue; }
                string db = null; Tok obj = t[i]; int used = 1;
                if (Next(1).Is(".") && Next(2).Named("dbo") && Next(3).Is(".") && Next(4).IsName) { db = t[i].Text; obj = Next(4); used = 5; }
                else if (Next(1).Is(".") && Next(2).Is(".") && Next(3).IsName) { db = t[i].Text; obj = Next(3); used = 4; }
                else if (t[i].Named("dbo") && Next(1).Is(".") && Next(2).IsName) { obj = Next(2); used = 3; }
                else if (t[i].Named("sys") && Next(1).Is(".") && Next(2).Named("objects")) { obj = Next(2); used = 3; }
                string name = obj.Text.ToLowerInvariant();
                bool call = Next(used).Is("(");
                bool plainWord = used == 1 && !call;
                if (plainWord && !(name == "syscolumns" || name == "sysobjects")) { r.Add(t[i]); continue; }
                string schema = db == null ? "main" : db.Equals("master", StringComparison.OrdinalIgnoreCase) ? "temp" : Schema(db);
                bool noAlias = !(Next(used).IsName && !IsClauseWord(Next(used)));
                if (name == "split" && call)
                {
                    // computed here, where the database holds the function (db/schema.sql creates it)
                    if (eng.Definition(db ?? ctx.Db, "split") == null) throw new TSqlError(208, "Invalid object name 'dbo.split'.");
                    r.Add(new Tok(T.Word, "TSQL_SPLIT"));
                }
                else if (name == "spt_values" && schema == "temp") { eng.EnsureSptValues(ctx); r.Add(Raw("temp.spt_values")); }
                else if (name == "syscolumns" && !call)
                    r.Add(Raw($"(SELECT m.rowid AS id, p.name AS name, m.name AS tablename FROM {schema}.sqlite_master m, pragma_table_info(m.name, '{schema}') p WHERE m.type IN ('table','view'))" + (noAlias ? " syscolumns" : "")));
                else if ((name == "sysobjects" || (name == "objects" && t[i].Named("sys"))) && !call)
                    r.Add(Raw($"(SELECT rowid AS id, rowid AS object_id, name COLLATE NOCASE AS name, CASE type WHEN 'view' THEN 'V' ELSE 'U' END COLLATE NOCASE AS type, CASE type WHEN 'view' THEN 'V' ELSE 'U' END COLLATE NOCASE AS xtype FROM {schema}.sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite%' AND name NOT LIKE 'tsql%' UNION ALL SELECT -rowid, -rowid, name, 'P', 'P' FROM {schema}.tsql_procedures)" + (noAlias ? " " + name : "")));
                else { if (schema != "main") { r.Add(Raw(schema)); r.Add(new Tok(T.Op, ".")); } r.Add(obj); }
                i += used - 1;
            }
            return r;
        }

        static readonly HashSet<string> Clause = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "WHERE", "INNER", "LEFT", "RIGHT", "JOIN", "ON", "ORDER", "GROUP", "UNION", "SET", "VALUES", "SELECT",
            "FULL", "CROSS", "OUTER", "HAVING", "AS", "WITH", "INSERT", "UPDATE", "DELETE", "IF", "BEGIN", "END", "ELSE", "GO", "EXCEPT", "INTERSECT" };
        static bool IsClauseWord(Tok t) => t.Type == T.Word && Clause.Contains(t.Text);

        // INSERT without INTO, DELETE without FROM, TOP n, 'alias'=expr in select lists.
        public List<Tok> Structure(List<Tok> t)
        {
            t = new List<Tok>(t);
            if (t.Count > 1 && t[0].Is("INSERT") && !t[1].Is("INTO")) t.Insert(1, new Tok(T.Word, "INTO"));
            if (t.Count > 1 && t[0].Is("DELETE") && !t[1].Is("FROM")) t.Insert(1, new Tok(T.Word, "FROM"));
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("SELECT")) continue;
                int j = i + 1;
                if (j < t.Count && (t[j].Is("DISTINCT") || t[j].Is("ALL"))) j++;
                int end = EndOfSelect(t, i);
                if (j < t.Count && t[j].Is("TOP"))
                {
                    List<Tok> n;
                    if (t[j + 1].Is("(")) { int c = TSql.Close(t, j + 1); n = t.GetRange(j + 1, c - j); t.RemoveRange(j, c - j + 1); }
                    else { n = new List<Tok> { t[j + 1] }; t.RemoveRange(j, 2); }
                    end = EndOfSelect(t, i);
                    t.Insert(end, new Tok(T.Word, "LIMIT")); t.InsertRange(end + 1, n);
                }
                // select list: from j to FROM/INTO/WHERE/... at depth 0
                int k = j, depth = 0, itemStart = j;
                for (; k <= end; k++)
                {
                    bool stop = k == end;
                    if (!stop) { if (t[k].Is("(")) depth++; else if (t[k].Is(")")) depth--; }
                    if (!stop && depth == 0 && (t[k].Is("FROM") || t[k].Is("WHERE") || t[k].Is("LIMIT") || t[k].Is("ORDER") || t[k].Is("GROUP") || t[k].Is("INTO"))) stop = true;
                    if (stop || (depth == 0 && t[k].Is(",")))
                    {
                        if (k - itemStart > 2 && (t[itemStart].Type == T.Str || t[itemStart].IsName) && t[itemStart + 1].Is("="))
                        {
                            var alias = new Tok(T.Quoted, t[itemStart].Text);
                            t.RemoveRange(itemStart, 2); k -= 2; end -= 2;
                            t.Insert(k, new Tok(T.Word, "AS")); t.Insert(k + 1, alias); k += 2; end += 2;
                        }
                        itemStart = k + 1;
                        if (stop) break;
                    }
                }
            }
            return t;
        }

        static int EndOfSelect(List<Tok> t, int i)
        {
            int depth = 0;
            for (int k = i + 1; k < t.Count; k++)
            {
                if (t[k].Is("(")) depth++;
                else if (t[k].Is(")")) { if (depth == 0) return k; depth--; }
                else if (depth == 0 && (t[k].Is("UNION") || t[k].Is("EXCEPT") || t[k].Is("INTERSECT") || t[k].Is(";"))) return k;
            }
            return t.Count;
        }

        // Function calls and string '+'; recursive over the arguments.
        public List<Tok> Expr(List<Tok> t)
        {
            var r = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                if (k.Type == T.Var && !k.Text.StartsWith("@@")) UsedVars.Add(k.Text);
                if (k.Type == T.Var && k.Text.StartsWith("@@"))
                {
                    string v = k.Text.ToUpperInvariant();
                    // @@ERROR and @@TRANCOUNT always read 0 here, whereas SQL Server gives the
                    // last error number and the count of open transactions; @@ROWCOUNT becomes a
                    // constant taken when the statement is rewritten.
                    r.Add(v == "@@IDENTITY" ? Raw("last_insert_rowid()") : v == "@@ROWCOUNT" ? Raw(eng.LastCount.ToString()) : v == "@@ERROR" || v == "@@TRANCOUNT" ? Raw("0") : k);
                    continue;
                }
                if (k.Is("+") && (IsTextTok(r.Count > 0 ? r[r.Count - 1] : null) || IsTextTok(i + 1 < t.Count ? t[i + 1] : null))) { r.Add(new Tok(T.Op, "||")); continue; }
                if (k.Type != T.Word || i + 1 >= t.Count || !t[i + 1].Is("(") || (i > 0 && t[i - 1].Is("."))) { r.Add(k); continue; }
                int close = TSql.Close(t, i + 1);
                var inner = t.GetRange(i + 2, close - i - 2);
                var args = inner.Count == 0 ? new List<List<Tok>>() : TSql.SplitCommas(inner);
                var call = Function(k.Text.ToUpperInvariant(), args, inner, t, ref close);
                if (call == null) { r.Add(k); r.Add(t[i + 1]); r.AddRange(Expr(inner)); r.Add(t[close]); }
                else r.Add(call);
                i = close;
            }
            return r;
        }

        static readonly HashSet<string> TextFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SUBSTRING", "LEFT", "RIGHT", "REPLACE", "UPPER", "LOWER", "LTRIM", "RTRIM", "NEWID" };

        bool IsTextTok(Tok k)
        {
            if (k == null) return false;
            if (k.Type == T.Word && TextFunctions.Contains(k.Text)) return true;
            if (k.Type == T.Str || k.IsText) return true;
            return k.Type == T.Var && ctx.Vars.TryGetValue(k.Text, out var v) && TSql.IsCharType(v.Type);
        }

        string A(List<Tok> arg) => string.Join(" ", Expr(arg).Select(x => x.Sqlite()));

        Tok Function(string name, List<List<Tok>> a, List<Tok> inner, List<Tok> t, ref int close)
        {
            switch (name)
            {
                case "ISNULL": return Raw($"ifnull({A(a[0])}, {A(a[1])})", Expr(a[0]).Concat(Expr(a[1])).Any(IsTextTok));
                case "GETDATE":
                    if (close + 2 < t.Count && (t[close + 1].Is("-") || t[close + 1].Is("+")) && t[close + 2].Type == T.Num)
                    { string mod = t[close + 1].Text + t[close + 2].Text + " days"; close += 2; return Raw($"strftime('%Y-%m-%d %H:%M:%f','now','localtime','{mod}')"); }
                    return Raw(Now);
                case "DB_NAME": return Raw("'" + ctx.Db.Replace("'", "''") + "'", true);
                case "SCOPE_IDENTITY": return Raw("last_insert_rowid()");
                case "NEWID": return Raw("tsql_newid()", true);
                case "LEN": return Raw($"length(rtrim({A(a[0])}))");
                // SQLite's substr counts a negative start from the end of the string, whereas SQL
                // Server's SUBSTRING counts it as positions before the first character, so
                // SUBSTRING('abc', -1, 3) is 'a' there.
                case "SUBSTRING": return Raw($"substr({A(a[0])}, {A(a[1])}, {A(a[2])})", true);
                case "LEFT": return Raw($"substr({A(a[0])}, 1, {A(a[1])})", true);
                case "RIGHT": return Raw($"tsql_right({A(a[0])}, {A(a[1])})", true);
                case "CHARINDEX": return Raw($"tsql_charindex({string.Join(", ", a.Select(A))})");
                case "UPPER": case "LOWER": case "LTRIM": case "RTRIM": case "REPLACE":
                    return Raw($"{name.ToLowerInvariant()}({string.Join(", ", a.Select(A))})", true);
                case "DATEDIFF": return Raw($"tsql_datediff('{a[0][0].Text}', {A(a[1])}, {A(a[2])})");
                case "DATEADD": return Raw($"tsql_dateadd('{a[0][0].Text}', {A(a[1])}, {A(a[2])})");
                case "CONVERT": return Cast(a[0], A(a[1]), a.Count > 2 ? A(a[2]) : null);
                case "CAST":
                    int asAt = inner.FindLastIndex(x => x.Is("AS"));
                    return Cast(inner.GetRange(asAt + 1, inner.Count - asAt - 1), A(inner.GetRange(0, asAt)), null);
                case "OBJECT_ID":
                    var parts = TSql.Tokenize(a[0][0].Text.Replace("'", "")); var named = Names(parts);
                    string obj = named[named.Count - 1].Text, schema = named.Count > 1 ? named[0].Text : "main";
                    return Raw($"(SELECT rowid FROM {schema}.sqlite_master WHERE name = '{obj.Replace("'", "''")}' COLLATE NOCASE)");
                case "TSQL_SPLIT":
                    // dbo.split(list, sep): one row per non-empty piece, column short_str
                    string json = $"'[\"' || replace(replace(replace(ifnull({A(a[0])}, ''), '\\', '\\\\'), '\"', '\\\"'), {A(a[1])}, '\",\"') || '\"]'";
                    return Raw($"(SELECT CAST(value AS TEXT) AS short_str FROM json_each({json}) WHERE value <> '')");
            }
            return null;
        }

        // CONVERT(type, x [, style]) and CAST(x AS type)
        static Tok Cast(List<Tok> type, string x, string style)
        {
            string b = type[0].Text.ToLowerInvariant();
            string len = type.Count >= 4 && type[1].Is("(") ? type[2].Text : null;
            if (len != null && len.Equals("max", StringComparison.OrdinalIgnoreCase)) len = null;
            if (TSql.IsCharType(b))
            {
                if (style != null) return Raw($"tsql_convert({x}, {style}, {len ?? "30"})", true);
                // Without a length the whole text is kept here, whereas SQL Server's CAST and
                // CONVERT default a character type to 30 characters.
                return Raw(len == null ? $"CAST({x} AS TEXT)" : $"substr(CAST({x} AS TEXT), 1, {len})", true);
            }
            // SQLite's CAST gives 0 for text that is not a number and keeps any integer for bit,
            // whereas SQL Server raises a conversion error and turns every non-zero bit value into
            // 1.
            if (b.Contains("int") || b == "bit") return Raw($"CAST({x} AS INTEGER)");
            // Every date or time target yields the full date and time text and ignores any style,
            // so CAST(x AS date) keeps the time part that SQL Server drops.
            if (b.Contains("date") || b.Contains("time")) return Raw($"tsql_convert({x}, 121, 23)");
            if (b == "uniqueidentifier") return Raw($"CAST({x} AS TEXT)", true);
            // Decimal, numeric and money become floating-point REAL here, while SQL Server keeps
            // them as exact fixed-point values.
            return Raw($"CAST({x} AS REAL)");
        }

        // ---------- DDL ----------
        /// <summary>CREATE TABLE in SQLite form; returns the statement and the table's schema and name.</summary>
        public string CreateTable(List<Tok> t, out string schema, out string table)
        {
            var named = Names(t);
            int open = named.FindIndex(x => x.Is("("));
            var nameToks = named.GetRange(2, open - 2);
            table = nameToks[nameToks.Count - 1].Text; schema = nameToks.Count > 1 ? nameToks[0].Text : "main";
            int close = TSql.Close(named, open);
            var defs = TSql.SplitCommas(named.GetRange(open + 1, close - open - 1));
            string idCol = null;
            foreach (var d in defs) if (d.Any(x => x.Is("IDENTITY"))) idCol = d[0].Text;
            bool otherPk = defs.Any(d => !d.Any(x => x.Is("IDENTITY")) && d.Any(x => x.Is("PRIMARY"))
                && !(d[0].Is("CONSTRAINT") || d[0].Is("PRIMARY")) ) ||
                defs.Any(d => (d[0].Is("CONSTRAINT") || d[0].Is("PRIMARY")) && d.Any(x => x.Is("PRIMARY")) && !PkOnly(d, idCol));
            var outDefs = new List<string>();
            foreach (var d in defs)
            {
                if (d[0].Is("CONSTRAINT") || d[0].Is("PRIMARY") || d[0].Is("UNIQUE") || d[0].Is("FOREIGN") || d[0].Is("CHECK"))
                {
                    if (idCol != null && !otherPk && d.Any(x => x.Is("PRIMARY")) && PkOnly(d, idCol)) continue;
                    outDefs.Add(string.Join(" ", Expr(d.Where(x => !x.Is("CLUSTERED") && !x.Is("NONCLUSTERED")).ToList()).Select(x => x.Sqlite())));
                }
                else outDefs.Add(ColumnDef(d, idCol != null && !otherPk));
            }
            return $"CREATE TABLE {(schema == "main" ? "" : schema + ".")}\"{table}\" ({string.Join(", ", outDefs)})";
        }

        static bool PkOnly(List<Tok> d, string col)
        {
            int o = d.FindIndex(x => x.Is("("));
            if (o < 0 || col == null) return false;
            var cols = d.GetRange(o + 1, TSql.Close(d, o) - o - 1).Where(x => x.IsName && !x.Is("ASC") && !x.Is("DESC")).ToList();
            return cols.Count == 1 && cols[0].Text.Equals(col, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>One column definition in SQLite form (also used by ALTER TABLE ADD).</summary>
        public string ColumnDef(List<Tok> d, bool identityIsKey)
        {
            string name = new Tok(T.Quoted, d[0].Text).Sqlite();
            int i = 1; var type = new StringBuilder(d[i++].Text);
            if (i < d.Count && d[i].Is("("))
            {
                int c = TSql.Close(d, i);
                var args = d.GetRange(i + 1, c - i - 1);
                if (!(args.Count == 1 && args[0].Is("max"))) type.Append("(" + string.Join("", args.Select(x => x.Text)) + ")");
                i = c + 1;
            }
            var rest = new List<string>(); bool identity = false;
            for (; i < d.Count; i++)
            {
                var k = d[i];
                // IDENTITY(seed, increment) arguments are skipped, so values start at 1 and step
                // by 1 where SQL Server would use the given seed and increment.
                if (k.Is("IDENTITY")) { identity = true; if (i + 1 < d.Count && d[i + 1].Is("(")) i = TSql.Close(d, i + 1); }
                else if (k.Is("COLLATE")) i++;
                else if (k.Is("CLUSTERED") || k.Is("NONCLUSTERED") || k.Is("ROWGUIDCOL")) { }
                else if (k.Is("DEFAULT"))
                {
                    int e = i + 1;
                    if (d[e].Is("-") || d[e].Is("+")) e++;
                    if (d[e].Is("(")) e = TSql.Close(d, e); else if (e + 1 < d.Count && d[e + 1].Is("(")) e = TSql.Close(d, e + 1);
                    rest.Add("DEFAULT (" + string.Join(" ", Expr(d.GetRange(i + 1, e - i)).Select(x => x.Sqlite())) + ")");
                    i = e;
                }
                else rest.Add(k.Sqlite());
            }
            if (identity && identityIsKey) return name + " INTEGER PRIMARY KEY AUTOINCREMENT";
            // An identity column that is not made the key gets no generated values in SQLite,
            // whereas SQL Server fills every IDENTITY column.
            if (identity) { rest.RemoveAll(x => x.Equals("NOT", StringComparison.OrdinalIgnoreCase) || x.Equals("NULL", StringComparison.OrdinalIgnoreCase)); type.Append(" identity"); }
            // Character columns always compare case-insensitively here and any COLLATE clause is
            // dropped, unlike SQL Server, which honours case-sensitive collations.
            string coll = TSql.IsCharType(type.ToString()) ? " COLLATE NOCASE" : "";
            return name + " " + type + coll + (rest.Count > 0 ? " " + string.Join(" ", rest) : "");
        }
    }
}
