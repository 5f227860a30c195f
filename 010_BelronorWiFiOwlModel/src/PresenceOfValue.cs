namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Summary description for PresenceOfValue.
	/// </summary>
	public class PresenceOfValue
	{
		/// <summary>
		/// valueExists tells an absent limit from one whose stringValue happens to be empty or
		/// null.
		/// </summary>
		public bool valueExists = false;
		public string stringValue = null;
	}
}
