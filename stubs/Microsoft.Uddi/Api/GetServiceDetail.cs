// Stand-in for the UDDI get_serviceDetail request for the services of the keys given.
using System.Collections.Generic;
using System.Text;

using Microsoft.Uddi.Service;

namespace Microsoft.Uddi.Api
{
    public class GetServiceDetail
    {
        private readonly List<string> _serviceKeys = new List<string>();

        public List<string> ServiceKeys { get { return _serviceKeys; } }

        public ServiceDetail Send()
        {
            StringBuilder request = new StringBuilder("<get_serviceDetail generic=\"2.0\" xmlns=\"" + Inquire.Namespace + "\">");
            foreach (string key in _serviceKeys)
                request.Append("<serviceKey>").Append(Inquire.Escape(key)).Append("</serviceKey>");
            request.Append("</get_serviceDetail>");
            return ServiceDetail.FromXml(Inquire.Send(request.ToString()));
        }
    }
}
