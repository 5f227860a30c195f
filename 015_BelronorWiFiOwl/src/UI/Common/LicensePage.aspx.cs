/*
 * Code-behind for the license page. It shows the installation ID, a purchase link and an access
 * point report, and it lets the user enter a license or create a trial. Each handler impersonates
 * the calling Windows user while setup_progress is not "complete", and undoes that in finally.
 * Entering a license and creating a trial both end in upgradeLicense. That method stores the text
 * in TechSupport, copies it to the root instance's License attribute once setup is complete, and
 * then redirects.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Security.Principal;

using Controller;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.License;
using CT = Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Model;
using CS = System.ComponentModel;
using Belronor.WiFiOwl.UI.Cfg;

namespace Belronor.WiFiOwl.UI.Common
{
	public class LicensePage : GenericPage
	{
		protected System.Web.UI.HtmlControls.HtmlGenericControl spanInstallationID;
		protected System.Web.UI.WebControls.TextBox txtLicense;
		protected System.Web.UI.HtmlControls.HtmlInputHidden txtError;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnUpgrade;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkPurchase;
		protected System.Web.UI.WebControls.RadioButtonList rbgrpTrialLicenseType;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnSetTrail;
		protected System.Web.UI.WebControls.Table tbl_report;
		protected System.Web.UI.WebControls.Panel pnlDevicesReport;
		protected System.Web.UI.HtmlControls.HtmlGenericControl spanReportError;
		protected System.Web.UI.WebControls.Panel pnlTrial;
		protected System.Web.UI.HtmlControls.HtmlGenericControl spanTitle;
		protected Belronor.WiFiOwl.UI.CommonCtrls.envelopeHeader hdr;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			CT.Log.write(CT.LogLevel.Detail, "Start License page loading...");
            WindowsImpersonationContext wic = null;
			// Impersonation applies only during setup. Otherwise wic stays null and the finally
			// block does nothing.
			if(ConfigurationSettings.AppSettings["setup_progress"]!="complete")
			{
				wic = ((WindowsIdentity)User.Identity).Impersonate();
			}
			try
			{
				txtError.Value="";
				if(!IsPostBack)
				{
					// IsSetupProgress is true when setup is complete. When it is false, the header
					// and the report are hidden and the DB sync is skipped.
					bool IsSetupProgress = true;
					if(ConfigurationSettings.AppSettings["setup_progress"]!="complete")
					{
						this.hdr.Visible = false;
						IsSetupProgress = false;
						pnlDevicesReport.Visible = false;
					}				

					string installId = "";
					try
					{
						installId = TechSupport.InstallationID;					
					}
					catch(Exception ex)
					{
						CT.Log.writeException(CT.LogLevel.Error, ex);
						Response.Write(string.Format("<h1><font color=red>{0}</font></h1>", ex.Message));
						// Response.End stops the page after the error heading, and the finally
						// block still undoes impersonation.
						Response.End();
					}
					spanInstallationID.InnerText = installId;
				
					lnkPurchase.HRef = TechSupport.AppWebSite + "/buy_now.asp?installId=" + installId;

					// Copies the current license into the DB on the first load, so the DB matches
					// TechSupport even without an upgrade.
					if (IsSetupProgress)
						writeLicenseIntoDB();

					// report
					if(pnlDevicesReport.Visible)
						fillAPReport();

					// trial
					pnlTrial.Visible = !TechSupport.LicenseValid || TechSupport.LicenseInf.Trial;
					// For a trial with less than one day left, the second option of the trial type
					// list is removed. This throws if the list has fewer than two items.
					if(TechSupport.LicenseValid && TechSupport.LicenseInf.Trial && TechSupport.daysLeft() < 1)
					{
						// The red expiry title is set only during setup.
						if(ConfigurationSettings.AppSettings["setup_progress"]!="complete")
						{
							spanTitle.InnerText = "This evaluation software has now expired";
							spanTitle.Style.Add("COLOR", "red");
						}
                        rbgrpTrialLicenseType.Items.Remove(rbgrpTrialLicenseType.Items[1]);
					}
				}
			}
			finally
			{
				if(wic!=null)
					wic.Undo();
			}
			CT.Log.write(CT.LogLevel.Detail, "Finish License page loading...");
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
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
			this.btnUpgrade.ServerClick += new System.EventHandler(this.btnUpgrade_ServerClick);
			this.btnSetTrail.ServerClick += new System.EventHandler(this.btnSetTrail_ServerClick);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btnUpgrade_ServerClick(object sender, System.EventArgs e)
		{
            WindowsImpersonationContext wic = null;
			if(ConfigurationSettings.AppSettings["setup_progress"]!="complete")
			{
				wic = ((WindowsIdentity)User.Identity).Impersonate();
			}
			try
			{
				if(txtLicense.Text.Trim()==string.Empty)
				{
					txtError.Value = "The text of license is empty. Please, enter a valid license.";
					return;
				}

				// The license is decrypted against the current time, and only Valid is checked.
				// The untrimmed text is what gets stored.
				LicenseInfo licenseInf = License.License.Instance.decryptLicense(txtLicense.Text, DateTime.Now);

				if(!licenseInf.Valid)
				{
					txtError.Value = "Entered license is invalid. Please, enter a valid license.";
					return;
				}

				upgradeLicense(txtLicense.Text);
			}
			finally
			{
				if(wic!=null)
					wic.Undo();
			}
		}

		private void upgradeLicense(string newLicense)
		{
			CT.Log.write(CT.LogLevel.Detail, "Upgrading license");
			TechSupport.LicenseText = newLicense;
			// Before setup is complete, only TechSupport receives the new text and the DB is not
			// written.
			if(ConfigurationSettings.AppSettings["setup_progress"]=="complete")
			{
				writeLicenseIntoDB();
			}
			CT.Log.writeOk(CT.LogLevel.Detail, "Upgrading license");

			// The back URL is used once: it is cleared before the redirect, so later upgrades go
			// to the license page. Redirect with true ends the request.
			if(Session["License-backUrl"]!=null)
			{
				string backUrl = Session["License-backUrl"] as string;
				Session["License-backUrl"] = null;
				Response.Redirect(backUrl,true);
				return;
			}
			Response.Redirect(SiteLayout.License, true);
		}

		private void writeLicenseIntoDB()
		{
			try
			{
				Instance rootInstance = Cfg.getRootInstance(this);
				Attributes attrs = rootInstance.getAttributes(this);
				// An invalid license counts as an empty string, so the DB is written only when its
				// stored value differs from the valid text or from empty.
				string license = TechSupport.LicenseValid ? TechSupport.LicenseText : string.Empty;
				if(attrs["License"].Value!=license)
				{
					CT.Log.writeStart(CT.LogLevel.Detail,"Updating license in DB");

					if(license == string.Empty)
					{
						CT.Log.write(CT.LogLevel.Notice, "License is invalid.");
					}
					// A new Attributes of the root class that carries only License is passed to
					// updateAttributes.
					attrs = new Attributes(Model.RootObject.Class);
					attrs.setValue("License", TechSupport.LicenseText);
					bool inconsistent;
					Cfg.updateAttributes(this, rootInstance, attrs, out inconsistent);
					CT.Log.writeOk(CT.LogLevel.Detail, "Updating license in DB");
				}
			}
			catch(Exception ex)
			{
				CT.Log.writeException(CT.LogLevel.Error, ex);
			}
		}

		private void btnSetTrail_ServerClick(object sender, System.EventArgs e)
		{
            WindowsImpersonationContext wic = null;
			if(ConfigurationSettings.AppSettings["setup_progress"]!="complete")
			{
				wic = ((WindowsIdentity)User.Identity).Impersonate();
			}
			try
			{
				// The trial license is built in memory and then encrypted by generateLicense.
				LicenseInfo licenseInf = new LicenseInfo();
				licenseInf._installationID = TechSupport.InstallationID;
				// The sequence number is random, from 0 to 999.
				licenseInf._number=(new Random()).Next(1000);
				// A selected value of "1" gives quote 3. Any other value gives quote -1, and only
				// -1 takes the stored start date path below.
				licenseInf._quote = rbgrpTrialLicenseType.SelectedValue=="1" ? 3 : -1;
				// The start date is derived from the installation ID hash. For quote 3 it is used
				// as it is.
				DateTime startDate = InstallTools.InstallTools.getDateFromInstallationIDHash(TechSupport.InstallationID);
				if(licenseInf._quote==-1)
				{
					startDate = TechSupport.getStartDate(startDate, licenseInf._installationID);
					// If no start date is stored yet, today is recorded, so later trials reuse the
					// same start.
					if(startDate==DateTime.MinValue)
					{
						startDate = DateTime.Now.Date;
						TechSupport.setStartDate(TechSupport.InstallationID, startDate);
					}
				}
				licenseInf._startDate=startDate;
				licenseInf._trial=true;
				licenseInf._valid=true;
				string license = License.License.Instance.generateLicense(licenseInf);
				// A null result means generation failed, and the error is shown without touching
				// the current license.
				if(license==null)
				{
					txtError.Value = "Internal error occur during license generation.";
					return;
				}
				upgradeLicense(license);
			}
			finally
			{
				if(wic!=null)
					wic.Undo();
			}
		}

		/// <summary>
		/// Builds one row per access point of each Site instance. The first row of each site holds
		/// a link to the site, and every row holds a link to the access point and its monitoring
		/// status.
		/// </summary>
		void fillAPReport()
		{
			spanReportError.Visible = false;
			try
			{
				Instance rootInstance = Cfg.getRootInstance(this);		
		
				ModelClass org = Model.ModelClasses["Organization"];
				ModelMember m_sites = org.AllMembers["Sites"];

				ModelClass site = Model.ModelClasses["Site"];
				ModelMember m_aps = site.ClassMembers["AccessPoints"];

				Instance[] orgInsts = Cfg.getClassInstances(this, Model.ModelClasses["Site"], false);
				foreach(Instance orgInst in orgInsts)
				{
					Attributes orgAttrs = Cfg.getAttributes(this, orgInst);
					
					bool isFirstName = true;

					Instance[] sitesInsts = Cfg.getMemberInstances(this, orgInst, m_aps);
					int row_count=0;
					foreach(Instance siteInst in sitesInsts)
					{		
					Attributes siteAttrs =null;
							
							siteAttrs = Cfg.getAttributes(this, siteInst);


						TableRow r =new TableRow();
						r.Style.Add("HEIGHT", "2em");
						// row_count restarts for each site, so the rows of every site go zebra1,
						// zebra0, zebra1, and so on.
						if(row_count%2 == 0)
							r.CssClass = "zebra1";
						else
							r.CssClass = "zebra0";
						row_count++;

						TableCell colName = new TableCell();
						if(isFirstName)
						{
							isFirstName = false;
							HtmlAnchor anchor = new HtmlAnchor();
							anchor.Target = "_parent";
							anchor.HRef = SiteLayout.CfgExplorer+"?id="+orgInst.Id;
							anchor.InnerText = orgAttrs.DisplayAs;
							colName.Controls.Add(anchor);
						}
						r.Cells.Add(colName);

						TableCell colDevices = new TableCell();
							
							HtmlAnchor anchor_ap =new HtmlAnchor();
							anchor_ap.Target = "_parent";
							anchor_ap.HRef = SiteLayout.CfgExplorer+"?id="+siteInst.Id;
							anchor_ap.InnerText = siteAttrs.DisplayAs;
							colDevices.Controls.Add(anchor_ap);
						
						r.Cells.Add(colDevices);

						TableCell colMonitored = new TableCell();
						// A non-numeric MonitoringStatus makes int.Parse throw, which hides the
						// whole table.
						bool monitored = int.Parse(siteAttrs["MonitoringStatus"].Value) != 0;

						colMonitored.Text = monitored ? "<font color=green>Yes</font>" : "No";
						r.Cells.Add(colMonitored);

						tbl_report.Rows.Add(r);
					}
				}
			}
			catch(Exception ex)
			{
				// Any failure shows the message and hides the table, so rows that were already
				// added are not displayed.
				spanReportError.Visible = true;
				spanReportError.InnerText = "Error occured: " + ex.Message;
				tbl_report.Visible = false;
				CT.Log.writeException(CT.LogLevel.Error, ex);
			}
		}
	}
}
