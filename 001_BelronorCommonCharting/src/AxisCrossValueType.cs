namespace Belronor.Common.Charting
{
	/// <summary>
	/// This enum is used to specify the type of value where axis crosses .
	/// </summary>
	public enum AxisCrossValueType
	{
		/// <summary> Use minimum value of axis </summary>
		Min,

		/// <summary> Use maximum value of axis </summary>
		Max,	
		
		/// <summary> Custom axis cross value should be used </summary>
		Value,
	
	}
}
