using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SourceCode.Serialization;
using System.Collections.ObjectModel;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Indexed collection of <see cref="ViewParameter"/> items.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(ViewParameterCollection.InternalDebuggerProxy))]
    public sealed class ViewParameterCollection : System.Collections.Generic.IEnumerable<ViewParameter>
    {
        private View _view;

        /*********************************/

        internal class InternalCollection : KeyedCollection<string, ViewParameter>
        {
            protected override string GetKeyForItem(ViewParameter item)
            {
                // Parameters are keyed by name; a repeated name in the archive makes Add throw and
                // stops the load.
                return item.Name;
            }
        }

        /*********************************/

        internal class InternalDebuggerProxy
        {
            private ViewParameterCollection collection;

            public InternalDebuggerProxy(ViewParameterCollection collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");

                this.collection = collection;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public ViewParameter[] Items
            {
                get
                {
                    // Builds an array snapshot for the debugger display.
                    ViewParameter[] array = new ViewParameter[collection.Count];

                    for (int index = 0; index < array.Length; index++)
                        array[index] = collection[index];

                    return array;
                }
            }
        }

        /*********************************/

        private ViewParameterCollection()
        { 
 
        }

        internal ViewParameterCollection(View view)
        {
            _view = view;
            // Every parameter loaded through this collection refers back to this view.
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
        public ViewParameter this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Gets an variable from the collection for the 
        /// specified name.
        /// </summary>
        /// <param name="name">The name for the desired variable.</param>
        /// <returns>An variable object with the specified name.</returns>
        public ViewParameter this[string name]
        {
            // Throws KeyNotFoundException when no parameter has the name.
            get { return _items[name]; }
        }

        #region IEnumerable<ViewParameter> Members

        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public IEnumerator<ViewParameter> GetEnumerator()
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

            // Replaces earlier contents, so each load reflects one archive only.
            _items.Clear();
            int count = ax.GetInt32();
            for (int index = 0; index < count; index++)
            {
                // The view reference is set before reading, so it is always the owning view.
                var parameter = new ViewParameter(_view);
                parameter.Load(ax);
                _items.Add(parameter);
            }
        }
    }
}
