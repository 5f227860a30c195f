/*
 * Builds an edit form for one configuration instance, or for a new instance of a chosen class, and
 * writes the entered values back to the configuration. Page_Load calls DrawControls on every
 * request. DrawControls finds the attribute source, fills the class dropdown through
 * initClassArea, and adds one table row per model member. Each control ID is a three-letter prefix
 * plus the member name. gatherMemberValues strips that prefix from the last control of each row to
 * map the value back to its member. getAttributes, addNew and Save each gather the values into a
 * fresh Attributes object and run checkValid. Save also sends the row version captured at first
 * render, so updateAttributes can detect a concurrent change. Ctx, IsEdit and either Instance or
 * MbrCls, BaseCls or Attrs must be set before Load, because rendering reads them then.
 */
namespace Belronor.WiFiOwl.UI.Cfg
{
	using System;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Collections;

	using Belronor.WiFiOwl.Config;
	using Belronor.WiFiOwl.Model;

	using Belronor.WiFiOwl.CommonTools;

	using Attribute = Belronor.WiFiOwl.Config.Attribute;
	using Type = Belronor.WiFiOwl.Model.Type;

	/// <summary>
	///		Summary description for InstanceEditor.
	/// </summary>
	public class InstanceEditor : System.Web.UI.UserControl
	{
		/// <summary>
		/// This exception will be raised while saving current config instance, if prev version of this instance was suddenly changed by another process
		/// </summary>
		public class RecordChangedException : Belronor.WiFiOwl.Utils.GenericException
		{
			/// <summary>
			/// Thrown by Save when updateAttributes reports an error through its out flag; the
			/// message tells the user to reload.
			/// </summary>
			public RecordChangedException()
				: base("Record was changed by another user. This will discard you current changes! Press \"Refresh\"")
			{}
		}

		/// <summary>
		/// Appended to a password text box ID to form the ViewState key that holds the real
		/// password. For example, "txtSecret" is stored under "txtSecret$value".
		/// </summary>
		private const string VALUE_SUFFIX = "$value";
		/// <summary>
		/// The NUL character that joins array values into one string for AddListBox, which splits
		/// the string again on its first character.
		/// </summary>
		private const string VALUES_DELIMETER = "\0";

		protected System.Web.UI.WebControls.Table tblMembers;
		protected System.Web.UI.WebControls.DropDownList ddlClass;
		/// <summary>
		/// Receives the row version of the attributes read on the first request. A Label keeps its
		/// Text across postbacks, so Save sends this original version and stores the new one after
		/// a successful update.
		/// </summary>
		protected System.Web.UI.WebControls.Label rowversion;
		protected System.Web.UI.WebControls.Panel pnlReturnToTop;
		protected System.Web.UI.HtmlControls.HtmlGenericControl spanClassChange;
		protected System.Web.UI.WebControls.Label lblClass;
		protected System.Web.UI.WebControls.Label lblClassName;
		/// <summary>
		/// Frame whose src is pointed at the class tips page when ShowTips is on.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlGenericControl frmTips;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The dynamic controls are rebuilt on every request, postbacks included. ASP.NET can
			// restore posted values and view state only into controls recreated with the same IDs,
			// which gatherMemberValues then reads.
			DrawControls();
		}

		#region Rendering

        #region Rendering member values

        //Control which will be created for rendering any member value
		struct ControlCreationInfo
		{
			public string id;
			public int width;
			public int height;
			/// <summary>
			/// One of "TextBox", "CheckBox", "ComboBox" or "ListBox", chosen by
			/// getControlTypeForMember. It selects the branch in DrawControls that adds the row.
			/// </summary>
			public string type;
			public string tooltip;
			public string text;
			public string backColor;
			public string foreColor;
            /// <summary>
            /// Only decides whether AddLabel puts a red asterisk in front of the label.
            /// </summary>
            public bool isRequired;
            public bool isReadOnly;
            public string label;
		}

        /// <summary>
        /// Adds two cells, one holding the required-marker asterisk or nothing and one holding the
        /// label in a no-wrap element. Every generic value row therefore starts with these two
        /// cells, and AddListBox counts back from the end of the row to find them.
        /// </summary>
        void AddLabel(System.Web.UI.WebControls.TableRow parent, ControlCreationInfo cci)
        {
            TableCell ceLabel = new System.Web.UI.WebControls.TableCell();
            ceLabel.VerticalAlign = VerticalAlign.Middle;
            if (cci.isRequired)
            {
                ceLabel.Text = "<FONT color='red'>*</FONT>";
            }

            TableCell ce = new System.Web.UI.WebControls.TableCell();
            ce.VerticalAlign = VerticalAlign.Middle;
            Label lblName = new Label();
            lblName.Text = "<nobr>" + cci.label + ":</nobr>";
            ce.Controls.Add(lblName);

            parent.Cells.Add(ceLabel);
            parent.Cells.Add(ce);            
        }

