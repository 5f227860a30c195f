/*
 * Third step of the wizard. Like AddNewSite2, it records the idSite query parameter in hIdSite and
 * passes it on in every redirect, either back to AddNewSite2 or forward to AddNewSite6Success. The
 * handlers shown read only hIdSite, so the radio buttons and TextBoxIP have no effect on where
 * Next goes.
 */
namespace Belronor.WiFiOwl.UI
{
	using System;

	public class AddNewSite3 : GenericPage
	{
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.HyperLink Hyperlink2;
		protected System.Web.UI.WebControls.Button ButtonPrev;
		protected System.Web.UI.WebControls.RadioButton RadioButtonBrAndDeploy;
		protected System.Web.UI.WebControls.RadioButton RadioButtonDirectDeploy;
		protected System.Web.UI.WebControls.TextBox TextBoxIP;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hIdSite;
		protected System.Web.UI.WebControls.Button ButtonNext;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				// Only the first load reads the parameter. On a postback, hIdSite keeps its posted
				// value, so the buttons still carry the id even if the query string no longer
				// holds it.
				if (!IsPostBack)		//Initial load
				{
					if (Request.Params["idSite"] != null)		//SiteId
					{
						hIdSite.Value = Request.Params["idSite"];
					}
					else
					{
						hIdSite.Value = String.Empty;
						throw new Exception("Necessary parameter is missing.");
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
			this.ButtonPrev.Click += new System.EventHandler(this.ButtonPrev_Click);
			this.ButtonNext.Click += new System.EventHandler(this.ButtonNext_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void ButtonPrev_Click(object sender, System.EventArgs e)
		{
			try
			{
				Response.Redirect ("AddNewSite2.aspx?idSite="+hIdSite.Value);	
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		private void ButtonNext_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Response.Redirect ends the request by throwing ThreadAbortException. The catch
				// below rethrows it unchanged, so the redirect still takes place.
				Response.Redirect ("AddNewSite6Success.aspx?idSite="+ hIdSite.Value);	
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
	}
}
