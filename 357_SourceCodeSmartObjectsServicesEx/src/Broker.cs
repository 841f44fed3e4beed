using System;
using System.Data;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.OAuth;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Exchange.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Globalization;

namespace SourceCode.SmartObjects.Services.Exchange
{
    /// <summary>
    /// Exchange Integration Service implementation
    /// </summary>
    public class Broker : ServiceAssemblyBase, IHostableType
    {
        /// <summary>
        /// These statics are set once in Init and shared by every broker instance in the process;
        /// they stay null until Init runs.
        /// </summary>
        static IOAuthService _oAuthService;
        /// <summary>
        /// Returns an instance of the OAuthService
        /// </summary>
        internal static IOAuthService OAuthService => _oAuthService;

        static ISecurityManager _securityManager;
        /// <summary>
        /// Returns an instance of the server's ISecurityManager
        /// </summary>
        internal static ISecurityManager SecurityManager => _securityManager;

        static ISessionManager _serviceSessionManager;
        /// <summary>
        /// Returns an instance of the Integration Service's ISessionManager
        /// </summary>
        internal static ISessionManager ServiceSessionManager => _serviceSessionManager;

        static ISecurityManager _serviceSecurityManager;
        /// <summary>
        /// Return an instance of the Integration Service's ISecurityManager
        /// </summary>
        internal static ISecurityManager ServiceSecurityManager => _serviceSecurityManager;

        /// <summary>
        /// Checks if the service account is being used to impersonate the user.
        /// </summary>
        internal bool IsServiceAccount
        {
            get
            {
                // The admin credential ID comes from the server's security manager, while the
                // user's comes from the Integration Service's own session, so the two are looked
                // up through different managers.
                var serviceAccount = SecurityManager?.GetAdminUserCredentialID();
                var userAccount = ServiceSecurityManager?.GetSessionPrimaryCredentials(ServiceSessionManager?.CurrentSessionCookie)?.ID;

                // When only one side could be resolved, the caller is treated as not being the
                // service account.
                if (serviceAccount.HasValue != userAccount.HasValue)
                    return false;

                // Both sides missing counts as a match, so a context with no resolvable
                // credentials is handled as the service account.
                if (!serviceAccount.HasValue)
                    return true;

                return serviceAccount.Value == userAccount.Value;
            }
        }

        /// <summary>
        /// Assign the marshalled services to encapsulated fields to obtain access after the broker has been loaded and initialized
        /// </summary>
        /// <param name="serviceMarshalling"><see cref="IServiceMarshalling"/> provides access to the internal server services</param>
        /// <param name="serverMarshaling"><see cref="IServerMarshaling"/> provides access to the internal <see cref="IServiceInstanceManager"/> instance</param>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            if (serverMarshaling == null) throw new ArgumentNullException(nameof(serverMarshaling));
            if (serviceMarshalling == null) throw new ArgumentNullException(nameof(serviceMarshalling));

            // The server security manager and the service security manager are distinct objects;
            // IsServiceAccount and EnsureServiceAccountAppOnlyToken depend on getting each from
            // the right marshalling source.
            _securityManager = serverMarshaling.GetSecurityManagerContext();
            _serviceSessionManager = serviceMarshalling.GetSessionManagerContext();
            _serviceSecurityManager = serviceMarshalling.GetSecurityManagerContext();

            // Assign OAuth service for cross-service calls
            if (serviceMarshalling.IsServiceHosted("SourceCode.Security.OAuth.Service.OAuthService"))
                _oAuthService = (IOAuthService)serviceMarshalling.GetHostedService(typeof(IOAuthService));
        }

        /// <summary>
        /// Unload the broker and dispose of any held resources.
        /// </summary>
        public void Unload()
        {
            ;
        }

