/*
 * Stores values by string key in a Hashtable and also keeps the keys in an ArrayList, so foreach
 * yields values in insertion order. getFirst and getNext form a second walk over the Hashtable
 * itself, in hash order, and all callers share that one enumerator.
 */
using System;
using System.Collections;

namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Summary description for ModelCollection.
	/// </summary>
	public sealed class ModelCollection : IEnumerable
	{
		internal Hashtable table = null;
		internal ArrayList keys = null;

		private IDictionaryEnumerator enumerator = null;

		public ModelCollection()
		{
			table = new Hashtable();
			keys = new ArrayList();
		}

		public void add(string key, object obj)
		{
			// Added to the table first, so a duplicate or null key throws before the key list
			// changes.
			table.Add(key, obj);
			keys.Add(key);
		}

		public Object this[string key] 
		{ 
			get 
			{ 
				return (table[key]); 
			}
		}

		public int Count
		{
			get
			{
				return table.Count;
			}
		}

		public object getFirst()
		{
			// Each call restarts the shared walk; if the table changes afterwards, the next
			// getNext throws because the Hashtable enumerator is no longer valid.
			enumerator = table.GetEnumerator();
			if (enumerator.MoveNext())
				return enumerator.Value;
			else
				return null;
		}

		public object getNext()
		{
			// Before any getFirst there is nothing to advance, so this is reported as a
			// model-reading error.
			if (enumerator == null)
			{
				ApplicationException e = new ApplicationException(string.Format("An error occured while reading a model (ModelCollection::getNext(): Next operation without First isn't permitted."));
				throw e;
			}
			if (enumerator.MoveNext())
				return enumerator.Value;
			else
				return null;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new ModelEnumerator(this);
		}

		public class ModelEnumerator : IEnumerator
		{
			private ModelCollection collection;
			private IEnumerator enumerator = null;

			public ModelEnumerator(ModelCollection coll)
			{
				collection = coll;
				enumerator = collection.keys.GetEnumerator();
			}

			bool IEnumerator.MoveNext()
			{
				return enumerator.MoveNext();
			}

			object IEnumerator.Current
			{
				get 
				{
					return collection.table[enumerator.Current];
				}
			}

			void IEnumerator.Reset()
			{
				enumerator.Reset();
			}
		}
	}
}
