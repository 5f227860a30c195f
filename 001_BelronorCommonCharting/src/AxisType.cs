namespace Belronor.Common.Charting
{
	/// <summary>
	/// This enum is used to specify the type of the axis.
	/// </summary>
	public enum AxisType
	{
		/// <summary> The axis is for values </summary>
		Values,
		/// <summary> The axis is for categories </summary>
		Categories
	}
}
