/*
 * Groups size, ordering and an opened-state flag; the constructor creates fresh Size and
 * OrderDefinition objects, so neither starts null.
 */
namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Summary description for BuiltInDefinition.
	/// </summary>
	public class BuiltInDefinition
	{
		public Size size = null;
		public OrderDefinition order = null;
		public bool openedState = true;

		public BuiltInDefinition()
		{
			size = new Size();
			order = new OrderDefinition();
		}
	}
}
