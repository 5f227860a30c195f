/*
 * Plain data record for a command: type, numeric id, affected target, rights, description,
 * disabling conditions, ordering and tooltip.
 */
namespace Belronor.WiFiOwl.Model
{
	public class ArrayCommand
	{
		public string type = null;
		public int id = 0;
		public AffectsTo affectsToType = AffectsTo.atVector;
		public Rights rights = Rights.rtAll;
		public string description = null;

		public DisableIf disableIf = null;
		public OrderDefinition order = null;
		public string tooltip = null;
	}
}
