/*
 * Renders an access-point status report for the first configured site. Its period starts where
 * stored data begins within the last 30 days, and the report cell becomes a link to the full
 * availability report. _RepCtx finds the cached context through a GUID kept in ViewState or handed
 * over in session, and builds it from the query string when the entry is gone. A hidden button
 * posts state changes that are applied before PreRender. PreRender then queries
 * sp_drwifi_find_left, sets the period, renders into spanReport and records the outcome in
 * hIsLoadOK.
 */
using System;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Globalization;
using System.Threading;
using System.Runtime.InteropServices;
using System.Data.SqlClient;

using Microsoft.Win32;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.Config;
using config = Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.RepEngine;
using Belronor.WiFiOwl.RepEngine.Templates.Parameters;
using Belronor.WiFiOwl.Model;

using Belronor.WiFiOwl.UI;
using Belronor.WiFiOwl.UI.Reports;

using rep = Belronor.WiFiOwl.RepEngine.Templates;
using Belronor.WiFiOwl.DbApi;

namespace Belronor.WiFiOwl.UI
{
	public class StatusReport : RegularPage
	{
		protected HtmlGenericControl spanReport;
		protected HtmlTableCell tdMain;
		protected HtmlInputButton _rep_event_holder;
		protected HtmlInputHidden _rep_key;
		protected HtmlInputHidden _rep_value;
		protected HtmlInputHidden hReportType;
		/// <summary>
		/// Set to "true" after the report or the no-data message is shown, and to "false" after an
		/// exception.
		/// </summary>
		protected HtmlInputHidden hIsLoadOK;
		
		public const string P_notShowSummary = "nss";
		

        private Belronor.WiFiOwl.UI.Reports.OnlineReportContext m_repCtx = null;
		/// <summary>
		/// URL-encoded value of the "_p" parameter written by the context. RedirectUrl reads it, so
		/// it must be filled before the onclick attribute is added.
		/// </summary>
		private string m_periodUrl ="";
		

        private void Page_Load(object sender, System.EventArgs e)
        {
            int st;
            Log.writeStart(out st, LogLevel.DEBUG
                , "Start Page loading...");

            try
            {
				// The hand cursor marks the cell as clickable; the onclick itself is attached in
				// PreRender only when data is found.
				this.tdMain.Style.Add("cursor", "hand");

                // Set on every load, which overrides the summary mode chosen from "nss" when the
                // context was built.
                this._RepCtx.ReportPage = SiteLayout.StatusReport;
                this._RepCtx.SummaryShowMode = Belronor.WiFiOwl.RepEngine.ReportContext.SummaryMode.NONE;
           }
            catch (Exception exc)
            {
                Log.writeFailed(LogLevel.ERROR, "Page failed with the exception : "
                    + exc.ToString());
                throw exc;
            }
			Log.writeOk(st, LogLevel.DEBUG, "End Page loading.");
		}

		#region Session

		protected override void OnInit(EventArgs e)
		{
			IsAutoDisconnect=true;
			//
			// CODEGEN: The layout designer requires this call.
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
			this._rep_event_holder.ServerClick += new System.EventHandler(this._rep_event_holder_ServerClick);
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.StatusReport_PreRender);
		}
		#endregion
		#region Private Methods

		/// <summary>
		/// Finds the cache GUID in order. If the AvailabilityFromStorage flag is set, the GUID
		/// comes from the session. Otherwise it comes from ViewState saved on an earlier postback.
		/// Failing both, a new GUID is saved to ViewState and to the AvailabilityGuid session
		/// value. The flag is cleared on first use, so the hand-over applies once.
		/// </summary>
		private Belronor.WiFiOwl.RepEngine.ReportContext _RepCtx
		{
			get
			{
                Log.write(LogLevel.DEBUG, "Get report context.");
				if (this.m_repCtx == null)
				{
					bool makeFromStorage = false;
					if (this.Session["AvailabilityFromStorage"] != null)
					{
						makeFromStorage = true;
						this.Session["AvailabilityFromStorage"] = null;
					}
					string guid = null;
					if (makeFromStorage && this.Session["AvailabilityGuid"] != null)
					{
						guid = (string)this.Session["AvailabilityGuid"];
						this.ViewState["Belronor.WiFiOwl.UI.Reports.Generator.RepCtxGuid"] = guid;
					}
					else
					{
						guid = this.ViewState["Belronor.WiFiOwl.UI.Reports.Generator.RepCtxGuid"] as string;
						if (guid == null)
						{
							guid = Guid.NewGuid().ToString();
							this.ViewState.Add("Belronor.WiFiOwl.UI.Reports.Generator.RepCtxGuid", guid);
							this.Session["AvailabilityGuid"] = guid;
						}
					}
                    
                    // A missing entry, for example after 20 minutes without access under the
                    // sliding expiry, is rebuilt from the current query string under the same
                    // GUID, without the old context's state.
                    this.m_repCtx = this.Cache[guid] as Belronor.WiFiOwl.UI.Reports.OnlineReportContext;
                    if (this.m_repCtx == null)
                    {
                        this.m_repCtx = this._repCtxFromRequest();
                        this.Cache.Add(guid, this.m_repCtx, null, DateTime.MaxValue, TimeSpan.FromMinutes(20), System.Web.Caching.CacheItemPriority.Default, null);
                    }
				}
				return this.m_repCtx;
			}
		}



