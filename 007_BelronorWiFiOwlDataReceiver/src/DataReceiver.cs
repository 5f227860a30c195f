/*
 * Handles one exchange with a site agent, where the agent posts a coreRequest XML document and
 * receives a coreResponse document. processAgentRequest resolves the agent's instance from its
 * GUID and refreshes the agent's status attributes. It then applies each taskResult element
 * through TaskResultProcessor and, unless no response is wanted, queues update tasks when the
 * agent's model, configuration, rules or fingerprints stamps differ from the server's. Finally it
 * writes the queued server-issued tasks into the response. An optional package gives each result a
 * position so that a result already stored for that package is not applied twice. The addAgentTask
 * overloads are also used on their own to queue tasks for an agent.
 */
using System;
using System.Collections;
using System.Xml;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Rules;
using Belronor.WiFiOwl.DbApi;
using System.Diagnostics;
using System.Globalization;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.DataReceiver
{
	public class DataReceiver
	{
		/// <summary>
		/// Created on first use by the Db property and released in dispose, so paths that never
		/// touch the database open no connection.
		/// </summary>
		Database m_db = null;
		XmlDocument m_response = new XmlDocument();
		BackgroundTasks m_btasks = new BackgroundTasks();
		/// <summary>
		/// Instance id of the agent's owning site, resolved from the request's agentGuid or passed
		/// in directly; later queries and new tasks are scoped to it.
		/// </summary>
		int m_agentialId = -1;
		/// <summary>
		/// Ids of tasks that the agent reported as still pending in this request; prepareNewTasks
		/// reads it, so processTaskResults must run first.
		/// </summary>
		ArrayList m_pendingTaskIds = new ArrayList();

		/// <summary>
		/// Modes of server-issued tasks that prepareNewTasks may send to the agent; other modes
		/// come from the agent itself and are never sent back.
		/// </summary>
		private static ArrayList core_modes = new ArrayList(
			new string[]{ "discovery", "inspect", "configuration", "model", "fingerprints", "rules", "chmonitoring" }
			);
		
		/// <summary>
		/// Opens its own Database and BackgroundTasks and disposes both on return, so its writes
		/// are separate from any connection the caller already holds.
		/// </summary>
		public static LogAction addAgentTask(IModelContext ctx, string actionName, string actionDetails, DateTime actionTime, Instance agential, AgentTask task)
		{
			using (Database db = new Database())
			using (BackgroundTasks btasks = new BackgroundTasks())
			{
				return addAgentTask(ctx, db, btasks, actionName, actionDetails, actionTime, agential, task);
			}
		}

		public static LogAction addAgentTask(IModelContext ctx, Database db, BackgroundTasks btasks, string actionName, string actionDetails, DateTime actionTime, Instance agential, AgentTask task)
		{
			Log.writeStart(LogLevel.Trace2, "Add explicit agent task");

			// For a unique task, a queued task with the same mode absorbs the new request: an info
			// event goes onto that task's action and the existing action is returned, with no new
			// task row.
			if (task.IsUnique)
				{
					ArrayList tasks = db.enumAgentTasks((IAgentTaskFactory)(new AgentTaskFactory()), agential.Id);
					foreach(AgentTask tsk in tasks)
					{
						if (task.Mode == tsk.Mode)
						{
							LogAction existAction = btasks.getAction(tsk.ActionId);
							LogEvent evt = new LogEvent(existAction, EventType.info, string.Format("Merging another request for unique agent task - '{0}'", actionName), actionDetails, actionTime);
							btasks.addEvent(existAction, evt);
							return existAction;
						}
					}
				}

			// The action is created before the deployment check, so a rejected discovery or
			// inspect request still leaves a failed action in the log.
			LogAction action = new LogAction(null, actionName, actionDetails, actionTime);
			btasks.createAction(action);

			if (task.Mode == "discovery" || task.Mode == "inspect")
			{
				using(Configuration conf = new Configuration())
				{
					Instance wiFiAgent = conf.getMemberInstance(ctx, agential, agential.Class.AllMembers["WifiAgent"]);
					bool abyssAgentNotExists = true;
					if (wiFiAgent != null)
					{
						Attributes wiFiAgentAtts = conf.getAttributes(ctx, wiFiAgent);
						string status = wiFiAgentAtts.getValue("Status");
						// An empty status or one of 2, 3, 8 or 9 counts as no usable agent; any
						// other status lets the task be queued.
						abyssAgentNotExists = Str.isEmpty(status) || status == "2" || status == "3" || status == "8" || status == "9";
					} 

					if (abyssAgentNotExists)
					{
						Attributes agentialAttrs = conf.getAttributes(ctx, agential);
						string msg = string.Format("Agent for site '{0}' is not deployed. Deploy agent first.", agentialAttrs.DisplayAs);
					
						btasks.addEvent(action, new LogEvent(action, EventType.error, msg, null, DateTime.Now));
						btasks.setActionStatus(action, ActionStatus.failed, DateTime.Now);

						// No task row has been added at this point; the caller receives the
						// message in the SoftException.
						throw new SoftException(msg);					
					}
				}
			}

			// Stores the task against both the site and the new action, which later result
			// handling uses to find the action.
			db.addAgentTask(agential.Id, action.Id, task);

			Log.writeOk(LogLevel.Trace2, "Add explicit agent task");

			return action;
		}

		XmlDocument m_request;
		IModelContext m_ctx;
		AgentDataPackage m_package;
		PackageProcessingInfo m_ppi = null;
		IPostAction m_pax;

		/// <summary>
		/// Used for a real agent request; m_request stays null in the other constructor, so only
		/// this path can run the request-reading methods.
		/// </summary>
		private DataReceiver(XmlDocument request, IModelContext ctx, AgentDataPackage package, IPostAction pax)
		{
			m_ctx = ctx;
			m_request = request;
			m_package = package;
			m_pax = pax;

			if(m_request.DocumentElement.Name != "coreRequest")
				throw new Exception("Bad request format - root element is not <coreRequest>");

			// A missing agentGuid attribute fails here with a null reference, and a malformed
			// value fails in the Guid parser before any state is written.
			Guid agentGuid = new Guid(request.DocumentElement.Attributes["agentGuid"].Value);
			m_agentialId = Db.getInstanceIdByGuid(m_ctx.Model, agentGuid);

			m_response.LoadXml("<coreResponse/>");
		}

		private DataReceiver(IModelContext ctx, int agentialId)
		{
			m_ctx = ctx;
			m_agentialId = agentialId;
			m_response.LoadXml("<coreResponse/>");
		}

		private Database Db
		{
			get
			{
				if(m_db == null) m_db = new Database();
				return m_db;
			}
		}

		/// <summary>
		/// Null when the request came without a package; callers use that null to choose between
		/// per-package commits and direct task removal.
		/// </summary>
		private PackageProcessingInfo PPInfo
		{
			get
			{
				// Loads the package's stored results once, on first use, and keeps them for the
				// rest of the request.
				if(m_ppi == null && m_package != null)
					m_ppi = new PackageProcessingInfo(Db, m_package, m_agentialId);
				return m_ppi;
			}
		}

		/// <summary>
		/// Builds the same task element that prepareNewTasks builds, but for one given task id, and
		/// throws when that task does not belong to the agent's site.
		/// </summary>
		private XmlDocument dumpTask_(int taskId)
		{
			AgentTask task = Db.getAgentTask((IAgentTaskFactory)(AgentTaskFactory.Instance), taskId, this.m_agentialId);
			if (task == null) throw new ApplicationException("Can't find task");

			XmlElement taskNode = m_response.CreateElement("task");
			taskNode.SetAttribute("mode", task.Mode);
			taskNode.SetAttribute("id", task.Id.ToString());

			XmlDocument body = new XmlDocument();
			// constructBody must return well-formed XML with a root element; that root is
			// deep-copied with ImportNode because nodes cannot be appended across documents.
			body.LoadXml(task.constructBody(m_ctx, this.Db));
			taskNode.AppendChild(m_response.ImportNode(body.DocumentElement, true));

			m_response.DocumentElement.AppendChild(taskNode);

			Log.write(LogLevel.Trace4, "Prepare task {0}", task);

			return m_response;
		}

		/// <summary>
		/// Entry point for sending a single task without a request; the receiver is disposed even
		/// when the task lookup throws.
		/// </summary>
		public static XmlDocument dumpTask(IModelContext ctx, int agentialId, int taskId)
		{
			DataReceiver receiver = new DataReceiver(ctx, agentialId);
			try
			{
				return receiver.dumpTask_(taskId);
			}
			finally
			{
				receiver.dispose();
			}
		}

		private void updateAgentLastActivityDate()
		{
			using (Configuration conf = new Configuration())
			{
				Instance instAgential = conf.getInstance(m_ctx, m_agentialId);
				// Only the first WifiAgent member is updated; a site with no such member is left
				// untouched.
				Instance[] agents = conf.getMemberInstances(m_ctx, instAgential, instAgential.Class.AllMembers["WifiAgent"]);
				if (agents.Length > 0)
				{
					Instance agent = agents[0];
					Attributes attrs = conf.getAttributes(m_ctx, agent);
					attrs.setValue("LastActivityDateTime", System.DateTime.Now.ToString(CultureInfo.InvariantCulture));

					// if agent is not in 'offline' or 'deploy faield' or 'undeploy pending', 
					// and agent has agent id, set its status to 'up'
					string status = attrs.getValue("Status");
					if (status == "0" || status == "2" || status == "3")
					{
						if (attrs.getValue("HostID") != "")
						{
							// set agent 'up'
							attrs.setValue("Status", "1");
							attrs.setValue("TheStatusDateTime", System.DateTime.Now.ToString(CultureInfo.InvariantCulture));
						}
					}

					// Statuses 7, 8 and 9 move to 5 under the same HostID condition; for example
					// status 8 with a non-empty HostID becomes 5 and gets a new status time.
					if (status == "7" || status == "8" || status == "9")
					{
						if (attrs.getValue("HostID") != "")
						{
							attrs.setValue("Status", "5");
							attrs.setValue("TheStatusDateTime", System.DateTime.Now.ToString(CultureInfo.InvariantCulture));
						}
					}

					// GetAttribute returns an empty string when the attribute is absent, in which
					// case neither monitoring transition applies.
					string siteMonitoringStatus = m_request.DocumentElement.GetAttribute("monitoringStatus");
					if (siteMonitoringStatus != null && siteMonitoringStatus != "")
					{
						// Status 4 with paused becomes 5, and status 6 with active becomes 1;
						// other combinations leave the status as set above.
						if (status == "4" && siteMonitoringStatus == "paused")
						{
							attrs.setValue("Status", "5");
							attrs.setValue("TheStatusDateTime", System.DateTime.Now.ToString(CultureInfo.InvariantCulture));
						}
						if (status == "6" && siteMonitoringStatus == "active")
						{
							attrs.setValue("Status", "1");
							attrs.setValue("TheStatusDateTime", System.DateTime.Now.ToString(CultureInfo.InvariantCulture));
						}
					}

					bool exists;
					// All attribute changes, including the activity time, are written in this
					// single call at the end.
					conf.updateAttributesSilent(m_ctx, agent, attrs, out exists);
				}
			}
		}

		private void replicateMasterStorage()
		{
			Log.writeStart(LogLevel.Trace4, "Replicate master storage");

			using (Configuration conf = new Configuration())
			{
				Instance instAgential = conf.getInstance(m_ctx, m_agentialId);

				// model
				XmlAttribute modelVersion = m_request.DocumentElement.Attributes["modelVersion"];
				// A missing attribute is compared as the text NULL, so an agent that sends no
				// version always differs from the model version and gets a model task.
				string curModelVersion = modelVersion == null ? "NULL" : modelVersion.Value;
				if (m_ctx.Model.ModelVersion.ToString() != curModelVersion)
				{
					// The static overload is used, so each queued task is written through its own
					// connection; prepareNewTasks, which runs afterwards, still finds it.
					DataReceiver.addAgentTask(m_ctx, "Agent task", string.Format("Update model from v{0} to v{1}", curModelVersion, m_ctx.Model.ModelVersion), DateTime.Now,
						instAgential,
						new ModelTask());
				}

				// configuration
				XmlAttribute rootTimestamp = m_request.DocumentElement.Attributes["rootTimestamp"];
				string curRootTimestamp = rootTimestamp == null ? "NULL" : rootTimestamp.Value;
				XmlAttribute agentialTimestamp = m_request.DocumentElement.Attributes["agentialTimestamp"];
				string curAgentialTimestamp = agentialTimestamp == null ? "NULL" : agentialTimestamp.Value;

				Instance rootInstance = conf.getInstance(m_ctx, Db.findRootOwner(m_agentialId));
				// Either stamp differing queues one configuration task; the log text shows both
				// old and new pairs, for example root from [NULL] to the current root stamp.
				if (instAgential.Timestamp != curAgentialTimestamp || rootInstance.Timestamp != curRootTimestamp)
				{
					string msg = string.Format("Update configuration:\n\troot - from [{0}] to [{1}]" +
						"\n\tagential - from [{2}] to [{3}]", curRootTimestamp, rootInstance.Timestamp, curAgentialTimestamp, instAgential.Timestamp);

					DataReceiver.addAgentTask(m_ctx, "Agent task", msg, DateTime.Now,
						instAgential,
						new ConfigurationTask());
				}

				// rules
				XmlAttribute rulesTimestamp = m_request.DocumentElement.Attributes["rulesTimestamp"];
				string curRulesTimestamp = rulesTimestamp == null ? "NULL" : rulesTimestamp.Value;
				RulesImplementation rl = new RulesImplementation();
				string rulesTstamp = rl.getTimestamp(m_ctx);
				// Only the stamp is needed, so the rules object is released right after reading
				// it.
				rl.Dispose();
				if (rulesTstamp != curRulesTimestamp)
				{
					string msg = string.Format("Update rules:\n\tfrom [{0}] to [{1}]", curRulesTimestamp, rulesTstamp);
					DataReceiver.addAgentTask(m_ctx, "Agent task", msg, DateTime.Now,
						instAgential,
						new RulesTask());
				}

				// fingerprints
				XmlAttribute fingerprintsTimestamp = m_request.DocumentElement.Attributes["fpTimestamp"];
				string curFingerprintsTimestamp = fingerprintsTimestamp == null ? "NULL" : fingerprintsTimestamp.Value;
				// The fingerprints lookup needs the combined context of model, database,
				// configuration and background tasks that this receiver already holds.
				FullContext ctx = new FullContext(m_ctx, Db, conf, m_btasks, null);
				string fpTimestamp = FingerprintsHelper.getFingerprintsInstance(ctx).Timestamp;
				if (fpTimestamp != curFingerprintsTimestamp)
				{
					DataReceiver.addAgentTask(m_ctx, "Agent task", "Update fingerprints", DateTime.Now,
						instAgential,
						new FingerprintsTask());
				}
			}

			Log.writeOk(LogLevel.Trace4, "Replicate master storage");
		}

		private void prepareNewTasks()
		{
			Log.writeStart(LogLevel.Trace4, "Prepare new tasks");

			ArrayList tasks = Db.enumAgentTasks((IAgentTaskFactory)new AgentTaskFactory(), m_agentialId);
			foreach(AgentTask task in tasks)
			{
				// CoreTask instances and modes outside core_modes are kept in the database but not
				// sent.
				if (!(task is CoreTask) && core_modes.Contains(task.Mode))
				{
					// A task the agent reported as pending in this same request is not sent again,
					// which avoids restarting work still running on the agent.
					if (m_pendingTaskIds.Contains(task.Id))
					{
						Log.write(LogLevel.Trace4, "Task {0} is pending", task);
					}
					else
					{
						XmlElement taskNode = m_response.CreateElement("task");
						taskNode.SetAttribute("mode", task.Mode);
						taskNode.SetAttribute("id", task.Id.ToString());

						XmlDocument body = new XmlDocument();
						body.LoadXml(task.constructBody(m_ctx, this.Db));
						taskNode.AppendChild(m_response.ImportNode(body.DocumentElement, true));

						m_response.DocumentElement.AppendChild(taskNode);

						Log.write(LogLevel.Trace4, "Prepare task {0}", task);
					}
				}
			}

			Log.writeOk(LogLevel.Trace4, "Prepare new tasks");
		}

		private void processTaskResults()
		{
			Log.writeStart(LogLevel.Trace4, "Process task results");

			// Counts only taskResult elements, so other child elements do not shift positions;
			// children foo, taskResult, taskResult give indices 0 and 1.
			int index = 0;
			for (int i = 0; i < m_request.DocumentElement.ChildNodes.Count; i++)
			{
				XmlNode taskResult = m_request.DocumentElement.ChildNodes[i];

				switch(taskResult.Name)
				{
					case "taskResult":
					{
						// Without a package nothing counts as committed and every result is
						// processed.
						bool isTaskResultCommitted = PPInfo != null ? PPInfo.isTaskResultCommitted(index) : false;

						if (!isTaskResultCommitted)
						{
							AgentTask task = _lookForOrCreateNewAgentTask(taskResult, index);
							if (task != null)
							{
								LogAction action = m_btasks.getAction(task.ActionId);

								bool needRemove = false;
								PostAction pact = PostAction.pactNone;

                                // A pending report only updates progress; needRemove stays false,
                                // so the task remains queued.
                                if ((taskResult.Attributes["status"] != null && taskResult.Attributes["status"].Value == "pending"))                                     
                                {
                                    processPendingTask(task, action, taskResult);
                                }
                                else
								{
									try
									{
										ActionStatus actionStatus = ActionStatus.failed;

										using (TaskResultProcessor proc = new TaskResultProcessor())
										{
											// The processor returns the action's final status and,
											// through pact, any follow-up step such as sending
											// mail.
											actionStatus = proc.execute(m_ctx, m_btasks, action, task as IProcessTaskResult, taskResult, out pact);
										}

										m_btasks.setActionStatus(action, actionStatus, DateTime.Now);
										needRemove = true;

									}
									catch (Exception ex)
									{
										LogEvent evt = new LogEvent(action, EventType.error, "Error while processing task results", TraceEx.exMessage(ex), DateTime.Now);
										m_btasks.addEvent(action, evt);
										m_btasks.setActionStatus(action, ActionStatus.failed, DateTime.Now);
										
										//wrap exception
										XmlElement err = m_response.CreateElement("error");
										err.SetAttribute("taskId", task.Id.ToString());
										err.AppendChild(m_response.CreateTextNode(ex.ToString()));
										m_response.DocumentElement.AppendChild(err);
										throw;
									}
								}

								// With a package, the result is stored under its position and
								// remembered in PPInfo; the task itself is removed only when
								// needRemove is set.
								if (PPInfo != null)
								{
									this.Db.commitTaskResult(task, PPInfo.Package, index, needRemove);
									PPInfo.addTaskResult(task, index);
								}
								else if (needRemove)
								{
									this.Db.removeAgentTask(task.Id);
								}


								if (PostAction.pactSendMail == pact)
								{
									// Mail fields come from the task's custom body; any of mailto,
									// subject, zippy or message that is missing keeps the
									// SendMailInfo default.
									XmlDocument doc = new XmlDocument();
									doc.LoadXml(task.CustomBody);

									SendMailInfo info = new SendMailInfo();
									XmlNode node = doc.DocumentElement.SelectSingleNode("mailto");
									if (node != null)
										info.mailTo = node.InnerText;

									node = doc.DocumentElement.SelectSingleNode("subject");
									if (node != null)
										info.subject = node.InnerText;

									node = doc.DocumentElement.SelectSingleNode("zippy");
									if (node != null)
										info.zippy = node.InnerText;

									node = doc.DocumentElement.SelectSingleNode("message");
									if (node != null)
										info.message = node.InnerText;

									m_pax.sendMail(info, action.Id);
								}
							}
							else
							{
								// The id attribute is read only for the log message, with -1
								// standing for no id.
								int taskId = taskResult.Attributes["id"] == null ? -1 : int.Parse(taskResult.Attributes["id"].Value);
								Log.writeFailed(LogLevel.Trace2, "Received results for non-existing agent task id={0}", taskId);
							}
						}
						else
						{
							// A result at this position was already stored for the same package,
							// so it is skipped but still counted.
							Log.writeFailed(LogLevel.Trace1, "Results are already processed: package='{0}', pos='{1}'", PPInfo.Package, index);
						}
						
						index++;
						break;
					}
				} //switch
			}

			Log.writeOk(LogLevel.Trace4, "Process task results");
		}

		private AgentTask _lookForOrCreateNewAgentTask(XmlNode node, int taskResultIndex)
		{
			AgentTask task = null;
			// With a package, results are matched by position only and the id attribute is not
			// consulted.
			if (PPInfo != null)
			{
				task = PPInfo.findTaskByTaskResult(taskResultIndex);
			}
			else if (node.Attributes["id"] != null)
			{
				task = Db.getAgentTask((IAgentTaskFactory)AgentTaskFactory.Instance, Convert.ToInt32(node.Attributes["id"].Value), this.m_agentialId);
			}

			if (task == null)
			{
				int id = -1;
				string mode = null;

				if (node.Attributes["mode"] != null)
				{
					mode = node.Attributes["mode"].Value;
				}
				else if (node.Attributes["status"] != null && node.Attributes["status"].Value == "pending")
				{
				}
				else
				{
					throw new FatalException("Task without 'mode' and 'status'='pending', xml={0}", node.OuterXml);
				}

				switch(mode)
				{
					// Agent-initiated modes have no queued task, so a new action and task row are
					// created for the incoming data and then loaded back below.
					case "measurements":
					{
						LogAction action = new LogAction(null, "Receiving measurements data", "", System.DateTime.Now);
						this.m_btasks.createAction(action);
						id = Db.addAgentTask(this.m_agentialId, action.Id, new MeasurementsTask());
						break;
					}
					case "alert":
					{
						LogAction action = new LogAction(null, "Receiving alerts", "", System.DateTime.Now);
						this.m_btasks.createAction(action);
						id = Db.addAgentTask(this.m_agentialId, action.Id, new AlertsTask());
						break;
					}
					case "errorReport":
					{
						// An errorReport result must carry an errorReport child with a description
						// attribute, which becomes the action's details.
						XmlNode errorReport = node.SelectSingleNode("errorReport");
						string desc = errorReport.Attributes["description"].Value;

						LogAction action = new LogAction(null, "Receiving error report", desc, System.DateTime.Now);
						this.m_btasks.createAction(action);
						id = Db.addAgentTask(this.m_agentialId, action.Id, new ErrorReportTask());
						break;
					}
					case "spiderLog":
					{
						LogAction action = new LogAction(null, "Receiving spider log", "", System.DateTime.Now);
						this.m_btasks.createAction(action);
						id = Db.addAgentTask(this.m_agentialId, action.Id, new SpiderLogTask());
						break;
					}
					case "MonitoringStatus":
					{
						LogAction action = new LogAction(null, "Updating APs monitoring status", "", System.DateTime.Now);
						this.m_btasks.createAction(action);
						id = Db.addAgentTask(this.m_agentialId, action.Id, new APsMonitoringStatusTask());
						break;
					}
					// Server-issued modes and a pending result with no mode reuse the id sent by
					// the agent; a missing id attribute fails here.
					case null:
					case "discovery":
					case "inspect":
					case "model":
					case "rules":
					case "fingerprints":
					case "configuration":
					case "chmonitoring":
					{
						id = int.Parse(node.Attributes["id"].Value);
						break;
					}
					default:
						throw new GenericException("Bad task mode - '{0}'", mode);
				}

				// May still be null if the id names no task of this site; the caller then logs the
				// result as belonging to a non-existing task.
				task = Db.getAgentTask(AgentTaskFactory.Instance, id, this.m_agentialId);
			}

			return task;
		}

		/// <summary>
		/// Copies each event element into the action's log; each field comes from an attribute
		/// child named type, message, description or time.
		/// </summary>
		internal static void processLogNode(BackgroundTasks btasks, LogAction action, XmlNode logNode)
		{
			if (logNode != null)
			{
				XmlNodeList events = logNode.SelectNodes("event");
				foreach(XmlNode node in events)
				{
					try
					{
						EventType type = (EventType)Convert.ToInt32(node.SelectSingleNode("attribute[@name='type']").InnerText);
						string message = node.SelectSingleNode("attribute[@name='message']").InnerText;
						string desc = node.SelectSingleNode("attribute[@name='description']").InnerText;
						// The time is parsed in the invariant culture and then converted to local
						// time.
						DateTime time = Convert.ToDateTime(node.SelectSingleNode("attribute[@name='time']").InnerText, System.Globalization.CultureInfo.InvariantCulture).ToLocalTime();

						LogEvent evt = new LogEvent(action, type, message, desc, time);
						btasks.addEvent(action, evt);
					}
					catch(Exception ex)
					{
						LogEvent evt = new LogEvent(action, EventType.error, "Error processing Spider log", 
							string.Format("xml='{0}'\nerror='{1}'", node.OuterXml, ex.Message), DateTime.UtcNow);
						btasks.addEvent(action, evt);
					}
				}				
			}
		}		

		/// <summary>
		/// Records the task id in every case so that prepareNewTasks does not resend it during this
		/// request.
		/// </summary>
		private void processPendingTask(AgentTask task, LogAction action, XmlNode node)
		{
			if (task != null)
			{
				if (task is DiscoveryTask)
				{
					_processDiscoveryPending(action, task as DiscoveryTask, node);
				}
				else
				{
					this.m_btasks.addEvent(action, new LogEvent(action, EventType.info, "Pending...", "", DateTime.Now));
				}

				m_pendingTaskIds.Add(task.Id);
			}
		}

		/// <summary>
		/// Folds the progress logs of a running discovery into the action's discovery report and
		/// then also copies their events into the action log.
		/// </summary>
		private void _processDiscoveryPending(LogAction action, DiscoveryTask task, XmlNode node)
		{
			XmlNodeList pendingResult = node.SelectNodes("log");
			if (pendingResult.Count > 0)
			{
				int maxProgress = 0;
				// maxProgress is the largest progress value seen and hostsProcessed the last one
				// seen; logs with progress 30, 70, 50 and hostsProcessed 12 then 15 give 70 and
				// 15, and -1 means none were reported.
				int hostsProcessed = -1;
				foreach (XmlElement log in pendingResult)
				{
					if (log.Attributes["progress"] != null)
					{
						int progress = XmlConvert.ToInt32(log.GetAttribute("progress"));
						if (progress > maxProgress)
							maxProgress = progress;
					}

					if (log.Attributes["hostsProcessed"] != null)
					{
						hostsProcessed = XmlConvert.ToInt32(log.GetAttribute("hostsProcessed"));
					}
				}

				XmlDocument report = new XmlDocument();
				// The action's current report must already be well-formed XML for LoadXml to
				// accept it.
				report.LoadXml(this.m_btasks.getReportForAction(action));

				task.addLogEventsToReport(report, node.SelectNodes("log/event"), maxProgress, hostsProcessed);

				this.m_btasks.setReportForAction(action, "discovery", report.OuterXml);

				foreach (XmlNode logNode in pendingResult)
				{
					DataReceiver.processLogNode(this.m_btasks, action, logNode);
				}
			}			
		}

		/// <summary>
		/// Order matters: activity and status first, then results, which fill the pending ids, then
		/// update tasks, and finally new tasks.
		/// </summary>
		public static XmlDocument processAgentRequest(IModelContext ctx, XmlDocument request, AgentDataPackage package, bool noResponse, IPostAction pax)
		{
			DataReceiver recv = null;
			try
			{
				recv = new DataReceiver(request, ctx, package, pax);

				recv.updateAgentLastActivityDate();

				recv.processTaskResults();

				// With noResponse set, results are still applied but no update tasks are queued
				// and no tasks are sent.
				if (!noResponse)
				{
					recv.replicateMasterStorage();
					recv.prepareNewTasks();		
				}

                if (recv.m_response.ChildNodes.Count > 0)
				{
                    // Stamps the response with the agent's request time and the server's UTC time,
                    // joined by an arrow.
                    recv.m_response.DocumentElement.SetAttribute("time", request.DocumentElement.GetAttribute("time") + " - > " + DateTime.UtcNow.ToString());
				}

				return recv.m_response;
			}
			finally
			{
				if (recv != null) recv.dispose();
			}
		}

		/// <summary>
		/// Background tasks are always released; the database only if the Db property ever created
		/// it.
		/// </summary>
		private void dispose()
		{
			if (m_db != null) m_db.Dispose();
			m_db = null;

			m_btasks.Dispose();
		}

		/// <summary>
		/// Maps each taskResult position in a package to the task stored for it, letting a package
		/// that arrives again skip positions already applied.
		/// </summary>
		private class PackageProcessingInfo
		{
			public readonly AgentDataPackage Package;
			private readonly Hashtable m_results;

			public PackageProcessingInfo(Database db, AgentDataPackage package, int agentialId)
			{
				this.Package = package;
				m_results = db.getTaskResults(this.Package, (IAgentTaskFactory)(AgentTaskFactory.Instance), agentialId);
			}
			
			public bool isTaskResultCommitted(int index)
			{				
				return m_results.ContainsKey(index);
			}

			public AgentTask findTaskByTaskResult(int index)
			{
				// The Hashtable indexer returns null for an absent key, so an unknown position
				// yields null rather than an exception.
				return m_results[index] as AgentTask;
			}

			public void addTaskResult(AgentTask task, int taskResultIndex)
			{
				// Hashtable.Add throws on an existing key; processTaskResults reaches this only
				// for positions not yet committed.
				m_results.Add(taskResultIndex, task);
			}
		}
	}
}
