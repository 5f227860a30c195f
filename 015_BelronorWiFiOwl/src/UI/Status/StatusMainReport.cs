/*
 * Shows a status-page report whose time period is fitted to the data actually present in the last
 * 24 hours. The report context is resolved once per request by _RepCtx. It is kept in the
 * application cache under a new GUID and receives state values from query keys that start with
 * "_state/". Page_Load reads it first to fix the report page and hide the summary. PreRender then
 * gathers interface traffic sources, asks sp_drwifi_find_left where the data begins, sets the
 * period and renders into spanReport. Drill-down links made by the nested context carry the state
 * and the GUID back to the status page.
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

using rep = Belronor.WiFiOwl.RepEngine.Templates;
using Belronor.WiFiOwl.DbApi;

namespace Belronor.WiFiOwl.UI.Status
{
    public class StatusMainReport : RegularPage
	{
		protected HtmlTableCell tdMain;
        protected HtmlGenericControl spanReport;
		protected HtmlInputHidden hReportType;
		
		protected HtmlTableCell tdMainMR;

		public const string P_notShowSummary = "nss";
		public const string P_ReportCtxGuid = "_rctx";
        /// <summary>
        /// Marks query keys that carry report state. _RepCtx strips it when copying into State and
        /// createChangeStateHyperLink adds it back, so both sides rely on the same value.
        /// </summary>
        private const string stateKeyPrefix = "_state/";
		/// <summary>
		/// Session key whose value, when present, is the cache key of an existing report context;
		/// _RepCtx reads it once and removes it.
		/// </summary>
		public const string SESSIONKEY_ReportCtxGuid = "Belronor.WiFiOwl.Status.StatusMainReport.ReportContextGuid";
		
        /// <summary>
        /// Per-request memo of the report context; it is null until _RepCtx is first read.
        /// </summary>
        private ReportContext m_repCtx = null;


		/// <summary>
		/// Resolves the context in order: the memo, then the cached entry named by the session
		/// GUID, then a fresh context built from the query string. When the memo is filled, a query
		/// key such as "_state/zoom=3" becomes State["zoom"] = "3". This lets a reused cached
		/// context pick up the state sent by a drill-down link.
		/// </summary>
		private ReportContext _RepCtx
		{
			get
			{
                Log.write(LogLevel.DEBUG, "Get report context.");
				if (m_repCtx == null)
				{
                    if (this.Session[StatusMainReport.SESSIONKEY_ReportCtxGuid] != null)
                    {
				        Log.write(LogLevel.DEBUG, "Getting RepCtx from cache");
                        m_repCtx = this.Cache[this.Session[StatusMainReport.SESSIONKEY_ReportCtxGuid] as string] as ReportContext;
                        // Removing the key right after use means the session hand-over applies to
                        // one request only.
                        this.Session.Remove(StatusMainReport.SESSIONKEY_ReportCtxGuid);
                    }
                    // Also reached when the session GUID names a cache entry that has expired or
                    // was never added.
                    if (m_repCtx == null)
                    {
                        Log.write(LogLevel.DEBUG, "Building new RepCtx");
                        string guid = Guid.NewGuid().ToString();

                        m_repCtx = _repCtxFromRequest(guid);
                        // Absolute expiry is disabled and a 20 minute sliding expiry applies, so
                        // the entry stays as long as it is read at least once every 20 minutes.
                        this.Cache.Add(guid, m_repCtx, null, DateTime.MaxValue, TimeSpan.FromMinutes(20), System.Web.Caching.CacheItemPriority.Default, null);
                    }

                    foreach (string qKey in this.Request.QueryString.AllKeys)
                    {
                        if (!Utils.Str.isEmpty(qKey) && qKey.StartsWith(StatusMainReport.stateKeyPrefix))
                        {
                            m_repCtx.State[qKey.Substring(StatusMainReport.stateKeyPrefix.Length)] = this.Request.QueryString[qKey];
                        }
                    }
				}
				return m_repCtx;
			}
		}

        /// <summary>
        /// Builds a context from the query string. "_rt" names the report template and is required;
        /// without it PageParameterMissingException is thrown. The given GUID is kept by the
        /// context for its drill-down links.
        /// </summary>
        private ReportContext _repCtxFromRequest(string newGuid)
		{
            Log.write(LogLevel.DEBUG, "Get report context from request.");

            string rtId = Request.QueryString["_rt"];
            if (rtId == null)
                throw new PageParameterMissingException("Report template id", "_rt");

            rep.IReportTemplate rt = rep.RTIndex.openReportTemplate(this.Model, rtId);

            ReportContext repCtx = new StatusMainReportContext(this, rt, newGuid);
            // The presence of "nss" selects no summary and its absence selects the detailed one,
            // though Page_Load later sets NONE.
            repCtx.SummaryShowMode = this.Request.QueryString[StatusMainReport.P_notShowSummary] == null ? ReportContext.SummaryMode.DETAILED : ReportContext.SummaryMode.NONE;
            repCtx.ParametersValues.InitialTime = DateTime.UtcNow;
            repCtx.ParametersValues.fillIn(this.Request.QueryString, this);
            repCtx.ReportPage = SiteLayout.StatusPage + "?drilldown=true";
            return repCtx;
        }

        #region HTML Event Handlers
        /// <summary>
        /// This is the first read of _RepCtx in the request, so the context is resolved during
        /// Load, before PreRender uses it. Failures are logged and rethrown, so the page fails
        /// instead of rendering.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            int st;
            Log.writeStart(out st, LogLevel.DEBUG
                , "Start Page loading...");

            try
            {
                this._RepCtx.ReportPage = SiteLayout.StatusPage + "?drilldown=true";
                this._RepCtx.SummaryShowMode = ReportContext.SummaryMode.NONE;
            }
            catch (Exception exc)
            {
                Log.writeFailed(LogLevel.ERROR, "Page failed with the exception : "
                    + exc.ToString());
                throw;
            }
            Log.writeOk(st, LogLevel.DEBUG, "End Page loading.");
        }

        /// <summary>
        /// Returns a site's data sources as a semicolon list of instance-id;variable-id pairs, two
        /// per qualifying interface. For example, interfaces 7 and 9 with InOctets id 11 and
        /// OutOctets id 12 give "7;11;7;12;9;11;9;12". The result is empty when no access point or
        /// interface qualifies.
        /// </summary>
        private string getSiteSnmpInterfacesId(Instance site)
        {
            int varIdIfInOctets = DbModel.getMemberId("NetworkInterface", "InOctets");
            int varIdIfOutOctets = DbModel.getMemberId("NetworkInterface", "OutOctets");

            Belronor.WiFiOwl.Model.ModelMember aps= this.Model.ModelClasses["Site"].AllMembers["AccessPoints"];
            string res = "";
            Instance[] apInstances = this.Cfg.getMemberInstances(this, site, aps);
            foreach(Instance ap in apInstances)
            {
                int httpEnabled = 0;
                int snmpEnabled = 0;
                Config.Attributes attrs = this.Cfg.getAttributes(this, ap);

                // Any failure in reading or converting the attribute leaves the flag at 0, so the
                // access point counts only if the other flag is non-zero.
                try { httpEnabled = Convert.ToInt32(attrs["HttpEnabled"].Value); }
                catch { }
                try { snmpEnabled = Convert.ToInt32(attrs["SnmpEnabled"].Value); }
                catch { }
                if (httpEnabled != 0 || snmpEnabled != 0)
                {
                    
                    Instance []interfaces = 
                        this.Cfg.getMemberInstances(this, ap, ap.Class.AllMembersEx["NetworkInterfaces"]);
                    foreach(Instance netif in interfaces)
                    {
                        // Interfaces of class PerformanceInfolessMib2NetworkInterface are left out
                        // even though they also pass the NetworkInterface check.
                        if(netif.Class.IsInstanceOfClass("NetworkInterface") 
                            && !netif.Class.IsInstanceOfClass("PerformanceInfolessMib2NetworkInterface"))
                        {
                            if(res.Length > 0)
                                res += ";";
                            res += netif.Id + ";" + varIdIfInOctets + ";";
                            res += netif.Id + ";" + varIdIfOutOctets;
                        }

                    }


                }
            }

            return res;
        }

        /// <summary>
        /// Chooses the period from the data present, then fills spanReport with the rendered
        /// report, a not-enough-data message, or the encoded exception text.
        /// </summary>
        private void StatusMainReport_PreRender(object sender, System.EventArgs e)
        {
            int st;
            Log.writeStart(out st, LogLevel.DEBUG
                            , "Start Page prerender...");

            StringBuilder sb = new StringBuilder();
            CultureInfo previousCI = Thread.CurrentThread.CurrentCulture;
            // Rendering uses the installed UI culture; the previous culture is restored in
            // finally, even when rendering throws.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InstalledUICulture;

            HtmlTextWriter htmlWriter = new HtmlTextWriter(new System.IO.StringWriter(sb));

            try
            {
                string rtId = this._RepCtx.ReportTemplate.Id;

                string varSources = "";
                bool isDataFound = true;
                bool isPeriodModified = false;
                // Template ids starting with "Enterprise" gather sources from every site, and ids
                // starting with "Site" gather them from the site in "_s". Any other template
                // leaves varSources empty and takes the fixed period in the else branch.
                if (rtId.IndexOf("Enterprise") == 0)
                {
                    // Enterprise Report
                    Instance[] sites = Cfg.getClassInstances(this, Model.ModelClasses["Site"], false);
                    foreach (Instance site in sites)
                    {
                        string siteSources = getSiteSnmpInterfacesId(site);
                        if (siteSources.Length > 0)
                        {
                            if (varSources.Length > 0)
                                varSources += ";";
                            varSources += siteSources;
                        }
                    }
                }
                else if (rtId.IndexOf("Site") == 0)
                {
                    // Site Report
                    int siteId = Convert.ToInt32(this.Request.QueryString["_s"]);
                    // A missing "_s" converts to 0, which is then looked up as the instance id.
                    Instance site = Cfg.getInstance(this, siteId);

                    varSources = getSiteSnmpInterfacesId(site);
                }


                // With sources, the report renders only if the procedure returns a non-null
                // "left". Without sources, the period is set directly and the report always
                // renders.
                if (varSources != string.Empty)
                {
                    isDataFound = false;
                    string sCmd = "exec sp_drwifi_find_left @0, @1, @2, @3, @4, @5, 0, @6, @7";
                    DateTime end = DateTime.Now.ToUniversalTime();
                    DateTime start = end.AddHours(-24);

                    DateTime nowUtc = DateTime.UtcNow;
                    
                    // Arguments in order: the sources, a start and end 24 hours apart, the literal
                    // 1, the default accuracy divided by 100 (95 becomes 0.95), end again, and two
                    // times four minutes apart ending now.
                    using (SqlDataReader dr = Db.createCommandEx(1200, sCmd
                        , varSources, start, end, 1
                        , this._getDefaultReportsAcuracy() / 100.0, end
                        , nowUtc.AddMinutes(-4), nowUtc).ExecuteReader())
                    {
                        if (dr.Read() && dr["left"] != DBNull.Value)
                        {
                            isDataFound = true;
                            DateTime left = (DateTime)dr["left"];
                            // If data begins more than one second after start, the period starts
                            // one second after that point. For example, start 00:00:00 and left
                            // 03:00:00 give a period from 03:00:01 to end, labelled "since".
                            // Otherwise the string-form period is used and the label reads "for
                            // the last 24 hours".
                            if ((left - start).TotalSeconds > 1)
                            {
                                left = left.AddSeconds(1);
                                isPeriodModified = true;
                                this._RepCtx.ParametersValues.Period = new DateTimePeriod(left, end);
                            }
                            else
                            {
                                this._RepCtx.ParametersValues.Period = new DateTimePeriod("0@hour@24", end);
                            }
                        }
                    }
                }
                else
                {
                    this._RepCtx.ParametersValues.Period = new DateTimePeriod("0@hour@24", DateTime.Now.ToUniversalTime());
                }


                if (!isDataFound)
                {
                    this.spanReport.InnerHtml = new NotEnoughDataException(null).Message;
                }
                else
                {
                    this._RepCtx.render(htmlWriter);

                    string sSince;
                    if (isPeriodModified)
                        sSince = string.Format("since {0}", this._RepCtx.ParametersValues.Period.Start.ToLocalTime());
                    else
                        sSince = "for the last 24 hours";
                    // The period label is appended after the rendered markup inside a hidden
                    // element with id spanSince.
                    this.spanReport.InnerHtml = sb.ToString()
                        + string.Format("<span id=\"spanSince\" style=\"display:none\">{0}</span>", sSince);
                      
                }
            }
            catch (Exception ex)
            {
                Log.writeFailed(LogLevel.ERROR, "Page failed with the exception : "
                    + ex.ToString());
                // The exception text is HTML-encoded before it is placed in the span.
                this.spanReport.InnerHtml = "<pre><span style='color:red'>" + System.Web.HttpUtility.HtmlEncode(ex.ToString()) + "</span></pre>";
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previousCI;
            }
            Log.writeOk(st, LogLevel.DEBUG, "End Page prerender");
        }
        #endregion

        #region Session
        protected override void OnInit(EventArgs e)
        {
            IsAutoDisconnect = true;
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
            this.PreRender += new System.EventHandler(this.StatusMainReport_PreRender);
        }
        #endregion

        #region Report Context
        /// <summary>
        /// Context whose state-change links reopen the status page in drill-down mode, carrying
        /// everything needed to find the cached context or rebuild it.
        /// </summary>
        private class StatusMainReportContext : Belronor.WiFiOwl.UI.Reports.OnlineReportContext
        {
            private readonly string m_guid;

            public StatusMainReportContext(IContext ctx, rep.IReportTemplate rt, string guid)
                : base(ctx, null, rt, null)
            {
                this.m_guid = guid;
            }

            /// <summary>
            /// Adds to the link, in order: the drilldown flag, the current parameter values, every
            /// state entry under the "_state/" prefix, the template id, the changed key and finally
            /// the GUID under "_rctx". The changed key comes after the state loop so it replaces
            /// any old value for that key. Returns a javascript: URL that navigates the top window.
            /// </summary>
            protected override string createChangeStateHyperLink(string key, object val)
            {
                Url u = new Url(SiteLayout.StatusPage);
                u["drilldown"] = "true";
                this.ParametersValues.addToUrl(u);
                foreach (string stateKey in base.State.Keys)
                {
                    u[StatusMainReport.stateKeyPrefix + stateKey] = base.State[stateKey];
                }
                u["_rt"] = base.ReportTemplate.Id;
                u[StatusMainReport.stateKeyPrefix + key] = val;
                u[StatusMainReport.P_ReportCtxGuid] = m_guid;
                return "javascript:window.top.navigate('" + u.build() + "')";
            }
        }
        #endregion
    }
}
