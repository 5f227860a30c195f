/*
 * An exception with a fixed message that tells the user to refresh after a concurrent edit.
 */
namespace Belronor.WiFiOwl.UI.Cfg
{
	public class RecordChangedException : Utils.GenericException
	{
		public RecordChangedException():base("Record was changed by another user. This will discard you current changes! Press \"Refresh\""){}
	}
}
