/*
 * Holds the extension description of a service instance. It combines the instance identity, copied
 * in by the owning ServiceInstance, with the ExtendObjects read from a serviceextend element.
 * ReadXml lets servicename and serviceguid attributes override the copied identity, and passes the
 * element body to the ExtendObjectCollection.
 */
using System;
using System.Xml;

namespace SourceCode.SmartObjects.Runtime
{
    public class ServiceExtender : ContainerXmlTextSerializable
    {
        private string _serviceName = string.Empty;
        private Guid _serviceGuid;
        private string _serviceInstanceType = string.Empty;
        /// <summary>
        /// Assigned by ServiceInstance from its own Metadata; this class never reads it from XML.
        /// </summary>
        private MetaDataDefinition _serviceMetaData = new MetaDataDefinition();
        private ExtendObjectCollection _extendObjects;
        private bool _canExtend;

        internal ServiceExtender()
        {
            // The extend-object collection is created with this extender passed as its owner.
            _extendObjects = new ExtendObjectCollection(this);
        }

        public string ServiceName
        {
            get { return _serviceName; }
            internal set { _serviceName = value; }
        }

        public Guid ServiceGuid
        {
            get { return _serviceGuid; }
            internal set { _serviceGuid = value; }
        }

        public string ServiceInstanceType
        {
            get { return _serviceInstanceType; }
            internal set { _serviceInstanceType = value; }
        }

        internal MetaDataDefinition ServiceMetaData
        {
            get { return _serviceMetaData; }
            set { _serviceMetaData = value; }
        }

        public ExtendObjectCollection ExtendObjects
        {
            get { return _extendObjects; }
            protected set { _extendObjects = value; }
        }

        internal bool CanExtend
        {
            get { return _canExtend; }
            set { _canExtend = value; }
        }

        public override void ReadXml(XmlTextReader reader)
        {
            // A reader that is not on serviceextend is left where it is.
            if (reader.IsStartElement("serviceextend"))
            {
                string serviceName = reader.GetAttribute("servicename");
                string serviceGuid = reader.GetAttribute("serviceguid");
                // An attribute overrides only when present. A serviceextend without these
                // attributes keeps the name and guid the owning instance assigned beforehand.
                if (serviceName != null)
                {
                    this.ServiceName = serviceName;
                }
                if (serviceGuid != null)
                {
                    this.ServiceGuid = new Guid(serviceGuid);
                }
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("serviceextend");
                    // The collection reads the extend objects from the element body. The following
                    // ReadEndElement expects the collection to stop on the serviceextend end tag.
                    ExtendObjects.ReadXml(reader);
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
