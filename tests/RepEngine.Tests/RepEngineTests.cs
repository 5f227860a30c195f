/*
 * Drives the report engine as the web page would, once over a context with no database and once
 * over an installed database. PageCtx answers every model method call with the DataTable a test
 * puts in Result and keeps the parameter table in Pars, so a test can check what the report asked
 * for. PageReportContext turns links into query strings, keeps the last ChartInfo instead of
 * drawing it and makes no child contexts. Open loads a template by id under the Standard category
 * and fills its parameters from a query string. Html renders a report to a string.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Web.UI;
using System.Xml;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.RepEngine;
using Belronor.WiFiOwl.RepEngine.Charting;
using Belronor.WiFiOwl.RepEngine.Templates;
using Belronor.WiFiOwl.RepEngine.Templates.Parameters;
using Belronor.WiFiOwl.Utils;
using Xunit;
using Attributes = Belronor.WiFiOwl.Config.Attributes;

namespace RepEngine.Tests
{
    /// <summary>The page's context without a database: model methods hand back the table a test gives.</summary>
    class PageCtx : IContext, IModelMethods
    {
        /// <summary>
        /// A single static model serves every PageCtx and the template test, so the model is loaded
        /// once per domain.
        /// </summary>
        public static readonly ModelProduct model = new ModelProduct();
        public DataTable Result;
        public Hashtable Pars;
        bool onlyMonitored;
        public ModelProduct Model { get { return model; } }
        public DbModel DbModel { get { return null; } }
        public IModelMethods ModelMethods { get { return this; } }
        public Configuration Cfg { get { return null; } }
        public BackgroundTasks BTasks { get { return null; } }
        public Database Db { get { return null; } }
        public LogAction Action { get { return null; } }
        public bool isOnlyMonitoredDevices() { return onlyMonitored; }
        public void setOnlyMonitoredDevices(bool val) { onlyMonitored = val; }
        public int Quote() { return 1; }
        /// <summary>
        /// Every model method call arrives here whatever its name; the parameter table is kept for
        /// the assertions.
        /// </summary>
        public object value(ICfgContext ctx, Hashtable pars) { Pars = pars; return Result; }
        /// <summary>
        /// Any method name is reported as returning double.
        /// </summary>
        public System.Type valueType(string methodName) { return typeof(double); }
        public void onPostSave(ICfgContext ctx, Instance inst, Attributes attrs) { }
    }

    /// <summary>Like 015's OnlineReportContext: links and charts go back to the page.</summary>
    class PageReportContext : ReportContext
    {
        public ChartInfo Chart;
        public PageReportContext(IContext ctx, IRTCategory cat, IReportTemplate rt) : base(ctx, cat, rt) { }
        /// <summary>
        /// A state-change link is just ?key=value, with the value formatted by string
        /// concatenation.
        /// </summary>
        protected internal override string createChangeStateHyperLink(string key, object val) { return "?" + key + "=" + val; }
        /// <summary>
        /// The chart is kept so a test can draw it with ChartGenerator; the fixed URL is what the
        /// HTML check looks for.
        /// </summary>
        protected internal override string createChartHyperLink(ChartInfo ci) { Chart = ci; return "chart.png"; }
        protected internal override ReportContext createChildContext(IRTCategory cat, IReportTemplate rt) { return null; }
    }

    public class RepEngineTests
    {
        /// <summary>
        /// The static constructor runs before any test in the class uses RTIndex, so ".appPath" is
        /// set first.
        /// </summary>
        static RepEngineTests()
        {
            // The web application's root. The test has no report_templates_dir setting, so the
            // templates are looked for in the root itself.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory + "/report_templates/");
        }

        internal static PageReportContext Open(IContext ctx, string rtId, string query, ICfgContext cfgCtx = null)
        {
            IReportTemplate rt = RTIndex.openReportTemplate(ctx.Model, rtId);
            PageReportContext rep = new PageReportContext(ctx, RTIndex.openRTCategory(ctx.Model, "Standard"), rt);
            rep.SummaryShowMode = ReportContext.SummaryMode.Never;
            // The initial time is set before fillIn reads the query.
            rep.ParametersValues.InitialTime = DateTime.UtcNow;
            // As the page does; with no context, scope ids are taken without a database check.
            rep.ParametersValues.fillIn(System.Web.HttpUtility.ParseQueryString(query), cfgCtx);
            return rep;
        }

        internal static string Html(ReportContext rep)
        {
            StringWriter sw = new StringWriter();
            rep.render(new HtmlTextWriter(sw));
            return sw.ToString();
        }

        [Fact]
        public void CannedReportRendersMethodTableAsHtmlAndCsv()
        {
            DataTable t = new DataTable();
            foreach (string c in new[] { "Alarm", "Warning", "Information" })
                t.Columns.Add(c, typeof(int));
            // One row: 3 alarms, 0 warnings, 12 information.
            t.Rows.Add(3, 0, 12);
            PageCtx ctx = new PageCtx { Result = t };
            // A canned report's id is its parent's id, then "$", then its own id; _s=42 gives the
            // scope.
            PageReportContext rep = Open(ctx, "SitesLastErrors$SitesLastErrors", "_s=42");

            string html = Html(rep);
            // The report is expected to ask for "alerts", with the scope id from _s as an int and
            // a period one day long.
            Assert.Equal("alerts", ctx.Pars["type"]);
            Assert.Equal(42, ctx.Pars["id"]);
            DateTimePeriod p = (DateTimePeriod)ctx.Pars["period"];
            Assert.Equal(TimeSpan.FromDays(1), p.End - p.Start);
            Assert.Contains(">Alarms<", html);
            // Line breaks are removed so the pattern can run across the row's cells in order.
            Assert.Matches(">3</td>.*>0</td>.*>12</td>", html.Replace("\n", "").Replace("\r", ""));

            MemoryStream ms = new MemoryStream();
            StreamWriter w = new StreamWriter(ms);
            rep.render_csv(w);
            w.Flush();
            // The CSV is read back as UTF-8 with carriage returns removed; each value is followed
            // by a ";", the last one included.
            string csv = System.Text.Encoding.UTF8.GetString(ms.ToArray()).Replace("\r", "");
            Assert.Contains("Alarms;Warnings;Information;\n3;0;12;\n", csv);
        }

        [Fact]
        public void ChartTemplateGivesChartInfoForTheChosenChart()
        {
            DataTable t = new DataTable();
            foreach (string c in new[] { "up", "down", "unknown" })
                t.Columns.Add(c, typeof(int));
            t.Rows.Add(5, 2, 1);
            PageCtx ctx = new PageCtx { Result = t };
            // The test expects this query to select the graph-only representation, which is
            // asserted below.
            PageReportContext rep = Open(ctx, "Available$Available", "_s=1&_wad=0&_r=1&_sl=0");

            string html = Html(rep);
            Assert.Equal(Representation.onlyGraph, rep.ParametersValues.Representation);
            Assert.Contains("<img src=\"chart.png\"", html);
            // With only the graph shown, the table's "Up" heading is absent.
            Assert.DoesNotContain(">Up<", html);
            // The pie's slices take the template's colors: up, down, unknown.
            System.Drawing.Bitmap bmp = ChartGenerator.drawChart(rep.Chart);
            ArrayList colors = new ArrayList();
            // Every second pixel in both directions is sampled, a quarter of the image, and each
            // of the three slice colors must appear at least once.
            for (int x = 0; x < bmp.Width; x += 2)
                for (int y = 0; y < bmp.Height; y += 2)
                    colors.Add(bmp.GetPixel(x, y).ToArgb());
            foreach (System.Drawing.Color c in new[] { System.Drawing.Color.LimeGreen, System.Drawing.Color.Red, System.Drawing.Color.Gray })
                Assert.Contains(c.ToArgb(), colors.ToArray());
        }

        [Fact]
        public void EveryIndexedTemplateLoadsAndParses()
        {
            string dir = RTIndex.Path;
            XmlDocument basic = new XmlDocument(), canned = new XmlDocument();
            basic.Load(dir + "basic_reports_index.xml");
            canned.Load(dir + "canned_reports_index.xml");
            ArrayList ids = new ArrayList();
            foreach (XmlElement r in basic.SelectNodes("//reports/report"))
                ids.Add(r.GetAttribute("id"));
            foreach (XmlElement c in canned.SelectNodes("//canned-report"))
                ids.Add(((XmlElement)c.ParentNode).GetAttribute("id") + "$" + c.GetAttribute("id"));
            foreach (string id in ids)
            {
                IReportTemplate rt = RTIndex.openReportTemplate(PageCtx.model, id);
                Assert.NotEmpty(rt.Explanation);
                // The collection is built with no context only to check that the template's
                // parameter definitions load.
                new ParametersValuesCollection(null, rt.ParametersDefinition);
                IReportStructure s = (IReportStructure)rt;
                s.getDatasetTemplate(PageCtx.model);
                s.getLayoutTemplate(PageCtx.model);
                s.getChartsLayoutTemplate(PageCtx.model);
            }
            Assert.NotEmpty(RTIndex.createRTCategory("Standard").ReportTemplates);
            // A template can also be opened by a category-qualified path.
            Assert.Equal("Site availability", RTIndex.openReportTemplate(PageCtx.model, "Standard/SitesAPActivity").Title);
        }
    }

    /// <summary>The page's context on a database that the product's installer made on the stand-in.</summary>
    class DbPageCtx : IContext
    {
        readonly DbSchema.Tests.Ctx ctx;
        public DbPageCtx(DbSchema.Tests.Ctx ctx) { this.ctx = ctx; }
        public ModelProduct Model { get { return ctx.Model; } }
        public DbModel DbModel { get { return ctx.DbModel; } }
        public IModelMethods ModelMethods { get { return ctx.ModelMethods; } }
        /// <summary>
        /// Each DbPageCtx opens its own Configuration and Database, which the test class disposes.
        /// </summary>
        public Configuration Cfg { get; } = new Configuration();
        public BackgroundTasks BTasks { get { return null; } }
        public Database Db { get; } = new Database();
        public LogAction Action { get { return null; } }
        public bool isOnlyMonitoredDevices() { return false; }
        public void setOnlyMonitoredDevices(bool val) { }
        public int Quote() { return 1; }
    }

    /// <summary>
    /// xUnit shares one Installed fixture across this class but creates a new instance for each
    /// test. Each test therefore gets its own context, and Dispose releases it.
    /// </summary>
    public class RepEngineDbTests : IClassFixture<DbSchema.Tests.Installed>, IDisposable
    {
        readonly DbPageCtx ctx;
        public RepEngineDbTests(DbSchema.Tests.Installed s) { ctx = new DbPageCtx(s.Ctx); }
        public void Dispose() { ctx.Db.Dispose(); ctx.Cfg.Dispose(); }

        /// <summary>
        /// The values come as name and value pairs. A null owner adds a root instance; otherwise
        /// the new instance goes into the owner's named member.
        /// </summary>
        Instance Add(Instance owner, string member, string cls, params string[] values)
        {
            Attributes attrs = new Attributes(ctx.Model.ModelClasses[cls]);
            for (int i = 0; i < values.Length; i += 2)
                attrs.setValue(values[i], values[i + 1]);
            if (owner == null)
                return ctx.Cfg.addRootInstance(ctx, attrs);
            return ctx.Cfg.addMemberInstance(ctx, owner, owner.Class.AllMembers[member], ctx.Model.ModelClasses[cls], attrs);
        }

        // The agent's Status is a tinyint member: its column takes the member's type. A unit's
        // report lists the sites of the units inside it too.
        [Fact]
        public void AgentsReportShowsTheTinyintStatusOfEachSitesAgent()
        {
            // The chain is Organization, then OU East, then OU Depots inside it, then Site Depot,
            // then its agent with Status 3.
            Instance ou = Add(Add(null, null, "Organization", "Name", "Org"), "OrganizationalUnits", "OrganizationalUnit", "Name", "East");
            Instance inner = Add(ou, "OrganizationalUnits", "OrganizationalUnit", "Name", "Depots");
            Add(Add(inner, "Sites", "Site", "Name", "Depot"), "WifiAgent", "Agent", "Status", "3", "HostName", "agent-host");

            // The report is opened on East, one level above the site, and the context is passed as
            // the config context too. The test expects Depot's agent listed with the stored 3
            // shown as Offline.
            string html = RepEngineTests.Html(RepEngineTests.Open(ctx, "OUAgents", "_s=" + ou.Id, ctx));
            Assert.Matches(">Depot</td>.*>agent-host</td>.*>Offline</td>", html.Replace("\n", "").Replace("\r", ""));
        }
    }
}
