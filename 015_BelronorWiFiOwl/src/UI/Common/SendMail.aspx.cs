/*
 * Builds and sends e-mail with zipped attachments, either interactively to a support address or
 * unattended for scheduled reports and rescans. Page_Load picks a mode from request values, fills
 * the form from stored SMTP and message settings, and in the scheduled modes calls sendSchTask at
 * once; btnSend_Click serves the interactive path. Both paths validate the addresses and call
 * createMailMessages. It zips the file whose path is in txtfilepath, the cached MessageInfo
 * attachments and optionally the logs, then splits them by size. Settings come through the Cfg
 * model when the root instance loads, otherwise through direct SQL helpers keyed by a detected
 * table prefix.
 */
using System;
using System.Collections;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.EnterpriseServices;
using System.Reflection;
using System.Text;
using System.Net.Sockets;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.DataReceiver;
using System.Data.SqlClient;
using Belronor.WiFiOwl.Rules;
using Belronor.WiFiOwl.UI.Cfg;
using Belronor.WiFiOwl.UI.CommonCtrls;
using System.Net;
using System.Xml;
using System.Xml.XPath;

namespace Belronor.WiFiOwl.UI.Common
{
	/// <summary>
	/// This is a page, that uses for sending request to technical support
	/// </summary>
	public class SendMail : GenericPage
	{
        /// <summary>
        /// Names of the request values the page reads. P_status carries P_status_sent after a send
        /// succeeds, which makes the reloaded page show the confirmation panel instead of the form.
        /// </summary>
        public const string P_from = "_from";
        public const string P_to = "_mailto";
        public const string P_status = "_s";
        public const string P_status_sent = "sent";
        /// <summary>
        /// Holds the previous page's URL in base64; on the confirmation view it is decoded and used
        /// for the back link only when isWebLink accepts it.
        /// </summary>
        public const string P_prevpage = "_pp";
        public const string P_showheader = "_sh";
        public const string P_actid = "_actid";
        /// <summary>
        /// Subject, archive-extension and body overrides, used only by the scheduled modes;
        /// _archfrm is taken only if it contains no character that is invalid in a file name.
        /// </summary>
        public const string P_subj = "_subj";
        public const string P_archfrm = "_archfrm";
        public const string P_mess = "_mess";

        /// <summary>
        /// Controls bound from the page markup: ieSmtpServer edits the SmtpServer attributes, and
        /// ddlExt with txtExt picks the extension given to interactive archives.
        /// </summary>
        protected envelopeHeader hdr;
        protected BottomControl BottomControl;
        protected Panel divSent;
        protected Panel divPrepare;
        protected HtmlGenericControl divToolBar;
        protected TextBox txtFrom;
        protected TextBox txtTo;
        protected TextBox txtSubject;
        protected TextBox txtBody;
        protected Button btnSend;
        protected InstanceEditor ieSmtpServer;
        protected Label lblAttachments;
        protected CheckBox cbxSendLogs;
        protected ListBox lboxAttachments;
        protected CheckBox chkLimitSize;
        protected TextBox txtSizeLimit;
        protected HtmlAnchor aPrior;
        protected HtmlSelect ddlExt;
        protected HtmlInputText txtExt;

        public string Title = "Wifi-Owl | Send e-mail to Technical Support";
        /// <summary>
        /// Path of the file zipped as the main attachment. FileInfo sets it to the environment
        /// report and BtaskCustomReport to the rescan HTML report, so one of them must run before
        /// createMailMessages reads it.
        /// </summary>
        private string txtfilepath = "";
        /// <summary>
        /// Mode flags set in Page_Load from the _from value: scheduled report, scheduled rescan and
        /// saving a report; all false means a support request.
        /// </summary>
        private bool isSchRep = false;
        private bool isSchRN = false;
        private bool isSaveRep = false;

        /// <summary>
        /// For a scheduled rescan, the action id from the request and its LogAction. _writeErrLog
        /// may also create m_action for a scheduled report so that its failure can be recorded.
        /// </summary>
        private int action_id = 0;
        private LogAction m_action = null;

        /// <summary>
        /// arch_ext names the scheduled archives and can be replaced by _archfrm; attach_ext names
        /// the interactive archives and is reset from ddlExt in createMailMessages.
        /// </summary>
        private string arch_ext = "zip";
        private string attach_ext = "zippy";

        /// <summary>
        /// This class designed to store information about message body,  attachments and attachment file cleanup. The instance of this class can be passed from 
        /// another ASP.NET page using resource cache mechanism. 
        /// Typical Usage:
        /// <code>
        /// // --- Call this method to adding attachment to message info ---
        /// MessageInfo info = new MessageInfo();
        /// info.addAttachment(File.CreateText("somefile.txt").Name, "Some file title", true);
        /// // saving MessageInfo instance to cache resource
        /// string cacheKey = info.saveToCache();
        /// Response.Write("http://somedomain.com/sendmail.aspx?guid=" + cacheKey);
        /// </code>
        /// 
        /// <code>
        /// // --- Call this method to load message, stored in cache resource ---
        /// MessageInfo info = MessageInfo.loadFromCache(Request.QueryString["guid"]);
        /// </code>
        /// 
        /// </summary>
        public class MessageInfo
        {
            /// <summary>
            /// The instance of this class stands for description of attachment. To add this description
            /// to messageinfo instance, call addAttachment method
            /// </summary>
            internal class Attachment
            {
                /// <summary>
                /// Indicates, whether file should be deleted after it beeing attached to message
                /// </summary>
                public bool delete;
                /// <summary>
                /// Path to the attachment file
                /// </summary>
                public String filename;
                /// <summary>
                /// Title of attachment
                /// </summary>
                public String title;
            }

            /// <summary>
            /// Copied into the subject and body boxes only on the first, non-postback load.
            /// </summary>
            public String Subject = null;
            public String Body = null;
            /// <summary>
            /// Holds Attachment objects in the order added; createMailMessages zips them all into
            /// one archive, expanding a directory path into the files directly inside it.
            /// </summary>
            internal System.Collections.ArrayList Attachments = new System.Collections.ArrayList();

            /// <summary>
            /// Adds attachment to this message
            /// </summary>
            /// <param name="filename">Path to the attachment file</param>
            /// <param name="title">Title of attachment</param>
            /// <param name="deleteAfterSend">Indicates, whether file should be deleted after it beeing attached to message</param>
            public void addAttachment(string filename, string title, bool deleteAfterSend)
            {
                // No duplicate check is made, so the same path added twice appears twice in
                // Attachments.
                Attachment attachment = new Attachment();
                attachment.delete = deleteAfterSend;
                attachment.filename = filename;
                attachment.title = title;
                this.Attachments.Add(attachment);
            }

            /// <summary>
            /// Call this method to save message to application Cache
            /// </summary>
            /// <returns>Key for getting instance of this class from Application resource cache</returns>
            /// <remarks>MessageInfo instace will be avilable to load during 1 hour from SendMail pages client request.
            /// During this time, SendMail page will also look for attachment files and delete it, if were required 
            /// when first inmessage was constructed. Possible that this moment will be done by some other servlet which 
            /// have access to resource cache.</remarks>
            public string saveToCache()
            {
                // A fresh GUID string is the key, so two saves never share a key; the caller
                // passes it on as the guid query value that ThisMessageInfo reads.
                string key = Guid.NewGuid().ToString();
                // DateTime.MaxValue turns off absolute expiry and leaves the one-hour sliding
                // window. Each read through the cache restarts the hour, and an entry left unread
                // for an hour is dropped.
                System.Web.HttpRuntime.Cache.Add(key, this, null, DateTime.MaxValue, TimeSpan.FromHours(1), System.Web.Caching.CacheItemPriority.Normal, null);
                return key;
            }

            /// <summary>
            /// Call this method to get instance of this class from application cache
            /// </summary>
            /// <param name="key">Key of cache item</param>
            /// <returns>MessageInfo instance</returns>
            public static MessageInfo loadFromCache(string key)
            {
                // A missing, expired or differently typed entry yields null, which ThisMessageInfo
                // turns into an empty message.
                Object obj = System.Web.HttpRuntime.Cache.Get(key);
                return (MessageInfo) (obj as MessageInfo);
            }
        }


