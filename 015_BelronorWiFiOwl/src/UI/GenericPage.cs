/*
 * Base page that gives derived ASP.NET pages lazily created per-request services (database,
 * configuration, rules, background tasks, model methods) and two model objects shared across
 * requests through the application Cache. The shared model is built once under a static lock; the
 * DbModel is built from that model and the page's Database and made dependent on the model's cache
 * entry, so it is dropped whenever the model is. A 100 ms timer set up in OnLoad can poll whether
 * the client is still connected and, on disconnect, end or abort the request thread captured in
 * OnLoad. OnUnload disposes the per-request services. Helpers cover access checks, mail redirects
 * carrying collected attachments, alert scripts, client-side redirects and appSettings edits in
 * web.config.
 */
using System;
using System.Web;
using System.Timers;
using System.Xml;
using System.Configuration;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Config;
using Configuration = Belronor.WiFiOwl.Config.Configuration;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.ClassesMethods;
using Belronor.WiFiOwl.Rules;
using Belronor.WiFiOwl.UI.Authentication;
using static Belronor.WiFiOwl.UI.Common.SendMail;
using System.Web.Caching;
using Belronor.WiFiOwl.CommonTools;
using System.Web.UI;

namespace Belronor.WiFiOwl.UI
{
    public class GenericPage : System.Web.UI.Page, IContext, ICfgContext, IModelContext
    {
        /// <summary>
        /// Static, so every page instance and request locks on this one boxed object while finding
        /// or creating the shared model.
        /// </summary>
        private static Object s_modelLoadingLock = 0; // for lock() operator
        private const string MODEL_CACHE_KEY = "Belronor.WiFiOwl.UI.GenericPage.Model";
        /// <summary>
        /// Separate from the model lock, so building the DbModel does not block callers that only
        /// need the model.
        /// </summary>
        private static Object s_dbModelLoadingLock = 0; // for lock() operator
        private const string DBMODEL_CACHE_KEY = "Belronor.WiFiOwl.UI.GenericPage.DbModel";
        /// <summary>
        /// The values AccessLevel returns; anything it cannot grant comes back as -1.
        /// </summary>
        public const int AccessLevelWrite = 1;
        public const int AccessLevelRead = 0;
        /// <summary>
        /// Virtual accessors for a per-page flag that defaults to false; this class stores it but
        /// never reads it itself.
        /// </summary>
        public virtual bool isOnlyMonitoredDevices() { return m_isOnlyMonitoredDevices; }
        public virtual void setOnlyMonitoredDevices(bool val) { m_isOnlyMonitoredDevices = val; }

        public GenericPage() { }

        /// <summary>
        /// One pending attachment; instances are boxed into the al list by addAttachment and read
        /// back by the attachment-based redirectToSendMail overloads.
        /// </summary>
        private struct Attachment
        {
            public string title;
            public string filepath;
            public bool delete;
        }

        private bool m_isOnlyMonitoredDevices = false;
        private ModelProduct m_model = null;
        private DbModel m_dbModel = null;
        private Configuration m_cfg = null;
        private Database m_db = null;
        private BackgroundTasks m_btasks = null;
        private RulesImplementation m_CRI = null;
        private ModelMethods m_mm = null;
        /// <summary>
        /// Attachments collected during this request only; each page instance starts with an empty
        /// list.
        /// </summary>
        private System.Collections.ArrayList al = new System.Collections.ArrayList();
        /// <summary>
        /// Created in OnLoad with a 100 ms interval; it only raises Elapsed after
        /// StartIsConnectedPolling starts it.
        /// </summary>
        private System.Timers.Timer m_tmr = null;
        /// <summary>
        /// Captured in OnLoad and cleared in OnUnload or by the first OnDisconnected call, so a
        /// late timer tick never aborts a thread that has moved on.
        /// </summary>
        private System.Threading.Thread m_requestThread = null;
        /// <summary>
        /// Must be set true before OnLoad runs (for example in a derived constructor or OnInit) for
        /// polling to start automatically.
        /// </summary>
        public bool IsAutoDisconnect = false;

        /// <summary>
        /// Returns -1 when the license is not valid; otherwise the quote from the current license
        /// information.
        /// </summary>
        public int Quote()
        {
            if (!TechSupport.LicenseValid)
                return -1;
            return TechSupport.LicenseInf.Quote;
        }

