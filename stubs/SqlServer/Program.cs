// Stand-in for Microsoft SQL Server, for the tests and the example only; it is not SQL Server.
// Usage: mono SqlServerStandIn.exe <port> [dataDir]   (listens on 127.0.0.1 until killed)
using System;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe <port> [dataDir]");
                return 2;
            }
            var server = new Server(port, args.Length > 1 ? args[1] : "sqlserver-data");
            server.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{server.Port}, data in {server.DataDir}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
