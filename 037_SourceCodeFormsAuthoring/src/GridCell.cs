using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Represents a 'Cell' in a 'Grid', which is contained in a <see cref="SourceCode.Forms.Authoring.GridRow"/>
    /// </summary>
    public sealed class GridCell : BaseControlObject
    {
        /// <summary>
        /// Element names this cell uses when it is written as XML inside its row.
        /// </summary>
        internal const string COLLECTION_NODE_NAME = "Cells";
        internal const string ITEM_NODE_NAME = "Cell";
        /// <summary>
        /// Use this field to access the private layout store.
        /// </summary>
        private ILayoutInternal _layout;
        /// <summary>
        /// This is the internal default layout. If the _layout instance type is FlowLayout, this var is NOT null.
        /// This is a convenient internal access mechanism to the item collection.
        /// </summary>
        private FlowLayout _defaultLayout;

        /// <summary>
        /// A span of 1 is the default; it is omitted from both the saved content and the XML, so
        /// only larger or smaller spans are ever written.
        /// </summary>
        private int _columnSpan = 1;
        private int _rowSpan = 1;

        internal GridCell()
            : base()
        {
        }

        internal GridCell(Guid guid)
            : this()
        {
            this.ControlGuid = guid;
        }

        /// <summary>
        /// The optional number of columns the <see cref="GridCell"/> should span.
        /// </summary>
        /// <remarks>
        /// <para>Defaults to 1.</para>
        /// </remarks>
        public int ColumnSpan
        {
            get { return _columnSpan; }
            set
            {
                // Goes through OnNotifyPropertyChanged so listeners see the change. No range check
                // is made here, so zero or negative spans are stored as given.
                this.OnNotifyPropertyChanged("ColumnSpan", ref _columnSpan, value);
            }
        }

        /// <summary>
        /// The optional number of rows the <see cref="GridCell"/> should span.
        /// </summary>
        /// <remarks>
        /// <para>Defaults to 1.</para>
        /// </remarks>
        public int RowSpan
        {
            get { return _rowSpan; }
            set
            {
                this.OnNotifyPropertyChanged("RowSpan", ref _rowSpan, value);
            }
        }

        /// <summary>
        /// The <see cref="GridRow"/> container this <see cref="GridCell"/> belongs to.
        /// </summary>
        public GridRow Row
        {
            get
            {
                return base.Container as GridRow;
            }
        }

        /// <summary>
        /// The layout container for this <see cref="GridCell"/>. When assigned a value, overrides the active
        /// layout container and discards the old container and all the items in it (if applicable).
        /// </summary>
        public ILayout Layout
        {
            get
            {
                // Lazy default: reading Layout on a cell that has none creates and attaches an
                // empty FlowLayout. A getter call can therefore change the object's state.
                if (_layout == null)
                    this.Layout = new FlowLayout(this);

                return _layout;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                // Detach the old layout before attaching the new one, so the replaced layout no
                // longer points back at this cell.
                if (_layout != null)
                    _layout.Container = null;

                if (value != null)
                    (value as ILayoutInternal).Container = this;

                // The field is set through the notifier, so the new layout is already attached to
                // this cell when listeners run.
                this.OnNotifyPropertyChanged("Layout", ref _layout, value as ILayoutInternal);

                // Kept only when the new layout is a FlowLayout and null for any other layout
                // type, which is why Items returns null for those layouts.
                _defaultLayout = value as FlowLayout;
            }
        }

        /// <summary>
        /// The <see cref="FlowItemCollection"/> contained in the <see cref="GridCell"/> assuming it is
        /// a <see cref="FlowLayout"/>. Otherwise returns <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).
        /// </summary>
        public FlowItemCollection Items
        {
            get
            {
                // Reads the field rather than Layout, so this never creates a default FlowLayout
                // as a side effect.
                if (_defaultLayout != null)
                    return _defaultLayout.Items;

                return null;
            }
        }

        /// <summary>
        /// The immediate container list items enumeration for the <see cref="GridCell"/>, which i the <see cref="GridRow"/> container.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                if (base.Container != null && base.Container is GridRow)
                    return (base.Container as GridRow).Cells;

                return null;
            }
        }

        /// <summary>
        /// Populates the object with specific serialization data.
        /// <para>See remarks below.</para>
        /// </summary>
        /// <param name="content">The serialization information to retrieve data from.</param>
        /// <remarks>
        /// <para>Be sure to call the base implementation first to allow the base type's property values to load too.</para>
        /// <para>This implementation calls the base and loads the <see cref="Layout"/> .</para>
        /// </remarks>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Base values load first. The spans and layout then overwrite the defaults only when
            // the saved content holds them.
            base.OnLoad(content);

            if (content.HasProperty("ColumnSpan"))
                this.ColumnSpan = content.GetPropertyAsInteger("ColumnSpan");

            if (content.HasProperty("RowSpan"))
                this.RowSpan = content.GetPropertyAsInteger("RowSpan");

            if (content.HasProperty("Layout"))
                this.Layout = (ILayout)content.GetPropertyAsPersistableObject("Layout");
        }

        /// <summary>
        /// Persists the object to the specified <see cref="ISerializationInfo"/> implementation.
        /// </summary>
        /// <param name="content">The serialization information to populate.</param>
        /// <remarks>
        /// <para>Be sure to call the base implementation first to allow the base type's property values to save too.</para>
        /// </remarks>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Mirrors the XML rule: a span equal to 1 is left out and falls back to the default
            // when loaded.
            if (_columnSpan != 1)
                content.SetProperty("ColumnSpan", _columnSpan);

            if (_rowSpan != 1)
                content.SetProperty("RowSpan", _rowSpan);

            if (_layout != null)
                content.SetProperty("Layout", _layout as PersistableObject);
        }

        #region Xml Methods

        internal void ReadXml(XmlReader reader)
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException(this.GetType().Name);

            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // Default for legacy, ie. flow layout only
            LayoutType layoutType = LayoutType.Flow;

            if (reader.HasAttributes)
            {
                // Every attribute is read before any child element, because ReadLayoutXml needs
                // the final layoutType.
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            this.ControlGuid = new Guid(reader.Value);
                            break;
                        case "LayoutType":
                            layoutType = EnumParser<LayoutType>.Parse(reader.Value, true);
                            break;
                        case "ColumnSpan":
                            // Invariant culture matches how WriteXml formats the spans, so a file
                            // round-trips whatever the current culture is. A malformed value
                            // throws FormatException.
                            this.ColumnSpan = int.Parse(reader.Value, CultureInfo.InvariantCulture);
                            break;
                        case "RowSpan":
                            this.RowSpan = int.Parse(reader.Value, CultureInfo.InvariantCulture);
                            break;
                        default:
                            base.ReadXmlAttribute(reader);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                // Return from the attributes to the element node so that Name and IsEmptyElement
                // below describe the cell element itself.
                reader.MoveToElement();
            }

            // The cell's own element name is captured so the loop stops at this cell's end tag and
            // not at the end tag of a nested element.
            string containerNodeName = reader.Name;
            bool emptyContainer = reader.IsEmptyElement;
            reader.ReadStartElement(); // Read past the container element

            // A self-closing cell has no end tag to consume, so return before ReadEndElement.
            if (emptyContainer)
                return;

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != containerNodeName)
            {
                // Only layout elements are read; every other child is skipped whole. When several
                // layout elements appear, the last one read wins.
                if (LayoutUtil.IsLayoutElement(reader.Name))
                    this.Layout = LayoutUtil.ReadLayoutXml(this, reader, false, false, layoutType);
                else
                    reader.Skip();
            }

            reader.ReadEndElement(); // consume the end tag
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException(this.GetType().Name);

            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            // All attributes must be written before the layout writes any child content, because
            // XmlWriter accepts attributes only while the start tag is still open.
            writer.WriteAttributeString("ID", this.Guid.ToString());
            // A flow layout is the default on read, so LayoutType is written only for other layout
            // types.
            if (_layout != null && _layout.LayoutType != LayoutType.Flow)
                writer.WriteAttributeString("LayoutType", _layout.LayoutType.ToString());

            if (_columnSpan != 1)
                writer.WriteAttributeString("ColumnSpan", _columnSpan.ToString(CultureInfo.InvariantCulture));

            if (_rowSpan != 1)
                writer.WriteAttributeString("RowSpan", _rowSpan.ToString(CultureInfo.InvariantCulture));

            // Only the attributes and child content are written here; the caller writes this
            // cell's start and end tags.
            base.WriteXmlAttributes(writer);

            if (_layout != null)
                _layout.WriteXml(writer);
        }

        #endregion

        /// <summary>
        /// Releases all resources used by the <see cref="GridCell"/>.
        /// </summary>
        /// <param name="disposing"><b>True</b> to release both managed members; otherwise <b>false</b> and only release unmanaged members</param>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    // The layout is disposed only on the managed path and only if it has not been
                    // disposed already.
                    if (_layout != null && _layout is IDisposable)
                        (_layout as IDisposable).Dispose();
                }
            }

            // The reference is dropped on every call, including repeat calls and finalizer-path
            // calls.
            _layout = null;
            base.Dispose(disposing);
        }

        internal override void UpdateClonedGuids()
        {
            // Cloned identifiers are remapped through the layout only when it derives from
            // BaseObject.
            if (_layout is BaseObject)
            {
                // Since Layout is only ILayout can cast to BaseObject
                ((BaseObject)_layout).UpdateClonedGuids();
            }
        }

        /// <summary>
        /// Creates a clone copy of the <see cref="GridCell"/>.
        /// </summary>
        /// <returns>The clone.</returns>
        public override T Clone<T>()
        {
            // This object's Guid is set to a fresh value while the base clone runs, then reset to
            // ControlGuid afterwards. Between those two points the original does not carry its
            // usual Guid.
            this.Guid = Guid.NewGuid();

            GridCell clone = base.Clone<GridCell>();
            // The clone records the original's ControlGuid as the identifier it was copied from.
            clone.SetClonedControlGuid(this.ControlGuid);

            if (this.ColumnSpan != 1)
                clone.ColumnSpan = this.ColumnSpan;

            if (this.RowSpan != 1)
                clone.RowSpan = this.RowSpan;

            // The layout is deep-cloned through its own Clone. Assigning it through Layout
            // attaches the copy to the clone and sets the clone's _defaultLayout.
            if (_layout != null)
                clone.Layout = (ILayoutInternal)_layout.Clone<PersistableObject>();

            // The original's Guid is restored to its ControlGuid once the clone is complete.
            this.Guid = this.ControlGuid;

            return clone as T;
        }
    }
}
