namespace Belronor.Common.Charting
{
	/// <summary>
	/// This enum is used to specify the type of ticks lables position.
	/// </summary>
	public enum TicksLabelsPositionType
	{
		/// <summary> The label will be placed at the most low position </summary>	
		Low,
		/// <summary> The label will be placed at the most high position </summary>	
		High,	
		/// <summary> The label will be placed next to the axis </summary>	
		NextToAxis,
		/// <summary> The label will not be displayed </summary>	
		None
	}
}
