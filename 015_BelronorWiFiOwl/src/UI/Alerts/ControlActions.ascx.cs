/*
 * Provides the editor for a rule's actions: member operations ("other actions") and alert
 * receivers with per-transport flags. Before Load, the caller sets wiFiModel, wiFiCfg,
 * RightsForWrite, SelectedARid and the RuleActions and OtherActionsInXML setters. The two setters
 * fill m_alistRuleAction and m_alistOtherAction, and on the first request Page_Load copies those
 * lists into the two ControlListBoxEx children. On postback, the RuleActions and OtherActionsInXML
 * getters read the rows back from those children, not from the lists, giving ActionDefinition
 * objects and an <actions> XML string. ButtonCheck builds a RuleDefinition from the condition
 * control and the actions XML, then reports the outcome in the page's exception panel.
 */
namespace Belronor.WiFiOwl.UI.Alerts
{
    #region Using
    using System;
    using System.Data;
    using System.Xml;
    using System.Collections;


    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    using Belronor.WiFiOwl.CommonTools;
    using Belronor.WiFiOwl.Config;
    using Belronor.WiFiOwl.Model;
    using Belronor.WiFiOwl.DbApi;
    using Belronor.WiFiOwl.Rules;
    using Belronor.WiFiOwl.DataReceiver;

    using Microsoft.Web.UI.WebControls;
    #endregion

    //---------------------------------------------------------------------
    /// <summary>
    /// Интерфейс задания показателей и действий.
    /// </summary>
    //---------------------------------------------------------------------
    public class ControlActions : UserControl
    {
        #region Управляющие элементы поддержки веб-форм

        /// <summary>
        /// ASP.NET fills these fields from the .ascx markup by matching each field name to a
        /// control ID, so renaming one side alone leaves the field null.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputButton ButtonReplace;
        protected System.Web.UI.HtmlControls.HtmlInputButton ButtonInsert;
        protected System.Web.UI.WebControls.TextBox TextBoxValue;
        protected System.Web.UI.WebControls.Label Label8;
        protected System.Web.UI.WebControls.RadioButton RadioButtonDecrease;
        protected System.Web.UI.WebControls.RadioButton RadioButtonIncrease;
        protected System.Web.UI.WebControls.RadioButton RadioButtonSet;
        protected System.Web.UI.WebControls.RadioButton RadioButtonReset;
        protected System.Web.UI.WebControls.DropDownList DropDownListMembers;
        protected System.Web.UI.WebControls.Label Label7;
        protected System.Web.UI.WebControls.Label Label5;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Label Label11;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.DropDownList DropDownListReceivers;
        protected System.Web.UI.WebControls.Label Label9;
        protected System.Web.UI.WebControls.Label Label10;
        protected System.Web.UI.WebControls.TextBox TextboxDescription;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.ListBox ListBoxSMTP;
        protected System.Web.UI.WebControls.ListBox ListBoxSNMP;
        protected System.Web.UI.WebControls.ListBox ListBoxTAP;
        protected System.Web.UI.WebControls.ListBox ListBoxRecGuid;
        protected System.Web.UI.WebControls.ListBox ListBoxRecRow;
        protected System.Web.UI.WebControls.ListBox ListBoxMember;
        protected System.Web.UI.WebControls.ListBox ListBoxOperation;
        protected System.Web.UI.WebControls.ListBox ListBoxValue;
        protected System.Web.UI.WebControls.Button ButtonCheck;
        protected System.Web.UI.HtmlControls.HtmlInputCheckBox CheckBoxSMTP;
        protected System.Web.UI.HtmlControls.HtmlInputCheckBox CheckBoxSNMPTrap;
        protected System.Web.UI.HtmlControls.HtmlInputCheckBox CheckBoxTAP;
        protected System.Web.UI.HtmlControls.HtmlInputHidden PatternRuleName;
        protected System.Web.UI.WebControls.ListBox PatternOtherAction;
        protected System.Web.UI.WebControls.ListBox PatternSMTP;
        protected System.Web.UI.WebControls.ListBox PatternSNMP;
        protected System.Web.UI.WebControls.ListBox PatternTAP;
        protected System.Web.UI.WebControls.ListBox PatternReceivers;
        protected System.Web.UI.HtmlControls.HtmlInputHidden PatternSMTPCheck;
        protected System.Web.UI.HtmlControls.HtmlInputHidden PatternSNMPCheck;
        protected System.Web.UI.HtmlControls.HtmlInputHidden PatternTAPCheck;
        protected System.Web.UI.HtmlControls.HtmlInputButton ButtonDelete;
        protected System.Web.UI.HtmlControls.HtmlInputButton ButtonAddRcv;
        protected System.Web.UI.HtmlControls.HtmlInputButton ButtonDeleteRcv;
        protected System.Web.UI.HtmlControls.HtmlInputHidden LabelSelItemRcvListBox;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divForDescr;

