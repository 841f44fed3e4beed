/*
 * Models one property mapping inside an association and round-trips it through a "property" XML
 * element. ReadXml takes the name, mapto and optional compositeproperty attributes plus an
 * optional metadata child, and WriteXml writes the same element back with all three attributes and
 * the metadata. The owning association is not kept in a field; it is read from the serialization
 * container.
 */
using System.Xml;
using System.Linq;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class AssociatedProperty : ContainerXmlTextSerializable, IMetadata, IAssociatedProperty
    {
        public AssociatedProperty()
        {
        }

        #region Fields

        string _compositeProperty = string.Empty;
        string _mapTo = string.Empty;
        MetaDataDefinition _metaData = new MetaDataDefinition();

        #endregion Fields

        /// <summary>
        /// Returns null when the container is not an AssociationDefinition, because the cast uses
        /// as.
        /// </summary>
        public IAssociationDefinition AssociationDefinition {
            get 
            { return Container as AssociationDefinition; 
            }
        }

        public string CompositeProperty {
            get { return _compositeProperty; }
            internal set { _compositeProperty = value; }
        }

        public string MapTo 
        {
            get { return _mapTo; }
            set { _mapTo = value; }
        }

        public MetaDataDefinition Metadata 
        {
            get { return _metaData; }
            internal set { _metaData = value; }
        }

        public override void ReadXml(XmlTextReader reader)
        {
			// When the reader is not on a property element, nothing is consumed and the object
			// stays unchanged.
			if (reader.IsStartElement("property"))
			{
                Name = reader.GetAttribute("name");
                MapTo = reader.GetAttribute("mapto");
                // CompositeProperty keeps its previous value (empty by default) when the attribute
                // is absent, whereas Name and MapTo become null when their attributes are missing.
                if (reader.GetAttribute("compositeproperty") != null)
                {
                    CompositeProperty = reader.GetAttribute("compositeproperty");
                }
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("property");
                
                    if (reader.IsStartElement("metadata"))
                    {
                        Metadata.ReadXml(reader);
                    }

                    // ReadEndElement needs the reader to be on the closing property tag, so the
                    // optional metadata child must be the only element content.
                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
			}
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("property");

            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("mapto", MapTo);
            // The attribute is always written, even when CompositeProperty is empty.
            writer.WriteAttributeString("compositeproperty", CompositeProperty);

            Metadata.WriteXml(writer);

            writer.WriteEndElement();
        }
    }
}
