/*
 * Describes where one value comes from: a PropertyMappingType (Property, Value, System, Parameter
 * or None), the source carried in Name, and for XML service object members an XPath with an
 * XmlMappingType. Instances are created internally, with or without a container. When the
 * container is an XmlServiceObjectProperty, its Mappings are the contained list. OnSave and OnLoad
 * persist the three fields through ISerializationInfo, while ReadXml and WriteXml handle a mapping
 * element whose child depends on the type, followed by an optional xpath element.
 */
namespace SourceCode.SmartObjects.Authoring
{
    using System;
    using System.Collections;
    using SourceCode.Framework;
    using System.Xml;
    using System.Xml.Schema;

    /// <summary>
    /// The inherited Name holds the source: a property or parameter name taken from an attribute,
    /// or the element text of a value or system mapping.
    /// </summary>
    public class Mapping : PersistableContainerObjectXmlTextSerializable
    {
        #region Fields

        /// <summary>
        /// PropertyMappingType for mapping
        /// </summary>
        private PropertyMappingType _mappingType;
        /// <summary>
        /// Gets or sets the xpath.
        /// </summary>
        /// <value>The xpath.</value>
        private string _xPath;
        /// <summary>
        /// XPath Root element space
        /// </summary>
        internal const string ROOTELEMENT = @"."; 
        /// <summary>
        /// The type of XML to map.
        /// </summary>
        private XmlMappingType _xmlMappingType;

        #endregion Fields

        #region Constructors
        /// <summary>
        /// With no container, ContainedList returns null and WriteXml writes no xpath element.
        /// </summary>
        internal Mapping()
        {
            this.Construct();
        }

        /// <summary>
        /// The container chosen here decides whether WriteXml adds an xpath element: only
        /// XmlServiceObjectProperty and XmlServiceObjectMethodParameter containers get one.
        /// </summary>
        internal Mapping(PersistableContainerObjectXmlTextSerializable container)
        {
            this.Container = container;
            this.Construct();
        }

        /// <summary>
        /// Shared by both constructors: XPath starts empty and MappingType None, while
        /// XmlMappingType keeps its enum default.
        /// </summary>
        private void Construct()
        {
            this.IsPublicCreatable = false;
            _xPath = string.Empty;
            _mappingType = PropertyMappingType.None;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the Property Mapping Type
        /// </summary>
        /// <value>The type of the mapping.</value>
        public PropertyMappingType MappingType
        {
            get { return this._mappingType; }
            internal set { this.OnNotifyPropertyChanged<PropertyMappingType>("MappingType", ref this._mappingType, value); }
        }
        /// <summary>
        /// Gets or sets the xpath.
        /// </summary>
        /// <value>The xpath.</value>
        public string XPath
        {
            get { return this._xPath; }
            set { this.OnNotifyPropertyChanged<string>("XPath", ref this._xPath, value); }
        }

        /// <summary>
        /// Gets or sets the type of XML to map.
        /// </summary>
        /// <value>The type of the XMLMapping.</value>
        public XmlMappingType XmlMappingType
        {
            get { return this._xmlMappingType; }
            set { this.OnNotifyPropertyChanged<XmlMappingType>("XmlMappingType", ref this._xmlMappingType, value); }
        }
        /// <summary>
        /// Gets the XmlServiceObject Definition specified in Container
        /// </summary>
        /// <value>The smart object.</value>
        public XmlServiceObjectProperty XmlServiceObjectProperty
        {
            // Null when the container is any other type, including
            // XmlServiceObjectMethodParameter.
            get { return this.Container as XmlServiceObjectProperty; }
        }
        #endregion Properties

        #region Protected Members

        /// <summary>
        /// Gets the contained list.
        /// <seealso cref="PersistableContainerObjectXmlTextSerializable.ContainedList"/>
        /// </summary>
        /// <value>The contained list.</value>
        protected override IEnumerable ContainedList
        {
            get
            {
                // Only an XmlServiceObjectProperty container supplies a list, so mappings under
                // other containers have no contained list.
                if(this.XmlServiceObjectProperty != null)
                    return this.XmlServiceObjectProperty.Mappings;
                else
                    return null;
            }
        }

        #endregion Protected Members

        #region Persistable Object Members
        /// <summary>
        /// Saves the mapping values into the serialization content.
        /// <seealso cref="PersistableObjectXmlTextSerializable.OnSave(ISerializationInfo)"/>
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Both enums are always saved but XPath only when non-empty, so an empty XPath reloads
            // as the empty string set in Construct.
            content.SetProperty("MappingType", this._mappingType);
            if(!string.IsNullOrEmpty(this._xPath))
                content.SetProperty("XPath", this._xPath);
            content.SetProperty("XmlMappingType", this._xmlMappingType);
            this.SetModified(false);
        }

