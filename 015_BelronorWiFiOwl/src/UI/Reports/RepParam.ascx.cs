/*
 * Shows the parameter editor for the current report context and captures what the user enters.
 * Each load hands ctrlParameters the template's parameter definitions, the current values, Cfg,
 * and this page as its Model and Ctx. The apply button saves the collected parameters in session
 * state, and on failure it saves the exception there instead.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.UI.CommonCtrls;

namespace Belronor.WiFiOwl.UI.Reports
{
    public partial class RepParam : ReportContextBoundPage
    {
        protected System.Web.UI.WebControls.Panel pnlParameters;
        protected System.Web.UI.HtmlControls.HtmlInputButton _applyParam;

        #region Block of code that will be called each time Page is ReLoad
        private void Page_Load(object sender, EventArgs e)
        {
            // Load runs before postback click handlers, so the control has its definitions again
            // by the time _applyParam_ServerClick reads it.
            RepParametersCtrl _parametersCtrl = (RepParametersCtrl)FindControl("ctrlParameters");
            _parametersCtrl.Parameters = RepCtx.ReportTemplate.ParametersDefinition;
            _parametersCtrl.ParametersValues= RepCtx.ParametersValues;
            
            _parametersCtrl.Model = this;
            _parametersCtrl.Cfg = Cfg;
            _parametersCtrl.Ctx = this;
        }
        #endregion

        #region Generated design Code does not touch !!!
        override protected void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this._applyParam.ServerClick += new System.EventHandler(this._applyParam_ServerClick);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        #endregion 

        private void _applyParam_ServerClick(object sender, System.EventArgs e)
        {
            try
            {
                RepParametersCtrl _parametersCtrl = (RepParametersCtrl)FindControl("ctrlParameters");
                Session["ReportParameters"] = _parametersCtrl.GetParameters();
            }
            catch (Exception ex)
            {
                Log.writeFailed(LogLevel.ActionsResult, "Page failed with the exception : " + ex.ToString());
                // Nulling the entry stops parameters from an earlier apply from being read as the
                // result of this failed one.
                Session["ReportParameters"] = null;
                Session["ReportParametersException"] = ex;
            }
        }
    }
}