        /// <summary>
        /// Backing store for ThisMessageInfo, filled on first access and kept for the rest of the
        /// request.
        /// </summary>
        private MessageInfo m_mi = null;
		/// <summary>
		/// This is a property to access to mail message info. 
		/// MessageInfo instance is required to transfer to sendmail page all required info about message to deliver,
		/// including body, attachments and bind it to server resource to process file cleanup, if some of file attahced
		/// need to be deleted. It instanciates automatically, and if query string contains guid argument, it loads some previously
		/// saved message info.
		/// </summary>
		private MessageInfo ThisMessageInfo
		{
			get
			{
				// Loaded once per page instance. A guid that finds nothing in the cache, or no
				// guid at all, falls back to an empty MessageInfo, so callers never get null.
				if (m_mi == null)
				{
					if (Request.QueryString["guid"] != null) 
						m_mi = MessageInfo.loadFromCache(Request.QueryString["guid"]);
					if (m_mi == null) 
						m_mi = new MessageInfo();
				}
				return m_mi;
			}
		}

		// -- Cached attributes and instances ---
        private Instance m_emailMessage = null;
        /// <summary>
        /// m_smtp is set either when EMailMessage creates the server or on the first SmtpServer
        /// read.
        /// </summary>
        private Instance m_smtp = null;
        /// <summary>
        /// Per-request caches for IsDbValid, IsModelExists, getModelID and getDbPrefix. A page
        /// instance starts with them unset, so each request asks the database again.
        /// </summary>
        private bool m_dbValidChecked = false;
        private bool m_isDbValid = false;

        private bool m_isModelExists = false;
        private bool m_isModelExistsChecked = false;
        private int m_modelId = 0;
        private bool m_modelIdFound = false;
        private string m_dbPrefix = null;

        /// <summary>
		/// Returns instance of EMailMessage
		/// </summary>
		public Instance EMailMessage
		{
			get
			{
                Attributes atrs = null;
                // cls is the SmtpServer model class; its members drive both the default attributes
                // of a new server and the copy from the site settings below.
                ModelClass cls = Model.ModelClasses["SmtpServer"];

                // Get member instance
                if (m_emailMessage == null)
                {
                    // On first access the EMailMessage member is created under the root instance
                    // if the configuration lacks it. It gets an SmtpServer child with port 25 and
                    // authorization off, and m_smtp is set here so that SmtpServer need not look
                    // it up again.
                    Instance root = Cfg.getRootInstance(this);
                    ModelMember membr = root.Class.AllMembers["EMailMessage"];
                    m_emailMessage = Cfg.getMemberInstance(this, root, membr);
                    if (m_emailMessage == null)
                    {
                        m_emailMessage = Cfg.addMemberInstance(this, root, membr, Model.ModelClasses["EMailMessage"], null);
                        atrs = new Attributes(cls);
                        atrs.setValue("SmtpServerPort", "25");
                        atrs.setValue("SmtpServerAuthorization", "0");
                        m_smtp = Cfg.addMemberInstance(this, m_emailMessage, m_emailMessage.Class.AllMembers["SmtpServer"], atrs.Class, atrs);
                    }
                }

                // Runs on every read, not only the first: the SmtpServer child is fetched again
                // and, while its address is empty, filled from the site's server settings.
                Instance smtp = Cfg.getMemberInstance(this, m_emailMessage, Model.ModelClasses["EMailMessage"].AllMembersEx["SmtpServer"]);
                atrs = Cfg.getAttributes(this, smtp);
                if (atrs["SmtpServerAddress"].Value == null || string.Empty == atrs["SmtpServerAddress"].Value)
                {
                    // Copying mail settings from Site object
                    Instance[] sites = Cfg.getClassInstances(this, Model.ModelClasses["Site"], true);
                    // Only the first Site instance is consulted, so at least one must exist. Its
                    // SmtpServer values are copied only when it has an address; otherwise the
                    // empty settings stay as they are.
                    Instance siteSmtp = Cfg.getMemberInstance(this, sites[0], Model.ModelClasses["Site"].AllMembersEx["SmtpServer"]);
                    Attributes siteSmtpAtrs = Cfg.getAttributes(this, siteSmtp);
                    if (siteSmtpAtrs["SmtpServerAddress"].Value != null &&
                        string.Empty != siteSmtpAtrs["SmtpServerAddress"].Value)
                    {
                        // Copies every member of the SmtpServer class, so login, password, port
                        // and authorization follow the address. updateAttributes then saves them,
                        // and the next read finds the address filled and skips this block.
                        foreach (ModelMember member in cls.AllMembersEx)
                            atrs[member.Name].Value = siteSmtpAtrs[member.Name].Value;
                        bool updated;
                        Cfg.updateAttributes(this, smtp, atrs, out updated);
                    }
                }

				return m_emailMessage;
			}
		}

        /// <summary>
        /// Returns instance of Smtp server to which the connection will be established
        /// </summary>
        public Instance SmtpServer
        {
            // Resolved lazily through EMailMessage, which also makes sure the message and server
            // instances exist; when EMailMessage has just created them, the field is already set.
            get
            {
                // Get member instance?
                if (m_smtp == null)
                    m_smtp = Cfg.getMemberInstance(this, EMailMessage, EMailMessage.Class.AllMembers["SmtpServer"]);
                return m_smtp;
            }
        }



        private bool IsDbValid
        {
            get
            {
                // Checked once per page instance. A throwing lookup is logged and counts as
                // invalid, and so does a null root. True selects the Cfg model path throughout the
                // page; false selects the direct SQL helpers.
                if (!m_dbValidChecked)
                {
                    try 
                    {
                        Instance root = Cfg.getRootInstance(this);
                        m_isDbValid = root != null;
                    }
                    catch (Exception ex)
                    {
                        Log.writeFailed(LogLevel.ERROR, "Page has raised the exception : " + ex.ToString());
                    }
                    m_dbValidChecked = true;
                }
                return m_isDbValid;
            }
        }

        private string _SqlServer
        {
            get
            {
                // Not cached: each read runs the version query, and any failure yields a question
                // mark so FileInfo can still write its line.
                string result = "";

                try
                {
                    result = Db.executeString("SELECT @@VERSION");
                }
                catch (System.Exception)
                {
                    result = "?";
                }

                return result;
            }
        }

        private bool IsModelExists
        {
            get
            {
                // True when the database lists at least one model for this product. Like
                // IsDbValid, it is evaluated once, and an exception leaves it false.
                if (!m_isModelExistsChecked)
                {
                    try
                    {
                        ArrayList modelIds = Db.enumModels(Model.ProductName);
                        m_isModelExists = modelIds.Count > 0;
                    }
                    catch (Exception ex)
                    {
                        Log.writeFailed(LogLevel.ERROR, "Page has raised the exception : " + ex.ToString());
                    }
                    m_isModelExistsChecked = true;
                }
                return m_isModelExists;
            }
        }

        private int getModelID()
        {
            // Reads the highest-version row of the model table. The id is cached only on success,
            // so a failed lookup returns 0 and is retried on the next call. The return inside
            // using still runs the finally block, so Db.disconnect is called either way.
            if (!m_modelIdFound)
            {
                try
                {
                    // getDbPrefix is evaluated while the query text is built, so its own
                    // Db.disconnect finishes before executeReader opens this reader.
                    string strSQLquery = String.Format("SELECT TOP 1 * FROM {0}_model ORDER BY version DESC", getDbPrefix());

                    using (SqlDataReader reader = Db.executeReader(strSQLquery))
                    {
                        reader.Read();
                        m_modelId = reader.GetInt32(reader.GetOrdinal("id"));
                        m_modelIdFound = true;
                        return m_modelId;
                    }
                }
                catch (System.Exception)
                {
                    return m_modelId = 0;
                }
                finally
                {
                    Db.disconnect();
                }
            }
            else
                return m_modelId;
        }

        private int getInstanceClassId(string instanceName)
        {
            int id = 0;
            try
            {
                // getModelID is evaluated as an argument before executeReader runs, so its
                // disconnect happens before this reader opens. With no matching row, Read returns
                // false and GetInt32 throws on the empty reader; the catch turns that into 0, the
                // not-found value.
                string strSQLquery = String.Format("SELECT * FROM {0}_class WHERE modelId = @0 and [name]=@1", getDbPrefix());
                
                using (SqlDataReader reader = Db.executeReader(strSQLquery, getModelID(), instanceName))
                {
                    reader.Read();
                    id = reader.GetInt32(reader.GetOrdinal("id"));
                }
            }
            catch (System.Exception)
            {
                id = 0;
            }
            finally
            {
                Db.disconnect();
            }
            return id;
        }

