/*
 * Date-picker page: it seeds a calendar from the dt query value and, after a day is clicked,
 * writes a script that calls returnDateTime with the result. On the first request Page_Load parses
 * dt with the installed UI culture, selects that date and keeps the value in ViewState.
 * Page_PreRender runs on a later day-selection postback, restores the stored time of day and
 * formats the result. Both handlers are attached in InitializeComponent during OnInit.
 */
namespace Belronor.WiFiOwl.UI.CommonCtrls
{	
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using Belronor.WiFiOwl.CommonTools;

	public class Calendar : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlGenericControl retScript;
		protected System.Web.UI.WebControls.Calendar Calendar1;

		#region Page Load Events
		private void Page_Load(object sender, System.EventArgs e)
		{
			int li;
			Log.writeStart(out li, LogLevel.DEBUG,"Start Page loading...");
			if(!IsPostBack)
			{
				System.DateTime controlTime=System.DateTime.Now;
					
				if(Request.QueryString["dt"]!=null)
				{
					try
					{
						controlTime=System.DateTime.Parse(Request.QueryString["dt"],
							System.Globalization.CultureInfo.InstalledUICulture.DateTimeFormat);
						// Stored so the time of day is still known on postback. A failed parse
						// leaves it unset.
						this.ViewState["time"]=controlTime;
						Calendar1.SelectedDate=controlTime;
					}
					catch(Exception ex)
					{
						Log.writeFailed(LogLevel.NORMAL,"Page raised exception : "+ex.ToString());
						controlTime=System.DateTime.Now;
					}
					finally
					{
						// The finally block makes the calendar show the parsed month, or the
						// current month after a parse failure.
						Calendar1.VisibleDate=controlTime;
					}
				}
			}
			Log.writeOk(li, LogLevel.DEBUG, "End Page loading.");
		}

		private void Page_PreRender(object sender, System.EventArgs e)
		{
			int li;
			Log.writeStart(out li, LogLevel.DEBUG,"Start Page prerender...");

			// Day clicks on Calendar1 post arguments without V, while month navigation posts
			// V-prefixed ones. Only day clicks produce output.
			if((IsPostBack)&&
				(Request.Params["__EVENTTARGET"]!=null)&&
				(Request.Params["__EVENTTARGET"]=="Calendar1")&&
				(Request.Params["__EVENTARGUMENT"].IndexOf("V")==-1)
				)
			{
				System.DateTime outputDate=Calendar1.SelectedDate;
				if(this.ViewState["time"]!=null)
				{
					// Re-applies the stored hour, minute and second to the selected midnight date,
					// so 09:15:00 stays 09:15:00 on the newly chosen day.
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
				// The short date pattern normally has no time part, so the script usually gets
				// only the day, in the server's installed UI culture format.
				retScript.InnerHtml=String.Format(tmp,outputDate.ToString(
					System.Globalization.CultureInfo.InstalledUICulture.DateTimeFormat.ShortDatePattern));
			}
			Log.writeOk(li, LogLevel.DEBUG, "End Page prerender");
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
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.PreRender+=new EventHandler(Page_PreRender);
			this.Load += new System.EventHandler(Page_Load);
		}
		#endregion
	}
}
