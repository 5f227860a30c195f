/*
 * Base page that binds each request to a cached OnlineReportContext and renders it to an HTML
 * string. OnLoad fixes an initial time. A new request stores it in the session under a fresh GUID
 * and redirects with _guid; the redirected request reads it back and keeps it in ViewState;
 * postbacks reuse the ViewState value. RepCtx then looks up or builds the context from the query
 * string using that time. renderHtml renders it under the installed UI culture and removes the
 * GUID entry from the session after a successful render.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Text;
using System.IO;
using System.Web.Caching;
using System.Web.UI;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Rules;
using Belronor.WiFiOwl.RepEngine;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.RepEngine.Templates;

namespace Belronor.WiFiOwl.UI.Reports
{
	/// <summary>
	/// Summary description for DynReportPg.
	/// </summary>
	public class ReportContextBoundPage : RegularPage
	{
		/// <summary>
		/// Query parameter names: report template id, category id, and the GUID that keys the
		/// stored initial time.
		/// </summary>
		public const string P_rtId   = "_rt";
		public const string P_catId  = "_cat";
		public const string P_guid   = "_guid";
        /// <summary>
        /// Query keys with this prefix are copied, without the prefix, into RepCtx.State: for
        /// example, _state/tab=2 sets State["tab"] to "2".
        /// </summary>
        public const string stateKeyPrefix  = "_state/";
		
		public ReportContextBoundPage()
		{
  		}

		/// <summary>
		/// Time the report is built for. The same value must reach the cache key on later requests,
		/// which is why it travels through the session and ViewState.
		/// </summary>
		private DateTime m_initialTime;

        protected string renderHtml()
        {
            string htmlStr = null;

            StringBuilder sb = new StringBuilder();
            HtmlTextWriter tw = new HtmlTextWriter(new StringWriter(sb));

            CultureInfo oldCC = Thread.CurrentThread.CurrentCulture;
            // Rendering runs under the installed UI culture instead of the request thread's
            // culture; the previous culture is restored at the end.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InstalledUICulture;
                
            String strRegion;
            if (this.RepCtx.Category != null) strRegion = this.RepCtx.Category.Path; else strRegion = "null";
            string processName = "Generating report " + strRegion + "/" + RepCtx.ReportTemplate.Id;
            int logId = Log.writeStartEx(LogLevel.Normal, processName);
            try
            {
                RepCtx.render(tw);
                htmlStr = sb.ToString();

                // Once the entry is removed, a later non-postback load with the same _guid gets
                // UtcNow from _getInitialTimeFromGuid.
                _removeInitialTimeKeyFromSession();

                Log.writeOk(logId, LogLevel.Normal, processName);
            }
            catch (Exception ex)
            {
                Log.writeException(LogLevel.Warning, ex);

                Log.writeFailed(LogLevel.Normal, processName);
                
                // A failure is returned as HTML-encoded red text instead of being thrown, so the
                // caller receives HTML either way.
                htmlStr = "<pre><span style='color:red'>" + System.Web.HttpUtility.HtmlEncode(ex.Message) + "</span></pre>";
            }

            Thread.CurrentThread.CurrentCulture = oldCC;

            return htmlStr;
        }

        #region ReportContext manipulation

        protected override void OnLoad(EventArgs e)
        {
            // Postbacks take the time from ViewState. An explicit _it is moved into the session
            // and the URL rewritten. A _guid request reads the session and saves the time to
            // ViewState. Any other request starts at UtcNow and redirects.
            if (IsPostBack)
            {
                m_initialTime = (DateTime)ViewState["Belronor.WiFiOwl.ReportContextBoundPage.InitialTime"];
            }
            else if (Request.QueryString["_it"] != null)
            {
                _hideInitialTimeAndRedirect(Convert2.str2datetime(Request.QueryString["_it"]));
            }
            else if (Request.QueryString[P_guid] != null)
            {
                m_initialTime = _getInitialTimeFromGuid();
                ViewState["Belronor.WiFiOwl.ReportContextBoundPage.InitialTime"] = m_initialTime;
            }
            else
            {
                // Response.Redirect ends the request, so base.OnLoad is reached only on postbacks
                // and _guid requests.
                _hideInitialTimeAndRedirect(DateTime.UtcNow);
            }
            
            base.OnLoad(e);
        }
	
		
		/// <summary>
		/// Built or fetched at most once per request by the RepCtx getter.
		/// </summary>
		private OnlineReportContext m_repCtx = null;

		/// <summary>
		/// Reuses a context cached for 20 minutes of inactivity under a key made from the template,
		/// _s, time, _p, _p2 and the session, so users do not share one (ASP.NET runs one request of a
		/// session at a time). "_state/" query values are applied on every request, including cache
		/// hits.
		/// </summary>
		protected ReportContext RepCtx
		{
			get
			{
				if(m_repCtx == null)
				{
					Log.writeStart(LogLevel.Finest, "Getting ReportContext");
					// Requests share a cached context only when template id, _s, initial time, _p,
					// _p2 and session id all match. Other query values, such as _cat, are not part
					// of the key, so a cached context keeps the values it was built with.
					string cacheKey = _buildRepCtxCacheKey(m_initialTime);
					m_repCtx = Cache[cacheKey] as OnlineReportContext;
					if(m_repCtx == null)
					{
                        m_repCtx = _repCtxFromRequest(m_initialTime);
						Cache.Add(cacheKey, 
								m_repCtx, 
								null, 
								DateTime.MaxValue,
								TimeSpan.FromMinutes(20), 
								CacheItemPriority.Normal, 
								null);
					}
					else
					{
						Log.write(LogLevel.Finest, "ReportContext has been found in cache");
					}

                    // Applied after the cache lookup, so state values from the URL override those
                    // left in a cached context.
                    foreach (String paramName in this.Request.QueryString.AllKeys)
                    {
                        if(!Str.isEmpty(paramName) && paramName.StartsWith(stateKeyPrefix))
                        {
                            m_repCtx.State[paramName.Substring(stateKeyPrefix.Length)] = 
                                this.Request.QueryString[paramName];
                        }
                    }

					Log.writeOk(LogLevel.Finest, "Getting ReportContext");
				}
				
				return m_repCtx;
			}
		}

        private OnlineReportContext _repCtxFromRequest(DateTime initialTime)
        {
            Log.writeStart(LogLevel.Finest, "Building new ReportContext");

            // Report template id
            string paramValue = Request.QueryString[P_rtId];
            if (paramValue == null)
            {
                throw new PageParameterMissingException("Report template id", P_rtId);
            }

            IReportTemplate repTempl = RTIndex.openReportTemplate(Model, paramValue);
            // The template decides whether this page is limited to monitored devices, through
            // RegularPage's flag.
            setOnlyMonitoredDevices(repTempl.ParametersDefinition.IsOnlyMonitoriedDevices);

            // Report catecory; can be null
            IRTCategory cat = null;
            paramValue = Request.QueryString[P_catId];
            if (paramValue != null)
            {
                cat = RTIndex.openRTCategory(Model, paramValue);
            }

            // The last argument is the page's file name from the URL: for example, /ui/Status.aspx
            // gives Status.aspx.
            OnlineReportContext res = new OnlineReportContext(this, cat, repTempl, 
                System.IO.Path.GetFileName(Request.Url.LocalPath));

            // InitialTime is set before fillIn reads the remaining parameters from the query
            // string.
            res.ParametersValues.InitialTime = initialTime;
            res.ParametersValues.fillIn(Request.QueryString, this);

            Log.writeOk(LogLevel.Finest, "Building new ReportContext");

            return res;
        }

        private void _hideInitialTimeAndRedirect(DateTime initialTime)
        {
            string guid = System.Guid.NewGuid().ToString();
            // The time is kept in the session under a new GUID, so the redirected URL carries only
            // the GUID.
            Session.Add(guid, initialTime);

            Url url = new Url(Request);
            url.Remove("_it");
            url.Add(P_guid, guid);

            Log.write(LogLevel.Finest, "Hide InitialTime in session and redirect");

            Response.Redirect(url.build());
        }

        private DateTime _getInitialTimeFromGuid()
        {
            DateTime res;
            
            // A missing entry, for example after the session expired or a successful render
            // removed it, falls back to UtcNow.
            object initialTimeObj = Session[Request.QueryString[P_guid]];
            if(initialTimeObj == null)
            {
                Log.write(LogLevel.Normal, "InitialTime guid has gone, setting InitialTime to UtcNow");
                res = DateTime.UtcNow;
            }
            else
            {
                res = (DateTime)initialTimeObj;
            }

            return res;
        }

        private void _removeInitialTimeKeyFromSession()
        {
            Session.Remove(Request.QueryString[P_guid]);
        }

        private string _buildRepCtxCacheKey(DateTime initialTime)
        {
                // For template 12, no _s, time t, _p 3, no _p2 and session S, the suffix is
                // '12||<t>|3||S|'; absent values become empty text.
                string cacheKey = "Belronor.WiFiOwl.UI.Reports.ReportContextsChache." + 
                    Request.QueryString[P_rtId] + "|" + 
                    Request.QueryString["_s"] + "|" + 
                    Convert2.datetime2str(initialTime) + "|" +
                    Request.QueryString["_p"] + "|" + 
                    Request.QueryString["_p2"] + "|" +
                    Session.SessionID + "|";

            return cacheKey;
        }

        #endregion
    }
}
