/*
 * Lets a user build a rule condition as an ordered list of tagged tokens (members, operators,
 * constants) and check it against the rule engine. The host page first assigns the model through
 * wiFiModel and the stored operands through the RuleOperandsInXML setter, which fills
 * m_alistRuleCondition. Page_Load then fills the member dropdown and its hidden description and
 * unit fields. On the first request it also copies the token list into the "ConditionListBoxEx"
 * list box. Later the RuleOperandsInXML getter, ButtonCheck_Click and EstimateEvaluationPeriod
 * read the list box rows back. Errors are reported through the txtException and pnlException
 * controls of the host RuleProperties page.
 */
namespace Belronor.WiFiOwl.UI.Alerts 
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Belronor.WiFiOwl.UI;
    using Belronor.WiFiOwl.CommonTools;
    using System.Collections;
    using System.Diagnostics;
    using System.Resources;


    public class ControlCondition : System.Web.UI.UserControl
	{
        /// <summary>
        /// One condition token: Tag is its kind (an XML element name such as "member", or "empty"
        /// for the terminator) and Value is its display text.
        /// </summary>
        private struct _strRuleCondition
        {
            public string Tag;
            public string Value;
        }

        //********************************
        //**     Data members
        //********************************
	
		protected System.Web.UI.WebControls.Label LabelCurrRuleCond;
		protected System.Web.UI.HtmlControls.HtmlTextArea TextBoxCurrentRule;

		protected System.Web.UI.WebControls.Label LabelCond;

		protected System.Web.UI.WebControls.Label LabelElem;
		protected System.Web.UI.WebControls.Label LabelOperation;

		protected System.Web.UI.WebControls.RadioButton RadioButtonGrouping;
		protected System.Web.UI.WebControls.RadioButton RadioButtonArithmetical;
		protected System.Web.UI.WebControls.RadioButton RadioButtonLogical;
		protected System.Web.UI.WebControls.RadioButton RadioButtonComparing;

		protected System.Web.UI.WebControls.DropDownList DropDownListGrouping;
		protected System.Web.UI.WebControls.DropDownList DropDownListArithmetical;
		protected System.Web.UI.WebControls.DropDownList DropDownListLogical;
		protected System.Web.UI.WebControls.DropDownList DropDownListComparing;

		protected System.Web.UI.WebControls.Label LabelOperand;
		protected System.Web.UI.WebControls.RadioButton RadioButtonMember;
		protected System.Web.UI.WebControls.DropDownList DropDownListMember;
		protected System.Web.UI.WebControls.Label LabelDescr;

		protected System.Web.UI.WebControls.RadioButton RadioButtonConstant;
		protected System.Web.UI.WebControls.TextBox TextBoxConstant;

		protected System.Web.UI.WebControls.Button ButtonCheck;

	
		/// <summary>
		/// Token pairs for the current request, filled only by the RuleOperandsInXML setter and
		/// read by RuleCondition and by Page_Load on first load; on postbacks the list box rows
		/// carry the tokens instead.
		/// </summary>
		private ArrayList m_alistRuleCondition = new ArrayList();

        private Belronor.WiFiOwl.Model.ModelProduct Model = null;
        private Belronor.WiFiOwl.Config.Configuration Cfg = null;
        protected System.Web.UI.WebControls.Button ButtonInsert1;
        protected System.Web.UI.HtmlControls.HtmlInputButton ButtonInsert;
        protected System.Web.UI.WebControls.TextBox TextboxDescription;
		protected System.Web.UI.WebControls.Button ButtonDelete1;
		protected System.Web.UI.HtmlControls.HtmlInputButton ButtonDelete;
		protected System.Web.UI.WebControls.Button ButtonReplace1;
		protected System.Web.UI.HtmlControls.HtmlInputButton ButtonReplace;
        /// <summary>
        /// Scratch value reused for every token; because it is a struct, each ArrayList.Add boxes a
        /// separate copy, so overwriting it afterwards does not change entries already added.
        /// </summary>
        private _strRuleCondition m_strRuleCondition = new _strRuleCondition();
        protected System.Web.UI.HtmlControls.HtmlGenericControl divForDescr;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hIsReadOnly;
        protected System.Web.UI.WebControls.Label LabelMesUnit;
        protected System.Web.UI.HtmlControls.HtmlInputText iMesUnit;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divForMU;
        //*******************************
        //** Проперти
        //**

        public string RuleOperandsInXML
        {
            get
            {

                // Rebuilds the XML from the list box rather than from m_alistRuleCondition, so
                // edits made in the browser are included.
                ControlListBoxEx lstbx = (ControlListBoxEx)FindControl("ConditionListBoxEx");
                int rc = lstbx.RowCount;
                // The last row is always the "(Empty)" terminator, so a row count of 1 or less
                // means there are no real tokens; -1 means the count was never set.
                if (rc <= 1)
                {
                    return String.Empty;
                }
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml("<rule></rule>");
                System.Xml.XmlNode conditionsNode = doc.DocumentElement;
                // Stops one row short of the end so the terminator row is not serialized; e.g.
                // rows "A.b", ">", "5", "(Empty)" give three child elements.
                for (int i = 0; i < rc - 1; i++)
                {
                    // Column 1 holds the tag and column 0 the text, matching the value-then-tag
                    // order in which Page_Load adds rows.
                    string tag = lstbx.GetValue(i, 1);
                    System.Xml.XmlElement item = doc.CreateElement(tag);
                    item.InnerText = lstbx.GetValue(i, 0);
                    conditionsNode.AppendChild(item);
                }
                return doc.InnerXml;
            }
            set
            {
                // Each child of the root element becomes one pair, in document order: the element
                // name becomes Tag and its inner text becomes Value.
                if (value != null && value != string.Empty)
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    // With no resolver, LoadXml does not fetch external DTDs or entities
                    // referenced by the input.
                    doc.XmlResolver = null;
                    doc.LoadXml(value);
                    System.Xml.XmlNode conditionsNode = doc.DocumentElement;
                    foreach (System.Xml.XmlNode node in conditionsNode.ChildNodes)
                    {
                        m_strRuleCondition.Tag = node.Name;
                        m_strRuleCondition.Value = node.InnerText;
                        m_alistRuleCondition.Add(m_strRuleCondition);
                    }
                }
                // Terminator
                m_strRuleCondition.Tag = "empty";
                // Appended even when value is null or empty, so the list ends with this row after
                // every call, and consumers stop one entry short to skip it.
                m_strRuleCondition.Value = "(Empty)";
                m_alistRuleCondition.Add(m_strRuleCondition);
            }
        } 

        private string RuleCondition
        {
            get
            {
                string s = string.Empty;
                int i;

                _strRuleCondition strRuleCondition;
                // Joins the values of all entries except the terminator with single spaces, e.g.
                // "A.b", ">", "5" gives "A.b > 5". If the list is empty, Count - 1 is -1 and the
                // result is "".
                for (i=0; i < m_alistRuleCondition.Count - 1; i ++)
                {
                    strRuleCondition = (_strRuleCondition)m_alistRuleCondition[i];
                    s += strRuleCondition.Value + " ";
                }
                s = s.TrimEnd(new char[] {' '});
                return s;
            }
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            int mLogId; 
            Log.writeStart(out mLogId, Belronor.WiFiOwl.CommonTools.LogLevel.Debug, 
                "Start 'ControlCondition' Page loading...");

            try
            {
                ControlListBoxEx lstbx = (ControlListBoxEx)FindControl("ConditionListBoxEx");
                int i = 0;
                // Model must be assigned through wiFiModel before Load; if it is null, the loop
                // throws and the catch block shows the error.
                foreach (Belronor.WiFiOwl.Model.ModelClass cls in Model.ModelClasses)
                {
                    foreach (Belronor.WiFiOwl.Model.ModelMember mbr in cls.ClassMembers)
                    {
                        if (mbr.DefinitionType == Belronor.WiFiOwl.Model.MemberDefinitionType.Available
                            || mbr.DefinitionType == Belronor.WiFiOwl.Model.MemberDefinitionType.PseudoAvailable)
                        {
                            // Only primitive members with no Base that are Available or
                            // PseudoAvailable are offered as operands.
                            if (mbr.Base == null && mbr.IsPrimitive)
                            {
                                string s = cls.Name + "." + mbr.Name;
                                HtmlInputHidden hiddenField = new HtmlInputHidden();
                                // i counts only members that pass the filter, so descr_i and
                                // mesUnit_i line up with the i-th dropdown item.
                                hiddenField.ID = "descr_" + i.ToString();

                                HtmlInputHidden hiddenMesUnit = new HtmlInputHidden();
                                hiddenMesUnit.ID = "mesUnit_" + i.ToString();
                                // Items and hidden values are set only on the first request; on
                                // postbacks the dropdown keeps its items, and the fields get no
                                // new values here.
                                if (!this.IsPostBack)
                                {
                                    DropDownListMember.Items.Add(s);
                                    // Dynamic adding of descriptions to hidden controls
                                    hiddenField.Value = GetMemberDescription(s);
                                    hiddenMesUnit.Value = GetMeasurementUnit(mbr);
                                }
                                // The hidden fields are recreated with the same IDs on every
                                // request, including postbacks, so that the controls exist again.
                                divForDescr.Controls.Add(hiddenField);
                                divForMU.Controls.Add(hiddenMesUnit);
                                i++;
                            }
                        }
                    }
                }

                // Обработчики

                // Для выбора типа элемента при фокусе на TextBox или списке
                DropDownListGrouping.Attributes.Add("onfocus", "SetRadioButton('grouping')");
                DropDownListArithmetical.Attributes.Add("onfocus", "SetRadioButton('arithmetical')");
                DropDownListComparing.Attributes.Add("onfocus", "SetRadioButton('comparing')");
                DropDownListLogical.Attributes.Add("onfocus", "SetRadioButton('logical')");
                DropDownListMember.Attributes.Add("onfocus", "SetRadioButton('member')");
                TextBoxConstant.Attributes.Add("onfocus", "SetRadioButton('constant')");

                // Only client-side handlers are attached to these controls; this class wires no
                // server events for the insert, delete and replace buttons.
                DropDownListMember.Attributes.Add("onchange", "ChangeConditionDescription()");
                ButtonInsert.Attributes.Add("onclick","InsertConditionItem()");
                ButtonDelete.Attributes.Add("onclick","DeleteConditionItem()");
                ButtonReplace.Attributes.Add("onclick","ReplaceConditionItem()");


                if (!this.IsPostBack)
                {
                    #region init
                    // Заповнення елементів списка операндів правила

                    Belronor.WiFiOwl.Model.ModelClass cRules = this.Model.ModelClasses["Rule"];

                    Belronor.WiFiOwl.Model.ModelMember mRuleOperands = cRules.AllMembers["RuleOperands"];


                    // Shows the condition as one space-separated line built from the setter's
                    // tokens.
                    TextBoxCurrentRule.InnerText = RuleCondition;

                    // Includes the terminator row, so the list box always ends with "(Empty)".
                    // This is why the readers of the list box iterate to RowCount - 1.
                    for (int z=0; z < m_alistRuleCondition.Count; z++)
                    {
                        _strRuleCondition rc = (_strRuleCondition)m_alistRuleCondition[z];
                        ArrayList list = new ArrayList();
                        list.Add(rc.Value);
                        list.Add(rc.Tag);
                        lstbx.AddRow(list);
                    }
                    #endregion
                }
            }
            catch(Exception ex) 
            {
                Log.writeFailed(Belronor.WiFiOwl.CommonTools.LogLevel.Error, "Page failed with the exception : " + ex.ToString());
			
                // The host page must be a RuleProperties with txtException and pnlException
                // controls, otherwise the error display itself fails.
                RuleProperties curPage = (RuleProperties)this.Page;

                TextBox tb = (TextBox)curPage.FindControl("txtException");
                tb.CssClass = "errorsmsg";
                tb.Text = ex.Message;
                Panel pnl = (Panel)curPage.FindControl("pnlException");
                pnl.Visible = true;
                return;
            }
            Log.writeOk(mLogId, Belronor.WiFiOwl.CommonTools.LogLevel.Debug, 
                "End 'ControlCondition' Page loading.");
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

        private void InitializeComponent()
        {
            this.ButtonCheck.Click += new System.EventHandler(this.ButtonCheck_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }

        #endregion
        /// <summary>
        /// Write-only; must be set before the control's Load event runs.
        /// </summary>
        public Belronor.WiFiOwl.Model.ModelProduct wiFiModel
        {
            set
            {
                Model = value;
            }
        }

        public Belronor.WiFiOwl.Config.Configuration wiFiCfg
        {
            set
            {
                Cfg = value;
            }
        }

        /// <summary>
        /// Serializes the current tokens and the ActControl actions into a fresh RuleDefinition,
        /// runs its check, and reports either the thrown message or success on the host page.
        /// </summary>
        private void ButtonCheck_Click(object sender, System.EventArgs e)
        {
            Log.write(Belronor.WiFiOwl.CommonTools.LogLevel.Debug, "Button 'ButtonCheck' was pressed.");
            try
            {
                ControlListBoxEx lstbx = (ControlListBoxEx)FindControl("ConditionListBoxEx");
                
                //**********************************************
                //**
                //**  Создаем экземпляр класса правила
                //**

                RuleProperties page = (RuleProperties)this.Page;
				
                Belronor.WiFiOwl.Rules.RuleDefinition RuleDef = new Belronor.WiFiOwl.Rules.RuleDefinition();

                ControlActions acts = (ControlActions)page.FindControl("ActControl");
                
                Belronor.WiFiOwl.Rules.RuleAttributes Attrs = new Belronor.WiFiOwl.Rules.RuleAttributes(RuleDef);
                // Attrs now refers to the definition's own attribute set, so the two assignments
                // below are visible to RuleDef.check.
                Attrs = RuleDef.m_attrs;

                Attrs["RuleOperands"] = this.RuleOperandsInXML;
                Attrs["OtherActions"] = acts.OtherActionsInXML;

                // check runs before the empty-condition test, so if it throws on empty operands,
                // its message is shown instead of the one below.
                RuleDef.check(page);

                // RuleOperandsInXML returns an empty string when the list box holds only the
                // terminator row.
                if (Attrs["RuleOperands"] == "")
                {
                    RuleProperties curPage = (RuleProperties)this.Page;

                    TextBox tb = (TextBox)curPage.FindControl("txtException");
                    tb.CssClass = "errorsmsg";
                    tb.Text = "Rule must not have no condition.";
                    Panel pnl = (Panel)curPage.FindControl("pnlException");
                    pnl.Visible = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.writeFailed(Belronor.WiFiOwl.CommonTools.LogLevel.Error, "Page failed with the exception : " + ex.ToString());
                
                RuleProperties curPage = (RuleProperties)this.Page;

                TextBox tb = (TextBox)curPage.FindControl("txtException");
                tb.CssClass = "errorsmsg";
                tb.Text = ex.Message;
                Panel pnl = (Panel)curPage.FindControl("pnlException");
                pnl.Visible = true;
                return;
            }

            // Reached only when neither an exception nor the empty-condition return occurred.
            RuleProperties curPage2 = (RuleProperties)this.Page;

            TextBox tb2 = (TextBox)curPage2.FindControl("txtException");
            tb2.CssClass = "noerrorsmsg";
            tb2.Text = "Expression is correct.";
            Panel pnl2 = (Panel)curPage2.FindControl("pnlException");
            pnl2.Visible = true;
        }

        /// <summary>
        /// Builds the label text for a member; any failure, such as a null member, falls back to
        /// the plain "Member:" label.
        /// </summary>
        public string GetMeasurementUnit(Belronor.WiFiOwl.Model.ModelMember member)
        {


            try
            {
                if (member.TypeUnits != null && member.TypeUnits != String.Empty)
                {
                    return "Member (measurement unit - " + member.TypeUnits + "):";
                }
                else
                {
                    return "Member:";
                }
            }
            catch
            {
                return "Member:";
            }            
        }

        /// <summary>
        /// Looks up the Explanation of a "Class.Member" name; on any failure it shows the error on
        /// the host page and returns an empty string.
        /// </summary>
        public string GetMemberDescription(string ClassMember)
        {
            string className;
            string memberName;
            Belronor.WiFiOwl.Model.ModelClass cm;
            Belronor.WiFiOwl.Model.ModelMember mm;
            string descr;

            try
            {
                // Only the first two dot-separated parts are used; a name without a dot makes
                // index 1 throw, which the catch reports.
                className = ClassMember.Split('.')[0];
                memberName = ClassMember.Split('.')[1];
                cm = this.Model.ModelClasses[className];
                mm = cm.AllMembersEx[memberName];
                descr = mm.Explanation;
            }
            catch(Exception ex) 
            {
                Log.writeFailed(Belronor.WiFiOwl.CommonTools.LogLevel.Error, "Page failed with the exception : " + ex.ToString());
            
                RuleProperties curPage = (RuleProperties)this.Page;

                TextBox tb = (TextBox)curPage.FindControl("txtException");
                tb.CssClass = "errorsmsg";
                tb.Text = ex.Message;
                Panel pnl = (Panel)curPage.FindControl("pnlException");
                pnl.Visible = true;
                descr = String.Empty;
            }
            return descr;
        }

        /// <summary>
        /// Returns a member's default gathering interval, or -1 when none can be found.
        /// </summary>
        private long GetDefaultGatheringInterval( Belronor.WiFiOwl.Model.ModelClass cls, 
            Belronor.WiFiOwl.Model.ModelMember mbr, Belronor.WiFiOwl.Model.ModelProduct model)
        {
            long defgi = -1;
            // A non-negative value on the member itself wins immediately.
            if ( mbr.DefaulGatheringInterval >= 0 )
            {
                return mbr.DefaulGatheringInterval;
            }
            else if ( !cls.IsCollectable )
            {
                return defgi;
            }
            else
            {
                // For a collectable class, the first non-primitive member anywhere in the model
                // whose ClassName is this class supplies the interval, found recursively. E.g.
                // X.temp has -1 and Y.x of class X has 60, giving 60.
                foreach(Belronor.WiFiOwl.Model.ModelClass iterCls in model.ModelClasses)
                {
                    foreach( Belronor.WiFiOwl.Model.ModelMember iterMbr in iterCls.ClassMembers)
                    {
                        if ( !iterMbr.IsPrimitive && iterMbr.ClassName == cls.Name )
                        {
                            // The first match is returned even if its result is -1; later matches
                            // are not tried.
                            return GetDefaultGatheringInterval(iterCls, iterMbr, model);
                        }

                    }
                }
            }
            return defgi;
        }


        /// <summary>
        /// Shortest non-negative default gathering interval among the "member" tokens in the list
        /// box, formatted as a TimeSpan, or a fixed message when none of them has one.
        /// </summary>
        public string EstimateEvaluationPeriod
        {
            get
            {
				// Проход по списку операндов правила из конрола,
				// расчет определенного шага выполнения, минимального
				// из всех доступных по схеме
				// model.xml->Селектор_класа_обекта->...->Член_класса->DefaulGatheringInterval,
				// если такой есть, причем кто ни будь да есть (для элементов первого уровня)
				// формирование и вывод результата

                ControlListBoxEx lstbx = (ControlListBoxEx)FindControl("ConditionListBoxEx");
                string r=string.Empty;

                // Int64.MaxValue acts as the "nothing found yet" sentinel for the running minimum.
                long ticks = Int64.MaxValue;

                // RowCount - 1 skips the trailing terminator row; a count of -1 or 0 runs no
                // iterations.
                for (int i=0; i<lstbx.RowCount - 1; i++)
                {
                    if (lstbx.GetValue(i,1)=="member")
                    {
                        string s = lstbx.GetValue(i,0);
                        string clsName = s.Split('.')[0];
                        string mbrName = s.Split('.')[1];
                        Belronor.WiFiOwl.Model.ModelClass cls = this.Model.ModelClasses[clsName];
                        Belronor.WiFiOwl.Model.ModelMember mbr = cls.AllMembersEx[mbrName];
                        long val;
                        val = GetDefaultGatheringInterval(cls, mbr, this.Model);
                        // Negative results mean "no interval" and are ignored, so one member with
                        // a known interval is enough to produce a period.
                        if ( val >= 0 && val < ticks )
                        {
                            ticks = val;
                        }
                    }
                }
                if ( ticks < Int64.MaxValue )
                {
                    // The interval is treated as seconds: one second is 10,000,000 TimeSpan ticks,
                    // so 90 becomes "00:01:30".
                    TimeSpan span = new TimeSpan(ticks * 10000000L);
                    r = span.ToString();
                }
                else
                {
                    r = "No default values.";
                }

				return r;
			}
		}

        /// <summary>
        /// Stored in a hidden field as lowercase "true" or "false", so the value survives postbacks
        /// and can be read by client script.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                string s;
                s = ((HtmlInputHidden)hIsReadOnly).Value;
                // The comparison ignores case; any other text, including an empty value, reads as
                // false.
                if (s.ToLower() == "true")
                {
                    return true;
                }
                return false;
            }
            set
            {
                ((HtmlInputHidden)hIsReadOnly).Value = value.ToString().ToLower();
            }
        }
	}
}
