/*
 * Shows an error page with an exception's type, message and stack trace, plus OS, SQL Server,
 * configuration and component version details. It can save itself as HTML and hand that file to
 * the send-mail flow. An exception reaches the page in one of two ways: from Server.GetLastError,
 * or through an id in the error query parameter. That id names either an HttpRuntime cache entry
 * or a tmp folder whose error.bin was written by addErrorToFile. CurrentError resolves the source
 * once, caches the info and keeps only the cache key in ViewState, so postbacks and the nested
 * Server.Execute in _doSend show the same error.
 */
namespace Belronor.WiFiOwl.UI.Common
{
	using System;
    using System.Collections;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Configuration;
	using System.Diagnostics;
    using System.IO;
    using Microsoft.Win32;

	using Belronor.WiFiOwl.Utils;
	using Belronor.WiFiOwl.CommonTools;
    using Belronor.WiFiOwl.InstallTools;
    using Belronor.WiFiOwl.UI.Common;


	public class Error : GenericPage
	{
        /// <summary>
        /// Holds only the three strings of an exception, so they can be cached and written to or
        /// read back from a file without the Exception object.
        /// </summary>
        [Serializable]
        public class ExceptionInfo
        {
            public readonly string Type;
            public readonly string Message;
            public readonly string StackTrace;

            public ExceptionInfo(Exception ex)
            {
                Type = ex.GetType().ToString();
                Message = ex.Message;
                StackTrace = ex.StackTrace;
            }

            /// <summary>
            /// Used when reading error.bin back, where the strings arrive in the order type,
            /// message, stack trace.
            /// </summary>
            internal ExceptionInfo(string type, string message, string stackTrace)
            {
                Type = type;
                Message = message;
                StackTrace = stackTrace;
            }
        }

        /// <summary>
        /// Names a new folder after the current UTC file time, a count of 100-nanosecond ticks,
        /// writes error.bin into it and returns the folder name. A caller can pass that name in the
        /// error query parameter for _getFromFile to find.
        /// </summary>
        public static string addErrorToFile(System.Exception ex)
        {
            string fileid = DateTime.UtcNow.ToFileTime().ToString();

            string filepath = TraceEx.LogsPath + "tmp/" + fileid + "/error.bin";
            
            // CreateDirectory also creates a missing tmp folder, and does nothing if the folder
            // already exists.
            Directory.CreateDirectory(TraceEx.LogsPath + "tmp/" + fileid);

            addErrorToFile(ex, filepath);

            return fileid;
        }

        public static void addErrorToFile(Exception ex, string filepath)
        {
            // File.Create replaces any existing file at this path.
            FileStream ws = File.Create(filepath);           
            BinaryWriter writer = new BinaryWriter(ws);
            ExceptionInfo ei = new ExceptionInfo(ex);
            // BinaryWriter.Write(string) cannot take null, so missing values become empty strings;
            // each string is written length-prefixed, in the order _getFromFile reads them.
            writer.Write(ei.Type == null ? "" : ei.Type);
            writer.Write(ei.Message == null ? "" : ei.Message);
            writer.Write(ei.StackTrace == null ? "" : ei.StackTrace);
            writer.Close();
        }

        /// <summary>
        /// Returns null, after logging, if the id resolves outside the tmp folder or if opening or
        /// reading the file fails.
        /// </summary>
        private ExceptionInfo _getFromFile(string id)
        {
            ExceptionInfo ei = null;

            try
            {
                // Both paths are made full so that segments such as .. in the id are resolved
                // before the prefix test; an id of ..\x points beside tmp and fails StartsWith.
                string baseDir = Path.GetFullPath(TraceEx.LogsPath + @"tmp/");
                string filepath = Path.GetFullPath(TraceEx.LogsPath + @"tmp/" + id + "/error.bin");

                if (!filepath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    Log.writeFailed(LogLevel.Error, "Error id does not refer to a file in the error folder: " + id);
                    return null;
                }
                
                FileStream rs = File.OpenRead(filepath);
                BinaryReader reader = new BinaryReader(rs);

                // The three reads must follow the write order: type, message, stack trace.
                ei = new ExceptionInfo(reader.ReadString(), reader.ReadString(), reader.ReadString());
                
                reader.Close();
            }
            catch (Exception ex)
            {
             	Log.writeFailed(LogLevel.Error, "Page has raised the exception : " + ex.ToString());
            }
            return ei;
        }

        private const string VS_error = "VS_error";

