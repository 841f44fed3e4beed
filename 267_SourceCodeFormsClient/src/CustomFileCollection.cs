using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SourceCode.Serialization;
using System.Collections.ObjectModel;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Indexed collection of <see cref="CustomFile"/> items.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(CustomFileCollection.InternalDebuggerProxy))]
    public sealed class CustomFileCollection : System.Collections.Generic.IEnumerable<CustomFile>
    {
        private StyleProfile _styleProfile;

        /*********************************/

        internal class InternalCollection : KeyedCollection<string, CustomFile>
        {
            /// <summary>
            /// Files are keyed by URL, so two files sharing a URL make Add throw during Load.
            /// </summary>
            protected override string GetKeyForItem(CustomFile item)
            {
                return item.Url;
            }
        }

        /*********************************/

        internal class InternalDebuggerProxy
        {
            private CustomFileCollection collection;

            public InternalDebuggerProxy(CustomFileCollection collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");

                this.collection = collection;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public CustomFile[] Items
            {
                get
                {
                    // Copies the items into an array so the debugger shows them as a flat list
                    // instead of the wrapper's internals.
                    CustomFile[] array = new CustomFile[collection.Count];

                    for (int index = 0; index < array.Length; index++)
                        array[index] = collection[index];

                    return array;
                }
            }
        }

        /*********************************/

        private CustomFileCollection()
        { 
 
        }

        internal CustomFileCollection(StyleProfile styleProfile)
        {
            _styleProfile = styleProfile;
            // Every collection is bound to the profile passed here, and each file it loads points
            // back to that profile.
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
        /// Gets a custom file from the collection at the 
        /// specified index number.
        /// </summary>
        /// <param name="index">Zero-based index number.</param>
        /// <returns>A custom file for the specified index</returns>
        public CustomFile this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Gets a custom file from the collection for the 
        /// specified URL.
        /// </summary>
        /// <param name="name">The URL of the desired custom file.</param>
        /// <returns>A custom file with the specified URL.</returns>
        public CustomFile this[string name]
        {
            // Looks up by URL and throws KeyNotFoundException when no file has that URL.
            get { return _items[name]; }
        }

        #region IEnumerable<CustomFile> Members

        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        public IEnumerator<CustomFile> GetEnumerator()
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

            // Load discards previous files so repeated loads do not raise duplicate-URL errors.
            _items.Clear();
            int count = ax.GetInt32();
            for (int index = 0; index < count; index++)
            {
                // Each file is created with the owning profile before reading, so its StyleProfile
                // reference is set even if its own load fails.
                var cf = new CustomFile(_styleProfile);
                cf.Load(ax);
                _items.Add(cf);
            }
        }
    }
}
