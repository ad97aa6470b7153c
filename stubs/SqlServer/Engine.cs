// Stand-in for Microsoft SQL Server, for the tests and the example only; it is not SQL Server.
// The engine of one client session: interprets the T-SQL control statements (IF, BEGIN/END,
// DECLARE, SET, EXEC, RETURN, procedures) and runs the rest, rewritten, on SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    class TSqlError : Exception
    {
        public int Number;
        public TSqlError(int number, string message) : base(message) { Number = number; }
    }

    class Var { public string Type; public object Value; public Var(string type, object value) { Type = type; Value = value; } }

    class Column { public string Name; public SqlType Type; }

    /// <summary>One result of a statement: a result set (Cols != null) or a row count.</summary>
    class Output { public List<Column> Cols; public List<object[]> Rows; public byte CurCmd; public long Count; public bool HasCount; }

    class Stmt { public string Kind; public List<Tok> Toks, Cond; public Stmt Then, Else; public List<Stmt> Body; }

    class Engine
    {
        public class Ctx { public string Db; public Dictionary<string, Var> Vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase); public int? Return; }

        static Engine() { Functions.Register(); }

        readonly Server server;
        public string Database;
        public bool NoCount;
        public long LastCount;
        public readonly List<Output> Out = new List<Output>();
        readonly Dictionary<string, SqliteConnection> conns = new Dictionary<string, SqliteConnection>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<SqliteConnection, HashSet<string>> attached = new Dictionary<SqliteConnection, HashSet<string>>();

        public Engine(Server server, string database) { this.server = server; Database = string.IsNullOrEmpty(database) ? "master" : database; }

        public void Close() { foreach (var c in conns.Values) c.Dispose(); conns.Clear(); }

        // ---------- entry points ----------
        public void Batch(string sql) => Run(new Ctx { Db = Database }, Parse(TSql.Tokenize(sql)));

        /// <summary>sp_executesql: the statement text with its parameters as variables.</summary>
        public void ExecuteSql(string sql, Dictionary<string, Var> vars)
        {
            var c = new Ctx { Db = Database };
            foreach (var v in vars) c.Vars[v.Key] = v.Value;
            Run(c, Parse(TSql.Tokenize(sql)));
        }

        /// <summary>Runs a stored procedure; args are (name or null, variable, output?). Returns the RETURN status.</summary>
        public int CallProc(string db, string name, List<Tuple<string, Var, bool>> args, out List<Tuple<string, Var>> outputs)
        {
            db = db ?? Database;
            object def = Definition(db, name);
            if (def == null || def is DBNull) throw new TSqlError(2812, $"Could not find stored procedure '{name}'.");
            var t = TSql.Tokenize((string)def);
            int p = 2; while (p < t.Count && (t[p].IsName || t[p].Is("."))) p++;
            int asAt = p; for (int d = 0; asAt < t.Count; asAt++) { if (t[asAt].Is("(")) d++; else if (t[asAt].Is(")")) d--; else if (d == 0 && t[asAt].Is("AS")) break; }
            var head = t.GetRange(p, asAt - p);
            if (head.Count > 0 && head[0].Is("(")) head = head.GetRange(1, head.Count - 2);
            var c = new Ctx { Db = db };
            outputs = new List<Tuple<string, Var>>();
            int position = 0;
            foreach (var decl in head.Count == 0 ? new List<List<Tok>>() : TSql.SplitCommas(head))
            {
                string pname = decl[0].Text; int i = 1;
                if (decl[i].Is("AS")) i++;
                int typeEnd = decl[i + 1 < decl.Count ? i + 1 : i].Is("(") ? TSql.Close(decl, i + 1) + 1 : i + 1;
                string type = string.Join("", decl.GetRange(i, typeEnd - i).Select(x => x.Text));
                int eq = decl.FindIndex(x => x.Is("="));
                bool isOut = decl.Any(x => x.Is("OUTPUT") || x.Is("OUT"));
                var arg = args.FirstOrDefault(a => a.Item1 != null && a.Item1.Equals(pname, StringComparison.OrdinalIgnoreCase))
                    ?? (position < args.Count && args[position].Item1 == null ? args[position] : null);
                position++;
                // An OUTPUT parameter with no default and no argument starts as NULL here, whereas
                // SQL Server still demands that argument and raises error 201.
                object value;
                if (arg != null) value = arg.Item2.Value;
                else if (eq > 0) value = Scalar(c, decl.GetRange(eq + 1, decl.Count - eq - 1).Where(x => !x.Is("OUTPUT") && !x.Is("OUT")).ToList());
                else if (isOut) value = null;
                else throw new TSqlError(201, $"Procedure or function '{name}' expects parameter '{pname}', which was not supplied.");
                c.Vars[pname] = new Var(type, Coerce(type, value));
                if (isOut && arg != null && arg.Item3) outputs.Add(Tuple.Create(pname, arg.Item2));
            }
            bool noCount = NoCount; // SET options made in a procedure end with it
            try { Run(c, Parse(t.GetRange(asAt + 1, t.Count - asAt - 1))); } finally { NoCount = noCount; }
            foreach (var o in outputs) { o.Item2.Value = c.Vars[o.Item1].Value; o.Item2.Type = c.Vars[o.Item1].Type; }
            return c.Return ?? 0;
        }

        // ---------- parsing into statements ----------
        static List<Stmt> Parse(List<Tok> t)
        {
            int p = 0; var r = new List<Stmt>();
            while (true) { var s = ParseStmt(t, ref p); if (s == null) { if (p < t.Count) throw Syntax(t[p]); return r; } r.Add(s); }
        }

        static TSqlError Syntax(Tok t) => new TSqlError(102, $"Incorrect syntax near '{t}'.");

        static void Skip(List<Tok> t, ref int p) { while (p < t.Count && (t[p].Is(";") || t[p].Is("GO"))) p++; }

        static Stmt ParseStmt(List<Tok> t, ref int p)
        {
            Skip(t, ref p);
            if (p >= t.Count || t[p].Is("END") || t[p].Is("ELSE")) return null;
            var k = t[p];
            Tok next = p + 1 < t.Count ? t[p + 1] : new Tok(T.Op, "");
            if (k.Is("IF"))
            {
                int s = ++p;
                for (int d = 0; p < t.Count; p++)
                {
                    if (t[p].Is("(")) d++; else if (t[p].Is(")")) d--;
                    else if (d == 0 && p > s && TSql.IsStmtStart(t[p])) break;
                }
                var st = new Stmt { Kind = "IF", Cond = t.GetRange(s, p - s), Then = ParseStmt(t, ref p) };
                int q = p; Skip(t, ref q);
                if (q < t.Count && t[q].Is("ELSE")) { p = q + 1; st.Else = ParseStmt(t, ref p); }
                return st;
            }
            if (k.Is("BEGIN") && !next.Is("TRAN") && !next.Is("TRANSACTION"))
            {
                p++; var body = new List<Stmt>();
                while (true) { var s = ParseStmt(t, ref p); if (s == null) break; body.Add(s); }
                if (p >= t.Count || !t[p].Is("END")) throw new TSqlError(102, "Incorrect syntax: BEGIN without END.");
                p++;
                return new Stmt { Kind = "BLOCK", Body = body };
            }
            if ((k.Is("CREATE") || k.Is("ALTER")) && (next.Is("PROC") || next.Is("PROCEDURE") || next.Is("FUNCTION")))
            {
                int s = p; while (p < t.Count && !t[p].Is("GO")) p++;
                return new Stmt { Kind = next.Is("FUNCTION") ? "FUNCTION" : "PROC", Toks = t.GetRange(s, p - s) };
            }
            return new Stmt { Kind = "SQL", Toks = TSql.ReadStatement(t, ref p) };
        }

        // ---------- running ----------
        void Run(Ctx c, List<Stmt> list) { foreach (var s in list) { if (c.Return != null) return; Run(c, s); } }

        void Run(Ctx c, Stmt s)
        {
            switch (s.Kind)
            {
                case "BLOCK": Run(c, s.Body); break;
                case "IF":
                    var cond = new List<Tok> { new Tok(T.Word, "CASE"), new Tok(T.Word, "WHEN") };
                    cond.AddRange(s.Cond); cond.AddRange(TSql.Tokenize("THEN 1 ELSE 0 END"));
                    if (Convert.ToInt64(Scalar(c, cond)) == 1) Run(c, s.Then); else if (s.Else != null) Run(c, s.Else);
                    break;
                case "PROC": case "FUNCTION": StoreProc(c, s.Toks); break; // a function is only recorded: dbo.split is built in (see Rewriter)
                default: Sql(c, s.Toks); break;
            }
        }

        void Sql(Ctx c, List<Tok> t)
        {
            var rw = new Rewriter(this, c);
            switch (t[0].Text.ToUpperInvariant())
            {
                case "SELECT":
                    int j = 1;
                    if (t.Count > 2 && t[1].Is("TOP")) j = t[2].Is("(") ? TSql.Close(t, 2) + 1 : 3;
                    if (t.Count > j + 1 && t[j].Type == T.Var && t[j + 1].Is("=")) { AssignSelect(c, t); return; }
                    var rs = Query(c, t);
                    Out.Add(rs); LastCount = rs.Rows.Count; return;
                case "INSERT": case "UPDATE": case "DELETE":
                    long n = NonQuery(c, t); LastCount = n;
                    Out.Add(new Output { CurCmd = (byte)(t[0].Is("INSERT") ? 0xC3 : t[0].Is("DELETE") ? 0xC4 : 0xC5), Count = n, HasCount = !NoCount });
                    return;
                case "DECLARE":
                    foreach (var d in TSql.SplitCommas(t.GetRange(1, t.Count - 1)))
                    {
                        int i = d[1].Is("AS") ? 2 : 1;
                        if (d[i].Is("TABLE")) throw new TSqlError(50000, "Table variables are not supported by this stand-in.");
                        int eq = d.FindIndex(x => x.Is("="));
                        string type = string.Join("", d.GetRange(i, (eq < 0 ? d.Count : eq) - i).Select(x => x.Text));
                        c.Vars[d[0].Text] = new Var(type, eq < 0 ? null : Coerce(type, Scalar(c, d.GetRange(eq + 1, d.Count - eq - 1))));
                    }
                    return;
                case "SET":
                    if (t[1].Type == T.Var)
                    {
                        var v = Variable(c, t[1].Text);
                        v.Value = Coerce(v.Type, Scalar(c, t.GetRange(3, t.Count - 3)));
                    }
                    else if (t[1].Is("NOCOUNT")) NoCount = t[2].Is("ON");
                    return;
                case "RETURN": c.Return = t.Count > 1 ? Convert.ToInt32(Scalar(c, t.GetRange(1, t.Count - 1))) : 0; return;
                case "EXEC": case "EXECUTE": Exec(c, t); return;
                // ROLLBACK undoes no change here and PRINT sends no message, whereas SQL Server
                // rolls back the open transaction and returns the printed text to the client as an
                // informational message.
                case "BEGIN": case "COMMIT": case "ROLLBACK": case "PRINT": return; // transactions are not kept apart
                // USE here changes the database only for the rest of this batch, and the next
                // batch starts again in Database; in SQL Server a USE in a batch stays in force
                // for the session.
                case "USE": c.Db = t[1].Text; return;
                case "TRUNCATE": NonQuery(c, TSql.Tokenize("DELETE FROM " + TSql.Join(t.Skip(2)))); return;
                case "CREATE":
                    if (t[1].Is("TABLE"))
                    {
                        string sql = rw.CreateTable(t, out var schema, out var table);
                        Run(c.Db, sql); Triggers(c.Db, schema, table);
                    }
                    else Run(c.Db, rw.Sql(t.Where(x => !x.Is("CLUSTERED") && !x.Is("NONCLUSTERED")).ToList()));
                    return;
                case "ALTER":
                    if (!t[1].Is("TABLE")) break;
                    int add = t.FindIndex(x => x.Is("ADD"));
                    var name = rw.Names(t.GetRange(2, add - 2));
                    string target = string.Join("", name.Select(x => x.Sqlite()));
                    foreach (var def in TSql.SplitCommas(t.GetRange(add + 1, t.Count - add - 1)))
                        Run(c.Db, $"ALTER TABLE {target} ADD COLUMN {rw.ColumnDef(def, false)}");
                    Triggers(c.Db, name.Count > 1 ? name[0].Text : "main", name[name.Count - 1].Text);
                    return;
                case "DROP":
                    if (t[1].Is("PROC") || t[1].Is("PROCEDURE") || t[1].Is("FUNCTION")) { DeleteProc(c, t.GetRange(2, t.Count - 2)); return; }
                    Run(c.Db, rw.Sql(t)); return;
            }
            throw Syntax(t[0]);
        }

        Var Variable(Ctx c, string name)
        {
            if (c.Vars.TryGetValue(name, out var v)) return v;
            throw new TSqlError(137, $"Must declare the scalar variable \"{name}\".");
        }

        /// <summary>SELECT @a = x, @b = y FROM ...: assigns from the last row.</summary>
        void AssignSelect(Ctx c, List<Tok> t)
        {
            var names = new List<string>(); var sel = new List<Tok> { t[0] };
            int depth = 0; bool inList = true, itemStart = true;
            for (int i = 1; i < t.Count; i++)
            {
                var k = t[i];
                if (k.Is("(")) depth++; else if (k.Is(")")) depth--;
                if (depth == 0 && (k.Is("FROM") || k.Is("WHERE") || k.Is("ORDER"))) inList = false;
                if (inList && itemStart && k.Type == T.Var && i + 1 < t.Count && t[i + 1].Is("=")) { names.Add(k.Text); i++; itemStart = false; continue; }
                itemStart = inList && depth == 0 && k.Is(",");
                sel.Add(k);
            }
            var rs = Query(c, sel, false);
            LastCount = rs.Rows.Count;
            if (rs.Rows.Count == 0) return;
            var last = rs.Rows[rs.Rows.Count - 1];
            for (int i = 0; i < names.Count; i++) { var v = Variable(c, names[i]); v.Value = Coerce(v.Type, last[i]); }
        }

        void Exec(Ctx c, List<Tok> t)
        {
            int p = 1; string retVar = null;
            if (t[p].Type == T.Var && t[p + 1].Is("=")) { retVar = t[p].Text; p += 2; }
            int s = p; while (p < t.Count && (t[p].IsName || t[p].Is("."))) p++;
            SplitName(t.GetRange(s, p - s), out var db, out var name);
            var args = new List<Tuple<string, Var, bool>>();
            if (p < t.Count)
                foreach (var a in TSql.SplitCommas(t.GetRange(p, t.Count - p)))
                {
                    string pname = a.Count > 2 && a[0].Type == T.Var && a[1].Is("=") ? a[0].Text : null;
                    var expr = a.Skip(pname == null ? 0 : 2).ToList();
                    bool isOut = expr.Count > 1 && (expr[expr.Count - 1].Is("OUTPUT") || expr[expr.Count - 1].Is("OUT"));
                    if (isOut) expr.RemoveAt(expr.Count - 1);
                    var v = isOut ? Variable(c, expr[0].Text) : new Var("sql_variant", Scalar(c, expr));
                    args.Add(Tuple.Create(pname, v, isOut));
                }
            int status = CallProc(db == null ? c.Db : db, name, args, out _);
            if (retVar != null) Variable(c, retVar).Value = (long)status;
        }

        public static void SplitName(List<Tok> t, out string db, out string name)
        {
            var parts = new List<string> { "" };
            foreach (var k in t) if (k.Is(".")) parts.Add(""); else parts[parts.Count - 1] = k.Text;
            db = parts.Count >= 3 ? parts[parts.Count - 3] : null; name = parts[parts.Count - 1];
        }

        void StoreProc(Ctx c, List<Tok> t)
        {
            int p = 2; while (p < t.Count && (t[p].IsName || t[p].Is("."))) p++;
            SplitName(t.GetRange(2, p - 2), out var db, out var name);
            using (var cmd = Conn(db ?? c.Db).CreateCommand())
            {
                // INSERT OR REPLACE lets CREATE overwrite an existing procedure of that name and
                // lets ALTER create one that does not exist; SQL Server fails both, reporting that
                // the object already exists or cannot be found.
                cmd.CommandText = "INSERT OR REPLACE INTO tsql_procedures(name, definition) VALUES (@n, @d)";
                cmd.Parameters.Add(new SqliteParameter("@n", name)); cmd.Parameters.Add(new SqliteParameter("@d", TSql.Join(t)));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>The text of the procedure or function created in database db under that name, or null.</summary>
        public object Definition(string db, string name)
        {
            using (var cmd = Conn(db).CreateCommand())
            {
                cmd.CommandText = "SELECT definition FROM tsql_procedures WHERE name = @n";
                cmd.Parameters.Add(new SqliteParameter("@n", name));
                return cmd.ExecuteScalar();
            }
        }

        void DeleteProc(Ctx c, List<Tok> t)
        {
            SplitName(t, out var db, out var name);
            using (var cmd = Conn(db ?? c.Db).CreateCommand())
            {
                cmd.CommandText = "DELETE FROM tsql_procedures WHERE name = @n";
                cmd.Parameters.Add(new SqliteParameter("@n", name));
                if (cmd.ExecuteNonQuery() == 0) throw new TSqlError(3701, $"Cannot drop the procedure '{name}', because it does not exist or you do not have permission.");
            }
        }

        // ---------- SQLite ----------
        public SqliteConnection Conn(string db)
        {
            if (conns.TryGetValue(db, out var c)) return c;
            c = new SqliteConnection("Data Source=" + server.FileFor(db) + ";Version=3;");
            c.Open();
            conns[db] = c; attached[c] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Run(c, "PRAGMA busy_timeout = 10000; PRAGMA synchronous = OFF; CREATE TABLE IF NOT EXISTS tsql_procedures(name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT)");
            return c;
        }

        /// <summary>The schema name under which database db is reachable from the context's connection.</summary>
        public string SchemaFor(Ctx c, string db)
        {
            if (db.Equals(c.Db, StringComparison.OrdinalIgnoreCase)) return "main";
            string alias = Server.Safe(db);
            var conn = Conn(c.Db);
            if (attached[conn].Add(alias))
            {
                Conn(db); // creates the file and its procedure table
                Run(conn, $"ATTACH DATABASE '{server.FileFor(db).Replace("'", "''")}' AS {alias}");
            }
            return alias;
        }

        public void EnsureSptValues(Ctx c) => Run(Conn(c.Db), "CREATE TEMP TABLE IF NOT EXISTS spt_values AS WITH RECURSIVE n(x) AS (SELECT 0 UNION ALL SELECT x + 1 FROM n WHERE x < 2047) SELECT 'P' AS type, x AS number, NULL AS name FROM n");

        void Run(string db, string sql) => Run(Conn(db), sql);

        static void Run(SqliteConnection conn, string sql)
        {
            using (var cmd = conn.CreateCommand()) { cmd.CommandText = sql; Guard(() => cmd.ExecuteNonQuery()); }
        }

        /// <summary>A SQLite command for a T-SQL statement, with the variables it uses bound.</summary>
        SqliteCommand Command(Ctx c, List<Tok> statement)
        {
            var rw = new Rewriter(this, c);
            var cmd = Conn(c.Db).CreateCommand();
            cmd.CommandText = rw.Sql(statement);
            server.Log("  sqlite: " + cmd.CommandText);
            foreach (var name in rw.UsedVars) cmd.Parameters.Add(new SqliteParameter(name, Variable(c, name).Value ?? DBNull.Value));
            return cmd;
        }

        long NonQuery(Ctx c, List<Tok> statement)
        {
            using (var cmd = Command(c, statement)) return Guard(() => cmd.ExecuteNonQuery());
        }

        object Scalar(Ctx c, List<Tok> expr)
        {
            var sel = new List<Tok> { new Tok(T.Word, "SELECT") }; sel.AddRange(expr);
            var rs = Query(c, sel, false);
            return rs.Rows.Count == 0 ? null : rs.Rows[0][0];
        }

        /// <summary>Runs a row-returning statement; with typed = true the values are converted to the column types.</summary>
        Output Query(Ctx c, List<Tok> statement, bool typed = true)
        {
            using (var cmd = Command(c, statement))
                return Guard(() =>
                {
                    var o = new Output { Cols = new List<Column>(), Rows = new List<object[]>(), CurCmd = 0xC1 };
                    using (var r = cmd.ExecuteReader())
                    {
                        int n = r.FieldCount; var guess = new int[n]; var decl = new SqlType[n];
                        for (int i = 0; i < n; i++)
                        {
                            decl[i] = SqlType.FromDecl(r.GetDataTypeName(i));
                            guess[i] = decl[i] == null ? -1 : decl[i].StorageGuess;
                            string nm = r.GetName(i);
                            // A column name holding any other character, such as a space or a
                            // parenthesis, is sent as an empty name; SQL Server also sends an
                            // empty name for an unaliased expression but keeps an alias such as
                            // [first name] as written.
                            o.Cols.Add(new Column { Name = nm.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '@' || ch == '#' || ch == '$') ? nm : "" });
                        }
                        while (r.Read())
                        {
                            var row = new object[n];
                            for (int i = 0; i < n; i++) row[i] = ReadRaw(r, i, ref guess[i]);
                            o.Rows.Add(row);
                        }
                        for (int i = 0; i < n; i++)
                        {
                            var type = decl[i] ?? SqlType.Infer(o.Rows, i);
                            o.Cols[i].Type = type;
                            if (!typed) continue;
                            foreach (var row in o.Rows) row[i] = type.Coerce(row[i]);
                            type.FitTo(o.Rows, i);
                        }
                    }
                    o.Count = o.Rows.Count; o.HasCount = !NoCount;
                    return o;
                });
        }

        /// <summary>The stored value of a column as long, double, string or byte[] (guess: 0 int, 1 real, 2 text, 3 blob).</summary>
        static object ReadRaw(SqliteDataReader r, int i, ref int guess)
        {
            if (r.IsDBNull(i)) return null;
            if (guess < 0) return r.GetValue(i); // no declared type: the reader gives the stored value as it is
            int[] order = { guess, 0, 1, 3, 2 };
            foreach (int k in order)
            {
                try
                {
                    object v;
                    if (k == 0) v = r.GetInt64(i);
                    else if (k == 1) v = r.GetDouble(i);
                    else if (k == 2) v = r.GetString(i);
                    else { var b = new byte[r.GetBytes(i, 0, null, 0, 0)]; r.GetBytes(i, 0, b, 0, b.Length); v = b; }
                    guess = k; return v;
                }
                catch (InvalidCastException) { }
            }
            return r.GetValue(i);
        }

        /// <summary>Runs a SQLite call and turns its errors into SQL Server style errors.</summary>
        static TR Guard<TR>(Func<TR> f)
        {
            try { return f(); }
            catch (SqliteException e)
            {
                string m = e.Message.Replace("SQLite error", "").Trim();
                string Arg(string prefix) { int i = m.IndexOf(prefix); return i < 0 ? null : m.Substring(i + prefix.Length).Trim(); }
                if (Arg("no such table:") is string tb) throw new TSqlError(208, $"Invalid object name '{tb}'.");
                if (Arg("no such column:") is string col) throw new TSqlError(207, $"Invalid column name '{col}'.");
                // Every SQLite uniqueness failure, including one from a UNIQUE constraint or a
                // unique index, becomes error 2627 with a primary key message here, whereas SQL
                // Server names the kind of constraint and uses 2601 for a unique index.
                if (Arg("UNIQUE constraint failed:") is string u) throw new TSqlError(2627, $"Violation of PRIMARY KEY constraint. Cannot insert duplicate key ({u}).");
                if (Arg("NOT NULL constraint failed:") is string nn) throw new TSqlError(515, $"Cannot insert the value NULL into column '{nn}'; column does not allow nulls.");
                if (Arg("duplicate column name:") is string dc) throw new TSqlError(2705, $"Column names in each table must be unique. Column name '{dc}' is specified more than once.");
                if (m.Contains("already exists")) throw new TSqlError(2714, "There is already an object with that name in the database. (" + m + ")");
                throw new TSqlError(m.Contains("syntax error") ? 102 : 50000, m);
            }
        }

        /// <summary>Triggers that keep datetime columns as 'yyyy-MM-dd HH:mm:ss.fff' text and fill emulated identity columns.</summary>
        void Triggers(string db, string schema, string table)
        {
            var conn = Conn(db); var dates = new List<string>(); string identity = null;
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = $"SELECT name, type FROM pragma_table_info('{table.Replace("'", "''")}', '{schema}')";
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        string name = "\"" + r.GetString(0).Replace("\"", "\"\"") + "\"", type = r.GetString(1).ToLowerInvariant();
                        if (type.EndsWith(" identity")) identity = name;
                        else if (type.Contains("date") || type.Contains("time")) dates.Add($"{name} = CASE WHEN typeof({name}) = 'text' THEN coalesce(strftime('%Y-%m-%d %H:%M:%f', {name}), tsql_datetime({name})) ELSE {name} END");
                    }
            }
            string q = "\"" + table.Replace("\"", "\"\"") + "\"", trg = $"{schema}.\"tsql_{table.Replace("\"", "")}";
            Run(conn, $"DROP TRIGGER IF EXISTS {trg}_ins\"; DROP TRIGGER IF EXISTS {trg}_upd\"");
            var onInsert = dates.ToList(); if (identity != null) onInsert.Insert(0, $"{identity} = NEW.rowid");
            if (onInsert.Count > 0) Run(conn, $"CREATE TRIGGER {trg}_ins\" AFTER INSERT ON {q} BEGIN UPDATE {q} SET {string.Join(", ", onInsert)} WHERE rowid = NEW.rowid; END");
            if (dates.Count > 0) Run(conn, $"CREATE TRIGGER {trg}_upd\" AFTER UPDATE ON {q} BEGIN UPDATE {q} SET {string.Join(", ", dates)} WHERE rowid = NEW.rowid; END");
        }

        // ---------- values ----------
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>Converts a value for a variable of the given T-SQL type, as an assignment would.</summary>
        public static object Coerce(string type, object v)
        {
            if (v == null || v is DBNull) return null;
            var st = SqlType.FromDecl(type);
            if (st == null) return v;
            switch (st.Kind)
            {
                case K.NVarChar: case K.VarBinary: return st.Coerce(v);
                case K.DateTime: return ((DateTime)st.Coerce(v)).ToString(DateFormat, CultureInfo.InvariantCulture);
                case K.Bit: return (bool)st.Coerce(v) ? 1L : 0L;
                // decimal, float and real variables are all held as double here, so a decimal
                // variable can lose digits or gain binary rounding (0.1 + 0.2 as doubles is
                // 0.30000000000000004), whereas a SQL Server decimal keeps exact digits to its
                // declared scale.
                case K.Decimal: case K.Float: case K.Real: return Convert.ToDouble(st.Coerce(v), CultureInfo.InvariantCulture);
                case K.Guid: return v.ToString();
                default: return Convert.ToInt64(st.Coerce(v), CultureInfo.InvariantCulture);
            }
        }
    }
}
