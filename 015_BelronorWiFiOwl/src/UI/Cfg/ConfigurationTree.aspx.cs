/*
 * Builds an ASP.NET user control that shows one editable table row per model member, either for an
 * existing configuration Instance (edit mode) or for a new instance of ClassToAdd, and turns the
 * posted controls back into an Attributes set. Page_Load decides the mode, fills the class
 * drop-down on first load, and calls DisplayMembers, which picks a control kind per member and
 * gives each control an ID made of a three-letter prefix plus the member name. gatherMemberValues
 * later strips that prefix to map controls back to members, so addNew and Save depend on the table
 * having been rebuilt in the same request. A hidden rowversion field carries the version read on
 * first load so that Save can detect concurrent changes, and license-quota and duplicate-receiver
 * checks run before writing.
 */
#region

using System;
using System.Collections;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Security;

using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Rules;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.UI.CommonCtrls;
using Belronor.WiFiOwl.UI.Cfg;

using Attribute = Belronor.WiFiOwl.Config.Attribute;
using Type = Belronor.WiFiOwl.Model.Type;

#endregion

namespace Belronor.WiFiOwl.UI.Cfg
{
    public class InstanceEditorEx : System.Web.UI.UserControl
    {
        /// <summary>
        /// Existing instance being edited; when it is non-null Page_Load switches the control into
        /// edit mode.
        /// </summary>
        private Instance _instance = null;

        public Instance Instance
        {
            get
            {
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }

        #region protected controls
        
        protected System.Web.UI.WebControls.Label lblClass;
        protected System.Web.UI.WebControls.DropDownList ddlClass;
        /// <summary>
        /// Container that DisplayMembers refills and gatherMemberValues reads back row by row.
        /// </summary>
        protected System.Web.UI.WebControls.Table tblMembers;
        protected System.Web.UI.HtmlControls.HtmlGenericControl spanClassChange;
        /// <summary>
        /// Holds the instance version read on first load; Save sends it back and stores the new
        /// version after a successful update.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden rowversion;
        protected System.Web.UI.WebControls.Label lblClassName;

        #endregion

        /// <summary>
        /// Class whose subtree fills the class drop-down when a new instance is added.
        /// </summary>
        private ModelClass _baseClass = null;

        private ModelProduct _model = null;
        public ModelProduct Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
            }
        }

        private Configuration _cfg = null;
        public Configuration Cfg
        {
            get
            {
                return _cfg;
            }
            set
            {
                _cfg = value;
            }
        }

        public ModelClass BaseClass
        {
            get
            {
                return _baseClass;
            }
            set
            {
                _baseClass = value;
            }
        }
        /// <summary>
        /// Set by Page_Load when Instance is present; it switches defaults, required flags and
        /// read-only rules between editing and adding.
        /// </summary>
        public bool IsEdit = false;

        /// <summary>
        /// Array values are joined with this single NUL character for transport in
        /// ControlCreationInfo.text and split on it again in AddListBox.
        /// </summary>
        private const string VALUES_DELIMETER = "\0";
        /// <summary>
        /// Appended to a password TextBox ID to form the key under which its real value is kept in
        /// _maskedValues.
        /// </summary>
        private const string VALUE_SUFFIX = "$value";

        /// <summary>
        /// Real values of password fields keyed by control ID plus VALUE_SUFFIX, filled by
        /// AddTextBox during DisplayMembers and read by gatherMemberValues in the same request.
        /// </summary>
        private Hashtable _maskedValues = new Hashtable();

        private bool _isEnabled = true;

        private bool _isClassChangable = true;

