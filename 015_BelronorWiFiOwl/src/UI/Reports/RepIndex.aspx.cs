/*
 * Lists report categories and templates as a tree and as link tables, shows the parameter form for
 * a chosen template, and adds, renames and deletes user-defined reports kept in an XML index file.
 * Page_Load first handles the add, rename and delete actions from the query string, each of which
 * ends in a redirect. It then resolves the category (m_tcat) and the template (m_rt) from _cat and
 * _rt. With no template it fills the link list; with one it wires the parameter control and
 * creates the buttons. The buttons are recreated on every load so that btn_Click can be raised on
 * postback, and RepIndex_PreRender then enables or disables them by report type and access level.
 * TreeViewBuilder is driven by RTIndex.traverse and keeps a cursor into the tree's node
 * collections.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.Web.UI.WebControls;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.RepEngine;
using Belronor.WiFiOwl.RepEngine.Templates;
using Belronor.WiFiOwl.RepEngine.Templates.Impl2;
using Belronor.WiFiOwl.RepEngine.Templates.Parameters;
using TreeView = Microsoft.Web.UI.WebControls.TreeView;
using TreeNode = Microsoft.Web.UI.WebControls.TreeNode;
using TreeNodeCollection = Microsoft.Web.UI.WebControls.TreeNodeCollection;

namespace Belronor.WiFiOwl.UI.Reports
{
	/// <summary>
	/// The fields templateCategory, templateReport, m_tcat and m_rt are set during Page_Load and
	/// read later in the same request by btn_Click, _setSelectedRept and RepIndex_PreRender.
	/// </summary>
	public class RepIndex : RegularPage
	{
		/// <summary>
		/// When the mode parameter equals this value, the page shows a single Choose button that
		/// returns to the ref address instead of Run, Save As, Rename and Delete.
		/// </summary>
		public const string P_mode_choose	= "choose";
		public const string P_mode			= "mode";

		/// <summary>
		/// A submode of "modify" makes Page_Load prefill the parameter values from the query
		/// string.
		/// </summary>
		public const string P_submode		= "submode";
		public const string P_submode_modify= "modify";


		public RepIndex()
		{
		}

		protected System.Web.UI.WebControls.TextBox txtException;
		protected Microsoft.Web.UI.WebControls.TreeView tvwRept;
		protected System.Web.UI.WebControls.Panel pnlParameters;
		protected System.Web.UI.WebControls.Panel pnlButtons;
		protected System.Web.UI.HtmlControls.HtmlTable tblAll;
		protected System.Web.UI.WebControls.Panel pnlException;
		protected System.Web.UI.WebControls.Label LabelReportTitle;
		protected System.Web.UI.WebControls.Label LabelReportExpl;
		protected System.Web.UI.HtmlControls.HtmlAnchor LinkButtonReports;
		protected System.Web.UI.HtmlControls.HtmlAnchor LinkButtonReportsResults;
		protected System.Web.UI.HtmlControls.HtmlAnchor LinkButtonResentlyRun;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hBackUrl;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hNewName;
		protected System.Web.UI.WebControls.Panel pnlReportsList;

		/// <summary>
		/// Loaded on every request; its first entry is the default category when no _cat is given.
		/// </summary>
		private RTCategoriesCollection _RTCatColl;

		private void Page_Load(object sender, System.EventArgs e)
		{
			int logId;
			// logId pairs this start entry with the writeOk at the end; the failure branch returns
			// before that closing entry.
			Log.writeStart (out logId, LogLevel.LDebug, "Start Page loading...");

			try 
			{

				// Makes the browser call the page script OnSelectedNode when the tree selection
				// changes.
				tvwRept.Attributes.Add ("onselectedindexchange", "OnSelectedNode()");

				LinkButtonReports.HRef = SiteLayout.Reports;
				LinkButtonReportsResults.HRef = SiteLayout.RepSavedResults;
				LinkButtonResentlyRun.HRef = SiteLayout.RepRecentlyRun;


				// Users with read-only access skip all three actions; act=add builds the parameter
				// values straight from the query string and saves them as a new user-defined
				// report.
				if (AccessLevel != AccessLevelRead && Request.QueryString ["act"] != null && 
					Request.QueryString ["act"].CompareTo ("add")==0)
				{	
					//adding the userdefined report as requested in query string

					addUserDefinedReport ( 
						new ParametersValuesCollection(this, Request.QueryString));
				}

				if (AccessLevel != AccessLevelRead && Request.QueryString["_mode"] != null &&
					Request.QueryString["_mode"].CompareTo("changeUserRepName") == 0)
				{
					// Each of these handlers finishes with Response.Redirect, so the rest of the
					// load is not meant to run after them.
					renameUserDefinedReport();
				}

				if (AccessLevel != AccessLevelRead && Request.QueryString["_mode"] != null &&
					Request.QueryString["_mode"].CompareTo("delete") == 0)
				{

					deleteUserDefinedReport();

				}

				// The control must exist in the markup as ctrlParameters; it receives the page as
				// its model and context before Parameters is assigned below.
				RepParametersCtrl c = (RepParametersCtrl) this.FindControl("ctrlParameters");
				c.Model = this;
				c.Cfg	= Cfg;
				c.Ctx		= this;

				// Request.Params merges the query string, posted form, cookies and server
				// variables, so these values are also found on postback.
				templateCategory = Request.Params ["_cat"];
				templateReport	 = Request.Params ["_rt"];

				_RTCatColl =RTIndex.getRootCategories2 (Model);
				
				hBackUrl.Value 	= string.Empty;

				// The tree is built only on the first request, not on postback.
				if (!IsPostBack) {
					_fillReptTreeView();
				}								

				if (templateCategory != null)
				{
					// The category is first created from the path; if that throws, the error is
					// logged and the category is opened through the model instead.
					try {
						m_tcat = RTIndex.createRTCategory (templateCategory);
					}
					catch (System.Exception ex_) {
						Log.writeFailed (LogLevel.LError, "Page has raised the exception : " + ex_.ToString ());
						m_tcat = RTIndex.openRTCategory (Model, templateCategory);
					}

					if (templateReport != null)
					{
						m_rt = RTIndex.openReportTemplate (Model, templateReport);
					}
				}
				else
				{
					// Without a _cat value the first root category is shown.
					m_tcat = _RTCatColl [0];
				}

			
				// With no template the page lists the category's subcategories and templates and
				// hides the parameter and button panels.
				if (m_rt == null)
				{
					_fillReportTemplates();

					pnlReportsList.Visible = true;
					pnlParameters.Visible = false;
					pnlButtons.Visible= false;
				}
				else
				{
					pnlReportsList.Visible = false;
					pnlParameters.Visible = true;

					c.Parameters = m_rt.ParametersDefinition;
					// Plain templates start with no values; recently run reports, user-defined
					// reports and the modify submode get a collection built from the template's
					// parameter definition.
					c.ParametersValues = null;

					// changing the reports/modifying of the userdefined reports...
					if (m_rt.Type == RTIndex.RTType.RecentlyRunReport ||
						m_rt.Type == RTIndex.RTType.UserDefinedReport ||
							Request.Params [P_submode] == P_submode_modify)
					{						
						ParametersValuesCollection pvc = new ParametersValuesCollection (this, m_rt.ParametersDefinition);

						c.ParametersValues = pvc;

						if (Request.Params [P_submode] == P_submode_modify)
						{
							// In modify submode the query string values overwrite those in the new
							// collection.
							pvc.fillIn (Request.QueryString, this);
						}
					}

					// The title is HTML-encoded, while the explanation goes through
					// ToolTips.processText and is not encoded here.
					LabelReportTitle.Text	= HttpUtility.HtmlEncode (m_rt.Title);
					LabelReportExpl.Text	= ToolTips.processText (m_rt.Explanation);


					pnlButtons.Visible = true;

					string mode = Request.Params [P_mode];

					if (mode == P_mode_choose) {
							
						// The return address from ref is kept in a hidden field; btn_Click checks
						// it with _isLocalUrl before redirecting to it.
						CreateServerButton ("btnChoose", "Choose");
						hBackUrl.Value = Request.Params["ref"];
					}
					else {

						// dynamically create buttons

						CreateServerButton ("btnRun", "Run");

						Button btnSaveAs = CreateServerButton ("btnSaveAs", "Save As...");

						// Backslashes are escaped before apostrophes so the title fits in a
						// single-quoted script string; for O'Brien\x this gives O\'Brien\\x. In
						// the other order, the backslash added before the apostrophe would be
						// doubled as well.
						string repTitle = m_rt.Title.Replace ("\\", "\\\\").Replace ("'", "\\'");

						btnSaveAs.Attributes.Add ( "onclick", string.Format ("return saveAsReport('{0}');", repTitle));

						// Rename and Delete are plain HTML buttons with no server click; they act
						// only through the onclick script, which is set only for user-defined
						// reports.
						HtmlInputButton btnRename = CreateButton ("btnRename", "Rename...");

						if (m_rt!=null && 
							RTIndex.RTType.UserDefinedReport == m_rt.Type)
						{
							btnRename.Attributes.Add ("onclick", string.Format("javascript:renameUserDefinedReport('{0}')", repTitle));
						}


						HtmlInputButton btnDelete = CreateButton ("btnDelete", "Delete");

						if (m_rt!=null && 
							RTIndex.RTType.UserDefinedReport == m_rt.Type)
						{
							// The first list from getUserDefinedReportWithDescendants is joined
							// with "; " and passed with its count to the client delete prompt; for
							// ids a and b' the call gets 'a; b\'' and 2.
							ArrayList userDefinedReportRepIds = null;
							ArrayList userDefinedReportIds = null;

							string repIdsString = string.Empty;

							((CannedReport)m_rt).getUserDefinedReportWithDescendants (out userDefinedReportRepIds, out userDefinedReportIds);

							foreach (string repId in userDefinedReportRepIds)
							{
								if (string.Empty != repIdsString) 
									repIdsString += "; ";

								repIdsString += repId.Replace ("\\", "\\\\").Replace ("'", "\\'");
							}


							btnDelete.Attributes.Add ("onclick", string.Format("javascript:deleteUserDefinedReport('{0}', {1})", 
								repIdsString, userDefinedReportRepIds.Count));
						}

					}
				}

				// Runs after m_tcat and m_rt are resolved so that the tree highlights the current
				// category or template.
				_setSelectedRept();

			}
			catch (System.Exception ex)
			{
				// Any failure hides the whole layout table and shows only the exception message.
				Log.writeFailed (LogLevel.LError, "Page failed with the exception : " + ex.ToString ());

				tblAll.Visible = false;

				txtException.CssClass = "errorsmsg";
				txtException.Text = ex.Message;
				pnlException.Visible = true;
				return;
			}

			Log.writeOk (logId, LogLevel.LDebug, "End Page loading.");
		}

		/// <summary>
		/// Wires Click to btn_Click, which tells the buttons apart by ID. Page_Load creates these
		/// buttons before postback events are raised, so the click of a recreated button can still
		/// fire.
		/// </summary>
		private Button CreateServerButton  (string sId, string aText)
		{
			Button bToAdd = new Button();
			pnlButtons.Controls.Add (bToAdd);
			bToAdd.ID  = sId;
			bToAdd.Text = aText;
			bToAdd.CssClass = "button";
			bToAdd.Click += new System.EventHandler(this.btn_Click);
			bToAdd.Style.Add ("margin", "8");


			return bToAdd;
		}

		/// <summary>
		/// Creates a client-only button; it has no server event, so its behavior comes entirely
		/// from the onclick attributes set by the caller.
		/// </summary>
		private HtmlInputButton CreateButton (string sId, string aText)
		{
			HtmlInputButton bToAdd = new HtmlInputButton ();
			pnlButtons.Controls.Add (bToAdd);
			bToAdd.ID  = sId;
			bToAdd.Value = aText;
			bToAdd.Attributes.Add ("class", "button");
			bToAdd.Style.Add ("margin", "8");

			return bToAdd;
		}

		private string templateCategory;
		private string templateReport;

		/// <summary>
		/// Category and template resolved in Page_Load; m_rt stays null when the request names no
		/// template.
		/// </summary>
		private IRTCategory    m_tcat; 
		private IReportTemplate m_rt;

		/// <summary>
		/// Finds the tree node whose NodeData equals the category path and expands it. It then
		/// selects the child whose NodeData equals the template id, falling back to the category
		/// node. If the category node is not found, nothing is selected.
		/// </summary>
		private void _setSelectedRept ()
		{
			TreeNode node = null;

			node = Belronor.WiFiOwl.Utils.TreeView.getNodeByData (tvwRept, m_tcat.Path);
			if (node != null)
				node.Expanded = true;

			if (m_rt != null && node != null)
			{
				TreeNode childNode = Belronor.WiFiOwl.Utils.TreeView.getNodeByData (node, m_rt.Id);

				if (childNode != null)
				{
					Belronor.WiFiOwl.Utils.TreeView.setSelectedNode (tvwRept, childNode);
				}
				else
				{
					Belronor.WiFiOwl.Utils.TreeView.setSelectedNode (tvwRept, node);
				}
			}
			else if (node != null)
			{
				Belronor.WiFiOwl.Utils.TreeView.setSelectedNode (tvwRept, node);
			}
		}

		/// <summary>
		/// The builder gets the mode and ref query values so every tree link keeps them;
		/// RTIndex.traverse calls back into it for each category and report.
		/// </summary>
		private void _fillReptTreeView () 
		{
			StringBuilder sb = new StringBuilder ();

			TreeViewBuilder idxBuilder = new TreeViewBuilder (Request.QueryString [P_mode], Request.QueryString ["ref"], tvwRept);
		
			RTIndex.traverse (idxBuilder, 0);
		}

		/// <summary>
		/// m_current_nodes is a cursor: each enter call adds a node to the current collection and
		/// moves into that node's children, and each leave call moves back to the collection
		/// holding the node. This relies on traverse calling enter and leave in matching pairs.
		/// </summary>
		class TreeViewBuilder : IRTIndexBuilder
		{
			private string m_ref = null;
			private string m_mode = null;
		
			
			protected TreeNodeCollection m_current_nodes = null;

			public TreeViewBuilder (string /* mode */	mode, string /* return reference */	rf, TreeView tvw) 
			{
				m_ref = rf;
				m_mode = mode;		
				m_current_nodes = tvw.Nodes;
			}

			#region IRTIndexBuilder Members

			// IRTIndexBuilder
            public object enterCategory(string path, string title, object product)
            {                                
                // A category link carries _cat plus ref and mode when present, so choose mode
                // survives navigation through the tree.
                Url url = new Url(SiteLayout.Reports);

                url["_cat"] = path;

                if (null != m_ref)
                {
                    url["ref"] = m_ref;
                }

                if (null != m_mode)
                {
                    url[RepIndex.P_mode] = m_mode;
                }
                
                TreeNode node = new TreeNode();

                // NodeData holds the category path that _setSelectedRept searches for.
                node.Text = HttpUtility.HtmlEncode(title);
                node.NodeData = path;
                node.NavigateUrl = url.build();
                node.ImageUrl = "images\\reportcategory.gif";

                m_current_nodes.Add(node);
                m_current_nodes = node.Nodes;

				
				// The product object passes through unchanged.
				return product;
			}

			// IRTIndexBuilder
			public object leaveCategory (object product)
			{
				// The cursor's Parent is the node being left, and that node's Parent is either the
				// TreeView, for a top-level node, or another TreeNode. The cursor moves to that
				// owner's Nodes; for example, leaving Sub under Root sets the cursor back to
				// Root.Nodes.
				object tnc = (m_current_nodes.Parent as TreeNode).Parent;

                {
                    if (tnc.GetType() == typeof(TreeView))
                    {
                        m_current_nodes = (tnc as TreeView).Nodes;
                    }
                    else
                    {
                        m_current_nodes = (tnc as TreeNode).Nodes;
                    }
                }

				return product;
			}

			// IRTIndexBuilder
			public object enterReport (RTIndex.RTType type, string catPath, string id, string title, bool isVisible, object product)
			{
				// An invisible report adds no node, leaves the cursor in place and returns null
				// instead of the product.
				if (!isVisible) 
					return null;


				Url url = new Url(SiteLayout.Reports);

				url ["_rt"] = id;
				url ["_cat"] = catPath;

				if (m_ref != null) url ["ref"] = m_ref;
				if (m_mode != null) url [RepIndex.P_mode] = m_mode;

				TreeNode n = new TreeNode ();

				n.Text = HttpUtility.HtmlEncode(title);
				n.NodeData = id;
				n.NavigateUrl = url.build();

				n.ImageUrl = "images\\reporttemplate.gif";


				// Application-defined reports get the template icon and every other type the
				// report icon, overriding the value set just above.
				if (type == RTIndex.RTType.ApplicationDefinedReport)
					n.ImageUrl = "images\\reporttemplate.gif";
				else
					n.ImageUrl = "images\\report.gif";

				m_current_nodes.Add (n);
				// The cursor also moves into the report node, so anything the traversal enters
				// before leaveReport nests under that report.
				m_current_nodes = n.Nodes;

				return product;
			}

			// IRTIndexBuilder
			public object leaveReport (object product)
			{
				// Same climb as leaveCategory: from the report node's children back to the
				// collection that holds the report node.
				object tnc = (m_current_nodes.Parent as TreeNode).Parent;

				if (tnc.GetType () == typeof (TreeView)) 
				{
					m_current_nodes = ((TreeView) tnc).Nodes;
				}
				else
				{
					m_current_nodes = ((TreeNode) tnc).Nodes;
				}

				return product;
			}

			#endregion

		}



		/// <summary>
		/// Builds two tables in pnlReportsList, one for subcategories and one for the visible
		/// templates of m_tcat. Each link keeps ref and mode from the query string and adds _cat,
		/// plus _rt for templates.
		/// </summary>
		private void _fillReportTemplates()
		{
			// add links ...

			RTCategoriesCollection cc = m_tcat.Categories;
			RTCollection rt = m_tcat.ReportTemplates;

			if (cc.Count > 0)
			{
				Label labelSubCat = new Label();

				labelSubCat.Text = "Sub Categories:";
				labelSubCat.CssClass = "title2";

				pnlReportsList.Controls.Add (labelSubCat);


				HtmlTable tabSubCat = new HtmlTable ();
				tabSubCat.Border = 0;
				tabSubCat.BorderColor="blue";
				tabSubCat.Style.Add ("MARGIN", "20");

				pnlReportsList.Controls.Add (tabSubCat);

				// Each subcategory gets its own row, with an icon cell and a link cell.
				foreach (IRTCategory c in cc)
				{
					Url url = new Url (SiteLayout.Reports);
					url ["_cat"] = c.Path;

					if (Request.QueryString ["ref"] != null) url ["ref"] = Request.QueryString ["ref"];
					if (Request.QueryString [RepIndex.P_mode] != null) url [RepIndex.P_mode] = Request.QueryString [RepIndex.P_mode];

					HyperLink linkCat = new HyperLink();
					linkCat.NavigateUrl = url.build ();
					linkCat.Text = HttpUtility.HtmlEncode (c.Title);

					HtmlTableRow rowCat = new HtmlTableRow();

					tabSubCat.Rows.Add (rowCat);

					HtmlTableCell   cell11 = new HtmlTableCell ();

					rowCat.Cells.Add(cell11);

					HtmlTableCell cell12 = new HtmlTableCell ();

					rowCat.Cells.Add(cell12);

					HtmlImage imgCat = new HtmlImage ();
					imgCat.Src = "images\\reportcategory.gif";

					cell11.Controls.Add (imgCat);
					cell11.VAlign = "center";
					cell12.Controls.Add (linkCat);
					cell12.Style.Add ("PADDING-LEFT", "5");
					cell12.Style.Add ("PADDING-RIGHT", "20");
				}
			}

			if (rt.Count > 0)
			{
				Label labelRep = new Label();

				labelRep.Text = "Reports:";
				labelRep.CssClass = "title2";

				pnlReportsList.Controls.Add (labelRep);

				HtmlTable tabRep = new HtmlTable ();
				tabRep.Border = 0;
				tabRep.BorderColor="red";

				pnlReportsList.Controls.Add (tabRep);

				tabRep.Style.Add ("MARGIN", "20");

				// rowRep starts detached from the table. A single-period template opens a new row,
				// while a multi-period template appends a "Trend" link cell to the current row.
				// For A (single) then B (multiple), one row holds A's icon, A's link and a Trend
				// link to B.
				HtmlTableRow rowRep = new HtmlTableRow();

				foreach (IReportTemplate r in rt)
				{
					// Templates that the category marks as hidden are skipped.
					if (!m_tcat.isReportVisible (r))
						continue;

					Url url = new Url (SiteLayout.Reports);

					url ["_cat"] = m_tcat.Path;
					url ["_rt"] = r.Id;

					if (Request.QueryString ["ref"] != null) url ["ref"] = Request.QueryString ["ref"];
					if (Request.QueryString [RepIndex.P_mode] != null) url [RepIndex.P_mode] = Request.QueryString [RepIndex.P_mode];


					HyperLink linkRep = new HyperLink();
					linkRep.NavigateUrl = url.build ();
					linkRep.Text = HttpUtility.HtmlEncode (r.Title);

					if (r.ParametersDefinition.TimePeriodsDef == TimePeriods.Multiple)
					{
						HtmlTableCell cell11 = new HtmlTableCell ();

						HtmlImage imgRep = new HtmlImage ();
						imgRep.Src = "images\\reporttemplate.gif";


						cell11.Controls.Add (imgRep);

						HtmlTableCell cell12 = new HtmlTableCell ();

						rowRep.Cells.Add(cell12);

						cell12.Controls.Add (linkRep);

						cell12.Style.Add ("PADDING-LEFT", "5");
						cell12.Style.Add ("PADDING-RIGHT", "20");

						cell11.VAlign = "top";
						// The encoded title set earlier is replaced, so the link reads only
						// "Trend".
						linkRep.Text = "Trend";
					}
					else
					{
						rowRep = new HtmlTableRow ();

						tabRep.Rows.Add(rowRep);

						HtmlTableCell cell21 = new HtmlTableCell ();

						rowRep.Cells.Add (cell21);

						HtmlImage imgRep = new HtmlImage ();
						imgRep.Src = "images\\reporttemplate.gif";

						cell21.Controls.Add (imgRep);

						HtmlTableCell cell22 = new HtmlTableCell ();

						rowRep.Cells.Add (cell22);

						cell22.Controls.Add (linkRep);

						cell21.VAlign = "top";

						cell22.Style.Add ("PADDING-LEFT", "5");
						cell22.Style.Add ("PADDING-RIGHT", "20");
					}
				}
			}
		}


		#region Web Form Designer generated code
		/// <summary>
		/// IsAutoDisconnect is set before the event wiring and before base.OnInit runs.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			IsAutoDisconnect = true;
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
			this.PreRender +=new EventHandler(RepIndex_PreRender);

		}

		#endregion

		#region Page Event Handlers

		/// <summary>
		/// Reads the current values from the parameter control and chooses the target address by
		/// button ID. It then adds the values plus _rt and _cat from the fields set in this
		/// postback's Page_Load and redirects. Save As redirects from inside addUserDefinedReport.
		/// </summary>
		private void btn_Click(object sender, EventArgs e)
		{
			Log.write (LogLevel.LDebug, "Button 'btn' was pressed.");

			try
			{
				string btnId = (sender as Button).ID;

				RepParametersCtrl c = (RepParametersCtrl) this.FindControl("ctrlParameters");

				ParametersValuesCollection pvc = c.GetParameters ();

				Url url = null;

				switch (btnId) 
				{
					case "btnRun":
						url = new Url (SiteLayout.RepGenerator);
						break;

					case "btnChoose":
						// hBackUrl is a posted hidden field; an address that is not local raises
						// an exception, and its message is shown in the exception panel.
						if (!_isLocalUrl (hBackUrl.Value))
						{
							throw new System.Exception ("Invalid return address");
						}
						url = new Url (hBackUrl.Value);
						break;

					case "btnSaveAs":
						addUserDefinedReport (pvc);
						break;
				}

				pvc.addToUrl (url);

				url ["_rt"] = templateReport;
				url ["_cat"] = templateCategory;

				Response.Redirect (url.build());
			}
			catch (System.Exception ex)
			{
				Log.writeFailed (LogLevel.LError, "Page failed with the exception : " + ex.ToString ());

				txtException.CssClass = "errorsmsg";
				txtException.Text = ex.Message;
                pnlException.Visible = true;
			}
		}

        /// <summary>
        /// Runs after the click handlers. Run and Choose follow the parameter control's
        /// ButtonOnOff("Run"), and Rename and Delete are enabled only for user-defined reports.
        /// Read-only access disables Save As, Rename and Delete and removes their onclick scripts.
        /// Failures here are only logged.
        /// </summary>
        private void RepIndex_PreRender(object sender, EventArgs e)
        {
            int logId;
            Log.writeStart(out logId, LogLevel.LDebug, "Start Page prerender...");

            RepParametersCtrl c = (RepParametersCtrl)this.FindControl("ctrlParameters");
            Button btnRun = (Button)this.FindControl("BtnRun");
            Button btnChoose = (Button)this.FindControl("btnChoose");
            HtmlInputButton btnRename = (HtmlInputButton)this.FindControl("btnRename");
            HtmlInputButton btnDelete = (HtmlInputButton)this.FindControl("btnDelete");
            Button btnSaveAs = (Button)this.FindControl("btnSaveAs");

            try
            {
                if (btnChoose != null)
                    btnChoose.Enabled = c.ButtonOnOff("Run");

                if (btnRun != null)
                    btnRun.Enabled = c.ButtonOnOff("Run");

                if (btnRename != null)
                    btnRename.Disabled = true;

                if (btnDelete != null)
                    btnDelete.Disabled = true;

                if (m_rt.Type == RTIndex.RTType.UserDefinedReport)
                {
                    btnRename.Disabled = false;
                    btnDelete.Disabled = false;
                }

                if (btnSaveAs != null)
                    btnSaveAs.Enabled = true;

                if (AccessLevel == AccessLevelRead)
                {
                    if (btnSaveAs != null)
                    {
                        btnSaveAs.Enabled = false;
                        btnSaveAs.Attributes.Remove("onclick");
                    }

                    if (btnRename != null)
                    {
                        btnRename.Disabled = true;
                        btnRename.Attributes.Remove("onclick");
                    }

                    if (btnDelete != null)
                    {
                        btnDelete.Disabled = true;
                        btnDelete.Attributes.Remove("onclick");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.writeFailed(LogLevel.LError, "Page has raised the exception : " + ex.ToString());
            }

            Log.writeOk(logId, LogLevel.LDebug, "End Page prerender");
        }
		#endregion

		/// <summary>
		/// Returns true for null, empty or relative addresses. Control characters are checked
		/// before trimming, so a tab or newline inside the value rejects it. Leading //, /\ or \ is
		/// rejected. Without a colon, or with /, ? or # before the first colon, the address is
		/// relative. Otherwise it must parse as an http or https Uri whose authority equals the
		/// request's, ignoring case.
		/// </summary>
		private bool _isLocalUrl (string url)
		{
			if (url == null)
				return true;

			foreach (char ch in url)
			{
				if (char.IsControl (ch))
					return false;
			}

			string u = url.Trim ();

			if (u.Length == 0)
				return true;

			if (u.StartsWith ("//") || u.StartsWith ("/\\") || u.StartsWith ("\\"))
				return false;

			int colon = u.IndexOf (':');
			int delim = u.IndexOfAny (new char[] { '/', '?', '#' });

			// For "page.aspx?x=a:b" the ? comes before the colon, so the address counts as
			// relative; "javascript:x" goes on to the Uri check and fails on its scheme.
			if (colon == -1 || (delim != -1 && delim < colon))
				return true;

			Uri uri;
			try
			{
				uri = new Uri (u);
			}
			catch (UriFormatException)
			{
				return false;
			}

			return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) &&
				string.Compare (uri.Authority, Request.Url.Authority, true) == 0;
		}

		/// <summary>
		/// XPath 1.0 string literals have no escape character, so the quote style depends on the
		/// content. Without an apostrophe the value is single-quoted, and with an apostrophe but no
		/// double quote it is double-quoted. With both it is split with concat; for a'b"c this
		/// gives concat('a',"'",'b"c'). Null becomes ''.
		/// </summary>
		private static string _xpathLiteral (string value)
		{
			if (value == null)
				return "''";

			if (value.IndexOf ('\'') == -1)
				return "'" + value + "'";

			if (value.IndexOf ('"') == -1)
				return "\"" + value + "\"";

			return "concat('" + value.Replace ("'", "',\"'\",'") + "')";
		}

		/// <summary>
		/// Under the index root it finds or creates the basic-report element for the _rt template.
		/// It appends a canned-report with a new GUID id, a title and the serialized parameter
		/// elements, saves the file, and redirects to the new report.
		/// </summary>
		private void addUserDefinedReport (ParametersValuesCollection pvc)
		{
			XmlDocument xdoc = RTIndex._UserReportsIndexDoc;

            string cReportId = base.Request.QueryString["_rt"];

            XmlElement xeReportNameElement = (XmlElement)xdoc.DocumentElement.SelectSingleNode(string.Format("basic-report[@id={0}]", _xpathLiteral(cReportId)));

			if (xeReportNameElement == null)
			{

				xeReportNameElement = xdoc.CreateElement ("basic-report");

				xeReportNameElement.SetAttribute ("id", cReportId);
				
				xdoc.DocumentElement.AppendChild (xeReportNameElement);
			}

			XmlElement xeUserReportElement = xdoc.CreateElement ("canned-report");

			string userReportName = Guid.NewGuid().ToString ();
			
			xeUserReportElement.SetAttribute ("id", userReportName);            

            IReportTemplate rt = RTIndex.openReportTemplate(Model, base.Request.QueryString["_rt"]);
		
			string repTitle = null;

			// Title precedence: a null hidden field lets the values generate a name; a non-empty
			// field is used as is; an empty field falls back to the _name query value.
			if (hNewName.Value == null)
			{
				repTitle = pvc.getNewName(this, rt);
			}
			else
				if (hNewName.Value.Length != 0)
				{
					repTitle =  hNewName.Value;
				}
				else
				{
					repTitle = Request.QueryString ["_name"];
				}

			xeUserReportElement.SetAttribute ("title", repTitle);

			xeReportNameElement.AppendChild  (xeUserReportElement);

			XmlDocument xdocPvc = pvc.serialize(this);

			foreach (XmlNode xn in xdocPvc.SelectNodes ("parameters/parameter"))
			{
				// Nodes from another XmlDocument must be imported before they can be appended to
				// this one.
				XmlNode xnInclude = xdoc.ImportNode(xn, true);

				xeUserReportElement.AppendChild (xnInclude);
			}

			xdoc.Save(RTIndex._UserReportsIndexFilePath);

			Url url = new Url(SiteLayout.Reports);

			// The new report id joins template and GUID with "!"; for template traffic and GUID g
			// the address carries _rt=traffic!g.
			url ["_rt"] = rt.Id + "!" + userReportName;
			url["_cat"] = base.Request.QueryString ["_cat"];

			Response.Redirect(url.build());


		}

		/// <summary>
		/// Requires _rt to name a user-defined report. It takes the part of CannedId after the last
		/// "!" as the canned-report id, so "traffic!g" gives "g". It then sets that element's title
		/// from _name, saves the file and redirects back to the same report.
		/// </summary>
		private void renameUserDefinedReport ()
		{
			templateReport	 = Request.Params ["_rt"];

			if (templateReport == null)
			{
				throw new System.Exception ("Report can not be found");
			}

			m_rt = RTIndex.openReportTemplate (Model, templateReport);

			if (RTIndex.RTType.UserDefinedReport != m_rt.Type)
			{
				throw new System.Exception ("Inappropriate action");
			}

			string cannedId	 = ((CannedReport) m_rt).CannedId;

			int n = cannedId.LastIndexOf("!");
			if (-1 != n)
				cannedId = cannedId.Substring (n+1);

			XmlDocument xdoc = RTIndex._UserReportsIndexDoc;

			XmlElement xeUserReportElement = (XmlElement)xdoc.DocumentElement.SelectSingleNode (string.Format ("//canned-report[@id={0}]", _xpathLiteral (cannedId)));


			if (xeUserReportElement == null)
			{
				throw new System.Exception ("Report can not be found");
			}

			xeUserReportElement.SetAttribute ("title", Request.Params ["_name"]);


			xdoc.Save(RTIndex._UserReportsIndexFilePath);

			templateCategory = Request.Params ["_cat"];
			templateReport	 = Request.Params ["_rt"];

			Url url = new Url(SiteLayout.Reports);

			url ["_rt"] = templateReport;
			url ["_cat"] = templateCategory;

			Response.Redirect(url.build());
		}

		/// <summary>
		/// Deletes the report and its descendants using the second list from
		/// getUserDefinedReportWithDescendants, then redirects to the basic template the report was
		/// based on.
		/// </summary>
		private void deleteUserDefinedReport ()
		{

			templateReport	 = Request.Params ["_rt"];

			if (templateReport == null)
			{
				throw new System.Exception ("Report can not be found");
			}

			m_rt = RTIndex.openReportTemplate (Model, templateReport);

			if (m_rt == null)
			{
				throw new System.Exception ("Report can not be found");
			}


			ArrayList alCannedIds = null;

			CannedReport cr = (CannedReport) m_rt;

			ArrayList alUserDefinedReportIds;

			cr.getUserDefinedReportWithDescendants (out alUserDefinedReportIds, out alCannedIds);
			
			foreach (string cannedId in alCannedIds) 
			{
				_deleteUserDefinedReport (cannedId);
			}

			Url url = new Url(SiteLayout.Reports);

			url ["_rt"] = ((CannedReport) m_rt).BasicReportTemplate.Id;
			url ["_cat"] = Request.Params ["_cat"];

			Response.Redirect(url.build());
		}

		/// <summary>
		/// First removes from the recently-run index every canned-report whose cannedId contains
		/// the id or whose id equals it, then removes the entry from the user index. The
		/// recently-run file is saved before the user-index lookup, so those removals stay on disk
		/// even if the lookup then throws.
		/// </summary>
		private void _deleteUserDefinedReport (string id)
		{
			XmlDocument xdoc = RTIndex._RecentlyRunReportsIndexDoc;

			string idLiteral = _xpathLiteral (id);
			
			XmlNodeList xnl = xdoc.SelectNodes (string.Format ("//canned-report[contains(@cannedId, {0}) or @id={0}]", idLiteral));

            // Reading Count evaluates the whole list before any removal, and removing from the end
            // keeps the remaining indexes valid.
            for (int i = xnl.Count - 1; i >= 0; i--)
            {
                XmlNode xnReport = xnl[i];
                if (xnReport != null)
                    xnReport.ParentNode.RemoveChild (xnReport);
            }

			xdoc.Save(RTIndex._RecentlyRunReportsIndexFilePath);

			xdoc = RTIndex._UserReportsIndexDoc;
			
			XmlNode xntIndex = xdoc.DocumentElement.SelectSingleNode (string.Format ("//canned-report[@id={0}]", idLiteral));

			if (xntIndex == null)
			{
				throw new System.Exception ("Report can not be found");
			}

			XmlNode xnbIndex = xntIndex.ParentNode;

			xnbIndex.RemoveChild (xntIndex);

			// A basic-report element with no child nodes left is removed as well, so empty
			// template groups do not stay in the index.
			if (!xnbIndex.HasChildNodes)
			{
				xnbIndex.ParentNode.RemoveChild (xnbIndex);
			}

			xdoc.Save(RTIndex._UserReportsIndexFilePath);
		}


	}

}
