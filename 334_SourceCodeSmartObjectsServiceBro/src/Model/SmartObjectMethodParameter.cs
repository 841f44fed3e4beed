/*
 * Describes one parameter of a smart object method: its name, data type, required flag and default
 * value. Display name, description and service keys are kept in a Metadata instance, which the
 * property setters create on first use. It is filled either from XML, with attributes first and
 * then the metadata and defaultvalue child elements, or from a data row. Both paths turn the
 * required value into a RequiredType through SetRequired.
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
    public class SmartObjectMethodParameter : IEquatable<SmartObjectMethodParameter>, IBaseXmlSerializable, ICheckSum
    {
        public string DefaultValue { get; internal set; }

        public string Description
        {
            get => Metadata?.Description;
            set
            {
                // Metadata is created on demand, so display text can be set on a parameter that
                // was read without metadata instead of failing on null.
                if (Metadata == null)
                    Metadata = new Metadata();

                Metadata.Description = value;
            }
        }

        public string DisplayName
        {
            get => Metadata?.DisplayName;
            set
            {
                if (Metadata == null)
                    Metadata = new Metadata();

                Metadata.DisplayName = value;
            }
        }

        public string Name { get; internal set; }
        public int SmartObjectMethodID { get; internal set; }
        public RequiredType Required { get; internal set; }

        public IEnumerable<ServiceKey> ServiceKeys
        {
            get => Metadata?.ServiceKeyCollection;
            internal set
            {
                if (Metadata == null)
                    Metadata = new Metadata();

                // Assigning null leaves an empty key list, because ReplaceServiceKeys treats null
                // as no keys.
                Metadata.ReplaceServiceKeys(value);
            }
        }

        public SmartObjectDataType Type { get; internal set; }
        internal Metadata Metadata { get; set; }

        public bool Equals(SmartObjectMethodParameter other) 
        {
            // Display text and keys are compared through the properties, not the Metadata object.
            // A parameter with no Metadata therefore equals one whose Metadata has nothing set,
            // since both yield null for all three.
            return other != null && 
                Name == other.Name && 
                Type == other.Type &&
                Required == other.Required && 
                DefaultValue == other.DefaultValue &&
                DisplayName == other.DisplayName && 
                Description == other.Description &&
                ServiceKeys.SequenceEqualWithNullCheck(other.ServiceKeys);
        }

        public override bool Equals(object other)
        {
            return Equals(other as SmartObjectMethodParameter);
        }

        public int GetCheckSum()
        {
            return 17
                .Hash(Name)
                .Hash(Type)
                .Hash(Required)
                .Hash(DefaultValue)
                .CheckSum(Metadata);
        }

        public override int GetHashCode()
        {
            // Hashes the name alone; Equals also requires the names to match, so equal parameters
            // always share a hash.
            return 17.Hash(Name);
        }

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
                        case "name":
                            Name = reader.Value;
                            break;
                        case "type":
                            Type = EnumLookupCache<SmartObjectDataType>.Parse(reader.Value);
                            break;
                        case "required":
                            SetRequired(reader.Value);
                            break;
                    }
                } while (reader.MoveToNextAttribute());

                // Returns the reader from the last attribute to the element, so the name and
                // emptiness checks below see the element itself.
                reader.MoveToElement();
            }

            var endElementName = reader.Name;
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != endElementName)
            {
                switch (reader.Name)
                {
                    case "metadata":
                        Metadata = reader.ReadObject<Metadata>();
                        break;
                    case "defaultvalue":
                        // Consumes the whole defaultvalue element, so the loop goes on at the next
                        // sibling.
                        DefaultValue = reader.ReadElementContentAsString();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        internal void Parse(IDataReader dataReader)
        {
            // A null ID column becomes 0.
            SmartObjectMethodID = dataReader.GetInt32(nameof(SmartObjectMethodID)).GetValueOrDefault();
            Name = dataReader.GetString("Name");

            Metadata = new Metadata();
            Metadata.Parse(dataReader);

            // The Required column goes through the same conversion as the XML required attribute.
            SetRequired(dataReader.GetString("Required"));
            Type = EnumLookupCache<SmartObjectDataType>.Parse(dataReader.GetString("Type"));
            DefaultValue = dataReader.GetString("DefaultValue");
        }

        private void SetRequired(string value)
        {
            // bool.TryParse ignores case and surrounding spaces, so "True" gives Required and "
            // false " gives Optional. Any other text is passed to the RequiredType lookup, and if
            // that also fails, Required keeps its previous value.
            if (bool.TryParse(value, out var required))
                Required = required ? RequiredType.Required : RequiredType.Optional;
            else if (EnumLookupCache<RequiredType>.TryParse(value, out var requiredType))
                Required = requiredType;
        }
    }
}
