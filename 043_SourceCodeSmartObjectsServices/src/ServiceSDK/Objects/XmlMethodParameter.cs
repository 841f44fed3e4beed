using System;
using System.Text;
using System.Web;
using System.Transactions;
#if NET35 || NET40
using System.Linq;
#endif

using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;

using SourceCode.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    /// <summary>
    /// The XmlMethodParameter is used in connection with Service Object Method Paramters
    /// </summary>
    [Serializable]
    [XmlRoot("parameter")]
    public class XmlMethodParameter : MethodParameter, IXmlSerializable
    {
        private XmlSchema _schema;
        private XPaths _xpaths;
        private XmlDocument _xmldocument;

        /// <summary>
        /// Default constructor
        /// </summary>
        public XmlMethodParameter()
            : this(String.Empty)
        { }

        /// <summary>
        /// Initialize a new instance of the XmlMethodParameter class with the specified name
        /// </summary>
        /// <param name="name">The name of the parameter</param>
        public XmlMethodParameter(string name)
            : this(name, new MetaData())
        { }

        /// <summary>
        /// Initialize a new instance of the XmlMethodParameter class with the specified name and meta-data
        /// </summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="metadata">The meta-data</param>
        public XmlMethodParameter(string name, MetaData metadata)
            : this(name, metadata, null)
        { }

        /// <summary>
        /// Initialize a new instance of the XmlMethodParameter class with the specified name, meta-data and XML schema
        /// </summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="metadata">The meta-data</param>
        /// <param name="schema">The XmlSchema</param>
        public XmlMethodParameter(string name, MetaData metadata, XmlSchema schema)
            : this(name, metadata, schema, new XPaths())
        { }

        /// <summary>
        /// Initialize a new instance of the XmlMethodParameter class with the specified name, meta-data and XML schema
        /// </summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="metadata">The meta-data</param>
        /// <param name="schema">The XmlSchema</param>
        /// <param name="xpaths">The XPaths</param>
        public XmlMethodParameter(string name, MetaData metadata, XmlSchema schema, XPaths xpaths)
            : base(name, typeof(string).FullName, SoType.Xml, metadata)
        {
            Schema = schema;
            XPaths = (xpaths != null) ? xpaths : new XPaths();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="progenitor">The object</param>
        /// <param name="parent">The parent</param>
        protected XmlMethodParameter(XmlMethodParameter progenitor, MethodParameters parent)
            : base(progenitor, parent)
        {
            if (progenitor == null)
                throw new ArgumentNullException("progenitor");

            if (progenitor._schema != null)
                _schema = progenitor._schema;

            if (progenitor._xpaths != null)
                _xpaths = progenitor._xpaths.DeepClone();

            if (progenitor._xmldocument != null)
                _xmldocument = (XmlDocument)progenitor._xmldocument.Clone();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the XPaths
        /// </summary>
        public XPaths XPaths
        {
            get { return _xpaths; }
            set { _xpaths = value; }
        }

        /// <summary>
        /// Gets or sets the XmlSchema
        /// </summary>
        public XmlSchema Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        /// <summary>
        /// Gets or sets the XmlDocument
        /// </summary>
        public XmlDocument XmlDocument
        {
            get { return _xmldocument; }
            set { _xmldocument = value; }
        }

        #endregion

        /// <summary>
        /// Sets the Value of the parameter
        /// </summary>
        /// <param name="inputObject">The Value</param>
        public void SetValue(string inputObject)
        {
            if (inputObject == null)
                return;

            if (!String.IsNullOrEmpty(inputObject))
            {
                XPathNavigator navigator = XmlExtensions.CreateXPathDocument(inputObject, false).CreateNavigator();
                XPathNavigator schemaNavigator = navigator.SelectSingleNode("xml/xmlschema");
                XPathNavigator xmldocumentNavigator = navigator.SelectSingleNode("xml/xmldocument");

                if (schemaNavigator == null)
                    _schema = null;
                else
                    DeserializeXmlSchema(schemaNavigator.InnerXml);

                if (xmldocumentNavigator == null)
                    _xmldocument = null;
                else
                    DeserializeXmlDocument(xmldocumentNavigator.InnerXml);

                if (_schema == null && _xmldocument == null)
                    Value = inputObject;
            }
            else
            {
                _xmldocument = null;
                _schema = null;
            }
        }

        #region Internal methods

        internal void DeserializeXmlSchema(string schema)
        {
            if (String.IsNullOrEmpty(schema))
            {
                Schema = null;
                return;
            }

            XmlSerializer schemaSerializer = SerializerCache.Instance.GetSerializer<XmlSchema>();
            Schema = new XmlSchema();
            using (XmlReader schemaReader = XmlExtensions.CreateXmlReader(schema, false))
                Schema = (XmlSchema)schemaSerializer.Deserialize(schemaReader);
        }

        internal void DeserializeXmlDocument(string document)
        {
            if (String.IsNullOrEmpty(document))
            {
                XmlDocument = null;
                return;
            }

            XmlSerializer xmldocumentSerializer = SerializerCache.Instance.GetSerializer<XmlDocument>();
            XmlDocument = new XmlDocument();
            using (XmlReader schemaReader = XmlExtensions.CreateXmlReader(document, false))
                XmlDocument = (XmlDocument)xmldocumentSerializer.Deserialize(schemaReader);
        }

        internal string SerializeXmlSchema()
        {
            if (Schema == null)
                return string.Empty;

            StringBuilder output = new StringBuilder();
            XmlWriterSettings xmlwSettings = new XmlWriterSettings();
            xmlwSettings.OmitXmlDeclaration = true;

            using (XmlWriter schemaWriter = XmlWriter.Create(output, xmlwSettings))
                SerializerCache.Instance.GetSerializer<XmlSchema>().Serialize(schemaWriter, Schema);

            return output.ToString();
        }

        internal string SerializeXmlDocument()
        {
            if (XmlDocument == null)
                return string.Empty;

            StringBuilder output = new StringBuilder();
            XmlWriterSettings xmlwSettings = new XmlWriterSettings();
            xmlwSettings.OmitXmlDeclaration = true;

            using (XmlWriter schemaWriter = XmlWriter.Create(output, xmlwSettings))
                SerializerCache.Instance.GetSerializer<XmlDocument>().Serialize(schemaWriter, XmlDocument);

            return output.ToString();
        }

        internal string SerializeValue()
        {
            StringBuilder _value = new StringBuilder();

            _value.Append(String.Concat("<xml>"));

            if (Schema == null)
                _value.Append("<xmlschema/>");
            else
            {
                _value.Append("<xmlschema>");
                _value.Append(SerializeXmlSchema());
                _value.Append("</xmlschema>");
            }

            if (_xmldocument == null)
                _value.Append("<xmldocument/>");
            else
            {
                _value.Append("<xmldocument>");
                _value.Append(SerializeXmlDocument());
                _value.Append("</xmldocument>");
            }

            _value.Append("</xml>");
            return _value.ToString();
        }

        internal override MethodParameter DeepClone(MethodParameters parent)
        {
            return new XmlMethodParameter(this, parent);
        }

        #endregion

        #region IXmlSerializable Members

        XmlSchema IXmlSerializable.GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void ReadXml(XmlReader reader)
        {
            if (reader.IsStartElement(ServiceLookupResource.Parameter))
            {
                if (!reader.IsEmptyElement)
                {
                    Name = reader.GetAttribute(ServiceLookupResource.Name);
                    Type = reader.GetAttribute(ServiceLookupResource.Type);
                    string soType = reader.GetAttribute(ServiceLookupResource.SOType);
                    if (!String.IsNullOrEmpty(soType))
                        SoType = (SoType)Enum.Parse(typeof(SoType), soType, true);

                    reader.ReadStartElement(ServiceLookupResource.Parameter);

                    if (reader.IsStartElement(ServiceLookupResource.MetaData))
                    {
                        XmlSerializer metaSerializer = SerializerCache.Instance.GetSerializer<MetaData>();
                        MetaData = (MetaData)metaSerializer.Deserialize(reader);
                    }

                    if (reader.IsStartElement(ServiceLookupResource.Mapping))
                    {
                        XmlSerializer mappingSerializer = SerializerCache.Instance.GetSerializer<Mapping>();
                        _mapping = (Mapping)mappingSerializer.Deserialize(reader);
                    }

                    if (reader.IsStartElement(ServiceLookupResource.Value))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            System.Type _type = null;
                            if (!string.IsNullOrEmpty(Type))
                                _type = System.Type.GetType(Type, false);
                            _type = _type ?? typeof(string);
                            reader.ReadStartElement(ServiceLookupResource.Value);

                            string _value = (!reader.IsStartElement()) ? reader.ReadString() : reader.ReadOuterXml();
                            Value = GetValueAsObject(_type, _value);

                            reader.ReadEndElement();
                        }
                        else
                        {
                            Value = null;
                            reader.Skip();
                        }
                    }
                    else
                        Value = null;

                    if (reader.IsStartElement(ServiceLookupResource.Schema))
                    {
                        if (reader.IsEmptyElement)
                            reader.Skip();
                        else
                        {
                            reader.ReadStartElement(ServiceLookupResource.Schema);
                            XmlSerializer schemaSerializer = SerializerCache.Instance.GetSerializer<XmlSchema>();
                            Schema = (XmlSchema)schemaSerializer.Deserialize(reader);
                            reader.ReadEndElement();
                        }
                    }
                    else
                        Schema = null;

                    if (reader.IsStartElement(ServiceLookupResource.XmlDocument))
                    {
                        if (reader.IsEmptyElement)
                            reader.Skip();
                        else
                        {
                            reader.ReadStartElement(ServiceLookupResource.XmlDocument);
                            XmlSerializer xmlDocSerializer = SerializerCache.Instance.GetSerializer<XmlDocument>();
                            XmlDocument = (XmlDocument)xmlDocSerializer.Deserialize(reader);
                            reader.ReadEndElement();
                        }
                    }
                    else
                        XmlDocument = null;

                    if (reader.IsStartElement(ServiceLookupResource.XPaths))
                    {
                        XmlSerializer xpaths = SerializerCache.Instance.GetSerializer<XPaths>();
                        XPaths = (XPaths)xpaths.Deserialize(reader);
                    }
                    else
                        XPaths = null;

                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);

            if (Schema != null)
            {
                writer.WriteStartElement(ServiceLookupResource.Schema);
                Schema.Write(writer);
                writer.WriteEndElement();
            }

            if (XmlDocument != null)
            {
                writer.WriteStartElement(ServiceLookupResource.XmlDocument);
                XmlDocument.WriteTo(writer);
                writer.WriteEndElement();
            }

            if (XPaths != null)
            {
                XmlSerializer xpaths = SerializerCache.Instance.GetSerializer<XPaths>();
                xpaths.Serialize(writer, XPaths);
            }
        }

        #endregion
    }
}
