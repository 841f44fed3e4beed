using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Collection of <see cref="FormattingPatternInstance"/> objects.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class FormattingPatternInstanceCollection : System.Collections.Generic.IEnumerable<FormattingPatternInstance>
    {
        internal FormattingPatternInstanceCollection()
        {
            // A plain list is used here, so instances can only be reached by position or
            // enumeration, and duplicate names or guids are kept as they arrive.
            _items = new List<FormattingPatternInstance>();
        }
        
        private readonly List<FormattingPatternInstance> _items;
        
        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Gets a FormattingPatternInstance object from the collection at the 
        /// specified index number.
        /// </summary>
        /// <param name="index">Zero-based index number.</param>
        /// <returns>An FormattingPatternInstance object for the specified index</returns>
        public FormattingPatternInstance this[int index]
        {
            [DebuggerStepThrough]
            get { return _items[index]; }
        }

        #region IEnumerable<FormattingPatternInstance> Members

        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public System.Collections.Generic.IEnumerator<FormattingPatternInstance> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #endregion

        #region IEnumerable<FormattingPatternInstance> Members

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

            // Clears before reading so the collection always reflects exactly one archive.
            _items.Clear();
            // A leading count gives the number of instances; each instance then consumes its own
            // fields from the same archive.
            int count = ax.GetInt32();
            for (int index = 0; index < count; index++)
            {
                var formattingPatternInstance = new FormattingPatternInstance();
                // Reading advances the shared archive, so instances must be loaded one at a time
                // in order.
                formattingPatternInstance.Load(ax);
                _items.Add(formattingPatternInstance);
            }
        }
    }
}
