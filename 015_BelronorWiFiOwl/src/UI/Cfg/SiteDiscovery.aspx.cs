/*
 * Shows a waiting page for a background site discovery task. On first load it reads the
 * configuration id, task id and discovery type from the request and loads the task's action
 * through BackgroundTasks. It redirects away when the action status is Closed, Open or Connecting.
 * Otherwise it keeps the start time in view state and shows either the inspect row or the update
 * row. The update row carries a percentage read from the task's XML report by
 * _getProgressFromDiscoveryDetailsReport.
 */
using System;
using System.Xml;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.Model;

namespace Belronor.WiFiOwl.UI.Cfg
{
	public class SiteDiscovery : GenericPage
	{
		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.WebControls.Panel pnlException;
		protected System.Web.UI.WebControls.Label LabelUpdate;
		protected System.Web.UI.WebControls.Label LabelInspect;
		protected System.Web.UI.WebControls.Label lblProgress;
		protected System.Web.UI.HtmlControls.HtmlTable tbl;
		protected System.Web.UI.HtmlControls.HtmlTableRow trUpdate;
		protected System.Web.UI.HtmlControls.HtmlGenericControl spanProgressLine;
		protected System.Web.UI.HtmlControls.HtmlTableRow trInstect;

		/// <summary>
		/// Set to the task id, not the configuration id, on first load; the local id in Page_Load
		/// shadows this field.
		/// </summary>
		public int id = 0;

		private void Page_Load(object sender, System.EventArgs e)
		{
			#region Log
			int logID;
			Log.writeStart(out logID, LogLevel.Debug, "Start Page loading...");
			#endregion

			this.pnlException.Visible = false;

			int progress = 0;

			if (!this.IsPostBack)
			{
				#region	1) Get and check parametres of request
				// All four parameters must be present, though class is not read after this check;
				// returning here also skips the closing log entry.
				if ((this.Request.Params["type"] == null)
					|| (this.Request.Params["idConf"] == null)
					|| (this.Request.Params["idTask"] == null)
					|| (this.Request.Params["class"] == null)
					)
				{
					this.txtException.CssClass = "errorsmsg";
					this.txtException.Text = "Wrong type of discovering or id of site.";
					this.pnlException.Visible = true;
					return;
				}

				// Convert.ToInt32 throws on non-numeric text, and nothing here catches it.
				int id = Convert.ToInt32(this.Request.Params["idConf"]);
				int idTask = Convert.ToInt32(this.Request.Params["idTask"]);
				this.id = idTask;
				#endregion

				#region 2) Check status of task and redirect to wait or discover result page
				// For type=update, idConf=5 and idTask=12 this builds
				// AfterDiscovery.aspx?nextUrl=CfgExplorer.aspx%3fid%3d5&idBTask=12, while inspect
				// goes straight to the explorer.
				string redirUrl = SiteLayout.AfterDiscovery + "?nextUrl=" + System.Web.HttpUtility.UrlEncode(SiteLayout.CfgExplorer + "?id=" + id.ToString()) + "&idBTask=" + idTask.ToString();
				if (this.Request.Params["type"] == "inspect")
					redirUrl = SiteLayout.CfgExplorer + "?id=" + id.ToString();

				BackgroundTasks bt = new BackgroundTasks();
				LogAction la = bt.getAction(idTask);
				ActionStatus la_status = la.Status;

				switch (la_status)
				{
					case ActionStatus.Closed:
					case ActionStatus.Open:
					case ActionStatus.Connecting:
						// Response.Redirect with one argument ends the response, so the label and
						// progress setup below only runs for the other statuses.
						Response.Redirect(redirUrl);
						break;
				}
				#endregion

				#region 3) Set labels and progress bar
				this.LabelUpdate.Visible = false;
				this.LabelInspect.Visible = false;
				this.trUpdate.Visible = false;
				this.trInstect.Visible = false;

				// Kept in view state because this block runs only on first load.
				this.startTime = la.StartTime.ToShortTimeString();

				// Any type other than inspect or update leaves both labels and rows hidden.
				switch (this.Request.Params["type"])
				{
					case "inspect":
						this.LabelInspect.Visible = true;
						this.trInstect.Visible = true;
						break;
					case "update":
						progress = this._getProgressFromDiscoveryDetailsReport(la);

						this.lblProgress.Text = progress.ToString();
						// The same number drives the label and the bar width, e.g. 65 becomes
						// width:65%.
						this.spanProgressLine.Style.Add("width", progress + "%");

						this.LabelUpdate.Visible = true;
						this.trUpdate.Visible = true;
						break;
				}
				#endregion
			}

			#region Log
			Log.writeOk(logID, LogLevel.Debug, "End Page loading.");
			#endregion
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Time of site discovery start
		/// </summary>
		public string startTime
		{
			get { return (string)this.ViewState["st"]; }
			set { this.ViewState["st"] = value; }
		}

		/// <summary>
		/// Getting progress in LOG from "Discovery Details" report for "Update Site" task
		/// </summary>
		/// <param name="la">Action for event</param>
		/// <returns>Return progress of action like 7, 65, 100, etc.</returns>
		private int _getProgressFromDiscoveryDetailsReport(LogAction la)
		{
			// Any failure below, whether no report, bad XML, no log element, no progress attribute
			// or a non-numeric value, leaves this at 0.
			int progress = 0;

			try
			{
				XmlDocument d = new XmlDocument();
				d.LoadXml(this.BTasks.getReportForAction(la));
				// Reads the progress attribute of the first log child of the report's root
				// element.
				progress = Convert.ToInt32(((XmlNode)d.DocumentElement).SelectSingleNode("log").Attributes["progress"].Value);
			}
			catch
			{
				//ignore and return 0
			}

			// Values above 100 are clamped to 100, so 130 shows as 100; negative values pass
			// through unchanged.
			if (progress > 100)
				return 100;
			return progress;
		}
	}
}
