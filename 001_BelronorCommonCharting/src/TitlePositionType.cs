namespace Belronor.Common.Charting
{
	/// <summary>
	/// This enum is used to specify the postion of chart title.
	/// </summary>
	public enum TitlePositionType
	{
		/// <summary> The title's position is at the top </summary>	
		Top,

		/// <summary> The title's position is at the bottom </summary>	
		Bottom
	}
}
