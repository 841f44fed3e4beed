using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a collection of form panels.
    /// </summary>
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    [DebuggerDisplay("Count = {Count}")]
    public sealed class PanelCollection : IEnumerable<Panel>
    {
        #region Declarations

        private Form _form;
        /// <summary>
        /// Panels may also be looked up by name, unlike areas and items, which are looked up only
        /// by guid.
        /// </summary>
        private ClientObjectCollection<Panel> _items;      

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PanelCollection class.
        /// </summary>
        private PanelCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PanelCollection class.
        /// </summary>
        internal PanelCollection(Form form)
        {
            _form = form;
            _items = new ClientObjectCollection<Panel>();
        }

        /// <summary>
        /// Initializes a new instance of the PanelCollection class.
        /// </summary>
        internal PanelCollection(Form form, List<Panel> list)
        {
            _form = form;
            // The given list backs the collection; it does not set the form on those panels.
            _items = new ClientObjectCollection<Panel>(list);
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the number of form panels in the collection.
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Gets the form panel at a specific index.
        /// </summary>
        public Panel this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Gets the form panel at a specific guid.
        /// </summary>
        public Panel this[Guid guid]
        {
            get { return _items[guid]; }
        }

        /// <summary>
        /// Gets the form panel of the specified name.
        /// </summary>
        public Panel this[string name]
        {
            get { return _items[name]; }
        }

        #endregion
        #region IEnumerable<Panel> implementation

        /// <summary>
        /// Returns a strong-typed form panel enumerator.
        /// </summary>
        public IEnumerator<Panel> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Returns a typed form panel enumerator.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Load form panels from a stream.
        /// </summary>
        /// <param name="ax">ArchiveX</param>
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // Loading replaces the panels; each new one belongs to this collection's form.
            _items.Clear();
            int count = ax.GetInt32();
            for (int i = 0; i < count; ++i)
            {
                Panel item = new Panel(_form);
                item.Load(ax);
                _items.Add(item);
            }
        }

        #endregion
    }
}
