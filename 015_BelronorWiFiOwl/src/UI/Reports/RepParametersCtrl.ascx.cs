/*
 * Builds and reads back a report-parameters form: time-period pickers, a cascade of scope
 * drop-downs, an optional pick-out checkbox list, detail level, data/chart representation with
 * chart options, and a report accuracy setting. The host sets Parameters (which regions exist),
 * Cfg, Model, Ctx and optionally ParametersValues (earlier values used to prefill the first load)
 * before Load runs. Page_Load recreates the dynamic rows, radio buttons and checkboxes on every
 * request and prefills them only on the first load. drpdn_SelectedIndexChanged refills the
 * drop-downs below a changed one and rebuilds the pick-out list. GetParameters turns the current
 * control state into a new ParametersValuesCollection, and first-load state is also written to
 * response cookies through SetCookie.
 */
namespace Belronor.WiFiOwl.UI.Reports {
    using System;
    using System.Data.SqlTypes;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Collections;
    using System.Globalization;
    using Belronor.WiFiOwl.UI.CommonCtrls;
    using Belronor.WiFiOwl.CommonTools;
    using Belronor.WiFiOwl.DataReceiver;
    using Belronor.WiFiOwl.Config;
    using Belronor.WiFiOwl.RepEngine.Templates.Parameters;
    using Belronor.WiFiOwl.RepEngine.Templates;
    using Belronor.WiFiOwl.Utils;
    using Belronor.WiFiOwl.Model;


    /// <summary>
    /// The protected fields below are bound to the markup's server controls by matching ID. Of the
    /// controls this class uses, only tpcPeriod1, tpcPeriod2 and cmbAcuracy are looked up by
    /// FindControl at run time, and those lookups are cast without a null check, so the markup must
    /// contain them.
    /// </summary>
    public class RepParametersCtrl : System.Web.UI.UserControl {
        #region Declaration
        protected Panel PnlTimePeriod;
        protected Label Label3;
        protected Label Label2;
        protected HtmlTable tblRepObj;
        protected Label Label4;
        protected RadioButton RadioButtonAll;
        protected RadioButton RadioButtonOnlyTotals;
        protected HtmlInputButton ButtonAll;
        protected HtmlInputButton ButtonNone;
        protected HtmlInputButton ButtonInvert;
        protected HtmlGenericControl divSelected;
        protected Label Label5;
        protected RadioButton RadioButtonData;
        protected RadioButton RadioButtonChart;
        protected RadioButton RadioButtonBoth;
        protected Label Label6;
        protected Label Label7;
        protected Label Label8;
        protected CheckBox CheckBoxActualData;
        protected CheckBox CheckBoxPersentage;
        protected CheckBox CheckBoxLegend;
        protected Label Label9;
        protected RadioButton Radiobutton2D;
        protected RadioButton Radiobutton3D;
        protected Label Label1;
        protected HtmlTableCell tdPeriod1;
        protected HtmlTableCell tdPeriod2;
        protected Panel pnlDetails;
        protected Panel pnlRepresentation;
        protected Panel pnlSelected;
        protected HtmlGenericControl divPnlSelected;
        protected Panel pnlPieType;
        protected HtmlInputHidden hMbrName;
        protected HtmlInputHidden hClassName;
        protected Panel pnlChartParam;
        protected Panel pnlItems;
        protected CheckBox CheckBoxShortForm;
        protected Label LabelSelected;
        protected HtmlInputHidden hTitle;
        protected HtmlTableCell tdRadioBtn;
        protected HtmlImage ImgPick;
        protected HtmlInputHidden hMrtTitle;
        protected CheckBox CheckboxReliability;
        protected HtmlInputHidden hReliability;
        protected HtmlInputHidden hActualDataPie;
        protected HtmlInputHidden hPersentagePie;
        protected HtmlInputHidden hActualDataNonPie;
        protected HtmlInputHidden hPersentageNonPie;
        protected HtmlGenericControl divPnlUnknown;
        protected HtmlTableRow tdUnknown;
        protected Panel pnlAcuracy;
        protected CheckBox chkAcuracy;
        protected DropDownList lstAcuracyValues;
        protected HtmlTable tblPickUpTbl;
        protected HtmlInputHidden cmdAcuracyVal;

        /// <summary>
        /// Context passed to attribute lookups (getAttributes, selectInstancesWithAttributes) and
        /// to the default-accuracy lookup on the root instance.
        /// </summary>
        private IContext m_ctx;
        /// <summary>
        /// Passed to every Cfg instance lookup; its Model property supplies the class and member
        /// tables that the drop-down change handler searches by name.
        /// </summary>
        private IModelContext _model;
              public IContext Ctx {
            get { return m_ctx; }
            set { m_ctx = value; }
        }      
        public IModelContext Model {
            get { return _model; }
            set { _model = value; }
        }
        /// <summary>
        /// Result of SetEnableToControls: true when every region it counts (each time period and
        /// the scope) is predefined. It stays false until that method runs.
        /// </summary>
        bool _isAllDisabled = false;
        /// <summary>
        /// When set to false, SetEnableToControls returns at once, so no control is locked and
        /// isAllDisabled keeps its last value.
        /// </summary>
        bool _isCanDisable = true;
        public bool isAllDisabled {
            get { return _isAllDisabled; }
        }
        public bool isCanDisable {
            set { _isCanDisable = value; }
        }
        private Configuration _cfg;
        public Configuration Cfg {
            get { return _cfg; }
            set { _cfg = value; }
        }
        /// <summary>
        /// Definition of which regions the form shows. When it is null, Page_Load builds nothing
        /// and GetParameters cannot be used.
        /// </summary>
        private IParametersDefinition _parameters;
        /// <summary>
        /// Earlier values used to prefill the form on the first load. Null means defaults, and it
        /// also means SetEnableToControls is not called from Page_Load.
        /// </summary>
        private ParametersValuesCollection _parametersValues;

        public IParametersDefinition Parameters { get { return _parameters; } set { _parameters = value; } }
        public ParametersValuesCollection ParametersValues { get { return _parametersValues; } set { _parametersValues = value; } }
        /// <summary>
        /// Count of rows that SetParametersList added for saved items stored as -1. Page_Load reads
        /// it afterwards to build the "were deleted" note, so SetParametersList must run first.
        /// </summary>
        int numberOfUnknown = 0; 
        /// <summary>
        /// Title of the scope class processed most recently in the Page_Load loop. It is used as
        /// the noun in the deleted-item messages, and FillChooseBox replaces a null value with
        /// "Item".
        /// </summary>
        string classNameForUnknown = null;
    #endregion

        #region Page_Load
        /// <summary>
        /// The order of the steps matters. The scope loop must create the drop-down rows and the
        /// pick-out table before SetParametersList, the pick-out summary and SetEnableToControls
        /// read them back, and the chart radio buttons must exist before NotDisplayOneRadioButton
        /// counts them.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e) {
            int rc;
            Log.writeStart(out rc, LogLevel.OPTIONAL, "Start 'RepParametersCtrl' Page loading...");

            // Runs before the Parameters check, so the server cookie flag is written even when the
            // form is empty. Like SetCookie, it does nothing on postbacks or on the
            // report-generator URL.
            SetCookieFlag();

            // With no definition, no dynamic rows are created, so the form renders only its static
            // markup.
            if(Parameters == null) {
                Log.writeOk(rc, LogLevel.OPTIONAL, "End 'RepParametersCtrl' Page loading...");
                return;
            }

            // Setup the PickOut region
            ((WebControl)pnlSelected).Style.Add("display", "none");
            // Without a pick-up list, the whole pick-out block is hidden, so the scope consists of
            // drop-downs only.
            if(Parameters.ScopeDef.HasPickUp == false) {
                ((HtmlControl)tblPickUpTbl).Style.Add("display", "none");
            }
            // Records the collapsed pick-out panel in the state cookie to match the display:none
            // style set just above.
            SetCookie("PickOutState", "none");

            // Add itentific event-handler for change  a special radio button
            ((WebControl)RadioButtonData).Attributes.Add("onclick", "ShowPanel(false, '" + pnlChartParam.ClientID + "', false)");
            ((WebControl)RadioButtonChart).Attributes.Add("onclick", "ShowPanel(true, '" + pnlChartParam.ClientID + "', false)");
            ((WebControl)RadioButtonBoth).Attributes.Add("onclick", "ShowPanel(true, '" + pnlChartParam.ClientID + "', false)");

            ((WebControl)RadioButtonAll).Attributes.Add("onclick", "OnClickDetails()");
            ((WebControl)RadioButtonOnlyTotals).Attributes.Add("onclick", "OnClickDetails()");
            ((WebControl)Radiobutton2D).Attributes.Add("onclick", "OnClickPieType()");
            ((WebControl)Radiobutton3D).Attributes.Add("onclick", "OnClickPieType()");

            ((HtmlControl)ButtonAll).Attributes.Add("onclick", "SetCheckBox('all', '" + ClientID  + "')");
            ((HtmlControl)ButtonNone).Attributes.Add("onclick", "SetCheckBox('none', '" + ClientID + "')");
            ((HtmlControl)ButtonInvert).Attributes.Add("onclick", "SetCheckBox('invert', '" + ClientID + "')");

            ((WebControl)CheckBoxActualData).Attributes.Add("onclick", "DoWithActData()");
            ((WebControl)CheckBoxPersentage).Attributes.Add("onclick", "DoWithActData()");

            // The accuracy panel is shown only when the definition asks for it. The rest of this
            // block runs only in that case, so cmbAcuracy is looked up only when the panel is
            // present.
            pnlAcuracy.Visible = Parameters.HasReportAcuracy;

            if(Parameters.HasReportAcuracy) {
                // First load: the checkbox toggles the client combobox's disabled state through
                // script, and the combobox's change script copies its value into the hidden
                // cmdAcuracyVal field. That hidden field, not the combobox, is what GetParameters
                // parses.
                if(!IsPostBack) {
                    chkAcuracy.Checked = true;
                    combobox acuracy = this.FindControl("cmbAcuracy") as combobox;
                    chkAcuracy.Attributes["onclick"]=string.Format("{0}_cmb.disable = (this.checked) ? 'false' : 'true';{0}_cmb.refershdisable()", acuracy.ClientID);
                    acuracy.OnChange = this.cmdAcuracyVal.ClientID + ".value = this.value;";
                    // The default comes from the root instance's ReportsAcuracy attribute and is
                    // overwritten below when a saved value exists.
                    acuracy.Value = "" + this._getDefaultReportsAcuracy();

                    // Saved values are encoded: 0..100 means enabled with that value; -1 means
                    // disabled with no remembered value; values of -2 or below mean disabled with
                    // a remembered value of (-v)-2. Example: a saved -52 shows 50 and unchecks the
                    // box, and a saved -1 keeps the default and unchecks it. Values above 100 keep
                    // the default with the box checked. GetParameters produces the same encoding.
                    if(ParametersValues != null && ParametersValues.IsDefined.ReportAcuracy) {
                        int value = ParametersValues.ReportAcuracy;
                        if(value < 0) {
                            if(value < -1) 
                                acuracy.Value = "" + ((-value) - 2);
                            chkAcuracy.Checked = false;
                        } else if(value <= 100)
                            acuracy.Value = "" + value;
                    }

                    // Seeds the hidden field so that a postback without any edit still carries the
                    // displayed value.
                    this.cmdAcuracyVal.Value = acuracy.Value;
                    acuracy.Enabled = chkAcuracy.Checked;
                } else {
                    // On postback, the combobox is restored from the hidden field that its change
                    // script keeps current; an empty hidden field leaves the combobox as it is.
                    combobox acuracy = this.FindControl("cmbAcuracy") as combobox;
                    if(this.cmdAcuracyVal.Value!=string.Empty) {
                        acuracy.Value = this.cmdAcuracyVal.Value;
                    }
                    acuracy.Enabled = chkAcuracy.Checked;
                }
            }