		/// <summary>
		/// Requires "_rt" for the template; "_cat" optionally opens a report category, which stays
		/// null when absent.
		/// </summary>
		private Belronor.WiFiOwl.UI.Reports.OnlineReportContext _repCtxFromRequest()
		{
            Log.write(LogLevel.DEBUG, "Get report context from request.");

			string rtId = Request.QueryString["_rt"];
			if(rtId == null)
				throw new PageParameterMissingException("Report template id", "_rt");

			rep.IReportTemplate rt = rep.RTIndex.openReportTemplate(this.Model, rtId);
			rep.IRTCategory cat = null;
			if(Request.QueryString["_cat"] != null)
				cat = rep.RTIndex.openRTCategory(this.Model, Request.QueryString["_cat"]);
			
            Belronor.WiFiOwl.UI.Reports.OnlineReportContext repCtx = new Belronor.WiFiOwl.UI.Reports.OnlineReportContext(this, cat, rt, UI.SiteLayout.StatusReport);
            repCtx.SummaryShowMode = this.Request.QueryString[StatusReport.P_notShowSummary] == null ? Belronor.WiFiOwl.RepEngine.ReportContext.SummaryMode.DETAILED : Belronor.WiFiOwl.RepEngine.ReportContext.SummaryMode.NONE;
			repCtx.ParametersValues.InitialTime = DateTime.UtcNow;
			repCtx.ParametersValues.fillIn(this.Request.QueryString, this);

			return repCtx;
		}
		#endregion

		#region Event Handlers



		/// <summary>
		/// Copies the key and value from the hidden fields into the report state. Postback events
		/// run after Load and before PreRender, so rendering sees the change, and the cached
		/// context keeps it.
		/// </summary>
		private void _rep_event_holder_ServerClick(object sender, System.EventArgs e)
		{
            Log.write(LogLevel.DEBUG, "'_rep_event_holder_ServerClick' event occurred.");
                                    
            string key = this._rep_key.Value;
			string val = this._rep_value.Value;

			this._RepCtx.State[key] = val;
		}

		#endregion


