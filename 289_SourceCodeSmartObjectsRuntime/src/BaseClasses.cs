using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml;
using SourceCode.SmartObjects.ServiceBrokerStore;

namespace SourceCode.SmartObjects.Runtime
{
    /// <summary>Lightweight UDM property</summary>
    public class XmlServiceObjectProperty : ServiceObjectProperty
    {
        /// <summary>Constructor</summary>
        internal XmlServiceObjectProperty()
            : base()
        {
            this._mappings = new MappingCollection(this);
        }

        /// <summary>Mappings of the property</summary>
        public MappingCollection Mappings
        {
            get { return this._mappings; }
            protected set { this._mappings = value; }
        }
        private MappingCollection _mappings;

        /// <summary>Schema</summary>
        public System.Xml.Schema.XmlSchema Schema
        {
            get { return this._xmlSchema; }
            internal set { this._xmlSchema = value; }
        }
        private System.Xml.Schema.XmlSchema _xmlSchema;

        /// <summary>XML document</summary>
        public System.Xml.XmlDocument XmlDocument
        {
            get
            {
                if (this._xmlDocument == null)
                    this._xmlDocument = new System.Xml.XmlDocument();
                return this._xmlDocument;
            }
            internal set { this._xmlDocument = value; }
        }
        private System.Xml.XmlDocument _xmlDocument;