            // Setup the TimePeriod region            
            TimePeriodControlEx tpctrl = (TimePeriodControlEx)this.FindControl("tpcPeriod1");
            TimePeriodControlEx tpctrl1 = (TimePeriodControlEx)this.FindControl("tpcPeriod2");

            // Both pickers start switched off and are turned on per case below.
            // SetParametersTimePeriodEx returns early for a picker whose OnOff is false, so OnOff
            // must be set before it is called.
            tpctrl.OnOff = false;
            tpctrl1.OnOff = false;

            tdPeriod1.Visible = false;
            tdPeriod2.Visible = false;
            switch(Parameters.TimePeriodsDef) {
                case TimePeriods.none:
                    //hide the region
                    PnlTimePeriod.Visible = false;
                    break;

                case TimePeriods.one:
                    tpctrl.Title = "";
                    tdPeriod1.Visible = true;
                    tpctrl.OnOff = true;

                    // Prefilling happens only on the first load; on postbacks the picker keeps the
                    // values posted back to it.
                    if(!IsPostBack) {
                        SetParametersTimePeriodEx(tpctrl, 1, null);
                    }
                    break;

                case TimePeriods.two:
                    tpctrl.Title = "Base:";
                    tpctrl.TypeOfControl = "base";

                    tpctrl1.Title = "Comparison:";

                    tdPeriod1.Visible = true;
                    tpctrl.OnOff = true;

                    tdPeriod2.Visible = true;
                    tpctrl1.OnOff = true;

                    if (!IsPostBack) {
                        SetParametersTimePeriodEx(tpctrl, 1, null);
                        // The base picker is passed along so that, without saved values, the
                        // comparison period can be derived from the base period's start and end.
                        SetParametersTimePeriodEx(tpctrl1, 2, tpctrl);
                    }

                    // Setup the FormShort checkbox
                    if(Parameters.HasShortForm) {
                        // With saved values on the first load, the short-form box takes the saved
                        // flag and is enabled. Otherwise, when the definition allows a short form,
                        // the box keeps its markup or posted state. Without short-form support it
                        // is forced off and disabled.
                        if (!IsPostBack && ParametersValues != null) {
                            CheckBoxShortForm.Checked = ParametersValues.IsShortForm;
                            CheckBoxShortForm.Enabled = true;
                        }
                    }
                    else {
                        CheckBoxShortForm.Checked = false;
                        CheckBoxShortForm.Enabled = false;
                    }
                    break;
            }
            // end Setup the TimePeriod region


            // Get ScopeDef
            ScopeDef scDef = Parameters.ScopeDef;

            // Owners receives one selected instance id per drop-down row, top to bottom. Items
            // holds the final selection: either the checked pick-out ids or the last drop-down's
            // value.
            ArrayList alistOwners = new ArrayList();
            ArrayList alistScopeItems = new ArrayList();

            #region Set parameters Scope
                        
            // Only on the first load with saved values is the owner chain rebuilt, so that each
            // drop-down row can be preselected. On postbacks both lists stay empty and every row
            // falls back to value 0 below.
            if (!IsPostBack && ParametersValues != null) {
                alistScopeItems = ParametersValues.Scope.Items;
                alistOwners = ParametersValues.Scope.Owners;

                if(alistOwners.Count != 0 || alistScopeItems.Count != 0) {
                    int numInstances = 0;
                    int numControls = 0;

                    // With a pick-up list, the last scope item is the checkbox list, so only
                    // Length-1 drop-downs need owners. Without one, every scope item is a
                    // drop-down, and the saved items (the last drop-down's value) are appended to
                    // Owners when not already present; a -1 is appended regardless.
                    if(scDef.HasPickUp) {
                        numInstances = alistOwners.Count;
                        numControls = scDef.ScopeItems.Length - 1;
                    }
                    else {
                        // Example: 3 scope items without pick-up, Owners [5], Items [9]. Then
                        // numInstances is 2, numControls is 3, and after the merge Owners is [5,
                        // 9].
                        numInstances = alistOwners.Count + alistScopeItems.Count;
                        numControls = scDef.ScopeItems.Length;

                        if(alistScopeItems.Count != 0) {
                            for(int i = 0; i < alistScopeItems.Count; i++) {
                                if((int)alistScopeItems[i] == -1) {
                                    alistOwners.Add(alistScopeItems[i]);
                                }
                                else {
                                    if(alistOwners.IndexOf(alistScopeItems[i], 0, alistOwners.Count) == -1) {
                                        alistOwners.Add(alistScopeItems[i]);
                                    }

                                }
                            }
                        }
                    }

                    // Create instances owners for each scope item
                    if(numInstances != numControls) {
                        // Fills in missing upper levels by walking up from the first owner. Each
                        // pass looks up alistOwners[0] and inserts its OwnerId at the front.
                        // Example: numControls 3, Owners [9] with 9 owned by 4 and 4 owned by 1
                        // gives [4, 9] and then [1, 4, 9]. A pass that finds -1, no instance or no
                        // owner inserts nothing. When there are more values than controls, the
                        // loop does not run.
                        for(int i = 0; i < numControls - numInstances; i++) {
                            int instOid = (int)alistOwners[0];
                            if(instOid != -1) {
                                Instance inst = Cfg.getInstance(Model, instOid);
                                if(inst != null) {
                                    if(inst.OwnerId != -1) {
                                        alistOwners.Insert(0, inst.OwnerId);
                                    }
                                }
                            }
                        }
                    }

                    // Any rows still without a value get -1. FillChooseBox treats -1 as a deleted
                    // instance and shows the row as "was deleted!". Having more values than rows
                    // is reported as an error.
                    if(alistOwners.Count < numControls) {
                        int dif = numControls - alistOwners.Count;
                        for(int i = 0; i < dif; i++) {
                            alistOwners.Add(-1);
                        }
                    }
                    else if(alistOwners.Count > numControls) {
                        Log.writeFailed(LogLevel.ERROR, "Error : 'alistOwners.Count (=" + alistOwners.Count + ") != nNumberCombo (=" + numControls + ")'.");
                        throw new Exception("An error occurred while loading the parameters of report.");
                    }
                }
            }

            
            // At least one scope item is required, because the loop below and the last-row logic
            // index ScopeItems by Length-1.
            if(scDef.ScopeItems.Length <= 0) {
                Log.writeFailed(LogLevel.ERROR,
                    "Error : 'scDef.ScopeItems.Length (=" + scDef.ScopeItems.Length + ") <= 0");
                throw new Exception("An error occurred while loading the parameters of report.");
            }

            
            // Builds one row per scope item in order. inst1 carries the instance selected in the
            // previous row, so each list holds only instances related to that choice. For the
            // first row inst1 is null, and only a class-only item yields real instances.
            int nKolLen = scDef.ScopeItems.Length;
            Instance inst1 = null;

            for(int i = 0; i < nKolLen; ++i) {
                string scClassName = "null";
                string mbrName = "null";
                ModelClass scClass = scDef.ScopeItems[i].Class;

                if(scClass != null) {
                    scClassName = scClass.Name;
                }

                ModelMember scMbr = scDef.ScopeItems[i].Member;

                if(scMbr != null) {
                    mbrName = scMbr.Name;
                }

                // An item that is not filled by default gets a leading "?" even when exactly one
                // instance matches, so the user still has to choose.
                bool bAddQuestion = !scDef.ScopeItems[i].IsFilledByDefault;
                ArrayList aInstColl = this.GetInstanceCollection(inst1, scMbr, scClass, scDef.ScopeItems[i], bAddQuestion);

                // In pick-up mode the last scope item becomes the checkbox list. Its member name,
                // member title and class name go into hidden fields so that the change handler can
                // rebuild the list on a postback from these names.
                if(scDef.HasPickUp && i == (nKolLen - 1)) {
                    hMbrName.Value = mbrName;
                    hMrtTitle.Value = scMbr.Title;
                    hClassName.Value = scClassName;
                    classNameForUnknown = scClass.Title;

                    CreateChooseList(aInstColl, this.pnlItems, false);
                }
                else {
                    // ImgPick is hidden for drop-down rows. Since the pick-up item is last,
                    // CreateChooseList runs after every drop-down row and makes the image visible
                    // again when a pick-out list exists.
                    ImgPick.Visible = false;

                    bool bLastComboBox = false;
                    if(i == (nKolLen - 1)) {
                        bLastComboBox = true;
                    }

                    // The last drop-down does not post back; it only calls the client
                    // CheckButtonOnOff. Earlier ones post back so that the rows below can be
                    // refilled.
                    DropDownList combo = CreateChooseBox(scClass.Title, mbrName, scClassName, this.tblRepObj, bLastComboBox);

                    // Without an owner value for this row, 0 is passed. FindByValue then matches
                    // only an item whose value is "0", so normally the first entry stays selected.
                    int valInstId = 0;
                    if(i <= (alistOwners.Count - 1)) {
                        valInstId = (int)alistOwners[i];
                    }                    
                  
                    // Fill DropDownList
                    classNameForUnknown = scClass.Title;
                    // The returned index is used on aInstColl as well. This depends on the
                    // drop-down items being in aInstColl's order, which holds when FillChooseBox
                    // has just refilled them. A result of -1 (deleted row) means no next-row
                    // parent.
                    int selindex = FillChooseBox(aInstColl, combo, false, valInstId);
                    if(selindex != -1) {
                        int id = Convert.ToInt32(((ListItem)aInstColl[selindex]).Value);
                        inst1 = Cfg.getInstance(Model, id);
                    }
                    else {
                        inst1 = null;
                    }
                }
            }

