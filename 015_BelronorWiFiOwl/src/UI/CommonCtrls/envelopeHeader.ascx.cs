/*
 * Fills the shared page header: user and role, product version and license status, links to the
 * product site, the rescan page and the agent page, and a menu frame sized to its item count.
 * Agent details are read from the hosting page's configuration model the first time any agent
 * property is used, then kept in fields for the rest of the request. The tech-support link renders
 * the hosting page into a temp folder, saves each linked resource beside it with links rewritten
 * to local names, and passes the folder to the send-mail page. The logout button clears the
 * session and reloads the top frame.
 */
namespace Belronor.WiFiOwl.UI.CommonCtrls
{
	using System;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Text;
	using System.Configuration;
    using System.IO;
    using System.Text.RegularExpressions;

    using Belronor.WiFiOwl.Config;
    using Belronor.WiFiOwl.Utils;
    using Belronor.WiFiOwl.InstallTools;
    using Belronor.WiFiOwl.CommonTools;
    using Belronor.WiFiOwl.UI.Authentication;
    using Belronor.WiFiOwl.Model;
    using Belronor.WiFiOwl.UI.Common;
    using Belronor.WiFiOwl.RepEngine.Charting;


	/// <summary>
	///		Summary description for envelopeHeader.
	/// </summary>    
	public class envelopeHeader : System.Web.UI.UserControl
	{
        #region HTML_CONTROLS
        protected System.Web.UI.WebControls.Label lblLogin;
		protected System.Web.UI.WebControls.Label lblRole;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkHome;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkHelp;
		protected System.Web.UI.HtmlControls.HtmlTableCell LinkLogOff;
		protected System.Web.UI.WebControls.LinkButton lnkTechsupport;
		protected System.Web.UI.HtmlControls.HtmlSelect hVictorSelectControls;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdAdm;
		protected System.Web.UI.HtmlControls.HtmlInputButton hClickMe;
		protected System.Web.UI.HtmlControls.HtmlGenericControl ProductVersion;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkRescanNetwork;
		protected System.Web.UI.HtmlControls.HtmlGenericControl iframeMainMenu;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkAgent;
		protected System.Web.UI.HtmlControls.HtmlGenericControl TimeLeft;
        #endregion

        /// <summary>
        ///  ViewState property
        /// </summary>
        public string PageID
        {
            get { return (string)ViewState["pageID"]; }
            set { ViewState["pageID"] = value; }
        }

        /// <summary>
        ///  ViewState property
        /// </summary>
        public string SelectedItem
        {
            get { return (string)ViewState["SelectedItem"]; }
            set { ViewState["SelectedItem"] = value; }
        }

        /// <summary>
        /// Selected item with items '1' and '2' swapped
        /// </summary>
        public string SelectedItemForHeader
        {
            get
            {
                string selectedItem = SelectedItem;

                // Only 1 and 2 are swapped; any other value, including empty or null, passes
                // through unchanged, so 3 stays 3.
                switch (selectedItem)
                {
                    case "1":
                        return "2";

                    case "2":
                        return "1";

                    default:
                        return selectedItem;
                }
            }
        }        


        /// <summary>
        /// Add item to menu
        /// </summary>
        /// <param name="str">string paramenter</param>
        public void addVictorControlToHide(string str)
        {
            // Adds the value as an option of the select whose client id Page_Load passes to the
            // mopenEx script on the admin cell.
            hVictorSelectControls.Items.Add(str);
        }


