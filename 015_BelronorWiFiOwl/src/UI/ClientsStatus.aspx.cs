/*
 * Status page that shows a report rendered through the inherited ReportContextBoundPage machinery.
 * The base class obtains the report context from the query string and the cache. At PreRender the
 * page sets the summary mode to Checked and places the HTML from renderHtml() into spanReport.
 * Exceptions are logged and their message shown in pnlException, whose OK button redirects to the
 * status page.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Data.OleDb;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Rules;
using Belronor.WiFiOwl.RepEngine;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.RepEngine.Templates;

namespace Belronor.WiFiOwl.UI
{
	/// <summary>
	/// Summary description for ClientsStatus.
	/// </summary>
	public class ClientsStatus : Reports.ReportContextBoundPage
	{
		#region Controls

		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.WebControls.Panel pnlException;
		protected System.Web.UI.WebControls.Button btnOK;
		protected System.Web.UI.HtmlControls.HtmlTable tblMain;
		protected System.Web.UI.WebControls.Label lbl0;
		
		protected System.Web.UI.HtmlControls.HtmlGenericControl spanReport;
		
		#endregion

		#region ReportContext and partition filling

		/// <summary>
		/// Empty: the initial time is handled in the base OnLoad, and the report context is built
		/// lazily by RepCtx.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#endregion

        private void ClientsStatus_PreRender(object sender, System.EventArgs e)
        {
            int logId;
            Log.writeStart(out logId, LogLevel.Finest, "Start Page prerender...");
            try
            {
                // Set before rendering on every request, since RepCtx can be a cached instance
                // reused from earlier requests of the session.
                RepCtx.SummaryShowMode = ReportContext.SummaryMode.Checked;
                // renderHtml catches its own rendering errors and returns them as HTML. The catch
                // below handles failures raised while RepCtx is first obtained, such as a missing
                // template id.
                spanReport.InnerHtml = renderHtml();

            }
            catch (Exception ex)
            {
                OnException(ex);
            }
            Log.writeOk(logId, LogLevel.Finest, "End Page prerender");
        }

        #region Exception handling

        private void OnException(Exception ex)
        {
            Log.writeFailed(LogLevel.Warning, "Page failed with the exception : " + ex.ToString());
            pnlException.Visible = true;
            txtException.Text = ex.Message;
        }
        
        #endregion

        #region Events handlers
        
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            Log.write(LogLevel.Finest, "Button 'OK' was pressed.");
            Response.Redirect(SiteLayout.StatusPage);
        }
        
        #endregion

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
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.ClientsStatus_PreRender);
		}
		#endregion
	}
}