            // Fill PickOut checkbox list
            if(!IsPostBack && scDef.HasPickUp) {
                // Must follow the loop: it applies the saved item ids to the checkboxes that
                // CreateChooseList just built, and it counts the deleted entries.
                SetParametersList(this.pnlItems, classNameForUnknown);
            }

            #endregion Set parameters Scope


            #region Details
            // Visibility and selection are set only on the first load; on postbacks the radio
            // buttons keep their posted state.
            if (!IsPostBack) {
                pnlDetails.Visible = Parameters.HasDetailsLevel;

                if(pnlDetails.Visible) {
                    RadioButtonAll.Checked = true;
                    RadioButtonOnlyTotals.Checked = false;

                    // The cookie first records the default and is overwritten below when a saved
                    // level matches; later writes to the same key replace the earlier value.
                    SetCookie("DetailsLevel", RadioButtonAll.ClientID);

                    if (ParametersValues != null) {
                        switch (ParametersValues.DetailsLevel) {
                            case DetailsLevel.all:
                                RadioButtonAll.Checked = true;
                                RadioButtonOnlyTotals.Checked = false;

                                SetCookie("DetailsLevel", RadioButtonAll.ClientID);
                                break;
                            case DetailsLevel.onlyTotals:
                                RadioButtonOnlyTotals.Checked = true;
                                RadioButtonAll.Checked = false;

                                SetCookie("DetailsLevel", RadioButtonOnlyTotals.ClientID);
                                break;
                        }
                    }
                }
            }
            #endregion

            #region Representation
            // Set on every load. The block below creates the chart-type radio buttons on every
            // request, because dynamic controls must exist again on a postback to receive their
            // posted state.
            pnlRepresentation.Visible = Parameters.HasRepresentation;

            string selectedRadio = string.Empty;
            if (Parameters.HasRepresentation) {
                if (!IsPostBack) {
                    // With no saved values, the default is "both", so the chart options panel
                    // starts shown.
                    RadioButtonBoth.Checked = true;
                    RadioButtonChart.Checked = false;
                    RadioButtonData.Checked = false;

                    SetCookie("Representation", RadioButtonBoth.ClientID);

                    pnlChartParam.Style.Add("display", "inline");

                    if (ParametersValues != null) {
                        switch (ParametersValues.Representation) {
                            case Representation.bothGraphAndData:
                                RadioButtonBoth.Checked = true;
                                RadioButtonChart.Checked = false;
                                RadioButtonData.Checked = false;

                                SetCookie("Representation", RadioButtonBoth.ClientID);

                                pnlChartParam.Style.Add("display", "inline");
                                break;
                            case Representation.onlyGraph:
                                RadioButtonBoth.Checked = false;
                                RadioButtonChart.Checked = true;
                                RadioButtonData.Checked = false;

                                SetCookie("Representation", RadioButtonChart.ClientID);

                                pnlChartParam.Style.Add("display", "inline");
                                break;
                            case Representation.onlyData:
                                RadioButtonBoth.Checked = false;
                                RadioButtonChart.Checked = false;
                                RadioButtonData.Checked = true;

                                SetCookie("Representation", RadioButtonData.ClientID);

                                pnlChartParam.Style.Add("display", "none");
                                break;
                        }
                    }
                }

                // Each allowed chart type gets a radio button with a fixed ID such as
                // RadiobuttonPie. GetParameters and the pie-panel logic find the buttons by these
                // IDs.
                int ncount=0;
                foreach(UsedChartType uct in Parameters.ChartTypes) 
                {
                    // A chart type not handled by the switch leaves both strings null, so its
                    // button has no ID and no text.
                    string strId = null, strText = null;
                    switch(uct) {
                        case UsedChartType.pieChart:
                            strId = "RadiobuttonPie";
                            strText = "Pie";
                        break;
                        case UsedChartType.barChart:
                            strId = "RadiobuttonBar";                            
                            strText = "Bar"; 
                        break;
                        case UsedChartType.columnChart:
                            strId = "RadiobuttonColumn";
                            strText = "Column";
                        break;
                        case UsedChartType.lineChart:
                            strId = "RadiobuttonLine";
                            strText = "Line";
                        break;
                    }

                    // Each button is followed by a line break literal, so the tdRadioBtn cell
                    // mixes radio buttons and literals; code that walks it filters by type.
                    RadioButton rb = new RadioButton();
                    tdRadioBtn.Controls.Add(rb);
                    Literal lit = new Literal();
                    lit.Text = "<br>";
                    tdRadioBtn.Controls.Add(lit);

                    // The shared group name makes the chart-type buttons mutually exclusive in the
                    // browser.
                    rb.GroupName = "Gr3";
                    rb.Text = strText;

                    rb.ID = strId;
                    bool isPie = false;
                    if(strId == "RadiobuttonPie") {
                        isPie = true;
                    }

                    // A chart type listed in ChartTypesWithReliabilities passes true as the third
                    // ShowPanel argument.
                    bool isReliability = false;
                    foreach(UsedChartType uctr in Parameters.ChartTypesWithReliabilities) {
                        if(uctr == uct) {
                            isReliability = true;
                        }                        
                    }

                    // Example: pie with reliability yields onclick "ShowPanel(true, '<pie panel
                    // client id>', true)", and bar without reliability yields "ShowPanel(false,
                    // ..., false)".
                    rb.Attributes.Add("onclick", "ShowPanel(" + isPie.ToString().ToLower() + ", '" + pnlPieType.ClientID + "', " + isReliability.ToString().ToLower() + ")");

                    ncount++;

                    // On the first load the first created button is the default choice.
                    // selectedRadio remembers it for the actual-data and percentage hidden fields
                    // further down.
                    if(ncount == 1 && IsPostBack == false) {
                        rb.Checked = true;
                        SetCookie("ChartType", rb.ClientID);
                        
                        selectedRadio = rb.ID;
                    }
                }

                // This runs on every load, not only the first. It unchecks every chart button and
                // then checks the one whose ID matches the saved ChartType.
                if (ParametersValues != null) {
                    foreach(Control c in tdRadioBtn.Controls) {
                        if (c is RadioButton) {
                            RadioButton radioBtn = (RadioButton) c;
                            radioBtn.Checked = false;

                            string strIdChart = string.Empty;
                            switch (ParametersValues.ChartType) {
                                case UsedChartType.pieChart:
                                    strIdChart = "RadiobuttonPie";
                                    break;
                                case UsedChartType.barChart:
                                    strIdChart = "RadiobuttonBar";
                                    break;
                                case UsedChartType.columnChart:
                                    strIdChart = "RadiobuttonColumn";
                                    break;
                                case UsedChartType.lineChart:
                                    strIdChart = "RadiobuttonLine";
                                    break;
                            }

                            if (strIdChart == radioBtn.ID) {
                                radioBtn.Checked = true;
                                SetCookie("ChartType", radioBtn.ClientID);
                                
                                selectedRadio = radioBtn.ID;
                            }
                        }
                    }
                }

         
                // Must come after all chart buttons exist, since it counts them.
                NotDisplayOneRadioButton();
               
                RadioButton rbDef;

                // The pie type defaults to 2D on the first load and is overwritten by a saved
                // value below.
                if(!IsPostBack) {
                    Radiobutton2D.Checked = true;
                    Radiobutton3D.Checked = false;

                    SetCookie("PieType", Radiobutton2D.ClientID);

                    if (ParametersValues != null) {
                        switch (ParametersValues.PieChartType) {
                            case PieChartType.simple2D:
                                Radiobutton2D.Checked = true;
                                Radiobutton3D.Checked = false;

                                SetCookie("PieType", Radiobutton2D.ClientID);
                                break;
                            case PieChartType.simple3D:
                                Radiobutton2D.Checked = false;
                                Radiobutton3D.Checked = true;

                                SetCookie("PieType", Radiobutton3D.ClientID);
                                break;
                        }

                        CheckboxReliability.Checked = ParametersValues.ShowReliability;
                        CheckBoxLegend.Checked = ParametersValues.ShowLegend;

                        if(ParametersValues.IsDefined.WithActualData) {
                            CheckBoxActualData.Checked = ParametersValues.WithActualData;

                            // Actual-data and percentage flags are kept in separate hidden fields
                            // for pie and non-pie charts. The saved value goes into the pair
                            // matching the selected chart button and is skipped when no button was
                            // selected.
                            if(selectedRadio != string.Empty) {
                                if(selectedRadio == "RadiobuttonPie") {
                                    hActualDataPie.Value = ParametersValues.WithActualData.ToString().ToLower();
                                }
                                else {
                                    hActualDataNonPie.Value = ParametersValues.WithActualData.ToString().ToLower();
                                }
                            }
                        }

                        if(ParametersValues.IsDefined.WithPercentage) {
                            CheckBoxPersentage.Checked = ParametersValues.WithPercentage;

                            if(selectedRadio != string.Empty) {
                                if(selectedRadio == "RadiobuttonPie") {
                                    hPersentagePie.Value = ParametersValues.WithPercentage.ToString().ToLower();
                                }
                                else {
                                    hPersentageNonPie.Value = ParametersValues.WithPercentage.ToString().ToLower();
                                }
                            }
                        }

                        // The pie-type panel is shown only when a pie button exists and is
                        // checked. Without saved values this block does not run and the panel
                        // keeps its markup style.
                        rbDef = (RadioButton)this.FindControl("RadiobuttonPie");
                        if(rbDef != null) {
                            if(rbDef.Checked == true) {
                                pnlPieType.Style.Add("display", "inline");
                            }
                            else {
                                pnlPieType.Style.Add("display", "none");
                            }
                        }
                        else {
                            pnlPieType.Style.Add("display", "none");
                        }
                    }
                }
            }
            #endregion