        /// <summary>
        /// A fresh GUID key never collides, so Add always stores this entry, with a one-day sliding
        /// expiry, no absolute expiry and high priority. Under memory pressure the cache can still
        /// drop it sooner.
        /// </summary>
        public static string addErrorToCache(ExceptionInfo ex)
        {
            string key = Guid.NewGuid().ToString();
            HttpRuntime.Cache.Add(key, ex, null, DateTime.MaxValue, TimeSpan.FromDays(1), 
                System.Web.Caching.CacheItemPriority.High, null);
            return key;
        }

        /// <summary>
        /// With an error query value, a key already in the cache is used as is; otherwise the value
        /// is read as a file id and the loaded info gets a new cache key. Without the parameter,
        /// the last server error is used, preferring its inner exception because ASP.NET wraps
        /// unhandled page exceptions.
        /// </summary>
        public ExceptionInfo CurrentError
        { 
            get
            {
                if (ViewState[VS_error] == null)
                {
                    string key = null;
                    if (Request.QueryString[P_error]!=null)
                    {
                        key = Request.QueryString[P_error];
                        if(Cache[key] == null)
                        {
                            ExceptionInfo ei = _getFromFile(key);
                            // If the file can't be read, the raw query value stays as the key and
                            // the getter returns null unless the cache holds it.
                            if(ei!=null)
                            {
                                key = addErrorToCache(ei);
                            }
                        }

                    }
                    else
                    {
                        Exception last = this.Server.GetLastError();
                        if (last != null)
                        {
                            key = addErrorToCache(new ExceptionInfo(last.InnerException != null ? last.InnerException : last));
                        }
                    }
                    // A null key leaves this ViewState entry empty, so the whole lookup runs again
                    // on the next access.
                    ViewState[VS_error] = key;
                }
                string cacheKey = ViewState[VS_error] as string;
                // Returns null once the cache entry has expired, even though ViewState still holds
                // the key.
                return cacheKey == null ? null : Cache[cacheKey] as ExceptionInfo;
            }
        }

        private const string VS_sqlServer = "VS_sqlServer";

        /// <summary>
        /// Queries the version once and keeps it in ViewState; on any database error it stores a
        /// question mark, so later requests don't query again.
        /// </summary>
        public string _SqlServer
        {
            get
            {
                if (ViewState[VS_sqlServer] == null)
                {
                    try
                    {
                        string v = Db.executeString("SELECT @@VERSION");
                        ViewState[VS_sqlServer] = v;
                    }
                    catch (Exception ex)
                    {
                        Log.writeFailed(LogLevel.Error, "Page has raised the exception : " + ex.ToString());
                        ViewState[VS_sqlServer] = "?";
                    }
                }
                return ViewState[VS_sqlServer] as string;
            }
        }

        private const string VS_productionClass = "VS_productionClass";

        /// <summary>
        /// A missing setting stays null, so appSettings is read again on each access; the same
        /// holds for _ProductVersion.
        /// </summary>
        public string _ProductionClass
        {
            get
            {
                if (ViewState[VS_productionClass] == null)
                {
                    ViewState[VS_productionClass] = System.Configuration.ConfigurationSettings.AppSettings["ProductionClass"];
                }
                return ViewState[VS_productionClass] as string;
            }
        }

        private const string VS_productVersion = "VS_productVersion";
        public string _ProductVersion
        {
            get
            {
                if (ViewState[VS_productVersion] == null)
                {
                    ViewState[VS_productVersion] = System.Configuration.ConfigurationSettings.AppSettings["ProductVersion"];
                }
                return ViewState[VS_productVersion] as string;
            }
        }

        protected string OSVersion = "";

        public string _OSVersionInfo { get { return OSVersion; } }
     