        protected System.Web.UI.HtmlControls.HtmlInputHidden SMTPforPost;
        protected System.Web.UI.HtmlControls.HtmlInputHidden SNMPforPost;
        protected System.Web.UI.HtmlControls.HtmlInputHidden TAPforPost;

        #endregion

        /// <summary>
        /// Page_Load dereferences both Cfg and Model, and GetMemberDescription uses Model, so
        /// wiFiCfg and wiFiModel must be set before Load.
        /// </summary>
        private Configuration Cfg;
        private IModelContext Model;

        /// <summary>
        /// Defaults to false, so the add and delete receiver buttons stay disabled unless
        /// RightsForWrite is set to true.
        /// </summary>
        private bool rightsForWrite = false;

        //---- public properties -----------------------------------------------------

        public IModelContext wiFiModel { set { Model = value; } }
        public Configuration wiFiCfg { set { Cfg = value; } }

        public bool RightsForWrite { set { rightsForWrite = value; } }



        //---- private attributes -----------------------------------------------------

        private ArrayList m_alistOtherAction = new ArrayList();
        /// <summary>
        /// Both lists hold boxed structs, so each Add stores a copy; that is why the setters can
        /// reuse one struct field for every entry.
        /// </summary>
        private ArrayList m_alistRuleAction = new ArrayList();

        /// <summary>
        /// One member operation. GetRuleOtherActionString gives special formatting only to the
        /// operations Set, Reset, Increase and Decrease.
        /// </summary>
        private struct _strOtherAction
        {
            public string Member;
            public string Operation;
            public string Value;
        }

        /// <summary>
        /// One receiver of the rule, identified by display name, with the transports the rule uses
        /// for it and the identity values carried through to ActionDefinition.
        /// </summary>
        private struct _strRuleAction
        {
            public string ReceiverName;
            public bool SMTPtransport;
            public bool SNMPtransport;
            public bool TAPtransport;
            //гуид действия
            public string guid;
            //rowversion действия
            public string rowversion;
        }

        private _strOtherAction m_strOtherAction;
        private _strRuleAction m_strRuleAction;

        //---- private funcs -----------------------------------------------------

