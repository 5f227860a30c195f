namespace Belronor.Common.Charting
{
	/// <summary>
	/// This enum is used to specify the type of legend.
	/// </summary>
	public enum LegendType
	{
		/// <summary> There is no legend at all </summary>
		None,
		/// <summary> Display labels </summary>
		Labels,
		/// <summary> Display both labels and total </summary>
		LabelsWithTotal	
	}
}
