namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    using System;
    using System.Xml.Serialization;
    using System.Xml;
    using SourceCode.Xml;
    using System.Text;
    using System.Xml.Schema;
    using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using System.IO;
    
    /// <summary>
    /// XmlProperty class.
    /// </summary>
    [Serializable]
    [XmlRoot("property")]
    public class XmlProperty : Property
    {
        /// <summary>
        /// XmlSchema object holding the schema document for this xmlproperty.
        /// </summary>
        private XmlSchema _schema;

        /// <summary>
        /// XPaths object.
        /// </summary>
        private XPaths _xpaths;

        /// <summary>
        /// XmlDocument object holding the xml data for this xmlproperty.
        /// </summary>
        private XmlDocument _xmldocument;

        /// <summary>
        /// Initializes a new instance of the XmlProperty class.
        /// </summary>
        public XmlProperty() : this(String.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the XmlProperty class.
        /// </summary>
        /// <param name="name">Property name</param>
        public XmlProperty(string name) : this(name, new MetaData())
        {
        }

        /// <summary>
        /// Initializes a new instance of the XmlProperty class.
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="metadata">MetaData object</param>
        public XmlProperty(string name, MetaData metadata) : this(name, metadata, (XmlSchema)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the XmlProperty class.
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="metadata">MetaData object</param>
        /// <param name="schema">XmlSchema document object</param>
        public XmlProperty(string name, MetaData metadata, XmlSchema schema)
            : this(name, metadata, schema, new XPaths())
        {
        }

        /// <summary>
        /// Initializes a new instance of the XmlProperty class.
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="metadata">MetaData object</param>
        /// <param name="schema">XmlSchema document object</param>
        /// <param name="xpaths">XPaths object</param>
        public XmlProperty(string name, MetaData metadata, XmlSchema schema, XPaths xpaths)
            : base(name, typeof(String).FullName, SoType.Xml, metadata)
        {
            Schema = schema;
            // the XPaths will never be null
            this.XPaths = (xpaths != null) ? xpaths : new XPaths();
        }

        /// <summary>
        /// Initializes a new instance of the XmlProperty class.
        /// </summary>
        /// <param name="progenitor"></param>
        /// <param name="parent"></param>
        /// <exception cref="ArgumentNullException"/>
        protected XmlProperty(XmlProperty progenitor, Properties parent)
            : base(progenitor, parent)
        {
            if (progenitor == null)
            {
                throw new ArgumentNullException("progenitor");
            }

            // The schema instance is shared by the clone, not copied.
            if (progenitor._schema != null) // XmlSchema is a sealed type.
            {
                _schema = progenitor._schema;
            }

            if (progenitor._xpaths != null)
            {
                // The XPaths and the XmlDocument are deep-copied, so edits to the clone do not
                // reach the progenitor.
                this._xpaths = progenitor._xpaths.DeepClone();
            }

            if (progenitor._xmldocument != null)
            {
                _xmldocument = (XmlDocument)progenitor._xmldocument.Clone();
            }
        }
        #region properties

        /// <summary>
        /// Gets or sets XPaths for the property.
        /// </summary>
        public XPaths XPaths
        {
            get
            {
                return this._xpaths;
            }
            set
            {
                this._xpaths = value;
            }
        }

        /// <summary>
        /// Gets or sets the schema document.
        /// </summary>
        public XmlSchema Schema
        {
            get
            {
                return this._schema;
            }
            set
            {
                this._schema = value;
            }
        }

        /// <summary>
        /// Gets or sets the XmlDocument that holds the xml data.
        /// </summary>
        public XmlDocument XmlDocument
        {
            get
            {
                return this._xmldocument;
            }
            set
            {
                this._xmldocument = value;
            }
        }

        #endregion
        #region methods

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="inputObject"></param>
        public void SetValue(object inputObject)
        {
            // A null input leaves the value, schema and document unchanged, while an empty string
            // clears the schema and document.
            if (inputObject == null)
            {
                return;
            }

            // Get the input Data in order to create the XML Document object
            string inputData = (string)inputObject;
            if (string.IsNullOrEmpty(inputData) == false)
            {
                // Creating a navigator over the xml document.
                System.Xml.XPath.XPathNavigator navigator = inputData.CreateXPathDocument(false).CreateNavigator();

                // Select the schema and xml document nodes.
                System.Xml.XPath.XPathNavigator nodeSchema = navigator.SelectSingleNode("xml/xmlschema");
                System.Xml.XPath.XPathNavigator nodeXmlDocument = navigator.SelectSingleNode("xml/xmldocument");

                // Need to deserialize the schema document into either an XmlSchema object or
                // XmlDocument object to get a schema that we can work with.
                if (nodeSchema == null)
                {
                    _schema = null;
                }
                else
                {
                    // Passing the child markup as an empty string sets the schema to null.
                    DeserializeXmlSchema(nodeSchema.InnerXml);
                }

                // Now need to deserialize the xml document into either  XmlSchema object or XmlDocument object
                // to get a document that we can work with.
                if (nodeXmlDocument == null)
                {
                    _xmldocument = null;
                }
                else
                {
                    DeserializeXmlDocument(nodeXmlDocument.InnerXml);
                }

                // If we could not deserialize then simply set the value and not touch the xmldocument and schema document.
                if (_schema == null && _xmldocument == null)
                {
                    // Text that is not in the envelope is stored as the raw Value, and the schema
                    // and document stay null.
                    this.Value = inputData;
                }
            }
            else
            {
                _xmldocument = null;
                _schema = null;
            }
        }

        /// <summary>
        /// Deserialize the schema document portion of the input string.
        /// </summary>
        /// <param name="schema"></param>
        internal void DeserializeXmlSchema(string schema)
        {
            if (String.IsNullOrEmpty(schema))
            {
                this.Schema = null;
                return;
            }

            XmlSerializer serializer = SerializerCache.Instance.GetSerializer<XmlSchema>();
            // This placeholder is replaced straight away; if Deserialize throws, the property
            // keeps an empty schema.
            this.Schema = new XmlSchema();

            using (XmlReader xReader = schema.CreateXmlReader(false))
            {
                this.Schema = (XmlSchema)serializer.Deserialize(xReader);
            }
        }// internal void DeserializeXmlSchema(string schema)

        /// <summary>
        /// Deserialize the xml document portion of the input string.
        /// </summary>
        /// <param name="document"></param>
        internal void DeserializeXmlDocument(string document)
        {
            if (String.IsNullOrEmpty(document))
            {
                this.XmlDocument = null;
                return;
            }

            XmlSerializer serializer = SerializerCache.Instance.GetSerializer<XmlDocument>();
            this.XmlDocument = new XmlDocument();

            using (XmlReader xReader = document.CreateXmlReader(false))
            {
                this.XmlDocument = (XmlDocument)serializer.Deserialize(xReader);
            }
        }// internal void DeserializeXmlDocument(string document)

        /// <summary>
        /// Serialized the schema document.
        /// </summary>
        /// <returns></returns>
        internal string SerializeXmlSchema()
        {
            if (this.Schema == null)
            {
                return string.Empty;
            }

            StringBuilder documentText = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            // The XML declaration is left out so the output can be embedded inside the <xmlschema>
            // element.
            settings.OmitXmlDeclaration = true;

            using (XmlWriter xmlWriter = XmlWriter.Create(documentText, settings))
            {
                SerializerCache.Instance.GetSerializer<XmlSchema>().Serialize(xmlWriter, this.Schema);
            }

            return documentText.ToString();
        } // internal string SerializeXmlSchema()

        /// <summary>
        /// Serialize the xml document.
        /// </summary>
        /// <returns></returns>
        internal string SerializeXmlDocument()
        {
            if (this.XmlDocument == null)
            {
                return String.Empty;
            }

            StringBuilder documentText = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            // The XML declaration is left out so the output can be embedded inside the
            // <xmldocument> element.
            settings.OmitXmlDeclaration = true;

            using (XmlWriter xmlWriter = XmlWriter.Create(documentText, settings))
            {
                SerializerCache.Instance.GetSerializer<XmlDocument>().Serialize(xmlWriter, this.XmlDocument);
            }

            return documentText.ToString();
        } // internal string SerializeXmlDocument()

        /// <summary>
        /// Serialize the schema document and the xml document into a string object.
        /// Schema document is kept in the <xmlschema> node element and Xml document
        /// is kept in the <xmldocument> node element as a value of type string.
        /// </summary>
        /// <returns></returns>
        internal string SerializeValue()
        {
            // Returns null, not an empty envelope, when there is nothing to hold.
            if (this.XmlDocument == null && this.Schema == null)
            {
                return null;
            }

            // Create a XmlDocument object to hold the schema and the document
            StringBuilder xmlValue = new StringBuilder();

            // Add the values to the new temporary XML Document holding each of them in a separate element
            xmlValue.Append("<xml>");

            // Serialize the Schema Document.
            if (this._schema == null)
            {
                // An empty element is written so SetValue sees a present node with empty markup,
                // which gives null.
                xmlValue.Append("<xmlschema/>");
            }
            else
            {
                xmlValue.Append("<xmlschema>");
                xmlValue.Append(this.SerializeXmlSchema());
                xmlValue.Append("</xmlschema>");
            }

            // Serialize the Xml Document.
            if (this._xmldocument == null)
            {
                xmlValue.Append("<xmldocument/>");
            }
            else
            {
                xmlValue.Append("<xmldocument>");
                xmlValue.Append(this.SerializeXmlDocument());
                xmlValue.Append("</xmldocument>");
            }

            xmlValue.Append("</xml>");

            // Get the value now in xml format
            return xmlValue.ToString();
        }

        /// <summary>
        /// Performs a deep copy clone (no shallow copy) of a serialized xml property
        /// to another xml property instance.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns>XmlProperty type object cloned</returns>
        internal override Property DeepClone(Properties parent)
        {
            return new XmlProperty(this, parent);
        }

        #endregion methods

        #region IXmlSerializable interface methods

        public override void ReadXml(XmlReader reader)
        {

            if (reader.IsStartElement(ServiceLookupResource.Property))
            {
                if (reader.IsEmptyElement == false)
                {
                    this.Name = reader.GetAttribute(ServiceLookupResource.Name);
                    this.Type = reader.GetAttribute(ServiceLookupResource.Type);
                    this.ExtendType = reader.GetAttribute(ServiceLookupResource.ExtendType);

                    string soType = reader.GetAttribute(ServiceLookupResource.SOType);
                    if (! string.IsNullOrEmpty(soType))
                    {
                        // Parsing ignores case; an unknown name throws ArgumentException.
                        this.SoType = (SoType)Enum.Parse(typeof(SoType), soType, true); 
                    }
                    else
                    {
                        this.SoType = SoType.Default;
                    }

                    // The child elements must come in this order: metadata, mapping, value,
                    // schema, xmldocument, xpaths. A missing element sets its member to null.
                    reader.ReadStartElement(ServiceLookupResource.Property);

                    // SmartObject Services Server, ServicesManagager & SMO Service Instance definition compatibility changes
                    // Adding Schema and XmlDocument within Read method in order to read these 
                    // elements since they are not serialized within the Save method outside the <value> element.
                    #region Metadata

                    if (reader.IsStartElement(ServiceLookupResource.MetaData))
                    {
                        System.Xml.Serialization.XmlSerializer serializer = SerializerCache.Instance.GetSerializer<MetaData>();
                        this.MetaData = (MetaData)serializer.Deserialize(reader);
                    }
                    else
                    {
                        this.MetaData = null;
                    }

                    #endregion

                    #region Mapping

                    if (reader.IsStartElement(ServiceLookupResource.Mapping))
                    {
                        System.Xml.Serialization.XmlSerializer serializer = SerializerCache.Instance.GetSerializer<Mapping>();
                        this.Mapping = (Mapping)serializer.Deserialize(reader);
                    }
                    else
                    {
                        this.Mapping = null;
                    }

                    #endregion

                    #region Value

                    if (reader.IsStartElement(ServiceLookupResource.Value))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            Type type = null;
                            if (!String.IsNullOrEmpty(this.Type))
                            {
                                // Passing false means an unknown type name gives null instead of
                                // throwing, and the value then falls back to string.
                                type = System.Type.GetType(this.Type, false);
                            }

                            // Needs to redefine the value in case the type has changed between definitions.
                            type = (type == null) ? typeof(string) : type;

                            reader.ReadStartElement(ServiceLookupResource.Value);

                            // Read the value as text, or as outer xml when it holds an element.
                            string propValue = (!reader.IsStartElement()) ? reader.ReadString() :
                               reader.ReadOuterXml();

                            this.Value = GetValueAsObject(type, propValue);

                            reader.ReadEndElement();
                        }
                        else
                        {
                            // An empty <value/> is skipped without changing Value.
                            reader.Skip();
                        }
                    }
                    else
                    {
                        this.Value = null;
                    }

                    #endregion

                    #region Schema

                    if (reader.IsStartElement(ServiceLookupResource.Schema))
                    {
                        if (reader.IsEmptyElement)
                        {
                            reader.Skip();
                        }
                        else
                        {
                            reader.ReadStartElement(ServiceLookupResource.Schema);
                            System.Xml.Serialization.XmlSerializer serializer = SerializerCache.Instance.GetSerializer<XmlSchema>();
                            this.Schema = (XmlSchema)serializer.Deserialize(reader);
                            reader.ReadEndElement();
                        }
                    }
                    else
                    {
                        this.Schema = null;
                    }

                    #endregion

                    #region XmlDocument

                    if (reader.IsStartElement(ServiceLookupResource.XmlDocument))
                    {
                        if (reader.IsEmptyElement)
                        {
                            reader.Skip();
                        }
                        else
                        {
                            reader.ReadStartElement(ServiceLookupResource.XmlDocument);
                            System.Xml.Serialization.XmlSerializer serializer = SerializerCache.Instance.GetSerializer<XmlDocument>();
                            this.XmlDocument = (XmlDocument)serializer.Deserialize(reader);
                            reader.ReadEndElement();
                        }
                    }
                    else
                    {
                        this.XmlDocument = null;
                    }

                    #endregion

                    #region XPaths

                    if (reader.IsStartElement(ServiceLookupResource.XPaths))
                    {
                        System.Xml.Serialization.XmlSerializer serializer = SerializerCache.Instance.GetSerializer<XPaths>();
                        this.XPaths = (XPaths)serializer.Deserialize(reader);
                    }
                    else
                    {
                        // A missing xpaths element sets XPaths to null, even though the
                        // constructors always create one.
                        this.XPaths = null;
                    }

                    #endregion

                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // The base writes the common property content first; the extra elements follow in the
            // same order ReadXml expects.
            base.WriteXml(writer);

            // SmartObject Services Server, ServicesManagager & SMO Service Instance definition compatibility changes
            // Adding Schema and XmlDocument within Write method in order to save these 
            // elements since they are not serialized within the Save method outside the <value> element.
            #region Schema

            if (this.Schema != null)
            {
                writer.WriteStartElement(ServiceLookupResource.Schema);
                // The schema is written as raw XML, and ReadXml reads it back with XmlSerializer.
                this.Schema.Write(writer);
                writer.WriteEndElement();
            }

            #endregion

            #region XmlDocument

            if (this.XmlDocument != null)
            {
                writer.WriteStartElement(ServiceLookupResource.XmlDocument);
                this.XmlDocument.WriteTo(writer);
                writer.WriteEndElement();
            }

            #endregion

            #region XPaths

            if (this.XPaths != null)
            {
                // Writes its own xpath root element, which matches the IsStartElement check in
                // ReadXml.
                System.Xml.Serialization.XmlSerializer serializer = SerializerCache.Instance.GetSerializer<XPaths>();
                serializer.Serialize(writer, this.XPaths);
            }

            #endregion
        }

        #endregion
    }// public class XmlProperty : Property
}
