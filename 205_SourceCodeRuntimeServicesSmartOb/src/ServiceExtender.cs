/*
 * Carries the extension data of a service instance: the owning service's name and guid, its type
 * and metadata, and a collection of extendable objects. ReadXml reads a serviceextend element,
 * taking name and guid from its attributes and the contents from ExtendObjectCollection, and
 * WriteXml writes the same element. Type, metadata, CanExtend and ExtendRequest are not part of
 * the XML. Code in the same assembly fills them in, as ServiceInstance does before reading.
 */
using System;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class ServiceExtender : ContainerXmlTextSerializable
    {
        #region Fields

        private bool _canExtend;
        private ExtendObjectCollection _extendObjects;
        private ServiceExtendRequest _extendRequest;
        private Guid _serviceGuid;
        private string _serviceInstanceType = string.Empty;
        private MetaDataDefinition _serviceMetaData = new MetaDataDefinition();
        private string _serviceName = string.Empty;

        #endregion Fields

        #region Constructors

        public ServiceExtender()
        {
            _extendObjects = new ExtendObjectCollection(this);
        }

        #endregion Constructors

        #region Properties

        public bool CanExtend
        {
            get { return _canExtend; }

            set { _canExtend = value; }
        }

        public ExtendObjectCollection ExtendObjects
        {
            get { return _extendObjects; }

            protected set { _extendObjects = value; }
        }

        public ServiceExtendRequest ExtendRequest
        {
            get { return _extendRequest; }

            internal set { _extendRequest = value; }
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

        public MetaDataDefinition ServiceMetaData
        {
            get { return _serviceMetaData; }

            set { _serviceMetaData = value; }
        }

        public string ServiceName
        {
            get { return _serviceName; }

            internal set { _serviceName = value; }
        }

        #endregion Properties

        #region Methods

        public override void ReadXml(XmlTextReader reader)
        {
            // When the reader is not on a serviceextend start tag, nothing is read and the reader
            // does not move.
            if (reader.IsStartElement("serviceextend"))
            {
                var serviceName = reader.GetAttribute("servicename");
                var serviceGuid = reader.GetAttribute("serviceguid");

                if (serviceName != null)
                {
                    this.ServiceName = serviceName;
                }

                // An absent guid attribute leaves ServiceGuid unchanged, while a malformed one
                // makes the Guid constructor throw FormatException.
                if (serviceGuid != null)
                {
                    this.ServiceGuid = new Guid(serviceGuid);
                }

                if (!reader.IsEmptyElement){
                    // ReadStartElement steps inside so ExtendObjects reads the children.
                    // ReadEndElement then requires the reader to stand on the matching end tag.
                    reader.ReadStartElement("serviceextend");
                    this.ExtendObjects.ReadXml(reader);
                    reader.ReadEndElement();
                }else{
                    reader.Skip();
                }

            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("serviceextend");
            writer.WriteAttributeString("servicename", this.ServiceName);
            // Both attributes are always written; an unset ServiceGuid comes out as Guid.Empty and
            // reads back as the same value.
            writer.WriteAttributeString("serviceguid", this.ServiceGuid.ToString());
            this.ExtendObjects.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion
    }
}
