/*
 * Holds an XPath as a path attribute plus the element's text, reads both from XML in ReadXml, and
 * compares instances by both values.
 */
using System;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;
using System.Xml;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class XPath : IBaseXmlSerializable, IEquatable<XPath>, ICheckSum
    {
        public string Data { get; internal set; }

        public string Path { get; internal set; }


        public bool Equals(XPath other)
        {
            if (other == null)
            {
                return false;
            }
            return Data == other.Data && Path == other.Path;
        }

        public override bool Equals(object other) => Equals(other as XPath);

        /// <summary>
        /// Path is hashed before Data, so swapping the two values changes the result; when both are
        /// null the checksum is 17 * 31 * 31 = 16337.
        /// </summary>
        public int GetCheckSum() => 17.Hash(Path).Hash(Data);

        public override int GetHashCode() => GetCheckSum();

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
                        case "path":
                            Path = reader.Value;
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            // An empty element leaves Data null because it has no content and no end tag.
            var isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement)
            {
                return;
            }
            // ReadContentAsString stops at the first child element, so the element must hold only
            // text or ReadEndElement will throw.
            Data = reader.ReadContentAsString();
            reader.ReadEndElement();
        }
    }
}
