/*
 * Asks the product web site whether an update exists and stores the answer in the hidden field
 * hResponse as UpDateAvailable or UpDateNotAvailable. Page_Load builds a register.asp query from
 * the product name and the configured ProductVersion, reads the first line of the reply as an
 * integer and treats any positive value as an available update. Any exception is logged and
 * reported as no update.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Net;
using System.IO;
using System.Configuration;
using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.UI
{
	/// <summary>
	/// Summary description for CheckUpdate.
	/// </summary>
	public class CheckUpdate : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlInputHidden hResponse;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			int wrLogId;
			Log.writeStart(out wrLogId, LogLevel.Finest, "Start Page loading...");
			try
			{
				WebClient cl = new WebClient();
				string prodName = ProductionClass.Name;

                // A null product name falls back to 'Beta'; the name is lowercased for the query.
                if (prodName == null)
                    prodName = "Beta";

				string webSite = ConfigurationSettings.AppSettings["ProductWebSite"];

				if (webSite == null || webSite == "")
					webSite = "http://www.product-site.example";

				string prntVersionStr = ConfigurationSettings.AppSettings["ProductVersion"];
				Version prtVersion = new Version(prntVersionStr);
				string shortPrtVersion = string.Format("{0:00}.{1:00}.{2:00}.{3:000000}", prtVersion.Major, prtVersion.Minor, prtVersion.Build, prtVersion.Revision);
				
				Stream str = cl.OpenRead(string.Format("{0}/register.asp?update={1}&forVersion={2}",webSite,prodName.ToLower(),shortPrtVersion));
				StreamReader sr = new StreamReader(str);
				string resp = sr.ReadLine();
				// int.Parse throws on an empty or non-numeric reply, and a null reply fails at
				// Trim; both cases land in the catch below and yield UpDateNotAvailable.
				int rInt = int.Parse(resp.Trim());
				if (rInt>0)
				{
					hResponse.Value = "UpDateAvailable";
				}
				else
				{
					hResponse.Value = "UpDateNotAvailable";
				}
			}
			catch (Exception ex)
			{
				Log.writeFailed(LogLevel.Warning, "Page has raised the exception : " + ex.ToString());
				hResponse.Value = "UpDateNotAvailable";
			}

			Log.writeOk(wrLogId, LogLevel.Finest, "End Page loading.");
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
