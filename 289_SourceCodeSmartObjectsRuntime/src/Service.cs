/*
 * Reads a servicetype element into a service: its name and guid attributes, its metadata, then its
 * service instances, passing over any authentication and config blocks.
 */
using System;
using System.Xml;

namespace SourceCode.SmartObjects.Runtime
{
    /// <summary>
    /// This class represents a service type and its instances
    /// </summary>
    public class Service : ContainerXmlTextSerializable, IMetadata
    {
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        private ServiceInstanceCollection _serviceInstances;

        internal Service()
        {
            // The instance collection is created with this service passed as its owner.
            _serviceInstances = new ServiceInstanceCollection(this);
        }

        public MetaDataDefinition Metadata
        {
            get { return _metadata; }
            internal set { _metadata = value; }
        }     

        public ServiceInstanceCollection ServiceInstances
        {
            get { return _serviceInstances; }
            protected set { _serviceInstances = value; }
        }       

        public override void ReadXml(XmlTextReader reader)
        {
            // An empty servicetype is skipped whole, so name and guid stay unset.
            if (reader.IsStartElement("servicetype"))
            {
                if (reader.IsEmptyElement == false)
                {
                    Name = reader.GetAttribute("name");
                    // new Guid throws if the guid attribute is missing or is not a valid GUID
                    // string.
                    Guid = new Guid(reader.GetAttribute("guid"));
                    reader.ReadStartElement("servicetype");  //moves to the next tag after servicetype
                    // Order matters here: metadata first, then the optional authentication and
                    // config blocks, then the instances. Each reader continues from where the
                    // previous one left the reader.
                    Metadata.ReadXml(reader);
                    if (reader.IsStartElement("authentication"))
                        reader.Skip();
                    if (reader.IsStartElement("config"))
                        reader.Skip();

                    ServiceInstances.ReadXml(reader);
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
