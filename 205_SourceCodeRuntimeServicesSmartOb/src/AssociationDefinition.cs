/*
 * Describes a link from an owning smart object definition (its Container) to another smart object,
 * with mapped properties, display text, metadata and an optional service extender, and moves it to
 * and from an "association" XML element. ReadXml and WriteXml handle the child elements in the
 * same order: display, metadata, associated properties, then the optional serviceextend. Because
 * of this, the two methods must change together. ReadXml also sets the owner's
 * DeleteAllAssociations flag, so the owner must be in place before reading. IsConsistent checks
 * the mapping against definitions fetched through an IDataService and recurses into the composite
 * object's associations for many-to-many links.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class AssociationDefinition : ContainerXmlTextSerializable, IMetadata, IAssociationDefinition
    {
        /// <summary>
        /// Created in the constructor with this definition as its owner, so each associated
        /// property can reach back through AssociationDefinition to the owning smart object, which
        /// IsConsistent relies on.
        /// </summary>
        private AssociatedPropertyCollection _associatedProperties;
        private bool _delete;
        private Display _associationDisplay = new Display();
        private ServiceExtender _associationObjectExtender = new ServiceExtender();
        /// <summary>
        /// OneToMany unless ReadXml finds an associationtype attribute.
        /// </summary>
        private AssociationType _associationType = AssociationType.OneToMany;
        private string _compositeObject = string.Empty;
        private Guid _compositeObjectGuid = Guid.Empty;
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        private string _smartObjectName = string.Empty;
        /// <summary>
        /// -1 means no version: ReadXml stores it when the attribute is absent, and WriteXml then
        /// omits the attribute.
        /// </summary>
        private int _version = -1;

        public AssociationDefinition()
        {
            _associatedProperties = new AssociatedPropertyCollection(this);
        }

        public AssociatedPropertyCollection AssociatedProperties
        {
            get { return _associatedProperties; }
            protected set { _associatedProperties = value; }
        }

        IEnumerable<IAssociatedProperty> IAssociationDefinition.AssociatedProperties
        {
            get { return AssociatedProperties; }
        }

        public Display AssociationDisplay
        {
            get { return _associationDisplay; }
            set { _associationDisplay = value; }
        }

        internal ServiceExtender AssociationObjectExtender
        {
            get { return _associationObjectExtender; }
            set { _associationObjectExtender = value; }
        }

        /// <summary>
        /// Builds a preview service object from the first extend object only, and returns null when
        /// the extender holds none. Each get builds a new object through GetPreviewServiceObject,
        /// so changes made to the result are not kept.
        /// </summary>
        public ServiceObject AssociationServiceObject
        {
            get
            {
                ServiceObject retVal = null;
                if (AssociationObjectExtender.ExtendObjects.Count > 0)
                {
                    retVal = AssociationObjectExtender.ExtendObjects[0].GetPreviewServiceObject();
                }

                return retVal;
            }
        }

        public AssociationType AssociationType
        {
            get { return _associationType; }
            set { _associationType = value; }
        }

        public string CompositeAssociation { get; set; }

        public string CompositeObject
        {
            get { return _compositeObject; }
            internal set { _compositeObject = value; }
        }

        public Guid CompositeObjectGuid
        {
            get { return _compositeObjectGuid; }
            internal set { _compositeObjectGuid = value; }
        }

        /// <summary>
        /// Only ReadXml sets the backing field, from the delete attribute; it stays false when that
        /// attribute is missing.
        /// </summary>
        public bool Delete
        {
            get { return _delete; }
        }

        public MetaDataDefinition Metadata
        {
            get { return _metadata; }
            internal set { _metadata = value; }
        }

        #region SmartObjectDefinition

        /// <summary>
        /// Null when the container is not a SmartObjectDefinition. ReadXml and
        /// WriteAssociationPublishXml dereference it, so both need the association to be held by a
        /// smart object definition.
        /// </summary>
        public SmartObjectDefinition SmartObjectDefinition
        {
            get { return Container as SmartObjectDefinition; }
        }

        ISmartObjectDefinition IAssociationDefinition.SmartObjectDefinition
        {
            get { return this.SmartObjectDefinition; }
        }

        #endregion

        public string SmartObjectName
        {
            get { return _smartObjectName; }
            internal set { _smartObjectName = value; }
        }

        public int Version
        {
            get { return _version; }
            internal set { _version = value; }
        }

        /// <summary>
        /// Returns false at the first failed check and true otherwise. For a link that is not
        /// many-to-many, every associated property's MapTo must name a property of the owning smart
        /// object, and its Name must name a property of the SmartObjectName definition. For
        /// example, a property with Name "OrderId" and MapTo "Id" passes only when the owner has
        /// "Id" and the associated object has "OrderId". Many-to-many links instead load
        /// CompositeObject and require each of its deployment associations to be consistent, which
        /// recurses.
        /// </summary>
        public bool IsConsistent(IDataService smoServerDataLayer)
        {
            if (this.AssociationType != AssociationType.ManyToMany)
            {
                // check mapping on this smart object
                foreach (IAssociatedProperty associatedProperty in this.AssociatedProperties)
                {
                    if (!associatedProperty.AssociationDefinition.SmartObjectDefinition.Properties.Any(i => i.Name == associatedProperty.MapTo))
                    {
                        return false;
                    }
                }

                // check mapping on association smart object
                ISmartObjectDefinition associationSmartObject = smoServerDataLayer.GetSmartObjectDefinition(this.SmartObjectName, SmartObjectDefinitionOptions.Direct);

                // The direct lookup is tested through Exists, while the cached lookup for the
                // composite object below is tested for null.
                if (!associationSmartObject.Exists)
                {
                    return false;
                }

                foreach (IAssociatedProperty associatedProperty in this.AssociatedProperties)
                {
                    if (!associationSmartObject.Properties.Any(i => i.Name == associatedProperty.Name))
                    {
                        return false;
                    }
                }
            }
            else
            {
                ISmartObjectDefinition compositeObject = smoServerDataLayer.GetSmartObjectDefinition(this.CompositeObject, SmartObjectDefinitionOptions.Cached);

                if (compositeObject == null)
                {
                    return false;
                }

                // Each sub-association runs this same method, so a chain of composite objects is
                // walked until a check fails or every link passes.
                IEnumerable<IAssociationDefinition> subAssociations = smoServerDataLayer.GetDeploymentAssociations(compositeObject);

                foreach (IAssociationDefinition subAssociation in subAssociations)
                {
                    if (!subAssociation.IsConsistent(smoServerDataLayer))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override void ReadXml(XmlTextReader reader)
        {
            // Any other element leaves the reader untouched and the definition unchanged.
            if (reader.IsStartElement("association"))
            {
                Name = reader.GetAttribute("name");
                SmartObjectName = reader.GetAttribute("soname");

                // Without a soname the whole element, children included, is skipped, and only Name
                // has been set.
                if (string.IsNullOrEmpty(SmartObjectName))
                {
                    // No soname??? - Skip it!!!
                    reader.Skip();
                    return;
                }

                // guid is required here: a missing guid throws. A missing version gives -1, the
                // "no version" marker that WriteXml omits.
                Guid = new Guid(reader.GetAttribute("guid"));
                Version = reader.GetAttribute("version") != null ? Convert.ToInt32(reader.GetAttribute("version")) : -1;
                string delete = reader.GetAttribute("delete");

                // Each association read overwrites the owner's DeleteAllAssociations flag, so the
                // last association read decides it: a missing delete attribute sets it to true,
                // and a present one sets it to false.
                if (delete == null)
                {
                    SmartObjectDefinition.DeleteAllAssociations = true;
                }
                else
                {
                    SmartObjectDefinition.DeleteAllAssociations = false;
                    // bool.Parse accepts true or false in any letter case, including the lowercase
                    // form WriteXml emits, and throws on anything else.
                    _delete = bool.Parse(delete);
                }

                if (reader.GetAttribute("associationtype") != null)
                {
                    // Parsed ignoring case, so the lowercase name written by WriteXml maps back to
                    // the enum member; an unknown name throws.
                    AssociationType = (AssociationType)Enum.Parse(typeof(AssociationType), reader.GetAttribute("associationtype"), true);
                }

                if (reader.GetAttribute("compositeobject") != null)
                {
                    CompositeObject = reader.GetAttribute("compositeobject");
                }

                if (reader.GetAttribute("compositeguid") != null)
                {
                    CompositeObjectGuid = new Guid(reader.GetAttribute("compositeguid"));
                }

                if (reader.GetAttribute("compositeassociation") != null)
                {
                    CompositeAssociation = reader.GetAttribute("compositeassociation");
                }

                // Attributes must be read before this call, which moves the reader past the start
                // tag to the first child.
                reader.ReadStartElement("association");

                // Read display information
                AssociationDisplay.ReadXml(reader);

                // Read meta-data
                Metadata.ReadXml(reader);

                // Read associated properties
                AssociatedProperties.ReadXml(reader);

                // Read the extend object
                if (reader.IsStartElement("serviceextend"))
                {
                    AssociationObjectExtender.ReadXml(reader);
                }

                // Consumes the closing association tag; this throws if a child reader left the
                // reader anywhere else.
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Renders the publish form to a string through WriteAssociationPublishXml.
        /// </summary>
        public string ToAssociationPublishXml()
        {
            using (StringWriter writer = new StringWriter())
            {
                using (XmlTextWriter xmlWriter = new XmlTextWriter(writer))
                {
                    WriteAssociationPublishXml(xmlWriter);
                    return writer.ToString();
                }
            }
        }

        /// <summary>
        /// Writes the owner's attributes and display name, then a type attribute set to composite
        /// only when the owner's Types include Composite, then this association wrapped in an
        /// associations element. The last WriteEndElement closes the element that was already open
        /// when the associations element began.
        /// </summary>
        public void WriteAssociationPublishXml(XmlTextWriter writer)
        {
            SmartObjectDefinition.WriteAttributes(writer);
            writer.WriteAttributeString("displayname", SmartObjectDefinition.Metadata.DisplayName);
            foreach (SmartObjectDefinitionType typeItem in SmartObjectDefinition.Types)
            {
                if (typeItem == SmartObjectDefinitionType.Composite)
                {
                    writer.WriteAttributeString("type", typeItem.ToString().ToLower());
                }
            }

            // Write the association information...
            writer.WriteStartElement("associations");
            WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// compositeobject and compositeguid are always written, even when unset.
        /// compositeassociation appears only when not null, and version only when not -1. Enum and
        /// bool values are lowercased, which ReadXml accepts.
        /// </summary>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("association");

            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("soname", SmartObjectName);
            writer.WriteAttributeString("guid", Guid.ToString());
            writer.WriteAttributeString("compositeobject", CompositeObject);
            writer.WriteAttributeString("compositeguid", CompositeObjectGuid.ToString());
            if (CompositeAssociation != null)
            {
                writer.WriteAttributeString("compositeassociation", CompositeAssociation);
            }
            writer.WriteAttributeString("associationtype", AssociationType.ToString().ToLower());
            writer.WriteAttributeString("delete", Delete.ToString().ToLower());

            if (Version != -1)
            {
                writer.WriteAttributeString("version", Version.ToString());
            }

            AssociationDisplay.WriteXml(writer);
            Metadata.WriteXml(writer);
            AssociatedProperties.WriteXml(writer);

            // The serviceextend element is emitted only when the extender holds objects, matching
            // the optional read in ReadXml.
            if (AssociationObjectExtender.ExtendObjects.Count > 0)
            {
                AssociationObjectExtender.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads through to AssociationDisplay, so it reflects whatever ReadXml loaded from the
        /// display element.
        /// </summary>
        public string DislayName
        {
            get { return AssociationDisplay.DisplayName; }
        }
    }
}
