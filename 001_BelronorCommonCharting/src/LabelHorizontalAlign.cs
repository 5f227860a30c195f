namespace Belronor.Common.Charting
{
	/// <summary>
	/// This enum is used to specify the horizontal alignment of label relative to the bounds.
	/// </summary>
	public enum LabelHorizontalAlign
	{
		/// <summary> The text aligned to the left </summary>
		Left,
		/// <summary> The text aligned to the center </summary>
		Center,
		/// <summary> The text aligned to the right </summary>
		Right
	}
}
