/*
 * A name/value pair stored as a struct, loadable from XML and compared on both parts. ReadXml
 * takes Name from the name attribute and Value from the element content. Being a struct, ReadXml
 * changes only the instance it is called on; a copy made before the call keeps the old values.
 */
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using System;
using System.Xml;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public struct ServiceKey : IBaseXmlSerializable, IEquatable<ServiceKey>, ICheckSum
    {
        public ServiceKey(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Value
        /// </summary>
        public string Value { get; internal set; }

        public bool Equals(ServiceKey other)
        {
            return Name == other.Name && Value == other.Value;
        }

        public override bool Equals(object other)
        {
            // A boxed ServiceKey compares by Name and Value, and any other type gives false.
            return other is ServiceKey && Equals((ServiceKey)other);
        }

        /// <summary>
        /// CheckSum
        /// </summary>
        public int GetCheckSum()
        {
            return 17
                .Hash(Name)
                .Hash(Value);
        }

        /// <summary>
        /// Hashes Name only, unlike GetCheckSum. Keys that are equal by Equals share a Name, so
        /// they still hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return 17
                .Hash(Name);
        }

        /// <summary>
        /// Read Xml
        /// </summary>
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
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            var elementName = reader.Name;
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
            {
                // MoveToContent skips whitespace and comments. Text, CDATA or entity content is
                // read as a string, and a child element is kept as its full outer XML. If several
                // such nodes follow, the last one read sets Value.
                reader.MoveToContent();
                if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA || reader.NodeType == XmlNodeType.EntityReference)
                    Value = reader.ReadContentAsString();
                else if (reader.NodeType == XmlNodeType.Element)
                    Value = reader.ReadOuterXml();
            }
            reader.ReadEndElement();
        }
    }
}
