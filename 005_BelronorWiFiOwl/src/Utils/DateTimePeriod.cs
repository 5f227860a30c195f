/*
 * Represents a time range either as two fixed instants or as a span measured back from a given
 * moment, parsed from a compact text code. The code constructor works out Start and End once from
 * the moment it is given. The relative parameters are kept for ToReadableString, and ToString
 * returns the original code. Instances built from two dates, or with clone, carry the default
 * exact mode.
 */
using System;
using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.Utils
{
	public class DateTimePeriod
	{
		#region Declaration section
		public enum TypeOfPeriod {relative, exact};
		public enum RelativePeriod {hour, day, week, month, quarter, year};
		public const string SHIFT_DELIM = "!";

		private string m_code;
		private DateTime m_start;
		private DateTime m_end;
		private RelativePeriod m_relativePeriodType;
		private RelativePeriod m_shiftPeriodType;

		/// <summary>
		/// Moves dt back by shift units of the period, so a negative shift moves it forward; a week
		/// is 7 days and a quarter is 3 months.
		/// </summary>
		private DateTime _applyShift(DateTime dt, int shift, RelativePeriod period)
		{
			switch (period)
			{
				case (RelativePeriod.hour):
					dt = dt.AddHours(-shift);
					break;
				case (RelativePeriod.day):
					dt = dt.AddDays(-shift);
					break;
				case (RelativePeriod.week):
					dt = dt.AddDays(-shift * 7);
					break;
				case (RelativePeriod.month):
					dt = dt.AddMonths(-shift);
					break;
				case (RelativePeriod.quarter):
					dt = dt.AddMonths(-shift * 3);
					break;
				case (RelativePeriod.year):
					dt = dt.AddYears(-shift);
					break;
			}
			return dt;
		}

		// значения исходных параметров
		private TypeOfPeriod m_mode = TypeOfPeriod.exact;
		private int m_relativePeriodValue = 1;
		private int m_shiftPeriodValue = 1;
		#endregion

		/// <param name="code"></param>
		/// <param name="originalTime"></param>
		/// <remarks>
		/// строковый код входных параметров имеет два варианта
		/// 0@period[@count][!shift_period[@shift_count]]
		/// 1@from_datetime@to_datetime
		/// </remarks>
		public DateTimePeriod(string code, DateTime originalTime)
		{
			// mode = 1 for values from a to b
			//      = 0 for values relative to a given point in time

			this.m_code = code;

			// The part after "!" picks a shift period that differs from the length period, e.g.
			// "0@day@3!week@2".
			String[] s0 = m_code.Split(SHIFT_DELIM.ToCharArray());		// s0[0] -- current value period, s0[1] -- shift period

			String[] s = s0[0].Split('@');				// s[0] - mode, s[1],s[2] - параметры периода
			if (s[0] == "0")
			{
				// input mode depends on original datetime
				this.m_mode = TypeOfPeriod.relative;

				// With a separate shift part the start goes back 2 weeks; without it the shift
				// reuses the length period and count, so "0@day@3" starts 3 days before
				// originalTime.
				if (s0.Length >= 2)
				{
					String[] sh = s0[1].Split('@');

					// sh content:
					// period [ @ shift ]

					m_shiftPeriodValue = 1;

					// parse shift info
					if (sh.Length > 1)
					{
						m_shiftPeriodValue = Convert.ToInt32(sh[1]);
					}

					m_shiftPeriodType = (RelativePeriod) Enum.Parse(typeof(RelativePeriod), sh[0]);
				}
				else
				{
					// A code such as "0@month" sets neither count, so the shift and the length
					// both stay at 1 and the range runs from one month before originalTime up to
					// originalTime.
					m_shiftPeriodType = (RelativePeriod) Enum.Parse(typeof(RelativePeriod), s[1]);

					// parse shift info
					if (s.Length > 2)
					{
						m_shiftPeriodValue = Convert.ToInt32(s[2]);
					}
				}

				// вычислить сдвиг
				m_start = _applyShift(originalTime, m_shiftPeriodValue, m_shiftPeriodType);

				if (s.Length > 2)
				{
					m_relativePeriodValue = Convert.ToInt32(s[2]);
				}

				m_relativePeriodType = (RelativePeriod) Enum.Parse(typeof(RelativePeriod), s[1]);

				// The negated length moves End forward from Start; for "0@day@3!week@2" at 14
				// March, Start is 28 February and End is 3 March.
				m_end = _applyShift(m_start, -m_relativePeriodValue, m_relativePeriodType);
			}
			else
			{
				// input mode depends on input params
				this.m_mode = TypeOfPeriod.exact;

				m_start = Convert2.str2datetime(s[1]);
				m_end = Convert2.str2datetime(s[2]);
			}
		}

		public DateTimePeriod(DateTime start, DateTime end)
		{
			m_start = start;
			m_end = end;
		}

		public DateTime Start
		{
			get { return m_start; }
            set { m_start = value; }
		}

		public DateTime End
		{
			get { return m_end; }
            set { m_end = value; }
		}

		public DateTimePeriod clone()
		{
			// The copy keeps the code and both dates, but its mode and relative fields take their
			// default values.
			DateTimePeriod res = new DateTimePeriod(Start, End);
			res.m_code = this.m_code;
			return res;
		}

		public override string ToString()
		{
			// return properly crafted code for presentation
			if (m_code != null)
				return m_code;
			else
				// return exact
				return String.Format("{0}@{1}@{2}", 1, m_start, m_end);
		}

		// returns readable internal state
		public string ToReadableString()
		{
			switch (this.m_mode)
			{
				case TypeOfPeriod.relative:
					string partialResult = string.Format("for {0} {1}(s)", RelativePeriodValue, RelativePeriodType);
					// ShiftPeriodValue defaults to 1, so the starting phrase appears unless a
					// shift count of 0 or less was parsed.
					if (ShiftPeriodValue > 0)
						partialResult += string.Format(" starting {0} {1}(s) from now", ShiftPeriodValue, ShiftPeriodType);
					return partialResult;
				case TypeOfPeriod.exact:
					return toExactReadableString();
				default:
					return null;
			}
		}

		public string toExactReadableString()
		{
			return string.Format("from <{0}> to <{1}>", Start.ToLocalTime(), End.ToLocalTime());
		}

		public TypeOfPeriod TypeOfDateTime
		{
			get 
			{
				if (this.m_mode == TypeOfPeriod.relative)
					return TypeOfPeriod.relative;
				else
					return TypeOfPeriod.exact;
			}
		}

		public RelativePeriod RelativePeriodType
		{
			get { return m_relativePeriodType; }
		}

		public int RelativePeriodValue
		{
			get { return m_relativePeriodValue; }
		}

		public RelativePeriod ShiftPeriodType
		{
			get { return m_shiftPeriodType; }
		}

		public int ShiftPeriodValue
		{
			get { return m_shiftPeriodValue; }
		}
	}
}