        private int getRootInstanceId(string instanceName)
        {
            int id = 0;
            try
            {
                // A root instance is the instance of the named class with no owner. If the class
                // id resolves to 0 the query finds nothing and 0 is returned; when several rows
                // match, whichever the server returns first is used.
                string strSQLquery = String.Format("SELECT * FROM {0}_instance WHERE classId=@0 and ownerId is NULL", getDbPrefix());

                using (SqlDataReader reader = Db.executeReader(strSQLquery, getInstanceClassId(instanceName)))
                {
                    reader.Read();
                    id = reader.GetInt32(reader.GetOrdinal("id"));
                }
            }
            catch (System.Exception)
            {
                id = 0;
            }
            finally
            {
                Db.disconnect();
            }
            return id;
        }

        private string getInstanceTable(string instanceName)
        {
            string tableName = null;
            try
            {
                // Same class lookup as getInstanceClassId, but it returns the tableName column,
                // the table that holds this class's attribute rows; it returns null when the class
                // is not found.
                string strSQLquery = String.Format("SELECT * FROM {0}_class WHERE modelId = @0 and [name]=@1", getDbPrefix());

                using (SqlDataReader reader = Db.executeReader(strSQLquery, getModelID(), instanceName))
                {
                    reader.Read();
                    tableName = reader.GetString(reader.GetOrdinal("tableName"));
                }
            }
            catch (System.Exception)
            {
                tableName = null;
            }
            finally
            {
                Db.disconnect();
            }
            return tableName;
        }

        private int getMemberId(int ownerClsId, string member)
        {
            int mbrId = 0;
            try
            {
                // Resolves a member by owner class id and name; it returns 0 when the member is
                // absent, which the callers treat as not found.
                string strSQLquery = String.Format("SELECT * FROM {0}_member WHERE ownerClassId = @0 and [name]=@1", getDbPrefix());
                
                using (SqlDataReader reader = Db.executeReader(strSQLquery, ownerClsId, member))
                {
                    reader.Read();
                    mbrId = reader.GetInt32(reader.GetOrdinal("id"));
                }
            }
            catch (System.Exception)
            {
                mbrId = 0;
            }
            finally
            {
                Db.disconnect();
            }
            return mbrId;
        }

        private int getMemberInstanceId(string ownerName, int ownerClsId, int ownerId, string member)
        {
            int mbrId = 0;
            int instanceId = 0;
            // An ownerId of 0 means the owner is the root instance of ownerName, found by
            // getRootInstanceId. EmailId passes 0 for the Organization root, while SmtpServerId
            // passes the EMailMessage id it found.
            int ownerInstanceId = ownerId;
            if (ownerInstanceId == 0)
            {
                ownerInstanceId = this.getRootInstanceId(ownerName);
            }
            try
            {
                // The instance row is matched by member and owner, so the result is the child
                // stored in that member slot; any missing link in the chain ends in 0.
                mbrId = this.getMemberId(ownerClsId, member);
                string strSQLquery = string.Format("SELECT * FROM {0}_instance where memberId = @0 and ownerId = @1", this.getDbPrefix());
                using (SqlDataReader reader = this.Db.executeReader(strSQLquery, mbrId, ownerInstanceId))
                {
                    reader.Read();
                    instanceId = reader.GetInt32(reader.GetOrdinal("id"));
                }
            }
            catch (Exception)
            {
                instanceId = 0;
            }
            finally
            {
                this.Db.disconnect();
            }
            return instanceId;
        }

        private bool isMemberExists(string ownerName, int ownerClsId, int ownerId, string member)
        {
            bool is_exists = false;
            // True exactly when getMemberInstanceId finds a non-zero id, since 0 is the not-found
            // value throughout these helpers.
            int id = getMemberInstanceId(ownerName, ownerClsId, ownerId, member);
            if (id != 0)
                is_exists = true;
 
            return is_exists;
        }
        
        protected Attributes getAttributesNoModel(string instanceName, int instanceId)
        {
            try
            {
                // Reads one instance's attribute row straight from its class table and wraps it in
                // Attributes built from the model class of the same name. There is no catch here,
                // so a failed lookup reaches the caller after Db.disconnect runs.
                string strSQLquery = "SELECT * FROM [{0}] WHERE instanceId = @0";
                strSQLquery = String.Format(strSQLquery, getInstanceTable(instanceName));
                using (SqlDataReader reader = Db.executeReader(strSQLquery, instanceId))
                {
                    reader.Read();
                    return new Attributes(Model.ModelClasses[instanceName], reader);
                }
            }
            finally
            {
                Db.disconnect();
            }
        }

        private int EmailId
        {
            get
            {
                // Re-queried on every read: each access repeats the model, class, root and member
                // lookups, so Page_Load and btnSend_Click each make several round trips through
                // it.
                return getMemberInstanceId("Organization", getInstanceClassId("Organization"), 0, "EMailMessage");
            }
        }

        private bool IsEmailExists
        {
            get
            {
                return isMemberExists("Organization", getInstanceClassId("Organization"), 0, "EMailMessage");
            }
        }

        private int SmtpServerId
        {
            get
            {
                // Uses EmailId as the owner, so it yields 0 whenever the EMailMessage instance is
                // missing.
                return getMemberInstanceId("EMailMessage", getInstanceClassId("EMailMessage"), EmailId, "SmtpServer");
            }
        }

        private void attrUpdate(Attributes attrs, string instanceName, int instanceId)
        {
            try
            {
                // Writes the given attributes to one instance's row with a single parameterized
                // UPDATE, bypassing the Cfg model. Parameter @0 holds instanceId and each column
                // takes the next index: for From and SizeLimit the clause becomes [From]=@1,
                // [SizeLimit]=@2, with Params holding id, from and limit.
                string tableName = getInstanceTable(instanceName);
                ModelClass cls = Model.ModelClasses[instanceName];
                ArrayList Params = new ArrayList();
                Params.Add(instanceId);
                string sql = "";

                // Members are processed in the order orderMembers returns, which fixes the order
                // of both the SET clause and Params so that names and indices stay aligned.
                ArrayList members = Belronor.WiFiOwl.Utils.Model.orderMembers(cls.AllMembers);

                foreach (ModelMember member in members)
                {
                    Belronor.WiFiOwl.Config.Attribute attr = attrs[member];

                    // Members absent from attrs are left untouched. A present attribute with a
                    // null value is written as NULL and takes no parameter index.
                    if (attr != null)
                    {
                        if (attr.Value != null)
                        {
                            // The index is Params.Count before the value is added, which is why
                            // the Add in the switch must follow this line.
                            Belronor.WiFiOwl.Utils.Str.concat(ref sql, string.Format("[{0}]=@{1}", member.Name, Params.Count), ", ");

                            switch (member.MemberType)
                            {
                                case Belronor.WiFiOwl.Model.Type.@string:
                                    // Storage-protected strings are stored encrypted by
                                    // SimpleCipher. Other values are converted from their string
                                    // form, with dates and floats parsed in the invariant culture.
                                    if (member.IsStorageProtected)
                                        Params.Add(Belronor.WiFiOwl.CommonTools.SimpleCipher.Instance.encrypt(attr.Value));
                                    else
                                        Params.Add(attr.Value);
                                    break;
                                case Belronor.WiFiOwl.Model.Type.@char:
                                    Params.Add(Convert.ToInt16(attr.Value));
                                    break;
                                case Belronor.WiFiOwl.Model.Type.datetime:
                                    Params.Add(Convert.ToDateTime(attr.Value, System.Globalization.CultureInfo.InvariantCulture));
                                    break;
                                case Belronor.WiFiOwl.Model.Type.@int:
                                    Params.Add(Convert.ToInt32(attr.Value));
                                    break;
                                case Belronor.WiFiOwl.Model.Type.tinyint:
                                    Params.Add(Convert.ToByte(attr.Value));
                                    break;
                                case Belronor.WiFiOwl.Model.Type.smallint:
                                    Params.Add(Convert.ToInt16(attr.Value));
                                    break;
                                case Belronor.WiFiOwl.Model.Type.bigint:
                                    Params.Add(Convert.ToInt64(attr.Value));
                                    break;
                                case Belronor.WiFiOwl.Model.Type.@float:
                                    Params.Add(Convert.ToDouble(attr.Value, System.Globalization.CultureInfo.InvariantCulture));
                                    break;
                                default:
                                    // A member type outside this list aborts the whole update
                                    // before any SQL runs.
                                    throw new GenericException("Unknown primitive type {0}", member.MemberTypeToString);
                            }
                        }
                        else
                            Belronor.WiFiOwl.Utils.Str.concat(ref sql, string.Format("[{0}]=NULL", member.Name), ", ");
                    }
                }

                // The batch updates the row, then selects a success flag and the updated row. The
                // reader is opened and disposed without being read, so only the UPDATE has an
                // effect here.
                string strSQLquery = "" +
                                                @"
				                    UPDATE [{0}] SET {1} WHERE instanceId=@0;
                                    SELECT 1 as success;
				                    SELECT instanceId as Id, * FROM [{0}] g WHERE instanceId=@0;";
                strSQLquery = String.Format(strSQLquery, tableName, sql);
                using (SqlDataReader reader = Db.executeReader(strSQLquery, Params.ToArray()))
                {
                }
            }
            finally
            {
                Db.disconnect();
            }
        }

