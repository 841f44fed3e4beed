// Stand-in (see the project file): the OWIN host puts the ASP.NET context in the request's
// environment under "System.Web.HttpContextBase".
using System;
using System.Web;

namespace Microsoft.AspNet.SignalR
{
    public static class RequestExtensions
    {
        public static HttpContextBase GetHttpContext(this IRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            return request.Environment.TryGetValue(typeof(HttpContextBase).FullName, out object context) ? context as HttpContextBase : null;
        }
    }
}
