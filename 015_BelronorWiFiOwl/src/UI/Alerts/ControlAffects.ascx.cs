/*
 * Renders a table of the sites, entities and instances that a rule affects, grouped by rule
 * member, followed by a totals row. The Affections setter, which must run before Load, copies the
 * counts and the affection entries into this control. Page_Load writes one four-column row per
 * entry and leaves a cell blank when its value repeats the one shown above it; a change at a
 * higher level makes the lower columns appear again. Site, entity and instance names become links
 * to SiteLayout.CfgExplorer with their Id, and "-" shows as a dash.
 */
namespace Belronor.WiFiOwl.UI.Alerts
{
    using System;
    using System.Collections;

    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;    
    using Belronor.WiFiOwl.CommonTools;
    using Belronor.WiFiOwl.Rules;
    using Belronor.WiFiOwl.Model;
    /// <summary>
    /// Отчет об объектах, затрагиваемых правилом.
    /// </summary>
    public class ControlAffects : System.Web.UI.UserControl
    {
        
	protected System.Web.UI.WebControls.Label Label1;
	protected System.Web.UI.WebControls.Table tbl_report;

        //---------------------------------------------------------------------
        /// <summary>
        /// Структура с результатами обработки условий срабатывания правила.
        /// </summary>
        //---------------------------------------------------------------------
        private struct _strAffections
        {
            /// <summary>
            /// Names are shown as text; each Id field is put into the matching link's query string.
            /// </summary>
            public string Member;
            public string Site;
            public string SiteId;
            public string Entity;
            public string EntityId;
            public string Instance;
            public string InstanceId;
        }
        //---------------------------------------------------------------------

        // структура для хранения результатов построения отчета
        private _strAffections m_strAffections;
        // список для хранения результатов построения отчета
        private ArrayList m_alistAffections = new ArrayList();
        
        // результаты построения отчета
        private int NumberMembers;
        /// <summary>
        /// Unique counts taken from Affections; sites, entities and instances fill the totals row.
        /// </summary>
        private int NumberSites;
        private int NumberEntities;
        private int NumberInstances;

        private ModelProduct Model;

        public ModelProduct wifiModel  {set {Model = value;}}  

