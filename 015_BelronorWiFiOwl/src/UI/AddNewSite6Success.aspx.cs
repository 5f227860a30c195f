/*
 * Last page of the wizard. It does nothing on load and Next has no action. Previous sends the user
 * back to AddNewSite3 with the value held in hIdSite.
 */
namespace Belronor.WiFiOwl.UI
{
	using System;

	public class AddNewSite6Success : GenericPage
	{
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Panel Panel1;
		protected System.Web.UI.WebControls.Button ButtonPrev;
		protected System.Web.UI.WebControls.Button ButtonNext;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hIdSite;
		protected System.Web.UI.WebControls.ListBox ListBoxHostsList;
		protected System.Web.UI.WebControls.TextBox TextBoxLogin;
		protected System.Web.UI.WebControls.TextBox TextBoxPsw;
		protected System.Web.UI.WebControls.Label Label3;

		private void Page_Load(object sender, System.EventArgs e)
		{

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

		private void ButtonNext_Click(object sender, System.EventArgs e)
		{
		}

		private void ButtonPrev_Click(object sender, System.EventArgs e)
		{
			try
			{
				// This class never assigns hIdSite, so the idSite passed back is whatever value
				// the hidden field arrives with in the posted form. If that value is empty,
				// AddNewSite3 receives an empty idSite; its null check accepts the empty value and
				// stores it.
				Response.Redirect ("AddNewSite3.aspx?idSite="+hIdSite.Value);	
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
	}
}
