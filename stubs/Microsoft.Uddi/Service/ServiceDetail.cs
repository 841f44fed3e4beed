// Stand-in for the answer to get_serviceDetail.
using System.Xml;

using Microsoft.Uddi.Binding;

namespace Microsoft.Uddi.Service
{
    public class ServiceDetail
    {
        private readonly BusinessServiceList _businessServices = new BusinessServiceList();

        public BusinessServiceList BusinessServices { get { return _businessServices; } }

        internal static ServiceDetail FromXml(XmlElement element)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(element.OwnerDocument.NameTable);
            ns.AddNamespace("u", Inquire.Namespace);
            ServiceDetail detail = new ServiceDetail();
            foreach (XmlElement service in element.SelectNodes("u:businessService", ns))
            {
                // Only the serviceKey is kept from each businessService; its businessKey
                // attribute, names, descriptions and category bag are dropped.
                BusinessService businessService = new BusinessService { ServiceKey = service.GetAttribute("serviceKey") };
                foreach (XmlElement template in service.SelectNodes("u:bindingTemplates/u:bindingTemplate", ns))
                    businessService.BindingTemplates.Add(BindingTemplate.FromXml(template, ns));
                detail._businessServices.Add(businessService);
            }
            return detail;
        }
    }
}
