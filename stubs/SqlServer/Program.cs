// Stands in for Microsoft SQL Server, which the product reaches through System.Data.SqlClient and which cannot be
// had here. It listens on 127.0.0.1 for TDS 7.4 (Tds.cs), runs the T-SQL the product sends (Parse.cs, Engine.cs)
// and keeps each database in a SQLite file (Translate.cs, Functions.cs, Types.cs) under the data folder.
// Settings: --port N (or SQLSERVER_STANDIN_PORT, default 1433), --data DIR (or SQLSERVER_STANDIN_DATA,
// default /var/tmp/sqlserver-standin). Any SQL login is accepted, and so is any Windows (SSPI, NTLM) login.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
	static class Program
	{
		static int Main(string[] args)
		{
			string port = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PORT") ?? "1433";
			string data = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_DATA") ?? "/var/tmp/sqlserver-standin";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--port") port = args[i + 1];
				else if (args[i] == "--data") data = args[i + 1];
				else { Console.Error.WriteLine("usage: SqlServerStandIn [--port N] [--data DIR]"); return 2; }
			}
			Directory.CreateDirectory(data);
			Session.DataDir = Path.GetFullPath(data);
			if (Session.DbPath("master") == null) Session.CreateDb("master");
			var listener = new TcpListener(IPAddress.Loopback, int.Parse(port));
			listener.Start();
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port + ", data in " + Session.DataDir);
			while (true)
			{
				var c = listener.AcceptTcpClient();
				c.NoDelay = true;
				new Thread(new Tds(c).Serve) { IsBackground = true }.Start();
			}
		}
	}
}
