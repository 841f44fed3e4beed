/*
 * Models a service object's associations as a three-level tree. Associations holds Association
 * items, and each Association owns an AssociatedProperties collection of AssociatedProperty
 * mappings; parent links are set whenever an item is inserted. Each level implements
 * IXmlSerializable by hand and hands its children to serializers from SerializerCache, so the
 * order in which WriteXml writes children is the order ReadXml expects. Protected copy
 * constructors behind internal DeepClone methods copy the tree top-down, cloning metadata and
 * pointing each copy at its new owner. Merge methods fold a source tree into this one: collections
 * are reconciled through the Extensions.Merge helper, and metadata through MetaData's own Merge.
 */
namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects {
    using System;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

    /// <summary>
    /// One property mapping: a property name, the name it maps to, optional metadata and a link
    /// back to the owning collection. The XmlRoot name is the element the serializer wraps around
    /// what WriteXml emits.
    /// </summary>
    [XmlRoot("property")]
    public class AssociatedProperty : IXmlSerializable {
        #region Fields

        /// <summary>
        /// Stays null until it is assigned, read from XML, cloned, or created by the
        /// AssociatedPropertyMetadata getter. WriteXml and Merge test this field directly, so
        /// metadata that was never set is never written or merged.
        /// </summary>
        private MetaData _associatedPropertyMetadata;
        private string _associatedPropertyName;
        private string _mapToPropertyName;
        /// <summary>
        /// Set by AssociatedProperties.InsertItem when the mapping is added to a collection, and by
        /// the copy constructor.
        /// </summary>
        private AssociatedProperties _parent;

        #endregion

        #region Constructors

        public AssociatedProperty() {
        }

        /// <summary>
        /// Copy constructor used by DeepClone. The strings are shared, since they are immutable.
        /// Metadata is copied through its own DeepClone rather than shared by reference. The copy
        /// belongs to the given parent, not to the progenitor's collection.
        /// </summary>
        protected AssociatedProperty(AssociatedProperty progenitor, AssociatedProperties parent) {
            if (progenitor == null)
                throw new ArgumentNullException("progenitor");
            _parent = parent;
            _mapToPropertyName = progenitor._mapToPropertyName;
            _associatedPropertyName = progenitor._associatedPropertyName;
            if (progenitor._associatedPropertyMetadata != null)
                _associatedPropertyMetadata = progenitor._associatedPropertyMetadata.DeepClone();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Never returns null: a null field, including one set to null through the setter, is
        /// replaced by a new empty MetaData on the next read. Reading this property therefore
        /// creates metadata that WriteXml will later emit.
        /// </summary>
        public MetaData AssociatedPropertyMetadata {
            get {
                if (_associatedPropertyMetadata == null)
                    _associatedPropertyMetadata = new MetaData();
                return _associatedPropertyMetadata;
            }
            set { _associatedPropertyMetadata = value; }
        }

        public string AssociatedPropertyName {
            get { return _associatedPropertyName; }
            set { _associatedPropertyName = value; }
        }

        public string MapToPropertyName {
            get { return _mapToPropertyName; }
            set { _mapToPropertyName = value; }
        }

        public AssociatedProperties Parent {
            get { return _parent; }
            set { _parent = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Folds source into this mapping. Names are overwritten only by non-empty source values.
        /// Example: this has name "A" and mapTo "X", and source has name "" and mapTo "Y"; the name
        /// stays "A" and mapTo becomes "Y". A null source is ignored.
        /// </summary>
        public void Merge(AssociatedProperty source) {
            if (source == null)
                return;

            // Merging through the getter creates metadata on this side when it has none, so the
            // source's metadata is merged into a fresh MetaData.
            if (source._associatedPropertyMetadata != null)
                AssociatedPropertyMetadata.Merge(source._associatedPropertyMetadata);
            if (!string.IsNullOrEmpty(source._associatedPropertyName))
                _associatedPropertyName = source._associatedPropertyName;
            if (!string.IsNullOrEmpty(source._mapToPropertyName))
                _mapToPropertyName = source._mapToPropertyName;
        }

        #endregion

        #region IXmlSerializable Implementation

        public XmlSchema GetSchema() {
            return null;
        }

        /// <summary>
        /// Reads one property element: name and mapping from attributes, then an optional metadata
        /// child. If the reader is not positioned on a property element, nothing is read and the
        /// reader does not move.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader) {
            if (reader.IsStartElement(ServiceLookupResource.Property)) {
                // Attributes must be read before ReadStartElement, because afterwards the reader
                // sits on the child content. An empty property element keeps its name and mapping
                // attributes and is then skipped.
                AssociatedPropertyName = reader.GetAttribute(ServiceLookupResource.Name);
                MapToPropertyName = reader.GetAttribute(ServiceLookupResource.MapTo);
                if (!reader.IsEmptyElement) {
                    reader.ReadStartElement();
                    // Metadata is the only child recognised. After it, or when it is absent,
                    // ReadEndElement expects the property's closing tag.
                    if (reader.IsStartElement( ServiceLookupResource.MetaData )) {
                        XmlSerializer metadataSerializer = SerializerCache.Instance.GetSerializer<MetaData>();
                        _associatedPropertyMetadata = (MetaData)metadataSerializer.Deserialize(reader);
                    }
                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        /// <summary>
        /// XmlSerializer has already opened this object's element, so only attributes and the
        /// optional metadata child are written here. Attributes must be written before any child
        /// element.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer) {
            writer.WriteAttributeString(ServiceLookupResource.Name, AssociatedPropertyName);
            writer.WriteAttributeString(ServiceLookupResource.MapTo, MapToPropertyName);

            // Tests the field instead of the getter, so a mapping without metadata writes no
            // metadata element and no empty MetaData is created.
            if (_associatedPropertyMetadata != null)
                SerializerCache.Instance.GetSerializer<MetaData>().Serialize(writer, _associatedPropertyMetadata);
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Called by the AssociatedProperties copy constructor for each item. It is virtual, so a
        /// subclass can override the copy.
        /// </summary>
        internal virtual AssociatedProperty DeepClone(AssociatedProperties parent) {
            return new AssociatedProperty(this, parent);
        }

        #endregion
    }

    /// <summary>
    /// Describes one association: its name, its type and its display metadata, the name and
    /// metadata of a service object, and the property mappings that belong to it.
    /// </summary>
    [XmlRoot("association")]
    public class Association : IXmlSerializable {
        #region Fields

        /// <summary>
        /// Stays null until the AssociatedProperties getter, ReadXml or the copy constructor
        /// assigns it. WriteXml tests it so that an unused collection is neither created nor
        /// written.
        /// </summary>
        public AssociatedProperties _associatedProperties;
        private MetaData _associationMetadata;
        private Types.AssociationType _associationType;
        private string _name;
        private Associations _parent;
        private MetaData _serviceObjectMetadata;
        private string _serviceObjectName;

        #endregion

        #region Constructors

        public Association() {
        }

        /// <summary>
        /// The properties collection is cloned with the new association as its parent. The copied
        /// mappings therefore point at the copy's collection, and that collection points at the
        /// copy.
        /// </summary>
        protected Association(Association progenitor, Associations parent) {
            if (progenitor == null)
                throw new ArgumentNullException("progenitor");

            _parent = parent;
            _name = progenitor._name;
            _associationType = progenitor._associationType;
            if (progenitor._associationMetadata != null)
                _associationMetadata = progenitor._associationMetadata.DeepClone();
            if (progenitor._associatedProperties != null)
                _associatedProperties = progenitor._associatedProperties.DeepClone(this);
            _serviceObjectName = progenitor._serviceObjectName;
            if (progenitor._serviceObjectMetadata != null)
                _serviceObjectMetadata = progenitor._serviceObjectMetadata.DeepClone();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created on first read with Parent set to this association. There is no setter, so
        /// ReadXml and the copy constructor assign the field directly.
        /// </summary>
        public AssociatedProperties AssociatedProperties {
            get {
                if (_associatedProperties == null)
                    _associatedProperties = new AssociatedProperties { Parent = this };
                return _associatedProperties;
            }
        }

        /// <summary>
        /// Like AssociationMetaData below, this getter never returns null; it creates an empty
        /// MetaData on first read or after being set to null.
        /// </summary>
        public MetaData AssociatedServiceObjectMetaData {
            get {
                if (_serviceObjectMetadata == null)
                    _serviceObjectMetadata = new MetaData();
                return _serviceObjectMetadata;
            }
            set { _serviceObjectMetadata = value; }
        }

        public MetaData AssociationMetaData {
            get {
                if (_associationMetadata == null)
                    _associationMetadata = new MetaData();
                return _associationMetadata;
            }
            set { _associationMetadata = value; }
        }

        public Types.AssociationType AssociationType {
            get { return _associationType; }
            set { _associationType = value; }
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public Associations Parent {
            get { return _parent; }
            set { _parent = value; }
        }

        public string ServiceObjectName {
            get { return _serviceObjectName; }
            set { _serviceObjectName = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Merges source into this association; a null source is ignored. The name is taken only
        /// when it is non-empty. The association type is always taken from source. The service
        /// object name is taken whenever it is non-null, so an empty source value replaces this
        /// one. Property mappings go through the list Merge, so mappings that do not match any in
        /// source are removed.
        /// </summary>
        public void Merge(Association source) {
            if (source == null)
                return;

            // Going through the getter creates this side's properties collection when it is
            // missing.
            if (source._associatedProperties != null)
                AssociatedProperties.Merge(source._associatedProperties);
            if (source._associationMetadata != null)
                AssociationMetaData.Merge(source._associationMetadata);
            _associationType = source._associationType;
            if (!string.IsNullOrEmpty(source._name))
                _name = source._name;
            if (source._serviceObjectMetadata != null)
                AssociatedServiceObjectMetaData.Merge(source._serviceObjectMetadata);
            if (source._serviceObjectName != null)
                _serviceObjectName = source._serviceObjectName;
        }

        #endregion

        #region IXmlSerializable Implementation

        public XmlSchema GetSchema() {
            return null;
        }

        /// <summary>
        /// Reads attributes, then an optional display block, optional metadata and optional
        /// properties, each looked for once and in that order. An empty association element is
        /// skipped before its attributes are read, so its name, service object name and type stay
        /// unset.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader) {
            if (reader.IsStartElement(ServiceLookupResource.Association)) {
                if (!reader.IsEmptyElement) {
                    Name = reader.GetAttribute(ServiceLookupResource.Name);
                    ServiceObjectName = reader.GetAttribute(ServiceLookupResource.ServiceObjectName);
                    string associationType = reader.GetAttribute("associationtype");
                    if (associationType != null)
                        AssociationType = (Types.AssociationType)Enum.Parse(typeof(Types.AssociationType), associationType, true);
                    reader.ReadStartElement();
                    // The display block has two positions: display name, then description. At each
                    // position the text is read if the expected element is present and non-empty;
                    // otherwise the current node is skipped, whatever it is.
                    if (reader.IsStartElement( ServiceLookupResource.Display )) {
                        reader.ReadStartElement(); // Read display start
                        if (reader.IsStartElement( ServiceLookupResource.DisplayName ) && !reader.IsEmptyElement)
                            AssociationMetaData.DisplayName = reader.ReadElementString();
                        else
                            reader.Skip();
                        if (reader.IsStartElement( ServiceLookupResource.Description ) && !reader.IsEmptyElement)
                            AssociationMetaData.Description = reader.ReadElementString();
                        else
                            reader.Skip();
                        // Expects the closing tag of the display block.
                        reader.ReadEndElement(); // Read display end
                    }
                    if (reader.IsStartElement(ServiceLookupResource.MetaData)) {
                        XmlSerializer metadataSerializer = SerializerCache.Instance.GetSerializer<MetaData>();
                        AssociatedServiceObjectMetaData = (MetaData)metadataSerializer.Deserialize(reader);
                    }
                    if (reader.IsStartElement(ServiceLookupResource.Properties)) {
                        XmlSerializer propertiesSerializer = SerializerCache.Instance.GetSerializer<AssociatedProperties>();
                        // The deserialized collection replaces any existing one rather than being
                        // merged into it.
                        _associatedProperties = (AssociatedProperties)propertiesSerializer.Deserialize(reader);
                    }
                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        /// <summary>
        /// Writes attributes first, then display, metadata and properties, the order ReadXml reads
        /// them in. Changing this order would make ReadXml miss children it looks for only once.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer) {
            writer.WriteAttributeString(ServiceLookupResource.Name, Name);
            writer.WriteAttributeString(ServiceLookupResource.ServiceObjectName, ServiceObjectName);
            writer.WriteAttributeString(ServiceLookupResource.AssociationType, AssociationType.ToString().ToLowerInvariant());

            // The AssociationMetaData getter creates an empty MetaData when none is set, so this
            // test always passes and a display element is always written.
            if (AssociationMetaData != null) {
                writer.WriteStartElement(ServiceLookupResource.Display);
                writer.WriteElementString(ServiceLookupResource.DisplayName, AssociationMetaData.DisplayName);
                writer.WriteElementString(ServiceLookupResource.Description, AssociationMetaData.Description);
                writer.WriteEndElement();
            }

            // This test also always passes because of the lazy getter, so a metadata element for
            // the associated service object is always written.
            if (AssociatedServiceObjectMetaData != null)
                SerializerCache.Instance.GetSerializer<MetaData>().Serialize(writer, AssociatedServiceObjectMetaData);

            // Testing the field avoids creating a collection here, and an empty collection writes
            // no properties element.
            if (_associatedProperties != null && _associatedProperties.Count > 0)
                SerializerCache.Instance.GetSerializer<AssociatedProperties>().Serialize(writer, _associatedProperties);
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Called by the Associations copy constructor for each association.
        /// </summary>
        internal virtual Association DeepClone(Associations parent) {
            return new Association(this, parent);
        }

        #endregion
    }

    /// <summary>
    /// Property mappings owned by one Association. Collection&lt;T&gt;.Add and Insert both route
    /// through InsertItem, which sets the Parent of each item added.
    /// </summary>
    [XmlRoot("properties")]
    public class AssociatedProperties : System.Collections.ObjectModel.Collection<AssociatedProperty>, IXmlSerializable {
        #region Fields

        private Association _parent;

        #endregion

        #region Constructors

        public AssociatedProperties() {
        }

        /// <summary>
        /// Each item is cloned with this new collection as its parent; InsertItem then sets that
        /// same parent again.
        /// </summary>
        protected AssociatedProperties(AssociatedProperties progenitor, Association parent) {
            if (progenitor == null)
                throw new ArgumentNullException("progenitor");
            _parent = parent;
            foreach (AssociatedProperty item in progenitor)
                Add(item.DeepClone(this));
        }

        #endregion

        #region Properties

        public Association Parent {
            get { return _parent; }
            set { _parent = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The two-argument call binds to the IList extension Merge, because this class's own Merge
        /// takes only one argument. Matching uses Equals, which AssociatedProperty does not
        /// override, so only the same instance counts as a match. For two separately built
        /// collections, every current item is therefore removed, and the source's own instances are
        /// added and re-parented here.
        /// </summary>
        public void Merge(AssociatedProperties source) {
            if (source == null)
                return;
            this.Merge(source, (x, y) => {
                x.Merge(y);
            } );
        }

        #endregion

        #region IXmlSerializable Implementation

        public XmlSchema GetSchema() {
            return null;
        }

        /// <summary>
        /// Deserializes property children until the next element is not a property. A properties
        /// element that is empty, or any element with another name, is skipped with Skip, which
        /// consumes that node.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader) {
            if (reader.IsStartElement(ServiceLookupResource.Properties) && !reader.IsEmptyElement) {
                XmlSerializer propertySerializer = SerializerCache.Instance.GetSerializer<AssociatedProperty>();
                reader.ReadStartElement();
                while (reader.IsStartElement(ServiceLookupResource.Property))
                    Add((AssociatedProperty)propertySerializer.Deserialize(reader));
                reader.ReadEndElement();
            }
            else
                reader.Skip();
        }

        /// <summary>
        /// Each item goes through the cached AssociatedProperty serializer, which writes the item's
        /// own element around what AssociatedProperty.WriteXml emits.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer) {
            XmlSerializer propertySerializer = SerializerCache.Instance.GetSerializer<AssociatedProperty>();

            foreach (var item in this) {
                propertySerializer.Serialize(writer, item);
            }
        }

        #endregion

        #region Implementation
        /// <summary>
        /// Adding an item that already belongs to another collection points its Parent here without
        /// removing it from the other collection.
        /// </summary>
        protected override void InsertItem(int index, AssociatedProperty item) {
            item.Parent = this;
            base.InsertItem(index, item);
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Called by the Association copy constructor with the new association as the owner.
        /// </summary>
        internal virtual AssociatedProperties DeepClone(Association parent) {
            return new AssociatedProperties(this, parent);
        }

        #endregion
    }

    /// <summary>
    /// Associations owned by a ServiceObject. Parenting, cloning, merging and XML handling follow
    /// the same pattern as AssociatedProperties, one level up.
    /// </summary>
    [XmlRoot("associations")]
    public class Associations : System.Collections.ObjectModel.Collection<Association>, IXmlSerializable {
        #region Fields

        private ServiceObject _parent;

        #endregion

        #region Constructors

        public Associations() {
        }

        protected Associations(Associations progenitor, ServiceObject parent) {
            if (progenitor == null)
                throw new ArgumentNullException("progenitor");
            _parent = parent;
            foreach (Association item in progenitor)
                Add(item.DeepClone(this));
        }

        #endregion

        #region Properties

        public ServiceObject Parent {
            get { return _parent; }
            set { _parent = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Matches items by Association's Equals, which that class does not override. Merging a
        /// separately built Associations therefore replaces this collection's items with the source
        /// instances; an association matched by instance is merged field by field.
        /// </summary>
        public void Merge(Associations source) {
            if (source == null)
                return;
            this.Merge(source, (x, y) => {
                x.Merge(y);
            } );
        }

        #endregion

        #region IXmlSerializable Implementation

        public XmlSchema GetSchema() {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader) {
            // This tests for the associations wrapper element and reads association children from
            // inside it.
            if (reader.IsStartElement(ServiceLookupResource.Associations) && !reader.IsEmptyElement) {
                XmlSerializer associationSerializer = SerializerCache.Instance.GetSerializer<Association>();
                reader.ReadStartElement();
                // Each child is read through the cached serializer, which calls
                // Association.ReadXml. Reading stops at the first node that is not an association
                // element, and ReadEndElement then expects the wrapper's closing tag.
                while (reader.IsStartElement(ServiceLookupResource.Association))
                    Add((Association)associationSerializer.Deserialize(reader));
                reader.ReadEndElement();
            }
            else
                reader.Skip();
        }

        public void WriteXml(System.Xml.XmlWriter writer) {
            XmlSerializer associationSerializer = SerializerCache.Instance.GetSerializer<Association>();

            foreach (var item in this) {
                associationSerializer.Serialize(writer, item);
            }
        }

        #endregion

        #region Implementation
        /// <summary>
        /// Sets Parent before inserting, for Add and Insert alike.
        /// </summary>
        protected override void InsertItem(int index, Association item) {
            item.Parent = this;
            base.InsertItem(index, item);
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Copies every association with the given service object as the new owner.
        /// </summary>
        internal virtual Associations DeepClone(ServiceObject parent) {
            return new Associations(this, parent);
        }
        #endregion
    }
}
