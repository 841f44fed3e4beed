/*
 * Wraps a single service instance owned by a smart method definition. It reads its own name from
 * the execblock attribute of a serviceinstance element and hands the rest of that element to the
 * instance.
 */
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class ExecutionBlock : ContainerXmlTextSerializable
    {
        private ServiceInstance _serviceInstance = new ServiceInstance();

        public ExecutionBlock()
        {
            // Sets the instance's container to this block so the instance can reach its block.
            ServiceInstance.Container = this;
        }

        public ServiceInstance ServiceInstance
        {
            get { return _serviceInstance; }
        }

        public System.Guid ServiceInstanceGuid
        {
            get { return ServiceInstance.Guid; }
        }

        /// <summary>
        /// Reads the first service object, so the instance must hold at least one.
        /// </summary>
        public string ServiceObjectName
        {
            get { return ServiceInstance.ServiceObjects[0].Name; }
        }

        public IEnumerable<ServiceObject> ServiceObjects
        {
            get { return _serviceInstance.ServiceObjects; }
        }

        public string ServiceType
        {
            get { return ServiceInstance.ServiceType; }
        }

        public SmartMethodDefinition SmartMethodDefinition
        {
            get { return Container as SmartMethodDefinition; }
        }

        public override void ReadXml(XmlTextReader reader)
        {
            // Any other element leaves Name, the instance and the reader position unchanged.
            if (reader.IsStartElement("serviceinstance"))
            {
                Name = reader.GetAttribute("execblock");
                ServiceInstance.ReadXml(reader);
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            ServiceInstance.WriteXml(writer);
        }
    }
}
