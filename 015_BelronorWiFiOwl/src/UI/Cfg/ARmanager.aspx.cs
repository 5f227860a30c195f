/*
 * Lets a user pick one alert receiver from the configuration and tick which alert rules should
 * notify it. Page_Load finds the receiver (from the idAR query value on a first request, from the
 * hidden ARID field on a postback) and stores its name and transport flags in hidden fields
 * through FillReceiverFields. It then builds one table row per rule, with a category link, a rule
 * link and an auto-postback checkbox. Each row shares a row number that appears in the control IDs
 * and in the "Rule_" session key, and the checkbox handlers use it to find the rule to update. The
 * select-all buttons reload every rule, add or remove this receiver's action in each, and save
 * them together.
 */
namespace Belronor.WiFiOwl.UI.Cfg
{
    #region Using provisions
    using System;
    using System.Collections;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Config;
    using Rules;
    using CommonTools;
    #endregion


    /// <summary>
    /// Страница "Получатели оповещений и правила"
    /// </summary>
    public class ARmanager : GenericPage
    {
        protected System.Web.UI.WebControls.TextBox txtException;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divTable;
        protected System.Web.UI.WebControls.Panel pnlException;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divBtn;
        protected System.Web.UI.HtmlControls.HtmlInputButton ButtonBack;
        /// <summary>
        /// Carries the selected receiver's Id across postbacks; the postback branch of Page_Load
        /// and the back button read it.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden ARID;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Label LabelARname;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divHeader;
        protected System.Web.UI.HtmlControls.HtmlInputButton ButtonSelectAll;
        protected System.Web.UI.HtmlControls.HtmlInputButton ButtonUnSelectAll;
        protected System.Web.UI.WebControls.DropDownList DropDownListAR;

        #region Private Members

        /// <summary>
        /// Holds the selected receiver's name; rule actions are matched to the receiver by
        /// comparing their "Receiver" attribute with this value.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hARname;
        /// <summary>
        /// Holds the digit-string flag from CRule.BoolToDigStr; it is copied into the SmtpTransport
        /// attribute of any action added for this receiver, as hSNMP and hTAP are for their
        /// transports.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hSMTP;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hSNMP;
        /// <summary>
        /// Filled with rows built in Page_Load on every request, postbacks included, so the dynamic
        /// checkboxes exist with the same IDs when posted values and CheckedChanged events are
        /// matched to them.
        /// </summary>
        protected System.Web.UI.WebControls.Table tbl_report;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hScrollPos;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hTAP;
 
        #endregion

        #region Page Loader		
        /// <summary>
        /// Процедура подготовки страницы
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            int iLogNum = 0;
            Log.writeStart(out iLogNum, LogLevel.NavigationActions, "Start Page loading...");

