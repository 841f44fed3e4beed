// Stand-in for the UDDI find_service request, sent with the names given (none: every service).
using System.Collections.Generic;
using System.Text;

using Microsoft.Uddi.Service;

namespace Microsoft.Uddi.Api
{
    public class FindService
    {
        private readonly List<string> _names = new List<string>();

        public List<string> Names { get { return _names; } }

        public ServiceList Send()
        {
            StringBuilder request = new StringBuilder("<find_service generic=\"2.0\" xmlns=\"" + Inquire.Namespace + "\">");
            // Only name elements are sent; a business key, find qualifiers, category bag, tModel
            // bag and row limit are never added to the request.
            foreach (string name in _names)
                request.Append("<name>").Append(Inquire.Escape(name)).Append("</name>");
            request.Append("</find_service>");
            return ServiceList.FromXml(Inquire.Send(request.ToString()));
        }
    }
}
