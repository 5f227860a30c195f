/*
 * Combines two DateTimeControl children, period and shift dropdowns and two comboboxes into one
 * time-period picker whose state lives in form fields, so it is posted back with the page. Hosts
 * read StartTime and EndTime as UTC and may write them as any DateTime, which is turned to local
 * time before it reaches the child control. The hidden inputs hPeriodType and LabelOnOff hold the
 * relative/exact choice and the on/off flag. Type is written only while OnOff reads true, so a
 * host that sets both should set OnOff first.
 */
namespace Belronor.WiFiOwl.UI.CommonCtrls
{
	using System;
	using System.Web;
	using System.Resources;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Belronor.WiFiOwl.UI;
	using Belronor.WiFiOwl.CommonTools;
	using Belronor.WiFiOwl.ClassesMethods;
	using Belronor.WiFiOwl.Model;
	using Belronor.WiFiOwl.Rules;
	using Belronor.WiFiOwl.Config;

	/// <summary>
	///		Summary description for TimePeriodControlEx.
	/// </summary>
	public class TimePeriodControlEx : System.Web.UI.UserControl
	{
		protected Belronor.WiFiOwl.UI.CommonCtrls.DateTimeControl dtToTime;
		protected Belronor.WiFiOwl.UI.CommonCtrls.DateTimeControl dtFromTime;
		protected System.Web.UI.HtmlControls.HtmlInputHidden LabelOnOff;
		protected System.Web.UI.WebControls.DropDownList DropDownListValueFor;
		protected System.Web.UI.WebControls.DropDownList DropdownlistPeriodFor;
		protected System.Web.UI.WebControls.DropDownList DropDownListValueShift;
		protected System.Web.UI.WebControls.DropDownList DropDownListPeriodShift;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hPeriodType;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdTitle;
		protected combobox ComboboxShift;
		protected System.Web.UI.HtmlControls.HtmlTableCell trCustomInterval;
		protected System.Web.UI.WebControls.Label LabelFor;
		protected System.Web.UI.WebControls.Label LabelShift;
		protected System.Web.UI.WebControls.Label LabelFrom;
		protected System.Web.UI.WebControls.Label LabelTo;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdLink;
		protected System.Web.UI.HtmlControls.HtmlImage ImgPick;
		protected System.Web.UI.WebControls.Label LabelFromNow;
		protected combobox ComboboxFor;


		/// <summary>
		/// Each handler names a script function prefixed with this control's ClientID, so several
		/// instances on one page call their own functions.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			tdLink.Attributes.Add("onclick",ClientID+"_SetCustomInterval()");
			ImgPick.Attributes.Add("onclick",ClientID+"_SetCustomInterval()");
			DropDownListPeriodShift.Attributes.Add("onchange",ClientID+"_OnChange()");
			DropdownlistPeriodFor.Attributes.Add("onchange",ClientID+"_OnChange()");
			ComboboxFor.OnChange = ClientID+"_OnChange()";
			ComboboxShift.OnChange = ClientID+"_OnChange()";
		}

