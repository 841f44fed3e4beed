/*
 * Represents a SmartObject property loaded from XML by ReadXml or from a database row by Parse,
 * with its display name, description and service keys stored in a Metadata object. The setters for
 * those three create Metadata on first use, so callers can assign them without preparing it first.
 * Equality, checksum and hash code differ in scope: Equals and GetCheckSum compare content, while
 * GetHashCode uses only Name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class SmartObjectProperty : IBaseXmlSerializable, ISmartObjectProperty, IMetadata, ICheckSum
    {
        public string DefaultValue { get; internal set; }
        /// <summary>
        /// Setting the value creates Metadata when it is missing so the value is never dropped, and
        /// reading returns null while Metadata is unset.
        /// </summary>
        public string DisplayName
        {
            get => Metadata?.DisplayName;
            set
            {
                if (Metadata == null)
                {
                    Metadata = new Metadata();
                }
                Metadata.DisplayName = value;
            }
        }

        public string Description
        {
            get => Metadata?.Description;
            set
            {
                if (Metadata == null)
                {
                    Metadata = new Metadata();
                }
                Metadata.Description = value;
            }
        }

        /// <summary>
        /// An explicit IMetadata implementation that exposes the keys as a read-only dictionary; it
        /// is null while Metadata is unset.
        /// </summary>
        IReadOnlyDictionary<string, string> IMetadata.ServiceKeys => Metadata?.ReadOnlyServiceKeyCollection;

        public string Name { get; internal set; }

        public int SmartObjectID { get; internal set; }

        public bool Required { get; internal set; }

        public bool System { get; internal set; }

        public SmartObjectDataType Type { get; internal set; }

        public bool Unique { get; internal set; }

        public IEnumerable<ServiceKey> ServiceKeys
        {
            get => Metadata?.ServiceKeyCollection;
            // ReplaceServiceKeys is given the whole new set, after Metadata has been created if
            // needed.
            internal set
            {
                if (Metadata == null)
                {
                    Metadata = new Metadata();
                }
                Metadata.ReplaceServiceKeys(value);
            }
        }

        internal Metadata Metadata { get; set; }


        public void ReadXml(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));
            // The unique, system and required attributes go through XmlConvert.ToBoolean, which
            // accepts only true, false, 1 and 0 and throws on anything else; unknown attributes
            // are ignored.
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
                        case "type":
                            Type = EnumLookupCache<SmartObjectDataType>.Parse(reader.Value);
                            break;
                        case "unique":
                            Unique = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "system":
                            System = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "required":
                            Required = XmlConvert.ToBoolean(reader.Value);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            // The name and whether the element is empty are saved before ReadStartElement because
            // the reader then moves on, and an empty element has no end tag to read.
            var name = reader.Name;
            var isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement)
            {
                return;
            }
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
            {
                switch (reader.Name)
                {
                    case "metadata":
                        Metadata = reader.ReadObject<Metadata>();
                        break;
                    case "defaultvalue":
                        // ReadElementContentAsString reads the text and moves past the
                        // defaultvalue end tag, so the loop resumes on the next sibling.
                        DefaultValue = reader.ReadElementContentAsString();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }


        public bool Equals(SmartObjectProperty other)
        {
            if (other == null)
            {
                return false;
            }
            // Compares DisplayName, Description and ServiceKeys rather than Metadata as a whole,
            // with null and empty key sets counted as equal; SmartObjectID is not compared.
            return Name == other.Name &&
                Type == other.Type &&
                Unique == other.Unique &&
                System == other.System &&
                Required == other.Required &&
                DefaultValue == other.DefaultValue &&
                DisplayName == other.DisplayName &&
                Description == other.Description &&
                ServiceKeys.SequenceEqualWithNullCheck(other.ServiceKeys);
        }

        public override bool Equals(object other) => Equals(other as SmartObjectProperty);

        /// <summary>
        /// Unlike Equals, this folds in the whole Metadata through its own checksum, and it leaves
        /// SmartObjectID out.
        /// </summary>
        public int GetCheckSum() => 17
            .Hash(Name)
            .Hash(Type)
            .Hash(Unique)
            .Hash(System)
            .Hash(Required)
            .Hash(DefaultValue)
            .CheckSum(Metadata);

        /// <summary>
        /// Uses only Name, which Equals also requires to match, so equal instances share a hash: 17
        /// * 31 plus the name's hash, or 527 for a null Name.
        /// </summary>
        public override int GetHashCode() => 17.Hash(Name);

        internal void Parse(IDataReader dataReader)
        {
            // Missing or null columns fall back through GetValueOrDefault, giving 0 for
            // SmartObjectID and false for the three flags.
            SmartObjectID = dataReader.GetInt32(nameof(SmartObjectID)).GetValueOrDefault();
            Name = dataReader.GetString("Name");
            Metadata = new Metadata();
            Metadata.Parse(dataReader);
            Type = EnumLookupCache<SmartObjectDataType>.Parse(dataReader.GetString("Type"));
            Required = dataReader.GetBoolean("Required").GetValueOrDefault();
            System = dataReader.GetBoolean("System").GetValueOrDefault();
            Unique = dataReader.GetBoolean("Unique").GetValueOrDefault();
            DefaultValue = dataReader.GetString("DefaultValue");
        }
    }
}
