/*
 * Represents one property link inside an association, holding the property name, the name it maps
 * to, an optional composite property and metadata. It is filled either from a "property" XML
 * element by ReadXml or from a service broker store association property by Create.
 */
namespace SourceCode.SmartObjects.Runtime
{
    using ServiceBrokerAssociationProperty = SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObjectAssociationProperty;

    public class AssociatedProperty : ContainerXmlTextSerializable, IMetadata
    {
        /// <summary>
        /// Starts as an empty definition so ReadXml can fill it in place without a null check.
        /// </summary>
        private MetaDataDefinition _metaData = new MetaDataDefinition();
        private string _mapTo = string.Empty;
        private string _compositeProperty = string.Empty;

        internal AssociatedProperty()
        {
        }
        
        /// <summary>
        /// Gets the Metadata for the associated property.
        /// </summary>
        public MetaDataDefinition Metadata
        {
            get { return this._metaData; }
            internal set { this._metaData = value; }
        }

        /// <summary>
        /// Gets the associated property name to which name the property should map.
        /// </summary>
        public string MapTo
        {
            get { return this._mapTo; }
            internal set { this._mapTo = value; }
        }

        /// <summary>
        /// Gets the name of the compositeproperty which holds the smartobject instance for the association definition.
        /// </summary>
        public string CompositeProperty
        {
            get { return this._compositeProperty; }
            internal set { this._compositeProperty = value; }
        }
        
        /// <summary>
        /// Read the Associated Property Xml.
        /// </summary>
        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            // When the reader is not on a property element, nothing is read and the reader does
            // not move, so the caller sees the same node.
            if (reader.IsStartElement("property"))
            {
                this.Name = reader.GetAttribute("name");
                // GetAttribute returns null for a missing attribute, so Name and MapTo can end up
                // null even though the field defaults are empty strings.
                this.MapTo = reader.GetAttribute("mapto");

                // Composite properties in 2010 have attributes!!
                if (reader.GetAttribute("compositeproperty") != null)
                {
                    // Only overwritten when the attribute is present, so a property without it
                    // keeps the empty-string default.
                    this.CompositeProperty = reader.GetAttribute("compositeproperty");
                }

                // A self-closing element has no end tag, so the start/end pair would fail on it;
                // Skip moves past it instead.
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("property");
                    if (reader.IsStartElement("metadata"))
                    {
                        this.Metadata.ReadXml(reader);
                    }
                    // Metadata is the only child expected here; any other child still in front of
                    // the end tag makes ReadEndElement throw.
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        #region Internal Methods

        internal static AssociatedProperty Create(ServiceBrokerAssociationProperty smartObjectAssociationProperty)
        {
            // Only Name and MapTo are copied from the store property; Metadata and
            // CompositeProperty keep their defaults.
            SourceCode.SmartObjects.ServiceBrokerStore.Extensions.ValidationExtensions.ThrowIfNull(smartObjectAssociationProperty, "smartObjectAssociationProperty");
            return new AssociatedProperty
            {
                MapTo = smartObjectAssociationProperty.MapTo,
                Name = smartObjectAssociationProperty.Name,
            };
        }
        #endregion
    }
}
