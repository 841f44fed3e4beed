/*
 * Describes one part of a method's signature on an extend object: required properties, inputs,
 * return properties or a parameters class, chosen by IndicatorType. ReadXml sets IndicatorType
 * from whichever element it finds. For requireds, inputs and returns it calls
 * BuildMethodIndicator, which resolves property names against the ExtendObject of the container
 * ExtendObjectMethod and parses extend type names. WriteXml emits the wrapper that matches
 * IndicatorType and uses WriteMethodIndicator for the properties and extendtypes layout those
 * three kinds share. The indicator must already sit under an ExtendObjectMethod before reading,
 * because property names are looked up through it.
 */
#region

using System;
using System.Collections.Generic;
using System.Xml;

#endregion

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class MethodIndicator : ContainerXmlTextSerializable
    {
        #region Fields (6)

        /// <summary>
        /// Used only by the Parameters kind, where it holds the class attribute.
        /// </summary>
        private String _Class = String.Empty;
        private List<string> _ExtendTypeNames = new List<string>();
        private List<ExtendPropertyType> _ExtendTypes = new List<ExtendPropertyType>();
        private MethodIndicatorType _IndicatorType;
        /// <summary>
        /// Holds the resolved property objects; names that did not resolve are not kept.
        /// </summary>
        private List<ExtendObjectProperty> _Properties = new List<ExtendObjectProperty>();
        private List<string> _PropNames = new List<string>();

        #endregion Fields

        #region Constructors (1)

        public MethodIndicator()
        {
        }

        #endregion Constructors

        #region Properties (7)

        public String Class
        {
            get { return _Class; }
            set { _Class = value; }
        }

        public ExtendObjectMethod ExtendObjectMethod
        {
            get
            {
                // Null for any container that is not an ExtendObjectMethod.
                if (Container is ExtendObjectMethod)
                {
                    return (ExtendObjectMethod) Container;
                }
                return null;
            }
        }

        public List<string> ExtendTypeNames
        {
            get { return _ExtendTypeNames; }
            set { _ExtendTypeNames = value; }
        }

        public List<ExtendPropertyType> ExtendTypes
        {
            get { return _ExtendTypes; }
            set { _ExtendTypes = value; }
        }

        public MethodIndicatorType IndicatorType
        {
            get { return _IndicatorType; }
            set { _IndicatorType = value; }
        }

        public List<ExtendObjectProperty> Properties
        {
            get { return _Properties; }
            set { _Properties = value; }
        }

        public List<string> PropNames
        {
            get { return _PropNames; }
            set { _PropNames = value; }
        }

        #endregion Properties

        #region Methods (4)

        // Public Methods (2) 

        public override void ReadXml(XmlTextReader reader)
        {
            // Checks the possible wrappers in this order: validation, parameters, input, return.
            // An empty wrapper is skipped and ends the read at once.
            if (reader.IsStartElement("validation"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("validation");
                    if (reader.IsStartElement("requiredproperties"))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement("requiredproperties");
                            IndicatorType = MethodIndicatorType.Requireds;
                            BuildMethodIndicator(reader);
                            // Closes requiredproperties. The later checks then find only the
                            // closing validation tag, which the final ReadEndElement consumes.
                            reader.ReadEndElement();
                        }
                        else
                        {
                            reader.Skip();
                            return;
                        }
                    }
                }
                else
                {
                    reader.Skip();
                    return;
                }
            }

            // The parameters form carries only a class attribute; Skip passes the whole element
            // and the method returns without any further closing read.
            if (reader.IsStartElement("parameters"))
            {
                IndicatorType = MethodIndicatorType.Parameters;
                Class = reader.GetAttribute("class");
                reader.Skip();
                return;
            }

            if (reader.IsStartElement("input"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("input");
                    IndicatorType = MethodIndicatorType.Inputs;
                    // The closing input tag is left for the ReadEndElement at the end of the
                    // method.
                    BuildMethodIndicator(reader);
                }
                else
                {
                    reader.Skip();
                    return;
                }
            }

            if (reader.IsStartElement("return"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("return");
                    IndicatorType = MethodIndicatorType.Returns;
                    BuildMethodIndicator(reader);
                }
                else
                {
                    reader.Skip();
                    return;
                }
            }

            // Closes whichever wrapper was opened: validation, input or return.
            reader.ReadEndElement();
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            // Each kind writes its own wrapper; Requireds nests requiredproperties inside
            // validation, matching the two closing reads in ReadXml.
            switch (IndicatorType)
            {
                case MethodIndicatorType.Requireds:
                    writer.WriteStartElement("validation");
                    writer.WriteStartElement("requiredproperties");
                    WriteMethodIndicator(writer);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    break;
                case MethodIndicatorType.Inputs:
                    writer.WriteStartElement("input");
                    WriteMethodIndicator(writer);
                    writer.WriteEndElement();
                    break;
                case MethodIndicatorType.Returns:
                    writer.WriteStartElement("return");
                    WriteMethodIndicator(writer);
                    writer.WriteEndElement();
                    break;
                case MethodIndicatorType.Parameters:
                    writer.WriteStartElement("parameters");
                    // Parameters writes only the class attribute and no property or extend type
                    // lists.
                    writer.WriteAttributeString("class", Class);
                    writer.WriteEndElement();
                    break;
            }
            return;
        }

        // Private Methods (2) 

        private void BuildMethodIndicator(XmlTextReader reader)
        {
            // Stays null when the container is not an ExtendObjectMethod.
            ExtendObject extendObject = null;
            if (Container is ExtendObjectMethod)
            {
                extendObject = (Container as ExtendObjectMethod).ExtendObject;
            }

            if (reader.IsStartElement("properties"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("properties");
                    while (reader.IsStartElement("property"))
                    {
                        // Each name is resolved through the extend object's Properties; a null
                        // result is dropped, so an unknown name is not written back by a later
                        // WriteXml.
                        ExtendObjectProperty property = extendObject.Properties[reader.GetAttribute("name")];
                        if (property != null)
                        {
                            Properties.Add(property);
                        }
                        reader.Skip();
                    }
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }

            if (reader.IsStartElement("extendtypes"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("extendtypes");
                    while (reader.IsStartElement("extendtype"))
                    {
                        // Parsed case-insensitively so the lower-case names from
                        // WriteMethodIndicator round-trip; a name that matches no member makes
                        // Enum.Parse throw an ArgumentException.
                        ExtendPropertyType extendPropertyType =
                            (ExtendPropertyType)
                            Enum.Parse(typeof (ExtendPropertyType),
                                       reader.GetAttribute("name"), true);
                        ExtendTypes.Add(extendPropertyType);
                        reader.Skip();
                    }
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        private void WriteMethodIndicator(XmlTextWriter writer)
        {
            // Both wrappers are always written, as empty elements when the lists are empty, and
            // BuildMethodIndicator skips them when it reads them back.
            writer.WriteStartElement("properties");
            foreach (ExtendObjectProperty property in Properties)
            {
                writer.WriteStartElement("property");
                writer.WriteAttributeString("name", property.Name);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteStartElement("extendtypes");
            foreach (ExtendPropertyType extendType in ExtendTypes)
            {
                writer.WriteStartElement("extendtype");
                // Names are written in lower case and rely on the case-insensitive parse when read
                // back.
                writer.WriteAttributeString("name", extendType.ToString().ToLower());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        #endregion Methods
    }
}
