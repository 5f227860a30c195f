/*
 * Gates page requests across the ASP.NET application lifecycle. Before a page handler runs,
 * Application_PreRequestHandlerExecute turns off caching and clears the cached query-page session
 * values when the URL changes. It then checks license and setup state and refreshes or creates the
 * session account stored under "Acount". Last, it either denies the request or writes 0
 * (read-only) or 1 (full) into Context.Items["AccessLevel"]. Windows sign-in goes through
 * tryToWinAuth, which uses the "isTryWinAuth" session flag to send one 401 challenge and fall back
 * on the next request. Login and denial pages are rendered inline by Server.Execute, and then the
 * response is ended.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Security.Principal;
using System.Web;
using System.Web.SessionState;
using System.Runtime.Remoting;
using System.Configuration;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.UI.Authentication;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.UI.HttpModules;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.UI
{
	public class Global : System.Web.HttpApplication
	{
        /// <summary>
        /// Created in Init, so each HttpApplication instance that ASP.NET pools gets its own
        /// module, bound to that instance through Init(this).
        /// </summary>
        IHttpModule m_requestLoggingModule;

		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Public delegate fields that Session_Start and Session_End invoke only when they have
		/// been set; they stay null unless assigned elsewhere.
		/// </summary>
		public EventHandler OnSessionStart = null;
		public EventHandler OnSessionEnd = null;

		public Global()
		{
			InitializeComponent();
		}	
			
		protected void Application_Start(Object sender, EventArgs e)
		{
			// Runs once per application domain and reads the .NET Remoting setup from the site's
			// own configuration file.
			RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
		}

        /// <summary>
        /// ASP.NET calls Init once for each HttpApplication instance it creates, after the
        /// instance's modules are set up.
        /// </summary>
        public override void Init()
        {
            m_requestLoggingModule = new Belronor.WiFiOwl.UI.HttpModules.RequestsLoggingHttpModule();
            m_requestLoggingModule.Init(this);
        }

        protected void Session_Start(Object sender, EventArgs e)
		{
			if (this.OnSessionStart != null)
				this.OnSessionStart(sender, e);
		}

		protected void Session_End(Object sender, EventArgs e)
		{
			if (this.OnSessionEnd != null)
				this.OnSessionEnd(sender, e);
		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{
		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{}

		private void AuthRedirect(HttpApplication app)
		{
			string retUrl = Request.Url.ToString();
			retUrl = Server.UrlEncode(retUrl);
			// showHeader is copied through only when the request carries it, so the login page
			// keeps the caller's header mode.
			app.Server.Execute("Authenticate.aspx?backurl=" + retUrl + (Request.Params["showHeader"] == null ? "" : "&showHeader=" + Request.Params["showHeader"]), Response.Output);
			app.Response.End();
		}

		/// <summary>
		/// Same inline rendering as AuthRedirect, but it flags the login page with accessDenied=yes
		/// and gives no return URL.
		/// </summary>
		private void AccessDenied(HttpApplication app)
		{
			app.Server.Execute("Authenticate.aspx?accessDenied=yes" + (Request.Params["showHeader"] == null ? "" : "&showHeader=" + Request.Params["showHeader"]), Response.Output);
			app.Response.End();
		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{}

		/*
         *Viewer use session to store some variables.
         *Session variables (listed below) are used on Query components pages.
         *I delete these variables when page URL is not on of this pages.
         *I.e. when user start work on this page again the query will rebuild 
		 * 
		*/
		private void DeleteInfoAboutBuiltIn()
		{
			string[] varsToDelete = {"OULastErrors$OULastErrors", "OUWiFidev$OUWiFidev", 
										"OUAgents$OUAgents", "OUAPActivity$OUAPActivity",
										"SitesLastErrors$SitesLastErrors", "SitesWiFiDev$SitesWiFiDev",
										"SitesAPActivity$SitesAPActivity",  "APTimestamps$APTimestamps",
										"APActivity$APActivity", "WiFiClientsTimestamps$WiFiClientsTimestamps",
										"AgentStatus", "CiscoAPAssociations$CiscoAPAssociations", "Associations$Associations",
										"OrgAssociations$OrgAssociations", "APCurrentState$APCurrentState", "VLanIntMoreInfo",
										"VLanAPs", "APLastErrors$APLastErrors", "WiFiClientLastErrors$WiFiClientLastErrors",
										"CurrentAPAssociation$CurrentAPAssociation"
										 };
			// Assigning null leaves each key in the session, but reading it afterwards returns
			// null, just as for a key that was never set.
			foreach (string s in varsToDelete)
				Session[s] = null;
		}

		/// <summary>
		/// Session state is already acquired at this stage, which is why Session can be read here.
		/// Checks run in this order: license, setup, task launcher, account refresh, login, access
		/// level. The earlier checks can end the request before any authentication happens.
		/// </summary>
		protected void Application_PreRequestHandlerExecute(Object sender, EventArgs e)
		{
			// WebResource.axd (the WebForms scripts) has no session
			if (Context.Handler is System.Web.Handlers.AssemblyResourceLoader)
				return;

			// Disable caching for all pages
			Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);

			// Caching variables := delete, if it's not Builder or Wizard
			string curUrl = Request.RawUrl;
			// Query variables survive only while the user stays on the same RawUrl, query string
			// included, or is on BuiltInReport.aspx or ProSession.aspx. Going from /Sites.aspx to
			// /APs.aspx clears them, while reloading /Sites.aspx keeps them. The two listed pages
			// never update LastUrl.
			if (curUrl.IndexOf("BuiltInReport.aspx") == -1 && curUrl.IndexOf("ProSession.aspx") == -1)
			{
				if (curUrl != (string)Session["LastUrl"])
					DeleteInfoAboutBuiltIn();
				Session["LastUrl"] = curUrl;
			}

			// Try use windows authentication
			if (Session["isTryWinAuth"] != null)
				tryToWinAuth();

            // Lower-cased file name without path or query string; for example,
            // /App/Users.aspx?id=3 gives "users.aspx". Every later page test compares against this
            // value.
            string pageName = Path.GetFileName(Request.Url.LocalPath).ToLower();

            try
            {
                // Both checks may call Server.Transfer, which ends the request with
                // ThreadAbortException, so nothing below runs for a transferred request.
                _checkLicense(pageName);
                _checkSetupProgress(pageName);
                // A matching task-launcher request skips every authentication and access check
                // below.
                if (_checkScheduledTaskLauncher(pageName))
                    return;

                if (pageName.CompareTo("trace.axd") == 0)
                    return;
                if (pageName.CompareTo("calendareex.aspx") == 0)
                    return;

                // An existing account is reloaded from the database on each request, so changes to
                // rights or removals take effect at once. Any failure, including a user no longer
                // found, sets the account to null, and the request is then handled as if nobody is
                // signed in.
                if (Session["Acount"] != null)
                {
                    try
                    {
                        Log.write(LogLevel.FULL_DEBUG, "Authorization");
                        IUserly u = (IUserly)Session["Acount"];
                        if (u.UType == UserType.Windows && u.Name == "$Admin")
                        {
                            // Do nothing, because we will get this account again
                            // and if rights will be changed, they will not updated.
                        }
                        else
                        {
                            Database db = new Database();
                            try
                            {
                                u = UserBase.getUser(u.Name, u.UType, db);
                                if (!u.IsExist)
                                {
                                    throw new Exception("You are removed!");
                                }
                                Session["Acount"] = u;
                            }
                            catch (Exception exx) { Log.writeFailed(LogLevel.ERROR_02, "Page has raised the exception : " + exx.ToString()); Session["Acount"] = null; }
                            finally { db.Dispose(); }
                        }
                    }
                    catch (Exception exxx)
                    {
                        Log.writeFailed(LogLevel.ERROR_02, "Page has raised the exception : " + exxx.ToString());
                        Session["Acount"] = null;
                    }
                }

                // The login page and context help must be reachable without an account, or
                // AuthRedirect would loop.
                if (pageName == "authenticate.aspx")
                    return;
                if (pageName == "contexthelp.aspx")
                    return;

                if (Session["Acount"] == null)
                {
                    // These are substring tests, so any page whose name contains these strings
                    // gets full access without an account.
                    if (pageName.ToLower().IndexOf("wifireceivingpage.aspx", 0) >= 0)
                    {
                        Context.Items["AccessLevel"] = 1;
                        return;
                    }
                    if (pageName.ToLower().IndexOf("sendmail.aspx", 0) >= 0)
                    {
                        Context.Items["AccessLevel"] = 1;
                        return;
                    }
                    bool isTryWinAuth = false;
                    // Windows sign-in is tried without a login form only for POSTs, the wizard
                    // page, or an uninstall request carrying _msi. In every other case, or when
                    // the attempt fails, AuthRedirect ends the request.
                    if (Request.RequestType == "POST" ||
                        pageName.ToLower() == SiteLayout.Wizard.ToLower() ||
                        (pageName == "uninstall.aspx" && Request.QueryString["_msi"] != null))
                    {
                        isTryWinAuth = tryToWinAuth();
                    }
                    if (!isTryWinAuth)
                        AuthRedirect((HttpApplication)sender);
                }

                IUserly userly = (IUserly)Session["Acount"];

                // A Windows account held in session while IIS has not authenticated this request:
                // for the four administration pages the account is dropped and a challenge is
                // issued, because the role check below needs an authenticated WindowsPrincipal.
                if (userly.UType == UserType.Windows && !User.Identity.IsAuthenticated)
                {
                    if (pageName == "uninstall.aspx" ||
                        pageName == "setupwizard.aspx" ||
                        pageName == "users.aspx" || pageName == "pages.aspx")
                    {
                        // If module is installed on a machine, that not in the Domain, we can't get our role. 
                        // We need it for administration pages. So we set special cookies to use HTTP authentication
                        // for a number of pages. Setup files need to be able to download from user computers.

                        Session["Acount"] = null;
                        SetAuthCookie(true);
                        tryToWinAuth();
                    }
                }

                if (pageName == "contexthelp.aspx")
                    return;

                // Members of the local Administrators group get full access to these
                // administration pages whatever the PagesAccess table says.
                if (userly.UType == UserType.Windows)
                {
                    if (pageName == "users.aspx" || pageName == "pages.aspx" ||
                        pageName == "uninstall.aspx" || pageName == "setupwizard.aspx")
                    {
                        if (User.Identity.IsAuthenticated && ((WindowsPrincipal)User).IsInRole(WindowsBuiltInRole.Administrator))
                        {
                            Context.Items["AccessLevel"] = 1;
                            return;
                        }
                    }
                }

                // now we always have an userly
                short rl, wl;
                GetAccessLevel(pageName, out rl, out wl);
                // Lower status numbers mean more rights: a status above rl cannot read, and a
                // status above wl gets read-only. For example, status 2 with rl 3 and wl 1 passes
                // here and ends with AccessLevel 0.
                if ((short)userly.status > rl)
                {
                    AccessDenied((HttpApplication)sender);
                    return;
                }
                // Any page whose name contains "setting", plus setup and uninstall, is read-only
                // for authenticated Windows users who are not local administrators. Users without
                // a Windows identity fall through to the wl test.
                if (pageName.IndexOf("setting", 0) >= 0 ||
                    pageName == "setupwizard.aspx" || pageName == "uninstall.aspx")
                {
                    if (User.Identity.IsAuthenticated &&
                        !((WindowsPrincipal)User).IsInRole(WindowsBuiltInRole.Administrator))
                    {
                        Context.Items["AccessLevel"] = 0;
                        return;
                    }
                }
                Context.Items["AccessLevel"] = ((short)userly.status > wl ? 0 : 1);
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception exx)
            {
                Log.writeException(LogLevel.ERROR_01, exx);
                throw;
            }
		}

        private void _checkLicense(string pageName)
        {
            // A plain GET of the license page re-reads the license file, so a newly installed
            // license is noticed without restarting the application.
            if (Request.RequestType != "POST" && pageName == SiteLayout.License.ToLower())
            {
                tryToWinAuth();
                Belronor.WiFiOwl.Utils.TechSupport.reloadLicence();
            }

            // Check license
            if (!TechSupport.LicenseValid || TechSupport.daysLeft() < 1)
            {
                // With an invalid license, or a trial that has run out (daysLeft below 1), every
                // page except these four is sent to the license page.
                if (pageName != SiteLayout.Uninstall.ToLower() &&
                    pageName != SiteLayout.License.ToLower() &&
                    pageName != SiteLayout.Error.ToLower() &&
                    pageName != SiteLayout.ReceivingPage.ToLower())
                {
                    tryToWinAuth();
                    // Only a GET's URL is saved as the return target, since a POST cannot be
                    // replayed from a URL.
                    if (Request.RequestType != "POST")
                        Session["License-backUrl"] = Request.RawUrl;
                    Server.Transfer(SiteLayout.License);
                }
            }
        }

        private void _checkSetupProgress(string pageName)
        {
            // When the setup_progress setting is anything but "complete", including absent, all
            // pages except those listed go to the wizard redirect page.
            if (System.Configuration.ConfigurationSettings.AppSettings["setup_progress"] != "complete" &&
                pageName != SiteLayout.Wizard.ToLower() &&
                pageName != SiteLayout.Sorry.ToLower() &&
                pageName != SiteLayout.Error.ToLower() &&
                pageName != SiteLayout.SendMail.ToLower() &&
                pageName != SiteLayout.Uninstall.ToLower() &&
                pageName != SiteLayout.ConfirmPassword.ToLower() && 
                pageName != SiteLayout.License.ToLower())
            {
                Server.Transfer(SiteLayout.WizardRedirect);
            }
        }

        private bool _checkScheduledTaskLauncher(string pageName)
        {
            // Applies only when the user agent is exactly "wiFiTaskLauncher" and the request comes
            // from the local machine; the true result makes the caller return before any
            // authentication.
            if (Request.UserAgent == "wiFiTaskLauncher" && Request.IsLocal)
            {
                if (pageName == SiteLayout.RepSavedResults.ToLower() || 
                    pageName == SiteLayout.UpdateSite.ToLower())
                {
                    Log.write(LogLevel.FULL_DEBUG, "TaskLauncher request");
                    SetAuthCookie(true);
                    return true;
                }
            }
            return false;
        }

		protected void Application_Error(Object sender, EventArgs e)
		{
			// Unhandled errors, including those rethrown from
			// Application_PreRequestHandlerExecute, end with a transfer to the error page.
			Server.Transfer(SiteLayout.Error);
		}

		#region Auth
		public void GetAccessLevel(string url, out short rl, out short wl)
		{
			PagesAccess.GetAccessLevel(url, out rl, out wl);
		}

	    /// <summary>
	    /// Works as a handshake over two requests. If IIS has authenticated the caller, the Windows
	    /// account is looked up in the database. An unregistered local administrator, or any
	    /// administrator when the lookup fails, gets a synthetic "$Admin" account with
	    /// Administration status. Any other failure leaves no account. If the caller is not
	    /// authenticated, the first call sends a 401 and sets "isTryWinAuth", and the next call
	    /// clears the flag and returns false, so the caller falls back to the login form.
	    /// </summary>
	    public bool tryToWinAuth()
		{
			if (User.Identity.IsAuthenticated)
			{
				string accountName = User.Identity.Name;
                bool success;
				try
				{
					Database db = new Database();
                    try
                    {
                        WindowsUser u = (WindowsUser)UserBase.getUser(accountName, UserType.Windows, db);
                        if (!u.IsExist)
                        {
                            // If account not found, but member of Local Administration group, allow u full access

                            if (((WindowsPrincipal)User).IsInRole(WindowsBuiltInRole.Administrator))
                            {
                                u.LongName = accountName;
                                u.Name = "$Admin";
                                u.status = UserStatus.Administration;
                                Session["Acount"] = u;
								success = true;
                            }
                            else
                            {
                                throw new Exception("You are removed!");
                            }
                        }

                        Session["Acount"] = u;
						success = true;
                    }
                    finally { db.Dispose(); }
				}
				catch (Exception exxxx)
				{
					Log.writeFailed(LogLevel.ERROR_02, "Page has raised the exception : " + exxxx.ToString());
					// Try to determine: if local admin - allow full right
					if (((WindowsPrincipal)User).IsInRole(WindowsBuiltInRole.Administrator))
					{
						WindowsUser u = new WindowsUser();
						u.LongName = accountName;
						u.Name = "$Admin";
						u.status = UserStatus.Administration;
						Session["Acount"] = u;
						success = true;
					}
					else
					{
						Session["Acount"] = null;
						success = false;
					}
				}
				// The flag is cleared once a real identity has been seen, so
				// Application_PreRequestHandlerExecute does not call this again on later requests.
				Session["isTryWinAuth"] = null;
				
				if (success)
				{
					SetAuthCookie(true);
					return true;
				}

				SetAuthCookie(false);
				return false;
			}
			else // Windows Authentication didn't pass
			{
				if (Session["isTryWinAuth"] == null)
				{
					Session["isTryWinAuth"] = true;
					// The 401 asks the browser for Windows credentials. Response.End throws, so in
					// practice the following return is not reached, and the flagged retry arrives
					// as a new request.
					Response.StatusCode = 401;
					Response.StatusDescription = "Access denied";
					Response.End();
					return true;
				}
				else
				{
					Session["isTryWinAuth"] = null;
					return false;
				}
			}
		}

		/// <summary>
		/// Persistent cookie "isLocalDomain" holding "true" or "false", set to expire three years
		/// after it is issued.
		/// </summary>
		private void SetAuthCookie(bool isLocalDomain)
		{
			HttpCookie c = new HttpCookie("isLocalDomain");
			c.Value = isLocalDomain.ToString().ToLower();
			c.Expires = DateTime.Now.AddYears(3);
			Response.Cookies.Add(c);
		}
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
