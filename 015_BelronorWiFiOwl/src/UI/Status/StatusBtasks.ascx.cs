/*
 * Builds the background-task status indicator. It shows a gear image that is animated while any
 * task is executing and fills two hidden fields: a one-line summary and an HTML tooltip. The
 * tooltip combines the running count, the number of tasks that failed in the last 24 hours, and
 * either links to running "Rescan Network" tasks or a report on the last one. When the one-shot
 * Session flag BTaskFromStorage is set, the running count is taken from Session instead of being
 * enumerated. Any exception clears the tooltip and falls back to a plain title.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Web.UI;
using Belronor.WiFiOwl.CommonTools;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Belronor.WiFiOwl;
using Belronor.WiFiOwl.DataReceiver;

namespace Belronor.WiFiOwl.UI.Status
{
	/// <summary>
	/// Display an image that active when a Discovery or FunctionConfig task is processing
	/// </summary>
	public class StatusBtasks : GenericPage
	{
		#region Controls
		protected System.Web.UI.HtmlControls.HtmlInputHidden	hTaskCount;
		protected System.Web.UI.HtmlControls.HtmlInputHidden	hToolTip;
		protected System.Web.UI.HtmlControls.HtmlImage			imgBTasks;
		#endregion
		#region Page Load handler
		private void Page_Load(object sender, System.EventArgs e)
		{
            int logId;
            Log.writeStart(out logId, LogLevel.Debug, "Start Page loading...");
            try
			{
				imgBTasks.Attributes.Add("onmouseover","showToolTip()");
				imgBTasks.Attributes.Add("onmouseout","setUPTTTimeOut()");

				// Calculate the dates for 24 hours
				DateTime now = DateTime.Now;
				DateTime last24h = now.AddHours(-24);

				// the failed background task of last 24 hours
				ArrayList bList = BTasks.enumActions(null, last24h, now, ActionStatus.Failed);
				// The count link turns red when at least one task failed in the window.
				string failedStyle = string.Empty;
				if (bList.Count > 0)
					failedStyle = "style='COLOR:RED'";

				string bTaskStatus24h = "<a "+failedStyle+" href=\"javascript:window.top.navigate('"+SiteLayout.FailedBtasksFor24h+"')\">"+bList.Count.ToString()+" ";
				// 1 gives "1 task</a> has", 3 gives "3 tasks</a> have".
				if (bList.Count == 1)
					bTaskStatus24h += "task</a> has ";
				else
					bTaskStatus24h += "tasks</a> have ";
				bTaskStatus24h = "<tr><td nowrap>" + bTaskStatus24h + " failed for 24 hours.</td></tr>";
 
				// get the stored info for fast loading
				bool bdefaultPage = false;
				// The flag is cleared on use, so only the next load after it is set reads the
				// cached count.
				if (Session["BTaskFromStorage"] != null)
				{
					bdefaultPage = true;
					Session["BTaskFromStorage"] = null;
				}

				// the tasks list
				int taskCount = 0;

				// Stays true unless the enumeration below finds an executing "Rescan Network"
				// task. When true, a report on the last such task is built instead of the running
				// list.
				bool isRescanNetworkRunning = true;
				int rescanCnt = 0;

				// the "Rescan Network" xhtml content
				string rescanHtmContent = string.Empty;

				// The cached path skips enumeration, so rescanHtmContent stays empty and the
				// last-task report is shown.
				if (bdefaultPage && Session["alistBTCount"] != null)
				{
					taskCount = (int)Session["alistBTCount"];
				}
				else
				{
					// Using 1900-01-01 to DateTime.MaxValue as the range selects executing tasks
					// regardless of start time.
					DateTime defaultDate = new DateTime(1900, 1, 1);
					ArrayList list = BTasks.enumActions(null, defaultDate, DateTime.MaxValue, ActionStatus.Executing);
					taskCount = list.Count;
					Session["alistBTCount"] = taskCount;

					foreach (LogAction btask in list)
					{
						if (btask.Name == "Rescan Network")
						{
							isRescanNetworkRunning = false;
							rescanCnt++;
							// The invariant "G" format keeps the start time the same on every
							// server culture.
							rescanHtmContent = rescanHtmContent + " - <a href=\"javascript:window.top.navigate('" + SiteLayout.BTask + "?id=" + btask.Id.ToString() + "')\">Started at: " + btask.StartTime.ToString("G", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "</a><br>";
						}
					}
					rescanHtmContent = "<tr><td>"+rescanHtmContent+"</td></tr>";
				}

				if (taskCount > 0)
					imgBTasks.Src = "images/ani-gear.gif";
				else
					imgBTasks.Src = "images/gear.gif";

				string displayStatus = string.Empty;
				// The tooltip line is added only when something is running.
				if (taskCount > 0)
				{
					string status = "<tr><td nowrap>There {0} <a href=\"javascript:window.top.navigate('" + SiteLayout.RunningBTasks + "')\"> {1} {2}</a> running.</td></tr>";
					displayStatus = string.Format(status, taskCount == 1 ? "is" : "are", taskCount, taskCount == 1 ? "task" : "tasks" );
				}

				// The summary always gets text, and a link only when tasks run: 0 gives "There are
				// 0 tasks running."
				string status2 = "There {0} {1} {2} running.";
				if (taskCount > 0)
					status2 = "There {0} <a href=\""+SiteLayout.RunningBTasks+"\" class=\"title2Italic\" target=\"_parent\">{1} {2} running.</a>";
				string str = string.Format(status2, taskCount == 1 ? "is" : "are", taskCount, taskCount == 1 ? "task" : "tasks");

				this.hTaskCount.Value = str;

				string rescanTasks = string.Empty;
				if (isRescanNetworkRunning)
				{
					// Any exception while building the last-task report is logged and leaves only
					// this section empty, so the rest of the tooltip still renders.
					try
					{
						rescanTasks = string.Empty;
						BackgroundTasks bTasks = this.BTasks;
						LogAction lastTask = bTasks.getLastTask("Rescan Network");
						string startedAt = "<tr><td>- Started at: " + lastTask.StartTime.ToString("G", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "</td></tr>";
						DiscoveryBriefReportWrapper report = new DiscoveryBriefReportWrapper(bTasks, lastTask);

						// the processing time
						TimeSpan duration = report.Duration;
						string durationText = string.Empty;
						// A duration of 1 day, 2 h, 3 min and 4 s renders as "1.02:03:04". The day
						// part is omitted when it is zero.
						if (duration.Days > 0)
							durationText += duration.Days.ToString() + ".";
						durationText += duration.Hours.ToString("00") + ":" + duration.Minutes.ToString("00") + ":" + duration.Seconds.ToString("00");
						string processingTime = "<tr><td>- Processing time: " + durationText + "</td></tr>";

						string statusStyle = string.Empty;
						string statusText = string.Empty;
						// Statuses not listed leave both the text and the style empty.
						switch (lastTask.Status)
						{
							case ActionStatus.SuccessfulWithInfo:
								statusText = "Successful with Info";
								statusStyle = "style='COLOR:GREEN'";
								break;
							case ActionStatus.Successful:
								statusText = "Successful";
								statusStyle = "style='COLOR:GREEN'";
								break;
							case ActionStatus.Failed:
								statusText = "Failed";
								statusStyle = "style='COLOR:RED'";
								break;
							case ActionStatus.Canceled:
								statusText = "Canceled";
								statusStyle = "style='COLOR:RED'";
								break;
							case ActionStatus.Executing:
								statusText = "Executing";
								break;
						}

						bool isFailed = lastTask.Status == ActionStatus.Failed || lastTask.Status == ActionStatus.Canceled;
						string reportLink;
						// Failed, canceled and with-info tasks link to the custom report. Other
						// statuses link to the after-discovery page.
						if (isFailed || lastTask.Status == ActionStatus.SuccessfulWithInfo)
							reportLink = SiteLayout.BTaskCustomReport + "?id=" + lastTask.Id.ToString();
						else
							reportLink = SiteLayout.AfterDiscovery + "?idBTask=" + lastTask.Id.ToString();
						string statusLine = "<tr><td>- Status: <a " + statusStyle + " href=\"javascript:window.top.navigate('" + reportLink + "')\">" + statusText + ".</a></td></tr>";

						string details;
						// Failed or canceled tasks show only start time, duration and status.
						// Other statuses add host, access point, client, error and warning counts.
						if (isFailed)
						{
							details = startedAt + processingTime + statusLine;
						}
						else
						{
							string newAccessPoints;
							// 2 new access points render bold as "2 (potentially rogue APs)". Only
							// a count of 1 drops the "s".
							if (report.NewAccessPointCount > 0)
								newAccessPoints = "<SPAN style='font: bold'>" + report.NewAccessPointCount.ToString() + string.Format(" (<font color=red>potentially rogue AP{0}</font>)", report.NewAccessPointCount > 1 ? "s" : "") + "</SPAN>";
							else
								newAccessPoints = report.NewAccessPointCount.ToString();

							string hostLine = "<tr><td>- Host processed: " + report.HostCount.ToString() + ".</td></tr>";
							string accessPointLines = "<tr><td> - Access Points:<br><table style=\"MARGIN-LEFT: 10px\" cellSpacing=\"0\" cellPadding=\"0\" border=0 bordercolor=blue><tr><td>- All: " + report.AccessPointCount.ToString() +
								"</td></tr><tr><td>- New: " + newAccessPoints +
								"</td></tr><tr><td>- Updated: " + report.UpdatedAccessPointCount.ToString() + "</td></tr></table></td></tr>";

							string newClients;
							if (report.NewWiFiClientCount > 0)
								newClients = "<SPAN style='font: bold'>" + report.NewWiFiClientCount.ToString() + "</SPAN>";
							else
								newClients = report.NewWiFiClientCount.ToString();

							string clientLines = "<tr><td> - Wi-Fi Clients:<br><table style=\"MARGIN-LEFT: 10px\" cellSpacing=\"0\" cellPadding=\"0\" border=0 bordercolor=blue><tr><td>- All: " + report.WiFiClientCount.ToString() +
								"</td></tr><tr><td>- New: " + newClients + "</td></tr></table></td></tr>";
							string errorsLine = "<tr><td>- Errors: " + report.ErrorEvents.Count.ToString() + "</td></tr>";
							string warningsLine = "<tr><td>- Warnings: " + report.WarningEvents.Count.ToString() + "</td></tr>";

							details = startedAt + processingTime + statusLine + hostLine + accessPointLines + clientLines + errorsLine + warningsLine;
						}

						rescanTasks = "<tr><td>Last 'Rescan Network' task:<br><table style=\"MARGIN-LEFT: 10px\" cellSpacing=\"0\" cellPadding=\"0\" border=0 bordercolor=red>" + details + "</table></td></tr>";
					}
					catch (Exception rescanException)
					{
						Log.writeFailed(LogLevel.Simple, "Page failed with the exception : " + rescanException.ToString());
						rescanTasks = string.Empty;
					}
				}
				else
				{
					// Links to the task list filtered to executing tasks whose name contains
					// "Rescan Network".
					rescanTasks = "<tr><td><a href=\"javascript:window.top.navigate('" + SiteLayout.BTasks + "?from=e1%2f1%2f2000+12%3a00%3a00+AM&to=0&namecontain=Rescan+Network&status=Executing&generate=yes&desc=yes')\">" + rescanCnt.ToString() + " 'Rescan Network' ";
					if (rescanCnt == 1)
						rescanTasks += "task</a> is";
					else
						rescanTasks += "tasks</a> are";
					rescanTasks += " running:<br><table style=\"MARGIN-LEFT: 10px\" cellSpacing=\"0\" cellPadding=\"0\" border=0 bordercolor=blue>" + rescanHtmContent + "</table></td></tr>";
				}

				imgBTasks.Attributes.Add("onclick","javascript:window.top.navigate('" + SiteLayout.RunningBTasks + "')");

				// Tooltip order: running count, 24-hour failures, a rule, then the rescan section.
				this.hToolTip.Value= "<table id=\"tblToolTip\" style=\"MARGIN: 5px\" cellSpacing=\"0\" cellPadding=\"0\" border=0 bordercolor=green>"+displayStatus+bTaskStatus24h+
										"<tr><td><hr class=\"default\"></td></tr>"+rescanTasks+ "</table>";
			}
			catch (Exception exception)
			{
				// Without the tooltip, the image still gets a plain title.
				hToolTip.Value = string.Empty;
				imgBTasks.Attributes.Add("title", "Background tasks");
				Log.writeFailed(LogLevel.Simple, "Page failed with the exception : " + exception.ToString());
			}

            Log.writeOk(logId, LogLevel.Debug, "End Page loading.");
        }
		#endregion
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			IsAutoDisconnect = true;
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		デザイナ サポートに必要なメソッドです。
		///		このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
