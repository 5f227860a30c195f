/*
 * Renders a time range test as SQL. The `time` parameter is inserted as SQL text. The `period`
 * parameter is evaluated in memory to a `DateTimePeriod`, and its bounds become SQL parameters.
 */
using System.Collections;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Values;

namespace Belronor.WiFiOwl.RepEngine.Where.Predicates
{
	internal class IsTimeInPeriodPredicate : IPredicate
	{
		public string toSql(BuildContext ctx, Hashtable pars)
		{
			//  	<predicate name="isTimeInPeriod" alias="p"> 
			// 		 <with-parameter name="time"> 
			// 			 <value type="string">drwifi_createDate</value> 
			// 		 </with-parameter> 
			// 		 <with-parameter name="period"> 
			// 			 <value type="Period" alias="p">Start</value> 
			// 		 </with-parameter> 
			// 	 </predicate>
			const string SQL_ID_IN_PERIOD = "{0} BETWEEN @{1} AND @{2}";
			string time	 = ((IValue)pars["time"]).toSql(ctx);
			// The value must evaluate to a `DateTimePeriod`; otherwise `as` yields null and
			// reading `Start` throws.
			DateTimePeriod period = ((IValue)pars["period"]).getValue(ctx.CalculateContext) as DateTimePeriod;
			// Start is registered before End, and the returned numbers become the parameter names.
			// For example, 3 and 4 give `time BETWEEN @3 AND @4`, which includes both ends.
			int pcStart = ctx.addSqlParameter(period.Start);
			int pcEnd = ctx.addSqlParameter(period.End);
			return string.Format(SQL_ID_IN_PERIOD
									, time	// 0
									, pcStart, pcEnd
									);
		}
	}
}
