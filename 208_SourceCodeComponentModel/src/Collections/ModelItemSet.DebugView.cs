/*
 * Gives the debugger a flat view of a ModelItemSet<T>. Items copies the set into a new array on
 * every read, and the other properties pass through the set's parent item, name, modified flag and
 * id. Each getter returns an empty or default value when the view was built over a null set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.ComponentModel.Collections
{
    internal class ModelItemSetDebugView<T> where T : ModelItemBase
    {
        ModelItemSet<T> _collection;

        /// <summary>
        /// RootHidden makes the debugger list the array's elements directly, without an Items node
        /// around them.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public T[] Items
        {
            get
            {
                if (_collection == null)
                    return new T[0];

                // The copy is sized to the current count, so it reflects the set's contents at the
                // moment the debugger reads it.
                T[] array = new T[_collection.Count];
                _collection.CopyTo(array, 0);
                return array;
            }
        }

        public ModelItemBase ParentItem
        {
            get
            {
                if (_collection == null)
                    return null;

                return _collection.ParentItem;
            }
        }

        public string Name
        {
            get
            {
                if (_collection == null)
                    return null;

                return _collection.Name;
            }
        }

        public bool Modified
        {
            get
            {
                if (_collection == null)
                    return false;

                return _collection.Modified;
            }
        }

        public uint Id
        {
            get
            {
                if (_collection == null)
                    return 0;

                return _collection.Id;
            }
        }

        public ModelItemSetDebugView(ModelItemSet<T> collection) { _collection = collection; }
    }
}
