/*
 * Code-behind for a web page that edits one scheduled task: its name, description, schedule
 * trigger, category-specific action and optional mail delivery settings. On the first request,
 * query parameters pick the category and the task, loadTaskDefinition fills the form, and
 * loadActionDefinition hands off to the report-generation or site-content loader; an "updact"
 * request rebuilds the action from query values and redirects back to the page with the action tab
 * selected. Each editing button stores mail settings first, then the task through _saveTask, then
 * the action through _updateAction, and then redirects. Category, task name and the new-task flag
 * survive postbacks in view state. One lazily created ScheduledTaskCollection is shared by all
 * methods during a request and is disposed on unload.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;
    
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine;
using Belronor.WiFiOwl.ScheduledTasks;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.UI.Cfg;

namespace Belronor.WiFiOwl.UI.SchTasks {
	/// <summary>
	/// Cfg, Model, AccessLevel and AccessLevelWrite used below are inherited from RegularPage.
	/// </summary>
	public class SchTaskProp : RegularPage {
		/// <summary>
		/// Separates the category number from the task name in the "catname" parameter, as in
		/// "&lt;number&gt;!&lt;task name&gt;".
		/// </summary>
		private  const char chSplitter = '!';
		/// <summary>
		/// View-state key set to true by the action loaders when the action is missing or could not
		/// be loaded, and to false when it loaded.
		/// </summary>
		private  const string VS_IsNewAction = "VS_IsNewAction";
		private  const string VS_Category   = "VS_Category";
		private  const string VS_TaskName   = "VS_TaskName";
		private  const string VS_IsNew   = "VS_IsNew";
		/// <summary>
		/// Query-string parameter names; P_mode and P_cat are public so that other classes can
		/// build links to this page.
		/// </summary>
		private  const string P_act = "act";
		public   const string P_mode = "mode";
		private  const string P_name = "name";
		public   const string P_cat = "cat";
		private  const string P_catname = "catname";

		/// <summary>
		/// Created on first use by the ScheduledTaskCollection property and disposed in
		/// Page_Unload.
		/// </summary>
		private ScheduledTaskCollection m_stc = null;
		/// <summary>
		/// Cached SMTP server instance; it is set either by the SmtpServer getter or by
		/// EMailMessage when that getter creates a new message subtree.
		/// </summary>
		private Instance m_smtp = null;
		/// <summary>
		/// Cached EMailMessage instance under the configuration root, filled by the EMailMessage
		/// getter.
		/// </summary>
		private Instance m_emailMessage = null;

		/// <summary>
		/// Protected so that the page markup can read it; Page_Load fills it on every request.
		/// </summary>
		protected string sToolTip = string.Empty;

		protected ScheduleCtrl scheduleCtrl;
		protected Button btnReset;
		protected Button btnDelete;
		protected Button btnSave;
		protected TextBox txtException;
		protected Panel pnlException;
		protected Panel pnlRgActionUndefined;
		protected Label lblRgActionUndefined;
		protected Button btnRgAddAction;
		protected Panel pnlRgAction;
		protected Label lblRgTemplateTitle;
		protected Table tblRgActionView;
		protected Button btnRgEditAction;
		protected Panel pnlUscAction;
		protected DropDownList ddlUscSite;
		protected DropDownList ddlSecurityLevel;
		protected DropDownList ddlUscSpeed;
		protected Button btnBack;
		protected Label lblCategory;
		protected TextBox txtTaskName;
		protected TextBox txtTaskDescription;
		protected Label lblTriggerText;
		protected Label lblActionStatus;
		protected Microsoft.Web.UI.WebControls.TabStrip tsMain;
		protected Microsoft.Web.UI.WebControls.MultiPage mpMain;
		protected Label Label3;
		protected TextBox Textbox1;
		protected Panel Panel1;
		protected HtmlInputCheckBox chkSendMail;
		protected InstanceEditor ieSmtpServer;
		protected TextBox txtFrom;
		protected TextBox txtTo;
		protected TextBox txtSubject;
		protected HtmlGenericControl pnlSendMail;
		protected TextBox txtBody;
		protected HtmlSelect ddlExt;
		protected HtmlInputText txtExt;
		protected CheckBox CheckBox1;

        #region tasks infrastructure
		/// <summary>
		/// Reloads the task by TaskName, copies the action settings into it, saves the action and
		/// then writes the whole task through the collection. With isAddAction true, the report
		/// template and parameters already stored on the task are kept, and only the mail settings
		/// are refreshed.
		/// </summary>
		private void _updateAction(bool isAddAction) {
			try { 
                // Retrieve action parameters
                ScheduledTask stask = ScheduledTaskCollection.getTask(this.TaskName);
                _fillSchTaskAction(stask, isAddAction);
                // save
                stask.saveAction(this);
                // dump
                this.ScheduledTaskCollection.saveTask(stask);
            }
            catch (Exception) {
                // Any failure, including a missing task, is reported only through this generic
                // message; the details of the caught exception are not passed on.
                throw new SoftException("Invalid parameters for action");
            }
        }
        /// <summary>
        /// Copies the action and mail settings into a task, whether the task is stored or only a
        /// temporary object (see loadTaskDefinition). The switch uses the task's own Category, not
        /// the page's Category.
        /// </summary>
        private void _fillSchTaskAction(ScheduledTask stask, bool isAddAction) {
            try {
                // Host, port and application path with no scheme; for host "srv", port 8080 and
                // path "/app" this gives "srv:8080/app".
                stask.BaseUrl = 
                    Request.Url.Host + ":" + 
                    Convert.ToString(Request.Url.Port) + 
                    Request.ApplicationPath;
                switch (stask.Category) {
                    case ScheduledTaskCategory.ReportGeneration:
                        ReportGenerationScheduledTask rgstask = stask as ReportGenerationScheduledTask;
                        // Binding from pop-up text boxed
                        if (isAddAction == false) {
                            // Report settings come from the query string when the reports page
                            // returned a template ("_rt") or mode is "addFromReport"; otherwise
                            // the task re-binds its stored definition.
                            if (Request.QueryString["_rt"] != null || "addFromReport" == Request.QueryString["mode"]) {
                                rgstask.ReportTemplate = RepEngine.Templates.RTIndex.openReportTemplate(this.Model, Request.QueryString["_rt"]);
                                rgstask.RTCategory = RepEngine.Templates.RTIndex.openRTCategory(this.Model, Request.QueryString["_cat"]);
                                rgstask.ParameterValues = new RepEngine.Templates.Parameters.ParametersValuesCollection(this, Request.QueryString);
                            } else {
                                // Binding called from the report parameters frame
                                rgstask.bind(this);
                            }
                        }
                        // The mail fields are copied whether or not the send-mail box is checked,
                        // so unchecking it keeps the last address, subject and body on the task.
                        rgstask.MailTo = this.txtTo.Text;
                        rgstask.Subject = this.txtSubject.Text;
                        rgstask.SendMail = this.chkSendMail.Checked;
                        rgstask.Zippy = _getExtension();
                        rgstask.Message = this.txtBody.Text;
                        break;
                    case ScheduledTaskCategory.UpdateSiteContent:
                        UpdateSiteContentScheduledTask usctask = stask as UpdateSiteContentScheduledTask;
                        // Enum.Parse throws for a list value that is not a member name; the catch
                        // below turns that into the SoftException.
                        usctask.Speed = (UpdateSiteContentScheduledTask.ConnectionSpeed)
                            Enum.Parse(typeof(UpdateSiteContentScheduledTask.ConnectionSpeed), this.ddlUscSpeed.SelectedValue);
                        // The site list holds instance Guids as values (see
                        // loadUscActionDefinition); an empty or malformed selection makes the Guid
                        // constructor throw.
                        usctask.Site = this.Cfg.getInstance(this, new Guid(this.ddlUscSite.SelectedValue));
                        usctask.SLevel = (UpdateSiteContentScheduledTask.SecurityLevel)
                            Enum.Parse(typeof(UpdateSiteContentScheduledTask.SecurityLevel), this.ddlSecurityLevel.SelectedValue);
                        usctask.MailTo = this.txtTo.Text;
                        usctask.Subject = this.txtSubject.Text;
                        usctask.SendMail = this.chkSendMail.Checked;
                        usctask.Zippy = _getExtension();
                        usctask.Message = this.txtBody.Text;
                        break;
                    // Other categories leave the task's action as it is.
                    default:
                        break;
                }
            }
            catch (Exception) {
                throw new SoftException("Invalid parameters for action");
            }
        }

        /// <summary>
        /// Builds the link to the reports page in "choose" mode. Given a task, it adds submode
        /// "modify" and the task's current template and parameter values; given null, the reports
        /// page opens for a new selection. A "ref" parameter tells that page where to return.
        /// </summary>
        private string _buildEditActionUrl(ScheduledTask stask) {
            Url url = null;
            switch (this.Category) {
                case ScheduledTaskCategory.ReportGeneration:
                    url = new Url(SiteLayout.Reports);
                    url[P_mode] = "choose";
                    if (stask != null) {
                        url["submode"] = "modify";
                        _fillRgUrlParams(url, stask as ReportGenerationScheduledTask);
                    }
                break;

                case ScheduledTaskCategory.UpdateSiteContent:
                    // Site-content tasks are edited on this page through drop-downs, so there is
                    // no external editor to link to.
                    throw new Exception("Invalid action - build url for USC");

                default:
                    break;
            }
            // Build referrer
            Url refurl = new Url(SiteLayout.SchTaskProp);
            // The return link names the task by the text box value, e.g. category 2 and name
            // "Daily" give "2!Daily", and act=updact makes Page_Load rebuild the action from the
            // values the reports page adds.
            refurl[P_catname] = (int)this.Category + chSplitter.ToString() + this.txtTaskName.Text;
            refurl[P_act] = "updact";
            // The reports page receives the whole return link as the value of one parameter.
            url["ref"] = refurl.build(); 
            return url.build();
        }

        /// <summary>
        /// Writes the template category path, template id and parameter values under the same keys
        /// ("_cat", "_rt") that _fillSchTaskAction reads back from the query string.
        /// </summary>
        private void _fillRgUrlParams(Url url, ReportGenerationScheduledTask stask) {
            stask.bind(this);
            url["_cat"] = stask.RTCategory.Path;
            url["_rt"] = stask.ReportTemplate.Id;
            stask.ParameterValues.addToUrl(url);
        }

        /// <summary>
        /// Loads the task only on the first request; postbacks rely on view state. The SMTP editor
        /// is set up on every request, because the button handlers later call its Save.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e) {
            try {
                // Tool Tips 
                this.sToolTip = ToolTips.processText("#WebSecurityLevel");

                if (!IsPostBack) {
                    // Get task definition
                    if (Request.QueryString[P_catname] != null) {
                        // The category is the text before the first '!', and the name is
                        // everything after it; "2!A!B" gives category 2 and task "A!B", because
                        // IndexOf finds only the first separator. A non-numeric prefix makes
                        // Convert.ToInt32 throw, and the generic catch logs that as fatal.
                        string[] sSplit = Request.QueryString[P_catname].Split(chSplitter);
                        this.Category = (ScheduledTaskCategory) Convert.ToInt32(sSplit[0]);
                        int pos = Request.QueryString[P_catname].IndexOf(chSplitter);
                        this.loadTaskDefinition(Request.QueryString[P_catname].Substring(pos+1));
                    }
                    else {
                        // Without "catname" a new task is being created; its category comes from
                        // "cat", or stays at the ReportGeneration default of the Category getter.
                        if (Request.QueryString[P_cat] != null) {
                            this.Category = (ScheduledTaskCategory) Convert.ToInt32(Request.QueryString[P_cat]);
                        }
                        this.loadTaskDefinition(null);
                    }

                    // Update the action if it's necessary
                    if (this.Request.QueryString[P_act] == "updact") {
                        // Reached when the reports page returns through the link built in
                        // _buildEditActionUrl; the action is rebuilt from the returned query
                        // values and then saved.
                        _updateAction(false);
                        Url url = new Url(SiteLayout.SchTaskProp);
                        // Keeps the same "catname" so the redirected page reloads this task, drops
                        // "act" so the update is not repeated, and sets mode "vact" so that
                        // loadActionDefinition selects the action tab.
                        url[P_catname] = Request.QueryString[P_catname];
                        url[P_mode] = "vact"; // view action, display action tab
                        this.Response.Redirect(url.build());
                    }

                    //check access level
                    if(this.AccessLevel != AccessLevelWrite ) {
                        // Users without write access get every editing button disabled; because
                        // this runs only on the first request, view state keeps the buttons
                        // disabled on postbacks.
                        this.btnReset.Enabled = this.btnDelete.Enabled = this.btnSave.Enabled =
                            this.btnRgAddAction.Enabled = this.btnRgEditAction.Enabled = false;
                    }

                    // Message
                    Attributes attrs = 
                    this.Cfg.getAttributes(this, this.EMailMessage);
                    // The From address is stored on the shared EMailMessage instance, not on the
                    // task; reading EMailMessage can create that instance.
                    this.txtFrom.Text = attrs.getValue("From");
                }

                //smtp client setup
                ieSmtpServer.IsClassChangable = false;
                // Runs before the click handlers, so the editor already holds the SMTP instance
                // when _saveMail calls its Save.
                ieSmtpServer.IsEdit = true;
                ieSmtpServer.Instance = SmtpServer;
                Cfg.getAttributes(this, SmtpServer);
                ieSmtpServer.Ctx = this;
                // The chained assignment sets both BaseCls and MbrCls to the SmtpServer model
                // class.
                ieSmtpServer.BaseCls = 
                ieSmtpServer.MbrCls = this.Model.ModelClasses["SmtpServer"];

                return;
            }  catch ( Exception ex ) {
                // A SoftException is shown in the page's exception panel and the page still
                // renders; any other exception is logged as fatal and rethrown.
                if ( ex is SoftException ) {
                    onException(ex);
                } else {
                    Log.writeException( LogLevel.FATAL, ex );
                    Log.writeFailed( LogLevel.FATAL, "PageLoad falled down" );
                    throw;
                }
            } 
        }

        /// <summary>
        /// The collection exists only if some code in this request used the ScheduledTaskCollection
        /// property.
        /// </summary>
        private void Page_Unload(object sender, EventArgs e) {
            // Dispose only once
            if (m_stc != null) {
                m_stc.Dispose();
            }
        }
        /// <summary>
        /// Stored in view state so that postbacks keep the category chosen on the first request; an
        /// empty view state means ReportGeneration.
        /// </summary>
        private ScheduledTaskCategory Category {
            get {
                return this.ViewState[VS_Category] == null ? 
                    ScheduledTaskCategory.ReportGeneration : (ScheduledTaskCategory) this.ViewState[VS_Category];
            }
            set { this.ViewState[VS_Category] = value; }
        }
        /// <summary>
        /// Until a name is stored in view state, the "name" query parameter is used.
        /// </summary>
        private string TaskName {
            get {
                // Check if new task
                return this.ViewState[VS_TaskName] == null ? 
                    this.Request.QueryString[P_name] as string : this.ViewState[VS_TaskName] as string;
            }
            set { this.ViewState[VS_TaskName] = value; }
        }
        /// <summary>
        /// The cast needs a stored value; loadTaskDefinition sets one on every first request, so
        /// reading it on a page that skipped that step throws.
        /// </summary>
        private bool IsNewTask {
            get {
                return (bool) this.ViewState[VS_IsNew];
            }
            set {
                this.ViewState[VS_IsNew] = value;
            }
        }

        /// <summary>
        /// A new task is created in the collection under the typed name, and the flag is then
        /// cleared so that later saves update it. The description and the first trigger are then
        /// filled in, with a trigger added if the task has none. The task is saved under the typed
        /// name, and TaskName follows it so that _updateAction and _buildEditActionUrl in the same
        /// request find the task.
        /// </summary>
        private void _saveTask() {
            ScheduledTask stask = null;
            string newName = this.txtTaskName.Text;
            // Create
            if (this.IsNewTask) {
                stask = this.ScheduledTaskCollection.createNewTask(this.Category, newName);
                this.TaskName = stask.Name; // Later update will be do by this name
                this.IsNewTask = false;
            } else {
                stask = this.ScheduledTaskCollection.getTask(this.TaskName);
            }

            if (stask == null) {
                // Reached when TaskName no longer matches a stored task.
                throw new FatalException("Invalid task");
            }
            stask.Task.Comment = this.txtTaskDescription.Text;
            // Only the first trigger is edited; any further triggers are left untouched.
            Trigger trg = (stask.Task.Triggers.Count == 0) ? stask.Task.Triggers.add() : stask.Task.Triggers[0];
            // Update trigger parameters
            scheduleCtrl.saveTrigger(trg);
            trg.update();
            this.ScheduledTaskCollection.saveTask(stask, newName);
            this.TaskName = newName;
        }

        /// <summary>
        /// One collection per page instance, shared by every method in the request; Page_Unload
        /// disposes it.
        /// </summary>
        private ScheduledTaskCollection ScheduledTaskCollection {
            get {
                if (m_stc == null) {
                    m_stc = new ScheduledTaskCollection();
                }
                return m_stc;
            }
        }

        /// <summary>
        /// A null taskName means a new task. The default subject and the "zip" extension are set
        /// first and are replaced only when an existing task with mail enabled is loaded.
        /// </summary>
        private void loadTaskDefinition(string taskName) {
            this.lblCategory.Text = ScheduledTask.getCategoryTitle(Category);
            if (Category == ScheduledTaskCategory.ReportGeneration) {
                // string.Format with no arguments returns the text unchanged.
                this.txtSubject.Text = string.Format("Wifi-Owl Scheduled report");
            } else {
                this.txtSubject.Text = string.Format("Wifi-Owl Scheduled rescan network");
            }
            this.txtExt.Value = "zip";
            if (taskName != null) {
                this.IsNewTask = false;
                this.TaskName = taskName;
                ScheduledTask stask = this.ScheduledTaskCollection.getTask(taskName);
                this.txtTaskName.Text = taskName;
                this.txtTaskDescription.Text = stask.Task.Comment;
                if (stask.Task.Triggers.Count > 0) {
                    this.lblTriggerText.Text = stask.Task.Triggers[0].Text;
                    // Load Trigger component
                    scheduleCtrl.Trigger = stask.Task.Triggers[0];
                }
                // Passing false makes the category loader bind the task itself.
                this.loadActionDefinition(stask, false);
                this.chkSendMail.Checked = stask.SendMail;
                // With mail disabled, the address, body and extension fields keep their defaults
                // and the mail panel keeps the visibility it has in the markup.
                if (this.chkSendMail.Checked)
                {
                    this.txtTo.Text = stask.MailTo;
                    this.txtSubject.Text = stask.Subject;
                    this.txtBody.Text = stask.Message;
                    this._setExtension(stask.Zippy);
                    this.pnlSendMail.Visible = true;
                }           
            } else {
                // If save report and create task button was pressed create new task name with report template name
                if (this.Request.QueryString["_rt"] != null && this.Category == ScheduledTaskCategory.ReportGeneration) {
                    // A temporary task is filled from the query values the reports page sent
                    // ("_rt", "_cat" and parameters), then displayed with binded true because it
                    // is already bound; the loader returns a name suggested by the parameters, or
                    // null.
                    ReportGenerationScheduledTask rgst = new ReportGenerationScheduledTask();
                    this._fillSchTaskAction(rgst, false);
                    string taskNameMask = this.loadActionDefinition(rgst, true);
                    if (taskNameMask == null) {
                        taskNameMask = "New " + ScheduledTask.getCategoryTitle(Category);
                    }

                    // Replaces characters that are not allowed in a file path, plus ':' and both
                    // directory separators, with '_'; "Traffic: A/B" becomes "Traffic_ A_B".
                    foreach(char ch in System.IO.Path.InvalidPathChars) {
                        taskNameMask = taskNameMask.Replace(ch, '_');
                    }
                    taskNameMask = taskNameMask.Replace(':', '_');
                    taskNameMask = taskNameMask.Replace(System.IO.Path.DirectorySeparatorChar, '_');
                    taskNameMask = taskNameMask.Replace(System.IO.Path.AltDirectorySeparatorChar, '_');
                    // The collection turns the cleaned mask into the name proposed in the text
                    // box.
                    this.txtTaskName.Text = this.ScheduledTaskCollection.buildNewTaskName(taskNameMask);
                } else {
                    this.txtTaskName.Text = this.ScheduledTaskCollection.buildNewTaskName("New " + ScheduledTask.getCategoryTitle(Category));
                    this.loadActionDefinition(null, false);
                }
                // A new task is not stored yet, so there is nothing to delete.
                this.IsNewTask = true;
                this.btnDelete.Enabled = false;
            }
        }

        /// <summary>
        /// Selects the second tab when mode is "vact", then hands off by category. Only the report
        /// loader returns a value (a suggested task name); the other cases return null.
        /// </summary>
        private string loadActionDefinition(ScheduledTask stask, bool binded) {
            if (this.Request.QueryString[P_mode] == "vact") {
                this.tsMain.SelectedIndex = 1;
            }
            switch (Category) {
                case ScheduledTaskCategory.ReportGeneration:
                    return loadRgActionDefinition(stask as ReportGenerationScheduledTask, binded);
                case ScheduledTaskCategory.UpdateSiteContent:
                    loadUscActionDefinition(stask as UpdateSiteContentScheduledTask, binded);
                    break;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// With no task, it shows the "not defined" panel. Otherwise it binds the task unless that
        /// was already done, shows the template title, adds a row for each parameter value and
        /// returns the name suggested by the parameters. Any exception marks the action as invalid;
        /// rows added before the failure stay in the table.
        /// </summary>
        private string loadRgActionDefinition(ReportGenerationScheduledTask stask, bool binded) {
            string newTaskName = null;

            // Is new action
            if (stask == null) {
                this.pnlRgActionUndefined.Visible = true;
                this.lblActionStatus.Text = "not defined";
                this.lblRgActionUndefined.Text = "Action not defined";
                this.ViewState[VS_IsNewAction] = true;
            } else {
                // report template integrity may be broken
                try {
                    // Binding is not necessary - already completed
                    if (binded == false) {
                        stask.bind(this);
                    }
                    // Label.Text is written to the page as raw HTML, so the title is encoded here.
                    this.lblRgTemplateTitle.Text = HttpUtility.HtmlEncode(stask.ReportTemplate.Title);
                    RepEngine.Templates.Parameters.ParametersValuesCollection pc = stask.ParameterValues;
                    newTaskName = pc.getNewName(this, stask.ReportTemplate);

                    // Show parameters on the panel
                    // Periods
                    if (pc.Period != null && pc.Period2 == null) {
                        this._addRow("Date/time period", pc.Period.ToReadableString());
                    }
                    if (pc.Period != null && pc.Period2 != null) {
                        this._addRow("First matching date/time period", pc.Period.ToReadableString());
                        this._addRow("Second matching date/time period", pc.Period2.ToReadableString());
                    }
                    // Scope
                    if (pc.Scope != null) {
                        // Owners
                        foreach (int i in pc.Scope.Owners) {
                            // Each scope owner gets its own row, titled with the class name of the
                            // owner's instance.
                            Instance iname = this.Cfg.getInstance(this, i);
                            Attributes iattrs = this.Cfg.getAttributes(this, iname);
                            this._addRow(iname.Class.Name, iattrs.DisplayAs);
                        }
                        // Items
                        if (stask.ReportTemplate.ParametersDefinition.ScopeDef.HasPickUp) {
                            // For a pick-up scope all items are joined into one row; with no items
                            // the loop never runs, sItemList stays null and no row is added.
                            string sItemList = null;
                            foreach (int i in pc.Scope.Items) {
                                Instance iname = Cfg.getInstance(this, i);
                                Attributes iattrs = this.Cfg.getAttributes(this, iname);
                                Str.concat(ref sItemList, iattrs.DisplayAs, ", ");
                            }
                            if (sItemList != null) {
                                this._addRow(stask.ReportTemplate.ParametersDefinition.ScopeDef.ItemsMember.Title + " list", sItemList);
                            }
                        } else {
                            // Without a pick-up scope, only the first item is shown.
                            if (pc.Scope.Items.Count > 0) {
                                Instance iname = this.Cfg.getInstance(this, (int) pc.Scope.Items[0]);
                                Attributes iattrs = this.Cfg.getAttributes(this, iname);
                                this._addRow(iname.Class.Name, iattrs.DisplayAs);
                            }
                        }
                    }

                    // Reached only when everything above succeeded.
                    this.pnlRgAction.Visible = true;
                    this.lblActionStatus.Text = "defined";
                    this.ViewState[VS_IsNewAction] = false;
                }
                catch (Exception) {
                    // Covers a template or parameters that can no longer be loaded or shown.
                    this.ViewState[VS_IsNewAction] = true;
                    this.pnlRgActionUndefined.Visible = true;
                    this.lblActionStatus.Text = "invalid";
                    this.lblRgActionUndefined.Text = "Action definition is invalid";
                }
            }
            return newTaskName;
        }

        /// <summary>
        /// The title goes through InnerText, which HTML-encodes it, and the value is encoded
        /// explicitly because TableCell.Text is written raw.
        /// </summary>
        private void _addRow(string parTitle, string parValue) {
			TableRow tRow = new TableRow();
			TableCell tCellTitle = new TableCell();
			HtmlGenericControl ctrlTitle = new HtmlGenericControl("span");
			ctrlTitle.Attributes["class"] = "local_title";
			ctrlTitle.InnerText = parTitle + ":";
			tCellTitle.Controls.Add(ctrlTitle);
			tRow.Cells.Add(tCellTitle);
			TableCell tCellValue = new TableCell();
			tCellValue.Text = HttpUtility.HtmlEncode(parValue);
			tRow.Cells.Add(tCellValue);
			this.tblRgActionView.Rows.Add(tRow);
		}

        /// <summary>
        /// Fills the site list with every Site instance, showing its display name and using its
        /// Guid as the value, then selects the task's stored site, speed and security level.
        /// Setting SelectedValue to a value not in a list throws, which, like a failed bind, marks
        /// the action as invalid.
        /// </summary>
        private void loadUscActionDefinition(UpdateSiteContentScheduledTask stask, bool unbinded) {
            this.pnlUscAction.Visible = true;
            // Init site select
            Instance[] sites = this.Cfg.getClassInstances(this, this.Model.ModelClasses["Site"], true);
            foreach(Instance service in sites) {
                Attributes sattrs = this.Cfg.getAttributes(this, service);
                this.ddlUscSite.Items.Add(new ListItem(sattrs.DisplayAs, service.Guid.ToString()));
            }
            if (stask == null) {
                this.lblActionStatus.Text = "not defined";
                this.ViewState[VS_IsNewAction] = true;
            } else {
                try {
                    stask.bind(this);
                    this.lblActionStatus.Text = "defined";
                    this.ddlUscSite.SelectedValue = stask.Site.Guid.ToString();
                    // Enum names are used as list values, matching the Enum.Parse calls in
                    // _fillSchTaskAction.
                    this.ddlUscSpeed.SelectedValue = stask.Speed.ToString();
                    this.ddlSecurityLevel.SelectedValue = stask.SLevel.ToString();
                }
                catch (Exception) {
                    this.ViewState[VS_IsNewAction] = true;
                    this.lblActionStatus.Text = "invalid";
                }
            }
        }
        #endregion

		/// <summary>
		/// The order matters: the strict mail check can stop the save before anything is written,
		/// the task must exist before _updateAction looks it up by TaskName, and the redirect comes
		/// last.
		/// </summary>
		private void btnSave_Click(object sender, System.EventArgs e) {
			Log.write( LogLevel.NOTIFY, "Button 'btnSave' was pressed.");
			try {
                if (this.chkSendMail.Checked)
                    _saveMail(true);

				this._saveTask();
				// Update action
				this._updateAction(false);
				// Back to task explorer
				Url url = new Url(SiteLayout.SchTasksExplorer);
				// The task list opens on the same category.
				url[SchTaskProp.P_cat] = (int) Category;
				this.Response.Redirect(url.build());
			} catch (Exception ex) {
				this.onException(ex);
			}
		}
		/// <summary>
		/// Reloads the same address as a fresh request, which drops unsaved edits and loads the
		/// task again.
		/// </summary>
		private void btnReset_Click(object sender, System.EventArgs e) {
			Log.write( LogLevel.NOTIFY, "Button 'btnReset' was pressed.");
			this.Response.Redirect(this.Request.RawUrl);
		}
		/// <summary>
		/// Deletes the stored task by TaskName, then returns to the task list for the same
		/// category.
		/// </summary>
		private void btnDelete_Click(object sender, System.EventArgs e) {
			Log.write( LogLevel.NOTIFY, "Button 'btnDelete' was pressed.");
			try {
				this.ScheduledTaskCollection.removeTask(this.TaskName);
				Url url = new Url(SiteLayout.SchTasksExplorer);
				url[SchTaskProp.P_cat] = (int) Category;
				this.Response.Redirect(url.build());
			} catch (Exception ex) {
				this.onException(ex);
			}
		}

		/// <summary>
		/// Returns to the task list without saving.
		/// </summary>
		private void btnBack_Click(object sender, System.EventArgs e) {
			Log.write( LogLevel.NOTIFY, "Button 'btnBack' was pressed.");
			Url url = new Url(SiteLayout.SchTasksExplorer);
			url[SchTaskProp.P_cat] = (int) Category;
			this.Response.Redirect(url.build());
		}

		/// <summary>
		/// Stores mail settings without the strict checks, saves the task and the action, and then
		/// sends the user to the reports page with the task's current template and parameters so
		/// they can be changed.
		/// </summary>
		private void btnRgEditAction_Click(object sender, System.EventArgs e) {
			Log.write( LogLevel.NOTIFY, "Button 'btnRgEditAction' was pressed.");
			try {
                if (this.chkSendMail.Checked)
                    _saveMail(false);

                this._saveTask();
				// Update action
				this._updateAction(false);
				// Redirect to parameters panel

				string url = this._buildEditActionUrl(this.ScheduledTaskCollection.getTask(this.TaskName));
				this.Response.Redirect(url);
			} catch (Exception ex) {
				this.onException(ex);
			}
		}

		private void btnRgAddAction_Click(object sender, System.EventArgs e) {
			Log.write( LogLevel.NOTIFY, "Button 'btnRgAddAction' was pressed.");
            try {
                if (this.chkSendMail.Checked)
                    _saveMail(false);

                this._saveTask();
                // True keeps any stored template, and the null task passed below makes the reports
                // page start a new selection.
                this._updateAction(true);
                string url = this._buildEditActionUrl(null);
                this.Response.Redirect(url);
			} catch(Exception ex) {
                // Every failure, including a failed mail check, is shown with this message and the
                // inner exception's text.
                this.onException(new SoftException("You need to save task before '{0}' action definition", ex.Message));
            }
		}

        /// <summary>
        /// Logs the exception, then shows its message in the exception panel; processing of the
        /// request goes on.
        /// </summary>
        private void onException(System.Exception ex) {
            // default exception handler
            Log.writeFailed( LogLevel.FATAL, "Page failed with the exception : " + ex.ToString());
            this.pnlException.Visible = true;
            this.txtException.Text = ex.Message;
        }

		#region Web Form Designer generated code
		/// <summary>Raises the <see cref="Page.Init"></see> event.</summary>
		/// <remarks>OnInit is called for each child control and then for the current 
		/// control.</remarks>
		/// <exception cref="HttpException">The control has a child control that is not a 
		/// <see cref="HtmlControl"></see>.</exception>
		/// <param name="e">A <see cref="EventArgs"></see> that contains the event data.</param>
		/// <remarks>Use the Init event only for tasks such as initializing the Controls 
		/// collection. In ASP.NET version 1.1, you could retrieve control values from 
		/// view-state by referring to the control ID. Starting with ASP.NET version 2.0, 
		/// control values are not loaded into view-state until after the Init event has 
		/// run. Therefore if you refer to control values, you must do so during or 
		/// following the Load event. Further, control values are re-loaded after the Load 
		/// event occurs, so that the Load event will not overwrite server values with 
		/// client values. If you need to initialize controls for the first time, do so in 
		/// the Load event.</remarks>
		protected override void OnInit(EventArgs e) {
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first, so the Load, Unload and click handlers are attached
			// before the base Init step.
			base.OnInit(e);
		}
		/// <summary>Required method for Designer support - do not modify the contents of 
		/// this method with the code editor.</summary>
		private void InitializeComponent() {    
			this.btnRgAddAction.Click += new System.EventHandler(this.btnRgAddAction_Click);
			this.btnRgEditAction.Click += new System.EventHandler(this.btnRgEditAction_Click);
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			this.Unload += new EventHandler(this.Page_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Lazily reads the SmtpServer member of EMailMessage; if EMailMessage has just created a
		/// new subtree, m_smtp is already set and this lookup is skipped.
		/// </summary>
		public Instance SmtpServer {
			get {
				if (m_smtp == null) {
					m_smtp = this.Cfg.getMemberInstance(this, EMailMessage, EMailMessage.Class.AllMembers["SmtpServer"]);
				}
				return m_smtp;
			}
		}

		/// <summary>
		/// Obtains a root instance of EMail Message class 
		/// On the first call such instance is created (with its subtree)
		/// </summary>
		/// <returns>EMailMessage instance</returns>
		public Instance EMailMessage {
			// On first use it finds or creates the EMailMessage under the configuration root; a
			// new one gets an SmtpServer child with port 25 and authorization "0". On every call
			// it then checks the stored SMTP address; if it is null or empty and the first Site
			// has an address, it copies all of that site's SMTP attributes and saves them.
			get {

				Attributes attrs = null;
				// The SmtpServer model class supplies both the attribute set for a new server and
				// the list of members copied from the site.
				ModelClass cls = Model.ModelClasses["SmtpServer"];

				//get wifiowsl instance
				if (m_emailMessage == null) {
					Instance root = Cfg.getRootInstance(this);
					ModelMember member = root.Class.AllMembers["EMailMessage"];
					m_emailMessage = Cfg.getMemberInstance(this, root, member);
					if (m_emailMessage == null) {
						m_emailMessage = Cfg.addMemberInstance(this, root, member, Model.ModelClasses["EMailMessage"], null);
						attrs = new Attributes(cls);
						attrs.setValue("SmtpServerPort", "25");
						attrs.setValue("SmtpServerAuthorization", "0");
						m_smtp = Cfg.addMemberInstance(this, m_emailMessage, m_emailMessage.Class.AllMembers["SmtpServer"], attrs.Class, attrs);
					}
				}

				// Read again on each call rather than taken from m_smtp.
				Instance smtp = Cfg.getMemberInstance(this, m_emailMessage, Model.ModelClasses["EMailMessage"].AllMembersEx["SmtpServer"]);
				attrs = Cfg.getAttributes(this, smtp);
				//if empty take defaults from Site
				if (attrs["SmtpServerAddress"].Value == null || string.Empty == attrs["SmtpServerAddress"].Value) {
					Instance[] sites = Cfg.getClassInstances(this, Model.ModelClasses["Site"], true);
					if (sites == null || sites.Length == 0) {
						// With no sites there are no defaults to copy.
						return m_emailMessage;
					}
					Instance smtpSite = Cfg.getMemberInstance(this, sites[0], Model.ModelClasses["Site"].AllMembersEx["SmtpServer"]);
					Attributes attrsSite = Cfg.getAttributes(this, smtpSite);
					if (attrsSite["SmtpServerAddress"].Value != null && string.Empty != attrsSite["SmtpServerAddress"].Value) {
						// Copies every SmtpServer member, so a site's port and authorization
						// settings overwrite the defaults set above.
						foreach (ModelMember member in cls.AllMembersEx) {
							attrs[member.Name].Value = attrsSite[member.Name].Value;
						}
						bool modified;
						Cfg.updateAttributes(this, smtp, attrs, out modified);
					}
				}
				return m_emailMessage;
			}
		}

        /// <summary>
        /// With isSave true (Save button) it is strict: the server settings, the From address and
        /// each To address must be valid, and To must not be empty. With false, it only saves the
        /// editor and the From value. Errors are shown through onException and rethrown so that the
        /// caller stops before saving the task.
        /// </summary>
        private void _saveMail(bool isSave)
        {
            try
            {
                try
                {
                    // The editor is saved before any checks, so its values are stored even when a
                    // later check fails.
                    this.ieSmtpServer.Save();
                    if (isSave)
                        checkParameters();
                }
                catch (InstanceEditor.RecordChangedException recEx)
                {
                    this.onException(recEx);
                    throw;
                }

                if (isSave &&
                    Regex.Match(this.txtFrom.Text, @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$",
        RegexOptions.IgnoreCase) == Match.Empty)
                {
                    throw new SoftException("Invalid email address - 'From'");
                }

                string emails = txtTo.Text;

                string tos = null;
                if (Str.isEmpty(this.txtTo.Text) == false)
                {
                    // Each ';'-separated entry is trimmed, and in strict mode every entry that
                    // passes the filter must match the same pattern as From, so one bad address
                    // stops the save.
                    string[] rcv = emails.Split(';');
                    foreach (string s in rcv)
                    {
                        string s2 = s.Trim();
                        if (Str.isEmpty(s2) == false || Str.isEmpty(tos))
                        {
                            if ((isSave && Regex.Match(s2, @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$",
                                               RegexOptions.IgnoreCase) == Match.Empty))
                            {
                                throw new SoftException("Invalid 'To 'email address - '{0}'", s2);
                            }
                            Str.concat(ref tos, s2, ";");
                        }
                    }
                }
                else if (isSave)
                {
                    // Strict mode rejects an empty To field.
                    throw new SoftException("Invalid email address - 'To'");
                }

                Configuration cfg = this.Cfg;
                Attributes attrs = this.Cfg.getAttributes(this, this.EMailMessage);
                // Only From is stored on the shared EMailMessage; To, subject and body go onto the
                // task through _fillSchTaskAction.
                attrs.setValue("From", this.txtFrom.Text);
                bool modified = false;
                cfg.updateAttributes(this, this.EMailMessage, attrs, out modified);
            }
            catch (Exception e)
            {
                onException(e);
                // Rethrowing after displaying makes the click handler skip the task save; its own
                // catch then shows the message again.
                throw;
            }
        }

        /// <summary>
        /// Checks the values currently in the SMTP editor: the server address is required, and when
        /// authorization is "1" both the login and the password must be filled in.
        /// </summary>
        void checkParameters()
        {
            Attributes attrs = ieSmtpServer.getAttributes();
            attrs.getValue("SmtpServerAddress");
            if (attrs.getValue("SmtpServerAddress") == null || attrs.getValue("SmtpServerAddress") == string.Empty)
            {
                throw new GenericException("Server address is empty");
            }
            if (attrs.getValue("SmtpServerAuthorization") == "1")
            {
                if (attrs.getValue("SmtpServerLogin") == null || attrs.getValue("SmtpServerLogin") == string.Empty)
                {
                    throw new GenericException("You must enter user login for server authorization");
                }
            }
            if (attrs.getValue("SmtpServerAuthorization") == "1")
            {
                if (attrs.getValue("SmtpServerPassword") == null || attrs.getValue("SmtpServerPassword") == string.Empty)
                {
                    throw new GenericException("You must enter user password for server authorization");
                }
            }
        }

        /// <summary>
        /// Maps the selected option to an extension: 0 gives "zip", 1 gives "zippy", and 2 gives
        /// the custom text box value. Choosing option 2 with an empty box, or any other index,
        /// gives "zip".
        /// </summary>
        private string _getExtension()
        {
            string sExt = "zip";
            switch (this.ddlExt.SelectedIndex)
            {
                case 0: sExt = "zip"; break;
                case 1: sExt = "zippy"; break;
                case 2: if (this.txtExt.Value != null && this.txtExt.Value != string.Empty) sExt = this.txtExt.Value; break;
                default: sExt = "zip"; break;
            }

            return sExt;
        }

        /// <summary>
        /// Does the reverse of _getExtension: "zip" selects option 0 and "zippy" selects option 1.
        /// Any other non-empty value, such as "tar", selects option 2 and goes into the text box,
        /// while null or empty resets to option 0 with "zip".
        /// </summary>
        private void _setExtension(string ext)
        {
            if (ext == "zip")
                this.ddlExt.SelectedIndex = 0;
            if (ext == "zippy")
                this.ddlExt.SelectedIndex = 1;
            if (ext != "zip" && ext != "zippy")
            {
                if (ext != null && ext != string.Empty)
                {
                    this.ddlExt.SelectedIndex = 2;
                    this.txtExt.Value = ext;
                }
                else
                {
                    this.ddlExt.SelectedIndex = 0;
                    this.txtExt.Value = "zip";
                }
            }
        }

	}
}
