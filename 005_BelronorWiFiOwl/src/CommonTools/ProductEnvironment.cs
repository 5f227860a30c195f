/*
 * Derives build-specific names from the ProductionClass app setting. A Release build gets no
 * suffix, and any other class name is appended to folder and service names so that they differ
 * between builds. ProductEnvironment joins the dash form of that suffix to fixed brand and product
 * names.
 */
using System;
using System.Configuration;
using System.IO;


namespace Belronor.WiFiOwl.CommonTools
{
	public class ProductionClass
	{
		public static string Name
		{
			get
			{
				return ConfigurationSettings.AppSettings["ProductionClass"];
			}
		}
		public static string Suffix
		{
			get
			{
				// "Release" maps to an empty suffix, and any other value, such as "Beta", is used
				// unchanged.
				if (Name == "Release")
					return string.Empty;
				else
					return Name;
			}
		}
		public static string DashSuffix
		{
			get
			{
				if (Suffix != string.Empty)
					return "-" + Suffix;
				else
					return string.Empty;
			}
		}

		/// <summary>
		/// For class "Beta" this gives " - Beta", and DashSpaceSuffixL below gives " - beta".
		/// </summary>
		public static string DashSpaceSuffix
		{
			get
			{
				if (Suffix != string.Empty)
					return " - " + Suffix;
				else
					return string.Empty;
			}
		}

		public static string DashSpaceSuffixL
		{
			get
			{
				if (Suffix != string.Empty)
					return " - " + Suffix.ToLower();
				else
					return string.Empty;
			}
		}
	}

	public class ProductEnvironment
	{
		public static string SpiderUpgradeCode
		{
			get
			{
				return ConfigurationSettings.AppSettings["WiFiAgentUpgradeCode"];
			}
		}

		public static string SpiderPath
		{
			get
			{
				// For example, CommonApplicationData\Belronor\Wifi-Owl Agent-Beta. Release builds
				// get no suffix.
				return Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
						AppCfg.Brand + @"\" + Constants.Product + " Agent" + ProductionClass.DashSuffix
						);
			}
		}
		public static string ControllerServiceName
		{
			get
			{
				// With class "Beta" this yields "WiFiOwlControllerService-Beta", and a Release
				// build yields "WiFiOwlControllerService".
				return "WiFiOwl"
					+ "ControllerService" + ProductionClass.DashSuffix;
			}
		}
		public static string SpiderServiceName
		{
			get
			{
				return "WiFiOwl"
					+ "Agent" + ProductionClass.DashSuffix;
			}
		}
	}
}
