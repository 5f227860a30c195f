/*
 * Lists every access point grouped under its site in a table. Each row holds an explorer link, a
 * monitoring checkbox, an ownership dropdown and a delete button, and the first row of each site
 * also gets a site link and an "Add New AP" button. Page_Load rebuilds the whole table on every
 * request, postbacks included. The dynamic controls keep stable IDs that embed the instance id, so
 * ASP.NET can raise their change events after Load. The change handlers parse that id back, check
 * write access and the monitoring quota, and update one attribute. PreRender then disables
 * unchecked boxes once the quota is full, using a monitored-AP count cached for the request.
 */
namespace Belronor.WiFiOwl.UI.Status
{
	using System;
	using System.Collections;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using Belronor.WiFiOwl.Config;
	using Belronor.WiFiOwl.Model;

	using Belronor.WiFiOwl.CommonTools;
	using Belronor.WiFiOwl.Utils;
	using Attribute = Belronor.WiFiOwl.Config.Attribute;

	/// <summary>
	/// Page to represent basic Access Point's info
	/// </summary>
	public class APStatusPage : GenericPage
	{
		/// <summary>
		/// Holds the checkboxes created during this request so PreRender can enable or disable
		/// them.
		/// </summary>
		protected System.Collections.ArrayList m_monitoringStatusCheckBoxs = new ArrayList();
		/// <summary>
		/// Caches the monitored-AP count within one request. Page_Load and checkBox_CheckedChanged
		/// clear the flag so the next read recounts.
		/// </summary>
		bool isAPMonitoriedCountValid = false;
		int APMonitoriedCount = 0;

		protected TextBox txtException;
		protected Panel pnlException;
		protected Button ButtonBack;
		protected Table tbl_report;
		protected HtmlGenericControl divTable;

		/// <summary>
		/// A traversal builder that adds each visited instance castable to the given class to the
		/// ArrayList passed as data. It returns that same list, so every visit appends to one
		/// collection.
		/// </summary>
		public class cls2 : ICfgBuilder
		{
			public ModelClass _clsName;

			public cls2(ModelClass sClassName)
			{
				_clsName = sClassName;
			}


			#region ICfgBuilder Members

			object ICfgBuilder.enterInstance(ICfgContext ctx, Instance inst, object alist)
			{
				if (inst.castTo(_clsName))
					((ArrayList)alist).Add(inst);
				return alist;
			}

			void ICfgBuilder.leaveInstance(ICfgContext ctx, Instance inst, object ownerData, object data)
			{
			}

			object ICfgBuilder.enterMember(ICfgContext ctx, Instance inst, ModelMember member, object instData)
			{
				return instData;
			}

			void ICfgBuilder.leaveMember(ICfgContext ctx, Instance inst, ModelMember member, object instData, object memberData)
			{
			}

			#endregion

		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			isAPMonitoriedCountValid = false;

			int enter_tick;
			Log.writeStart(out enter_tick, LogLevel.UiManagement, "Start Page loading...");

			m_monitoringStatusCheckBoxs.Clear();