		/// <summary>
		/// Be attention : that method fill-in ViewState element, that corresponds to passworded-element
		/// </summary>
		void AddTextBox(System.Web.UI.WebControls.TableRow parent, ControlCreationInfo cci, ModelMember member)
		{
			TextBox txtBox = new TextBox();
			txtBox.ID = cci.id;
			// Height and width are written as bare numbers into the inline style, in whatever
			// units the model size uses.
			txtBox.Style.Add("HEIGHT", cci.height.ToString());
			txtBox.Style.Add("WIDTH", cci.width.ToString());
            txtBox.ReadOnly = cci.isReadOnly;
			txtBox.CssClass = "textbox";

			if (cci.tooltip != null)
			{
				txtBox.ToolTip = cci.tooltip;
			}

            // A password-mode TextBox does not render its Text. So on a postback, the box's value
            // attribute is refilled with one asterisk per character of the real value kept in
            // ViewState.
            if (member.IsPassword)
            {
                txtBox.TextMode = TextBoxMode.Password;
                // Asks the page to encrypt its view state, because that view state now holds the
                // real password under the suffixed key.
                Page.RegisterRequiresViewStateEncryption();
                string storedValue = ViewState[cci.id + VALUE_SUFFIX] as string;
                if (IsPostBack && storedValue != null)
                    txtBox.Attributes["value"] = new String('*', storedValue.Length);
            }

			// Sets the initial text only on the first request. On a postback the posted text is
			// the current value, and overwriting it would lose the user's edits.
			if (!IsPostBack)
			{
				txtBox.Text = cci.text;
                if (member.IsPassword)
                {
                    txtBox.TextMode = TextBoxMode.Password;
                    if (cci.text != null)
                    {
                        // For example, a stored password "abc" is kept in ViewState and shown as
                        // "***". gatherMemberValues later turns "***" back into "abc".
                        ViewState[cci.id + VALUE_SUFFIX] = cci.text;
                        txtBox.Attributes.Add("value", new String('*', cci.text.Length));
                    }
                }
			}

            TableCell ce = new TableCell();
            ce.Controls.Add(txtBox);
			parent.Controls.Add(ce);

            // Reports the rendered client ID to the page only when the page implements
            // IBeforeUnloadCheck.
            if (Page is IBeforeUnloadCheck)
                ((IBeforeUnloadCheck)(this.Page)).AddInput(txtBox.ClientID);
		}


		/// <summary>
		/// Booleans are shown as a False/True dropdown with values "0" and "1". gatherMemberValues
		/// therefore reads them through its DropDownList branch.
		/// </summary>
		void AddCheckBox(System.Web.UI.WebControls.TableRow parent, ControlCreationInfo cci)
		{
			DropDownList ddlCheckBox = new DropDownList();
			ddlCheckBox.ID = cci.id;
			ddlCheckBox.Style.Add("HEIGHT", cci.height.ToString());
			ddlCheckBox.Style.Add("WIDTH", cci.width.ToString());

			ListItem LiFalse = new ListItem("False", "0");
			ddlCheckBox.Items.Add(LiFalse);
			ListItem LiTrue = new ListItem("True", "1");
			ddlCheckBox.Items.Add(LiTrue);

            // A null value selects False. An empty value leaves the default first item, False. Any
            // other value is assigned as SelectedValue, and a value other than "0" or "1" is
            // rejected by the DropDownList.
            if (cci.text != null)
            {
                if (cci.text.Length > 0)
                {
                    ddlCheckBox.SelectedValue = cci.text;
                }
            }
            else
            {
                ddlCheckBox.SelectedIndex = 0;
            }

            // A read-only member disables the dropdown, since a DropDownList has no read-only
            // mode.
            ddlCheckBox.Enabled = cci.isReadOnly ? false : true;
            if (cci.tooltip != null)
            {
                ddlCheckBox.ToolTip = cci.tooltip;
            }
			ddlCheckBox.CssClass = "dropdownlist";

            TableCell ce = new TableCell();
            ce.Controls.Add(ddlCheckBox);
			parent.Controls.Add(ce);

            if (Page is IBeforeUnloadCheck)
                ((IBeforeUnloadCheck)(this.Page)).AddSelect(ddlCheckBox.ClientID, true);
		}


		void AddComboBox(System.Web.UI.WebControls.TableRow parent, ControlCreationInfo cci, ModelMember member)
		{
			DropDownList ddlCombobox = new DropDownList();
			ddlCombobox.ID = cci.id;
			ddlCombobox.Style.Add("HEIGHT", cci.height.ToString());
			ddlCombobox.Style.Add("WIDTH", cci.width.ToString());

            // An empty or null current value falls back to the member's DefaultListValue when the
            // model defines one.
            if (member.DefaultListValue != null)
            {
                if ((cci.text == "") || (cci.text == null))
                    cci.text = member.DefaultListValue;
            }

            // Each ListElement becomes one item with its display text and stored value. The item
            // whose value equals the current value is selected. For example, value "2" with
            // elements ("A","1") and ("B","2") selects B. With no match, the dropdown shows its
            // first item.
            foreach (ListElement le in member.ListValues)
			{
                ListItem LiTmp = new ListItem(le.elementDisplay, le.elementValue);
                if (cci.text != "")
                    if (cci.text == le.elementValue)
                        LiTmp.Selected = true;
                ddlCombobox.Items.Add(LiTmp);
			}

            ddlCombobox.Enabled = cci.isReadOnly ? false : true;
			if (cci.tooltip != null)
			{
				ddlCombobox.ToolTip = cci.tooltip;
			}
			ddlCombobox.CssClass = "dropdownlist";

            TableCell ce = new TableCell();
            ce.Controls.Add(ddlCombobox);
			parent.Controls.Add(ce);

            if (Page is IBeforeUnloadCheck)
                ((IBeforeUnloadCheck)(this.Page)).AddSelect(ddlCombobox.ClientID, true);
        }


