/*
 * Runs as a Windows service with three worker threads. An hourly pass deletes temp log directories
 * older than a day, trims spider logs by age and total size, and runs BackgroundTasksCleaner. A
 * second thread runs CleanUp.ProcessCleanUp once a day at the configured time of day. A third
 * thread polls that time every minute and restarts the cleanup thread when it changes. The cleanup
 * and watcher threads share m_isCleanUpWork, m_prevCUTime and the m_CleanUpThread reference.
 */
#region

using System;
using System.Collections;
using System.ComponentModel;
using System.Data.Sql;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Reflection;
using System.Runtime.Remoting;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Config;

#endregion

namespace Belronor.WiFiOwl.ControllerService
{
    public class ControllerService : ServiceBase
    {
        /// <summary>
        /// 86400 seconds; the length of one day, used for the daily wait and for wrapping
        /// time-of-day differences.
        /// </summary>
        private const int secondsPerDay = 24 * 3600;

        private Thread m_GarbageCollectionThread;
        private Thread m_CleanUpThread;
        private Thread m_CheckCU;
        private CleanUp m_cu;
        private DateTime m_prevCUTime;
        /// <summary>
        /// Set by the cleanup thread around ProcessCleanUp and read by ThreadCheckCU, so a time
        /// change never restarts the thread mid-run.
        /// </summary>
        private bool m_isCleanUpWork = false;

        private System.ComponentModel.Container components = null;

        public ControllerService()
        {
            InitializeComponent();
        }

        static void Main()
        {
            Log.addWriter(new ControllerServiceLogWriter("main"), "main");
            Log.write(LogLevel.Info, "Starting ControllerService.exe");

            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
                                {
                                    new ControllerService()
                                };
            // AutoLog makes ServiceBase write start and stop entries to the Application event log.
            foreach (ServiceBase svc in ServicesToRun)
                svc.AutoLog = true;
            // Blocks until the service is stopped, so the final log lines run only at process
            // exit.
            ServiceBase.Run(ServicesToRun);
            Log.write(LogLevel.Info, "ControllerService.exe Stopped");
            Log.removeWriter("main");
        }