            // Builds the pick-out summary on the first load. Example: 5 rows with 3 checked gives
            // "Pick out <member title> (3/5)".
            if(Parameters.ScopeDef.HasPickUp) {
                if(!base.IsPostBack) {
                    // pnlItems holds at most one HtmlTable, created by CreateChooseList; every row
                    // has a CheckBox as the first control of its first cell. An empty panel means
                    // the list had no real instances.
                    if(pnlItems.Controls.Count > 0) {
                        int num = 0;
                        HtmlTable table = (HtmlTable)pnlItems.Controls[0];
                        for(int u=0; u<table.Rows.Count; ++u) {
                            HtmlTableRow row = table.Rows[u];
                            HtmlTableCell cell = row.Cells[0];
                            CheckBox ch = (CheckBox)cell.Controls[0];
                            if(ch.Checked) {
                                ++num;
                            }
                        }

                        divPnlSelected.InnerText = "Pick out " + hMrtTitle.Value + " ("
                                                                      + num.ToString()
                                                                      + "/" + table.Rows.Count.ToString()
                                                                      + ")";

                        // Example: numberOfUnknown 2 with no class title gives "(2 items were
                        // deleted.)"; a count of 1 gives "(1 item was deleted.)".
                        if(numberOfUnknown != 0) {
                            string strForUnknown = "item";
                            if(classNameForUnknown != null) {
                                strForUnknown = classNameForUnknown;
                            }

                            if(numberOfUnknown == 1) {
                                strForUnknown = strForUnknown + " was";
                            }
                            else {
                                strForUnknown = strForUnknown + "s were";
                            }
                            divPnlUnknown.InnerText = "(" + numberOfUnknown.ToString() + " " + strForUnknown + " deleted.)";

                            tdUnknown.Visible = true;
                        }
                        else {
                            tdUnknown.Visible = true;
                        }
                    }


                    else {
                        // With an empty list, clicking the caption or the image shows an alert
                        // instead of expanding the panel.
                        divPnlSelected.InnerText = "Pick out " + hMrtTitle.Value + " (Empty)";
                        divPnlSelected.Attributes.Add("onclick", "alert('List is empty.')");
                        ImgPick.Attributes.Add("onclick", "alert('List is empty.')");
                    }

                    // Stores the caption text, including the counts, in the state cookie.
                    SetCookie("PickOutTitle", divPnlSelected.InnerText);
                }
            }

            // Locking predefined regions needs saved values, because the scope check inside reads
            // them.
            if (ParametersValues != null) {
                SetEnableToControls();
            }

            // Set on every load, including postbacks. hMrtTitle is filled in the scope loop only
            // in pick-up mode, so otherwise this uses whatever the hidden field posted back.
            hTitle.Value = "Pick out " + hMrtTitle.Value + " ";
            
            Belronor.WiFiOwl.CommonTools.Log.writeOk(rc, LogLevel.OPTIONAL, "End 'RepParametersCtrl' Page loading...");             
        }
        #endregion

        /// <summary>
        /// Counts only RadioButton children of the chart-type cell. With exactly one, the cell is
        /// hidden and Label7 shows "Type: &lt;text&gt;"; with zero or several, nothing changes.
        /// </summary>
        private void NotDisplayOneRadioButton() {
            string Text = string.Empty;
            int count = 0;
            foreach(Control c in tdRadioBtn.Controls) {
                if(c is RadioButton) {
                    Text = ((RadioButton)c).Text;
                    count++;
                }
            }

            if(count == 1) {
                tdRadioBtn.Style.Add("display", "none");
                Label7.Text = "Type: " + Text;
            }
        }



        /// <summary>
        /// Counts the regions that could be locked (each active time period, and the scope when a
        /// ScopeDef exists), locks those whose values are predefined, and sets isAllDisabled when
        /// every counted region was locked. Time periods are locked only by switching their picker
        /// off.
        /// </summary>
        public void SetEnableToControls() {
            // The host can turn locking off through isCanDisable before this is called.
            if(!_isCanDisable) return;
            int number = 0;
            int disabled = 0;
            switch(Parameters.TimePeriodsDef) {
                case TimePeriods.one:
                    number++;
                    // A predefined period turns its picker off and counts as disabled.
                    if(Parameters.IsPredefined.Period == true) {
                        disabled++;

                        TimePeriodControlEx tpctrl = (TimePeriodControlEx)this.FindControl("tpcPeriod1");
                        tpctrl.OnOff = false;
                    }
                    break;

                case TimePeriods.two:
                    number++;
                    if(Parameters.IsPredefined.Period == true) {
                        disabled++;

                        TimePeriodControlEx tpctrl = (TimePeriodControlEx)this.FindControl("tpcPeriod1");
                        tpctrl.OnOff = false;
                    }

                    number++;
                    if(Parameters.IsPredefined.Period2 == true) {
                        disabled++;

                        TimePeriodControlEx tpctrl1 = (TimePeriodControlEx)this.FindControl("tpcPeriod2");
                        tpctrl1.OnOff = false;
                    }
                    break;

                case TimePeriods.none:
                    break;
            }

            // The scope counts as disabled only when it is predefined and saved values exist.
            if(Parameters.ScopeDef != null) {
                number++;
                // On the first load, each drop-down whose selection is a real instance is
                // disabled. Rows still showing "?" stay editable, so the user can finish a partial
                // scope.
                if(Parameters.IsPredefined.Scope == true) {
                    if(ParametersValues != null) {
                        ArrayList alistScopeItems = ParametersValues.Scope.Items;
                        ArrayList alistOwners = ParametersValues.Scope.Owners;

                        disabled++;
                        // The drop-downs are locked only on the first load; on postbacks they keep
                        // whatever Enabled state FillChooseBox or the change handler last set.
                        if (!base.IsPostBack) {
                            for (int i = 0; i < tblRepObj.Rows.Count; ++i) {
                                HtmlTableRow row = tblRepObj.Rows[i];
                                HtmlTableCell cell = row.Cells[1];

                                if (cell.Controls[0] is DropDownList) {
                                    DropDownList cb = (DropDownList)cell.Controls[0];

                                    if (cb.SelectedItem.Text != "?") {
                                        cb.Enabled = false;
                                    }
                                }
                            }
                        }

                        // The pick-out list is locked only when it mixes checked and unchecked
                        // rows. Example: 3 rows with 2 checked locks every checkbox and the
                        // All/None/Invert buttons, while 3 of 3 checked (or none checked) leaves
                        // them editable.
                        if(Parameters.ScopeDef.HasPickUp == true) {
                            if(pnlItems.Controls.Count > 0) {
                                bool isUnknown = false;
                                bool isNonUnknown = false;

                                HtmlTable table = (HtmlTable)pnlItems.Controls[0];

                                for(int u = 0; u < table.Rows.Count; ++u) {
                                    HtmlTableRow row = table.Rows[u];
                                    HtmlTableCell cell = row.Cells[0];
                                    CheckBox ch = (CheckBox)cell.Controls[0];

                                    if(ch.Checked) {
                                        isNonUnknown = true;
                                    }
                                    else {
                                        isUnknown = true;
                                    }
                                }

                                // b is true only when both a checked and an unchecked row were
                                // seen.
                                bool b = false;
                                if(isNonUnknown == true) {
                                    if(isUnknown == true) {
                                        b = true;
                                    }
                                }

                                for(int u = 0; u < table.Rows.Count; ++u) {
                                    HtmlTableRow row = table.Rows[u];
                                    HtmlTableCell cell = row.Cells[0];
                                    CheckBox ch = (CheckBox)cell.Controls[0];                                 
                                    ch.Enabled = b == false;

                                    HtmlTableCell cellID = row.Cells[1];
                                    // Rows added for deleted items (ID containing
                                    // "checkbox_id_-1") keep their text cell enabled; other rows'
                                    // text cells follow b.
                                    if(ch.ID.IndexOf("checkbox_id_-1") == -1) {
                                        cellID.Disabled = b;
                                    }
                                    else {
                                        cellID.Disabled = false;
                                    }
                                }

                                ButtonAll.Disabled = b;
                                ButtonNone.Disabled = b;
                                ButtonInvert.Disabled = b;
                            }
                        }
                    }
                }
            }


            // Example: two periods and a scope, all predefined, give number 3 and disabled 3, so
            // isAllDisabled becomes true. With no periods and no ScopeDef, 0 equals 0 and it is
            // also true.
            if(number == disabled) {
                _isAllDisabled = true;
                return;
            }

            _isAllDisabled = false;
        }

