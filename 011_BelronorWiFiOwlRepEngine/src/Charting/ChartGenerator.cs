/*
 * Draws a prepared chart into a bitmap, logging the start and the success of the draw at Info
 * level.
 */
using System.Drawing;

using Log = Belronor.WiFiOwl.CommonTools.Log;
using LogLevel = Belronor.WiFiOwl.CommonTools.LogLevel;

namespace Belronor.WiFiOwl.RepEngine.Charting
{
	public class ChartGenerator
	{

		public static Bitmap drawChart(ChartInfo ci)
		{
			int logIndex = Log.writeStartEx( LogLevel.Info, "Generating chart bitmap" );
			Bitmap bmp = ci.Chart.Draw();
			Log.writeOk( logIndex, LogLevel.Info, "Generating chart bitmap" );
			return bmp;
		}
	}
}
