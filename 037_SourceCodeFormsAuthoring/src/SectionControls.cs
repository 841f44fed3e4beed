using System;
using System.Collections;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Represents a layout container <see cref="BaseObject"/> for <see cref="View"/> content divided up into <see cref="Section"/> types.
    /// </summary>
    /// <remarks>
    /// <para>Only one type of any section type is allowed inside the <see cref="SectionCollection"/>.</para>
    /// </remarks>
    public class SectionLayout : BaseObject, ILayoutInternal, ILayout
    {
        /// <summary>
        /// Created lazily by Sections. It stays null until it is accessed or loaded, which lets
        /// save and write skip an empty layout.
        /// </summary>
        private SectionCollection _sections;

        /// <summary>
        /// Creates a new instance of <see cref="SectionLayout"/>
        /// </summary>
        /// <remarks>
        /// Constructs a <see cref="SectionLayout"/> object
        /// </remarks>
        public SectionLayout()
            : base()
        {
        }

        internal SectionLayout(BaseObject parent)
            : this()
        {
            // The parent must be a PersistableContainerObject, otherwise the cast throws
            // InvalidCastException.
            this.Container = (PersistableContainerObject)parent;
        }

        /// <summary>
        /// Returns the <see cref="View"/> object that this <see cref="SectionLayout"/> belongs to.
        /// </summary>
        internal View View
        {
            get
            {
                // Walks up the Parent chain to the nearest View. Returns null when no ancestor is
                // a View.
                BaseObject obj = this.Parent;
                while (obj != null && !(obj is View))
                {
                    obj = obj.Parent;
                }

                return obj as View;
            }
        }

        /// <summary>
        /// Gets the <see cref="SectionLayout"/> body section. May be null.
        /// </summary>
        public Section Body
        {
            // Lookup is by section type. Returns null when no body section exists.
            get { return this.Sections.GetItemByType(SectionType.Body); }
        }

        /// <summary>
        /// Gets the <see cref="SectionLayout"/> header section. May be null.
        /// </summary>
        public Section Header
        {
            get { return this.Sections.GetItemByType(SectionType.Header); }
        }

        /// <summary>
        /// Gets the <see cref="SectionLayout"/> footer section. May be null.
        /// </summary>
        public Section Footer
        {
            get { return this.Sections.GetItemByType(SectionType.Footer); }
        }

        /// <summary>
        /// Gets the <see cref="SectionLayout"/> toolbar section. May be null.
        /// </summary>
        public Section ToolBar
        {
            get { return this.Sections.GetItemByType(SectionType.ToolBar); }
        }

        /// <summary>
        /// The <see cref="SectionCollection"/> stored in the <see cref="SectionLayout"/>.
        /// </summary>
        /// <remarks>
        /// <para>Use <see cref="SectionCollection.Add(SectionType)"/> to add a <see cref="Section"/> to the collection.</para>
        /// </remarks>
        public SectionCollection Sections
        {
            get
            {
                // Reading Sections always creates the collection. Internal code checks _sections
                // directly so that it does not create an empty one.
                if (_sections == null)
                    _sections = new SectionCollection(this);
                return _sections;
            }
        }

        // Explicit interface impl of ILayoutInternal.Container
        BaseObject ILayoutInternal.Container
        {
            get { return this.Container as BaseObject; }
            // Setting this through the interface requires a PersistableContainerObject, or null to
            // detach.
            set { this.Container = (PersistableContainerObject)value; }
        }

        void ILayoutInternal.ReadXml(XmlReader reader)
        {
            // Leading whitespace nodes are skipped so the check below looks at the first real
            // node.
            while (reader.NodeType == XmlNodeType.Whitespace)
                reader.Read();

            // Only an element named Sections is consumed. Any other node is left for the caller
            // and the sections stay as they were.
            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals(Section.COLLECTION_NODE_NAME, StringComparison.Ordinal))
            {
                // A fresh collection replaces any existing one, so the sections in the XML fully
                // replace the current ones.
                _sections = new SectionCollection(this);
                _sections.ReadXml(reader);
            }
        }

        void ILayoutInternal.WriteXml(XmlWriter writer)
        {
            // Nothing is written for a missing or empty collection, so reading that XML back
            // leaves _sections null.
            if (_sections != null && _sections.Count > 0)
            {
                // Unlike the section items, this layout writes its own Sections wrapper element.
                writer.WriteStartElement(Section.COLLECTION_NODE_NAME);
                _sections.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The type of layout this implementation represents; in this class it is always <see cref="LayoutType.Section"/>.
        /// </summary>
        public LayoutType LayoutType
        {
            get { return LayoutType.Section; }
        }

        /// <summary>
        /// The immediate container for this <see cref="SectionLayout"/>, which is always <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).
        /// </summary>
        protected override IEnumerable ContainedList
        {
            // A SectionLayout is not held in a sibling list, so there is no contained list to
            // return.
            get { return null; }
        }

        /// <summary>
        /// Populates the object with specific serialization data.
        /// <para>See remarks below.</para>
        /// </summary>
        /// <param name="content">The serialization information to retrieve data from.</param>
        /// <remarks>
        /// <para>Be sure to call the base implementation first to allow the base type's property values to load too.</para>
        /// <para>This implementation loads the <see cref="Sections"/>.</para>
        /// </remarks>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Sections"))
                content.GetListProperty("Sections", this.Sections);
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

            // An empty collection is not saved, which matches what WriteXml does.
            if (_sections != null && _sections.Count > 0)
                content.SetListProperty("Sections", this.Sections);
        }

        /// <summary>
        /// Releases all resources used by the <see cref="SectionLayout"/>.
        /// </summary>
        /// <param name="disposing"><b>True</b> to release both managed members; otherwise <b>false</b> and only release unmanaged members</param>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                // The collection is disposed regardless of the disposing flag, and only while this
                // object is not yet disposed.
                if (_sections != null)
                    _sections.Dispose();
            }

            _sections = null;

            base.Dispose(disposing);
        }

        internal override void UpdateClonedGuids()
        {
            // Identifiers are remapped section by section; each section remaps its own flow items.
            if (_sections != null)
            {
                foreach (Section section in _sections)
                {
                    section.UpdateClonedGuids();
                }
            }
        }

        /// <summary>
        /// Creates a clone copy of the <see cref="SectionLayout"/>.
        /// </summary>
        /// <returns>The clone.</returns>
        public override T Clone<T>()
        {
            SectionLayout clone = base.Clone<SectionLayout>();

            if (_sections != null)
            {
                // The clone's collection is cleared before the copies are added. Adding to a
                // non-empty collection could otherwise throw on a section type that is already
                // present.
                clone.Sections.Clear();
                foreach (Section section in _sections)
                {
                    // Each section is deep-cloned, so the clone shares no Section instances with
                    // the original.
                    clone.Sections.Add(section.Clone<Section>());
                }
            }

            return clone as T;
        }
    }

    /// <summary>
    /// Represents a collection containing a <see cref="Section"/> items for a <see cref="SectionLayout"/> instance.
    /// </summary>
    public sealed class SectionCollection : BaseCollection<SectionLayout, Section>
    {
        private SectionCollection()
            : base()
        {

        }

        internal SectionCollection(SectionLayout layout)
            : base(layout)
        {
        }

        /// <summary>
        /// Adds a new <see cref="Section"/> using the supplied <see cref="SectionType"/> to the collection and returns the created object.
        /// </summary>
        /// <param name="sectionType">The type of the section to create and add to the collection.</param>
        /// <returns>The new <see cref="Section"/> that was created and added.</returns>
        public Section Add(SectionType sectionType)
        {
            // Throws ArgumentException when a section of this type already exists, and in that
            // case the section created here is not added.
            var s = new Section(sectionType);

            this.Add(s);

            return s;
        }

        /// <summary>
        /// Appends the specified <see cref="Section"/> instance into the <see cref="SectionCollection"/>.
        /// </summary>
        /// <param name="item">The <see cref="Section"/> instance to append to the collection.</param>
        /// <returns>The zero-based index of the <see cref="Section"/>. This value can be used to access the <see cref="Section"/> instance in the collection list.</returns>
        /// <exception cref="System.ArgumentException">If the <see cref="Section.SectionType"/> is already defined in the collection</exception>
        public override int Add(Section item)
        {
            // Uniqueness rule: at most one section of each SectionType. Add and Insert enforce it,
            // and the check is a linear scan.
            if (this.GetItemIndexByType(item.SectionType) != -1)
                throw new ArgumentException(SR.GetString("ErrorSectionTypeExists", item.SectionType));

            return base.Add(item);
        }

        /// <summary>
        /// Inserts the specified <see cref="Section"/> instance at the specified index in the <see cref="SectionCollection"/>.
        /// </summary>
        /// <param name="index">The zero-based <see cref="SectionCollection"/> index at which item should be inserted.</param>
        /// <param name="item">The <see cref="Section"/> instance to insert into the collection.</param>
        /// <exception cref="System.ArgumentException">If the <see cref="Section.SectionType"/> is already defined in the collection</exception>
        public override void Insert(int index, Section item)
        {
            // The same duplicate-type check as Add, so inserting at any position cannot bypass the
            // rule.
            if (this.GetItemIndexByType(item.SectionType) != -1)
                throw new ArgumentException(SR.GetString("ErrorSectionTypeExists", item.SectionType));

            base.Insert(index, item);
        }

        internal Section GetItemByType(SectionType sectionType)
        {
            // Returns the first section of the given type, or null when there is none.
            int i = GetItemIndexByType(sectionType);
            if (i != -1)
                return this[i];
            return null;
        }

        private int GetItemIndexByType(SectionType sectionType)
        {
            // A linear scan. With at most one section per type, the collection stays small.
            for (int i = 0; i < base.Count; i++)
            {
                if (this[i].SectionType == sectionType)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Name lookup is not supported for sections; always returns <i>-1</i>.
        /// </summary>
        /// <param name="name">The <see cref="Section"/> name to search for.</param>
        /// <returns>Always <i>-1</i></returns>
        protected override int GetItemIndexByName(string name)
        {
            return -1;
        }

        #region Xml Methods

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // Existing sections are removed before reading. A read replaces the content and never
            // merges with it.
            base.Clear();
            // A self-closing Sections element has no end tag, so return right after reading the
            // start tag.
            bool emptyCollection = reader.IsEmptyElement;
            reader.ReadStartElement(); // Read past the collection element
            if (emptyCollection)
                return;

            // The loop ends at the first end element, which should be the Sections end tag because
            // each Section read consumes its own subtree.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // Each section is added to the collection before its XML is read, so it already
                // has its container while its attributes and layout load. Its type is checked for
                // duplicates once it has been read. Elements that are not sections are skipped.
                if (reader.Name.Equals(Section.ITEM_NODE_NAME))
                {
                    Section section = new Section();
                    base.Add(section);
                    section.ReadXml(reader);
                    if (this.GetItemIndexByType(section.SectionType) != base.Count - 1)
                        throw new ArgumentException(SR.GetString("ErrorSectionTypeExists", section.SectionType));
                }
                else
                    reader.Skip();
            }

            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            foreach (Section section in this)
            {
                // This collection writes each Section start and end tag; Section.WriteXml writes
                // only the attributes and content inside it.
                writer.WriteStartElement(Section.ITEM_NODE_NAME);
                section.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion
    }

    /// <summary>
    /// Represents a <see cref="View"/> Section container that is used to define section content for a <see cref="View"/>. 
    /// </summary>
    /// <remarks>
    /// A <see cref="View"/> contains only one of this type for each <see cref="SectionType"/>.
    /// If parsing the xml, for example: <![CDATA[<Section type='Body' />]]>, if there is no <see cref="SectionType"/> declared, this class will default to use a flow layout, which is just the <see cref="Section.Layout"/> as a <see cref="SourceCode.Forms.Authoring.FlowLayout"/> instance. It is possible to replace the <see cref="Section.Layout"/> with a new instance of <see cref="SourceCode.Forms.Authoring.SectionLayout"/> or <see cref="SourceCode.Forms.Authoring.GridLayout"/>.
    /// </remarks>
    /// <seealso cref="SourceCode.Forms.Authoring.View"/>
    public sealed class Section : BaseControlObject
    {
        internal const string COLLECTION_NODE_NAME = "Sections";
        internal const string ITEM_NODE_NAME = "Section";
        /// <summary>
        /// Set through the property when the section is created in code. When read from XML the
        /// field is assigned directly, so no property-change notification is raised.
        /// </summary>
        private SectionType _sectionType;
        /// <summary>
        /// Use this field to access the private layout store.
        /// </summary>
        private ILayoutInternal _layout;
        /// <summary>
        /// This is the internal default layout. If the _layout instance type is FlowLayout, this var is NOT null.
        /// This is a convenient internal access mechanism to the item collection.
        /// </summary>
        private FlowLayout _defaultLayout;

        internal Section()
            : base()
        {
        }

        internal Section(SectionType sectionType)
            : this()
        {
            this.SectionType = sectionType;
        }

        /// <summary>
        /// The property defines the type of <see cref="Section"/> this object represents.
        /// </summary>
        public SectionType SectionType
        {
            get { return _sectionType; }
            // Internal setter: a section's type can only be changed inside this assembly, which
            // protects the one-section-per-type rule in the collection.
            internal set
            {
                this.OnNotifyPropertyChanged("SectionType", ref _sectionType, value);
            }
        }

        /// <summary>
        /// The <see cref="SectionLayout"/> container this <see cref="Section"/> belongs to.
        /// </summary>
        public SectionLayout ParentLayout
        {
            get
            {
                return base.Container as SectionLayout;
            }
        }

        /// <summary>
        /// The layout container for this <see cref="Section"/>. When assigned a value, overrides the active
        /// layout container and discards the old container and all the items in it (if applicable).
        /// </summary>
        public ILayout Layout
        {
            get
            {
                // Lazy default: reading Layout on a section with no layout creates and attaches an
                // empty FlowLayout.
                if (_layout == null)
                    Layout = new FlowLayout(this);
                return _layout;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                // Detach the old layout before attaching the new one, so the replaced layout no
                // longer refers to this section.
                if (_layout != null)
                    _layout.Container = null;

                if (value != null)
                {
                    // Only an ILayoutInternal implementation can be attached. A value that is only
                    // an ILayout is stored as null in _layout.
                    ILayoutInternal li = value as ILayoutInternal;
                    if (li != null)
                        li.Container = this;
                }

                this.OnNotifyPropertyChanged("Layout", ref _layout, value as ILayoutInternal);

                // Non-null only for a FlowLayout. It backs Items, which returns null for section
                // and grid layouts.
                _defaultLayout = value as FlowLayout;
            }
        }

        /// <summary>
        /// The <see cref="FlowItemCollection"/> contained in the <see cref="Section"/> assuming it is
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
        /// The immediate container list items enumeration for the <see cref="Section"/>, which i the <see cref="SectionLayout"/> container.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                if (base.Container != null && base.Container is SectionLayout)
                    return (base.Container as SectionLayout).Sections;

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
        /// <para>This implementation calls the base and loads the <see cref="Section.Layout"/>.</para>
        /// </remarks>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Assigning through Layout attaches the loaded layout to this section and updates
            // _defaultLayout.
            if (content.HasProperty("Layout"))
                Layout = (ILayout)content.GetPropertyAsPersistableObject("Layout");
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
            var layoutType = LayoutType.Flow;

            // Read attributes (if any)
            if (reader.HasAttributes)
            {
                // Every attribute is read before any child element, because the layout reader
                // needs the final layoutType.
                reader.MoveToFirstAttribute();

                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            this.ControlGuid = new Guid(reader.Value);
                            break;
                        case "Type":
                            // The type is parsed case-insensitively and assigned to the field
                            // directly, with no notification.
                            _sectionType = EnumParser<SectionType>.Parse(reader.Value, true);
                            break;
                        case "LayoutType":
                            layoutType = EnumParser<LayoutType>.Parse(reader.Value, true);
                            break;
                        default:
                            base.ReadXmlAttribute(reader);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());

                // Return to the element node so that Name and IsEmptyElement refer to the Section
                // element itself.
                reader.MoveToElement();
            }

            // The Section element's name is captured so the loop stops at its matching end tag and
            // not at a nested one.
            string containerNodeName = reader.Name;
            bool emptyContainer = reader.IsEmptyElement;
            reader.ReadStartElement(); // Read past the container element

            // A self-closing Section has no end tag to consume.
            if (emptyContainer)
                return;

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != containerNodeName)
            {
                // Only layout elements are read; other children are skipped whole. When several
                // layout elements appear, the last one wins.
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

            // Attributes must be written before the layout writes child content, because XmlWriter
            // accepts attributes only while the start tag is open. Type is always written.
            writer.WriteAttributeString("ID", this.Guid.ToString());
            writer.WriteAttributeString("Type", _sectionType.ToString());
            // LayoutType is omitted for a flow layout because that is the default on read.
            if (_layout != null && _layout.LayoutType != LayoutType.Flow)
                writer.WriteAttributeString("LayoutType", _layout.LayoutType.ToString());

            base.WriteXmlAttributes(writer);

            if (_layout != null)
                _layout.WriteXml(writer);
        }

        #endregion

        /// <summary>
        /// Releases all resources used by the <see cref="Section"/>.
        /// </summary>
        /// <param name="disposing"><b>True</b> to release both managed members; otherwise <b>false</b> and only release unmanaged members</param>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    // The layout is disposed only on the managed path, and only once.
                    if (_layout != null && _layout is IDisposable)
                        (_layout as IDisposable).Dispose();
                }
            }

            // Both layout references are cleared so Items returns null after disposal.
            _layout = null;
            _defaultLayout = null;
            base.Dispose(disposing);
        }

        internal override void UpdateClonedGuids()
        {
            // Reading Layout here creates a default FlowLayout when none exists. Only flow items
            // are remapped; other layout types are left untouched.
            if (this.Layout != null && this.Items != null)
            {
                foreach (FlowItem item in this.Items)
                {
                    item.UpdateClonedGuids();
                }
            }
        }

        /// <summary>
        /// Creates a clone copy of the <see cref="Section"/>.
        /// </summary>
        /// <returns>The clone.</returns>
        public override T Clone<T>()
        {
            // This object's Guid is set to a fresh value while the base clone runs, then reset to
            // ControlGuid afterwards.
            this.Guid = Guid.NewGuid();
            Section clone = base.Clone<Section>();
            // The type is copied through the field, which skips the notifier and the internal
            // setter.
            clone._sectionType = this._sectionType;
            clone.SetClonedControlGuid(this.ControlGuid);

            // Reading clone.Layout creates the clone's default FlowLayout, which gives clone.Items
            // a target. Items are copied only when both sides use a flow layout.
            if (this.Items != null && clone.Layout != null && clone.Items != null)
            {
                foreach (FlowItem item in this.Items)
                {
                    // Each flow item is deep-cloned into the clone's own layout.
                    clone.Items.Add(item.Clone<FlowItem>());
                }
            }

            // The original's Guid is restored to its ControlGuid once the clone is complete.
            this.Guid = this.ControlGuid;

            return clone as T;
        }
    }
}
