/*
 * Shows the outcome of one background discovery task and lets the user adjust newly found access
 * points. Page_Load reads the task id from the request and shows the status, duration, counts and
 * numbered error and warning lists. It also builds a table of new access points that still exist,
 * each with a monitoring checkbox and an ownership dropdown. Those controls post back at once, and
 * their handlers write changes through Cfg.updateAttributes, using the instance id embedded in the
 * control ID. A cached monitored-AP count is checked against the license quota, both when a box is
 * checked and in PreRender, and the OK button redirects to a validated local URL.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Belronor.WiFiOwl.CommonTools;
using static Belronor.WiFiOwl.Utils.TechSupport;

namespace Belronor.WiFiOwl.UI
{
	/// <summary>
	/// Summary description for AfterDiscovery.
	/// </summary>
	public class AfterDiscovery : GenericPage
	{
		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.WebControls.Panel pnlException;
		protected System.Web.UI.WebControls.Label lbl0;
		protected System.Web.UI.WebControls.Label lbl1;
		protected System.Web.UI.WebControls.Label LabelProcTime;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label LabelHostProc;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label LabelAP;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label LabelWiFiCl;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.Button btnOK;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdErrors;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdForErrors;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdWarnings;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdForWarnings;
		protected System.Web.UI.HtmlControls.HtmlInputHidden iNextUrl;
		protected System.Web.UI.HtmlControls.HtmlTable tblErrWarn;
		protected HtmlAnchor aFullReport;
		protected System.Web.UI.WebControls.Label Label6;
		protected System.Web.UI.WebControls.Label LabelStatus;
		protected System.Web.UI.WebControls.Table tbl_report;
		protected System.Web.UI.HtmlControls.HtmlGenericControl div_monitoringStatus;
		protected HtmlTable tblMain;

		/// <summary>
		/// Holds every monitoring checkbox created in the current Page_Load. PreRender walks this
		/// list to enable or disable the boxes, so it is cleared at the start of each load.
		/// </summary>
		protected System.Collections.ArrayList m_monitoringStatusCheckBoxs = new ArrayList();
		
		/// <summary>
		/// Cache for getCountOfMonitoriedAP: while isAPMonitoriedCountValid is true,
		/// APMonitoriedCount and APCount are returned without querying the configuration again.
		/// </summary>
		private bool                               isAPMonitoriedCountValid = false;
		private int                                APMonitoriedCount = 0;
		private int                                APCount = 0;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			m_monitoringStatusCheckBoxs.Clear();

			int result = 0;
			Belronor.WiFiOwl.CommonTools.Log.writeStart(out result, LogLevel.l7, "Start Page loading...");
			// The exception panel starts hidden and the main table visible; the catch block swaps
			// them.
			pnlException.Visible = false;
			tblMain.Visible = true;
			
			try
			{
				
				// Get url for next page redirect
				string nextUrl = SiteLayout.StatusPage;
				// nextUrl falls back to the status page unless the request carries a value that
				// isLocalUrl accepts. The chosen value is stored in the hidden field that
				// btnOK_Click reads.
				if(Request.Params[ "nextUrl" ] != null)
				{
					string requestedUrl = HttpUtility.UrlDecode(Request.Params[ "nextUrl" ]);
					if (isLocalUrl(requestedUrl))
					{
						nextUrl = requestedUrl;
					}
				}
				iNextUrl.Value = nextUrl;

				// Get parameter idBTask
				if(Request.Params[ "idBTask" ] == null)
				{
					// A missing idBTask aborts the load and shows the exception panel; a
					// non-numeric value throws from Convert.ToInt32 and ends the same way.
					throw new Exception("Incorrect parameter 'idBTask'");
				}
				int idBTask = Convert.ToInt32(Request.Params[ "idBTask" ]);
				// Get log action
				Belronor.WiFiOwl.DataReceiver.BackgroundTasks backgroundTasks = BTasks;
				Belronor.WiFiOwl.DataReceiver.LogAction action = backgroundTasks.getAction(idBTask);
				// Get status of discovery process
				Belronor.WiFiOwl.DataReceiver.ActionStatus actStatus = action.Status;
				// Set some status text
				this.LabelStatus.Style.Add("COLOR", "RED");
				// Red is set first as the default colour, and only Info and Successful switch it
				// to green. A status not listed here leaves the label text unchanged.
				switch(actStatus)
				{
					case Belronor.WiFiOwl.DataReceiver.ActionStatus.Info:
						this.LabelStatus.Text = "Successful with Info";
						this.LabelStatus.Style.Add("COLOR", "GREEN");
						break;
					case Belronor.WiFiOwl.DataReceiver.ActionStatus.Successful:
						this.LabelStatus.Text = "Successful";
						this.LabelStatus.Style.Add("COLOR", "GREEN");
						break;
					case Belronor.WiFiOwl.DataReceiver.ActionStatus.Failed:
						this.LabelStatus.Text = "Failed";
						break;
					case Belronor.WiFiOwl.DataReceiver.ActionStatus.Canceled:
						this.LabelStatus.Text = "Canceled";
						break;
					case Belronor.WiFiOwl.DataReceiver.ActionStatus.Executing:
						this.LabelStatus.Text = "Executing";
						break;
				}

				// Build brief report of discovery process
				DiscoveryBriefReportWrapper briefReport = new DiscoveryBriefReportWrapper(backgroundTasks, action);
				// Process time of discovery ...
				TimeSpan dt = briefReport.Duration;
				string sProcTime = string.Empty;
				// Days appear only when non-zero, followed by a dot. For example, 1 day 2 h 3 min
				// 4 s gives 1.02:03:04, and 3 min 4 s gives 00:03:04.
				if (dt.Days > 0)
					sProcTime += dt.Days +".";
                sProcTime += dt.Hours.ToString("00") + ":" + dt.Minutes.ToString("00") + ":" + dt.Seconds.ToString("00");
				LabelProcTime.Text = sProcTime;
				// Host have been processed
				LabelHostProc.Text = briefReport.HostCount.ToString();
				// Access Point have been found
				string sWarn = "";
				// The AP label reads total / new / updated, with a red warning after the new count
				// when that count is above zero. The plural s is added only for more than one, so
				// 3 new APs give (potentially rogue APs).
				if (briefReport.NewAccessPointCount > 0)
				{
					sWarn = String.Format( " (<b style=\"COLOR:red\" class=\"title2Bold\">potentially rogue AP{0}</b>)", 
						briefReport.NewAccessPointCount>1?"s":"");
				}
				LabelAP.Text = briefReport.AccessPointCount.ToString() + " / "
							 + briefReport.NewAccessPointCount.ToString() + sWarn + " / "
							 + briefReport.UpdatedAccessPointCount.ToString();
				// Wi-Fi clients have been found
				LabelWiFiCl.Text = briefReport.WiFiClientCount.ToString() + " / "
								 + briefReport.NewWiFiClientCount.ToString();
				
				// Fill table of errors
				System.Collections.ArrayList errors = briefReport.ErrorEvents;
				// Each error event becomes a row with a running number (1., 2., ...) and the
				// event's HTML; when there are no errors, the whole errors cell is hidden.
				if (errors.Count > 0)
				{
					HtmlTable ht = new HtmlTable();
					int line = 1;
					foreach (DiscoveryBriefReportWrapper.IDiscoveryEvent evt in errors)
					{
						HtmlTableRow row = new HtmlTableRow();
						row.Style.Add("HEIGHT", "15px");
						// number
						HtmlTableCell td1 = new HtmlTableCell();
						td1.InnerText = line.ToString() + ". ";
						td1.Attributes.Add("class", "title2nonBold");
						line++;
						row.Cells.Add(td1);
						// text message
						HtmlTableCell td2 = new HtmlTableCell();
						td2.Attributes.Add("class", "title2nonBold");
						// InnerHtml is used, so the text from buildHtmlText is rendered as markup
						// rather than escaped.
						td2.InnerHtml = evt.buildHtmlText(this);
						row.Cells.Add(td2);
						// add the row
						ht.Rows.Add(row);
					}
					tdForErrors.Controls.Add(ht);
				}
				else tdErrors.Visible = false;
				// Fill table of warnings
				System.Collections.ArrayList warnings = briefReport.WarningEvents;
				// Warnings are rendered the same way as errors, into their own cell.
				if (warnings.Count > 0)
				{
					HtmlTable ht = new HtmlTable();
					int line = 1;
					foreach (DiscoveryBriefReportWrapper.IDiscoveryEvent evt in warnings)
					{
						HtmlTableRow row = new HtmlTableRow();
						row.Style.Add("HEIGHT", "15px");
						// number
						HtmlTableCell td1 = new HtmlTableCell();
						td1.InnerText = line.ToString() + ". ";
						td1.Attributes.Add("class", "title2nonBold");
						line++;
						row.Cells.Add(td1);
						// text message
						HtmlTableCell td2 = new HtmlTableCell();
						td2.Attributes.Add("class", "title2nonBold");
						td2.InnerHtml = evt.buildHtmlText(this);
						row.Cells.Add(td2);
						// add the row
						ht.Rows.Add(row);
					}
					tdForWarnings.Controls.Add(ht);
				}
				else tdWarnings.Visible = false;
				
				// The surrounding table is shown only when at least one error or warning exists.
				if (errors.Count <= 0 && warnings.Count <= 0)
				{
					this.tblErrWarn.Visible = false;
				}
				else
				{
					this.tblErrWarn.Visible = true;
				}

                int[] newAps = briefReport.NewAccessPointIds;

                ArrayList instList = new ArrayList();

                //get new Aps which is not deleted after discovery
                foreach (int apId in newAps)
                {
                    // New AP ids for which Cfg.getInstance returns null are skipped, so APs
                    // deleted since discovery get no row.
                    Belronor.WiFiOwl.Config.Instance inst = Cfg.getInstance(this, apId);
                    if (inst != null)
                    {
                        instList.Add(inst);
                    }
                }

                if (instList.Count > 0)
                {
                    this.div_monitoringStatus.Visible = true;

                    bool isOdd = true;

                    foreach (Belronor.WiFiOwl.Config.Instance inst in instList)
                    {
                        Belronor.WiFiOwl.Config.Attributes instAttributes = inst.getAttributes(this);

                        TableRow row = new TableRow();
                        row.Style.Add("HEIGHT", "2em");
                        // Rows alternate between zebra1 and zebra0, starting with zebra1.
                        row.CssClass = isOdd ? "zebra1" : "zebra0";
                        isOdd = !isOdd;

                        TableCell deviceNameCell = new TableCell();
                        HtmlAnchor ha = new HtmlAnchor();
                        ha.Target = "_parent";
                        int instId = inst.Id;
                        // The name links to the configuration explorer for this instance id and
                        // opens in the parent frame.
                        ha.HRef = SiteLayout.CfgExplorer + "?id=" + instId.ToString();
                        instAttributes = Cfg.getAttributes(this, inst);
                        string name = instAttributes.DisplayAs;
                        ha.InnerText = name; 
                        deviceNameCell.Controls.Add(ha);
                        row.Cells.Add(deviceNameCell);

                        TableCell monitoringStatusCell = new TableCell();
                        // Any non-zero MonitoringStatus counts as monitored here; a value that is
                        // not an integer throws and sends the whole page to the exception panel.
                        bool isMonitoring = !(int.Parse(instAttributes["MonitoringStatus"].Value) == 0);
                        CheckBox checkBox = new CheckBox();
                        checkBox.Checked = isMonitoring;
                        // The ID embeds the instance id, as in monitoringStatus_42, and
                        // checkBox_CheckedChanged splits on '_' to recover 42. These controls are
                        // recreated with the same IDs on every load so ASP.NET can raise their
                        // change events on postback.
                        checkBox.ID = string.Format("monitoringStatus_{0}", instId);
                        checkBox.AutoPostBack = true;
                        checkBox.CheckedChanged += new EventHandler(checkBox_CheckedChanged);
                        m_monitoringStatusCheckBoxs.Add(checkBox);

                        monitoringStatusCell.Controls.Add(checkBox);
                        row.Cells.Add(monitoringStatusCell);

                        TableCell ownershipCell = new TableCell();

                        Belronor.WiFiOwl.Model.ModelMember member = Model.ModelClasses["BasicAccessPoint"].AllMembers["Ownership"];
                        string memberValue = instAttributes[member].Value;
                        // A missing Ownership value falls back to the member's default list value;
                        // int.Parse then requires that value to be an integer, or the page fails.
                        if (memberValue == null)
                        {
                            memberValue = member.DefaultListValue;
                        }
                        int currentValue = int.Parse(memberValue);


                        DropDownList lst = new DropDownList();
                        // ownership_{id} follows the same id scheme as the checkbox and is parsed
                        // back in lst_SelectedIndexChanged.
                        lst.ID = string.Format("ownership_{0}", instId);
                        foreach (Belronor.WiFiOwl.Model.ListElement elem in member.ListValues)
                        {
                            ListItem listItem = new ListItem(elem.elementDisplay, elem.elementValue);
                            // An item is preselected only when the stored value is non-empty and
                            // equals the element value; when nothing matches, the dropdown shows
                            // its first item.
                            if (memberValue != "" && memberValue == elem.elementValue)
                            {
                                listItem.Selected = true;
                            }

                            lst.Items.Add(listItem);
                        }

                        lst.AutoPostBack = true;
                        lst.SelectedIndexChanged += new EventHandler(lst_SelectedIndexChanged);


                        ownershipCell.Controls.Add(lst);

                        row.Cells.Add(ownershipCell);
                        tbl_report.Rows.Add(row);
                    }
                }
                else
                {
                    this.div_monitoringStatus.Visible = false;
                }

                // The URL for custom report page builder
				aFullReport.HRef = SiteLayout.BTaskCustomReport + "?id=" + idBTask.ToString();
			}
			catch(Exception ex)
			{
				pnlException.Visible = true;
				txtException.Text = ex.Message;
				tblMain.Visible = false;
				// The full exception text, including the stack, goes to the log at level l1, while
				// the user sees only the message.
				Belronor.WiFiOwl.CommonTools.Log.writeFailed(LogLevel.l1,
					"Page has raised the exception : " + ex.ToString());
			}
			
			// The result value filled by writeStart is passed back here with the end entry.
			Belronor.WiFiOwl.CommonTools.Log.writeOk(result, LogLevel.l7, "End Page loading.");
		}

        /// <summary>
        /// Counts BasicAccessPoint instances whose MonitoringStatus is above zero and stores that
        /// count and the total instance count. Later calls reuse both values until
        /// isAPMonitoriedCountValid is cleared.
        /// </summary>
        private int getCountOfMonitoriedAP()
        {
            if (isAPMonitoriedCountValid)
            {
                return APMonitoriedCount;
            }

            int count = 0;
            
            Belronor.WiFiOwl.Config.Instance[] instances = Cfg.getClassInstances(this, Model.ModelClasses["BasicAccessPoint"], false);

            foreach (Belronor.WiFiOwl.Config.Instance inst in instances)
            {
                Belronor.WiFiOwl.Config.Attributes instAttributes = inst.getAttributes(this);
                bool isMonitoring = int.Parse(instAttributes["MonitoringStatus"].Value) > 0;
                if (isMonitoring)
                {
                    count++;
                }
            }
            APMonitoriedCount = count;
            APCount = instances.Length;
            isAPMonitoriedCountValid = true;
            return count;
        }

        public string MonitoriedAPsCount
        {
            get
            {
                return getCountOfMonitoriedAP().ToString();
            }
        }

        public int APsCount
        {
            get
            {
                // Called only so that APCount is filled when the cache is empty.
                getCountOfMonitoriedAP();
                return APCount;
            }
        }

        public string QuoteString
        {
            get
            {
                // A quota of -1 means no quota and gives an empty suffix; a quota of 10 gives "
                // (the quota is 10)".
                if (LicenseInf.Quote != -1)
                    return string.Format(" (the quota is {0})", LicenseInf.Quote);
                else
                    return "";
            }
        }

        private bool isLicenseFull()
        {
            int monitoriedCount = getCountOfMonitoriedAP();
            // The license is full when a quota exists and the monitored count has reached it: with
            // quota 5, this is true for 5 monitored APs and false for 4.
            if (LicenseInf.Quote != -1 &&
                LicenseInf.Quote <= monitoriedCount)
                return true;

            return false;
        }

        private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            // Any exception in this handler is caught and ignored, and the page goes on to render.
            try
            {
                CheckBox checkBox = (CheckBox)sender;
                // Recovers the instance id from an ID such as monitoringStatus_42.
                int instId = int.Parse(checkBox.ID.Split("_".ToCharArray())[1]);

                Belronor.WiFiOwl.Config.Instance inst = Cfg.getInstance(this, instId);
                Belronor.WiFiOwl.Config.Attributes instAttributes = inst.getAttributes(this);

                bool isMonitoring = int.Parse(instAttributes["MonitoringStatus"].Value) > 0;

                // Nothing is written when the stored state already matches the checkbox.
                if (isMonitoring == checkBox.Checked)
                    return;
                // Turning monitoring on is refused once the quota is reached, and the box is reset
                // to the stored state. Turning it off skips the quota check.
                if (checkBox.Checked && isLicenseFull())
                {
                    checkBox.Checked = isMonitoring;
                    return;
                }


                // Only the MonitoringStatus attribute is sent, as 1 or 0, in an attribute set
                // built on the BasicAccessPoint class.
                Belronor.WiFiOwl.Config.Attributes attributes = new Belronor.WiFiOwl.Config.Attributes(Model.ModelClasses["BasicAccessPoint"]);
                attributes.Add(new Belronor.WiFiOwl.Config.Attribute(attributes.Class.AllMembers["MonitoringStatus"], checkBox.Checked ? "1" : "0"));

                bool isSplitted;

                Cfg.updateAttributes(this, inst, attributes, out isSplitted);

                // The cached count is cleared so that PreRender, which runs after postback
                // handlers, sees the new number.
                isAPMonitoriedCountValid = false;
            }
            catch (Exception)
            {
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
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.Load += new System.EventHandler(this.Page_Load);
            this.PreRender += new EventHandler(AfterDiscovery_PreRender);
		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			Belronor.WiFiOwl.CommonTools.Log.write(
				LogLevel.l7, "Button 'OK' was pressed.");
			// Go to the next page
			string nextUrl = iNextUrl.Value;
			// The hidden field comes back from the client, so it is checked again with isLocalUrl
			// before the redirect, falling back to the status page.
			if (!isLocalUrl(nextUrl))
			{
				nextUrl = SiteLayout.StatusPage;
			}
			Response.Redirect(nextUrl);
		}

		/// <summary>
		/// Accepts only values that cannot be read as an absolute URI. Null, blank values, values
		/// containing tab, CR or LF, and values starting with //, \ or /\ are rejected before the
		/// Uri check. For example, Status.aspx?id=1 passes, while a value with a scheme such as
		/// http fails.
		/// </summary>
		private static bool isLocalUrl(string url)
		{
			if (url == null)
				return false;
			if (url.IndexOfAny(new char[] { '\t', '\r', '\n' }) >= 0)
				return false;
			string trimmed = url.Trim();
			if (trimmed.Length == 0)
				return false;
			if (trimmed.StartsWith("//") || trimmed.StartsWith("\\") || trimmed.StartsWith("/\\"))
				return false;
			Uri uri;
			return !Uri.TryCreate(trimmed, UriKind.Absolute, out uri);
		}

        /// <summary>
        /// Checked boxes stay enabled, and unchecked boxes are disabled once isLicenseFull is true,
        /// so no more APs can be turned on from this page.
        /// </summary>
        void AfterDiscovery_PreRender(object sender, EventArgs e)
        {
            try
            {
                foreach (CheckBox cb in m_monitoringStatusCheckBoxs)
                {
                    cb.Enabled = cb.Checked || !isLicenseFull();
                }
            }
            catch(Exception)
            {
            }
        }

        void lst_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                DropDownList lst = (DropDownList)sender;
                int instId = int.Parse(lst.ID.Split("_".ToCharArray())[1]);
                Belronor.WiFiOwl.Config.Instance inst = Cfg.getInstance(this, instId);
                Belronor.WiFiOwl.Config.Attributes instAttributes = inst.getAttributes(this);

                // The update is skipped when the stored Ownership already equals the selected
                // value.
                if (instAttributes["Ownership"].Value == lst.SelectedValue)
                    return;

                // Ownership is written through an attribute set built on the WiFiObject class,
                // keyed by the id parsed from an ID such as ownership_42.
                Belronor.WiFiOwl.Config.Attributes attributes = new Belronor.WiFiOwl.Config.Attributes(Model.ModelClasses["WiFiObject"]);
                attributes.Add(new Belronor.WiFiOwl.Config.Attribute(attributes.Class.AllMembers["Ownership"], lst.SelectedValue));

                bool isSplitted;

                Cfg.updateAttributes(this, inst, attributes, out isSplitted);
            }
            catch (Exception)
            {
            }
        }

	}
}