        //---------------------------------------------------------------------
        /// <summary>
        /// Page loading.
        /// </summary>
        //---------------------------------------------------------------------
        private void Page_Load(object sender, System.EventArgs e)
        {
            int __methodStartLogId;

            Log.writeStart(out __methodStartLogId, LogLevel.User_4, "Start 'ControlAffects' Page loading...");

            try
            {
                // Hold the last shown value of each column; a cell is left blank when its value
                // equals the held one, so grouping depends on equal values being adjacent in the
                // list.
                string tMem = string.Empty;
                string tSite = string.Empty;
                string tEnt = string.Empty;
                string tInst = string.Empty;

                // For example, (M1,S1,E1,I1), (M1,S1,E1,I2), (M2,S1,E1,I1) gives one full row, a
                // row with only I2, and a full row again because the change of member clears the
                // lower held values.
                for (int i = 0; i < this.m_alistAffections.Count; i++)
                {
                    TableRow tr = new TableRow();
                    // чередование строк
                    if (i != (i / 2) * 2)
                        tr.CssClass = "zebra1";
                    else
                        tr.CssClass = "zebra0";

                    TableCell tc = new TableCell();
                    m_strAffections = (_strAffections)m_alistAffections[i];
                    if (m_strAffections.Member != tMem)
                    {
                        tc.Text = HttpUtility.HtmlEncode(m_strAffections.Member);
                        tMem = m_strAffections.Member;
                        tSite = string.Empty;
                        tEnt = string.Empty;
                        tInst = string.Empty;
                    }
                    else
                        tc.Text = string.Empty;
                    tr.Cells.Add(tc);

                    tc = new TableCell();
                    if (m_strAffections.Site != tSite)
                    {
                        // "-" marks a missing site and shows a dash; the held value is not
                        // updated, so a run of "-" sites shows a dash on every row.
                        if (m_strAffections.Site != "-")
                        {
                            HtmlAnchor ha = new HtmlAnchor();
                            ha.Target = "_parent";
                            tc.Text = string.Empty;
                            // Target "_parent" opens the configuration explorer in the parent
                            // frame.
                            ha.HRef = SiteLayout.CfgExplorer + "?id=" + m_strAffections.SiteId;
                            ha.InnerText = m_strAffections.Site;
                            tSite = m_strAffections.Site;
                            tEnt = string.Empty;
                            tInst = string.Empty;
                            tc.Controls.Add(ha);
                        }
                        else
                            tc.Text = "&mdash;";
                    }
                    tr.Cells.Add(tc);

                    tc = new TableCell();
                    // A changed entity clears the held instance, so instances are shown again
                    // under each new entity.
                    if (m_strAffections.Entity != tEnt)
                    {
                        if (m_strAffections.Entity != "-")
                        {
                            HtmlAnchor ha = new HtmlAnchor();
                            ha.Target = "_parent";
                            ha.HRef = SiteLayout.CfgExplorer + "?id=" + m_strAffections.EntityId;
                            ha.InnerText = m_strAffections.Entity;
                            tEnt = m_strAffections.Entity;
                            tInst = string.Empty;
                            tc.Controls.Add(ha);
                        }
                        else
                            tc.Text = "&mdash;";
                    }
                    tr.Cells.Add(tc);

                    tc = new TableCell();
                    if (m_strAffections.Instance != tInst)
                    {
                        if (m_strAffections.Instance != "-")
                        {
                            HtmlAnchor ha = new HtmlAnchor();
                            ha.Target = "_parent";
                            ha.HRef = SiteLayout.CfgExplorer + "?id=" + m_strAffections.InstanceId;
                            ha.InnerText = m_strAffections.Instance;
                            tc.Controls.Add(ha);
                        }
                        else
                            tc.Text = "&mdash;";
                        // Unlike the site and entity columns, the held instance is updated for "-"
                        // as well, so a run of "-" instances shows the dash only once.
                        tInst = m_strAffections.Instance;
                    }
                    tr.Cells.Add(tc);
                    tbl_report.Rows.Add(tr);
                }

                // The label goes in the member column, followed by the three unique counts under
                // the site, entity and instance columns.
                TableRow trt = new TableRow();
                trt.Style.Add("HEIGHT", "2em");
                trt.Style.Add("FONT-WEIGHT", "bold");
                trt.CssClass = "totals";
                TableCell tc1 = new TableCell();
                TableCell tc2 = new TableCell();
                TableCell tc3 = new TableCell();
                TableCell tc4 = new TableCell();
                tc1.Text = "Total (unique)";
                tc2.Text = this.NumberSites.ToString();
                tc3.Text = this.NumberEntities.ToString();
                tc4.Text = this.NumberInstances.ToString();
                trt.Cells.Add(tc1);
                trt.Cells.Add(tc2);
                trt.Cells.Add(tc3);
                trt.Cells.Add(tc4);
                tbl_report.Rows.Add(trt);
            }
            catch (Exception e1)
            {
                // Errors are shown through the RuleProperties page's txtException and pnlException
                // controls, and the table stays partially built.
                Log.writeFailed(LogLevel.Error_1, "Page failed with the exception : " + e1.ToString());

                RuleProperties myPage = (RuleProperties)this.Page;
                System.Web.UI.WebControls.TextBox txt = (System.Web.UI.WebControls.TextBox)myPage.FindControl("txtException");
                txt.CssClass = "errorsmsg";
                txt.Text = e1.Message;
                Panel pnl = (Panel)myPage.FindControl("pnlException");
                pnl.Visible = true;
                return;
            }

            Log.writeOk(__methodStartLogId, LogLevel.User_4, "End 'ControlAffects' Page loading.");
        }

        /// <summary>
        /// Register values that connected with Class <see cref="Belronor.WiFiOwl.Rules.Affections"/>
        /// </summary>
        public Belronor.WiFiOwl.Rules.Affections Affections
        {
            set
            {
                // Convert.ToInt32 converts the counts carried by value; the list is then cleared
                // so each assignment replaces the earlier report.
                this.NumberMembers = Convert.ToInt32(value.members);
                this.NumberSites = Convert.ToInt32(value.sites);
                this.NumberEntities = Convert.ToInt32(value.entities);
                this.NumberInstances = Convert.ToInt32(value.instances);
                this.m_alistAffections.Clear();
                ArrayList list = value.affectionsList;
                for (int i = 0; i < list.Count; i++)
                {
                    Belronor.WiFiOwl.Rules.Affection af = (Belronor.WiFiOwl.Rules.Affection)list[i];
                    this.m_strAffections.Entity = af.entity;
                    this.m_strAffections.EntityId = af.entityId;
                    this.m_strAffections.Instance = af.instance;
                    this.m_strAffections.InstanceId = af.instanceId;
                    this.m_strAffections.Member = af.member;
                    this.m_strAffections.Site = af.site;
                    this.m_strAffections.SiteId = af.siteId;
                    // Adding the struct boxes a copy, so reusing the one field for each entry
                    // keeps the entries distinct.
                    this.m_alistAffections.Add(this.m_strAffections);
                }
            }
        }

        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // The Load handler is attached before the base OnInit runs.
            base.OnInit(e);
        }
		
        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
}
