/*
 * Lists the kinds of action a report can offer.
 */
namespace Belronor.WiFiOwl.RepEngine.Actions
{
	public enum ActionType { openReport, openConfiguration, genericHyperlink }
}