        /// <summary>
        /// Describe the schema of the Integration Service by adding additional service objects.
        /// </summary>
        public override string DescribeSchema()
        {
            try
            {
                var settings = ExchangeServiceSettings.Create(this.Service);

                // The Graph path cannot describe or call anything without a token, so this fails
                // before any schema work is done.
                if (settings.IsMSGraph && string.IsNullOrEmpty(settings.OAuthToken))
                    throw new BrokerException($" {ExceptionMessage.MissingOAuthToken}");

                // If name empty, this is a new service being saved
                if (string.IsNullOrEmpty(this.Service.Name))
                {
                    this.Service.Name = Constants.ServiceName;
                    if (settings.IsMSGraph)
                    {
                        var graphDisplayName = string.Format(
                            CultureInfo.InvariantCulture,
                            CommonNameOf.ServiceDisplayName,
                            Constants.MSGraphAPI);
                        this.Service.MetaData.DisplayName = graphDisplayName;
                    }
                    else
                    {
                        var displayName = string.Format(
                            CultureInfo.InvariantCulture,
                            CommonNameOf.ServiceDisplayName,
                            settings.EwsUri.Scheme + "://" + settings.EwsUri.Host);
                        this.Service.MetaData.DisplayName = displayName;
                    }
                }
                else
                {
                    // Checked before describing so that a missing app-only token for the admin
                    // account surfaces at design time rather than on first execution.
                    if (this.Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode == AuthenticationMode.OAuth)
                        EnsureServiceAccountAppOnlyToken(this.Service);

                    // Every concrete IDescribeSchema implementation in this assembly is discovered
                    // by reflection, so adding one is enough for its objects to appear; each must
                    // have a constructor taking ExchangeServiceSettings.
                    var describeType = typeof(Common.Interfaces.IDescribeSchema<ExchangeServiceSettings>);
                    var describeImplementations = Assembly
                        .GetExecutingAssembly()
                        .GetTypes()
                        .Where(t => describeType.IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract)
                        .ToArray();

                    if (describeImplementations.Any())
                    {
                        foreach (var impl in describeImplementations)
                        {
                            var @do = Activator.CreateInstance(impl, settings);
                            ((Common.Interfaces.IDescribeSchema<ExchangeServiceSettings>)@do).DescribeSchema(this.Service);
                        }
                    }
                }
            }
            catch (BrokerException ex)
            {
                // BrokerException messages are shown as-is, while any other exception is replaced
                // by a generic message so internal details are not surfaced.
                this.ServicePackage.IsSuccessful = false;
                this.ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
            }
            catch (Exception)
            {
                this.ServicePackage.IsSuccessful = false;
                this.ServicePackage.ServiceMessages.Add(
                    ExceptionMessage.DescribeSchemaGenericException,
                    MessageSeverity.Error);
            }

            // Ensure base.DescribeSchema is always called to prepare the service instance for serialization
            return base.DescribeSchema();
        }

