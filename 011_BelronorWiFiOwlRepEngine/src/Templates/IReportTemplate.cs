/*
 * Public view of a report template: its type, id, title, explanation, required parameters,
 * available actions and any nested report templates it contains.
 */
using System;

using Belronor.WiFiOwl.RepEngine.Actions;
using Belronor.WiFiOwl.RepEngine.Templates.Parameters;

namespace Belronor.WiFiOwl.RepEngine.Templates
{
	public interface IReportTemplate
	{
		RTIndex.RTType Type {get;}

		string Id			{get;}
		string Title		{get;}
		string Explanation	{get;}

		IParametersDefinition ParametersDefinition {get;}
		Actions.Actions			Actions	{get;}
		RTCollection		ReportTemplates {get;}
	}
}
