namespace Belronor.Common.Charting
{
	/// <summary>
	/// This enum is used to specify the type of line chart.
	/// </summary>
	public enum LineChartType
	{
		/// <summary> Lines are not drawn between data points, only the markers are displayed </summary>
		MarkersOnly,
		/// <summary> The data points are connected by straight lines, with data point markers displayed </summary>
		StraightLinesWithMarkers,
		/// <summary> The data points are connected by straight lines, without data point markers displayed </summary>
		StraightLinesWithoutMarkers,
		/// <summary> The data points are connected by smoothed lines, with data point markers displayed </summary>
		SmoothLinesWithMarkers,
		/// <summary> The data points are connected by smoothed lines, without data point markers displayed </summary>
		SmoothLinesWithoutMarkers,
		/// <summary> The data points are connected by stair-like areas, with the area below the connected points filled with a color </summary>
		AreaLinesWithoutMarkers,
		/// <summary> The data points are connected by straight lines, with data point markers displayed (the report engine's name) </summary>
		Point = StraightLinesWithMarkers
	}
}
