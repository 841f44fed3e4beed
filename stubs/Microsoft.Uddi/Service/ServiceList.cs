// Stand-in for the answer to find_service.
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.Uddi.Service
{
    public class ServiceList
    {
        private readonly List<ServiceInfo> _serviceInfos = new List<ServiceInfo>();

        public List<ServiceInfo> ServiceInfos { get { return _serviceInfos; } }

        internal static ServiceList FromXml(XmlElement element)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(element.OwnerDocument.NameTable);
            ns.AddNamespace("u", Inquire.Namespace);
            ServiceList list = new ServiceList();
            foreach (XmlElement info in element.SelectNodes("u:serviceInfos/u:serviceInfo", ns))
            {
                XmlNode name = info.SelectSingleNode("u:name", ns);
                // Only the first name of each serviceInfo is kept, and the list's truncated
                // attribute is not read.
                list._serviceInfos.Add(new ServiceInfo { ServiceKey = info.GetAttribute("serviceKey"), BusinessKey = info.GetAttribute("businessKey"), Name = (name == null) ? null : name.InnerText });
            }
            return list;
        }
    }
}
