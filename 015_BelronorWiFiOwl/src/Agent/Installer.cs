/*
 * Installs and removes products, mostly through a controller object obtained from Manager, and
 * asks Windows Installer for product state. Install builds an MSI property string and hands it to
 * RunInstallerSocket, which calls the controller. When that call fails, RunInstallerSocket adds
 * the Application event-log errors written during the attempt to the message. Remove(source)
 * instead runs msiexec directly and turns a non-zero exit code into system message text through
 * GetErrorMessage. IsInstalled queries the WindowsInstaller.Installer COM object, optionally while
 * impersonating a user, and ExecuteProcessWithLogon starts a process under other credentials
 * through Win32 calls and waits for its exit code.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Principal;

namespace Belronor.WiFiOwl.Agent
{
	public class Installer
	{	
		
		[DllImport("kernel32.dll", CharSet=CharSet.Unicode)] private static extern int FormatMessage(
			int dwFlags, ref IntPtr lpSource, int dwMessageId,
			int dwLanguageId, ref string lpBuffer, int nSize,
			out IntPtr Arguments);

		/// <summary>
		/// Managed layout of the Win32 STARTUPINFO structure passed to CreateProcessWithLogonW;
		/// only cb is set here, and every other field stays zero or null.
		/// </summary>
		private struct StartupInfo
		{
			public int    cb;
			public string lpReserved;
			public string lpDesktop;
			public string lpTitle;
			public int    dwX;
			public int    dwY;
			public int    dwXSize;
			public int    dwYSize;
			public int    dwXCountChars;
			public int    dwYCountChars;
			public int    dwFillAttribute;
			public int    dwFlags;
			public Int16  wShowWindow;
			public Int16  cbReserved2;
			public IntPtr lpReserved2;
			public IntPtr hStdInput;
			public IntPtr hStdOutput;
			public IntPtr hStdError;
		}

		/// <summary>
		/// Receives the handles and ids of the created process; both handles belong to the caller
		/// and must be closed, as ExecuteProcessWithLogon does.
		/// </summary>
		private struct ProcessInfo
		{
			public IntPtr hProcess;
			public IntPtr hThread;
			public int    ProcessId;
			public int    ThreadId;
		}

		[DllImport("Advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)] 
		private static extern Int32 CreateProcessWithLogonW(
			string login,
			string domain, 
			string password,
			Int32 logonFlags,
			IntPtr applicationName,
			string commandLine, 
			Int32 dwCreationFlags, 
			IntPtr lpEnvironment,
			IntPtr lpszCurrentDir, 
			ref StartupInfo si,
			out ProcessInfo pi);

		[DllImport("Kernel32.dll")] private static extern Int32 CloseHandle(IntPtr handle);
		[DllImport("kernel32.dll")] private static extern Int32 WaitForSingleObject(IntPtr handle, Int32 timeout);
		[DllImport("kernel32.dll")] private static extern Int32 GetExitCodeProcess(IntPtr handle, out Int32 code);

		public Installer()
		{
		}

		public static void Install(string source, string target, string url, string guid, string login, string domain, string password)
		{
			string strargs = "";
			// TARGETDIR is added only when a target is given. For example, target C:\App, url u
			// and guid G give TARGETDIR="C:\App" COREURL="u" GUID=G ALLUSERS=1, with guid inserted
			// as is and without quotes.
			if(target != null)
				strargs += "TARGETDIR=\"" + EscapeMsiValue(target) + "\" ";
			strargs += "COREURL=\"" + EscapeMsiValue(url) + "\" GUID=" + guid + " ALLUSERS=1";
            RunInstallerSocket(source, strargs, true, true);
		}

		/// <summary>
		/// Doubles every double quote so the value can sit inside a quoted MSI property, so a"b
		/// becomes a""b; null passes through unchanged.
		/// </summary>
		private static string EscapeMsiValue(string value)
		{
			if (value == null)
				return value;
			return value.Replace("\"", "\"\"");
		}

		public static void UninstallMain(bool removeDataBase)
		{
            Manager.PingControllerService();
            Controller.Controller controller = Manager.getController();
            // Both branches read WiFiUpgradeCode from app settings; the else branch passes this
            // application's base directory instead of a property string.
            if (removeDataBase)
            {
                // Removing the database passes the connection string as DBREMOVE.
                controller.UninstallRelatedProducts(
                    ConfigurationSettings.AppSettings["WiFiUpgradeCode"],
                    false,
                    string.Format(" DBREMOVE=\"{0}\"", ConfigurationSettings.AppSettings["connectionString"]));
            }
            else
            {
                controller.RunUninstaller(
                    ConfigurationSettings.AppSettings["WiFiUpgradeCode"],
                    AppDomain.CurrentDomain.BaseDirectory);
            }
        }

        private static void RunInstallerSocket(string source, string args, bool install, bool wait)
        {
            Controller.Controller controller = Manager.getController();
            // The start time is taken before the call so that the catch block can pick only
            // event-log entries written during this attempt.
            DateTime start = DateTime.Now;

            try
            {
                if (install)
                {
                    controller.InstallProduct(source, args);
                }
                else
                {
                    controller.UninstallProduct(source, args, wait);
                }
            }
            catch (Exception exc)
            {
                string sMess = exc.Message;

                DateTime stop = DateTime.Now;
                // output "Application" event log for error messages
                EventLog el = new EventLog("Application");
                // Every entry in the Application log is scanned. Each Error entry whose
                // TimeWritten falls between start and stop is appended on a new line, and the
                // combined text is thrown as a new ApplicationException in place of the original
                // exception object.
                foreach (EventLogEntry en in el.Entries)
                {
                    if (en.TimeWritten >= start && en.TimeWritten <= stop)
                    {
                        if (en.EntryType == EventLogEntryType.Error)
                        {
                            sMess = string.Format("{0}\r\n{1}", sMess, en.Message);
                        }
                    }
                }
                throw new ApplicationException(sMess);
            }
        }

        public static void Install(string source, string target, string url, string guid)
        {
        }

		public static void Remove(string source, string login, string domain, string password)
		{
            // Removal goes through the controller with REMOVE=ALL and waits for completion.
            RunInstallerSocket(source, "REMOVE=ALL", false, true);
		}

		public static void Remove(string source)
		{
			// msiexec /x removes the package at source with basic UI (/qb), and WaitForExit blocks
			// until msiexec ends.
			Process p = Process.Start("msiexec", "/x \"" + EscapeMsiValue(source) + "\" /qb");
			p.WaitForExit();
			int code = p.ExitCode;
			if(code != 0)
			{
				// A non-zero exit code becomes its system message text; if FormatMessage cannot
				// format that code, GetErrorMessage throws its own exception instead.
				throw new ApplicationException(GetErrorMessage(code));
			}
		}

		public static bool IsInstalled(IPrincipal user)
		{
			WindowsImpersonationContext imp = null;
			// Impersonation starts only for a non-null user, whose identity must be a
			// WindowsIdentity for the cast to succeed. The outer finally undoes it even when COM
			// creation or the query throws.
			if(user != null)
				imp = ((WindowsIdentity)user.Identity).Impersonate();
			try
			{
				Type productType = Type.GetTypeFromProgID("WindowsInstaller.Installer");
				object installer = Activator.CreateInstance(productType);
				try
				{
                    // ProductState returns -1 (INSTALLSTATE_UNKNOWN) when the product code is
                    // unknown to Windows Installer; any other value counts as installed here.
                    object state = productType.InvokeMember("ProductState", BindingFlags.InvokeMethod, null, installer, new object[] { "{9F26080F-2C21-4F43-93A7-D0A7BB005EA0}" });
                    int p = (int)state;
                    return p != -1;
				}
				finally
				{
					if(installer != null)
					{
						// The COM object is released explicitly as soon as the query is done
						// rather than waiting for garbage collection.
						Marshal.ReleaseComObject(installer);
						installer = null;
					}
				}
			}
			finally
			{
                if (imp != null)
                {
                    imp.Undo();
                }
			}
		}

		public static bool IsInstalled()
		{
			Type productType = Type.GetTypeFromProgID("WindowsInstaller.Installer");
			object installer = Activator.CreateInstance(productType);
			try
			{
				object state = productType.InvokeMember("ProductState", BindingFlags.InvokeMethod, null, installer, new object[] { "{9F26080F-2C21-4F43-93A7-D0A7BB005EA0}" });
				int p = (int)state;
				return p != -1;
			}
			finally
			{
				if(installer != null)
				{
					Marshal.ReleaseComObject(installer);
					installer = null;
				}
			}
		}

		
		/// <summary>
		/// Same check as the fixed-code overloads, but for any product code the caller passes.
		/// </summary>
		public static bool IsInstalled(string produtCode)
		{
			Type productType = Type.GetTypeFromProgID("WindowsInstaller.Installer");
			object installer = Activator.CreateInstance(productType);
			try
			{
				object state = productType.InvokeMember("ProductState", BindingFlags.InvokeMethod, null, installer, new object[] { produtCode });
				int p = (int)state;
				return p != -1;
			}
			finally
			{
				if(installer != null)
				{
					Marshal.ReleaseComObject(installer);
					installer = null;
				}
			}
		}

		private static string GetErrorMessage(int errorCode)
		{
			const int FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
			const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
			const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

			int messageSize = 255;
			string lpMsgBuf = "";
			// ALLOCATE_BUFFER lets the system allocate the message buffer, FROM_SYSTEM looks the
			// code up in the system message table, and IGNORE_INSERTS leaves %n placeholders
			// unexpanded.
			int dwFlags = FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS;

			IntPtr ptrlpSource = IntPtr.Zero;
			IntPtr prtArguments = IntPtr.Zero;
			int retVal = 0;
			retVal = FormatMessage(dwFlags, ref ptrlpSource, errorCode, 0, ref lpMsgBuf, messageSize, out prtArguments);
			// FormatMessage returns the number of characters written, so 0 means no text could be
			// produced for the code.
			if (0 == retVal)
			{
				throw new Exception("Failed to format message for error code " + errorCode + ". ");
			}
			return lpMsgBuf;
		}

		public static int ExecuteProcessWithLogon(string commandLine, string login, string domain, string password)
		{
			StartupInfo si = new StartupInfo();
			// cb must hold the structure's size before the call, as the Win32 API requires.
			si.cb = Marshal.SizeOf(si);

			ProcessInfo pi = new ProcessInfo();
			int ret = CreateProcessWithLogonW(login, domain, password, 
				1/*LOGON_WITH_PROFILE*/, IntPtr.Zero, commandLine, 
				0, IntPtr.Zero, IntPtr.Zero, ref si, out pi);
			// CreateProcessWithLogonW returns 0 on failure; SetLastError=true on the import is
			// what makes GetLastWin32Error meaningful here.
			if(ret == 0) throw new ApplicationException("Can't run installation process. "+GetErrorMessage(Marshal.GetLastWin32Error()));
			// The thread handle is not needed and is closed at once; the process handle is kept so
			// the code can wait on it and read the exit code.
			CloseHandle(pi.hThread);
			// A timeout of -1 (INFINITE) blocks until the process exits.
			WaitForSingleObject(pi.hProcess, -1);
			int exitcode;
			GetExitCodeProcess(pi.hProcess, out exitcode);
			CloseHandle(pi.hProcess);
			return exitcode;
		}

	}
}
