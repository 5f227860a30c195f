using System;
using System.ServiceProcess;

using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.CommonTools;


using System.Data;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.ClassesMethods
{
    // AgentVariables.cs -- file containing the methods for the Agent class

    // Methods

    //      status()
    //      agentsDeployed()

    // Vars needed for the result

    //      m_id    -> contains the instance id of the Agent
    //      m_ctx   -> contains the wifiOwl configuration context
    // ---------------------------------------------------

    public class AgentVariables
    {
        private int m_id;
        private ICfgContext m_ctx;

        public AgentVariables(ICfgContext ctx, int id)
        {
            m_id = id;
            m_ctx = ctx;
        }

        /// <summary>
        /// Builds a one-row table. Each check adds to statusCode, and only the service state (slot
        /// 0) and the activity check (slot 3) are ever set, so the total is 0, 1, 2, 10, 11 or 20.
        /// </summary>
        internal DataTable status()
        {
            int[] statusCode = new int[4] { 0, 0, 0, 0 };

            DataTable result = new DataTable();

            result.Columns.Add("AgentStatus", typeof(string));
            result.Columns.Add("OverallStatus", typeof(string));
            result.Columns.Add("OverallStatusDescription", typeof(string));
            result.Columns.Add("ProcessorStatus", typeof(string));
            result.Columns.Add("ProcessorStatusDescription", typeof(string));

            DataRow row = result.NewRow();

            bool serviceErr = false;

            // 1rst step: Checking the state of the wifiowl service
            try
            {
                ServiceController svcctrl = new ServiceController(ProductEnvironment.SpiderServiceName);

                row["AgentStatus"] = svcctrl.Status.ToString();

                // Running scores 10, Paused scores 1, and every other state scores 0, which also
                // skips the activity check.
                statusCode[0] = (svcctrl.Status == ServiceControllerStatus.Running) ? 10 :
                    (svcctrl.Status == ServiceControllerStatus.Paused) ? 1 : 0;

                // If reading the service state throws, serviceErr stays false, so the activity
                // check still runs and the score depends on it alone.
                if (statusCode[0] == 0)
                    serviceErr = true;
            }
            catch (Exception ex)
            {
                row["AgentStatus"] = "Unknown";
                Log.writeException(LogLevel.ERROR, ex);
            }


            // 2nd step: Checking the activity of the service
            if (!serviceErr)
            {
                try
                {
                    Attributes att = m_ctx.Cfg.getAttributes(m_ctx, m_ctx.Cfg.getInstance(m_ctx, m_id));

                    // LastActivityDateTime is parsed with the invariant culture and compared with
                    // local time, so a value stored in UTC is off by the server's offset.
                    TimeSpan interval = System.DateTime.Now - System.DateTime.Parse(
                        att.getValue("LastActivityDateTime"), System.Globalization.CultureInfo.InvariantCulture);

                    // The service must have been active in the past 20 minutes (in order to consider 
                    // that the service is running properly).

                    if (interval < new TimeSpan(0, 0, 20, 0))
                    {
                        // Under 20 minutes counts as Active (10), under one hour as Delayed (1),
                        // and anything older as Disconnected (0).
                        row["ProcessorStatus"] = "Active";
                        // The Status value must be a key of the model's list values; otherwise
                        // this throws and the row ends up Disconnected.
                        row["ProcessorStatusDescription"] = ((Model.ListElement)m_ctx.Model.ModelClasses["Agent"].AllMembers["Status"]
                            .ListValues[att.getValue("Status")]).elementDisplay;
                        statusCode[3] = 10;
                    }
                    else if (interval < new TimeSpan(0, 1, 0, 0))
                    {
                        row["ProcessorStatus"] = "Delayed";
                        statusCode[3] = 1;
                    }
                    else
                    {
                        row["ProcessorStatus"] = "Disconnected";
                        statusCode[3] = 0;
                    }
                }
                catch (Exception ex)
                {
                    row["ProcessorStatus"] = "Disconnected";
                    Log.writeException(LogLevel.ERROR, ex);
                }
            }

            // 3rd step: Interpreting the results in order to have a "global" view
            int resultCode = statusCode[0] + statusCode[1] + statusCode[2] + statusCode[3];
            try
            {
                // Only 20 means both checks scored 10, that is, Running and Active.
                if (resultCode == 20)
                {
                    // Completelly working service
                    row["OverallStatus"] = "Monitoring";

                    // Getting the Agent' status attribute
                    Attributes theAgentAttributes = m_ctx.Cfg.getAttributes(m_ctx, m_ctx.Cfg.getInstance(m_ctx, m_id));
                    switch (theAgentAttributes.getValue("Status"))
                    {
                        // Status "1" is shown as Monitoring without a lookup in the model's list.
                        case "1":
                            row["OverallStatusDescription"] = "Monitoring";
                            break;
                        default:
                            // Show the meta info depending on the model.
                            row["OverallStatusDescription"] = ((Model.ListElement)m_ctx.Model.ModelClasses["Agent"].AllMembers["Status"]
                                .ListValues[theAgentAttributes.getValue("Status")]).elementDisplay;
                            break;
                    }

                }
                else if ((resultCode / 10 + resultCode % 10) == 2)
                {
                    // Service paused or disconnected
                    row["OverallStatus"] = "Delayed";
                }
                else
                {
                    row["OverallStatus"] = "Stopped";
                }
            }
            catch (Exception ex)
            {
                // A failed attribute or model lookup reports Stopped even when the service state
                // scored 20.
                row["OverallStatus"] = "Stopped";
                Log.writeException(LogLevel.ERROR, ex);
            }

            result.Rows.Add(row);
            return result;
        }

        /// <summary>
        /// Counts the sites of this instance whose first WifiAgent has Status 1, 4, 5 or 6.
        /// Sites with no agent are skipped.
        /// </summary>
        internal int agentsDeployed()
        {
            int result = 0;
            InstancesDbVariable sitesIdsVariable = new InstancesDbVariable(m_ctx, m_id);
            foreach(Instance i in sitesIdsVariable.m_sitesList)
            {
                Instance[] lstAgents = m_ctx.Cfg.getMemberInstances(m_ctx, i, i.Class.AllMembersEx["WifiAgent"]);
                if (lstAgents.Length == 0)
                    continue;
                Attributes att = m_ctx.Cfg.getAttributes(m_ctx, lstAgents[0]);
                // Alarm, warning, initial, configuring, discovering, monitoring, Unknown
                switch (att.getValue("Status"))
                {
                    case "1":
                    case "4":
                    case "5":
                    case "6":
                        result++;
                        break;
                }
            }

            return result;
        }
    }
}
