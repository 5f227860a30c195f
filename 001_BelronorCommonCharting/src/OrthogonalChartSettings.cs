using System;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// This class is used to control the settings on orthogonal charts (Column/Bar/Line).
	/// </summary>
	[Serializable]
	public class OrthogonalChartSettings : CommonChartSettings
	{
		#region Fields 

		/// <summary>
		/// The type is the base class, so either axis kind can go on either axis; the Utils
		/// defaults use this to swap them for bar charts.
		/// </summary>
		private AxisSettingsBase xAxisSettings;
		private AxisSettingsBase yAxisSettings;

		#endregion

		#region Public members

		/// <summary>
		/// Gets or sets the X axis settings.
		/// </summary>
		/// <value>The X axis settings.</value>
		public AxisSettingsBase XAxisSettings 
		{
			get
			{
				return this.xAxisSettings;
			}
			set
			{
				this.xAxisSettings = value;
			}
		}

		/// <summary>
		/// Gets or sets the Y axis settings.
		/// </summary>
		/// <value>The Y axis settings.</value>
		public AxisSettingsBase YAxisSettings 
		{
			get
			{
				return this.yAxisSettings;
			}
			set
			{
				this.yAxisSettings = value;
			}
		}
		
		#endregion
	}
}
