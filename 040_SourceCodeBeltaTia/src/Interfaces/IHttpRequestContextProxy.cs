/*
 * Declares a request context that exposes a URL helper proxy.
 */
using System.Web;
using System.Web.Http.Routing;

namespace SourceCode.BeltaTia.Interfaces
{
    interface IHttpRequestContextProxy
    {
        IUrlHelperProxy Url { get; }
    }
}
