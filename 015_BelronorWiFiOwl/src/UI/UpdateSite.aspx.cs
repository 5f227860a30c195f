/*
 * Queues a "Rescan Network" agent task for a configuration instance, either silently from
 * query-string parameters or from a form. The silent path builds mail settings from the query
 * string, queues the task through _addTask, records a WAITSTART event and returns at once.
 * Otherwise the first load stores the target class and id in two labels. ButtonRun_Click later
 * reads these back, queues the task with the chosen speed and security level, and redirects to
 * SiteDiscovery.aspx with the new task id.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.UI
{
	/// <summary>
	///		Summary description for UpdateSite.
	///	</summary>
	public class UpdateSite : GenericPage
	{
		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.WebControls.Panel pnlException;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label LabelStoreId;
		protected System.Web.UI.WebControls.Label LabelStoreClsName;
		protected System.Web.UI.WebControls.Button ButtonRun;
		protected System.Web.UI.WebControls.RadioButtonList RadioButtonList1;
		protected System.Web.UI.WebControls.CheckBox CheckBox1;
		protected string sToolTip = string.Empty;

		private void Page_Load(object sender, System.EventArgs e)
		{
			int id;
			Log.writeStart(out id , LogLevel.DATA, "Start Page loading...");
			
			sToolTip = RepEngine.ToolTips.processText("#WebSecurityLevel"); 

			pnlException.Visible = false;

			// Silent mode needs a guid parameter, because the Guid constructor throws on a missing
			// or malformed value. Subject and message default to empty, and zippy defaults to
			// "zip".
			if (Request.QueryString["silent"] == "true")
			{
				Guid clsGuid = new Guid(Request.QueryString["guid"]);
				string speed = Request.QueryString["speed"];
				string slevel = Request.QueryString["slevel"];
				DataReceiver.SendMailInfo smi = new DataReceiver.SendMailInfo();

				smi.mailTo = Request.QueryString["mailto"];
				smi.subject = Request.QueryString["subject"];
				if(smi.subject==null) smi.subject=string.Empty;
				smi.message = Request.QueryString["mess"];
				if(smi.message==null) smi.message=string.Empty;
				smi.zippy = Request.QueryString["zippy"];
				if(smi.zippy==null) smi.zippy="zip";
				
				
				DataReceiver.LogAction act = _addTask(Cfg.getInstance(this, clsGuid), speed, slevel,
					"Rescan Network", "Task has been assigned by schedule", smi);
				BTasks.addEvent(act, DataReceiver.EventType.WAITSTART, "Waiting for agent response", "", DateTime.Now);
				// Returns before the end-of-load log entry.
				return;
			}
			else if (!IsPostBack)
			{
				string cls="";
				int id0=0;
				// Without both class and id, the first Site instance is used. If there is no Site
				// instance, the page shows an error and stops.
				if (Request.Params["class"] == null || Request.Params["id"] == null)
				{
					cls = "Site";
					Instance[] insts = Cfg.getClassInstances(this,	Model.ModelClasses["Site"], false);
					if (insts.Length==0)
					{
						txtException.CssClass = "errorsmsg";
						txtException.Text = "An error occurred while sending the task for Rescan Network.";
						pnlException.Visible = true;
						return;
					}
					id0=insts[0].Id;
				}
				else
				{
					cls = Request.Params["class"];
					id0 = Convert.ToInt32(Request.Params["id"]);
				}
				
				LabelStoreId.Text = id0.ToString();
				
				// The class name is HTML-encoded for the label and decoded again in
				// ButtonRun_Click when the redirect URL is built.
				LabelStoreClsName.Text = HttpUtility.HtmlEncode(cls);
			}

			Log.writeOk(id, LogLevel.DATA, "End Page loading.");
		}

		private void ButtonRun_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.DATA, "Button 'ButtonRun' was pressed.");

			string url=null;
			
			try
			{
				// The id is read back from the label set on first load, so the task targets the
				// instance chosen then.
				int id0 = Convert.ToInt32(LabelStoreId.Text);
				string speed=null;
				// A checked box means a slow scan, otherwise fast; the selected radio value is
				// passed as the security level.
				if (CheckBox1.Checked) speed="slow";
					else speed="fast";

				DataReceiver.LogAction task = _addTask(
					Cfg.getInstance(this, id0), speed, RadioButtonList1.SelectedValue,  
					"Rescan Network", "Task has been assigned by Web UI user",
					new DataReceiver.SendMailInfo());
				BTasks.addEvent(task, DataReceiver.EventType.WAITSTART, "Waiting for agent response", "", DateTime.Now);
				url = "SiteDiscovery.aspx?type=update&idConf=" + LabelStoreId.Text +
					"&class=" + HttpUtility.HtmlDecode(LabelStoreClsName.Text) + "&idTask="+task.Id;	
			}
			catch(Exception ex)
			{
				// Any failure shows the message in the exception panel and skips the redirect.
				Log.writeFailed( LogLevel.ERROR,"Page failed with the exception : " + ex.ToString());
				txtException.CssClass = "errorsmsg";
				txtException.Text = ex.Message;
				pnlException.Visible = true;
				return;
			}
			
			
			// The redirect sits outside the try, so it happens only after the task and its event
			// have been added.
			Response.Redirect(url);
		}

		/// <summary>
		/// Wraps speed, security level and mail settings in a DiscoveryTask and submits it as an
		/// agent task for the instance, timestamped now.
		/// </summary>
		private DataReceiver.LogAction _addTask(Instance inst, string speed, string SLevel, string title, string descr, DataReceiver.SendMailInfo smi)
		{			
			DataReceiver.LogAction act = DataReceiver.DataReceiver.addAgentTask(this, title, descr, DateTime.Now, inst, new DataReceiver.DiscoveryTask(speed, SLevel, smi));
			return act;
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
			this.ButtonRun.Click += new System.EventHandler(this.ButtonRun_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
