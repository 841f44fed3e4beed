/*
 * Describes an association between a smart object and a service object: its names, association
 * type, display text, metadata, associated properties and a service extender that carries the
 * related service object. ReadXml fills it from an "association" element, reading attributes first
 * and then child elements in a fixed order. Create builds it from a service broker store
 * association instead, which leaves the composite fields, guid and extender empty. The owning
 * SmartObjectDefinition is reached through Container, and AssociationServiceObject derives a
 * preview service object from the extender's first extend object.
 */
using SourceCode.SmartObjects.ServiceBrokerStore;

namespace SourceCode.SmartObjects.Runtime
{
    using ServiceBrokerAssociation = SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObjectAssociation;

    public class AssociationDefinition : ContainerXmlTextSerializable, IMetadata 
    {
        private string _smartObjectName = string.Empty;
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        private string _compositeObject = string.Empty;
        private System.Guid _compositeObjectGuid = System.Guid.Empty;

        // this is the associationtype between the smartobject and the servicesobject...
        private SourceCode.SmartObjects.AssociationType _associationType;
        /// <summary>
        /// Created in the constructor with this definition passed to it, so the collection is never
        /// null.
        /// </summary>
        private AssociatedPropertyCollection _associatedProperties;
        private ServiceExtender _associationObjectExtender = new ServiceExtender();
        private Display _associationDisplay = new Display();
        /// <summary>
        /// Set only from the "delete" attribute in ReadXml; there is no setter.
        /// </summary>
        private bool _delete = false;

        internal AssociationDefinition()
        {
            // The collection receives this association as its owner.
            this._associatedProperties = new AssociatedPropertyCollection(this);
        }

        /// <summary>
        /// Gets the smartobject name.
        /// </summary>
        public string SmartObjectName
        {
            get { return this._smartObjectName; }
            internal set { this._smartObjectName = value; }
        }

        /// <summary>
        /// Gets the Metadata of the smartobject.
        /// </summary>
        public MetaDataDefinition Metadata
        {
            get { return this._metadata; }
            internal set { this._metadata = value; }
        }

        /// <summary>
        /// Gets or sets the Association display name and description.
        /// </summary>
        public Display AssociationDisplay
        {
            get { return this._associationDisplay; }
            set { this._associationDisplay = value; }
        }

        /// <summary>
        /// Gets the property name of the property holding the composite property object that contains the association.
        /// </summary>
        public string CompositeObject
        {
            get { return this._compositeObject; }
            internal set { this._compositeObject = value; }
        }

        /// <summary>
        /// Gets the internal association identifier
        /// </summary>
        public System.Guid CompositeObjectGuid
        {
            get { return this._compositeObjectGuid; }
            internal set { this._compositeObjectGuid = value; }
        }

        /// <summary>
        /// Gets or sets the type of the association, how to smartbiject relates to servicesobject
        /// </summary>
        public SourceCode.SmartObjects.AssociationType AssociationType
        {
            get { return _associationType; }
            set { _associationType = value; }
        }

        /// <summary>
        /// Gets the associated properties.
        /// </summary>
        public AssociatedPropertyCollection AssociatedProperties
        {
            get { return this._associatedProperties; }
        }

        /// <summary>
        /// Gets the AssociationObjectExtender object.
        /// </summary>
        internal ServiceExtender AssociationObjectExtender
        {
            get { return this._associationObjectExtender; }
        }

        /// <summary>
        /// Gets the service object associated with this smartobject association
        /// </summary>
        public ServiceObject AssociationServiceObject
        {
            get
            {
                ServiceObject serviceObject = null;
                // Yields null when the extender holds no extend objects; otherwise only the first
                // one is used and any further ones are ignored.
                if (AssociationObjectExtender.ExtendObjects.Count > 0)
                {
                    // GetPreviewServiceObject builds new ServiceInstance and ServiceObject
                    // instances, so every read of this property returns a different object.
                    serviceObject = AssociationObjectExtender.ExtendObjects[0].GetPreviewServiceObject();
                }
                return serviceObject;
            }
        }

