/*
 * Models a flow layout: FlowLayout owns a FlowItemCollection of FlowItem entries, and each entry
 * may reference a control by guid and may carry a nested layout. Loading runs top-down.
 * FlowLayout.Load reads a flag and the items, and each item reads its type, a control guid only
 * for control items, and an optional nested layout. LayoutUtil builds that nested layout with the
 * same container and this flow layout as its parent. Controls are not stored: FlowItem.Control
 * looks the guid up in the container's Controls on each read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SourceCode.Forms.Client
{
    public sealed class FlowItem
    {
        private FlowLayout _parentLayout;
        private FlowItemType _itemType;
        private Guid _controlGuid;
        private ILayout _layout;

        // shortcuts
        private GridLayout _defaultLayout;

        private FlowItem() { }

        internal FlowItem(FlowLayout parentLayout) { _parentLayout = parentLayout; }

        public FlowLayout ParentLayout { get { return _parentLayout; } }
        public FlowItemType ItemType { get { return _itemType; } }
        /// <summary>
        /// Returns null without a parent layout or container. For non-control items _controlGuid
        /// stays Guid.Empty, and the result depends on how the container's Controls indexer treats
        /// that guid.
        /// </summary>
        public Control Control
        {
            get
            {
                if (_parentLayout != null)
                {
                    IControlContainer container = ((ILayoutInternal)_parentLayout).Container;
                    if (container != null)
                    {
                        return container.Controls[_controlGuid];
                    }
                }
                return null;
            }
        }
        public ILayout Layout { get { return _layout; } }

        /// <summary>
        /// Non-null only for a control item whose nested layout is a GridLayout.
        /// </summary>
        public GridColumnCollection Columns
        {
            get
            {
                if (_itemType == FlowItemType.Control && _defaultLayout != null)
                    return _defaultLayout.Columns;
                return null;
            }
        }

        /// <summary>
        /// Same condition as Columns.
        /// </summary>
        public GridRowCollection Rows
        {
            get
            {
                if (_itemType == FlowItemType.Control && _defaultLayout != null)
                    return _defaultLayout.Rows;
                return null;
            }
        }

        /// <summary>
        /// The control guid is present in the archive only for control items, so the item type read
        /// first decides what comes next. The nested layout, when flagged, is read from the same
        /// archive by LayoutUtil.Create.
        /// </summary>
        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null) throw new ArgumentNullException("ax");

            _itemType = (FlowItemType)ax.GetInt32();
            if (_itemType == FlowItemType.Control)
            {
                _controlGuid = ax.GetGuid();
            }
            bool hasLayout = ax.GetBool();
            if (hasLayout)
            {
                _layout = LayoutUtil.Create(((ILayoutInternal)_parentLayout).Container, _parentLayout, ax);
                // shortcuts
                if (_layout is GridLayout)
                {
                    _defaultLayout = _layout as GridLayout;
                }
                else
                {
                    _defaultLayout = null;
                }
            }
            else
            {
                _layout = null;
                _defaultLayout = null;
            }
        }
    }

    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public sealed class FlowItemCollection : IEnumerable<FlowItem>
    {
        private FlowLayout _parentLayout;
        private List<FlowItem> _items;

        private FlowItemCollection() { }

        internal FlowItemCollection(FlowLayout parentLayout)
        {
            _parentLayout = parentLayout;
            _items = new List<FlowItem>();
        }

        public int Count { get { return _items.Count; } }
        public FlowItem this[int index] { get { return _items[index]; } }

        public IEnumerator<FlowItem> GetEnumerator() { return _items.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>
        /// Clears, then reads a count and that many items in order.
        /// </summary>
        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null) throw new ArgumentNullException("ax");

            _items.Clear();
            int count = ax.GetInt32();
            for (int i = 0; i < count; ++i)
            {
                // The parent is set before Load because FlowItem.Load reaches the container
                // through it.
                FlowItem item = new FlowItem(_parentLayout);
                item.Load(ax);
                _items.Add(item);
            }
        }
    }

    public sealed class FlowLayout : ILayoutInternal, ILayout
    {
        private IControlContainer _container;
        private ILayout _parentLayout;
        private FlowItemCollection _items;

        private FlowLayout() { }
        internal FlowLayout(IControlContainer container, ILayout parentLayout)
        {
            _container = container;
            _parentLayout = parentLayout;
        }

        internal IControlContainer Container { get { return _container; } }
        internal ILayout ParentLayout { get { return _parentLayout; } }

        public FlowItemCollection Items
        {
            get
            {
                // Created empty on first read when the archive flagged no items.
                if (_items == null) _items = new FlowItemCollection(this);
                return _items;
            }
        }

        /// <summary>
        /// A false flag sets _items to null; the Items getter then supplies an empty collection.
        /// </summary>
        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null) throw new ArgumentNullException("ax");

            bool hasItems = ax.GetBool();
            if (hasItems)
            {
                _items = new FlowItemCollection(this);
                _items.Load(ax);
            }
            else
            {
                _items = null;
            }
        }

        #region ILayout implementation

        public LayoutType LayoutType { get { return SourceCode.Forms.Client.LayoutType.Flow; } }
        /// <summary>
        /// Resolved on every read from the ControlType cache under the name FlowRenderer for the
        /// container's platform, so that cache must be filled first.
        /// </summary>
        ControlType ILayout.Type { get { return ControlType.Get("FlowRenderer", _container.Platform); } }
        IControlContainer ILayoutInternal.Container { get { return _container; } }

        #endregion ILayout implementation
    }
}