        private ModelClass _classToAdd = null;

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
            }
        }
        
        /// <summary>
        /// When false in edit mode, the class is shown as a bold label instead of the drop-down,
        /// with an "Edit..." button if other classes are possible.
        /// </summary>
        public bool IsClassChangable
        {
            get
            {
                return _isClassChangable;
            }
            set
            {
                _isClassChangable = value;
            }
        }
        
        /// <summary>
        /// Class preselected in the drop-down and used to choose the members shown on first load
        /// when adding.
        /// </summary>
        public ModelClass ClassToAdd
        {
            get
            {
                return _classToAdd;                
            }
            set
            {
                _classToAdd = value;
            }
        }

        public event ExceptionHandler OnException = null;

        public delegate void ExceptionHandler(Exception ex);

        /// <summary>
        /// Resets the monitored-AP cache so each request recounts at most once.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            isAPCountValid = false;
            int idStart;
            Log.writeStart(out idStart, LogLevel.Functions, "Start 'InstanceEditorEx' Page loading...");
            if (Instance != null)
                IsEdit = true;
            // Attributes are loaded only when editing; when adding, attrs stays null and
            // DisplayMembers falls back to defaults.
            Attributes attrs = IsEdit?Cfg.getAttributes((IContext)Page, Instance):null;
            
            if(IsEdit)
            {
                // Setting the version only on first load keeps the version the user started from
                // across postbacks, so a concurrent change is caught by Save.
                if (!IsPostBack)
                    rowversion.Value = attrs.Rowversion;
            }
            else
                rowversion.Value = "";
            // The drop-down items survive postbacks in view state, so they are built once.
            if (!IsPostBack)
                initClassArea();

            ModelClass cls = IsEdit?Instance.Class:ClassToAdd;
            pageIdentify pi = (pageIdentify)this.FindControl("pId");
            // The page identifier always follows the instance's own class or ClassToAdd, even if
            // the user then picks another class in the drop-down.
            pi.PageID = "C_" + cls.Name;

            // On postback the members shown follow the class currently selected in the drop-down
            // rather than the stored class.
            if (IsPostBack)
            {
                cls = Model.ModelClasses[ddlClass.SelectedItem.Value];
            }
            DisplayMembers(cls, attrs);
            Log.writeOk(idStart, LogLevel.Functions, "End 'InstanceEditorEx' Page loading.");
        }

        /// <summary>
        /// Fills a row with an empty first cell and a two-column cell holding an SnmpAddressesList,
        /// reusing the control already found under ctrlId instead of loading a second one.
        /// </summary>
        private void AddSnmpAddressesList(Attribute attr, TableRow parent, string title, string ctrlId)
        {
            // label
            TableCell labelCell = new TableCell();
            parent.Cells.Add(labelCell);
            
            TableCell snmpAddressCell = new TableCell();
            parent.Cells.Add(snmpAddressCell);
            snmpAddressCell.VerticalAlign = VerticalAlign.Top;
			snmpAddressCell.Attributes.Add("colspan", "2");
            
            SnmpAddressesList valueCtrl = (SnmpAddressesList)this.FindControl(ctrlId);
            if(valueCtrl == null)
            {
                valueCtrl = (SnmpAddressesList)LoadControl("SnmpAddressesList.ascx");
                valueCtrl.ID = ctrlId;
            }
            snmpAddressCell.Controls.Add(valueCtrl);
            // With no attribute (new instance) the list keeps whatever elements it already holds.
            if(attr != null)
            {
                valueCtrl.ElementsColl = attr.Values;
            }
            valueCtrl.ReadOnly = !IsEnabled;
        }

        /// <summary>
        /// Creates one row per displayable member, in the order returned by
        /// Utils.Model.orderMembers, then moves the rows into tblMembers.
        /// </summary>
        private void DisplayMembers(ModelClass cls, Attributes attrs)
        {
            
            ArrayList orderedMembs = Utils.Model.orderMembers(cls.AllMembers);
            
            Table newTbl = new Table();
                        
            foreach(ModelMember member in orderedMembs)
            {
                bool processed = false;
                // A member named SnmpAddresses always gets its own list editor with ID "vel" plus
                // the name, regardless of its definition type.
                if (member.Name == "SnmpAddresses")
                {
                    TableRow newRow = new TableRow();
                    newTbl.Rows.Add(newRow);
                    if(IsEdit)
                        AddSnmpAddressesList(attrs[member], newRow, member.Title, "vel" + member.Name);
                    else
                        AddSnmpAddressesList(null, newRow, member.Title, "vel" + member.Name);
                    processed = true;
                }
                
                // Only editable primitive members get a row; every other member is skipped and so
                // is never gathered back.
                if (!processed && member.DefinitionType == MemberDefinitionType.Primitive
                    && !member.notEditable
                    && member.IsPrimitive)
                {
                        string value = "";

                        if (IsEdit)
                        {
                            Attribute a = attrs[member];
                            if (a != null)
                            {
                                if (!member.IsArray)
                                {
                                    value = a.Value;
                                }
                                else
                                {
                                    // Array values become one string, e.g. values "a" and "b"
                                    // joined with VALUES_DELIMETER by Utils.Str.concat for
                                    // AddListBox to split again.
                                    if (a.Values != null)
                                    {
                                        // colection of strings - must be delimited by '\0'
                                        foreach (object v in a.Values)
                                        {
                                            Utils.Str.concat(ref value, (string)v,
                                                VALUES_DELIMETER);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A new access point starts unmonitored ("0") when the license quota
                            // is already reached and monitored ("1") otherwise; other members take
                            // their default only when it is static.
                            if (member.OwnerClass == Model.ModelClasses["BasicAccessPoint"]
                                && member.Name == "MonitoringStatus")
                                value = isLicenseFull()?"0":"1";
                            else if (member.TypeOfTheDefault == DefaultValueType.Static)
                                value = member.DefaultValue;
                        }
                        ControlCreationInfo cci = createCCIForMember(member, value);

                        // The prefixes "txt", "cbx", "ddl" and "vel" are all three characters long
                        // because gatherMemberValues removes exactly three characters to recover
                        // the member name.
                        switch (cci.type)
                        {
                            case "TextBox":
                                cci.id = "txt" + cci.id;
                                {
                                    TableRow newRow = new TableRow();
                                    newTbl.Rows.Add(newRow);
                                    AddLabel(newRow, cci);
                                    AddTextBox(newRow, cci, member);
                                }
                                break;
                            case "CheckBox":
                                cci.id = "cbx" + cci.id;
                                {
                                    TableRow newRow = new TableRow();
                                    newTbl.Rows.Add(newRow);
                                    AddLabel(newRow, cci);
                                    AddCheckBox(newRow, cci);
                                }
                                break;
                            case "ComboBox":
                                cci.id = "ddl" + cci.id;
                                {
                                    TableRow newRow = new TableRow();
                                    newTbl.Rows.Add(newRow);
                                    AddLabel(newRow, cci);
                                    AddComboBox(newRow, cci, member);
                                }
                                break;
                            case "ListBox":
                                cci.id = "vel" + cci.id;
                                {
                                    TableRow newRow = new TableRow();
                                    newTbl.Rows.Add(newRow);
                                    AddLabel(newRow, cci);
                                    AddListBox(newRow, cci);
                                }
                                break;
                        }
                }
            }
            // Adding a row to tblMembers detaches it from newTbl, so newTbl's count drops each
            // pass and the loop ends when all rows have moved.
            tblMembers.Rows.Clear();
            while(newTbl.Rows.Count != 0)
            {
                tblMembers.Rows.Add(newTbl.Rows[0]);
            }
        }

        /// <summary>
        /// Adds two cells: one with a red asterisk for required members and one with the title
        /// followed by a colon.
        /// </summary>
        private void AddLabel(TableRow parent, ControlCreationInfo cci)
        {
            TableCell reqAsteriksCol = new TableCell();
            TableCell paramNameCol = new TableCell();
            
            reqAsteriksCol.VerticalAlign = VerticalAlign.Middle;
            
            if (cci.isRequired)
                reqAsteriksCol.Text = "<FONT color='red'>*</FONT>";
            
            Label paramName = new Label();
            paramName.Text = cci.label + ":";
            
            paramNameCol.VerticalAlign = VerticalAlign.Middle;
            paramNameCol.Controls.Add(paramName);
            
            parent.Cells.Add(reqAsteriksCol);
            parent.Cells.Add(paramNameCol);
        }

        private void AddTextBox(TableRow parent, ControlCreationInfo cci, ModelMember member)
        {
            TextBox txb = new TextBox();
            txb.ID = cci.id;
            // Height and width come from createCCIForMember, which substitutes 20 and 200 when the
            // model defines no size.
            txb.Style.Add("HEIGHT", cci.height.ToString());
            txb.Style.Add("WIDTH", cci.width.ToString());
            txb.ReadOnly = cci.isReadOnly;
            txb.CssClass = "textbox";
            if (cci.tooltip != null)
                txb.ToolTip = cci.tooltip;
            if (member.IsPassword)
                txb.TextMode = TextBoxMode.Password;
            
            txb.Text = cci.text;
            
            // A password box does not render its text, so the real value is stored in
            // _maskedValues and the rendered value is asterisks of the same length, e.g. "secret"
            // becomes "******".
            if (member.IsPassword)
            {
                txb.TextMode = TextBoxMode.Password;
                if (cci.text != null)
                {
                    _maskedValues[cci.id + VALUE_SUFFIX] = cci.text;
                    txb.Attributes.Add("value", new string('*', cci.text.Length));
                }
            }

            TableCell newCell = new TableCell();
            newCell.Controls.Add(txb);
            parent.Controls.Add(newCell);
        }

        /// <summary>
        /// Renders a boolean member as a False/True drop-down with values "0" and "1", which
        /// gatherMemberValues reads through its DropDownList branch.
        /// </summary>
        private void AddCheckBox(TableRow parent, ControlCreationInfo cci)
        {
            DropDownList newCbx = new DropDownList();
            newCbx.ID = cci.id;
            newCbx.Style.Add("HEIGHT", cci.height.ToString());
            newCbx.Style.Add("WIDTH", cci.width.ToString());
            if (cci.tooltip != null)
                newCbx.ToolTip = cci.tooltip;
            newCbx.CssClass = "dropdownlist";

            ListItem li0 = new ListItem("False", "0");
            newCbx.Items.Add(li0);
            ListItem li1 = new ListItem("True", "1");
            newCbx.Items.Add(li1);
            // A non-empty value is expected to be "0" or "1"; an empty string leaves the list's
            // default selection and null selects False explicitly.
            if (cci.text != null)
            {
                if (cci.text.Length > 0)
                {
                    newCbx.SelectedValue = cci.text;
                }
            }
            else
            {
                newCbx.SelectedIndex = 0;
            }
            newCbx.Enabled = !cci.isReadOnly;

            TableCell newCell = new TableCell();
            newCell.Controls.Add(newCbx);
            parent.Controls.Add(newCell);
        }

        private void AddComboBox(TableRow parent, ControlCreationInfo cci, ModelMember member)
        {
            DropDownList newCbx = new DropDownList();
            newCbx.ID = cci.id;
            newCbx.Style.Add("HEIGHT", cci.height.ToString());
            newCbx.Style.Add("WIDTH", cci.width.ToString());

            // Only when the model supplies a default list value does an empty value get replaced:
            // "Ownership" gets "1", every other member gets DefaultListValue.
            if (member.DefaultListValue != null)
            {
                if (cci.text == "" || cci.text == null)
                {
                    if (member.Name == "Ownership")
                        cci.text = "1";
                    else
                        cci.text = member.DefaultListValue;
                }
            }

            // The item whose value equals the text is marked selected; with no match the list
            // keeps its default first-item selection.
            foreach (ListElement le in member.ListValues)
            {
                ListItem li = new ListItem(le.elementDisplay, le.elementValue);
                if (cci.text != null && cci.text != "" && cci.text == le.elementValue)
                {
                    li.Selected = true;
                }
                newCbx.Items.Add(li);
            }
            newCbx.Enabled = !cci.isReadOnly;
            if (cci.tooltip != null)
                newCbx.ToolTip = cci.tooltip;
            newCbx.CssClass = "dropdownlist";

            TableCell newCell = new TableCell();
            newCell.Controls.Add(newCbx);
            parent.Controls.Add(newCell);
        }

        /// <summary>
        /// Puts a VectorEditListBox after the label text in the last cell from AddLabel, which is
        /// widened to two columns, and top-aligns the cell before it (the asterisk cell).
        /// </summary>
        private void AddListBox(TableRow parent, ControlCreationInfo cci)
        {
            VectorEditListBox newEditCtrl = (VectorEditListBox) LoadControl(
                "VectorEditListBox.ascx");
            newEditCtrl.ID = cci.id;
            newEditCtrl.EnableViewState = true;
            newEditCtrl.ReadOnly = cci.isReadOnly;
            TableCell labelCell = (TableCell)parent.Cells[parent.Cells.Count - 2];
            labelCell.VerticalAlign = VerticalAlign.Top;

            TableCell inputCell = (TableCell)parent.Cells[parent.Cells.Count - 1];
            inputCell.Attributes.Add("colspan", "2");
            inputCell.Controls.Add(newEditCtrl);

            bool editMode = newEditCtrl.Enable;

            if (cci.tooltip != null)
                newEditCtrl.ToolTip = cci.tooltip;
            if (cci.text != null)
            {
                // Splits on the NUL delimiter and drops empty pieces, e.g. "a\0\0b" yields the
                // elements "a" and "b".
                String[] elements = cci.text.Split((char)VALUES_DELIMETER[0]);
                if (elements.Length > 0)
                {
                    ArrayList coll = new ArrayList();
                    for (int i = 0; i < elements.Length; i++)
                    {
                        if (elements[i].Length > 0)
                        {
                            coll.Add(elements[i]);
                        }
                    }
                    newEditCtrl.ElementsColl = coll;
                }
            }
        }

        private ControlCreationInfo createCCIForMember(ModelMember member, string _value)
        {
            // Note that cci.text may be not only text per se, but string containing elements separated by \0 for ListBox or numbers for ComboBox

            ControlCreationInfo result = new ControlCreationInfo();
            result.id = member.Name;
            result.type = getControlTypeForMember(member);
            result.label = member.Title != null ? member.Title : member.Name;
            // Undefined model sizes fall back to a 20 by 200 box.
            if (member.size.TypeOfHeight != MeasurementUnits.Undefined)
                result.height = member.size.Height;
            else
                result.height = 20;
            if (member.size.TypeOfWidth != MeasurementUnits.Undefined)
                result.width = member.size.Width;
            else
                result.width = 200;
            result.text = _value;
            result.backColor = "";
            result.foreColor = "";
            if (member.Explanation != null)
                result.tooltip = member.Explanation;
            // Editing uses the member's IsRequired flag while adding uses IsNeededForNew, so the
            // asterisk can differ between the two modes.
            result.isRequired = IsEdit?member.IsRequired:member.IsNeededForNew;
            // A new instance is editable whenever the editor is enabled; an existing one is also
            // locked for members the model marks read-only.
            result.isReadOnly = !IsEnabled || (IsEdit?member.IsReadOnly:false);

            return result;
        }

        /// <summary>
        /// Chooses the control kind with later checks overriding earlier ones: list values win over
        /// arrays, which win over Boolean, e.g. an array member with list values becomes
        /// "ComboBox".
        /// </summary>
        private string getControlTypeForMember(ModelMember member)
        {
            string result = "TextBox";
            switch (member.MemberType)
            {
                case Type.Integer:	//2
                case Type.Real:		//3
                case Type.String:	//4
                case Type.DateTime:	//5
                case Type.TimeInterval://6
                case Type.HexString://7
                case Type.InetAddress://8
                    result = "TextBox";
                    break;
                case Type.Boolean://1
                    result = "CheckBox"; break;
            }
            if (member.IsArray)
                result = "ListBox";
            if(member.ListValues != null)
                result = "ComboBox";
            return result;
        }

        /// <summary>
        /// Creates a new instance under owner from the posted controls, using the class selected in
        /// the drop-down for the attributes while the checks below test cls.
        /// </summary>
        public Config.Instance addNew(Config.Instance owner, ModelMember member,
            ModelClass cls)
        {
            ModelClass ownerClass = Model.ModelClasses[ddlClass.SelectedItem.Value];
            Attributes attrs = new Attributes(ownerClass);
            gatherMemberValues(attrs, tblMembers);
            // Validation runs before any duplicate or quota check and before anything is written.
            attrs.checkValid();

            if(cls.Name == "AlertReceiver")
            {
                RestrictAddingSameAR(attrs);
            }

            // The quota check applies to BasicAccessPoint and to any class that IsInstanceOfClass
            // reports as one.
            if (cls.IsInstanceOfClass("BasicAccessPoint"))
            {
                RestrictQuote(attrs);
            }

            Instance res = Cfg.addMemberInstance((IContext)Page, owner, member, ownerClass, attrs);

            // A new VlanInterface is linked to a VLAN found or created from its VlanId under the
            // instance identified by owner.OwnerId.
            if(cls.Name == "VlanInterface")
            {
                // Find or create VLAN associated with newly created VlanInterface ...
                int idOwner = owner.OwnerId;
                Instance c_owner = Cfg.getInstance((IContext)Page, idOwner);
                Instance c_vlan = DiscoveryTask.findOrCreateVlan((IContext)Page, c_owner,
                    attrs.getValue("VlanId"));
                // ... and set reference for VlanInterface to it
                ModelMember mm_vlan = cls.AllMembers["VLAN"];
                Cfg.addReference((IContext)Page, res, mm_vlan, c_vlan);
            }
            return res;
        }

        /// <summary>
        /// Throws when another receiver under the first root instance's AlertReceivers already has
        /// the same trimmed Name.
        /// </summary>
        private void RestrictAddingSameAR(Attributes a)
        {
            Instance[] instances = Cfg.getRootInstancesEx((IContext)Page);

            Instance[] receivers = Cfg.getMemberInstances((IContext)Page,
                instances[0],
                instances[0].Class.AllMembers["AlertReceivers"]
                );

            foreach(Instance receiver in receivers)
            {
                Attributes existingReceiver = Cfg.getAttributes((IContext)Page,
                    receiver);
                // A receiver whose Rowversion equals the gathered one is not counted, so saving an
                // existing receiver under its own name passes.
                if(   existingReceiver.getValue("Name").Trim()
                    == a.getValue("Name").Trim()
                    && existingReceiver.Rowversion != a.Rowversion)
                    throw new Exception(
                        "An error occurred while adding a receiver:"
                        + " such receiver already exists.");
            }

        }

        /// <summary>
        /// Cached number of monitored access points, valid only while isAPCountValid is true.
        /// </summary>
        int monitoriedAPCount = 0;
        bool isAPCountValid = false;

        /// <summary>
        /// Counts BasicAccessPoint instances whose MonitoringStatus parses to a value above zero,
        /// querying at most once per request after Page_Load clears the flag.
        /// </summary>
        private int getCountOfMonitoriedAP()
        {
            if (isAPCountValid)
                return monitoriedAPCount;
            int num = 0; 
            Instance[] instances = Cfg.getClassInstances((IContext)Page, Model.ModelClasses["BasicAccessPoint"], false);
            foreach (Instance instance in instances)
            {
                Attributes attrs = instance.getAttributes((IContext)Page);
                bool apMon = int.Parse(attrs["MonitoringStatus"].Value) > 0;
                if (apMon)
                    num++;
            }
            monitoriedAPCount = num;
            isAPCountValid = true;
            return num;
        }
        
        /// <summary>
        /// A quota of -1 means no limit; otherwise the license is full once the monitored count
        /// reaches the quota, e.g. quota 5 with 5 monitored returns true.
        /// </summary>
        private bool isLicenseFull()
        {
            if (Utils.TechSupport.LicenseInf.Quote == -1)
                return false;
            if (Utils.TechSupport.LicenseInf.Quote <= getCountOfMonitoriedAP())
                return true;
            return false;
        }

        /// <summary>
        /// Rejects a new monitored access point when the quota is reached, e.g. quota 5 with 4
        /// monitored passes (making 5) but with 5 monitored throws.
        /// </summary>
        private void RestrictQuote(Attributes a)
        {
            bool apMon = int.Parse(a["MonitoringStatus"].Value) > 0;
            if(apMon && Utils.TechSupport.LicenseInf.Quote != -1 && Utils.TechSupport.LicenseInf.Quote <= getCountOfMonitoriedAP())
                throw new Exception("You want to monitor more APs than license allows. Either remove monitoring from some AP or increase your license.");
        }

        /// <summary>
        /// Reads each row's last control in its last cell, takes the member name from its ID after
        /// the three-letter prefix, and adds one Attribute per recognised control.
        /// </summary>
        private void gatherMemberValues(Attributes attrs, Table table)
        {
            foreach (TableRow tr in table.Rows)
            {
                string val = null;
                string name = null;
                bool processed = false;
                TableCell tc = (TableCell)tr.Cells[tr.Cells.Count - 1];
                Control ctrl = tc.Controls[tc.Controls.Count - 1];
                if (ctrl is TextBox)
                {
                    TextBox txb = (TextBox)ctrl;
                    name = txb.ID.Substring(3);
                    if (txb.TextMode == TextBoxMode.Password)
                    {
                        // Asterisks equal in length to the stored value are replaced by that
                        // value, so an untouched "******" gives back "secret" while a newly typed
                        // "abc" is kept as typed.
                        string oldVal = _maskedValues[txb.ID + VALUE_SUFFIX] as string;
                        if (oldVal != null && oldVal.Length > 0)
                            val = txb.Text.Replace(new string('*', oldVal.Length), oldVal);
                        else
                            val = txb.Text;
                        _maskedValues[txb.ID + VALUE_SUFFIX] = val;
                    }
                    else
                        val = txb.Text;
                    processed = true;
                }
                if (ctrl is CheckBox)
                {
                    processed = true;
                    CheckBox cbx = (CheckBox) ctrl;
                    name = cbx.ID.Substring(3);
                    val = cbx.Checked ? "1" : "0";
                }
                if (ctrl is DropDownList)
                {
                    processed = true;
                    DropDownList ddl = (DropDownList) ctrl;
                    name = ddl.ID.Substring(3);
                    val = ddl.SelectedItem.Value;
                }
                // List editors contribute their whole element collection; the other control kinds
                // contribute one string value.
                if (ctrl is VectorEditListBox)
                {
                    VectorEditListBox velb = (VectorEditListBox) ctrl;
                    name = velb.ID.Substring(3);
                    ArrayList collection = new ArrayList();
                    collection = velb.ElementsColl;
                    attrs.Add(new Attribute(attrs.Class.AllMembers[name], collection));
                }
                else if (processed)
                    attrs.Add(new Attribute(attrs.Class.AllMembers[name], val));
            }
        }

        /// <summary>
        /// Writes the posted values, and the class chosen in the drop-down, to the edited instance
        /// and returns a freshly loaded copy.
        /// </summary>
        public Config.Instance Save()
        {
            ModelClass ownerClass = Model.ModelClasses[ddlClass.SelectedItem.Value];
            // The version from the hidden field lets the store detect that the record changed
            // since the page was first loaded.
            Attributes attrs = new Attributes(ownerClass, rowversion.Value);
            gatherMemberValues(attrs, tblMembers);
            attrs.checkValid();
            bool oldVals;
            if(Instance.Class.Name == "AlertReceiver")
            {
                RestrictAddingSameAR(attrs);
            }

            Attributes res = Cfg.changeInstanceClassAndUpdateAttributes(
                (IContext)Page, Instance, ownerClass, attrs, out oldVals);
            // When the store reports the stored values had changed, nothing is returned and
            // RecordChangedException is thrown.
            if (oldVals)
                throw new RecordChangedException();
            // Storing the new version lets a further save from the same page pass the concurrency
            // check.
            rowversion.Value = res.Rowversion;
            return Cfg.getInstance((IContext)Page, Instance.Id);
        }

        /// <summary>
        /// Carries everything DisplayMembers and the Add* helpers need to build one member's row.
        /// </summary>
        private struct ControlCreationInfo
        {
            public string id;
            public int width;
            public int height;
            public string type;
            public string tooltip;
            public string text;
            public string backColor;
            public string foreColor;
            public bool isRequired;
            public bool isReadOnly;
            public string label;
        }

        /// <summary>
        /// Fills the class drop-down with the starting class and all its heirs, and in edit mode
        /// chooses between the drop-down and a read-only class label.
        /// </summary>
        private void initClassArea()
        {
            ArrayList heirs = new ArrayList();
            ModelClass cls = null;
            if (IsEdit)
            {
                // An instance held in a member slot offers the classes allowed by that member
                // rather than only its own class and heirs.
                if (Instance.Member != null)
                    cls = Instance.Member.Class;
                else
                    cls = Instance.Class;
            }
            else
            {
                cls = BaseClass;
            }
            addClassAndHeirs(cls, heirs);
            foreach (ListItem li in heirs)
            {
                ddlClass.Items.Add(li);
            }
            // Changing the class is offered only when the editor is enabled, more than one class
            // is listed and class change is allowed.
            ddlClass.Enabled = IsEnabled && heirs.Count > 1 && IsClassChangable;
            if (IsEdit)
            {
                lblClassName.Font.Bold = true;
                ddlClass.SelectedValue = Instance.Class.Name;
                lblClassName.Text = Instance.Class.Title;

                ddlClass.Visible = IsClassChangable;
                lblClassName.Visible = !IsClassChangable;

                if (heirs.Count > 1 && !IsClassChangable)
                {
                    HtmlButton clsChangerButton = new HtmlButton();
                    clsChangerButton.InnerText = "Edit...";
                    clsChangerButton.Attributes.Add("class", "button");
                    clsChangerButton.Style.Add("margin-left", "1em");
                    if (!IsEnabled)
                        clsChangerButton.Attributes.Add("disabled", "value");
                    spanClassChange.Controls.Add(clsChangerButton);
                }    
            }
            else
                ddlClass.SelectedValue = ClassToAdd.Name;
        }

        /// <summary>
        /// Adds classes depth-first with each class before its heirs, e.g. A with heirs B and C,
        /// where C has heir D, gives A, B, C, D; the model's root object itself is left out but its
        /// heirs are still visited.
        /// </summary>
        private void addClassAndHeirs(ModelClass cls, ArrayList heirsList)
        {
            if (cls.Name != Model.RootObject.Name)
            {
                ListItem li = new ListItem(cls.Title, cls.Name);
                heirsList.Add(li);
            }
            foreach (ModelClass heir in cls.Heirs)
            {
                addClassAndHeirs(heir, heirsList);
            }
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            this.ddlClass.SelectedIndexChanged += new System.EventHandler(this.ddlClass_SelectedIndexChanged);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        /// <summary>
        /// Runs after Page_Load on a class change, so the table built in Page_Load is cleared and
        /// rebuilt for the newly selected class.
        /// </summary>
        private void ddlClass_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            Log.write(LogLevel.Functions, "'ddlClass_SelectedIndexChanged' event was occurred" +
                " (sender.id = " + ((DropDownList)sender).ID + ").");
            try
            {
                ModelClass cls = Model.ModelClasses[ddlClass.SelectedItem.Value];
                Attributes attrs = IsEdit?Cfg.getAttributes((IContext)Page, Instance):null;
                
                DisplayMembers(cls, attrs);
            }
            catch(Exception ex)
            {
                // Errors are not rethrown but passed to the OnException subscribers.
                OnException(ex);
            }
        }
    }
}
