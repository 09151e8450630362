// SQL Server stand-in: a small TDS server on 127.0.0.1 that keeps each database (the connection
// string's Initial Catalog) in its own SQLite file and runs the T-SQL it receives on SQLite.
// It is not SQL Server; it speaks only the part of TDS and T-SQL that this library's code sends.
//
//   SqlServerStandIn <port> --data <folder> --schema <script.sql> [--load <database>=<script.sql>]...
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            string dataFolder = null, schema = null;
            var loads = new List<string>();
            for (var i = 1; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": dataFolder = args[i + 1]; break;
                    case "--schema": schema = args[i + 1]; break;
                    case "--load": loads.Add(args[i + 1]); break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }

            var databases = new Databases(dataFolder, schema);
            foreach (var load in loads)
            {
                var parts = load.Split(new[] { '=' }, 2);
                databases.LoadScript(parts[0], parts[1]);
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new Session(client, databases).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
