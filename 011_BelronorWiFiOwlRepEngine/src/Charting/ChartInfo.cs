/*
 * Holds a built chart so it can be passed on for drawing.
 */
namespace Belronor.WiFiOwl.RepEngine.Charting
{
	public class ChartInfo
	{
		internal readonly Belronor.Common.Charting.Chart Chart;

		internal ChartInfo( Belronor.Common.Charting.Chart chart)
		{
			this.Chart = chart;
		}
	}
}
