/*
 * Models one entry of a flow layout. An entry can refer to a control, held as a Guid and resolved
 * lazily against the View of the owning FlowLayout, and it can also carry a nested layout whose
 * container is set back to this item. The item persists itself in two ways: as XML attributes plus
 * nested layout content through ReadXml/WriteXml, and as named properties through OnLoad/OnSave.
 * Cloning copies the item type and the control Guid, remaps that Guid to the cloned control when
 * one is found, and clones the nested layout.
 */
using System;
using System.Collections;
using System.Xml;

namespace SourceCode.Forms.Authoring
{
    public sealed class FlowItem : BaseObject
    {
        private FlowItemType _itemType;
        private Guid _controlGuid;
        private Control _control;
        private ILayoutInternal _layout;
        /// <summary>
        /// Holds the same object as _layout when that layout is a GridLayout, and null otherwise.
        /// Columns and Rows read through this field, so they return null for any other layout type
        /// or when no layout is set.
        /// </summary>
        private GridLayout _defaultLayout;

        #region Constructors
        private FlowItem()
            : base()
        { }
        public FlowItem(FlowItemType itemType)
            : base()
        {
            ItemType = itemType;
        }
        /// <summary>
        /// Stores only the control's Guid; _control stays null until the Control getter resolves it
        /// or the setter assigns it. A null argument throws when control.Guid is read.
        /// </summary>
        public FlowItem(Control control)
            : base()
        {
            ItemType = FlowItemType.Control;
            ControlGuid = control.Guid;
        }
        #endregion

        #region Properties
        public FlowItemType ItemType 
        {
            get { return _itemType; }
            internal set { OnNotifyPropertyChanged<FlowItemType>("ItemType", ref _itemType, value); }
        }
        public Guid ControlGuid
        {
            get { return _controlGuid; }
            set { OnNotifyPropertyChanged<Guid>("ControlGuid", ref _controlGuid, value); }
        }
        public Control Control
        {
            // Returns null unless ItemType is Control. On first access it looks the Guid up in the
            // View of a containing FlowLayout and caches the result. If the lookup yields null,
            // later calls look again. A control that is already cached is not looked up again if
            // ControlGuid is later changed through its own setter.
            get
            {
                if (_itemType == FlowItemType.Control)
                {
                    if (_control == null && Container != null)
                    {
                        FlowLayout fl = Container as FlowLayout;
                        if (fl != null && fl.View != null)
                        {
                            _control = fl.View.Controls[_controlGuid];
                        }
                    }
                    return _control;
                }
                return null;
            }
            // Keeps _control and ControlGuid in step. Null sets the Guid to Guid.Empty, which
            // OnSave then leaves out.
            set
            {
                _control = value;
                if (value != null)
                {
                    ControlGuid = value.Guid;
                }
                else
                {
                    ControlGuid = Guid.Empty;
                }
            }
        }
        public ILayout Layout
        {
            get { return _layout; }
            // Clears the previous layout's Container before attaching the new layout to this item,
            // so a layout is never left pointing at an item it no longer belongs to. A non-null
            // value that is not ILayoutInternal makes the cast below throw.
            set
            {
                if (_layout != null)
                {
                    _layout.Container = null;
                }
                if (value != null)
                {
                    ((ILayoutInternal)value).Container = this;
                }
                OnNotifyPropertyChanged<ILayoutInternal>("Layout", ref _layout, value as ILayoutInternal);
                if (value is GridLayout)
                {
                    _defaultLayout = value as GridLayout;
                }
                else
                {
                    _defaultLayout = null;
                }
            }
        }
        public GridColumnCollection Columns
        {
            get { return _defaultLayout != null ? _defaultLayout.Columns : null; }
        }
        public GridRowCollection Rows
        {
            get { return _defaultLayout != null ? _defaultLayout.Rows : null; }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Expects the reader to be positioned on the item's start element. The ID attribute is
        /// assigned to the field directly rather than through ControlGuid, LayoutType is
        /// remembered, and any other attribute goes to ReadXmlAttribute.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            if (reader == null)
                throw new ArgumentNullException("reader");

            // A layout child is read only when a LayoutType attribute was present. For example, an
            // element with LayoutType="Grid" and a layout child gets Layout set to what
            // ReadLayoutXml returns for LayoutType.Grid; without the attribute the same child is
            // skipped and the item loads with no layout.
            LayoutType? lt = null;
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            _controlGuid = new Guid(reader.Value);
                            break;
                        case "LayoutType":
                            lt = EnumParser<LayoutType>.Parse(reader.Value, true);
                            break;
                        default:
                            ReadXmlAttribute(reader);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                // Moves back from the last attribute to the element, so that Name and
                // IsEmptyElement below describe the element itself.
                reader.MoveToElement();
            }

