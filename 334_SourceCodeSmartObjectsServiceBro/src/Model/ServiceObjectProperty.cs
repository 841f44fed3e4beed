/*
 * Describes a service object property, filled either from XML through ReadXml or from a database
 * row through Parse, with its display text and service keys held in a Metadata object. Equals and
 * GetCheckSum cover the same fields and both treat null and empty XPaths alike, so equal instances
 * give equal hashes. The hash is built from state that internal setters can change, so an instance
 * changed after it goes into a hash-based collection can no longer be found there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class ServiceObjectProperty : IBaseXmlSerializable, IEquatable<ServiceObjectProperty>, ICheckSum
    {
        public string Class { get; internal set; }

        /// <summary>
        /// These read-only views return null while Metadata is unset, and nothing in this class
        /// creates Metadata on demand.
        /// </summary>
        public string Description => Metadata?.Description;

        public string DisplayName => Metadata?.DisplayName;

        public string ExtendType { get; internal set; }

        public string Name { get; internal set; }

        public string Schema { get; internal set; }

        public IEnumerable<ServiceKey> ServiceKeys => Metadata?.ServiceKeyCollection;

        public SmartObjectDataType SoType { get; internal set; }

        public string Type { get; internal set; }
        public string XmlDocument { get; internal set; }

        public IEnumerable<XPath> XPaths { get; internal set; }

        protected internal Metadata Metadata { get; set; }


        public bool Equals(ServiceObjectProperty other)
        {
            if (other == null)
            {
                return false;
            }
            // Metadata is compared by its own equality, with two nulls counted as equal, and
            // XPaths goes through SequenceEqualWithNullCheck, so null and an empty list match.
            return Name == other.Name &&
                Metadata.EqualsWithNullCheck(other.Metadata) &&
                SoType == other.SoType &&
                Type == other.Type &&
                Class == other.Class &&
                XPaths.SequenceEqualWithNullCheck(other.XPaths) &&
                Schema == other.Schema &&
                XmlDocument == other.XmlDocument &&
                ExtendType == other.ExtendType;
        }

        public override bool Equals(object other) => Equals(other as ServiceObjectProperty);

        /// <summary>
        /// The field order matches Equals; Metadata and XPaths go through CheckSum so that their
        /// own GetCheckSum is used, and a null Metadata adds 0.
        /// </summary>
        public virtual int GetCheckSum() => 17
            .Hash(Name)
            .CheckSum(Metadata)
            .Hash(SoType)
            .Hash(Type)
            .Hash(Class)
            .CheckSumEnumerable(XPaths)
            .Hash(Schema)
            .Hash(XmlDocument)
            .Hash(ExtendType);

        public override int GetHashCode() => GetCheckSum();

        public virtual void ReadXml(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));
            // Attributes are read first and unknown names are ignored; MoveToElement then returns
            // the reader to the element so ReadStartElement can consume it.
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
                        case "sotype":
                            SoType = EnumLookupCache<SmartObjectDataType>.Parse(reader.Value);
                            break;
                        case "type":
                            Type = reader.Value;
                            break;
                        case "extendtype":
                            ExtendType = reader.Value;
                            break;
                        case "class":
                            Class = reader.Value;
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            // The element name and whether it is empty must be captured before ReadStartElement
            // moves past the start tag, because an empty element has no end tag to read.
            var name = reader.Name;
            var isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement)
            {
                return;
            }
            // Loops over the children until the matching end tag; each case must advance the
            // reader, and every other node, including whitespace, is skipped.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
            {
                switch (reader.Name)
                {
                    case "metadata":
                        Metadata = reader.ReadObject<Metadata>();
                        break;
                    case "schema":
                        // The schema and the document are kept as raw outer XML, including their
                        // own element tags.
                        Schema = reader.ReadOuterXml();
                        break;
                    case "xmldocument":
                        XmlDocument = reader.ReadOuterXml();
                        break;
                    case "xpaths":
                        XPaths = reader.ReadCollection<XPath>("xpath");
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }

        internal virtual void Parse(IDataReader dataReader)
        {
            // Columns missing from the row come back as null through the DataReaderExtensions
            // lookups, so a narrower query leaves those fields null.
            Name = dataReader.GetString("Name");
            Metadata = new Metadata();
            Metadata.Parse(dataReader);
            SoType = EnumLookupCache<SmartObjectDataType>.Parse(dataReader.GetString("SoType"));
            Type = dataReader.GetString("Type");
            Class = dataReader.GetString("Class");
            // The XPaths column holds XML text, which is read as a collection of xpath elements.
            Tools.XmlHelper.FromXml(xmlReader =>
            {
                XPaths = xmlReader.ReadCollection<XPath>("xpath");
            }, dataReader.GetString("XPaths"));
            Schema = dataReader.GetString("Schema");
            XmlDocument = dataReader.GetString("XmlDocument");
            ExtendType = dataReader.GetString("ExtendType");
        }
    }
}
