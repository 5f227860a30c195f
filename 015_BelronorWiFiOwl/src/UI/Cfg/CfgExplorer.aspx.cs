/*
 * Renders the configuration explorer page: a tree of configuration instances, an instance editor
 * or an inner user control for the chosen instance, and command buttons, action buttons, built-in
 * report panels and, for array members, a table of element rows with command links. Page_Load
 * reads id, member, innerPage, BackPage and action from the request into m_instance, m_class and
 * m_member, and the later steps read those fields, so they must be set first. initTreeView builds
 * the tree through CfgTreeBuilder and then DisplayButtons turns the model's commands and actions
 * into client navigation scripts through the process* methods. Saves, deletes and adds end in a
 * redirect, so the page is rebuilt from the stored configuration.
 */
namespace Belronor.WiFiOwl.UI.Cfg
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Belronor.WiFiOwl.CommonTools;
	using Belronor.WiFiOwl.Config;
	using Belronor.WiFiOwl.Model;
	using Belronor.WiFiOwl.Utils;
	using Belronor.WiFiOwl.UI.Authentication;
	using Belronor.WiFiOwl.RepEngine.Templates;
	using TreeNode = Microsoft.Web.UI.WebControls.TreeNode;
	using TreeNodeCollection = Microsoft.Web.UI.WebControls.TreeNodeCollection;

	/// <summary>
	///		Summary description for CfgExplorer.
	/// </summary>
	public class CfgExplorer : GenericPage, ISendTechSupportInfo, IBeforeUnloadCheck
	{
		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.WebControls.Button btnSave;
		protected System.Web.UI.WebControls.Button btnRefresh;
		protected System.Web.UI.WebControls.TextBox Textbox1;
		protected System.Web.UI.WebControls.Panel pnlException;
		protected System.Web.UI.WebControls.Panel pnlCommands;
		protected System.Web.UI.WebControls.Label Label3;
		protected Microsoft.Web.UI.WebControls.TreeView tvwCfg;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label LabelBackPage;
		protected System.Web.UI.WebControls.Panel pnlActions;

		protected System.Web.UI.WebControls.Panel pnlActionBuiltIn;
		/// <summary>
		/// Holds the number of built-in action panels DisplayButtons created, so the page's script
		/// knows how many TableAction_n groups exist.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hCountTableAction;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.Panel pnlVectorMember;
		protected System.Web.UI.WebControls.Table tblForVector;
		protected System.Web.UI.HtmlControls.HtmlTableRow trForCommand;
		protected System.Web.UI.HtmlControls.HtmlTableRow trForAction;
		protected System.Web.UI.WebControls.Panel pnlInnerAction;
		protected System.Web.UI.HtmlControls.HtmlGenericControl frmInnerAction;

        protected System.Web.UI.HtmlControls.HtmlGenericControl frmTipsVector;

		/// <summary>
		/// Builds the whole tree, then selects the node for the current instance (and member) and
		/// builds the command and action buttons for it. If no node matches, nothing is selected
		/// and no buttons are built.
		/// </summary>
		private void initTreeView()
		{
			CfgTreeBuilder.build(this, tvwCfg);

			if(m_class != null && m_instance != null)
			{
				// The key is joined with '&' in the same form CfgTreeBuilder stores in NodeData,
				// e.g. class Site with id 42 gives Site&42, and with member Aps gives Site&42&Aps.
				string nodeData = Str.concat(m_class.Name, m_instance.Id.ToString(), "&");

				if(m_member != null)
				{
					nodeData = Str.concat(nodeData, m_member.Name, "&");
				}

				TreeNode node = Belronor.WiFiOwl.Utils.TreeView.getNodeByData(tvwCfg, nodeData);
				if(node != null)
				{
					Belronor.WiFiOwl.Utils.TreeView.setSelectedNode(tvwCfg, node);
					DisplayButtons(nodeData);
				}
			}
		}

		/// <summary>
		/// Wires the InstanceEditor control to this page's configuration, model and error handling.
		/// The editor is shown and Save is enabled only when an instance is selected with no
		/// member; a member selection shows the element table instead.
		/// </summary>
		private void initInstanceEditor()
		{
			m_ie = (InstanceEditor) FindControl("instanceEditor");
			
			// Editing is allowed only with write access; Save below follows the same flag.
			m_ie.IsEnabled = AccessLevel == AccessLevelWrite;
			m_ie.Cfg		= Cfg;
			m_ie.Model		= Model;
			m_ie.Ctx		= this;
			m_ie.PageUrl	= Request.Url.ToString();
			// The editor may not switch the instance to another class here, though OnClassChanged
			// is still wired to reload the page if it happens.
			m_ie.IsClassChangable = false;

			m_ie.OnException   += new InstanceEditor.ExceptionHandler(OnException);
			m_ie.OnClassChanged+= new InstanceEditor.ClassChangedHandler(OnClassChanged);

			if (m_instance != null && m_member == null)
				{
				m_ie.Instance = m_instance;
				this.btnSave.Enabled	= m_ie.IsEnabled;
				m_ie.ShowTips = true;
				frmTipsVector.Visible = false;

			}
			else
			{
				m_ie.Visible			= false;
				this.btnSave.Enabled	= false;
				this.btnRefresh.Enabled = false;
			}
		}

		/// <summary>
		/// Sets m_instance, m_class and m_member from the request, builds the tree on first load,
		/// runs a requested action, then shows either the instance editor or an inner control, and
		/// finally adds the array element table. Any failure is shown in the exception panel
		/// instead of breaking the page.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			int iID;
			Belronor.WiFiOwl.CommonTools.Log.writeStart(out iID, LogLevel.Routine, "Start Page loading...");

			tvwCfg.Attributes.Add("onselectedindexchange", "OnSelectedNode()");
			Uri referer = Request.UrlReferrer;
			string innerPage = null;

			try
			{
				// BackPage is used only when it is a relative URL (see IsLocalUrl); otherwise the
				// explorer itself is the back page that Redirect(nodeData) targets after a delete.
				if(Request.Params["BackPage"] == null || !IsLocalUrl(Request.Params["BackPage"]))
					LabelBackPage.Text = SiteLayout.CfgExplorer;
				else LabelBackPage.Text = Request.Params["BackPage"];

				if(Request.Params["id"] != null)
				{
					m_instance = Cfg.getInstance(this, Convert.ToInt32(Request.Params["id"]));
					innerPage = Request.Params["innerPage"];
					// Any '/', '\\', ':' or '~' drops innerPage, so the value can only be a bare
					// control name loaded beside this page, e.g. APMonitoringStatus becomes
					// APMonitoringStatus.ascx.
					if (innerPage != null && innerPage.IndexOfAny(new char[] { '/', '\\', ':', '~' }) >= 0)
					{
						innerPage = null;
					}
				}
				else
				{
					// With no id, the first root instance is shown; with no roots at all, the
					// fields stay null and the editor is hidden.
					Instance[] rooInstance = Cfg.getRootInstancesEx(this);
					if(rooInstance.Length > 0)
					{
						m_instance = rooInstance[0];
						m_class = m_instance.Class;
					}
				}

				if(m_instance != null)
				{
					m_class = m_instance.Class;
				}

				if(Request.Params["member"] != null && m_class != null)
				{
					// The member is looked up by name among all members of the instance's class,
					// inherited ones included by the property's name.
					m_member = m_class.AllMembers[Request.Params["member"]];
				}
				
				// The tree keeps its nodes across postbacks, so it and the buttons are built only
				// on the first request.
				if(!IsPostBack)
				{
					this.initTreeView();
				}

				string nodeData;
				TreeNode node;

				// Actions run only with write access and a resolved instance; the URLs that carry
				// them come from processDeleteSilentCommand, processDeleteQueryCommand and
				// processCustomCommand.
				if (AccessLevel == AccessLevelWrite && Request.Params["action"] != null && m_instance != null )
				{
					switch(Request.Params["action"])
					{
						case "delete":
							deleteInstance();
							break;
						case "added":
							nodeData = Str.concat(m_class.Name, m_instance.Id.ToString(), "&");
							node = Belronor.WiFiOwl.Utils.TreeView.getNodeByData(tvwCfg, nodeData);
							// The session table maps NodeData keys to "true" for expanded nodes;
							// marking the parent of the added instance keeps the new node visible
							// after the redirect.
							Hashtable ht = (Hashtable) this.Session["Belronor.WiFiOwl.CfgExplorer.TreeState"];
							if (ht == null)
							{
								ht = new Hashtable();
								Session["Belronor.WiFiOwl.CfgExplorer.TreeState"] = ht;
							}
							TreeNode currentNode = (TreeNode) node.Parent;
							if (currentNode != null)
							{
								ht[currentNode.NodeData] = "true";
								currentNode.Expanded = true;
							}
							Response.Redirect(Redirect());
							break;
						case "deleteAR":
							deleteInstance();
							break;
					}
				}

				if (innerPage == null)
				{
					// Without an inner page the editor and the built-in report panels are shown.
					m_ie = (InstanceEditor) FindControl("instanceEditor");
					m_ie.Visible = true;
					this.initInstanceEditor();
					pnlActionBuiltIn.Visible = true;
					pnlInnerAction.Visible = false;
				}
				else
				{
					m_ie = (InstanceEditor) FindControl("instanceEditor");
					m_ie.Visible = false;

					pnlActionBuiltIn.Visible = false;
					pnlInnerAction.Visible = true;

					// The control's ID is set to its own name so it is found by that name inside
					// pnlInnerAction.
					Control page = LoadControl(innerPage + ".ascx");
					page.ID = innerPage;

					frmTipsVector.Visible = false;
					pnlInnerAction.Controls.Add(page);
				}

				this.AddLinksForVector();

				// Session.Timeout is in minutes; a third of it in milliseconds goes to the page,
				// e.g. 20 minutes gives 20/3 = 6 (integer division) and 360000. Without a
				// successful load it stays at the field's 300000.
				sessionTimeOut = Convert.ToString(Session.Timeout/3 * 60000);
			}
			catch(Exception ex)
			{
				this.OnException(ex);
			}
			Belronor.WiFiOwl.CommonTools.Log.writeOk(iID, LogLevel.Routine, "End Page loading.");
		}

		/// <summary>
		/// Rejects values starting with "//", "/\\" or "\\", which browsers may treat as another
		/// host, then accepts only what Uri can parse as a relative URI; any absolute URL fails.
		/// </summary>
		private static bool IsLocalUrl(string url)
		{
			if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\")) return false;
			Uri uri;
			return Uri.TryCreate(url, UriKind.Relative, out uri);
		}

		/// <summary>
		/// The full exception goes to the log at Production level; the user sees only its message.
		/// </summary>
		private void OnException(Exception ex)
		{
            Belronor.WiFiOwl.CommonTools.Log.writeFailed(LogLevel.Production, "Page failed with the exception : " + ex.ToString());
			this.pnlException.Visible = true;
			txtException.Text = ex.Message;
		}

		private void OnClassChanged(ModelClass newCls)
		{
			Response.Redirect(Redirect());
		}

        /// <summary>
        /// Setting this to true builds the tree and buttons again, so the built-in report frames
        /// are created with their src already filled instead of waiting for a click.
        /// </summary>
        public bool IsSendToTechSupport
        {
            get
            {
                return m_isSendToTechSupport;
            }
            set
            {
                m_isSendToTechSupport = value;
                if (value)
                {
                    initTreeView();
                }
            }
        }

		/// <summary>
		/// Removes the current instance only when its tree node is found; the node getSubstNode
		/// returns for it is where the browser is sent afterwards, through the back page.
		/// </summary>
		private void deleteInstance()
		{
			if(AccessLevel != AccessLevelWrite) return;
			TreeNode delNode;
			TreeNode nodeSubst;

			string nodeData = Str.concat(m_class.Name, m_instance.Id.ToString(), "&");

			if (m_member != null)
			{
				nodeData = Str.concat(nodeData, m_member.Name, "&");
			}
			
			delNode = Belronor.WiFiOwl.Utils.TreeView.getNodeByData(tvwCfg, nodeData);

			if(delNode != null)
			{
				nodeSubst = Belronor.WiFiOwl.Utils.TreeView.getSubstNode(tvwCfg, delNode);

				Cfg.removeInstance(this, m_instance.Id);

				Response.Redirect(this.Redirect(nodeSubst.NodeData));
			}
		}

		/// <summary>
		/// Builds the URL of this page for the current instance and member, e.g.
		/// ?id=42&amp;member=Aps. It requires m_instance to be set.
		/// </summary>
		private string Redirect()
		{
			string src = string.Format("{0}?id={1}", SiteLayout.CfgExplorer, m_instance.Id);
			if(m_member != null)
			{
				src += "&member=" + m_member.Name;
			}
			return src;
		}
		/// <summary>
		/// Splits a NodeData key into class, id and optional member, e.g. Site&amp;42&amp;Aps gives
		/// ?class=Site&amp;id=42&amp;member=Aps on the back page.
		/// </summary>
		private string Redirect(string nodeData)
		{
			string[] str = nodeData.Split('&');
			string src = string.Format("{0}?class={1}&id={2}",LabelBackPage.Text, str[0], str[1]);
			if(str.Length > 2)
			{
				src += "&member=" + str[2];
			}
			return src;
		}
		/// <summary>
		/// Saving requires write access; after a successful save the redirect reloads the page so
		/// the tree shows the new values.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Routine, "Button 'btnSave' was pressed.");

			if(AccessLevel == AccessLevelWrite)
			{
				try
				{
					m_ie.Save();

					Response.Redirect(Redirect());
				}
				catch(Exception ex)
				{
                    
					OnException(ex);
				}
			}
		}

		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
			// Then btnRefresh is pressed issue HTTP-redirect on just current URL
			Log.write(LogLevel.Routine, "Button 'btnRefresh' was pressed.");


			try
			{
				Response.Redirect(Redirect());
			}
			catch(Exception ex)
			{
				OnException(ex);
			}
		}

		/// <summary>
		/// Shows the member's tips frame when it has tips, and for an array member lists each
		/// element as a row: icon, link to the element, then command links. It finishes by adding a
		/// header row and a border row at the top.
		/// </summary>
		private void AddLinksForVector()
		{
			// fill frameTips if this page is considered to NOT implement an array member leafs screen
			if (m_member == null || m_member.Tips == null)
			{
				frmTipsVector.Visible = false;
			}
			else
			{
				frmTipsVector.Visible = true;
				frmTipsVector.Attributes["src"] = SiteLayout.CfgTips + string.Format("?tip={0}", m_member.Tips);
			}

			if (this.m_member == null) return;
			if (m_member.IsArray == false) return;
			
			ModelClass CiscoAssosiationClass = this.m_member.Class;

			Instance[] InstOfMemb = Cfg.getMemberInstances(this, m_instance, m_member);
			if (InstOfMemb.Length == 0) return;

			int i = 0;

			foreach (Instance instElem in InstOfMemb)
			{
				// The process* methods read m_instance and m_class, so these are switched to the
				// element while its links are built and restored at the end of each pass.
				Instance saveInst = m_instance;
				ModelClass saveClass = m_class;

				m_instance = instElem;
				m_class = instElem.Class;

				TableRow row = new TableRow();
			
				// This tests for an odd index: rows 0, 2, 4 get zebra0 and rows 1, 3 get zebra1.
				if(i != 2*(i/2))
				{
					row.CssClass = "zebra1";
				}
				else
				{
					row.CssClass = "zebra0";
				}
				i = i + 1;
			
				tblForVector.Rows.Add(row);

				TableCell cell = new TableCell();
				row.Cells.Add(cell);
				cell.HorizontalAlign = HorizontalAlign.Left;

				Image img = new Image();
				cell.Controls.Add(img);
				img.ImageAlign = ImageAlign.AbsMiddle;
				img.ImageUrl = CfgTreeBuilder.buildIconUrl(m_class);
				img.Style.Add("margin-right", "10px");

				HyperLink link = new HyperLink();
				cell.Controls.Add(link);
			
				Attributes attr = Cfg.getAttributes(this, instElem);
				// HTML-encodes the name, then turns each double space into " &nbsp;" so runs of
				// spaces survive in HTML, e.g. "A  B" becomes "A &nbsp;B".
				link.Text = HttpUtility.HtmlEncode(attr.DisplayAs).Replace("  ", " &nbsp;");
				link.NavigateUrl = SiteLayout.CfgExplorer + "?id=" + instElem.Id;

				// Commands of the array member that affect the member itself (or both) become
				// links on each element row.
				AddCmdLikeLink(row, m_member, AffectsTo.AffectedMember);
			
				// get all commands from nonvector member and show it as links if it is of type 'AffectsTo' thisInstance
				foreach (ModelMember mbr in this.m_member.Class.AllMembers)
				{
					if (mbr.Commands != null)
					{
						// Commands of the element's own members are added only for members shown
						// without a proxy node in the tree.
						if ( this.Cfg.noProxyTreeItem(this, instElem, mbr) )
						{
							AddCmdLikeLink(row, mbr, AffectsTo.ThisInstance);
						}
					}
				}

				this.m_instance = saveInst;
				this.m_class = saveClass;

			}
			// add 1 row to the end of table (closing array border)
			{
				// compute columns maxNubmer 
				int maxCellsCountInRow = tblForVector.Rows[0].Cells.Count;
				
				// give for each row a width = maxWidth/maxCellsCountInRow
				foreach (TableRow row in tblForVector.Rows)
				{
					// Every cell after the first gets an equal share of the first row's cell
					// count, e.g. 4 cells gives 25% each.
					for(int ii=1; ii < row.Cells.Count; ii++) // assume first cell (id 0) column width is already set inside a row
					{
						row.Cells[ii].Width = Unit.Percentage(100.0 / maxCellsCountInRow);
					}
				}

				// constructing the header member
				{
					TableRow row1 = new TableRow();
					// Inserted at index 0 before the border row, which is also inserted at 0, so
					// the final order is border, header, element rows.
					tblForVector.Rows.AddAt(0, row1);
			
					row1.CssClass = "header";

					TableCell cell = new TableCell();
					row1.Cells.Add(cell);

					cell.Text = m_member.Title;

					{
						TableCell cell2 = new TableCell();
						row1.Cells.Add(cell2);

						// The header spans the same columns as the element rows: the title takes
						// one and this cell the rest.
						cell2.ColumnSpan = maxCellsCountInRow - 1;
					}
				}

				// costructing array's closing bar
				{
					TableRow row0 = new TableRow();
					tblForVector.Rows.AddAt(0, row0);
			
					row0.CssClass = "top_border";

					{
						TableCell cell0 = new TableCell();
						row0.Cells.Add(cell0);

						cell0.ColumnSpan = maxCellsCountInRow;

						{
							Image img = new Image();
							cell0.Controls.Add(img);
							img.ImageUrl = "images/0.gif";
							img.Height = Unit.Pixel(1);
							img.Width = Unit.Pixel(1);
						}
					}
				} //constructing array's closing bar
			}
		}

		/// <summary>
		/// Adds one link cell per command of mbr that affects AffType or both, in SortingCommand's
		/// order.
		/// </summary>
		private void AddCmdLikeLink(TableRow tr, ModelMember mbr, AffectsTo AffType)
		{
			ArrayList commands = this.SortingCommand(mbr);

			foreach (ArrayCommand command  in commands)
			{
				if ((command.affectsToType==AffType) || 
					(command.affectsToType == AffectsTo.Both))
				{
					TableCell cell = new TableCell();
					tr.Cells.Add(cell);

					AddCommandLink(cell, command, mbr);
				}
			}
		}

		private void AddCommandLink(TableCell td, ArrayCommand cmd, ModelMember mbr)
		{
			string url = null;

			// Only these four types produce a link; any other type leaves url null and no cell
			// content is added.
			switch(cmd.type.ToUpper())
			{
				case "ADD":
					url = this.processAddCommand(mbr);
					break;
				case "DELETESILENT":
					url = this.processDeleteSilentCommand(mbr);
					break;
				case "DELETEQUERY":
					url = this.processDeleteQueryCommand(mbr);
					break;
				case "CUSTOM":
					url = processCustomCommand(mbr, (int)cmd.id);
					break;
			}

			if(url != null)
			{
				HyperLink link = new HyperLink();
				td.Controls.Add(link);
				link.Text = cmd.description;
				link.NavigateUrl = url;
				// The link is disabled when the command needs more than the current user's rights;
				// see setRightsOnLink.
				this.setRightsOnLink(ref link, cmd.rights);
			}
		}

		/// <summary>
		/// Returns the member's commands in display order: those with an absolute order first, then
		/// those placed relative to another command, then those with no order. Commands with any
		/// other order type are left out.
		/// </summary>
		private ArrayList SortingCommand(ModelMember mbr)
		{
			ArrayList sort = new ArrayList();
			ArrayList firstOrder  = new ArrayList();
			ArrayList secondOrder = new ArrayList();
			ArrayList lastOrder   = new ArrayList();

			foreach (ArrayCommand ac in mbr.Commands)
			{
				if (ac.order != null)
				{
					switch (ac.order.MemberOrderType)
					{
						case OrderType.Absolut:
							firstOrder.Add(ac);
							break;
						case OrderType.Relative:
							secondOrder.Add(ac);
							break;
					}
				}
				else
				{
					lastOrder.Add(ac);
				}
			}

			//Calculation Absolut Ordering
			while (firstOrder.Count != 0)
			{
				// Each pass picks the smallest AbsoluteOrder left and moves it to the result, so
				// 3, 1, 2 come out as 1, 2, 3; with equal values the earlier one wins because the
				// test is strict.
				int  min = int.MaxValue;					
				int count = -1;
				
				for (int i = 0; i < firstOrder.Count; i++)
				{
					ArrayCommand ac = (ArrayCommand) firstOrder[i];
					if (ac.order.AbsoluteOrder < min)
					{
						min = ac.order.AbsoluteOrder;
						count = i;
					}
				}

				// Reached only when every remaining command has an AbsoluteOrder of int.MaxValue,
				// which the strict test never picks.
				if (min == int.MaxValue || count == -1)
					throw new GenericException("An error ocurred while sorting the Commands.");
				
				sort.Add(firstOrder[count]);
				firstOrder.RemoveAt(count);
			}

			//Calculation Relative Ordering
			bool isEnd = false;
			while (secondOrder.Count != 0 && !isEnd)
			{
				ArrayList retry = new ArrayList();
				for (int i = 0; i < secondOrder.Count; i++)
				{
					ArrayCommand acSecond = (ArrayCommand) secondOrder[i];
					// With no command placed yet, relative commands are added in their given
					// order.
					if (sort.Count != 0)
					{
						int j = 0;
						bool b = false;
						while (j < sort.Count)
						{
							ArrayCommand acOrder = (ArrayCommand) sort[j];
							// A relative command goes right after the command whose id, as a
							// string, equals its RelativeOrder; one not yet placeable is tried
							// again in the next pass.
							if (acSecond.order.RelativeOrder == acOrder.id.ToString())
							{
								if (j >= sort.Count - 1)
									sort.Add(acSecond);
								else
									sort.Insert(j+1, acSecond);

								b = true;
							}
							j++;
						}

						if (b == false)
							retry.Add(acSecond);
					}
					else
					{
						sort.Add(acSecond);
					}
				}

				// When a pass places nothing, the leftovers cannot be placed and go to the end
				// with the unordered commands.
				if (retry.Count == secondOrder.Count)
				{
					isEnd = true;
					lastOrder.AddRange(retry);
				}
				else
				{
					// The held-back commands become the list for the next pass.
					secondOrder = retry;
				}
			}

			//Calculation Ordering with no value
			foreach (ArrayCommand ac in lastOrder)
			{
				sort.Add(ac);
			}

			return sort;
		}

		/// <summary>
		/// Chooses the member whose commands and actions apply: the selected member, or else the
		/// member holding the instance. It adds command buttons, custom action buttons, and one
		/// collapsible report panel per built-in action. nodeData is not read here.
		/// </summary>
		private void DisplayButtons(string nodeData)
		{
			ModelMember membF;
			if(m_member != null)
			{
				membF = m_member;
			}
			else
			{
				membF = m_instance.Member;
			}

			int iTableActionCount = 0;
			this.hCountTableAction.Value = iTableActionCount.ToString();
			
			if(membF != null)
			{
				if(membF.Commands != null)
				{
					// For a selected array member, commands acting on the whole instance are
					// shown; otherwise those acting on the member.
					if(membF.IsArray && m_member != null)
					{
						AddCommand(membF, AffectsTo.ThisInstance);
					}
					else
					{
						AddCommand(membF, AffectsTo.AffectedMember);
					}
				}

				if(membF.Actions != null)
				{
					foreach(Belronor.WiFiOwl.Model.Action act in  membF.Actions)
					{
						if(act.BuiltIn == null)
						{
							string strUrl = processCustomAction(membF, act.id);
							if(strUrl != null)
							{
								HtmlInputButton btn = new HtmlInputButton();

								btn.Style.Add("margin-left", "5px");
								btn.Attributes.Add("class", "button");
								btn.Attributes.Add("value", act.text);
								btn.Attributes.Add("title", act.tooltip);
								btn.Attributes.Add("onclick", strUrl);

								btn.Style.Add("padding-left", "5px");
								btn.Style.Add("padding-right", "5px");
								btn.Style.Add("WIDTH", "100%");

								this.setRightsOnButton(ref btn, act.rights);

								HtmlTableCell td = new HtmlTableCell();
								td.Controls.Add(btn);

								this.trForAction.Cells.Add(td);
							}
 
						}
						else
						{
							string sRTname = null;
							// The method also returns the report template name through sRTname,
							// which keys the template lookup and the session's open or closed
							// state.
							string reportUrl = processCustomBuiltInAction(membF, act.id, ref sRTname);
						
							if (reportUrl != null && reportUrl != string.Empty)
							{
								string tooltip = string.Empty;
								if (act.tooltip != null)
								{
									tooltip += act.tooltip;
								}

								try
								{
									// The template's explanation is appended to the tooltip;
									// failing to open it is only logged, so the panel is still
									// built.
									IReportTemplate rt = RTIndex.openReportTemplate(this.Model, sRTname);
									if (rt != null && rt.Explanation != null)
									{
										tooltip += rt.Explanation;
									}
								}
								catch (Exception ex)
								{
									Belronor.WiFiOwl.CommonTools.Log.writeFailed(LogLevel.Production, string.Concat("Page has raised the exception : ", ex.ToString()));
								}

								HtmlTable tbl = new HtmlTable();
								pnlActionBuiltIn.Controls.Add(tbl);

								// Every element of one panel carries the same counter in its ID
								// (TableAction_n, ImgPick_n, hLabelUrl_n, tdForIframe n, Frame_n,
								// lblCalc_n), so OnActionClick(n) can find the whole group.
								tbl.ID = "TableAction_" + iTableActionCount;
								tbl.Width = "100%";

								HtmlTableRow tr = new HtmlTableRow();
								tbl.Rows.Add(tr);

								HtmlTableCell td = new HtmlTableCell();
								tr.Cells.Add(td);

								Image imgPick = new Image();
								td.Controls.Add(imgPick);
								td.Style.Add("PADDING-LEFT", "10px");
								imgPick.ID = "ImgPick_" + iTableActionCount.ToString();
								imgPick.Style.Add("CURSOR", "HAND");
								imgPick.ToolTip = tooltip;
								imgPick.Attributes.Add("onclick", "OnActionClick(" + iTableActionCount.ToString() + ");");

								td = new HtmlTableCell();
								tr.Cells.Add(td);
								td.Attributes.Add("valign", "center");
								td.NoWrap = true;

								Label lbl = new Label();
								td.Controls.Add(lbl);
								lbl.ID = "LabelMain_" + iTableActionCount.ToString();
								lbl.CssClass = "header0";
								lbl.Text = act.text;
								lbl.Style.Add("CURSOR", "HAND");
								lbl.Attributes.Add("onclick", "OnActionClick(" + iTableActionCount.ToString() + ");");
								lbl.ToolTip = tooltip;

								td = new HtmlTableCell();
								tr.Cells.Add(td);
								td.Attributes.Add("width", "100%");
								HtmlInputHidden lblIframe = new HtmlInputHidden();
								td.Controls.Add(lblIframe);
								lblIframe.ID = "hLabelUrl_" + iTableActionCount.ToString();
								// The report URL is kept in a hidden input; the frame's src is set
								// now only for tech support, otherwise it stays empty and hidden
								// behind "Calculating...".
								lblIframe.Value = reportUrl + "&frame=" + iTableActionCount;

								HtmlTableRow tr2 = new HtmlTableRow();
								tbl.Rows.Add(tr2);

								HtmlTableCell td2 = new HtmlTableCell();
								tr2.Cells.Add(td2);
								td2.ID = "tdForIframe" + iTableActionCount;
								td2.ColSpan = 3;

								HtmlGenericControl Iframe1 = new HtmlGenericControl("iframe");
								td2.Controls.Add(Iframe1);
								Iframe1.ID = "Frame_" + iTableActionCount;
								Iframe1.Attributes.Add("FRAMEBORDER", "0");
								Iframe1.Attributes.Add("WIDTH", "100%");
								Iframe1.Attributes.Add("OnLoad", "OnLoadFrame()");
								if(IsSendToTechSupport)
								{
									Iframe1.Attributes.Add("src", lblIframe.Value);
									Iframe1.Style.Add("height", "100px");
								}


								HtmlGenericControl Lbl_Iframe = new HtmlGenericControl("span");
                                Lbl_Iframe.InnerText = "Calculating...";
								Lbl_Iframe.ID = "lblCalc" + iTableActionCount;
								if(IsSendToTechSupport)
								{
									Lbl_Iframe.Style.Add("display", "none");
								}

								td2.Controls.Add(Lbl_Iframe);
								if(!IsSendToTechSupport)
								{
									Iframe1.Style.Add("display", "none");
								}

								td2.Controls.Add(Iframe1);
							
								//access state from session
								bool bState = act.BuiltIn.openedState;
								// The template's default open state is replaced by a bool stored
								// in the session under the template name, when one is present.
								if(this.Session[sRTname] != null)
								{
									bState = (bool)this.Session[sRTname];
								}
							
								if (bState)
								{
									td2.Style.Add("display", "inline");

									imgPick.Attributes.Add("src", "images/PickUp.gif");
								}
								else
								{
									td2.Style.Add("display", "none");
									imgPick.Attributes.Add("src", "images/PickOut.gif");
								}

								iTableActionCount ++;
							} // if reportUrl != null
						} // else
					} // foreach
					this.hCountTableAction.Value = iTableActionCount.ToString();
				}
			}
				// When there is no member, or the instance sits in an array with no member
				// selected, commands of the class's own members shown without a proxy node become
				// buttons.
				if ((membF == null) || (membF.IsArray == true && m_member == null))
				{
					foreach (ModelMember mbr in this.m_class.AllMembers)
					{
					if (mbr.Commands != null)
					{
						if ( this.Cfg.noProxyTreeItem(this, this.m_instance, mbr) )
						{
						AddCommand(mbr, AffectsTo.ThisInstance);
						}
					}
					}
				}
		}

		/// <summary>
		/// Adds one button per command of mbr that affects AffType or both, in SortingCommand's
		/// order. Unlike AddCommandLink it also handles ADDCUSTOM.
		/// </summary>
		private void AddCommand(ModelMember mbr, AffectsTo AffType)
		{
			ArrayList commands = this.SortingCommand(mbr);

			foreach (ArrayCommand command  in commands)
			{
				string strUri = null;
				if ((command.affectsToType==AffType) || 
					(command.affectsToType == AffectsTo.Both))
				{
					switch(command.type.ToUpper())
					{
						case "ADD":
							strUri = this.processAddCommand(mbr);
							break;
						case "DELETESILENT":
							strUri = this.processDeleteSilentCommand(mbr);
							break;
						case "DELETEQUERY":
							strUri = this.processDeleteQueryCommand(mbr);
							break;
						case "CUSTOM":
						case "ADDCUSTOM":
							strUri = this.processCustomCommand(mbr, (int)command.id);
							break;
					}

					if (strUri != null)
					{
						HtmlInputButton btn = new HtmlInputButton();

						btn.Attributes.Add("class", "button");
						btn.Style.Add("margin-right", "5px");
						btn.Style.Add("padding-left", "5px");
						btn.Style.Add("padding-right", "5px");
						btn.Style.Add("WIDTH", "100%");
						btn.Attributes.Add("value", command.description);
						btn.Attributes.Add("onclick", strUri);
						btn.Attributes.Add("title", command.tooltip);
						this.setRightsOnButton(ref btn, command.rights);
						
						HtmlTableCell cell = new HtmlTableCell();
						cell.Controls.Add(btn);

						this.trForCommand.Cells.Add(cell);
					}
				}
			}
		}

		/// <summary>
		/// Opens the full instance editor for a new element, e.g. ?MemberName=Aps@42 for member Aps
		/// of instance 42.
		/// </summary>
		private string processAddCommand(ModelMember member)
		{
			string script = javascriptNT;
			string url = string.Format(script, "{0}?MemberName={2}@{1}");
			// The template went through one Format, leaving doubled braces that this second Format
			// reduces to single ones, giving javascript:try { parent.navigate('...'); } catch (ex)
			// { }.
			return string.Format(url, SiteLayout.CfgEditInstFull, this.m_instance.Id, member.Name );
		}

		private string processDeleteSilentCommand(ModelMember member)
		{
			string script = javascriptNT;
			// Leads back to this page with action=delete, which Page_Load passes to
			// deleteInstance.
			string url = string.Format(script, "{0}?id={1}&class={2}&action=delete");
			return string.Format(url, SiteLayout.CfgExplorer, this.m_instance.Id, m_class.Name);
		}

		private string processDeleteQueryCommand(ModelMember member)
		{
			string script = navigateScriptTemplate;
			string url = string.Format(script, "{0}?id={1}&class={2}&action=delete");

			url = string.Format(url, SiteLayout.CfgExplorer, this.m_instance.Id, m_class.Name);
			// The navigate script runs only after the user confirms; navigateScriptTemplate has no
			// "javascript:" prefix because it is embedded here.
			return string.Format("javascript:if(window.confirm('Are you sure you want to delete this object from Configuration?')) {{ {0} }}", url);

		}

		/// <summary>
		/// Return JavaScript instruction to jump to customized page
		/// </summary>
        /// <remarks>
        ///  Return string "javascript:try { parent.navigate('SomeClassSpecificURL'); } catch(ex) {}"
        /// </remarks>
		/// <param name="member">Member contains command element</param>
		/// <param name="id">Value of ID attribute in command element</param>
		/// <returns></returns>
		private string processCustomCommand(ModelMember member, int id)
		{
			// Unless a class and id below replace it, the script opens wiFiSorryPage.aspx; this
			// holds for classes not listed and for CiscoAccessPoint ids other than 1.
			string script = javascriptNT;
			string url = string.Format(script, "{0}?parentId={1}&class={2}");
			url = string.Format(url, "wiFiSorryPage.aspx", this.m_instance.Id, m_class.Name);

			string script2 = string.Empty;


			// Listed classes other than CiscoAccessPoint throw for an id they do not know.
			switch(m_class.Name)
			{
				case "OrganizationalUnit":
				case "Organization":
                    
					switch(id)
					{
						case 1:
							script2 = javascriptNT;
							url = string.Format(script2, "{0}?idOwner={1}");
							url = string.Format(url, SiteLayout.AddSite, this.m_instance.Id);
							break;
						case 2:
							script2 = javascriptNT;
							url = string.Format(script2, "{0}?id={1}");
							url = string.Format(url, SiteLayout.MoveOU, this.m_instance.Id);
							break;
						case 3:
							script2 = navigateScriptTemplate;
							url = string.Format(script2, "{0}?id={1}&class={2}&action=deleteCustom");
							url = string.Format(url, SiteLayout.DeleteOU, this.m_instance.Id, m_class.Name);
							url = string.Format("javascript:if(window.confirm('Are you sure you want to delete this object from Configuration?')) {{ {0} }}", url);
							break;
						default:
							throw new GenericException("Invalid command id={0} for class {1}",id ,m_class.Name);
					}
					break;
				
				case "Site":
					string scriptQuestion = null;
					script2 = javascriptNT;
					url = string.Format(script2, "{0}?id={1}&class={2}");
					switch (id)
					{
						case 2:
							scriptQuestion = SiteLayout.UpdateSite;
							url = string.Format(url, scriptQuestion, this.m_instance.Id, m_class.Name);
							break;
						case 3:
							scriptQuestion = SiteLayout.InspectSite;
							url = string.Format(url, scriptQuestion, this.m_instance.Id, m_class.Name);
							break;
						case 4:
							script2 = javascriptNT;
							url = string.Format(script2, "{0}?id={1}");
							scriptQuestion = SiteLayout.MoveOU;

							url = string.Format(url, scriptQuestion, this.m_instance.Id);
							break;
						case 5:
							script2 = navigateScriptTemplate;
							url = string.Format(script2, "{0}?id={1}");
							scriptQuestion = SiteLayout.DeleteSite;

							url = string.Format(url, scriptQuestion, this.m_instance.Id);
							url = string.Format("javascript:if(window.confirm('Are you sure you want to delete this object from Configuration?')) {{ {0} }}", url);
							break;
						default:
							throw new GenericException("Invalid command id={0} for class {1}",id ,m_class.Name);   
								
					}
					break;

				case "CiscoAccessPoint":
					switch(id)
					{
						case 1:
							script2 = javascriptNT;
							url = string.Format(script2, "{0}?MemberName={2}@{1}&action=addCustom");
							url = string.Format(url, SiteLayout.CfgEditInstFull, this.m_instance.Id, member.Name);
							break;
					}
					break;
				case "AlertReceiver":
					switch (id)
					{
						case 2:
							script2 = navigateScriptTemplate;
							// Returns to this page with action=deleteAR, which Page_Load handles
							// through deleteInstance like delete.
							url = string.Format(script2, "{0}?id={1}&action=deleteAR");
							url = string.Format(url, SiteLayout.CfgExplorer, this.m_instance.Id);
							script2 = "javascript:if(window.confirm('Are you sure you want to delete this object from Configuration?')) {{ {0} }}";
							url = string.Format(script2, url);
							break;
						default:
							throw new GenericException("Invalid command id={0} for class {1}", id, m_class.Name);
					}
					break;

			}
		
			return url;  
		}

		/// <summary>
		/// Maps class and action id to a BuiltInReport.aspx URL with _s as the instance id and _rt
		/// as the template name, and returns that name through sRTname. Returns null when a member
		/// is selected and throws for an unknown class or id.
		/// </summary>
		private string processCustomBuiltInAction(ModelMember member, string id, ref string sRTname)
		{
			if(m_member != null) return null;

			string url = string.Empty;

			switch(m_class.Name)
			{
				case "Organization":
					switch (id)
					{
						case "1":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=OULastErrors$OULastErrors";
							sRTname = "OULastErrors$OULastErrors";
							break;
						case "2":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=OUWiFidev$OUWiFidev";
							sRTname = "OUWiFidev$OUWiFidev";
							break;
						case "3":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=OUAgents$OUAgents";
							sRTname = "OUAgents$OUAgents";
							break;

						case "4":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=OUAPActivity$OUAPActivity";
							sRTname = "OUAPActivity$OUAPActivity";
							break;
						case "5":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=OrgAssociations$OrgAssociations";
							sRTname = "OrgAssociations$OrgAssociations";
							break;
						default:
							throw new GenericException("Invalid action with id={0} for class {1} ", id, m_class.Name);
					}
					break;

				case "OrganizationalUnit":
					switch (id)
					{
						case "1":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=OULastErrors$OULastErrors";
							sRTname = "OULastErrors$OULastErrors";
							break;
						case "2":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=OUWiFidev$OUWiFidev";
							sRTname = "OUWiFidev$OUWiFidev";
							break;
						case "3":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=OUAgents$OUAgents";
							sRTname = "OUAgents$OUAgents";
							break;

						case "4":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=OUAPActivity$OUAPActivity";
							sRTname = "OUAPActivity$OUAPActivity";
							break;
						default:
							throw new GenericException("Invalid action with id={0} for class {1} ", id, m_class.Name);
					}
					break;

				case "Site":
					switch (id)
					{
						case "1":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=SitesLastErrors$SitesLastErrors";
							sRTname = "SitesLastErrors$SitesLastErrors";
							break;
						case "2":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=SitesWiFiDev$SitesWiFiDev";
							sRTname = "SitesWiFiDev$SitesWiFiDev";
							break;
						case "3":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=SitesAPActivity$SitesAPActivity";
							sRTname = "SitesAPActivity$SitesAPActivity";
							break;
						case "4":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=Associations$Associations";
							sRTname = "Associations$Associations";
							break;
						default:
							throw new GenericException("Invalid action with id={0} for class {1} ", id, m_class.Name);
					}
					break;

				case "VlanInterface":
				case "VlanInterface2":
					switch (id)
					{
						case "1":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=VLanIntMoreInfo";
							sRTname = "VLanIntMoreInfo";
							break;
						default:
							throw new GenericException("Invalid action with id={0} for class {1} ", id, m_class.Name);
					}
					break;

				case "VLAN":
					switch (id)
					{
						case "1":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=VLanAPs";
							sRTname = "VLanAPs";
							break;
						default:
							throw new GenericException("Invalid action with id={0} for class {1} ", id, m_class.Name);
					}
					break;

				case "CiscoAccessPoint":
				case "BasicAccessPoint":
				case "AccessPoint":
					switch (id)
					{
						case "1":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=APTimestamps$APTimestamps";
							sRTname = "APTimestamps$APTimestamps";
							break;

						case "2":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=APActivity$APActivity";
							sRTname = "APActivity$APActivity";
							break;
						case "4":
							// Only CiscoAccessPoint and AccessPoint get this report; for
							// BasicAccessPoint the URL stays empty and DisplayButtons builds no
							// panel.
							if(m_class.Name != "CiscoAccessPoint" && m_class.Name != "AccessPoint") break;
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=CiscoAPAssociations$CiscoAPAssociations";
							sRTname = "CiscoAPAssociations$CiscoAPAssociations";
							break;
						case "5":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=APCurrentState$APCurrentState";
							sRTname = "APCurrentState$APCurrentState";
							break;
						case "6":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=APLastErrors$APLastErrors";
							sRTname = "APLastErrors$APLastErrors";
							break;
						default:
							throw new GenericException("Invalid action with id={0} for class {1} ", id, m_class.Name);
					}
					break;


                case "WiFiClient":
					switch (id)
					{
						case "1":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=WiFiClientsTimestamps$WiFiClientsTimestamps";
							sRTname = "WiFiClientsTimestamps$WiFiClientsTimestamps";
							break;
						case "3":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=WiFiClientLastErrors$WiFiClientLastErrors";
							sRTname = "WiFiClientLastErrors$WiFiClientLastErrors";
							break;
						case "4":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=CurrentAPAssociation$CurrentAPAssociation";
							sRTname = "CurrentAPAssociation$CurrentAPAssociation";
							break;
						default:
							throw new GenericException("Invalid action with id={0} for class {1} ", id, m_class.Name);
					}
					break;

                case "Agent":
					switch (id)
					{
						case "3":
							url = "BuiltInReport.aspx?_s=" + m_instance.Id +"&_rt=AgentStatus";
							sRTname = "AgentStatus";
							break;
						default:
							throw new GenericException("Invalid action with id={0} for class {1} ", id, m_class.Name);
					}
					break;
				default:
					throw new GenericException("Invalid action with id={0} for class {1} ", id, m_class.Name);
			}
			return url;

		}

		/// <summary>
		/// Maps class and action id to a navigation script for an action button. Returns null when
		/// a member is selected, throws for an unknown id of a listed class, and returns the empty
		/// string for other classes and ids.
		/// </summary>
		private string processCustomAction(ModelMember member, string id)
		{
			if(m_member != null) return null;
			
			string url = string.Empty;

			string script2 = string.Empty;

            switch (m_class.Name)
			{
                case "Organization":
					switch (id)
					{
						case "7":
							script2 = javascriptNT;
							url = string.Format(script2, "{0}");
							url = string.Format(url, SiteLayout.License);
							break;
						default:
							throw new GenericException("Invalid action with id={0} for class {1} ", id, m_class.Name);
					}
					break;
                case "Agent":
                    switch (id)
					{
						case "1":
							script2 = javascriptNT;
							url = string.Format(script2, "{0}?id={1}");
							url = string.Format(url, SiteLayout.AgentLogs, this.m_instance.Id);
							break;
						case "2":
							script2 = javascriptNT;
							url = string.Format(script2, "{0}?id={1}");
							url = string.Format(url, SiteLayout.DeployUndeploy, this.m_instance.Id);
							break;
						default:
							throw new GenericException("Invalid action with id={0} for class {1} ", id, m_class.Name);
					}
					break;
				case "AlertReceiver":
					switch (id)
					{
						case "1":
							script2 = javascriptNT; 
							url = string.Format(script2, "{0}?idAR={1}");
							url = string.Format(url, SiteLayout.ARManager, this.m_instance.Id);
							break;
						default:
							throw new GenericException("Invalid action with id={0} for class {1} ", id, m_class.Name);
					}
					break;
				case "WiFiClient":
					switch (id)
					{
						case "2":
							script2 = javascriptNT;
							url = string.Format(script2, "{0}?id={1}");
							url = string.Format(url, SiteLayout.Ap2WcAssoc, this.m_instance.Id);
							break;
						default:
							throw new GenericException("Invalid action with id={0} for class {1} ", id, m_class.Name);
					}
					break;
                    default:
                        // The default branch matches any class that IsInstanceOfClass reports for
                        // BasicAccessPoint, not only that class name.
                        if(m_class.IsInstanceOfClass("BasicAccessPoint") && id == "3")
                        {
                            url = string.Format(string.Format(javascriptNT, "{0}?id={1}&mode=ap2wc"), SiteLayout.Ap2WcAssoc, this.m_instance.Id);
                        }

                        if (m_class.IsInstanceOfClass("BasicAccessPoint") && id == "7")
                        {
                            script2 = javascriptNT;
                            // Reopens this page with innerPage=APMonitoringStatus, so Page_Load
                            // loads that control in place of the editor.
                            url = string.Format(script2, "{0}?id={1}&innerPage={2}");
                            url = string.Format(url, SiteLayout.CfgExplorer, this.m_instance.Id, "APMonitoringStatus");
                        }
                    break;
			}
		
			return url;  
		}

		/// <summary>
		/// Rights map to 0 for Unprivileged and 1 for anything else. A button stays enabled when
		/// its required value is at least the user's, so an administrator (0) can use every button
		/// and any other user (1) only those not marked Unprivileged.
		/// </summary>
		private void setRightsOnButton(ref HtmlInputButton btn, Rights Rights)
		{
			if(ConvertToInt(Rights) >= ConvertToInt(this.GetCurrentRights()))
				btn.Disabled = false;
			else
				btn.Disabled = true;
		}

		private void setRightsOnLink(ref HyperLink hplnk, Rights Rights)
		{
			if(ConvertToInt(Rights) >= ConvertToInt(this.GetCurrentRights()))
				hplnk.Enabled = true;
			else
				hplnk.Enabled = false;
		}

		/// <summary>
		/// Starts enabled, then disables the button when any member named in vectorEmptyList has no
		/// instance or any member named in vectorNonEmptyList has one.
		/// </summary>
		private void DisabledIf(ref HtmlInputButton btn, DisableIf disbl)
		{
 			btn.Disabled = false;

			for(int i = 0; i < disbl.vectorEmptyList.Count; i++)
			{
				ModelMember mem = this.m_class.AllMembers[disbl.vectorEmptyList[i].ToString()];
				Instance inst =	this.Cfg.getMemberInstance(this,this.m_instance, mem);
				if(inst == null) btn.Disabled = true; 
			}

			for(int j = 0; j < disbl.vectorNonEmptyList.Count; j++)
			{
				ModelMember mem = this.m_class.AllMembers[disbl.vectorNonEmptyList[j].ToString()];
				Instance inst =	this.Cfg.getMemberInstance(this,this.m_instance, mem);
				if(inst != null) btn.Disabled = true; 
			}
		}

		/// <summary>
		/// Only a session account whose status is Administrator maps to Unprivileged, the lower
		/// value; no account or any other status gives Visitor.
		/// </summary>
		private Rights GetCurrentRights()
		{
			if (this.Session["Acount"] == null) return Rights.Visitor;
			if (((IUserly)this.Session["Acount"]).status.ToString() == "Administrator") return Rights.Unprivileged;
			return Rights.Visitor;
		}
		private int ConvertToInt(Rights rights)
		{
			int iRight = -1;
			switch(rights)
			{
				case Rights.Unprivileged:
					iRight = 0;
					break;
				case Rights.Visitor:
					iRight = 1;
					break;
					default:
						iRight = 1;
						break;
			}
			return iRight;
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnSave.Click +=new System.EventHandler(this.btnSave_Click);
			this.btnRefresh.Click +=new System.EventHandler(this.btnRefresh_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// The current selection, set in Page_Load and temporarily switched per element in
		/// AddLinksForVector; every process* method reads m_instance and m_class.
		/// </summary>
		private ModelClass m_class = null;
		private ModelMember m_member = null;
		private Instance m_instance = null;
		private InstanceEditor m_ie = null;
		
		/// <summary>
		/// Milliseconds; Page_Load replaces it with a third of the session timeout.
		/// </summary>
		public string sessionTimeOut = "300000";

		private bool m_isSendToTechSupport = false;

		/// <summary>
		/// Is page has to do some specific action before page is closed
		/// </summary>
		public string CheckerInitJS = "";
		private const string checkVariableName = "beforeUnloadChecker";

        /// <summary>
        /// Meant for two string.Format passes: the first inserts a URL pattern and halves the
        /// braces, the second fills the pattern's placeholders and leaves single braces.
        /// </summary>
        private const string navigateScriptTemplate = "try {{{{ parent.navigate('{0}'); }}}} catch (ex) {{{{ }}}}";
        private const string javascriptNT = "javascript:try {{{{ parent.navigate('{0}'); }}}} catch (ex) {{{{ }}}}";

		/// <summary>
		/// Each call appends one script line registering the element with the beforeUnloadChecker
		/// object.
		/// </summary>
		public void AddInput(string clientId)
		{
			CheckerInitJS += string.Format("    {0}.AddInput(window.document.all['{1}']);\r\n", checkVariableName, clientId);
		}
		public void AddSelect(string clientId, bool isCheckSelected)
		{
			CheckerInitJS += string.Format("    {0}.AddSelect(window.document.all['{1}'], {2});\r\n", checkVariableName, clientId, isCheckSelected? "true": "false");
		}

        /// <summary>
        /// Build the left tree 
        /// </summary>
		class CfgTreeBuilder
		{
			/// <summary>
			/// Fills the tree starting from the root instances; child nodes come from recursion
			/// over member instances.
			/// </summary>
			public static void build (ICfgContext ctx, Microsoft.Web.UI.WebControls.TreeView tree)
			{			
				addInstancesToTreeViewXml(ctx, tree.Nodes, ctx.Cfg.getRootInstancesEx(ctx));
			}

			public static string buildIconUrl (ModelClass cls)
			{
				if(cls.Icon == null) return null;
				return "images/icons/" + cls.Icon;
			}

			/// <summary>
			/// Adds a node per instance keyed Class&amp;Id, then a child per editable,
			/// non-primitive member qualified by attribute. Array members recurse into their
			/// elements; other members get a single leaf node.
			/// </summary>
			private static void addInstancesToTreeViewXml (ICfgContext ctx, TreeNodeCollection nodes, Instance[] instances)
			{
				foreach(Instance inst in instances)
				{
					Attributes attr = inst.getAttributes(ctx);
					string description = attr.Description;

					TreeNode node = new TreeNode();
					nodes.Add(node);

					node.Text = HttpUtility.HtmlEncode(attr.DisplayAs).Replace("  ", " &nbsp;");
					node.ToolTip = (description == null) ? inst.Class.Explanation : Str.concat(inst.Class.Explanation, description, "\n");
					node.NavigateUrl = string.Format("{0}?id={1}", SiteLayout.CfgExplorer, inst.Id);
					node.Target = "_top";
					node.NodeData = string.Format("{0}&{1}", inst.Class.Name, inst.Id);
					node.ImageUrl = buildIconUrl(inst.Class);

					foreach(ModelMember mem in inst.Class.AllMembers)
					{
						if(mem.DefinitionType == MemberDefinitionType.QualifiedByAttribute && !mem.notEditable && !mem.IsPrimitive)
						{
							Instance[] memInst = ctx.Cfg.getMemberInstances(ctx, inst, mem);

							if(mem.IsArray)
							{									
								TreeNodeCollection arrayNodes = node.Nodes;

								// Unless the model asks for no proxy, an array gets a middle node
								// titled with its count, e.g. "Aps (3)", keyed Class&Id&Member,
								// and the elements hang below it.
								if(!ctx.Cfg.noProxyTreeItem(ctx, inst,mem))
								{
									TreeNode memNode = new TreeNode();
									arrayNodes.Add(memNode);

									arrayNodes = memNode.Nodes;
									memNode.Text = HttpUtility.HtmlEncode(string.Format("{0} ({1})", mem.Title, memInst.Length));
									memNode.ToolTip = Str.concat(mem.Explanation, "'" + mem.Class.Name + "' is: " + mem.Class.Explanation, "\n");
									memNode.NavigateUrl = string.Format("{0}?id={1}&member={2}", SiteLayout.CfgExplorer, inst.Id, mem.Name);
									memNode.Target = "_top";
									memNode.NodeData = string.Format("{0}&{1}&{2}", inst.Class.Name, inst.Id, mem.Name);

									if (mem.Icon!=null && mem.Icon!=String.Empty )
										memNode.ImageUrl = "images/icons/" + mem.Icon;
									else
										memNode.ImageUrl = buildIconUrl(mem.Class);
									
								}
								addInstancesToTreeViewXml(ctx, arrayNodes, memInst);
							}
							else if(memInst.Length > 0)
							{
								writeCompositeMember(ctx, node.Nodes, mem, memInst[0]);
							}
							else
							{
								writeCompositeMember(ctx, node.Nodes, mem, null);
							}
						}
					}
				}
			}

			/// <summary>
			/// Adds a leaf node for a single-valued member: it links to the instance when there is
			/// one, or shows "NONE" and links to the explorer's default page.
			/// </summary>
			private static void writeCompositeMember(ICfgContext ctx, TreeNodeCollection nodes, ModelMember member, Instance instance)
			{
				TreeNode node = new TreeNode();
				nodes.Add(node);

				string displayAs = null;
				string description = null;
				if(instance != null)
				{
					Attributes attr = ctx.Cfg.getAttributes(ctx, instance);
					displayAs = attr.DisplayAs;
					description = attr.Description;
					node.NodeData = string.Format("{0}&{1}", member.Class.Name, instance.Id);
					node.NavigateUrl = string.Format("{0}?class={1}&id={2}", SiteLayout.CfgExplorer, member.Class.Name, instance.Id);
				}
				else
				{
					displayAs = "NONE";
					node.NavigateUrl = SiteLayout.CfgExplorer;
				}
				node.Text = HttpUtility.HtmlEncode(Str.concat(displayAs, member.Name, "-"));
				node.Target = "_top";
				node.ImageUrl = buildIconUrl(member.Class);

				string toolTip = Str.concat(member.Explanation, description, "\n");
				// The tooltip is set only when the joined text is not null.
				if(toolTip != null) node.ToolTip = toolTip;
			}
		}
	}
}