        private void attrSetDefault(string instanceName, int instanceId)
        {
            try
            {
                // Resets every primitive member of the instance to its model default, building the
                // SET clause the same way as attrUpdate. addEmailInstance calls it right after
                // inserting bare rows, so the new rows get usable values.
                string tableName = getInstanceTable(instanceName);
                ModelClass cls = Model.ModelClasses[instanceName];
                ArrayList Params = new ArrayList();
                Params.Add(instanceId);
                string sql = "";

                ArrayList members = Belronor.WiFiOwl.Utils.Model.orderMembers(cls.AllMembers);

                foreach (ModelMember member in members)
                {
                    // Members that are not primitive take no part in the clause, so the parameter
                    // indices count only primitive columns.
                    if (member.IsPrimitive)
                    {
                        Belronor.WiFiOwl.Utils.Str.concat(ref sql, string.Format("[{0}]=@{1}", member.Name, Params.Count), ", ");

                        switch (member.MemberType)
                        {
                            case Belronor.WiFiOwl.Model.Type.@string:
                                Params.Add(member.DefaultValue);
                                break;
                            case Belronor.WiFiOwl.Model.Type.@char:
                                Params.Add(Convert.ToInt16(member.DefaultValue));
                                break;
                            case Belronor.WiFiOwl.Model.Type.datetime:
                                Params.Add(Convert.ToDateTime(member.DefaultValue, System.Globalization.CultureInfo.InvariantCulture));
                                break;
                            case Belronor.WiFiOwl.Model.Type.@int:
                                Params.Add(Convert.ToInt32(member.DefaultValue));
                                break;
                            case Belronor.WiFiOwl.Model.Type.tinyint:
                                Params.Add(Convert.ToByte(member.DefaultValue));
                                break;
                            case Belronor.WiFiOwl.Model.Type.smallint:
                                Params.Add(Convert.ToInt16(member.DefaultValue));
                                break;
                            case Belronor.WiFiOwl.Model.Type.bigint:
                                Params.Add(Convert.ToInt64(member.DefaultValue));
                                break;
                            case Belronor.WiFiOwl.Model.Type.@float:
                                Params.Add(Convert.ToDouble(member.DefaultValue, System.Globalization.CultureInfo.InvariantCulture));
                                break;
                            default:
                                throw new GenericException("Unknown primitive type {0}", member.MemberTypeToString);
                        }
                    }
                }

                string strSQLquery = "" +
                                                @"
				                    UPDATE [{0}] SET {1} WHERE instanceId=@0;
                                    SELECT 1 as success;
				                    SELECT instanceId as Id, * FROM [{0}] g WHERE instanceId=@0;";
                strSQLquery = String.Format(strSQLquery, tableName, sql);
                using (SqlDataReader reader = Db.executeReader(strSQLquery, Params.ToArray()))
                {
                }
            }
            finally
            {
                Db.disconnect();
            }
        }

        private void addEmailInstance()
        {
            // Creates the EMailMessage instance under the Organization root and the SmtpServer
            // instance under it directly in SQL. Page_Load uses it when the model tables exist but
            // the Cfg root cannot be loaded.
            int ownerId = getRootInstanceId("Organization");
            int memberId = getMemberId(getInstanceClassId("Organization"), "EMailMessage");
            int classId = getInstanceClassId("EMailMessage");
            // Each batch inserts the generic instance row with a new GUID and takes its identity.
            // It then inserts a matching row holding only instanceId into the class's attribute
            // table through dynamic SQL, and returns the new id.
            string strSQLquery = 
            String.Format(
                            @"
			                            INSERT INTO [{0}_instance](ownerId, classId, memberId, guid, agential)
				                            VALUES(@0, @1, @2, newid(), 0);

			                            DECLARE @instanceId int;
			                            SELECT @instanceId=@@IDENTITY;

			                            EXEC(N'INSERT INTO [{1}](instanceId) VALUES('+ @instanceId + N')');
			                            SELECT @instanceId"
                        , this.getDbPrefix(), this.getInstanceTable("EMailMessage"));
            
            // ownerId is reassigned to the new EMailMessage id so the SmtpServer insert below is
            // owned by it; SmtpServerId later follows this link.
            int instanceId = ownerId = Db.executeInt(strSQLquery, ownerId, classId, memberId);
            attrSetDefault("EMailMessage", instanceId);

            memberId = getMemberId(getInstanceClassId("EMailMessage"), "SmtpServer");
            classId = getInstanceClassId("SmtpServer");
            strSQLquery =
            String.Format(
                            @"
			                            INSERT INTO [{0}_instance](ownerId, classId, memberId, guid, agential)
				                            VALUES(@0, @1, @2, newid(), 0);

			                            DECLARE @instanceId int;
			                            SELECT @instanceId=@@IDENTITY;

			                            EXEC(N'INSERT INTO [{1}](instanceId) VALUES('+ @instanceId + N')');
			                            SELECT @instanceId"
                        , this.getDbPrefix(), this.getInstanceTable("SmtpServer"));

            // Defaults are applied after each insert because the attribute row is created with
            // only instanceId set.
            instanceId = Db.executeInt(strSQLquery, ownerId, classId, memberId);

            attrSetDefault("SmtpServer", instanceId);
        }

        private string getDbPrefix()
        {
	        // Decided once per page instance. If any database object name, compared in lower case,
	        // starts with the first literal prefix, that prefix is used; otherwise the second one
	        // is. Every SQL helper builds its table names from the result, such as the prefix
	        // followed by _model or _instance.
	        if (m_dbPrefix == null)
	        {
		        try
			    {
                    string strSQLquery = "SELECT COUNT(*) AS cnt FROM sysobjects WHERE LOWER(name) LIKE 'drwifi%'";
                    SqlCommand SQLcommand = Db.createCommandEx(strSQLquery);
                    // ExecuteScalar returns the COUNT as an int. An exception here is not caught
                    // and leaves m_dbPrefix null, so the next call tries again.
                    int objectCount = (int)SQLcommand.ExecuteScalar();
			
				    if (objectCount > 0)
				    {
				        m_dbPrefix = "drwifi";
				        return m_dbPrefix;
                    }
				    m_dbPrefix = "belronor";
				    return m_dbPrefix;
			    }
			    finally
			    {
				    Db.disconnect();
			    }
	        }
	        else
				return m_dbPrefix;
        }
        #region Page_user_event_handlers

