/*
 * Holds the file names of the web interface's pages as public static strings. Pages combine them
 * with query strings to build links and redirects; for example, SiteDiscovery appends ?id= to
 * CfgExplorer. The fields are not readonly, so any code can reassign one, and the change applies
 * to every later use in the process.
 */
namespace Belronor.WiFiOwl.UI
{
	/// <summary>
	/// Addresses of the pages of the web interface
	/// </summary>
	public class SiteLayout 
	{
		// PAGES
		#region All Pages Member Declaration
		//Main Pages
		public static string BTasks = "BTasks.aspx";
		public static string BTask = "BTask.aspx";
		public static string CfgEditInstFull = "InstanceEditForm.aspx";
		public static string CfgExplorer = "CfgExplorer.aspx";
		public static string Reports = "RepIndex.aspx";
		public static string RepGenerator = "RepGenerator.aspx";
		public static string RepStorage = "RepStorage.aspx";
		public static string RepSavedResults = "RepSavedResults.aspx";
		public static string RepRecentlyRun = "RepRecentlyRun.aspx";
		public static string RepChartGenerator = "RepChartGenerator.aspx";
		public static string SchTaskProp = "SchTaskProp.aspx";
		public static string SchTasksExplorer = "SchTasksExplorer.aspx";
		public static string RulesCategories = "MonitoringRuleCat.aspx";
		public static string RuleProperties = "RuleProperties.aspx";
		public static string MoveOU = "MoveOU.aspx";
		public static string DeleteOU = "DeleteUnit.aspx";
		public static string ARManager = "ARmanager.aspx";
		public static string UpdateSite = "UpdateSite.aspx";		// action
		/// <summary>
		/// The field name and the page name differ: InspectSite leads to the fingerprints page,
		/// which SiteStatusPage opens from its second button.
		/// </summary>
		public static string InspectSite = "APFingerprints.aspx";   // action
		public static string DeleteSite = "DeleteSite.aspx";		// action
		public static string BTaskCustomReport = "BTaskCustomReport.aspx";	// Display report
		public static string SendMail = "SendMail.aspx";			// Send mail to administrator

		public static string AgentLogs = "AgentLogs.aspx";
		//TEMPORARY (DEMO PURPOSES)
		public static string AddSite = "AddNewSite1.aspx";				//action
		public static string Ap2WcAssoc = "Ap2WcAssoc.aspx";
		public static string LogOff = "wiFiSorryPage.aspx";			//demo "sorry"

		//STATUS PAGES
		public static string RunningBTasks = "BTasks.aspx?from=e1%2f1%2f2000+12%3a00%3a00+AM&to=0&namecontain=&status=Executing&generate=yes&desc=yes"; /* service*/
		/// <summary>
		/// These two links pass the task filter in the query string with generate=yes and desc=yes,
		/// and differ only in status, All against Failed.
		/// </summary>
		public static string AllBTasksForDay = "BTasks.aspx?from=-24&to=0&namecontain=&status=All&generate=yes&desc=yes"; /*: service*/
		public static string FailedBtasksFor24h = "BTasks.aspx?from=-24&to=0&namecontain=&status=Failed&generate=yes&desc=yes"; /*: service */
		public static string APsStatus = "APStatusPage.aspx";
		public static string SitesStatus = "SiteStatusPage.aspx";
		public static string DiscoverResult = "DiscoverResult.aspx"; /*service*/
		public static string DeployUndeploy = "DeployUndeploy.aspx";
		public static string Users = "Users.aspx";
		public static string Pages = "Pages.aspx";
		public static string StatusSummary = "StatusSummary.aspx";
		public static string StatusAgent = "StatusAgent.aspx";
		public static string StatusReport = "StatusReport.aspx";
		public static string StatusMainReport = "StatusMainReport.aspx";
		public static string StatusBTasks = "StatusBtasks.aspx";

		public static string Error = "Error.aspx";
		public static string License = "License.aspx";
		public static string Uninstall = "Uninstall.aspx";

		public static string Wizard = "SetupWizard.aspx";
		/// <summary>
		/// WizardRedirect is an .htm page rather than an .aspx one.
		/// </summary>
		public static string WizardRedirect = "WizardRedirect.htm";

		/// <summary>
		/// Sorry and StatusPage hold the same names that SiteStatusPage's buttons redirect to as
		/// literals, and Sorry also equals LogOff, so renaming a page means changing each copy.
		/// </summary>
		public static string Sorry = "wiFiSorryPage.aspx";
		public static string StatusPage = "wiFiDefault.aspx";

		public static string ConfirmPassword = "ConfirmPassword.aspx";

		// Receiving Page
		public static string ReceivingPage = "wiFiReceivingPage.aspx";

		// Context Help
		public static string ContextHelp = "ContextHelp.aspx";

		// Client status
		public static string ClientsStatus = "ClientsStatus.aspx";

		// After Site Discovery page
		public static string AfterDiscovery = "AfterDiscovery.aspx";

		// Rainbow Report
		public static string BuiltInReport = "BuiltInReport.aspx";

		// Searching unused GUI functions
		public static string CfgTips = "CfgTips.aspx";

        #endregion
    }
}
