/*
 * Keeps a collection of distinct objects as Hashtable keys with null values. add ignores
 * duplicates, and enumeration and CopyTo expose the keys in Hashtable order.
 */
using System;
using System.Collections;

namespace Belronor.WiFiOwl.RepEngine.Dataset
{
	internal class Set: ICollection
	{
	    public Set()
		{
		} // ctor

        public void add( object val ) 
        {
            // Duplicates return early because Hashtable.Add throws on an existing key; a null
            // value makes the Hashtable throw.
            if (m_ht.ContainsKey( val )) return;
            m_ht.Add( val, null );
        }

        public bool contains( object val ) 
        {
            return m_ht.ContainsKey( val );
        }

        #region Implementation of ICollection

        public bool IsSynchronized
        {
            get
            {
                return m_ht.IsSynchronized;
            } // get
        } // IsSynchronized

        public int Count
        {
            get
            {
                return m_ht.Count;
            } // get
        } // Count

        /// <summary>
        /// Copies only the keys, starting at index in array.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            m_ht.Keys.CopyTo( array, index );
        }

        public object SyncRoot
        {
            get
            {
                return m_ht.SyncRoot;
            } // get
        } // SyncRoot

        #endregion //Implementation of ICollection

        #region Implementation of IEnumerable

        public IEnumerator GetEnumerator()
        {
            return m_ht.Keys.GetEnumerator();
        }

        private Hashtable m_ht = new Hashtable();

        #endregion //Implementation of IEnumerable
	} // Set
} // ns
