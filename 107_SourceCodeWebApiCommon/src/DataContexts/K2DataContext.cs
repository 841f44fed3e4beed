/*
 * Wraps the platform's SmartObject, workflow-management and user-role client APIs behind
 * IDataContext for the Web API. It checks credentials through ConnectionClass, looks up admin
 * permissions and validates API tokens, and reads the general and CORS settings from SmartObjects.
 * Each of the three protected client properties goes through EnsureConnectionIsOpen, which creates
 * the client if needed and connects it before use. The settings lookups log most failures and
 * return empty or null results, which the Try* methods turn into a boolean. RunAsAppPool sets
 * ConnectionClass.ConnectAsAppPool only for the length of one action, which the API-key check in
 * AuthenticationHandler relies on.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.OAuth;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Security.Web;
using SourceCode.SmartObjects.Client;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Common.Resources;
using SourceCode.Workflow.Management;

namespace SourceCode.Web.Api.Common.DataContexts
{
    /// <summary>
    /// Every public member reaches the server either through one of the three client properties or
    /// through ConnectionClass directly.
    /// </summary>
    public class K2DataContext : IDataContext
    {
        /// <summary>
        /// The name of the list method executed on both settings SmartObjects.
        /// </summary>
        public const string DefaultGetListMethodName = "GetList";

        private SmartObjectClientServer _smoClient;

        /// <summary>
        /// Connects the SmartObject client on every access and switches SmartObject caching off
        /// each time, so the settings and token lookups below run with caching disabled.
        /// </summary>
        protected SmartObjectClientServer SmoClient
        {
            get
            {
                var smoClient = EnsureConnectionIsOpen(_smoClient);
                smoClient.UseSmartObjectCaching = false;
                return smoClient;
            }
        }

        private WorkflowManagementServer _workflowManaegr;

        protected WorkflowManagementServer WorkflowManager => EnsureConnectionIsOpen(_workflowManaegr);

        private UserRoleManagerServer _userRoleManager;
        protected UserRoleManagerServer UserRoleManager => EnsureConnectionIsOpen(_userRoleManager);

        /// <summary>
        /// Delegates to ConnectionClass on each read; nothing is cached here.
        /// </summary>
        public IList<string> SecurityLabels => ConnectionClass.GetSecurityLabels();

        /// <summary>
        /// Resolution order: the label from ConnectionClass, then the DefaultSecurityLabelFallback
        /// appSetting, then the literal CALRELIO, which is used only when reading configuration
        /// throws ConfigurationErrorsException.
        /// </summary>
        public string DefaultSecurityLabel
        {
            get
            {
                var defaultSecLabel = ConnectionClass.GetDefaultSecurityLabel();
                if (!string.IsNullOrEmpty(defaultSecLabel))
                {
                    return defaultSecLabel;
                }

                DevLog.Warn("Failed to get default SecurityLabel from SDK. Trying appSettings...");
                try
                {
                    // An absent key does not throw here; it yields null, and that null is what the
                    // getter returns.
                    defaultSecLabel = ConfigurationManager.AppSettings["DefaultSecurityLabelFallback"];
                }
                catch (ConfigurationErrorsException ex)
                {
                    defaultSecLabel = "CALRELIO";
                    DevLog.Warn(ex, "Failed to determine default SecurityLabel. Falling back to '{0}'.", "CALRELIO");
                }

                return defaultSecLabel;
            }
        }

        public K2DataContext()
        {
        }

        /// <summary>
        /// Gets the SmartObject with the given name.
        /// </summary>
        /// <param name="smartObjectName">The unique, safe name of the SmartObject.</param>
        /// <returns>An instance of the SmartObject class.</returns>
        /// <exception cref="ArgumentEmptyException"><paramref name="smartObjectName"/> is null, empty, or consists exclusively of whitespace</exception>
        /// <exception cref="ArgumentEmptyException">Argument is null, empty, or contains only whitespace.</exception>
        /// <exception cref="System.ArgumentNullException">Argument is <c>null</c>.</exception>
        /// <exception cref="System.ArgumentException">Argument is empty.</exception>
        public SmartObject GetSmartObject(string smartObjectName)
        {
            // Rejects a null, empty or whitespace name before any server connection is opened.
            Requires.NotNullOrWhiteSpace(smartObjectName, nameof(smartObjectName));

            return SmoClient.GetSmartObject(smartObjectName);
        }

        /// <summary>
        /// Determines whether the current user appears to have the admin role
        /// </summary>
        /// <returns><c>true</c> if the user should be given admin rights; <c>false</c> otherwise.</returns>
        public bool IsAdminUser(IPrincipal authenticatedUser)
        {
            // If the specified user is anonymous, not authenticated, or IPrincipal is null just advance
            if (string.IsNullOrEmpty(authenticatedUser?.Identity?.Name))
                return false;

            try
            {
                // Try to get permissions; any error should result in no access,
                // which should result in an anonymous user, which cannot be an admin.
                var permissions = WorkflowManager.GetServerPermissions(authenticatedUser.Identity.Name);
                // A null permissions object counts as non-admin, the same as an exception.
                return (permissions != null) && permissions.Admin;
            }
            catch (Exception ex)
            {
                DevLog.Warn(ex, $"Failed to get permissions for '{authenticatedUser.Identity.Name}'");
                // default admin = false
                return false;
            }
        }

        /// <summary>
        /// Returns true only when CheckLogin accepts the name, password and label; a null identity
        /// is rejected without contacting the server.
        /// </summary>
        public bool Authenticate(K2AuthenticationIdentity k2Identity)
        {
            DevLog.Debug($"{nameof(K2DataContext)}.{nameof(Authenticate)}({nameof(k2Identity)}: {k2Identity})");

            if (k2Identity == null)
            {
                DevLog.Warn($"Authentication failed because {nameof(K2AuthenticationIdentity)} is null.");

                return false;
            }

            // not returned, but necesssary to call the API.
            string token = null;
            // CheckLogin fills this list with failure reasons, which are logged only when the
            // login is rejected.
            List<string> reasons = new List<string>();

            DevLog.Debug($"{nameof(K2DataContext)}: Calling ConnectionClass.CheckLogin({k2Identity.Name}, <password>, {k2Identity.Label})...");
            DevLog.WarnIfNullOrWhitespace(k2Identity.Password, "Password is EMPTY for {0}", k2Identity.Name);
            bool isValid;
            // Impersonating the zero token reverts the thread to the process identity for the
            // login check, and disposing the context at the end of the block restores the identity
            // that was impersonated before.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                isValid = ConnectionClass.CheckLogin(k2Identity.Name, null, k2Identity.Password, k2Identity.Label, reasons, ref token);
                if (isValid)
                {
                    var currentUser = ConnectionClass.GetCurrentUser();
                    DevLog.Debug($"Authentication succeeded. {nameof(currentUser)} = '{currentUser}'");
                }
                else
                {
                    DevLog.Debug($"Authentication failed!\n{string.Join(Environment.NewLine, reasons)}");
                }
            }

            return isValid;
        }

        public Guid GetEnvironmentID()
        {
            // The environment id comes from the server info of the connected SmartObject client.
            return SmoClient.Connection.ServerInfo.EnvironmentGuid;
        }

        /// <summary>
        /// Returns null, after a warning, when ConnectionClass yields no OAuthManagement; otherwise
        /// it returns the resources that the manager reports for token validation.
        /// </summary>
        public List<OAuthResource> GetOAuthValidationResources()
        {
            OAuthManagement oauthManager = ConnectionClass.GetBaseApi<OAuthManagement>();
            DevLog.WarnIfNull(oauthManager, $"{nameof(OAuthManagement)} is null!");
            var resources = oauthManager?.GetOAuthResourcesForValidation();
            DevLog.Debug("Retrived {0} OAuthResources.", resources?.Count);

            return resources;
        }

        /// <summary>
        /// Restores the previous ConnectAsAppPool value in finally, so the value is put back even
        /// when action throws.
        /// </summary>
        public void RunAsAppPool(Action action)
        {
            var orgValue = ConnectionClass.ConnectAsAppPool;
            try
            {
                ConnectionClass.ConnectAsAppPool = true;
                action();
            }
            finally
            {
                ConnectionClass.ConnectAsAppPool = orgValue;
            }
        }

        /// <summary>
        /// Both lookups always run, even when the first one fails; the result is true only when the
        /// general and CORS settings are both non-null.
        /// </summary>
        public bool TryGetApiSettings(out Dictionary<string, string> settings, out ApiCorsSettings corsSettings)
        {
            settings = GetGeneralSettings();
            corsSettings = GetCorsSettings();

            return settings != null && corsSettings != null;
        }

        public bool TryGetGeneralSettings(out Dictionary<string, string> settings)
        {
            settings = GetGeneralSettings();
            return settings != null;
        }

        public bool TryGetCorsSettings(out ApiCorsSettings settings)
        {
            settings = GetCorsSettings();
            return settings != null;
        }

        public string FormatUsername(string name, string label)
        {
            // UserRoleManager smartobjects work only against the server
            ConnectionClass.Connect(UserRoleManager);
            // Run the name through the GroupPrefixPolicy
            return UserRoleManager.FormatItemName(name, label);
        }

        /// <summary>
        /// Executes the Validate method of the token SmartObject with the given token and reads the
        /// first returned property as a boolean. A blank token, a missing SmartObject, an
        /// unparsable result or any exception all yield false.
        /// </summary>
        public bool ValidateApiToken(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
                return false;
            try
            {
                SmartObject smo = SmoClient?.GetSmartObject("com_K2_API_Common_SmartObject_Token");
                if (smo != null)
                {
                    smo.MethodToExecute = "Validate";
                    smo.Methods["Validate"].InputProperties["Token"].Value = token;

                    using (smo = SmoClient.ExecuteScalar(smo))
                    {
                        bool result;
                        // bool.TryParse accepts only true or false, in any case, so a value of
                        // "True" gives true while "1" or "yes" gives false.
                        return bool.TryParse(smo?.Properties?[0]?.Value, out result) && result;
                    }
                }

                DevLog.WarnIfNull(smo, "Failed to validate API key token. (Value is null.)");
            }
            catch (Exception ex)
            {
                DevLog.Warn(ex, "Failed to validate API key token.");
            }

            return false;
        }

        /// <summary>
        /// Reads every Name/Value row of the settings SmartObject into a dictionary. The result is
        /// never null: after a handled error it holds the rows read so far. For example, a repeated
        /// Name makes Add throw ArgumentException, which is logged, and the earlier rows are
        /// returned.
        /// </summary>
        private Dictionary<string, string> GetGeneralSettings()
        {
            Dictionary<string, string> gsettings = new Dictionary<string, string>();
            try
            {
                SmartObject smoSettings = SmoClient.GetSmartObject("com_K2_API_SmartObject_Settings");
                smoSettings.MethodToExecute = DefaultGetListMethodName;
                using (SmartObjectReader smReader = SmoClient.ExecuteListReader(smoSettings))
                {
                    while (smReader.Read())
                    {
                        var key = smReader["Name"].ToString();
                        var value = smReader["Value"].ToString();
                        gsettings.Add(key, value);
                    }
                }
            }
            catch (Exception ex) when (!(ex is InvalidOperationException) ||
                                       !ex.Message.Contains(ExceptionMsg.SmartObjectAuthFailureMessage,
                                           StringComparison.InvariantCultureIgnoreCase))
            {
                // Reached for every exception except an InvalidOperationException whose message
                // contains the SmartObject authentication-failure text; that one propagates to the
                // caller instead.
                DevLog.Warn(ex, "Failed to retrieve settings.");
            }
            return gsettings;
        }

        /// <summary>
        /// Returns null when the CORS SmartObject cannot be obtained or when an exception occurs
        /// before the reader opens. Once the reader is open a settings object exists, so a failure
        /// while reading returns that object without origins. An empty result also leaves
        /// AllowedOrigins unset.
        /// </summary>
        private ApiCorsSettings GetCorsSettings()
        {
            ApiCorsSettings settings = null;

            try
            {
                SmartObject smoCors = SmoClient?.GetSmartObject("com_K2_API_SmartObject_CORSSettings");
                if (smoCors != null)
                {
                    smoCors.MethodToExecute = DefaultGetListMethodName;
                    using (SmartObjectReader smReader = SmoClient.ExecuteListReader(smoCors))
                    {
                        settings = new ApiCorsSettings();
                        if (smReader != null && smReader.HasRows)
                        {
                            IList<string> originList = new List<string>();
                            while (smReader.Read())
                            {
                                // Each origin is taken from the second column (ordinal 1) of its
                                // row.
                                originList.Add(smReader.GetString(1));
                            }

                            settings.AllowedOrigins = originList;
                        }
                    }
                }

                DevLog.WarnIfNull(settings, "Failed to retrieve CORS settings. (Value is null.)");
            }
            catch (Exception ex)
            {
                DevLog.Warn(ex, "Failed to retrieve CORS settings.");
            }

            return settings;
        }

        /// <summary>
        /// Creates a new T when the given instance is null, then calls ConnectionClass.Connect on
        /// every call, including for an existing instance.
        /// </summary>
        private T EnsureConnectionIsOpen<T>(T api) where T : BaseAPI, new()
        {
            if (api == null)
                api = new T();
            ConnectionClass.Connect(api);
            return api;
        }
    }
}
