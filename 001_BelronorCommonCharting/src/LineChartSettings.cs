using System;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// This class is used to control the settings on Line chart.
	/// </summary>
	[Serializable]
	public class LineChartSettings : OrthogonalChartSettings
	{
		#region Fields 

		/// <summary>
		/// The same default is set again in GetDefaultSettingsForLineChart.
		/// </summary>
		private LineChartType chartSubType = LineChartType.StraightLinesWithMarkers;

		#endregion

		#region Public members

		/// <summary>
		/// Gets or sets the type of the line chart.
		/// </summary>
		/// <value>The type of the line chart.</value>
		public LineChartType LineChartType 
		{
			get
			{
				return chartSubType;
			}
			set
			{
				chartSubType = value;
			}
		}
		#endregion
	}
}
