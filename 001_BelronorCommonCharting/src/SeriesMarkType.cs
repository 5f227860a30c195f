namespace Belronor.Common.Charting
{
	/// <summary>
	/// This enum is used to specify the mark type for each chart series.
	/// </summary>
	public enum SeriesMarkType : byte
	{
		///		<summary> The series is displayed with circle mark </summary>
		Circle,
		///		<summary> The series is displayed with square mark </summary>
		Square,
		///		<summary> The series is displayed with triangle mark </summary>
		Triangle
	}
}