        //---------------------------------------------------------------------
        /// <summary>
        /// Page loading.
        /// Show items from the model in control.
        /// </summary>
        //---------------------------------------------------------------------
        private void Page_Load(object sender, System.EventArgs e)
        {
            // The id from writeStart pairs the end-of-load log entry with the start entry.
            int __methodStartLogId;

            Log.writeStart(out __methodStartLogId, LogLevel.User_4, "Start 'ControlActions' Page loading...");

            try
            {
                // Control for Private/Public Actions--------------------------
                ControlListBoxEx ControlPrivateActions = (ControlListBoxEx)this.FindControl("ConditionListBoxExActions");

                // Control for Private/Public Receivers--------------------------
                ControlListBoxEx ControlPrivateReceivers = (ControlListBoxEx)this.FindControl("ConditionListBoxExReceivers");

                // Runs on every request, postbacks included, so the buttons follow the current
                // rights.
                this.ButtonAddRcv.Disabled = !rightsForWrite;
                this.ButtonDeleteRcv.Disabled = !rightsForWrite;

                //----- Create description for members of rule condition-----

                int lastch_Descr = 0;

                // This loop runs on postbacks too. The hidden description fields are created
                // dynamically, so they must be added again on each request for ASP.NET to restore
                // their posted values, and their IDs only match across requests if the model
                // enumerates in the same order.
                foreach (ModelClass modelClass in Model.Model.ModelClasses)
                {
                    foreach (ModelMember modelMember in modelClass.ClassMembers)
                    {
                        // Only Property members are counted. Because the counter and the drop-down
                        // advance together, descr_N holds the description of drop-down item N; for
                        // class A with properties X and Y, this gives "A.X"/descr_0 and
                        // "A.Y"/descr_1.
                        if (modelMember.DefinitionType == MemberDefinitionType.Property)
                        {
                            // pairClassMember = "ClassName.Member"
                            string pairClassMember = modelClass.Name + "." + modelMember.Name;

                            // Control for Description
                            HtmlInputHidden descr = new HtmlInputHidden();

                            descr.ID = "descr_" + lastch_Descr.ToString();

                            // Items and description values are set only on the first request; on
                            // postback the drop-down and hidden values come back with the request.
                            if (this.IsPostBack == false)
                            {
                                // Add items in DropDownList
                                DropDownListMembers.Items.Add(pairClassMember);

                                //Set description
                                descr.Value = GetMemberDescription(pairClassMember);
                            }

                            //на сервере добавляем в фигуру для description
                            divForDescr.Controls.Add(descr);

                            ++lastch_Descr;
                        }
                    }
                }

                // Runs only on the first request, so the host-supplied lists are loaded into the
                // list controls once and later edits in the browser are not overwritten.
                if (this.IsPostBack == false)
                {
                    // Add items in DropDownList

                    Instance[] topInstance = this.Cfg.getRootInstancesEx(this.Model);
                    Instance[] arrayInstances;
                    //listbox PrivateReceivers
                    arrayInstances = this.Cfg.getMemberInstances(this.Model, topInstance[0], topInstance[0].Class.AllMembers["AlertReceivers"]);

                    // Each receiver's item value is "<Id>_<S>_<N>_<T>", with each flag from
                    // CRule.BoolToDigStr. For example, Id 42 with SMTP addresses, no SNMP
                    // addresses and both TAP numbers gives "42_" + BoolToDigStr(true) + "_" +
                    // BoolToDigStr(false) + "_" + BoolToDigStr(true).
                    foreach (Instance item in arrayInstances)
                    {
                        Attributes attrs = this.Cfg.getAttributes(this.Model, item);

                        string strdd = item.Id.ToString() + "_";

                        // SmtpAddresses : SMTPenabled; SnmpAddresses: SNMPenabled; TapPhoneNumber and TapPagerNumber: TAPenabled.

                        // <<AlertReceiver>> row item.Id; <<Attributes>> "_SMTPenabled_SNMPenabled_TAPenabled".
                        bool SMTPenabled = !attrs.isNull("SmtpAddresses");
                        // A transport counts as available when its address attribute is not null.
                        bool SNMPenabled = !attrs.isNull("SnmpAddresses");

                        // Takes the first TAP instance of the receiver; a receiver without one
                        // throws and ends loading in the catch.
                        Instance TAP = this.Cfg.getMemberInstances(this.Model, item, item.Class.AllMembers["TAP"])[0];
                        Attributes attrTAP = this.Cfg.getAttributes(this.Model, TAP);

                        // TAP is available only when both the phone number and the pager number
                        // are set.
                        bool TAPenabled = (!attrTAP.isNull("TapPhoneNumber")) && (!attrTAP.isNull("TapPagerNumber"));

                        strdd = strdd + CRule.BoolToDigStr(SMTPenabled) + "_";
                        strdd = strdd + CRule.BoolToDigStr(SNMPenabled) + "_";
                        strdd = strdd + CRule.BoolToDigStr(TAPenabled);

                        // Add local AlertReceivers into the control.
                        DropDownListReceivers.Items.Add(new ListItem(attrs["Name"].Value, strdd));

                        // choose the selected one
                        if (item.Id == this.SelectedARid)
                        {
                            // The receiver whose Id equals SelectedARid is preselected by name;
                            // with the default of 0, nothing is preselected unless a receiver has
                            // Id 0.
                            ControlPrivateReceivers.SelectedARname = attrs["Name"].Value;
                        }
                    }
                    // Create objects for posting interactive events of client part
                    this.DropDownListMembers.Attributes.Add("onchange", "ChangeDescriptionAction();");
                    // These names are client-side script functions that the rendered page is
                    // expected to define.
                    ButtonInsert.Attributes.Add("onclick", "InsertItemAction()");
                    ButtonDelete.Attributes.Add("onclick", "deleteItemAction()");
                    ButtonReplace.Attributes.Add("onclick", "replaceItemAction()");

                    //--[ Action ] --------------------------
                    // Add items In private/public Actions listbox

                    for (int i = 0; i < this.m_alistOtherAction.Count; i++)
                    {
                        string strItem;
                        ArrayList arlist;
                        _strOtherAction otherAction = (_strOtherAction)m_alistOtherAction[i];
                        strItem = GetRuleOtherActionString(otherAction);
                        arlist = new ArrayList();
                        arlist.Add(strItem);
                        arlist.Add(otherAction.Member);
                        arlist.Add(otherAction.Operation);
                        arlist.Add(otherAction.Value);
                        ControlPrivateActions.AddRow(arlist);
                    }

                    //--[ AlertReceiver ] --------------------------
                    // "Добавить"
                    ButtonAddRcv.Attributes.Add("onclick", "addItemRcv()");
                    ButtonDeleteRcv.Attributes.Add("onclick", "deleteItemRcv()");

                    // Receiver rows have nine cells: name, three transport flags, rowversion, guid
                    // and the receiver's three availability flags. The count is set explicitly
                    // only when there are no rows to add.
                    if (m_alistRuleAction.Count == 0)
                        ControlPrivateReceivers.CellCount = 9;
                    for (int i = 0; i < this.m_alistRuleAction.Count; i++)
                    {
                        _strRuleAction ruleAction = (_strRuleAction)m_alistRuleAction[i];
                        // Matching is by display text, so a saved receiver name that no longer
                        // exists yields null.
                        ListItem lit = DropDownListReceivers.Items.FindByText(ruleAction.ReceiverName);

                        //-------------------------------------------
                        ArrayList arlist;
                        arlist = new ArrayList();
                        arlist.Add(ruleAction.ReceiverName);
                        arlist.Add(CRule.BoolToDigStr(ruleAction.SMTPtransport));
                        arlist.Add(CRule.BoolToDigStr(ruleAction.SNMPtransport));
                        arlist.Add(CRule.BoolToDigStr(ruleAction.TAPtransport));
                        arlist.Add(ruleAction.rowversion);
                        arlist.Add(ruleAction.guid);
                        // Split parts 1 to 3 are the availability flags of the receiver; if the
                        // saved name no longer matches a receiver in the drop-down, lit is null
                        // and the transports are shown as unavailable.
                        string none = CRule.BoolToDigStr(false);
                        // The fallback string starts with "_" so that, once split, indices 1 to 3
                        // line up with the flags exactly as they do for a real "<Id>_..." value.
                        string[] words = (lit != null ? lit.Value : "_" + none + "_" + none + "_" + none).Split('_');
                        arlist.Add(words[1]);
                        arlist.Add(words[2]);
                        arlist.Add(words[3]);
                        ControlPrivateReceivers.AddRow(arlist);
                    }
                    //Устанавливаем ничего не выделено в первой строке ACTIONS RECEIVERS
                    this.LabelSelItemRcvListBox.Value = "-1";
                }
            }
            catch(Exception e1)
            {
                // The error path casts the page to RuleProperties and looks up txtException and
                // pnlException, so these must exist on the containing page.
                Log.writeFailed(LogLevel.Error_1, "Page failed with the exception : " + e1.ToString());

                RuleProperties myPage = (RuleProperties)this.Page;
                System.Web.UI.WebControls.TextBox txt = (System.Web.UI.WebControls.TextBox)myPage.FindControl("txtException");
                txt.CssClass = "errorsmsg";
                txt.Text = e1.Message;
                Panel pnl = (Panel)myPage.FindControl("pnlException");
                pnl.Visible = true;
                return;
            }

            Log.writeOk(__methodStartLogId, LogLevel.User_4, "End 'ControlActions' Page loading.");
        }

