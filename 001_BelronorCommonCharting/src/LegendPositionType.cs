namespace Belronor.Common.Charting
{
	/// <summary>
	/// This enum is used to specify the postion of legend area.
	/// </summary>
	public enum LegendPositionType
	{	
		/// <summary> The legend is to right of the chart area </summary>
		Right, 
		/// <summary> The legend is to bottom of the chart area </summary>
		Bottom
	}
}
