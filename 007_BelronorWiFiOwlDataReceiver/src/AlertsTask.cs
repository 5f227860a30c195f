/*
 * Turns an agent's alert report into stored Alert instances. processResult finds the reporting
 * agent from AgentialId. For each alert element it creates an Alert under the agent's Alerts
 * member and links it to the objective entity, the rule and the agent's WifiAgent instance. It
 * then clears the rule's IsNew marker for that entity and records a summary on the current action.
 * A failing alert is logged as an event, and the loop moves on to the next one.
 */
using System;
using System.Xml;
using System.Diagnostics;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Rules;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;

namespace Belronor.WiFiOwl.DataReceiver
{
	internal class AlertsTask: AgentTask, IProcessTaskResult
	{
		public AlertsTask() : 
			base ("alerts", "", false)
		{
		}

		#region IProcessTaskResult Members

		public ActionStatus processResult(IContext ctx, XmlNode node, out PostAction pact)
		{
			Log.writeStart(LogLevel._Detail_, "Process alert task results");

			ActionStatus actionStatus = ActionStatus.failed;
			pact = PostAction.pactNone;

			// These lookups sit outside the try block, so a missing agent or model member aborts
			// the whole call instead of being logged per alert.
			Instance instanceAgent = ctx.Cfg.getInstance(ctx, AgentialId);
			Instance instanceBackRef = ctx.Cfg.getMemberInstance(ctx, instanceAgent, instanceAgent.Class.AllMembers["WifiAgent"]);
			ModelMember mm = instanceAgent.Class.AllMembers["Alerts"];
			ModelClass mc = ctx.Model.ModelClasses["Alert"];

			XmlNodeList alerts = node.SelectNodes("alert");
			foreach (XmlNode nAlert in alerts)
			{
				// Each alert has its own try block, so a malformed GUID, a missing attribute or an
				// unresolved instance drops only that alert.
				try
				{
					//-- beginning of ObjectiveEntity block
					Guid guidObjectiveEntity = new Guid(nAlert.Attributes["objectiveEntity"].Value);
					Instance instanceObjectiveEntity = ctx.Cfg.getInstance(ctx, guidObjectiveEntity);

					Log.writeStart(LogLevel._Detail_, "Alert objective entity {0}", instanceObjectiveEntity);
					//-- end of ObjectiveEntity block

					//-- beginning of Rule block
					Guid guidRule = new Guid(nAlert.Attributes["rule"].Value);
					Instance instanceRule = ctx.Cfg.getInstance(ctx, guidRule);
				
					Log.writeStart(LogLevel._Detail_, "Alert rule {0}", instanceRule);
					//-- end of Rule block
					
					string eventTime = nAlert.Attributes["time"].Value;
					string description = nAlert.InnerText;

					Log.writeStart(LogLevel._Detail_, "Alert description '{0}'", description);

					Attributes attr = new Attributes(mc);
					attr.setValue("Time", eventTime);
					attr.setValue("Description", description);
					Instance instanceAlert = ctx.Cfg.addMemberInstance(ctx, instanceAgent, mm, mc, attr);

					ctx.Cfg.addReference(ctx, instanceAlert, instanceAlert.Class.AllMembers["ObjectiveEntity"], instanceObjectiveEntity);
					ctx.Cfg.addReference(ctx, instanceAlert, instanceAlert.Class.AllMembers["Rule"], instanceRule);
					ctx.Cfg.addReference(ctx, instanceAlert, instanceAlert.Class.AllMembers["Agent"], instanceBackRef);

					//fill-in IsNew for the instance (IsNewForNewInstanceFoundByRule criterion)
					CustomActions.clearIsNewForNewInstanceFoundByRule(ctx, instanceRule, instanceObjectiveEntity);

					// The format indices are out of argument order: {1} is the agent and {2} the
					// objective entity, so the text reads rule, entity, time, agent.
					ctx.BTasks.updateActionDetails(
						ctx.Action, 
						string.Format("Rule - '{0}'. \nObjectiveEntity - '{2}'. \nTime - '{3}'. \nAgent - '{1}'.",
						instanceRule.getAttributes(ctx).DisplayAs,
						instanceBackRef.getAttributes(ctx).DisplayAs,
						instanceObjectiveEntity.getAttributes(ctx).DisplayAs,
						eventTime));

					// Status becomes successful once any alert is stored and is never reset, so
					// one good alert among failures still reports success. With no alert elements
					// the call returns failed.
					actionStatus = ActionStatus.successful;

					Log.writeOk(LogLevel._Detail_, "Process alert task results");
				}
				catch (GuidNotFoundException e)
				{
					// The event reports e.Guid as an instance deleted from the configuration, so
					// its measured data is not stored.
					LogEvent evt = new LogEvent(ctx.Action, EventType.error,
						"Instance has been previously deleted",
						string.Format("Measured data for instance with\n guid='{0}'\n can not be stored to the database because\n this instance was deleted from the configuration", e.Guid), System.DateTime.Now);
					ctx.BTasks.addEvent(ctx.Action, evt);
					Log.writeFailed(LogLevel._Detail_, "Process alert task results");
				}
				catch (Exception e)
				{
					LogEvent evt = new LogEvent(ctx.Action, EventType.error,
						"Alerts processing error",
						string.Format("xml='{0}'\nmessage='{1}'", nAlert.OuterXml, e.Message), System.DateTime.Now);
					ctx.BTasks.addEvent(ctx.Action, evt);
					Log.writeFailed(LogLevel._Detail_, "Process alert task results");
				}
			}

			return actionStatus;
		}

		#endregion
	}
}
