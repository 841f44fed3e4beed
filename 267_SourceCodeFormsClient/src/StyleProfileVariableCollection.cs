using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SourceCode.Serialization;
using System.Collections.ObjectModel;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Indexed collection of <see cref="StyleProfileVariable"/> items.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(StyleProfileVariableCollection.InternalDebuggerProxy))]
    public sealed class StyleProfileVariableCollection : System.Collections.Generic.IEnumerable<StyleProfileVariable>
    {
        private StyleProfile _styleProfile;

        /*********************************/

        internal class InternalCollection : KeyedCollection<string, StyleProfileVariable>
        {
            protected override string GetKeyForItem(StyleProfileVariable item)
            {
                // Variables are keyed by name, so a duplicate name in the archive makes Add throw.
                return item.Name;
            }
        }

        /*********************************/

        internal class InternalDebuggerProxy
        {
            private StyleProfileVariableCollection collection;

            public InternalDebuggerProxy(StyleProfileVariableCollection collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");

                this.collection = collection;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public StyleProfileVariable[] Items
            {
                get
                {
                    // Gives the debugger a flat array of the variables in collection order.
                    StyleProfileVariable[] array = new StyleProfileVariable[collection.Count];

                    for (int index = 0; index < array.Length; index++)
                        array[index] = collection[index];

                    return array;
                }
            }
        }

        /*********************************/

        private StyleProfileVariableCollection()
        { 
 
        }

        internal StyleProfileVariableCollection(StyleProfile styleProfile)
        {
            _styleProfile = styleProfile;
            // The owning profile given here is handed to every variable this collection loads.
            _items = new InternalCollection();
        }

        private InternalCollection _items;

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Gets a variable item from the collection at the 
        /// specified index number.
        /// </summary>
        /// <param name="index">Zero-based index number.</param>
        /// <returns>An Variable Item for the specified index</returns>
        public StyleProfileVariable this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Gets an variable from the collection for the 
        /// specified name.
        /// </summary>
        /// <param name="name">The name for the desired variable.</param>
        /// <returns>An variable object with the specified name.</returns>
        public StyleProfileVariable this[string name]
        {
            // Throws KeyNotFoundException for an unknown name; there is no Contains here to check
            // first.
            get { return _items[name]; }
        }

        #region IEnumerable<StyleProfileVariable> Members

        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public IEnumerator<StyleProfileVariable> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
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

            // Clears before reading so reloading the same data does not trip the name-key
            // uniqueness check.
            _items.Clear();
            int count = ax.GetInt32();
            for (int index = 0; index < count; index++)
            {
                // Each variable is bound to the owning profile before its fields are read.
                var variable = new StyleProfileVariable(_styleProfile);
                variable.Load(ax);
                _items.Add(variable);
            }
        }
    }
}
