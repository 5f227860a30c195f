using System;
using System.Diagnostics;

namespace Belronor.WiFiOwl.Utils
{
	/// <summary>
	/// Versions of the product's files and packages. Windows Installer does not exist on this
	/// system, so no product is installed and a package's product code cannot be read: both give null.
	/// </summary>
	public class Versions
	{
		/// <summary>
		/// The file version of a program or library; 0.0.0.0 for a file without one.
		/// </summary>
		public static Version getVersion(string path)
		{
			FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
			return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
		}

		/// <summary>
		/// All four parts, missing ones as 0: "1.2" gives "1.2.0.0".
		/// </summary>
		public static string expandVersion(Version version)
		{
			return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0)).ToString();
		}

		public static string getMsiProductCode(string packagePath)
		{
			return null;
		}

		public static string getInstalledProductCode(string upgradeCode)
		{
			return null;
		}
	}
}
