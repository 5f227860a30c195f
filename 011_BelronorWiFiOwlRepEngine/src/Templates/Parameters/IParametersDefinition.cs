using System.Collections;

namespace Belronor.WiFiOwl.RepEngine.Templates.Parameters
{
	/// <summary>
	/// This is a defition of the parameters required by a report.
	/// This is what is used by the UI classes to ask the user for available parameters.
	/// </summary>
	public interface IParametersDefinition
	{
		/// <summary>
		/// UI code reads these to decide which inputs to show; the two ArrayLists list the chart
		/// types that are offered.
		/// </summary>
		IsPredefined		IsPredefined		{get;}
		TimePeriods			TimePeriodsDef		{get;}
		ScopeDef			ScopeDef			{get;}
		bool				HasDetailsLevel		{get;}
		ArrayList			ChartTypes			{get;}
		ArrayList			ChartTypesWithReliabilities {get;}
		bool				HasRepresentation	{get;}
		bool				HasShortForm		{get;}
		bool				IsOnlyMonitoriedDevices {get;}
		bool				HasReportAcuracy	{get;}
	}
}