		/// <summary>
		/// Runs at pre-render, after event handlers, so it shows the session account as it stands
		/// then. A signed-in account appears as a link to Authenticate.aspx, with its type in lower
		/// case and its status as the role; without one the header shows a guest.
		/// </summary>
		private void Page_PreRender(object sender, System.EventArgs e)
		{
            int hid;
            Log.writeStart(out hid, LogLevel.PageEnterExit, "Start Page prerender...");

            if(Session["Acount"]!=null)
			{
				string text = "<a class=\"headerStatus\" href=\"Authenticate.aspx?showHeader=yes\">{0}</a> ( {1} )"; 
                string userName = ((IUserly)Session["Acount"]).Name;
                // The account named $Admin shows its long name instead.
                if (userName == "$Admin")
                {
                    userName = ((IUserly)Session["Acount"]).LongName;
                }
                
			    lblLogin.Text = string.Format( text, userName, ((IUserly)Session["Acount"]).UType.ToString().ToLower() );
				lblRole.Text = ((IUserly)Session["Acount"]).status.ToString();
			}
			else
			{
				lblLogin.Text = "Guest (no authentication)" ;
				lblRole.Text = "guest";
			}
            Log.writeOk(hid, LogLevel.PageEnterExit, "End Page prerender");

		}



		
		/// <summary>
		/// Read on every access; null if MailTechSupport_To is not set.
		/// </summary>
		public static string SupportEMail
		{
			get
			{
                return System.Configuration.ConfigurationSettings.AppSettings["MailTechSupport_To"];
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
            lnkHome.HRef = System.Configuration.ConfigurationSettings.AppSettings["ProductWebSite"];
            int hid;
            Log.writeStart(out hid, LogLevel.PageEnterExit, "Start 'envelopeHeader' Page loading...");

			// Set on every request, postbacks included.
			tdAdm.Attributes.Add("onmouseover", "mopenEx('" + hVictorSelectControls.ClientID + "')");
			
			if (!IsPostBack)
			{			
				// Empty defaults apply only when the hosting page has not set these properties.
				if (ViewState["pageID"]==null)
					PageID = "";

  
				if (ViewState["SelectedItem"]==null)
					SelectedItem = "";

                ProductVersion.InnerText = @"2.1 " + ProductionClass.Suffix + " (" + ConfigurationSettings.AppSettings["ProductVersion"] + ")";

                // The license text is chosen in order: invalid; not a trial, showing the Quote AP
                // count; a trial with Quote -1, counting down days; any other trial, shown as a
                // free license for Quote APs.
                if (!TechSupport.LicenseValid)
                {
                    TimeLeft.InnerHtml = "<font color=red>Invalid license</font>";
                }
                else if (!TechSupport.LicenseInf.Trial)
                {
                    TimeLeft.InnerText = string.Format("{0} AP licensed", TechSupport.LicenseInf.Quote);
                }
                else if (TechSupport.LicenseInf.Quote == -1)
                {
                    int daysLeft = TechSupport.daysLeft();
                    if (daysLeft >= 1)
                    {
                        // 1 gives "1 day left" and 12 gives "12 days left"; zero or fewer show as
                        // expired.
                        string dl = daysLeft == 1 ? "day" : "days";
                        TimeLeft.InnerText = string.Format("Trial 30 days license ({0} {1} left)", daysLeft, dl);
                    }
                    else
                    {
                        TimeLeft.InnerHtml = "<font color=red>Trial 30 days expired license</font>";
                    }
                }
                else
                {
                    TimeLeft.InnerText = string.Format("Free license for {0} APs", TechSupport.LicenseInf.Quote);
                }

                lnkRescanNetwork.HRef = SiteLayout.UpdateSite;

                // This first read of an agent property runs _updateAgentInfo, which also fills
                // AgentId for the next line.
                if (IsAgentExists)
                {
                    lnkAgent.HRef = string.Format("{0}?id={1}", SiteLayout.DeployUndeploy, AgentId);        
                }

                // The height follows the item count: 8 × 27 = 216 without an agent, 9 × 27 = 243
                // with one.
                iframeMainMenu.Style.Add("height", MenuHeight.ToString());
			}
            Log.writeOk(hid, LogLevel.PageEnterExit, "End 'envelopeHeader' Page loading.");
		}
        /// <summary>
        /// Items shown whatever the agent state; an existing agent adds one more.
        /// </summary>
        private const int _staticMenuItemsCount = 8;

        /// <summary>
        /// Items count in header menu
        /// </summary>
        public int MenuItemsCount
        {
            get
            {
                if (IsAgentExists)
                    return _staticMenuItemsCount + 1;
                else
                    return _staticMenuItemsCount;
            }
        }

        /// <summary>
        /// Height of header menu
        /// </summary>
        public int MenuHeight
        {
            get
            {
                const int _itemHeight = 27;
                return MenuItemsCount * _itemHeight;
            }
        }

        /// <summary>
        /// Menu item's title for agent pausing
        /// </summary>
        public string AgentMenuItemTitle
        {
            get
            {
                if (IsMonitoringActive)
                    return "Pause Monitoring";
                else
                    return "Resume Monitoring";
            }
        }

        /// <summary>
        /// Filled together by _updateAgentInfo, which each control instance, and so each request,
        /// runs at most once.
        /// </summary>
        private bool m_isAgentExists = false;
        private bool m_isAgentMonitoringActive = false;
        private bool m_agentInfoGathered = false;
        private int m_agentId = 0;

        /// <summary>
        /// Agent existing
        /// </summary>
        public bool IsAgentExists
        {
            get
            {
                if (!m_agentInfoGathered)
                {
                    _updateAgentInfo();
                }
                return m_isAgentExists;
            }
        }

        /// <summary>
        /// Agent monitoring is active
        /// </summary>
        public bool IsMonitoringActive
        {
            get
            {
                if (!m_agentInfoGathered)
                {
                    _updateAgentInfo();
                }
                return m_isAgentMonitoringActive;
            }            
        }

        /// <summary>
        /// Current agent Id
        /// </summary>
        public int AgentId
        {
            get
            {
                if (!m_agentInfoGathered)
                {
                    _updateAgentInfo();
                }
                return m_agentId;
            }
        }


        /// <summary>
        /// Update information for agent
        /// </summary>
        private void _updateAgentInfo()
        {
            try
            {
                m_isAgentExists = false;

                ICfgContext ctx = this.Page as ICfgContext;
                if (ctx != null)
                {
                    Instance[] aia = ctx.Cfg.getClassInstances(ctx, ctx.Model.ModelClasses["Agent"], false);
                    if (aia.Length > 0)
                    {
                        Instance ai = aia[0];

                        // The id is kept even when the status later counts as no agent.
                        m_agentId = ai.Id;

                        Attributes attr = ctx.Cfg.getAttributes(ctx, ai);
                        switch (attr.getValue("Status"))
                        {
                            case "6":
                            case "1":
                                m_isAgentExists = true;
                                m_isAgentMonitoringActive = true;
                                break;
                            
                            case "4":
                            case "5":
                                // update for paused monitoring
                                m_isAgentExists = true;
                                m_isAgentMonitoringActive = false;
                                break;
                            
                            default:
                                m_isAgentExists = false;
                                break;
                        }
                    }
                }
            }
            catch
            {
                m_isAgentExists = false;
            }

            m_agentInfoGathered = true;
        }
	
        #region Web Form Designer generated code

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.lnkTechsupport.Click += new System.EventHandler(this.lnkTechsupport_Click);
			this.hClickMe.ServerClick += new System.EventHandler(this.hClickMe_ServerClick);
            this.Load += new System.EventHandler(this.Page_Load);
            this.PreRender += new System.EventHandler(this.Page_PreRender);

		}
		#endregion

