/*
 * Pairs a service instance guid with its XML. SetXml stores the XML as given, and
 * ExecuteServiceObject overwrites the protected _xml with its combined document.
 */
using System;

namespace SourceCode.SmartObjects.ServiceBroker
{
    public class ExecuteServiceInstance
    {
        protected Guid _serviceInstanceGuid;
        protected string _xml;

        public ExecuteServiceInstance(Guid serviceInstanceGuid)
        {
            _serviceInstanceGuid = serviceInstanceGuid;
        }

        public Guid ServiceInstanceGuid => _serviceInstanceGuid;

        public string Xml => _xml;

        internal void SetXml(string xml)
        {
            _xml = xml;
        }
    }
}
