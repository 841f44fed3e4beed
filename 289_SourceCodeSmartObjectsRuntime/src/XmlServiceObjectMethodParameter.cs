/*
 * Extends the service-object method parameter for XML-typed values. Besides the name, types,
 * metadata and a mapping collection, it reads an optional XML schema and an optional XML document
 * from the parameter body. The reader is first passed through XMLHelper.EnsureSecureXmlTextReader,
 * and all reading uses the reader it returns. The body order is fixed: metadata, mappings, schema,
 * xmldocument, then an optional xpaths element that is passed over.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.ServiceBrokerStore;

namespace SourceCode.SmartObjects.Runtime
{
    public class XmlServiceObjectMethodParameter : ServiceObjectMethodParameter
    {
        #region Fields

        private MappingCollection _mappings;
        private XmlSchema _schema;
        /// <summary>
        /// Created on the first read of XmlDocument, so the getter does not return null.
        /// </summary>
        private XmlDocument _xmlDocument;

        #endregion

        internal XmlServiceObjectMethodParameter()
        {
            _mappings = new MappingCollection(this);
        }

        #region Properties

        public MappingCollection Mappings { get => _mappings; protected set => _mappings = value; }

        public XmlSchema Schema { get => _schema; internal set => _schema = value; }

        public XmlDocument XmlDocument
        {
            get
            {
                if (_xmlDocument == null)
                {
                    _xmlDocument = new XmlDocument();
                }

                return _xmlDocument;
            }
            internal set => _xmlDocument = value;
        }

        #endregion

        public override void ReadXml(XmlTextReader reader)
        {
            reader = XMLHelper.EnsureSecureXmlTextReader(reader);

            if (!reader.IsStartElement("parameter"))
            {
                return;
            }

            // A self-closing parameter is skipped before any attribute is read, so Name and the
            // types stay unset.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            Name = reader.GetAttribute("name");
            // Unlike the base reader, sotype is required here, and a missing or unknown value
            // throws. isrequired is not read, so IsRequired keeps its default of true.
            Type = (SmartObjectDataType)System.Enum.Parse(typeof(SmartObjectDataType), reader.GetAttribute("sotype"), true);
            ServicePropertyType = reader.GetAttribute("type");

            reader.ReadStartElement("parameter");
            Metadata.ReadXml(reader);
            Mappings.ReadXml(reader);

            var flag = false;
            // The <schema> wrapper is optional; flag records whether it was opened, so its end tag
            // is read only in that case.
            if (reader.IsStartElement("schema"))
            {
                flag = true;
                reader.ReadStartElement("schema");
            }

            // Matching is on the literal prefixed name, so only a schema element with the xs or
            // xsd prefix is deserialized.
            if (reader.IsStartElement("xs:schema") || reader.IsStartElement("xsd:schema"))
            {
                var serializer = new XmlSerializer(typeof(XmlSchema));
                Schema = new XmlSchema();
                Schema = (XmlSchema)serializer.Deserialize(reader);
            }

            // Cleanup 
            if (flag)
            {
                reader.ReadEndElement();
            }

            var flag2 = false;
            if (reader.IsStartElement("xmldocument"))
            {
                flag2 = true;
                reader.ReadStartElement("xmldocument");
            }

            if (flag2)
            {
                // Deserializes the content inside <xmldocument> with XmlSerializer, replacing the
                // document the getter would create lazily.
                var serializer = new XmlSerializer(typeof(XmlDocument));
                XmlDocument = new XmlDocument();
                XmlDocument = (XmlDocument)serializer.Deserialize(reader);
            }

            // Cleanup 
            if (flag2)
            {
                reader.ReadEndElement();
            }

            if (reader.IsStartElement("xpaths"))
            {
                // The xpaths content is not stored.
                reader.Skip();
            }

            reader.ReadEndElement();
        }
    }
}
