/*
 * Defines two agent task types and a factory that turns a mode string into a new task object. Both
 * task classes pass a fixed task name and an XML body string to the AgentTask base, with false as
 * the third argument. MonitoringStatusTask can also handle its own result, and it treats every
 * result as a success.
 */
using System.Xml;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.DataReceiver
{
    public class CoreTask : AgentTask
    {
        public CoreTask(string customBody)
            : base("core", customBody, false)
        {
        }
        public CoreTask()
            : base("core", "", false)
        {
        }
    }
    public class MonitoringStatusTask : AgentTask, IProcessTaskResult
    {
        /// <summary>
        /// The mode text is placed between quotes in the attribute. For example, mode "on" gives
        /// the body &lt;monitoringStatus newStatus="on"/&gt;.
        /// </summary>
        public MonitoringStatusTask(string mode)
            : base("chmonitoring", "<monitoringStatus newStatus=\"" + mode + "\"/>", false)
        {
        }
        /// <summary>
        /// Same task name with an empty body. The factory uses this form.
        /// </summary>
        public MonitoringStatusTask()
            : base("chmonitoring", "", false)
        {
        }

        /// <summary>
        /// Ignores ctx and node, so any result is reported as successful with no follow-up action.
        /// </summary>
        public ActionStatus processResult(IContext ctx, XmlNode node, out PostAction pact)
        {
            pact = PostAction.pactNone;
            return ActionStatus.successful;
        }
    }

    public class AgentTaskFactory :IAgentTaskFactory
    {
        public static AgentTaskFactory Instance = new AgentTaskFactory();
        public AgentTask create(string mode)
        {
            // Matching is exact and case-sensitive, so "Alerts" falls to default. Each call
            // returns a fresh instance.
            switch (mode)
            {
                case "measurements":
                    return new MeasurementsTask();

                case "alerts":
                    return new AlertsTask();

                case "discovery":
                    return new DiscoveryTask();

                case "configuration":
                    return new ConfigurationTask();

                case "model":
                    return new ModelTask();

                case "rules":
                    return new RulesTask();

                case "fingerprints":
                    return new FingerprintsTask();

                case "inspect":
                    return new InspectTask();

                case "errorReport":
                    return new ErrorReportTask();

                case "spiderLog":
                    return new SpiderLogTask();

                case "core":
                    return new CoreTask();

                case "chmonitoring":
                    return new MonitoringStatusTask();

                case "APMStatus":
                    return new APsMonitoringStatusTask();

                // A null or unlisted mode ends here, including any letter-case mismatch.
                default:
                    throw new FatalException("Bad task mode");
            }
        }
    }
}
