/*
 * Describes a report category: its path, its title, which reports are visible, its templates,
 * recently run templates and subcategories.
 */
namespace Belronor.WiFiOwl.RepEngine.Templates
{
	public interface IRTCategory
	{
		string Path {get;}
		string Title {get;}
		bool isReportVisible(string rtId);
		bool isReportVisible(IReportTemplate rt);

		RTCollection ReportTemplates {get;}
		RTCollection RecentlyRunTemplates {get;}
		RTCategoriesCollection Categories {get;}
	}
}
