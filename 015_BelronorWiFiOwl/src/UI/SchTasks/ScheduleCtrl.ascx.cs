/*
 * Web user control that edits a Trigger's schedule: a start date and time plus a daily, weekly or
 * monthly recurrence chosen in ddlPeriod. On the first request, Page_Load copies the Trigger
 * property into the controls through loadTrigger, so that property must be set before the Load
 * event; on postbacks the controls keep their posted state. The page calls saveTrigger to write
 * the controls back into a Trigger it supplies. Private helper pairs convert between checkbox
 * groups or dropdown indexes and the Trigger's month and day-of-week flag values.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.ScheduledTasks;
using Belronor.WiFiOwl.UI.CommonCtrls;

namespace Belronor.WiFiOwl.UI.SchTasks
{
	public class ScheduleCtrl : System.Web.UI.UserControl
	{
		protected RadioButton rbtExactDay;
		protected RadioButton rbtDayOfWeek;
		protected TextBox txtDays;
		protected CheckBox cbxSun;
		protected CheckBox cbxMon;
		protected CheckBox cbxSat;
		protected CheckBox cbxTue;
		protected CheckBox cbxWed;
		protected CheckBox cbxThu;
		protected CheckBox cbxFri;
		protected CheckBox cbxJan;
		protected CheckBox cbxJun;
		protected CheckBox cbxJul;
		protected CheckBox cbxApr;
		protected CheckBox cbxFeb;
		protected CheckBox cbxMay;
		protected CheckBox cbxAug;
		protected CheckBox cbxSep;
		protected CheckBox cbxOct;
		protected CheckBox cbxNov;
		protected CheckBox cbxDec;
		protected Panel divDaily;
		protected Panel divWeekly;
		protected Panel divMonthly;
		protected TextBox txtWeeks;
		protected CheckBox cbxMar;
		protected TextBox txtExactDayOfMonth;
		protected DropDownList ddlPeriod;
		protected DropDownList ddlWhichWeek;
		protected DropDownList ddlMonthlyDOW;
		protected DateTimeControl dtStartTime;
		protected Panel pnlStartTime;

		/// <summary>
		/// Source for the initial display only; saveTrigger writes to the Trigger passed in, not to
		/// this field.
		/// </summary>
		private Trigger m_trigger;

		public ScheduleCtrl() {}

		public Trigger Trigger { get { return m_trigger; } set { m_trigger = value; } }

		/// <summary>
		/// Throws before changing anything if the start-time control holds an invalid value;
		/// without a start-time control, BeginDay and StartTime both become one hour before now.
		/// Saving always clears the Disabled flag, so a saved trigger is active.
		/// </summary>
		public void saveTrigger(Trigger tr)
		{
			if (null != dtStartTime && !dtStartTime.IsValid)
				throw new Exception("invalid datetime format");

			tr.BeginDay = (null == dtStartTime) ? DateTime.Now.AddHours(-1) : dtStartTime.Value;
			tr.StartTime = (null == dtStartTime) ? DateTime.Now.AddHours(-1) : dtStartTime.Value;
			tr.Flags &= ~Trigger.TriggerFlag.Disabled;

			// ddlPeriod values 0, 1 and 2 select daily, weekly and monthly; any other value leaves
			// the trigger's type and intervals as they were. The Convert calls throw
			// FormatException on non-numeric text and OverflowException on out-of-range values,
			// for example a days interval above 65535.
			switch (Convert.ToInt32(ddlPeriod.SelectedValue))
			{
				case 0:
					tr.TriggerType = Trigger.Type.Daily;
					tr.DaysInterval = Convert.ToUInt16(txtDays.Text);
					break;
				case 1:
					tr.TriggerType = Trigger.Type.Weekly;
					tr.WeeksInterval = Convert.ToUInt16(txtWeeks.Text);
					tr.Weekly_DOWs = _getSelectedWeeklyDOWs();
					break;
				case 2:
					// The exact-day radio button picks a date-of-month trigger, otherwise a
					// weekday-of-a-week trigger; both monthly forms share the month checkboxes.
					if (rbtExactDay.Checked)
					{
						tr.TriggerType = Trigger.Type.MonthlyDate;
						tr.Monthly_Day = Convert.ToUInt32(txtExactDayOfMonth.Text);
					}
					else
					{
						tr.TriggerType = Trigger.Type.MonthlyDOW;
						tr.Monthly_WhichWeek = _getSelectedWeek();
						tr.Monthly_DOW = _getSelectedDOW();
					}
					tr.Monthly_Months = _getSelectedMonths();
					break;
			}
		}

		/// <summary>
		/// Reverses saveTrigger; a trigger type other than the four handled ones raises
		/// GenericException.
		/// </summary>
		private void loadTrigger(Trigger tr)
		{
			// Joins the date of BeginDay with the time of StartTime into one value, dropping
			// StartTime's date and BeginDay's time; for example BeginDay at midnight of some day
			// and StartTime at 14:30:00 give that day at 14:30:00.
			if (null != dtStartTime)
				dtStartTime.Value = new DateTime(tr.BeginDay.Year, tr.BeginDay.Month, tr.BeginDay.Day, tr.StartTime.Hour, tr.StartTime.Minute, tr.StartTime.Second);

			switch (tr.TriggerType)
			{
				case Trigger.Type.Daily:
					ddlPeriod.SelectedValue = "0";
					txtDays.Text = tr.DaysInterval.ToString();
					break;
				case Trigger.Type.Weekly:
					ddlPeriod.SelectedValue = "1";
					txtWeeks.Text = tr.WeeksInterval.ToString();
					_setSelectedWeeklyDOWs(tr.Weekly_DOWs);
					break;
				case Trigger.Type.MonthlyDate:
					ddlPeriod.SelectedValue = "2";
					rbtExactDay.Checked = true;
					txtExactDayOfMonth.Text = tr.Monthly_Day.ToString();
					_setSelectedMonths(tr.Monthly_Months);
					break;
				case Trigger.Type.MonthlyDOW:
					ddlPeriod.SelectedValue = "2";
					rbtDayOfWeek.Checked = true;
					_setSelectedWeek(tr.Monthly_WhichWeek);
					_setSelectedDOW(tr.Monthly_DOW);
					_setSelectedMonths(tr.Monthly_Months);
					break;
				default:
					throw new GenericException("Invalid trigger type - '{0}'", new object[] { tr.TriggerType });
			}
		}

		private void Page_Load(object sender, EventArgs e)
		{
			int logId;
			Log.writeStart(out logId, LogLevel.Debug, "Start 'ScheduleCtrl' Page loading...", new object[0]);
			// Runs only on the first request, because reloading on a postback would overwrite the
			// values the user just posted. With no Trigger set, the start time defaults to now.
			if (!IsPostBack)
			{
				if (null != Trigger)
					loadTrigger(Trigger);
				else if (null != dtStartTime)
					dtStartTime.Value = DateTime.Now;
			}
			Log.writeOk(logId, LogLevel.Debug, "End 'ScheduleCtrl' Page loading.", new object[0]);
		}

		/// <summary>
		/// ORs one flag per checked box; for example January and March checked give January |
		/// March, and no box checked gives 0.
		/// </summary>
		private Trigger.Month _getSelectedMonths()
		{
			Trigger.Month months = 0;
			if (cbxJan.Checked) months |= Trigger.Month.January;
			if (cbxFeb.Checked) months |= Trigger.Month.February;
			if (cbxMar.Checked) months |= Trigger.Month.March;
			if (cbxApr.Checked) months |= Trigger.Month.April;
			if (cbxMay.Checked) months |= Trigger.Month.May;
			if (cbxJun.Checked) months |= Trigger.Month.June;
			if (cbxJul.Checked) months |= Trigger.Month.July;
			if (cbxAug.Checked) months |= Trigger.Month.August;
			if (cbxSep.Checked) months |= Trigger.Month.September;
			if (cbxOct.Checked) months |= Trigger.Month.October;
			if (cbxNov.Checked) months |= Trigger.Month.November;
			if (cbxDec.Checked) months |= Trigger.Month.December;
			return months;
		}

		/// <summary>
		/// Each box mirrors whether its month's flag is set in the mask, so months not in the mask
		/// are unchecked rather than left as they were.
		/// </summary>
		private void _setSelectedMonths(Trigger.Month months)
		{
			cbxJan.Checked = 0 != (months & Trigger.Month.January);
			cbxFeb.Checked = 0 != (months & Trigger.Month.February);
			cbxMar.Checked = 0 != (months & Trigger.Month.March);
			cbxApr.Checked = 0 != (months & Trigger.Month.April);
			cbxMay.Checked = 0 != (months & Trigger.Month.May);
			cbxJun.Checked = 0 != (months & Trigger.Month.June);
			cbxJul.Checked = 0 != (months & Trigger.Month.July);
			cbxAug.Checked = 0 != (months & Trigger.Month.August);
			cbxSep.Checked = 0 != (months & Trigger.Month.September);
			cbxOct.Checked = 0 != (months & Trigger.Month.October);
			cbxNov.Checked = 0 != (months & Trigger.Month.November);
			cbxDec.Checked = 0 != (months & Trigger.Month.December);
		}

		private Trigger.DOW _getSelectedWeeklyDOWs()
		{
			Trigger.DOW dows = 0;
			if (cbxMon.Checked) dows |= Trigger.DOW.Monday;
			if (cbxTue.Checked) dows |= Trigger.DOW.Tuesday;
			if (cbxWed.Checked) dows |= Trigger.DOW.Wednesday;
			if (cbxThu.Checked) dows |= Trigger.DOW.Thursday;
			if (cbxFri.Checked) dows |= Trigger.DOW.Friday;
			if (cbxSat.Checked) dows |= Trigger.DOW.Saturday;
			if (cbxSun.Checked) dows |= Trigger.DOW.Sunday;
			return dows;
		}

		private void _setSelectedWeeklyDOWs(Trigger.DOW dows)
		{
			cbxMon.Checked = 0 != (dows & Trigger.DOW.Monday);
			cbxTue.Checked = 0 != (dows & Trigger.DOW.Tuesday);
			cbxWed.Checked = 0 != (dows & Trigger.DOW.Wednesday);
			cbxThu.Checked = 0 != (dows & Trigger.DOW.Thursday);
			cbxFri.Checked = 0 != (dows & Trigger.DOW.Friday);
			cbxSat.Checked = 0 != (dows & Trigger.DOW.Saturday);
			cbxSun.Checked = 0 != (dows & Trigger.DOW.Sunday);
		}

		/// <summary>
		/// Dropdown values 0 to 4 map to First through Fourth and then Last; any other number
		/// returns the zero value.
		/// </summary>
		private Trigger.WhichWeek _getSelectedWeek()
		{
			switch (Convert.ToInt32(ddlWhichWeek.SelectedValue))
			{
				case 0: return Trigger.WhichWeek.First;
				case 1: return Trigger.WhichWeek.Second;
				case 2: return Trigger.WhichWeek.Third;
				case 3: return Trigger.WhichWeek.Fourth;
				case 4: return Trigger.WhichWeek.Last;
			}
			return 0;
		}

		/// <summary>
		/// A value matching none of the five cases leaves the dropdown's selection unchanged.
		/// </summary>
		private void _setSelectedWeek(Trigger.WhichWeek ww)
		{
			switch (ww)
			{
				case Trigger.WhichWeek.First: ddlWhichWeek.SelectedValue = "0"; break;
				case Trigger.WhichWeek.Second: ddlWhichWeek.SelectedValue = "1"; break;
				case Trigger.WhichWeek.Third: ddlWhichWeek.SelectedValue = "2"; break;
				case Trigger.WhichWeek.Fourth: ddlWhichWeek.SelectedValue = "3"; break;
				case Trigger.WhichWeek.Last: ddlWhichWeek.SelectedValue = "4"; break;
			}
		}

		/// <summary>
		/// The dropdown is Monday-based, with 0 for Monday and 6 for Sunday; any other number
		/// returns the zero value.
		/// </summary>
		private Trigger.DOW _getSelectedDOW()
		{
			switch (Convert.ToInt32(ddlMonthlyDOW.SelectedValue))
			{
				case 0: return Trigger.DOW.Monday;
				case 1: return Trigger.DOW.Tuesday;
				case 2: return Trigger.DOW.Wednesday;
				case 3: return Trigger.DOW.Thursday;
				case 4: return Trigger.DOW.Friday;
				case 5: return Trigger.DOW.Saturday;
				case 6: return Trigger.DOW.Sunday;
			}
			return 0;
		}

		/// <summary>
		/// Only a single-day value matches a case; a combined mask such as Monday | Friday leaves
		/// the selection as it was.
		/// </summary>
		private void _setSelectedDOW(Trigger.DOW dow)
		{
			switch (dow)
			{
				case Trigger.DOW.Monday: ddlMonthlyDOW.SelectedValue = "0"; break;
				case Trigger.DOW.Tuesday: ddlMonthlyDOW.SelectedValue = "1"; break;
				case Trigger.DOW.Wednesday: ddlMonthlyDOW.SelectedValue = "2"; break;
				case Trigger.DOW.Thursday: ddlMonthlyDOW.SelectedValue = "3"; break;
				case Trigger.DOW.Friday: ddlMonthlyDOW.SelectedValue = "4"; break;
				case Trigger.DOW.Saturday: ddlMonthlyDOW.SelectedValue = "5"; break;
				case Trigger.DOW.Sunday: ddlMonthlyDOW.SelectedValue = "6"; break;
			}
		}

		/// <summary>
		/// InitializeComponent runs before base.OnInit so the Load handler is attached before the
		/// Load event fires.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
