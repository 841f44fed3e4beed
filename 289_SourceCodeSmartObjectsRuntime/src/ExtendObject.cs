/*
 * Models one object inside a service extend: its name, type, guid, version, metadata, properties
 * and methods, plus the name, guid, type and metadata of the parent service instance. ReadXml
 * fills it from an "objectdata" element and copies the parent instance details from a
 * ServiceExtender container when there is one. While reading, methods whose IsDefined is false go
 * into ExtendibleMethods, and whatever Methods.GetMethodByType returns for each of their types is
 * removed from Methods. GetPreviewServiceObject turns the object into a new ServiceObject under a
 * new ServiceInstance and resolves method indicators into property name lists. BuildExecutePackage
 * writes a serviceinstance/serviceextend XML string that holds the object and only its undefined
 * methods.
 */
using System.IO;
using System.Xml;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

namespace SourceCode.SmartObjects.Runtime
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Extend Objects part of the service extends.
    /// </summary>
    public class ExtendObject : ContainerXmlTextSerializable, IMetadata 
    {
        /// <summary>
        /// Written lower-cased as the "extendrequest" attribute by BuildExecutePackage.
        /// </summary>
        private ServiceExtendRequest _extendRequest;
        private ExtendObjectMethodCollection _methods;
        private ExtendObjectPropertyCollection _properties;
        /// <summary>
        /// Filled during ReadXml with the methods whose IsDefined is false; it shares this object
        /// as owner with Methods.
        /// </summary>
        private ExtendObjectMethodCollection _extendibleMethods;
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        private string _version = string.Empty;
        private string _type = string.Empty;
        private Guid _serviceInstanceGuid = System.Guid.Empty;
        private string _serviceInstanceName = string.Empty;
        private MetaDataDefinition _serviceInstanceMetaData = new MetaDataDefinition();
        /// <summary>
        /// Together with the three fields above, describes the parent service instance that
        /// GetPreviewServiceObject recreates and BuildExecutePackage names.
        /// </summary>
        private string _serviceInstanceType = string.Empty;

        internal ExtendObject()
        {
            // Each of the three collections gets this object as owner.
            this._methods = new ExtendObjectMethodCollection(this);
            this._properties = new ExtendObjectPropertyCollection(this);
            this._extendibleMethods = new ExtendObjectMethodCollection(this);
        }

        /// <summary>
        /// The new object has no Container, so when ReadXml reads the XML, the parent instance guid
        /// can come only from the "serviceinstanceguid" attribute.
        /// </summary>
        public static ExtendObject Create(string XmlString)
        {
            ExtendObject s = new ExtendObject();
            s.FromXml(XmlString);
            return s;
        }

        /// <summary>
        /// Gets the Metadata for the Extend Object.
        /// </summary>
        public MetaDataDefinition Metadata
        {
            get { return this._metadata; }
            internal set { this._metadata = value; }
        }

        /// <summary>
        /// Gets or sets version of the extend object (Pre 2010).
        /// </summary>
        public string Version
        {
            get { return this._version; }
            set { this._version = value; }
        }

        /// <summary>
        /// Gets the Type of the Extend Object.
        /// </summary>
        public string Type
        {
            get { return this._type; }
            internal set { this._type = value; }
        }

        /// <summary>
        /// Gets the Extend Object Methods.
        /// </summary>
        public ExtendObjectMethodCollection Methods
        {
            get { return this._methods; }
            // ReSharper disable once UnusedMember.Global
            // ReSharper disable once MemberCanBePrivate.Global
            protected set { this._methods = value; }
        }

        /// <summary>
        /// Gets the Extend Object Properties.
        /// </summary>
        public ExtendObjectPropertyCollection Properties
        {
            get { return this._properties; }
            // ReSharper disable once MemberCanBePrivate.Global
            // ReSharper disable once UnusedMember.Global
            protected set { this._properties = value; }
        }

        /// <summary>
        /// Gets the ExtendRequest
        /// </summary>
        public ServiceExtendRequest ExtendRequest 
        {
            get { return this._extendRequest; } 
            internal set { this._extendRequest = value; }
        }

        /// <summary>
        /// Gets or sets the service guid parent instance.
        /// </summary>
        internal Guid ServiceInstanceGuid
        {
            get { return this._serviceInstanceGuid; }
            set { this._serviceInstanceGuid = value; }
        }

        /// <summary>
        /// Gets or sets the service name of the parent instance.
        /// </summary>
        internal string ServiceInstanceName
        {
            get { return this._serviceInstanceName; }
            set { this._serviceInstanceName = value; }
        }

        /// <summary>
        /// Gets or sets the Metadata for the service instance of the parent instance.
        /// </summary>
        internal MetaDataDefinition ServiceInstanceMetaData
        {
            get { return this._serviceInstanceMetaData; }
            set { this._serviceInstanceMetaData = value; }
        }

        /// <summary>
        /// Gets or sets the instance type of the parent instance.
        /// </summary>
        internal string ServiceInstanceType
        {
            get { return this._serviceInstanceType; }
            set { this._serviceInstanceType = value; }
        }

        /// <summary>
        /// Gets the Extendible methods.
        /// </summary>
        internal ExtendObjectMethodCollection ExtendibleMethods
        {
            get { return this._extendibleMethods; }
            set { this._extendibleMethods = value; }
        }

        /// <summary>
        /// Gets the service object created from the extend.
        /// </summary>
        internal ServiceObject GetPreviewServiceObject()
        {
            // Create Parent Instance.
            ServiceInstance si = new ServiceInstance();
            // Fresh instance and object on every call; the metadata instances are assigned by
            // reference, so they are shared with this extend object rather than copied.
            ServiceObject so = new ServiceObject();
            si.Name = this.ServiceInstanceName;
            si.Guid = this.ServiceInstanceGuid;
            si.ServiceType = this.ServiceInstanceType;
            si.Metadata = this.ServiceInstanceMetaData;
            
            // Create Parent Object.
            so.Name = this.Name;
            so.ServiceObjectType = this.Type;
            so.Guid = this.Guid;
            so.Metadata = this.Metadata;
            
            // Setup Parent Properties.
            foreach (ExtendObjectProperty eoprop in this.Properties)
            {
                ServiceObjectProperty prop = new ServiceObjectProperty();
                // The property is added before its fields are set; because the list holds the
                // reference, the added item still ends up with the values.
                so.Properties.Add(prop);
                prop.Name = eoprop.Name;
                prop.ServicePropertyType = eoprop.ServicePropertyType;
                prop.Type = eoprop.Type;
                prop.ExtendType = eoprop.ExtendType;
                prop.Metadata = eoprop.Metadata;
            }

            // Setup Parent Methods.
            foreach (ExtendObjectMethod eomethod in this.Methods)
            {
                // Setup the method.
                ServiceObjectMethod method = new ServiceObjectMethod();
                so.Methods.Add(method);
                method.Name = eomethod.Name;
                method.Type = eomethod.Type;
                method.Metadata = eomethod.Metadata;

                // Each indicator fills one name list: Requireds into RequiredProperties, Inputs
                // into InputProperties and Returns into ReturnProperties. Parameters and any other
                // indicator type add nothing.
                foreach (MethodIndicator indicator in eomethod.Indicators)
                {
                    // Set Indicator Properties to Method.
                    switch (indicator.IndicatorType)
                    {
                        case MethodIndicatorType.Requireds:
                            AddPropertyReference(so, method.RequiredProperties, indicator);
                            break;
                        case MethodIndicatorType.Inputs:
                            AddPropertyReference(so, method.InputProperties, indicator);
                            break;
                        case MethodIndicatorType.Returns:
                            AddPropertyReference(so, method.ReturnProperties, indicator);
                            break;
                        case MethodIndicatorType.Parameters:
                            break;
                    }
                }
            }
            
            // Add parent obj to parent instance.
            si.ServiceObjects.Add(so);
            
            // Only the object is returned; the new instance is linked only through its
            // ServiceObjects list.
            return so;
        }

        internal string BuildExecutePackage()
        {
            // No WriteStartDocument call is made, so the package has no XML declaration and starts
            // at the serviceinstance element.
            using (StringWriter writtenPackage = new StringWriter())
            {
                using (XmlTextWriter x = new XmlTextWriter(writtenPackage))
                {
                    x.WriteStartElement("serviceinstance");
                    x.WriteAttributeString("name", this.ServiceInstanceName);
                    x.WriteAttributeString("guid", this.ServiceInstanceGuid.ToString());
                    
                    x.WriteStartElement("serviceextend");
                    // Written lower-cased, e.g. a value whose ToString is "Update" becomes
                    // "update".
                    x.WriteAttributeString("extendrequest", this.ExtendRequest.ToString().ToLowerInvariant());
                    x.WriteStartElement("objects");
                    x.WriteStartElement("objectdata");
                    x.WriteAttributeString("name", this.Name);
                    x.WriteAttributeString("type", this.Type);
                    x.WriteAttributeString("guid", this.Guid.ToString());
                    // Metadata.WriteXml always writes display name and description elements, even
                    // when they are empty.
                    this.Metadata.WriteXml(x);

                    this.Properties.WriteXml(x);
                    x.WriteStartElement("methods");
                    foreach (ExtendObjectMethod m in this.Methods)
                    {
                        // Only methods with IsDefined false are written; defined methods are left
                        // out of the package.
                        if (!m.IsDefined)
                        {
                            m.WriteXml(x);
                        }
                    }
                    // The end elements close in reverse order of opening: methods, objectdata,
                    // objects, serviceextend, serviceinstance.
                    x.WriteEndElement();//methods
                    x.WriteEndElement();//objectdata
                    x.WriteEndElement();//objects
                    x.WriteEndElement();//serviceextend
                    x.WriteEndElement();//serviceinstance
                }
                // Read after the XmlTextWriter has been disposed, which flushes its output into
                // the StringWriter; ToString still works on a closed StringWriter.
                string packageXml = writtenPackage.ToString();
                return packageXml;
            }
        }

        /// <summary>
        /// Adds names in two passes: first every property named directly on the indicator, then,
        /// for each extend type on the indicator, every property of this object whose ExtendType
        /// has the same name. A property listed directly that also matches an extend type is added
        /// twice.
        /// </summary>
        private void AddPropertyReference(ServiceObject previewObject, ICollection<string> collection, MethodIndicator indicator)
        {
            foreach (ExtendObjectProperty eoProperty in indicator.Properties)
            {
                collection.Add(eoProperty.Name);
            }
            foreach (ExtendPropertyType eoExtendType in indicator.ExtendTypes)
            {
                foreach (ExtendObjectProperty eoProperty in this.Properties)
                {
                    if (eoProperty.ExtendType.ToString().ToLowerInvariant() == eoExtendType.ToString().ToLowerInvariant())
                    {
                        collection.Add(eoProperty.Name);
                    }
                }
            }
        }

        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            if (reader.IsStartElement("objectdata"))
            {
                // A self-closing objectdata is skipped completely, so not even Name and Type are
                // read.
                if (!reader.IsEmptyElement)
                {
                    // Under a ServiceExtender, the parent instance details come from the container
                    // and the "serviceinstanceguid" attribute is not consulted.
                    if (this.Container is ServiceExtender)
                    {
                        var container = this.Container as ServiceExtender;
                        this.ServiceInstanceGuid = container.ServiceGuid;
                        this.ServiceInstanceName = container.ServiceName;
                        this.ServiceInstanceType = container.ServiceInstanceType;
                        this.ServiceInstanceMetaData = container.ServiceMetaData;
                    }
                    else if (reader.GetAttribute("serviceinstanceguid")!=null)
                    {
                        // A malformed guid throws FormatException.
                        this.ServiceInstanceGuid = new System.Guid(reader.GetAttribute("serviceinstanceguid"));
                    }

                    this.Name = reader.GetAttribute("name");
                    this.Type = reader.GetAttribute("type");
                    // Version and Guid are overwritten only when the attribute is non-empty;
                    // otherwise they keep their current values.
                    if (!string.IsNullOrEmpty(reader.GetAttribute("version")))
                    {
                        this.Version = reader.GetAttribute("version");
                    }
                    if (!string.IsNullOrEmpty(reader.GetAttribute("guid")))
                    {
                        this.Guid = new System.Guid(reader.GetAttribute("guid"));
                    }

                    reader.ReadStartElement("objectdata");
                    // Repeats until the reader reaches the objectdata end tag; each pass reads
                    // metadata, properties and methods in that order.
                    while (reader.Name != "objectdata") 
                    {
                        // The position is recorded so that a pass which consumes nothing, such as
                        // one facing an unexpected child element, throws instead of looping
                        // forever.
                        int pos = reader.LinePosition;
                        int line = reader.LineNumber;
                        this.Metadata.ReadXml(reader);
                        this.Properties.ReadXml(reader);
                        
                        this.Methods.ReadXml(reader);
                        foreach (ExtendObjectMethod eoMethod in this.Methods)
                        {
                            if (!eoMethod.IsDefined)
                            {
                                this.ExtendibleMethods.Add(eoMethod);
                            }
                        }

                        // For each undefined method, whatever GetMethodByType returns for its type
                        // is taken out of Methods.
                        foreach (ExtendObjectMethod eoMethod in this.ExtendibleMethods)
                        {
                            ExtendObjectMethod method = null;
                            method = this.Methods.GetMethodByType(eoMethod.Type);

                            if (method != null)
                            {
                                this.Methods.Remove(method);
                            }
                        }

                        if (pos == reader.LinePosition && line == reader.LineNumber)
                        {
                            throw new Exception(string.Format("Error intenal loop", this.Name));
                        }
                    }
                    // Consumes the objectdata end tag.
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }
    }
}
