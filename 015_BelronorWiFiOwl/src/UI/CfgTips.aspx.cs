/*
 * Serves a tip page by streaming an HTML file from the configured tips folder into the response,
 * line by line. Page_Load validates the 'tip' query value, resolves it with getFileNameFromTipId
 * and checks that the file exists. writeContent writes the file out unless writeError has set
 * isError. Each line first goes through internalProccessLine, which handles <!--#name args-->
 * directives (IgnoreBegin/IgnoreEnd blocks and include of another tip), and then through
 * ToolTips.processText. A rendering failure stores its message in the session and redirects back
 * with error=true, and the next Page_Load turns that message into the displayed error.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data.OleDb;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Rules;
using Belronor.WiFiOwl.RepEngine;
using System.Text.RegularExpressions; 

namespace Belronor.WiFiOwl.UI
{
	/// <summary>
	/// Summary description for CfgTips.
	/// </summary>
	public class CfgTips : Page
	{
		#region Error message

		protected System.Web.UI.HtmlControls.HtmlGenericControl divErrorMessage;

		#endregion


		/// <summary>
		/// Query value of the requested tip; also used to rebuild the redirect URL when rendering
		/// fails.
		/// </summary>
		string tipId = null;

		/// <summary>
		/// Full path resolved from tipId during the first (non-postback) load; writeContent() reads
		/// it later.
		/// </summary>
		string fileName = null;

        /// <summary>
        /// Set by writeError; makes writeContent() output nothing, so only the error message shows.
        /// </summary>
        bool isError = false;

        /// <summary>
        /// True while inside an IgnoreBegin/IgnoreEnd block. It is a field rather than a local so
        /// that a block can span several lines of the file; included tips share it too.
        /// </summary>
        bool ignoreFlag = false;

        #region Page loading
        
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Resets the error state and hides the error div before any checks run.
            init();

            int writeLogId = Log.writeStartEx(LogLevel.Fine, "Start CfgTips page loading...");

            try
            {
                if (!IsPostBack)
                {
                    // error=true arrives from the redirect that writeContent performs when
                    // rendering fails.
                    if (Request.QueryString["error"] != null)
                    {
                        if (Session[SiteLayout.CfgTips + "_ex"] != null)
                        {
                            string errorMessage = Session[SiteLayout.CfgTips + "_ex"] as string;
                            // The entry is cleared before throwing so the stored message is used
                            // once; when no message is stored, a generic one is raised instead.
                            Session[SiteLayout.CfgTips + "_ex"] = null;

                            throw new CommonTools.SoftException(errorMessage);
                        }

                        throw new CommonTools.SoftException("Error occured during tip loading.");
                    }
                    
                    if (Request.QueryString["tip"] == null)
                    {
                        throw new CommonTools.SoftException("Required parameter 'tip' isn't set.");
                    }

                    tipId = Request.QueryString["tip"];

                    // Throws when the tip resolves to a path outside the tips folder.
                    fileName = getFileNameFromTipId(tipId);
                    
                    if (!File.Exists(fileName))
                    {
                        throw new CommonTools.SoftException("Can't find file '{0}' that contains requested tip.", fileName);
                    }

                    // Opens and closes the file only to check that it can be opened before
                    // rendering starts; nothing is read here.
                    StreamReader sr = new StreamReader(fileName, true);
                    sr.Close();
                }
            }
            catch (Belronor.WiFiOwl.Utils.GenericException ex)
            {
                if (!ex.IsAlreadyLogged)
                {
                    ex.writeToLog();
                }
                writeError(ex.Message);
            }

            Log.writeOk(writeLogId, LogLevel.Fine, "Finish CfgTips page loading.");
        }      
        #endregion

        #region View tip html from file

        public void writeContent()
        {
            if (isError)
            {
                return;
            }

            writeContent(fileName, Response.Output);
        }

        public void writeContent(string _fileName, TextWriter tw)
        {
            int writeLogId = Log.writeStartEx(LogLevel.Fine, "Start CfgTips page rendering...");
            try
            {
                // Passing true lets the reader detect the encoding from a byte order mark.
                StreamReader sr = new StreamReader(_fileName, true);
                
                try
                {
                    String line = sr.ReadLine();
                    while (line != null)
                    {
                        // Directives are handled before tooltip processing, so processText sees
                        // the text after ignore blocks are removed and includes are inserted.
                        internalProccessLine(ref line);
						Belronor.WiFiOwl.RepEngine.ToolTips.processText(ref line, true, false);
                        // ReadLine strips line terminators and none are written back, so the lines
                        // of the file are joined without breaks.
                        tw.Write(line);
                        line = sr.ReadLine();
                    }
                }
                finally
                {
                    if (sr != null)
                    {   
                        sr.Close();
                    }
                }
            }
            catch (Belronor.WiFiOwl.Utils.GenericException ex)
            {
                if (!ex.IsAlreadyLogged)
                {
                    ex.writeToLog();
                }
                // The message travels through the session to the redirected request, where
                // Page_Load picks it up because error=true is set.
                Session[SiteLayout.CfgTips + "_ex"] = ex.Message;
			    Response.Redirect(string.Format("{0}?tip={1}&error=true", SiteLayout.CfgTips, HttpUtility.UrlEncode(tipId)));
            }
            catch (Exception ex)
            {
                Log.writeException(LogLevel.Warning, ex);
                Session[SiteLayout.CfgTips + "_ex"] = ex.Message;
			    Response.Redirect(string.Format("{0}?tip={1}&error=true", SiteLayout.CfgTips, HttpUtility.UrlEncode(tipId)));
            }

            Log.writeOk(writeLogId, LogLevel.Fine, "Finish CfgTips page rendering.");
        }

        #endregion

        private void internalProccessLine(ref string text)
        {
            if (text == null)
            {
                return;
            }

            Match match = null;
            // The regex runs again from the start of the modified text on each pass. Every branch
            // removes or cuts off the matched directive, so the loop ends. Group 1 is the
            // directive name and group 2 holds its word-and-space arguments: for example,
            // <!--#include footer --> gives 'include' and ' footer '.
            while ((match = Regex.Match(text, @"<!--#(\w+)([\w\s]*)-->")) != Match.Empty)
            {
                String whatToDo = match.Groups[1].Value;
                if (ignoreFlag)
                {
                    // Inside a block, everything up to and including each directive is discarded.
                    // On IgnoreEnd, '...<!--#IgnoreEnd-->tail' becomes 'tail', and scanning
                    // continues on it with ignoring turned off.
                    if (whatToDo == "IgnoreEnd")
                    {
                        text = text.Substring(match.Index + match.Length);
                        ignoreFlag = false;
                    }
                    else
                    {
                        text = text.Substring(match.Index + match.Length);
                    }
                }
                else
                {
                    if (whatToDo == "IgnoreBegin")
                    {
                        ignoreFlag = true;
                        // Keeps only the text before the directive; the rest of the line belongs
                        // to the ignored block.
                        text = text.Substring(0, match.Index);
                    }
                    else
                    {
                        // Unknown directive names are simply removed; only include inserts
                        // anything.
                        text = text.Remove(match.Index, match.Length);

                        switch (whatToDo)
                        {
                            case "include":
                                StringWriter sw = new StringWriter();
                                String tip = match.Groups[2].Value.Trim();
                                // Renders the included tip recursively into a string, with its own
                                // directives and tooltip processing applied, and splices it in
                                // where the directive was. Its path gets the same tips-folder
                                // check.
                                writeContent(getFileNameFromTipId(tip), sw);
                                text = text.Insert(match.Index, sw.ToString());
                                break;
                        }
                    }
                }
            }
            // A line that ends while still inside an ignore block is blanked entirely.
            if (ignoreFlag)
            {
                text = "";
            }
        }

        private void writeError(string msg)
        {
            divErrorMessage.Visible = true;
            divErrorMessage.InnerText = "Error: " + msg;
            isError = true;
        }

        private void init()
        {
            isError = false;
            divErrorMessage.Visible = false;
        }
        
        private string getFileNameFromTipId(string _tipId)
        {
            // Resolves the tip against tips_base_dir under the application path and rejects any
            // result outside that folder. For example, base C:\app\tips with tip '..\web.config'
            // gives C:\app\web.config, which lacks the prefix C:\app\tips\ and throws; 'intro.htm'
            // gives C:\app\tips\intro.htm and passes.
            string baseDir = Path.GetFullPath(Path.Combine(HttpRuntime.AppDomainAppPath, ConfigurationSettings.AppSettings["tips_base_dir"]));
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, _tipId));
            // Appending the separator stops a sibling folder such as C:\app\tipsOld from passing
            // the prefix test.
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new CommonTools.SoftException("Tip '{0}' is not located in the tips folder.", _tipId);
            }
            return fullPath;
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
