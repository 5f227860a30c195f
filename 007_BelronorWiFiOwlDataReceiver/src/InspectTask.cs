/*
 * Processes an inspect task's result. Its log goes to the action's events, and the discovered tree
 * is merged under the agent. Any fingerprints found are completed from the task's own parameters,
 * replace older fingerprints with the same IP and are merged into the fingerprint container.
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
	public class InspectTask : AgentTask, IProcessTaskResult
	{
		public InspectTask() : base("inspect", "", false)
		{
		}

		public InspectTask(string taskBody) : base("inspect", taskBody, false)
		{
		}

		#region IProcessTaskResult Members

		public ActionStatus processResult(IContext ctx, XmlNode node, out PostAction pact)
		{
			int logId = Log.writeStartEx(LogLevel._Normal_, "Process inspect task results");

			pact = PostAction.pactNone;

			// 1. Put log to backgroundtasks event table
			XmlNode nLog = node.SelectSingleNode("discovered/log");
			DataReceiver.processLogNode(ctx.BTasks, ctx.Action, nLog);

			// 2. Check errors
			
			ActionStatus result = ActionStatus.failed;
			// The result is failed when the node reports failure or has no discovered child. It is
			// successfulWithInfo after merging discovered data alone, and successful once
			// fingerprints are merged too.
			if (((XmlElement) node).GetAttribute("result") != "failure")
			{
				// 3. Merge
				Merge mrg = new Merge(ctx);
				XmlNode inspected = node.SelectSingleNode("discovered");
				if (inspected != null)
				{
					result = ActionStatus.successfulWithInfo;
					mrg.execute(inspected, AgentialId);
						
					// 4. Update of Fingerprints

					XmlNode nFP = inspected.SelectSingleNode("fingerprints");
					if (nFP != null && nFP.HasChildNodes)
					{
						// CustomBody is parsed as the task XML. Each FPInfo ip must match an item
						// of a Subnetwork parameter that has model and manufacturer children,
						// otherwise the lookups below throw.
						XmlDocument docTask = new XmlDocument();
						docTask.LoadXml(CustomBody);

						//adding new or updated fingerprints to existing merge tree
						XmlDocument docSubtree = new XmlDocument();
						// The fingerprints are copied into their own document, so the added
						// elements do not alter the received node.
						docSubtree.AppendChild(docSubtree.ImportNode(nFP, true));
						XmlNodeList inspectedFPs = docSubtree.DocumentElement.SelectNodes("//FPInfo");
						foreach(XmlElement nInspFP in inspectedFPs)
						{
							string ip = nInspFP.SelectSingleNode("ip").InnerText;
							XmlNode nInspTaskFP = docTask.SelectSingleNode(String.Format(
								"task/parameters/param[@name='Subnetwork' and item/text()='{0}']", ip));
							// Setting custom to 1 keeps these fingerprints from being removed when
							// checkPredefined reloads the list, and setting enabled to 1 lets
							// export include them.
							nInspFP.AppendChild(docSubtree.CreateElement("custom")).InnerText = "1";
							nInspFP.AppendChild(docSubtree.CreateElement("enabled")).InnerText = "1";
							nInspFP.AppendChild(docSubtree.CreateElement("model")).InnerText = 
								nInspTaskFP.SelectSingleNode("model").InnerText;
							XmlNode nVendor = nInspFP.SelectSingleNode("vendor");
							if (nVendor == null)
							{
								nVendor = nInspFP.AppendChild(docSubtree.CreateElement("vendor"));
							}
							nVendor.InnerText = nInspTaskFP.SelectSingleNode("manufacturer").InnerText;


							//deleting old fingerprints with the same ip-address, cause new one was definded
							Attributes attrT = new Attributes(ctx.Model.ModelClasses["Fingerprint"]);
							attrT.setValue("IP", ip);
							Instance[] oldFP = ctx.Cfg.selectInstances(ctx, null, null, null, attrT);
							foreach (Instance removed in oldFP)
							{
								ctx.Cfg.removeInstance(ctx, removed);
								LogEvent evt = new LogEvent(ctx.Action, EventType.info,
									"Remove old fingerprint from this ip", null, DateTime.Now);
								ctx.BTasks.addEvent(ctx.Action, evt);
							}
						}

						XmlNode cfgFP = FingerprintsHelper.nmap2cfg(docSubtree);
						mrg.execute(cfgFP.SelectSingleNode("member/instance"), 
							FingerprintsHelper.getFingerprintsInstance(ctx));
						result = ActionStatus.successful;
					}
				}
			}

			Log.writeOk(logId, LogLevel._Normal_, "Process inspect task results");

			return result;
		}
		#endregion
	}
}
