/*
 * Prepares the shared database environment for the "db" test collection. The static constructor
 * picks a free loopback port, starts a server there, writes a settings file and loads
 * db/schema.sql into HRServer and HL. Settings live in a dictionary, and every change rewrites
 * them to a fresh config file and installs a configuration system over it, so code under test
 * reads the new values. Reset empties every schema table in HRServer, clears HttpRuntime.Cache and
 * restores SiteAndAttendance. Execute, Exec and Query run parameterized SQL on a new connection
 * per call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace DAL.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in, loads db/schema.sql into it and points the settings at it.
    /// Tests of the "db" collection run one after another and each starts from empty tables.
    /// </summary>
    public class Database
    {
        /// <summary>
        /// A fresh directory per run; it holds the config files and is handed to the server.
        /// </summary>
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "dal-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly int Port;
        /// <summary>
        /// Counter that gives every written config file a new name.
        /// </summary>
        private static int configVersion;
        /// <summary>
        /// Current appSettings values; WriteSettings writes all of them each time.
        /// </summary>
        private static readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        /// <summary>
        /// Table names found in the schema, which Reset empties.
        /// </summary>
        private static readonly List<string> Tables = new List<string>();

        static Database()
        {
            Directory.CreateDirectory(Dir);
            // Touching HttpRuntime.Cache starts System.Web, so its configuration system is in
            // place before WriteSettings replaces it.
            HttpRuntime.Cache.Remove("");
            // Binding to port 0 lets the OS choose a free port; the listener is stopped so the
            // server can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            new SqlServerStandIn.Server(Port, Dir).Start();

            // HRServer is reached through this app setting, and HL through the ConnectionString_HL
            // entry that WriteSettings adds.
            Settings["ConnectionString"] = ConnectionString("HRServer");
            Settings["SiteAndAttendance"] = "2";
            Settings["count"] = "10";
            // MacTime is in minutes; DevicePlatformTests moves a device's last write 6 minutes
            // back to get past it.
            Settings["MacTime"] = "5";
            Settings["WaiLaiBumenValue"] = "DeptName='Visitors'";
            Settings["HRServerPhotoPath"] = Path.Combine(Dir, "photos");
            Settings["BSUrl"] = "http://127.0.0.1:8080";
            Settings["BSPath"] = Dir;
            Settings["DownloadUrl"] = "http://127.0.0.1:8080/upgrade.bin";
            Settings["DownloadFaceFeeUrl"] = "";
            Settings["FaceCyMustPhoto"] = "0";
            Settings["AdminMendPassword"] = "97531";
            WriteSettings();
            Load("HRServer");
            Load("HL");
        }

        public static string ConnectionString(string database)
        {
            return string.Format("Data Source=127.0.0.1,{0};Initial Catalog={1};User ID=sa;Password=x", Port, database);
        }

        /// <summary>
        /// Runs db/schema.sql in the named database.
        /// </summary>
        public static void Load(string database)
        {
            string schema = File.ReadAllText(Path.Combine(RepoRoot(), "db", "schema.sql"));
            // GO separates batches for SQL tools and is not T-SQL, so the script is split on lines
            // holding only GO, in any case; Multiline makes ^ and $ match at each line.
            foreach (string batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim().Length == 0) continue;
                Execute(database, batch);
                Match m = Regex.Match(batch, @"CREATE\s+TABLE\s+dbo\.(\w+)", RegexOptions.IgnoreCase);
                // Both databases run the same script, so the Contains check keeps each name once.
                if (m.Success && !Tables.Contains(m.Groups[1].Value)) Tables.Add(m.Groups[1].Value);
            }
        }

        private static string RepoRoot()
        {
            // Walks up from the test binaries to the folder holding Backend.sln; if no ancestor
            // holds it, GetDirectoryName reaches null and Path.Combine throws.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Backend.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>
        /// Empty tables, empty cache, and the settings back to mode "2".
        /// </summary>
        public static void Reset()
        {
            // Only HRServer is emptied; HL tables keep what tests put there.
            foreach (string table in Tables) Execute("HRServer", "DELETE FROM dbo." + table);
            List<string> keys = new List<string>();
            // Keys are copied first so the cache is not changed while it is being enumerated.
            foreach (System.Collections.DictionaryEntry e in HttpRuntime.Cache) keys.Add((string)e.Key);
            foreach (string key in keys) HttpRuntime.Cache.Remove(key);
            // Only SiteAndAttendance is restored; other keys changed through Set keep their
            // values.
            Set("SiteAndAttendance", "2");
        }

        public static void Set(string key, string value)
        {
            Settings[key] = value;
            WriteSettings();
            // Drops any value cached under the setting's name, so the next read goes to the new
            // file.
            HttpRuntime.Cache.Remove(key);
        }

        private static void WriteSettings()
        {
            // A new file each time: the configuration system drops what it read when its file changes.
            string file = Path.Combine(Dir, "tests" + ++configVersion + ".config");
            using (StreamWriter w = new StreamWriter(file))
            {
                w.WriteLine("<?xml version=\"1.0\"?><configuration><appSettings>");
                foreach (KeyValuePair<string, string> s in Settings)
                    w.WriteLine("<add key=\"{0}\" value=\"{1}\"/>", s.Key, System.Security.SecurityElement.Escape(s.Value));
                w.WriteLine("</appSettings><connectionStrings><add name=\"ConnectionString_HL\" connectionString=\"{0}\"/></connectionStrings></configuration>", ConnectionString("HL"));
            }
            // Under Mono the test host's own .config is the application's, APP_CONFIG_FILE is not
            // read, and System.Web puts its own configuration system in place on first use; so once
            // System.Web is up, a configuration system over this file is put in its place.
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
            // ClientConfigurationSystem holds its configuration in the private cfg field. Putting
            // it into ConfigurationManager's static configSystem makes later AppSettings and
            // ConnectionStrings reads come from this file.
            Type type = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
            object system = Activator.CreateInstance(type, true);
            type.GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(system, config);
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, system);
        }

        /// <summary>
        /// Runs one statement with @p0, @p1, ... bound to the arguments.
        /// </summary>
        public static int Execute(string database, string sql, params object[] args)
        {
            using (SqlConnection c = new SqlConnection(ConnectionString(database)))
            using (SqlCommand cmd = Command(c, sql, args))
            {
                c.Open();
                // Returns the number of rows the statement affected.
                return cmd.ExecuteNonQuery();
            }
        }

        public static int Exec(string sql, params object[] args)
        {
            return Execute("HRServer", sql, args);
        }

        public static DataTable Query(string sql, params object[] args)
        {
            using (SqlConnection c = new SqlConnection(ConnectionString("HRServer")))
            using (SqlCommand cmd = Command(c, sql, args))
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                DataTable dt = new DataTable();
                // Fill opens and closes the connection itself.
                da.Fill(dt);
                return dt;
            }
        }

        private static SqlCommand Command(SqlConnection c, string sql, object[] args)
        {
            SqlCommand cmd = new SqlCommand(sql, c);
            // A null argument becomes DBNull.Value, because SqlClient sends a parameter whose
            // Value is null as not supplied; for example, Exec("... @p0", t) binds t to @p0.
            for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return cmd;
        }
    }

    /// <summary>
    /// As the collection fixture, Database is built by xUnit once before the first "db" test, which
    /// runs the static constructor; classes in one collection never run in parallel.
    /// </summary>
    [CollectionDefinition("db")]
    public class DatabaseCollection : ICollectionFixture<Database>
    {
    }
}
