/*
 * Holds a list of ControlDataType values that rejects duplicates in Add and otherwise passes
 * Remove, Clear and Contains straight to the list. Items keep insertion order and are exposed
 * read-only through Count, a position indexer and enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace SourceCode.Forms.Management
{

    [DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class ControlTypeDataTypeInfoCollection : IEnumerable<ControlDataType>
    {
        #region Fields

        /// <summary>
        /// Being internal, the list can be changed by other code in the assembly without going
        /// through the duplicate check in Add.
        /// </summary>
        internal List<ControlDataType> _items;

        #endregion Fields

        #region Constructors

        public ControlTypeDataTypeInfoCollection()
        {
            _items = new List<ControlDataType>();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// A value already in the list throws InvalidOperationException with a message built from
        /// that value. Values added through this method therefore appear at most once.
        /// </summary>
        public void Add(ControlDataType value)
        {
            if (this.Contains(value))
            {
                throw new InvalidOperationException(SR.GetString("ErrorCollectionAlreadyContainsValue", value));
            }

            _items.Add(value);
        }

        /// <summary>
        /// Returns false instead of throwing when the value is not in the list.
        /// </summary>
        public bool Remove(ControlDataType value)
        {
            return _items.Remove(value);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool Contains(ControlDataType value)
        {
            return _items.Contains(value);
        }

        #endregion Methods

        #region IEnumerable<ControlDataType> Members

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// There is no setter. An index outside 0 to Count - 1 makes the list throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ControlDataType this[int index]
        {
            get { return _items[index]; }
        }

        public IEnumerator<ControlDataType> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion IEnumerable<ControlDataType> Members

    }

}
