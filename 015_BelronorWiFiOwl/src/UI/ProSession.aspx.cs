namespace Belronor.WiFiOwl.UI
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.UI;
	using System.ComponentModel;
	using Belronor.WiFiOwl.CommonTools;

	/// <summary>
	/// Summary description for ProSession.
	/// </summary>
	/// 
	public class ProSession : System.Web.UI.Page
	{
		#region // Web Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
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

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Only a four-digit tag derived from the session id's hash is logged, never the id
			// itself. For example, a hash of -123456789 gives % 10000 = -6789, then Abs gives
			// "6789". Requesting this page keeps the session alive.
			Log.write(Belronor.WiFiOwl.CommonTools.LogLevel.Info, "Session with id=" + Math.Abs(Session.SessionID.GetHashCode() % 10000).ToString("0000") + " has been prolonged. Session timeout is " + Session.Timeout.ToString() + " minute(s).");			
		}
	}
}
