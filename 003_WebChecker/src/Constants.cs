/*
 * Fixed names shared by the installer helper: application title, registry key parts, controller
 * service name and two CLSID key names.
 */
namespace WebChecker
{
	public class Constants
	{
		public const string AppName = "Wifi-Owl";
		public const string DashSuffix = "";
		public const string ProductionClass = "Release";

		public const string Manufacturer = "Belronor";
		public const string RegKeyName = "Wifi-Owl";
		public const string ControllerServiceName = "WiFiOwlControllerService";

		public const string TechSuppEmail = "support@helpdesk.example";

		public const string UpgradeCode = "{6D23063C-C675-4AC1-BE75-6E8D6914BC2F}";
		/// <summary>
		/// CLSID key holding the encrypted start-date record handled by ProgressCheck.getStartDate.
		/// </summary>
		public const string CheckCode = "{114591F1-4A47-4212-8B4C-9ED9FB0A0D8F}";
	}
}