        /// <summary>
        /// Loads the mapping values from the serialization content.
        /// <see cref="PersistableObjectXmlTextSerializable.OnLoad(ISerializationInfo)"/>
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // Each value is read only if present, so a missing entry keeps the current value.
            if(content.HasProperty("MappingType"))
                this.MappingType = (PropertyMappingType)content.GetPropertyAsEnum("MappingType", typeof(PropertyMappingType));
            if(content.HasProperty("XPath"))
                this.XPath = content.GetPropertyAsString("XPath");
            if(content.HasProperty("XmlMappingType"))
                this.XmlMappingType = (XmlMappingType)content.GetPropertyAsEnum("XmlMappingType", typeof(XmlMappingType));
            this.SetModified(false);
        }
        #endregion Persistable Object Members

        #region PersistableObjectXmlTextSerializable members

        public override void ReadXml(XmlTextReader reader)
        {
            if(reader.IsStartElement("mapping"))
            {
                // The type attribute must name a PropertyMappingType and is matched
                // case-insensitively because WriteXml writes it lower-case; a missing attribute
                // makes Enum.Parse throw.
                this.MappingType = (PropertyMappingType)Enum.Parse(typeof(PropertyMappingType), reader.GetAttribute("type"), true);
                this.ReadXmlAttributes(reader);

                // An empty <mapping/> keeps just the type and attributes, and Skip moves past it.
                if(!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("mapping");

                    // Property and parameter children carry the name as an attribute, and Skip
                    // consumes the whole child.
                    if(reader.IsStartElement("property"))
                    {
                        this.Name = reader.GetAttribute("name");
                        reader.Skip();
                    }
                    else if(reader.IsStartElement("parameter"))
                    {
                        this.Name = reader.GetAttribute("name");
                        reader.Skip();
                    }
                    else if(reader.IsStartElement("value"))
                    {
                        // ReadElementString consumes the whole element. The reader is already on
                        // the next node, and it is skipped only when that node is neither the
                        // closing mapping tag nor the xpath element.
                        this.Name = reader.ReadElementString();
                        if(reader.Name != "mapping" && reader.Name != "xpath")
                            reader.Skip();
                    }
                    else if(reader.IsStartElement("system"))
                    {
                        // Same handling as the value branch: the element text becomes Name.
                        this.Name = reader.ReadElementString();
                        if(reader.Name != "mapping" && reader.Name != "xpath")
                            reader.Skip();
                    }
                    // The xpath element is optional and, when present, follows the type-specific
                    // child.
                    if(reader.IsStartElement("xpath"))
                    {
                        if(!reader.IsEmptyElement)
                        {
                            // A missing or empty xmlmappingtype attribute leaves XmlMappingType
                            // unchanged.
                            string xmlMappingType = reader.GetAttribute("xmlmappingtype");
                            if(!string.IsNullOrEmpty(xmlMappingType))
                            {
                                this.XmlMappingType = (XmlMappingType)Enum.Parse(typeof(XmlMappingType), xmlMappingType, true);
                            }

                            reader.ReadStartElement("xpath");
                            // Reads the text up to the end tag, so <xpath>/a/b</xpath> sets XPath
                            // to "/a/b" before ReadEndElement closes xpath.
                            this.XPath = reader.ReadContentAsString();
                            reader.ReadEndElement();
                        }
                        else
                            reader.Skip();
                    }
                    // Closes the mapping element, leaving the reader on the next node for the
                    // caller.
                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("mapping");

            writer.WriteAttributeString("type", this.MappingType.ToString().ToLowerInvariant());
            // Property and Parameter write a child with a name attribute, Value and System both
            // write a value element holding Name as text, and None writes no child.
            switch(this.MappingType)
            {
                case PropertyMappingType.Property:
                    writer.WriteStartElement("property");
                    writer.WriteAttributeString("name", this.Name);
                    writer.WriteEndElement();
                    break;
                case PropertyMappingType.Value:
                    writer.WriteElementString("value", this.Name);
                    break;
                case PropertyMappingType.System:
                    writer.WriteElementString("value", this.Name);
                    break;
                case PropertyMappingType.Parameter:
                    writer.WriteStartElement("parameter");
                    writer.WriteAttributeString("name", this.Name);
                    writer.WriteEndElement();
                    break;
                case PropertyMappingType.None:
                default:
                    break;
            }
            // The xpath element with its lower-case mapping type is written only for these two
            // container types, even when XPath is empty.
            if (this.Container is XmlServiceObjectProperty || this.Container is XmlServiceObjectMethodParameter)
            {
                writer.WriteStartElement("xpath");
                writer.WriteAttributeString("xmlmappingtype", this.XmlMappingType.ToString().ToLowerInvariant());
                writer.WriteValue(this.XPath);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion PersistableObjectXmlTextSerializable members

        #region Protected Methods (Dispose)
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if(this.IsDisposed)
                return;
            // Only XPath is cleared here; the enum fields hold no resources.
            this._xPath = null;

            base.Dispose(disposing);
        }
        #endregion Protected Methods
    }
}