			try
			{
				Instance root = Cfg.getRootInstance(this);
				ModelClass clsOrg = Model.ModelClasses["Organization"];
				ModelMember memberSites = clsOrg.ClassMembers["Sites"];
				string currentSiteName = "";

				ArrayList siteList = new ArrayList();
				// Rows are grouped in the order the traversal yields sites. A site with no access
				// points produces no row.
				Cfg.traverse(this, root, new cls2(Model.ModelClasses["Site"]), siteList);

				for (int i = 0; i < siteList.Count; i++)
				{
					ModelClass clsSite = Model.ModelClasses["Site"];
					ModelMember memberAP = clsSite.ClassMembers["AccessPoints"];
					Instance site = (Instance)siteList[i];
					Instance[] apl = Cfg.getMemberInstances(this, site, memberAP);
					int site_id = site.Id;
					Attributes attrSite = Cfg.getAttributes(this, site);
					string site_name = attrSite.DisplayAs;

					for (int j = 0; j < apl.Length; j++)
					{
						TableRow row = new TableRow();
						row.Style.Add("HEIGHT", "2em");
						// j odd gives zebra1 and j even gives zebra0. Because j restarts at 0 for
						// every site, each site's first row is zebra0.
						if (j != (j / 2) * 2)
							row.CssClass = "zebra1";
						else
							row.CssClass = "zebra0";

						TableCell cell7 = new TableCell();
						TableCell cell8 = new TableCell();

						// Sites are told apart by display name, so only the first access point row
						// of each site gets the site link and the "Add New AP" button.
						if (site_name != currentSiteName)
						{
							HtmlAnchor linkSite = new HtmlAnchor();
							linkSite.Target = "_parent";
							linkSite.HRef = SiteLayout.CfgExplorer + "?id=" + site_id.ToString();
							linkSite.InnerText = site_name;
							cell7.Controls.Add(linkSite);

							currentSiteName = site_name;

							HtmlInputButton buttonAddNewAP = new HtmlInputButton();
							buttonAddNewAP.Value = "Add New AP";

							// Argument order is {2}@{1}: site 12 yields
							// "MemberName=AccessPoints@12".
							string str = String.Format("javascript:parent.navigate('{0}?MemberName={2}@{1}&action=add&BackPage=APStatusPage.aspx');",
								SiteLayout.CfgEditInstFull, site_id, "AccessPoints");

							buttonAddNewAP.Attributes.Add("onclick", str);
							buttonAddNewAP.Attributes.Add("class", "button");
							buttonAddNewAP.ID = "Button0_" + i.ToString() + "_" + j.ToString();

							cell8.Controls.Add(buttonAddNewAP);
						}

						row.Cells.Add(cell7);
						row.Cells.Add(cell8);

						TableCell cell0 = new TableCell();

						HtmlAnchor periodiclink = new HtmlAnchor();
						periodiclink.Target = "_parent";

						int key = apl[j].Id;
						periodiclink.HRef = SiteLayout.CfgExplorer + "?id=" + key.ToString();
						// attrSite is reused here to hold the access point's attributes, not the
						// site's.
						attrSite = apl[j].getAttributes(this);
						string s = attrSite.DisplayAs;
						periodiclink.InnerText = s;
						cell0.Controls.Add(periodiclink);

						row.Cells.Add(cell0);

						TableCell cell1 = new TableCell();

						bool monitoringStatusBool = Int32.Parse(attrSite["MonitoringStatus"].Value) == 0 ? false : true;
						CheckBox cb = new CheckBox();
						cb.Checked = monitoringStatusBool;
						// The handlers split the ID on '_' and take the second part. For example,
						// "monitoringStatus_42" maps back to instance 42, and the same holds for
						// "ownership_42".
						cb.ID = String.Format("monitoringStatus_{0}", key);
						// AutoPostBack makes every tick post back at once, so the rebuilt control
						// raises CheckedChanged after Load.
						cb.AutoPostBack = true;
						cb.CheckedChanged += new System.EventHandler(checkBox_CheckedChanged);
						m_monitoringStatusCheckBoxs.Add(cb);

						cell1.Controls.Add(cb);
						row.Cells.Add(cell1);

						TableCell cell3 = new TableCell();
						ModelMember _mmb = Model.ModelClasses["BasicAccessPoint"].AllMembers["Ownership"];
						string val_ = attrSite[_mmb].Value;
						// A missing ownership value falls back to the member's default.
						// Int32.Parse then throws on a non-numeric value, which sends the page to
						// the error panel.
						if (val_ == null)
							val_ = _mmb.DefaultListValue;
						int val = Int32.Parse(val_);

						DropDownList lst = new DropDownList();
						lst.ID = String.Format("ownership_{0}", key);
						foreach (ListElement el in _mmb.ListValues)
						{
							ListItem l = new ListItem(el.elementDisplay, el.elementValue);
							if (val_ != "" && val_ == el.elementValue)
								l.Selected = true;
							lst.Items.Add(l);
						}
						lst.AutoPostBack = true;
						lst.SelectedIndexChanged += new System.EventHandler(lst_SelectedIndexChanged);
						cell3.Controls.Add(lst);
						row.Cells.Add(cell3);

						TableCell cell9 = new TableCell();
						HtmlInputButton buttonDeleteAP = new HtmlInputButton();
						buttonDeleteAP.Value = "Delete AP";
						const string templateEditAP = "javascript:parent.navigate('{0}?id={1}&class={2}&action=delete&BackPage=APStatusPage.aspx');";
						string _js = string.Format(templateEditAP, SiteLayout.CfgExplorer, key, "AccessPoint");
						// The delete navigation runs only if the user accepts the confirmation
						// dialog.
						buttonDeleteAP.Attributes.Add("onclick", 
							String.Format(@"if(window.confirm('Are you sure you want to delete this object from the Configuration?')) {0}", _js));
						buttonDeleteAP.Attributes.Add("class", "button");
						cell9.Controls.Add(buttonDeleteAP);
						row.Cells.Add(cell9);


						tbl_report.Rows.Add(row);
					}
				}
			}
			catch (Exception ex)
			{
				Log.writeFailed(LogLevel.Error, "Page failed with the exception: " + ex.ToString());
				txtException.CssClass = "errorsmsg";
				txtException.Text = ex.Message;
				pnlException.Visible = true;
				return;
			}

			Log.writeOk(enter_tick, LogLevel.UiManagement, "End Page loading.");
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
			this.ButtonBack.Click += new System.EventHandler(this.ButtonBack_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.APStatusPage_PreRender);
		}
		#endregion