        /// <summary>
        /// With saved values, the picker receives either exact start/end times or the relative
        /// selections. Without them, it defaults to relative by day; for the comparison picker
        /// (nNumCtrl 2 with a base picker), the defaults are derived from the base period and the
        /// method returns early. Otherwise, a relative picker's Start/End are recomputed from its
        /// selections at the end.
        /// </summary>
        public void SetParametersTimePeriodEx(TimePeriodControlEx tpctrl, int nNumCtrl, TimePeriodControlEx tpctrl1) {
            if (ParametersValues != null) {
                // A picker switched off is left untouched.
                if(tpctrl.OnOff == false) {
                    return;
                }

                DateTimePeriod period = null;

                // Only 1 and 2 choose a saved period.
                switch(nNumCtrl) {
                    case 1:
                        period = ParametersValues.Period; break;
                    case 2:
                        period = ParametersValues.Period2; break;
                }

                // Exact periods copy the stored start and end.
                if(period.TypeOfDateTime == DateTimePeriod.TypeOfPeriod.exact) {
                    tpctrl.Type = TimePeriodControlEx.PeriodType.exact;

                    tpctrl.StartTime = period.Start;
                    tpctrl.EndTime = period.End;
                } else {
                    // Relative periods are stored in the picker as strings: the enum names for the
                    // units and the integer amounts as text.
                    tpctrl.Type = TimePeriodControlEx.PeriodType.relative;

                    tpctrl.SelectedPeriodFor = period.RelativePeriodType.ToString();
                    tpctrl.SelectedPeriodValueFor = period.RelativePeriodValue.ToString();

                    tpctrl.SelectedPeriodShift = period.ShiftPeriodType.ToString();
                    tpctrl.SelectedPeriodValueShift = period.ShiftPeriodValue.ToString();
                }
            }
            else {
                // Only the unit selections are set here; the amount selections keep the picker's
                // current values.
                tpctrl.Type = TimePeriodControlEx.PeriodType.relative;

                tpctrl.SelectedPeriodFor = "day";
                tpctrl.SelectedPeriodShift = "day";

                // The default comparison period is the span of the same length immediately before
                // the base period. Example: base 10:00–12:00 gives ts 2h, comparison end 10:00 and
                // start 08:00, converted to universal time.
                if(nNumCtrl == 2 && tpctrl1 != null) {
                    DateTime dtStart = tpctrl1.StartTime;
                    DateTime dtEnd = tpctrl1.EndTime;

                    // From here on only the shift is derived, measured from now (UTC) back to the
                    // comparison start, using the first field that differs.
                    TimeSpan ts = dtEnd - dtStart;
                    tpctrl.EndTime = dtStart.ToUniversalTime();
                    DateTime dtStart1 = dtStart - ts;
                    tpctrl.StartTime = dtStart1.ToUniversalTime();

                    DateTime dtStart2 = dtStart - ts;                    
                    DateTime dt = DateTime.Now.ToUniversalTime();                    

                    string period = "day";
                    string periodValue = "2";

                    // If the hour differs, the shift is the whole hours between them. Example: now
                    // 15:00 and comparison start 08:00 on the same day gives "hour" with value
                    // "7".
                    if(dtStart2.Hour != dt.Hour) {
                        long nTicks = (dt.Ticks - dtStart2.Ticks);
                        int nHours = (int)(nTicks / TimeSpan.TicksPerHour);

                        period = "hour";
                        periodValue = nHours.ToString();
                    }
                    else if(dtStart2.Day != dt.Day) {
                        // If the hour matches but the day differs, whole days are used, becoming
                        // weeks when they divide evenly by 7. Example: 14 days gives "week"/"2",
                        // and 10 days gives "day"/"10".
                        long nTicks = (dt.Ticks - dtStart2.Ticks);
                        int nDay = (int)(nTicks / TimeSpan.TicksPerDay);
                        int nWeeks = nDay / 7;

                        if(nDay == nWeeks * 7) {
                            period = "week";
                            periodValue = nWeeks.ToString();
                        }
                        else {
                            period = "day";
                            periodValue = nDay.ToString();
                        }
                    }
                    else if(dtStart2.Month != dt.Month) {                        
                        // If only the month differs, months are counted across years. Example:
                        // start month 11, now month 2 of the next year gives (12-11+2)+0*12 = 3,
                        // which is a whole number of quarters, so "quarter"/"1"; 4 months would
                        // give "month"/"4".
                        int nMonth = (12 - dtStart2.Month + dt.Month) + (dt.Year - dtStart2.Year - 1) * 12;
                        int nQuarters = nMonth / 3;

                        if(nMonth == nQuarters * 3) {
                            period = "quarter";
                            periodValue = nQuarters.ToString();
                        }
                        else {
                            period = "month";
                            periodValue = nMonth.ToString();
                        }
                    }
                    else if(dtStart2.Year != dt.Year) {
                        // Example: only the year differs by 2, giving "year"/"2".
                        int nYear = dt.Year - dtStart2.Year;

                        period = "year";
                        periodValue = nYear.ToString();
                    }
                    else {
                        // When hour, day, month and year all match, the shift falls back to
                        // "day"/"2".
                        period = "day";
                        periodValue = "2";
                    }

                    // Only the shift is set. The return skips the recomputation below, so
                    // Start/End keep the times computed from the base period.
                    tpctrl.SelectedPeriodValueShift = periodValue;
                    tpctrl.SelectedPeriodShift = period;                   

                    return;
                }
            }

            // The window ends "shift" units ago and lasts "for" units. Example: shift "day"/3 and
            // for "day"/1 gives start = now-3 days and end = now-2 days, both converted to
            // universal time.
            if(tpctrl.Type == TimePeriodControlEx.PeriodType.relative) {
                DateTime dtStart = DateTime.Now;
                DateTime dtEnd = DateTime.Now;

                // The shift amount is negated so that the start lies in the past. A non-numeric
                // amount makes Convert.ToInt32 throw.
                int iShift = -Convert.ToInt32(tpctrl.SelectedPeriodValueShift);

                // Any unit other than hour, day, week, month, quarter or year is logged and raises
                // GenericException.
                switch(tpctrl.SelectedPeriodShift) {
                    case "hour": dtStart = dtEnd.AddHours(iShift); break;
                    case "day": dtStart = dtEnd.AddDays(iShift); break;
                    case "week": dtStart = dtEnd.AddDays(iShift * 7); break;
                    case "month": dtStart = dtEnd.AddMonths(iShift); break;
                    case "quarter": dtStart = dtEnd.AddMonths(iShift * 3); break;
                    case "year": dtStart = dtEnd.AddYears(iShift); break;

                    default: 
                        Belronor.WiFiOwl.CommonTools.Log.writeFailed(
                            Belronor.WiFiOwl.CommonTools.LogLevel.ERROR,
                            "Error : 'invalid DateTimePeriod code' tpctrl.SelectedPeriodShift = " + tpctrl.SelectedPeriodShift
                            );
                        throw new Belronor.WiFiOwl.Utils.GenericException("Invalid DateTimePeriod code - '{0}'", tpctrl.SelectedPeriodShift);
                        
                }

                // Despite its name, dtStart1 becomes the window's end: the start moved forward by
                // the "for" amount.
                DateTime dtStart1 = DateTime.Now;

                int iValue = Convert.ToInt32(tpctrl.SelectedPeriodValueFor);

                // The same units are accepted for the "for" selection, with the same error for any
                // other value.
                switch(tpctrl.SelectedPeriodFor) {
                    case "hour": dtStart1 = dtStart.AddHours(iValue); break;
                    case "day": dtStart1 = dtStart.AddDays(iValue); break;
                    case "week": dtStart1 = dtStart.AddDays(iValue * 7); break;
                    case "month": dtStart1 = dtStart.AddMonths(iValue); break;
                    case "quarter": dtStart1 = dtStart.AddMonths(iValue * 3); break;
                    case "year": dtStart1 = dtStart.AddYears(iValue); break;

                    default:
                        Belronor.WiFiOwl.CommonTools.Log.writeFailed(
                            Belronor.WiFiOwl.CommonTools.LogLevel.ERROR,
                            "Error : 'invalid DateTimePeriod code' tpctrl.SelectedPeriodFor = " + tpctrl.SelectedPeriodFor
                            );
                       throw new Belronor.WiFiOwl.Utils.GenericException("Invalid DateTimePeriod code - '{0}'", tpctrl.SelectedPeriodFor); 
                }

                // Both times are stored in universal time.
                tpctrl.EndTime = dtStart1.ToUniversalTime();
                tpctrl.StartTime = dtStart.ToUniversalTime();
            }
        }

        /// <summary>
        /// Marks the pick-out checkboxes from the saved Items and adds rows for saved ids of -1. An
        /// empty Items list means all rows are checked, matching GetParameters, which clears Items
        /// when every row is checked.
        /// </summary>
        public void SetParametersList(Panel pnl, string className) {
            if(ParametersValues == null) {
                return;
            }

            // No table means CreateChooseList found nothing to list, so there is nothing to mark.
            if(pnl.Controls.Count == 0) {
                return;
            }

            // This table is the one CreateChooseList placed as pnlItems' only child.
            HtmlTable table = (HtmlTable)pnl.Controls[0];
            ArrayList selectedElements = ParametersValues.Scope.Items;

            for(int j = 0; j < table.Rows.Count; ++j) {
                HtmlTableRow row = table.Rows[j];

                HtmlTableCell cell = row.Cells[0];
                CheckBox ch = (CheckBox)cell.Controls[0];

                // Example: Items [7, 42] checks the rows with IDs checkbox_id_7 and checkbox_id_42
                // and unchecks the others.
                if(selectedElements.Count > 0) {
                    // Checkbox IDs have the form "checkbox_id_<instance id>", so the third
                    // '_'-separated part is the id; "checkbox_id_42" yields 42.
                    int NInt32 = Convert.ToInt32(ch.ID.Split('_')[2]);
                    int nIndx = selectedElements.IndexOf(NInt32, 0, selectedElements.Count);

                    if(nIndx != -1) {
                        ch.Checked = true;
                    }
                    else {
                        ch.Checked = false;
                    }
                }
                else {
                    ch.Checked = true;
                }

            }

            // Runs after the marking loop, so the rows added here are not touched by it.
            numberOfUnknown = 0;
            for(int i = 0; i < selectedElements.Count; ++i) {
                if((int)selectedElements[i] == -1) {
                    HtmlTableRow Row = new HtmlTableRow();
                    // Each deleted-item row is inserted at the top, so these rows appear above the
                    // real instances, with the last one found first.
                    table.Rows.Insert(0, Row);

                    HtmlTableCell cell = new HtmlTableCell();
                    Row.Cells.Add(cell);

                    HtmlTableCell cellAfter = new HtmlTableCell();
                    Row.Cells.Add(cellAfter);

                    CheckBox ch = new CheckBox();
                    cell.Controls.Add(ch);
                    ch.Attributes.Add("onclick", "CheckButtonOnOff()");
                    ch.Checked = true;
                    // The suffix keeps IDs distinct when several -1 entries exist. Splitting
                    // "checkbox_id_-1_3" on '_' still gives -1 as the third part, so GetParameters
                    // reads these checked rows back as -1.
                    ch.ID = "checkbox_id_-1_" + i;
                    ++numberOfUnknown;

                    // Without a class title, the row says "Unknown"; otherwise it says "<title>
                    // was deleted!".
                    string strAfter = "Unknown";
                    if(className != null) {
                        strAfter = className + " was deleted!";
                    }
                    cellAfter.InnerHtml = "<table><tr><td><img src=\"images\\attention.gif\"></td><td>&nbsp;<span style=\"COLOR: RED; FONT: BOLD\">" + strAfter + "</span></td></tr></table>";
                }
            }
        }

        #region Event definition
        #region ButtonOnOff
        /// <summary>
        /// Only "Run" is handled; any other name returns false. Run is allowed when at least one
        /// pick-out checkbox is checked, or, without a pick-up list, when the last drop-down has
        /// items and its selection is not the "?" value "-1".
        /// </summary>
        public bool ButtonOnOff(string sButtonName) {
            bool flag = false;
            switch(sButtonName) {
                case "Run":
                    // In pick-up mode the result comes only from the checkboxes; the drop-down
                    // check below is not reached.
                    if(Parameters.ScopeDef.HasPickUp == true) {
                        try {
                            HtmlTable table = (HtmlTable)pnlItems.Controls[0];
                            for(int i = 0; i < table.Rows.Count; ++i) {
                                HtmlTableRow hr = table.Rows[i];
                                HtmlTableCell cellID = hr.Cells[0];
                                CheckBox cb = (CheckBox)cellID.Controls[0];
                                if(cb.Checked) {
                                    flag = true;
                                }
                            }

                            return flag;
                        }
                        catch(Exception exc) {
                            // Any exception here, such as pnlItems having no table when the list
                            // is empty, is logged and disables Run.
                            Log.writeFailed(LogLevel.ERROR, "Page has raised the exception : " + exc);
                            return false;
                        }
                    }

                    // The last drop-down row holds the final scope choice when there is no pick-up
                    // list.
                    HtmlTableRow row = tblRepObj.Rows[tblRepObj.Rows.Count - 1];
                    HtmlTableCell cell1 = row.Cells[1];

                    if(cell1.Controls[0] is DropDownList) {
                        DropDownList cb = (DropDownList)cell1.Controls[0];

                        if(cb.Items.Count != 0) {
                            if(cb.SelectedValue != "-1") {
                                flag = true;
                            }
                        }
                    }

                    break;

            }
            return flag;
        }
        #endregion

        /// <summary>
        /// Writes ServerCookieFlag on the first, non-generator load only. The value is "1" unless
        /// the request carries ClientCookieFlag "1", in which case it is "0".
        /// </summary>
        private void SetCookieFlag() {
            if(HttpContext.Current.Request.RawUrl.IndexOf(SiteLayout.RepGenerator) != -1) {
                return;
            }

            if(base.IsPostBack == true) {
                    return;
            }

            HttpCookieCollection cookies = HttpContext.Current.Request.Cookies;
            HttpCookie cookieClient = cookies["ClientCookieFlag"];

            // The cookie is always added to the response once this point is reached.
            HttpCookie cookieServer = new HttpCookie("ServerCookieFlag", "1");

            if(cookieClient != null && cookieClient.Value == "1") {
                cookieServer.Value = "0";
            }

            base.Response.Cookies.Add(cookieServer);
        }

