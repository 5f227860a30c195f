namespace Belronor.WiFiOwl.RepEngine.Templates.Parameters
{
	public enum PieChartType 
	{ 
		_2d, _3d
	};
	
	/// <summary>
	/// How many time periods a report asks for.
	/// </summary>
	public enum TimePeriods 
	{ 
		none, one, two
	};

	public enum UsedChartType 
	{
		bar, pie, column, line
	};

	public enum Representation 
	{	
		datasheet, chart, both
	}; 

	public enum DetailsLevel 
	{ 
		all, totals 
	};
}
