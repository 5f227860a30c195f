/*
 * Prepares the Wi-Fi status page, which is loaded in two passes when it is reached by drill-down.
 * A request with drilldown=true stores its context in Session and redirects, carrying the other
 * query parameters, either back to the status page or to the report generator. The next request
 * uses up those session flags, marks itself as a drill-down and tells the embedded reports to read
 * from storage. Every load then fills the URL strings for the summary, availability, main report,
 * background tasks and agent frames. Failures are logged and shown in an exception panel, and a
 * logoff link clears the account and reloads the top window.
 */
namespace Belronor.WiFiOwl.UI.Status
{
	using System;

	public class wiFiDefault : GenericPage, ISendTechSupportInfo
	{
		#region WEB-components variables
		/// <summary>
		/// Target URLs for the embedded frames; Page_Load fills them from SiteLayout, and they stay
		/// empty if loading fails before they are set.
		/// </summary>
		protected string sUrlBTasks = String.Empty;
		protected string sUrlAgent = String.Empty;

		protected string sUrlSummary = String.Empty;
		protected string sUrlAvailability = String.Empty;
		protected string sUrlMainReport = String.Empty;

		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.WebControls.Panel pnlException;
		
		protected System.Web.UI.HtmlControls.HtmlGenericControl HeaderForPage;
		protected System.Web.UI.HtmlControls.HtmlGenericControl iframeAvailability;
		protected System.Web.UI.HtmlControls.HtmlGenericControl iframeSummary;

		// For saving storage reports.
		protected System.Web.UI.HtmlControls.HtmlInputHidden hMainReport;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hAvalReport;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hSummary;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hBtask;
		protected System.Web.UI.HtmlControls.HtmlGenericControl iframeBTasks;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdBtask;
		protected System.Web.UI.HtmlControls.HtmlGenericControl iframeAgent;

		protected System.Web.UI.HtmlControls.HtmlInputHidden hAgent;
		protected System.Web.UI.HtmlControls.HtmlImage iUpdate;
		protected System.Web.UI.HtmlControls.HtmlInputHidden urlUpDate;
		protected System.Web.UI.HtmlControls.HtmlGenericControl fUpdate;
		protected System.Web.UI.HtmlControls.HtmlTableCell iframeBTasksError;
		protected System.Web.UI.HtmlControls.HtmlTableCell iframeAgentError;
		protected System.Web.UI.HtmlControls.HtmlGenericControl iframeMainReport;

		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label LabelRules;
		protected System.Web.UI.WebControls.Label lblAgentsCount;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label LabelAPandSites1;
		protected System.Web.UI.WebControls.Label Label6;
		protected System.Web.UI.WebControls.Label LabelAPandSites2;
		protected System.Web.UI.WebControls.Label LabelAPandSites3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label LabelTasks1;
		protected System.Web.UI.WebControls.Label LabelTasks2;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.Label LabelShTasks;

		protected System.Web.UI.HtmlControls.HtmlAnchor aAgents;
		protected System.Web.UI.HtmlControls.HtmlAnchor aMonitoring;
		protected System.Web.UI.HtmlControls.HtmlAnchor aAP;
		protected System.Web.UI.HtmlControls.HtmlAnchor aWiFiClients;
		protected System.Web.UI.HtmlControls.HtmlAnchor aSites;
		protected System.Web.UI.HtmlControls.HtmlAnchor aConfig;

		protected System.Web.UI.HtmlControls.HtmlGenericControl bTaskCount;
		protected System.Web.UI.HtmlControls.HtmlAnchor aBTasks;

		protected System.Web.UI.HtmlControls.HtmlTable tblShTasks;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divShTasks;
		protected System.Web.UI.HtmlControls.HtmlAnchor aShTasks;
		protected System.Web.UI.HtmlControls.HtmlGenericControl IfSummaryText;

		#endregion

		/// <summary>
		/// Is this page is called like as drill down action.
		/// </summary>
		public bool isDrillDownAction
		{
			get
			{
				return m_drillDownAction;
			}
			set
			{
				m_drillDownAction = value;
			}
		}

		/// <summary>
		/// Backing field for isDrillDownAction; Page_Load resets it to false on every load and sets
		/// it true only on the request that follows a drill-down redirect to the status page.
		/// </summary>
		private bool m_drillDownAction = false;

		#region Page Events
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Drill down action from left navigation menu.
			isDrillDownAction = false;
			
			int id;

		    // id and io each pair a writeStart with its writeOk; io closes once the query string
		    // is handled, and id closes at the very end, also after a failure caught below.
		    CommonTools.Log.writeStart(out id, CommonTools.LogLevel.WebEvent, "Start Page loading...");

