/*
 * Holds a set of schema and WSDL strings, loads them from XML and compares them by value. ReadXml
 * takes the xsd and xsi namespace declarations from the outer element's attributes and the other
 * five values from child elements, skipping unknown children. Equals, GetCheckSum and GetHashCode
 * cover the same seven values. Clone copies each property into a new instance for internal use.
 */
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using System;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class MetadataSchemas : IBaseXmlSerializable, IEquatable<MetadataSchemas>, ICheckSum
    {
        ///<summary>
        /// StreamBytes
        ///</summary>
        public string StreamBytes { get; internal set; }

        ///<summary>
        /// SerializedSchemas
        ///</summary>
        public string SerializedSchemas { get; internal set; }

        ///<summary>
        /// ImportedWSDLBytesList
        ///</summary>
        public List<string> ImportedWSDLBytesList { get; internal set; }

        ///<summary>
        /// WsdlBase64
        ///</summary>
        public string WsdlBase64 { get; internal set; }

        ///<summary>
        /// ImportedWSDLBase64ListSerialized
        ///</summary>
        public string ImportedWSDLBase64ListSerialized { get; internal set; }

        ///<summary>
        /// XmlSchemaDefinition
        ///</summary>
        public string XmlSchemaDefinition { get; internal set; }

        ///<summary>
        /// xmlns:xsi
        ///</summary>
        public string XmlSchemaInstance { get; internal set; }

        ///<summary>
        /// Equals
        ///</summary>
        public bool Equals(MetadataSchemas other)
        {
            // A null argument is never equal. This includes any non-MetadataSchemas object passed
            // through the object overload, which arrives here as null.
            if (other == null)
                return false;

            // The list goes through SequenceEqualWithNullCheck because two distinct lists with
            // matching items are different references. The strings use ordinal == comparison.
            return ImportedWSDLBytesList.SequenceEqualWithNullCheck(other.ImportedWSDLBytesList) && SerializedSchemas == other.SerializedSchemas && StreamBytes == other.StreamBytes && WsdlBase64 == other.WsdlBase64 && ImportedWSDLBase64ListSerialized == other.ImportedWSDLBase64ListSerialized && XmlSchemaDefinition == other.XmlSchemaDefinition && XmlSchemaInstance == other.XmlSchemaInstance;
        }

        ///<summary>
        /// Equals
        ///</summary>
        public override bool Equals(object other)
        {
            return Equals(other as MetadataSchemas);
        }

        ///<summary>
        /// CheckSum
        ///</summary>
        public int GetCheckSum()
        {
            // Starts from 17 and folds in each value in a fixed order. Reordering the chain
            // changes the result.
            return
                17
                .HashEnumerable(ImportedWSDLBytesList)
                .Hash(SerializedSchemas)
                .Hash(StreamBytes)
                .Hash(WsdlBase64)
                .Hash(ImportedWSDLBase64ListSerialized)
                .Hash(XmlSchemaDefinition)
                .Hash(XmlSchemaInstance);
        }

        ///<summary>
        /// GetHashCode
        ///</summary>
        public override int GetHashCode()
        {
            // Reuses the checksum, so the hash covers the same values Equals compares.
            return GetCheckSum();
        }

        /// <summary>
        /// Read Xml
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));

            // Only the two namespace declarations are kept, and other attributes are ignored.
            // MoveToElement returns the reader to the element node, which ReadStartElement below
            // needs.
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "xmlns:xsd":
                            XmlSchemaDefinition = reader.Value;
                            break;
                        case "xmlns:xsi":
                            XmlSchemaInstance = reader.Value;
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            // The name is captured so the loop can stop at this element's own end tag.
            // IsEmptyElement must be read before ReadStartElement moves past the node. A
            // self-closing element has no end tag, so returning early avoids consuming a parent's
            // end tag.
            var elementName = reader.Name;
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }

            // Each case moves the reader past its child, and default skips unknown children, so
            // every pass makes progress.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
            {
                switch (reader.Name)
                {
                    case "SerializedSchemas":
                        SerializedSchemas = reader.ReadElementString();
                        break;
                    case "ImportedWSDLBytesList":
                        {
                            // An empty list element leaves ImportedWSDLBytesList as it was,
                            // possibly null, instead of setting an empty list.
                            var isEmptyList = reader.IsEmptyElement;
                            reader.ReadStartElement();
                            if (isEmptyList)
                                break;

                            ImportedWSDLBytesList = new List<string>();

                            // Stops at the first end tag, which is the list's own once its
                            // children are consumed. Only base64Binary children are kept.
                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                if (reader.Name == "base64Binary")
                                    ImportedWSDLBytesList.Add(reader.ReadElementString());
                                else
                                    reader.Skip();
                            }
                            reader.ReadEndElement();
                            break;
                        }
                    case "StreamBytes":
                        StreamBytes = reader.ReadElementString();
                        break;
                    case "WsdlBase64":
                        WsdlBase64 = reader.ReadElementString();
                        break;
                    case "ImportedWSDLBase64ListSerialized":
                        ImportedWSDLBase64ListSerialized = reader.ReadElementString();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            // Consumes this element's end tag, so the caller resumes at the next sibling.
            reader.ReadEndElement();
        }

        ///<summary>
        /// Clone
        ///</summary>
        internal MetadataSchemas Clone()
        {
            // The list reference is shared with the original, so changes to its items show in both
            // instances.
            return new MetadataSchemas
            {
                ImportedWSDLBytesList = ImportedWSDLBytesList,
                SerializedSchemas = SerializedSchemas,
                StreamBytes = StreamBytes,
                WsdlBase64 = WsdlBase64,
                ImportedWSDLBase64ListSerialized = ImportedWSDLBase64ListSerialized,
                XmlSchemaDefinition = XmlSchemaDefinition,
                XmlSchemaInstance = XmlSchemaInstance
            };
        }
    }
}
