/*
 * Holds the controls of one form or view, indexed by position or guid. Load replaces the contents:
 * it reads a count, then that many control records in sequence. Each control is created with the
 * collection's owner, so its Type, Expression and Field getters can resolve through that owner.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace SourceCode.Forms.Client
{
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class ControlCollection : IEnumerable<Control>
    {
        private Form _form;
        private View _view;
        private ClientObjectWithGuidCollection<Control> _items;

        private ControlCollection() { }

        internal ControlCollection(Form form)
        {
            _form = form;
            _items = new ClientObjectWithGuidCollection<Control>();
        }

        internal ControlCollection(View view)
        {
            _view = view;
            _items = new ClientObjectWithGuidCollection<Control>();
        }

        public int Count { get { return _items.Count; } }
        /// <summary>
        /// Lookups by position and by guid both go through ClientObjectWithGuidCollection.
        /// </summary>
        public Control this[int index] { get { return _items[index]; } }
        public Control this[Guid guid] { get { return _items[guid]; } }

        internal void AddRange(IEnumerable<Control> items)
        {
            _items.AddRange(items);
        }

        public bool Contains(Guid guid)
        {
            return _items.Contains(guid);
        }

        public IEnumerator<Control> GetEnumerator() { return _items.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>
        /// Clearing first makes a second Load replace the contents rather than append to them.
        /// </summary>
        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null) throw new ArgumentNullException("ax");

            _items.Clear();
            int count = ax.GetInt32();
            for (int i = 0; i < count; ++i)
            {
                Control item = null;
                if (_view != null)
                {
                    item = new Control(_view);
                }
                // The constructors set only one owner; if both were set, the form would win
                // because it is checked second.
                if (_form != null)
                {
                    item = new Control(_form);
                }

                // Each Control.Load reads its own record from the shared archive, so the records
                // must follow one another exactly as the count says.
                item.Load(ax);
                _items.Add(item);
            }
        }
    }
}
