/*
 * Describes a link from a service object to another named service object, with its own display
 * text, type and mapped properties. It is filled either by ReadXml from an XML element or by Parse
 * from a database row whose column names match ServiceObjectAssociationDataArray. Description,
 * DisplayName and ServiceKeys read through Metadata and are null when Metadata is null.
 * AssociationDisplayName and AssociationDescription come from a separate display element or from
 * row columns. Equals, GetCheckSum and GetHashCode cover the same seven values.
 */
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class ServiceObjectAssociation : IBaseXmlSerializable, IEquatable<ServiceObjectAssociation>, ICheckSum
    {
        public string AssociationDescription { get; set; }

        public string AssociationDisplayName { get; set; }

        public AssociationType AssociationType { get; internal set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description => Metadata?.Description;

        /// <summary>
        /// DisplayName
        /// </summary>
        public string DisplayName => Metadata?.DisplayName;

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Properties
        /// </summary>
        public IEnumerable<ServiceObjectAssociationProperty> Properties { get; internal set; }

        /// <summary>
        /// ServiceKeyCollection
        /// </summary>
        public IEnumerable<ServiceKey> ServiceKeys => Metadata?.ServiceKeyCollection;

        /// <summary>
        /// AssociatedServiceObjectName
        /// </summary>
        public string AssociatedServiceObjectName { get; internal set; }

        /// <summary>
        /// Metadata
        /// </summary>
        internal Metadata Metadata { get; set; }

        public bool Equals(ServiceObjectAssociation other)
        {
            if (other == null)
                return false;

            // Metadata and Properties go through null-aware helpers, so either side may be unset.
            // Properties compare in order, so the same items in a different order are not equal.
            return Name == other.Name && AssociatedServiceObjectName == other.AssociatedServiceObjectName && Metadata.EqualsWithNullCheck(other.Metadata) && AssociationDisplayName == other.AssociationDisplayName && AssociationDescription == other.AssociationDescription && AssociationType == other.AssociationType && Properties.SequenceEqualWithNullCheck(other.Properties);
        }

        /// <summary>
        /// Equals
        /// </summary>
        public override bool Equals(object other)
        {
            return Equals(other as ServiceObjectAssociation);
        }

        /// <summary>
        /// CheckSum
        /// </summary>
        public int GetCheckSum()
        {
            // Metadata and each property add their own checksums rather than hash codes. The chain
            // order is fixed.
            return
                17
                .Hash(Name)
                .Hash(AssociatedServiceObjectName)
                .CheckSum(Metadata)
                .Hash(AssociationDisplayName)
                .Hash(AssociationDescription)
                .Hash(AssociationType)
                .CheckSumEnumerable(Properties);
        }

        /// <summary>
        /// GetHashCode
        /// </summary>
        public override int GetHashCode()
        {
            return GetCheckSum();
        }

        /// <summary>
        /// Read Xml
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));

            // Reads name, soname and associationtype, and ignores other attributes. The
            // associationtype text is parsed into the enum through EnumLookupCache.
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "name":
                            Name = reader.Value;
                            break;
                        case "soname":
                            AssociatedServiceObjectName = reader.Value;
                            break;
                        case "associationtype":
                            AssociationType = EnumLookupCache<AssociationType>.Parse(reader.Value);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            // Name and emptiness are captured before ReadStartElement moves past the node. A
            // self-closing element has no children and no end tag to read.
            var elementName = reader.Name;
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
            {
                // The metadata element and each property element are read through ReadObject and
                // ReadCollection. Unknown children are skipped, so the loop always advances.
                switch (reader.Name)
                {
                    case "metadata":
                        Metadata = reader.ReadObject<Metadata>();
                        break;
                    case "display":
                        ReadDisplay(reader);
                        break;
                    case "properties":
                        Properties = reader.ReadCollection<ServiceObjectAssociationProperty>("property");
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Reads the display child, which holds the association's own displayname and description.
        /// These are separate from the Metadata text behind DisplayName and Description.
        /// </summary>
        private void ReadDisplay(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));

            var elementName = reader.Name;
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
            {
                switch (reader.Name)
                {
                    case "displayname":
                        AssociationDisplayName = reader.ReadElementString();
                        break;
                    case "description":
                        AssociationDescription = reader.ReadElementString();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Fills the object from the current row. Metadata.Parse reads its own columns from the
        /// same row.
        /// </summary>
        internal void Parse(IDataReader dataReader)
        {
            Name = dataReader.GetString("Name");
            AssociatedServiceObjectName = dataReader.GetString("AssociatedServiceObjectName");
            Metadata = new Metadata();
            Metadata.Parse(dataReader);
            AssociationDisplayName = dataReader.GetString("AssociationDisplayName");
            AssociationDescription = dataReader.GetString("AssociationDescription");
            // The row stores AssociationType as a string, so it goes through the same enum lookup
            // as the XML attribute.
            AssociationType = EnumLookupCache<AssociationType>.Parse(dataReader.GetString("AssociationType"));

            // PropertiesXML holds property elements as XML text. XmlHelper.FromXml is given that
            // text and a callback that reads the elements into Properties.
            XmlHelper.FromXml(xmlReader => Properties = xmlReader.ReadCollection<ServiceObjectAssociationProperty>("property"), dataReader.GetString("PropertiesXML"));
        }
    }
}
