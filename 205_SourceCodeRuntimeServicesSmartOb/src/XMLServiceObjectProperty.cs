/*
 * Serialises a service object property that can carry mappings, an XML schema and a sample XML
 * document. ReadXml reads the name and, when present, the sotype and type attributes. It then
 * reads an optional metadata element and loops over the remaining children until it reaches the
 * property end tag. WriteXml writes the attributes and metadata, then writes mappings, schema and
 * document only when they have content. HasMapping is derived from the mapping count, and the
 * XmlDocument property creates its document the first time it is read.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// XML SO Property
    /// </summary>
    public class XmlServiceObjectProperty : ServiceObjectProperty
    {
        #region Variables
        /// <summary>
        /// Created in the constructor with this property as its parent and never reassigned, so the
        /// same collection instance stays for the object's lifetime.
        /// </summary>
        private MappingCollection _mappings;

        /// <summary>
        /// Null until it is read, set, or first fetched through the getter. WriteXml tests this
        /// field, so an untouched document is not written.
        /// </summary>
        private XmlDocument _xmlDocument;
        private XmlSchema _xmlSchema;
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public XmlServiceObjectProperty()
        {
            // Passing this selects the MappingCollection constructor overload for properties.
            _mappings = new MappingCollection(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Smartobject property has mapping
        /// </summary>
        public override bool HasMapping
        {
            // True as soon as one mapping exists; for example, a property read with a single
            // mapping reports true.
            get { return (Mappings.Count > 0); }
        }

        /// <summary>
        /// Smartobject property mappings
        /// </summary>
        public MappingCollection Mappings
        {
            get { return _mappings; }
        }

        /// <summary>
        /// Smartobject property schema
        /// </summary>
        public XmlSchema Schema
        {
            get { return _xmlSchema; }
            internal set { _xmlSchema = value; }

        }

        /// <summary>
        /// Smartobject property xml document
        /// </summary>
        public XmlDocument XmlDocument
        {
            get
            {
                // Gives callers an empty document before one is read. Setting the property to null
                // makes the next get create a fresh one.
                if (_xmlDocument == null)
                {
                    _xmlDocument = new XmlDocument();
                }
                return _xmlDocument;
            }
            // A public setter: callers can replace the document directly.
            set { _xmlDocument = value; }
        }
        #endregion

        #region ReadXml
        /// <summary>
        /// Xml reading method
        /// </summary>
        /// <param name="reader">XmlTextReader object</param>
        public override void ReadXml(XmlTextReader reader)
        {
            // Any other node leaves the reader where it is and the property unchanged.
            if (reader.IsStartElement("property"))
            {
                #region Attributes
                Name = reader.GetAttribute("name");
                // A missing sotype or type attribute keeps the current value instead of throwing.
                // An sotype that is present but unknown still throws from the case-insensitive
                // parse.
                if (reader.GetAttribute("sotype") != null) Type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), reader.GetAttribute("sotype"), true);
                if (reader.GetAttribute("type") != null) ServicePropertyType = reader.GetAttribute("type");
                #endregion

                // The attributes are read before this check, so an empty <property .../> still
                // sets them before it is skipped.
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("property");//<property>
                    //it is important to read in the right order!
                    #region metadata
                    if (reader.IsStartElement("metadata"))
                    {
                        // Metadata is optional and is only looked for as the first child.
                        Metadata.ReadXml(reader);
                    }
                    #endregion
                    #region mapping
                    // The loop runs until the reader reaches the property end tag. Each pass
                    // consumes the optional mappings, schema, document, xpaths and value elements
                    // in that order. A pass that consumes nothing throws instead of looping.
                    while (reader.Name != "property")
                    {
                        // Line and column together give the reader's position in the text. A pass
                        // counts as stuck only when both are unchanged.
                        int startPosition = reader.LinePosition;
                        int startNumber = reader.LineNumber;
                        // Mappings come first in each pass, so a mappings element that follows a
                        // schema is picked up on the next pass.
                        Mappings.ReadXml(reader);
                        #region schema
                        bool isNamedSchema = false;
                        // The flag records whether a "schema" wrapper was opened, so that its end
                        // tag is consumed after the schema itself.
                        if (reader.IsStartElement("schema"))
                        {
                            //<schema>
                            isNamedSchema = true;
                            reader.ReadStartElement("schema");
                        }

                        // IsStartElement compares the qualified name, so only the xs and xsd
                        // prefixes are recognised.
                        if (reader.IsStartElement("xs:schema") || reader.IsStartElement("xsd:schema"))
                        {
                            //<xsd:schema>
                            XmlSerializer xss = new XmlSerializer(typeof(XmlSchema));
                            Schema = new XmlSchema();
                            // The serializer consumes the whole schema element and leaves the
                            // reader just after it.
                            Schema = (XmlSchema)xss.Deserialize(reader);
                        }
                        if (isNamedSchema)
                        {
                            reader.ReadEndElement();//</schema>
                        }
                        #endregion
                        #region xmldocument
                        bool isXmlDocument = false;
                        // The document is only read when it is wrapped in "xmldocument". Its
                        // single inner element becomes the document.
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
                            // Replaces any existing document, including one the getter created
                            // lazily.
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

                        // A "value" element is discarded. WriteXml writes no value, so it does not
                        // survive a read and write.
                        if (reader.IsStartElement("value"))
                        {
                            reader.Skip();
                        }

                        // A child that none of the steps above consumes leaves the position
                        // unchanged. This check then throws, with the type name in the message.
                        if (startPosition == reader.LinePosition && startNumber == reader.LineNumber)
                        {
                            throw new Exception(string.Format("Error intenal loop: {0}", GetType().ToString()));
                        }
                    }

                    #endregion
                    // The loop only exits with the reader on the "property" end tag, which this
                    // call consumes.
                    reader.ReadEndElement(); //</property>
                }
                else
                {
                    // Skips the empty element after its attributes have been read.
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
            writer.WriteStartElement("property");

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
            // When there are no mappings the element is left out and HasMapping stays false on the
            // next read.
            if (Mappings.Count > 0)
            {
                Mappings.WriteXml(writer);
            }
            #endregion

            #region schema
            if (_xmlSchema != null)
            {
                // The schema is written inside a "schema" wrapper, which is the form ReadXml
                // checks for first.
                writer.WriteStartElement("schema");
                _xmlSchema.Write(writer);
                writer.WriteEndElement();
            }
            #endregion

            #region xmldocument
            // Testing the field avoids the getter's lazy creation. A document without a root
            // element has nothing to write.
            if (_xmlDocument != null && _xmlDocument.DocumentElement != null)
            {
                writer.WriteStartElement("xmldocument");
                // Only the root element goes inside the wrapper, matching what ReadXml
                // deserialises.
                _xmlDocument.DocumentElement.WriteTo(writer);
                writer.WriteEndElement();
            }
            #endregion

            writer.WriteEndElement();
        }
        #endregion
    }
}