			try
			{
			    int io;

			    CommonTools.Log.writeStart(out io, CommonTools.LogLevel.WebEvent, "Start working with QueryString...");

				System.Collections.Specialized.NameValueCollection NVC = Request.QueryString;

				if(NVC.Get("drilldown") == "true")
				{
					CommonTools.Log.write(CommonTools.LogLevel.WebEvent, "QueryString contain a 'drilldown' parameter.");

					// Left navigation drill down function.
					Session["fromStorage"] = true;
					if(Request.QueryString["_rctx"] != null)
					{
						CommonTools.Log.write(CommonTools.LogLevel.WebEvent, "QueryString contain a 'MainReportCtxGuid' parameter.");

						Session["Belronor.WiFiOwl.Status.StatusMainReport.ReportContextGuid"] = Request.QueryString["_rctx"];
					}

					// Change main report.
					string Url = SiteLayout.StatusPage+"?";
					string strValue = NVC["_rt"];
					bool isStatusPage = true;
					// IndexOf must be greater than zero, so '_Throughput' counts only after the
					// first character: '_rt=Net_Throughput' gives index 3 and goes to the report
					// generator, while a value that starts with '_Throughput' stays on the status
					// page.
					if(strValue.IndexOf("_Throughput") > 0)
					{
						Url = SiteLayout.RepGenerator+"?";
						isStatusPage = false;
					}

					// Pairs are joined differently for each target: the status page URL gets '&'
					// after every pair (a=1&b=2&), and the report generator URL gets '&' only
					// between pairs (a=1&b=2). drilldown and _rctx are left out because they were
					// used above.
					bool onceFlag = true ;
					foreach(string key in NVC.AllKeys)
					{
						if(key != "drilldown" && key != "_rctx")
						{						
							if(!onceFlag)
							{							
								if(!isStatusPage)
								{
									Url += "&" ;
								}
							}
							else
							{
								onceFlag = false ;
							}

							Url += Server.UrlEncode(key)+"="+Server.UrlEncode(NVC.Get(key));
							
							if(isStatusPage)
							{
								Url +=  "&";
							}
						}
					}
			
					CommonTools.Log.write(CommonTools.LogLevel.WebEvent, "Redirect -> " + Url);
					
					if(isStatusPage)
					{
						// Only redirects to the status page set this flag, so only they come back
						// marked as a drill-down action.
						Session["drilldownRedirect"] = true;
					}
					Response.Redirect(Url);
				}
				else
				{
					// Second pass: each session flag is read once and cleared, so a later plain
					// load of the page is no longer treated as a drill-down.
					if(Session["drilldownRedirect"] != null)
					{
						Session["drilldownRedirect"] = null;
						isDrillDownAction = true;
					}

					// fromStorage becomes one flag per embedded report; a load that did not follow
					// a drill-down clears all seven.
					if(Session["fromStorage"] != null)
					{
						Session["fromStorage"] = null;
						Session["AvailabilityFromStorage"] = true;
						Session["BTaskFromStorage"] = true;
						Session["AgentFromStorage"] = true;
						Session["SummaryRulesFromStorage"] = true;
						Session["SummaryApSitesFromStorage"] = true;
						Session["SummaryBTasksFromStorage"] = true;
						Session["SummaryScheduleFromStorage"] = true;
					}
					else
					{
						Session["AvailabilityFromStorage"] = null;
						Session["BTaskFromStorage"] = null;
						Session["AgentFromStorage"] = null;
						Session["SummaryRulesFromStorage"] = null;
						Session["SummaryApSitesFromStorage"] = null;
						Session["SummaryBTasksFromStorage"] = null;
						Session["SummaryScheduleFromStorage"] = null;
					}
				}

				CommonTools.Log.writeOk(io, CommonTools.LogLevel.WebEvent, "End working with QueryString...");
			
				sUrlSummary = SiteLayout.StatusSummary;
				string urlReport = SiteLayout.StatusReport;
				string Url1 = "?_rt=Available$Available&&_wad=0&_r=1&_s= ";
				sUrlAvailability = urlReport + Url1 + Cfg.getRootInstance(this).Id.ToString();
				string UrlMain = SiteLayout.StatusMainReport+"?";
				// When both _rt and _s arrive, the main report gets the whole incoming query
				// string; otherwise it falls back to the enterprise status report for the root
				// configuration instance.
				if(NVC.Get("_rt") != null && NVC.Get("_s") != null)
				{
					UrlMain += NVC.ToString();
				}
				else
				{
					UrlMain += "_rt=EnterpriseStatusPage$EnterpriseStatusPage&_s= " 
						+ Cfg.getRootInstance(this).Id.ToString();
				}
				sUrlMainReport = UrlMain;
				sUrlBTasks = SiteLayout.StatusBTasks;
				sUrlAgent = SiteLayout.StatusAgent;
			}
			catch(Exception ex)
			{
				OnException(ex);
			}

			CommonTools.Log.writeOk(id, CommonTools.LogLevel.WebEvent, "End Page loading.");
		}
		#endregion


		#region Functions
		private void OnException(System.Exception ex)
		{
			// Logs the full exception text, stack trace included, but shows only its message in
			// the exception panel.
			CommonTools.Log.writeFailed(CommonTools.LogLevel.WebError, "Page failed with the exception : " + ex.ToString());
			txtException.CssClass = "errorsmsg";
			txtException.Text = ex.Message;
			pnlException.Visible = true;
		}
		#endregion

		#region component designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so Page_Load and the logoff handler are
			// attached before any load or postback event fires.
			base.OnInit(e);
			IsAutoDisconnect = true;
		}		
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.aLogoffPage.Click += new System.EventHandler(this.aLogoffPage_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion


		#region Logoff
		protected System.Web.UI.WebControls.LinkButton aLogoffPage;
		private void aLogoffPage_Click(object sender, EventArgs e)
		{
			CommonTools.Log.write(CommonTools.LogLevel.WebEvent, "'aLogoffPage_Click' event occurred.");
			
			// Clears the session account and the isLocalDomain cookie value, then replaces the
			// output with a script that reloads the top-level window; Response.End stops the rest
			// of the page from rendering.
			Session["Acount"] = null;
			Response.Cookies["isLocalDomain"].Value = "";
			Response.Write("<html><body><script language=\"javascript\">window.top.location.href=window.top.location.href</script></body></html>");
			Response.End();
		}
		#endregion

		/// <summary>
		/// Stored through IsSendToTechSupport; nothing in this page reads it.
		/// </summary>
		bool m_isSendToTechSupport = false;
		public bool IsSendToTechSupport
		{
			set
			{
				m_isSendToTechSupport = value;
			}
			get
			{
				return m_isSendToTechSupport;
			}
		}
	}
}