        /// <summary>
        /// Built from the receiver list control's current rows, not from m_alistRuleAction, so it
        /// reflects edits made in the browser.
        /// </summary>
        public ArrayList RuleActions
        {
            // чтение и запись действий
            get
            {
                ControlListBoxEx ControlPrivateReceivers = (ControlListBoxEx)this.FindControl("ConditionListBoxExReceivers");

                // Returns null rather than an empty list when there are no receiver rows.
                if (ControlPrivateReceivers.RowCount == 0)
                    return null;

                ArrayList arl = new ArrayList();

                for (int i = 0; i < ControlPrivateReceivers.RowCount; i++)
                {
                    ActionDefinition ArReceiver = new ActionDefinition();

                    RuleAttributes myAttrs = new RuleAttributes(ArReceiver);
                    ArReceiver.m_attrs = myAttrs;

                    // The literal text "null" in the guid cell (5) or the rowversion cell (4) is
                    // turned into an empty string.
                    string value5 = ControlPrivateReceivers.GetValue(i, 5);
                    if (value5 == "null")
                        ArReceiver.m_guid = "";
                    else
                        ArReceiver.m_guid = value5;

                    string value4 = ControlPrivateReceivers.GetValue(i, 4);
                    if (value4 == "null")
                        ArReceiver.m_rowversion = "";
                    else
                        ArReceiver.m_rowversion = value4;

                    myAttrs["Receiver"] = ControlPrivateReceivers.GetValue(i, 0);

                    // For the selected row, the transport flags are taken from the three
                    // checkboxes; for every other row they come from stored cells 1 to 3.
                    if (ControlPrivateReceivers.SelectedIndex == i)
                    {
                        myAttrs["SmtpTransport"] = CRule.BoolToDigStr(this.CheckBoxSMTP.Checked);
                        myAttrs["SnmpTransport"] = CRule.BoolToDigStr(this.CheckBoxSNMPTrap.Checked);
                        myAttrs["TapTransport"] = CRule.BoolToDigStr(this.CheckBoxTAP.Checked);
                    }
                    else
                    {
                        myAttrs["SmtpTransport"] = ControlPrivateReceivers.GetValue(i, 1);
                        myAttrs["SnmpTransport"] = ControlPrivateReceivers.GetValue(i, 2);
                        myAttrs["TapTransport"] = ControlPrivateReceivers.GetValue(i, 3);
                    }
                    arl.Add(ArReceiver);
                }
                return arl;
            }
            set
            {
                // Clears the list first, so each assignment replaces the earlier receivers; a null
                // value throws at value.Count.
                m_alistRuleAction.Clear();

                for (int i = 0; i < value.Count; i++)
                {
                    ActionDefinition ArReceiver = (ActionDefinition)value[i];

                    m_strRuleAction.guid = ArReceiver.m_guid;

                    m_strRuleAction.rowversion = ArReceiver.m_rowversion;

                    RuleAttributes myAttrs = ArReceiver.m_attrs;

                    m_strRuleAction.ReceiverName = myAttrs["Receiver"];
                    // digStrToBool is the inverse of the BoolToDigStr used when the rows are
                    // built.
                    m_strRuleAction.SNMPtransport = CRule.digStrToBool(myAttrs["SnmpTransport"]);
                    m_strRuleAction.TAPtransport = CRule.digStrToBool(myAttrs["TapTransport"]);
                    m_strRuleAction.SMTPtransport = CRule.digStrToBool(myAttrs["SmtpTransport"]);

                    // Add Rule Action in list
                    this.m_alistRuleAction.Add(this.m_strRuleAction);
                }
            }
        }

