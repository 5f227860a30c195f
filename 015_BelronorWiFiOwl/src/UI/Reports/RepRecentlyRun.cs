/*
 * Shows recently run report templates as a category tree and, once a template is picked, its
 * parameter form with a Run button that redirects to the report generator. Page_Load reads `_rt`
 * and `_cat` from the request, loads the categories through RTIndex and builds the tree on the
 * first request only. It then resolves the current template and category and switches between the
 * link-list panel and the parameters panel. A `setEntries` request value from a write-access user
 * skips all of this: it stores the list size in the recently-run index XML, trims the list and
 * redirects. PreRender then sets the Run button's state, and load errors are shown in the
 * exception panel.
 */
namespace Belronor.WiFiOwl.UI.Reports
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Xml;

	using Belronor.WiFiOwl.CommonTools;
	using Belronor.WiFiOwl.Model;
	using Belronor.WiFiOwl.RepEngine;
	using Belronor.WiFiOwl.RepEngine.Templates;
	using Belronor.WiFiOwl.RepEngine.Templates.Impl2;
	using Belronor.WiFiOwl.RepEngine.Templates.Parameters;
	using Belronor.WiFiOwl.Rules;
	using Belronor.WiFiOwl.Utils;

	using Microsoft.Web.UI.WebControls;
	using TreeNode = Microsoft.Web.UI.WebControls.TreeNode;
	using TreeNodeCollection = Microsoft.Web.UI.WebControls.TreeNodeCollection;


	public class RepRecentlyRun : RegularPage
	{
		protected System.Web.UI.WebControls.TextBox txtException;
		protected Microsoft.Web.UI.WebControls.TreeView tvwRept;
		protected System.Web.UI.WebControls.Panel pnlReportsList;
		protected System.Web.UI.WebControls.Panel pnlParameters;
		protected System.Web.UI.HtmlControls.HtmlTable tblAll;
		protected System.Web.UI.WebControls.Panel pnlException;
		protected System.Web.UI.WebControls.Label LabelReportTitle;
		protected System.Web.UI.WebControls.Label LabelReportExpl;
		protected System.Web.UI.HtmlControls.HtmlAnchor LinkButtonReports;
		protected System.Web.UI.HtmlControls.HtmlAnchor LinkButtonReportsResults;
		protected System.Web.UI.HtmlControls.HtmlAnchor LinkButtonResentlyRun;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hBackUrl;
		protected System.Web.UI.HtmlControls.HtmlInputText textSaveEntries;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnRun;

		/// <summary>
		/// Root categories from RTIndex, loaded on every request; the first one is the default
		/// current category.
		/// </summary>
		private RTCategoriesCollection _RTCatColl;		
			
		/// <summary>
		/// Filled by openRecentlyRunTemplate through its ref argument, and later sent to the
		/// generator as `_cat`.
		/// </summary>
		private string templateRRCategory				= null;
		private string templateReport;
		/// <summary>
		/// Null means no template was requested or opened, which puts the page in list mode.
		/// </summary>
		private IReportTemplate m_rt;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hEntriesValue;
		private IRTCategory m_tcat;

		/// <summary>
		/// Selects the template's node under the current category's node, or the category node
		/// itself if the template isn't found there. If the category node isn't found, nothing is
		/// selected, even when a template is set.
		/// </summary>
		private void _setSelectedRept()
		{
			TreeNode node = null;

			if(m_tcat != null)
				node = Belronor.WiFiOwl.Utils.TreeView.getNodeByData(tvwRept, m_tcat.Path);

			if((m_rt != null) && (node != null))
			{
				TreeNode child = Belronor.WiFiOwl.Utils.TreeView.getNodeByData(node, m_rt.Id);
                
				if(child != null)
					Belronor.WiFiOwl.Utils.TreeView.setSelectedNode(tvwRept, child);
				else
					Belronor.WiFiOwl.Utils.TreeView.setSelectedNode(tvwRept, node);
			}
			else
                if(node != null)
				Belronor.WiFiOwl.Utils.TreeView.setSelectedNode(tvwRept, node);
		}

		/// <summary>
		/// Depth-first search that checks tcat itself before its subcategories and returns the
		/// first match by Path, or null.
		/// </summary>
		private IRTCategory _findCategory(IRTCategory tcat, string path)
		{
			if(path == tcat.Path)
				return tcat;
			foreach(IRTCategory child in tcat.Categories)
			{
				IRTCategory found = _findCategory(child, path);
				if(found != null)
					return found;
			}
			return null;
		}

		private void _fillReptTreeView()
		{
			foreach(IRTCategory tcat in _RTCatColl)
				_fillReptTreeView(tvwRept.Nodes, tcat);
		}

		/// <summary>
		/// Each category node links back to this page with `_cat` set, carrying over any `ref` and
		/// `mode` query values. Subcategories are added before the category's templates.
		/// </summary>
		private void _fillReptTreeView(TreeNodeCollection parent, IRTCategory tcat)
		{
			Hashtable htCat  = new Hashtable();

			htCat["_cat"]  = tcat.Path;

			if(Request.QueryString["ref"] != null)
				htCat["ref"] = Request.QueryString["ref"];

			if(Request.QueryString["mode"] != null)
				htCat["mode"] = Request.QueryString["mode"];

			TreeNode node = new TreeNode();
			node.Text = HttpUtility.HtmlEncode(tcat.Title);
			node.NodeData = tcat.Path;
			node.NavigateUrl = Belronor.WiFiOwl.Utils.Url.build(SiteLayout.RepRecentlyRun, htCat);
			node.ImageUrl = "images\\reportcategory.gif";
			parent.Add(node);

			foreach(IRTCategory child in tcat.Categories)
				_fillReptTreeView(node.Nodes, child);

			foreach(IReportTemplate rept in tcat.RecentlyRunTemplates)
				_fillReptTreeView(node.Nodes, rept, htCat);
		}


		/// <summary>
		/// The same table is shared by sibling templates and `_rt` is overwritten each time. Each
		/// node still gets its own id because its URL is built before the next overwrite.
		/// </summary>
		private void _fillReptTreeView(TreeNodeCollection parent, IReportTemplate rept, Hashtable ht)
		{
			TreeNode node = new TreeNode();
			node.Text     = HttpUtility.HtmlEncode(rept.Title);
			ht["_rt"]		= rept.Id;
			node.NavigateUrl  = Belronor.WiFiOwl.Utils.Url.build(SiteLayout.RepRecentlyRun, ht); 

			node.NodeData = rept.Id;
			node.ImageUrl = "images\\report.gif";
			parent.Add(node);
		}
		/// <summary>
		/// Adds the "Reports:" label and list to the panel only when the current category has at
		/// least one recently run template.
		/// </summary>
		private void _fillReportTemplates()
		{
			Belronor.WiFiOwl.RepEngine.Templates.RTCollection rtColl =  m_tcat.RecentlyRunTemplates;
			if (rtColl.Count > 0)
			{
				HtmlGenericControl ul = new HtmlGenericControl("ul");
				Label label = new Label();
				label.Text = "Reports:";
				label.CssClass = "title2";
				pnlReportsList.Controls.Add(label);
				pnlReportsList.Controls.Add(ul);
				foreach(IReportTemplate rt in m_tcat.RecentlyRunTemplates)
				{
					HtmlGenericControl li = new HtmlGenericControl("li");
					Url url;
					url= new Url(SiteLayout.RepRecentlyRun);
					url["_cat"] = m_tcat.Path;
					url["_rt"] = rt.Id;

					if(Request.QueryString["ref"] != null)
						url["ref"] = Request.QueryString["ref"];

					if(Request.QueryString["mode"] != null)
						url["mode"] = Request.QueryString["mode"];

					HyperLink link = new HyperLink();
					link.NavigateUrl = url.build();
					link.Text = HttpUtility.HtmlEncode(rt.Title);

					li.Controls.Add(link);
					ul.Controls.Add(li);
				}
			}
		}
		/// <summary>
		/// Reads the `entries` attribute of the index document. A missing document element or an
		/// unparseable value raises an exception that is logged and leaves the default 10. A
		/// negative value, e.g. "-3", also falls back to 10.
		/// </summary>
		private int getEntries()
		{
			XmlDocument doc = RTIndex._RecentlyRunReportsIndexDoc;
			int nMaxEntries = 10;
			try
			{
				string val = doc.DocumentElement.GetAttribute("entries");
				nMaxEntries = Convert.ToInt32(val);
				if (nMaxEntries < 0)
					nMaxEntries = 10;
			}
			catch(System.Exception ex)
			{
				Log.writeFailed(LogLevel.Debug, "Page has raised the exception : " + ex.ToString());
			}
			
			return nMaxEntries;
		}
		private void setEntries(uint quantity)
		{
			uint nQuantity = quantity;
			XmlDocument doc = RTIndex._RecentlyRunReportsIndexDoc;
			// The document is saved to disk before the list is trimmed, so the new limit persists
			// even if trimming fails.
			doc.DocumentElement.SetAttribute("entries", nQuantity.ToString());
			doc.Save(RTIndex._RecentlyRunReportsIndexFilePath);
			RTIndex.restrictRecentlyRunList();
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			int p;
			Log.writeStart(out p, LogLevel.Trace, "Start Page loading...");
            
			try
			{
				// Handled before anything else and ends the load. Convert.ToUInt32 throws on
				// negative or non-numeric input, which the outer catch reports through
				// onException. Users without write access fall through to the normal page.
				string sEntries = Request.Params["setEntries"];
				if (sEntries != null && AccessLevel == AccessLevelWrite)
				{
					uint entries = Convert.ToUInt32(sEntries);
					saveEntriesButtonClick(entries);
					return;
				}

				pnlException.Visible = false;

				LinkButtonReports.HRef = SiteLayout.Reports;
				LinkButtonReportsResults.HRef = SiteLayout.RepSavedResults;
				LinkButtonResentlyRun.HRef = SiteLayout.RepRecentlyRun;
				RepParametersCtrl ctrlParameters = (RepParametersCtrl)this.FindControl("ctrlParameters");		
				ctrlParameters.Model  = this;
				ctrlParameters.Cfg    = Cfg;
				ctrlParameters.Ctx    = this;

				templateReport = Request.Params["_rt"];

				_RTCatColl = RTIndex.getRecentlyRunCategories(Model);

				hBackUrl.Value = string.Empty;

				// The tree and the entries box are filled only on the first request. Read-only
				// users get both the entries box and the save button disabled.
				if (!IsPostBack)
				{
					_fillReptTreeView();
					textSaveEntries.Value = getEntries().ToString();
					if (AccessLevel != AccessLevelWrite)
					{
						textSaveEntries.Disabled = true;
						HtmlButton button = (HtmlButton)this.FindControl("btnSetEntries");
						button.Disabled = true;
					}

				}

				if(templateReport != null) 
					m_rt = RTIndex.openRecentlyRunTemplate(Model, templateReport, ref templateRRCategory);		

				// Defaults to the first root category when `_cat` is absent or matches nothing.
				m_tcat = _RTCatColl[0];
				string sCat = Request.Params["_cat"];
				if(sCat != null)
				{
					// Every root category is searched, and the first match wins.
					foreach(IRTCategory tcat in _RTCatColl)
					{
						IRTCategory found = _findCategory(tcat, sCat);
						if(found != null)
						{
							m_tcat = found;
							break;
						}
					}
				}

				// List mode shows links for the current category. Template mode shows the
				// parameter form, with values read through this page.
				if(m_rt == null) 
				{
					_fillReportTemplates();
					pnlReportsList.Visible = true;
					pnlParameters.Visible   = false;
					btnRun.Visible = false;
				}
				else
				{
					pnlReportsList.Visible = false;
					pnlParameters.Visible   = true;
					ctrlParameters.Parameters = m_rt.ParametersDefinition;
					LabelReportTitle.Text = HttpUtility.HtmlEncode(m_rt.Title);
                    LabelReportExpl.Text = ToolTips.processText(m_rt.Explanation);
					ParametersValuesCollection pvc = new ParametersValuesCollection(this, m_rt.ParametersDefinition);
					ctrlParameters.ParametersValues = pvc;
					btnRun.Visible = true;
				}
				// Runs last because it needs both m_rt and m_tcat resolved.
				_setSelectedRept();
			}
			catch(Exception ex)
			{
				onException(ex);
			}
			Log.writeOk(p, LogLevel.Trace, "End Page loading.");
		}



		private void RepIndex_PreRender(object sender, System.EventArgs e)
		{
			int p;
			Log.writeStart(out p, LogLevel.Trace, "Start Page prerender...");
			try
			{
				RepParametersCtrl ctrlParameters = (RepParametersCtrl)this.FindControl("ctrlParameters");
                // The Run button is enabled only if the parameters control allows "Run".
                btnRun.Disabled = !ctrlParameters.ButtonOnOff("Run");

				// Rename and delete don't apply to recently run reports. Any exception here is
				// only logged, not shown.
				Button btnRename = (Button)this.FindControl("btnRename");
				Button btnDelete = (Button)this.FindControl("btnDelete");
				btnRename.Visible = false;
				btnDelete.Visible = false;
			}
			catch(Exception ex)
			{
				Log.writeFailed(LogLevel.Debug, "Page has raised the exception : " + ex.ToString());
			}
			Log.writeOk(p, LogLevel.Trace, "End Page prerender");
		}

		private void saveEntriesButtonClick(uint quantity)
		{
			Log.write(LogLevel.Trace, "Button 'btnSaveEntries' was pressed.");
			try
			{
				setEntries(quantity);
				// refresh page as GET, not as POST
				string sPageUrl = Request.Url.ToString();
				// Cuts the URL just before `setEntries`, dropping the preceding `?` or `&` and
				// everything after it. For example, "page.aspx?_cat=A&setEntries=5" becomes
				// "page.aspx?_cat=A".
				int nSetEntriesIndex = sPageUrl.IndexOf("setEntries");
				if (nSetEntriesIndex != -1)
				{
					sPageUrl = sPageUrl.Substring(0, nSetEntriesIndex-1);
				}
				Response.Redirect(sPageUrl);
			}
			catch(Exception ex)
			{
				onException(ex);
			}
		}

		/// <summary>
		/// Depends on m_rt having been opened by Page_Load from `_rt` during this same postback,
		/// since Load runs before the click event. The generator gets the canned id rather than the
		/// recently-run template id.
		/// </summary>
		private void btnRun_ServerClick(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Trace, "Button 'btnRun' was pressed.");
	
			RepParametersCtrl ctrlParameters = (RepParametersCtrl)this.FindControl("ctrlParameters");
			ParametersValuesCollection pvc = ctrlParameters.GetParameters();
			Url url = null;
				url = new Url(SiteLayout.RepGenerator);

			pvc.addToUrl(url);

			url["_rt"] = ((CannedReport)m_rt).CannedId;
			url["_cat"] = templateRRCategory;
				
			Response.Redirect(url.build());
		}

		/// <summary>
		/// Logs the full exception, but the page shows only its message.
		/// </summary>
		private void onException (Exception ex)
		{
			Log.writeFailed(LogLevel.Debug, "Page failed with the exception : " + ex.ToString());
			txtException.CssClass = "errorsmsg";
			txtException.Text = ex.Message ;
			pnlException.Visible = true;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// The handlers are wired in InitializeComponent before the base init runs, so Load and
			// PreRender reach this page's methods.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnRun.ServerClick += new System.EventHandler(this.btnRun_ServerClick);
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.RepIndex_PreRender);

		}
		#endregion
	}
}
