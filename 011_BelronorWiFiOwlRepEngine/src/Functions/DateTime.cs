/*
 * Date and time report functions that FunctionInvoker calls by reflection, each taking the context
 * first.
 */
using System;
using System.Drawing.Imaging;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Utils;
namespace Belronor.WiFiOwl.RepEngine.Functions {
	//------------------------------------------------------------------------------
	internal class DateTime {
		//------------------------------------------------------------------------------
		private static System.DateTime getUtcNow(ICfgContext ctx) {
			return System.DateTime.UtcNow;
		}
		//------------------------------------------------------------------------------
		private static string timespan2string(ICfgContext ctx, TimeSpan ts) {		
			// Days are unbounded while the other fields are components. For example, 1.5 days
			// gives "1 day(s) 12 hour(s) 0 minute(s) 0 second(s)", and milliseconds are dropped.
			return String.Format("{0} day(s) {1} hour(s) {2} minute(s) {3} second(s)", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
		}
		//------------------------------------------------------------------------------
		private static double timespan2hour(ICfgContext ctx, TimeSpan ts) {
			// The result is fractional. For example, 90 minutes gives 1.5.
			return ts.TotalHours;		
		}
		//------------------------------------------------------------------------------
		private static string periodStart2string(ICfgContext ctx, DateTimePeriod p) {
			System.DateTime startt = p.Start;
			// ToLocalTime treats an Unspecified kind as UTC. The result uses the server's time
			// zone and current culture format.
			startt = startt.ToLocalTime();
			return startt.ToString();
		}
	}
}