            try
            {
                // Users without write access see the bulk buttons disabled; ChangeAllRuleStatus
                // and ch_CheckedChanged also check the rights themselves.
                ButtonSelectAll.Disabled = !IsRightsOKforWrite();
                ButtonUnSelectAll.Disabled = !IsRightsOKforWrite();

                String sARname = String.Empty;
                Int32 iAR = -1;
              
                if (!IsPostBack)
                {   //Первый вызов, нужно определить АР
                    // idAR arrives from the drop-down redirect or from a back link. If it is
                    // absent or matches no receiver, indexSelected stays 0 and the first receiver
                    // is shown. A non-numeric value throws and is reported by the catch below.
                    if (Request.Params["idAR"] != null) // переход на данную страницу и выбор другого АР
                        iAR = Convert.ToInt32(Request.Params["idAR"]);                 

                    DropDownListAR.Items.Clear();
                    Instance[] rootInstances = Cfg.getRootInstancesEx(this);
                    // Receivers are the member instances under the "AlertReceivers" member of the
                    // first root instance.
                    Instance[] ARs = Cfg.getMemberInstances(this, rootInstances[0], rootInstances[0].Class.AllMembers["AlertReceivers"]);          
                    Int32 indexSelected = 0;
                    // With no receivers the method returns before any rule rows are built, and no
                    // "End Page loading" entry is logged.
                    if (ARs.Length <=0 )
                        return;
                    for (Int32 i = 0; i <ARs.Length; i++)
                    {
                        Instance AR = ARs[i];
                        Attributes tAttrs = Cfg.getAttributes(this, AR);
                        DropDownListAR.Items.Add(new ListItem(tAttrs["Name"].Value, AR.Id.ToString()));
                        // Example: for idAR=7, if the third receiver has Id 7, indexSelected
                        // becomes 2 and that entry is selected.
                        if (AR.Id == iAR)
                            indexSelected = i;
                    }

                    Instance ar_instance = ARs[indexSelected];
                    iAR = ARs[indexSelected].Id;
                    ARID.Value = iAR.ToString();
                    sARname = FillReceiverFields(ar_instance);

                    DropDownListAR.SelectedIndex = indexSelected;         
                }
                else
                {   //Возвращение из других страниц
                    // If the stored Id no longer matches any receiver, the loop below leaves the
                    // first receiver in place and ARID is rewritten to its Id.
                    iAR = Convert.ToInt32(ARID.Value);

                    Instance[] rootInstances = Cfg.getRootInstancesEx(this);
                    Instance[] ARs = Cfg.getMemberInstances(this, rootInstances[0], rootInstances[0].Class.AllMembers["AlertReceivers"]);
                    if (ARs.Length <= 0)
                    {
                        // Clears the receiver fields so the handlers that run after Page_Load see
                        // an empty receiver name and empty flags.
                        hARname.Value = String.Empty;
                        hSMTP.Value = String.Empty;
                        hSNMP.Value = String.Empty;
                        hTAP.Value = String.Empty;
                        return;
                    }
                    Instance ar_instance = ARs[0];
                    for (Int32 i = 0; i < ARs.Length; i++)
                    {
                        if (ARs[i].Id == iAR)
                        {
                            ar_instance = ARs[i];
                            break;
                        }
                    }
                    iAR = ar_instance.Id;
                    ARID.Value = iAR.ToString();
                    sARname = FillReceiverFields(ar_instance);
                }

                RulesList cRules = new RulesList();         
                // Rules are loaded together with their actions so a first request can work out
                // each checkbox from the existing actions.
                cRules.loadWithActions(this);

                CategoryDefinition cChapter = new CategoryDefinition();
                String sChapter = string.Empty;
                // Counts rows across all categories. Its value is the suffix shared by
                // "linkRule_", "checkbox_" and the "Rule_" session key, which is how
                // ch_CheckedChanged ties a checkbox back to its rule.
                Int32 nRowCount = 0;
                for (Int32 iC = 0; iC < cRules.m_categories.Count; iC++)
                {   //перебор категорий
                    cChapter = (CategoryDefinition)cRules.m_categories[iC];
                    ArrayList lR = cChapter.ruleList;
                    for (Int32 iR = 0; iR < lR.Count; iR++)
                    {   //перебор правил
                        TableRow row = new TableRow();
                        this.tbl_report.Controls.Add(row);

                        // True only for odd counts. Example: for 3, 3/2*2 is 2, so the row gets
                        // "zebra1"; for 4, 4/2*2 is 4, so it gets "zebra0".
                        if (nRowCount != (nRowCount / 2) * 2)
                            row.CssClass = "zebra1";
                        else row.CssClass = "zebra0";

                        TableCell c1 = new TableCell();
                        row.Cells.Add(c1);
                        TableCell c2 = new TableCell();
                        row.Cells.Add(c2);
                        TableCell c3 = new TableCell();
                        row.Cells.Add(c3);

                        // sChapter remembers the last category printed, so the category link
                        // appears only in the first row of each category.
                        if (sChapter != cChapter.name)
                        {
                            sChapter = cChapter.name;
                            HtmlAnchor hlch = new HtmlAnchor();
                            c1.Controls.Add(hlch);
                            hlch.HRef = SiteLayout.RulesCategories + "?RuleCatName=" + System.Web.HttpUtility.UrlEncode(cChapter.name);
                            hlch.InnerText = cChapter.name;
                        }

                        HtmlAnchor hlr = new HtmlAnchor();
                        c2.Controls.Add(hlr);
                        hlr.ID = "linkRule_" + nRowCount;

                        RuleDefinition cRule = (RuleDefinition)lR[iR];
                        String srule = "Rule_" + nRowCount;
                        // The rule object, actions included, is stored in the session on every
                        // load so the checkbox handler can reuse it without reloading the rules.
                        Session[srule] = cRule;
                        String sRuleName = cRule.m_attrs["Name"];
                        // The back-page value carries the current receiver Id after "idAR@".
                        hlr.HRef = SiteLayout.RuleProperties + "?RuleName=" + System.Web.HttpUtility.UrlEncode(sRuleName) + "&Control=1&BackPage=ARmanager.aspx@idAR@" + ARID.Value;
                        hlr.InnerText = sRuleName;

                        CheckBox ch = new CheckBox();
                        c3.Controls.Add(ch);
                        ch.ID = "checkbox_" + nRowCount;
                        ch.Text = String.Empty;
                        // Each tick posts back at once, and ch_CheckedChanged then saves the
                        // change for that single rule.
                        ch.AutoPostBack = true;
                        ch.CssClass = "checkbox";
                        ch.CheckedChanged += new System.EventHandler(this.ch_CheckedChanged);

                        ch.Enabled = IsRightsOKforWrite();

                        // The checked state is set from stored data only on a first request. On a
                        // postback the checkbox keeps the posted state. A box is checked when any
                        // action of the rule names this receiver.
                        if (!IsPostBack)
                        {
                            Boolean bch = false;
                            ArrayList cActions = cRule.m_ruleActions;
                            for (Int32 iA = 0; iA < cActions.Count; iA++)
                            {   //перебор Actions   
                                ActionDefinition cAction = (ActionDefinition)cActions[iA];
                                if (cAction.m_attrs["Receiver"] == sARname)
                                    bch = true;
                            }
                            ch.Checked = bch;
                        }
                        nRowCount++;
                    }
                }
            }
            catch (Exception ex)
            {                
                // The error is shown in pnlException, and the early return skips the success log
                // entry.
                Log.writeFailed(LogLevel.Error, "Page failed with the exception: " + ex);
                txtException.CssClass = "errorsmsg";
                txtException.Text = ex.Message;
                pnlException.Visible = true;
                return;
            }              

