/*
 * Keeps two Hashtables in step, a forward one from key to value and a backward one from value to
 * key, so a value can be found by its key or a key by its value. Add, the indexer's setter, Remove
 * and Clear change both tables, while keys, values, count and enumeration read only the forward
 * table and ReverseLookup and ContainsValue read the backward one. ReverseDirection swaps the two
 * tables, and Attach wraps an existing Hashtable as the forward table and builds the backward one
 * from its entries.
 */
using System;
using System.Collections;

namespace RensaZa.Collections
{
    public class BidirHashtable : IDictionary, ICollection, IEnumerable, ICloneable
    {
        #region CTORs

        public BidirHashtable()
        {
            m_htFwd  = new Hashtable();
            m_htBkwd = new Hashtable();
        }

        /// <summary>
        /// Copies each entry of dict through the indexer so both directions get filled; dict itself
        /// is not kept, unlike with Attach.
        /// </summary>
        public BidirHashtable(IDictionary dict)
        {
            m_htFwd  = new Hashtable();
            m_htBkwd = new Hashtable();

            foreach (object key in dict.Keys)
            {
                this[key] = dict[key];
            }
        }


        /// <summary>
        /// HIDDEN CTOR
        /// </summary>
        private BidirHashtable(Hashtable ht, byte bytDummyIndicatesAttach)
        {
            // Uses ht itself as the forward table, so later writes through this object also change
            // the caller's Hashtable; the byte argument only gives this constructor a signature
            // apart from the IDictionary one.
            m_htFwd = ht;
            m_htBkwd = new Hashtable();

            // populate backwards direction
            foreach (object key in ht.Keys)
            {
                m_htBkwd[ht[key]] = key;
            }
        }

        #endregion



        #region Common to <c>ICollection</c>, <c>IDictinary</c>

        public int Count
        {
            get {return m_htFwd.Count;}
        }

        public bool IsSynchronized
        {
            get {return m_htFwd.IsSynchronized;}
        }

        public object SyncRoot
        {
            get {return m_htFwd.SyncRoot;}
        }

        public void CopyTo(Array array, int index)
        {
            m_htFwd.CopyTo(array, index);
        }

        /// <summary>
        /// Copies the backward table's entries, so each DictionaryEntry holds a value as its Key
        /// and that value's key as its Value.
        /// </summary>
        public void CopyValuesTo(Array array, int index)
        {
            m_htBkwd.CopyTo(array, index);
        }

        public void Add(object key, object val)
        {
            m_htFwd.Add(key, val);
            m_htBkwd.Add(val, key);
        }

        public void Remove(object key)
        {
            object val = m_htFwd[key];

            m_htFwd.Remove(key);
            // A key not in the table has no value, so nothing to remove backwards.
            if (val != null)
            {
                m_htBkwd.Remove(val);
            }
        }

        public void Clear()
        {
            m_htFwd.Clear();
            m_htBkwd.Clear();
        }

        public object this[object key]
        {
            get
            {
                return (m_htFwd[key]);
            }

            set
            {
                // Drops the old value's backward entry before overwriting; e.g. with a→1, setting
                // this["a"] = 2 leaves forward a→2 and backward 2→a, with no entry for 1.
                if (m_htFwd.ContainsKey(key))
                {
                    m_htBkwd.Remove(m_htFwd[key]);
                }

                m_htFwd[key] = value;
                m_htBkwd[value] = key;
            }
        }


        /// <summary>
        /// Returns the key stored for val, or null when val is not a stored value.
        /// </summary>
        public object ReverseLookup(object val)
        {
            return m_htBkwd[val];
        }


        public bool IsFixedSize
        {
            get {return m_htFwd.IsFixedSize;}
        }

        public bool IsReadOnly
        {
            get {return m_htFwd.IsReadOnly;}
        }

        public ICollection Keys
        {
            get {return m_htFwd.Keys;}
        }

        public ICollection Values
        {
            get {return m_htFwd.Values;}
        }

        public bool Contains(object key)
        {
            return m_htFwd.Contains(key);
        }

        public bool ContainsValue(object val)
        {
            return m_htBkwd.Contains(val);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_htFwd.GetEnumerator();
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return m_htFwd.GetEnumerator();
        }

        #endregion



        #region Utility Stuf & Operators

        /// <summary>
        /// Both tables are shallow copies, so the clone has its own tables but shares the key and
        /// value objects.
        /// </summary>
        public object Clone()
        {
            BidirHashtable clone = new RensaZa.Collections.BidirHashtable();
            clone.m_htFwd  = (Hashtable) m_htFwd.Clone();
            clone.m_htBkwd = (Hashtable) m_htBkwd.Clone();

            return clone;
        }


        public static explicit operator BidirHashtable(Hashtable ht)
        {
            return (new BidirHashtable (ht));
        }

        /// <summary>
        /// Returns a shallow copy of the forward table, so changes to the result leave this object
        /// unchanged.
        /// </summary>
        public static explicit operator Hashtable(BidirHashtable bd)
        {
            return (Hashtable) bd.m_htFwd.Clone();
        }


        /// <summary>
        /// Returns the live forward table; writes made through it do not update the backward table.
        /// </summary>
        public Hashtable ForwardHashtable
        {
            get {return m_htFwd;}
        }

        public Hashtable BackwardHashtable
        {
            get {return m_htBkwd;}
        }

        public Hashtable BackwardHashtableClone
        {
            get {return (Hashtable) m_htBkwd.Clone();}
        }

        /// <summary>
        /// After the swap the indexer looks up by value: with a→1 stored, this[1] returns "a".
        /// </summary>
        public void ReverseDirection()
        {
            Hashtable htSwap = m_htFwd;
            m_htFwd  = m_htBkwd;
            m_htBkwd = htSwap;
        }


        public static BidirHashtable Attach(Hashtable ht)
        {
            return (new BidirHashtable(ht, 0));
        }

        #endregion



        #region Data Members

        private Hashtable        m_htFwd  = null;

        private Hashtable        m_htBkwd = null;

        #endregion
    }
}
