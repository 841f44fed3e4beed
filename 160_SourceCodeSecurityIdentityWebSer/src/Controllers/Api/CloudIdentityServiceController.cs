/*
 * Web API endpoints, open only to the Company Administrator role, that drive the AAD cloud
 * identity provider by running methods on server-side SmartObjects. Each action wraps its work in
 * ExecuteAndReturnResult, which opens a SmartObject client into a shared field, runs the work and
 * returns 200 with "Successful", or 500 after logging any exception. Inside the work,
 * ExecuteScalarSmo loads a SmartObject by name, selects a method, sets its input properties from a
 * dictionary and executes it. The executed SmartObject is returned, but no caller reads it, so a
 * client learns only whether the call succeeded.
 */
using SourceCode.Forms.AppFramework;
using SourceCode.Security.Identity.WebServices.Properties;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.Web.Api.Common.Controllers;
using SourceCode.Web.Api.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.Http;

namespace SourceCode.Security.Identity.WebServices.Controllers.Api
{
    /// <summary>
    /// Cloud Identity Service API 
    /// </summary>
    [Authorize(Roles = "Company Administrator")]
    [RoutePrefix("api/cloudidservice")]
    public class CloudIdentityServiceController : ApiController
    {
        #region Constants

        /// <summary>
        /// Sent as ProviderName on every provider call and as the K2Label when adding roles.
        /// </summary>
        private const string AadProviderName = "AAD";
        private const string CloudIdentityProviderBrokername = "com_K2_System_CloudIdentity_Provider";
        private const string SharePointIntegrationBrokerName = "SharePoint_Integration_Workflow_Helper_Methods";
        /// <summary>
        /// Pipe-separated; AddUserToK2Roles splits it into three role names and runs one
        /// SmartObject call for each.
        /// </summary>
        private const string RoleNames = "Security Administrators|Package and Deployment|OAuth Notifications";

        #endregion Constants

        #region Member Variables

        /// <summary>
        /// Set by ExecuteAndReturnResult just before the action runs; ExecuteScalarSmo reads it, so
        /// it has to be called inside that wrapper.
        /// </summary>
        private SmartObjectClientServer _smartObjectClient;

        #endregion Member Variables

        #region Public Methods

        /// <summary>
        /// Returns the status of the audit sync
        /// </summary>
        [Route("GetAuditSync"), HttpGet]
        public IHttpActionResult GetAuditSync()
        {
            DevLog.Debug($"{nameof(CloudIdentityServiceController)}.{nameof(GetAuditSync)}()");
            // The last argument names the SmartObject method and is used only in the wrapper's
            // debug log.
            return ExecuteAndReturnResult(() => ExecuteScalarSmo(CloudIdentityProviderBrokername, "GetSyncAudit",
                            new Dictionary<string, string>
                            {
                                { "ProviderName", AadProviderName },
                                { "ProviderType", "Aad" }
                            }), "GetSyncAudit");
        }

        /// <summary>
        /// Configures the AAD cloud provider in CALRELIO
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        [Route("ConfigureAadProvider/{tenantId}"), HttpPost]
        public IHttpActionResult ConfigureAadProvider(Guid tenantId)
        {
            DevLog.Debug($"{nameof(CloudIdentityServiceController)}.{nameof(ConfigureAadProvider)}()");

            // The tenant Guid is sent in its default hyphenated string form, as are all inputs,
            // since every property value here is a string.
            return ExecuteAndReturnResult(() => ExecuteScalarSmo(CloudIdentityProviderBrokername, "ConfigureAzureAdProvider",
                            new Dictionary<string, string>
                            {
                                { "ProviderName", AadProviderName },
                                { "TenantId", tenantId.ToString() }
                            }), "ConfigureAzureAdProvider");
        }

        /// <summary>
        /// Create a recurring schedule for the CALRELIO Cloud AAD Provider
        /// </summary>
        /// <returns></returns>
        [Route("ConfigureAadProviderSchedule"), HttpPost]
        public IHttpActionResult ConfigureAadProviderSchedule()
        {
            DevLog.Debug($"{nameof(CloudIdentityServiceController)}.{nameof(ConfigureAadProviderSchedule)}()");

            return ExecuteAndReturnResult(() => ExecuteScalarSmo(CloudIdentityProviderBrokername, "ConfigureProviderSchedule",
                            new Dictionary<string, string>
                            {
                                { "ProviderName", AadProviderName },
                                { "ProviderType", "Aad" },
                                { "Period", "00:15:00" },
                                { "Enabled", "True" }
                            }), "ConfigureProviderSchedule");
        }

