/*
 * Lists an agent's spider log files as a table of checkboxes and links, and lets the user mail or
 * delete the checked ones. The file list is read from a directory named after the owner instance's
 * Guid and cached in ViewState as a DataTable. Page_Load rebuilds the checkbox rows from that
 * table on every request, in start-time descending order. The click handlers that run afterwards
 * find each checkbox by its row index and map it back to the same row.
 */
namespace Belronor.WiFiOwl.UI.Cfg
{
	using System;
	using System.Data;
	using System.IO;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Belronor.WiFiOwl.CommonTools;
	using Belronor.WiFiOwl.Utils;
	using Belronor.WiFiOwl.Config;

	/// <summary>
	/// Summary description for AgentLogs.
	/// </summary>
	public class AgentLogs : GenericPage
	{
		protected Button btnSelectAll;
		protected Button btnUnselectAll;
		protected Button btnSend;
		protected CheckBox CheckBox1;
		protected HyperLink HyperLink1;
		protected Table tblLogs;
		protected Button btnDelete;
		protected Label lblAgentDisplayAs;

		/// <summary>
		/// Built on first access and then reused from ViewState, so postbacks do not reread the
		/// directory. Each file name must be two timestamps in the form yyyy-MM-dd-HH-mm-ss joined
		/// by one underscore. Names with any other number of underscores are skipped, and a part
		/// that does not match the format makes ParseExact throw a FormatException.
		/// </summary>
		private DataTable LogsData {
			get {
				if (ViewState["logsData"] as DataTable == null) {
					DataTable dt = new DataTable();
					dt.Columns.AddRange(new DataColumn[] {
						new DataColumn("start-time", typeof(DateTime)),
						new DataColumn("finish-time", typeof(DateTime)),
						new DataColumn("filepath", typeof(string)),
						new DataColumn("selected", typeof(bool))
					});
					// Every loop below sets this sort again before indexing, because checkbox
					// index i must refer to row i of this descending order.
					dt.DefaultView.Sort = "start-time DESC";
					ViewState["logsData"] = dt;

					// Logs are kept under the owner of the instance named by the id query value,
					// not under that instance itself.
					Instance inst = Cfg.getInstance(this, Convert.ToInt32(Request.QueryString["id"]));
					Instance oi = Cfg.getInstance(this, inst.OwnerId);
					string dir = TraceEx.LogsPath + @"spider/" + oi.Guid.ToString();
					if (Directory.Exists(dir)) {
						foreach(string path in Directory.GetFiles(dir)) {
							string fileTitle = Path.GetFileNameWithoutExtension(path);
							string[] tlDates = fileTitle.Split('_');
							if (tlDates.Length == 2) {
								DataRow dr = dt.NewRow();
								dr["start-time"] = DateTime.ParseExact(tlDates[0], "yyyy-MM-dd-HH-mm-ss", null);
								dr["finish-time"] = DateTime.ParseExact(tlDates[1], "yyyy-MM-dd-HH-mm-ss", null);
								dr["filepath"] = path;
								dr["selected"] = false;
								dt.Rows.Add(dr);
							}
						}
					}
				}
				return ViewState["logsData"] as DataTable;
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			int nTraceLevel;
			Log.writeStart(out nTraceLevel, LogLevel.Events, "Start Page loading...");

			Instance inst = Cfg.getInstance(this, Convert.ToInt32(Request.QueryString["id"]));
			Attributes at = Cfg.getAttributes(this, inst);
			lblAgentDisplayAs.Text = at.DisplayAs;

			Instance oi = Cfg.getInstance(this, inst.OwnerId);
			LogsData.DefaultView.Sort = "start-time DESC";
			for(int i = 0; i < LogsData.DefaultView.Count; i++) {
				TableRow tr = new TableRow();
				TableCell tc1 = new TableCell();
				CheckBox cb = new CheckBox();
				// The ID is the row's position in the sorted view, so the newest log gets
				// cboxSel0; the send, delete and select handlers look it up with the same index.
				cb.ID = "cboxSel" + i.ToString();
				cb.Checked = (bool)LogsData.DefaultView[i]["selected"];
				tc1.Controls.Add(cb);
				tr.Cells.Add(tc1);
				TableCell tc2 = new TableCell();
				HyperLink hl = new HyperLink();
				hl.Text = string.Format("{0} to {1}", LogsData.DefaultView[i]["start-time"], LogsData.DefaultView[i]["finish-time"]);
				hl.NavigateUrl = @"logs/spider/" + oi.Guid.ToString() + "/" + Path.GetFileName((string)LogsData.DefaultView[i]["filepath"]);
				tc2.Controls.Add(hl);
				tr.Cells.Add(tc2);
				tblLogs.Rows.Add(tr);
			}

			// Both actions need at least one log, and Delete also needs write access.
			btnSend.Enabled = btnDelete.Enabled = LogsData.Rows.Count > 0;
			if (AccessLevel != AccessLevelWrite) {
				btnDelete.Enabled = false;
			}

			Log.writeOk(nTraceLevel, LogLevel.Events, "End Page loading.");
		}

		private void btnSend_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Events, "Button 'btnSend' was pressed.");
			DataView dv = LogsData.DefaultView;
			// The view is sorted again so that index i matches the checkbox Page_Load created for
			// it.
			dv.Sort = "start-time DESC";
			for(int i = 0; i < dv.Count; i++) {
				CheckBox cb = FindControl("cboxSel" + i.ToString()) as CheckBox;
				if (cb.Checked) {
					addAttachment(string.Format("Agent log from {0} to {1}", dv[i]["start-time"], dv[i]["finish-time"]), (string)dv[i]["filepath"], false);
				}
			}
			redirectToSendMail("Agent logs");
		}

		private void btnSelectAll_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Events, "Button 'btnSelectAll' was pressed.");
			for(int i = 0; i < LogsData.DefaultView.Count; i++) {
				CheckBox cb = FindControl("cboxSel" + i.ToString()) as CheckBox;
				cb.Checked = true;
			}
		}

		private void btnUnselectAll_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Events, "Button 'btnUnselectAll' was pressed.");
			for(int i = 0; i < LogsData.DefaultView.Count; i++) {
				CheckBox cb = FindControl("cboxSel" + i.ToString()) as CheckBox;
				cb.Checked = false;
			}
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnSelectAll.Click += new EventHandler(this.btnSelectAll_Click);
			this.btnUnselectAll.Click += new EventHandler(this.btnUnselectAll_Click);
			this.btnSend.Click += new EventHandler(this.btnSend_Click);
			this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
			this.Load += new EventHandler(this.Page_Load);
		}
		#endregion

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Events, "Button 'btnDelete' was pressed.");
			// Access is checked again here because disabling the button only changes how it
			// renders.
			if (AccessLevel != AccessLevelWrite) {
				return;
			}
			DataView dv = LogsData.DefaultView;
			dv.Sort = "start-time DESC";
			for(int i = 0; i < dv.Count; i++) {
				CheckBox cb = FindControl("cboxSel" + i.ToString()) as CheckBox;
				if (cb.Checked) {
					File.Delete((string)dv[i]["filepath"]);
				}
			}
			Log.write(LogLevel.Events, "Redirect -> " + Request.RawUrl);
			// Redirecting to the same URL starts a fresh request, so LogsData is rebuilt from the
			// directory without the deleted files.
			Response.Redirect(Request.RawUrl);
		}
	}
}
