/*
 * Name-keyed collections: the abstract base keeps a Hashtable for lookup and an ArrayList that
 * supplies Count and enumeration in insertion order.
 */
using System.Collections;

namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Summary description for ModelClassesCollection.
	/// </summary>
	public abstract class ModelBaseCollection : IEnumerable
	{
		protected Hashtable m_ht = new Hashtable();
		protected ArrayList m_values = new ArrayList();

		protected ModelBaseCollection() {}

		public int Count 
		{
			get { return m_values.Count; }
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_values.GetEnumerator();
		}
	}

	/// <summary>
	/// Summary description for Class.
	/// </summary>
	public sealed class ModelClassesCollection : ModelBaseCollection
	{
		internal void add(ModelClass cls)
		{
			// The Hashtable goes first, so a duplicate or null name throws before the list
			// changes, keeping the two in step.
			m_ht.Add(cls.Name, cls);
			m_values.Add(cls);
		}

		public ModelClass this[string name] 
		{ 
			// An unknown name gives null.
			get { return (ModelClass)m_ht[name]; }
		}
	}
}
