/*
 * Holds how one value is mapped: from a property, a parameter, a literal value or a system value,
 * plus an XPath when the owner is an XML service object property or method parameter. ReadXml
 * parses a "mapping" element whose type attribute selects the kind. It stores the source name or
 * literal text in Name, then reads an optional "xpath" child. WriteXml writes the type attribute
 * in lower case and the matching source child, and writes the xpath element only for those two
 * container types.
 */
#region

using System;
using System.Xml;

#endregion

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class Mapping : ContainerXmlTextSerializable
    {
        #region Fields (3)

        /// <summary>
        /// Parsed from the type attribute; it decides which source element WriteXml emits.
        /// </summary>
        private PropertyMappingType _mappingType;
        private XmlMappingType _xmlMappingType;
        /// <summary>
        /// Empty by default; filled from the text of the xpath element.
        /// </summary>
        private string _xPath = String.Empty;

        #endregion Fields

        #region Constructors (1)

        public Mapping()
        {
        }

        #endregion Constructors

        #region Properties (4)
        public PropertyMappingType MappingType
        {
            get { return _mappingType; }
            internal set { _mappingType = value; }
        }

        public XmlMappingType XmlMappingType
        {
            get { return _xmlMappingType; }
            set { _xmlMappingType = value; }
        }


        /// <summary>
        /// Null when the container is not an XmlServiceObjectProperty, including when it is an
        /// XmlServiceObjectMethodParameter.
        /// </summary>
        public XmlServiceObjectProperty XmlServiceObjectProperty
        {
            get { return Container as XmlServiceObjectProperty; }
        }

        public String XPath
        {
            get { return _xPath; }
            set { _xPath = value; }
        }

        #endregion Properties

        #region Methods (2)

        // Public Methods (2) 

        public override void ReadXml(XmlTextReader reader)
        {
            // Reads nothing unless positioned on a "mapping" start tag; an empty mapping element
            // is skipped, leaving MappingType and Name unchanged.
            if (reader.IsStartElement("mapping"))
            {
                if (!reader.IsEmptyElement)
                {
                    // Case-insensitive parse of the type attribute, so the lower-case text from
                    // WriteXml round-trips.
                    MappingType =
                        (PropertyMappingType)
                        Enum.Parse(typeof (PropertyMappingType), reader.GetAttribute("type"), true);
                    reader.ReadStartElement("mapping");
                    if (reader.IsStartElement("property"))
                    {
                        // For property and parameter mappings, Name holds the referenced name from
                        // the attribute rather than element text.
                        Name = reader.GetAttribute("name");
                        reader.Skip();
                    }
                    else if (reader.IsStartElement("parameter"))
                    {
                        Name = reader.GetAttribute("name");
                        reader.Skip();
                    }
                    else if (reader.IsStartElement("value"))
                    {
                        // ReadElementString leaves the reader past the element; the Skip that
                        // follows is avoided when the reader already sits on the closing
                        // "mapping" or on "xpath".
                        Name = reader.ReadElementString();
                        if (reader.Name != "mapping" && reader.Name != "xpath")
                        {
                            reader.Skip();
                        }
                    }
                    else if (reader.IsStartElement("system"))
                    {
                        // System mappings store their element text in Name the same way value
                        // mappings do.
                        Name = reader.ReadElementString();
                        if (reader.Name != "mapping" && reader.Name != "xpath")
                        {
                            reader.Skip();
                        }
                    }

                    // The xpath child is optional and follows whichever source element was read.
                    if (reader.IsStartElement("xpath"))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            // When the attribute is absent or empty, XmlMappingType keeps its
                            // earlier value.
                            string xmlMappingType = reader.GetAttribute("xmlmappingtype");
                            if (!String.IsNullOrEmpty(xmlMappingType))
                            {
                                XmlMappingType =
                                    (XmlMappingType) Enum.Parse(typeof (XmlMappingType), xmlMappingType, true);
                            }
                            reader.ReadStartElement("xpath");
                            // Reads the text content of xpath as the expression; ReadEndElement
                            // then consumes its closing tag.
                            XPath = reader.ReadContentAsString();
                            reader.ReadEndElement();
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                    // Consumes the closing mapping tag.
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("mapping");
            writer.WriteAttributeString("type", MappingType.ToString().ToLower());

            // Only these four kinds write a source element; any other MappingType writes just the
            // type attribute and the optional xpath.
            switch (MappingType)
            {
                case PropertyMappingType.Property:
                    writer.WriteStartElement("property");
                    writer.WriteAttributeString("name", Name);
                    writer.WriteEndElement();
                    break;
                case PropertyMappingType.Value:
                    writer.WriteElementString("value", Name);
                    break;
                case PropertyMappingType.System:
                    // A system mapping writes its Name inside a "value" element, while the type
                    // attribute still reads "system".
                    writer.WriteElementString("value", Name);
                    break;
                case PropertyMappingType.Parameter:
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("name", Name);
                    writer.WriteEndElement();
                    break;
            }

            // XPath details are written only for these two container types, and they are written
            // even when XPath is empty.
            if (Container is XmlServiceObjectProperty || Container is XmlServiceObjectMethodParameter)
            {
                writer.WriteStartElement("xpath");
                writer.WriteAttributeString("xmlmappingtype", XmlMappingType.ToString().ToLower());
                writer.WriteValue(XPath);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        #endregion Methods
    }
}
