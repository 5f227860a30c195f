namespace Belronor.WiFiOwl.CommonTools
{
	public class Constants
	{
		/// <summary>
		/// These are const, so assemblies that use them copy the values at compile time and must be
		/// rebuilt after a change. Declaration order does not matter, so Product may appear further
		/// down.
		/// </summary>
		public const string AppName					= Product;
		public const string AppNameS				= Product;	// сокращенное (без фирмы) название приложения
		public const string KeyName					= @"wiFiProduct\Release.snk";

		/// <summary>
		/// The suffix portion to be postfixed and URLs, registry keys, and table names in the database (after slash, dash or DBA).
		/// This is set to the empty string in a released version.
		/// </summary>
		public const string DashSuffix				= "";
		public const string UpgradeCode				= "{6D23063C-C675-4AC1-BE75-6E8D6914BC2F}";
		/// <summary>
		/// Gives "Belronor Wifi-Owl".
		/// </summary>
		public const string FullAppName				= AppCfg.Brand + " " + Product;	// полное название приложения
		public const string Product					= "Wifi-Owl";
		public const string Company					= "Belronor Software";
		public const string Copyright				= "Copyright © 2004-2006 " + Company;
		public const string RegKeyNameBase			= Product;
		/// <summary>
		/// Gives "Wifi-Owl" while DashSuffix is empty.
		/// </summary>
		public const string RegKeyName				= RegKeyNameBase + DashSuffix;
		public const string DefaultDatabaseName		= "WifiOwlBase";
		public const string AgentMsiName			= "wifiowlagent.msi";
		public const string NamespacePrefix			= "Belronor.WiFiOwl";

        /// <summary>
        /// Адрес сервера обновлений и проверки наличия новой версии на нем.
        /// </summary>
        public const string DefaultProductUrl = "http://www.product-home.example";
        public const string DefaultTechSupportEmail = "support@product-home.example";

        public const string CheckCode = "{114591F1-4A47-4212-8B4C-9ED9FB0A0D8F}";	// Тестовый код обновления
	}
}