        /// <summary>
        /// loading page ( start page loading)
        /// </summary>
        /// <param name="sender">object which runs the event</param>
        /// <param name="e">event params</param>
        private void Page_Load(object sender, System.EventArgs e)
        {
            int logId;
            // Handles three request kinds in turn: an error report posted as hHtml, the
            // confirmation after a send, and the normal form, which in the scheduled modes also
            // sends at once. Any exception is logged and rethrown, so writeOk runs only on
            // success.
            Log.writeStart(out logId, LogLevel.TRACE, "Start Page loading...");
            try
            {
                // Initialize from configuration
                chkLimitSize.Attributes.Add("onclick", "txtSizeLimit.disabled=!this.checked;");
                // Header and footer are shown unless _sh is given. Its value goes through
                // Convert.ToBoolean, so true or false in any letter case is accepted, and other
                // text throws into the outer catch.
                bool isShowHeader = true;
                if (Request.QueryString[P_showheader] != null)
                {
                    isShowHeader = System.Convert.ToBoolean(Request.QueryString[P_showheader]);
                }
                (hdr as UI.CommonCtrls.envelopeHeader).Visible = BottomControl.Visible = isShowHeader;
                // A posted hHtml field carries an error page. It is saved as page.htm in a temp
                // folder, the system errors are dumped to the log, and redirectToSendMail is
                // called with a subject, that file and its title.
                if (!Str.isEmpty(Request.Form["hHtml"]))
                {
                    // This mode, from error.aspx
                    // Request sent by error.aspx.cs
                    string pagePath = TechSupport.createTempFilesDir();

                    StreamWriter writer = File.CreateText(pagePath + "page.htm");
                    writer.Write(Request.Form["hHtml"]);
                    writer.Close();

                    TechSupport.dumpErrorsToLogFile();
                    Log.write(LogLevel.ERROR, "System Event Log added to event.log file");

                    redirectToSendMail("Error report", pagePath + "page.htm", "Error page", true);
                    // We wont return from redirect,
                }
                // The confirmation view hides the form and the toolbar. The back link is set only
                // if _pp decodes from base64 to a link that isWebLink accepts; any decoding error
                // leaves the link unchanged.
                if (Request[P_status] == P_status_sent)
                {
                    divSent.Visible = true;
                    divPrepare.Visible = false;
                    // no need in tool bar
                    divToolBar.Visible = false;
                    if (Request.QueryString[P_prevpage] != null)
                    {
                        try
                        {
                            string priorUrl = Belronor.WiFiOwl.Utils.Str.fromBase64(Request.QueryString[P_prevpage]);
                            if (isWebLink(priorUrl))
                                aPrior.HRef = priorUrl;
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    Attributes cfgAtrs;

                    // With a loadable root, the settings come from the Cfg model. Otherwise, if
                    // the model tables exist, the EMailMessage rows are created when missing and
                    // read through direct SQL. If neither holds, the From and size fields keep
                    // their markup values.
                    if (IsDbValid)
                    {
                        cfgAtrs = Cfg.getAttributes(this, this.EMailMessage);
                        if (!IsPostBack)
                        {
                            this.txtFrom.Text = cfgAtrs.getValue("From");
                            // SizeLimit is stored in kilobytes, with 0 meaning no limit, and
                            // Convert.ToInt32 turns a null value into 0. A stored 50 checks the
                            // box, enables the field and shows 50.
                            int sl = System.Convert.ToInt32(cfgAtrs.getValue("SizeLimit"));
                            this.chkLimitSize.Checked = this.txtSizeLimit.Enabled = sl > 0;
                            if (sl > 0)
                                this.txtSizeLimit.Text = sl.ToString();
                        }
                    }
                    else if (IsModelExists)
                    {                                  
                        if (!IsEmailExists)
                            addEmailInstance();
                        cfgAtrs = getAttributesNoModel("EMailMessage", EmailId);
                        if (!IsPostBack)
                        {
                            this.txtFrom.Text = cfgAtrs.getValue("From");
                            int sl = System.Convert.ToInt32(cfgAtrs.getValue("SizeLimit"));
                            this.chkLimitSize.Checked = this.txtSizeLimit.Enabled = sl > 0;
                            if (sl > 0)
                                this.txtSizeLimit.Text = sl.ToString();
                        }
                    }

                    // save_report lets the user edit the recipient and never attaches logs. The
                    // scheduled modes take the recipient from _mailto. Anything else addresses the
                    // fixed recipient from MailTechSupport_To and locks the field.
                    if (Request[P_from] != null && Request[P_from] == "save_report")
                    {
                        Title = "Wifi-Owl | Send report by e-mail";
                        this.txtTo.Enabled = true;
                        this.cbxSendLogs.Visible = false;
                        cbxSendLogs.Checked = false;
                        isSaveRep = true;

                        if (!IsPostBack)
                        {
                            this.ddlExt.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        // A scheduled _from value without _mailto falls through to the support
                        // branch below.
                        if (Request[P_to] != null && Request[P_from] == "scheduled_report")
                        {
                            this.txtTo.Text = Request[P_to].ToString();
                            this.cbxSendLogs.Visible = false;
                            cbxSendLogs.Checked = false;
                            isSchRep = true;
                        }
                        else if (Request[P_to] != null && Request[P_from] == "scheduled_rescan")
                        {
                            this.txtTo.Text = Request[P_to].ToString();
                            this.cbxSendLogs.Visible = false;
                            cbxSendLogs.Checked = false;
                            isSchRN = true;
                        }
                        else
                        {
                            this.lblAttachments.Visible = true;
                            this.lboxAttachments.Visible = true;

                            this.txtTo.Enabled = false;
                            this.txtTo.Text = ConfigurationSettings.AppSettings["MailTechSupport_To"];

                            cbxSendLogs.Visible = true;
                        }
                    }

                    // Only the first load copies the MessageInfo text and attachment titles, so
                    // postbacks keep what the user typed; the extension box starts as zippy.
                    if (!IsPostBack)
                    {
                        this.txtSubject.Text = ThisMessageInfo.Subject;
                        this.txtBody.Text = ThisMessageInfo.Body;
                        foreach (MessageInfo.Attachment attac in ThisMessageInfo.Attachments)
                            this.lboxAttachments.Items.Add(attac.title);

                        this.txtExt.Value = "zippy";
                    }

                    // SMTP server parameters
                    this.ieSmtpServer.IsClassChangable = false;
                    // The SMTP editor is bound to the stored instance when the Cfg model is
                    // usable. In the SQL fallback it gets a detached Attributes set, which
                    // btnSend_Click later writes back with attrUpdate.
                    this.ieSmtpServer.IsEdit = IsDbValid;
                    if (IsDbValid)
                    {
                        this.ieSmtpServer.Instance = this.SmtpServer;
                        Cfg.getAttributes(this, this.SmtpServer);
                    }
                    else if (IsModelExists && IsEmailExists)
                    {
                        this.ieSmtpServer.IsEdit = true;
                        this.ieSmtpServer.Attrs = getAttributesNoModel("SmtpServer", SmtpServerId);
                    }
                    this.ieSmtpServer.Ctx = this;
                    this.ieSmtpServer.BaseCls = this.ieSmtpServer.MbrCls = Model.ModelClasses["SmtpServer"];
                }

                // Scheduled modes send during page load, with no button press. The rescan mode
                // first takes its subject, body and action from the request; without _subj the
                // subject gets the current time in day-month-year_hour-minute-second form.
                if (isSchRep || isSchRN)
                {
                    if (Request[P_archfrm] != null && Request[P_archfrm] != string.Empty
                        && Request[P_archfrm].IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                    {
                        arch_ext = Request[P_archfrm];
                    }

                    if (isSchRN)
                    {
                        if (Request[P_subj] != null && Request[P_subj] != string.Empty)
                        {
                            this.txtSubject.Text = Request[P_subj];
                        }
                        else
                        {
                            this.txtSubject.Text = "Wifi-Owl Scheduled rescan network: " + DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss");
                        }

                        if (Request[P_mess] != null)
                        {
                            this.txtBody.Text = Request[P_mess];
                        }

                        // _actid must be an integer. m_action is the action that sendSchTask marks
                        // when sending fails.
                        action_id = System.Convert.ToInt32(Request[P_actid].ToString());
                        m_action = this.BTasks.getAction(action_id);
                    }  

                    sendSchTask();
                }
            }
            catch (Exception ex)
            {
                Log.writeFailed(LogLevel.ERROR, "Page failed with the exception : " + ex.ToString());
                throw;
            }
            Log.writeOk(logId, LogLevel.TRACE, "End Page loading.");
        }

        /// <summary>
        /// Returns true if the link is relative or uses the http or https scheme
        /// </summary>
        private static bool isWebLink(string url)
        {
            if (url == null)
                return false;
            int end = url.IndexOfAny(new char[] { '/', '\\', '?', '#' });
            string head = end < 0 ? url : url.Substring(0, end);
            int colon = head.IndexOf(':');
            if (colon < 0)
                return true;
            string scheme = head.Substring(0, colon).Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
            return scheme == "http" || scheme == "https";
        }

        private string GetReportPageContent(string filename)
        {
            // Downloads the bytes at filename with WebClient and decodes them as ASCII, so any
            // byte above 127 becomes a question mark.
            WebClient adr = new WebClient();
            byte[] PageBuffer = adr.DownloadData(filename);
            string PageContent = System.Text.Encoding.ASCII.GetString(PageBuffer);
            return PageContent;
        }

        /// <summary>
        /// Init generix component . Required for VS .NET desigener support.
        /// call InitializeComponent
        /// </summary>
        /// <param name="e">event params</param>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // Handlers are wired before base.OnInit runs, so Page_Load and the send button's click
            // are connected before the page raises its Init and later Load events.
            base.OnInit(e);
        }

        /// <summary>
        /// Register event hadlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        /// <summary>
        /// Creating mail messages to send. This message will surely be delivered,
        /// to sevral messages if size limit was specified. 
        /// </summary>
        /// <param name="from">Email to send as from</param>
        /// <param name="to">Email to send to. In current implementation can accept only 1 email</param>
        /// <param name="subject"></param>
        /// <param name="sizeLimit">Size in bytes of message files to attach. If 0 specified, no limit checking be done</param>
        /// <returns>ArrayList of System.Web.Mail.MailMessage objects</returns>
        private System.Collections.ArrayList createMailMessages(string from, string to, string subject, long sizeLimit)
        {

            // sizeLimit arrives in bytes and becomes a budget for raw attachment data. For
            // example, 100 KB is 102400; minus 3072 overhead gives 99328; minus 260 characters of
            // body, subject and addresses gives 99068. Times 0.9 that is 89161.2, and times 3/4
            // for base64 growth 66870.9, which Convert.ToUInt32 rounds to 66871.
            if (sizeLimit != 0)
            {
                sizeLimit -= 3 * 1024; //3Kb - average message overhead
                sizeLimit -= txtBody.Text.Length + subject.Length + from.Length + to.Length;
                sizeLimit = Convert.ToUInt32((sizeLimit * 0.9) * 3 / 4);                           // 3/4 - base64 conversion; 0.9 - entropy
            }

            // A budget under 1 KB after the deductions is refused with a SoftException. A limit of
            // 0 skips all of this and means one unsplit message.
            if (sizeLimit < 1024 && sizeLimit != 0)
            {
                throw new SoftException("Size limit is too small. Unable to split this mail into the parts.");
            }

            ArrayList Results = new ArrayList();
            string OutPath = TechSupport.createTempFilesDir();

            //packing files
            if (!isSchRep && !isSchRN)
            {
                // Interactive modes choose the archive extension from the list: zip, zippy, or the
                // user's text when it is non-empty and has no invalid file-name character.
                // Otherwise attach_ext keeps its current value.
                switch (ddlExt.SelectedIndex)
                {
                    case 0:
                        // zip
                        attach_ext = "zip";
                        break;
                    case 1:
                        // zippy
                        attach_ext = "zippy";
                        break;
                    case 2:
                        // other
                        if ((txtExt.Value != null) && (txtExt.Value != string.Empty)
                            && (txtExt.Value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0))
                            attach_ext = txtExt.Value;
                        break;
                    default:
                        attach_ext = "zippy";
                        break;
                }
            }
            // The environment report in txtfilepath is zipped as sysinfo only for support
            // requests. In the rescan mode txtfilepath holds the HTML report instead, which goes
            // into an archive named report with the request's archive extension.
            if (!isSchRep && !isSchRN && !isSaveRep)
            {
                ZipHelper zipSysInfo = new ZipHelper();

                zipSysInfo.addEntry(txtfilepath);
                Results.AddRange(
                    zipSysInfo.compressTo(OutPath + "sysinfo." + attach_ext, sizeLimit));
            }
            if (isSchRN)
            {
                ZipHelper zipRn = new ZipHelper();

                zipRn.addEntry(txtfilepath);
                Results.AddRange(
                    zipRn.compressTo(OutPath + "report." + arch_ext, sizeLimit));
            }

            // All MessageInfo attachments share one archive, and a directory contributes only the
            // files directly inside it, not its subfolders. Scheduled reports name this archive
            // report; other modes name it attachments.
            if (ThisMessageInfo.Attachments.Count > 0)
            {
                ZipHelper zipAttachments = new ZipHelper();
                foreach (MessageInfo.Attachment attac in ThisMessageInfo.Attachments)
                    if (Directory.Exists(attac.filename))
                    {
                        string[] files = Directory.GetFiles(attac.filename);
                        foreach (string filename in files)
                            zipAttachments.addEntry(filename);
                    }
                    else
                        zipAttachments.addEntry(attac.filename);

                if (isSchRep)
                {
                    Results.AddRange(
                        zipAttachments.compressTo(OutPath + "report." + arch_ext, sizeLimit));
                }
                else
                {
                    Results.AddRange(
                        zipAttachments.compressTo(OutPath + "attachments." + attach_ext, sizeLimit));
                }
            }

            // Logs are packed by the agent manager only when the box is checked; the scheduled and
            // save-report modes always clear it in Page_Load.
            if (cbxSendLogs.Checked)
            {
                ZipHelper zipLogs = new ZipHelper();
                Belronor.WiFiOwl.Agent.Manager.packLogs(zipLogs);
                Results.AddRange(zipLogs.compressTo(OutPath + "logs." + attach_ext, sizeLimit));
            }

            //splitting the zip
            ArrayList Packs = null;

            // compressTo receives the same byte budget. constructPacks groups the resulting files
            // into lists, and each list becomes one message; without a limit, all files form a
            // single pack.
            if (sizeLimit > 0)
                Packs = Algorithm.constructPacks(Results, sizeLimit);
            else
            {
                Packs = new ArrayList();
                Packs.Add(Results);
            }

            //creating the messages
            ArrayList messages = new ArrayList();
            // Several packs give numbered subjects such as Report (part 2 of 3), while a single
            // pack keeps the subject unchanged. Every part repeats the same body text.
            if (Packs.Count > 1)
            {
                for (int i = 0; i < Packs.Count; i++)
                {
                    System.Web.Mail.MailMessage mail = new System.Web.Mail.MailMessage();
                    mail.Subject = subject + String.Format(" (part {0} of {1})", i + 1, Packs.Count);
                    messages.Add(mail);

                    if (Packs.Count > 0)
                    {
                        foreach (ZipHelper.ZippedFile file in (Packs[i] as ArrayList))
                        {
                            mail.Attachments.Add(
                                new System.Web.Mail.MailAttachment(file.FilePath));
                        }
                    }
                }
            }
            else
            {
                System.Web.Mail.MailMessage mail = new System.Web.Mail.MailMessage();
                mail.Subject = subject;
                messages.Add(mail);

                if (Packs.Count > 0)
                {
                    foreach (ZipHelper.ZippedFile file in (Packs[0] as ArrayList))
                    {
                        mail.Attachments.Add(
                            new System.Web.Mail.MailAttachment(file.FilePath));
                    }
                }
            }

            Attributes cfgAtts = null;

            // Scheduled modes read the stored SMTP settings; interactive modes read the editor's
            // values as submitted.
            if (isSchRep || isSchRN)
            {
                if (IsDbValid)
                {
                    cfgAtts = Cfg.getAttributes(this, this.SmtpServer);
                }
            }
            else
                cfgAtts = this.ieSmtpServer.getAttributes();

            foreach (System.Web.Mail.MailMessage message in messages)
            {
                // Authentication fields are added only when SmtpServerAuthorization is the string
                // 1. The port, recipient, sender and plain-text body are set on every message.
                if (cfgAtts.getValue("SmtpServerAuthorization") == "1")
                {
                    message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", @"1");
                    message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername",
                        cfgAtts.getValue("SmtpServerLogin"));
                    message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword",
                        cfgAtts.getValue("SmtpServerPassword"));
                }
                message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", cfgAtts.getValue("SmtpServerPort"));
                message.To = to;
                message.From = from;
                message.BodyFormat = System.Web.Mail.MailFormat.Text;
                message.Body = this.txtBody.Text;
            }

            // SmtpMail.SmtpServer is a static setting, so the address set here applies to every
            // later SmtpMail.Send in the process until it is changed.
            System.Web.Mail.SmtpMail.SmtpServer = cfgAtts.getValue("SmtpServerAddress");

            return messages;
        }

        /// <summary>
        /// This function checks that all required email member values are correct
        /// </summary>
        private void checkParameters()
        {
            Attributes cfgAtts = null;

            // Uses the same settings source as createMailMessages. It throws GenericException for
            // an empty address and, when authorization is 1, for an empty login or password,
            // checked in that order.
            if (isSchRep || isSchRN)
            {
                if (IsDbValid)
                {
                    cfgAtts = Cfg.getAttributes(this, this.SmtpServer);
                }
            }
            else
                cfgAtts = this.ieSmtpServer.getAttributes();
            
            if (cfgAtts.getValue("SmtpServerAddress") == null || cfgAtts.getValue("SmtpServerAddress") == String.Empty)
            {
                throw new GenericException("Server address is empty");
            }
            if (cfgAtts.getValue("SmtpServerAuthorization") == "1")
            {
                if (cfgAtts.getValue("SmtpServerLogin") == null || cfgAtts.getValue("SmtpServerLogin") == String.Empty)
                {
                    throw new GenericException("You must enter user login for server authorization");
                }
            }
            if (cfgAtts.getValue("SmtpServerAuthorization") == "1")
            {
                if (cfgAtts.getValue("SmtpServerPassword") == null || cfgAtts.getValue("SmtpServerPassword") == String.Empty)
                {
                    throw new GenericException("You must enter user password for server authorization");
                }
            }
        }

        /// <summary>
        /// This function create short OS Info string
        /// </summary>
        /// <returns>short OS Info string</returns>
        public string OSInformation()
        {
            String val = System.Environment.OSVersion.ToString();
            string strSPInfo = Belronor.WiFiOwl.InstallTools.InstallTools.GetSPInfo();
            // Appends the service-pack text in parentheses unless GetSPInfo returned the literal
            // ERROR.
            if (strSPInfo.CompareTo("ERROR") != 0)
            {
                val = val + " (" + strSPInfo + ")";
            }
            return val;
        }

        /// <summary>
        /// This function creates .txt file with information about application environment
        /// and components
        /// </summary>
        public void FileInfo()
        {
            string fileName = "Information.txt";
            string tmpPath = TechSupport.createTempFilesDir();
            // Writes a new Information.txt in the temp folder and stores its path in txtfilepath,
            // which createMailMessages zips as sysinfo for support requests.
            txtfilepath = tmpPath + fileName;
                       
            StreamWriter streamWriter = File.CreateText(txtfilepath);

            streamWriter.WriteLine("Environment information :");
            streamWriter.WriteLine("	 Operating system : {0}", OSInformation());
            streamWriter.WriteLine("	 .NET Framework   : {0}", System.Environment.Version.ToString());
            streamWriter.WriteLine("	 Web Server : {0}", Request.ServerVariables["SERVER_SOFTWARE"]);
            streamWriter.WriteLine("	 SQL Server : {0}", _SqlServer);
            streamWriter.WriteLine("	 User Agent : {0}", Request.UserAgent);
            streamWriter.WriteLine("\nApplication information :");
            streamWriter.WriteLine("	 Production Class : {0}", ConfigurationSettings.AppSettings["ProductionClass"]);
            streamWriter.WriteLine("	 Product Version  : {0}", ConfigurationSettings.AppSettings["ProductVersion"]);
            streamWriter.WriteLine("\nComponent information :");

            string path = AppDomain.CurrentDomain.BaseDirectory.ToString();
            ArrayList fileList = new ArrayList();

            // Lists every DLL under bin and every file under agent, plus the executables and DLLs
            // of the spider folder when it exists. Each line shows the file name and its version
            // from Versions.getVersion.
            fileList.AddRange(Directory.GetFiles(Path.Combine(path, @"bin"), "*.dll"));
            fileList.AddRange(Directory.GetFiles(Path.Combine(path, @"agent"), "*.*"));

            // add spider information
            string spiderDir = ProductEnvironment.SpiderPath;
            if (Directory.Exists(spiderDir))
            {
                fileList.AddRange(Directory.GetFiles(spiderDir, "*.exe"));
                fileList.AddRange(Directory.GetFiles(spiderDir, "*.dll"));
            }

            // The name is the text after the last backslash; with no backslash, LastIndexOf gives
            // -1 and the whole path is kept.
            foreach (string fileName1 in fileList)
                streamWriter.WriteLine("	 {0} - {1}",
                    fileName1.Substring(fileName1.LastIndexOf(@"\") + 1),
                    Versions.getVersion(fileName1).ToString());

            streamWriter.Close();
        }



        #region Buttons_Events
        private void btnSend_Click(object sender, System.EventArgs e)
        {
            // Send an email to Tech. Support.
            Log.write(LogLevel.TRACE, "Button 'btnSend' was pressed.");
            try
            {
                // FileInfo runs first so that txtfilepath holds the environment report before
                // createMailMessages needs it.
                FileInfo();                                // creating file information 
                try
                {
                    //  Save server settings to database
                    if (IsDbValid)
                    {
                        // SMTP settings are saved before checkParameters runs. A
                        // RecordChangedException is only logged and skips checkParameters; any
                        // other failure ends in the outer catch and is shown through alertUser.
                        this.ieSmtpServer.Save();
                    }
                    else if (IsModelExists && IsEmailExists)
                    {
                        attrUpdate(this.ieSmtpServer.getAttributes(), "SmtpServer", SmtpServerId);
                    }
                    checkParameters();
                }
                catch (InstanceEditor.RecordChangedException ex)
                {
                    Log.writeFailed(LogLevel.ERROR, "Page has raised the exception : " + ex.ToString());
                }

                //  Checking and making valid strings of emailTo and emailFrom
                if (System.Text.RegularExpressions.Regex.Match(this.txtFrom.Text,
                        @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase) == System.Text.RegularExpressions.Match.Empty)
                {
                    // Reached when the From text fails the pattern. The pattern needs a letter
                    // first, a letter or digit just before the at sign, and a domain ending in a
                    // dot followed by letters.
                    throw new SoftException("Invalid email address - 'From'");
                }

                String EmailTo = null;

                if (!Belronor.WiFiOwl.Utils.Str.isEmpty(this.txtTo.Text))
                {
                    string[] emToks = this.txtTo.Text.Split(new Char[] { ';' });
                    foreach (string emTok in emToks)
                    {
                        string emTok1 = emTok.Trim();
                        if (!Belronor.WiFiOwl.Utils.Str.isEmpty(emTok1) || Belronor.WiFiOwl.Utils.Str.isEmpty(EmailTo))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(emTok1,
                                @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$",
                                System.Text.RegularExpressions.RegexOptions.IgnoreCase) == System.Text.RegularExpressions.Match.Empty)
                            {
                                throw new SoftException("Invalid 'To' email address - '{0}'", emTok1);
                            }
                            Belronor.WiFiOwl.Utils.Str.concat(ref EmailTo, emTok1, ";");
                        }//if Email check
                    }//for token Email address
                }//if not empty EmailTo field 
                else
                {
                    throw new SoftException("Invalid email address - 'To'");
                }
                {
                    //  Valid size limit getting
                    int sizeLimit = 0;   // kiloytes
                    // The size limit and From address are saved back to the EMailMessage settings
                    // before sending, through the model or through attrUpdate, and an unchecked
                    // box stores 0. The limit is entered in kilobytes and multiplied by 1024 for
                    // createMailMessages.
                    if (IsDbValid)
                    {
                        Attributes cfgAtts = Cfg.getAttributes(this, this.EMailMessage);
                        cfgAtts.setValue("From", this.txtFrom.Text);
                        if (this.chkLimitSize.Checked)
                        {
                            try
                            {
                                sizeLimit = Convert.ToInt32(this.txtSizeLimit.Text);
                                // Zero or negative values are sent into the same catch as a failed
                                // cast and reported as a SoftException.
                                if (sizeLimit <= 0) throw new InvalidCastException();
                            }
                            catch (InvalidCastException)
                            {
                                throw new SoftException("You must enter positive integer for email size limit");
                            }
                        }
                        cfgAtts.setValue("SizeLimit", sizeLimit.ToString());
                        bool updated;
                        Cfg.updateAttributes(this, this.EMailMessage, cfgAtts, out updated);
                    }
                    else if (IsModelExists && IsEmailExists)
                    {
                        Attributes cfgAtts = getAttributesNoModel("EMailMessage", EmailId);
                        cfgAtts.setValue("From", this.txtFrom.Text);
                        if (this.chkLimitSize.Checked)
                        {
                            try
                            {
                                sizeLimit = Convert.ToInt32(this.txtSizeLimit.Text);
                                if (sizeLimit <= 0) throw new InvalidCastException();
                            }
                            catch (InvalidCastException)
                            {
                                throw new SoftException("You must enter positive integer for email size limit");
                            }
                        }
                        cfgAtts.setValue("SizeLimit", sizeLimit.ToString());
                        attrUpdate(cfgAtts, "EMailMessage", EmailId);
                    }
                    //    Sending message to tech support
                    try
                    {
                        //  Preparing mail messages
                        ArrayList messages = createMailMessages(this.txtFrom.Text, EmailTo, this.txtSubject.Text, sizeLimit * 1024);

                        //  Sending them one after another
                        foreach (System.Web.Mail.MailMessage message in messages)
                        {
                            System.Web.Mail.SmtpMail.Send(message);
                        }

                        // The status value is joined with an ampersand to the current URL, so the
                        // reloaded page shows the confirmation view.
                        string newUrl = Request.RawUrl + "&" + P_status + "=" + P_status_sent;
                        Response.Redirect(newUrl);
                    }
                    catch (Exception ex)
                    {
                        Log.writeFailed(LogLevel.ERROR, "Page failed with the exception : " + ex.ToString());
                        // Errors raised by the mail component mention CDO.Message and wrap the
                        // real cause. The cause is rethrown, one level deeper when the wrapper is
                        // a TargetInvocationException, so the outer catch shows its message to the
                        // user.
                        if (ex.Message.IndexOf("CDO.Message") != -1 && ex.InnerException != null)
                        {
                            if (ex.InnerException is System.Reflection.TargetInvocationException)
                            {
                                throw ex.InnerException.InnerException;
                            }
                            else
                            {
                                throw ex.InnerException;
                            }
                        }
                        else
                            throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeFailed(LogLevel.ERROR, "Page failed with the exception : " + ex.ToString());
                alertUser(ex.Message);
            }
        }

        private void sendSchTask()
        {
            // forRenewal stays true only if every step succeeds. Any failure is written to the
            // action log by _writeErrLog instead of being shown to a user.
            bool forRenewal = true;

            try
            {
                // The rescan report must be written before checkParameters and createMailMessages,
                // because it sets txtfilepath. Scheduled sends pass a size limit of 0, so each
                // produces a single message.
                if (isSchRN)
                {
                    BtaskCustomReport();
                }

                checkParameters();

                //  Checking and making valid strings of emailTo and emailFrom
                if (System.Text.RegularExpressions.Regex.Match(this.txtFrom.Text,
                        @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase) == System.Text.RegularExpressions.Match.Empty)
                {
                    throw new SoftException("Invalid email address - 'From'");
                }

                // From and To are validated exactly as in btnSend_Click, but a SoftException here
                // lands in the catch below and is written to the action log.
                String EmailTo = null;

                if (!Belronor.WiFiOwl.Utils.Str.isEmpty(this.txtTo.Text))
                {
                    string[] emToks = this.txtTo.Text.Split(new Char[] { ';' });
                    foreach (string emTok in emToks)
                    {
                        string emTok1 = emTok.Trim();
                        if (!Belronor.WiFiOwl.Utils.Str.isEmpty(emTok1) || Belronor.WiFiOwl.Utils.Str.isEmpty(EmailTo))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(emTok1,
                                @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$",
                                System.Text.RegularExpressions.RegexOptions.IgnoreCase) == System.Text.RegularExpressions.Match.Empty)
                            {
                                throw new SoftException("Invalid 'To' email address - '{0}'", emTok1);
                            }
                            Belronor.WiFiOwl.Utils.Str.concat(ref EmailTo, emTok1, ";");
                        }//if Email check
                    }//for token Email address
                }//if not empty EmailTo field 
                else
                {
                    throw new SoftException("Invalid email address - 'To'");
                }
                {
                    //  Valid size limit getting
                    int sizeLimit = 0;   // kiloytes

                    //    Sending message
                    try
                    {
                        //  Preparing mail messages
                        ArrayList messages = createMailMessages(this.txtFrom.Text, EmailTo, this.txtSubject.Text, sizeLimit * 1024);

                        //  Sending them one after another
                        foreach (System.Web.Mail.MailMessage message in messages)
                        {
                            System.Web.Mail.SmtpMail.Send(message);
                        }
                    }
                    catch (Exception ex)
                    {
                        _writeErrLog(ex.ToString());
                        forRenewal = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _writeErrLog(ex.ToString());
                forRenewal = false;
            }

            // On failure, a rescan whose action had COMPLETED is marked COMPLETED_F, and other
            // rescan statuses are kept; a scheduled report is marked FAILED. For a scheduled
            // report, m_action exists here only if _writeErrLog created it.
            if ((!forRenewal) && (m_action != null))
            {
                if (isSchRN)
                {
                    if (m_action.Status == ActionStatus.COMPLETED)
                    {
                        this.BTasks.setActionStatus(m_action, ActionStatus.COMPLETED_F, System.DateTime.Now);
                    }
                }
                else
                    this.BTasks.setActionStatus(m_action, ActionStatus.FAILED, System.DateTime.Now);
            }
        }
        #endregion

        private string _getHtml()
        {
            // Fetches the stored report XML for the action, applies the embedded discovery-report
            // XSLT, and returns the transformed text read to its end.
            LogAction action = this.BTasks.getAction(action_id);
            string strXML = this.BTasks.getReportForAction(action);

            System.Xml.XmlDocument xml_doc = new System.Xml.XmlDocument();
            xml_doc.LoadXml(strXML);

            System.IO.Stream xslt_test = Belronor.WiFiOwl.Utils.Xslt.applyEmbedded(
                "Belronor.WiFiOwl.UI.discoveryTaskReport.xslt", xml_doc as IXPathNavigable);
            System.IO.StreamReader str_reader = new System.IO.StreamReader(xslt_test);

            return str_reader.ReadToEnd();
        }

        /// <summary>
        /// Creates file with discovery task report
        /// </summary>
        private void BtaskCustomReport()
        {
            // Writes the HTML to DiscoveryTaskReport.html in the temp folder and leaves its path
            // in txtfilepath, replacing any earlier value; exceptions go back to sendSchTask.
            try
            {
                // create tmp folder if not exist
                txtfilepath = Path.Combine(Belronor.WiFiOwl.Utils.TechSupport.createTempFilesDir(), "DiscoveryTaskReport.html");

                StreamWriter streamWriter = File.CreateText(txtfilepath);
                streamWriter.Write(_getHtml());
                streamWriter.Close();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Add log event
        /// </summary>
        /// <param name="msg"></param>
        private void _writeLog(string msg)
        {
            // Records a FINISHED_DISCOVERY event on the current action, with msg as its text and
            // an empty detail.
            LogEvent log_evt = new LogEvent(m_action, Belronor.WiFiOwl.DataReceiver.EventType.FINISHED_DISCOVERY, msg, "", DateTime.Now);

            this.BTasks.addEvent(m_action, log_evt);
        }

        /// <summary>
        /// Add error log event
        /// </summary>
        /// <param name="message"></param>
        private void _writeErrLog(string message)
        {
            // A scheduled report has no action from the request, so the first error creates one
            // titled Send generated report; later errors in the same request reuse it.
            if (m_action == null && isSchRep)
            {
                m_action = new LogAction(null, "Send generated report", "Task has been assigned by schedule", DateTime.Now);
                this.BTasks.createAction(m_action);
            }

            // The event keeps SMTP error as its title and the shortened message as its detail.
            string parsedMessage = parseException(message);
            LogEvent log_evt = new LogEvent(m_action, Belronor.WiFiOwl.DataReceiver.EventType.SMTP_ERROR, "SMTP error", parsedMessage, DateTime.Now);

            this.BTasks.addEvent(m_action, log_evt);

            // setting Status to task instance if so
            if (isSchRN)
            {
                // For a rescan, the report task is told about the failure, with forRenewal true
                // only when the action had COMPLETED.
                bool forRenewal = (m_action.Status == ActionStatus.COMPLETED) ? true : false;

                DiscoveryTask.changeSentReport(this, m_action, "SMTP error", parsedMessage, forRenewal);                
            }
        }

        private string parseException(string message)
        {
            // Reduces a full exception text to its message by finding the last occurrence of
            // Exception and returning the trimmed text between the next colon and the next line
            // break. For System.Exception: Mailbox unavailable followed by a CRLF and stack lines
            // with no further Exception, the match is at 7, the search resumes at 8, the colon is
            // at 16, and the result is Mailbox unavailable.
            string def_message = message;
            int idx = 0;
            int prev = 0;
            int length = message.Length;
            bool find_exc = false;
            try
            {
                while (prev < length && idx > -1)
                {
                    idx = message.IndexOf("Exception", prev);
                    if (idx == -1)
                    {
                        break;
                    }
                    find_exc = true;
                    prev = idx + 1;
                }

                // Searching from one past the last match skips that match's own first letter; with
                // no match, the search starts at 0.
                if (find_exc)
                {
                    idx = prev;
                }
                else
                {
                    idx = 0;
                }

                int m = message.IndexOf(':', idx);
                int n = message.IndexOf("\r\n", idx);

                // Without both a colon and a line break after that point, the whole text is kept
                // and only trimmed; any exception returns the original text.
                if (m > -1 && n > -1)
                {
                    message = message.Substring(m + 1, n - m - 1);
                }
                message = message.Trim();

                return message;
            }
            catch (Exception)
            {
                return def_message;
            }
        }
    }
}