		void AddListBox(System.Web.UI.WebControls.TableRow parent, ControlCreationInfo cci, ModelMember member, Attributes attrs)
		{
			// Array members are edited with a VectorEditListBox user control loaded at run time.
			CommonCtrls.VectorEditListBox vel = (CommonCtrls.VectorEditListBox) LoadControl("VectorEditListBox.ascx");
			vel.ID = cci.id;

			vel.EnableViewState = true; // by default

            vel.ReadOnly = cci.isReadOnly;

            // IP checking in the list editor is switched on only for the member named
            // "Subnetworks".
            if (member.Name == "Subnetworks")
                vel.needCheckIP = true;
            else
                vel.needCheckIP = false;

            // The last two cells are the asterisk cell and label cell just added by AddLabel. The
            // list editor goes into the label cell, which spans two columns, so it is the last
            // control of the row's last cell when gatherMemberValues reads it.
            TableCell cell = parent.Cells[parent.Cells.Count - 2];
			cell.VerticalAlign = VerticalAlign.Top;

			cell = parent.Cells[parent.Cells.Count - 1];
			cell.Attributes.Add("colspan", "2");
			cell.Controls.Add(vel);
			bool isEditable = vel.Enable;
			
			if (cci.tooltip != null)
			{
				vel.ToolTip = cci.tooltip;
			}


			// Elements are loaded only on the first request. After that, the list control keeps
			// its own contents through its view state.
			if (!IsPostBack)
			{
				if (cci.text != null)
				{
					string vva = cci.text;
					// For example, "a\0b\0" splits into "a", "b" and "", and the loop below drops
					// the empty entry.
					string[] vvstemp = vva.Split(VALUES_DELIMETER[0]);

					if (vvstemp.Length > 0)
					{
						// ACL entries are uppercased, then each gets a space and the display text
						// of its AccessControlListMACMode value at the same position. The lookup
						// uses that value as the key into the MACMode member's list values.
						if(member.Name=="AccessControlList")
						{
							vel.CssClass = "AclListClass";
							for(int i=0; i<vvstemp.Length; i++){
								vvstemp[i] = vvstemp[i].ToUpper();
							}
							try{
								ModelClass mcls = member.OwnerClass;
								ModelMember mem = mcls.ClassMembers["AccessControlListMACMode"];

								Attribute attr = attrs[mem];
								System.Collections.ArrayList al = attr.Values;

								// Both lists must have equal length. Any exception in this block
								// is only logged, so the list is still shown, possibly with only
								// some entries suffixed.
								if(vvstemp.Length != al.Count)
									throw new Exception("'MACMode' list and 'ACL' list have different size. ("+ al.Count + " and " + vvstemp.Length +" accordingly.");
								for(int i=0; i<vvstemp.Length; i++)
								{
									ModelCollection mc = mem.ListValues;
									ListElement led = (ListElement)mc[(string)al[i]];                                    
									vvstemp[i] = vvstemp[i] + " " + led.elementDisplay;
								}
								vel.PanelCssClass = "pnlAclList";
							}
							catch(Exception ex){
								Log.writeFailed(LogLevel.Error, "Adding 'MACMode' to 'ACL' list has raised the exception : " + ex.ToString());
							}
						}
						// Empty entries are left out, so leading or trailing delimiters add no
						// blank items.
						ArrayList v = new ArrayList();
						for (int i = 0; i < vvstemp.Length; i++)
						{
							if (vvstemp[i].Length > 0)
								v.Add(vvstemp[i]);
						}
						vel.ElementsColl = v;
					}
				}
			}

			if (this.Page is IBeforeUnloadCheck)
			{
				((IBeforeUnloadCheck)(this.Page)).AddSelect(vel.getListClientID(), false);
			}
		}

		/// <summary>
		/// Renders the WebAccounts row as an empty cell followed by a cell that holds the title and
		/// the accounts control across two columns. gatherMemberValues later reads both WebAccounts
		/// and WebPasswords from that control.
		/// </summary>
		void AddAccountsList(Attribute attr, System.Web.UI.WebControls.TableRow parent, string title)
		{
			TableCell tmpCell = new TableCell();
			parent.Cells.Add(tmpCell);

			TableCell cell = new TableCell();
			parent.Cells.Add(cell);

			Label labl = new Label();
			labl.Text = title + ":";
			cell.Controls.Add(labl);
			cell.VerticalAlign = VerticalAlign.Top;

			cell.Attributes.Add("colspan", "2");

			// Reuses the control with this fixed ID when it is already in the control tree.
			// Otherwise it loads a new one and assigns the ID, so the ID stays the same on every
			// postback.
			this.accListControl = (CommonCtrls.AccountsListControl) this.FindControl("AccountsListControl_WebAccounts");
            if(this.accListControl == null)
            {
                this.accListControl = (CommonCtrls.AccountsListControl) LoadControl("AccountsListControl.ascx");
                this.accListControl.ID = "AccountsListControl_WebAccounts";
            }
			cell.Controls.Add(this.accListControl);

			// A missing attribute gives an empty account list rather than null.
			string[] accounts_array = new string[0];
			if (attr != null)
			{
				ArrayList v = attr.Values;
				accounts_array = new string[v.Count];
				for (int j=0; j<v.Count; j++)
					accounts_array[j] = (string) v[j];
			}
			this.accListControl.Accounts = accounts_array;

			// The accounts control becomes read-only whenever the whole editor is disabled.
			this.accListControl.IsReadOnly = !IsEnabled;

			if (this.Page is IBeforeUnloadCheck)
			{
				((IBeforeUnloadCheck)(this.Page)).AddSelect(this.accListControl.getListClientID(), false);
			}
		}