            Log.writeOk(iLogNum, LogLevel.NavigationActions, "End Page loading.");
        }     

        #endregion

        #region Web Form Designer generated code

        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs before base.OnInit, so the Load and control handlers are
            // attached before the page raises those events.
            base.OnInit(e);
        }		

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {   
            this.DropDownListAR.SelectedIndexChanged += new System.EventHandler(this.DropDownListAR_SelectedIndexChanged);
            this.ButtonBack.ServerClick += new System.EventHandler(this.ButtonBack_ServerClick);
            this.ButtonSelectAll.ServerClick += new System.EventHandler(this.ButtonSelectAll_ServerClick);
            this.ButtonUnSelectAll.ServerClick += new System.EventHandler(this.ButtonUnSelectAll_ServerClick);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        #region private methods

        private void ButtonBack_ServerClick(object sender, System.EventArgs e)
        {
            Log.write(LogLevel.NavigationActions, "Button 'ButtonBack' was pressed.");
            // Returns to the configuration explorer focused on the current receiver.
            Response.Redirect(SiteLayout.CfgExplorer + "?id=" + ARID.Value);
        }

        private void ButtonSelectAll_ServerClick(object sender, System.EventArgs e)
        {
            Log.write(LogLevel.NavigationActions, "Button 'ButtonSelectAll' was pressed.");
            
            try
            {
                // Without write rights ChangeAllRuleStatus returns without changing anything.
                ChangeAllRuleStatus(true);
            }
            catch (Exception ex)
            {
                Log.writeFailed(LogLevel.Error, "Page failed with the exception: " + ex);
                txtException.CssClass = "errorsmsg";
                txtException.Text = ex.Message;
                pnlException.Visible = true;
            }           
        }

        private void ButtonUnSelectAll_ServerClick(object sender, System.EventArgs e)
        {
            Log.write(LogLevel.NavigationActions, "Button 'ButtonUnSelectAll' was pressed.");
            
            try
            {
                ChangeAllRuleStatus(false);
            }
            catch (Exception ex)
            {
                Log.writeFailed(LogLevel.Error, "Page failed with the exception: " + ex);
                txtException.CssClass = "errorsmsg";
                txtException.Text = ex.Message;
                pnlException.Visible = true;
            }
        }

        /// <summary>
        /// Runs after Page_Load has rebuilt the table. The row number comes from the sender's ID;
        /// for example "checkbox_4" gives "4", which leads to "linkRule_4" and the session key
        /// "Rule_4".
        /// </summary>
        private void ch_CheckedChanged(object sender, System.EventArgs e)
        {
            Log.write(LogLevel.NavigationActions, "'ch_CheckedChanged' event was occurred (sender.id = " + ((CheckBox)sender).ID + ").");

            try
            {
                CheckBox cbx = (CheckBox)sender;
                if (!IsRightsOKforWrite())
                {   //обработка попытки записи без соответствующих прав
                    // Without write rights the tick is undone on the page and nothing is saved.
                    cbx.Checked = !cbx.Checked;
                    return;
                }

                Table tbl_report = (Table)divTable.FindControl("tbl_report");
                if (tbl_report == null)
                    return;

                //Определение имени правила
                String strCHid = ((CheckBox)sender).ID;
                Boolean bCheck = ((CheckBox)sender).Checked;
                String n = strCHid.Split('_')[1];
                if (sender == null)
                    return;
                HtmlAnchor hlr = (HtmlAnchor)tbl_report.FindControl("linkRule_" + n);
                if (hlr == null) 
                    return; 
                // The rule name is taken from the link text, which Page_Load set from the rule's
                // Name attribute.
                String sRuleName = hlr.InnerText;

                //Состояние правила
                String srule = "Rule_" + n;
                RuleDefinition rDef = new RuleDefinition();
                // The session copy is used when present. Otherwise the rules are reloaded and
                // searched by name, stopping at the first match; if nothing matches, the new empty
                // RuleDefinition is used.
                if (Session[srule] != null)
                {
                    rDef = (RuleDefinition)Session[srule];
                }
                else
                {
                    RulesList cRules = new RulesList();
                    cRules.load(this);
                    Boolean r_bfound = false;
                    for (Int32 iC = 0; iC < cRules.m_categories.Count && !r_bfound; iC++)
                    {   //перебор категорий
                        CategoryDefinition cChapter = (CategoryDefinition)cRules.m_categories[iC];
                        ArrayList lR = cChapter.ruleList;
                        for (Int32 iR = 0; iR < lR.Count && !r_bfound; iR++)
                        {   //перебор правил
                            RuleDefinition tDef = (RuleDefinition)lR[iR];
                            if (tDef.m_attrs["Name"] == sRuleName)
                            {
                                rDef = tDef;
                                r_bfound = true;
                            }
                        }
                    }
                    // load() is used above instead of loadWithActions, so only the chosen rule's
                    // actions are loaded here, before they are changed.
                    rDef.loadActions(this);
                }

                // Only this one rule's action list is written back to storage.
                ChangeRuleActionList(ref rDef, bCheck,
                                        hARname.Value, hSMTP.Value, hSNMP.Value, hTAP.Value);
                rDef.saveActions(this);
            }
            catch (Exception ex)
            {
                Log.writeFailed(LogLevel.Error, "Page failed with the exception: " + ex);
                txtException.CssClass = "errorsmsg"; 
                txtException.Text = ex.Message;
                pnlException.Visible = true;
            }                     
        }

        /// <summary>
        /// Finds the last action whose Receiver equals sARName. When checking, it adds an action
        /// with the receiver name and the three transport flags only if none exists, so repeated
        /// checks do not create duplicates. When unchecking, it removes that single found action;
        /// for example, if actions 1 and 3 both name the receiver, only action 3 is removed.
        /// </summary>
        private void ChangeRuleActionList(ref RuleDefinition rDef, Boolean bCheck,
                                   String sARName, String sSMTP, String sSNMP, String sTap)
        {
            ArrayList cActions = rDef.m_ruleActions;
            Int32 nEl = -1;
            for (Int32 iA = 0; iA < cActions.Count; iA++)
            {   //перебор Actions   
                ActionDefinition cAction = (ActionDefinition)cActions[iA];
                if (cAction.m_attrs["Receiver"] == sARName)
                    nEl = iA;
            }

            if (bCheck)
            {   //операция включения правила для АР
                if (nEl == -1)
                {   //не нашлось, добавляем новое
                    ActionDefinition cAction = new ActionDefinition();
                    RuleAttributes cAttr = new RuleAttributes(cAction);
                    cAction.m_attrs = cAttr;
                    cAttr["Receiver"] = sARName;
                    cAttr["SmtpTransport"] = sSMTP;
                    cAttr["SnmpTransport"] = sSNMP;
                    cAttr["TapTransport"] = sTap;       
                    cActions.Add(cAction);
                }   
            }
            else
            {   //операция отключения правила для АР
                if (nEl != -1)
                {   //удалить из действий             
                    cActions.RemoveAt(nEl);
                }
            }
            // cActions is the rule's own list, changed in place; the assignment puts the same list
            // back.
            rDef.m_ruleActions = cActions;
        }
        
        /// <summary>
        /// Applies the same add or remove to every rule in memory, saves all rule actions with one
        /// saveRuleActions call, and then sets the page checkboxes to match.
        /// </summary>
        private void ChangeAllRuleStatus(Boolean bCheck)
        {
            if (!IsRightsOKforWrite())
                return;

            String sARname = hARname.Value;

            RulesList cRules = new RulesList();
            cRules.loadWithActions(this);
            CategoryDefinition cChapter = new CategoryDefinition();
            for (Int32 iC = 0; iC < cRules.m_categories.Count; iC++)
            {   //перебор категорий
                cChapter = (CategoryDefinition)cRules.m_categories[iC];
                ArrayList lR = cChapter.ruleList;
                for (Int32 iR = 0; iR < lR.Count; iR++)
                {   //перебор правил
                    RuleDefinition rDef = (RuleDefinition)lR[iR];
                    ChangeRuleActionList(ref rDef, bCheck,
                                         hARname.Value, hSMTP.Value, hSNMP.Value, hTAP.Value);
                }
            }
            // Saving happens once, after every rule has been changed.
            cRules.saveRuleActions(this);

            //Поменять статус Checkboxs
            Table tbl_report = (Table)divTable.FindControl("tbl_report");
            if (tbl_report == null)
                return;
            for (Int32 i = 0; i < tbl_report.Rows.Count-1; i++)
            {
                // Checkboxes are found by the row-number IDs assigned in Page_Load.
                CheckBox Check = (CheckBox)tbl_report.FindControl("checkbox_" + i);
                Check.Checked = bCheck;
            }
        }

        /// <summary>
        /// Stores the receiver's name and transport flags in the hidden fields and returns the
        /// name. The SMTP and SNMP flags are true when the corresponding address attribute is not
        /// null.
        /// </summary>
        private String FillReceiverFields(Instance ar_instance)
        {
            Attributes ar_attrs = Cfg.getAttributes(this, ar_instance);
            String sARname = ar_attrs["Name"].Value;
            hARname.Value = sARname;

            Boolean b_DontSMTP = !ar_attrs.isNull("SmtpAddresses");
            hSMTP.Value = CRule.BoolToDigStr(b_DontSMTP);
            Boolean b_DontSNMP = !ar_attrs.isNull("SnmpAddresses");
            hSNMP.Value = CRule.BoolToDigStr(b_DontSNMP);

            // Uses the first member instance under "TAP"; its flag is true only when both the
            // phone number and the pager number are set.
            Instance tap = Cfg.getMemberInstances(this, ar_instance, ar_instance.Class.AllMembers["TAP"])[0];
            Attributes tAttr = Cfg.getAttributes(this, tap);
            Boolean btap = !tAttr.isNull("TapPhoneNumber") && !tAttr.isNull("TapPagerNumber");
            hTAP.Value = CRule.BoolToDigStr(btap);
            return sARname;
        }

        private Boolean IsRightsOKforWrite()
        {
            // Write access means AccessLevel equals AccessLevelWrite exactly; any other level
            // counts as read-only.
            if (this.AccessLevel == AccessLevelWrite)
                return true;
            return false;
        }
        #endregion

        private void DropDownListAR_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            Log.write(LogLevel.NavigationActions, "'DropDownListAR_SelectedIndexChanged' event was occurred (sender.id = " + ((DropDownList)sender).ID + ").");
            // Redirecting makes the page load as a first request with idAR, so the checkboxes are
            // rebuilt from the stored actions for the newly chosen receiver.
            Response.Redirect("ARmanager.aspx?idAR=" + DropDownListAR.SelectedValue);
            
        }
        
    }
}
