/*
 * Message handler that rejects requests with 403 Forbidden when the workflow service settings say
 * the service is disabled. SendAsync first asks IsEnabledOnlyController whether the routed
 * controller is subject to the check. If it is, SendAsync resolves the settings and data context
 * from the global dependency resolver and reads IsEnabled under the app pool identity. It throws
 * an HttpResponseException when the flag is false; otherwise the request continues down the
 * pipeline.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;
using System.Web.Http.Services;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Workflow.DataContext;
using SourceCode.Web.Api.Workflow.Resources;

namespace SourceCode.Web.Api.Workflow.Handlers
{
    public class ApiEnabledHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (IsEnabledOnlyController(request) is false) return await base.SendAsync(request, cancellationToken);

            IWorkflowSettingsContext settings = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IWorkflowSettingsContext)) as IWorkflowSettingsContext;
            IWorkflowDataContext context = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IWorkflowDataContext)) as IWorkflowDataContext;
            bool isEnabled = false;

            // The flag is read inside the RunAsAppPool callback and copied out through the
            // captured local, so isEnabled stays false unless the callback sets it.
            context.RunAsAppPool(() => isEnabled = settings.IsEnabled);

            DevLog.Debug($"Is the service enabled? <{isEnabled}>");

            if (!isEnabled)
            {
                throw new HttpResponseException(request.CreateErrorResponse(HttpStatusCode.Forbidden, HttpResponses.WorkflowServiceDisabledException));
            }

            return await base.SendAsync(request, cancellationToken);
        }

        private bool IsEnabledOnlyController(HttpRequestMessage request)
        {
            try
            {
                HttpControllerDescriptor controller = GlobalConfiguration.Configuration.Services.GetHttpControllerSelector().SelectController(request);

                // Only the Operations controller, matched ignoring case, bypasses the check; a
                // null descriptor or any other name keeps the check.
                if (!string.IsNullOrEmpty(controller?.ControllerName) && controller.ControllerName.Equals("Operations", StringComparison.OrdinalIgnoreCase)) return false;
            }
            catch (Exception ex)
            {
                DevLog.Warn(ex, $"Encountered an error while determining the called Controller.");
                // If controller selection throws, the request is still treated as needing the
                // enabled check rather than being let through.
                return true;
            }
            return true;
        }
    }
}
