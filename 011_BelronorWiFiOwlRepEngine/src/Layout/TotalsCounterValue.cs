/*
 * Wraps a value in a summary counter chosen by a function string. doCount feeds the wrapped value
 * of the current row into the counter, getValue returns the accumulated result rather than a row
 * value, and resetCounters clears the counter for the next pass.
 */
using System;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Values;

namespace Belronor.WiFiOwl.RepEngine.Layout
{
	internal class TotalsCounterValue : Belronor.WiFiOwl.RepEngine.Values.Value, ITotals
	{
		private Calc.ISummaryCounter m_counter;
		private IValue m_val;

		public TotalsCounterValue(string function, IValue val) : base(null,null)
		{
			m_val = val;
			m_counter = Calc.createCounter(function);
		}

		/// <summary>
		/// Returns null: a total is computed only from rendered rows and has no SQL form.
		/// </summary>
		protected override string inner_toSql(BuildContext ctx)
		{
			return null;
		}

		protected override Type inner_getType(CalculateContext ctx)
		{
			// The result type comes from the counter, given the wrapped value's type.
			return m_counter.getResultType(m_val.getType(ctx));
		}

		protected override Belronor.WiFiOwl.Model.ModelMember inner_getMember(CalculateContext ctx)
		{
			return m_val.getMember(ctx);
		}

		protected override object inner_getValue(CalculateContext ctx)
		{
			return m_counter.getValue();
		}


		#region ITotals Members

		public void doCount(RenderContext ctx)
		{
			m_counter.addItem(m_val.getValue(ctx.CalculateContext));
		}

		public void resetCounters()
		{
			m_counter.reset();
		}

		#endregion

	}
}