        /// <summary>
        /// Returns the one model shared by all requests, creating and caching it on first use; the
        /// check and the Add both run under the lock so two requests cannot each build their own.
        /// </summary>
        internal static ModelProduct getModelFromCache(System.Web.UI.Page pg)
        {
            ModelProduct ret = null;
            Log.writeStart(LogLevel.Messages, "Get model from cache");
            lock (s_modelLoadingLock)
            {
                ret = pg.Cache[MODEL_CACHE_KEY] as ModelProduct;
                if (ret == null)
                {
                    ret = new ModelProduct();
                    // No absolute expiry; a two-day sliding expiration keeps the model alive while
                    // it is being read, and High priority makes it less likely to be evicted under
                    // memory pressure.
                    pg.Cache.Add(MODEL_CACHE_KEY, ret, null, System.DateTime.MaxValue, TimeSpan.FromDays(2), CacheItemPriority.High, null);
                }
            }
            Log.writeOk(LogLevel.Messages, "Get model from cache");
            return ret;
        }

        /// <summary>
        /// Looks in the cache only on first access in this page instance and keeps the reference
        /// afterwards, even if the cache entry is later evicted.
        /// </summary>
        public Belronor.WiFiOwl.Model.ModelProduct Model
        {
            get
            {
                if (m_model == null)
                    m_model = GenericPage.getModelFromCache(this);
                return m_model;
            }
        }

        public DbModel DbModel
        {
            get
            {
                if (m_dbModel == null)
                {
                    Log.writeStart(LogLevel.Messages, "Get DbModel from cache");
                    lock (s_dbModelLoadingLock)
                    {
                        // Done under the lock so only one request constructs the DbModel; the
                        // Model property it calls takes the other lock, so the order is always
                        // DbModel lock then model lock.
                        m_dbModel = (DbModel)Cache[DBMODEL_CACHE_KEY];
                        if (m_dbModel == null)
                        {
                            m_dbModel = new DbModel(Model, Db);
                            // Ties this entry to the model's cache key: removing or replacing the
                            // model removes the DbModel too, so a DbModel never outlives the model
                            // it was built from.
                            CacheDependency cdModel = new CacheDependency(null, new String[] { MODEL_CACHE_KEY });
                            Cache.Add(DBMODEL_CACHE_KEY, m_dbModel, cdModel, System.DateTime.MaxValue, TimeSpan.FromDays(1), CacheItemPriority.High, null);
                        }
                    }
                    Log.writeOk(LogLevel.Messages, "Get DbModel from cache");
                }
                return m_dbModel;
            }
        }

        /// <summary>
        /// Each page gets its own Database on first use; OnUnload disposes it, so it must not be
        /// kept beyond the request.
        /// </summary>
        public Database Db
        {
            get
            {
                if (m_db == null)
                    m_db = new Database();
                return m_db;
            }
        }

        public Configuration Cfg
        {
            get
            {
                if (m_cfg == null)
                    m_cfg = new Configuration();
                return m_cfg;
            }
        }

        public RulesImplementation CRI
        {
            get
            {
                if (m_CRI == null)
                    m_CRI = new RulesImplementation();
                return m_CRI;
            }
        }

        public BackgroundTasks BTasks
        {
            get
            {
                if (m_btasks == null)
                    m_btasks = new BackgroundTasks();
                return m_btasks;
            }
        }

        /// <summary>
        /// Always null on this page.
        /// </summary>
        public LogAction Action
        {
            get
            {
                return null;
            }
        }

