// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    /// <summary>The context of one site: its web and site collection sit on the current request context.</summary>
    public class ClientContext : ClientRuntimeContext
    {
        private Web _web;
        private Site _site;
        private ObjectPath _requestContext;

        public ClientContext(string webFullUrl)
            : base(webFullUrl)
        {
        }

        public ClientContext(Uri webFullUrl)
            : base(webFullUrl == null ? null : webFullUrl.AbsoluteUri)
        {
        }

        public ClientAuthenticationMode AuthenticationMode { get; set; }

        public bool FormDigestHandlingEnabled { get; set; } = true;

        private ObjectPath RequestContext => _requestContext ?? (_requestContext = new ObjectPathStaticProperty(this, "SP.RequestContext", "Current"));

        public Web Web => _web ?? (_web = new Web(this, new ObjectPathProperty(this, RequestContext, "Web")));

        public Site Site => _site ?? (_site = new Site(this, new ObjectPathProperty(this, RequestContext, "Site")));
    }
}
