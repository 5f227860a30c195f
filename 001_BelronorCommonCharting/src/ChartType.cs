namespace Belronor.Common.Charting
{
	/// <summary>
	/// The type of chart to be created.
	/// </summary>
	public enum ChartType 
	{		
		/// <summary> Chart type - Column. </summary> 
		Column, 
		/// <summary> Chart type - Bar. </summary>
		Bar, 
		/// <summary> Chart type - Line. </summary>
		Line, 
		/// <summary> Chart type - Pie. </summary>
		Pie, 
		/// <summary> Chart type - Scatter. </summary>
		Scatter, 
		/// <summary> Chart type - Doughnut. </summary>
		Doughnut, 
		/// <summary> Chart type - Radar. </summary>
		Radar, 
		/// <summary> Chart type - Cylinder. </summary>
		Cylinder,
		/// <summary> Chart type - Cone. </summary>
		Cone, 
		/// <summary> Chart type - Pyramid. </summary>
		Pyramid,
		/// <summary> Chart type - XY. </summary>
		XY,
		/// <summary> Chart type - Bar, under the name the report engine uses. </summary>
		ChartTypeBars = Bar,
		/// <summary> Chart type - Column, under the name the report engine uses. </summary>
		ColumnChart = Column,
		/// <summary> Chart type - Line, under the name the report engine uses. </summary>
		LineChart = Line,
		/// <summary> Chart type - Pie, under the name the report engine uses. </summary>
		PieChart = Pie
	}
}