            string nodeName = reader.Name;
            bool empty = reader.IsEmptyElement;

            reader.ReadStartElement();
            // An empty element has no end tag, and ReadStartElement has already consumed it, so
            // there is nothing left to read.
            if (empty) { return; }

            while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == nodeName))
            {
                if (lt != null && LayoutUtil.IsLayoutElement(reader.Name))
                {
                    Layout = LayoutUtil.ReadLayoutXml(this, reader, false, false, (LayoutType) lt);
                }
                else
                {
                    // Skip consumes the whole unrecognised subtree, including its children.
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }
        /// <summary>
        /// Writes only attributes and layout content into an element that the caller has already
        /// opened. The attributes must come before the layout's output because XmlWriter cannot add
        /// attributes after child content. ID is written only for control items and LayoutType only
        /// when a layout is set, which is what ReadXml needs to read the layout back.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (_itemType == FlowItemType.Control)
            {
                writer.WriteAttributeString("ID", _controlGuid.ToString());
            }
            if (_layout != null)
            {
                writer.WriteAttributeString("LayoutType", _layout.LayoutType.ToString());
            }

            WriteXmlAttributes(writer);

            if (_layout != null)
            {
                _layout.WriteXml(writer);
            }
        }
        #endregion

        #region Overrides
        protected override void Dispose(bool disposing)
        {
            // The cached control and the layout reference are dropped whether or not disposing is
            // true; the layout is disposed only on the disposing path and only if it implements
            // IDisposable.
            if (!IsDisposed)
            {
                _control = null;
                if (disposing && _layout != null && _layout as IDisposable != null)
                {
                    (_layout as IDisposable).Dispose();
                }
                _layout = null;
            }

            base.Dispose(disposing);
        }
        protected override IEnumerable ContainedList
        {
            // The sibling list is the Items of the owning FlowLayout; with any other container, or
            // none, it is null.
            get { return Container != null && Container is FlowLayout ? (Container as FlowLayout).Items : null; }
        }
        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            // Each property is optional, and an absent property keeps its current value. Layout
            // goes through its setter, so the loaded layout gets this item as its container and
            // Columns/Rows follow it.
            base.OnLoad(content);
        
            if (content.HasProperty("ItemType"))
            {
                ItemType = EnumParser<FlowItemType>.Parse(content.GetPropertyAsString("ItemType"), true);
            }
            if (content.HasProperty("ControlGuid"))
            {
                ControlGuid = content.GetPropertyAsGuid("ControlGuid");
            }
            if (content.HasProperty("Layout"))
            {
                Layout = (ILayout) content.GetPropertyAsPersistableObject("Layout");
            }
        }
        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);

            content.SetProperty("ItemType", _itemType.ToString());

            // An empty Guid is left out, so a non-control item round-trips with Guid.Empty.
            if (!_controlGuid.Equals(Guid.Empty))
            {
                content.SetProperty("ControlGuid", _controlGuid);
            }

            if (_layout != null)
            {
                content.SetProperty("Layout", _layout as BaseObject);
            }
        }
        #endregion

        #region Guid Management
        /// <summary>
        /// When GetClonedInstance returns a clone of the referenced control, adopts that clone's
        /// Guid; otherwise the original Guid is kept.
        /// </summary>
        private void UpdateGuids()
        {
            if (!_controlGuid.Equals(Guid.Empty))
            {
                Control c = GetClonedInstance<Control>(_controlGuid);
                if (c != null)
                {
                    _controlGuid = c.Guid;
                }
            }
        }
        internal override void UpdateClonedGuids()
        {
            // The layout's Guids are remapped before this item's own control Guid.
            BaseObject bo = _layout as BaseObject;
            if (bo != null)
            {
                bo.UpdateClonedGuids();
            }
            UpdateGuids();
        }
        public override T Clone<T>()
        {
            // The cloned layout is assigned through the Layout setter, so its container becomes
            // the new item and _defaultLayout points at the cloned grid. If T is not compatible
            // with FlowItem, the final as cast yields null.
            FlowItem fi = base.Clone<FlowItem>();
            fi._itemType = _itemType;
            fi._controlGuid = _controlGuid;
            fi.UpdateGuids();
            if (_layout != null)
            {
                fi.Layout = (ILayoutInternal)_layout.Clone<SourceCode.Framework.PersistableObject>();
            }
            return fi as T;
        }
        #endregion
    }
}