		private void ButtonAddNewAP_Click(object sender, System.EventArgs e)
		{
		}

		private void ButtonBack_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.UiManagement, "Button 'ButtonBack' was pressed.");

			Response.Redirect("wiFiDefault.aspx");
		}

		/// <summary>
		/// Returns the cached count when valid. Otherwise it counts BasicAccessPoint instances with
		/// a positive MonitoringStatus and stores the result.
		/// </summary>
		private int getCountOfMonitoriedAP()
		{
			if (isAPMonitoriedCountValid)
			{
				return APMonitoriedCount;
			}

			int monitoriedAPCount = 0;
			Instance[] _bapArray = Cfg.getClassInstances(this, this.Model.ModelClasses["BasicAccessPoint"], false);
			foreach (Instance _bap in _bapArray)
			{
				Attributes _bapAttrs = _bap.getAttributes(this);
				bool _monitoingStatus = Int32.Parse(_bapAttrs["MonitoringStatus"].Value) > 0;
				if (_monitoingStatus)
				{
					monitoriedAPCount++;
				}
			}
			APMonitoriedCount = monitoriedAPCount;
			isAPMonitoriedCountValid = true;
			return monitoriedAPCount;
		}

		/// <summary>
		/// Example: quote 5 with 5 monitored is full, quote 5 with 4 monitored is not, and a quote
		/// of -1 is never full.
		/// </summary>
		private bool isLicenseFull()
		{
			int _monitoriedAPCount = getCountOfMonitoriedAP();
			if (Utils.TechSupport.LicenseInf.Quote != -1 && Utils.TechSupport.LicenseInf.Quote <= _monitoriedAPCount)
			{
				return true;
			}

			return false;
		}

		private void checkBox_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				CheckBox cb = (CheckBox)sender;
				int _id = Int32.Parse(cb.ID.Split("_".ToCharArray())[1]);
				Instance ap = this.Cfg.getInstance(this, _id);
				Attributes oldAttrs = ap.getAttributes(this);

				bool monitoingStatus = Int32.Parse(oldAttrs["MonitoringStatus"].Value) > 0;

				// Nothing to do when the posted state already matches the stored value.
				if (monitoingStatus == cb.Checked)
				{
					return;
				}

				// Unchecking is allowed even when the quota is full, but checking is refused then.
				// Refusals and read-only users get the checkbox reset to the stored state.
				if (AccessLevel != AccessLevelWrite || (cb.Checked && isLicenseFull()))
				{
					cb.Checked = monitoingStatus;
					return;
				}

				Attributes newAttr = new Attributes(this.Model.ModelClasses["BasicAccessPoint"]);
				newAttr.Add(new Attribute(newAttr.Class.AllMembers["MonitoringStatus"],cb.Checked ? "1" : "0"));
				bool isProblemFromModifiableEntity = false;
				this.Cfg.updateAttributes(this, ap, newAttr, out isProblemFromModifiableEntity);
				// Invalidates the cache so PreRender recounts, including this change.
				isAPMonitoriedCountValid = false;
			}
			catch (Exception )
			{
			}
		}

		/// <summary>
		/// Runs after the change handlers, so it sees their updates.
		/// </summary>
		private void APStatusPage_PreRender(object sender, System.EventArgs e)
		{
			try
			{
				foreach (CheckBox cb in m_monitoringStatusCheckBoxs)
				{
					// Checked boxes stay enabled so monitoring can always be turned off. With
					// quote 3 and 3 monitored, every unchecked box is disabled.
					cb.Enabled = cb.Checked || !isLicenseFull();
				}
			}
			catch (Exception )
			{
			}
		}

		/// <summary>
		/// Same ID parsing as the checkbox handler. An unchanged value is ignored, and read-only
		/// users get the stored ownership reselected.
		/// </summary>
		private void lst_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				DropDownList lst = (DropDownList)sender;
				int _id = Int32.Parse(lst.ID.Split("_".ToCharArray())[1]);
				Instance ap = this.Cfg.getInstance(this, _id);
				Attributes attrs = ap.getAttributes(this);
				if (attrs["Ownership"].Value == lst.SelectedValue)
					return;
				if (AccessLevel != AccessLevelWrite)
				{
					lst.SelectedValue = attrs["Ownership"].Value;
					return;
				}
				// Only Ownership is sent, built against the WiFiObject class. Errors are swallowed
				// just as in the checkbox handler.
				Attributes newAttrs = new Attributes(this.Model.ModelClasses["WiFiObject"]);
				newAttrs.Add(new Attribute(newAttrs.Class.AllMembers["Ownership"], lst.SelectedValue));
				bool isProblemFromModifiableEntity = false;
				this.Cfg.updateAttributes(this, ap, newAttrs, out isProblemFromModifiableEntity);
			}
			catch (Exception )
			{
			}
		}
	}
}
