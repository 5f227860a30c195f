namespace Belronor.Common.Charting
{
	/// <summary>
	///	This enum is used to specify the label type of the chart.
	///	</summary>	
	public enum LabelTextType
	{	
		/// <summary> The chart's header </summary>
		Header,
		/// <summary> The axis' header </summary>
		AxisHeader,
		/// <summary> The label for axis </summary>
		AxisLabel,
		/// <summary> The label for data </summary>
		DataLabel,
		/// <summary> The label for legend </summary>
		LegendLabel
	}
}