		private void StatusReport_PreRender(object sender, System.EventArgs e)
		{
			int st;
			Log.writeStart(out st, LogLevel.DEBUG
							, "Start Page prerender...");

			StringBuilder sb = new StringBuilder();
			CultureInfo previousCI = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InstalledUICulture;

            HtmlTextWriter htmlWriter = new HtmlTextWriter(new System.IO.StringWriter(sb));

			try
			{
                bool isPeriodModified = false;
				bool isDataFound = false;

                // Status ids are paired with access points as data sources, while the SysUpTime id
                // is passed to the procedure as a separate argument.
                int varId = DbModel.getMemberId(this.Model.ModelClasses["AccessPoint"].AllMembers["Status"]);
				int varIdUpTime = DbModel.getMemberId(this.Model.ModelClasses["AccessPoint"].AllMembers["SysUpTime"]);
				// Only the first site returned is used. With no sites or no access points,
				// isDataFound stays false and the not-enough-data message is shown.
				Instance[] sites = this.Cfg.getClassInstances(this, this.Model.ModelClasses["Site"], false);
				if(sites.Length > 0)
				{
										
					Instance[] accessPointss = this.Cfg.getMemberInstances(this, sites[0], this.Model.ModelClasses["Site"].AllMembers["AccessPoints"]);
					if(accessPointss.Length > 0)
					{
						// Builds "ap;var" pairs joined by semicolons: access points 5 and 8 with
						// Status id 20 give "5;20;8;20".
						string sAp = "";
						foreach(Instance ap in accessPointss)
							if(sAp.Length > 0)
								sAp += ";" + ap.Id + ";" + varId;
							else
							sAp = ap.Id + ";" + varId;

                        string sCmd = "exec sp_drwifi_find_left @0, @1, @2, @3, @4, @5, @6, @7, @8";
                        DateTime end = DateTime.Now.ToUniversalTime();
                        DateTime start = end.AddDays(-30);

                        DateTime nowUtc = DateTime.UtcNow;

                        // First window runs from 30 days ago to now. The SysUpTime id comes just
                        // before the two times four minutes apart ending now.
                        using (SqlDataReader dr = Db.createCommandEx(1200, sCmd, sAp
                                    , start, end, 1
                                    , this._getDefaultReportsAcuracy() / 100.0, end
                                    , varIdUpTime, nowUtc.AddMinutes(-4), nowUtc).ExecuteReader())
                        {
                            if (dr.Read() && dr["left"] != DBNull.Value)
                            {
                                isDataFound = true;
                                DateTime left = (DateTime)dr["left"];
                                // Data beginning more than one second after start moves the period
                                // start to one second past that point and switches the label to
                                // "since". Otherwise the string-form period ending at end is used.
                                if ((left - start).TotalSeconds > 1)
                                {
                                    isPeriodModified = true;
                                    left = left.AddSeconds(1);
                                    this._RepCtx.ParametersValues.Period = new DateTimePeriod(left, end);
                                }
                                else
                                {
                                    this._RepCtx.ParametersValues.Period = new DateTimePeriod("0@day@30", end);
                                }
                            }
                        }

                        // Second attempt with a window shifted back. If now is 12:00:00 UTC, end
                        // becomes 11:58:00, start1 11:57:30 and start2 thirty days before start1.
                        // Any period found ends at start1, not at now.
                        if(!isDataFound)
						{
							end = DateTime.Now;
							end = end.ToUniversalTime();
							end = end.AddMinutes(-2);
							DateTime start1 = end.AddSeconds(-30);
							DateTime start2 = start1.AddDays(-30);

							nowUtc = DateTime.UtcNow;

                            using (SqlDataReader dr = Db.createCommandEx(1200, sCmd, sAp
								            , start2, start1, 1
								            , this._getDefaultReportsAcuracy() / 100.0, start1
								            , varIdUpTime, nowUtc.AddMinutes(-4), nowUtc).ExecuteReader())
                            {
								if(dr.Read() && dr["left"] != DBNull.Value)
								{
									isDataFound = true;
									DateTime left = (DateTime)dr["left"];
									if((left - start2).TotalSeconds > 1)
									{
										isPeriodModified = true;
										left = left.AddSeconds(1);
										this._RepCtx.ParametersValues.Period = new DateTimePeriod(left, start1);
									}
									else
									{
										this._RepCtx.ParametersValues.Period = new DateTimePeriod("0@day@30", start1);
									}

								}
							}
						}
					}
				}

				if(!isDataFound)
				{
					// The no-data message replaces the content of tdMain and still counts as a
					// successful load.
					this.tdMain.InnerHtml = string.Format("<p align=\"center\">{0}</p>", new NotEnoughDataException(null).Message);
					this.hIsLoadOK.Value = "true";
				}
				else
				{
					this._RepCtx.render(htmlWriter);

					string sSince = "";
					if(isPeriodModified)
						sSince = "<nobr>since " + this._RepCtx.ParametersValues.Period.Start.ToLocalTime().ToString() + "</nobr>";
					else
						sSince = "for the last 30 days";
					this.spanReport.InnerHtml = sb.ToString()
												+ string.Format("<span id=\"spanSince\" style=\"display:none\" >{0}</span>", sSince);
					// The parameters are written into a blank Url so that only their "_p" value is
					// kept, which is then URL-encoded for use inside RedirectUrl.
					this.m_periodUrl = "";
					Url periodUrl = new Url(this.m_periodUrl);
                    this._RepCtx.ParametersValues.addToUrl(periodUrl);

					this.m_periodUrl = System.Web.HttpUtility.UrlEncode(Convert.ToString(periodUrl["_p"]));

					// Added only after m_periodUrl is filled, because RedirectUrl reads it.
					this.tdMain.Attributes.Add("onclick",this.RedirectUrl);
					this.hIsLoadOK.Value = "true";

				}
			}
			catch (Exception ex)
			{
				Log.writeFailed(LogLevel.ERROR, "Page failed with the exception : "
                    + ex.ToString());
                this.spanReport.InnerHtml = "<pre><span style='color:red'>" + System.Web.HttpUtility.HtmlEncode(ex.ToString()) + "</span></pre>";
				this.hIsLoadOK.Value = "false";
			}
            finally
            {
                Thread.CurrentThread.CurrentCulture = previousCI;
            }
			Log.writeOk(st, LogLevel.DEBUG, "End Page prerender");
		}

		/// <summary>
		/// javascript: URL that opens the report generator in the top window. It carries a fixed
		/// up-state template and availability category, the default accuracy, the period from
		/// m_periodUrl and the root configuration instance id.
		/// </summary>
		private string RedirectUrl
		{
			get
			{
				return "javascript:window.top.navigate('"
				+ SiteLayout.RepGenerator
				+ "?_rt=Enterprise_Up-state_Time$StatusPage"
				+ "&_cat=Reporting Categories/Availability (uptime)"
				+ "&_rac=" + this._getDefaultReportsAcuracy()
				+ "&_p=" + this.m_periodUrl
				+ "&_s= " + this.Cfg.getRootInstance(this).Id
				+ "')";
			}
		}
	}
}
