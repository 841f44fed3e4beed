// Stand-in (see the project file): the OWIN context of the ASP.NET request that the module (OwinHttpModule) handed
// to the OWIN pipeline, for the code that runs after it (MVC controllers).
using System;
using Microsoft.Owin;

namespace System.Web
{
    public static class HttpContextBaseExtensions
    {
        internal const string EnvironmentKey = "owin.Environment";

        public static IOwinContext GetOwinContext(this HttpRequestBase request)
        {
            var environment = request.RequestContext.HttpContext.Items[EnvironmentKey] as System.Collections.Generic.IDictionary<string, object>;
            if (environment == null)
                throw new InvalidOperationException("No owin.Environment item was found in the context.");
            return new OwinContext(environment);
        }
    }
}