		/// <summary>
		/// Clears the session account and the isLocalDomain cookie value, then writes a script that
		/// reloads the whole frameset; Response.End stops any further processing.
		/// </summary>
		private void hClickMe_ServerClick(object sender, System.EventArgs e)
		{
			// log out
            Log.write(LogLevel.PageEnterExit, "Button 'hClickMe' was pressed.");
			Session["Acount"] = null;
            Response.Cookies["isLocalDomain"].Value = "";

			// Redirecting to main frameset
			Response.Write("<html><body><script language=\"javascript\">window.top.location.href=window.top.location.href</script></body></html>");
			Response.End();
		}

        /// <summary>
        /// Finds each src or implementation value in single or double quotes and rewrites it to a
        /// local file in path. A chart .aspx link becomes a PNG drawn from the cached ChartInfo;
        /// another .aspx link is executed, processed recursively and saved as ._htm; any other link
        /// is copied from the site by file name. index numbers files across the whole recursion,
        /// hence ref.
        /// </summary>
        private void saveHtmlLinks(ref string html, string path, ref int index)
        {
			// Lookbehind and lookahead leave only the text between the quotes in each match.
			string matchString = "((?<=" + ("(src|implementation)") + "\\s*=\\s*\")" + ".*?" + "(?=\"))" + "|" + "((?<=" + ("(src|implementation)") + "\\s*=\\s*')" + ".*?" + "(?='))";
			MatchCollection m = Regex.Matches(html, matchString, RegexOptions.Multiline | RegexOptions.IgnoreCase);
   
			// Match positions refer to the original html, so indexOffset tracks how far earlier
			// replacements shifted it; replacing a 30-character URL with 0.png moves later matches
			// back 25.
			int indexOffset = 0;
			foreach(Match mt in m)
			{
				string url = Server.HtmlDecode(mt.Value);
				// specific url
				if(url.IndexOf(".aspx") != -1)	
				{
					// A chart link whose guid is missing, or not a ChartInfo in the cache, becomes
					// about:blank.
					string filename = "about:blank";
					// view
					if(url.IndexOf("Chart") != -1)
					{	
						// The relative URL is resolved against this machine and application only
						// to split off its query string.
						Uri u = new Uri("http://" + Server.MachineName + HttpRuntime.AppDomainAppVirtualPath + "/" + url);					
						string query = (u.Query[0]=='?') ? u.Query.Remove(0,1) : u.Query;
						// A throwaway HttpRequest is built just to parse the query into
						// QueryString.
						HttpRequest req = new HttpRequest("dummy.htm", "http://www.dummy.com", query);
						if(req.QueryString["guid"] != null)
						{
							object oci = System.Web.HttpRuntime.Cache[req.QueryString["guid"]];
							if(oci is ChartInfo)
							{
								filename = index + ".png";
								
								FileStream file = File.Create(path + filename);								
								Bitmap image = ChartGenerator.drawChart((ChartInfo)oci);
								image.Save(file, System.Drawing.Imaging.ImageFormat.Png);
								file.Close();
								index += 1;
							}
						}
					}
					// document
					else
					{
						filename = index + "._htm";

						StringBuilder buffer = new StringBuilder();
						HtmlTextWriter w = new HtmlTextWriter(new StringWriter(buffer));

						Server.Execute(url, w);
						w.Close();

						string html2 = buffer.ToString();									
						// index advances before the recursion, so nested files get later numbers
						// than this one.
						index += 1;
						saveHtmlLinks(ref html2, path, ref index);

						StreamWriter file = File.CreateText(path + filename);
						file.Write(html2);
						file.Close();
					}
					html = html.Remove(mt.Index + indexOffset, mt.Length);
					html = html.Insert(mt.Index + indexOffset, filename);
					indexOffset += filename.Length - mt.Length;
				}
				else
				{
					// local resource
					try
					{
						string resourceName = System.IO.Path.GetFileName(url);

						// Files with the same name overwrite one another; if mapping or copying
						// fails, the link keeps its original value.
						File.Copy(Server.MapPath(url), path + resourceName, true);
						
						html = html.Remove(mt.Index + indexOffset, mt.Length);
						html = html.Insert(mt.Index + indexOffset, resourceName);
						indexOffset += resourceName.Length - mt.Length;
					}
					catch{}				
				}
			}
        }

