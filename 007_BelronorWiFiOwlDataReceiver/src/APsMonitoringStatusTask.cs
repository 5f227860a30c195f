/*
 * Enforces the licence limit on monitored access points when this task's result arrives.
 * processResult first reads the quota from ctx.Quote() into the quote field, since
 * getAPToSwitchOffCount depends on it. A quota of -1 means no limit, and the task succeeds at
 * once. Otherwise, the task counts BasicAccessPoint instances whose MonitoringStatus is above zero
 * and takes the excess over the quota. It then walks the ap/guid entries under the result's aps
 * node, setting MonitoringStatus to "0" on each AP it finds and logging each one until the excess
 * is used up.
 */
using System;
using System.Xml;

using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.DataReceiver
{
    public class APsMonitoringStatusTask: AgentTask, IProcessTaskResult
    {   
        /// <summary>
        /// Holds the licence quota between calls; processResult sets it before
        /// getAPToSwitchOffCount reads it.
        /// </summary>
        private int quote = 0;

        public APsMonitoringStatusTask() : base("APMStatus", "", false) {}

        private int getCountOfMonitoriedAP(IContext ctx)
        {
            int count = 0;
            Instance[] aps = ctx.Cfg.getClassInstances(ctx, ctx.Model.ModelClasses["BasicAccessPoint"], false);
            foreach (Instance ap in aps)
            {
                Attributes attrs = ap.getAttributes(ctx);

                // The attribute is parsed as an integer, and any value above zero counts as
                // monitored.
                bool monitoringApEnabled = int.Parse(attrs["MonitoringStatus"].Value) > 0;
                if (monitoringApEnabled) count++;
            }
            return count;
        }

        private int getAPToSwitchOffCount(IContext ctx)
        {
            int apMonitoringEnabledCnt = getCountOfMonitoriedAP(ctx);
            // With quota 5 and 8 monitored APs, this gives 3; with 4 monitored it gives 0, never a
            // negative count.
            if (apMonitoringEnabledCnt <= quote) return 0;
            return (apMonitoringEnabledCnt - quote);    
        }

        private void addLogEvent(IContext ctx, string message, string details)
        {
            LogEvent e = new LogEvent(ctx.Action, EventType.info, message, details, DateTime.Now);
            ctx.BTasks.addEvent(ctx.Action, e); 
        }

        public ActionStatus processResult(IContext ctx, XmlNode node, out PostAction pact)
        {            
            quote = ctx.Quote();            
            pact = PostAction.pactNone;
            bool errorOccured = false;

            if (quote == -1)//all unliminted
            {
                addLogEvent(ctx, "Task finished", "Current license doesn't restrict the number of monitoried APs");
                return ActionStatus.successful; ;
            }
            
            int apToSwitchOffCount = getAPToSwitchOffCount(ctx);

            if (apToSwitchOffCount == 0)
            {
                addLogEvent(ctx, "Task finished", "No license exceedings have been found");
                return ActionStatus.successful;
            }

            XmlNode apsNode = node.SelectSingleNode("aps");
            XmlNodeList apNodeList = apsNode.SelectNodes("ap");

            foreach (XmlNode apNode in apNodeList)
            {
                XmlNode guidNode = apNode.SelectSingleNode("guid");

                try
                {
                    // An unparsable GUID or any other exception is swallowed by the empty catch,
                    // so that AP is skipped without lowering the count; a null instance is skipped
                    // the same way.
                    Instance apInstance = ctx.Cfg.getInstance(ctx, new Guid(guidNode.InnerText));
                    if (apInstance != null)
                    {
                        // The update set carries only MonitoringStatus, so other attributes of the
                        // AP are left as they are.
                        Attributes apAttributesToUpdate = new Attributes(ctx.Model.ModelClasses["BasicAccessPoint"]);
                        apAttributesToUpdate.Add(new Belronor.WiFiOwl.Config.Attribute(apAttributesToUpdate.Class.AllMembers["MonitoringStatus"], "0"));

                        bool reused;
                        ctx.Cfg.updateAttributes(ctx, apInstance, apAttributesToUpdate, out reused);

                        Attributes attrs = apInstance.getAttributes(ctx);

                        addLogEvent(ctx, "The device monitoring status has been switched off due to the license restrictions. Either remove monitoring from some AP or increase your license", attrs.DisplayAs);                        
                                                
                        apToSwitchOffCount--;
                        // Switching off even one AP makes the run report failed, so a licence
                        // excess shows up as a failed task.
                        errorOccured = true;                        
                    }
                }
                catch {}
                // Stops once the excess is covered; if the list runs out first, the remaining
                // excess stays enabled.
                if (apToSwitchOffCount <= 0) break;
            }

            return errorOccured ? ActionStatus.failed : ActionStatus.successful;
        }
        
    }  
}