        /// <summary>
        /// Merges one key into the ServerControlsState response cookie, stored as "key|value" pairs
        /// joined by '@'. Nothing is written on postbacks or on the report-generator URL.
        /// </summary>
        private void SetCookie(string sKey, string sValue) {
            if(HttpContext.Current.Request.RawUrl.IndexOf(SiteLayout.RepGenerator) != -1) {
                return;
            }

            if(base.IsPostBack == true) {
                return;
            }

            // The cookie is read from the response, so values written by earlier calls in the same
            // request are merged and the last call for a key wins.
            HttpCookieCollection cookies = Response.Cookies;
            HttpCookie cookieSCS = cookies["ServerControlsState"];           

            if(cookieSCS == null) {
                cookieSCS = new HttpCookie("ServerControlsState", string.Empty);
            }

            // The first entry is written without a separator.
            if((cookieSCS.Value == null) || (cookieSCS.Value == string.Empty)) {
                cookieSCS.Value = sKey + "|" + sValue;
            }
            else {
                bool bExist = false;
                string sValueCookie = string.Empty;
                // Example: "DetailsLevel|a@PieType|b" with ("PieType", "c") becomes
                // "DetailsLevel|a@PieType|c"; with ("ChartType", "d") it becomes
                // "DetailsLevel|a@PieType|b@ChartType|d".
                string[] sCookieElements = cookieSCS.Value.Split('@');
                for(int i = 0; i < sCookieElements.Length; ++i) {
                    string sTemp = sCookieElements[i];
                    string[] sMas = sTemp.Split('|');
                    string sNewElContrState = string.Empty;

                    // Only the key part before '|' is compared, so entries for other keys are
                    // copied unchanged.
                    if(sMas[0] != sKey) {
                        sNewElContrState = sTemp;
                    }
                    else {
                        sNewElContrState = sKey + "|" + sValue;
                        bExist = true;
                    }

                    if(sValueCookie != string.Empty)
                        sValueCookie += "@";
                    sValueCookie += sNewElContrState;
                }

                // A key not found among the existing entries is appended at the end.
                if(bExist == false) {
                    if(sValueCookie != string.Empty)
                        sValueCookie += "@";

                    sValueCookie = sValueCookie + sKey + "|" + sValue;
                }

                cookieSCS.Value = sValueCookie;
            }

            base.Response.Cookies.Add(cookieSCS);
        }
        #endregion Event definition

        #region Service encapcapsulated functions
        // Check the restriction for instance
        private bool CheckRestriction(Belronor.WiFiOwl.Config.Instance inst, ScopeDef.ScopeItem sitem) {
           // The hosting Page is cast to ICfgContext, so this control only works on pages
           // implementing that interface.
           return sitem.checkRestrictionsFor(inst, (ICfgContext)Page);
        }

        // Return the collection of instances of ListItem
        private System.Collections.ArrayList GetInstanceCollection(
            Belronor.WiFiOwl.Config.Instance inst, 
            Belronor.WiFiOwl.Model.ModelMember mbr, 
            Belronor.WiFiOwl.Model.ModelClass cls,
            ScopeDef.ScopeItem sitem,
            bool bAddQuestion
            ) {
            // Picks the source of instances. With a previous instance, member and class: if the
            // previous instance belongs to the root instance's class, all instances of the class
            // are used; otherwise only those related to it through the member. With a class but no
            // member, all class instances are used. Any other combination gives null, which
            // produces a single "?" entry.
            ArrayList lstItems = new ArrayList();

            Instance[] alstInstance = null;
            // On the first row inst is null, so a scope item with a member yields only "?" until a
            // row above supplies an instance.
            if(mbr != null && inst != null && cls != null) {                
                if(Cfg.getRootInstance(Model).Class == inst.Class) {
                    alstInstance = Cfg.getClassInstances(Model, cls, true);
                }
                else {
                    alstInstance = Cfg.selectInstancesWithAttributes(this.Ctx,inst, mbr, cls);
                }
            }
            else if(cls != null && mbr == null) {
                alstInstance = Cfg.getClassInstances(Model, cls, true);
            }

            // Filter through restrictions.
            if(alstInstance != null) {             
                // Every candidate must pass the scope item's restrictions; the survivors are
                // copied back into an array.
                ArrayList lstInst = new ArrayList();
                foreach(Instance inst1 in alstInstance) {
                    if(CheckRestriction(inst1, sitem)) {
                        lstInst.Add(inst1);
                    }
                }
                alstInstance = new Instance[lstInst.Count];
                lstInst.CopyTo(alstInstance);
            }

            // Null or an empty filtered result both give a single "?" item with value "-1".
            if(alstInstance == null) {
                ListItem li = new ListItem("?", "-1");
                lstItems.Add(li);
            }
            else if(alstInstance.Length == 0) {
                ListItem li = new ListItem("?", "-1");
                lstItems.Add(li);
            }
            else {
                for(int i = 0; i < alstInstance.Length; ++i) {
                    Attributes attr = alstInstance[i].getAttributes(Ctx);
                    ListItem li1 = new ListItem(attr.DisplayAs, alstInstance[i].Id.ToString());
                    lstItems.Add(li1);
                }

                // "?" is placed first when there are several instances, or exactly one and
                // bAddQuestion is set. Example: 3 instances give 4 items with "?" at index 0; 1
                // instance with bAddQuestion false gives just that instance.
                if(alstInstance.Length == 1 & bAddQuestion || alstInstance.Length > 1) {
                    ListItem li = new ListItem("?", "-1");
                    lstItems.Insert(0, li);
                }
            }

            Log.write(LogLevel.OPTIONAL, "'RepParametersCtrl' creating collection of instances (count=" + lstItems.Count + ").");

            return lstItems;
        }

        private Instance[] GetVLan(Instance inst) {
            return null;
        }      

        // Compund the formation of collection that takes from DropDowndList.Items in collection ListItem
        private void CreateChooseList(ArrayList aInstColl, Panel ctrl, bool setCheckBoxs) {
            // Rebuilds pnlItems from the candidate items. When there are no real instances, the
            // panel stays empty with a disabled image, which other code reads as an empty list.
            Log.write(LogLevel.OPTIONAL, "'RepParametersCtrl' creating 'PickOut' (member=" + hMrtTitle.Value + ".");

            // Clearing first lets the change handler rebuild the list for a new owner without
            // keeping old rows.
            ctrl.Controls.Clear();

            
            // Null, empty, or only the "?" placeholder all show the disabled pick-out image and
            // build no table.
            if(aInstColl == null) {
                ImgPick.Visible = true;

                ImgPick.Attributes.Add("src", "images/PickOutDisabled.gif");
                return;
            }
            if(aInstColl.Count == 0) {
                ImgPick.Visible = true;

                ImgPick.Attributes.Add("src", "images/PickOutDisabled.gif");
                return;
            }            

            if(aInstColl.Count == 1 && ((ListItem)aInstColl[0]).Value == "-1") {
                ImgPick.Visible = true;

                ImgPick.Attributes.Add("src", "images/PickOutDisabled.gif");
                return;
            }

            // The leading "?" is dropped, since the checkbox list needs no placeholder. This
            // removes it from the caller's list as well.
            if (aInstColl.Count > 1 & ((ListItem)aInstColl[0]).Value == "-1") {
                aInstColl.RemoveAt(0);
            }

            ImgPick.Visible = true;
            ImgPick.Attributes.Add("src", "images/PickOut.gif");
            // Both the image and the caption expand the panel through the client ExpandEx
            // function.
            ImgPick.Attributes.Add("onclick", "ExpandEx('null')");
            divPnlSelected.Attributes.Add("onclick", "ExpandEx('null')");

            // One row per instance: the checkbox in the first cell and the display text in the
            // second. Other methods depend on this layout.
            HtmlTable table = new HtmlTable();
            ctrl.Controls.Add(table);

            foreach(ListItem li in aInstColl) {
                HtmlTableRow row = new HtmlTableRow();
                table.Rows.Add(row);

                HtmlTableCell cellID = new HtmlTableCell();
                row.Cells.Add(cellID);

                HtmlTableCell cellText = new HtmlTableCell();
                row.Cells.Add(cellText);

                CheckBox ch = new CheckBox();
                cellID.Controls.Add(ch);
                ch.Attributes.Add("onclick", "CheckButtonOnOff()");
                // Boxes start checked on the first load or when the caller forces it. On other
                // postbacks they are left unchecked here, so their state comes from the posted
                // form.
                if(base.IsPostBack == false || setCheckBoxs) ch.Checked = true;
                // The ID carries the instance id, which SetParametersList, SetEnableToControls and
                // GetParameters parse back out.
                ch.ID = "checkbox_id_" + li.Value;

                cellText.InnerText = li.Text;                
            }

            LabelSelected.Text = "Selected " + hMrtTitle.Value;
        }

        // Fill the DropDownList
        private int FillChooseBox(ArrayList alistInstColl, DropDownList drpdn, bool fillDropDnList, int Value) {
            // Returns the selected index, or -1 for a deleted owner value. Items are replaced only
            // on the first load or when fillDropDnList is set; otherwise the existing items stay.
            Log.write(LogLevel.OPTIONAL, "'RepParametersCtrl' filling DropDownList (id=" + drpdn.ID + ").");

            // A forced refill comes from the change handler. Page_Load passes false, so on
            // postbacks the drop-downs keep their items.
            if (base.IsPostBack == false || fillDropDnList == true) {
                drpdn.Items.Clear();
                foreach(ListItem li in alistInstColl) {
                    drpdn.Items.Add(li);
                }
            }

            if (base.IsPostBack == false) {
                drpdn.Enabled = true;
            }

            // A value of -1 marks a deleted instance: "was deleted!" is inserted at the top and
            // selected, the label cell becomes a warning with the class title, and the list is
            // disabled.
            if(Value == -1) {
                drpdn.Items.Insert(0, new ListItem("was deleted!", "-1"));
                drpdn.SelectedIndex = 0;
                
                // Get 'throw from' cell
                HtmlTableCell cell = (HtmlTableCell)drpdn.Parent;                               
                // Relies on CreateChooseBox's layout: the drop-down sits in the row's second cell,
                // and the first cell holds the label that is replaced here.
                HtmlTableRow row = (HtmlTableRow)cell.Parent;
                HtmlTableCell cellBefore = row.Cells[0];

                // Ensures the warning shows a noun when no class title was recorded.
                if(classNameForUnknown == null) {
                    classNameForUnknown = "Item";
                }

                cellBefore.VAlign = "center";
                cellBefore.InnerHtml = "<table><tr><td><img src=\"images\\attention.gif\"></td><td>&nbsp;<span>" + classNameForUnknown + "</span></td></tr></table>";
                drpdn.Enabled = false;
                return -1;
            }

            // Selection by value happens only when items were just refilled and there is a choice.
            // Example: items ["?", A(7), B(9)] with Value 9 selects index 2, while Value 0 selects
            // index 0.
            if(drpdn.Items.Count > 1) {
                if (base.IsPostBack == false || fillDropDnList == true) {
                    drpdn.SelectedIndex = 0;

                    ListItem li = drpdn.Items.FindByValue(Value.ToString());
                    if(li != null) {
                        int nIndex = drpdn.Items.IndexOf(li);
                        drpdn.SelectedIndex = nIndex;
                    }
                }
            }

            // A single real instance leaves nothing to choose, so the list is disabled. A lone "?"
            // or several items keep it enabled.
            if(drpdn.Items.Count == 1 && drpdn.Items[0].Value != "-1") {
                drpdn.Enabled = false;
            }
            else {
                drpdn.Enabled = true;
            }

            // The index is used by the callers to take the instance from their own copy of the
            // item list.
            return drpdn.SelectedIndex;
        }

