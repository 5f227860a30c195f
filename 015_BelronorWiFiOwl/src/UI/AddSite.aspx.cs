/*
 * Site form. On the first load it reads either idSite, filling the name, location and description
 * boxes from the site's stored attributes, or idOwner, and stores that id in a hidden field. It
 * hides the overall table when a site id or a deploy parameter is present. It also attaches
 * client-side OnSelect calls to the three deployment radio buttons. Errors during load are shown
 * on the page in pnlException instead of being rethrown.
 */
namespace Belronor.WiFiOwl.UI
{
	using System;

	public class AddSite : Belronor.WiFiOwl.UI.Setup.InstallationPage
    {

		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.TextBox TextBoxSiteName;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.TextBox TextBoxDescription;
		protected System.Web.UI.WebControls.Label Label6;
		protected System.Web.UI.WebControls.TextBox TextBoxLocation;
		protected System.Web.UI.WebControls.Label Label7;
		protected System.Web.UI.WebControls.Label Label8;
		protected System.Web.UI.WebControls.Label Label9;
		protected System.Web.UI.WebControls.RadioButton RadioButtonManual;
		protected System.Web.UI.WebControls.Label Label10;
		protected System.Web.UI.WebControls.HyperLink Hyperlink2;
		protected System.Web.UI.WebControls.RadioButton RadioButtonDirectDeploy;
		protected System.Web.UI.WebControls.Label Label12;
		protected System.Web.UI.WebControls.HyperLink Hyperlink4;
		protected System.Web.UI.WebControls.Label Label13;
		
		protected System.Web.UI.WebControls.TextBox TextBoxIP;		
		protected System.Web.UI.WebControls.Label Label14;
		protected System.Web.UI.WebControls.TextBox TextboxLogin;
		protected System.Web.UI.WebControls.Label Label15;
		protected System.Web.UI.WebControls.TextBox TextboxPsw;
		protected System.Web.UI.WebControls.RadioButton RadioButtonBrAndDeploy;
		protected System.Web.UI.WebControls.Label Label11;
		protected System.Web.UI.WebControls.HyperLink Hyperlink3;
		
		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.WebControls.Panel pnlException;
		/// <summary>
		/// hIdOwner and hIdSite hold the ids taken from the query string across postbacks, and
		/// Page_Load sets at most one of them.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hIdOwner;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hIdSite;
		protected System.Web.UI.WebControls.Button ButtonNext;
	
		protected System.Web.UI.HtmlControls.HtmlTable overall;
		

		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				if (!IsPostBack)		//Initial load
				{
					// idSite takes precedence: when both idSite and idOwner are present, only the
					// site branch runs and hIdOwner stays unset. A non-numeric idSite makes
					// Convert.ToInt32 throw a FormatException, which the catch turns into a
					// message on the page.
					if (Request.Params["idSite"] != null)		//SiteId
					{
						Config.Instance instance = Cfg.getInstance (this, Convert.ToInt32(Request.Params["idSite"]));
						Config.Attributes attributes = Cfg.getAttributes (this, instance);

						
						string name = attributes.getValue("Name");
						
						string location = attributes.getValue("Location");

						string description = attributes.getValue("Description");
						

						TextBoxSiteName.Text = name;
						TextBoxLocation.Text = location;
						TextBoxDescription.Text = description;
						hIdSite.Value = Request.Params["idSite"];
					}
					else
						if (Request.Params["idOwner"] != null)
					{
						hIdOwner.Value = Request.Params["idOwner"];
					}
					else
					{
						throw new Exception("Necessary parameter is missing");
					}

					// Example: ?idSite=7 hides the table because hIdSite is "7". ?idOwner=3 leaves
					// it visible unless a deploy parameter, with any value, is also present. When
					// both ids are missing, the exception above is thrown first and this line is
					// not reached.
					if (Request.Params["deploy"] != null || ((hIdSite.Value != "") && (hIdSite.Value != null)))
					{
						overall.Visible = false;
												
					}
					
					// Each option gets an onclick attribute that calls the client-side OnSelect
					// with its own mode name, so the browser can react to the chosen option.
					RadioButtonBrAndDeploy.Attributes.Add("onclick","OnSelect('Browse');");
					RadioButtonDirectDeploy.Attributes.Add("onclick","OnSelect('Direct');");
					RadioButtonManual.Attributes.Add("onclick","OnSelect('Manual');");
				}
			}
			catch(Exception ex)
			{
				//The control is used as a Label
				this.txtException.CssClass = "errorsmsg";
				// Only the message is shown, not the stack trace. The handler does not rethrow, so
				// the page still renders with whatever fields were filled before the failure.
				this.txtException.Text = ex.Message;
				this.pnlException.Visible = true;
			}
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ButtonNext.Click += new System.EventHandler(this.ButtonNext_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void ButtonNext_Click(object sender, System.EventArgs e)
		{
		}

	}
}
