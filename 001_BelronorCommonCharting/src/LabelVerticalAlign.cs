namespace Belronor.Common.Charting
{
	/// <summary>
	/// This enum is used to specify the verticalal alignment of label relative to the bounds.
	/// </summary>
	public enum LabelVerticalAlign
	{
		/// <summary> The text aligned to the bottom </summary>
		Bottom,
		/// <summary> The text aligned to the middle </summary>
		Middle,
		/// <summary> The text aligned to the top </summary>
		Top	
	}
}
