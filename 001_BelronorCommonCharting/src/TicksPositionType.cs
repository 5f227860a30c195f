namespace Belronor.Common.Charting
{
	/// <summary>
	/// This enum is used to specify the type of ticks position.
	/// </summary>
	public enum TicksPositionType
	{
		/// <summary> The tick will be inside the axis bounds </summary>		
		Inside,
		/// <summary> The tick will be outside the axis bounds </summary>		
		Outside,
		/// <summary> The tick cross the axis </summary>		
		Cross,
		/// <summary> The tick will not be displayed </summary>		
		None
	}
}
