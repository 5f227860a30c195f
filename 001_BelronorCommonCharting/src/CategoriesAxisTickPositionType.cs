namespace Belronor.Common.Charting
{
	/// <summary>
	/// This enum is used to specify the type of tick position for Categories axis.
	/// </summary>
	public enum CategoriesAxisTickPositionType
	{
		/// <summary> The tick is placed at the center of group/category </summary>
		Center,
		/// <summary> The tick is placed at the edge of group/category </summary>
		Edge
	}
}
