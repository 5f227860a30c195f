namespace Belronor.WiFiOwl.UI
{
	using System;

	using Belronor.WiFiOwl.UI.CommonCtrls;

	public class AddNewSite1 : Belronor.WiFiOwl.UI.Setup.InstallationPage
	{
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.Label Label6;
		protected System.Web.UI.WebControls.Label Label7;
		protected System.Web.UI.WebControls.Label Label8;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.TextBox TextBoxSiteName;
		protected System.Web.UI.WebControls.TextBox TextBoxDescription;
		protected System.Web.UI.WebControls.TextBox TextBoxLocation;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hOwnerId;
		protected System.Web.UI.WebControls.Label Label1;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				if(!IsPostBack)		//Initial load
				{
					//Find the wifiOwl IP list control
					VectorEditListBox vleb = (VectorEditListBox)FindControl("vlebIP");
					
					//Find the wifiOwl SNMP list control
					VectorEditListBox vlebCommunity = (VectorEditListBox) FindControl("vlebSNMP");


					int idSite = 0;
					//Get the owner ID that should be passed as a HTTP parameter
					if (Request.Params["idOwner"] != null)
					{
						hOwnerId.Value = Request.Params["idOwner"];
					}
					else	//With debug purposes, we modify the site, instead of the ownner
						if (Request.Params["idSite"] != null)
						{
							idSite = Convert.ToInt32 (Request.Params["idSite"]);

							Config.Instance instance = Cfg.getInstance (this, idSite); 
							hOwnerId.Value = instance.OwnerId.ToString();
							Config.Attributes attributes = Cfg.getAttributes (this, instance);
							
							TextBoxSiteName.Text = attributes.getValue ("Name");
							TextBoxDescription.Text = attributes.getValue ("Description");
							TextBoxLocation.Text = attributes.getValue ("Location");
						}
						else 
						{
							throw new Exception ("Necessary parameter is missing.");
						}
				}
			}
			catch(Exception ex)
			{
				throw ex;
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
			this.Button1.Click += new System.EventHandler(this.Button1_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Button1_Click(object sender, System.EventArgs e)
		{
			try
			{
				//Find the IP list control
				VectorEditListBox vleb = (VectorEditListBox)FindControl("vlebIP");
					
				//Find the SNMP list control
				VectorEditListBox vlebCommunity = (VectorEditListBox)FindControl("vlebSNMP");
				
				//Get the site values from the user
				String siteName = TextBoxSiteName.Text;
				
				int ownerId = Convert.ToInt32 (hOwnerId.Value);
	
				int idSite = CreateSite(ownerId, siteName, TextBoxDescription.Text, TextBoxLocation.Text,
					vleb.ElementsColl, vlebCommunity.ElementsColl,
					String.Empty, false, String.Empty, 
					String.Empty);

				Response.Redirect ("AddNewSite2.aspx?idSite="+ idSite.ToString());
			}
			catch(Exception ex)
			{
				throw ex;
			}
	
		}
	}
}