        public IModelMethods ModelMethods
        {
            get
            {
                if (m_mm == null)
                    m_mm = new ModelMethods();
                return m_mm;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            //
            // Timer settings
            //
            m_tmr = new System.Timers.Timer(100);
            // Recorded here so OnDisconnected, which may run on a timer thread, knows which thread
            // is serving the request.
            m_requestThread = System.Threading.Thread.CurrentThread;
            if (m_tmr != null)
                m_tmr.Elapsed +=
                new System.Timers.ElapsedEventHandler(this.IsConnectionOnTimer);

            // Checked after the timer exists, since StartIsConnectedPolling needs m_tmr to start
            // polling.
            if (IsAutoDisconnect)
            {
                StartIsConnectedPolling();
            }

            base.OnLoad(e);
        }

        /// <summary>
        /// Model and DbModel are not disposed here because they live in the application cache and
        /// are shared with other requests.
        /// </summary>
        protected override void OnUnload(EventArgs e)
        {
            base.OnUnload(e);
            // Each service is disposed only if it was created by its property during this request,
            // then cleared so a later property access would create a fresh one.
            if (m_db != null)
                m_db.Dispose();
            m_db = null;
            if (m_cfg != null)
                m_cfg.Dispose();
            m_cfg = null;
            if (m_CRI != null)
                m_CRI.Dispose();
            m_CRI = null;
            if (m_btasks != null)
                m_btasks.Dispose();
            m_btasks = null;
            m_requestThread = null;
            if (m_tmr != null)
                m_tmr.Dispose();
        }

        /// <summary>
        /// Resolves the page's access for the current user from PagesAccess, unless a value of type
        /// int is already stored under "AccessLevel" in the request items.
        /// </summary>
        public int AccessLevel
        {
            get
            {
                // Only read here; this getter computes the level again on every call when nothing
                // was stored.
                if (this.Context.Items["AccessLevel"] != null)
                    return (int)this.Context.Items["AccessLevel"];

                // --- get path
                string p = Request.FilePath.Remove(0, System.Web.HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/').Length + 1);

                // --- get access level
                short wr, rd;
                // Path is relative to the application root: with the application at "/owl" and
                // FilePath "/owl/admin/p.aspx", 4+1 characters are removed giving "admin/p.aspx";
                // at "/" the trimmed root is empty and only the leading slash goes.
                PagesAccess.GetAccessLevel(p, out rd, out wr);

                // --- compare with usar status
                if (Session["Acount"] == null)
                {
                    // With no account in the session, only a level of exactly 2 grants anything;
                    // write is checked before read so write wins when both match.
                    if (wr == 2)
                        return GenericPage.AccessLevelWrite;
                    if (rd == 2)
                        return GenericPage.AccessLevelRead;
                }
                else
                {
                    // --- get status
                    short us = (short)((IUserly)Session["Acount"]).status;

                    // A page level at or above the user's status grants access: with wr=3, rd=5
                    // and status 4, write fails and read passes, giving AccessLevelRead.
                    if (wr >= us)
                        return GenericPage.AccessLevelWrite;
                    if (rd >= us)
                        return GenericPage.AccessLevelRead;
                }
                // Reached when neither level matches; callers treat it as no access.
                return -1;
            }
        }

        protected void accessDenied()
        {
            this.accessDenied(null);

        }
        /// <summary>
        /// Sends the request to Authenticate.aspx with accessDenied=yes, an optional explanation in
        /// _expl, and the caller's showHeader value when present.
        /// </summary>
        protected void accessDenied(string s)
        {
            Belronor.WiFiOwl.Utils.Url url = new Belronor.WiFiOwl.Utils.Url("Authenticate.aspx");
            if (s != null)
                url["_expl"] = s;
            url["accessDenied"] = "yes";
            if (this.Request.Params["showHeader"] != null)
                url["showHeader="] = this.Request.Params["showHeader"];

            string qs = url.build();

            // Server.Transfer runs the target page on the server, so the browser's address still
            // shows the page that was denied.
            Server.Transfer(qs);
            Response.End();
        }

        /// <summary>
        /// Delegates with an explicit header flag and return page.
        /// </summary>
        protected void redirectToSendMail(
                     string subject,
                     string filename,
                     string title,
                     bool deleteAfterSent,
                     bool showHeader, string prevPage)
        {
            Belronor.WiFiOwl.Utils.TechSupport.redirectToSendMail(this, subject, filename, title,
                deleteAfterSent, showHeader, prevPage);
        }

        /// <summary>
        /// Same as above, showing the header and returning to the current request's raw URL.
        /// </summary>
        protected void redirectToSendMail(
                    string subject,
                    string filename,
                    string title,
                    bool deleteAfterSent)
        {
            Belronor.WiFiOwl.Utils.TechSupport.redirectToSendMail(this, subject, filename, title,
                deleteAfterSent, true, this.Request.RawUrl);
        }

        /// <summary>
        /// Создает пакет из файлов в аттачментс
        /// </summary>
        /// <param name="subject">Тема письма</param>
        protected void redirectToSendMail(string subject)
        {
            // Body is left null; the subject and every attachment gathered by addAttachment are
            // packaged into the message.
            MessageInfo mi = new MessageInfo();
            mi.Body = null;
            mi.Subject = subject;
            foreach (Attachment a in al)
                mi.addAttachment(a.filepath, a.title, a.delete);
            // The returned key is what the send-mail page gets in the guid parameter to fetch this
            // message back from the cache.
            string mikey = mi.saveToCache();
            Url url = new Url(SiteLayout.SendMail);
            // The return address is Base64-encoded so it travels as one query value without
            // clashing with this URL's own parameters.
            url["_pp"] = Str.toBase64(this.Request.RawUrl);
            url["guid"] = mikey;
            Response.Redirect(url.build());
        }

        /// <summary>
        /// Создает пакет из файлов в аттачментс
        /// </summary>
        /// <param name="subject">Тема письма</param>
        protected void redirectToSendMail(string subject, string from, string prevPage)
        {
            MessageInfo mi = new MessageInfo();
            mi.Body = null;
            mi.Subject = subject;
            foreach (Attachment a in al)
                mi.addAttachment(a.filepath, a.title, a.delete);
            string mikey = mi.saveToCache();
            Url url = new Url(SiteLayout.SendMail);
            url["guid"] = mikey;
            url["_from"] = from;
            url["_pp"] = Str.toBase64(prevPage);

            Response.Redirect(url.build());
        }
     
        /// <summary>
        /// Создает пакет из файлов в аттачментс
        /// </summary>
        /// <param name="subject">Тема письма</param>
        protected void redirectToSendMail(string subject, string from, string prevPage, string mailTo, string zippy, string message)
        {
            MessageInfo mi = new MessageInfo();
            mi.Body = null;
            // A null or empty message leaves the body null, as in the other overloads.
            if (message != null && message != string.Empty) mi.Body = message;
            mi.Subject = subject;
            foreach (Attachment a in al)
                mi.addAttachment(a.filepath, a.title, a.delete);
            string mikey = mi.saveToCache();
            Url url = new Url(SiteLayout.SendMail);
            url["guid"] = mikey;
            url["_from"] = from;
            url["_mailto"] = mailTo;
            url["_pp"] = Str.toBase64(prevPage);
            url["_archfrm"] = zippy;
            // Unlike the other attachment overloads this uses Server.Transfer, so the browser's
            // address is not changed to the send-mail page.
            Server.Transfer(url.build());
        }

        /// <summary>
        /// Добавляет файл в аттачментс
        /// </summary>
        /// <param name="title">Название</param>
        /// <param name="filepath">Путь к файлу</param>
        protected void addAttachment(string title, string filepath, bool delete)
        {
            // All three fields are assigned before the struct is added, which C# requires for a
            // local struct declared without new.
            Attachment a;
            a.title = title;
            a.filepath = filepath;
            a.delete = delete;
            al.Add(a);
        }

        /// <summary>
        /// Выводит сообщение MessageBox
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        protected void alertUser(string message)
        {
            // Only the first message in a request is shown; later calls find "alertBlock" already
            // registered and do nothing.
            if (!this.Page.IsStartupScriptRegistered("alertBlock"))
            {
                // Backslashes are doubled first so the backslashes added by the following
                // replacements are not doubled again; CRLF is handled before LF so a pair becomes
                // one \n.
                message = message.Replace(@"\", @"\\");
                message = message.Replace("\r\n", @"\n");
                message = message.Replace("\n", @"\n");
                // Double quotes become single quotes, which the next line escapes, so He said "hi"
                // ends up as He said \'hi\' inside the alert('...') literal.
                message = message.Replace('"', '\'');
                message = message.Replace("'", @"\'");

                string cstext =
                        "\r\n                    <script language=JavaScript>\r\n                            alert('{0}')\r\n                    </script>";

                this.Page.RegisterStartupScript("alertBlock",
                    string.Format(cstext, message));
            }
        }

        /// <summary>
        /// Runs on a timer thread every 100 ms; stopping the timer before OnDisconnected keeps
        /// further ticks from repeating the disconnect handling.
        /// </summary>
        protected void IsConnectionOnTimer(object obj, ElapsedEventArgs arg)
        {
            if (!Response.IsClientConnected)
            {
                m_tmr.Stop();
                OnDisconnected();
            }
        }

        /// <summary>
        /// Virtual so derived pages can react to a lost client; an override that skips this base
        /// call also skips ending the request.
        /// </summary>
        protected virtual void OnDisconnected()
        {
            System.Diagnostics.Trace.Write(string.Format("[{0}]:OnDisconnected {1} {2}\n"
                , DateTime.Now
                , Request.HttpMethod
                , Request.FilePath.Remove(0, System.Web.HttpRuntime.AppDomainAppVirtualPath.Length + 1).ToLower()
                ));

            // Ending the response aborts the rest of the page processing once the client has gone.
            // On the polling timer's thread Response.End would abort that thread, so the request's
            // own thread is aborted instead, unless the page has unloaded.
            System.Threading.Thread requestThread = System.Threading.Interlocked.Exchange(ref m_requestThread, null);
            // Interlocked.Exchange means only the first caller gets the thread; any later call
            // sees null and does nothing.
            if (requestThread == System.Threading.Thread.CurrentThread)
                Response.End();
            else if (requestThread != null)
                requestThread.Abort();
        }

        /// <summary>
        /// Checks once right away, so a client already gone is handled now instead of after the
        /// first 100 ms tick.
        /// </summary>
        protected void StartIsConnectedPolling()
        {
            if (!Response.IsClientConnected)
            {
                this.OnDisconnected();
                if (m_tmr != null)
                    m_tmr.Stop();
                return;
            }
            if (m_tmr != null)
                m_tmr.Start();
        }

        protected void StopIsConnectedPolling()
        {
            if (m_tmr != null)
                m_tmr.Stop();
        }

        /// <summary>
        /// Edits the appSettings section of web.config on disk: sets the value of the add element
        /// whose key matches, or appends a new add element when none does.
        /// </summary>
        public void SetConfigValue(string Key, string Value)
        {
            String configPath = Request.PhysicalApplicationPath + @"web.config"; ;
            XmlDocument docXML = new XmlDocument();
            // A null resolver stops XmlDocument from fetching external resources such as DTDs
            // while loading the file.
            docXML.XmlResolver = null;
            docXML.Load(configPath);
            XmlNode docElement = docXML.DocumentElement;
            Boolean FoundAttr = false;

            foreach (XmlNode node in docElement.ChildNodes)
            {
                if (node.Name == "appSettings")
                {
                    foreach (XmlNode chLd in node.ChildNodes)
                    {
                        if (chLd.Name == "add")
                        {
                            XmlAttribute nm = (XmlAttribute)chLd.Attributes.GetNamedItem("key");
                            // Only the first matching add element is updated; the break leaves the
                            // inner loop right after it.
                            if (nm.Value == Key)
                            {
                                XmlAttribute val = (XmlAttribute)chLd.Attributes.GetNamedItem("value");
                                val.Value = Value;
                                FoundAttr = true;
                                break;
                            }
                        }
                    }
                    // Runs per appSettings element found at the root, appending the key under it
                    // when no match was seen.
                    if (!FoundAttr)
                    {
                        XmlNode nd = docXML.CreateElement("add");
                        XmlAttribute attr = docXML.CreateAttribute("key");
                        attr.Value = Key;
                        nd.Attributes.Append(attr);
                        attr = docXML.CreateAttribute("value");
                        attr.Value = Value;
                        nd.Attributes.Append(attr);
                        node.AppendChild(nd);
                    }
                }
            }

            // Writes the whole document back; a change to web.config normally makes ASP.NET
            // restart the application, which also clears the cached models.
            docXML.Save(configPath);
        }

        /// <summary>
        /// Writes a tiny page whose script sets window.top.location, so the navigation replaces the
        /// topmost window even when this page is inside a frame.
        /// </summary>
        protected void writeClientRedirectScriptAndEndRequest(String toPage, params object[] pars)
        {
            // Formats only when arguments are given, so a target with literal braces and no
            // arguments is used unchanged.
            String txt = pars.Length == 0 ? toPage : String.Format(toPage, pars);

            Response.Write("<html><body><script language='javascript'>window.top.location.href='" + txt + "'</script></body></html>");
            Log.write(LogLevel.Messages, "Client redirect to {0}", txt);
            Response.End();
        }

        /// <summary>
        /// Reads the ReportsAcuracy attribute of the root configuration instance; Int16.Parse
        /// throws if the value is not a whole number from -32768 to 32767.
        /// </summary>
        protected int _getDefaultReportsAcuracy()
        {
            Belronor.WiFiOwl.Config.Attribute atr = this.Cfg.getRootInstance(this).getAttributes(this)["ReportsAcuracy"];
            Int16 acur = Int16.Parse(atr.Value);
            return acur;
        }
    }
}
