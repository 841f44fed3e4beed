// Stand-in (see the project file): at the first request it runs the startup class named by the
// appSetting owin:appStartup ("Namespace.Class, Assembly"); each request is then handed to the OWIN
// pipeline, and what no middleware answers goes on through ASP.NET (pages, handlers, files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Compilation;
using System.Web.Configuration;
using Owin;

namespace Microsoft.Owin.Host.SystemWeb
{
    public class OwinHttpModule : IHttpModule
    {
        private const string NotHandledKey = "host.NotHandled";
        private static readonly object Lock = new object();
        private static OwinMiddleware _pipeline;
        internal static readonly CancellationTokenSource AppDisposing = new CancellationTokenSource();

        public void Init(HttpApplication context)
        {
            lock (Lock)
            {
                if (_pipeline == null)
                    _pipeline = BuildPipeline();
            }
            // Every request enters the pipeline at PostAuthenticateRequest, and stage markers are
            // not honoured here; Katana runs unmarked middleware at PreHandlerExecute.
            context.PostAuthenticateRequest += (sender, e) => Invoke(((HttpApplication)sender).Context);
        }

        private static OwinMiddleware BuildPipeline()
        {
            // Only this appSetting names the startup class here; Katana also finds one by an
            // OwinStartup attribute or by a Startup class found by convention.
            string startupName = WebConfigurationManager.AppSettings["owin:appStartup"];
            if (string.IsNullOrEmpty(startupName))
                throw new InvalidOperationException("The appSetting owin:appStartup names no startup class.");
            Type startupType = Type.GetType(startupName, false) ?? BuildManager.GetType(startupName, true);
            var app = new AppBuilder();
            startupType.GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(Activator.CreateInstance(startupType), new object[] { app });
            HttpRuntime.Cache.Insert("owin.AppDisposing", AppDisposing, null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration,
                System.Web.Caching.CacheItemPriority.NotRemovable, (key, value, reason) => AppDisposing.Cancel());
            return app.Build(new EndOfPipeline());
        }

        private static void Invoke(HttpContext httpContext)
        {
            HttpRequest request = httpContext.Request;
            string pathBase = request.ApplicationPath.TrimEnd('/');
            string path = request.Path.Substring(pathBase.Length);
            // The response body is buffered in memory and copied out only after the whole pipeline
            // has finished, where Katana writes straight to ASP.NET's output stream.
            var context = new OwinContext(new Dictionary<string, object>(StringComparer.Ordinal)
            {
                { "owin.Version", "1.0" },
                { "owin.CallCancelled", AppDisposing.Token },
                { "owin.RequestMethod", request.HttpMethod },
                { "owin.RequestScheme", request.Url.Scheme },
                { "owin.RequestProtocol", request.ServerVariables["SERVER_PROTOCOL"] ?? "HTTP/1.1" },
                { "owin.RequestPathBase", pathBase },
                { "owin.RequestPath", string.IsNullOrEmpty(path) ? "/" : path },
                { "owin.RequestQueryString", request.Url.Query.TrimStart('?') },
                { "owin.RequestHeaders", request.Headers.AllKeys.ToDictionary(k => k, k => request.Headers.GetValues(k), StringComparer.OrdinalIgnoreCase) },
                { "owin.RequestBody", request.InputStream },
                { "owin.ResponseHeaders", new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase) },
                { "owin.ResponseBody", new MemoryStream() },
                { "server.RemoteIpAddress", request.UserHostAddress },
                { "server.LocalPort", request.Url.Port.ToString() },
                { "server.IsLocal", request.IsLocal },
                { "server.User", httpContext.User ?? new GenericPrincipal(new GenericIdentity(""), new string[0]) },
                { "host.AppName", HttpRuntime.AppDomainAppId ?? "site" },
                { "System.Web.HttpContextBase", new HttpContextWrapper(httpContext) },
            });

            httpContext.Items[HttpContextBaseExtensions.EnvironmentKey] = context.Environment;

            // Continuations run on the thread pool, not on ASP.NET's context that this thread waits on.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                // The pipeline runs synchronously and holds the request thread until it completes,
                // where Katana hooks in through asynchronous event handlers.
                _pipeline.Invoke(context).GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            if (context.Environment.ContainsKey(NotHandledKey))
                return;

            HttpResponse response = httpContext.Response;
            response.StatusCode = context.Response.StatusCode;
            if (context.Response.ReasonPhrase != null)
                response.StatusDescription = context.Response.ReasonPhrase;
            foreach (var header in context.Response.Headers)
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    response.ContentType = header.Value.FirstOrDefault();
                else if (!string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase))
                    foreach (string value in header.Value)
                        response.AppendHeader(header.Key, value);
            }
            ((MemoryStream)context.Response.Body).WriteTo(response.OutputStream);
            httpContext.ApplicationInstance.CompleteRequest();
        }

        public void Dispose()
        {
        }

        private sealed class EndOfPipeline : OwinMiddleware
        {
            public EndOfPipeline() : base(null)
            {
            }

            public override Task Invoke(IOwinContext context)
            {
                context.Environment[NotHandledKey] = true;
                return Task.FromResult(0);
            }
        }
    }
}
