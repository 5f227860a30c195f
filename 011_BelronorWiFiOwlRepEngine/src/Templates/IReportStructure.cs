/*
 * Produces the dataset, layout and charts-layout templates that make up a report, each one built
 * for a given model product.
 */
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Layout;
using Belronor.WiFiOwl.RepEngine.Charting;

namespace Belronor.WiFiOwl.RepEngine.Templates
{
	internal interface IReportStructure
	{
		DatasetTemplate getDatasetTemplate(ModelProduct model);
		Layout.Layout getLayoutTemplate(ModelProduct model);
		ChartsLayout getChartsLayoutTemplate(ModelProduct model);
	}
}