		/// <summary>
		/// Handles WebPasswords without adding a row. It only passes the stored passwords to the
		/// shared accounts control, which returns accounts and passwords together.
		/// </summary>
		void AddAccountsList(Attribute attr)
		{
			string[] passwords_array = new string[0];
			if (attr != null)
			{
				ArrayList v = attr.Values;
				passwords_array = new string[v.Count];
				for (int j=0; j<v.Count; j++)
					passwords_array[j] = (string) v[j];
			}
			this.accListControl = (CommonCtrls.AccountsListControl) this.FindControl("AccountsListControl_WebAccounts");
			if(this.accListControl == null)
			{
				this.accListControl = (CommonCtrls.AccountsListControl) LoadControl("AccountsListControl.ascx");
				this.accListControl.ID = "AccountsListControl_WebAccounts";
			}
			this.accListControl.Passwords = passwords_array;
		}

		/// <summary>
		/// Renders an SNMP address list in its own row with an empty first cell. ctrlId is built by
		/// the caller and lets the control be found again on a postback.
		/// </summary>
		void AddSnmpAddressesList(Attribute attr, System.Web.UI.WebControls.TableRow parent, string title, string ctrlId)
		{
			TableCell tmpCell = new TableCell();
			parent.Cells.Add(tmpCell);

			TableCell cell = new TableCell();
			parent.Cells.Add(cell);

			cell.VerticalAlign = VerticalAlign.Top;

			cell.Attributes.Add("colspan", "2");

            SnmpAddressesList lst = (SnmpAddressesList)this.FindControl(ctrlId);
            if(lst == null)
            {
                lst = (SnmpAddressesList) LoadControl("SnmpAddressesList.ascx");
                lst.ID = ctrlId;
            }
			    
			cell.Controls.Add(lst);
			// With no stored attribute, the list's elements are left as the control sets them.
			if (attr != null)
			{
				lst.ElementsColl = attr.Values;
			}
			lst.ReadOnly = !IsEnabled;
			if (this.Page is IBeforeUnloadCheck)
			{
				IBeforeUnloadCheck parPage = (IBeforeUnloadCheck)Page;
				parPage.AddSelect(lst.getListClientID(), false);
				// Both the address list and its version list are reported to the page.
				parPage.AddSelect(lst.getVersionListClientID(), false);
			}
		}

        #endregion

        /// <summary>
        /// Collects the per-member rendering settings. The id starts as the bare member name, and
        /// DrawControls adds the type prefix afterwards.
        /// </summary>
        ControlCreationInfo createCCIForMember(ModelMember member, string _value)
        {
            ControlCreationInfo cci = new ControlCreationInfo();

            cci.id = member.Name;
            cci.type = getControlTypeForMember(member);
            cci.label = (member.Title != null ? member.Title : member.Name);
            // Sizes measured in symbols are not converted. They get a fixed 20 for height and 200
            // for width, and sizes in other units are passed through as numbers.
            if (member.size.TypeOfHeight != MeasurementUnits.TupToSymbols)
                cci.height = member.size.Height;
            else
                cci.height = 20;
            if (member.size.TypeOfWidth != MeasurementUnits.TupToSymbols)
                cci.width = member.size.Width;
            else
                cci.width = 200;
            cci.text = _value;
            cci.backColor = "";
            cci.foreColor = "";
            if (member.Explanation != null)
            {
                cci.tooltip = member.Explanation;
            }
            // Editing marks members required by IsRequired, while creating uses IsNeededForNew.
            cci.isRequired = this.IsEdit ? member.IsRequired : member.IsNeededForNew;
            // A disabled editor makes every control read-only. An enabled editor in edit mode uses
            // the member's IsReadOnly. When creating, every member stays editable, so a member
            // that is read-only on edit can still be filled in for a new instance.
            cci.isReadOnly = (IsEnabled ? (IsEdit ? member.IsReadOnly : false) : true);

            return cci;
        }

        #region Property - ShowTips

        private bool _showTips = false;

        public bool ShowTips
        {
            get { return _showTips; }
            set { _showTips = value; }
        }

        #endregion

