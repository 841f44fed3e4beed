/*
 * Walks a visitable tree from a root, and for each node of type T that passes Filter runs Action
 * and, while collecting, adds it to a set. The first read of Results creates the set and runs the
 * walk, and later reads return the same set. Setting Filter, Action or Sort, or disposing,
 * discards the set and the abort flag, so the next Results read walks again. Execute on its own
 * runs Action without collecting unless Results has already created the set.
 */
namespace SourceCode.ComponentModel
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Executes a visitor over the model item.
    /// </summary>
    public class GenericVisitor<T> : IVisitor, IDisposable where T : IVisitable
    {
        /// <summary>
        /// Null means no results are being collected.
        /// </summary>
        private HashSet<T> _filterItems;
        private IVisitable _root;
        private Func<T, bool> _filter;
        private Action<T> _action;
        private IComparer<T> _sort;
        /// <summary>
        /// Stays set after Abort until Reset, so Execute does nothing until a property is set or
        /// the visitor is disposed.
        /// </summary>
        private bool _abort;

        /// <summary>
        /// Initializes a new instance of <see cref="T:GenericVisitor`1"/>
        /// </summary>
        public GenericVisitor(IVisitable root)
		{
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }

            this._root = root;
		}

        /// <summary>
        /// Gets or sets custom filter.
        /// </summary>
        public Func<T, bool> Filter
        {
            get { return this._filter; }
            set
            {
                this._filter = value;
                Reset();
            }
        }

        /// <summary>
        /// Gets or sets custom actions.
        /// </summary>
        public Action<T> Action
        {
            get { return this._action; }
            set
            {
                this._action = value;
                Reset();
            }
        }

        /// <summary>
        /// Aborts execution of visitor.
        /// </summary>
        public void Abort()
        {
            _abort = true;
        }

        /// <summary>
        /// Gets or sets sort.
        /// </summary>
        public IComparer<T> Sort
        {
            get { return this._sort; }
            set
            {
                this._sort = value;
                Reset();
            }
        }

        /// <summary>
        /// Executes the visitor.
        /// </summary>
        public void Execute()
        {
            ((IVisitor)this).Visit(_root);
        }

        /// <summary>
        /// Gets the results collection.
        /// </summary>
        public IEnumerable<T> Results
        {
            get
            {
                if (_filterItems == null)
                {
                    _filterItems = new HashSet<T>();

                    Execute();
                }

                //perform sorting if required
                if (_filterItems != null && this._sort != null)
                {
                    _filterItems.Sort(this._sort);
                }

                return _filterItems;
            }
        }

        /// <summary>
        /// Once aborted, the node and all nodes reached through it are skipped, because Accept is
        /// not called. A node's own handling comes before its Accept call.
        /// </summary>
        void IVisitor.Visit(IVisitable item)
        {
            if (_abort)
            {
                return;
            }

            T matchedItem = default(T);

            if (item is T)
            {
                matchedItem = Apply((T)item);
                if (matchedItem != null)
                {
                    if (Action != null) { Action(matchedItem); }
                    if (_filterItems != null) { _filterItems.Add(matchedItem); }
                }
            }

            item.Accept(this);
        }

        /// <summary>
        /// Returns default(T) for an item that fails the filter; a null filter accepts every
        /// non-null item.
        /// </summary>
        private T Apply(T item)
        {
            if (item != null && (_filter == null || _filter(item)))
            {
                return item;
            }
                        
            return default(T);
        }

        void IDisposable.Dispose()
        {
            Reset();
        }

        private void Reset()
        {
            if (_filterItems != null)
            {
                _filterItems.Clear();
            }

            _filterItems = null;
            _abort = false;
        }
    }
}
