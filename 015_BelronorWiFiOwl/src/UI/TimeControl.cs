/*
 * Edits a time of day in a text box with hour and minute spin buttons, combined with a hidden date
 * field to form a full DateTime. Page_Load fills that hidden field with today's date in invariant
 * "d" format, then wires the spin buttons and optional change script when enabled, or shows
 * disabled images otherwise. Value and IsValid both parse the date field and the time text joined
 * by a space in the invariant culture.
 */
namespace Belronor.WiFiOwl.UI.CommonCtrls
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Globalization;	

    /// <summary>
	///		Summary description for DateTimeControl.
	/// </summary>
	public class DateTimeControl : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlInputText dt;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlImage hup;
		protected System.Web.UI.HtmlControls.HtmlImage hdown;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlImage mup;
		protected System.Web.UI.HtmlControls.HtmlTableCell mLetter;
		protected System.Web.UI.HtmlControls.HtmlImage mdown;
		protected System.Web.UI.HtmlControls.HtmlInputHidden Date;
		protected System.Web.UI.HtmlControls.HtmlTableCell hLetter;

	
   		private void Page_Load(object sender, System.EventArgs e)
		{
			// Runs on every load, so the date part that Value later reads is always today,
			// whatever date was assigned before.
			Date.Value = DateTime.Today.ToString("d",CultureInfo.InvariantCulture);
			
			if (Enabled)
			{
				hup.Attributes.Add("onclick", this.ClientID + "_spin('hour', 'up')");
				hdown.Attributes.Add("onclick", this.ClientID + "_spin('hour', 'down')");
				mup.Attributes.Add("onclick", this.ClientID + "_spin('min', 'up')");
				mdown.Attributes.Add("onclick", this.ClientID  + "_spin('min', 'down')");
				
				// With the default empty OnChange no change or keypress handler is added to the
				// time box.
				if (this.OnChange!=string.Empty)
				{
					dt.Attributes.Add("onchange",this.OnChange);
					dt.Attributes.Add("onkeypress",this.OnChange);
				}

				hup.Src = "images/spindup.gif";
				hdown.Src = "images/spindown.gif";
				mup.Src = "images/spindup.gif";
				mdown.Src = "images/spindown.gif";
			}
			else
			{
				hup.Src = "images/spindupDis.gif";
				hdown.Src = "images/spindownDis.gif";
				mup.Src = "images/spindupDis.gif";
				mdown.Src = "images/spindownDis.gif";
			}
			
			dt.Disabled = !Enabled;
			hLetter.Disabled = !Enabled;
			mLetter.Disabled = !Enabled;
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		
		public string OnChange
		{
			set
			{
				_onchange = value;
			}
			get
			{
				return _onchange;
			}
		}
		public bool IsValid
		{
			get
			{
				// Parses the same string as Value, so Value is safe to read once this returns
				// true; any parse failure gives false.
				bool b = true;
				try
				{
					DateTime dtDate = DateTime.Parse(Date.Value+" "+dt.Value,CultureInfo.InvariantCulture);
				}
				catch
				{
					b=false;
				}
				return b;
			}

		}
		public bool Enabled
		{
			set
			{
				// Held in a plain field, not ViewState, so it is true on each new request unless a
				// parent sets it before Page_Load.
				_enabled = value;	
			}
			get
			{
				return _enabled;	
			}
		}
		public DateTime Value
		{
			get
			{						
				DateTime dtDate = DateTime.Parse(Date.Value+" "+dt.Value,CultureInfo.InvariantCulture);
				return dtDate;				
			}
			set
			{
				// Writes only the time, as invariant "HH:mm" (for example 14:05); the date of the
				// assigned value is discarded.
				dt.Value = value.ToString("t",CultureInfo.InvariantCulture);
			}
		}
		private string _onchange = string.Empty;
		private bool _enabled = true;
		
	}
}
