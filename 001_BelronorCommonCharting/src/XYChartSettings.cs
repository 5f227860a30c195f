using System;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// This class is used to control the settings on XY chart.
	/// </summary>
	[Serializable]
	public class XYChartSettings : OrthogonalChartSettings
	{
		#region Fields 

		/// <summary>
		/// The same default is set again in GetDefaultSettingsForXYChart.
		/// </summary>
		private LineChartType chartSubType = LineChartType.StraightLinesWithMarkers;

		#endregion
		
		#region Public members

		/// <summary>
		/// Gets or sets the type of the XY chart.
		/// </summary>
		/// <value>The type of the XY chart.</value>
		public LineChartType XYChartType 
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