        /// <summary>
        /// Each row except the last becomes an &lt;action&gt; element with &lt;member&gt;,
        /// &lt;operation&gt; and &lt;value&gt; children taken from cells 1, 2 and 3.
        /// </summary>
        public string OtherActionsInXML
        {
            get
            {
                XmlDocument doc1 = new XmlDocument();

                doc1.LoadXml("<actions></actions>");

                ControlListBoxEx ControlPrivateActions = (ControlListBoxEx)this.FindControl("ConditionListBoxExActions");

                int rows = ControlPrivateActions.RowCount;

                XmlNode root1 = doc1.DocumentElement;

                // rows - 1 leaves out the last row, which is the "(Empty)" placeholder; for
                // example, three rows (two actions plus the placeholder) give two <action>
                // elements, and zero rows give an empty <actions> element.
                for (int index = 0; index < rows - 1; index++)
                {
                    XmlElement el1 = doc1.CreateElement("action");
                    root1.AppendChild(el1);
                    XmlNode na1 = el1;
                    XmlElement el3 = doc1.CreateElement("member");
                    el3.InnerText = ControlPrivateActions.GetValue(index, 1);
                    na1.AppendChild(el3);
                    el3 = doc1.CreateElement("operation");
                    el3.InnerText = ControlPrivateActions.GetValue(index, 2);
                    na1.AppendChild(el3);
                    el3 = doc1.CreateElement("value");
                    el3.InnerText = ControlPrivateActions.GetValue(index, 3);
                    na1.AppendChild(el3);
                }

                return doc1.InnerXml;
            }
            set
            {
                // A null or empty value adds no actions, but the placeholder below is still
                // appended.
                if ((value != null) && (value != string.Empty))
                {
                    XmlDocument doc = new XmlDocument();
                    // With a null resolver, LoadXml fetches no external DTDs or entities.
                    doc.XmlResolver = null;

                    doc.LoadXml(value);

                    XmlNode root = doc.DocumentElement;

                    // Only direct children named "action" are read; other elements are ignored.
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (node.Name == "action")
                        {
                            foreach (XmlNode node1 in node.ChildNodes)
                            {
                                switch (node1.Name)
                                {
                                    case "member":
                                        m_strOtherAction.Member = node1.InnerText;
                                        // Inside a switch, continue moves to the next child node;
                                        // child names outside the three cases are skipped.
                                        continue;
                                    case "operation":
                                        m_strOtherAction.Operation = node1.InnerText;
                                        continue;
                                    case "value":
                                        m_strOtherAction.Value = node1.InnerText;
                                        continue;
                                }
                            }
                            // Add Other Action in list
                            m_alistOtherAction.Add(m_strOtherAction);
                        }
                    }
                }
                // пустое действие в конце списка
                m_strOtherAction.Member = "(Empty)";
                // The setter always appends this "(Empty)" placeholder last; the getter and
                // ActionsCount each exclude one entry for it.
                m_strOtherAction.Operation = "";
                m_strOtherAction.Value = "";
                m_alistOtherAction.Add(m_strOtherAction);
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Returns rule action for View one in the listbox
        /// </summary>
        /// <param name="it_OA">Other action</param>
        /// <returns>string</returns>
        //---------------------------------------------------------------------
        private string GetRuleOtherActionString(_strOtherAction it_OA)
        {
            // Builds "Member Operation[ by] Value" and trims trailing spaces. For example, "C.N",
            // "Increase", "5" gives "C.N Increase by 5"; "C.N", "Set", "" gives "C.N Set"; an
            // unrecognised operation is left out, giving "Member Value".
            string strRB = it_OA.Member + " ";
            switch (it_OA.Operation)
            {
                case "Set":
                    strRB = strRB + it_OA.Operation + " ";
                    break;

                case "Reset":
                    strRB = strRB + it_OA.Operation + " ";
                    break;

                case "Increase":
                    strRB = strRB + it_OA.Operation + " by ";
                    break;

                case "Decrease":
                    strRB = strRB + it_OA.Operation + " by ";
                    break;
            }

            strRB += it_OA.Value;
            strRB = strRB.TrimEnd(' ');
            return strRB;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// "Button 'ButtonCheck' click"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //---------------------------------------------------------------------

        private void ButtonCheck_Click(object sender, System.EventArgs e)
        {
            // Handles a server Click; the handler is attached in InitializeComponent.
            Log.write(LogLevel.User_4, "Button 'ButtonCheck' was pressed.");

            try
            {
                // RuleProperties => owner <= owner.
                RuleProperties myPage = (RuleProperties)this.Page;

                // Create Rule object from one debited in pages' controls.
                RuleDefinition rule = new RuleDefinition();

                // Control with information about Rule Operands tree.
                ControlCondition controlCondition = (ControlCondition)myPage.FindControl("CondControl");

                // Initialize Rule Object with fields from interface.
                RuleAttributes myAttrs = new RuleAttributes(rule);
                // The attributes are written through rule.m_attrs, so they are the ones the rule
                // itself reads during check.
                myAttrs = rule.m_attrs;

                // Load strings with rule into Rule object.
                myAttrs["RuleOperands"] = controlCondition.RuleOperandsInXML;
                // Only the operands and the other actions go into the checked rule; receivers are
                // not part of it.
                myAttrs["OtherActions"] = this.OtherActionsInXML;

                // Check the rule.
                rule.check(myPage);
            }
            catch (Exception e1)
            {
                // rule.check reports an invalid rule by throwing; its message is shown with the
                // errorsmsg style.
                Log.writeFailed(LogLevel.Error_1, "Page failed with the exception : " + e1.ToString());

                RuleProperties myPage = (RuleProperties)this.Page;
                System.Web.UI.WebControls.TextBox txt = (System.Web.UI.WebControls.TextBox)myPage.FindControl("txtException");
                txt.CssClass = "errorsmsg";
                txt.Text = e1.Message;
                Panel pnl = (Panel)myPage.FindControl("pnlException");
                pnl.Visible = true;
                return;
            }

            // Show that check was correct.
            RuleProperties checkedPage = (RuleProperties)this.Page;
            System.Web.UI.WebControls.TextBox txtResult = (System.Web.UI.WebControls.TextBox)checkedPage.FindControl("txtException");

            txtResult.CssClass = "noerrorsmsg";
            txtResult.Text = "Expression is correct.";

            Panel pnlResult = (Panel)checkedPage.FindControl("pnlException");
            pnlResult.Visible = true;
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// Returns str
        /// Gets description of the Class Member
        /// </summary>
        /// <param name="ClassMember"></param>
        /// <returns>string</returns>
        //---------------------------------------------------------------------
        public string GetMemberDescription(string ClassMember)
        {
            string str;

            try
            {
                // Expects "Class.Member". Only the first two parts are used, so "A.B.C" looks up
                // member B, and a string with no dot throws in the next statement.
                string[] Words = ClassMember.Split('.');

                string Class = Words[0];
                string Member = Words[1];

                // An unknown class or member name surfaces as an exception from these lookups or
                // from the dereference after them.
                ModelClass cModelClass = Model.Model.ModelClasses[Class];
                ModelMember cModelMember = cModelClass.AllMembers[Member];

                str = cModelMember.Explanation;

            }
            catch (Exception e)
            {
                // A failure is shown in the page's error panel and returns an empty description,
                // so Page_Load continues with the next member.
                Log.writeFailed(LogLevel.Error_1, "Page failed with the exception : " + e.ToString());

                RuleProperties myPage = (RuleProperties)this.Page;
                System.Web.UI.WebControls.TextBox txt = (System.Web.UI.WebControls.TextBox)myPage.FindControl("txtException");
                txt.CssClass = "errorsmsg";
                txt.Text = e.Message;
                Panel pnl = (Panel)myPage.FindControl("pnlException");
                pnl.Visible = true;

                str = string.Empty;
            }

            return str;
        }

        /// <summary>
        /// Compared with each receiver's Id in Page_Load to choose the preselected receiver.
        /// </summary>
        private int _selectedARid = 0;
        public int SelectedARid { get { return this._selectedARid; } set { this._selectedARid = value; } }

        protected System.Web.UI.HtmlControls.HtmlAnchor aGotoCurrentRcv;

        /// <summary>
        /// Holds the read-only flag as "true" or "false" text in a hidden field, so it travels
        /// through the browser between requests.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hIsReadOnly;

        //---------------------------------------------------------------------
        /// <summary>
        /// Установка/возврат значения ReadOnly.
        /// </summary>
        //---------------------------------------------------------------------
        public bool IsReadOnly
        {
            get
            {
                // The comparison ignores case; any other text, including an empty value, reads as
                // false.
                if (this.hIsReadOnly.Value.ToLower() == "true")
                    return true;
                else
                    return false;
            }
            set
            {
                this.hIsReadOnly.Value = value.ToString().ToLower();
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Возврат количества действий.
        /// </summary>
        //---------------------------------------------------------------------
        public int ActionsCount
        {
            get
            {
                // Counts the setter-filled lists, not the rows edited on the page. The 1
                // subtracted is the "(Empty)" placeholder; two actions plus the placeholder and
                // three receivers give 3 - 1 + 3 = 5.
                return m_alistOtherAction.Count - 1 + m_alistRuleAction.Count;
            }
        }


        // -------------------------- ДЛЯ РЕАЛИЗАЦИИ WEB FORM DESIGNER --------------------------

        override protected void OnInit(System.EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // The Load handler is attached in InitializeComponent before the base OnInit runs.
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ButtonCheck.Click += new System.EventHandler(this.ButtonCheck_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
}