        /// <summary>
        /// Renders the page into a string, localises its links into a new tech-support temp folder,
        /// writes page.htm there with style2.css beside it, and returns the folder.
        /// </summary>
        private string saveHtmlToMht(System.Web.UI.Page page, string filename)
        {
            filename = "page.htm";
            string tempFolder = TechSupport.createTempFilesDir();

            StringBuilder buffer = new StringBuilder();		
            HtmlTextWriter w = new HtmlTextWriter(new StringWriter(buffer));
            // Set 'IsSendToTechSupport' flag for some pages
            if (page is ISendTechSupportInfo)
            {
                ((ISendTechSupportInfo)page).IsSendToTechSupport = true;
            }

            // Pages implementing ISendTechSupportInfo have the flag set only while rendering, so
            // their saved output can differ from normal output.
            page.RenderControl(w);

            if (page is ISendTechSupportInfo)
            {
                ((ISendTechSupportInfo)page).IsSendToTechSupport = false;
            }
            w.Close();

            string html = buffer.ToString();
            int index = 0;
            saveHtmlLinks(ref html, tempFolder, ref index);

            StreamWriter file = File.CreateText(tempFolder + "page.htm");
            file.Write(html);
            file.Close();

            File.Copy(Server.MapPath("style2.css"), tempFolder+"style2.css");
            // File names are appended to tempFolder directly, so it ends in a separator and
            // GetDirectoryName returns the folder itself without that separator.
            return Path.GetDirectoryName(tempFolder);
        }

        private void lnkTechsupport_Click(object sender, System.EventArgs e)
        {
            Log.write(LogLevel.PageEnterExit, "Button 'lnkTechsupport' was pressed.");

            // get html
            string path = saveHtmlToMht(this.Page, "currentPage.mht");
            // Passes the folder of saved files to the send-mail page, with this request's raw URL
            // as the return address.
            TechSupport.redirectToSendMail(this.Page, "TechSupport issue", path, "Current page contents", true, true, this.Page.Request.RawUrl);
        }
	}
}
