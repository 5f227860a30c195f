using System;
using System.Collections;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Runtime.Serialization;
using Microsoft.Win32;
using Belronor.WiFiOwl.ScheduledTasks;

namespace Controller
{
    /// <summary>
    /// The object ControllerService publishes over remoting (ControllerService.exe.config) for the
    /// web application: it runs processes, writes the registry, and reaches SQL Server and the
    /// scheduled tasks from the service's process. Windows Installer does not exist here, so its
    /// members find no product installed.
    /// </summary>
    public class Controller : MarshalByRefObject
    {
        /// <summary>
        /// Results by name; static, because remoting may serve each call with another object.
        /// </summary>
        private static Hashtable s_results = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Runs the file, waits for it and returns its exit code; the result is kept under the
        /// file name.
        /// </summary>
        public int RunProcess(string fileName, string arguments)
        {
            ProcessResult result = new ProcessResult();
            result.startTime = DateTime.Now;
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments);
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                result.exitCode = process.ExitCode;
            }
            result.finishTime = DateTime.Now;
            result.description = string.Format("{0} {1} exited with code {2}", fileName, arguments, result.exitCode);
            s_results[fileName] = result;
            return result.exitCode;
        }

        public bool haveResult(string name)
        {
            return s_results.ContainsKey(name);
        }

        /// <summary>
        /// Null when nothing has finished under this name.
        /// </summary>
        public ProcessResult getResult(string name)
        {
            return (ProcessResult)s_results[name];
        }

        public bool IsRelatedProductInstalled(string upgradeCode)
        {
            return false;
        }

        /// <summary>
        /// No related product is installed, so nothing is removed; under resultName the result
        /// says so.
        /// </summary>
        public void UninstallRelatedProducts(string upgradeCode, bool wait, string resultName = null)
        {
            if (resultName == null)
                return;
            ProcessResult result = new ProcessResult();
            result.startTime = result.finishTime = DateTime.Now;
            result.description = "No product with upgrade code " + upgradeCode + " is installed";
            s_results[resultName] = result;
        }

        /// <summary>
        /// Throws 1601: the Windows Installer service cannot be reached.
        /// </summary>
        public void InstallProduct(string packagePath, string arguments)
        {
            throw new InstallationException(1601, "Windows Installer does not exist on this system; " + packagePath + " was not installed");
        }

        /// <summary>
        /// Throws 1605: the product is not installed.
        /// </summary>
        public void UninstallProduct(string packagePath, string arguments, bool wait)
        {
            throw new InstallationException(1605, "The product of " + packagePath + " is not installed");
        }

        public void RunUninstaller(string upgradeCode, string directory)
        {
            throw new InstallationException(1605, "No product with upgrade code " + upgradeCode + " is installed");
        }

        /// <summary>
        /// hive is a RegistryHive name, e.g. "ClassesRoot"; an empty valueName sets the default
        /// value.
        /// </summary>
        public void writeRegistryValue(string hive, string keyName, string valueName, string value)
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey((RegistryHive)Enum.Parse(typeof(RegistryHive), hive), RegistryView.Default).CreateSubKey(keyName))
                key.SetValue(valueName, value);
        }

        public TaskCollection createScheduledTasksCollection()
        {
            return new TaskCollection();
        }

        /// <summary>
        /// The first connection string that opens the database from this process: the configured
        /// one's login on the given server and database, then Windows authentication; null if none
        /// opens.
        /// </summary>
        public string GetWorkingConnectionString(string server, string database)
        {
            SqlConnectionStringBuilder configured = new SqlConnectionStringBuilder(ConfigurationManager.AppSettings["connectionString"] ?? "");
            configured.DataSource = server;
            configured.InitialCatalog = database;
            SqlConnectionStringBuilder windows = new SqlConnectionStringBuilder();
            windows.DataSource = server;
            windows.InitialCatalog = database;
            windows.IntegratedSecurity = true;
            foreach (SqlConnectionStringBuilder candidate in new SqlConnectionStringBuilder[] { configured, windows })
            {
                try
                {
                    using (SqlConnection connection = new SqlConnection(candidate.ConnectionString))
                        connection.Open();
                    return candidate.ConnectionString;
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Throws unless the connection's login is in the sysadmin server role, the rights the web
        /// application grants (DatabaseInstaller.createDdlAdmin).
        /// </summary>
        public void SystemHasSqlRights(string connectionString)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                if (!1.Equals(new SqlCommand("SELECT IS_SRVROLEMEMBER('sysadmin')", connection).ExecuteScalar()))
                    throw new ApplicationException("The login has no sysadmin rights on " + connection.DataSource);
            }
        }

        /// <summary>
        /// The SQL Server of the configured connection string. SQL-DMO does not exist here, so
        /// sqlDmoIsRun stays false.
        /// </summary>
        public ArrayList discoverSQLServers(bool useSqlDmo, ref bool sqlDmoIsRun)
        {
            ArrayList servers = new ArrayList();
            string configured = ConfigurationManager.AppSettings["connectionString"];
            if (configured != null)
                servers.Add(new SqlConnectionStringBuilder(configured).DataSource);
            return servers;
        }
    }

    /// <summary>
    /// What a finished process left: exit code, description, and when it started and finished.
    /// </summary>
    [Serializable]
    public class ProcessResult
    {
        public int exitCode;
        public string description;
        public DateTime startTime;
        public DateTime finishTime;
    }

    /// <summary>
    /// A Windows Installer error; Code is its number (1618: another installation is in progress).
    /// </summary>
    [Serializable]
    public class InstallationException : ApplicationException
    {
        public InstallationException(int code, string message) : base(message)
        {
            Code = code;
        }

        protected InstallationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Code = info.GetInt32("Code");
        }

        public int Code { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Code", Code);
        }
    }
}