        /// <summary>
        /// Adds a header row, then one row for each DLL in bin, each file in agent and, when the
        /// spider folder exists, its EXE and DLL files. Each row shows the file name and the
        /// version Versions.getVersion reports.
        /// </summary>
        public void ComponentsVersionInfo(HtmlTable componentTable)
        {
            ComponentTableCell(componentTable, "Component name", "Version", "th");

            string dirName = AppDomain.CurrentDomain.BaseDirectory.ToString();

            ArrayList components = new ArrayList();

            components.AddRange(Directory.GetFiles(Path.Combine(dirName, "bin"), "*.dll"));
            components.AddRange(Directory.GetFiles(Path.Combine(dirName, "agent"), "*.*"));

            string spiderPath = ProductEnvironment.SpiderPath;

            if (Directory.Exists(spiderPath))
            {
                // if spider was installed add "Spider\*.*" to components
                components.AddRange(Directory.GetFiles(spiderPath, "*.exe"));
                components.AddRange(Directory.GetFiles(spiderPath, "*.dll"));
            }

            foreach (string item in components)
            {
                // The name is the text after the last backslash; C:\app\bin\Utils.dll gives
                // Utils.dll.
                ComponentTableCell(componentTable, item.Substring(item.LastIndexOf(@"\")+1), Versions.getVersion(item).ToString(), "td");
            }
        }
        
        /// <summary>
        /// teg is the cell tag: th for the header row, td for data rows; only the first cell is
        /// left aligned.
        /// </summary>
        public void ComponentTableCell(HtmlTable componentTable, string col1, string col2, string teg)
        {
            HtmlTableRow tempRow = new HtmlTableRow();
            HtmlTableCell cell = new HtmlTableCell(teg);
            cell.Attributes.Add("align", "left");
            cell.InnerText = col1;
            tempRow.Cells.Add(cell);
            cell = new HtmlTableCell(teg);
            cell.InnerText = col2;
            tempRow.Cells.Add(cell);
            componentTable.Rows.Add(tempRow);		
        }

        public void OSInfo()
        {
            OSVersion = Environment.OSVersion.ToString();
            string temp = InstallTools.GetSPInfo();
            // The service pack text is appended in parentheses unless GetSPInfo returns exactly
            // ERROR.
            if (temp.CompareTo("ERROR") != 0) { OSVersion = OSVersion + " (" + temp + ")"; }           
        }

		/// <summary>
		/// OS and component details are rebuilt on every request because they are not kept in
		/// ViewState. The error, SQL and configuration values are fetched only on the first
		/// request.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
            int hid;
            Log.writeStart(out hid, Belronor.WiFiOwl.CommonTools.LogLevel.PageEnterExit, "Start Page loading...");

            OSInfo();
            ComponentsVersionInfo(componentTable);

            if (!IsPostBack)
            {
                // These reads only fill ViewState; the local values are not used.
                ExceptionInfo k = CurrentError;
                string s = _SqlServer;
                string c = _ProductionClass;
                string v = _ProductVersion;
            }

            // A request with act=send saves and sends the report during load, with no button
            // click.
            if (Request.QueryString[P_action] == P_action_send)
            {
                _doSend();
            }

            Log.writeOk(hid, Belronor.WiFiOwl.CommonTools.LogLevel.PageEnterExit, "End Page loading.");
        }

        public const string P_error = "error";
        public const string P_action = "act";
        public const string P_action_send = "send";
        /// <summary>
        /// Marks the nested request made by _doSend; btnSent_ServerClick checks it so that
        /// rendering the saved copy does not start a second send.
        /// </summary>
        public const string P_savehtml = "_savehtml";

        /// <summary>
        /// Runs this page again through Server.Execute into a timestamped HTML file in the
        /// tech-support temp folder, then goes to the send-mail page with that file. _sh sets
        /// whether the header shows (default true), and _pp replaces the return address, which
        /// otherwise is this request's raw URL. Failures are logged and shown as an alert.
        /// </summary>
        private void _doSend()
        {
            try
            {
                Log.writeStart(LogLevel.PageEnterExit, "Save error report html");
                string filename = String.Format("ErrorReport{0}.html", DateTime.UtcNow.ToFileTime());
                string path = TechSupport.createTempFilesDir() + filename;
                
                StreamWriter file = File.CreateText(path);
                Url url = new Url(SiteLayout.Error);
                // Passing the cached key makes the copy show the same error without reading the
                // last server error.
                url[P_error] = ViewState[VS_error] as string;
                url[P_savehtml] = "true";
                Server.Execute(url.build(), file);
                file.Close();
                Log.writeOk(LogLevel.PageEnterExit, "Save error report html");
                bool showHeader = true;
                if (Request.QueryString["_sh"] != null)
                {
                    showHeader = Convert.ToBoolean(Request.QueryString["_sh"]);
                }
                string pp = Request.RawUrl;
                if (Request.QueryString["_pp"] != null)
                {
                    pp = Request.QueryString["_pp"];
                }
                redirectToSendMail("Error report", path, "Error description HTML page", true, showHeader, pp);
            }
            catch (Exception ex)
            {
                Log.writeFailed(LogLevel.Error, "Page failed with the exception : " + ex.ToString());
                alertUser(ex.Message);
            }
        }

        #region Web Form Designer generated code
		protected System.Web.UI.HtmlControls.HtmlButton btnSent;
		protected System.Web.UI.HtmlControls.HtmlTable componentTable;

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
            this.btnSent.ServerClick += new System.EventHandler(this.btnSent_ServerClick);
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

        private void btnSent_ServerClick(object sender, System.EventArgs e)
        {
            if (Request.QueryString[P_savehtml]!="true")
            {
                Log.write(LogLevel.PageEnterExit, "Button 'btnSent' was pressed.");
                _doSend();
            }
        }
	}
}
