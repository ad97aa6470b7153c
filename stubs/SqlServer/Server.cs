// Stand-in for Microsoft SQL Server, for the tests and the example only; it is not SQL Server.
// Listens on a loopback port and serves each client connection on its own thread; every
// database name is one SQLite file under the data directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public class Server
    {
        readonly int port;
        readonly List<Session> sessions = new List<Session>();
        TcpListener listener;

        /// <summary>Serializes all statement execution, so SQLite sees one writer at a time.</summary>
        internal readonly object Gate = new object();

        public string DataDir { get; }
        /// <summary>The port listened on (useful when 0 was asked for).</summary>
        public int Port { get; private set; }
        /// <summary>Set to write each request to standard error (also by the environment variable SQLSTANDIN_LOG=1).</summary>
        public bool Verbose { get; set; } = Environment.GetEnvironmentVariable("SQLSTANDIN_LOG") == "1";

        public Server(int port, string dataDir)
        {
            this.port = port;
            DataDir = Path.GetFullPath(dataDir ?? Path.Combine(Path.GetTempPath(), "sqlserver-standin-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>Starts listening on 127.0.0.1 and returns; each connection is served on its own thread.</summary>
        public void Start()
        {
            Directory.CreateDirectory(DataDir);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "sql-standin-accept" }.Start();
        }

        public void Stop()
        {
            try { listener?.Stop(); } catch (SocketException) { }
            Session[] open; lock (sessions) open = sessions.ToArray();
            foreach (var s in open) s.Close();
        }

        void Accept()
        {
            while (true)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); } catch (Exception) { return; }
                c.NoDelay = true;
                var s = new Session(this, c);
                lock (sessions) sessions.Add(s);
                new Thread(s.Serve) { IsBackground = true, Name = "sql-standin-session" }.Start();
            }
        }

        internal void Forget(Session s) { lock (sessions) sessions.Remove(s); }

        internal static string Safe(string db) => new string(db.Select(ch => char.IsLetterOrDigit(ch) && ch < 128 ? char.ToLowerInvariant(ch) : '_').ToArray());

        internal string FileFor(string db) => Path.Combine(DataDir, Safe(db) + ".db");

        internal void Log(string s) { if (Verbose) Console.Error.WriteLine("[sql-standin] " + s); }
    }
}