        private void DrawControls()
		{
            // The tips frame appears only with ShowTips on, an Instance set and Tips defined on
            // its class. Its src is the tips page address plus a "?tip=" query.
            if (ShowTips && Instance != null && Instance.Class.Tips != null)
            {
                frmTips.Visible = true;
                frmTips.Attributes["src"] = SiteLayout.CfgTips + String.Format("?tip={0}", Instance.Class.Tips);
            }
            else
                frmTips.Visible = false;

			// Renders for a new instance, or for an edit that has an Instance or Attrs. An edit
			// with neither leaves the table empty.
			if (!IsEdit || Instance != null || Attrs != null)
			{
				Attributes attributes;
				if (Attrs != null)
				{//this mode(InstanceEditor aimed for editing of the attribute as member instance) allowed only if no attributes list exists
					attributes = Attrs;
				}
				else
				{
					// A new instance has no stored attributes, so later code must check for null
					// before indexing them.
					attributes = IsEdit? Cfg.getAttributes(Ctx, Instance) : null;
				}

				if (IsEdit)
				{
					// The row version is taken only on the first request. Keeping the originally
					// read version is what lets Save detect changes made by others since then.
					if (!IsPostBack)
					{
						this.rowversion.Text = attributes.Rowversion;
					}
				}
				else
				{
					this.rowversion.Text = "";
				}

				this.initClassArea();

				// Members come from MbrCls when Attrs is given or a new instance is created.
				// Otherwise they come from the edited instance's own class.
				ModelClass classMembers;
				if(Attrs != null){
					classMembers = MbrCls;
				}else{
					classMembers = IsEdit? Instance.Class : MbrCls;
				}

                // A pageIdentify control with ID "pId" must exist in the markup. Its PageID
                // becomes, for example, "C_AlertReceiver".
                CommonCtrls.pageIdentify pid = (CommonCtrls.pageIdentify)this.FindControl("pId");
                pid.PageID = "C_" + classMembers.Name;

				ArrayList amlOrdered = Utils.Model.orderMembers(classMembers.AllMembers); // ordering reasons : help forms must be near controls

				foreach(ModelMember m in amlOrdered)
				{
					// WebAccounts, WebPasswords and SnmpAddresses get dedicated controls and
					// bypass the generic path below. WebPasswords adds no row of its own.
					bool specialMember = true;

					switch(m.Name)
					{
						case "WebAccounts":
						{
							TableRow newRow = new TableRow();
							tblMembers.Rows.Add(newRow);
							AddAccountsList(attributes != null ? attributes[m] : null, newRow, m.Title);
						}
						break;
						case "WebPasswords":
						{// case of edit instance - attr is null
							AddAccountsList(attributes != null ? attributes[m] : null);
						}
						break;
                        case "SnmpAddresses":
                        {
                            TableRow newRow = new TableRow();
                            tblMembers.Rows.Add(newRow);
                            AddSnmpAddressesList(attributes != null ? attributes[m] : null, newRow, m.Title, "vel" + m.Name);
                        }
                        break;
				        default:
                        specialMember = false;
                        break;
					}

					if (specialMember)// this members are added to 'tblMembers' simple gridbox in apropriate 'Add' functions
						continue;

					// A reference is no attribute: it shows the instance it refers to, by that instance's display name.
					if (IsEdit && m.MemberType == Type.reference && !m.IsArray)
					{
						// The referenced instance's display text is HTML-encoded into a plain
						// Label. That label matches no branch in gatherMemberValues, so reference
						// rows are never written back.
						Instance referent = Cfg.getMemberInstance(Ctx, Instance, m);
						TableRow refRow = new TableRow();
						tblMembers.Rows.Add(refRow);
						AddLabel(refRow, createCCIForMember(m, ""));
						TableCell refCell = new TableCell();
						refCell.Controls.Add(new Label { Text = HttpUtility.HtmlEncode(referent == null ? "" : Utils.Cfg.getDisplayAs(Ctx, referent)) });
						refRow.Cells.Add(refCell);
						continue;
					}

					// Only editable primitive members defined as such get a generic input control.
					if (m.DefinitionType != MemberDefinitionType.MEMBER_DEF_PRIMITIVE || m.notEditable || !m.IsPrimitive)
						continue;

					string mValue = "";

					// In edit mode, stored values are read only on the first request. On a
					// postback mValue stays empty and the controls keep their posted or view-state
					// values.
					if (IsEdit)
					{
						if (!IsPostBack)
						{
							Attribute attr = attributes[m];
							if (attr != null)
							{
								if (!m.IsArray)
								{
									mValue = attr.Value;
								}
								else if (attr.Values != null)
								{
									foreach (string subvalue in attr.Values)
									{
										// Array values are joined with the NUL delimiter, which
										// AddListBox splits again.
										Utils.Str.concat(ref mValue, subvalue, VALUES_DELIMETER);
									}
								}
							}
						}
					}
					else
					{
						// A new instance is prefilled only with defaults whose type is
						// DEF_VALUE_USER.
						if (m.TypeOfTheDefault == DefaultValueType.DEF_VALUE_USER)
						{
							mValue = m.DefaultValue;
						}
					}

					ControlCreationInfo cci = createCCIForMember(m, mValue);

					// Each branch adds a three-letter prefix, such as "txt" for member "Name"
					// giving "txtName". gatherMemberValues removes it with Substring(3), so any
					// new control type needs a prefix of exactly three characters.
					switch(cci.type)
					{
						case "TextBox":
                        {
                            cci.id = "txt" + cci.id;

                            TableRow mbrNewRow = new TableRow();
                            tblMembers.Rows.Add(mbrNewRow);

                            AddLabel(mbrNewRow, cci);
                            AddTextBox(mbrNewRow, cci, m);
						}
						break;
						case "CheckBox":
                        {
                            cci.id = "cbx" + cci.id;

                            TableRow mbrNewRow = new TableRow();
                            tblMembers.Rows.Add(mbrNewRow);

                            AddLabel(mbrNewRow, cci);
                            AddCheckBox(mbrNewRow, cci);
						}
						break;
						case "ComboBox":
						{
                            cci.id = "ddl" + cci.id;

                            TableRow mbrNewRow = new TableRow();
                            tblMembers.Rows.Add(mbrNewRow);

                            AddLabel(mbrNewRow, cci);
                            AddComboBox(mbrNewRow, cci, m);
						}
						break;
						case "ListBox":
						{
                            cci.id = "vel" + cci.id;

                            TableRow mbrNewRow = new TableRow();
                            tblMembers.Rows.Add(mbrNewRow);

                            AddLabel(mbrNewRow, cci);
                            AddListBox(mbrNewRow, cci, m, attributes);
						}
						break;
					}
				}
			}
		}

