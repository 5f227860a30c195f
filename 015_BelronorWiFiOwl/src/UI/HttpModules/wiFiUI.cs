/*
 * HTTP module that writes per-request and per-session log entries. Init subscribes to events on
 * the Global application. Each handler registers a log writer under the key "core", writes, and
 * removes that writer again: request logging spans from the pre-handler event to EndRequest, while
 * the session handlers add and remove their own writer. When the app setting log_separate_recpage
 * is "true", requests whose path contains SiteLayout.ReceivingPage get a ReceivingPageLogWriter in
 * place of the core writer. Both writer classes extend RotatingLogWriter with their own folder,
 * header, footer and line prefix.
 */
using System;            
using System.Configuration;
using System.Web;

using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.UI.HttpModules
{
	/// <summary>
	/// Request logger module class
	/// </summary>
	public class RequestsLoggingHttpModule : System.Web.IHttpModule
	{
		/// <summary>
		/// Init a module; handle the module events
		/// </summary>
        public void Init(HttpApplication context)
        {
            // The session events exist only on the Global class, so the application must be of
            // that type.
            Global app = context as Global;
            app.OnSessionStart += new EventHandler(this.OnSessionStart);
            app.OnSessionEnd += new EventHandler(this.OnSessionEnd);
            // PreRequestHandlerExecute runs after session state is acquired, so the writer
            // constructors can read the SessionID.
            app.PreRequestHandlerExecute += new EventHandler(this.OnBeginRequest);
            app.EndRequest += new EventHandler(this.OnEndRequest);
        }

		/// <summary>
		/// Dispose a module
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// HTTP Request begin handling function
		/// </summary>
		/// <param name="sender">object, event sender</param>
		/// <param name="args">EventArgs, event arguments</param>
		private void OnBeginRequest(object sender, EventArgs args)
		{	
			// If a log file cannot be opened, the request goes on without a log writer.
			try
			{
				// The match is a case-insensitive substring search over path and query, so a query
				// string that mentions the page name also matches.
				if(System.Configuration.ConfigurationSettings.AppSettings.Get("log_separate_recpage") == "true"
					&& 
					System.Web.HttpContext.Current.Request.Url.PathAndQuery.ToLower().IndexOf(SiteLayout.ReceivingPage.ToLower()) != -1)
				{
                    Log.addWriter(new ReceivingPageLogWriter(HttpContext.Current), "core");
				}
				else
				{
                    Log.addWriter(new CoreGeneralLogWriter(HttpContext.Current), "core");
				}

                Log.writeStart(LogLevel.DETAIL, "REQ: '{0}'", HttpContext.Current.Request.Url.PathAndQuery);
			}
			catch(System.IO.FileNotFoundException)
			{
			}
			catch(System.UnauthorizedAccessException)
			{
			}
		}
			
		/// <summary>
		/// HTTP Request end handling function
		/// </summary>
		/// <param name="sender">object, event sender</param>
		/// <param name="args">EventArgs, event arguments</param>
		private void OnEndRequest(object sender, EventArgs args)
		{	
			{
                // Logs the response status and removes the writer that OnBeginRequest registered
                // under "core".
                Log.writeOk(LogLevel.DETAIL, "RSP: '{0}', STATUS={1}", 
                        HttpContext.Current.Request.Url.PathAndQuery,
                        HttpContext.Current.Response.Status
                    );

                Log.removeWriter("core");
			}
		}
		
		/// <summary>
		/// HTTP Session start handling function
		/// </summary>
		/// <param name="sender">object, event sender</param>
		/// <param name="args">EventArgs, event arguments</param>
		private void OnSessionStart(object sender, EventArgs args)
		{	
			try
			{
				// A core writer is always used here, even for the receiving page, which gets only
				// a pointer line in the core log.
				HttpContext httpctx = HttpContext.Current;

                // prepare logger
                Log.addWriter(new CoreGeneralLogWriter(httpctx), "core");

				// perform request handling
				if(System.Configuration.ConfigurationSettings.AppSettings.Get("log_separate_recpage") == "true"
					&& 
					httpctx.Request.Url.PathAndQuery.ToLower().IndexOf(SiteLayout.ReceivingPage.ToLower()) != -1)
				{
					Log.write(LogLevel.INFO, "ReceivingPage was requested, see ReceivingPage.log");
				}
				else
				{
					// new ASP.NET Session started
					Log.write(LogLevel.INFO, "ASP.NET Session started");

					// write some debug info (user host, IP, agent)
					Log.write(LogLevel.INFO, "User: ip={0}, host={1}, agent={2}",
						httpctx.Request.UserHostAddress,
						httpctx.Request.UserHostName,
						httpctx.Request.UserAgent
						);
				}

                Log.removeWriter("core");
			}
			catch(System.IO.FileNotFoundException)
			{
			}
			catch(System.UnauthorizedAccessException)
			{
			}
		}
		
		/// <summary>
		/// HTTP Session end handling function
		/// </summary>
		/// <param name="sender">object, event sender</param>
		/// <param name="args">EventArgs, event arguments</param>
		private void OnSessionEnd(object sender, EventArgs args)
		{	
			// Session end may fire with no live request, for example on timeout;
			// HttpContext.Current can then be null, so the request is only read when a context exists.
			try
			{
                // prepare logger
                Log.addWriter(new CoreGeneralLogWriter(HttpContext.Current), "core");

				// perform request handling
				if(System.Configuration.ConfigurationSettings.AppSettings.Get("log_separate_recpage") == "true"
					&& HttpContext.Current != null
					&& 
					HttpContext.Current.Request.Url.PathAndQuery.ToLower().IndexOf(SiteLayout.ReceivingPage.ToLower()) != -1)
				{
					Log.write(LogLevel.INFO, "ReceivingPage request finished, see ReceivingPage.log");
				}
				else
				{
					// ASP.NET Session finished
					Log.write(LogLevel.INFO, "ASP.NET Session finished");
				}

                // The writer is removed so that a later addWriter with the same "core" key starts
                // fresh.
                Log.removeWriter("core");	
			}
			catch(System.IO.FileNotFoundException)
			{
			}
			catch(System.UnauthorizedAccessException)
			{
			}
		}
	}



    /// <summary>
    /// Writes to the "core" folder under Logs_Path, rotating by the size and file count taken from
    /// AppCfg.
    /// </summary>
    class CoreGeneralLogWriter : RotatingLogWriter
    {
        private static System.Version s_version = new System.Version(1, 0, 0, 0);

        /// <summary>
        /// These locks are static, so every instance writing the core files is synchronized through
        /// the same objects.
        /// </summary>
        private static System.Threading.ReaderWriterLock    s_rwlock = new System.Threading.ReaderWriterLock();
        private static object                               s_openlock = (int)0;

        /// <summary>
        /// Ids are four-digit hashes: a hash of -1234 or 1234 becomes "1234", and 7 becomes "0007".
        /// With no context, DateTime.Now is hashed instead; with no session, m_sid keeps "----".
        /// </summary>
        public CoreGeneralLogWriter(HttpContext httpctx)
        :
			base(System.IO.Path.Combine(AppCfg.Logs_Path, "core"), AppCfg.Logs_MaxFileSizeBytes, AppCfg.Logs_MaxFilesCount, s_rwlock, s_openlock)
        {
			// four char hash for clients
			m_rid = System.Math.Abs((httpctx != null ? httpctx.Timestamp : DateTime.Now).ToFileTime().GetHashCode() % 10000).ToString("0000");

			if(httpctx != null && httpctx.Session != null)
			{
				// four char hash for session id
				m_sid = System.Math.Abs(httpctx.Session.SessionID.GetHashCode() % 10000).ToString("0000");
			}
        }



        /// <summary>
        /// Timestamps use month/day/two-digit year, then 24-hour time with milliseconds.
        /// </summary>
        protected override void writeHeader(System.IO.TextWriter writer)
        {
            writer.WriteLine("# {0} core log", "Wifi-Owl");
            writer.WriteLine("# Version: {0}", s_version);
            writer.WriteLine("# Created: {0:MM'/'dd'/'yy-HH':'mm':'ss'.'fff}", DateTime.Now);
            writer.WriteLine("##############################################");
            writer.WriteLine("");
        }

		protected override void writeFooter(System.IO.TextWriter writer)
		{
			writer.WriteLine("");
			writer.WriteLine("##############################################");
			writer.WriteLine("# Finished: {0:MM'/'dd'/'yy-HH':'mm':'ss'.'fff}", DateTime.Now);
			writer.WriteLine("");
		}

		/// <summary>
		/// Each line reads sessionhash|requesthash|timestamp text, so entries from one session or
		/// request can be grouped.
		/// </summary>
		protected override void writeText(System.IO.TextWriter writer, string text)
		{
			writer.WriteLine(
                string.Format("{0}|{1}|{2:MM'/'dd'/'yy-HH':'mm':'ss'.'fff} {3}", m_sid, m_rid, DateTime.Now, text)
                );
		}



        #region data
		private string m_sid = "----";
		private string m_rid;
        #endregion
    }

    /// <summary>
    /// Same layout as the core writer but with its own folder and locks. It reads httpctx without a
    /// null check, which holds because it is only created in OnBeginRequest.
    /// </summary>
    class ReceivingPageLogWriter : RotatingLogWriter
    {
        private static System.Version   s_version = new System.Version(1, 0, 0, 0);

        private static System.Threading.ReaderWriterLock        s_rwlock = new System.Threading.ReaderWriterLock();
        private static object                                   s_openlock = (int)0;

        public ReceivingPageLogWriter(HttpContext httpctx)
        :
            base(System.IO.Path.Combine(AppCfg.Logs_Path, "ReceivingPage"), AppCfg.Logs_MaxFileSizeBytes, AppCfg.Logs_MaxFilesCount, s_rwlock, s_openlock)
        {
            // four char hash for clients
            m_rid = System.Math.Abs(httpctx.Timestamp.ToFileTime().GetHashCode() % 10000).ToString("0000");

            // Without session state, m_sid keeps "----".
            if(httpctx.Session != null)
            {
                // four char hash for session id
                m_sid = System.Math.Abs(httpctx.Session.SessionID.GetHashCode() % 10000).ToString("0000");
            }
        }


        protected override void writeHeader(System.IO.TextWriter writer)
        {
            writer.WriteLine("# {0} ReceivingPage log", "Wifi-Owl");
            writer.WriteLine("# Version: {0}", s_version);
            writer.WriteLine("# Created: {0:MM'/'dd'/'yy-HH':'mm':'ss'.'fff}", DateTime.Now);
            writer.WriteLine("##############################################");
            writer.WriteLine("");
        }

        protected override void writeFooter(System.IO.TextWriter writer)
        {
            writer.WriteLine("");
            writer.WriteLine("##############################################");
            writer.WriteLine("# Finished: {0:MM'/'dd'/'yy-HH':'mm':'ss'.'fff}", DateTime.Now);
            writer.WriteLine("");
        }

		/// <summary>
		/// Uses the same line format as the core log, so both files can be read side by side.
		/// </summary>
		protected override void writeText(System.IO.TextWriter writer, string text)
		{
			writer.WriteLine(
                string.Format("{0}|{1}|{2:MM'/'dd'/'yy-HH':'mm':'ss'.'fff} {3}", m_sid, m_rid, DateTime.Now, text)
                );
		}


        #region data
        private string m_sid = "----";
        private string m_rid;
        #endregion
    }
}
