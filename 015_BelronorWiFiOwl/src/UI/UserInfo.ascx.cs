/*
 * Shows the signed-in user's name and lower-cased status, or "Guest" when the session holds no
 * account, and sets the logout button and the auth link text to match. Logging out clears the
 * session account and the isLocalDomain cookie, then writes a script that reloads the top window
 * and ends the response.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.UI.Authentication;
using Belronor.WiFiOwl.UI;

namespace Belronor.WiFiOwl.UI
{
	/// <summary>
	///		Summary description for UserInfo.
	///	</summary>
	public class UserInfo : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Label lblUserName;
		protected System.Web.UI.WebControls.HyperLink lnkAuth;
		protected System.Web.UI.WebControls.LinkButton btnLogout;
		protected System.Web.UI.WebControls.Label lblStatus;

		private void Page_Load(object sender, System.EventArgs e)
		{
			int id;
			Log.writeStart(out id , LogLevel.DATA, "Start 'UserInfo' Page loading...");
			
			if (Session["Acount"] != null)  
			{
				string name = ((IUserly)Session["Acount"]).Name;
				// The "$Admin" account shows its long name instead.
				if (name=="$Admin") name = ((IUserly)Session["Acount"]).LongName;
				lblUserName.Text = name;
				lblStatus.Text = ((IUserly)Session["Acount"]).status.ToString().ToLower();
				btnLogout.Visible = true;
				lnkAuth.Visible = true;
				lnkAuth.Text = "user info";
			}
			else
			{
				lblUserName.Text = "Guest";
				lblStatus.Text = "";
				btnLogout.Visible = false;
				lnkAuth.Visible = true;
				lnkAuth.Text = "authenticate";
			}

			Log.writeOk(id, LogLevel.DATA, "End 'UserInfo' Page loading.");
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
			this.btnLogout.Click += new System.EventHandler(this.btnLogout_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btnLogout_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.DATA, "Button 'btnLogout' was pressed.");

			Session["Acount"] = null;
			Response.Cookies["isLocalDomain"].Value = "";
			// Reloading window.top refreshes any enclosing frameset as well as this document, so
			// the whole page shows the logged-out state.
			Response.Write("<html><body><script language=\"javascript\">window.top.location.href=window.top.location.href</script></body></html>");
			// Ends the response so nothing after the script is rendered.
			Response.End();
		}
	}
}
