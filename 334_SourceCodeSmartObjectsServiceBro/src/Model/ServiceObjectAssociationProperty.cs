/*
 * A property mapping inside a service object association: a Name, a MapTo target and optional
 * Metadata. ReadXml fills Name and MapTo from attributes and Metadata from a metadata child.
 * Equals, GetCheckSum and GetHashCode all use these same three values. Description, DisplayName
 * and ServiceKeys read through Metadata and are null when it is absent.
 */
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using System;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class ServiceObjectAssociationProperty : IBaseXmlSerializable, IEquatable<ServiceObjectAssociationProperty>, ICheckSum
    {
        /// <summary>
        /// Description
        /// </summary>
        public string Description => Metadata?.Description;

        /// <summary>
        /// DisplayName
        /// </summary>
        public string DisplayName => Metadata?.DisplayName;

        /// <summary>
        /// MapTo
        /// </summary>
        public string MapTo { get; internal set; }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// ServiceKeyCollection
        /// </summary>
        public IEnumerable<ServiceKey> ServiceKeys => Metadata?.ServiceKeyCollection;

        /// <summary>
        /// Metadata
        /// </summary>
        internal Metadata Metadata { get; set; }

        /// <summary>
        /// Equals
        /// </summary>
        public bool Equals(ServiceObjectAssociationProperty other)
        {
            // This is also false for any other type passed through the object overload.
            if (other == null)
                return false;

            // Metadata is compared through a null-aware helper, because it stays unset when the
            // XML has no metadata child.
            return Name == other.Name && Metadata.EqualsWithNullCheck(other.Metadata) && MapTo == other.MapTo;
        }

        /// <summary>
        /// Equals
        /// </summary>
        public override bool Equals(object other)
        {
            return Equals(other as ServiceObjectAssociationProperty);
        }

        /// <summary>
        /// CheckSum
        /// </summary>
        public int GetCheckSum()
        {
            // The chain begins at 17 and adds Name, the Metadata checksum and MapTo in that order,
            // which are the values Equals compares.
            return
                17
                .Hash(Name)
                .CheckSum(Metadata)
                .Hash(MapTo);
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

            // Only name and mapto are read, and other attributes are ignored. The reader then
            // returns to the element so ReadStartElement can consume it.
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
                        case "mapto":
                            MapTo = reader.Value;
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            // Emptiness is checked before ReadStartElement moves on. A self-closing element ends
            // here with Metadata left null.
            var elementName = reader.Name;
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }

            // Children other than metadata are skipped, so each pass moves the reader forward
            // until this element's end tag.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
            {
                switch (reader.Name)
                {
                    case "metadata":
                        Metadata = reader.ReadObject<Metadata>();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            // Consumes the end tag, so the caller resumes after this element.
            reader.ReadEndElement();
        }
    }
}
