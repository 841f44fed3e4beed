namespace SourceCode.Forms.Management
{
    using System;
    using System.Collections.ObjectModel;
    using SourceCode.Serialization;

    /// <summary>
    /// Represents a queryable collection of <see cref="State"/> instances.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Count = {Count}")]
    [System.Diagnostics.DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class StateCollection : System.Collections.Generic.IEnumerable<State>
    {
        private InnerCollection _items;

        /// <summary>
        /// Items are keyed by Name through the inner KeyedCollection, so two states with the same
        /// name in one collection throw on Add.
        /// </summary>
        internal StateCollection()
        {
            _items = new InnerCollection();
        }

        /// <summary>
        /// Gets the number of items contained in the collection.
        /// </summary>
        /// <returns>The number of items contained in the collection.</returns>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Returns an item from the collection located at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to retrieve.</param>
        /// <returns>The item located at the specified index.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The specified index is out of range.</exception>
        public State this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Returns an item from the collection with the specified name.
        /// </summary>
        /// <param name="name">The name of the state to retrieve.</param>
        /// <returns>The state with the specified name.</returns>
        /// <exception cref="ArgumentNullException">The name is null.</exception>
        public State this[string name]
        {
            get { return _items[name]; }
        }

        internal void Add(State item) { _items.Add(item); }

        /// <summary>
        /// Determines whether this collection contains an item with the specified name.
        /// </summary>
        /// <param name="name">The name to look for.</param>
        /// <returns>A value indicating whether this collection contains an item with the specified name.</returns>
        /// <exception cref="ArgumentNullException">The name is null.</exception>
        public bool Contains(string name) { return _items.Contains(name); }

        /// <summary>
        /// Recursively searches this collection for the target state.
        /// </summary>
        /// <param name="stateName">The name of the state to search for.</param>
        /// <returns>The matching state, or null if none is found.</returns>
        internal State FindState(string stateName)
        {
            State match = null;
            foreach (var state in this)
            {
                if (String.IsNullOrEmpty(stateName))
                {
                    if (state.IsBase && String.IsNullOrEmpty(stateName) && match == null) { match = state; }
                    if (state.IsDefault && String.IsNullOrEmpty(stateName)) { match = state; break; }
                }
                else
                {
                    if (!String.IsNullOrEmpty(state.Name) && state.Name.Equals(stateName, StringComparison.OrdinalIgnoreCase)) { match = state; break; }
                }

                // Once a non-base or default match is held, descending into children is skipped; a
                // base-only match still lets a deeper default or match override it.
                if (match != null && (!match.IsBase || match.IsDefault)) { continue; }
                if (state.States.Count > 0)
                {
                    var value = state.States.FindState(stateName);
                    // Any result from a child collection replaces the current match and stops the
                    // search, including a base fallback found only at the deeper level.
                    if (value != null) { match = value; break; }
                }
            }
            return match;
        }

        /// <summary>
        /// Clears first, so a load replaces the contents instead of appending. The count written by
        /// Save comes first, then each state in turn.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            _items.Clear();
            var count = ax.GetInt32();
            for (var i = 0; i < count; i++)
            {
                var item = new State();
                item.Load(ax);
                _items.Add(item);
            }
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddInt32(Count);
            foreach (State state in this) { state.Save(ax); }
        }

        /// <summary>
        /// Returns an enumerator that iterates through this collection.
        /// </summary>
        /// <returns>An enumerator that iterates through this collection.</returns>
        public System.Collections.Generic.IEnumerator<State> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        private class InnerCollection : KeyedCollection<string, State>
        {
            /// <summary>
            /// The state name is the lookup key for this[string] and Contains.
            /// </summary>
            protected override string GetKeyForItem(State item) { return item.Name; }
        }
    }
}