        // Create the row, cell and DropDownList
        private DropDownList CreateChooseBox(string sLabel, string sMbrName, string sClassName, HtmlTable tbl, bool isLastCombo) {
            // Each call appends a row with a label cell and a drop-down cell to tblRepObj, so row
            // order follows scope item order.
            HtmlTableRow row = new HtmlTableRow();
            tbl.Rows.Add(row);

            HtmlTableCell cellLabel = new HtmlTableCell();
            row.Cells.Add(cellLabel);

            HtmlTableCell cellCombobox = new HtmlTableCell();
            row.Cells.Add(cellCombobox);

            DropDownList drpLstNew = new DropDownList();
            cellCombobox.Controls.Add(drpLstNew);
            // The row index becomes the last part of the ID. Example: the third row for member m
            // and class c gets "drpdn_m_c_2"; the change handler splits this ID on '_' to recover
            // the index, member and class.
            int kol = tbl.Rows.Count - 1;
            drpLstNew.ID = "drpdn_" + sMbrName + "_" + sClassName + "_" + kol;

            Log.write(LogLevel.OPTIONAL, "'RepParametersCtrl' creating DropDownList (id=" + drpLstNew.ID + ").");

            // Non-last rows post back and are wired to the change handler on every request, since
            // the controls are recreated each time.
            if(isLastCombo == false) {
                //AutoPostBack  -  true
                drpLstNew.AutoPostBack = true;
                drpLstNew.SelectedIndexChanged += new EventHandler(this.drpdn_SelectedIndexChanged);
            }
            else {
                drpLstNew.Attributes.Add("onchange", "CheckButtonOnOff()");
            }

            drpLstNew.Width = Unit.Pixel(200);
            drpLstNew.CssClass = "dropdownlist";

            //  Create the lable          
            cellLabel.InnerText = sLabel + ": ";

            return drpLstNew;
        }
        #endregion Service encapcapsulated functions

