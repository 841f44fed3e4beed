/*
 * Describes how one element of a service object maps to an element of a SmartObject. It is filled
 * either from XML through ReadXml or from a database row through Parse. ReadXml takes the mapping
 * type from an attribute, then reads the property or parameter, xpath and value children, using
 * the helpers ReadSmartObjectElement and ReadXPath. Equals and GetCheckSum use the same seven
 * members. GetHashCode uses only ServiceObjectElementName, which equal mappings always share, so
 * it stays consistent with Equals.
 */
using System;
using System.Xml;
using System.Data;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Properties;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    /// <summary>
    /// Defines a mapping from a service object to a smartobject.
    /// </summary>
    public class Mapping : IBaseXmlSerializable, IEquatable<Mapping>, ICheckSum
    {
        /// <summary>
        /// Gets the mapped value.  This can be a constant value or an expression.
        /// </summary>
        public string MappedValue
        {
            get; internal set;
        }

        /// <summary>
        /// Gets the type of mapping that this mapping represents.
        /// </summary>
        public MappingType MappingType
        {
            get; internal set;
        }

        /// <summary>
        /// Gets service object's element name of this mapping.
        /// </summary>
        public string ServiceObjectElementName
        {
            get; internal set;
        }

        /// <summary>
        /// Gets the service object <see cref="ElementType"/> of this mapping.
        /// </summary>
        public ElementType ServiceObjectElementType
        {
            get; internal set;
        }

        /// <summary>
        /// Set only by Parse and left out of Equals and GetCheckSum, so two mappings that differ
        /// only in this ID compare equal.
        /// </summary>
        public int SmartObjectMethodExecutionBlockID
        {
            get; internal set;
        }

        /// <summary>
        /// Gets the SmartObject's element name of this mapping.
        /// </summary>
        public string SmartObjectElementName
        {
            get; internal set;
        }

        /// <summary>
        /// Gets the XPath value for an XML element mapping.
        /// </summary>
        public string XPathValue
        {
            get; internal set;
        }

        /// <summary>
        /// Gets the XML mapping type for an XML element.
        /// </summary>
        public XmlMappingType XPathXmlMappingType
        {
            get; internal set;
        }

        #region Equatable

        /// <inheritdoc/>
        public bool Equals(Mapping other)
        {
            if (other == null) { return false; }

            return ServiceObjectElementName == other.ServiceObjectElementName
                && ServiceObjectElementType == other.ServiceObjectElementType
                && SmartObjectElementName == other.SmartObjectElementName
                && MappingType == other.MappingType
                && MappedValue == other.MappedValue
                && XPathValue == other.XPathValue
                && XPathXmlMappingType == other.XPathXmlMappingType;
        }

        /// <inheritdoc/>
        public override bool Equals(object other)
         => Equals(other as Mapping);

        /// <inheritdoc/>
        public int GetCheckSum()
        {
            // Covers exactly the seven members that Equals compares, starting from the seed 17.
            var hash = 17;
            hash = hash.Hash(ServiceObjectElementName);
            hash = hash.Hash(ServiceObjectElementType);
            hash = hash.Hash(SmartObjectElementName);
            hash = hash.Hash(MappingType);
            hash = hash.Hash(MappedValue);
            hash = hash.Hash(XPathValue);
            return hash.Hash(XPathXmlMappingType);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
         => 17.Hash(ServiceObjectElementName);

        #endregion

        #region ReadXml

        /// <inheritdoc/>
        public void ReadXml(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "type":
                            MappingType = EnumLookupCache<MappingType>.Parse(reader.Value);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            // Name of the enclosing element, used to stop the loop at its end tag.
            string ReadSection = reader.Name;
            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            // Advance past whitespace
            reader.MoveToContent();

            // The empty check comes after MoveToContent, so for a self-closing mapping element the
            // reader has already moved on to the next content node. Only the type attribute has
            // been applied.
            if (isEmpty) { return; }

            // Ends on the first node carrying this element's name, which is its end tag. The value
            // branch consumes its whole element, and the default branch skips a node and then any
            // whitespace, so each pass moves forward.
            while (reader.Name != ReadSection)
            {
                switch (reader.Name)
                {
                    case "property":
                    case "parameter":
                        // Both property and parameter children carry the SmartObject element name
                        // in their name attribute.
                        ReadSmartObjectElement(reader);
                        break;
                    case "xpath":
                        ReadXPath(reader);
                        break;
                    case "value":
                        // ReadElementContentAsString reads the text and moves past the value end
                        // tag, so nothing more is read here. An empty value element yields an
                        // empty string.
                        MappedValue = reader.ReadElementContentAsString();
                        break;
                    default:
                        reader.Skip();
                        reader.MoveToContent();
                        break;
                }
            }

            reader.ReadEndElement();

            // Leaves the reader on the next content node after the mapping, past any whitespace.
            reader.MoveToContent();
        }

        /// <summary>
        /// Takes only the name attribute into SmartObjectElementName and then consumes the start
        /// tag. Other attributes are ignored.
        /// </summary>
        void ReadSmartObjectElement(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "name":
                            SmartObjectElementName = reader.Value;
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            _ = reader.Name;
            _ = reader.IsEmptyElement;

            reader.ReadStartElement();
        }

        /// <summary>
        /// Reads an xpath element: its xmlmappingtype attribute sets XPathXmlMappingType and its
        /// text becomes XPathValue. A self-closing xpath element sets only the mapping type and
        /// leaves XPathValue unchanged.
        /// </summary>
        void ReadXPath(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "xmlmappingtype":
                            XPathXmlMappingType = EnumLookupCache<XmlMappingType>.Parse(reader.Value);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            var isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmpty) { return; }

            // Reads the text up to the end tag, which ReadEndElement below then consumes.
            XPathValue = reader.ReadContentAsString();

            reader.ReadEndElement();
        }

        #endregion

        /// <summary>
        /// Reads a database row by column names taken from the property names through nameof, so
        /// renaming a property changes the column it reads.
        /// </summary>
        internal void Parse(IDataReader dataReader)
        {
            // A null result from GetInt32 becomes 0 through GetValueOrDefault.
            this.SmartObjectMethodExecutionBlockID = dataReader.GetInt32(nameof(this.SmartObjectMethodExecutionBlockID)).GetValueOrDefault();
            this.SmartObjectElementName = dataReader.GetString(nameof(this.SmartObjectElementName));
            this.ServiceObjectElementType = EnumLookupCache<ElementType>.Parse(dataReader.GetString(nameof(this.ServiceObjectElementType)));
            this.ServiceObjectElementName = dataReader.GetString(nameof(this.ServiceObjectElementName));
            this.MappingType = EnumLookupCache<MappingType>.Parse(dataReader.GetString(nameof(this.MappingType)));

            this.MappedValue = dataReader.GetString(nameof(this.MappedValue));
            this.XPathValue = dataReader.GetString(nameof(this.XPathValue));
            // Only this member uses TryParse. When the column value does not parse,
            // XPathXmlMappingType keeps its current value, which for a new Mapping is the enum's
            // default.
            if (EnumLookupCache<XmlMappingType>.TryParse(dataReader.GetString(nameof(this.XPathXmlMappingType)), out var result))
                this.XPathXmlMappingType = result;
        }
    }
}
