/*
 * An ASP.NET page that renders a built-in report, chosen by the "_rt" query value, into the
 * spanReport element during PreRender. Page_Load handles the "report=closed" notification and
 * otherwise makes sure a report context exists. That context is kept in the ASP.NET Cache under a
 * GUID, which is found through the session, and query keys prefixed "_state/" are copied into its
 * State. PreRender first tries the hard-coded renderers, which are picked by a prefix of the
 * template id. Each one resolves the instance in "_s", calls sp_drwifi_find_left to get a "left"
 * timestamp, and sets Period and ReportFlag before calling the context's render. Any other
 * template is rendered by the context directly.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.Caching;
using System.Web.SessionState;
using System.Web.UI;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Text;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.UI.Reports;
using Belronor.WiFiOwl.RepEngine;
using Belronor.WiFiOwl.RepEngine.Templates;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.Model;
using System.Data.SqlClient;

namespace Belronor.WiFiOwl.UI.Cfg
{
	public class BuiltInReport : GenericPage
	{
		#region : Private attributes

		/// <summary>
		/// Starts true; _repCtxFromRequest overwrites it with the opened template's setting.
		/// </summary>
		private bool m_BuiltInReportisOnlyMonitoredDevices = true;

		#endregion

		public override bool isOnlyMonitoredDevices() { return m_BuiltInReportisOnlyMonitoredDevices; }
		public override void setOnlyMonitoredDevices(bool val) { m_BuiltInReportisOnlyMonitoredDevices = val; }

		public const string P_notShowSummary = "nss";
		public const string P_ReportCtxGuid = "_rctx";

		/// <summary>
		/// Report context whose state-change links point back to this page and carry the context
		/// GUID, so a click can come back to the same cached state.
		/// </summary>
		private class BuiltInReportContext : OnlineReportContext
		{
			private readonly string m_guid;
			public BuiltInReportContext(IContext ctx, IReportTemplate rt, string guid)
				: base(ctx, null, rt, null) { m_guid = guid; }

			/// <summary>
			/// The link repeats every parameter value, every current state entry under the
			/// "_state/" prefix, and the template id. The changed key is written after the loop, so
			/// its new value replaces the old one. The result is a javascript: URL that navigates
			/// the window to the rebuilt address.
			/// </summary>
			protected override string createChangeStateHyperLink(string key, object val)
			{
				Url url = new Url(SiteLayout.BuiltInReport);
				base.ParametersValues.addToUrl(url);

				foreach (string k in base.State.Keys)
				{
					url[stateKeyPrefix + k] = base.State[k];
				}
				url["_rt"] = base.ReportTemplate.Id;
				url[stateKeyPrefix + key] =  val;
				url[P_ReportCtxGuid] = m_guid;
				return "javascript:window.navigate('" + url.build() + "')";
			}
		}

		/// <summary>
		/// Activity report for a monitored access point or a hierarchy of them. It compares a
		/// 24-hour window with a monthly window, both anchored to one UTC "now".
		/// </summary>
		internal class APActivityReport
		{
			public const string s_notUnderMonitoring = "The device is not under monitoring";

			#region Private members
			private Instance rootInstance;
			private IContext ctx;
			private int minReliability;
			private DateTimePeriod period1;
			private DateTimePeriod period2;
			private DateTime now;
			private ReportContext report;

			private int m_statusAttributeId = -1;
			private int m_inOctetsAttributeId = -1;
			private int m_outOctetsAttributeId = -1;

			private ArrayList m_allAccessPoints = null;
			private ArrayList m_snmpAccessPoints = null;
			private ArrayList m_networkInterfaces = null;
			#endregion

			internal APActivityReport(IContext ctx, int instanceId, int minReliability, ReportContext report)
			{
				this.ctx = ctx;
				this.rootInstance = ctx.Cfg.getInstance((IModelContext)ctx, instanceId);
				this.minReliability = minReliability;
				// Both periods and the query's last two bounds are taken from this single UTC
				// instant, so they stay consistent with each other.
				now = System.DateTime.Now.ToUniversalTime();
				period1 = new DateTimePeriod("0@hour@24", now);
				period2 = new DateTimePeriod("0@month@1@", now);
				this.report = report;
			}

			/// <summary>
			/// Sends one query covering every monitored access point's Status attribute and the
			/// octet counters of its interfaces. The "left" result then trims or drops the periods.
			/// For example, with monitored access points 12 and 15, Status id 7, and interface 30
			/// with InOctets 8 and OutOctets 9, the list is "12;7;15;7;30;8;30;9".
			/// </summary>
			internal void _render(HtmlTextWriter writer)
			{
				bool hasNoData = true;
				bool hasNoWiFi = true;
				// Monitored access points are gathered lazily on first access. A root that is
				// itself an access point but not monitored gets a short notice, while any other
				// empty root falls through to the not-enough-data message.
				if (null == AllAccessPoints || AllAccessPoints.Count == 0)
				{
					if (rootInstance.Class.IsInstanceOfClass("BasicAccessPoint"))
					{
						writer.AddAttribute(HtmlTextWriterAttribute.Class, "div0");
						writer.RenderBeginTag(HtmlTextWriterTag.Div);
						writer.WriteLine("The device is not under monitoring");
						writer.RenderEndTag();
						return;
					}
				}
				else
				{
					string aps = "";
					foreach (Instance inst in AllAccessPoints)
					{
						if (aps.Length > 0)
							aps += ";";
						// Entries are instance id and attribute id pairs, all joined with ';'.
						aps += String.Format("{0};{1}", inst.Id, StatusAttributeId);
					}
					foreach (Instance inst in NetworkInterfaces)
					{
						if (aps.Length > 0)
							aps += ";";
						aps += String.Format("{0};{1};{0};{2}", inst.Id, InOctetsAttributeId, OutOctetsAttributeId);
					}

					// The timeout is 1200 and minReliability is a percentage turned into a
					// fraction (95 becomes 0.95). The last two bounds are now minus four minutes
					// and now.
					using (SqlCommand cmd = ctx.Db.createCommandEx(1200, "exec sp_drwifi_find_left @0, @1, @2, @3, @4, @5, 0, @6, @7;",
							aps, period2.Start, period2.End, 1,
							((double)minReliability) / 100.0, period2.End, now.AddMinutes(-4), now))
					using (SqlDataReader dr = cmd.ExecuteReader())
					{
						// A NULL or missing "left" leaves hasNoData true.
						if (dr.Read() && dr["left"] != DBNull.Value)
						{
							DateTime d = (DateTime)dr["left"];
							// If "left" falls after the monthly start, the monthly period is
							// discarded. If it falls after the daily start, the daily period is
							// shortened to begin at "left"; otherwise hasNoWiFi is cleared.
							if (period2.Start < d)
								period2 = null;
							if (period1.Start < d)
								period1 = new DateTimePeriod(d, now);
							else
								hasNoWiFi = false;
							hasNoData = false;
						}
					}
				}

				if (hasNoData)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Class, "div0");
					writer.RenderBeginTag(HtmlTextWriterTag.Div);
					writer.WriteLine(new NotEnoughDataException((Hashtable)null).Message);
					writer.RenderEndTag();
					return;
				}
				report.ParametersValues.Period = period1;
				// With no monthly period, both periods are the (possibly shortened) daily one. The
				// flag is 3 when the daily start was moved, else 2. With a monthly period the flag
				// is 1.
				if (null == period2)
				{
					report.ParametersValues.Period2 = period1;
					report.ParametersValues.Period = period1;
					report.ParametersValues.ReportFlag = hasNoWiFi ? 3 : 2;
				}
				else
				{
					report.ParametersValues.Period = period1;
					report.ParametersValues.Period2 = period2;
					report.ParametersValues.ReportFlag = 1;
				}
				report.render(writer);
			}

			#region Private properties
			/// <summary>
			/// Member ids use -1 as "not looked up yet", so each id is fetched once per report
			/// object.
			/// </summary>
			private int StatusAttributeId
			{
				get
				{
					if (m_statusAttributeId < 0)
						m_statusAttributeId = ctx.DbModel.getMemberId("BasicAccessPoint", "Status");
					return m_statusAttributeId;
				}
			}
			private int InOctetsAttributeId
			{
				get
				{
					if (m_inOctetsAttributeId < 0)
					{
						m_inOctetsAttributeId = ctx.DbModel.getMemberId("NetworkInterface", "InOctets");
						ctx.DbModel.getMemberId("NetworkInterface", "OutOctets");
					}
					return m_inOctetsAttributeId;
				}
			}
			private int OutOctetsAttributeId
			{
				get
				{
					if (m_outOctetsAttributeId < 0)
						m_outOctetsAttributeId = ctx.DbModel.getMemberId("NetworkInterface", "OutOctets");
					return m_outOctetsAttributeId;
				}
			}
			/// <summary>
			/// All three lists are filled together by _fillAccessPoints, so whichever list is read
			/// first triggers that one walk.
			/// </summary>
			private ArrayList AllAccessPoints
			{
				get
				{
					if (null == m_allAccessPoints)
						_fillAccessPoints();
					return m_allAccessPoints;
				}
			}
			private ArrayList SnmpAccessPoints
			{
				get
				{
					if (null == m_snmpAccessPoints)
						_fillAccessPoints();
					return m_snmpAccessPoints;
				}
			}
			private ArrayList NetworkInterfaces
			{
				get
				{
					if (null == m_networkInterfaces)
						_fillAccessPoints();
					return m_networkInterfaces;
				}
			}
			/// <summary>
			/// Resets all three lists and then walks down from the root instance.
			/// </summary>
			private void _fillAccessPoints()
			{
				m_allAccessPoints = new ArrayList();
				m_snmpAccessPoints = new ArrayList();
				m_networkInterfaces = new ArrayList();
				_fillAccessPoints(rootInstance);
			}
			/// <summary>
			/// Descends Organization to organizational units to sites to access points. Only access
			/// points whose MonitoringStatus equals "1" are collected.
			/// </summary>
			private void _fillAccessPoints(Instance inst)
			{
				if (inst.Class.IsInstanceOfClass("Organization"))
				{
					Instance[] instances = ctx.Cfg.getMemberInstances((IModelContext)ctx, inst, ctx.Model.ModelClasses["Organization"].AllMembers["OrganizationalUnits"]);
					foreach (Instance o in instances)
						_fillAccessPoints(o);
				}
				else if (inst.Class.IsInstanceOfClass("OrganizationalUnit"))
				{
					Instance[] instances = ctx.Cfg.getMemberInstances((IModelContext)ctx, inst, ctx.Model.ModelClasses["OrganizationalUnit"].AllMembers["Sites"]);
					foreach (Instance o in instances)
						_fillAccessPoints(o);
				}
				else if (inst.Class.IsInstanceOfClass("Site"))
				{
					Instance[] instances = ctx.Cfg.getMemberInstances((IModelContext)ctx, inst, ctx.Model.ModelClasses["Site"].AllMembers["AccessPoints"]);
					foreach (Instance o in instances)
						_fillAccessPoints(o);
				}
				else if (inst.Class.IsInstanceOfClass("BasicAccessPoint"))
				{
					Attributes attrs = inst.getAttributes(ctx);
					if (attrs["MonitoringStatus"] != null && attrs["MonitoringStatus"].Value == "1")
					{
						m_allAccessPoints.Add(inst);
						int httpEnabled = 0;
						int snmpEnabled = 0;
						// Missing or non-numeric flags leave the value at 0.
						try { httpEnabled = Convert.ToInt32(attrs["HttpEnabled"].Value); }
						catch { }
						try { snmpEnabled = Convert.ToInt32(attrs["SnmpEnabled"].Value); }
						catch { }
						// With both HTTP and SNMP disabled, the access point stays in the full
						// list but its interfaces are not collected.
						if (0 == httpEnabled && 0 == snmpEnabled)
							return;

						Instance[] networkInterfaces = ctx.Cfg.getMemberInstances((IModelContext) ctx, inst, inst.Class.AllMembersEx["NetworkInterfaces"]);
						bool hasInterface = false;
						foreach (Instance nwInst in networkInterfaces)
						{
							// Accepts network interfaces except the
							// PerformanceInfolessMib2NetworkInterface subclass. An access point
							// counts as SNMP only if at least one interface qualifies.
							if (nwInst.Class.IsInstanceOfClass("NetworkInterface") && !nwInst.Class.IsInstanceOfClass("PerformanceInfolessMib2NetworkInterface"))
							{
								hasInterface = true;
								m_networkInterfaces.Add(nwInst);
							}
						}
						if (hasInterface)
							m_snmpAccessPoints.Add(inst);
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// Report built on monitored access points' Status attribute over one period, chosen by the
		/// caller. The SysUpTime member id is also passed to the query.
		/// </summary>
		internal class APUpStateTimeLinkedReport
		{
			#region Private members
			private Instance rootInstance;
			private IContext ctx;
			private int minReliability;
			private DateTimePeriod period1;
			private DateTime now;
			private ReportContext report;

			private int m_statusAttributeId = -1;
			private int m_sysUpTimeAttributeId = -1;

			private ArrayList m_allAccessPoints = null;
			#endregion

			internal APUpStateTimeLinkedReport(IContext ctx, int instanceId, int minReliability, ReportContext report, string period)
			{
				this.ctx = ctx;
				this.rootInstance = ctx.Cfg.getInstance((IModelContext)ctx, instanceId);
				this.minReliability = minReliability;
				now = System.DateTime.Now.ToUniversalTime();
				// The period text is passed by _renderHardcodedReport, which depends on the
				// template.
				period1 = new Belronor.WiFiOwl.Utils.DateTimePeriod(period, now);
				this.report = report;
			}

			/// <summary>
			/// No monitored access points, or no "left" value, gives ReportFlag 2. A "left" after
			/// the period start gives ReportFlag 1 and a period that begins at "left". Otherwise
			/// neither value is changed. In every case the report is rendered.
			/// </summary>
			internal void _render(HtmlTextWriter writer)
			{
				bool hasNoData = true;
				bool hasNoUp = true;
				if (null != AllAccessPoints && AllAccessPoints.Count > 0)
				{
					string aps = "";
					foreach (Instance inst in AllAccessPoints)
					{
						if (aps.Length > 0)
							aps += ";";
						aps += String.Format("{0};{1}", inst.Id, StatusAttributeId);
					}

					// Compared with the activity report, the seventh argument is the SysUpTime
					// member id instead of 0.
					using (SqlCommand cmd = ctx.Db.createCommandEx(1200, "exec sp_drwifi_find_left @0, @1, @2, @3, @4, @5, @6, @7, @8;", aps, period1.Start, period1.End, 1, ((double)minReliability) / 100.0, period1.End, SysUpTimeAttributeId, now.AddMinutes(-4), now))
					using (SqlDataReader dr = cmd.ExecuteReader())
					{
						if (dr.Read() && dr["left"] != DBNull.Value)
						{
							DateTime d = (DateTime)dr["left"];
							hasNoData = false;
							if (period1.Start < d)
								period1 = new DateTimePeriod(d, now);
							else
								hasNoUp = false;
						}
					}
				}

				if (hasNoData)
				{
					report.ParametersValues.ReportFlag = 2;
				}
				else if (hasNoUp)
				{
					report.ParametersValues.ReportFlag = 1;
					report.ParametersValues.Period = period1;
				}
				report.render(writer);
			}

			#region Private properties
			private int StatusAttributeId
			{
				get
				{
					if (m_statusAttributeId < 0)
						m_statusAttributeId = ctx.DbModel.getMemberId("BasicAccessPoint", "Status");
					return m_statusAttributeId;
				}
			}
			private int SysUpTimeAttributeId
			{
				get
				{
					if (m_sysUpTimeAttributeId < 0)
						m_sysUpTimeAttributeId = ctx.DbModel.getMemberId("AccessPoint", "SysUpTime");
					return m_sysUpTimeAttributeId;
				}
			}
			private ArrayList AllAccessPoints
			{
				get
				{
					if (null == m_allAccessPoints)
						_fillAccessPoints();
					return m_allAccessPoints;
				}
			}
			private void _fillAccessPoints()
			{
				m_allAccessPoints = new ArrayList();
				_fillAccessPoints(rootInstance);
			}
			/// <summary>
			/// Same hierarchy walk as in the activity report, but it only collects monitored access
			/// points and never looks at interfaces.
			/// </summary>
			private void _fillAccessPoints(Instance inst)
			{
				if (inst.Class.IsInstanceOfClass("Organization"))
				{
					Instance[] instances = ctx.Cfg.getMemberInstances((IModelContext)ctx, inst, ctx.Model.ModelClasses["Organization"].AllMembers["OrganizationalUnits"]);
					foreach (Instance o in instances)
						_fillAccessPoints(o);
				}
				else if (inst.Class.IsInstanceOfClass("OrganizationalUnit"))
				{
					Instance[] instances = ctx.Cfg.getMemberInstances((IModelContext)ctx, inst, ctx.Model.ModelClasses["OrganizationalUnit"].AllMembers["Sites"]);
					foreach (Instance o in instances)
						_fillAccessPoints(o);
				}
				else if (inst.Class.IsInstanceOfClass("Site"))
				{
					Instance[] instances = ctx.Cfg.getMemberInstances((IModelContext)ctx, inst, ctx.Model.ModelClasses["Site"].AllMembers["AccessPoints"]);
					foreach (Instance o in instances)
						_fillAccessPoints(o);
				}
				else if (inst.Class.IsInstanceOfClass("BasicAccessPoint"))
				{
					Attributes attrs = inst.getAttributes(ctx);
					if (attrs["MonitoringStatus"] != null && attrs["MonitoringStatus"].Value == "1")
					{
						m_allAccessPoints.Add(inst);
					}
				}
			}
			#endregion
		}

		#region Private members
		protected System.Web.UI.HtmlControls.HtmlInputHidden hIdFrame;
		protected System.Web.UI.HtmlControls.HtmlGenericControl spanReport;
		#endregion

		/// <summary>
		/// Retrieves a report context from a cache using Session["Belronor.WiFiOwl.Status.StatusMainReport.ReportContextGuid"].
		/// Builds a new report context in case of the cache couldn't retrieve.
		/// </summary>
		private ReportContext _RepCtx
		{
			// The session entry is removed after one read, so a cached context is reused only by
			// the next request that finds that entry. Otherwise a new context is built and cached
			// with a 20-minute sliding expiration.
			get
			{
				Log.write(LogLevel.DEBUG3, "Get report context.");
				if (null == m_repCtx)
				{
					if (Session[SESSIONKEY_ReportCtxGuid] != null)
					{
						Log.write(LogLevel.DEBUG3, "Getting RepCtx from cache");
						m_repCtx = Cache[(string)Session[SESSIONKEY_ReportCtxGuid]] as ReportContext;
						Session.Remove(SESSIONKEY_ReportCtxGuid);
					}
					if (null == m_repCtx)
					{
						Log.write(LogLevel.DEBUG3, "Building new RepCtx");
						string guid = Guid.NewGuid().ToString();
						m_repCtx = _repCtxFromRequest(guid);
						Cache.Add(guid, m_repCtx, null, DateTime.MaxValue, TimeSpan.FromMinutes(20), CacheItemPriority.Normal, null);
					}

					// Query keys such as "_state/sort=name" become State["sort"] = "name". This
					// runs for both cached and new contexts, and later keys overwrite earlier
					// values.
					foreach (string key in Request.QueryString.AllKeys)
					{
						if (!Utils.Str.isEmpty(key) && key.StartsWith(stateKeyPrefix))
						{
							m_repCtx.State[key.Substring(stateKeyPrefix.Length)] = Request.QueryString[key];
						}
					}
				}
				return m_repCtx;
			}
		}

		private const string stateKeyPrefix = "_state/";
		public const string SESSIONKEY_ReportCtxGuid = "Belronor.WiFiOwl.Status.StatusMainReport.ReportContextGuid";
		private ReportContext m_repCtx;
		
		/// <summary>
		/// Throws PageParameterMissingException when "_rt" is absent, so later steps can rely on a
		/// template id.
		/// </summary>
		private ReportContext _repCtxFromRequest(string newGuid)
		{
			Log.write(LogLevel.DEBUG3, "Get report context from request.");
			string rtId = Request.QueryString["_rt"];
			if (null == rtId)
				throw new PageParameterMissingException("Report template id", "_rt");

			// Marks the template as open in the session; the "report=closed" branch of Page_Load
			// sets it back to false.
			Session[rtId] = true;
			IReportTemplate rt = RTIndex.openReportTemplate(this.Model, rtId);

			// This is set before the page is handed to fillIn, so the page reports the template's
			// monitored-devices setting while parameters are filled.
			setOnlyMonitoredDevices(rt.ParametersDefinition.IsOnlyMonitoriedDevices);

			ReportContext repCtx = new BuiltInReportContext(this, rt, newGuid);
			// Any "nss" value selects Never. Page_Load later forces Never anyway.
			repCtx.SummaryShowMode = (Request.QueryString[P_notShowSummary] == null) ? ReportContext.SummaryMode.Always : ReportContext.SummaryMode.Never;
			repCtx.ParametersValues.InitialTime =  System.DateTime.UtcNow ;

			repCtx.ParametersValues.fillIn(Request.QueryString, this);
			repCtx.ReportPage = SiteLayout.RepGenerator;
			return repCtx;
		}

		#region Page events

		/// <summary>
		/// Handles only the first request. On a postback the context is created lazily during
		/// PreRender instead.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			int startTick;
			Log.writeStart(out startTick, LogLevel.DEBUG3,
				"Start Page loading...");

			if (!IsPostBack)
			{
				// A close notification records the template as closed and skips the rest.
				// PreRender checks the same parameter and renders nothing.
				if (Request.Params["report"] == "closed")
				{
					string rtId = Request.QueryString["_rt"];
					if (null != rtId)
						Session[rtId] = false;

					Log.write(LogLevel.DEBUG3, "BuiltIn report was closed.");
					return;
				}

				if (Request.Params["frame"] != null)
					 this.hIdFrame.Value = Request.Params["frame"];
				else this.hIdFrame.Value = "";

				try
				{
					// Reading _RepCtx here builds or fetches the context. Failures are logged and
					// rethrown, so the request fails at this point.
					_RepCtx.SummaryShowMode = ReportContext.SummaryMode.Never;
				}
				catch (Exception ex)
				{
					Log.writeFailed(LogLevel.ERROR, "Page failed with the exception : " + ex);
					throw;
				}
			}

			Log.writeOk(startTick, LogLevel.DEBUG3,
				"End Page loading.");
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
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.BuiltInReport_PreRender);

		}
		#endregion
		#endregion

		/// <summary>
		/// Renders into a buffer so that the whole result, or a red HTML-encoded exception text,
		/// can be assigned to spanReport in a single step.
		/// </summary>
		private void BuiltInReport_PreRender(object sender, EventArgs e)
		{
			int startTick;
			Log.writeStart(out startTick, LogLevel.DEBUG3,
				"Start Page prerender...");

			if (Request.Params["report"] == "closed")
			{
				Log.writeOk(startTick, LogLevel.DEBUG3,
					"End Page prerender. BuiltIn report was closed.");
				return;
			}
			
			StringBuilder sb = new StringBuilder();

			CultureInfo prevCult = System.Threading.Thread.CurrentThread.CurrentCulture;
			// The thread culture is switched for rendering only. The finally block restores it
			// even when rendering throws.
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InstalledUICulture;
			HtmlTextWriter writer = new HtmlTextWriter(new StringWriter(sb));
			try
			{
				if (!_renderHardcodedReport(writer))
				{
					_RepCtx.render(writer);
				}

				spanReport.InnerHtml = sb.ToString();
			}
			catch (Exception ex)
			{
				Log.writeFailed(LogLevel.ERROR, "Page failed with the exception : " + ex);

				spanReport.InnerHtml = "<pre><span style='color:red'>" + HttpUtility.HtmlEncode(ex.ToString()) + "</span></pre>";
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = prevCult;
			}

			Log.writeOk(startTick, LogLevel.DEBUG3,
				"End Page prerender");
		}

		/// <summary>
		/// IndexOf(...) == 0 means the template id starts with one of the three prefixes.
		/// </summary>
		private bool isAPActivityReport(string rt)
		{
			if (rt.IndexOf("OUAPActivity") == 0 || rt.IndexOf("SitesAPActivity") == 0
							|| rt.IndexOf("APActivity") == 0)
				return true;
			return false;
		}

		private bool _onloadHardcodedReport()
		{
			string rt = Request.QueryString["_rt"];
			if (isAPActivityReport(rt))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns false when no prefix matches, and PreRender then renders the context's own
		/// template. When "_rt" is null, the IndexOf calls throw, and PreRender's catch shows the
		/// exception.
		/// </summary>
		private bool _renderHardcodedReport(HtmlTextWriter writer)
		{
			string rt = Request.QueryString["_rt"];

			if (isAPActivityReport(rt))
			{
				_renderAPActivityReport(writer);
			}
			else if (rt.IndexOf("OUWiFidev") == 0)
			{
				_renderAPUpTimeLinkedReport(writer, "0@day@1");
			}
			else if (rt.IndexOf("APCurrentState") == 0)
			{
				_renderAPUpTimeLinkedReport(writer, "0@month@1");
			}
			else if (rt.IndexOf("APTimestamps") == 0)
			{
				_renderAPUpTimeLinkedReport(writer, "0@day@1");
			}
			else if (rt.IndexOf("WiFiClientsTimestamps") == 0)
			{
				_renderWiFiClientTimeStamps(writer);
			}
			else if (rt.IndexOf("CurrentAPAssociation") == 0)
			{
				_renderWiFiCurrentAPAssociations(writer);
			}
			else
				return false;
			return true;
		}

		private void _renderAPActivityReport(HtmlTextWriter writer)
		{
			// "_s" must be an integer instance id; Int32.Parse throws otherwise.
			int insId = Int32.Parse(Request.QueryString["_s"]);
			APActivityReport apr = new APActivityReport(this, insId, _getDefaultReportsAcuracy(), _RepCtx);
			apr._render(writer);
		}

		private void _renderAPUpTimeLinkedReport(HtmlTextWriter writer, string period)
		{
			int insId = Int32.Parse(Request.QueryString["_s"]);
			APUpStateTimeLinkedReport apr = new APUpStateTimeLinkedReport(this, insId, _getDefaultReportsAcuracy(), _RepCtx, period);
			apr._render(writer);
		}

		private void _renderWiFiClientTimeStamps(HtmlTextWriter writer)
		{
			DateTime now = System.DateTime.UtcNow;
			int ouInstId = Int32.Parse(Request.QueryString["_s"]);
			// Queries a single entry: the instance from "_s" paired with the id of the WiFiClient
			// AssociationList member.
			int attrId = DbModel.getMemberId(this.Model.ModelClasses["WiFiClient"].AllMembers["AssociationList"]);
			string apList = String.Format("{0};{1}", ouInstId, attrId);
			// left stays true when no "left" value is returned. right stays true unless "left" is
			// at or before the daily start.
			bool left = true;
			bool right = true;
			DateTimePeriod leftRgn = new DateTimePeriod("0@day@1", now);

			using (SqlCommand cmd = Db.createCommandEx(1200, "exec sp_drwifi_find_left @0, @1, @2, @3, @4, @5, 0, @6, @7;",
					apList, leftRgn.Start, leftRgn.End, 1, ((double)_getDefaultReportsAcuracy()) / 100.0, leftRgn.End, now.AddMinutes(-4), now))
			using (SqlDataReader dr = cmd.ExecuteReader())
			{
				if (dr.Read() && dr["left"] != DBNull.Value)
				{
					left = false;
					DateTime leftToRight = (DateTime)dr["left"];
					if (leftRgn.Start < leftToRight)
						leftRgn = new DateTimePeriod(leftToRight, now);
					else
						right = false;
				}
			}

			// No data gives flag 2. Data starting inside the day gives flag 1 and a period from
			// that time. Otherwise the template's own values are kept.
			if (left)
			{
				_RepCtx.ParametersValues.ReportFlag = 2;
			}
			else if (right)
			{
				_RepCtx.ParametersValues.ReportFlag = 1;
				_RepCtx.ParametersValues.Period = leftRgn;
			}
			_RepCtx.render(writer);
		}

		private void _renderWiFiCurrentAPAssociations(HtmlTextWriter writer)
		{
			DateTime now = System.DateTime.UtcNow;
			int ouInstId = Int32.Parse(Request.QueryString["_s"]);
			Instance site = Cfg.getInstance(this, ouInstId);
			int attrId = DbModel.getMemberId(this.Model.ModelClasses["AccessPoint"].AllMembers["AssociatedClientList"]);
			string apList = "";
			bool left = true;
			bool right = true;
			DateTimePeriod leftRgn = new DateTimePeriod("0@day@1", now);

			// Clients related to the site are kept only if they are AssociatedClient instances
			// whose owner belongs to the access point class checked below and is monitored.
			RelationDefinition memb = this.Model.ModelClasses["Site"].AllMembersEx["WiFiClients"].RelationList["BasicAssociatedClient"] as RelationDefinition;
			Instance[] assocs = Cfg.getRelatedInstances(this, site, memb);
			foreach (Instance client in assocs)
			{
				if (!client.Class.IsInstanceOfClass("AssociatedClient"))
					continue;
				Instance ap = client.getOwner(this);
				if (!ap.Class.IsInstanceOfClass("CiscoAccessPoint"))
					continue;
				Attributes attrs = ap.getAttributes(this);
				if (attrs["MonitoringStatus"].Value != "1")
					continue;

				// An access point owning several associated clients is appended once per client.
				if (apList.Length > 0)
					apList += ";";
				apList += String.Format("{0};{1}", ap.Id, attrId);
			}
			// An empty list skips the query, so left stays true and the flag becomes 2.
			if (apList.Length > 0)
			{
				using (SqlCommand cmd = Db.createCommandEx(1200, "exec sp_drwifi_find_left @0, @1, @2, @3, @4, @5, 0, @6, @7;",
						apList, leftRgn.Start, leftRgn.End, 1, ((double)_getDefaultReportsAcuracy()) / 100.0, leftRgn.End, now.AddMinutes(-4), now))
				using (SqlDataReader dr = cmd.ExecuteReader())
				{
					if (dr.Read() && dr["left"] != DBNull.Value)
					{
						left = false;
						DateTime leftToRight = (DateTime)dr["left"];
						if (leftRgn.Start < leftToRight)
							leftRgn = new DateTimePeriod(leftToRight, now);
						else
							right = false;
					}
				}
			}

			if (left)
			{
				_RepCtx.ParametersValues.ReportFlag = 2;
			}
			else if (right)
			{
				_RepCtx.ParametersValues.ReportFlag = 1;
				_RepCtx.ParametersValues.Period = leftRgn;
			}
			_RepCtx.render(writer);
		}
	}
}
