/*
 * Holds one service object's data (properties, methods, metadata and its service instance) and
 * converts it to and from an objectdata element, an execute package string, and preview
 * ServiceObject and ServiceInstance models. On read, methods whose isdefined flag is false are
 * copied into ExtendibleMethods and matching entries are removed from Methods; on write the two
 * lists are merged into one methods block. The preview object gets its properties before its
 * methods, because method indicators resolve property references by name. A ServiceExtender
 * container supplies the service instance details; otherwise the serviceinstanceguid attribute
 * does.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class ExtendObject : ContainerXmlTextSerializable, IMetadata, IExtendObject
    {
        /// <summary>
        /// Filled during ReadXml with the undefined methods moved out of Methods; WriteXml writes
        /// them back after Methods.
        /// </summary>
        private ExtendObjectMethodCollection _extendibleMethods;
        private ServiceExtendRequest _extendRequest;
        private ExtendObjectMethodCollection _methods;
        private ExtendObjectPropertyCollection _properties;
        private ServiceExtender _serviceExtender;
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        private string _name = string.Empty;
        private Guid _serviceInstanceGuid = Guid.Empty;
        private MetaDataDefinition _serviceInstanceMetaData = new MetaDataDefinition();
        private string _serviceInstanceName = string.Empty;
        private string _serviceInstanceType = string.Empty;
        private string _type = string.Empty;
        /// <summary>
        /// Stays empty unless ReadXml finds a non-empty version attribute. WriteXml always writes
        /// it, so an empty value round-trips as empty.
        /// </summary>
        private string _version = string.Empty;

        public ExtendObject()
        {
            _methods = new ExtendObjectMethodCollection(this);
            _properties = new ExtendObjectPropertyCollection(this);
            _extendibleMethods = new ExtendObjectMethodCollection(this);
        }

        public ExtendObjectMethodCollection ExtendibleMethods
        {
            get { return _extendibleMethods; }
            set { _extendibleMethods = value; }
        }

        public ServiceExtendRequest ExtendRequest
        {
            get { return _extendRequest; }
            internal set { _extendRequest = value; }
        }

        public MetaDataDefinition Metadata
        {
            get { return _metadata; }
            internal set { _metadata = value; }
        }

        public ExtendObjectMethodCollection Methods
        {
            get { return _methods; }
            protected set { _methods = value; }
        }

        public ExtendObjectPropertyCollection Properties
        {
            get { return _properties; }
            protected set { _properties = value; }
        }

        public ServiceExtender ServiceExtender
        {
            get { return _serviceExtender; }
            internal set { _serviceExtender = value; }
        }

        public Guid ServiceInstanceGuid
        {
            get { return _serviceInstanceGuid; }
            set { _serviceInstanceGuid = value; }
        }

        public MetaDataDefinition ServiceInstanceMetaData
        {
            get { return _serviceInstanceMetaData; }
            set { _serviceInstanceMetaData = value; }
        }

        public string ServiceInstanceName
        {
            get { return _serviceInstanceName; }
            set { _serviceInstanceName = value; }
        }

        public string ServiceInstanceType
        {
            get { return _serviceInstanceType; }
            set { _serviceInstanceType = value; }
        }

        public SmartObjectDefinition SmartObjectDefinition
        {
            get { return Container as SmartObjectDefinition; }
        }

        public string Type
        {
            get { return _type; }
            internal set { _type = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        #region Non-Interface Members

        /// <summary>
        /// First adds each property the indicator lists by name, then every property of this object
        /// whose ExtendType matches one of the indicator's extend types, compared as lowercased
        /// strings. The lookups go through previewObject.Properties by name, so the preview must
        /// already hold those properties. A property that is both named and matched by type is
        /// added once per match, since no duplicates are filtered here.
        /// </summary>
        public void AddPropertyReference(ServiceObject previewObject, ServiceObjectPropertyReferenceCollection collection, MethodIndicator indicator)
        {
            foreach (ExtendObjectProperty item in indicator.Properties)
            {
                collection.Add(previewObject.Properties[item.Name]);
            }

            foreach (ExtendPropertyType extendType in indicator.ExtendTypes)
            {
                foreach (ExtendObjectProperty item in Properties)
                {
                    if (item.ExtendType.ToString().ToLower() == extendType.ToString().ToLower())
                    {
                        collection.Add(previewObject.Properties[item.Name]);
                    }
                }
            }
        }

        /// <summary>
        /// Nests serviceinstance, serviceextend, objects and objectdata elements, and the four
        /// WriteEndElement calls at the end close them innermost first. Only methods whose
        /// IsDefined is false go into the methods element, so defined methods are left out of the
        /// package.
        /// </summary>
        public string BuildExecutePackage()
        {
            using (StringWriter writer = new StringWriter())
            {
                using (XmlTextWriter xmlWriter = new XmlTextWriter(writer))
                {
                    xmlWriter.WriteStartElement("serviceinstance");
                    xmlWriter.WriteAttributeString("name", ServiceInstanceName);
                    xmlWriter.WriteAttributeString("guid", ServiceInstanceGuid.ToString());
                    xmlWriter.WriteStartElement("serviceextend");
                    xmlWriter.WriteAttributeString("extendrequest", ExtendRequest.ToString().ToLower());
                    xmlWriter.WriteStartElement("objects");
                    xmlWriter.WriteStartElement("objectdata");
                    xmlWriter.WriteAttributeString("name", Name);
                    xmlWriter.WriteAttributeString("type", Type);
                    xmlWriter.WriteAttributeString("guid", Guid.ToString());
                    Metadata.WriteXml(xmlWriter);
                    Properties.WriteXml(xmlWriter);

                    xmlWriter.WriteStartElement("methods");
                    foreach (ExtendObjectMethod item in Methods)
                    {
                        if (!item.IsDefined)
                        {
                            item.WriteXml(xmlWriter);
                        }
                    }
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }
                return writer.ToString();
            }
        }

        /// <summary>
        /// Parses a new instance through the inherited FromXml. With no container, ReadXml takes
        /// the serviceinstanceguid attribute for the instance guid.
        /// </summary>
        public static ExtendObject Create(string XmlString)
        {
            ExtendObject result = new ExtendObject();
            result.FromXml(XmlString);
            return result;
        }

        /// <summary>
        /// Builds a fresh instance and object on each call. Metadata objects are assigned, not
        /// copied, so the preview shares them with this object. All properties are added before any
        /// method so that AddPropertyReference can find them by name. For example, an Inputs
        /// indicator naming "Id" puts the preview's "Id" property into that method's
        /// InputProperties, while Parameters indicators add nothing.
        /// </summary>
        public ServiceObject GetPreviewServiceObject()
        {
            ServiceInstance serviceInstance = new ServiceInstance();
            ServiceObject serviceObject = new ServiceObject();

            serviceInstance.Name = ServiceInstanceName;
            serviceInstance.Guid = ServiceInstanceGuid;
            serviceInstance.ServiceType = ServiceInstanceType;
            serviceInstance.Metadata = ServiceInstanceMetaData;

            serviceObject.Name = Name;
            serviceObject.ServiceObjectType = Type;
            serviceObject.Guid = Guid;
            serviceObject.Metadata = Metadata;

            foreach (ExtendObjectProperty item in Properties)
            {
                ServiceObjectProperty serviceObjectProperty = new ServiceObjectProperty();
                serviceObject.Properties.Add(serviceObjectProperty);
                serviceObjectProperty.Name = item.Name;
                serviceObjectProperty.ServicePropertyType = item.ServicePropertyType;
                serviceObjectProperty.Type = item.Type;
                serviceObjectProperty.ExtendType = item.ExtendType;
                serviceObjectProperty.Metadata = item.Metadata;
            }

            foreach (ExtendObjectMethod item in Methods)
            {
                ServiceObjectMethod serviceObjectMethod = new ServiceObjectMethod();
                serviceObject.Methods.Add(serviceObjectMethod);
                serviceObjectMethod.Name = item.Name;
                serviceObjectMethod.Type = item.Type;
                serviceObjectMethod.Metadata = item.Metadata;

                foreach (MethodIndicator indicator in item.Indicators)
                {
                    switch (indicator.IndicatorType)
                    {
                        case MethodIndicatorType.Requireds:
                            {
                                AddPropertyReference(serviceObject, serviceObjectMethod.Validation.RequiredProperties, indicator);
                                break;
                            }
                        case MethodIndicatorType.Inputs:
                            {
                                AddPropertyReference(serviceObject, serviceObjectMethod.InputProperties, indicator);
                                break;
                            }
                        case MethodIndicatorType.Returns:
                            {
                                AddPropertyReference(serviceObject, serviceObjectMethod.ReturnProperties, indicator);
                                break;
                            }
                        case MethodIndicatorType.Parameters:
                            {
                                break;
                            }
                    }
                }
            }
            // The returned object is attached to the new instance, which carries the service
            // instance name, guid, type and metadata.
            serviceInstance.ServiceObjects.Add(serviceObject);
            return serviceObject;
        }

        /// <summary>
        /// Always uses ServiceInstanceGuid; the name and display name depend on the container.
        /// Inside a smart object definition, the name is the guid text and the display name is
        /// prefixed with the definition's display name. Inside a ServiceExtender, both are
        /// ServiceInstanceName. Otherwise, both are the guid text.
        /// </summary>
        public ServiceInstance GetServiceInstance()
        {
            ServiceInstance serviceInstance = new ServiceInstance();

            if (SmartObjectDefinition != null)
            {
                serviceInstance.Guid = ServiceInstanceGuid;
                serviceInstance.Name = ServiceInstanceGuid.ToString();
                serviceInstance.Metadata.DisplayName = "Extend ServiceInstance : " + SmartObjectDefinition.DisplayName;
            }
            else if (Container is ServiceExtender)
            {
                serviceInstance.Guid = ServiceInstanceGuid;
                serviceInstance.Name = ServiceInstanceName;
                serviceInstance.Metadata.DisplayName = ServiceInstanceName;
            }
            else
            {
                serviceInstance.Guid = ServiceInstanceGuid;
                serviceInstance.Name = ServiceInstanceGuid.ToString();
                serviceInstance.Metadata.DisplayName = serviceInstance.Name;
            }
            return serviceInstance;
        }

        #endregion Non-Interface Members

        #region XmlTextSerializable Implementation

        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("objectdata"))
            {
                if (!reader.IsEmptyElement)
                {
                    // Inside a ServiceExtender, the instance details are copied from the extender
                    // and any serviceinstanceguid attribute is ignored; elsewhere only the guid is
                    // read from that attribute.
                    if (Container is ServiceExtender)
                    {
                        ServiceExtender serviceExtender = Container as ServiceExtender;
                        ServiceInstanceGuid = serviceExtender.ServiceGuid;
                        ServiceInstanceName = serviceExtender.ServiceName;
                        ServiceInstanceType = serviceExtender.ServiceInstanceType;
                        ServiceInstanceMetaData = serviceExtender.ServiceMetaData;
                    }
                    else
                    {
                        if (reader.GetAttribute("serviceinstanceguid") != null)
                        {
                            ServiceInstanceGuid = new Guid(reader.GetAttribute("serviceinstanceguid"));
                        }
                    }

                    Name = reader.GetAttribute("name");
                    Type = reader.GetAttribute("type");
                    // Version and guid keep their previous values when the attributes are missing
                    // or empty; a malformed guid throws.
                    if (!String.IsNullOrEmpty(reader.GetAttribute("version")))
                    {
                        Version = reader.GetAttribute("version");
                    }

                    if (!String.IsNullOrEmpty(reader.GetAttribute("guid")))
                    {
                        Guid = new Guid(reader.GetAttribute("guid"));
                    }

                    reader.ReadStartElement("objectdata");
                    // Loops until the reader sits on the objectdata end tag. Each pass hands the
                    // reader to the metadata, property and method readers, in that order.
                    while (reader.Name != "objectdata")
                    {
                        int startLine = reader.LineNumber;
                        int start = reader.LinePosition;
                        Metadata.ReadXml(reader);
                        Properties.ReadXml(reader);
                        Methods.ReadXml(reader);

                        // Undefined methods are collected first; then, for each one, the method
                        // that GetMethodByType returns for its type is removed from Methods.
                        foreach (ExtendObjectMethod item in Methods)
                        {
                            if (!item.IsDefined)
                            {
                                ExtendibleMethods.Add(item);
                            }
                        }

                        foreach (ExtendObjectMethod item in ExtendibleMethods)
                        {
                            ExtendObjectMethod test = null;
                            test = Methods.GetMethodByType(item.Type);
                            if (test != null)
                            {
                                Methods.Remove(test);
                            }
                        }
                        // If a pass consumed nothing, the reader has not moved, so the loop stops
                        // with an exception instead of spinning forever.
                        if (start == reader.LinePosition && startLine == reader.LineNumber)
                        {
                            throw new Exception(string.Format("Error intenal loop", Name));
                        }
                    }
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
            // A temporary collection, owned by a throwaway ExtendObject, merges Methods and
            // ExtendibleMethods for output without adding items to either list.
            ExtendObjectMethodCollection methods = new ExtendObjectMethodCollection(new ExtendObject());
            writer.WriteStartElement("objectdata");
            writer.WriteAttributeString("name", Name);
            // Type is already a string; it is lowercased on output, so a read-write cycle stores
            // it in lowercase.
            writer.WriteAttributeString("type", Type.ToString().ToLower());
            writer.WriteAttributeString("guid", Guid.ToString());
            writer.WriteAttributeString("version", Version);
            // serviceinstanceguid is always written, though ReadXml ignores it when the object
            // sits in a ServiceExtender.
            writer.WriteAttributeString("serviceinstanceguid", ServiceInstanceGuid.ToString());
            Metadata.WriteXml(writer);
            Properties.WriteXml(writer);
            foreach (ExtendObjectMethod item in Methods)
            {
                methods.Add(item);
            }
            foreach (ExtendObjectMethod item in ExtendibleMethods)
            {
                methods.Add(item);
            }
            methods.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion XmlTextSerializable Implementation
    }
}
