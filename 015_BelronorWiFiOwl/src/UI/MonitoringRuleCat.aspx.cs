namespace Belronor.WiFiOwl.UI
{
	using System;
	using System.Collections;
	using System.Web;
	using System.Globalization;
	using System.Resources;
	using System.EnterpriseServices;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Microsoft.Web.UI.WebControls;
	using TreeNode = Microsoft.Web.UI.WebControls.TreeNode;

	using Belronor.WiFiOwl.Model;
	using Belronor.WiFiOwl.Config;
	using Belronor.WiFiOwl.Rules;
	using Belronor.WiFiOwl.DataReceiver;
	using Belronor.WiFiOwl;
	using Belronor.WiFiOwl.CommonTools;

	/// <summary>
	///		Summary description for MonitoringRuleCat.
	/// </summary>
	public class MonitoringRuleCat : GenericPage
	{
		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.WebControls.Panel pnlException;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdRuleCat;
		protected System.Web.UI.HtmlControls.HtmlInputHidden iSelCat;
		protected System.Web.UI.HtmlControls.HtmlInputHidden iAllCat;
		protected Microsoft.Web.UI.WebControls.TreeView tvwCats;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divRuleList;
		/// <summary>
		/// Rebuilt on every Page_Load. chkbx_CheckedChanged indexes its m_categories, which works
		/// because Load runs before postback change events.
		/// </summary>
		protected Belronor.WiFiOwl.Rules.RulesList rList;

		private void Page_Load(object sender, System.EventArgs e)
		{
			int currentLogId;
            // The id from writeStart pairs with writeOk at the end. Every early return, including
            // the one for an empty category list, skips writeOk.
            Log.writeStart(out currentLogId, LogLevel.L4_Debug, "Start Page loading...");			

			// Hidden on each request and shown again only when an error occurs during it.
			pnlException.Visible = false;

			try
			{
				///////////////////////
				// Write a "Button.Enabled" depended on a rights
				///////////////////////
				Button1.Enabled = IsRightsOKforWrite();

				///////////////////////
				//	get all categories
				///////////////////////
				rList = new RulesList();
				rList.load(this);
				ArrayList allCats = rList.m_categories;
					
				// The count is written even when it is zero, before the early return.
				iAllCat.Value = allCats.Count.ToString();

				// With no categories there is no tree and no rule panel, and iSelCat is left as it
				// was.
				if (allCats.Count == 0)
					return;

				// Stays 0 when no category has the requested name.
				int selCatIndex = 0;

				///////////////////////
				//	get a current (selected) category
				///////////////////////
				bool bResIsEmpty = 
					Request.Params["RuleCatName"] == null 
					|| Request.Params["RuleCatName"] == "";

				// A missing or empty RuleCatName selects the first category.
				string selCatName = Request.Params["RuleCatName"];
				if (bResIsEmpty == true)
				{
					CategoryDefinition uCatDef = (CategoryDefinition)allCats[0];
					selCatName = uCatDef.name;
				}

				///////////////////////
				//	fill the nessesary ArrayLists
				//	for both the CreateRuleList and the CreateRuleCatList methods
				///////////////////////
				ArrayList alistRuleCategories = new ArrayList();
				ArrayList alistRuleCatsOut = new ArrayList();
				int i;
				// Index i must mean the same category everywhere: tree node, hidden input "ih"+i,
				// panel "Panel"+i and the checkbox IDs.
				for (i = 0; i < allCats.Count; ++i)
				{
					CategoryDefinition uCatDef = (CategoryDefinition)allCats[i];

					///////////////////////
					//	1	create a list of all categories
					///////////////////////
					alistRuleCatsOut.Add(uCatDef.name);
					alistRuleCategories.Add(uCatDef.RulesCategory);

					///////////////////////
					//	2	create a list of all rules in the current category
					///////////////////////
					this.CreateRuleList(uCatDef.ruleList, this.divRuleList, i);

					///////////////////////
					//	3	look for a default category
					///////////////////////
					if (uCatDef.name == selCatName) selCatIndex = i;
				}

				///////////////////////
				//	create a tree view control 
				//	that looks like a list of categories
				///////////////////////
				this.CreateRuleCatList(alistRuleCatsOut, alistRuleCategories, this.tdRuleCat, selCatName);

				///////////////////////
				//	display the list of rules according to the current category
				///////////////////////
				if (IsPostBack)
				{
					// On postback the index chosen in the browser is kept; only an empty value
					// falls back to 0.
					if (this.iSelCat.Value == "") this.iSelCat.Value = "0";
				}
				else
				{
					this.iSelCat.Value = selCatIndex.ToString();
				}
			}
			catch (Exception exc)
			{
				//write a message
                Log.writeFailed(LogLevel.L1_CriticalErrors, "Page failed with the exception : " + exc.ToString());

				//show a error message
				txtException.CssClass = "errorsmsg";
				txtException.Text = exc.Message;
				pnlException.Visible = true;
				return;
			}

			//write a message
            Log.writeOk(currentLogId, LogLevel.L4_Debug, "End Page loading.");
		}

		/// <summary>
		/// Write access only when AccessLevel converts to 1. Any other value, including null
		/// (converted to 0), means read-only.
		/// </summary>
		private bool IsRightsOKforWrite()
		{
			///////////////////////
			//	get rights for writing
			///////////////////////
			object oRights = this.AccessLevel;

			if (System.Convert.ToInt32(oRights) == 1)
			{
				///////////////////////
				//	set flags
				///////////////////////
				return true;
			}
			return false;
		}

		/// <summary>
		///		CreateRuleCatList.
		///	to create a structure control of dynamically added a tree view control 
		///	which contains a list of all the rules categories this checker works with
		/// </summary>
        public void CreateRuleCatList(ArrayList ListRuleCategories, ArrayList ListRulesOut, HtmlTableCell tdRuleCat, string sSelRuleCat)
		{
			int currentLogId;
			Log.writeStart(out currentLogId, LogLevel.L4_Debug, "Start treeview filling...");			

			HtmlTable oHtmlTable = new HtmlTable();
			// Called on every load, so existing nodes are removed to avoid listing categories
			// twice.
			tvwCats.Nodes.Clear();
			///////////////////////
			//	fill the tree view control and a few HTML input controls
			///////////////////////
			for(int i=0;i<ListRuleCategories.Count; i++)
			{
				///////////////////////
				//	create and fill a tree view control that is used like a categoeis list
				///////////////////////
				TreeNode uTreeNode = new TreeNode();
				uTreeNode.Text = HttpUtility.HtmlEncode (ListRulesOut[i].ToString ()).Replace ("  ", " &nbsp;");
				// SelectCat gets the category index and the count, e.g. SelectCat(2,5) for the
				// third of five categories.
				uTreeNode.NavigateUrl = "javascript:SelectCat(" + i + "," + ListRuleCategories.Count + ");";
				if (ListRuleCategories[i].ToString () ==  sSelRuleCat) uTreeNode.Expanded = true;
				tvwCats.Nodes.Add(uTreeNode);

				///////////////////////
				//	create a rule parameters list that is for a JScript 
				//	and an HTML input control that takes a name of a rule category
				//	and some HTML-table controls for a page formating
				///////////////////////
				ArrayList alistRuleNames = new ArrayList();
				ArrayList alistRuleDescr = new ArrayList();
				ArrayList alistRuleComms = new ArrayList();
				// The three lists are filled in parallel, so index j refers to the same rule in
				// each.
				CRule.GetRules(ListRuleCategories[i].ToString(), ref alistRuleNames, ref alistRuleComms,	ref alistRuleDescr, this,this.CRI);
				for(int j=0;j<alistRuleNames.Count;j++)
				{
					TreeNode uRuleNode = new TreeNode();
					//	open a rule parameters page
					//	with a rule name taken as a parameter
					uRuleNode.NavigateUrl = SiteLayout.RuleProperties + "?RuleName=" + HttpUtility.UrlEncode (alistRuleNames[j].ToString ());
					
					if( alistRuleDescr[j].ToString ()!="") 
						uRuleNode.ToolTip = HttpUtility.HtmlDecode (alistRuleDescr[j].ToString ());
					uRuleNode.Text = HttpUtility.HtmlEncode (alistRuleNames[j].ToString ()).Replace ("  ", " &nbsp;");
					uTreeNode.Nodes.Add(uRuleNode);
				}
				HtmlInputHidden ih = new HtmlInputHidden ();
				// One hidden input per category (ih0, ih1 and so on) holds its name.
				ih.ID = "ih" + i.ToString ();
				ih.Value = ListRuleCategories[i].ToString ().Replace ("  ", " &nbsp;");

				HtmlTableCell hCell = new HtmlTableCell ();
                hCell.Attributes.Add("class", "hyperlinkList");
				hCell.Controls.Add (ih);

				HtmlTableRow hRow = new HtmlTableRow ();
				hRow.Controls.Add (hCell);

				oHtmlTable.Controls.Add (hRow);
			}

			///////////////////////
			//	Create a panel and add a control into it
			///////////////////////
			Panel oPanel = new Panel();
			oPanel.Controls.Add(oHtmlTable);

			///////////////////////
			//	Add the panel into the page control
			///////////////////////
			tdRuleCat.Controls.Add (oPanel);

			//write a message
            Log.writeOk(currentLogId, LogLevel.L4_Debug, "End treeview filling.");			
		}

		/// <summary>
		///		CreateRuleList.
		///	to create a structure dynamically added HTML controls 
		///	which contains a list of all the rules in a given rules category
		/// </summary>
        public void CreateRuleList(ArrayList alistRuleList, HtmlGenericControl divRuleList, int nPanel)
		{
			int currentLogId;
			Log.writeStart(out currentLogId, LogLevel.L4_Debug, "Start controls creating...");			

			// Builds one panel, ID "Panel"+nPanel, with a checkbox and a link for each rule in the
			// category.
			HtmlTable oHtmlTable = new HtmlTable();
			///////////////////////
			//	create a series of controls for each rules
			///////////////////////
			for( int i=0; i<alistRuleList.Count; ++i )
			{
				///////////////////////
				//	Make checkboxes
				///////////////////////
				CheckBox oCheckBox = new CheckBox();
				RuleDefinition uRuleDef = (RuleDefinition)alistRuleList[i];
				RuleAttributes uRuleAttrs = uRuleDef.m_attrs;

				// The ID format is checkbox_{category}_{rule}, e.g. checkbox_2_5.
				// chkbx_CheckedChanged splits on '_' and reads fields 1 and 2 back, so the format
				// and the order of rList must stay in step.
				oCheckBox.ID = "checkbox_" + nPanel.ToString() + "_" + i.ToString();
				oCheckBox.Text = string.Empty;
				bool bCheckState = CRule.digStrToBool (uRuleAttrs["Active"]);
				oCheckBox.Checked = bCheckState;
				// When OnClickChBx returns false, the script returns before the postback call that
				// AutoPostBack adds after it.
				oCheckBox.AutoPostBack = true;
				oCheckBox.CssClass = "checkbox";
				// Disabled without write access; the handler checks the rights again.
				oCheckBox.Enabled = this.IsRightsOKforWrite();
				
				oCheckBox.CheckedChanged += new EventHandler(this.chkbx_CheckedChanged);
				oCheckBox.Attributes.Add("onclick", "if (!OnClickChBx()) return;");

				HtmlTableCell hCell = new HtmlTableCell ();
				hCell.Attributes.Add ("class", "checkboxList");
				hCell.VAlign = "top";
				hCell.Controls.Add (oCheckBox);

				///////////////////////
				//	Make rules list with a description of = tooltip and hyperlink
				///////////////////////
				HtmlAnchor oRuleHyperLink = new HtmlAnchor();
				oRuleHyperLink.HRef = "RuleProperties.aspx?RuleName=" 
					+ HttpUtility.UrlEncode (uRuleAttrs["Name"]);
				if( uRuleAttrs["Description"] != "")
					oRuleHyperLink.Title = HttpUtility.HtmlDecode (uRuleAttrs["Description"]);
				oRuleHyperLink.InnerText = uRuleAttrs["Name"];
				// InnerText has already encoded the name, so the &nbsp; added here is not encoded
				// again.
				oRuleHyperLink.InnerHtml = oRuleHyperLink.InnerHtml.Replace("  ", " &nbsp;");
				oRuleHyperLink.Attributes.Add ("class", "inList");

				HtmlTableCell hCell2 = new HtmlTableCell ();
                hCell2.Attributes.Add("class", "hyperlinkList");
				hCell2.Controls.Add (oRuleHyperLink);


				HtmlTableRow hRow = new HtmlTableRow ();
				hRow.Controls.Add (hCell);
				hRow.Controls.Add (hCell2);

				oHtmlTable.Controls.Add (hRow);
			}

			///////////////////////
			//	Create a panel and add a control into it
			///////////////////////

			Panel oPanel = new Panel();
			oPanel.ID = "Panel" + nPanel.ToString();
			oPanel.Controls.Add(oHtmlTable);

			///////////////////////
			//	Add the panel into the page control
			///////////////////////
			divRuleList.Controls.Add (oPanel);

			//write a message
            Log.writeOk(currentLogId, LogLevel.L4_Debug, "End controls creating.");			
		}

		/// <summary>
		/// Runs after Page_Load, so the indexes resolve against the freshly loaded rList.
		/// </summary>
		private void chkbx_CheckedChanged(object sender, System.EventArgs e)
		{
			//	save the message about an event in the log
            Log.write(LogLevel.L4_Debug, "'chkbx_CheckedChanged' event was occurred (sender.id = " + ((CheckBox)sender).ID + ").");

			int currentLogId;
            Log.writeStart(out currentLogId, LogLevel.L4_Debug, "Start 'CheckedChanged' event...");			

			//	check the rights
			if (!this.IsRightsOKforWrite())
				return;

			///////////////////////
			//	if there are not any errors write the data into a cofiguration DB
			//	and redirect to a current page with a new data from the DB
			///////////////////////
			CheckBox oCheckBox = (CheckBox)sender;

			try
			{
				///////////////////////
				//	gets a clicked checkbox ID
				///////////////////////
                string strCheckBoxID = oCheckBox.ID;

				int nRuleCatIndex = 
					Convert.ToInt32 (strCheckBoxID.Split (new Char[] {'_'})[1]);
				int nRuleIndex = 
					Convert.ToInt32 (strCheckBoxID.Split (new Char[] {'_'})[2]);

                CategoryDefinition selCatDef = (CategoryDefinition)this.rList.m_categories[nRuleCatIndex];
                RuleDefinition uRuleDef = (RuleDefinition)selCatDef.ruleList[nRuleIndex];

				///////////////////////
				//	if a current 'activation' state is 'true'
				//	try to set a new rule parameters into a configuration database:
				//	- checks for existence of objects which the changed rule afects
				///////////////////////
				if( oCheckBox.Checked )
				{
					// A rule with no affected objects is not activated: the box is unchecked again
					// and nothing is saved.
					if( uRuleDef.affectionsExist (this) == false )
					{
						oCheckBox.Checked = false;

						//	show a error message
                        txtException.CssClass = "errorsmsg";
                        txtException.Text = "Unable to activate the rule, because there are no objects this rule affects of.";
                        pnlException.Visible = true;
						return;
					}

					///////////////////////
					//	set the 'Since' attribute to current date and time
					///////////////////////
					DateTime dtNow = DateTime.Now;
					// Invariant culture keeps the stored format independent of the server's
					// culture.
					string strNow = dtNow.ToString(CultureInfo.InvariantCulture);
					uRuleDef.m_attrs["Since"] = strNow;
				}
					
				/////////////////////////
				//	Save the new attributes (active flag and new expression) and
				//	Redirect to this page again
				/////////////////////////
				uRuleDef.m_attrs["Active"] =
					CRule.BoolToDigStr(oCheckBox.Checked);

				uRuleDef.saveActive(this);
                // Reload with the category name so Page_Load selects it again and shows the saved
                // state.
                Response.Redirect("MonitoringRuleCat.aspx?RuleCatName=" + HttpUtility.UrlEncode(selCatDef.name));
			}
			catch (Exception exc)
			{
				//write a message
                Log.writeFailed(LogLevel.L1_CriticalErrors, "Page failed with the exception : " + exc.ToString());

				//show a error message
                txtException.CssClass = "errorsmsg";
                txtException.Text = exc.Message;
                pnlException.Visible = true;
				return;
			}

			//write a message
            Log.writeOk(currentLogId, LogLevel.L4_Debug, "End 'CheckedChanged' event.");			
		}

		private void Button1_Click(object sender, System.EventArgs e)
		{
			//	save the message about an event in the log
            Log.write(LogLevel.L4_Debug, "Button 'Button1' was pressed.");

			//	check the rights
			if (!this.IsRightsOKforWrite())
				return;

			//	save the message about a browsing action in the log
            Log.write(LogLevel.L4_Debug, "Redirect -> RuleProperties.aspx");

			Response.Redirect("RuleProperties.aspx");
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Button1.Click += new System.EventHandler(this.Button1_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
