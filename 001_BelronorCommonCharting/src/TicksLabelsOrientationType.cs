namespace Belronor.Common.Charting
{
	/// <summary>
	/// This enum is used to specify the type of the ticks labels orientation.
	/// </summary>
	public enum TicksLabelsOrientationType
	{
		/// <summary> The labels are vertical </summary>	
		Vertical,
		/// <summary> The labels are horizontal </summary>
		Horizontal,
		/// <summary> Custom angle of the labels orientation </summary>
		Angle
	}
}
