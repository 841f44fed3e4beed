/*
 * Serialises a service object method parameter that can carry mappings, an XML schema and a sample
 * XML document. ReadXml expects a "parameter" element whose children come in a fixed order:
 * metadata, mappings, an optional schema, an optional xmldocument and optional xpaths. WriteXml
 * emits the same order and writes the optional parts only when they hold data. The mapping
 * collection is created with this parameter as its parent, and the XmlDocument property creates
 * its document the first time it is read.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SourceCode.Runtime.Services.SmartObjects
{
    internal class XmlServiceObjectMethodParameter : ServiceObjectMethodParameter
    {
        #region Variables
        /// <summary>
        /// Created in the constructor with this parameter as its parent. It is read and written
        /// through its own ReadXml and WriteXml.
        /// </summary>
        private MappingCollection _mappings;
        private XmlSchema _schema;
        /// <summary>
        /// Filled lazily by the XmlDocument getter. WriteXml reads the field directly, so a
        /// document that was never touched is not written.
        /// </summary>
        private XmlDocument _xmlDocument;
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public XmlServiceObjectMethodParameter()
        {
            // Passing this selects the MappingCollection constructor overload for method
            // parameters.
            _mappings = new MappingCollection(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Mappings for the parameter.
        /// </summary>
        public MappingCollection Mappings
        {
            get { return _mappings; }
            protected set { _mappings = value; }
        }

        /// <summary>
        /// XML Schema for the parameter.
        /// </summary>
        public XmlSchema Schema
        {
            get { return _schema; }
            internal set { _schema = value; }
        }

        /// <summary>
        /// XML Document for the parameter.
        /// </summary>
        public XmlDocument XmlDocument
        {
            get
            {
                // Gives callers an empty document before one is read. An empty document has no
                // DocumentElement, so WriteXml still skips it.
                if (_xmlDocument == null)
                {
                    _xmlDocument = new XmlDocument();
                }
                return _xmlDocument;
            }
            internal set { _xmlDocument = value; }
        }
        #endregion

        #region ReadXml
        /// <summary>
        /// Xml reading method.
        /// </summary>
        /// <param name="reader">XmlTextReader object</param>
        public override void ReadXml(XmlTextReader reader)
        {
            // Any other node leaves the reader where it is and the parameter unchanged.
            if (reader.IsStartElement("parameter"))
            {
                if (!reader.IsEmptyElement)
                {
                    #region Attributes
                    Name = reader.GetAttribute("name");
                    // The case-insensitive parse accepts the lowercase name WriteXml writes. A
                    // missing or unknown "sotype" attribute throws.
                    Type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), reader.GetAttribute("sotype"), true);
                    ServicePropertyType = reader.GetAttribute("type");
                    reader.ReadStartElement("parameter");
                    #endregion

                    //it is important to read in the right order!
                    #region metadata
                    Metadata.ReadXml(reader);
                    #endregion
                    #region mapping
                    // Mappings are read right after metadata. Reading them out of order would
                    // leave the reader on the wrong element for the schema check below.
                    Mappings.ReadXml(reader);
                    #endregion
                    #region schema
                    // The schema may come wrapped in a "schema" element, as WriteXml writes it, or
                    // bare. The flag records whether a wrapper end tag must be consumed
                    // afterwards.
                    bool isNamedSchema = false;
                    if (reader.IsStartElement("schema"))
                    {
                        //<schema>
                        isNamedSchema = true;
                        reader.ReadStartElement("schema");
                    }
                    // IsStartElement compares the qualified name, so only the xs and xsd prefixes
                    // are recognised.
                    if (reader.IsStartElement("xs:schema") || reader.IsStartElement("xsd:schema"))
                    {
                        //<xsd:schema>
                        XmlSerializer xss = new XmlSerializer(typeof(XmlSchema));
                        Schema = new XmlSchema();
                        // The serializer consumes the whole schema element and leaves the reader
                        // just after it.
                        Schema = (XmlSchema)xss.Deserialize(reader);
                    }
                    if (isNamedSchema)
                    {
                        reader.ReadEndElement();//</schema>
                    }
                    #endregion
                    #region xmldocument
                    // Unlike the schema, the document is only read when it is wrapped in
                    // "xmldocument". The single element inside is deserialised as the document.
                    bool isXmlDocument = false;
                    if (reader.IsStartElement("xmldocument"))
                    {
                        //<xmldocument>
                        isXmlDocument = true;
                        reader.ReadStartElement("xmldocument");
                    }
                    if (isXmlDocument)
                    {
                        //<NewDataSet>
                        XmlSerializer xds = new XmlSerializer(typeof(XmlDocument));
                        XmlDocument = new XmlDocument();
                        // Replaces any existing document, including one the getter created lazily.
                        XmlDocument = (XmlDocument)xds.Deserialize(reader);
                    }
                    if (isXmlDocument)
                    {
                        reader.ReadEndElement();//</xmldocument>
                    }
                    #endregion
                    #region xpaths
                    if (reader.IsStartElement("xpaths"))
                    {
                        reader.Skip(); //no longer used..
                    }
                    #endregion
                    reader.ReadEndElement();
                    return;
                }
                else
                {
                    // Skip moves past the empty element, so the caller continues at the next node.
                    reader.Skip();
                }
            }
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Xml writing method
        /// </summary>
        /// <param name="writer">XmlTextWriter object</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("parameter");
            #region Attributes
            writer.WriteAttributeString("name", Name);
            // Lowercased, to match the case-insensitive parse in ReadXml.
            writer.WriteAttributeString("sotype", Type.ToString().ToLower());
            writer.WriteAttributeString("type", ServicePropertyType);
            #endregion

            #region metadata
            Metadata.WriteXml(writer);
            #endregion

            #region mappings
            // The mappings element is omitted when there are none. The schema and document are
            // written only when present.
            if (Mappings.Count > 0)
            {
                Mappings.WriteXml(writer);
            }
            #endregion

            #region schema
            if (_schema != null)
            {
                writer.WriteStartElement("schema");
                // The schema is written inside a "schema" wrapper, which is the form ReadXml
                // checks for first.
                _schema.Write(writer);
                writer.WriteEndElement();
            }
            #endregion

            #region xmldocument
            // Testing the field avoids the getter's lazy creation. A document without a root
            // element has nothing to write.
            if (_xmlDocument != null && _xmlDocument.DocumentElement != null)
            {
                writer.WriteStartElement("xmldocument");
                // Only the root element goes inside the wrapper, matching the single element
                // ReadXml deserialises.
                _xmlDocument.DocumentElement.WriteTo(writer);
                writer.WriteEndElement();
            }
            #endregion

            // Closes "parameter".
            writer.WriteEndElement();
        }
        #endregion
    }
}
