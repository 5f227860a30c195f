namespace Belronor.Common.Charting
{
	/// <summary>
	/// This enum is used to specify the type of the axis orientation.
	/// </summary>
	public enum AxisOrientationType
	{
		/// <summary> The label is vertical </summary>
		Vertical,
		/// <summary> The label is horizontal </summary>
		Horizontal
	}
}
