using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Collection of <see cref="ValidationGroup"/> objects.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class ValidationGroupCollection : System.Collections.Generic.IEnumerable<ValidationGroup>
    {
        internal ValidationGroupCollection(Form form)
        {
            // The owning form or view is not kept; both constructors build the same guid-keyed
            // store.
            _items = new ClientObjectWithGuidCollection<ValidationGroup>();
        }
        
        internal ValidationGroupCollection(View view)
        {
            _items = new ClientObjectWithGuidCollection<ValidationGroup>();
        }
        
        private ClientObjectWithGuidCollection<ValidationGroup> _items;
        
        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Gets a ValidationGroup object from the collection at the 
        /// specified index number.
        /// </summary>
        /// <param name="index">Zero-based index number.</param>
        /// <returns>An ValidationGroup object for the specified index</returns>
        public ValidationGroup this[int index]
        {
            [DebuggerStepThrough]
            get { return _items[index]; }
        }

        /// <summary>
        /// Gets an ValidationGroup object from the collection by the 
        /// specified guid.
        /// </summary>
        /// <param name="guid">The guid for the desired ValidationGroup object.</param>
        /// <returns>An ValidationGroup object with the specified guid.</returns>
        public ValidationGroup this[Guid guid]
        {
            // Lookup by guid through the guid-keyed store.
            [DebuggerStepThrough]
            get { return _items[guid]; }
        }

        #region IEnumerable<ValidationGroup> Members

        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public System.Collections.Generic.IEnumerator<ValidationGroup> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #endregion

        #region IEnumerable<ValidationGroup> Members

        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        [DebuggerStepThrough]
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        //*************************************
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // Replaces earlier contents on every load.
            _items.Clear();
            int count = ax.GetInt32();
            for (int index = 0; index < count; index++)
            {
                // Groups read their nested conditions and controls in line, so each group must
                // finish before the next starts.
                var validationGroup = new ValidationGroup();
                validationGroup.Load(ax);
                _items.Add(validationGroup);
            }
        }
    }
}