		public bool IsEnabled
		{
			get { return m_isEnabled; }
			set { m_isEnabled = value; }
		}

		/// <summary>
		/// Starts from TextBox and switches to CheckBox for BOOLEAN. The array and list-value
		/// overrides are applied in that order, so an array member that has ListValues ends up as
		/// ComboBox, not ListBox.
		/// </summary>
		private string getControlTypeForMember(ModelMember member)
		{
			string cc = "TextBox";

			switch(member.MemberType)
			{
				case Type.INTEGER:
				case Type.UNSIGNED_INTEGER:
				case Type.BIGINT:
				case Type.UNSIGNED_BIGINT:
				case Type.STRING:
				case Type.BINARY:
				case Type.IP:
					cc = "TextBox";
					break;
				case Type.BOOLEAN:
					cc = "CheckBox";
					break;
			}

			// overrides:

			if (member.IsArray)
			{
				cc = "ListBox";
			}
			if (member.ListValues != null)
			{
				cc = "ComboBox";
			}

			return cc;
		}

		#endregion
		
		#region Getting values

		/// <summary>
		/// Reads every row through the last control of its last cell and adds at most one attribute
		/// per row, plus two for the accounts control. Rows whose last control matches no branch,
		/// such as reference labels, add nothing.
		/// </summary>
		void gatherMemberValues(Attributes attrs, Table table)
		{
			foreach (TableRow r in table.Rows)
			{
				string mValue = null;
				string name = null;
				bool skip = false;

				TableCell cell = r.Cells[r.Cells.Count - 1];
                Control c = cell.Controls[cell.Controls.Count - 1];

				if (c is CommonCtrls.AccountsListControl)
				{
					ArrayList accounts;
					ArrayList passwords;
					((CommonCtrls.AccountsListControl)c).GetAccountsAndPasswords(out accounts, out passwords);
					// One accounts control row supplies both WebAccounts and WebPasswords.
					attrs.Add(new Attribute(attrs.Class.AllMembers["WebAccounts"], accounts));
					attrs.Add(new Attribute(attrs.Class.AllMembers["WebPasswords"], passwords));
				}
				if (c is TextBox)
				{
					TextBox txt = ((TextBox)c);
					name = txt.ID.Substring(3);
                    if (txt.TextMode == TextBoxMode.Password)
                    {
                        // Replaces the asterisk run that has the stored value's length with the
                        // stored value itself. For stored "abc": posted "***" becomes "abc",
                        // "***1" becomes "abc1", "****" becomes "abc*", and newly typed "xyz"
                        // stays "xyz". The result is stored again and re-masked.
                        string oldValue = ViewState[txt.ID + VALUE_SUFFIX] as string;
                        if (oldValue != null && oldValue.Length > 0)
                            mValue = txt.Text.Replace(new string('*', oldValue.Length), oldValue);
                        else
                            mValue = txt.Text;
                        ViewState[txt.ID + VALUE_SUFFIX] = mValue;
                        txt.Attributes["value"] = new string('*', mValue.Length);
                    }
                    else
						mValue = txt.Text;

					// skip marks a control that gives a single value, which the final else-if adds
					// as one attribute.
					skip = true;
				}
				if (c is CheckBox)
				{
					skip = true;
					CheckBox cb = ((CheckBox)c);
					name = cb.ID.Substring(3);
					mValue = (cb.Checked ? "1" : "0");
				}
				if (c is DropDownList)
				{
					skip = true;
					DropDownList ddl = ((DropDownList)c);
					name = ddl.ID.Substring(3);
					mValue = ddl.SelectedItem.Value;
				}
				// A vector list becomes one multi-valued attribute. The else-if keeps the same row
				// from being added twice.
				if (c is CommonCtrls.VectorEditListBox)
				{
					CommonCtrls.VectorEditListBox vel = ((CommonCtrls.VectorEditListBox)c);
					name = vel.ID.Substring(3);

					ArrayList mValues = new ArrayList();
					mValues = vel.ElementsColl;
					attrs.Add(new Attribute(attrs.Class.AllMembers[name], mValues));
				}
				else if (skip)
				{
					attrs.Add(new Attribute(attrs.Class.AllMembers[name], mValue));
				}
			}
		}

		#endregion

		#region Actions
        
		/// <summary>
		/// Refrehs page
		/// </summary>
		public void Refresh()
		{
			// Redirects to PageUrl with a new GET, so the page is rebuilt from stored
			// configuration and unsaved form input is dropped.
			Response.Redirect(PageUrl); // refresh page
		}

        /// <summary>
        /// Gathers all instance attribute values of current editor
        /// </summary>
        /// <returns>Returns gathered attribute values as an attributes object</returns>
		public Attributes getAttributes()
		{
			// Gathers values against BaseCls without a row version, for callers that use the
			// values themselves instead of saving through this editor.
			Attributes attrs = new Attributes(BaseCls);
			gatherMemberValues(attrs, tblMembers);
			attrs.checkValid();//validation on the client side
			return attrs;//validation on the server side is taking place in the depth of 'addMemberInstance' or 'attributesModify', resp.
		}