        /// <summary>
        /// Run a sync against the AAD provider.
        /// </summary>
        /// <returns></returns>
        [Route("StartAadproviderSync"), HttpPost]
        public IHttpActionResult StartAadProviderSync()
        {
            DevLog.Debug($"{nameof(CloudIdentityServiceController)}.{nameof(StartAadProviderSync)}()");

            return ExecuteAndReturnResult(() => ExecuteScalarSmo(CloudIdentityProviderBrokername, "StartSync",
                            new Dictionary<string, string>
                            {
                                { "ProviderName", AadProviderName },
                                { "ProviderType", "Aad" }
                            }), "StartSync");
        }

        /// <summary>
        /// Add the current user to the CALRELIO roles.
        /// </summary>
        [Route("AddUserToK2Roles"), HttpPost]
        public IHttpActionResult AddUserToK2Roles()
        {
            DevLog.Debug($"{nameof(CloudIdentityServiceController)}.{nameof(AddUserToK2Roles)}()");

            // The roles run in list order; if one fails, the loop stops, roles already added stay
            // added and the response is 500.
            return ExecuteAndReturnResult(() =>
            {
                var roleNames = RoleNames.Split('|');
                foreach (var roleName in roleNames)
                {
                    ExecuteScalarSmo(SharePointIntegrationBrokerName, "AddUserToK2Role",
                            new Dictionary<string, string>
                            {
                                { "K2Label", AadProviderName },
                                { "usernameProp", User.Identity.Name }, // User param tags are not supported in nw client version, so set explicitly
                                { "K2Rolename", roleName }
                            });
                }
            }, "AddUserToK2Role");
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Defaults to InternalServerError so that any exception, SmartObject or otherwise, gives a
        /// 500 without detail; both catch blocks only log.
        /// </summary>
        private IHttpActionResult ExecuteAndReturnResult(Action action, string smartObjectName)
        {
            DevLog.Debug($"{nameof(CloudIdentityServiceController)}.{nameof(ExecuteAndReturnResult)}({action.Method.Name}, {smartObjectName})");

            IHttpActionResult result = InternalServerError();
            try
            {
                DevLog.Debug($"Executing {action.Method} under Thread Principal: {Thread.CurrentPrincipal.Identity.Name}");

                // A new client is fetched on each call and stored in the field before the action
                // uses it.
                _smartObjectClient = ConnectionClass.GetSmartObjectClient();
                action();
                result = Ok("Successful");
            }
            catch (SmartObjectException sEx)
            {
                DevLog.Error(sEx);
            }
            catch (Exception ex)
            {
                DevLog.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// A failed argument check throws ArgumentNullException, which the wrapper catches and
        /// turns into a 500.
        /// </summary>
        private SmartObject ExecuteScalarSmo(string smartObjectName, string methodName, Dictionary<string, string> inputProperties)
        {
            if (string.IsNullOrWhiteSpace(smartObjectName))
            {
                throw new ArgumentNullException(nameof(smartObjectName));
            }
            if (string.IsNullOrWhiteSpace(methodName))
            {
                throw new ArgumentNullException(nameof(methodName));
            }
            if (inputProperties == null)
            {
                throw new ArgumentNullException(nameof(inputProperties));
            }

            DevLog.Debug($"{nameof(CloudIdentityServiceController)}.{nameof(ExecuteScalarSmo)}({smartObjectName}, {methodName}, " +
                $"{string.Join(", ", inputProperties.Select(p => $"{p.Key}{":"}{p.Value}"))})");

            var smo = _smartObjectClient.GetSmartObject(smartObjectName);
            var method = smo.Methods[methodName];
            smo.MethodToExecute = method.Name;

            if (inputProperties != null)
            {
                foreach (var p in inputProperties)
                {
                    // Each dictionary key must match an input property name of the chosen method,
                    // since properties are set by name.
                    method.InputProperties[p.Key].Value = p.Value;
                }
            }

            // Runs the method selected through MethodToExecute with the inputs set above.
            return _smartObjectClient.ExecuteScalar(smo);
        }

        #endregion Private Methods
    }
}
