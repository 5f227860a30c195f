/*
 * Drives an ASP.NET form that adds a new configuration instance under an owner or edits an
 * existing one. Page_Load reads the query parameters, works out the return URL, picks add or edit
 * mode and calls create, which resolves the class and member and then builds the editor controls
 * recursively for the class and each embedded class. The dynamic controls are rebuilt on every
 * request, so on a postback btnSave_Click can find them by their composed IDs and save the tree
 * top-down. Database work ends with SetComplete on success or SetAbort through OnException, and
 * each button finishes with a redirect.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.EnterpriseServices;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.UI.Cfg
{
    /// <summary>
    ///		Summary description for InstanceEditForm.
    /// </summary>
    public class InstanceEditForm : GenericPage
    {
        #region Controls' definitions
        protected System.Web.UI.WebControls.Button btnSave;
        protected System.Web.UI.WebControls.Button btnRefresh;
        protected System.Web.UI.WebControls.Panel PanelMain;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Panel pnlReturnToTop;
        /// <summary>
        /// In add mode this holds the owner instance id, read back by ButtonBack_Click to build the
        /// return URL.
        /// </summary>
        protected System.Web.UI.WebControls.Label LabelIdOwner;
        /// <summary>
        /// In add mode this holds the member name taken from MemberName, used by ButtonBack_Click
        /// to look up the member again.
        /// </summary>
        protected System.Web.UI.WebControls.Label LabelMemberName;
        protected System.Web.UI.WebControls.Button ButtonBack;
        protected System.Web.UI.WebControls.Label LabelIdSelf;
        protected System.Web.UI.WebControls.TextBox txtException;
        protected System.Web.UI.WebControls.Panel pnlException;
        /// <summary>
        /// Holds the computed return URL so that every click handler can redirect to it after the
        /// postback.
        /// </summary>
        protected Label LabelBackPage;
        protected System.Web.UI.WebControls.Panel Panel1;
        #endregion

        #region Fields
        /// <summary>
        /// Stays false for any action other than "edit", including a missing action, so unknown
        /// actions fall into add mode.
        /// </summary>
        private bool IsEdit = false;
        /// <summary>
        /// Set only in add mode; in edit mode it stays null.
        /// </summary>
        private Instance m_owner = null;                 // The owner instance of the member to create
        /// <summary>
        /// Set only in edit mode; in add mode it stays null, which tells the editors to create a
        /// new instance.
        /// </summary>
        private Instance m_instance = null;             // The instance to edit with this page (given, old instance or new instance)
        private ModelMember m_memberToAdd;              // The new member
        #endregion

        #region Methods
        #region Event handling methods
        private void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                // A BackPage value is used only if isLocalUrl accepts it; otherwise the explorer
                // path is the target.
                if (Request.Params["BackPage"] == null || !isLocalUrl(Request.Params["BackPage"]))
                {
                    this.LabelBackPage.Text = SiteLayout.CfgExplorer;
                }
                else
                {
                    this.LabelBackPage.Text = Request.Params["BackPage"];
                }

                // When tid is absent, any accepted BackPage is discarded and the explorer path is
                // used. Otherwise tid is appended, for example "Page.aspx" and tid 5 give
                // "Page.aspx?tid=5".
                if (Request.Params["tid"] == null)
                {
                    this.LabelBackPage.Text = SiteLayout.CfgExplorer;
                }
                else
                {
                    this.LabelBackPage.Text = this.LabelBackPage.Text + "?tid=" + Request.Params["tid"];
                }

                // The panel is hidden on each request and shown again only by OnException.
                pnlException.Visible = false;

                switch (Request.Params["action"])
                {
                    case "addNew":
                    case "addCustom":
                        IsEdit = false;
                        break;
                    case "edit":
                        IsEdit = true;
                        break;
                }

                if (IsEdit)
                {
                    btnRefresh.Text = "Refresh";
                    btnSave.Text = "Apply";
                }
                else
                {
                    btnRefresh.Text = "Clear";
                    btnSave.Text = "Add";
                }

                // create runs on every request, postbacks included, so the dynamic controls exist
                // with the same IDs before the click handlers run.
                create();
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
        }
        #endregion

        /// <summary>
        /// Returns true only for a non-empty, relative URL with no control characters.
        /// </summary>
        private static bool isLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            foreach (char c in url)
            {
                if (char.IsControl(c))
                {
                    return false;
                }
            }
            string trimmed = url.Trim();
            // Leading "//", "/\" or "\" would make the browser read the value as a host or network
            // path rather than a local page, so these are refused.
            if (trimmed.StartsWith("//") || trimmed.StartsWith("/\\") || trimmed.StartsWith("\\"))
            {
                return false;
            }
            Uri uri;
            return Uri.TryCreate(trimmed, UriKind.Relative, out uri);
        }

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ButtonBack.Click += new System.EventHandler(this.ButtonBack_Click);
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        #region addMemberToPanel
        /// <summary>
        /// Adds a hidden label holding the class name, then an InstanceEditorEx control. The ID of
        /// each is the panel ID plus a fixed suffix, and saveMember relies on those exact IDs.
        /// </summary>
        private void addMemberToPanel(
                                Panel panel,
                                ModelMember member,
                                ModelClass clsToAdd,
                                Instance instance
                                )
        {

            Label labelClass = new Label();
            labelClass.Visible = false;
            // The class name is kept in a control so that saveMember can resolve the ModelClass by
            // name when the form is posted back.
            labelClass.ID = panel.ID + "@lblCurrentClass";
            labelClass.Text = clsToAdd.Name;
            panel.Controls.Add(labelClass);


            InstanceEditorEx instanceEditor = (InstanceEditorEx)LoadControl("instanceEditorEx.ascx");
            instanceEditor.ID = panel.ID + "@instanceEditorEx";
            instanceEditor.Cfg = Cfg;
            instanceEditor.Model = Model;
            instanceEditor.ClassToAdd = clsToAdd;
            instanceEditor.BaseClass = member.Class;
            instanceEditor.Instance = instance;
            // The editor is enabled only for write access; any other level gives a read-only form.
            instanceEditor.IsEnabled = (AccessLevel == AccessLevelWrite);
            instanceEditor.OnException += new InstanceEditorEx.ExceptionHandler(OnException);

            panel.Controls.Add(instanceEditor);
        }
        #endregion

        #region addEmbeddedMember
        /// <summary>
        /// This method very important. Recursively load all the embedded classes reqiored for the current class.
        /// </summary>
        private void addEmbeddedMember(
                                Panel panel,
                                ModelClass clsToAdd,
                                ModelMember memberToAdd,
                                Instance instance
                                )
        {
            // The editor for the class itself comes first, and the panels for its embedded members
            // follow in AllMembers order.
            addMemberToPanel(panel, memberToAdd, clsToAdd, instance);

            // If class is embedded, load embedded class
            foreach (ModelMember member in clsToAdd.AllMembers)
            {
                // Only embedded, non-primitive, non-array members get a nested panel and editor.
                if ((member.DefinitionType == MemberDefinitionType.EmbeddedClass) && !member.IsPrimitive && !member.IsArray)
                {
                    Instance inst = null;
                    ModelClass embeddedClass = member.Class;
                    // In edit mode the first stored instance of the member is edited, and its own
                    // class is used instead of the member's declared class. When there is no
                    // stored instance, the declared class is kept and inst stays null.
                    if (IsEdit && (instance != null))
                    {
                        Instance[] instances = Cfg.getMemberInstances(this, instance, member);
                        if (instances.Length > 0)
                        {
                            inst = instances[0];
                            embeddedClass = inst.Class;
                        }
                    }

                    // A one-row table whose fixed 10em first cell is a spacer, so the nested panel
                    // in the second cell appears indented.
                    HtmlTable htmlTable = new HtmlTable();
                    htmlTable.Width = "100%";
                    HtmlTableRow htmlTableRow = new HtmlTableRow();
                    htmlTable.Rows.Add(htmlTableRow);

                    HtmlTableCell htmlTableCell = new HtmlTableCell();
                    htmlTableCell.VAlign = "center";
                    htmlTableCell.Width = "10em";
                    htmlTableRow.Cells.Add(htmlTableCell);
                    htmlTableCell.InnerHtml = "<br>";

                    HtmlTableCell htmlTableCell2 = new HtmlTableCell();
                    htmlTableCell2.Width = "100%";
                    htmlTableRow.Cells.Add(htmlTableCell2);

                    Panel p = new Panel();
                    // Nested IDs grow with each level, for example PanelMain@Address@Street.
                    // saveMember rebuilds the same chain to find the panels.
                    p.ID = panel.ID + "@" + member.Name;

                    p.Style.Add("LEFT", Convert.ToString(100));
                    p.Style.Add("POSITION", "relative");

                    htmlTableCell2.Controls.Add(p);

                    panel.Controls.Add(htmlTable);

                    addEmbeddedMember(p, embeddedClass, member, inst);
                }
            }
        }
        #endregion

        #region OnException
        /// <summary>
        /// Logs the full exception, aborts the current transaction and shows only the message to
        /// the user.
        /// </summary>
        private void OnException(Exception ex)
        {
            Log.writeFailed(LogLevel.Error, "Page failed with the exception : " + ex.ToString());

            Belronor.WiFiOwl.DbApi.ServicedComponentEx.SetAbort();
            this.pnlException.Visible = true;
            this.txtException.Text = ex.Message;
        }
        #endregion

        #region saveMember
        /// <summary>
        /// Saves the editor in this panel, then recurses into each embedded member's panel with the
        /// saved instance as the owner, so children are attached to the parent that was just
        /// created or updated.
        /// </summary>
        private Instance saveMember(Panel panel, Instance owner, ModelMember member)
        {
            InstanceEditorEx instanceEditor = (InstanceEditorEx)panel.FindControl(panel.ID + "@instanceEditorEx");
            Label labelCurrClass = (Label)panel.FindControl(panel.ID + "@lblCurrentClass");

            // The class comes from the hidden label written by addMemberToPanel, and it is used
            // only when a new instance is added.
            ModelClass currClass = Model.ModelClasses[labelCurrClass.Text];
            Instance inst;
            // The editor's own mode decides between updating the existing instance and creating
            // one under the owner.
            if (instanceEditor.IsEdit)
            {
                inst = instanceEditor.Save();
            }
            else
            {
                inst = instanceEditor.addNew(
                                            owner,
                                            member,
                                            currClass
                                            );
            }

            // Save the embedded classes
            foreach (ModelMember memberEx in inst.Class.AllMembers)
            {
                if (Utils.Model.isEmbedded(memberEx))
                {
                    // The panel ID must match the one composed in addEmbeddedMember for the same
                    // member name.
                    Panel p = (panel.FindControl(panel.ID + "@" + memberEx.Name) as Panel);
                    saveMember(p, inst, memberEx);
                }
            }

            return inst;
        }
        #endregion
        #endregion

        #region Event Handlers
        #region btnSave_Click
         private void btnSave_Click(object sender, System.EventArgs e)
         {
            Log.write(LogLevel.Debug, "Button 'btnSave' was pressed.");

            Instance inst = null;
            try
            {
                // Saves the whole tree starting at PanelMain, the root panel that create filled.
                inst = saveMember(PanelMain, m_owner, m_memberToAdd);
            }
            catch (Exception ex)
            {
                // After a failure the transaction is already aborted in OnException, so the method
                // returns without redirecting.
                OnException(ex);
                return;
            }

            // The transaction is committed only after the entire tree was saved without an
            // exception.
            Belronor.WiFiOwl.DbApi.ServicedComponentEx.SetComplete();
            // set default return to explorer
            if (m_memberToAdd.Class.Name == "AlertReceiver")
            {
                // Passing false to Redirect lets the request continue rather than ending it at
                // once, which is why return follows.
                Response.Redirect("ARmanager.aspx?idAR=" + inst.Id, false);
                return;
            }
            else
            {
                // When the stored back page is exactly the explorer path, the explorer is sent the
                // id of the saved instance and an "added" action.
                if (LabelBackPage.Text == SiteLayout.CfgExplorer)
                {
                    Response.Redirect(
                            LabelBackPage.Text + "?id=" + inst.Id + "&action=added",false);
                    return;
                }
                Response.Redirect(LabelBackPage.Text);
            }
        }
        #endregion

        #region btnRefresh_Click
         private void btnRefresh_Click(object sender, System.EventArgs e)
         {
            Log.write(LogLevel.Debug, "Button 'btnRefresh' was pressed.");

            // Refresh resets all the data inputted.
            Response.Redirect( Request.Url.ToString());
        }
        #endregion

        #region ButtonBack_Click
        private void ButtonBack_Click(object sender, System.EventArgs e)
        {
            Log.write(LogLevel.Debug, "Button 'ButtonBack' was pressed.");

            if (LabelBackPage.Text == SiteLayout.CfgExplorer)
            {
                string url;

                // In edit mode the explorer returns to the edited instance itself.
                if (IsEdit)
                {
                    url = LabelBackPage.Text + "?id=" + m_instance.Id;
                    Response.Redirect(url);
                    return;
                }

                // set default return to explorer
                url = LabelBackPage.Text + "?id=" + LabelIdOwner.Text;
                // The owner and member are resolved again because the fields from create are not
                // used here. Owner id and member name come from the labels set in create.
                Instance owner = Cfg.getInstance(this, Convert.ToInt32(LabelIdOwner.Text));
                ModelMember m = owner.Class.AllMembersEx[LabelMemberName.Text];
                // The member name is added to the URL only for Simple or ObjWithState proxy tree
                // items.
                if ((m.ProxyTreeItem == ProxyItemType.Simple) || (ProxyItemType.ObjWithState == m.ProxyTreeItem))
                {
                    url += "&member=" + LabelMemberName.Text;
                }
                Response.Redirect(url);
                return;
            }
            Response.Redirect(LabelBackPage.Text);
        }
        #endregion
        #endregion

        #region create
        /// <summary>
        /// Resolves the class to display and the member it belongs to, then builds the editor tree
        /// in PanelMain. In edit mode m_instance is supplied, and in add mode it stays null.
        /// </summary>
        private void create()
        {
            ModelClass clsToAdd = null;

            // Edit mode
            if (IsEdit)
            {
                int id = -1;
                if (Request.Params["id"] != null)
                {
                    id = Convert.ToInt32(Request.Params["id"]);
                }
                else
                {
                    // Edit mode cannot proceed without an id, and the exception reaches
                    // OnException in Page_Load.
                    throw new GenericException("Required parameter absent -'id'");
                }
                m_instance = Cfg.getInstance(this, id);
                clsToAdd = m_instance.Class;
                m_memberToAdd = m_instance.Member;
            }
            // Add mode
            else
            {
                // MemberName has the form member@ownerId with an optional @className, for example
                // "Items@12@Special" gives member "Items", owner 12 and class "Special".
                string[] tokens = Request.Params["MemberName"].Split('@');
                string memberName = tokens[0];
                LabelMemberName.Text = memberName;
                int ownerId = Convert.ToInt32(tokens[1]);
                LabelIdOwner.Text = ownerId.ToString();

                // Members of the new instance to add (m_memberToAdd) is obtained here
                m_owner = Cfg.getInstance(this, ownerId);
                if (m_owner == null)
                {
                    throw new GenericException("Owner instance id={0} not found in Db", ownerId);
                }

                m_memberToAdd = m_owner.Class.AllMembers[memberName];

                // With a third token, a class other than the member's declared class is created,
                // looked up by name in the model.
                if (tokens.Length > 2)
                {
                    clsToAdd = Model.ModelClasses[tokens[2]];
                }
                else
                {
                    clsToAdd = m_memberToAdd.Class;
                }
            }

            addEmbeddedMember(PanelMain, clsToAdd, m_memberToAdd, m_instance);
        }
        #endregion
    }
}
