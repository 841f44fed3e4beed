/*
 * Keeps a mutable, string-keyed table of PropertyMapInfo entries by passing each dictionary
 * operation to one private Dictionary. Key rules, lookup failures and enumeration order therefore
 * follow that Dictionary's behaviour.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
namespace SourceCode.SmartObjects.Services.Exchange
{
    class PropertyMapTable : IDictionary<string, PropertyMapInfo>
    {
        #region Constants & Member Variables

        /// <summary>
        /// The only store: every member reads or changes it, so no other state has to be kept in
        /// step.
        /// </summary>
        private readonly Dictionary<string, PropertyMapInfo> _internalMap;

        #endregion

        #region Constructors

        internal PropertyMapTable()
        {
            _internalMap = new Dictionary<string, PropertyMapInfo>();
        }
        #endregion

        #region Properties



        #endregion

        #region Methods


        #endregion
        #region IDictionary<string,PropertyMapInfo> Members

        public IEnumerator<KeyValuePair<string, PropertyMapInfo>> GetEnumerator()
        {
            return _internalMap.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        /// <summary>
        /// Goes through the keyed Add, so a duplicate key throws ArgumentException rather than
        /// replacing the stored entry.
        /// </summary>
        public void Add(KeyValuePair<string, PropertyMapInfo> item)
        {
            _internalMap.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            _internalMap.Clear();
        }

        /// <summary>
        /// Matches only when the key is present and its stored value equals the pair's value,
        /// unlike ContainsKey, which checks the key alone.
        /// </summary>
        public bool Contains(KeyValuePair<string, PropertyMapInfo> item)
        {
            return _internalMap.Contains(item);
        }

        public void CopyTo(KeyValuePair<string, PropertyMapInfo>[] array, int arrayIndex)
        {
            if (array == null) 
                throw new ArgumentNullException("array");
            // arrayIndex may equal array.Length; that passes the size check below only when the
            // table is empty.
            if (arrayIndex < 0 || arrayIndex > array.Length)
                throw new ArgumentOutOfRangeException("arrayIndex");
            // Example: a 5-slot array starting at index 2 leaves 3 slots, which fits 3 entries
            // (filling slots 2, 3 and 4) but throws for 4.
            if ((array.Length - arrayIndex) < _internalMap.Count)
                throw new ArgumentException("Destination array is not large enough.");

            foreach (var item in _internalMap)
                array[arrayIndex++] = item;
        }

        /// <summary>
        /// Removes by key alone; the pair's value is not compared.
        /// </summary>
        public bool Remove(KeyValuePair<string, PropertyDefinitionBase> item)
        {
            return _internalMap.Remove(item.Key);
        }

        public int Count
        {
            get
            {
                return _internalMap.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool ContainsKey(string key)
        {
            return _internalMap.ContainsKey(key);
        }

        public void Add(string key, PropertyMapInfo value)
        {
            _internalMap.Add(key, value);
        }

        public bool Remove(string key)
        {
            return _internalMap.Remove(key);
        }

        public bool TryGetValue(string key, out PropertyMapInfo value)
        {
            return _internalMap.TryGetValue(key, out value);
        }

        /// <summary>
        /// As with the overload above, only the key decides removal, so a pair whose value differs
        /// still removes the stored entry.
        /// </summary>
        public bool Remove(KeyValuePair<string, PropertyMapInfo> item)
        {
            return _internalMap.Remove(item.Key);
        }

        /// <summary>
        /// Reading a missing key throws KeyNotFoundException (TryGetValue avoids this); setting
        /// adds the key or replaces its value.
        /// </summary>
        public PropertyMapInfo this[string key]
        {
            get
            {
                return _internalMap[key];
            }
            set
            {
                _internalMap[key] = value;
            }
        }

        /// <summary>
        /// Returns the inner Dictionary's live key collection, so later changes to the table show
        /// up in it; Values below behaves the same way.
        /// </summary>
        public ICollection<string> Keys
        {
            get
            {
                return _internalMap.Keys;
            }
        }

        public ICollection<PropertyMapInfo> Values
        {
            get
            {
                return _internalMap.Values;
            }
        }

        #endregion
    }
}
