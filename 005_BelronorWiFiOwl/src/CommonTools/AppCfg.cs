/*
 * Reads logging settings from appSettings and falls back to built-in defaults when a value is
 * absent or not a number.
 */
using System;
using System.Configuration;
using Belronor.WiFiOwl.Utils;
using System.IO;

namespace Belronor.WiFiOwl.CommonTools
{
	/// <summary>
	///  Application configurator.
	/// </summary>
	public class AppCfg
	{
		public const string OldBrand = "Velsafen";
		public const string Brand = "Belronor";

		public static string Logs_Path
		{
			get
			{
				// Each read resolves logs_dir against the application base directory and creates
				// the folder, so callers can write to the returned path at once.
				string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationSettings.AppSettings["logs_dir"]);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static long Logs_MaxFileSizeBytes
		{
			get
			{
				string val = ConfigurationSettings.AppSettings["logs_max_file_size_kb"];
				long kb = 500;
				if (!Str.isEmpty(val))
				{
					try
					{
						kb = Convert.ToInt64(val);
					}
					catch
					{
					}
					// A zero or unparsable size falls back to 500 KB; a setting of "200" yields
					// 204800 bytes.
					if (kb == 0)
						kb = 500;
				}
				return kb * 1024;
			}
		}
		public static int Logs_MaxFilesCount
		{
			get
			{
				string val = ConfigurationSettings.AppSettings["logs_max_files_count"];
				int number = 10;
				if (!Str.isEmpty(val)) try
					{
						// An unparsable value keeps the default of 10, but an explicit "0" is
						// returned as is.
						number = Convert.ToInt32(val);
					}
					catch
					{
					}
				return number;
			}
		}
	}
}
