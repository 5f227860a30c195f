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

namespace Belronor.WiFiOwl.UI.CommonCtrls
{
	/// <summary>
	/// Summary description for ConfirmPassword.
	/// </summary>
	public class ConfirmPassword : System.Web.UI.Page
	{
		/// <summary>
		/// This page has no server-side logic; it only declares the controls of its markup.
		/// </summary>
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl confirmHeader;
		
		protected System.Web.UI.HtmlControls.HtmlInputText txtConfirm;

		/// <summary>
		/// Intentionally empty; the page is rendered from markup alone.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			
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
