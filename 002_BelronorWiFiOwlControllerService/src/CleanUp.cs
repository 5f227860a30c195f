using System;
using System.Xml;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.DbApi;

namespace Belronor.WiFiOwl.ControllerService
{
    /// <summary>
    /// The daily cleanup of the background-task log: finished task actions that started more than
    /// appSetting "cleanup_period" ago (a CleanUpPeriod name; missing means clupNever, keep all) are
    /// deleted with their events. It runs at appSetting "cleanup_time" (HH:mm, default 03:00).
    /// Both are read from the config file each time, so an edited file counts without a restart.
    /// </summary>
    public class CleanUp
    {
        private static string _setting(string key, string defaultValue)
        {
            XmlDocument document = new XmlDocument();
            document.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            XmlNode value = document.SelectSingleNode("configuration/appSettings/add/@value[../@key='" + key + "']");
            return value == null ? defaultValue : value.Value;
        }

        /// <summary>
        /// Only the time of day; the date is always 01/01/0001, so a comparison sees only a changed
        /// setting.
        /// </summary>
        public DateTime getCleanUpTime()
        {
            return new DateTime(TimeSpan.Parse(_setting("cleanup_time", "03:00")).Ticks);
        }

        /// <summary>
        /// Errors are logged, not thrown, so the cleanup thread always waits a day for the next run.
        /// </summary>
        public void ProcessCleanUp()
        {
            Log.addWriter(new ControllerServiceLogWriter("cleanup"), "cleanup");
            try
            {
                CleanUpPeriod period = (CleanUpPeriod)Enum.Parse(typeof(CleanUpPeriod), _setting("cleanup_period", "clupNever"));
                if (period == CleanUpPeriod.clupNever)
                {
                    Log.write(LogLevel.Info, "Clean up: period clupNever, nothing deleted");
                    return;
                }
                DateTime limit = period == CleanUpPeriod.clupDay ? DateTime.Now.AddDays(-1) : period == CleanUpPeriod.clupWeek ? DateTime.Now.AddDays(-7) : DateTime.Now.AddMonths(-1);
                Log.writeStart(LogLevel.Info, "Clean up: task actions started before {0}", limit);
                using (Database db = new Database())
                {
                    const string old = "[drwifi_task_action] WHERE status <> @0 AND startTime < @1";
                    int events = db.executeNonQuery("DELETE FROM [drwifi_task_event] WHERE actionId IN (SELECT id FROM " + old + ")", ActionStatus.executing, limit);
                    int actions = db.executeNonQuery("DELETE FROM " + old, ActionStatus.executing, limit);
                    Log.write(LogLevel.Info, "Clean up: {0} actions and {1} events deleted", actions, events);
                }
                Log.writeOk(LogLevel.Info, "Clean up: task actions started before {0}", limit);
            }
            catch (Exception ex)
            {
                Log.writeException(LogLevel.Info, ex);
            }
            finally
            {
                Log.removeWriter("cleanup");
            }
        }
    }
}
