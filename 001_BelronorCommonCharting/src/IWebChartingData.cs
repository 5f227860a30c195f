using System;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// This interface is very critical for project developer to Charting assembly.
	/// Because Charting will detect whether the user-defined object (whose type
	/// is the one which implements the IWebChartingData interface and is passed
	/// per ChartingData.RegisterChartForDrawing(IWebChartingData websiteIn, 
	/// ChartType typeIn) function call) invokes the methods within this assembly.		
	/// </summary>			
	public interface IWebChartingData
	{
		/// <summary>
		/// This method is used to designate the customized color settings.	
		/// </summary>	
		/// <param name="typeIn">the chart type which needs to be drawn</param>
		/// <returns>the designated customized chart setting </returns>
		/// <exception cref="System.ArgumentException"> The typeIn is un-sopported chart type </exception>
		CommonChartSettings GetChartSettings(ChartType typeIn);
	}
}
