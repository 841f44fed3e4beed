/*
 * Serves the viewflow screens: app settings, locale resource info, and process layout and process
 * instance views from an injected IViewflowDataProvider. Locale selection mirrors the core
 * controller but takes its fallback from the request's Properties bag rather than a query
 * parameter. The two view actions turn one specific server failure, an inner ClientException whose
 * message contains 28023, into a 403 Forbidden response and let every other exception propagate
 * unchanged.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using SourceCode.BeltaTia.Helpers;
using SourceCode.WebDesigner.Interfaces.Providers;

#endregion

namespace SourceCode.BeltaTia.Controllers {
    public class ViewflowController:ApiController {
        /// <summary>
        /// Same folder and default locale values as CoreController, kept as separate constants.
        /// </summary>
        public const string StringsConfigFolder = "configs/localization/";
        public const string DefaultLocal = "en-US";

        public ViewflowController(IViewflowDataProvider viewflowDataProvider) {
            ViewflowDataProvider = viewflowDataProvider;
        }

        public IViewflowDataProvider ViewflowDataProvider {
            get; set;
        }

        /// <summary>
        /// Gets the configuration settings.
        /// </summary>
        /// <returns>System.String.</returns>
        [HttpGet]
        [Route("api/viewflow/getappsettings")]
        [ActionName("GetAppSettings")]
        [Description("Gets the current configuration's app settings")]
        public string GetAppSettings() {
            return ConfigurationContextManagement.GetAppSettings();
        }

        /// <summary>
        /// Gets the resource info.
        /// </summary>
        /// <returns>System.String.</returns>
        [HttpGet]
        [Route("api/viewflow/getresourceinfo")]
        [ActionName("GetResourceInfo")]
        [Description("Extracts the user's locale using the request object's header information")]
        public string GetResourceInfo() {
            var acceptLanguage = HttpContext.Current.Request.Headers.Get("Accept-Language");
            if(String.IsNullOrWhiteSpace(acceptLanguage)) {
                object fallback;
                // The fallback is read from Request.Properties, which holds values attached to the
                // request message, not query-string values. Without one, en-US is used.
                acceptLanguage = Request.Properties.TryGetValue("fallback", out fallback) && fallback != null ? fallback.ToString() : DefaultLocal;
            }

            var subFolderUri = HttpContext.Current.Server.MapPath("~/") + "/" + StringsConfigFolder;
            return ConfigurationContextManagement.GetResourceInfo(acceptLanguage, subFolderUri);
        }

        /// <summary>
        /// API endpoint for getting the process layout for a specified procInstId
        /// </summary>
        /// <param name="host">Representing the current host being used</param>
        /// <param name="procInstId">Representing the current process instance id</param>
        /// <returns>A json formatted process layout</returns>
        [HttpGet]
        [Route("api/viewflow/getprocesslayoutview")]
        [ActionName("GetProcessLayoutView")]
        [Description("Retrieves the view layout for the specified procInstId")]
        public string GetProcessLayoutView(string host, int procInstId) {
            try {
                return ViewflowDataProvider.GetProcessLayoutView(host, procInstId);
            } catch(Exception ex) {
                // The inner exception is matched by its short type name and its message text, so
                // any exception class named ClientException qualifies whatever its namespace.
                if(ex.InnerException != null && ex.InnerException.GetType().Name == "ClientException" && ex.InnerException.Message.Contains("28023")) {
                    // HttpResponseException makes Web API send the prepared 403 response, with the
                    // inner message as its error text, instead of a 500.
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.Forbidden, ex.InnerException.Message));
                }

                // throw; keeps the original stack trace for every other failure.
                throw;
            }
        }

        /// <summary>
        /// API endpoint for getting the process instance layout for a specific host and procInstId
        /// </summary>
        /// <param name="host">Representing the current host being used</param>
        /// <param name="procInstId">Representing the current process instance id</param>
        /// <param name="hash">Representing the hash, those given back from the runtime</param>
        /// <param name="autoRefreshTimeout">Time in seconds</param>
        /// <returns>A json formatted process instance layout</returns>
        [HttpGet]
        [Route("api/viewflow/getprocessinstanceview")]
        [ActionName("GetProcessInstanceView")]
        [Description("Retrieves the view Instance for the specified procInstId")]
        public string GetProcessInstanceView(string host, int procInstId, string hash = "", double autoRefreshTimeout = 0.0) {
            // Blank host and non-positive ids are rejected before the provider is called; e.g.
            // procInstId 0 raises ArgumentOutOfRangeException.
            if(string.IsNullOrWhiteSpace(host)) {
                throw new ArgumentNullException("host");
            }

            if(procInstId <= 0) {
                throw new ArgumentOutOfRangeException("procInstId");
            }

            try {
                // hash and autoRefreshTimeout are forwarded as received and default to the empty
                // string and 0.0 seconds when omitted.
                return ViewflowDataProvider.GetProcessInstanceViewWithHash(host, procInstId, hash, autoRefreshTimeout);
            } catch(Exception ex) {
                // Same 28023 mapping as in GetProcessLayoutView.
                if(ex.InnerException != null && ex.InnerException.GetType().Name == "ClientException" && ex.InnerException.Message.Contains("28023")) {
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.Forbidden, ex.InnerException.Message));
                }

                throw;
            }
        }
    }
}
