/*
 * Add stores each category under its key and in m_values, for lookup by id or by index; values
 * that are not IRTCategory read as null.
 */
namespace Belronor.WiFiOwl.RepEngine.Templates {
	public class RTCategoriesCollection :  Belronor.WiFiOwl.Model.ModelBaseCollection {
		public IRTCategory this[string key]  { get { return m_ht[key] as IRTCategory; } }

		public IRTCategory this[int index]  { get { return m_values[index] as IRTCategory; } }

		public void Add(object key, object value) {
			m_ht.Add(key, value);
			m_values.Add(value);
		}
	}
}
