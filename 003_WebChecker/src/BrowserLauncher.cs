/*
 * Opens a URL in Internet Explorer, trying one way after another. It first shell-starts
 * iexplore.exe, then drives a new Internet Explorer instance over COM. Next it starts the
 * executable named under the App Paths registry keys, and last the LocalServer32 path of the
 * InternetExplorer.Application class. Returns false only when that last step throws; reaching the
 * end without starting anything still returns true.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace WebChecker
{
	public class BrowserLauncher
	{
		public static bool Launch(string url)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("iexplore.exe");
			startInfo.Arguments = url;
			startInfo.UseShellExecute = true;
			try
			{
				Process.Start(startInfo);
			}
			catch
			{
				SHDocVw.IWebBrowser2 browser = null;
				try
				{
					browser = new SHDocVw.InternetExplorer();
					browser.Visible = true;
					object nullObject = null;
					browser.Navigate(url, ref nullObject, ref nullObject, ref nullObject, ref nullObject);
				}
				catch
				{
					// Quit the COM instance if it was created before Navigate failed, so the
					// window it may have opened is not left running.
					if (browser != null)
					{
						browser.Quit();
						browser = null;
					}
					// Both the "App Paths" and "AppPaths" spellings are tried, under HKLM first
					// and then HKCU; the first non-null default value wins.
					string iePath = getStringValue(Registry.LocalMachine.OpenSubKey(
						@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\IEXPLORE.EXE"));
					if (iePath == null)
					{
						iePath = getStringValue(Registry.LocalMachine.OpenSubKey(
							@"SOFTWARE\Microsoft\Windows\CurrentVersion\AppPaths\IEXPLORE.EXE"));
						if (iePath == null)
						{
							iePath = getStringValue(Registry.CurrentUser.OpenSubKey(
								@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\IEXPLORE.EXE"));
							if (iePath == null)
							{
								iePath = getStringValue(Registry.CurrentUser.OpenSubKey(
									@"SOFTWARE\Microsoft\Windows\CurrentVersion\AppPaths\IEXPLORE.EXE"));
							}
						}
					}
					bool launchSucceed = false;
					if (iePath != null)
					{
						try
						{
							startInfo.FileName = iePath;
							startInfo.Arguments = url;
							Process.Start(startInfo);
							launchSucceed = true;
						}
						catch
						{
						}
					}
					if (!launchSucceed)
					{
						try
						{
							// The default value of InternetExplorer.Application\CLSID is a class
							// GUID, used to build the CLSID\{guid}\LocalServer32 key whose default
							// value becomes the executable path.
							string ieProgID = getStringValue(Registry.ClassesRoot.OpenSubKey(
								@"InternetExplorer.Application\CLSID"));
							if (ieProgID != null)
							{
								iePath = getStringValue(Registry.ClassesRoot.OpenSubKey(
									String.Format(@"CLSID\{0}\LocalServer32", ieProgID)));
								if (iePath != null)
								{
									startInfo.FileName = iePath;
									startInfo.Arguments = url;
									Process.Start(startInfo);
								}
							}
						}
						catch
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the key's default value with environment variables expanded, or null when the
		/// key is null or the value is absent or not a string.
		/// </summary>
		private static string getStringValue(RegistryKey key)
		{
			try
			{
				return Environment.ExpandEnvironmentVariables((string)key.GetValue(""));
			}
			catch
			{
				return null;
			}
		}
	}
}
