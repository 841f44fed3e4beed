/*
 * Chooses the HTTP handler for authentication pages by comparing each request's app-relative path
 * against page paths from appSettings. Those paths, and a custom login handler type name, are
 * honoured only when "K2AH.EnableCustomLogin" is true; otherwise the constructor restores the
 * built-in defaults. The login page and the ajax call share one handler, which is either
 * MultiAuthLoginHandler or a custom type loaded from an assembly-qualified name and kept in the
 * ASP.NET cache for one minute. Any exception while choosing is wrapped in an ExceptionHandler
 * instead of reaching ASP.NET. WriteResponse is a shared helper that writes a finished body and
 * ends the request.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SourceCode.Security.Claims.Common;
using SourceCode.Security.Claims.Web.Handlers;
using Newtonsoft.Json.Linq;
using System.Web.Configuration;
using SourceCode.Security.Claims.Web.AppFramework;
using SourceCode.Security.Claims.Web.Shared;
using SourceCode.Security.Claims.Web.Providers;
using System.IdentityModel.Services;
using SourceCode.Security.Claims.Web.Properties;

namespace SourceCode.Security.Claims.Web
{
    /// <summary>
    /// Generates the AuthSP HttpHandlers (once registered in Web.config or using the module)
    /// </summary>
    internal class K2AuthenticationHandlerFactory : IHttpHandlerFactory
    {
        /// <summary>
        /// Built-in app-relative paths, used whenever custom login is off or a setting is absent.
        /// </summary>
        const string defaultSPAutorizePage = "~/_trust/spauthorize.aspx";
        const string defaultMultiAuthAjaxcall = "~/_trust/MultiAuthAjaxCall.ashx";
        const string defaultFBALoginPage = "~/_trust/login.aspx";
        const string defaultFBALogoutPage = "~/_trust/logout.aspx";
        /// <summary>
        /// The default handler name works as a sentinel: any other value is treated as a type name
        /// to load.
        /// </summary>
        const string defaultFBALoginPageHandler = "MultiAuthLoginHandler";
        /// <summary>
        /// bool.Parse accepts only "true" or "false" (case-insensitive); any other value throws
        /// FormatException while the factory is being constructed.
        /// </summary>
        private bool enableCustomLogin = ConfigurationManager.AppSettings["K2AH.EnableCustomLogin"] != null && bool.Parse(ConfigurationManager.AppSettings["K2AH.EnableCustomLogin"]);
        /// <summary>
        /// The fallback applies only when the key is missing; an empty setting is kept as an empty
        /// path.
        /// </summary>
        private string spAutorizePage = ConfigurationManager.AppSettings["K2AH.SharePointAuthorizationPage"] ?? defaultSPAutorizePage;
        private string multiAuthAjaxcall = ConfigurationManager.AppSettings["K2AH.MultiAuthAjaxcall"] ?? defaultMultiAuthAjaxcall;
        private string FBALogoutPage = ConfigurationManager.AppSettings["K2AH.FBALogoutPage"] ?? defaultFBALogoutPage;
        private string FBALoginPage = ConfigurationManager.AppSettings["K2AH.FBALoginPage"] ?? defaultFBALoginPage;
        private string FBALoginPageHandler = ConfigurationManager.AppSettings["K2AH.FBALoginPageHandler"] ?? defaultFBALoginPageHandler;

        #region constructor

        private K2AuthenticationHandlerFactory()
        {
            // Field initializers have already run, so Intitialize sees the values read from
            // appSettings.
            Intitialize();
        }

        private void Intitialize()
        {
            // With custom login off, every configured override is discarded, even if it is present
            // in appSettings.
            if(!enableCustomLogin)
            {
                //set default values
                spAutorizePage = defaultSPAutorizePage;
                multiAuthAjaxcall = defaultMultiAuthAjaxcall;
                FBALoginPage = defaultFBALoginPage;
                FBALoginPageHandler = defaultFBALoginPageHandler;
                FBALogoutPage = defaultFBALogoutPage;
            }
        }

        #endregion

        #region implementation

        #region IHttpHandlerFactory Members

        /// <summary>
        /// Core HttpHandlerFactory for ASP.NET - Generates the relevant HttpHandler
        /// Note - the Web.Config has the URLs hardcoded, in the case of SharePoint, the mapping is in the various Web.Config for the various websites on the farm
        /// </summary>
        /// <param name="context">Current request context.</param>
        /// <param name="requestType">Request verb.</param>
        /// <param name="url">Relative URL.</param>
        /// <param name="pathTranslated">Physical path.</param>
        public System.Web.IHttpHandler GetHandler(System.Web.HttpContext context, string requestType, string url, string pathTranslated)
        {
            System.Web.IHttpHandler result = null;
            // The app-relative path, for example "~/_trust/login.aspx", is the form the default
            // paths use.
            string relativeUrl = context.Request.AppRelativeCurrentExecutionFilePath;
            try
            {
                // Both the login page and the ajax endpoint are served by the same login handler.
                if (relativeUrl.Equals(FBALoginPage, StringComparison.OrdinalIgnoreCase) || relativeUrl.Equals(multiAuthAjaxcall, StringComparison.OrdinalIgnoreCase))
                {
                    // This comparison is ordinal and case-sensitive against
                    // "MultiAuthLoginHandler".
                    if (!FBALoginPageHandler.Equals(defaultFBALoginPageHandler))
                    {
                        result = CreateCustomHandlerInstance(FBALoginPageHandler);
                    }
                    else
                        result = new MultiAuthLoginHandler();
                }
                else if (relativeUrl.Equals(FBALogoutPage))
                    result = new Handlers.LogoutHandler();
                else if (context.Request.AppRelativeCurrentExecutionFilePath.Equals(spAutorizePage, StringComparison.OrdinalIgnoreCase))
                    result = new Handlers.SPAuthorizeHandler();
                else
                    result = null;
            }
            catch (Exception ex)
            {
                // Errors from loading a custom handler, including the format exception below, end
                // up here.
                result = new ExceptionHandler(ex);
            }

            return result;
        }

        /// <summary>
        /// This helper method provides common content for all the Authentication handlers - write the JSON to the output HttpResponse and complete the request (since the Handler has completed).
        /// </summary>
        /// <param name="context"></param>
        /// <param name="output"></param>
        /// <param name="contentType"></param>
        public static void WriteResponse(System.Web.HttpContext context, string output, string contentType)
        {
            // Set the content type to use
            if (!String.IsNullOrEmpty(contentType))
            {
                // The existing content type is kept when none is given.
                context.Response.ContentType = contentType;
            }

            // Clean up the current response
            context.Response.RedirectLocation = null;
            // ClearContent drops any buffered body but keeps the headers, so only this output is
            // sent.
            context.Response.ClearContent();
            context.Response.BufferOutput = true;
            context.Response.Write(output);

            // Write the output and call complete
            context.Response.Flush();
            // In classic ASP.NET, Response.End throws ThreadAbortException, so code after a call
            // to this helper does not run.
            context.Response.End();
        }

        /// <summary>
        /// Returns a cached or newly created handler for an assembly-qualified type name, or null
        /// if the type does not yield an IHttpHandler.
        /// </summary>
        private System.Web.IHttpHandler CreateCustomHandlerInstance(string customPageHandler)
        {        
            // The full type string is the cache key, so one instance is shared by all requests
            // until the entry expires.
            if(HttpContext.Current.Cache[customPageHandler] != null)
            {             
                return HttpContext.Current.Cache[customPageHandler] as System.Web.IHttpHandler;
            }

            var elements = customPageHandler.Split(',');
            if(elements.Length == 5)
            {
                var typeFQN = elements[0].TrimStart();
                var assemblyNameFullName = customPageHandler.Replace(typeFQN + ", ", String.Empty).TrimStart();
                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.FullName.Equals(assemblyNameFullName, StringComparison.OrdinalIgnoreCase));
                if (assembly == null)
                {
                    // Assemblies not yet in the AppDomain are loaded by full name; Assembly.Load
                    // throws if it cannot find one.
                    assembly = Assembly.Load(assemblyNameFullName);
                }

                if(assembly != null)
                {
                    // Type.GetType gets the whole assembly-qualified string; a type that is not an
                    // IHttpHandler gives null through the "as" cast.
                    var instance = Activator.CreateInstance(Type.GetType(customPageHandler)) as System.Web.IHttpHandler;

                    if (instance != null)
                    {
                        // Absolute expiry one minute from now with no sliding window, so the
                        // instance is rebuilt about every minute.
                        HttpContext.Current.Cache.Add(customPageHandler, instance, null, DateTime.Now.AddMinutes(1), TimeSpan.Zero, CacheItemPriority.Normal, null);
                        return instance;
                    }
                }
            }
            else
            {
                // Thrown for names without all five parts; GetHandler turns it into an
                // ExceptionHandler.
                throw new Exception("Error: " + Resources.ErrorFBALoginHandlerAssemblyFQNMissing + ". " + Resources.ErrorFBALoginHandlerAssemblyFQNExample);
            }

            // Reached when the type yields no handler, and GetHandler then returns null.
            return null;
        }

        /// <summary>
        /// Removes an instance of <see cref="IHttpHandler"/> 
        /// from the pool.
        /// </summary>
        /// <param name="handler">The handler instance to release.</param>
        public void ReleaseHandler(System.Web.IHttpHandler handler)
        {
        }

        public bool IsReusable
        {
            // Lets ASP.NET keep and reuse this factory, along with the settings it read at
            // construction.
            get { return true; }
        }

        #endregion

        #endregion
    }
}
