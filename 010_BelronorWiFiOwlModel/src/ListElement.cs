namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Summary description for ListElement.
	/// </summary>
	public class ListElement
	{
		/// <summary>
		/// Stored value paired with its display text.
		/// </summary>
		public string elementValue = null;
		public string elementDisplay = null;
	}
}
