/*
 * Shows one monitoring rule for viewing and editing, and handles creating, saving, copying and
 * deleting it. Page_Load connects the condition, actions and affects user controls to the model
 * and config on every request. On the first request it either prepares a blank new rule or loads
 * the rule named in RuleName, caches it in Session["Rule"], fills the form and records the
 * starting values through SetPattern. Postback handlers then act on those values: SaveRule finds
 * the stored rule by PatternRuleName, overlays the form through GetRuleFromPage, validates it and
 * saves it, and Delete uses the same lookup. Back, Refresh and finished saves or deletes redirect;
 * Page_Load and most handlers log failures and show them in pnlException.
 */
namespace Belronor.WiFiOwl.UI.Alerts
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Globalization;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Microsoft.Web.UI.WebControls;
    using Belronor.WiFiOwl.Alerts;
    using Belronor.WiFiOwl.DbApi;
    using Belronor.WiFiOwl.Rules;
    using Belronor.WiFiOwl.Model;
    using Belronor.WiFiOwl.Config;
    using Belronor.WiFiOwl.CommonTools;
    using Belronor.WiFiOwl.UI.CommonCtrls;
    
    /// <summary>
    ///		Summary description for RuleProperties.
    /// </summary>
    public class RuleProperties : RegularPage
	{
		protected System.Web.UI.WebControls.Label LabelTitle;
		/// <summary>
		/// txtException and pnlException form the single message area. Handlers set its text and
		/// CSS class ('errorsmsg' for failures, 'noerrorsmsg' for a passed template check) and make
		/// the panel visible, and Page_Load hides it again on the next request.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.WebControls.Panel pnlException;

        protected System.Web.UI.WebControls.Button ButtonBack;
        protected System.Web.UI.WebControls.Button ButtonRefresh;
        protected System.Web.UI.WebControls.Button ButtonDelete;
        protected System.Web.UI.WebControls.Button ButtonSave;
        protected System.Web.UI.WebControls.Button ButtonSaveAsNew;
        protected System.Web.UI.WebControls.Label LabelAct;
        protected System.Web.UI.WebControls.DropDownList DropDownListRuleAct;
        protected System.Web.UI.WebControls.Label LabelSince;
        protected System.Web.UI.WebControls.Label LabelNm;
        protected System.Web.UI.WebControls.TextBox TextBoxRuleName;
        protected System.Web.UI.WebControls.Label LabelCat;
        protected System.Web.UI.WebControls.DropDownList DropDownListRulesCat;
        protected System.Web.UI.WebControls.TextBox TextBoxAddCat;
        protected System.Web.UI.WebControls.Label LabelDescr;
        protected System.Web.UI.WebControls.TextBox TextBoxRuleDescr;
        protected System.Web.UI.WebControls.Label LabelSev;
        protected System.Web.UI.WebControls.DropDownList DropDownListSeverity;
        protected System.Web.UI.WebControls.Label LabelEvP;
        protected System.Web.UI.WebControls.TextBox TextBoxEvalPeriod;
        protected System.Web.UI.WebControls.Button ButtonEstimate;
        protected TabStrip TabStrip1;
        protected MultiPage MultiPage1;
        protected System.Web.UI.HtmlControls.HtmlAnchor linkToActions;
        /// <summary>
        /// The Pattern inputs hold the field values as they were when the rule was loaded, and
        /// SetPattern writes them. PatternRuleName is also the key that Save, Delete and Refresh
        /// use to find the stored rule; an empty value means the form has no stored rule behind it.
        /// </summary>
        protected HtmlInputHidden PatternActivity;
        protected HtmlInputHidden PatternRuleName;
        protected HtmlInputHidden PatternCategory;
        protected HtmlInputHidden PatternDescr;
        protected HtmlInputHidden PatternSeverity;
        protected HtmlInputHidden PatternEvalPeriod;
        /// <summary>
        /// SetPattern resets this to 'false' each time it captures the pattern values.
        /// </summary>
        protected HtmlInputHidden FlagIsChange;
        /// <summary>
        /// Set to 'false' on the first request. GetRuleFromPage takes the category from the
        /// dropdown only while this is 'false', and otherwise requires TextBoxAddCat.
        /// </summary>
        protected HtmlInputHidden IsNewCategory;
        protected System.Web.UI.WebControls.Label LabelToAffects;
        protected System.Web.UI.WebControls.Label LabelToActions;
        protected System.Web.UI.HtmlControls.HtmlAnchor linkToAffects;
        /// <summary>
        /// Count of affected objects as text: '0' for a new rule, or the entities value of the
        /// loaded rule's affections.
        /// </summary>
        protected HtmlInputHidden hObjects;
        protected HtmlInputHidden hActivateErrMsg;
        /// <summary>
        /// Starting tab index as text, taken from the Control parameter. ButtonRefresh sends it
        /// back so that the reloaded page opens on the same tab.
        /// </summary>
        protected HtmlInputHidden hTabSelect;
        /// <summary>
        /// Return target in the form page@name@value@name@value. It is read from BackPage on the
        /// first request and carried across postbacks. ButtonBack turns it into a query string, and
        /// Page_Load reads an ARmanager.aspx target's third part as an id.
        /// </summary>
        protected HtmlInputHidden hBackPage;

        protected System.Web.UI.WebControls.RadioButton AlertDefault;
        protected System.Web.UI.WebControls.RadioButton AlertCustom;
        protected System.Web.UI.WebControls.TextBox TextBoxAlertMessage;
        protected System.Web.UI.WebControls.Button CheckAlertTemplate;
        /// <summary>
        /// Filled with the global alert template on every first load, for both new and existing
        /// rules.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden DefaultAlertTemplate;
        protected System.Web.UI.WebControls.DropDownList DropDownList1;
        /// <summary>
        /// Records whether the alert choice was 'default' or 'custom' when the page was filled;
        /// hPatternAlertMessage keeps the template text from the same moment.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hPatternCheckAlert;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hPatternAlertMessage;

        protected System.Web.UI.HtmlControls.HtmlInputButton ButtonNewCat;
        protected HtmlInputHidden hARname;
        protected envelopeHeader hdr;

		/// <summary>
		/// Runs on every request once OnInit has attached it to Load. Control wiring and
		/// write-access gating run each time, but most form filling runs only when IsPostBack is
		/// false. On postbacks the fields therefore keep what the user posted, and the click
		/// handlers, which run after Load, see those values. Any exception goes to the final catch,
		/// which shows the message and returns before the completion log entry.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
            int logHandle;            
            Log.writeStart(out logHandle, LogLevel.Details, "Start Page loading...");

            try
            {
                DropDownListRuleAct.Attributes.Add("onchange", "OnActChange()");

                // The exception panel keeps its state only for a postback raised by
                // hdr:lnkTechsupport. Every other request starts with the panel hidden, and a
                // handler can show it again.
                if (Request.Params["__EVENTTARGET"] != "hdr:lnkTechsupport")
                {
                    pnlException.Visible = false;
                }
                
                // If an ID is not found, FindControl returns null and the assignments below throw;
                // the catch then turns that into an error message.
                ControlActions wActions = (ControlActions)this.FindControl("ActControl");
                ControlCondition wCondition = (ControlCondition)this.FindControl("CondControl");
                ControlAffects wAffects = (ControlAffects)this.FindControl("AffControl");
                // These properties are set on postbacks too, because the user controls are created
                // again for every request.
                wActions.wiFiModel = this;
                wActions.wiFiCfg = this.Cfg;
                wActions.RightsForWrite = IsRightsOKforWrite();
                wCondition.wiFiModel = this.Model;
                wCondition.wiFiCfg = this.Cfg;
                wAffects.wifiModel = this.Model;

                if (!IsPostBack)
                {
                    IsNewCategory.Value = "false";
                    ButtonBack.Attributes.Add("onClick", "return onExit();");
                    ButtonRefresh.Attributes.Add("onClick", "return onExit();"); 
                    ButtonDelete.Attributes.Add("onClick", "return onDelete();");
           
                    if (Request.Params["BackPage"] != null)
                    {
                        hBackPage.Value = Request.Params["BackPage"];
                    }
                    else
                    {
                        hBackPage.Value = "";
                    }

                    if (hBackPage.Value != "")
                    {
                        // Example: the BackPage value 'ARmanager.aspx@ARid@5' splits into three
                        // parts and sets SelectedARid to 5. A target with fewer than three parts,
                        // or a non-numeric third part, throws and ends in the catch.
                        if (hBackPage.Value.Split('@')[0] == "ARmanager.aspx")
                        {
                            wActions.SelectedARid = Convert.ToInt32(hBackPage.Value.Split('@')[2]);
                        }
                    }

                    // Copies each field's model explanation into its tooltip. An empty explanation
                    // leaves the tooltip unchanged.
                    ModelClass rulesClass = this.Model.ModelClasses["Rule"];
                    ModelMember fldName = rulesClass.AllMembers["Name"];
                    if (fldName.Explanation != "")   
                    {
                        TextBoxRuleName.ToolTip = fldName.Explanation;
                    }
                    fldName = rulesClass.AllMembers["RuleCategory"];
                    if (fldName.Explanation != "")   
                    {
                        TextBoxAddCat.ToolTip = fldName.Explanation;
                    }
                    fldName = rulesClass.AllMembers["Description"];
                    if (fldName.Explanation != "")   
                    {
                        TextBoxRuleDescr.ToolTip = fldName.Explanation;
                    }
                    fldName = rulesClass.AllMembers["EvaluationPeriod"];
                    if (fldName.Explanation != "")   
                    {
                        TextBoxEvalPeriod.ToolTip = fldName.Explanation;
                    }
                }

                // Loaded on every request because the rule branch below passes it to
                // RuleDefinition.load. The category dropdown is refilled from it only on the first
                // request.
                RulesList wRules = new RulesList();
                wRules.load(this);

                if (!IsPostBack)
                {
                    DropDownListRulesCat.Items.Clear();
                    foreach (CategoryDefinition catDef in wRules.m_categories)
                    {
                        DropDownListRulesCat.Items.Add(catDef.name);
                    }
                }

                // A default alert template means a read-only text box. This runs on every request,
                // and the first-load branches below override it.
                if (AlertDefault.Checked)
                {
                    TextBoxAlertMessage.ReadOnly = true;
                }
                else 
                {
                    TextBoxAlertMessage.ReadOnly = false;
                }
                AlertCustom.Attributes.Add("onclick","enableCustomAlertTemplate()");
                AlertDefault.Attributes.Add("onclick","disableCustomAlertTemplate()");

                // With no RuleName parameter the page starts a new, unsaved rule; otherwise it
                // loads the named rule.
                string sRuleName = Request.Params["RuleName"];
                if (sRuleName == null || sRuleName == string.Empty)
                {
                    if (!IsPostBack)
                    {
                        if (DropDownListRulesCat.Items.Count > 0)
                        {
                            DropDownListRulesCat.SelectedIndex = 0;
                        }
                        // A new rule shows 0 objects and 0 actions. SetPattern and ButtonOnOff are
                        // not called here, so Delete stays disabled.
                        SetLinks(0, 0);
                        hObjects.Value = "0";
                        LabelSince.Text = string.Empty;
                        // ControlCondition - common variant
                        wCondition.RuleOperandsInXML = string.Empty;
                        // Actions - common variant
                        wActions.OtherActionsInXML = string.Empty;
                        ButtonDelete.Enabled = false;
                        TextBoxEvalPeriod.Text = "No default values.";
                        TextBoxAlertMessage.Text = RuleDefinition.GlobalAlertTemplate(this);
                        DefaultAlertTemplate.Value = RuleDefinition.GlobalAlertTemplate(this);
                        hPatternAlertMessage.Value = TextBoxAlertMessage.Text;
                        hPatternCheckAlert.Value = "default";
                        AlertDefault.Checked = true;
                        TextBoxAlertMessage.ReadOnly = true;
                        CheckAlertTemplate.Enabled = false;
                        // Clearing the entry means no rule cached by an earlier page in this
                        // session is kept while a new rule is edited.
                        Session["Rule"] = null;
                        hActivateErrMsg.Value = "Unable to switch ON the rule, because this rule hasn’t been stored yet.";
                        
                        // Control picks the starting tab, with "0" when it is missing or empty.
                        // It is kept for the refresh and opens that tab.
                        string sControlIndexInMultiPage = null;
                        if (Request.Params["Control"] == null || Request.Params["Control"] == string.Empty)
                        {
                            sControlIndexInMultiPage = "0"; 
                        }
                        else
                        {
                            sControlIndexInMultiPage = Request.Params["Control"];
                        }
                        hTabSelect.Value = sControlIndexInMultiPage;
                        // Convert.ToInt32 throws on a non-numeric Control value, and the catch
                        // below handles it.
                        TabStrip1.SelectedIndex = Convert.ToInt32(sControlIndexInMultiPage);
                    }
                }
                else
                {
                    RuleDefinition wRule = new RuleDefinition();
                    wRule.load(this, sRuleName, wRules);

                    // Set on postbacks as well, unlike the fields below, so the affects control
                    // has the rule's affections on every request.
                    wAffects.Affections = wRule.m_affections;

                    if (!IsPostBack)
                    {
                        // The loaded rule is kept in session. Save and Delete take it from there,
                        // and load it again by name if the session entry is missing or holds another rule.
                        Session["Rule"] = wRule;

                        RuleAttributes wAttr = wRule.m_attrs;
                        
                        wCondition.RuleOperandsInXML = wAttr["RuleOperands"];
                        wActions.RuleActions = wRule.m_ruleActions;
                        wActions.OtherActionsInXML = wAttr["OtherActions"];
                        wCondition.IsReadOnly = wRule.IsPredefined;
                        wActions.IsReadOnly = wRule.IsPredefined;

                        DefaultAlertTemplate.Value = RuleDefinition.GlobalAlertTemplate(this);
                        // A null template means the rule uses the global one, which matches
                        // GetRuleFromPage storing null when AlertDefault is checked. A predefined
                        // rule with a custom template keeps that template read-only and cannot
                        // check it.
                        if (wAttr["AlertTemplate"] == null)        // "" allowed
                        {
                            TextBoxAlertMessage.Text = DefaultAlertTemplate.Value;
                            AlertDefault.Checked = true;
                            TextBoxAlertMessage.ReadOnly = true;
                            CheckAlertTemplate.Enabled = false;
                            hPatternCheckAlert.Value = "default";
                        }
                        else
                        {
                            TextBoxAlertMessage.Text = wAttr["AlertTemplate"];
                            AlertCustom.Checked = true;
                            hPatternCheckAlert.Value = "custom";
                            CheckAlertTemplate.Enabled = !wRule.IsPredefined;
                            TextBoxAlertMessage.ReadOnly = wRule.IsPredefined;
                        }
                        hPatternAlertMessage.Value = TextBoxAlertMessage.Text;

                        // Active is stored as the dropdown index, and '1' means on. For example,
                        // Active '1' with Since set shows 'since <Since>.', while Active '0'
                        // clears the label.
                        DropDownListRuleAct.SelectedIndex = Convert.ToInt32(wAttr["Active"]);
                        if (wAttr["Since"] != "" && wAttr["Active"] == "1")
                        {
                            LabelSince.Text = "since " + wAttr["Since"] + ".";
                        }
                        else
                        {
                            LabelSince.Text = "";
                        }

                        TextBoxRuleName.Text = wAttr["Name"];
                        // Index 0 is the fallback when no item matches. The loop has no break, so
                        // if several items have the same text the last match wins; severity below
                        // works the same way.
                        DropDownListRulesCat.SelectedIndex = 0;
                        for (int i = 0; i < DropDownListRulesCat.Items.Count; i++)
                        {
                            if (DropDownListRulesCat.Items[i].Text == wAttr["RuleCategory"])
                            {
                                DropDownListRulesCat.SelectedIndex = i;
                            }
                        }
                        TextBoxRuleDescr.Text = wAttr["Description"];
                        DropDownListSeverity.SelectedIndex = 0;
                        for (int i = 0; i < DropDownListSeverity.Items.Count; i++)
                        {
                            if (DropDownListSeverity.Items[i].Text == wAttr["Severity"])
                            {
                                DropDownListSeverity.SelectedIndex = i;
                            }
                        }
                        TextBoxEvalPeriod.Text = wAttr["EvaluationPeriod"];

                        Affections wAffections = wRule.m_affections;
                        hObjects.Value = wAffections.entities;
                        // The message differs from the new-rule case because a stored rule can
                        // still have no affected objects.
                        hActivateErrMsg.Value = "Unable to switch ON the rule, because there are no objects this rule affects.";

                        // The link counts use the entities text parsed as a number and the action
                        // count reported by the actions control.
                        SetLinks(Convert.ToInt32(wAffections.entities), wActions.ActionsCount);
                        // SetPattern has to follow the field filling so the pattern values match
                        // what is shown. ButtonOnOff then reads PatternRuleName, which SetPattern
                        // has just set.
                        SetPattern();
                        ButtonOnOff();

                        string sControlIndexInMultiPage = null;
                        if (Request.Params["Control"] == null || Request.Params["Control"] == string.Empty)
                        {
                            sControlIndexInMultiPage = "0"; 
                        }
                        else
                        {
                            sControlIndexInMultiPage = Request.Params["Control"];
                        }

                        hTabSelect.Value = sControlIndexInMultiPage;
                        TabStrip1.SelectedIndex = Convert.ToInt32(sControlIndexInMultiPage);
                        // A predefined rule locks the general fields and the alert choice. This
                        // also overwrites the Delete state that ButtonOnOff set.
                        ButtonDelete.Enabled = !wRule.IsPredefined;
                        TextBoxRuleName.ReadOnly = wRule.IsPredefined;
                        DropDownListRulesCat.Enabled = !wRule.IsPredefined;
                        ButtonNewCat.Disabled = wRule.IsPredefined;
                        TextBoxRuleDescr.ReadOnly = wRule.IsPredefined;
                        DropDownListSeverity.Enabled = !wRule.IsPredefined;
                        AlertCustom.Enabled = !wRule.IsPredefined;
                        AlertDefault.Enabled = !wRule.IsPredefined;
                    }
                }
                // On postbacks the template check button follows the alert radio button the user
                // posted.
                if (IsPostBack)
                {
                    if (AlertDefault.Checked)
                    {
                        CheckAlertTemplate.Enabled = false;
                    }
                    else
                    {
                        CheckAlertTemplate.Enabled = true;
                    }
                }
                
                // Write access is applied last. Delete can only lose the enabled state set above,
                // while Save, Save As New and Estimate depend on rights alone.
                ButtonDelete.Enabled = IsRightsOKforWrite() && ButtonDelete.Enabled;
                ButtonSave.Enabled = IsRightsOKforWrite();
                ButtonSaveAsNew.Enabled = IsRightsOKforWrite();
                ButtonEstimate.Enabled = IsRightsOKforWrite();
            }
            catch (Exception ex)
            {
                // After logging, the catch shows the message and returns early, so the writeOk
                // entry at the end is skipped.
                Log.writeFailed(LogLevel.Errors, "Page failed with the exception : " + ex.ToString());
                // nulify controls to don't break display of the page:
                ControlActions wActions = (ControlActions)this.FindControl("ActControl");
                ControlCondition wCondition = (ControlCondition)this.FindControl("CondControl");
                wCondition.RuleOperandsInXML = string.Empty;
                wActions.OtherActionsInXML = string.Empty;
                TextBoxEvalPeriod.Text = "No default values.";

                txtException.CssClass = "errorsmsg";    
                txtException.Text = ex.Message;
                pnlException.Visible = true;
                return;
            }

            Log.writeOk(logHandle, LogLevel.Details, "End Page loading.");
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches Page_Load and the six button handlers before base.OnInit
		/// runs. The CheckAlertTemplate handler is attached afterwards, which is still before
		/// postback events are raised.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP+ Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
            this.CheckAlertTemplate.Click += new System.EventHandler(this.CheckAlertTemplate_Click);
        }
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.ButtonBack.Click += new System.EventHandler(this.ButtonBack_Click);
            this.ButtonRefresh.Click += new System.EventHandler(this.ButtonRefresh_Click);
            this.ButtonDelete.Click += new System.EventHandler(this.ButtonDelete_Click);
            this.ButtonSave.Click += new System.EventHandler(this.ButtonSave_Click);
            this.ButtonSaveAsNew.Click += new System.EventHandler(this.ButtonSaveAsNew_Click);
            this.ButtonEstimate.Click += new System.EventHandler(this.ButtonEstimate_Click);
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

        /// <summary>
        /// Returns true only when AccessLevel equals AccessLevelWrite. Page_Load uses it to enable
        /// buttons, and the Delete, Save and Save As New handlers check it again, so a posted click
        /// without write access does nothing.
        /// </summary>
        private bool IsRightsOKforWrite()
        {
            if (AccessLevel == AccessLevelWrite)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the current field values into the Pattern inputs. A dropdown with no selection
        /// (index -1) stores an empty value, because SelectedItem is null in that case.
        /// </summary>
        public void SetPattern()
        {
            if (DropDownListRuleAct.SelectedIndex != -1)
            {
                PatternActivity.Value = DropDownListRuleAct.SelectedItem.Text;
            }
            else
            {
                PatternActivity.Value = "";
            }
            PatternRuleName.Value = TextBoxRuleName.Text;
            if (DropDownListRulesCat.SelectedIndex != -1)
            {
                PatternCategory.Value = DropDownListRulesCat.SelectedItem.Text;
            }
            else
            {
                PatternCategory.Value = "";
            }
            PatternDescr.Value = TextBoxRuleDescr.Text;
            if (DropDownListSeverity.SelectedIndex != -1)
            {
                PatternSeverity.Value = DropDownListSeverity.SelectedItem.Text;
            }
            else
            {
                PatternSeverity.Value = "";
            }
            PatternEvalPeriod.Value = TextBoxEvalPeriod.Text;
            FlagIsChange.Value = "false";
        }

 		/// <summary>
 		/// Returns to hBackPage when IsLocalPage accepts its page part; otherwise it goes to the
 		/// category list filtered by the selected category.
 		/// </summary>
 		private void ButtonBack_Click(object sender, System.EventArgs e)
		{
            Log.write(LogLevel.Details, "Button 'ButtonBack' was pressed.");

            string wTarget = String.Empty;
            if (hBackPage.Value != "" && IsLocalPage(hBackPage.Value.Split('@')[0]))
            {
                // The parts after the page name are read as name/value pairs. For example,
                // 'ARmanager.aspx@ARid@5' becomes 'ARmanager.aspx?ARid=5&', with the pairs
                // appended as they are and a trailing '&'.
                string[] list = hBackPage.Value.Split('@');
                wTarget = list[0] + "?";
                for (int i = 1; i < list.Length; i+=2)
                {
                    wTarget += list[i] + "=" + list[i+1] + "&";
                }
            }
            else
            {
                wTarget = "MonitoringRuleCat.aspx";
                if (this.DropDownListRulesCat.SelectedIndex != -1)
                {
                    wTarget += "?RuleCatName=" + HttpUtility.UrlEncode(DropDownListRulesCat.SelectedItem.Text);
                }
            }
            Response.Redirect(wTarget);
		}

        private static bool IsLocalPage(string page)
        {
            if (page == null || page.Trim().Length == 0)
            {
                return false;
            }
            foreach (char c in page)
            {
                if (char.IsControl(c) || c == ':' || c == '\\')
                {
                    return false;
                }
            }
            return !page.Trim().StartsWith("//");
        }

        /// <summary>
        /// Reloads the page as a new first request for the same rule and tab, so every field is
        /// refilled from the store and unsaved edits are lost. An empty PatternRuleName reloads a
        /// blank form.
        /// </summary>
        private void ButtonRefresh_Click(object sender, System.EventArgs e)
        {
            Log.write(LogLevel.Details, "Button 'ButtonRefresh' was pressed.");
            Response.Redirect("RuleProperties.aspx?Control=" + hTabSelect.Value + "&RuleName=" + HttpUtility.UrlEncode(PatternRuleName.Value));
        }

        /// <summary>
        /// Requires write access and a non-empty PatternRuleName; otherwise it returns without
        /// redirecting.
        /// </summary>
        private void ButtonDelete_Click(object sender, System.EventArgs e)
        {
            Log.write(LogLevel.Details, "Button 'ButtonDelete' was pressed.");

            if (IsRightsOKforWrite() == false)
            {
                return;
            }

            if (PatternRuleName.Value != String.Empty)
            {
                RuleDefinition wRule = new RuleDefinition();
                RulesList wRules;
                try
                {
                    if (Session["Rule"] != null && ((RuleDefinition)Session["Rule"]).m_attrs["Name"] == PatternRuleName.Value)
                    {
                        wRule = (RuleDefinition)Session["Rule"];
                    }
                    else
                    {
                        wRules = new RulesList();
                        wRules.load(this);
                        wRule.load(this, PatternRuleName.Value, wRules);
                    }

                    // A predefined rule is not deleted, but the page still redirects to the
                    // category list below.
                    if (!wRule.IsPredefined)
                    {
                        wRule.delete(this);
                    }
                }
                catch(Exception ex)
                {
                    Log.writeFailed(LogLevel.Errors, "Page failed with the exception : " + ex.ToString());
                    txtException.CssClass = "errorsmsg";    
                    txtException.Text = ex.Message;
                    pnlException.Visible = true;
                    return;
                }               

                // The redirect is outside the try, so it runs only when the lookup and delete did
                // not throw.
                string wTarget = "MonitoringRuleCat.aspx";
                if (this.DropDownListRulesCat.SelectedIndex != -1)
                {
                    wTarget += "?RuleCatName=" + HttpUtility.UrlEncode(DropDownListRulesCat.SelectedItem.Text);
                }
                Response.Redirect(wTarget);
            }
        }

        /// <summary>
        /// Save and Save As New share this flow through SaveRule, which tells them apart by the
        /// sender's ID. The rights check returns before anything is read or saved.
        /// </summary>
        private void ButtonSave_Click(object sender, System.EventArgs e)
        {
            Log.write(LogLevel.Details, "Button 'ButtonSave' was pressed.");
          
            string cat = String.Empty;

            try
            {
                if (IsRightsOKforWrite() == false)
                {
                    return;
                }
                Button ab = (Button)sender;
                             
                SaveRule(ab.ID, ref cat);
                
                string wTarget = "MonitoringRuleCat.aspx";
                if (this.DropDownListRulesCat.SelectedIndex != -1)
                {
                    // The condition tests the dropdown, but the category sent on is the one
                    // SaveRule read back from the saved rule, which may be a newly typed category.
                    wTarget += "?RuleCatName=" + HttpUtility.UrlEncode(cat);
                }
                Response.Redirect(wTarget);
            }
            catch (ParseException pe)
            {               
                Log.writeFailed(LogLevel.Errors, "Page failed with the exception : " + pe.ToString());
                txtException.CssClass = "errorsmsg";    
                txtException.Text = "An error occurred while checking the alert template: parsing failed at position " + pe.StopPosition;
                pnlException.Visible = true;                
            }
            catch (GuidNotFoundException ge)
            {
                Log.writeFailed(LogLevel.Errors, "Page failed with the exception : " + ge.ToString());
                txtException.CssClass = "errorsmsg";    
                txtException.Text = "An error occurred while saving a rule: there is no such a rule in the data storage.";
                pnlException.Visible = true;                
            }
            catch (Exception ex)
            {
                Log.writeFailed(LogLevel.Errors, "Page failed with the exception : " + ex.ToString());
                txtException.CssClass = "errorsmsg";    
                txtException.Text = ex.Message;
                pnlException.Visible = true;
            }
        }

        /// <summary>
        /// Builds the rule to store from the page: finds the existing rule by PatternRuleName,
        /// overlays the form values, optionally turns it into a new rule, then checks and saves it.
        /// sCategory returns the saved category for the redirect.
        /// </summary>
        private void SaveRule(string ButtonID, ref string sCategory)
        {
            RuleDefinition wRule = new RuleDefinition();
            
            // TrimEnd(' ') strips only spaces, so a name made of spaces fails here.
            if (TextBoxRuleName.Text == "" || TextBoxRuleName.Text.TrimEnd(' ') == "")
            {
                Exception eFname = new
                     Exception("An error occurred while saving a rule: field 'Name' shouldn't be empty.");
                throw eFname;
            }
 
            bool needToCreateNewRule = false;
            if (PatternRuleName.Value != "")
            {
                needToCreateNewRule = false;
                if (Session["Rule"] != null && ((RuleDefinition)Session["Rule"]).m_attrs["Name"] == PatternRuleName.Value)
                {
                    wRule = (RuleDefinition)Session["Rule"];
                }
                else
                {
                    RulesList wRules = new RulesList();
                    wRules.load(this);
                    wRule.load(this, PatternRuleName.Value, wRules);
                }
            }
            else
            {
                needToCreateNewRule = true;
            }
            
            // Form values are copied before the new-rule decision, so Save As New keeps everything
            // on the page, including an edited name.
            GetRuleFromPage(ref wRule);

            if (ButtonID == "ButtonSaveAsNew")
            {
                needToCreateNewRule = true;
            }
            // Example: with PatternRuleName 'A', Save As New takes rule 'A', overwrites its
            // attributes from the form and clears m_guid; plain Save keeps the loaded m_guid.
            if (needToCreateNewRule)
            {
                wRule.m_guid = "";
            }
            
            // Only a custom template is parsed here; null stands for the global template.
            if (wRule.m_attrs["AlertTemplate"] != null)
            {
                Checker.checkAlertTemplate(wRule.m_attrs["AlertTemplate"]);
            }
            // check runs before save, so if it throws nothing is stored and the exception reaches
            // the caller's catch.
            wRule.check(this);
            wRule.save(this);

            RuleAttributes wAttr = wRule.m_attrs;            
            sCategory = wAttr["RuleCategory"];
        }

        /// <summary>
        /// Same flow as ButtonSave_Click; the sender ID 'ButtonSaveAsNew' makes SaveRule clear the
        /// rule's m_guid.
        /// </summary>
        private void ButtonSaveAsNew_Click(object sender, System.EventArgs e)
        {
            Log.write(LogLevel.Details, "Button 'ButtonSaveAsNew' was pressed.");
          
            string cat = string.Empty;
            
            try
            {
                if (IsRightsOKforWrite() == false)
                {
                    return;
                }
                Button ab = (Button)sender;
                
                SaveRule(ab.ID, ref cat);
               
                string wTarget = "MonitoringRuleCat.aspx";
                if (this.DropDownListRulesCat.SelectedIndex != -1)
                {
                    wTarget += "?RuleCatName=" + HttpUtility.UrlEncode(cat);
                }
                Response.Redirect(wTarget);
            }
            catch (ParseException pe)
            {               
                Log.writeFailed(LogLevel.Errors, "Page failed with the exception : " + pe.ToString());
                txtException.CssClass = "errorsmsg";    
                txtException.Text = "An error occurred while checking the alert template: parsing failed at position " + pe.StopPosition;
                pnlException.Visible = true;                
            }
            catch (GuidNotFoundException ge)
            {
                Log.writeFailed(LogLevel.Errors, "Page failed with the exception : " + ge.ToString());
                txtException.CssClass = "errorsmsg";    
                txtException.Text = "An error occurred while saving a rule: there is no such a rule in the data storage.";
                pnlException.Visible = true;                
            }
            catch (Exception ex)
            {
                Log.writeFailed(LogLevel.Errors, "Page failed with the exception : " + ex.ToString());
                txtException.CssClass = "errorsmsg";    
                txtException.Text = ex.Message;
                pnlException.Visible = true;
            }
        }

        /// <summary>
        /// Asks the condition control for an estimate and puts it in the period field. Nothing is
        /// stored until a save.
        /// </summary>
        private void ButtonEstimate_Click(object sender, System.EventArgs e)
        {
            Log.write(LogLevel.Details, "Button 'ButtonEstimate' was pressed.");
            
            try
            {
                ControlCondition wCondition = (ControlCondition)this.FindControl("CondControl");
                TextBoxEvalPeriod.Text = wCondition.EstimateEvaluationPeriod;
            }
            catch (Exception ex)
            {
                Log.writeFailed(LogLevel.Errors, "Page failed with the exception : " + ex.ToString());
                txtException.CssClass = "errorsmsg";    
                txtException.Text = ex.Message;
                pnlException.Visible = true;
            }
        }

        /// <summary>
        /// Copies the form into rDef's attributes, actions and alert template, leaving other
        /// attributes untouched. Throws when a new category is selected but TextBoxAddCat is blank.
        /// </summary>
        public void GetRuleFromPage(ref RuleDefinition rDef)
        {
            ControlCondition wCondition = (ControlCondition)this.FindControl("CondControl");
            ControlActions wAction = (ControlActions)this.FindControl("ActControl");

            RuleAttributes wAtrr = rDef.m_attrs;
            wAtrr["Active"] = DropDownListRuleAct.SelectedIndex.ToString();
            // Since changes only when the activity differs from the value captured at load.
            // Switching to index 1 stamps the current time in invariant format, switching to any
            // other index clears it, and leaving the activity unchanged keeps the stored Since.
            if (PatternActivity.Value != DropDownListRuleAct.SelectedValue)
            {
                if (DropDownListRuleAct.SelectedIndex == 1)
                {
                    DateTime wNow = DateTime.Now;
                    wAtrr["Since"] = wNow.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    wAtrr["Since"] = "";
                }
            }
            
            wAtrr["Name"] = TextBoxRuleName.Text.Trim();
            // Any IsNewCategory value other than 'false', or no dropdown selection, makes the
            // typed category required.
            if (this.IsNewCategory.Value == "false" && DropDownListRulesCat.SelectedIndex != -1)
            {
                wAtrr["RuleCategory"] = DropDownListRulesCat.SelectedItem.Text.Trim();
            }
            else
            {
                if (TextBoxAddCat.Text == string.Empty || TextBoxAddCat.Text.TrimEnd(' ') == string.Empty)
                {
                    Exception eFname = new
                        Exception("An error occurred while saving a rule: field 'Category' shouldn't be empty.");
                    throw eFname;
                }
                wAtrr["RuleCategory"] = TextBoxAddCat.Text.Trim();
            }
            wAtrr["Description"] = TextBoxRuleDescr.Text;
            wAtrr["Severity"] = DropDownListSeverity.SelectedItem.Text;
            wAtrr["EvaluationPeriod"] = TextBoxEvalPeriod.Text;
            wAtrr["RuleOperands"] = wCondition.RuleOperandsInXML;

            rDef.m_ruleActions = wAction.RuleActions;
            wAtrr["OtherActions"] = wAction.OtherActionsInXML;

            // Null marks the global template, and Page_Load reads it back that way. An empty
            // custom text is stored as "" and stays custom.
            if (AlertDefault.Checked)
            {
                wAtrr["AlertTemplate"] = null;
            }
            else
            {
                wAtrr["AlertTemplate"] = TextBoxAlertMessage.Text;
            }
        }

        /// <summary>
        /// Enables Delete only when PatternRuleName holds a name. Page_Load can disable it again
        /// for predefined rules or missing write access.
        /// </summary>
        public void ButtonOnOff()
        {
            ButtonDelete.Enabled = true;
            if (PatternRuleName.Value == String.Empty)
            {
                ButtonDelete.Enabled = false;
            }
        }

        /// <summary>
        /// Builds the counts into link text with plural forms. For example, (1, 1) gives '1 object'
        /// and '1 action' with ' is defined.', while (0, 2) gives '0 objects' and '2 actions' with
        /// ' are defined.'
        /// </summary>
        public void SetLinks(int nObjects, int nActions)
        {
            string suffix = " object";
            if (nObjects != 1)
            {
                suffix += "s";
            }
            this.linkToAffects.InnerText = nObjects.ToString() + suffix;
            this.LabelToAffects.Text = " affected in the Configuration.";
            
            string suff2 = " action";
            string isafter = " is";
            if (nActions != 1)
            {
                suff2 += "s";
                isafter = " are";
            }
            this.linkToActions.InnerText = nActions.ToString() + suff2;
            this.LabelToActions.Text = isafter + " defined.";
        }

        /// <summary>
        /// Parses the template text on demand and reports the result in the message panel, using
        /// the 'noerrorsmsg' class on success. Only ParseException is caught here.
        /// </summary>
        private void CheckAlertTemplate_Click(object sender, System.EventArgs e)
        {
            Log.write(LogLevel.Details, "Button 'CheckAlertTemplate' was pressed.");

            try
            {
                Checker.checkAlertTemplate(TextBoxAlertMessage.Text); // throws ParseException
                txtException.CssClass = "noerrorsmsg";
                txtException.Text = "Alert template is correct.";
                pnlException.Visible = true;                
            }
            catch (ParseException pe)
            {               
                Log.writeFailed(LogLevel.Errors, "Page failed with the exception : " + pe.ToString());
                txtException.CssClass = "errorsmsg";    
                txtException.Text = "An error occurred while checking the alert template: parsing failed at position " + pe.StopPosition;
                pnlException.Visible = true;                
            }
        }
	}
}
