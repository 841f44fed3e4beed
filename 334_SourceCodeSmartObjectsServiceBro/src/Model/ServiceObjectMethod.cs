/*
 * Describes one method of a service object: its name, class, method type, parameters, and the
 * property names it takes as input, returns and requires. Display text and service keys are
 * delegated to a Metadata instance. It is filled either from XML, where name, type and class come
 * from attributes and the rest from child elements, or from a data row whose property lists are
 * stored as XML strings. Equality, checksum and hash code all cover the same set of fields.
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
    public class ServiceObjectMethod : IEquatable<ServiceObjectMethod>, IBaseXmlSerializable, ICheckSum
    {
        public string Class { get; internal set; }
        /// <summary>
        /// Display text and keys are read through Metadata and are null until a metadata element or
        /// a row has been read.
        /// </summary>
        public string Description => Metadata?.Description;
        public string DisplayName => Metadata?.DisplayName;
        public ICollection<string> InputProperties { get; internal set; }
        public string Name { get; internal set; }
        public IList<ServiceObjectMethodParameter> Parameters { get; internal set; }
        public ICollection<string> RequiredProperties { get; internal set; }
        public ICollection<string> ReturnProperties { get; internal set; }
        public IEnumerable<ServiceKey> ServiceKeys => Metadata?.ServiceKeyCollection;
        public MethodType Type { get; internal set; }
        internal Metadata Metadata { get; set; }

        public bool Equals(ServiceObjectMethod other)
        {
            // Metadata is part of equality, so two methods that differ only in display text or
            // service keys are unequal.
            return other != null
                   && Name == other.Name
                   && Metadata.EqualsWithNullCheck(other.Metadata)
                   && Class == other.Class
                   && Type == other.Type
                   && InputProperties.SequenceEqualWithNullCheck(other.InputProperties)
                   && ReturnProperties.SequenceEqualWithNullCheck(other.ReturnProperties)
                   && RequiredProperties.SequenceEqualWithNullCheck(other.RequiredProperties)
                   && Parameters.SequenceEqualWithNullCheck(other.Parameters);
        }

        public override bool Equals(object other)
        {
            return Equals(other as ServiceObjectMethod);
        }

        public int GetCheckSum()
        {
            // The start value 17 is folded through each field in turn. Because the result depends
            // on the order of the chain, reordering it changes the value produced for the same
            // data.
            return 17
                .Hash(Name)
                .CheckSum(Metadata)
                .Hash(Class)
                .Hash(Type)
                .HashEnumerable(InputProperties)
                .HashEnumerable(ReturnProperties)
                .HashEnumerable(RequiredProperties)
                .CheckSumEnumerable(Parameters);
        }

        /// <summary>
        /// Hashes the same fields that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            // Since the hash reuses the checksum, it changes whenever any compared field changes.
            // An instance should therefore not be altered while it is held in a hash-based
            // collection.
            return GetCheckSum();
        }

        public void ReadXml(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));
            if (reader.HasAttributes)
            {
                // Attributes are read before the element's content, and attribute names not listed
                // in the switch are ignored.
                reader.MoveToFirstAttribute();

                do
                {
                    switch (reader.Name)
                    {
                        case "name":
                            Name = reader.Value;
                            break;
                        case "type":
                            Type = EnumLookupCache<MethodType>.Parse(reader.Value);
                            break;
                        case "class":
                            Class = reader.Value;
                            break;
                    }
                } while (reader.MoveToNextAttribute());

                // Moves the reader from the last attribute back to the element node. Without this,
                // Name and IsEmptyElement below would describe an attribute, and the loop would
                // look for the wrong end tag.
                reader.MoveToElement();
            }

            var endElementName = reader.Name;
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            // Child elements may come in any order, and a repeated element overwrites the earlier
            // result. Required properties sit one level deeper, inside the validation element.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != endElementName)
            {
                switch (reader.Name)
                {
                    case "metadata":
                        Metadata = reader.ReadObject<Metadata>();
                        break;
                    case "validation":
                        ReadValidation(reader);
                        break;
                    case "parameters":
                        Parameters = reader.ReadCollection<ServiceObjectMethodParameter>("parameter");
                        break;
                    case "input":
                        InputProperties = reader.ReadNameCollection("property");
                        break;
                    case "return":
                        ReturnProperties = reader.ReadNameCollection("property");
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Only requiredproperties is taken from the validation element; its other children are
        /// skipped.
        /// </summary>
        private void ReadValidation(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));
            var endElementName = reader.Name;
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != endElementName)
            {
                switch (reader.Name)
                {
                    case "requiredproperties":
                        RequiredProperties = reader.ReadNameCollection("property");
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Builds the method from a single data row, where the input, return and required property
        /// names each come from their own XML column.
        /// </summary>
        internal void Parse(IDataReader dataReader)
        {
            Name = dataReader.GetString("Name");

            // Metadata reads its own columns from the same row, so the row must also carry
            // DisplayName, Description and ServiceKeysXML.
            Metadata = new Metadata();
            Metadata.Parse(dataReader);

            Class = dataReader.GetString("Class");
            Type = EnumLookupCache<MethodType>.Parse(dataReader.GetString("Type"));
            XmlHelper.FromXml(xmlReader => { InputProperties = xmlReader.ReadNameCollection("property"); }, dataReader.GetString("InputXML"));
            XmlHelper.FromXml(xmlReader => { ReturnProperties = xmlReader.ReadNameCollection("property"); }, dataReader.GetString("ReturnXML"));
            XmlHelper.FromXml(xmlReader => { RequiredProperties = xmlReader.ReadNameCollection("property"); }, dataReader.GetString("RequiredXML"));

            // The row holds no parameters, so the list starts empty rather than null.
            Parameters = new List<ServiceObjectMethodParameter>();
        }
    }
}