        /// <summary>
        /// Executes the Integration Service by reading the requested service object and corresponding parameters.
        /// </summary>
        public override void Execute()
        {
            DataTable results = null;
            try
            {
                var settings = ExchangeServiceSettings.Create(this.Service);
                // Set per call because the executing session, and so the service-account check,
                // can differ between executions.
                settings.IsServiceAccount = this.IsServiceAccount;

                // Only the first service object is run; the platform sends one object per Execute
                // call.
                var serviceObject = this.Service.ServiceObjects[0];

                var executionType = serviceObject.MetaData.GetValue<string>(Constants.Attributes.ExecutionType);
                if (string.IsNullOrEmpty(executionType))
                    throw new BrokerException(ExceptionMessage.ExecutionTypeNotFoundException);

                // The execution type is an assembly-qualified type name stored in the object's
                // metadata at describe time; Type.GetType returns null when it cannot be resolved.
                var type = Type.GetType(executionType);
                if (type == null)
                    throw new BrokerException(ExceptionMessage.ExecutionTypeNotFoundException);

                var @do = (Common.Interfaces.IExecute<ExchangeServiceSettings>)Activator.CreateInstance(
                    type, new object[] { settings });
                results = @do.Execute(serviceObject);
            }
            catch (AggregateException ex)
            {
                // Unwraps only the first inner exception so the user sees the real cause instead
                // of the aggregate wrapper text.
                if (ex.InnerException != null)
                    this.ServicePackage.ServiceMessages.Add(ex.InnerException.Message, MessageSeverity.Error, ex.InnerException.StackTrace);
                else
                    this.ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error, ex.StackTrace);
            }
            catch (Exception ex)
            {
                this.ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error, ex.StackTrace);
            }
            finally
            {
                // Success is judged from the message list, not from whether an exception was
                // caught, so an error message added by the executor also fails the call and
                // discards any results.
                if (this.ServicePackage.ServiceMessages.Any(a => a.MessageSeverity == MessageSeverity.Error))
                {
                    this.ServicePackage.IsSuccessful = false;
                }
                else
                {
                    this.ServicePackage.ResultTable = results;
                    this.ServicePackage.IsSuccessful = true;
                }
            }
        }

        /// <summary>
        /// When a new service instance is created, this method allows the Broker to define and preload design-time configuration parameters.
        /// </summary>
        public override string GetConfigSection()
        {
            // These keys and default values are the configuration contract read back by
            // ExchangeServiceSettings; renaming one breaks existing saved service instances.
            this.Service.ServiceConfiguration.Add(Constants.ConfigKeys.EwsUrl, false, string.Empty);
            this.Service.ServiceConfiguration.Add(Constants.ConfigKeys.PageSize, true, Constants.ConfigKeys.PageSizeDefaultValue);
            // These literals must stay equal to ConfigKeys.OnBehalfOfEmail and
            // ConfigKeys.MSGraphUse.
            this.Service.ServiceConfiguration.Add("On Behalf Of Email", false, string.Empty);
            this.Service.ServiceConfiguration.Add("Use Microsoft Graph", true, bool.FalseString);

            return base.GetConfigSection();
        }

        /// <summary>
        /// Support for custom broker functionality is not implemented by default.
        /// </summary>
        public override void Extend()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Validate that the configured OAuth resource has an applicable OAuth token that will be used by the service.
        /// This is to ensure that the admin account of the service can still function if the executing user does not have an applicable OAuth token.
        /// </summary>
        /// <param name="serviceInstance">The instance to create the OAuth token against.</param>
        private static void EnsureServiceAccountAppOnlyToken(ServiceInstance serviceInstance)
        {
            Common.Requires.NotNull(serviceInstance, nameof(serviceInstance));

            // Repeats the caller's check so the method is correct if called from elsewhere.
            if (serviceInstance.ServiceConfiguration.ServiceAuthentication.AuthenticationMode != AuthenticationMode.OAuth)
                return;

            Guid resourceId;
            if (!Guid.TryParse(serviceInstance.ServiceConfiguration.ServiceAuthentication.OAuthResourceId, out resourceId))
                throw new BrokerException(ExceptionMessage.oAuthResourceNotFoundException);

            var resource = OAuthService.GetOAuthResource(resourceId);
            var extension = (IOAuthExtension)SecurityManager.GetOAuthExtension(resource.Extension);

            // If the extension is not available or App-Only tokens aren't supported, exit early
            if (extension == null || !extension.IssuesAppOnlyToken)
                return;

            // Impersonating the zero token reverts to the process identity, so the admin token is
            // requested as the server account rather than the calling user.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                var serviceAccount = SecurityManager.GetAdminUserCredentialID();

                // The final true requests an app-only token; a null or blank access token means
                // the admin account could not act without the user's own token.
                var token = OAuthService.GetOAuthToken(serviceAccount, resource.ResourceID, serviceInstance.ServiceConfiguration.ServiceAuthentication.OAuthResourceAudience, true);
                if (string.IsNullOrWhiteSpace(token?.AccessToken))
                    throw new BrokerException(ExceptionMessage.CouldNotRetrieveOAppOnlyToken);
            }
        }
    }
}
