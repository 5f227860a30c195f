// Stand-in, not product code: SHDocVw (Microsoft Internet Controls) is the COM interop for Internet
// Explorer, which does not exist here. Only what BrowserLauncher uses: Navigate opens the URL with
// xdg-open and throws, as the COM object would, when that cannot be started.
using System.Diagnostics;

namespace SHDocVw
{
	public interface IWebBrowser2
	{
		bool Visible { get; set; }
		void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
		void Quit();
	}

	public class InternetExplorer : IWebBrowser2
	{
		public bool Visible { get; set; }

		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			Process.Start(new ProcessStartInfo("xdg-open", URL) { UseShellExecute = false });
		}

		public void Quit()
		{
		}
	}
}