		/// <summary>
		/// Adds new subinstance
		/// </summary>
		/// <param name="owner">instance-to-be's owner instance</param>
		/// <param name="member">member memberdef for instance-to-be</param>
		/// <param name="cls">class of instance-to-be</param>
		public Instance addNew(Instance owner, ModelMember member, ModelClass cls)
		{
			// Creates the instance under owner's member. For AlertReceiver, a duplicate name is
			// rejected before anything is written.
			Attributes attrs = new Attributes(cls);

			gatherMemberValues(attrs, tblMembers);

			attrs.checkValid();//validation on the client side

            if (cls.Name == "AlertReceiver")
            {
                RestrictAddingSameAR(attrs);
            }

			return this.Cfg.addMemberInstance(Ctx, owner, member, cls, attrs);//validation on the server side is taking place in the depth of 'addMemberInstance' or 'attributesModify', resp.
		}

        private void RestrictAddingSameAR(Attributes a)
        {
            // Receivers are read from the AlertReceivers member of the first root instance. A
            // receiver is a duplicate when its trimmed Name matches and its row version differs
            // from the gathered one. A receiver saved with its own unchanged version therefore
            // does not clash with itself.
            Instance[] arRoot = this.Cfg.getRootInstancesEx(Ctx);
            Instance[] arInstances = this.Cfg.getMemberInstances
                (this.Ctx, arRoot[0], arRoot[0].Class.AllMembers["AlertReceivers"]);
            foreach (Instance i in arInstances)
            {
                Attributes value = this.Cfg.getAttributes(this.Ctx, i);
                if (value.getValue("Name").Trim()
                    == a.getValue("Name").Trim()
                    && value.Rowversion != a.Rowversion)
                {
                    throw new Exception("An error occurred while adding a receiver: such receiver already exists.");
                }
            }
        }
		
		/// <summary>
		/// Currently processsed instance - modify attgributes
		/// </summary>
		/// <returns>instance</returns>
        public Instance Save()
        {
            // The row version kept in the label goes into the Attributes sent to updateAttributes.
            Attributes attrs = new Attributes(this.Instance.Class, this.rowversion.Text);
            gatherMemberValues(attrs, tblMembers);

            attrs.checkValid();//validation on the client side
            if (this.Instance.Class.Name == "AlertReceiver")
            {
                RestrictAddingSameAR(attrs);
            }
            if (this.Instance.Class.Name == "Organization")
            {
                CheckReportAcuracyValue(attrs);
            }

            bool error;
            // updateAttributes signals a failed update through the out flag rather than an
            // exception. That flag becomes a RecordChangedException for the caller.
            Attributes attrs2 = this.Cfg.updateAttributes(this.Ctx, this.Instance, attrs, out error);
            if (error)
            {
                throw new RecordChangedException();
            }
            // Keeping the new version lets a later Save from the same page succeed instead of
            // reporting a change.
            this.rowversion.Text = attrs2.Rowversion;
            return this.Instance;
        }

        private void CheckReportAcuracyValue(Attributes attrs)
        {
            //'ReportsAcuracy' field value has to be integer, no more than 100 and no less than 0.
            Attribute attr = attrs["ReportsAcuracy"];
            string reportAcuracy_title = attr.Member.Title;
            string value = attr.Value.Trim();
            if (value == string.Empty)
                throw new Exception(string.Format("'{0}' is required field", reportAcuracy_title));
            // Int16.Parse throws on non-numeric text and on values outside the Int16 range. So
            // "150" parses and fails the range check, while "70000" throws before the range check
            // runs.
            int i = Int16.Parse(value);
            if (i > 100 || i < 0)
                throw new Exception(string.Format("'{0}' field value is incorrect. " +
                    "Please specify integer value between 0% and 100%", reportAcuracy_title));
        }

		#endregion

        #region Context-filed adding

        /// <summary>
        /// Supplies Model and Cfg whenever those are not set explicitly, so it must be set before
        /// Load.
        /// </summary>
        public Belronor.WiFiOwl.DataReceiver.IContext Ctx = null;

        #endregion

        #region Model and config props

        private Belronor.WiFiOwl.Model.ModelProduct m_model = null;
        /// <summary>
        /// Model local field accessor
        /// </summary>
        public Belronor.WiFiOwl.Model.ModelProduct Model
        {
            // An explicitly set model wins over the context's model.
            get { return (this.m_model == null)? this.Ctx.Model : this.m_model; }
            set { this.m_model = value; }
        }

        private Belronor.WiFiOwl.Config.Configuration m_cfg = null;
        /// <summary>
        /// Config local field accessor
        /// </summary>
        public Belronor.WiFiOwl.Config.Configuration Cfg
        {
            get { return (this.m_cfg == null)? this.Ctx.Cfg :this.m_cfg; }
            set { this.m_cfg = value; }
        }

        #endregion

        #region More locals currently processed item / operation / etc.

        public Belronor.WiFiOwl.Config.Instance Instance = null;
		public string PageUrl = null;

		/// <summary>
		/// Defaults to edit mode. Creating a new instance requires setting this to false together
		/// with MbrCls and BaseCls.
		/// </summary>
		public bool IsEdit = true;
		public bool IsClassChangable = true;

		public ModelClass MbrCls = null;
		public ModelClass BaseCls = null;
		public Attributes Attrs = null;

		#endregion

		#region Locals for class change

		private CommonCtrls.AccountsListControl accListControl = null;


