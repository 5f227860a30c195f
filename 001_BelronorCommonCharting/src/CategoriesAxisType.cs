namespace Belronor.Common.Charting
{
	/// <summary>
	/// This enum is used to specify the settings for categories axis.
	/// </summary>
	public enum CategoriesAxisType
	{
		/// <summary> Single categories, i.e. the ticks are placed between categories </summary>
		Single,
		/// <summary> Multiple categories, i.e. the ticks are placed between groups </summary>
		Multiple
	}
}
