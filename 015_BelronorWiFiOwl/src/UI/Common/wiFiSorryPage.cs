/*
 * Shows a sorry message with buttons to the home page or the previous page. On first load it picks
 * wording from the isFunc parameter and keeps the referrer in lblPrevPage only if isLocalUrl
 * accepts it; otherwise it uses wiFiDefault.aspx. The previous-page button runs isLocalUrl again
 * on the label text before redirecting and falls back to wiFiDefault.aspx.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.UI.Common
{
	public class wiFiSorryPage : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblSorry;
		protected System.Web.UI.WebControls.Button btnHomePage;
		protected System.Web.UI.WebControls.Label lblPrevPage;
		protected System.Web.UI.WebControls.Image Image1;
		protected System.Web.UI.WebControls.Button btnPrevPage;

		#region Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{	
			int seid;
			Log.writeStart(out seid, LogLevel.HighDetails, "Start Page loading...");

			if (!IsPostBack)
			{	
				bool isFunctionality = false;
				if (Request.Params["isFunc"] != null)
				{
					// Convert.ToBoolean accepts only "true" or "false" in any letter case; any
					// other text throws FormatException.
					isFunctionality = Convert.ToBoolean(Request.Params["isFunc"].ToString());
				}
				if (isFunctionality) lblSorry.Text = "Sorry. This functionality is";
				else lblSorry.Text = "Sorry. This page is" ;

				// With no referrer at all, lblPrevPage keeps whatever text it already has.
				if (Request.UrlReferrer != null)
				{
					if (Request.UrlReferrer.ToString() != String.Empty && isLocalUrl(Request.UrlReferrer.ToString()))
					{
						lblPrevPage.Text	= Request.UrlReferrer.ToString(); 
					}
					else
					{
						lblPrevPage.Text = "wiFiDefault.aspx";
					}
				}
			
			}

			Log.writeOk(seid, LogLevel.HighDetails, "End Page loading.");
		}
		#endregion 

		#region Web Form Designer generated code

    override protected void OnInit(EventArgs e)
    {
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
      InitializeComponent();
      base.OnInit(e);
    }
		
    private void InitializeComponent()
    {   
      this.btnPrevPage.Click += new System.EventHandler(this.btnPrevPage_Click);
      this.btnHomePage.Click += new System.EventHandler(this.btnHomePage_Click);
      this.Load += new System.EventHandler(this.Page_Load);
    }
		#endregion

		private void btnHomePage_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.HighDetails, "Button 'btnHomePage' was pressed.");
			Response.Redirect("wiFiDefault.aspx");
		}

		private void btnPrevPage_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.HighDetails, "Button 'btnPrevPage' was pressed.");
			// The label text is checked again at click time, so whatever the label holds then is
			// checked before the redirect.
			Response.Redirect(isLocalUrl(lblPrevPage.Text) ? lblPrevPage.Text : "wiFiDefault.aspx");
		}

		private bool isLocalUrl(string url)
		{
			Uri target;
			// A null or unparsable URL counts as not local.
			if (url == null || !Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out target)) return false;
			if (target.IsAbsoluteUri)
			{
				return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
					&& String.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
			}
			// Rejects relative forms that can point at another host, such as "//other.host/x" or
			// paths starting with a backslash, while "page.aspx" passes.
			return !url.StartsWith("//") && !url.StartsWith("/\\") && !url.StartsWith("\\");
		}

	}
}
