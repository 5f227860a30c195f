namespace Belronor.WiFiOwl.Rules
{
	/// <summary>
	/// A routine container of all attributes of the Rule and Action classes.
	/// </summary>
	public class RuleAttributes : System.Collections.Hashtable
	{
		internal object				m_obj = null;

		public RuleAttributes(object obj)
		{
			m_obj = obj;
		}

		/// <summary>
		/// Values are cast to string, so a non-string value throws InvalidCastException; a missing
		/// key returns null.
		/// </summary>
		public string this[string name]
		{
			get { return (string )base[name]; }
			set { base[name] = value; } 
		}
	}
}
