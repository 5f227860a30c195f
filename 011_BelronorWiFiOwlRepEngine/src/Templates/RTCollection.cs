/*
 * Keyed report templates; Add also appends to m_values, and lookups return null for values that
 * are not IReportTemplate.
 */
namespace Belronor.WiFiOwl.RepEngine.Templates {
    public class RTCollection : Belronor.WiFiOwl.Model.ModelBaseCollection {
        public IReportTemplate this[string key]  { get { return m_ht[key] as IReportTemplate; } }
        public void Add(object key, object value) {
            m_ht.Add(key, value);
            m_values.Add(value);
        }
    }
}
