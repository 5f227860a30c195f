/*
 * Drives a browser-based setup wizard that creates or connects a SQL database, initializes or
 * migrates it, writes site-wide settings, restarts the controller service and deploys the local
 * agent. Page_Load prepares the form on first view. Install then runs one stage per request and
 * streams progress HTML and script into the response as it works. The hidden stage field carries
 * the current stage between requests, and newStage plus the OnProgress handler make the client
 * resubmit for the next stage. A static lock lets only one install run at a time across all
 * requests, and every step is also logged through InstallLogWriter.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Web;

using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.UI.Setup
{
    /// <summary>
    /// Wizard page whose install work is split across several postbacks. Each postback resumes from
    /// the value of the hidden stage field.
    /// </summary>
    public class SetupWizard : InstallationPage
    {
        protected System.Web.UI.WebControls.TextBox txtDataBase;
        protected System.Web.UI.WebControls.RadioButton dbExist;
        protected System.Web.UI.WebControls.TextBox txtOrganization;
        protected System.Web.UI.WebControls.TextBox txtEmail;
        protected System.Web.UI.WebControls.TextBox txtSmtpServer;
        protected System.Web.UI.WebControls.RadioButton dbNew;

        protected System.Web.UI.HtmlControls.HtmlInputText txtServer;
        /// <summary>
        /// Client-side stage marker read by Install, RestoreProgress and stagePerformed. Values
        /// used here include connectToDb, initDb and the agent-install stages.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden stage;
        protected System.Web.UI.HtmlControls.HtmlInputHidden stageData;
        /// <summary>
        /// Holds "update" once SetupProcess has detected an update run, so later postbacks can
        /// restore isUpdate.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden globalData;

        protected System.Web.UI.HtmlControls.HtmlInputCheckBox chkMonitoring;
        protected System.Web.UI.HtmlControls.HtmlInputCheckBox chkDiscover;
        protected System.Web.UI.HtmlControls.HtmlInputCheckBox chkSmtpAuth;

        protected System.Web.UI.WebControls.TextBox Textbox1;
        protected System.Web.UI.WebControls.TextBox Textbox2;
        protected System.Web.UI.WebControls.TextBox Textbox3;
        protected System.Web.UI.WebControls.TextBox txtLogin;
        protected System.Web.UI.WebControls.TextBox txtPassword;
        protected System.Web.UI.WebControls.TextBox txtConfirm;
        protected System.Web.UI.HtmlControls.HtmlInputCheckBox chkWireDiscover;
        protected System.Web.UI.HtmlControls.HtmlInputCheckBox chkSnmpComunity;
        protected System.Web.UI.HtmlControls.HtmlInputText txtBase;
        protected System.Web.UI.HtmlControls.HtmlInputButton btnSubmit;
        protected System.Web.UI.HtmlControls.HtmlInputCheckBox Checkbox1;

        /// <summary>
        /// Schedule settings passed to install_agent only for a fresh install on a new database
        /// with Checkbox1 checked.
        /// </summary>
        protected Belronor.WiFiOwl.UI.SchTasks.ScheduleCtrl scheduleCtrl;

        /// <summary>
        /// Public page state filled in Page_Load; SqlServers and DataBases come from GetDataBases,
        /// the default server and database from configuration or the machine name.
        /// </summary>
        public string Networks = "";
        public string SqlServers = "";
        public string DataBases = "";
        public string defDbName = "";
        public string defServer = "";
        public bool isSetting = false;
        protected Belronor.WiFiOwl.UI.CommonCtrls.AccountsListControl acountCtrl;
        /// <summary>
        /// When its value is "true", update mode is switched off both in Page_Load and in Install.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hidSuppressUpdate;
        protected Belronor.WiFiOwl.UI.CommonCtrls.VectorEditListBox vSubnetworks;
        protected Belronor.WiFiOwl.UI.CommonCtrls.VectorEditListBox vSnmpCommunity;
        /// <summary>
        /// Static, so it is shared by every request in the application domain. Install holds it for
        /// a whole stage, and Page_Load only checks whether it is free.
        /// </summary>
        private static Object m_installLock = new Object();
        /// <summary>
        /// Form fields that tell Install which database path was chosen and what progress to show.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hWasBaseChanged;
        protected System.Web.UI.WebControls.DropDownList ddlSecurityLevel;
        protected System.Web.UI.WebControls.TextBox txtFromEmail;

        #region Page_Load

        /// <summary>
        /// Runs on every request. Only the first view fills defaults, lists and control state, and
        /// the rest picks the mode: test run, update, settings or fresh install.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
            {
                // Remembers update mode in a hidden field, because SetupProcess reads web.config
                // and its answer can change once setup_progress becomes "complete".
                if (SetupProcess())
                    globalData.Value = "update";

                // Checks the install lock without keeping it. If another request is inside
                // Install, this view is sent to the wizard redirect page instead of a second form.
                if (!Monitor.TryEnter(m_installLock))
                {
                    Log.writeFailed(LogLevel.ERROR, "Failed to aquire SetupWizard install lock on Page_Load");
                    Server.Transfer(SiteLayout.WizardRedirect);
                }

                Monitor.Exit(m_installLock);

                StartIsConnectedPolling();

                acountCtrl.Accounts = new string[] { };
                acountCtrl.Passwords = new string[] { };

                // Network and SQL server lookups run as the signed-in Windows user. Any failure to
                // impersonate, or in a lookup, is ignored, and the matching list stays empty.
                WindowsImpersonationContext wic = null;
                try
                {
                    wic = ((WindowsIdentity)User.Identity).Impersonate();
                    Log.addWriter(new InstallLogWriter(), "install");
                }
                catch (Exception)
                {}

                try
                {
                    ArrayList netList = GetNetworksArray();
                    vSubnetworks.ElementsColl = netList;
                    vSubnetworks.needCheckIP = true;
                }
                catch (Exception)
                {}
                
                try
                {
                    GetDataBases(out SqlServers, out DataBases);
                }
                catch (Exception)
                {}
                
                // Impersonation is undone and the install log writer removed only if impersonation
                // succeeded, so wic stays null otherwise.
                if (wic != null)
                {
                    wic.Undo();
                    Log.removeWriter("install");
                }

                // Default SNMP community names offered in the editable list.
                ArrayList snmpComList = new ArrayList();
                snmpComList.Add("public");
                snmpComList.Add("private");
                vSnmpCommunity.ElementsColl = snmpComList;

            }
            // Read-only users get a view without a submit button. Any postback from them is
            // answered with an empty 204 No Content response and ends there.
            if (AccessLevel == AccessLevelRead)
            {
                if (IsPostBack)
                {
                    Response.StatusCode = 204;
                    Response.End();
                }
                else
                {
                    btnSubmit.Visible = false;
                    this.dbNew.Enabled = false;
                    this.dbExist.Enabled = false;
                }
            }

            // A test run impersonates the user for the rest of this request and always takes the
            // non-update path.
            if (Request.QueryString["test"] == "true")
            {
                ((WindowsIdentity)User.Identity).Impersonate();
                isUpdate = false;
            }
            else
                isUpdate = SetupProcess();

            if (hidSuppressUpdate.Value != null && hidSuppressUpdate.Value == "true")
                isUpdate = false;

            // Update mode preselects the existing database and reads the current server and
            // database names from configuration.
            if (isUpdate)
            {
                defDbName = ReadConfig("database");
                defServer = ReadConfig("server");

                dbExist.Checked = true;
            }
            else if(Request.QueryString["isSetting"] != null && Request.QueryString["isSetting"]=="true")
            {
                isSetting = true;
                if (!IsPostBack)
                {
                    defDbName = ReadConfig("database");
                    defServer = ReadConfig("server");
                    if(defServer == "")
                        defServer = Environment.MachineName.ToLower();
                        
                    dbExist.Checked = true;
                }
            }
            else
            {
                // A fresh install starts with discovery and monitoring checked and with sample
                // e-mail and SMTP values.
                if (!IsPostBack)
                {
                    chkDiscover.Checked = true;
                    chkMonitoring.Checked = true;
                    txtEmail.Text = "johndoe@company.com";
                    txtFromEmail.Text = "agent@mailer.example";
                    txtSmtpServer.Text = "mail.company.com";
                }
            }

            // When no SQL servers were found and no default is known, the local machine is offered
            // as the server.
            if(defServer == "" && SqlServers.Trim() == "")
                defServer = Environment.MachineName.ToLower();
        }

        #endregion

        /// <summary>
        /// Reads web.config as raw text and returns true only if "update_process" appears between
        /// key="setup_progress" and the next "/&gt;". A missing file or a missing key gives false.
        /// </summary>
        public bool SetupProcess()
        {
            bool retval = false;
            string cnfgpath = Path.Combine(Request.PhysicalApplicationPath, "web.config");
            try 
            {
                using(StreamReader sr = File.OpenText(cnfgpath))
                {
                    string s = sr.ReadToEnd();
                    int ns = s.IndexOf("key=\"setup_progress\"");
                    int ne = s.IndexOf("/>", ns);
                    // For an entry such as key="setup_progress" value="update_process" />, the
                    // search range covers the value, so the method returns true.
                    if(ns >= 0 && s.IndexOf("update_process", ns, ne - ns) >= 0)
                        retval = true;
                }
            }
            catch{}
            return retval;
        }

        /// <summary>
        /// Counter for step blocks written in this response. Every step helper bumps it, and the
        /// scripts address the latest block as step{CurStep}.
        /// </summary>
        private int CurStep = 0;
        public bool isAgent = false;
        public bool isUpdate = false;

        #region Steps and progress indication

        /// <summary>
        /// Step names already started in this request, so NewStep ignores a repeat of the same
        /// name.
        /// </summary>
        private Hashtable steps = new Hashtable();
        /// <summary>
        /// Starts a visible step block with an empty progress bar, a hidden OK image and a hidden
        /// error link, then scrolls it into view. flush pushes it to the browser at once.
        /// </summary>
        void NewStep(string stepName, bool flush)
        {
            if(steps.ContainsKey(stepName))
                return;
            steps[stepName] = true;
            CurStep++;
            // Placeholder {1} is the step number. With CurStep 3, the block gets ids step3,
            // step3_bar, step3_line and step3_image, which SetStepProgressRate and EndStep use
            // later.
            Response.Write(
String.Format(
@"
                <div id=""step{1}"">
                    <span class=""lbStep"">{0}</span>
                    <span id=""step{1}_bar"" class=""progressBar"">
                        <span id=""step{1}_line"" class=""progressLine"" style=""WIDTH:0%""></span>
                    </span>
                    <img id=""step{1}_image"" style=""DISPLAY:none"" src=""images/ok.gif"" />&nbsp;
                    <a class='errmsg' src='' id='step{1}_errorhref' target='_blank' style='display:none'>(View details)</a>
                </div>
                <script language=javascript>
                    step{1}.scrollIntoView();
                </script>
                ", stepName, CurStep));
            if(flush)
                Response.Flush();
        }

        /// <summary>
        /// Writes a step that finished in an earlier request, as a name with an OK image and no
        /// bar, so the log shown after a resubmit matches the earlier one.
        /// </summary>
        void CompletedStep(string stepName, bool flush)
        {
            CurStep++;
            Response.Write(
String.Format(
@"
                <div id=""step{1}"">
                    <span class=""lbStep"">{0}</span>
                    <img id=""step{1}_image"" src=""images/ok.gif"" />&nbsp;                    
                </div>", stepName, CurStep));
            if(flush)
                Response.Flush();
        }

        /// <summary>
        /// Writes a step that is still running, with its bar set to progress percent.
        /// RestoreProgress uses it for the agent step.
        /// </summary>
        void IncompleteStep(string stepName, int progress, bool flush)
        {
            CurStep++;
            Response.Write(
String.Format(
@"
                <div id=""step{1}"">
                    <span class=""lbStep"">{0}</span>
                    <span id=""step{1}_bar"" class=""progressBar"">
                        <span id=""step{1}_line"" class=""progressLine"" style=""WIDTH:{2}%""></span>
                    </span>
                    <img id=""step{1}_image"" style=""DISPLAY:none"" src=""images/ok.gif"" />&nbsp;
                    <a class='errmsg' src='' id='step{1}_errorhref' target='_blank' style='display:none'>(View details)</a>
                </div>", stepName, CurStep, progress));
            if(flush)
                Response.Flush();
        }

        /// <summary>
        /// Tells the parent frame that the reload this frame was waiting for has finished.
        /// </summary>
        void notityReloadEnd()
        {
            Response.Write("<script language=\"javascript\">setWaitReload(window.parent, 'false');</script>");
            Response.Flush();
        }

        /// <summary>
        /// Redraws the steps from earlier requests after the page resubmits. Database steps are
        /// shown as done, the overall-information step only for a new database, and the agent step
        /// as part done, with a width that depends on the stage.
        /// </summary>
        void RestoreProgress()
        {
            // Step titles must match those that Install gave NewStep, so the redrawn log reads the
            // same.
            string dbStep = this.dbNew.Checked ? "Creating database" : "Connecting to the existing database";
            string dbInitStep = this.dbNew.Checked ? "Initializing new database" : "Migrating existing database";
            string overallStep = "Setting overall information";

            string agentInstall = (isUpdate)?"Updating Agent":"Installing Agent";

            if(stage.Value == "spider-uninstall")
            {
                CompletedStep(dbStep, false);
                CompletedStep(dbInitStep, false);
                if(this.dbNew.Checked)
                    CompletedStep(overallStep, false);
                IncompleteStep(agentInstall, 5, false);
            }
            if(stage.Value == "agent-uninstall")
            {
                CompletedStep(dbStep, false);
                CompletedStep(dbInitStep, false);
                if(this.dbNew.Checked)
                    CompletedStep(overallStep, false);
                IncompleteStep(agentInstall, 10, false);
            }
            if(stage.Value == "am-uninstall")
            {
                CompletedStep(dbStep, false);
                CompletedStep(dbInitStep, false);
                if(this.dbNew.Checked)
                    CompletedStep(overallStep, false);
                IncompleteStep(agentInstall, 25, false);
            }
            if(stage.Value == "am-install")
            {
                CompletedStep(dbStep, false);
                CompletedStep(dbInitStep, false);
                if(this.dbNew.Checked)
                    CompletedStep(overallStep, false);
                IncompleteStep(agentInstall, 50, false);
            }
            // A prefix test, so "agent-install", "agent-install0" and "agent-install1" all match
            // and show the agent step at 5%.
            if(stage.Value.IndexOf("agent-install") == 0)
            {
                CompletedStep(dbStep, false);
                CompletedStep(dbInitStep, false);
                if(this.dbNew.Checked)
                    CompletedStep(overallStep, false);
                IncompleteStep(agentInstall, 5, false);
            }
            Response.Flush();
        }

        /// <summary>
        /// Handler for OnProgress. It moves the current step's bar to rate percent; a rate of -1
        /// instead sets the stage to initDb and submits the form, which starts the next request.
        /// </summary>
        void SetStepProgressRate(int rate)
        {
            if(rate == -1)
            {
                Response.Write("<script language=javascript>Wizard.stage.value = 'initDb';  Wizard.submit();</script>");
                Response.Flush();
                return;
            }
            Response.Write(
String.Format(
@"
                <script language=""javascript"">
                    step{0}_line.style.width = '{1}%';
                </script>
                ", CurStep, rate));
            Response.Flush();
        }

        /// <summary>
        /// Switches the client to stage name in both this frame and the parent frame and marks the
        /// parent as waiting. It then submits the form again after 10 seconds, so the next request
        /// continues from that stage.
        /// </summary>
        void newStage(string name)
        {
            Response.Write(@"<script language='javascript'>
	function CheckStageCompleted()
	{
		window.document.Wizard.submit();
	}
    setWaitReload(window.parent, 'true');
	parent.Wizard.stage.value = """ + name + @""";
	Wizard.stage.value = """ + name + @""";
	window.setTimeout('CheckStageCompleted()', 10000);
</script>");
			// Makes the finally block in Install log "- reloading -" instead of "-- FINISH ---".
			waitReload = true;
            Response.Flush();
        }

        /// <summary>
        /// Closes the current step with an OK or failure image and returns succefull unchanged, so
        /// callers can write if(!EndStep(x)) return;. A failure also writes logs and an error
        /// panel.
        /// </summary>
        bool EndStep(bool succefull)
        {
			if(succefull)
				SetStepProgressRate(100);
            string src = (succefull)? "images/ok.gif" : "images/notok.gif";
            Response.Write(
String.Format(
@"
                <script language=""javascript"">
                    step{0}_bar.style.display = 'none';
                    window.document.images['step{0}_image'].src = '{1}';
                    window.document.images['step{0}_image'].style.display = '';
                </script>
                ", CurStep, src));
            if(!succefull)
            {
                if(Exception != null)
                {
                    Log.write(LogLevel.ERROR, Exception.ToString());
                    Log.writeFailed(LogLevel.ERROR, "Install failed");
                }
                // On failure, collected error details are dumped to the log file whether or not an
                // exception was stored.
                Belronor.WiFiOwl.Utils.TechSupport.dumpErrorsToLogFile();
                Log.write(LogLevel.ERROR, "System Event Log added to event.log file");

                if(Exception != null)
                {
                    // The stored exception is written to an error file, and its encoded reference
                    // becomes the error query value of the links below.
                    string error = Belronor.WiFiOwl.UI.Common.Error.addErrorToFile(Exception);

                    // Extra query text appended to both links, giving the error page address again
                    // with the same error value as the _pp parameter.
                    string extraResendInfo = String.Format("&_sh=false&_pp={0}?{1}={2}",
                        SiteLayout.Error,
                        "error",
                        HttpUtility.UrlEncode(error)
                    );

                    // showCrushPanel gets the step number, a view link, a send link that adds
                    // act=send, and the update flag as a JavaScript boolean. The message is
                    // HTML-encoded before it is shown.
                    Response.Write(
String.Format(
@"
                        <script language=""javascript"">
                            setInstallFinished(window.parent);
                            showCrushPanel({0}, '{1}?{2}={3}{8}', '{1}?{2}={3}&{6}={7}{8}', {5});
                        </script>
                        <div><span class='errmsg'>{4}</span></div>",
CurStep,
SiteLayout.Error, "error", HttpUtility.UrlEncode(error), 
HttpUtility.HtmlEncode(ErrorMessage), isUpdate.ToString().ToLower(),
"act", "send", // 6, 7
extraResendInfo)); // 8
                }
                else
                {
                    // With no stored exception, only the encoded message is shown; the script is
                    // inside an HTML comment, so the browser does not run it.
                    Response.Write(String.Format(
@"
                        <!--script language='javascript'>
                            setInstallFinished(window.parent);
			                parent.Wizard.btnSubmit.disabledex = false;
                        </script-->
                        <div><span class='errmsg'>{0}</span></div>", HttpUtility.HtmlEncode(ErrorMessage)));
                }
            }
            Response.Flush();
            return succefull;
        }

        #endregion

        /// <summary>
        /// Tells whether stage name comes at or before the current stage in the ordered list
        /// stages. With current "agent-install1", name "agent-install0" gives true and
        /// "agent-install" gives false; a current value not in the list gives false.
        /// </summary>
        bool stagePerformed(string name, string[] stages)
        {
            string cur = this.stage.Value;
            bool wasStage = false;
            foreach(string st in stages)
            {
                if(name == st)
                    wasStage = true;
                if(cur == st)
                    return wasStage;
            }
            return false;
        }

        /// <summary>
        /// Discovery runs in update mode, for an existing database outside settings mode, or for a
        /// new database when the discovery box is checked.
        /// </summary>
        bool shouldDiscover()
        {
            return
                isUpdate ||
                (this.dbExist.Checked && !isSetting) ||
                (!this.dbExist.Checked && this.chkDiscover.Checked);
        }

        /// <summary>
        /// Returns the single Site instance and throws FatalException when there is none or more
        /// than one, because agent deployment and the discovery task need exactly one site.
        /// </summary>
        Instance getSite()
        {
            Instance[] instances = this.Cfg.getClassInstances(this, Model.ModelClasses["Site"], false);
            if(instances.Length>1)
                throw new FatalException("Too many sites.");
            if(instances.Length==0)
                throw new FatalException("Can not find site.");
            return instances[0];
        }
        /// <summary>
        /// Puts data into the client's hidden stageData field through a script; Install sets it to
        /// "true" after SQL rights were granted.
        /// </summary>
        void setStageData(string data)
        {
            Response.Write("<script language=javascript>Wizard.stageData.value = '" + data + "';</script>");
            Response.Flush();
        }
        /// <summary>
        /// Runs the agent stages. The first call ends the previous step, starts the agent step,
        /// checks reports and scheduled tasks, then schedules stage agent-install0 and returns
        /// false. The next request deploys the agent. The method returns true when Install should
        /// go on to the redirect script.
        /// </summary>
        public bool DoRest()
        {
            // Order of stages used by stagePerformed; an entry counts as done once the client
            // stage is that entry or a later one.
            string[] features = new string[]
            {
                "initDb",
                "agent-install0",
                "agent-install1",
                "agent-install",
                "discovery-install"
            };

            // Set on entry, so the finally block in Install marks setup as complete and writes the
            // closing script for any request that reached this method.
            isAFStepFinished = true;

            if(!stagePerformed("agent-install0", features))
            {
                try
                {
                    shouldDiscover();

			        EndStep(true);
                    NewStep(isUpdate?"Updating Agent":"Installing Agent", true);

                    install_checkUserReports();
                    install_checkScheduledTasks();
                
                    // This request ends here; the scheduled resubmit comes back with stage
                    // agent-install0, which skips this block.
                    newStage("agent-install0");
                    return false;
                }
                catch(Exception ex)
                {
                    ErrorMessage = ex.Message;
                    Exception = ex;
			        Log.write(LogLevel.ERROR, ex.ToString());
                    EndStep(false);
					return false;
                }
            }

            if(!stagePerformed("agent-install1", features))
            {
                try
                {
                    bool bDisc = shouldDiscover();

                    // The agent is deployed on a fresh install, or on update when the manager
                    // reports that it needs updating. An installed local agent is removed first.
                    if(!isUpdate || Belronor.WiFiOwl.Agent.Manager.shouldUpdateSpider())
                    {
                        if(Belronor.WiFiOwl.Agent.Manager.IsLocalAgentInstalled())
                            Belronor.WiFiOwl.Agent.Manager.UndeployAgentLocally(this, getSite(), true, false, true);
                        Belronor.WiFiOwl.Agent.Manager.DeployAgentLocally(this, getSite(), bDisc, this.ddlSecurityLevel.SelectedValue);
                    }

                    if (bDisc)
                    {
                        // Queues a high-priority rescan task for the site and records a "waiting"
                        // event for it. Its id is kept so the final redirect can open the
                        // discovery view.
                        LogAction actInfo = DataReceiver.DataReceiver.addAgentTask(
                            this, 
                            "Rescan Network",
                            "Task has been assigned by Setup Wizard",
                            DateTime.Now, 
                            getSite(), 
                            new DiscoveryTask(
                            "high",
                            this.ddlSecurityLevel.SelectedValue, new SendMailInfo()));
                        BTasks.addEvent(actInfo, DataReceiver.EventType.Neu, "Waiting for agent response", "", DateTime.Now);

                        
                        m_discoveryActionId = actInfo.Id;
                    }

                    bool rv = false;
						
                    // Schedule settings are passed only for a fresh install on a new database with
                    // Checkbox1 checked; otherwise null is passed.
                    if(!isUpdate && this.Checkbox1.Checked && this.dbNew.Checked)
                        rv = install_agent(bDisc, scheduleCtrl, ddlSecurityLevel.SelectedValue);
                    else
                        rv = install_agent(bDisc, null, ddlSecurityLevel.SelectedValue);

					// A failed agent install is shown as failed, but true is still returned, so
					// Install still writes its redirect and finish script.
					if(!EndStep(rv))
						return true;
                }
                catch(Exception ex)
                {
                    ErrorMessage = ex.Message;
                    Exception = ex;
			        Log.write(LogLevel.ERROR, ex.ToString());
                    EndStep(false);
					return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Entry point for one install request. It locks, impersonates the user and either resumes
        /// the agent stages or runs the database stages, then writes redirect script. In its
        /// finally it releases the lock and, once DoRest was reached, marks setup complete in
        /// configuration.
        /// </summary>
        public void Install()
        {
            bool forceReload = false;
            // Clears the parent's waiting flag first, because each request in the stage chain
            // starts after a resubmit.
            notityReloadEnd();

            // Update mode is restored from the hidden field unless the user suppressed it.
            if(globalData.Value != null && globalData.Value == "update" &&
                hidSuppressUpdate.Value != null && hidSuppressUpdate.Value != "true")
                isUpdate = true;

            try
            {
                ((WindowsIdentity)User.Identity).Impersonate();
                try
                {
                    // Only one install can run in the application domain. A second one fails at
                    // once with a message, which the catch below renders as an error step.
                    if (!Monitor.TryEnter(m_installLock))
                        throw new GenericException("Wifi-Owl application is being updated by another user or from another window.");

                    Log.addWriter(new InstallLogWriter(), "install");

                    bool bDiscover = false;
                    string txtOrgName = "";
                    bool bMonitor = false;
                    string txtSMTPserver = "";
                    string txtAccount = "";
                    string txtPassword = "";
                    ArrayList alSubneworks = new ArrayList();
                    ArrayList alSnmpCommunity = new ArrayList();

                    // Progress reports raised while this request runs drive the current step's
                    // bar, and -1 starts the initDb request.
                    this.OnProgress +=new ClassProgressHandler(SetStepProgressRate);
		            string sDbStep = dbNew.Checked ? "Creating database" : "Connecting to the existing database";

                    bool bDbCreated = dbNew.Checked;
                    bool bChanged = dbChanged(txtServer.Value, txtBase.Value);
                    // Requests resuming after an agent stage skip the database work: they redraw
                    // earlier steps and continue in DoRest.
                    if(stage.Value.IndexOf("agent-install") == 0)
                    {
                        try
                        {
                            RestoreProgress();
							if(!DoRest())   // "Installing Agent"
						        return;
                            
                        }
                        catch(Exception ex)
                        {
                            ErrorMessage = ex.Message;
                            Exception = ex;
                            Log.write(LogLevel.ERROR, ex.ToString());
                            EndStep(false);
                            return;
                        }
                    }
                    else
                    {
                        // Database stages start with COM+ registration and file access rights for
                        // the ASP.NET account.
                        registerComPlus();
                        grantFileAccessRights(aspUserName);

                        Log.write(LogLevel.ERROR, "db step");

                        NewStep(sDbStep, true);

                        // The connectToDb request only creates or connects the database and ends.
                        // A requested new database that already exists is treated as existing, so
                        // it is not created twice.
                        if(stage.Value == "connectToDb")
                        {
                            processLocalMSSQLInstances(txtServer.Value);

                            bool newDb = this.dbNew.Checked;
                            if(newDb)
                            {
                                if(isDbCreated(txtServer.Value, txtBase.Value))
                                    newDb = false;
                            }

					        EndStep(install_connectToDb(txtServer.Value, txtBase.Value, newDb));
						    return;
                        }

					    // Any other database stage means the connect step succeeded in an earlier
					    // request, so it is closed as OK before initialization starts.
					    EndStep(true);
                        NewStep(dbNew.Checked ? "Initializing new database" : "Migrating existing database", true);

                        // ensure sql access rights of the NT AUTHORITY\System account in the database
                        try
                        {
                            // The local System account is given SQL access to the configured
                            // database; on success the client's stageData is set to "true". A
                            // failure stops the request with an error step.
                            if (Belronor.WiFiOwl.Agent.Manager.grantSqlAccessRights(
                                System.Configuration.ConfigurationSettings.AppSettings["connectionString"],
                                @"NT AUTHORITY\System"))
                            {
                                setStageData("true");
                            }
                        }
                        catch (Exception ex)
                        {
                            Exception = ex;
                            ErrorMessage = ex.Message;
                            EndStep(false);
                            Log.write(LogLevel.ERROR, ex.ToString());
                            Log.writeFailed(LogLevel.ERROR, "Install failed");
                            return;
                        }

                        if(!EndStep(install_initDb(dbNew.Checked)))
                            return;

                        Log.write(LogLevel.ERROR, "overall information");
                
                        // Discovery and monitoring options are read from the form only for a new
                        // database; an existing database takes discovery whenever settings mode is
                        // off.
                        if(this.dbExist.Checked)
                        {
                            bDiscover = (!isSetting);
                        } 
                        else 
                        {
                            bDiscover = this.chkDiscover.Checked;
                            // Subnet and SNMP community lists are passed on only when wired
                            // discovery is checked, and communities only when their own box is
                            // checked too; otherwise empty lists are used.
                            if(bDiscover && chkWireDiscover.Checked)
                            {
                                alSubneworks = vSubnetworks.ElementsColl;
                                if (chkSnmpComunity.Checked)
                                {
                                    alSnmpCommunity = vSnmpCommunity.ElementsColl;
                                }
                            }
                        
            			    if(this.chkMonitoring.Checked)
                            {
                                bMonitor = this.chkSmtpAuth.Checked;
                                txtSMTPserver = this.txtSmtpServer.Text;
                                if(bMonitor)
                                {
                                    txtAccount = this.txtLogin.Text;
                                    txtPassword = this.txtPassword.Text;
                                }
                            }
                        }
                        // An empty organization name defaults to "Local Network".
                        if(txtOrgName == "")
                            txtOrgName = "Local Network";

                        if(this.dbNew.Checked)
                        {
                            NewStep("Setting overall information", true);
                            string txtEmailFrom = "";
                            string txtOrgFrom = "Organization";
                            // The organization keeps the default "Organization" when the field is
                            // blank or still holds the "[Organization]" placeholder.
                            if(txtOrganization.Text.Trim() != "" && txtOrganization.Text.Trim() != "[Organization]")
                                txtOrgFrom = txtOrganization.Text.Trim();
                            if(chkMonitoring.Checked)
                            {
                                txtEmailFrom = txtEmail.Text.Split('@')[0];
                            }

                            if(!EndStep(install_overall(
                                txtOrgFrom,
                                txtEmailFrom, txtEmail.Text, txtOrgName, alSubneworks, alSnmpCommunity,
                                txtSmtpServer.Text, txtFromEmail.Text, chkMonitoring.Checked && chkSmtpAuth.Checked,
                                txtAccount, txtPassword, acountCtrl)))
                                return;
                        }
                        else
                        {
                            // check whether we have site written in database
                            int nCount = 0;
                            Instance objSite = null;
                            // An existing database with no root instance still gets the overall
                            // information. Errors while reading roots are ignored, so they count
                            // as zero roots.
                            try
                            {
                                Instance[] roots = Cfg.getRootInstancesEx(this);
                                nCount = roots.Length;
                                if(roots.Length > 0)
                                    objSite = roots[0];
                            }
                            catch
                            {
                            }
                            if(nCount == 0)
                            {
                                NewStep("Setting overall information", true);
                                string txtEmailFrom = "";
                                string txtOrgFrom = "Organization";
                                if(!EndStep(install_overall(
                                    txtOrgFrom,
                                    txtEmailFrom, txtEmail.Text, txtOrgName, alSubneworks, alSnmpCommunity,
                                    txtSmtpServer.Text, txtFromEmail.Text, chkMonitoring.Checked && chkSmtpAuth.Checked,
                                    txtAccount, txtPassword, acountCtrl)))
                                    return;
                            }
                            else
                            {
                                // When a root exists, only its License attribute is refreshed from
                                // the support module's license text.
                                Belronor.WiFiOwl.Config.Attributes attributes = new Belronor.WiFiOwl.Config.Attributes(Model.RootObject.Class);
                                attributes.setValue("License", Belronor.WiFiOwl.Utils.TechSupport.LicenseText);

                                bool wasChanged;
                                Cfg.updateAttributes(this, objSite, attributes, out wasChanged);

                                Instance[] accessPoints = this.Cfg.getClassInstances((IModelContext)this.Page, Model.ModelClasses["BasicAccessPoint"], false);
                                // Access points with no MonitoringStatus value get "0"; access
                                // points that have a value are left as they are.
                                foreach(Instance ap in accessPoints)
                                {
                                    Belronor.WiFiOwl.Config.Attributes bapAttrs = ap.getAttributes((ICfgContext)this.Page);
                                    if(bapAttrs["MonitoringStatus"] == null || bapAttrs["MonitoringStatus"].Value == null)
                                    {
                                        bapAttrs = new Belronor.WiFiOwl.Config.Attributes(Model.ModelClasses["BasicAccessPoint"]);
                                        bapAttrs.setValue("MonitoringStatus", "0");
                                        Cfg.updateAttributes(this, ap, bapAttrs, out wasChanged);
                                    }
                                }
                            }
                        }
                        Log.write(LogLevel.ERROR, "stopping services");
					    // The controller service is stopped and waited on with no time limit, then
					    // started and given 60 seconds to reach Running. A failure is logged and
					    // raised as an ApplicationException, which the outer catch shows as an
					    // error step.
					    ServiceController service = new ServiceController(ProductEnvironment.ControllerServiceName);
					    if(service.Status != ServiceControllerStatus.Stopped)
						    service.Stop();
					    service.WaitForStatus(ServiceControllerStatus.Stopped);
					    if(service.Status != ServiceControllerStatus.Running)
					    {
						    service.Start();
						    try
						    {
							    service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 60));
						    }
						    catch(Exception ex)
						    {
							    Log.write(LogLevel.ERROR, ex.ToString());
                                throw new System.ApplicationException(
                                "Couldn't start Wifi-Owl Controller Service");
						    }
					    }

					    // After the database path, DoRest goes straight to its first agent stage;
					    // a false result means a resubmit has been scheduled.
					    if(!DoRest())   // skip part that was completed before server reboot
						    return;
                    }

                    Log.write(LogLevel.ERROR, "redirect information");

                    // A deployment id takes priority over a discovery id. For id 42 the top window
                    // goes to DiscoverMoon.aspx?depid=42 or ?discoveryId=42; with no id or no
                    // discovery it goes to wiFiDefault.aspx.
                    if (shouldDiscover() && m_deploymentActionId != 0)
                    {
                        addClientScript(@"AfterLoad = ""window.top.navigate('{0}?{1}={2}')""", "DiscoverMoon.aspx", "depid", m_deploymentActionId);
                    }
                    else if (shouldDiscover() && m_discoveryActionId != 0)
                    {
                        addClientScript(@"AfterLoad = ""window.top.navigate('{0}?{1}={2}')""", "DiscoverMoon.aspx", "discoveryId", m_discoveryActionId);
                    }
                    else
                    {
                        addClientScript(@"AfterLoad = ""window.top.navigate('wiFiDefault.aspx')""");
                    }

                    addClientScript(@"setInstallFinished(window.parent);");

                    Response.Flush();
                    Log.write(LogLevel.ERROR, "Install completed");
                }
                catch (Exception ex)
                {
                    renderError(ex);
                    Log.write(LogLevel.ERROR, ex.ToString());
                    Log.writeFailed(LogLevel.ERROR, "Install failed");
                }
                finally
                {
                    // Releases the install lock at the end of every request that reached this try
                    // block, whether it ended by return, error or a scheduled resubmit.
                    Monitor.Exit(m_installLock);

                    if (waitReload)
                        Log.write(LogLevel.ERROR, "- reloading -");
                    else
                        Log.write(LogLevel.ERROR, "-- FINISH ---");

                    try
                    {
                        // Runs only after DoRest was entered: it removes the install log writer
                        // and resets the cursors. It also calls SavedOnLoad, closes the HTML, and
                        // hides any later output in a hidden div.
                        if (isAFStepFinished)
                        {
                            Log.write(LogLevel.ERROR, "Update progress");

                            try
                            {
                                Log.removeWriter("install");
                            }
                            catch
                            { }

                            Response.Write(
                                @"<script language=""javascript"">
window.parent.document.body.style.cursor = '';				
window.document.body.style.cursor = '';				
SavedOnLoad();
		</script></html><div style='display:none'>");


                            Response.Flush();

                            forceReload = true;

                            // Writes "complete" into setup_progress, after which SetupProcess
                            // returns false.
                            SetConfigValue("setup_progress", "complete");
                        }
                    }
                    catch
                    { }

                }
            }
            catch
            {
            }

            // After a completed run on Windows versions with major version 5 and minor version
            // below 2, an exception is thrown out of the method.
            if(forceReload && Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor < 2)
                throw new Exception("StopIt!");
        }

        /// <summary>
        /// Shows an unexpected exception as a new failed step named "Unhandled error", using the
        /// same panel as other failures.
        /// </summary>
        void renderError(Exception ex)
        {
            Exception = ex;
            ErrorMessage = ex.Message;
            NewStep("Unhandled error", false);
            EndStep(false);
        }

        /// <summary>
        /// Wraps the formatted text in a script tag. The text goes through String.Format, so
        /// literal braces in it must be doubled.
        /// </summary>
        void addClientScript(string script, params object[] pars)
        {
            Response.Write("<script language='javascript'>\n" + String.Format(script, pars) + "\n</script>");
        }

        /// <summary>
        /// Returns the processed tooltip text for id from the report engine's tooltip table.
        /// </summary>
        public string getTooltip(string id)
        {
            return Belronor.WiFiOwl.RepEngine.ToolTips.processText(id);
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

        /// <summary>
        /// Set by DoRest; the finally block in Install uses it to decide whether setup is marked
        /// complete.
        /// </summary>
        public bool isAFStepFinished = false;

        /// <summary>
        /// Set by newStage; only changes the closing log line written in the finally block of
        /// Install.
        /// </summary>
        public bool waitReload = false;

        /// <summary>
        /// Write all data to install log file.
        /// </summary>
        class InstallLogWriter : RotatingLogWriter
        {
            /// <summary>
            /// Fixed version printed in each log file header.
            /// </summary>
            static System.Version s_version = new System.Version(1, 0, 0, 0);
            /// <summary>
            /// Static locks shared by all instances, so every writer of the install log is
            /// synchronized on the same objects.
            /// </summary>
            static System.Threading.ReaderWriterLock s_rwlock = new System.Threading.ReaderWriterLock();
            static object s_openlock = 0;

            /// <summary>
            /// Writes to files named from "install" in the configured log folder, rotating by the
            /// configured maximum size and file count.
            /// </summary>
            public InstallLogWriter() : base(
                System.IO.Path.Combine(AppCfg.Logs_Path, "install"),
                AppCfg.Logs_MaxFileSizeBytes,
                AppCfg.Logs_MaxFilesCount,
                s_rwlock, s_openlock)
            {
            }

            /// <summary>
            /// Writes file header.
            /// Ensures that TextWriter is locked.
            /// </summary>
            protected override void writeHeader(TextWriter writer)
            {
                // Header lines start with '#' and record the product name, the fixed version and
                // the creation time.
                writer.WriteLine("# {0} installation log", "Wifi-Owl");
                writer.WriteLine("# Version: {0}", s_version);
                writer.WriteLine("# Created: {0:MM'/'dd'/'yy-HH':'mm':'ss'.'fff}", DateTime.Now);
                writer.WriteLine("##############################################");
                writer.WriteLine("");
            }

            /// <summary>
            /// Writes file footer.
            /// Ensures that TextWriter is locked.
            /// </summary>
            protected override void writeFooter(TextWriter writer)
            {
                writer.WriteLine("");
                writer.WriteLine("##############################################");
                writer.WriteLine("# Finished: {0:MM'/'dd'/'yy-HH':'mm':'ss'.'fff}", DateTime.Now);
                writer.WriteLine("");
            }

            /// <summary>
            /// Writes line of text.
            /// Ensures that TextWriter is locked.
            /// </summary>
            protected override void writeText(TextWriter writer, string text)
            {
                // Each line is prefixed with a timestamp in
                // month/day/two-digit-year-hour:minute:second.millisecond form, followed by a
                // space.
                writer.WriteLine(String.Format("{0:MM'/'dd'/'yy-HH':'mm':'ss'.'fff} {1}", DateTime.Now, text));
            }
        }
    }
}
