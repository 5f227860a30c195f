namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Summary description for Tools.
	/// </summary>
	public class Tool
	{
		public string id = null;
		/// <summary>
		/// Defaults to 0 when not set.
		/// </summary>
		public int    metric = 0;

		public ModelMember member = null;
		/// <summary>
		/// Member name kept as text; member holds the resolved ModelMember.
		/// </summary>
		internal string s_member = null;
	}
}
