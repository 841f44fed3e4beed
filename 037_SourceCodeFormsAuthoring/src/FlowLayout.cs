using System;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Represents a layout that contains items that arrange themselves horizontally, next to each other, from top to bottom.
    /// </summary>
    public sealed class FlowLayout : BaseObject, ILayoutInternal, ILayout
    {
        FlowItemCollection _items;

        public FlowLayout()
        { }

        /// <summary>
        /// Used by LayoutUtil when loading. The container is set at construction, so the layout is
        /// attached before its items are read.
        /// </summary>
        internal FlowLayout(BaseObject parent)
        {
            Container = parent;
        }

        /// <summary>
        /// Walks up the parent chain to the nearest View and returns null if there is none.
        /// </summary>
        internal View View
        {
            get
            {
                BaseObject lookup = Parent;
                while (lookup != null && !(lookup is View))
                {
                    lookup = lookup.Parent;
                }
                return lookup as View;
            }
        }

        /// <summary>
        /// Gets the collection of items that lay out from left to right, top to bottom.
        /// </summary>
        public FlowItemCollection Items
        {
            get
            {
                if (_items == null)
                    _items = new FlowItemCollection(this);
                return _items;
            }
        }

        #region ILayoutInternal

        BaseObject ILayoutInternal.Container
        {
            get { return Container as BaseObject; }
            set { Container = value; }
        }

        void ILayoutInternal.ReadXml(XmlReader reader)
        {
            // Whitespace nodes are skipped. If the next node is not an element, such as an end
            // tag, the existing items are left untouched.
            while (reader.NodeType.Equals(XmlNodeType.Whitespace))
                reader.Read();

            if (reader.NodeType.Equals(XmlNodeType.Element))
            {
                // An element replaces the whole item collection.
                _items = new FlowItemCollection(this);
                _items.ReadXml(reader);
            }
        }

        void ILayoutInternal.WriteXml(XmlWriter writer)
        {
            // Nothing is written when there are no items, which reads back as an empty layout.
            if (_items != null && _items.Count > 0)
                _items.WriteXml(writer);
        }

        /// <summary>
        /// Gets the type of layout.
        /// </summary>
        public LayoutType LayoutType
        {
            get { return LayoutType.Flow; }
        }

        #endregion

        /// <summary>
        /// Identifies an <see cref="IEnumerable"/> to use as the "ContainedList" of this layout.
        /// </summary>
        /// <returns>Returns null.</returns>
        protected override System.Collections.IEnumerable ContainedList
        {
            get { return null; }
        }

        #region Persistables
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Custom properties

            if (content.HasProperty("Items"))
                content.GetListProperty("Items", Items);
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Custom properties

            if (_items != null && _items.Count > 0)
                content.SetListProperty("Items", Items);
        }

        /// <summary>
        /// Disposes of the FlowLayout.
        /// </summary>
        /// <param name="disposing">Whether this layout is being disposed of explicitly or by the CLR.</param>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing && _items != null) _items.Dispose();
                _items = null;

            }
            base.Dispose(disposing);
        }
        #endregion

        internal override void UpdateClonedGuids()
        {
            if (_items != null)
            {
                foreach (FlowItem item in _items)
                {
                    item.UpdateClonedGuids();
                }
            }
        }

        public override T Clone<T>()
        {
            // Items are deep-cloned into the copy, replacing whatever the base clone put there.
            var layout = base.Clone<FlowLayout>();

            if (_items != null)
            {
                layout.Items.Clear();
                foreach (FlowItem item in _items)
                    layout.Items.Add(item.Clone<FlowItem>());
            }

            return (layout as T);
        }
    }
}
