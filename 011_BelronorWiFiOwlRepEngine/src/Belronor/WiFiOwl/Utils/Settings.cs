/*
 * Returns the hosting web application's physical root path, or an empty string when the runtime
 * has no application id.
 */
using System.Web;

namespace Belronor.WiFiOwl.Utils
{
	public class Settings
	{
		public static string getApplicationRoot()
		{
			string appRoot = string.Empty;
			if(null != HttpRuntime.AppDomainAppId && 0 < HttpRuntime.AppDomainAppId.Length)
			{
				appRoot = HttpRuntime.AppDomainAppPath;
			}
			return appRoot;
		}
	}
}