        /// <summary>
        /// Gets the parent of this object, the smartobject
        /// </summary>
        public SmartObjectDefinition SmartObjectDefinition
        {
            get
            {
                // The "as" cast gives null when there is no container or the container is not a
                // SmartObjectDefinition.
                return this.Container as SmartObjectDefinition;
            }
        }

        /// <summary>
        /// Gets if this association should be deleted.
        /// </summary>
        public bool Delete
        {
            get { return this._delete; }
        }

        /// <summary>
        /// Read the Association Xml.
        /// </summary>
        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            if (reader.IsStartElement("association"))
            {
                this.Name = reader.GetAttribute("name");
                this.SmartObjectName = reader.GetAttribute("soname");
                string guidAttribute = reader.GetAttribute("guid");
                if (guidAttribute != null)
                {
                    // The Guid constructor throws FormatException when the attribute text is not a
                    // valid guid.
                    this.Guid = new System.Guid(reader.GetAttribute("guid"));
                }
                // TryParse leaves _delete false when the attribute is missing or is not "true" or
                // "false" (case is ignored).
                bool.TryParse(reader.GetAttribute("delete"),out _delete); 

                // add the new association type
                if (reader.GetAttribute("associationtype") != null)
                {
                    // Parsing ignores case, so "OneToMany" and "onetomany" give the same value; an
                    // unknown name throws ArgumentException.
                    this.AssociationType = (SourceCode.SmartObjects.AssociationType) System.Enum.Parse(typeof(SourceCode.SmartObjects.AssociationType), reader.GetAttribute("associationtype"), true);
                }

                // Composite Props 2010
                if (reader.GetAttribute("compositeobject") != null)
                {
                    this.CompositeObject = reader.GetAttribute("compositeobject");
                }
                if (reader.GetAttribute("compositeguid") != null)
                {
                    // Only set when present; a malformed value throws FormatException, as with
                    // "guid" above.
                    this.CompositeObjectGuid = new System.Guid(reader.GetAttribute("compositeguid"));
                }

                // The children must then appear in this order: display, metadata, associated
                // properties and an optional serviceextend element.
                reader.ReadStartElement("association");
                // Each child reader consumes only its own element, so a missing or reordered child
                // leaves the following readers on the wrong node.
                this.AssociationDisplay.ReadXml(reader);
                this.Metadata.ReadXml(reader);
                this.AssociatedProperties.ReadXml(reader);
                if (reader.IsStartElement("serviceextend"))
                {
                    this.AssociationObjectExtender.ReadXml(reader);
                }
                // Consumes the association end tag, leaving the reader on the next sibling.
                reader.ReadEndElement();
            }
        }

        #region Internal Methods

        internal static AssociationDefinition Create(ServiceBrokerAssociation serviceObjectAssociation)
        {
            SourceCode.SmartObjects.ServiceBrokerStore.Extensions.ValidationExtensions.ThrowIfNull(serviceObjectAssociation, "serviceObjectAssociation");

            var runtimeAssociation = new AssociationDefinition
            {
                Name = serviceObjectAssociation.Name
            };
            
            // MetaDataDefinition.Create throws when the store association has no Metadata.
            runtimeAssociation.Metadata = MetaDataDefinition.Create(serviceObjectAssociation.Metadata);
                        
            // Replaces the default Display with a new one filled from the store's display name and
            // description.
            runtimeAssociation.AssociationDisplay = new Display()
            {
                DisplayName = serviceObjectAssociation.AssociationDisplayName,
                Description = serviceObjectAssociation.AssociationDescription
            };
            runtimeAssociation.AssociationType = serviceObjectAssociation.AssociationType;

            // Each store property goes through AssociatedProperty.Create, so only its name and
            // map-to value are carried over.
            foreach (var smartObjectAssociationProperty in serviceObjectAssociation.Properties)
            {
                runtimeAssociation.AssociatedProperties.Add(AssociatedProperty.Create(smartObjectAssociationProperty));
            }
            return runtimeAssociation;
        }
        #endregion
    }
}
