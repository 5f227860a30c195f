/*
 * Shows one task's report as HTML. The task id from the query string is looked up, its report XML
 * is loaded and transformed with an embedded XSLT resource, and the resulting text is placed in a
 * div. The same HTML can be saved to a temporary file and handed to the send-mail page for
 * technical support.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;

using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.UI.BTasks
{
	public class BTaskCustomReport : Belronor.WiFiOwl.UI.GenericPage
	{
        protected HtmlGenericControl	divCustomReport;

        /// <summary>
        /// Runs on every request, postbacks included, so the report is regenerated each time; view
        /// state is off on the div so the generated HTML is not stored in the page's hidden field.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
		{
            Log.writeStart( out int id, LogLevel.DETAIL, "Start Page loading..." );

            divCustomReport.InnerHtml	= _getHtml();
            divCustomReport.EnableViewState	= false;

            Log.writeOk( id, LogLevel.DETAIL, "End Page loading." );

		}

        /// <summary>
        /// A non-numeric id makes Convert.ToInt32 throw; the transform's output stream is read to
        /// its end and returned as one string.
        /// </summary>
        string  _getHtml()
        {
            int xid						= Convert.ToInt32(Request.QueryString["id"]);
	        LogAction action			= BTasks.getAction(xid);

            string reportXml			= BTasks.getReportForAction(action);
            XmlDocument    xmlDoc		= new XmlDocument();
            xmlDoc.LoadXml( reportXml );

            Stream xsltstream			= Xslt.applyEmbedded(
                "Belronor.WiFiOwl.UI.discoveryTaskReport.xslt",
                xmlDoc);
            StreamReader sr	            = new StreamReader(
                                                    xsltstream);
            return sr.ReadToEnd();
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnSendToTechSupport.Click += new System.EventHandler(btnSendToTechSupport_Click);
				
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

        #region Button event handlers

        /// <summary>
        /// Builds the report again through _getHtml and writes it to DiscoveryTaskReport.html in
        /// the directory from TechSupport.createTempFilesDir. It then redirects to the mail page
        /// with that file attached; any exception is logged and its message shown to the user.
        /// </summary>
        void btnSendToTechSupport_Click(object sender, System.EventArgs e)
        {
            Log.write( LogLevel.DETAIL, "Button 'btnSendToTechSupport' was pressed." );
            try
            {
                string reportPath	= Path.Combine( TechSupport.createTempFilesDir(), "DiscoveryTaskReport.html" );
                StreamWriter    _w	= File.CreateText( reportPath );
                _w.Write( _getHtml() );
                _w.Close();

	      redirectToSendMail( "Discovery task report", reportPath,
              "Discovery task report HTML page", true );
            }
            catch(Exception exc)
            {
		Log.writeFailed( LogLevel.ERROR, "Page failed with the exception : " + exc.ToString() );
                alertUser( exc.Message );
            }
        }
        #endregion

        protected TextBox           txtFrom;
		protected Button            btnSend;
		protected ListBox           lboxAttachments;
		protected TextBox           txtSubject;
		protected TextBox           txtBody;
		protected Button            btnSendToTechSupport;

	}
}
