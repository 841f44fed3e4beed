/*
 * Describes a lookup on a SmartObject definition: a method to call, the properties that act as the
 * key and the properties to show, stored as a "lookup" XML element. The container must be the
 * SmartObjectDefinition passed to the constructor. ReadXml resolves the method name against that
 * definition's Methods and sets the method's Type from the XML. Key and display properties are
 * read as new SmartPropertyDefinition objects carrying only a name. WriteXml writes the method,
 * key and display sections only when a Method is set, so a lookup without one is written as an
 * empty element.
 */
#region

using System;
using System.Xml;

#endregion

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class LookupDefinition : ContainerXmlTextSerializable
    {
        #region Fields (6)

        /// <summary>
        /// Both property collections are created in the constructor with this lookup passed in, so
        /// they are never null.
        /// </summary>
        private SmartPropertyDefinitionCollection _lookupDisplayProperties;
        private SmartPropertyDefinitionCollection _lookupKeyProperties;
        private SmartMethodDefinition _method;

        private string _dispProps = String.Empty;
        private string _keyProps = String.Empty;
        private string _methodName = String.Empty;
        #endregion Fields

        #region Constructors (1)

        public LookupDefinition(SmartObjectDefinition smartObject)
        {
            _lookupKeyProperties = new SmartPropertyDefinitionCollection(this);
            _lookupDisplayProperties = new SmartPropertyDefinitionCollection(this);
            // ReadXml requires this container to be exactly a SmartObjectDefinition.
            Container = smartObject;
        }

        #endregion Constructors

        #region Properties (3)

        public SmartPropertyDefinitionCollection LookupDisplayProperties
        {
            get { return _lookupDisplayProperties; }
            protected set { _lookupDisplayProperties = value; }
        }

        public SmartPropertyDefinitionCollection LookupKeyProperties
        {
            get { return _lookupKeyProperties; }
            protected set { _lookupKeyProperties = value; }
        }

        public SmartMethodDefinition Method
        {
            get { return _method; }
            set { _method = value; }
        }

        #endregion Properties

        #region Methods (2)

        // Public Methods (2) 

        public override void ReadXml(XmlTextReader reader)
        {
            // An exact type comparison, so a container whose type is derived from
            // SmartObjectDefinition also throws here.
            if (Container.GetType() != typeof(SmartObjectDefinition))
            {
                throw new Exception("Error Lookup container");
            }

            var soDef = (SmartObjectDefinition) Container;

            // Nothing is read unless the reader is on a "lookup" start tag.
            if (reader.IsStartElement("lookup"))
            {
                reader.ReadStartElement("lookup");
                if (reader.IsStartElement("method"))
                {
                    // The method object comes from the SmartObject's own Methods collection by
                    // name, and its Type is then set on that returned object.
                    SmartMethodDefinition method = soDef.Methods[reader.GetAttribute("name")];
                    // The type attribute is parsed case-insensitively, so the lower-case text
                    // WriteXml produces parses back to the same enum member.
                    method.Type = (MethodDefinitionType)Enum.Parse(typeof(MethodDefinitionType), reader.GetAttribute("type"), true);
                    Method = method;
                    reader.Skip();
                }

                if (reader.IsStartElement("key"))
                {
                    reader.ReadStartElement("key");
                    if (!reader.IsEmptyElement)
                    {
                        if (reader.IsStartElement("properties"))
                        {
                            reader.ReadStartElement("properties");
                            while (reader.IsStartElement("property"))
                            {
                                // Only the name is filled in; the key property is not looked up
                                // among the SmartObject's properties.
                                var property = new SmartPropertyDefinition();
                                property.Name = reader.GetAttribute("name");
                                LookupKeyProperties.Add(property);
                                reader.Skip();
                            }
                            reader.ReadEndElement();
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }
                    // Closes the "key" element. The "display" section is only read inside this
                    // branch, so it is read only when a "key" section came first.
                    reader.ReadEndElement();
                    if (reader.IsStartElement("display"))
                    {
                        reader.ReadStartElement("display");
                        if (reader.IsStartElement("properties"))
                        {
                            // Captured before ReadStartElement, because afterwards the reader is
                            // no longer on the properties tag; an empty properties element has no
                            // end tag to consume.
                            bool emptyDisplayProperties = reader.IsEmptyElement;
                            reader.ReadStartElement("properties");
                            while (reader.IsStartElement("property"))
                            {
                                var property = new SmartPropertyDefinition();
                                property.Name = reader.GetAttribute("name");
                                LookupDisplayProperties.Add(property);
                                reader.Skip();
                            }
                            if (!emptyDisplayProperties)
                            {
                                reader.ReadEndElement();
                            }
                        }
                        // Closes the "display" element.
                        reader.ReadEndElement();
                    }
                }
                // Closes "lookup", leaving the caller's reader positioned after it.
                reader.ReadEndElement();
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("lookup");

            // Without a method no key or display sections are written, even if the property lists
            // hold entries.
            if (Method != null)
            {
                writer.WriteStartElement("method");
                writer.WriteAttributeString("name", Method.Name);
                // Written lower-case; the case-insensitive parse in ReadXml turns it back into the
                // enum member.
                writer.WriteAttributeString("type", Method.Type.ToString().ToLower());
                writer.WriteEndElement();

                writer.WriteStartElement("key");
                // The properties wrapper is always written, as an empty element when there are no
                // key properties.
                writer.WriteStartElement("properties");
                foreach (SmartPropertyDefinition lookupKeyProperty in LookupKeyProperties)
                {
                    writer.WriteStartElement("property");
                    writer.WriteAttributeString("name", lookupKeyProperty.Name);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.WriteStartElement("display");
                writer.WriteStartElement("properties");
                foreach (SmartPropertyDefinition smartProperty in LookupDisplayProperties)
                {
                    writer.WriteStartElement("property");
                    writer.WriteAttributeString("name", smartProperty.Name);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        #endregion Methods
    }
}
