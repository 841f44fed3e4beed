// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Web.Configuration;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The access policies of a web application, with the authentication mode they apply to.
    /// </summary>
    public class SPPolicyCollection
    {
        internal SPPolicyCollection()
        {
            AuthenticationMode = AuthenticationMode.Windows;
        }

        public AuthenticationMode AuthenticationMode { get; set; }
    }
}
