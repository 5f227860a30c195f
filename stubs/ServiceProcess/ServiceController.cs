// Stand-in, not product code, for System.ServiceProcess.ServiceController: Mono has no Windows service control
// manager. Compiled into the projects that call it, it takes the place of Mono's type there (the enums stay Mono's).
// Only the members 003, 004 and 015 call. Installed services: the ControllerService, run by mono-service from the
// application's bin (running while the pid in its lock file ../logs/ControllerService.lock is alive), and the SQL
// Server stand-in as the default instance's service MSSQLSERVER (running while the pid in its pid file is alive).
// The ControllerService is Running once it serves: its pid is alive and its remoting channel (the "tcp server"
// channel of ControllerService.exe.config) takes connections; before that it is StartPending.
// Any other name fails as Windows does for a service that isn't installed.
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml;

namespace System.ServiceProcess
{
	internal class ServiceController
	{
		const string controllerName = "WiFiOwlControllerService";
		const string sqlName = "MSSQLSERVER";

		string name;

		public ServiceController(string name)
		{
			this.name = name;
		}

		public string ServiceName { get { return name; } }

		public ServiceType ServiceType { get { checkInstalled(); return ServiceType.Win32OwnProcess; } }

		public static ServiceController[] GetServices()
		{
			return new ServiceController[] { new ServiceController(controllerName), new ServiceController(sqlName) };
		}

		bool isController { get { return name.StartsWith(controllerName, StringComparison.OrdinalIgnoreCase); } }

		void checkInstalled()
		{
			if (!isController && !String.Equals(name, sqlName, StringComparison.OrdinalIgnoreCase))
				throw new InvalidOperationException(String.Format("Service {0} was not found on computer '.'.", name));
		}

		// the web application's bin, or the folder of the program itself
		static string binDir
		{
			get
			{
				string bin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");
				return Directory.Exists(bin) ? bin : AppDomain.CurrentDomain.BaseDirectory;
			}
		}

		string pidFile
		{
			get
			{
				if (isController)
					return Path.GetFullPath(Path.Combine(binDir, "..", "logs", "ControllerService.lock"));
				return "/tmp/sqlserver-standin-" + (Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PORT") ?? "1433") + ".pid";
			}
		}

		int pid
		{
			get
			{
				int id;
				return File.Exists(pidFile) && Int32.TryParse(File.ReadAllText(pidFile).Trim(), out id) && Directory.Exists("/proc/" + id) ? id : 0;
			}
		}

		public ServiceControllerStatus Status
		{
			get
			{
				checkInstalled();
				if (pid == 0)
					return ServiceControllerStatus.Stopped;
				return !isController || serves ? ServiceControllerStatus.Running : ServiceControllerStatus.StartPending;
			}
		}

		// the service's remoting channel takes connections
		bool serves
		{
			get
			{
				XmlDocument config = new XmlDocument();
				config.Load(Path.Combine(binDir, "ControllerService.exe.config"));
				XmlElement channel = (XmlElement)config.SelectSingleNode("//channel[@ref='tcp server']");
				try
				{
					using (TcpClient client = new TcpClient())
						client.Connect(channel.GetAttribute("bindTo"), Int32.Parse(channel.GetAttribute("port")));
					return true;
				}
				catch (SocketException)
				{
					return false;
				}
			}
		}

		public void Start()
		{
			checkInstalled();
			if (!isController)
				throw new InvalidOperationException(String.Format("Cannot start service {0} on computer '.'.", name));
			if (pid != 0)
				throw new InvalidOperationException(String.Format("An instance of the service {0} is already running.", name));
			Directory.CreateDirectory(Path.GetDirectoryName(pidFile));
			ProcessStartInfo psi = new ProcessStartInfo("mono-service", "-l:\"" + pidFile + "\" ControllerService.exe");
			psi.UseShellExecute = false;
			psi.WorkingDirectory = binDir;
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process p = Process.Start(psi))
				p.WaitForExit();
		}

		public void Stop()
		{
			checkInstalled();
			if (!isController)
				throw new InvalidOperationException(String.Format("Cannot stop service {0} on computer '.'.", name));
			int id = pid;
			if (id == 0)
				throw new InvalidOperationException(String.Format("The service {0} has not been started.", name));
			using (Process p = Process.Start(new ProcessStartInfo("kill", id.ToString()) { UseShellExecute = false }))
				p.WaitForExit();
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus)
		{
			WaitForStatus(desiredStatus, TimeSpan.MaxValue);
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
		{
			DateTime start = DateTime.Now;
			while (Status != desiredStatus)
			{
				if (timeout != TimeSpan.MaxValue && DateTime.Now - start > timeout)
					throw new System.ServiceProcess.TimeoutException("Time out has expired and the operation has not been completed.");
				Thread.Sleep(250);
			}
		}
	}
}