        private void InitializeComponent()
        {
            ServiceName = ProductEnvironment.ControllerServiceName;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        ///  Set things in motion so your service can do its work.

        protected override void OnStart(string[] args)
        {
            Log.addWriter(new ControllerServiceLogWriter("main"), "main");
            Log.write(LogLevel.Info, "Starting Controller Service");

            try
            {
                // Remoting settings come from the app's config file; a failure is logged and
                // startup continues.
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            }
            catch (Exception ex)
            {
                Log.writeException(LogLevel.Info, ex);
            }
            Log.write(LogLevel.Info, "remoting started");

            m_GarbageCollectionThread = new Thread(new ThreadStart(ThreadProc));
            m_GarbageCollectionThread.Start();
            // Must exist before the cleanup and watcher threads start, because both call it at
            // once.
            m_cu = new CleanUp();
            m_CleanUpThread = new Thread(new ThreadStart(ThreadCleanUpProc));
            m_CleanUpThread.Start();
            m_CheckCU = new Thread(new ThreadStart(ThreadCheckCU));
            m_CheckCU.Start();

            Log.write(LogLevel.Info, "Garbage collection started");
            Log.write(LogLevel.Info, "Clean Up tool Started");
            Log.write(LogLevel.Info, "Controller Service Started");

            Log.removeWriter("main");
        }

        protected override void OnStop()
        {
            Log.addWriter(new ControllerServiceLogWriter("main"), "main");
            Log.write(LogLevel.Info, "Stopping Controller Service");

            // The watcher is stopped before the cleanup thread, so it cannot start a replacement
            // cleanup thread while the stop is in progress. Each Join waits until its thread has
            // finished aborting.
            m_GarbageCollectionThread.Abort();
            m_GarbageCollectionThread.Join();
            m_CheckCU.Abort();
            m_CheckCU.Join();
            m_CleanUpThread.Abort();
            m_CleanUpThread.Join();

            Log.write(LogLevel.Info, "Controller Service Stopped");
            Log.removeWriter("main");
        }

        private void ThreadProc()
        {
            Log.addWriter(new ControllerServiceLogWriter("gc"), "gc");
            // Resolved relative to the executing assembly's folder, not the working directory.
            String logsDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/../logs/tmp/";
            while (true)
            {
                try
                {
                    Log.write(LogLevel.Info, "Garbage collection: start...");
                    if (Directory.Exists(logsDir))
                    {
                        // Directory names are compared as strings with the file time of one day
                        // ago. A name that is a smaller file-time number with the same digit count
                        // is older and gets deleted.
                        String limit = DateTime.UtcNow.Subtract(TimeSpan.FromDays(1)).ToFileTime().ToString();
                        foreach (String directory in Directory.GetDirectories(logsDir))
                        {
                            if (Path.GetFileName(directory).CompareTo(limit) < 0)
                            {
                                Log.write(LogLevel.Info, directory);
                                Directory.Delete(directory, true);
                                Log.write(LogLevel.Info, "Garbage collection: deleting directory {0}", directory);
                            }
                        }
                    }
                    Log.write(LogLevel.Info, "Garbage collection: spider logs");
                    CleanSpiderLogs();
                    // An exception from any earlier step skips this call for the current pass; the
                    // loop retries after the 60-minute sleep.
                    BackgroundTasksCleaner.execute();
                    Log.write(LogLevel.Info, "Garbage collection: completed");
                }
                catch (Exception ex)
                {
                    Log.write(LogLevel.Info, "Garbage collection: error - {0}", ex.Message);
                }
                Thread.Sleep(TimeSpan.FromMinutes(60));
            }
        }

        static void CleanSpiderLogs()
        {
            // Sorted by log timestamp, so index 0 is always the oldest file.
            SortedList list = new SortedList();
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, @"..\logs\spider"));
            if (!dir.Exists)
                return;
            long size = 0;
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                foreach (FileInfo file in subDir.GetFiles())
                {
                    try
                    {
                        // A name that does not match the pattern gives empty groups and
                        // Convert.ToInt32 throws. So does a duplicate timestamp in SortedList.Add.
                        // Either way the file is neither counted nor deleted.
                        list.Add(GetSpiderLogTime(file.Name), new SpiderLog(file.FullName, file.Length));
                        size += file.Length;
                    }
                    catch (Exception ex)
                    {
                        Log.write(LogLevel.Info, "Garbage collection: error - {0}", ex.Message);
                    }
                }
            }
            DateTime time = DateTime.Now;
            DateTime limit = time - TimeSpan.FromDays(14);
            long maxSize = 100*1024*1024;
            // Removes oldest files first until none is older than 14 days and the total is at most
            // 100 MB. For example, with 120 MB of recent logs, the oldest files go until the total
            // drops to 100 MB or below.
            while (list.Count > 0 && ((DateTime) list.GetKey(0) < limit || size > maxSize))
            {
                SpiderLog log = (SpiderLog) list.GetByIndex(0);
                Log.write(LogLevel.Info, "Garbage collection: deleting file {0}", log.FilePath);
                // A delete failure escapes to ThreadProc's catch, skipping the rest of this
                // cleanup and BackgroundTasksCleaner for that hour.
                File.Delete(log.FilePath);
                size -= log.Size;
                list.RemoveAt(0);
            }
        }

        static DateTime GetSpiderLogTime(String name)
        {
            // Expects two dash-separated timestamps joined by an underscore and builds the
            // DateTime from the second one.
            Match match = Regex.Match(name, @"\d{4,4}-\d{2,2}-\d{2,2}-\d{2,2}-\d{2,2}-\d{2,2}_(?<year>\d{4,4})-(?<month>\d{2,2})-(?<day>\d{2,2})-(?<hour>\d{2,2})-(?<minute>\d{2,2})-(?<second>\d{2,2}).*");
            return new DateTime(Convert.ToInt32(match.Groups["year"].Value), Convert.ToInt32(match.Groups["month"].Value), Convert.ToInt32(match.Groups["day"].Value), Convert.ToInt32(match.Groups["hour"].Value), Convert.ToInt32(match.Groups["minute"].Value), Convert.ToInt32(match.Groups["second"].Value));
        }

        private void ThreadCleanUpProc()
        {
            m_isCleanUpWork = false;
            // Seconds until the configured time of day. If the time is 03:00:00 and it is now
            // 02:00:00, the thread sleeps 3600 seconds. A wait of 59 seconds or less starts the
            // run at once.
            int timeDiff = _getSecDiff(m_cu.getCleanUpTime(), DateTime.Now);
            if (timeDiff > 59)
                Thread.Sleep(TimeSpan.FromSeconds(timeDiff));
            while (true)
            {
                try
                {
                    DateTime prevTime = DateTime.Now;
                    m_isCleanUpWork = true;
                    m_cu.ProcessCleanUp();
                    m_isCleanUpWork = false;

                    DateTime currTime = DateTime.Now;
                    // Subtracts the run time from a day so the next run starts near the configured
                    // time again. For example, a run from 03:00:00 to 03:10:00 gives 600, so the
                    // thread sleeps 85800 seconds.
                    timeDiff = secondsPerDay - _getSecDiff(currTime, prevTime);
                }
                catch (Exception)
                {
                    m_isCleanUpWork = false;
                    timeDiff = secondsPerDay;
                }
                // If a cleanup throws, the next attempt comes one day later.
                Thread.Sleep(TimeSpan.FromSeconds(timeDiff));
            }
        }

        private void ThreadCheckCU()
        {
            // The baseline time is read only after the first minute, so a change made during that
            // minute is not seen as a change.
            Thread.Sleep(TimeSpan.FromSeconds(60));
            m_prevCUTime = m_cu.getCleanUpTime();
            while (true)
            {
                try
                {
                    DateTime time = m_cu.getCleanUpTime();
                    // While a run is in progress m_prevCUTime is not updated, so the new time is
                    // picked up on a later check.
                    if ((time != m_prevCUTime) && (!m_isCleanUpWork))
                    {
                        m_prevCUTime = time;
                        CleanUpRestart();
                    }
                }
                catch (Exception)
                {
                }
                Thread.Sleep(TimeSpan.FromSeconds(60));
            }
        }

        private void CleanUpRestart()
        {
            // The replacement thread recomputes its initial wait from the new configured time.
            m_CleanUpThread.Abort();
            m_CleanUpThread.Join();

            m_CleanUpThread = new Thread(new ThreadStart(ThreadCleanUpProc));
            m_CleanUpThread.Start();
        }

        /// <summary>
        /// Returns seconds from ct's time of day forward to st's, in 0..86399, ignoring dates. For
        /// st 01:00 and ct 23:00, 3600 − 82800 = −79200, plus 86400 gives 7200.
        /// </summary>
        private int _getSecDiff(DateTime st, DateTime ct)
        {
            int sts = st.Hour * 3600 + st.Minute * 60 + st.Second;
            int cts = ct.Hour * 3600 + ct.Minute * 60 + ct.Second;
            int res = sts - cts;
            if (res < 0)
            {
                res += secondsPerDay;
            }
            return res;
        }
    }
}
