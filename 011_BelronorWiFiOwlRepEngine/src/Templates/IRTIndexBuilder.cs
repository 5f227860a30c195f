/*
 * Builds an index through paired enter and leave calls for categories and reports, passing one
 * product object from call to call.
 */
namespace Belronor.WiFiOwl.RepEngine.Templates
{
	public interface IRTIndexBuilder
	{
		object	enterCategory(string path, string title, object product);
		object	leaveCategory(object product);

		object	enterReport(RTIndex.RTType type, string catPath, string id, string title, bool isVisible, object product);
		object	leaveReport(object product);
	}
}