        /// <summary>Parse XML</summary>
        public override void ReadXml(XmlTextReader reader)
        {
            // Re-wraps the reader so a caller-supplied reader gets the same entity and DTD
            // restrictions as one from FromXml.
            reader = XMLHelper.EnsureSecureXmlTextReader(reader);
            if (reader.IsStartElement("property"))
            {
                this.Name = reader.GetAttribute("name");

                // The sotype attribute is parsed case-insensitively; an unknown name makes
                // Enum.Parse throw.
                if (reader.GetAttribute("sotype") != null)
                    this.Type = (SmartObjectDataType)Enum.Parse(typeof(SmartObjectDataType), reader.GetAttribute("sotype"), true);

                if (reader.GetAttribute("type") != null)
                    this.ServicePropertyType = reader.GetAttribute("type");

                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("property");

                    if (reader.IsStartElement("metadata"))
                        this.Metadata.ReadXml(reader);

                    // Loops until the reader reaches the closing property tag; each pass reads
                    // optional mappings, schema, document and skipped xpaths/value blocks in this
                    // fixed order.
                    while (reader.Name != "property")
                    {
                        int iPos = reader.LinePosition;
                        int iLn = reader.LineNumber;
                        this.Mappings.ReadXml(reader);

                        bool isSchemaWrapped = false;
                        // The schema may appear bare or inside a schema wrapper; only the wrapped
                        // form needs a matching end tag.
                        if (reader.IsStartElement("schema"))
                        {
                            isSchemaWrapped = true;
                            reader.ReadStartElement("schema");
                        }

                        // Only the xs and xsd prefixes are recognised as an inline schema.
                        if (reader.IsStartElement("xs:schema") || reader.IsStartElement("xsd:schema"))
                        {
                            System.Xml.Serialization.XmlSerializer serializeSchema = new System.Xml.Serialization.XmlSerializer(typeof(System.Xml.Schema.XmlSchema));
                            this.Schema = new System.Xml.Schema.XmlSchema();
                            this.Schema = (System.Xml.Schema.XmlSchema)serializeSchema.Deserialize(reader);
                        }

                        if (isSchemaWrapped)
                            reader.ReadEndElement(); //'schema'

                        // The XML document is read only when wrapped in xmldocument, since without
                        // a wrapper the serializer has no element to bound it.
                        bool isWrapped = false;
                        if (reader.IsStartElement("xmldocument"))
                        {
                            isWrapped = true;
                            reader.ReadStartElement("xmldocument");
                        }

                        if (isWrapped)
                        {
                            System.Xml.Serialization.XmlSerializer serializeXmlDocument = new System.Xml.Serialization.XmlSerializer(typeof(System.Xml.XmlDocument));
                            this.XmlDocument = new System.Xml.XmlDocument();
                            this.XmlDocument = (System.Xml.XmlDocument)serializeXmlDocument.Deserialize(reader);
                        }

                        if (isWrapped)
                            reader.ReadEndElement(); //'xmldocument'

                        // xpaths and value content is skipped, not stored on this property.
                        if (reader.IsStartElement("xpaths"))
                            reader.Skip();

                        if (reader.IsStartElement("value"))
                            reader.Skip();

                        if (iPos == reader.LinePosition && iLn == reader.LineNumber)
                            throw new Exception(string.Format("Error internal loop: {0}", this.GetType().ToString()));
                    }

                    reader.ReadEndElement(); //'property'
                }
                else
                {
                    // A self-closing property is skipped whole so the reader moves past it with
                    // only its attributes read.
                    reader.Skip();
                }
            }
        }
    }

    /// <summary>Represents the Smart AssociatedProperty collection for a smart object</summary>
    public class AssociatedPropertyCollection : CollectionBaseXmlTextSerializable<AssociatedProperty, AssociationDefinition>
    {
        /// <summary>
        /// Constructor - Related items can only be constructed internally
        /// </summary>
        /// <param name="associationDefinition"></param>
        internal AssociatedPropertyCollection(AssociationDefinition associationDefinition) : base(associationDefinition) { }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("properties", "property", reader, this, GetItemType());
        }

    }

    /// <summary>Represents a collection of Smart Association Definitions</summary>
    public class AssociationDefinitionCollection : CollectionBaseXmlTextSerializable<AssociationDefinition, ContainerXmlTextSerializable>
    {
        /// <summary>
        /// Constuctor - Can only be constructed internally
        /// </summary>
        /// <param name="smartObjectDefinition"></param>
        internal AssociationDefinitionCollection(ContainerXmlTextSerializable smartObjectDefinition) : base(smartObjectDefinition) { }
        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("associations", "association", reader, this, GetItemType());
        }
    }

    /// <summary>
    /// Execution Block Collection for methods
    /// </summary>
    public class ExecutionBlockCollection : CollectionBaseXmlTextSerializable<ExecutionBlock, SmartMethodDefinition>
    {
        /// <summary>
        /// Service Instance Collection - Readonly
        /// </summary>
        /// <param name="smartMethodDefinition"></param>
        internal ExecutionBlockCollection(SmartMethodDefinition smartMethodDefinition) : base(smartMethodDefinition) { }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("serviceinstances", "serviceinstance", reader, this, GetItemType());
        }
    }

    /// <summary>
    /// ExtendObjectCollection Class
    /// </summary>
    public class ExtendObjectCollection : CollectionBaseXmlTextSerializable<ExtendObject, ServiceExtender>
    {
        ///<summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="serviceExtender"></param>
        internal ExtendObjectCollection(ServiceExtender serviceExtender) : base(serviceExtender) { }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("objects", "objectdata", reader, this, GetItemType());
        }
    }

    /// <summary>
    /// ExtendObjectMethodCollection Class
    /// </summary>
    public class ExtendObjectMethodCollection : CollectionBaseXmlTextSerializable<ExtendObjectMethod, ExtendObject>
    {
        ///<summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="extendObject"></param>
        internal ExtendObjectMethodCollection(ExtendObject extendObject) : base(extendObject) { }

        /// <summary>
        /// Get Method indicator of a particular type or null if not defined
        /// </summary>
        /// <param name="methodType"></param>
        /// <returns></returns>
        internal ExtendObjectMethod GetMethodByType(MethodType methodType)
        {
            // Returns the first method of the given type, or null when none matches.
            for (int i = 0; i < this.Count; i++)
                if (this[i].Type == methodType)
                    return this[i];
            return null;
        }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("methods", "methoddata", reader, this, GetItemType());
        }

        /// <summary>
        /// Write XML
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("methods");
            foreach (ExtendObjectMethod methodIndicator in InnerList)
                methodIndicator.WriteXml(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// ExtendObjectPropertyCollection Class
    /// </summary>
    public class ExtendObjectPropertyCollection : CollectionBaseXmlTextSerializable<ExtendObjectProperty, ExtendObject>
    {
        ///<summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="extendObject"></param>
        internal ExtendObjectPropertyCollection(ExtendObject extendObject) : base(extendObject) { }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("properties", "propertydata", reader, this, GetItemType());
        }

        /// <summary>
        /// Write XML
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("properties");
            foreach (ExtendObjectProperty propertyData in InnerList)
                propertyData.WriteXml(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// FolderCollection Class
    /// </summary>
    public class FolderCollection : CollectionBaseXmlTextSerializable<Folder, ContainerXmlTextSerializable>
    {
        /// <summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="parentObject"></param>
        internal FolderCollection(ContainerXmlTextSerializable parentObject) : base(parentObject) { }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            bool wrapped = false;
            if (reader.IsStartElement("servicefolder"))
            {
                // The optional servicefolder wrapper is consumed here so the folders element can
                // be read beneath it.
                reader.ReadStartElement(); //<servicefolder>
                wrapped = true;
            }

            XMLHelper.ReadCollectionXml("folders", "folder", reader, this, GetItemType());

            if (wrapped)
                reader.ReadEndElement(); //'servicefolder'
        }
    }

    /// <summary>
    /// MappingCollection Class
    /// </summary>
    public class MappingCollection : CollectionBaseXmlTextSerializable<Mapping, ContainerXmlTextSerializable>
    {
        /// <summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="xmlServiceObjectProperty"></param>
        internal MappingCollection(XmlServiceObjectProperty xmlServiceObjectProperty) : base(xmlServiceObjectProperty) { }

        /// <summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="xmlServiceObjectMethodParameter"></param>
        internal MappingCollection(XmlServiceObjectMethodParameter xmlServiceObjectMethodParameter) : base(xmlServiceObjectMethodParameter) { }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("mappings", "mapping", reader, this, GetItemType());
        }
    }

    /// <summary>
    /// MethodIndicatorCollection Class
    /// </summary>
    public class MethodIndicatorCollection : CollectionBaseXmlTextSerializable<MethodIndicator, ExtendObjectMethod>
    {
        /// <summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="extendObjectMethod"></param>
        internal MethodIndicatorCollection(ExtendObjectMethod extendObjectMethod) : base(extendObjectMethod) { }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            // Reads indicators until the reader reaches the methoddata element that encloses them,
            // so this relies on the caller's surrounding structure.
            if (!reader.IsEmptyElement)
            {
                while (reader.Name != "methoddata")
                {
                    MethodIndicator mi = new MethodIndicator();
                    // Added before reading so the indicator's Container is set from the parent
                    // first.
                    this.Add(mi);
                    mi.ReadXml(reader);

                    //Move reader to next element
                    reader.IsStartElement();
                }
            }
            else
            {
                reader.Skip();
            }
        }

        /// <summary>
        /// Write XMl
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlTextWriter writer)
        {
            foreach (MethodIndicator methodIndicator in InnerList)
                methodIndicator.WriteXml(writer);
        }
    }

    /// <summary>
    /// ServiceCollection Class
    /// </summary>
    public class ServiceCollection : CollectionBaseXmlTextSerializable<Service, ServiceExplorer>
    {
        /// <summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="serviceExplorer"></param>
        internal ServiceCollection(ServiceExplorer serviceExplorer) : base(serviceExplorer) { }
        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            //Added support to read services and servicetypes in the service collection
            XMLHelper.ReadCollectionXml("servicetypes", "servicetype", reader, this, GetItemType());
            // Both the servicetypes and services wrappers are accepted, each with servicetype
            // items; whichever is present is read and an absent one is passed over.
            XMLHelper.ReadCollectionXml("services", "servicetype", reader, this, GetItemType());
        }
    }

    /// <summary>
    /// ServiceElementDefinitionCollection Class
    /// </summary>
    public class ServiceElementDefinitionCollection : CollectionBaseXmlTextSerializable<ServiceElementDefinition, MetaDataDefinition>
    {
        /// <summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="metadDataDefinition"></param>
        internal ServiceElementDefinitionCollection(MetaDataDefinition metadDataDefinition) : base(metadDataDefinition) { }
        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("service", "key", reader, this, GetItemType());
        }

        /// <summary>
        /// Write XML
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("service");
            foreach (ServiceElementDefinition serviceElementDefinition in InnerList)
                serviceElementDefinition.WriteXml(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// ServiceInstanceCollection Class
    /// </summary>
    public class ServiceInstanceCollection : CollectionBaseXmlTextSerializable<ServiceInstance, Service>
    {
        /// <summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="service"></param>
        internal ServiceInstanceCollection(Service service) : base(service) { }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("serviceinstances", "serviceinstance", reader, this, GetItemType());
        }
    }
    /// <summary>
    /// ServiceJoinCollection Class
    /// </summary>
    public class ServiceJoinCollection : CollectionBaseXmlTextSerializable<ServiceJoin, ServiceJoinDetails>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceJoinDetails"></param>
        public ServiceJoinCollection(ServiceJoinDetails serviceJoinDetails) : base(serviceJoinDetails) { }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            // The first call handles the properly wrapped form; the loop below picks up join items
            // left directly at this level.
            XMLHelper.ReadCollectionXml("joins", "join", reader, this, GetItemType());

            //Handles case where the name of the Collection is the singular instead of the plural.
            //Example is <joins><join></joins> (matches case in this method)
            //vs. the correct <joins><joins><join></joins></joins> (Which the previous line will handle)
            if (reader.Name == "join")
            {
                // Each ServiceJoin must consume its element, or this loop never ends since no
                // position check is made here.
                while (reader.IsStartElement("join"))
                {
                    ServiceJoin serviceJoin = new ServiceJoin();
                    this.Add(serviceJoin);
                    serviceJoin.ReadXml(reader);
                }
            }
        }
    }
    /// <summary>
    /// ServiceJoinConditionCollection Class
    /// </summary>
    public class ServiceJoinConditionCollection : CollectionBaseXmlTextSerializable<ServiceJoinCondition, ServiceJoin>
    {
        /// <summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="serviceJoin"></param>
        internal ServiceJoinConditionCollection(ServiceJoin serviceJoin) : base(serviceJoin) { }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("conditions", "condition", reader, this, GetItemType());
        }
    }

    /// <summary>
    /// ServiceObjectCollection Class
    /// </summary>
    public class ServiceObjectCollection : CollectionBaseXmlTextSerializable<ServiceObject, ServiceInstance>
    {
        /// <summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="parentObject"></param>
        internal ServiceObjectCollection(ServiceInstance parentObject) : base(parentObject) { }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("objects", "object", reader, this, GetItemType());
        }
    }
    /// <summary>
    /// ServiceObjectMethodCollection Class
    /// </summary>
    public class ServiceObjectMethodCollection : CollectionBaseXmlTextSerializable<ServiceObjectMethod, ServiceObject>
    {
        /// <summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="serviceObject"></param>
        internal ServiceObjectMethodCollection(ServiceObject serviceObject) : base(serviceObject) { }
        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("methods", "method", reader, this, GetItemType());
        }
    }
    /// <summary>
    /// ServiceObjectMethodParameterCollection Class
    /// </summary>
    public class ServiceObjectMethodParameterCollection : CollectionBaseXmlTextSerializable<ServiceObjectMethodParameter, ServiceObjectMethod>
    {
        /// <summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="serviceObjectMethod"></param>
        internal ServiceObjectMethodParameterCollection(ServiceObjectMethod serviceObjectMethod) : base(serviceObjectMethod) { }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("parameters"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("parameters"); //<parameters>??

                    while (reader.IsStartElement("parameter"))
                    {
                        // A parameter with no sotype attribute is treated as Text.
                        SmartObjectDataType soType = SmartObjectDataType.Text;

                        if (reader.GetAttribute("sotype") != null)
                            soType = (SmartObjectDataType)Enum.Parse(typeof(SmartObjectDataType), reader.GetAttribute("sotype"), true);

                        // XML-typed parameters get the subtype that also reads mappings, schema
                        // and document content.
                        if (soType == SmartObjectDataType.Xml)
                        {
                            //Lightweight UDM upgrade
                            XmlServiceObjectMethodParameter serviceObjectMethodParameter = new XmlServiceObjectMethodParameter();
                            this.Add(serviceObjectMethodParameter);
                            serviceObjectMethodParameter.ReadXml(reader);
                        }
                        else
                        {
                            ServiceObjectMethodParameter serviceObjectMethodParameter = new ServiceObjectMethodParameter();
                            this.Add(serviceObjectMethodParameter);
                            serviceObjectMethodParameter.ReadXml(reader);
                        }
                    }

                    reader.ReadEndElement(); //<parameters>??
                }
                else
                {
                    reader.Skip();
                }
            }
        }
    }
    /// <summary>
    /// ServiceObjectPropertyCollection Class
    /// </summary>
    public class ServiceObjectPropertyCollection : CollectionBaseXmlTextSerializable<ServiceObjectProperty, ServiceObject>
    {
        /// <summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="serviceObject"></param>
        internal ServiceObjectPropertyCollection(ServiceObject serviceObject) : base(serviceObject) { }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("properties"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("properties"); //<properties>??

                    while (reader.IsStartElement("property"))
                    {
                        SmartObjectDataType soType = SmartObjectDataType.Text;

                        if (reader.GetAttribute("sotype") != null)
                            soType = (SmartObjectDataType)Enum.Parse(typeof(SmartObjectDataType), reader.GetAttribute("sotype"), true);

                        // XML-typed properties are read as XmlServiceObjectProperty so their
                        // schema and document are kept.
                        if (soType == SmartObjectDataType.Xml)
                        {
                            //Lightweight UDM upgrade
                            XmlServiceObjectProperty serviceObjectProperty = new XmlServiceObjectProperty();
                            this.Add(serviceObjectProperty);
                            serviceObjectProperty.ReadXml(reader);
                        }
                        else
                        {
                            ServiceObjectProperty serviceObjectProperty = new ServiceObjectProperty();
                            this.Add(serviceObjectProperty);
                            serviceObjectProperty.ReadXml(reader);
                        }
                    }

                    reader.ReadEndElement(); //<properties>??
                }
                else
                {
                    reader.Skip();
                }
            }
        }
    }
    /// <summary>
    /// SmartMethodDefinitionCollection Class
    /// </summary>
    public class SmartMethodDefinitionCollection : CollectionBaseXmlTextSerializable<SmartMethodDefinition, SmartObjectDefinition>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="smartObject"></param>
        public SmartMethodDefinitionCollection(SmartObjectDefinition smartObject) : base(smartObject) { }
        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("methods", "method", reader, this, GetItemType());
        }
    }

    /// <summary>
    /// SmartMethodParameterDefinitionCollection Class
    /// </summary>
    public class SmartMethodParameterDefinitionCollection : CollectionBaseXmlTextSerializable<SmartMethodParameterDefinition, SmartMethodDefinition>
    {
        /// <summary>
        /// Constructor - Can only be constructed internally
        /// </summary>
        /// <param name="smartMethod"></param>
        internal SmartMethodParameterDefinitionCollection(SmartMethodDefinition smartMethod) : base(smartMethod) { }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("parameters", "parameter", reader, this, GetItemType());
        }
    }
    /// <summary>
    /// SmartObjectDefinitionCollection Class
    /// </summary>
    public class SmartObjectDefinitionCollection : CollectionBaseXmlTextSerializable<SmartObjectDefinition, SmartObjectDefinitionsPublish>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="smartObjectPublish"></param>
        public SmartObjectDefinitionCollection(SmartObjectDefinitionsPublish smartObjectPublish) : base(smartObjectPublish) { }
        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            // Three possible root layouts are tried in turn; items from all present layouts land
            // in the same collection.
            XMLHelper.ReadCollectionXml("smartobjectdefinitions", "smartobjectroot", reader, this, GetItemType());
            XMLHelper.ReadCollectionXml("smartobjectspublish", "smartobjectroot", reader, this, GetItemType());
            XMLHelper.ReadCollectionXml("smartobjects", "smartobject", reader, this, GetItemType());
        }

        /// <summary>
        /// Since it is legal for the V-Block API to return collections of SOs, we should implement a filter to select the 'right' SO for further processing.
        /// </summary>
        /// <param name="serviceInstanceGuid"></param>
        /// <param name="serviceObjectName"></param>
        /// <returns></returns>
        public SmartObjectDefinition GetGeneratedSmartObject(Guid serviceInstanceGuid, string serviceObjectName)
        {
            // Returns the first definition matching both the service instance and object name, or
            // null when none does; the name compare is case-sensitive.
            return (this.OfType<SmartObjectDefinition>().Where(s => s.BaseServiceInstanceGuid == serviceInstanceGuid && s.BaseServiceObjectName == serviceObjectName)).FirstOrDefault();
        }
    }
    /// <summary>
    /// SmartPropertyDefinitionCollection Class
    /// </summary>
    public class SmartPropertyDefinitionCollection : CollectionBaseXmlTextSerializable<SmartPropertyDefinition, ContainerXmlTextSerializable>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="container"></param>
        public SmartPropertyDefinitionCollection(ContainerXmlTextSerializable container) : base(container) { }

        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlTextReader reader)
        {
            XMLHelper.ReadCollectionXml("properties", "property", reader, this, GetItemType());
        }
    }

    /// <summary>
    /// ContainerXmlTextSerializable Class
    /// </summary>
    public abstract class ContainerXmlTextSerializable : IXmlTextSerialization
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// DisplayName
        /// </summary>
        public string DisplayName
        {
            get { return ToString(); }
        }

        /// <summary>
        /// Container
        /// </summary>
        internal ContainerXmlTextSerializable Container { get; set; }

        /// <summary>
        /// Guid
        /// </summary>
        internal Guid Guid { get; set; }

        /// <summary>
        /// From XML
        /// </summary>
        /// <param name="strXml"></param>
        public void FromXml(string strXml)
        {
            XMLHelper.FromXml(this, strXml);
        }

        /// <summary>
        /// Read XML
        /// </summary>
        /// <param name="reader"></param>
        public abstract void ReadXml(XmlTextReader reader);

        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString()
        {
            // Items implementing IMetadata show their metadata display name; others fall back to
            // Name, which may be null.
            if (this is IMetadata)
                return ((IMetadata)this).Metadata.DisplayName;
            return this.Name;
        }
    }

    /// <summary>
    /// Xml Serialize Collection Class
    /// </summary>
    /// <typeparam name="TItem"></typeparam>
    public abstract class CollectionBaseXmlTextSerializable<TItem, TParent> :
         Collection<TItem>,
         IXmlTextSerialization
              where TItem : ContainerXmlTextSerializable
              where TParent : ContainerXmlTextSerializable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        protected CollectionBaseXmlTextSerializable(TParent parent)
            : base()
        {
            // Every collection needs a parent, because inserted items take their Container from
            // it.
            if (parent == null)
                throw new Exception(string.Format(@"Parent can not be null for collection.  Type: {0}", this.GetType().ToString()));

            Parent = parent;
        }

        /// <summary>
        /// GetItemType
        /// </summary>
        /// <returns></returns>
        public Type GetItemType()
        {
            return typeof(TItem);
        }

        /// <summary>
        /// Read XML
        /// </summary>
        /// <param name="reader"></param>
        public abstract void ReadXml(XmlTextReader reader);

        /// <summary>
        /// Parent Object
        /// </summary>
        protected TParent Parent { get; }

        /// <summary>
        /// Direct access to the list.
        /// Read-Only property.
        /// </summary>
        public Collection<TItem> InnerList
        {
            // Returns the collection itself, not a copy, so changes through it affect this
            // collection.
            get { return this; }
        }

        /// <summary>
        /// Item by name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal TItem this[string name]
        {
            get
            {
                // Lookup uses current-culture case-insensitive comparison while ContainsName uses
                // ordinal, so the two can disagree on some names; an item with a null Name throws
                // here.
                return this.FirstOrDefault(i => i.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Name exists in collection.
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public bool ContainsName(string Name)
        {
            foreach (TItem Item in this)
                if (String.Compare(Item.Name, Name, StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
            return false;
        }

        /// <summary>
        /// GetIndexByName
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int GetIndexByName(string name)
        {
            // Returns the index of the first name match, or -1 when none exists.
            TItem item = this[name];
            if (item != null)
                return this.IndexOf(item);
            return -1;
        }

        /// <summary>
        /// GetItemIndex
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int GetItemIndex(string name)
        {
            return GetIndexByName(name);
        }

        /// <summary>
        /// Inherit the container from the parent if the item is moved to another list
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        protected override void InsertItem(int index, TItem item)
        {
            // Every insert, including Add, points the item's Container at this collection's
            // parent, so moving an item between lists rebinds it.
            item.Container = (ContainerXmlTextSerializable)this.Parent;
            base.InsertItem(index, item);
        }
    }

    /// <summary>
    /// Static XML methods used by the SerializableCollection derived classes
    /// </summary>
    public static class XMLHelper
    {
        /// <summary>
        /// FromXml
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="strXml"></param>
        public static void FromXml(IXmlTextSerialization obj, string strXml)
        {
            // Null and empty input are both rejected before any reader is created.
            if (string.IsNullOrEmpty(strXml))
                throw new Exception("Error object not found");

            try
            {
                using (System.IO.StringReader sr = new System.IO.StringReader(strXml))
                {
                    using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(sr))
                    {
                        // The reader is wrapped before its first read so that DTD and resolver
                        // settings are in force for the whole document.
                        obj.ReadXml(EnsureSecureXmlTextReader(reader));
                    }
                }
            }
            catch (Exception sEx)
            {
                // c is null when obj is not a ContainerXmlTextSerializable, and then building the
                // message throws a NullReferenceException instead.
                ContainerXmlTextSerializable c = obj as ContainerXmlTextSerializable;
                StringBuilder sb = new StringBuilder(String.Format(@"Deserialize error '{0}' '{1}' '{2}'", c.GetType().ToString(), c.Name, sEx.Message));
                // The new exception carries only the type, name and inner message; the original
                // stack trace is not kept.
                throw new Exception(sb.ToString());
            }
        }

        /// <summary>
        /// ReadCollectionXml
        /// </summary>
        /// <param name="colName"></param>
        /// <param name="itemName"></param>
        /// <param name="reader"></param>
        /// <param name="container"></param>
        /// <param name="itemType"></param>
        public static void ReadCollectionXml(string colName, string itemName, XmlTextReader reader, IList container, Type itemType)
        {
            // An empty colName means the items sit directly at the current level with no wrapping
            // element, so no start or end tag is consumed for it.
            if (reader.IsStartElement(colName) || colName == string.Empty)
            {
                if (colName == string.Empty || !reader.IsEmptyElement)
                {
                    if (colName != string.Empty)
                        reader.ReadStartElement(); //<colName>??

                    // A self-closing element with attributes still counts as content here, so the
                    // item loop runs instead of skipping it.
                    if (!reader.IsEmptyElement || reader.AttributeCount > 0)
                    {
                        while (reader.IsStartElement(itemName))
                        {
                            // The reader position is taken before each item so that an item whose
                            // ReadXml consumes nothing is detected instead of looping forever on
                            // the same element.
                            int iPos = reader.LinePosition;
                            int iLn = reader.LineNumber;
                            ContainerXmlTextSerializable newObj = createNewObject(itemType);
                            // The item is added before it is read, so InsertItem sets its
                            // Container first and ReadXml can already reach the parent.
                            container.Add(newObj);
                            newObj.ReadXml(reader);
                            // Non-short-circuit '&' evaluates both comparisons; the result matches
                            // '&&' since both sides are plain int comparisons.
                            if (iPos == reader.LinePosition & iLn == reader.LineNumber)
                                throw new Exception(string.Format("Error intenal loop: {0}", itemType.ToString()));
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }

                    if (colName != string.Empty)
                        reader.ReadEndElement(); //</colName>??
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// Create a new object
        /// </summary>
        /// <param name="typeofObject"></param>
        /// <returns></returns>
        public static ContainerXmlTextSerializable createNewObject(Type typeofObject)
        {
            object newItem = new object();
            try
            {
                // The true flag allows non-public constructors, which the internal item
                // constructors need.
                newItem = Activator.CreateInstance(typeofObject, true);
            }
            catch (Exception exc)
            {
                newItem = null;
                throw exc;
            }
            return (ContainerXmlTextSerializable)newItem;
        }

        /// <summary>
        /// Provide a static helper to make sure the 'Runtime Management' services always use the correct settings to protect XmlTextReader instances from XXE attacks.
        /// </summary>
        public static XmlTextReader EnsureSecureXmlTextReader(XmlTextReader reader)
        {
            // Null passes straight through, so callers that wrap a reader before use still fail on
            // their own null checks rather than here.
            if (reader == null)
            { 
                return reader;
            }
            
            //NOTE: It looks like setting XmlTextReader.DtdProgressing = Prohibit will take care of the execution of Entity expansion in XML files.
            if (reader.Settings != null)
            {
                reader.Settings.IgnoreProcessingInstructions = true;
                // Caps the characters produced by entity expansion at 1024 when settings exist, as
                // a second limit beside the DTD ban.
                reader.Settings.MaxCharactersFromEntities = 1024;
                reader.Settings.XmlResolver = null;
            }

            // Prohibiting DTDs makes the reader throw on any DOCTYPE, so inline entity
            // declarations are never expanded; documents carrying a DOCTYPE cannot be read at all.
            reader.DtdProcessing = DtdProcessing.Prohibit;
            // With no resolver the reader cannot fetch external resources named in the document.
            reader.XmlResolver = null;
            
            return reader;
        }
    }
}