        #region Page event handling
        /// <summary>
        /// Load is wired before the base OnInit runs, so Page_Load is registered ahead of the load
        /// phase.
        /// </summary>
        override protected void OnInit(EventArgs e) {
            InitializeComponent();
            base.OnInit(e);
        }
        private void InitializeComponent() {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        /// <summary>
        /// Refills every drop-down below the changed one, each from the instance now selected above
        /// it, and then rebuilds the pick-out list from the bottom-most instance.
        /// </summary>
        private void drpdn_SelectedIndexChanged(object sender, EventArgs e) {
            Log.write(LogLevel.OPTIONAL, "'drpdn_SelectedIndexChanged' event was occurred in 'RepParametersCtrl' (sender.id = " + ((DropDownList)sender).ID + ").");

            DropDownList drpdn = (DropDownList)sender;
            string drpdnID = drpdn.ID;
            
            // The fourth part of the ID is the row index set by CreateChooseBox.
            string[] mass = drpdnID.Split('_');
            int nInt = Convert.ToInt32(mass[3]);

            string sMbrName = null;
            string sClassName = null;


            // "?" rows have value "-1"; the result of looking that id up decides whether the rows
            // below get real candidates.
            int nInstancesID = Convert.ToInt32(drpdn.SelectedValue);
            Instance inst = Cfg.getInstance(Model, nInstancesID);

            // Update all DropDownLists below (excluding pickout-list) 
            for(int i = nInt + 1; i < tblRepObj.Rows.Count; ++i) {
                // tblRepObj holds only drop-down rows, and row i was created from scope item i, so
                // the two indexes line up in the loop.
                HtmlTableRow row = tblRepObj.Rows[i];
                HtmlTableCell cell = row.Cells[1];
                DropDownList drpdn1 = (DropDownList)cell.Controls[0];

                sMbrName = drpdn1.ID.Split('_')[1];
                sClassName = drpdn1.ID.Split('_')[2];
                drpdn1.Items.Clear();

                ModelProduct sourceModel = Model.Model;
                ModelMember mbr = null;
                
                ModelClass cls = null;

                // Member and class are found by the names stored in the drop-down's ID. The member
                // is looked up on the selected instance's class, so it must exist there.
                if(inst != null ) {
                    mbr =  sourceModel.ModelClasses[inst.Class.Name].AllMembersEx[sMbrName];
                    cls =  sourceModel.ModelClasses[sClassName];
                }

                // Same placeholder rule as on the first load, using the scope item for this row.
                bool bAddQuestion = !Parameters.ScopeDef.ScopeItems[i].IsFilledByDefault;
                ArrayList aInstColl = GetInstanceCollection(inst, mbr, cls, Parameters.ScopeDef.ScopeItems[i], bAddQuestion);
                // Passing 0 as the value here matches no instance, so the first entry stays
                // selected after the refill.
                int newSelIndex = FillChooseBox(aInstColl, drpdn1, true, 0);

                // With no parent instance, both names stay null, so the list holds only "?".
                if(inst == null) {
                    drpdn1.Enabled = false;
                }

                // A row showing the "?" placeholder is enabled, even if it was disabled just
                // above, so the user can make a choice.
                if(drpdn1.SelectedItem.Text == "?") {
                    drpdn1.Enabled = true;
                }

                // The instance chosen in this row becomes the parent for the next row down.
                if(newSelIndex != -1) {
                    int id = Convert.ToInt32(((ListItem)aInstColl[newSelIndex]).Value);
                    inst = Cfg.getInstance(Model, id);
                }
                else {
                    inst = null;
                }
            }

            // Update pickout-list
            if(Parameters.ScopeDef.HasPickUp) {                
                // The pick-out list uses the last scope item without a "?" entry. All its boxes
                // start checked, because the previous selection no longer applies.
                if(inst != null) {
                    ModelMember scMbr = Model.Model.ModelClasses[inst.Class.Name].AllMembersEx[hMbrName.Value];
                    ModelClass scClass = Model.Model.ModelClasses[hClassName.Value];
                    // Member and class names come from the hidden fields filled during the first
                    // load.
                    ArrayList aInstColl = GetInstanceCollection(inst, scMbr, scClass, Parameters.ScopeDef.ScopeItems[Parameters.ScopeDef.ScopeItems.Length - 1], false);
                    CreateChooseList(aInstColl, this.pnlItems, true);
                } else {
                    CreateChooseList(null, this.pnlItems, true);
                }

                // Same summary caption as in Page_Load, recomputed for the rebuilt list.
                if(pnlItems.Controls.Count > 0) {
                    int num = 0;
                    HtmlTable table = (HtmlTable)pnlItems.Controls[0];
                    for(int i = 0; i < table.Rows.Count; ++i) {
                        HtmlTableRow row = table.Rows[i];
                        HtmlTableCell cell = row.Cells[0];
                        CheckBox ch = (CheckBox)cell.Controls[0];
                        if(ch.Checked) {
                            ++num;
                        }
                    }

                    divPnlSelected.InnerText = "Pick out " + hMrtTitle.Value + " ("
                                                                  + num.ToString()
                                                                  + "/" + table.Rows.Count.ToString()
                                                                  + ")";
                }
                else {
                    divPnlSelected.InnerText = "Pick out " + hMrtTitle.Value + " (Empty)";
                    ImgPick.Attributes.Add("onclick", "alert('List is empty.')");
                    divPnlSelected.Attributes.Add("onclick", "alert('List is empty.')");
                }

                SetCookie("PickOutTitle", divPnlSelected.InnerText);
            }
        }



        #endregion Page event handling



        #region Get parameters
        /// <summary>
        /// Builds a fresh collection from the controls' current state; ParametersValues is not
        /// modified. Time periods and accuracy are validated here, and invalid input throws.
        /// </summary>
        public ParametersValuesCollection GetParameters() {
            Belronor.WiFiOwl.CommonTools.Log.write(LogLevel.OPTIONAL, "Gathering the parameters from 'RepParametersCtrl'.");

            ParametersValuesCollection parameters = new ParametersValuesCollection((ICfgContext)Page, Parameters);

            // Items and Owners are cleared so that only values read from the controls are kept.
            parameters.Scope.Items.Clear();
            parameters.Scope.Owners.Clear();

            // Without a pick-up list, the last drop-down holds the final choice and is read into
            // Items below instead of Owners.
            int nCount = tblRepObj.Rows.Count;
            if(Parameters.ScopeDef.HasPickUp == false) {
                nCount = nCount - 1;
            }

            for(int i = 0; i < nCount; ++i) {
                HtmlTableRow row = tblRepObj.Rows[i];
                HtmlTableCell cell = row.Cells[1];

                if(cell.Controls[0] is DropDownList) {
                    DropDownList cb = (DropDownList)cell.Controls[0];

                    // A drop-down with no selection adds nothing, so Owners can be shorter than
                    // the number of rows.
                    if(cb.SelectedIndex != -1) {
                        parameters.Scope.Owners.Add(Convert.ToInt32(cb.SelectedValue));
                    }
                }
            }

            // Pick-out encoding: checked ids in Items; none checked gives [-1]; all checked gives
            // an empty list; a missing table gives [-1]. Example: 4 rows with 2 checked gives
            // those 2 ids, and 4 of 4 gives [].
            if(Parameters.ScopeDef.HasPickUp) {
                if(pnlItems.Controls.Count == 0) {
                    parameters.Scope.Items.Add(-1);
                }
                else {
                    HtmlTable table = (HtmlTable)pnlItems.Controls[0];
                    for(int i = 0; i < table.Rows.Count; ++i) {
                        HtmlTableRow row = table.Rows[i];

                        HtmlTableCell cellID = row.Cells[0];
                        CheckBox ch = (CheckBox)cellID.Controls[0];

                        // The id is the third '_'-separated part of the checkbox ID; deleted-item
                        // rows yield -1.
                        if(ch.Checked) {
                            parameters.Scope.Items.Add(Convert.ToInt32(ch.ID.Split('_')[2]));
                        }
                    }

                    if(parameters.Scope.Items.Count == 0) {
                        parameters.Scope.Items.Add(-1);
                    }

                    // An empty list is read by SetParametersList as "all checked", so a full
                    // selection is stored as empty.
                    if(parameters.Scope.Items.Count == table.Rows.Count) {
                        parameters.Scope.Items.Clear();
                    }
                }
            }
            else {
                // The last drop-down's value becomes the single item; a "?" selection gives -1.
                HtmlTableRow row = tblRepObj.Rows[tblRepObj.Rows.Count - 1];
                HtmlTableCell cell = row.Cells[1];

                if(cell.Controls[0] is DropDownList) {
                    DropDownList cb = (DropDownList)cell.Controls[0];

                    if(cb.SelectedIndex != -1) {
                        parameters.Scope.Items.Add(Convert.ToInt32(cb.SelectedValue));
                    }
                }
            }

            // Hidden regions leave the collection's own defaults in place.
            if(pnlDetails.Visible) {
                if(RadioButtonAll.Checked == true) {
                    parameters.DetailsLevel = DetailsLevel.all;
                }
                else {
                    parameters.DetailsLevel = DetailsLevel.onlyTotals;
                }
            }

            // "Data only" skips every chart setting. Otherwise the chart type, pie type,
            // reliability, legend, actual-data and percentage flags are read.
            if(pnlRepresentation.Visible) {
                if(RadioButtonData.Checked == true) {
                    parameters.Representation = Representation.onlyData;
                }
                else {
                    RadioButton rbtnPie = (RadioButton)this.FindControl("RadiobuttonPie");
                    RadioButton rbtnBar = (RadioButton)this.FindControl("RadiobuttonBar");
                    RadioButton rbtnColumn = (RadioButton)this.FindControl("RadiobuttonColumn");
                    RadioButton rbtnLine = (RadioButton)this.FindControl("RadiobuttonLine");

                    //Type of chart
                    if(rbtnPie != null && rbtnPie.Checked) {
                        // The chart buttons are checked in the order pie, bar, column, line, so if
                        // more than one were checked, the last one wins. Pie type is set only for
                        // pie charts.
                        parameters.ChartType = UsedChartType.pieChart;
                        //Type of Pie chart
                        if(Radiobutton2D.Checked == true) {
                            parameters.PieChartType = PieChartType.simple2D;
                        }
                        else {
                            parameters.PieChartType = PieChartType.simple3D;
                        }
                    }

                    if(rbtnBar != null && rbtnBar.Checked) {
                        parameters.ChartType = UsedChartType.barChart;
                    }

                    if(rbtnColumn != null && rbtnColumn.Checked) {
                        parameters.ChartType = UsedChartType.columnChart;
                    }

                    if(rbtnLine != null && rbtnLine.Checked) {
                        parameters.ChartType = UsedChartType.lineChart;
                    }

                    // These flags are read from the checkboxes themselves, not from the pie and
                    // non-pie hidden fields.
                    parameters.ShowReliability = CheckboxReliability.Checked;
                    parameters.ShowLegend = CheckBoxLegend.Checked;
                    parameters.WithActualData = CheckBoxActualData.Checked;
                    parameters.WithPercentage = CheckBoxPersentage.Checked;

                    // If neither chart-only nor both is checked, Representation keeps its default
                    // while the chart settings above are still set.
                    if(RadioButtonChart.Checked == true) {
                        parameters.Representation = Representation.onlyGraph;
                    }
                    else if(RadioButtonBoth.Checked == true) {
                        parameters.Representation = Representation.bothGraphAndData;
                    }
                }
            }

            // The same UTC instant is stored as InitialTime and passed to each DateTimePeriod as
            // its reference time.
            DateTime dt = DateTime.UtcNow;
            parameters.InitialTime = dt;

            TimePeriodControlEx tpctrl = (TimePeriodControlEx)this.FindControl("tpcPeriod1");
            TimePeriodControlEx tpctrl1 = (TimePeriodControlEx)this.FindControl("tpcPeriod2");

            DateTimePeriod dtpPeriod = null;
            DateTimePeriod dtpPeriod1 = null;

            // A predefined Period is not read from the picker, so the collection keeps its own
            // default.
            if(Parameters.TimePeriodsDef != TimePeriods.none && Parameters.IsPredefined.Period == false) {
                string str1 = null;
                // Relative form: "0@<for unit>@<for amount>!<shift unit>@<shift amount>", for
                // example "0@day@1!day@3".
                if(tpctrl.Type == TimePeriodControlEx.PeriodType.relative) {
                    str1 = "0" + "@" + tpctrl.SelectedPeriodFor + "@" + tpctrl.SelectedPeriodValueFor + "!" + tpctrl.SelectedPeriodShift + "@" + tpctrl.SelectedPeriodValueShift;
                }
                else {
                    // Exact periods must have start strictly before end; equal times are rejected
                    // too.
                    if(tpctrl.StartTime >= tpctrl.EndTime) {
                        Belronor.WiFiOwl.CommonTools.Log.writeFailed(
                            Belronor.WiFiOwl.CommonTools.LogLevel.ERROR,
                            "Error : 'tpc1.StartTime (=" + tpctrl.StartTime.ToString() + ") > tpc1.EndTime (=" + tpctrl.EndTime.ToString() + ")."
                            );
                        throw new System.Exception("An error occurred while generating report: time 'from' is greater or equal then 'to'");
                    }
                    // Exact form: "1@<start>@<end>", formatted with the invariant culture.
                    str1 = "1" + "@" + tpctrl.StartTime.ToString(CultureInfo.InvariantCulture) + "@" + tpctrl.EndTime.ToString(CultureInfo.InvariantCulture);
                }

                // The string is parsed back by DateTimePeriod, relative to InitialTime.
                dtpPeriod = new DateTimePeriod(str1, parameters.InitialTime);

                // Assigning Start and End to SqlDateTime checks that they fit its range. Any
                // exception is logged and rethrown.
                try {
                    SqlDateTime sdtTemp = dtpPeriod.Start;
                    sdtTemp = dtpPeriod.End;
                }
                catch(Exception excErr) {
                    Belronor.WiFiOwl.CommonTools.Log.writeFailed(
                        Belronor.WiFiOwl.CommonTools.LogLevel.ERROR,
                        "'RepParametersCtrl' failed with exception : " + excErr.ToString()
                        );
                    throw excErr;
                }

                parameters.Period = dtpPeriod;
            }

            // The comparison period follows the same rules. IsShortForm is read whenever there are
            // two periods, even when Period2 is predefined.
            if(Parameters.TimePeriodsDef == TimePeriods.two) {
                if(Parameters.IsPredefined.Period2 == false) {
                    string str2 = null;
                    if(tpctrl1.Type == TimePeriodControlEx.PeriodType.relative) {
                        str2 = "0" + "@" + tpctrl1.SelectedPeriodFor + "@" + tpctrl1.SelectedPeriodValueFor + "!" + tpctrl1.SelectedPeriodShift + "@" + tpctrl1.SelectedPeriodValueShift;
                    }
                    else {
                        if(tpctrl1.StartTime >= tpctrl1.EndTime) {
                            Belronor.WiFiOwl.CommonTools.Log.writeFailed(
                                Belronor.WiFiOwl.CommonTools.LogLevel.ERROR,
                                "Error : 'tpc1.StartTime (=" + tpctrl1.StartTime.ToString() + ") > tpc1.EndTime (=" + tpctrl1.EndTime.ToString() + ")."
                                );
                            throw new System.Exception("An error occurred while generating report: time 'from' is greater or equal then 'to'");
                        }
                        str2 = "1" + "@" + tpctrl1.StartTime.ToString(CultureInfo.InvariantCulture) + "@" + tpctrl1.EndTime.ToString(CultureInfo.InvariantCulture);
                    }
                    dtpPeriod1 = new DateTimePeriod(str2, parameters.InitialTime);

                    try {
                        SqlDateTime sdtTemp = dtpPeriod1.Start;
                        sdtTemp = dtpPeriod1.End;
                    }
                    catch(Exception excErr) {
                        Belronor.WiFiOwl.CommonTools.Log.writeFailed(
                            Belronor.WiFiOwl.CommonTools.LogLevel.ERROR,
                            "'RepParametersCtrl' failed with exception : " + excErr.ToString()
                            );
                        throw excErr;
                    }

                    parameters.Period2 = dtpPeriod1;
                }
                parameters.IsShortForm = CheckBoxShortForm.Checked;
            }

            // Accuracy uses the same encoding that Page_Load decodes. A checked box needs 0..100
            // (for example 50 stays 50), while an unchecked box stores -value-2 (50 becomes -52)
            // or -1.
            if(Parameters.HasReportAcuracy) {
                if(chkAcuracy.Checked) {
                    int val=0;
                    try {
                        // short.Parse throws on empty, non-numeric or out-of-range text; here, as
                        // with the range checks, the exception is logged and rethrown.
                        val = short.Parse(this.cmdAcuracyVal.Value);
                        if(val>100) throw new Exception("Report acuracy could not be more than 100%");
                        if(val<0) throw new Exception("Please specify correct report acuracy value");
                    } catch(Exception exc) {
                        Belronor.WiFiOwl.CommonTools.Log.writeFailed(
                            Belronor.WiFiOwl.CommonTools.LogLevel.ERROR,
                            "'RepParametersCtrl' failed with exception : " + exc.ToString()
                            );
                        throw exc;
                    }
                    parameters.ReportAcuracy = val;
                } else {
                    int val = -1;
                    try {
                        // With the box unchecked, unparsable text or a value outside 0..100
                        // quietly becomes -1.
                        val = short.Parse(this.cmdAcuracyVal.Value);
                        if(val>=0 && val<=100)
                            val = -val - 2;
                        else
                            val = -1;
                    } catch {
                        
                    }
                    parameters.ReportAcuracy = val;
                }
            }
            
           

            return parameters;
        }
        #endregion Get parameters

        #region Methods
        //Get GetDefaultReportsAcuracy value from settings
        protected int _getDefaultReportsAcuracy() {
            // Reads the ReportsAcuracy attribute of the root instance, using Ctx here where other
            // root lookups in this class pass Model.
            Belronor.WiFiOwl.Config.Attribute attr = this.Cfg.getRootInstance(this.Ctx).getAttributes(this.Ctx)["ReportsAcuracy"];
            // short.Parse throws if the attribute text is not a whole number within the range of
            // short.
            return short.Parse(attr.Value);
        }
        #endregion
       
    }
}
