/*
 * Signs a user in by a login and password checked through the database, or by the Windows identity
 * of the request. The signed-in user object is kept in Session["Acount"], which every handler
 * reads to choose between the login, logout and change-password panels. Page_Load runs before the
 * button handlers on each request; it resets validators and labels, and on a first request it may
 * start Windows login itself when the isLocalDomain cookie is set. After a successful login, a
 * backurl query value that LocalBackUrl accepts is sent as a small script that redirects the
 * browser.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.DirectoryServices;
using System.Security.Principal;

using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.UI.Authentication;
using Belronor.WiFiOwl.UI;

namespace Belronor.WiFiOwl.UI.Common
{
	public class Authenticate : GenericPage
	{
		public const string PageName = "Authenticate.aspx";
		public string HeaderHtml = "";
        /// <summary>
        /// Query-string key for a message shown above the form; it is shown only when a user is
        /// already in the session.
        /// </summary>
        public const string P_explanation = "_expl";

		protected System.Web.UI.WebControls.Label lblTitle;

		protected System.Web.UI.WebControls.TextBox txtLogin;
		protected System.Web.UI.WebControls.RegularExpressionValidator	vldLogin;
		protected System.Web.UI.WebControls.ValidationSummary		vldSummary;
		protected System.Web.UI.WebControls.RequiredFieldValidator	vldRequireLogin;
		protected System.Web.UI.WebControls.RegularExpressionValidator	vldPassword;
		protected System.Web.UI.WebControls.Button					btnLogin;
		protected System.Web.UI.WebControls.LinkButton				btnWindowsLogin;
	
		protected System.Web.UI.WebControls.Label		lblLogin;
		protected System.Web.UI.WebControls.Label		lblName;
		protected System.Web.UI.WebControls.Label		lblStatus;
		protected System.Web.UI.WebControls.Label		lblAuth;
		protected System.Web.UI.WebControls.Panel		pnlLogout;
		protected System.Web.UI.WebControls.LinkButton			btnLogout;

		protected System.Web.UI.WebControls.TextBox					txtOldPassword;
		protected System.Web.UI.WebControls.TextBox					txtNewPassword;
		protected System.Web.UI.WebControls.TextBox					txtConfirmPassword;
		protected System.Web.UI.WebControls.RegularExpressionValidator	vldOldPassword;
		protected System.Web.UI.WebControls.RegularExpressionValidator	vldNewPassword;
		protected System.Web.UI.WebControls.CompareValidator			vldConfirmPassword;
		protected System.Web.UI.WebControls.Button						btnChgPassword;
	
		protected System.Web.UI.WebControls.TextBox		txtPassword;
		protected System.Web.UI.WebControls.Panel		pnlLogin;
		protected System.Web.UI.WebControls.Panel		pnlChgPassword;
		protected System.Web.UI.WebControls.Button		btnStatus;
		protected System.Web.UI.WebControls.HyperLink	lnkUsers;
        protected System.Web.UI.WebControls.Label		lblExpl;
		protected System.Web.UI.WebControls.Label		lblWinError;
		protected System.Web.UI.WebControls.Label		lblRemError;


		/// <summary>
		/// Kept in ViewState so it survives postbacks of this page; absent means false. It tells a
		/// first Windows attempt, answered with a 401 challenge, apart from a second attempt that
		/// still has no identity.
		/// </summary>
		protected bool isWinTrying
		{
			get
			{
				if (ViewState["isWinTrying"] == null)
					return false;
				return (bool)ViewState["isWinTrying"];
			}
			set
			{
				ViewState["isWinTrying"] = value;
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			int diagId;
			Log.writeStart(out diagId, LogLevel.LVL_INFO, "Start Page loading...");
			// Reset on every request because btnWindowsLogin_Click hides these controls and
			// ViewState would otherwise keep them hidden.
			vldSummary.ShowSummary = true;
			vldLogin.Visible = true;
			vldRequireLogin.Visible = true;
			vldPassword.Visible = true;
			lblWinError.Visible = false;
			lblRemError.Visible = false;

			pnlChgPassword.Visible = false;
			pnlLogout.Visible = false;

			if (!Page.IsPostBack)
			{
                if (Request.QueryString[P_explanation] != null && Session["Acount"] != null)
                {
                    lblExpl.Visible = true;
                    // Encoded so that query text is shown as literal text, not markup.
                    lblExpl.Text = HttpUtility.HtmlEncode(Request.QueryString[P_explanation]);
                }

				FindControl("hdr");
                if (Session["Acount"] == null)
				{
					// A successful Windows login sets this cookie, so later visits try Windows
					// login with no click; the return skips the isWinTrying reset below.
					if (Request.Cookies["isLocalDomain"] != null && Request.Cookies["isLocalDomain"].Value == "true")
					{
						btnWindowsLogin_Click(sender, e);
						return;
					}

					pnlLogin.Visible = true;
					pnlLogout.Visible = false;
					lblTitle.Text = "Welcome. Please authenticate yourself.";
				}
				else
				{
                    // With accessDenied present, both panels are hidden and only the title is
                    // shown.
                    if (Request.QueryString["accessDenied"] != null)
                    {
                        lblTitle.Text = "Access to this page is denied";
                        pnlLogin.Visible = false;
                        pnlLogout.Visible = false;
                        return;
                    }
					IUserly u = (IUserly)Session["Acount"];
					if (u.Name != null)
					{
						pnlLogout.Visible = true;
						FillUserInfo();
						pnlLogin.Visible = false;

						// A Remote user type is cast to RemoteUser; only such users can get the
						// change-password panel.
						if (u.UType == UserType.Remote)
							pnlChgPassword.Visible = ((RemoteUser)u).IsAllowChgPassword ;
						else
							pnlChgPassword.Visible = false;

						lblTitle.Text = "Welcome. You are already authenticated.";
					}

					}
					isWinTrying = false;
			}
			Log.writeOk(diagId, LogLevel.LVL_INFO, "End Page loading.");
		}

		/// <summary>
		/// Needs Session["Acount"] to be set. The users link is shown when the read level for the
		/// Users section is at least the numeric status; for example, read level 3 with status 2
		/// shows the link, and status 4 hides it.
		/// </summary>
		private void FillUserInfo()
		{
			IUserly u = (IUserly)Session["Acount"];
			lblLogin.Text = u.Name;
			lblName.Text = u.LongName;
			lblStatus.Text = u.status.ToString();
			lblAuth.Text = u.UType.ToString();
			short rLevel, wLevel;
			PagesAccess.GetAccessLevel(SiteLayout.Users, out rLevel, out wLevel);
			lnkUsers.Visible = rLevel >= (short)u.status;
		}

		private string LocalBackUrl(string backUrl)
		{
			Uri uri;
			if (backUrl == null || !Uri.TryCreate(Request.Url, backUrl, out uri))
				return null;
			if ((uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
				|| !string.Equals(uri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase))
				return null;
			return uri.AbsoluteUri;
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{

			// Handlers are attached before base.OnInit so that the Load event and the button
			// events reach these methods.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnLogout.Click += new System.EventHandler(this.btnLogout_Click);
			this.btnChgPassword.Click += new System.EventHandler(this.btnChgPassword_Click);
			this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
			this.btnWindowsLogin.Click += new System.EventHandler(this.btnWindowsLogin_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void btnLogin_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.LVL_INFO, "Button 'btnLogin' was pressed.");
			isWinTrying = false;
			// Runs only when nobody is signed in and the validators pass.
			if (Session["Acount"] == null && Page.IsValid)
			{
				RemoteUser u = (RemoteUser)UserBase.getUser(txtLogin.Text, UserType.Remote, Db);
				// IsExist false means no such remote user, so the wrong-password message is shown
				// in that case too.
				if (u.IsExist && u.ComparePassword(txtPassword.Text))
				{
					Session["Acount"] = u;
					pnlLogout.Visible = true;
					FillUserInfo();
					pnlLogin.Visible = false;
					pnlChgPassword.Visible = u.IsAllowChgPassword;
					lblTitle.Text = "You have been successfully authenticated.";
					string backUrl = LocalBackUrl(Request.QueryString["backurl"]);
					if (backUrl != null)
					{
						// A top-level window goes to backUrl; inside a frame, the top window
						// reloads instead. JavaScriptStringEncode keeps quotes in the URL from
						// ending the script string.
						Response.Write("<html><body><script language=\"javascript\">" +
							"if (window.top == window) " +
							"{window.location.href='" + HttpUtility.JavaScriptStringEncode(backUrl) + "'} " +
							"else {window.top.location.reload();};" + 
							"</script></body></html>");
						// Ends the response so only the redirect script is sent.
						Response.End();
					}

				}
				else
				{
					lblTitle.Text = "Wrong login or password";
					lblRemError.Text = "<li>Wrong login or password</li><p>";
					lblRemError.Visible = true;
				}
			}
		}

		private void btnWindowsLogin_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.LVL_INFO, "Button 'btnWindowsLogin' was pressed.");
			// These remote-login validators and the summary are hidden so that the empty login
			// form shows no errors on this path.
			vldLogin.Visible = false;
			vldRequireLogin.Visible = false;
			vldPassword.Visible = false;
			vldSummary.ShowSummary = false;
			if (Session["Acount"] == null)
			{
				// False means the request carried no Windows credentials, which leads to the
				// challenge branch below.
				if (User.Identity.IsAuthenticated)
				{
					string userName = User.Identity.Name;
					WindowsUser u;
					try
					{
						u = (WindowsUser)UserBase.getUser(userName, UserType.Windows, Db);
					}
					catch (Exception ex)
					{
						// A failed lookup is logged and handled as an unknown user, not as an
						// error page.
						Log.writeFailed(LogLevel.LVL_ERR, "Page raised exception : " + ex.ToString());
						u = new WindowsUser();
					}

					bool authSuccess = false;
					if (u.IsExist)
					{
						Session["Acount"] = u;
						authSuccess = true;
					}
					else
					{
						// An unknown user in the local Administrators role gets an account built
						// here with the name "$Admin" and Administrator status.
						if (((WindowsPrincipal)User).IsInRole(WindowsBuiltInRole.Administrator))
						{
							u.LongName = User.Identity.Name;
							u.Name = "$Admin";
							u.status = UserStatus.Administrator;
							Session["Acount"] = u;
							authSuccess = true;
						}
					}

					if (authSuccess)
					{
						pnlLogout.Visible = true;
						FillUserInfo();
						pnlLogin.Visible = false;
						pnlChgPassword.Visible = false;
						lblTitle.Text = "You have been successfully authenticated.";
						// Kept for three years so Page_Load starts Windows login by itself on
						// later first visits.
						Response.Cookies["isLocalDomain"].Value = "true";
						Response.Cookies["isLocalDomain"].Expires = DateTime.Now.AddYears(3);
						string backUrl = LocalBackUrl(Request.QueryString["backurl"]);
						if (backUrl != null)
						{
							Response.Write("<html><body><script language=\"javascript\">" +
								"if (window.top == window) " +
								"{window.location.href='" + HttpUtility.JavaScriptStringEncode(backUrl) + "'} " +
								"else {window.top.location.reload();};" + 
								"</script></body></html>");
							Response.End();
						}
					} // if (authSuccess)
					else
					{
							// Clearing the value stops the automatic Windows login in Page_Load.
							Response.Cookies["isLocalDomain"].Value = "";
						lblTitle.Text = "Authentication failed.";
						pnlLogout.Visible = false;
						pnlChgPassword.Visible = false;
						if (User.Identity.Name != null && User.Identity.Name.Length > 0)
							lblWinError.Text = string.Format("<li>Windows authentication failed</li> for user <b>{0}</b>", User.Identity.Name);
						lblWinError.Visible = true;
						// 401 marks the failure for the browser as well as on the page.
						Response.StatusCode = 401;
						Response.StatusDescription = "Access denied";

					}
					isWinTrying = false;
				}
				else
				{
					// On the first attempt, a 401 lets a browser set up for integrated
					// authentication resend with credentials. If the next postback still has none,
					// failure is shown and the flag is cleared.
					if (!isWinTrying)
					{
						isWinTrying = true;
						Response.StatusCode = 401;
						Response.StatusDescription = "Access denied";
					}
					else
					{
						isWinTrying = false;
						lblTitle.Text = "Authentication failed";
						pnlLogout.Visible = false;
						pnlChgPassword.Visible = false;
						if (User.Identity.Name != null && User.Identity.Name.Length > 0)
							lblWinError.Text = string.Format("<li>Windows authentication failed</li> for user <b>{0}</b>", User.Identity.Name);
						lblWinError.Visible = true;
					}
				} // if (User.Identity.IsAuthenticated)
			}
		}

		private void btnLogout_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.LVL_INFO, "Button 'btnLogout' was pressed.");
			// Clearing the session and the cookie value stops Page_Load from signing the user back
			// in with Windows.
			if (Session["Acount"] != null)
			{
				Session["Acount"] = null;
				pnlLogin.Visible = true;
				pnlLogout.Visible = false;
				lblTitle.Text = "Welcome. Please authenticate yourself";
				Response.Cookies["isLocalDomain"].Value = "";
			}
			else
				lblTitle.Text = "You are already logged out.";
			vldSummary.ShowSummary = false;
		}

		private void btnChgPassword_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.LVL_INFO, "Button 'btnChgPassword' was pressed.");
			if (Session["Acount"] != null && Page.IsValid)
			{
				// Only remote users allowed to change their password pass these checks; others
				// return without a message.
				if (((IUserly)Session["Acount"]).UType != UserType.Remote)
					return;
				RemoteUser u = (RemoteUser)Session["Acount"];
				if (!u.IsAllowChgPassword)
					return;
				if (u.ComparePassword(txtOldPassword.Text))
				{
					// u is the same object held in the session, so the new password is also in the
					// session copy; Update writes it to the database.
					u.Password = txtNewPassword.Text;
					u.Update(Db);
					lblTitle.Text = "Password was changed successfully.";
				}
				else
					lblTitle.Text = "Old password is wrong!";
			}
			else
				vldSummary.Visible=true;
		}


    }
}
