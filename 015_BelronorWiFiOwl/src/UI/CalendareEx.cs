/*
 * Date-picker page: it opens on the date and time given in the dt query value and, when the user
 * clicks a day, emits a script that calls returnDateTime with that day plus the original time of
 * day. Page_Load parses the value on the first request and keeps it in ViewState.
 * CalendareEx_PreRender reads it back on the postback.
 */
namespace Belronor.WiFiOwl.UI
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using Belronor.WiFiOwl.CommonTools;

	public class CalendareEx : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Calendar Calendar1;
		/// <summary>
		/// Receives the returning script; it stays empty unless a day was picked.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlGenericControl retScript;

		private void Page_Load(object sender, System.EventArgs e)
		{
			int li;
			Log.writeStart(out li, LogLevel.DEBUG, "Start Page loading...");
			if (!IsPostBack)
			{
				System.DateTime controlTime = System.DateTime.Now;
					
				if(Request.QueryString["dt"]!=null)
				{
					try
					{
						controlTime=System.DateTime.Parse(Request.QueryString["dt"],
							System.Globalization.CultureInfo.InstalledUICulture.DateTimeFormat);
						// ViewState carries the time of day across postbacks. It is not set when
						// parsing fails, so a later pick returns the day at midnight.
						ViewState["time"]=controlTime;
						Calendar1.SelectedDate=controlTime;
					}
					catch(Exception ex)
					{
						Log.writeFailed(LogLevel.NORMAL,"Page raised exception : "+ex.ToString());
						controlTime=System.DateTime.Now;
					}
					finally
					{
						// Runs after both success and failure, so the calendar opens on the parsed
						// month, or on the current month if parsing failed.
						Calendar1.VisibleDate=controlTime;
					}
				}
			}
			Log.writeOk(li, LogLevel.DEBUG, "End Page loading.");
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first so that the Load and PreRender handlers are attached
			// before base initialisation.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
				this.Load+=new EventHandler(Page_Load);
			this.PreRender+=new EventHandler(CalendareEx_PreRender);
		}
		#endregion

		private void CalendareEx_PreRender(object sender, System.EventArgs e)
		{
			int li;
			Log.writeStart(out li, LogLevel.DEBUG,"Start Page prerender...");

			// Only postbacks raised by Calendar1 qualify. Month-navigation arguments start with V,
			// so changing months emits nothing and only a day selection does.
			if((IsPostBack)&&
				(Request.Params["__EVENTTARGET"]!=null)&&
				(Request.Params["__EVENTTARGET"]=="Calendar1")&&
				(Request.Params["__EVENTARGUMENT"].IndexOf("V")==-1)
				)
			{
				System.DateTime outputDate=Calendar1.SelectedDate;
				if(this.ViewState["time"]!=null)
				{
					// SelectedDate is at midnight. With a stored 14:30:05, picking a day yields
					// that day at 14:30:05; milliseconds are not carried over.
					outputDate=outputDate.AddHours(((System.DateTime)this.ViewState["time"]).Hour);
					outputDate=outputDate.AddMinutes(((System.DateTime)this.ViewState["time"]).Minute);
					outputDate=outputDate.AddSeconds(((System.DateTime)this.ViewState["time"]).Second);
				}
				
				string tmp=
					@"
				<script language=""javascript"">
			    <!--
					returnDateTime('{0}')
			    -->
			    </script>
				";
				// Invariant culture gives a fixed text format that does not depend on the server's
				// culture.
				retScript.InnerHtml=String.Format(tmp,outputDate.ToString(
					System.Globalization.CultureInfo.InvariantCulture));
			}
			Log.writeOk(li, LogLevel.DEBUG, "End Page prerender");
		}
	}
}
