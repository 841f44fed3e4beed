/*
 * Parses and writes one method indicator element. The element is a validation/requiredproperties
 * block, an input block, a return block, or a parameters element that carries only a class
 * attribute. ReadXml picks the kind from the element the reader sits on and records it in
 * IndicatorType. For the three list kinds it calls BuildMethodIndicator, which fills Properties by
 * matching names against the ExtendObject of the owning ExtendObjectMethod and fills ExtendTypes
 * from extendtype names. WriteXml switches on IndicatorType to emit the same shapes through
 * WriteMethodIndicator. The container must therefore be an ExtendObjectMethod before a property
 * list is read.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.SmartObjects.Runtime
{
    public class MethodIndicator : ContainerXmlTextSerializable
    {
        /// <summary>
        /// Records which of the four element shapes this indicator came from or will be written as.
        /// WriteXml writes nothing for a value outside its four cases.
        /// </summary>
        MethodIndicatorType _IndicatorType;
        /// <summary>
        /// Holds resolved ExtendObjectProperty instances rather than names. Only each property's
        /// Name is written back out.
        /// </summary>
        public List<ExtendObjectProperty> Properties
        {
            get { return _Properties; }
            set { _Properties = value; }
        }
        private List<ExtendObjectProperty> _Properties = new List<ExtendObjectProperty>();

        /// <summary>
        /// Holds the extend types that are parsed from, or written as, lower-case extendtype names.
        /// </summary>
        public List<ExtendPropertyType> ExtendTypes
        {
            get { return _ExtendTypes; }
            set { _ExtendTypes = value; }
        }
        private List<ExtendPropertyType> _ExtendTypes = new List<ExtendPropertyType>();

        public MethodIndicatorType IndicatorType
        {
            get { return _IndicatorType; }
            set { _IndicatorType = value; }
        }
        /// <summary>
        /// Used only by the parameters shape, where it becomes the class attribute.
        /// </summary>
        private string _Class = string.Empty;

        public string Class
        {
            get { return _Class; }
            set { _Class = value; }
        }

        internal MethodIndicator()
        {
        }
       
        /// <summary>
        /// Each branch returns after an empty or skipped element. A non-empty input or return block
        /// leaves the reader on its own end tag, so the later IsStartElement checks fail and the
        /// final ReadEndElement closes that block.
        /// </summary>
        public override void ReadXml(XmlTextReader reader)
        {
            #region Validation Indicator
            if(reader.IsStartElement("validation"))
            {
                if(reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("validation");
                    if(reader.IsStartElement("requiredproperties"))
                    {
                        if(reader.IsEmptyElement == false)
                        {
                            reader.ReadStartElement("requiredproperties");
                            IndicatorType = MethodIndicatorType.Requireds;
                            BuildMethodIndicator(reader);                
                            // Closes requiredproperties. The enclosing validation end tag is
                            // consumed by the ReadEndElement at the bottom of the method.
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
            #endregion Validation Indicator

            #region Parameters Indicator
            if(reader.IsStartElement("parameters"))
            {
                IndicatorType = MethodIndicatorType.Parameters;
                // Only the class attribute is kept, and the whole element is skipped with any
                // content it has. A missing attribute leaves Class null.
                Class = reader.GetAttribute("class");
                reader.Skip();
                return;
            }
            #endregion Parameters Indicator

            #region Input Indicator
            if(reader.IsStartElement("input"))
            {
                if(reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("input");
                    IndicatorType = MethodIndicatorType.Inputs;
                    // Leaves the reader on the input end tag without closing it; the final
                    // ReadEndElement closes it.
                    BuildMethodIndicator(reader);                                
                }
                else
                {
                    reader.Skip();
                    return;
                }
            }
            #endregion Input Indicator

            #region Return Indicator
            if(reader.IsStartElement("return"))
            {
                if(reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("return");
                    IndicatorType = MethodIndicatorType.Returns;
                    // Leaves the reader on the return end tag in the same way as the input branch.
                    BuildMethodIndicator(reader);                                
                }
                else
                {
                    reader.Skip();
                    return;
                }
            }
            #endregion Return Indicator
            // Closes whichever outer element was opened above: validation, input or return.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Declared without override, unlike ReadXml. It produces the shapes ReadXml accepts, so a
        /// written indicator reads back with the same IndicatorType.
        /// </summary>
        public void WriteXml(XmlTextWriter writer)
        {
            switch(IndicatorType)
            {
                case MethodIndicatorType.Requireds:
                    writer.WriteStartElement("validation");   
                        writer.WriteStartElement("requiredproperties");
                        this.WriteMethodIndicator(writer); 
                        writer.WriteEndElement();
                    writer.WriteEndElement();                
                    break;
                case MethodIndicatorType.Inputs:                    
                    writer.WriteStartElement("input");
                        this.WriteMethodIndicator(writer);
                    writer.WriteEndElement();  
                    break;
                case MethodIndicatorType.Returns:
                    writer.WriteStartElement("return");
                      this.WriteMethodIndicator(writer);             
                    writer.WriteEndElement();
                    break;
                case MethodIndicatorType.Parameters:
                    writer.WriteStartElement("parameters");
                    writer.WriteAttributeString("class",Class);
                    writer.WriteEndElement();
                    break;
            }
        }

        /// <summary>
        /// Reads an optional properties list, then an optional extendtypes list, in that order. If
        /// extendtypes came first, the properties check would fail and the properties list would be
        /// left unread.
        /// </summary>
        private void BuildMethodIndicator(XmlTextReader reader)
        {
            #region Properties
            // Property names are resolved against the owning method's ExtendObject. When the
            // container is not an ExtendObjectMethod, this variable stays null.
            ExtendObject extendObject = null;
            if (this.Container is ExtendObjectMethod)
            {
                extendObject = (this.Container as ExtendObjectMethod).ExtendObject;
            }
            if(reader.IsStartElement("properties"))
            {
                if(reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("properties");
                    while(reader.IsStartElement("property"))
                    {
                        // A name that is not found (index -1) is dropped without notice. A name
                        // listed twice is added twice.
                        int iIndex = extendObject.Properties.GetIndexByName(reader.GetAttribute("name"));
                        if(iIndex != -1)
                        {
                            Properties.Add(extendObject.Properties[iIndex]);
                        }
                        // Skip moves past the property element whether or not it matched, so the
                        // loop always advances.
                        reader.Skip();
                    }
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
            #endregion Properties

            #region ExtendType
            if(reader.IsStartElement("extendtypes"))
            {
                if(reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("extendtypes");
                    while(reader.IsStartElement("extendtype"))
                    {
                        string attribute = reader.GetAttribute("name");
                        // The parse ignores case, so the lower-case names written by
                        // WriteMethodIndicator map back to their members. A name that matches no
                        // member makes Enum.Parse throw.
                        ExtendPropertyType epType = (ExtendPropertyType)Enum.Parse(typeof(ExtendPropertyType), attribute, true);
                        ExtendTypes.Add(epType);
                        reader.Skip();
                    }
                    reader.ReadEndElement();
                    return;
                }
                else
                {
                    reader.Skip();
                    return;
                }
            }
            #endregion ExtendType
        }

        /// <summary>
        /// Always writes both a properties element and an extendtypes element, even when a list is
        /// empty. ReadXml skips such empty elements.
        /// </summary>
        private void WriteMethodIndicator(XmlTextWriter writer)
        {
            #region writes Properties
            writer.WriteStartElement("properties");
            foreach(ExtendObjectProperty eop in Properties)
            {
                writer.WriteStartElement("property");
                // Only the name is stored. Reading it back needs an ExtendObject that holds a
                // property of that name.
                writer.WriteAttributeString("name",eop.Name);
                writer.WriteEndElement();
            }            
            writer.WriteEndElement();
            #endregion writes Properties

            #region  ExtendTypes
            writer.WriteStartElement("extendtypes");
            foreach(ExtendPropertyType extendType in ExtendTypes)
            {
                writer.WriteStartElement("extendtype");
                // Names are lowercased on write and parsed back without regard to case, so the
                // member name survives a round trip.
                writer.WriteAttributeString("name", extendType.ToString().ToLowerInvariant());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            #endregion  ExtendTypes

        }
    }
}
