/*
 * Sets up the web application. On start it builds one Autofac container with global and legacy
 * tenant registrations and wraps it in a container provider, which pages reach through
 * IContainerProviderAccessor to resolve per-request services. On an unhandled error, an
 * HttpException keeps its own status code. Any other exception is turned into a 500 response whose
 * body is a JSON-serialized exception carrying only the message.
 */
using System;
using Autofac;
using Autofac.Integration.Web;
using SourceCode.BeltaTia.SignalR;

namespace SourceCode.BeltaTia
{
    public partial class Global : System.Web.HttpApplication, IContainerProviderAccessor
    {
        /// <summary>
        /// Static, so every HttpApplication instance shares the single provider assigned in
        /// Application_Start.
        /// </summary>
        private static Autofac.Integration.Web.IContainerProvider _containerProvider;

        public Autofac.Integration.Web.IContainerProvider ContainerProvider
        {
            get
            {
                return _containerProvider;
            }
        }

        /// <summary>
        /// Global dependencies are registered before legacy tenant ones. In Autofac, a later
        /// registration of the same service becomes its default.
        /// </summary>
        protected void Application_Start(object sender, EventArgs e)
        {
            // Build DI Container

            var builder = new ContainerBuilder();

            // Configure the container

            StartUp.RegisterGlobalDependencies(builder);
            StartUp.RegisterLegacyTenantDependencies(builder);

            var container = builder.Build();

            // Configure global dependency resolver
            // This container will then be used across the web site

            _containerProvider = new Autofac.Integration.Web.ContainerProvider(container);
        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {
            Exception ex = Server.GetLastError();
            if (ex != null)
            {
                var httpex = ex as System.Web.HttpException;
                // For an HttpException only the status code is set, and the response body is left
                // to the rest of the pipeline.
                if (httpex != null)
                {
                    Response.StatusCode = httpex.GetHttpCode();
                }
                else
                {
                    string message = ex.Message;
                    // A SocketException is reported with a resource message instead of its own
                    // text.
                    if (ex is System.Net.Sockets.SocketException)
                        message = Resources.Resources.Exception_Host_Server_Not_Running;
                    // A fresh Exception holds only the message, so the serialized JSON omits the
                    // original stack trace and inner exceptions.
                    Exception exception = new Exception(message);
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(exception);
                    // Headers and content are cleared so that partial output from the failed
                    // request is not mixed with the JSON.
                    Response.Clear();
                    Response.ClearHeaders();
                    Response.ClearContent();
                    Response.Headers.Add("Content-type", "application/json");
                    Response.StatusCode = 500;
                    Response.ContentType = "application/json";
                    //Added response error exception in the outputstream to show in CALRELIO workflow exceptions after error redirect.
                    Response.Write(json);
                    // Ending the response stops further processing of the request once the JSON is
                    // written.
                    Response.End();
                }
            }
        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }
    }
}
