/*
 * A service object method parameter: what a ServiceObjectProperty carries plus IsRequired. It
 * loads from XML through ReadXml or from a database row through Parse. Equals, GetCheckSum and
 * GetHashCode all cover the same nine values. IsRequired starts as true, and both loaders keep it
 * true unless the source says otherwise.
 */
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;
using System;
using System.Data;
using System.Xml;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class ServiceObjectMethodParameter : ServiceObjectProperty, IEquatable<ServiceObjectMethodParameter>, ICheckSum
    {
        /// <summary>
        /// Defaults to true, so a parameter read from XML without an isrequired attribute counts as
        /// required.
        /// </summary>
        public bool IsRequired { get; internal set; } = true;

        /// <summary>
        /// Read Xml
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));

            // sotype is parsed into the enum through EnumLookupCache. XmlConvert.ToBoolean accepts
            // true, false, 1 and 0 and throws FormatException for other text such as "yes".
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
                        case "isrequired":
                            IsRequired = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "class":
                            Class = reader.Value;
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            // Emptiness must be read before ReadStartElement moves on. A self-closing element
            // leaves all child-based values unset.
            var elementName = reader.Name;
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }

            // schema and xmldocument are kept as raw outer XML strings, markup included, so Equals
            // compares them as text. xpaths becomes a collection of XPath objects.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
            {
                switch (reader.Name)
                {
                    case "metadata":
                        Metadata = reader.ReadObject<Metadata>();
                        break;
                    case "schema":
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

        public bool Equals(ServiceObjectMethodParameter other)
        {
            if (other == null)
                return false;

            // XPaths compare in order through a null-aware helper, and Metadata may be null on
            // either side.
            return Name == other.Name && Metadata.EqualsWithNullCheck(other.Metadata) && SoType == other.SoType && Type == other.Type && Class == other.Class && XPaths.SequenceEqualWithNullCheck(other.XPaths) && Schema == other.Schema && XmlDocument == other.XmlDocument && IsRequired == other.IsRequired;
        }

        public override bool Equals(object other)
        {
            return Equals(other as ServiceObjectMethodParameter);
        }

        /// <summary>
        /// Overrides the base checksum to add IsRequired. The chain order is fixed and matches the
        /// values Equals compares.
        /// </summary>
        public override int GetCheckSum()
        {
            return
                17
                .Hash(Name)
                .CheckSum(Metadata)
                .Hash(SoType)
                .Hash(Type)
                .Hash(Class)
                .CheckSumEnumerable(XPaths)
                .Hash(Schema)
                .Hash(XmlDocument)
                .Hash(IsRequired);
        }

        public override int GetHashCode()
        {
            return GetCheckSum();
        }

        /// <summary>
        /// Reads one row by column name. Metadata.Parse pulls its own columns from the same row.
        /// </summary>
        internal override void Parse(IDataReader dataReader)
        {
            Name = dataReader.GetString("Name");

            Metadata = new Metadata();
            Metadata.Parse(dataReader);

            SoType = EnumLookupCache<SmartObjectDataType>.Parse(dataReader.GetString("SoType"));

            Type = dataReader.GetString("Type");
            Class = dataReader.GetString("Class");

            // The XPaths column holds xpath elements as XML text, which are turned into a
            // collection through XmlHelper.FromXml.
            XmlHelper.FromXml(xmlReader => XPaths = xmlReader.ReadCollection<XPath>("xpath"), dataReader.GetString("XPaths"));

            Schema = dataReader.GetString("Schema");
            XmlDocument = dataReader.GetString("XmlDocument");

            // A null IsRequired column falls back to true, matching the property default.
            IsRequired = dataReader.GetBoolean("IsRequired") ?? true;
        }
    }
}