		/// <summary>
		/// The child builds its value from its hidden date field plus the typed time, so this
		/// getter returns that moment converted to UTC and throws when the pair does not parse.
		/// </summary>
		public DateTime StartTime
		{
			get
			{
				if (dtFromTime.IsValid)
					return dtFromTime.Value.ToUniversalTime();
				else
					throw new Exception("invalid datetime format");				
			}
			set
			{
				// DateTimeControl.Value stores only the time of day ("t" format), so the date part
				// of the assigned value is dropped and the child's own date field supplies it on
				// read.
				dtFromTime.Value = value.ToLocalTime();
			}
		}
		public DateTime EndTime
		{
			get
			{
				if (dtToTime.IsValid)
					return dtToTime.Value.ToUniversalTime();
				else
					throw new Exception("invalid datetime format");
			}
			set
			{
				dtToTime.Value= value.ToLocalTime();
			}
		}
		public enum PeriodType { exact=1,relative=0 };
		/// <summary>
		/// Any hidden value other than "relative", including an empty one, reads as exact.
		/// </summary>
		public PeriodType Type
		{
			get
			{
				if (hPeriodType.Value == "relative")
					return(PeriodType.relative);
				else
					return(PeriodType.exact);
			}
			set
			{
				// While OnOff is false the assignment is ignored, and the hidden field keeps
				// whatever it held before.
				if (OnOff)
				{
					switch (value)
					{
						case PeriodType.relative:
							hPeriodType.Value = "relative";break;
						default: 
							hPeriodType.Value = "exact";break;
					}
				}
			}
		}
		public string Title
		{
			set
			{
				tdTitle.InnerText = value;
			}
		}
		public string TypeOfControl
		{
			set
			{
				if(value == "base")
				{
					ComboboxFor.TypeOfControl = "base";
					ComboboxShift.TypeOfControl = "base";	
				}
			}
		}
		public string SelectedPeriodFor
		{
			get
			{
				return DropdownlistPeriodFor.SelectedItem.Value;
			}
			set
			{
				// Resets to the first item, then scans all items, so an unknown value leaves index
				// 0 selected and with duplicate values the last match wins.
				DropdownlistPeriodFor.SelectedIndex = 0;
				for(int i = 0;i<DropdownlistPeriodFor.Items.Count;i++)
				{
					if(DropdownlistPeriodFor.Items[i].Value == value) 
						DropdownlistPeriodFor.SelectedIndex = i;
				}
			}
		}
		public string SelectedPeriodValueFor
		{
			get
			{
				// An empty combobox reads as "1"; a non-numeric value makes Convert.ToInt32 throw
				// FormatException, and a negative one throws the generic exception below.
				if(ComboboxFor.Value != "")
				{
					if(Convert.ToInt32(ComboboxFor.Value) >= 0)
						return ComboboxFor.Value;
					else
						throw new Exception("invalid datetime format");
				}
				else return "1";
			}
			set
			{
				// Null is ignored, so the combobox keeps its current text.
				if(value != null)
					ComboboxFor.Value = value;
			}
		}
		public string SelectedPeriodShift
		{
			get
			{
				return DropDownListPeriodShift.SelectedItem.Value;
			}
			set
			{
				DropDownListPeriodShift.SelectedIndex = 0;
				for(int i = 0;i<DropDownListPeriodShift.Items.Count;i++)
				{
					if(DropDownListPeriodShift.Items[i].Value == value) 
						DropDownListPeriodShift.SelectedIndex = i;
				}
			}
		}
		public string SelectedPeriodValueShift
		{
			get
			{
				if(ComboboxShift.Value != "")
				{
					if(Convert.ToInt32(ComboboxShift.Value) >= 0)
						return ComboboxShift.Value;
					else
						throw new Exception("invalid datetime format");
				}
				else return "1";
			}
			set
			{
				if(value != null)
					ComboboxShift.Value = value;
			}
		}
		public void enable(PeriodType type,bool enable)
		{
			switch (type)
			{
				case PeriodType.relative:
					break;
				case PeriodType.exact:
					break;
			}
		}
		public string ParameterName
		{
			get
			{
				// Kept in ViewState so the name survives postbacks without being set again.
				return this.ViewState["parName"] as string;
			}
			set
			{
				this.ViewState["parName"] = value;
			}
		}
		/// <summary>
		/// Enables or disables the from/to inputs, their labels and the custom-interval link
		/// together; the value itself is kept as a digit string in the hidden LabelOnOff input,
		/// which the getter converts back.
		/// </summary>
		public bool OnOff
		{
			set
			{
				dtFromTime.Enabled = value;
				dtToTime.Enabled = value;
				LabelOnOff.Value = CRule.BoolToDigStr(value);
				LabelFrom.Enabled = value;
				LabelTo.Enabled = value;
				tdLink.Disabled = !value;
				ImgPick.Disabled = !value;
			}
			get
			{
				return CRule.digStrToBool(LabelOnOff.Value);
			}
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
	}
}
