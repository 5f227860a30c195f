/*
 * Option values for report parameters. Several members are aliases that share a value, so
 * `Representation.table` equals `datasheet`, and parsing either name gives the same value.
 */
namespace Belronor.WiFiOwl.RepEngine.Templates.Parameters
{
	public enum PieChartType 
	{ 
		_2d, _3d,
		// Other names that callers use for the same values
		simple2D = _2d, simple3D = _3d
	};
	
	public enum TimePeriods 
	{ 
		none, one, two,
		/// <summary>
		/// Has the same value as `two`, so `Multiple` and `two` are indistinguishable once parsed.
		/// </summary>
		Multiple = two
	};

	public enum UsedChartType 
	{
		bar, pie, column, line,
		barChart = bar, pieChart = pie, columnChart = column, lineChart = line
	};

	public enum Representation 
	{	
		datasheet, chart, both,
		table = datasheet, onlyData = datasheet, onlyGraph = chart, bothGraphAndData = both
	}; 

	public enum DetailsLevel 
	{ 
		all, totals,
		onlyTotals = totals
	};
}
