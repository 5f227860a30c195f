/*
 * Cancels background actions that have stayed in progress with no recent activity. execute opens
 * one BackgroundTasks and one Database, passes both to the scan and disposes both afterwards. The
 * scan cancels an action only if none of its events is newer than a 30-minute cutoff. A cancel
 * removes the action's agent task rows, records an Error event and marks the action Failed. For
 * "Rescan Network" actions it then reads mail settings from the task's custom XML body and
 * requests SendMail.aspx on the configured core URL.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Data.SqlClient;
using System.Xml;
using System.Web;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.ControllerService
{
	class BackgroundTasksCleaner
	{
        /// <summary>
        /// Serves both as the inactivity cutoff and, through TotalMinutes, as the "30 min." text in
        /// the cancel reason.
        /// </summary>
        private static TimeSpan deleteTimedOutThr = TimeSpan.FromMinutes(30);

		public static void execute() 
		{
			BackgroundTasks btasks = new BackgroundTasks();
			Database db = new Database();

			try 
			{
				Log.writeStart( LogLevel.Info, "Cleaning timed out tasks" );

				_cleanTimedOutTasks(btasks, db);

				Log.writeOk( LogLevel.Info, "Cleaning timed out tasks" );
			}
			finally 
			{
				// Runs in the finally block, so both handles are disposed even if logging or the
				// scan throws.
				btasks.Dispose();
                db.Dispose();
			}
		}

		private static void _cleanTimedOutTasks(BackgroundTasks btasks, Database db)
		{
			try 
			{
				Log.writeStart( LogLevel.Info, "Delete timed out background tasks" );
				
                DateTime time = DateTime.Now - deleteTimedOutThr;

				// The cutoff is passed as the upper time bound, and only actions still in progress
				// are requested.
				ArrayList actions = btasks.enumActions(null, DateTime.MinValue, time, ActionStatus.InProgress);
                Log.write(LogLevel.Info, "{0} timed out tasks were found", actions.Count);

				foreach (LogAction action in actions) 
				{
                    bool shouldCancel = true;
                    foreach (LogEvent e in btasks.enumEvents(action))
                    {
                        // Any single event newer than the cutoff means the action was active
                        // within the last 30 minutes, so it is left running.
                        if (e.Time > time)
                        {
                            shouldCancel = false;
                            break;
                        }
                    }

                    if (shouldCancel)                    
					    _tryCancelAction(btasks, db, action);                    
				}

				Log.writeOk( LogLevel.Info, "Delete timed out background tasks" );
			}
			catch (Exception ex)
			{
				// Errors are only logged, so a failed query aborts the rest of this pass without
				// reaching ControllerService's loop.
				Log.writeException( LogLevel.Info, ex );
				Log.writeFailed( LogLevel.Info, "Delete timed out background tasks" );
			}
		}

		private static void _tryCancelAction(BackgroundTasks btasks, Database db, LogAction action) 
		{
			// Holds the mode of the last row read, which decides the reason text later even when
			// the 24-hour delay did not apply.
			string mode = null;
			XmlDocument doc = null;

			try 
			{
				Log.write( LogLevel.Info, "Try to cancel action {0} ...", action.Id );

				SqlDataReader reader = db.executeReader(
					"SELECT * FROM [drwifi_agent_task] WHERE actionId = @0",
					action.Id	);
				try 
				{
					while (reader.Read()) 
					{
						mode = reader["mode"].ToString();

						if (mode == "core") 
						{
                            
							// If an action that started 10 hours ago has a core row, the method
							// returns here. Its rows, events and status are left unchanged, so a
							// later pass checks it again.
							if (action.StartTime > DateTime.Now.AddDays(-1))
							{
								Log.write(LogLevel.Info, "Action has attached core task, that has timeout=24h.");
								Log.write(LogLevel.Info, "Canceling action {0} was delayed", action.Id);
								return;
							}

						}
                        
					}
				}
				finally 
				{
					if (reader != null)
                        ((IDisposable)reader).Dispose();
				}

				//
				// if this is Rescan Network, then there is additional mail to send on client;
				// for it, we need ask a task;
				//
				if (action.Name == "Rescan Network") 
				{
					// Runs before the DELETE because the task is looked up by action id. Any
					// exception here jumps to the catch, so nothing is deleted or marked.
					DiscoveryTask task = db.getAgentTaskByAction(
						new AgentTaskFactory(), action.Id) as DiscoveryTask;
					task.changeReport(new FullContext(
						new ModelProduct(), db, new Config.Configuration(), btasks, action )
						);
					
					doc = new XmlDocument();
					doc.LoadXml(task.CustomBody);
				}

				//
				// after choosing a task, delete discovery agent tasks
				//
				db.executeNonQuery(
					"DELETE FROM [drwifi_agent_task] WHERE actionId = @0",
					action.Id   );
                                
				Log.write( LogLevel.Debug, "Agent tasks was deleted." );

                string reason = "Task was detected by GarbageCollector as having been inactive for " +
                                (mode == "core" ? "24 hours" : string.Format("{0} min.", deleteTimedOutThr.TotalMinutes));
				LogEvent e = new LogEvent(action, EventType.Error, "Cancel task", reason, DateTime.Now);
				btasks.addEvent( action, e);

				btasks.setActionStatus( action, ActionStatus.Failed, DateTime.Now );
                
				Log.write( LogLevel.Info, "Canceling task {0} OK", action.Id );

                // Mail is sent only after the status change, so a failed request is logged as
                // FAILED although the action is already Failed.
                if (doc != null)
                {
                    _sendCancelAction(doc, action);
                }
			} 
			catch (Exception ex) 
			{
                Log.write(LogLevel.Info, ex.ToString());
				Log.write(
					LogLevel.Info,
					"Garbage collection: canceling task {0} FAILED",
					action.Id );
			}
		}

		[OneWay]
		private static void _sendCancelAction(XmlDocument doc, LogAction action) 
		{
			XmlNode nodeTo = ((XmlElement)doc.DocumentElement).SelectSingleNode("mailto");
			XmlNode nodeSubject = ((XmlElement)doc.DocumentElement).SelectSingleNode("subject");
			XmlNode nodeZippy = ((XmlElement)doc.DocumentElement).SelectSingleNode("zippy");
			XmlNode nodeMessage = ((XmlElement)doc.DocumentElement).SelectSingleNode("message");

			// Without both mailto and subject, nothing is sent; zippy defaults to "zip" and
			// message to empty.
			if (nodeTo != null && nodeSubject != null) 
			{
				string _to = nodeTo.InnerText;

				// Appends the cancel time in day-month-year_hour-minute-second form, with dashes
				// and an underscore instead of spaces or colons.
				string _subject =
					nodeSubject.InnerText
					+ @"_Task canceled at "
					+ DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss");

				string _zippy = "zip";
				if (nodeZippy != null) 
				{
					_zippy = nodeZippy.InnerText;
				}

				string _message = "";
				if (nodeMessage != null) 
				{
					_message = nodeMessage.InnerText;
				}

				string url = 
					"/SendMail.aspx?_mailto={0}&_from=scheduled_rescan&_actid={1}&_subj={2}&_archfrm={3}&_mess={4}";

				// Every text value is URL-encoded. The numeric action id is inserted as it is,
				// after the coreUrl prefix from appSettings.
				string absUrl = ConfigurationSettings.AppSettings["coreUrl"] + string.Format(
					url,
					HttpUtility.UrlEncode(_to), 
					action.Id.ToString(),
					HttpUtility.UrlEncode(_subject),
					HttpUtility.UrlEncode(_zippy),
					HttpUtility.UrlEncode(_message)
					);

				System.Net.HttpWebRequest req = System.Net.WebRequest.Create(absUrl) as System.Net.HttpWebRequest;
				req.UserAgent = "wiFiTaskLauncher";
				
				// The response body is ignored. A WebException from GetResponse reaches the
				// caller's catch.
				System.Net.HttpWebResponse resp = req.GetResponse() as System.Net.HttpWebResponse;
				resp.Close();
			}
		}
	}
}
