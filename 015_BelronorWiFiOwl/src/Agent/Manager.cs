/*
 * Drives the local Wi-Fi agent's lifecycle: installs and removes its MSI package, reports its
 * state and deployment progress, grants SQL rights, and collects log files into a zip. Package,
 * process and SQL work goes through a Controller proxy, which getController creates fresh on each
 * call. Most entry points first call PingControllerService so the Controller Windows service is
 * running before the proxy is used. Agent state is kept in the site's WifiAgent member instance,
 * whose Status, IP and host attributes are rewritten before and after each install or uninstall.
 * The asynchronous spider uninstall is tied together by the result key "spider-uninstall":
 * UndeploySpiderBegin starts it, IsProcessFinished polls it, and UndeploySpiderEnd reads the
 * result.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.ServiceProcess;
using System.Xml;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;

using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.UI.Setup;

namespace Belronor.WiFiOwl.Agent
{
	using global::Controller;
	/// <summary>
	/// Encapsulates logic specific to local agent
	/// </summary>
	public class Manager
	{

        private Config.ICfgContext Ctx = new FullContext(new Model.ModelProduct(), new DbApi.Database(), new Config.Configuration(), null, null, null);

		/// <summary>
		/// A proxy object that communicates with the Controller service
		/// </summary>
		public static Controller getController()
		{
			// A new proxy is built on every call, so the timeout set below applies only to the
			// instance returned here.
			Controller controller = new Controller();

            // set the connection timeout
            try
            {
                IDictionary properties = System.Runtime.Remoting.Channels.ChannelServices.GetChannelSinkProperties(controller); // The channel has at this point the timeout attribute and we set its
                properties["timeout"] = (Int32)60 * 1000;  // default value to 60 seconds (works as milliseconds)
            }
            catch (Exception e)
            {
                // A failure to read or set the channel properties is logged as a warning only, and
                // the proxy is still returned with whatever timeout the channel already had.
                Log.writeException(LogLevel.WARNING, e);
            }

			return controller;

		}
			
		/// <summary>
		/// Determines whether specified software is installed
		/// </summary>
		/// <param name="status">status of installed product</param>
		/// <returns>true, if product is installed, false - otherwise</returns>
		private static bool IsInstalled(string status) 
		{
			// Null, empty, "3" and "8" count as not installed; DeployAgentLocally writes "3" or
			// "8" into the Status attribute before installing, so a half-finished deployment reads
			// as not installed here.
			return (status!=null && status != "" && 
				status != "3" && 
				status != "8");
		}



        /// <summary>
        /// Only FileName and Arguments are forwarded to the Controller; other ProcessStartInfo
        /// settings such as working directory or environment do not reach the process. The
        /// Controller's int result is returned unchanged.
        /// </summary>
        public static int RunProcess(ProcessStartInfo pinfo)
        {
            Controller controller = getController();
            return controller.RunProcess(pinfo.FileName, pinfo.Arguments);
        }

        static string GetControllerConnectionString()
        {
            XmlDocument document = new XmlDocument();
            // The "_move_af" app setting picks the folder that holds ControllerService.exe.config:
            // exactly "true" selects af\ and any other value, including a missing key, selects
            // bin\.
            if (ConfigurationSettings.AppSettings["_move_af"] == "true")
            {
                document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"af\ControllerService.exe.config"));
            }
            else
            {
                document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"bin\ControllerService.exe.config"));
            }
            // The XPath selects the value attribute of the appSettings add element whose key is
            // connectionString; if no such element exists, add is null and reading Value throws.
            XmlNode add = document.SelectSingleNode("configuration/appSettings/add/@value[../@key='connectionString']");
            return add.Value;
        }

		public static bool IsLocalAgentInstalled()
		{
            // Unlike IsLocalAgentInstalledFull, this variant first makes sure the Controller
            // service is running, so the remote call does not fail on a stopped service.
            PingControllerService();
            Controller controller = getController();
            return controller.IsRelatedProductInstalled( ProductEnvironment.SpiderUpgradeCode ); 
		}

        public static bool IsLocalAgentInstalledFull()
        {
            Controller controller = getController();
            return controller.IsRelatedProductInstalled(ProductEnvironment.SpiderUpgradeCode); 
        }

		public static bool shouldUpdateSpider()
		{
            // Compares the product code registered for the spider upgrade code with the product
            // code inside the bundled MSI; a null installed code (nothing installed) never equals
            // the MSI code, so an update is requested.
            string installedCode = Versions.getInstalledProductCode(ProductEnvironment.SpiderUpgradeCode);
			string msiCode =
                Versions.getMsiProductCode(Path.Combine( AppDomain.CurrentDomain.BaseDirectory, String.Format(@"agent\spider\windows\{0}", "wifiowlagent.msi") ) );

            Log.write(LogLevel.DEBUG, "spider codes: {0} {1}", installedCode, msiCode);
            // The || short-circuits, so the service is only started when the codes match. An
            // update is then requested only if that start fails.
            return installedCode != msiCode || !tryStartService(ProductEnvironment.SpiderServiceName);
		}

        private static bool tryStartService(string name)
        {
            try
            {
                ServiceController sc = new ServiceController(name);
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    sc.Start();
                    // Waits up to three minutes; a timeout throws, is caught below, and makes the
                    // method return false. An already running service returns true without any
                    // wait.
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(3));
                }
                return true;
            }
            catch (Exception e)
            {
                Log.writeException(LogLevel.ERROR, e);
            }
            return false;
        }


        public static bool UndeploySpiderBegin()
        {
            PingControllerService();
            Controller controller = getController();
            if (controller.IsRelatedProductInstalled(ProductEnvironment.SpiderUpgradeCode))
            {
                Log.writeStart(LogLevel.ERROR, "Undeploying spider");
                // The trailing key names the asynchronous uninstall so that IsProcessFinished and
                // UndeploySpiderEnd can find its result later with the same string.
                controller.UninstallRelatedProducts(ProductEnvironment.SpiderUpgradeCode, false, "spider-uninstall");
                return true;
            }

            return false;
        }


        public static void UndeploySpiderEnd()
        {
            PingControllerService();
            Controller controller = getController();

            // Must run after UndeploySpiderBegin has started the "spider-uninstall" process and it
            // has finished.
            ProcessResult process = controller.getResult("spider-uninstall");
            // Exit codes 0 and 3010 are both treated as success; any other code raises an error
            // that carries the process description followed by Application-log errors written
            // between the process start and finish times.
            if (process.exitCode != 0 && process.exitCode != 3010)
            {
                throw new ApplicationException(
                    process.description + getApplicationErrorLog(process.startTime, process.finishTime)
                    );
            }
            Log.writeOk(LogLevel.ERROR, "Undeploying spider");
        }

        static void RestartController()
        {
            ServiceController sc = new ServiceController(ProductEnvironment.ControllerServiceName);
            // Stops the service unless it is already stopped, then waits with no timeout for the
            // stopped state before starting it again, so a service that never stops blocks this
            // call.
            if (sc.Status != ServiceControllerStatus.Stopped)
                sc.Stop();
            sc.WaitForStatus(ServiceControllerStatus.Stopped);
            if (sc.Status != ServiceControllerStatus.Running)
            {
                sc.Start();
                try
                {
                    sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 0, 60));
                }
                catch (Exception ex)
                {
                    Log.write(LogLevel.INFO, ex.ToString());
                    // A start that does not reach Running within 60 seconds is logged and turned
                    // into an ApplicationException; the original exception is not attached.
                    throw new ApplicationException("Couldn't start Wifi-Owl Controller Service");
                }
            }
        }

		/// <summary>
		/// Returns true only when rights were missing and had to be granted. Example: if the first
		/// check passes with the same connection string, nothing changes and false is returned. If
		/// it passes with a different string, that string is written to the Controller config, the
		/// service is restarted, and false is returned.
		/// </summary>
		public static bool grantSqlAccessRights(string connectionString, string user)
		{
			bool grantAdminRights = false;
            PingControllerService();
            Controller controller = getController();
			DatabaseConnectionSettings settings = new DatabaseConnectionSettings(connectionString);
            string workingConnectionString = null;
            // test current connection string
			try
			{
				// The Controller searches for a connection string that works for the given server
				// and database; a null result leaves grantAdminRights false, the same as a failed
				// check.
				workingConnectionString = controller.GetWorkingConnectionString(settings.serverName, settings.databaseName);
				if ( workingConnectionString != null )
				{
					// SystemHasSqlRights is expected to throw when rights are missing; reaching
					// the next line is what marks the check as passed.
					controller.SystemHasSqlRights(workingConnectionString);
					grantAdminRights = true;
				}
			}
			catch (SqlException e)
			{
				Log.writeException(LogLevel.ERROR, e);
				grantAdminRights = false;
			}
			catch (Exception e)
			{
				Log.writeException(LogLevel.ERROR, e);
				grantAdminRights = false;
			}

			// Passing the check with a different working string means the Controller's config is
			// out of date, so it is rewritten and the service restarted so the Controller reloads
			// its settings.
			if ( grantAdminRights && workingConnectionString != connectionString)
			{
                IDictionary dictionary = new Hashtable();
				dictionary["connectionString"] = workingConnectionString;
                if (ConfigurationSettings.AppSettings["_move_af"] == "true")
                {
                    InstallationPage.SetAppConfigKeys(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"af\ControllerService.exe.config"), dictionary);
                }
                else
                {
                    InstallationPage.SetAppConfigKeys(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"bin\ControllerService.exe.config"), dictionary);
                }
                RestartController();
				return false;
			}

			
			if (!grantAdminRights)
			{
				Log.write(LogLevel.DEBUG, "granting admin rights");
				try
				{
					// Runs only when the check failed: grants DDL admin rights to the user, then
					// repeats the same connection test below.
					Config.DatabaseInstaller.createDdlAdmin(user);	
				}
				catch (Exception e)
				{
					throw new ApplicationException(String.Format("Failed to grant access right to user '{0}'.", user), e);
				}

			    try
			    {
                    workingConnectionString = controller.GetWorkingConnectionString(settings.serverName, settings.databaseName);
                    if (workingConnectionString == null)
                    {
                        throw new ApplicationException("Can't establish connection to SQL Server");
                    }
			        controller.SystemHasSqlRights(workingConnectionString);
			    }
			    catch (Exception e)
			    {
			        // If the re-test still fails, the just-granted rights are revoked so a failed
			        // attempt leaves no extra permissions; a revoke failure is only logged, and
			        // the original error is rethrown.
			        try
			        {
			            Log.write(LogLevel.DEBUG, "revoking admin rights");
			            Config.DatabaseInstaller.revokeDdlAdmin(user);
			        }
			        catch (Exception e1)
			        {
                        Log.writeException(LogLevel.ERROR, e1);
			        }
			        throw new ApplicationException(String.Format("Failed to grant access right to user '{0}'.", user), e);
			    }
				// Same config rewrite and Controller restart as above, applied after a successful
				// grant when the working string differs from the one passed in.
				if ( workingConnectionString != connectionString)
				{
                    IDictionary dictionary = new Hashtable();
                    dictionary["connectionString"] = workingConnectionString;
                    if (ConfigurationSettings.AppSettings["_move_af"] == "true")
                    {
                        InstallationPage.SetAppConfigKeys(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"af\ControllerService.exe.config"), dictionary);
                    }
                    else
                    {
                        InstallationPage.SetAppConfigKeys(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"bin\ControllerService.exe.config"), dictionary);
                    }
                    RestartController();
				}
				return true;
			}
			return false;
		}

        public static bool IsProcessFinished(string name)
        {
            PingControllerService();
            Controller controller = getController();
            // True once the Controller holds a result for the named process, for example
            // "spider-uninstall" after UndeploySpiderBegin.
            return controller.haveResult(name);
        }

        /// <summary>
        /// Walks the whole Application event log and appends, each after a CRLF, the message of
        /// every Error entry written within [start, end] inclusive; returns an empty string when
        /// none match.
        /// </summary>
        private static string getApplicationErrorLog(DateTime start, DateTime end)
        {
            string error = "";
            System.Diagnostics.EventLog eventLog = new EventLog("Application");
            foreach (EventLogEntry entry in eventLog.Entries)
            {
                if (entry.TimeWritten >= start && entry.TimeWritten <= end && entry.EntryType == EventLogEntryType.Error)
                {
                    error = String.Format("{0}\r\n{1}", error, entry.Message);
                }
            }
            return error;
        }

        /// <summary>
        /// Only agent tasks of the site whose Mode is "core" are handled: a linked action still
        /// Running is marked Failure with the current time, and the task row is removed. Tasks in
        /// other modes are kept.
        /// </summary>
        static void closeCoreTasks(IContext context, Instance siteInst)
        {
            ArrayList list = context.Db.enumAgentTasks(new AgentTaskFactory(), siteInst.Id);

            foreach (AgentTask at in list)
            {
                if (at.Mode == "core")
                {
                    LogAction action = context.BTasks.getAction(at.ActionId);
                    if (action != null && action.Status == ActionStatus.Running)
                    {
                        context.BTasks.setActionStatus(action, ActionStatus.Failure, DateTime.Now);
                    }
                    context.Db.removeAgentTask(at.Id);
                }
            }
        }

		public static string GetCoreUrl()
		{
			XmlDocument document = new XmlDocument();
            if (ConfigurationSettings.AppSettings["_move_af"] == "true")
            {
                document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"af\ControllerService.exe.config"));
            }
            else
            {
                document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"bin\ControllerService.exe.config"));
            }

            XmlNode add = document.SelectSingleNode("configuration/appSettings/add/@value[../@key='coreUrl']");
			// The page name is appended to the configured coreUrl as-is, so a coreUrl ending in a
			// slash yields a double slash.
			string url = add.Value + "/wiFiReceivingPage.aspx";
			return url;
		}

        static string getLocalIPAddress()
        {
            // Falls back to the loopback address when the DNS lookup throws or returns no
            // addresses; otherwise the first listed address is used, whatever its family.
            string ip = "127.0.0.1";
            try
            {
                string strHostName = System.Net.Dns.GetHostName();
                System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostByName(strHostName);
                System.Net.IPAddress[] addr = hostEntry.AddressList;
                if (addr != null && addr.Length > 0)
                {
                    ip = addr[0].ToString();
                }

            }
            catch { }
            return ip;
        }

        /// <summary>
        /// Returns the id of the "Deploying agent" log action. On success the action is marked
        /// Success. On any failure an error event is added, the action is marked Failure, core
        /// tasks are closed again and the exception is rethrown.
        /// </summary>
        public static int DeployAgentLocally(IContext context, Instance siteInst, bool runDiscovery, string sLevel)
        {
            PingControllerService();
            // Stale core tasks from an earlier deployment are closed before the new task is added,
            // so the new action is the only running core task for the site.
            closeCoreTasks(context, siteInst);

            removePersist();
            // With runDiscovery the task carries a deployment element with discovery="true" and
            // the sLevel value as its type, for example type="full" for sLevel "full"; without it
            // the task payload is an empty string.
            LogAction newAction = DataReceiver.DataReceiver.addAgentTask(context, context.Db, context.BTasks, "Deploying agent", "", DateTime.Now, siteInst, new CoreTask( runDiscovery ? String.Format(@"<deployment discovery=""true"" type=""{0}""/>", sLevel) : ""));
            try
            {
                Instance instAg = context.Cfg.getMemberInstance(context, siteInst, siteInst.Class.AllMembers["WifiAgent"]);
                Attributes attributes = context.Cfg.getAttributes(context, instAg);
                bool updated;
                bool setInactive = false;
                // Before installing, current Status values "4" to "9" become "8" and remember
                // setInactive; anything else, including a missing value, becomes "3". Both are
                // values that IsInstalled treats as not installed.
                switch (attributes.getValue("Status"))
                {
                    case "4":
                    case "5":
                    case "6":
                    case "7":
                    case "8":
                    case "9":
                        {
                            attributes.setValue("Status", "8");
                            setInactive = true;
                        }
                        break;
                    default:
                        attributes.setValue("Status", "3");
                        break;
                }
                attributes.setValue("IP", "");
                attributes.setValue("HostName", "");
                attributes.setValue("HostID", "");
                // The timestamp uses the invariant culture so that getAgentStatus-style parsing
                // with CultureInfo.InvariantCulture reads it back regardless of machine locale.
                attributes.setValue("TheStatusDateTime", DateTime.Now.ToString(CultureInfo.InvariantCulture));

				context.Cfg.updateAttributesSilent(context, instAg, attributes, out updated);

                // Marks the start of the window used below to pick Application-log errors caused
                // by the install.
                DateTime installStart = DateTime.Now;

                string coreUrl = GetCoreUrl();

                try
                {
                    String currentPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace('/', '\\'), String.Format(@"agent\Spider\windows\{0}", "wifiowlagent.msi"));
                    // REBOOT=ReallySuppress prevents the package from restarting the machine; the
                    // site GUID and core URL are passed as public MSI properties for the agent to
                    // use.
                    string args = String.Format(@"ALLUSERS=1 REBOOT=ReallySuppress COREURL=""{0}"" GUID={1}", coreUrl, siteInst.Guid.ToString());
                    Controller controller = getController();
                    InstallRetry(controller, currentPath, args);

                }
                catch (Exception ex)
                {
                    // The thrown message is the install error followed by every Application-log
                    // error written during the install window; the original exception is not
                    // attached as inner.
                    string error = ex.Message;
                    DateTime installEnd = DateTime.Now;
                    EventLog eventLog = new EventLog("Application");
                    foreach (EventLogEntry entry in eventLog.Entries)
                    {
                        if (entry.TimeWritten >= installStart && entry.TimeWritten <= installEnd && entry.EntryType == EventLogEntryType.Error)
                        {
                            error = String.Format("{0}\r\n{1}", error, entry.Message);
                        }
                    }
                    throw new ApplicationException(error);
                }


                // Attributes are re-read rather than reused, so any changes saved while the
                // install ran are not overwritten wholesale.
                attributes = context.Cfg.getAttributes(context, instAg);
                // A site that was in "4" to "9" before deployment ends at "5"; any other ends at
                // "6". Both later count as Paused in getAgentStatus and as 100 percent in
                // DeploymentProgress.
                if (setInactive)
                {
                    attributes.setValue("Status", "5");
                }
                else
                {
                    attributes.setValue("Status", "6");
                }

                attributes.setValue("IP", getLocalIPAddress());
                // HostID and HostName both get the lower-cased machine name.
                attributes.setValue("HostID", Environment.MachineName.ToLower());
                attributes.setValue("HostName", Environment.MachineName.ToLower());
                attributes.setValue("TheStatusDateTime", DateTime.Now.ToString(CultureInfo.InvariantCulture));

				context.Cfg.updateAttributesSilent(context, instAg, attributes, out updated);
			}
			catch (Exception e)
			{
				context.BTasks.addEvent(newAction, new LogEvent(newAction, EventType.CATEGORY_ERROR, "Deployment error", e.Message, DateTime.Now)); 
                context.BTasks.setActionStatus(newAction, ActionStatus.Failure, DateTime.Now);
                closeCoreTasks(context, siteInst);
				throw;
			}
			context.BTasks.setActionStatus(newAction, ActionStatus.Success, DateTime.Now);
			return newAction.Id;
		}

        public static void UndeployAgentLocally()
        {
            // Without a context or site, only the spider package is uninstalled; no attributes or
            // log actions are touched.
            UndeployAgentLocally(null, null, true, true, true);
        }

        private static void removePersist()
        {
        }

        private static void UninstallRetry(Controller controller, String code)
        {
            try
            {
                controller.UninstallRelatedProducts(code, true);
            }
            catch (InstallationException e)
            {
                // Error code 1618 gets exactly one retry after a 10-second pause; a second failure
                // propagates from the retry call. Every other installation error is rethrown
                // immediately.
                if (e.Code == 1618)
                {
                    Log.writeException(LogLevel.DEBUG, e);
                    Thread.Sleep(10000);
                    controller.UninstallRelatedProducts(code, true);
                }
                else
                {
                    throw;
                }
            }
        }

        private static void InstallRetry(Controller controller, String path, String arg)
        {
            try
            {
                controller.InstallProduct( path, arg);
            }
            catch (InstallationException e)
            {
                // Same single retry after 10 seconds for code 1618 as UninstallRetry, applied to
                // installing the package.
                if (e.Code == 1618)
                {
                    Log.writeException( LogLevel.DEBUG, e );
                    Thread.Sleep(10000);
                    controller.InstallProduct( path, arg);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// silent suppresses the "Undeploying agent" log action. With preserveMonitoringStatus,
        /// Status is remapped ("4" to "9" become "8", others "3") instead of always "3".
        /// removeSpider controls whether the package is uninstalled at all.
        /// </summary>
        public static void UndeployAgentLocally(IContext context, Instance siteInst, bool silent, bool preserveMonitoringStatus, bool removeSpider)
        {
            Log.writeStart(LogLevel.DEBUG, "Undeploying agent locally.");
            PingControllerService();
            // A null context or site skips every step that reads or writes site data; only the
            // package uninstall can still run.
            if (context != null && siteInst != null)
            {
                closeCoreTasks(context, siteInst);
            }
            Instance instAg = null;
            if (context != null && siteInst != null)
            {
                instAg = context.Cfg.getMemberInstance(context, siteInst, siteInst.Class.AllMembers["WifiAgent"]);
            }
            LogAction act = null;
            if (!silent && instAg != null)
            {
                // The log action is created only when not silent and the site actually has a
                // WifiAgent instance.
                act = DataReceiver.DataReceiver.addAgentTask(context, context.Db, context.BTasks, "Undeploying agent", "", DateTime.Now, siteInst, new CoreTask());
            }
            try
            {
                Controller controller = getController();

                if (removeSpider && controller.IsRelatedProductInstalled( ProductEnvironment.SpiderUpgradeCode ) )
                {
                    DateTime installStart = DateTime.Now;
                    try
                    {
                        // The uninstall runs only when the Controller reports a product installed
                        // under the spider upgrade code, so calling this with nothing installed
                        // just updates attributes.
                        UninstallRetry( controller, ProductEnvironment.SpiderUpgradeCode );
                    }
                    catch (Exception ex)
                    {
                        Log.writeException( LogLevel.DEBUG, ex );

                        // As in DeployAgentLocally, the error message is extended with
                        // Application-log errors written between the start of the uninstall and
                        // the failure.
                        string error = ex.Message;
                        DateTime installEnd = DateTime.Now;
                        EventLog eventLog = new EventLog("Application");
                        foreach (EventLogEntry entry in eventLog.Entries)
                        {
                            if (entry.TimeWritten >= installStart && entry.TimeWritten <= installEnd && entry.EntryType == EventLogEntryType.Error)
                            {
                                error = String.Format("{0}\r\n{1}", error, entry.Message);
                            }
                        }
                        throw new ApplicationException(error);
                    }
                }

                if (instAg != null)
                {
                    Attributes attributes = context.Cfg.getAttributes(context, instAg);
                    if (preserveMonitoringStatus)
                    {
                        switch (attributes.getValue("Status"))
                        {
                            case "4":
                            case "5":
                            case "6":
                            case "7":
                            case "8":
                            case "9":
                                attributes.setValue("Status", "8");
                                break;
                            default:
                                attributes.setValue("Status", "3");
                                break;
                        }
                    }
                    else
					{
                        attributes.setValue("Status", "3");
					}
					// Host identity is cleared so the instance no longer points at this machine;
					// unlike deployment, TheStatusDateTime is left unchanged.
					attributes.setValue("IP", "");
					attributes.setValue("HostName", "");
					attributes.setValue("HostID", "");
					bool updated;
					context.Cfg.updateAttributesSilent(context, instAg, attributes, out updated);
                }
                if ( !silent )
                   context.BTasks.setActionStatus(act, ActionStatus.Success, DateTime.Now);
            }
            catch (Exception e)
            {
                if (!silent && act != null)
                {
                    context.BTasks.addEvent(act, new LogEvent(act, EventType.CATEGORY_ERROR, "Undeploying agent", e.Message, DateTime.Now));
					context.BTasks.setActionStatus(act, ActionStatus.Failure, DateTime.Now);
                }
                // Failures are logged at ERROR level and rethrown after the action, if any, has
                // been marked Failure.
                Log.writeException(LogLevel.ERROR, e); 
                throw;
            }
            removePersist();
            if (instAg != null)
            {
                // Core tasks are closed again after success so none remain attached to the site.
                closeCoreTasks(context, siteInst);
            }
            Log.writeOk(LogLevel.DEBUG, "Undeploying agent locally.");
            // The method pauses five seconds after logging completion before returning to the
            // caller.
            Thread.Sleep(5000);
        }

        public static void UndeployAgentLocally(IContext context, Instance siteInst)
        {
            // Non-silent variant: records an "Undeploying agent" log action, keeps the mapped
            // monitoring status and removes the spider package.
            UndeployAgentLocally(context, siteInst, false, true, true);
        }

        public static void UndeployAgentLocallySilent(IContext context, Instance siteInst)
        {
            // Silent variant: the same steps without creating or updating a log action.
            UndeployAgentLocally(context, siteInst, true, true, true);
        }

        static String getSpiderPackageVersion()
        {
            // Reads the version stored in the bundled MSI and returns it through
            // Versions.expandVersion.
            return Versions.expandVersion(
                Versions.getVersion(
                Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory.Replace('/', '\\'),
                String.Format(@"agent\Spider\windows\{0}", "wifiowlagent.msi"))));
        }
            

		/// <summary>
		/// Combines two signals, each scored 10 (good), 1 (partial) or 0. The spider service scores
		/// 10 when Running and 1 when StartPending. Recent LastActivityDateTime scores 10 under 20
		/// minutes and 1 under an hour. Slots 1 and 2 always stay 0.
		/// </summary>
		public static AgentStatus getAgentStatus(IContext ctx, int id)
		{
            int[] states = { 0, 0, 0, 0 };
            bool next = false;
            try
            {
                ServiceController sc = new ServiceController(ProductEnvironment.SpiderServiceName);
                states[0] = sc.Status == ServiceControllerStatus.Running ? 10 : (sc.Status == ServiceControllerStatus.StartPending ? 1 : 0);
                // When the service is neither running nor starting, the activity check is skipped
                // and its slot stays 0. If reading the service throws, next stays false and
                // activity is still checked.
                if (states[0] == 0)
                {
                    next = true;
                }
            }
            catch
            {
                //not deployed
            }

            if (!next)
                try
                {
                    Attributes attributes = ctx.Cfg.getAttributes( ctx, ctx.Cfg.getInstance( ctx, id ));
                    // An unparsable or missing LastActivityDateTime throws and is swallowed,
                    // leaving that slot 0.
                    TimeSpan timeout = DateTime.Now - DateTime.Parse(attributes.getValue("LastActivityDateTime"), CultureInfo.InvariantCulture);
                    if (timeout < new TimeSpan(0, 20, 0))
                    {
                        states[3] = 10;
                    }
                    else if (timeout < new TimeSpan(1, 0, 0))
                    {
                        states[3] = 1;
                    }
                    else
                    {
                        states[3] = 0;
                    }
                }
                catch
                {
                }

            // The sum encodes both scores: 20 means both are 10, while 11 (10+1) and 2 (1+1) give
            // status / 10 + status % 10 == 2. A sum of 10 or 1 means one signal is missing.
            int status = states[0] + states[1] + states[2] + states[3];
            try
            {
                Attributes attributes = ctx.Cfg.getAttributes(ctx, ctx.Cfg.getInstance(ctx, id));
                // Status "0" or "7" reports Deploying before the scores are looked at at all.
                if (attributes.getValue("Status") == "0" || attributes.getValue("Status") == "7") return AgentStatus.Deploying;
                // Only with both signals at 10 does the Status attribute decide: "4", "5" or "6"
                // give Paused, "1" gives Monitoring, and anything else gives Stopped.
                if (status == 20)
                {
                    switch (attributes.getValue("Status"))
                    {
                        case "4":
                        case "5":
                        case "6":
                            return AgentStatus.Paused;
                        case "1":
                            return AgentStatus.Monitoring;
                        default:
                            return AgentStatus.Stopped;
                    }
                }
                else if (status / 10 + status % 10 == 2)
                    return AgentStatus.Delayed;
                else
                    return AgentStatus.Stopped;
            }
            catch
            {
            }
            // Reached only when reading the instance attributes throws.
            return AgentStatus.Stopped;
		}

		private static DateTime GetAMLogTime(string filename)
		{
			// Skips leading letters and hyphens, then takes the next six digits as two-digit year,
			// month and day; these values go into the DateTime constructor unchanged, and a name
			// with no such digits makes the conversions or the constructor throw.
			Match match = Regex.Match(filename, @"[a-zA-Z\-]*(?<year>\d{2,2})(?<month>\d{2,2})(?<day>\d{2,2}).*");
			return new DateTime(Convert.ToInt32(match.Groups["year"].Value), Convert.ToInt32(match.Groups["month"].Value), Convert.ToInt32(match.Groups["day"].Value));
		}

        public static void packLogs(ZipHelper z)
        {
            string pathSpider = ProductEnvironment.SpiderPath;
            string pathCore = AppDomain.CurrentDomain.BaseDirectory;

            // The spider log, its nine numbered companions (agent1 to agent9), three fixed core
            // files and four rotated core log sets are all added to the archive.
            z.addEntry(Path.Combine(pathSpider, @"agent.log"));
            z.addEntry(Path.Combine(pathSpider, @"agent9.log"));
            z.addEntry(Path.Combine(pathSpider, @"agent8.log"));
            z.addEntry(Path.Combine(pathSpider, @"agent7.log"));
            z.addEntry(Path.Combine(pathSpider, @"agent6.log"));
            z.addEntry(Path.Combine(pathSpider, @"agent5.log"));
            z.addEntry(Path.Combine(pathSpider, @"agent4.log"));
            z.addEntry(Path.Combine(pathSpider, @"agent3.log"));
            z.addEntry(Path.Combine(pathSpider, @"agent2.log"));
            z.addEntry(Path.Combine(pathSpider, @"agent1.log"));

            z.addEntry(Path.Combine(pathCore, @"logs\ReceivingPage.log"));
            z.addEntry(Path.Combine(pathCore, @"logs\event.log"));
            z.addEntry(Path.Combine(pathCore, @"logs\last_discovery_report.xml"));

            // With count 10, each call adds the base file plus nine numbered ones. Example:
            // logs\core.log, logs\core1.log through logs\core9.log.
            _addRotatedLogs(z, Path.Combine(pathCore, @"logs\core.log"), 10);
            _addRotatedLogs(z, Path.Combine(pathCore, @"logs\install.log"), 10);
            _addRotatedLogs(z, Path.Combine(pathCore, @"logs\scheduledTasks.log"), 10);
            _addRotatedLogs(z, Path.Combine(pathCore, @"logs\ControllerService.log"), 10);


        }

        private static void _addRotatedLogs(ZipHelper z, string firstFilePath, int count)
        {
            // Builds a format string with the number placed between the file name and its
            // extension, for example "C:\app\logs\install{0}.log".
            string pattern = Path.GetDirectoryName(firstFilePath) + @"\" + Path.GetFileNameWithoutExtension(firstFilePath) + "{0}" + Path.GetExtension(firstFilePath);

            z.addEntry(firstFilePath);
            // The loop starts at 1 because index 0 is the unnumbered base file added just above;
            // count 1 adds only that file.
            for (int i = 1; i < count; i++)
            {
                z.addEntry(String.Format(pattern, i));
            }
        }

        public static void PingControllerService()
        {
            // Make sure controller is running
            ServiceController sc = new ServiceController(ProductEnvironment.ControllerServiceName);
            // A service that is already starting is left alone and not waited for. Only a service
            // in any other non-running state is started here and waited on.
            if (sc.Status != ServiceControllerStatus.Running && sc.Status != ServiceControllerStatus.StartPending)
            {
                DateTime installStart = DateTime.Now;
                sc.Start();
                try
                {
                    // Waits at most 60 seconds for the Running state; a timeout throws and is
                    // handled below.
                    sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 0, 60));
                }
                catch (Exception e)
                {
                    string error = "";
                    DateTime installEnd = DateTime.Now;
                    EventLog eventLog = new EventLog("Application");
                    foreach (EventLogEntry entry in eventLog.Entries)
                    {
                        if (entry.TimeWritten >= installStart && entry.TimeWritten <= installEnd && entry.EntryType == EventLogEntryType.Error)
                        {
                            error = String.Format("{0}\r\n{1}", error, entry.Message);
                        }
                    }
                    // Both the Application and the System logs are scanned for Error entries
                    // within the start window, since a service start failure may be reported in
                    // either.
                    eventLog = new EventLog("System");
                    foreach (EventLogEntry entry in eventLog.Entries)
                    {
                        if (entry.TimeWritten >= installStart && entry.TimeWritten <= installEnd && entry.EntryType == EventLogEntryType.Error)
                        {
                            error = String.Format("{0}\r\n{1}", error, entry.Message);
                        }
                    }

                    // The collected event messages are appended to the message, and the original
                    // wait exception is kept as the inner exception.
                    throw new ApplicationException("Couldn't start Wifi-Owl Controller Service: " + error, e);
                }
            }
        }

        public static int DeploymentProgress(IContext ctx, int siteId)
        {
            // Uses the first WifiAgent member of the site, looked up through the model's Site
            // class definition rather than the instance's own class as in the deploy methods.
            Instance[] memberInstances = ctx.Cfg.getMemberInstances(ctx, ctx.Cfg.getInstance(ctx, siteId), ctx.Model.ModelClasses["Site"].ClassMembers["WifiAgent"]);

            if (memberInstances.Length < 1)
                throw new ApplicationException("Wrong agent configuration");

            Instance instance = memberInstances[0];
            Attributes attributes = ctx.Cfg.getAttributes(ctx, instance);
            string val = attributes.getValue("Status");
            Log.write(LogLevel.DEBUG, "agent status: " + val);
            // Maps Status to a percentage: "0" and "7" give 10, "1", "4", "5" and "6" give 100,
            // and every other value, including missing, gives 0. No value yields a figure between
            // 10 and 100.
            switch (val)
            {
                case "0":
                case "7":
                    return 10;
                case "1":
                case "4":
                case "5":
                case "6":
                    return 100;
                case "2":
                case "3":
                case "8":
                case "9":
                    return 0;
                default:
                    return 0;
            }
        }

        public static bool DeploymentStatus(IContext ctx, int actionId)
        {
            try
            {
                LogAction action = ctx.BTasks.getAction(actionId);
                // Only Failure and Partial count as failed, so a still running action returns
                // true; a failed lookup, including a null action, is caught and returns false.
                if (action.Status == ActionStatus.Failure || action.Status == ActionStatus.Partial)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
	}
}