		private bool m_isEnabled = true;

		// call only once on page load
		private void initClassArea()
		{
            ArrayList heirsList = new ArrayList();

			ModelClass cls = null;

			// When editing an instance, the dropdown starts at the class declared by the member
			// that holds it, or at the instance's own class if it has no member. Otherwise it
			// starts at BaseCls.
			if (IsEdit && Attrs == null)
			{
				if (this.Instance.Member != null)
				{
					cls = this.Instance.Member.Class;
				}
				else
				{
					cls = Instance.Class;
				}
			}
			else
			{
				cls = BaseCls;
			}
			addClassAndHeirs(cls, heirsList);

			// Items are added only on the first request. The dropdown's view state keeps them on
			// later postbacks.
			if (!IsPostBack)
				foreach (ListItem li in heirsList)
				{
					ddlClass.Items.Add(li);
				}

			// The class can be changed only when the editor is enabled, there is more than one
			// class to choose from, and class changes are allowed.
			ddlClass.Enabled = (IsEnabled && heirsList.Count > 1 && IsClassChangable);

			if (IsEdit && Attrs == null)
			{
				if (!IsPostBack)
					ddlClass.SelectedValue = this.Instance.Class.Name;
                
                this.lblClassName.Font.Bold = true;
                this.lblClassName.Text = Instance.Class.Title;

                this.ddlClass.Visible = IsClassChangable;
                this.lblClassName.Visible = !IsClassChangable;
                
				// When the class is fixed here but heirs exist, an "Edit..." button opens the full
				// editor in the top window with action=edit and the instance Id. Instances of
				// OrganizationalUnit get no button.
				if (heirsList.Count > 1 && !IsClassChangable &&
                    !this.Instance.Class.IsInstanceOfClass("OrganizationalUnit"))
				{
					string url = String.Format("{0}?action=edit&id={1}", SiteLayout.CfgEditInstFull, this.Instance.Id);

					HtmlButton btn = new HtmlButton();
					btn.InnerText = "Edit...";
					btn.Attributes.Add("class", "button");
					btn.Style.Add("margin-left", "1em");
					btn.Attributes.Add("onclick", ""+ String.Format("javascript:try {{ top.navigate('{0}'); }} catch (ex) {{ }}", url));
					if (!IsEnabled)
					{// disabled button not works
						btn.Attributes.Add("disabled", "value");
					}

					this.spanClassChange.Controls.Add(btn);
				}
			}
			else
			{
				if (!IsPostBack)
					ddlClass.SelectedValue = MbrCls.Name;

				if (Attrs != null)
				{
					this.lblClassName.Font.Bold = true;
					this.lblClassName.Text = MbrCls.Title;

					this.ddlClass.Visible = false;
					this.lblClassName.Visible = true;
				}
			}
			
			// Passes the index selected at render time to the client script, for example "if
			// (!onChangeClassInCombobox(2, this)) return;".
			ddlClass.Attributes.Add("onChange", String.Format("if (!onChangeClassInCombobox({0}, this)) return;", this.ddlClass.SelectedIndex));
		}

		/// <summary>
		/// Walks the hierarchy depth-first in pre-order, skipping the model's root object. For
		/// example, Base with heirs A (which has heir A1) and B gives Base, A, A1, B.
		/// </summary>
		private void addClassAndHeirs(ModelClass cls, ArrayList heirsList)
		{
			if (cls.Name != this.Model.RootObject.Name)
			{// skip addin root object
				ListItem li = new ListItem(cls.Title, cls.Name);
				heirsList.Add(li);
			}

			foreach (ModelClass hc in cls.Heirs)
			{
				addClassAndHeirs(hc, heirsList);
			}
		}

		public delegate void ClassChangedHandler(ModelClass newCls);

		/// <summary>
		/// Event raised when edited instance is changed
		/// </summary>
		public event ClassChangedHandler OnClassChanged; 

		public delegate void ExceptionHandler(Exception ex);

		/// <summary>
		/// Raised when exception occurs within server event handler.
		/// Original exception should be passed to the call caller with callback / out / ref parameters
		/// if needed
		/// </summary>
		public event ExceptionHandler OnException;

		#endregion
		
		#region Class change

        /// <summary>
        /// In edit mode the instance's class is changed in the configuration first, and only then
        /// is OnClassChanged raised. For a new instance, only the listeners are told. An exception
        /// from either step is passed to OnException instead of propagating.
        /// </summary>
        private void ddlClass_SelectedIndexChanged(object sender, EventArgs e)
		{
            string logMsg = "'ddlClass_SelectedIndexChanged' event was occurred (sender.id = ";
            logMsg += ((DropDownList)sender).ID + ").";

            Log.write(LogLevel.Info, logMsg);

			try
			{
				int selectedIndex = ddlClass.SelectedIndex;
				ModelClass newCls = this.Model.ModelClasses[this.ddlClass.SelectedItem.Value];

                if (IsEdit)
                {
                    this.Cfg.changeInstanceClass(Ctx, Instance, newCls);
                }

                this.OnClassChanged(newCls);
			}
			catch (Exception ex)
			{
                this.OnException(ex);
			}
		}
		#endregion

		protected override void OnInit(EventArgs e)
		{
			// Event handlers are attached before base.OnInit, so the Load handler is in place when
			// the Load event fires.
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.ddlClass.SelectedIndexChanged += new System.EventHandler(this.ddlClass_SelectedIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
