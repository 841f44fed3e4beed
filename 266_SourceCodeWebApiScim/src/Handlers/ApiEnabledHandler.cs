using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Scim.DataContext;
using SourceCode.Web.Api.Scim.Resources;

namespace SourceCode.Web.Api.Scim.Handlers
{
    /// <summary>
    /// Only allows through the messages if the Api is enabled in the SourceCode.Web.Api.config
    /// </summary>
    public class ApiEnabledHandler : DelegatingHandler
    {
        #region Overrides

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Only Operations requests skip the enabled check, so monitoring keeps working while
            // the service is off.
            if (!IsEnabledOnlyController(request))
            {
                return await base.SendAsync(request, cancellationToken);
            }

            var settings = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IScimSettingsContext)) as IScimSettingsContext;
            var db = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IScimDataContext)) as IScimDataContext;

            bool isEnabled = false;
            // The settings are read inside RunAsAppPool, and the captured flag stays false unless
            // the delegate sets it.
            db.RunAsAppPool(() =>
            {
                isEnabled = settings.IsEnabled;
            });

            DevLog.Debug($"Is the service enabled? <{isEnabled}>");

            if (isEnabled)
                return await base.SendAsync(request, cancellationToken);

            // A disabled service answers 403 with the disabled-service message instead of calling
            // the controller.
            throw new HttpResponseException(request.CreateErrorResponse(HttpStatusCode.Forbidden, HttpResponses.ScimServiceDisabledException));
        }

        /// <summary>
        /// Returns false only when the selected controller is Operations. A selection failure
        /// counts as true, so the enabled check still applies.
        /// </summary>
        private bool IsEnabledOnlyController(HttpRequestMessage request)
        {
            try
            {
                var descriptor = GlobalConfiguration.Configuration.Services.GetHttpControllerSelector().SelectController(request);
                if (!string.IsNullOrEmpty(descriptor?.ControllerName) && descriptor.ControllerName.Equals("Operations", StringComparison.OrdinalIgnoreCase))
                {
                    // Don't check for status if this is the spdashboard Operations request -- we want to monitor this to confirm the service remains running
                    return false;
                }
            }
            catch (Exception ex)
            {
                // In case of error, just assume it's not the Operations Controller
                DevLog.Warn(ex, "Encountered an error while determining the called Controller.");
            }
            return true;
        }

        #endregion Overrides
    }
}
