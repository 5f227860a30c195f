/*
 * Builds a breadcrumb row of links from a slash-separated report category path. Setting Path turns
 * every prefix of the path into a link entry and looks up each category's title through Model, so
 * Model must be assigned first. OnInit wires Page_Load to the Load event. When Load fires,
 * Page_Load turns the stored entries into cells of trLink, so Path must be set before then for
 * anything to render.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.RepEngine.Templates;

namespace Belronor.WiFiOwl.UI.CommonCtrls
{
    public partial class ReportPath : UserControl
    {
        protected HtmlTableRow trLink;

        public ModelProduct Model;

        /// <summary>
        /// One breadcrumb entry: the link target, its tooltip text and its visible caption.
        /// </summary>
        private struct _strLink
        {
            public string Url;
            public string Title;
            public string Caption;
        }

        /// <summary>
        /// Holds _strLink values in path order, from the top-level category down; the Path setter
        /// fills it and Page_Load reads it.
        /// </summary>
        private ArrayList _CategoryCollection = new ArrayList();

        private void Page_Load(object sender, EventArgs e)
        {
            int iBlockIndex;
            Log.writeStart(out iBlockIndex, LogLevel.Actions, @"Start 'ReportPath' Page loading...");

            int iCategoryCount = _CategoryCollection.Count;
            for (int i = 0; i < iCategoryCount; i++) {
                HtmlTableCell td = new HtmlTableCell();
                trLink.Cells.Add(td);
                td.Controls.Add(CreateLink((_strLink)_CategoryCollection[i]));
                // The separator goes only between links, so three entries render as link, arrow,
                // link, arrow, link.
                if (i != (iCategoryCount - 1)) trLink.Cells.Add(CreateTD());
            }

            Log.writeOk(iBlockIndex, LogLevel.Actions, @"End 'ReportPath' Page loading.");
        }

        private HtmlAnchor CreateLink(_strLink strCurrentLink)
        {
            HtmlAnchor a = new HtmlAnchor();

            a.Title = strCurrentLink.Title;
            a.InnerText = strCurrentLink.Caption;
            a.HRef = strCurrentLink.Url;

            return a;
        }

        private HtmlTableCell CreateTD()
        {
            HtmlImage img = new HtmlImage();
            img.Src = @"images//nextup.gif";

            HtmlTableCell td = new HtmlTableCell();
            td.Controls.Add(img);

            return td;
        }

        public String Path
        {
            set
            {
                // Clearing first makes a second assignment replace the breadcrumb instead of
                // appending to it.
                _CategoryCollection.Clear();
                string[] strCategoryList = value.Split('/');

                for (int i=0; i < strCategoryList.Length; i++)
                {
                    _strLink cLink = new _strLink();
                    string strCurrentDir = string.Empty;
                    // Rebuilds the prefix up to segment i; for "Net/Ap/Day" the loop yields "Net",
                    // then "Net/Ap", then "Net/Ap/Day".
                    for (int ii = 0; ii < i; ii++)
                    {
                        strCurrentDir += strCategoryList[ii];
                        strCurrentDir += @"/";
                    }
                    strCurrentDir += strCategoryList[i];
                    // Encoding keeps the slashes in the prefix intact inside the _cat query value.
                    cLink.Url = SiteLayout.Reports + @"?_cat=" + HttpUtility.UrlEncode(strCurrentDir);
                    IRTCategory category = RTIndex.openRTCategory(Model, strCurrentDir);
                    string strReportTitle = category.Title;
                    cLink.Caption = strReportTitle;
                    cLink.Title = @"Go to the '" + strReportTitle + @"' category.";
                    _CategoryCollection.Add(cLink);
                }
            }
        }
    
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(Page_Load);
        }
    }
}
