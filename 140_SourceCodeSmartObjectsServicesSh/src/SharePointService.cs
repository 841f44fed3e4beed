/*
 * Hosts a SmartObject service that connects to a SharePoint site. The host calls Init to hand over
 * shared logging, OAuth and security services, and GetConfigSection to declare the configuration
 * keys and their defaults. It then calls DescribeSchema to load those keys and create service
 * objects, and Execute to run a call. DescribeSchema and Execute both start with GetConfiguration,
 * which fills a per-thread Configuration that the static InitializeContext later reads, so a
 * context must be built on the same thread after configuration is loaded. Execute retries
 * transient failures using the limits and delays in TransientExceptionHandler. Errors in
 * DescribeSchema and Execute are recorded on ServicePackage as messages rather than thrown to the
 * host.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Security.Principal;
using Microsoft.SharePoint.Client;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.OAuth;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Helpers;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.Web.Utilities;

namespace SourceCode.SmartObjects.Services.SharePoint
{
    using AuthenticationMode = SourceCode.SmartObjects.Services.ServiceSDK.Types.AuthenticationMode;
    public class SharePointService : ServiceAssemblyBase, IHostableType
    {
        /// <summary>
        /// Lock taken by Init and Unload while they change the shared static marshalling, security
        /// and counter fields below.
        /// </summary>
        internal object Syncobject = new object();
        internal static IServiceMarshalling ServiceMarshalling;
        internal static ISecurityManager SecurityManager;
        /// <summary>
        /// Incremented by each successful Init; Unload clears SecurityManager only when this equals
        /// zero.
        /// </summary>
        internal static long Servicecount = Int64.MinValue;
        private static ILogger _logger;
        private static IOAuthService _oAuthService;
        /// <summary>
        /// ThreadStatic gives each thread its own value, so settings loaded by GetConfiguration on
        /// one thread are not seen by others; the property getter creates the instance lazily on
        /// each thread.
        /// </summary>
        [ThreadStatic] private static Configuration _configuration;

        /// <summary>
        /// Decides whether DescribeSchema describes objects and which executables the factory
        /// builds; GetConfiguration resets it on every call and DescribeObjects may narrow it.
        /// </summary>
        internal ServiceObjectHelper.DescribeType DescribeType = ServiceObjectHelper.DescribeType.Normal;

        public static Configuration Configuration
        {
            // A thread gets a fresh Configuration the first time it reads this property; after
            // that, the same instance is returned until a setter replaces it.
            get { return _configuration ?? (_configuration = new Configuration()); }
            set { _configuration = value; }
        }

        static SharePointService()
        {
            // Runs once before any member of this type is used, so every Context built by
            // InitializeContext is created with this flag already on.
            Context.UsePooledContexts = true;
        }

        #region Overrides

        public override string DescribeSchema()
        {
            try
            {
                GetConfiguration();
                // GetConfiguration sets DescribeType to Default or to the value given in the URL,
                // so DescribeObjects is skipped only when the site URL carries
                // ?describetype=Normal.
                if (DescribeType != ServiceObjectHelper.DescribeType.Normal)
                    DescribeObjects();

                SetupService();
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }

            // Always returns null; callers read the outcome from ServicePackage.IsSuccessful and
            // its messages.
            return null;
        }

        public override string GetConfigSection()
        {
            try
            {
                // A failure while registering keys is recorded on ServicePackage, but
                // base.GetConfigSection still runs and its result is returned.
                SetupConfiguration();
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }

            return base.GetConfigSection();
        }

        public override void Execute()
        {
            try
            {
                GetConfiguration();
                // The executable object is built once, and the same instance is run again on each
                // retry.
                var objectFactory = new ExecutableObjectFactory(_logger, ServiceMarshalling, SecurityManager, this);
                IExecutableObject executableObject = objectFactory.Create();

                var retryCounter = 0;

                // Example with RetryCount 3: transient failures raise retryCounter to 1, 2 and 3,
                // with a sleep after each. The fourth failure makes it 4 and is rethrown, so at
                // most four attempts run. With RetryCount 0, the first transient failure is
                // rethrown.
                while (true)
                {
                    try
                    {
                        ServicePackage.ResultTable = executableObject.ExecuteObject();
                        ServicePackage.IsSuccessful = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        uint langId = 0;
                        // The cast unboxes, so a Language entry must be stored as a uint; any
                        // other type throws InvalidCastException, which then reaches the outer
                        // catch in place of the original error.
                        if (ex.Data.Contains("Language"))
                            langId = (uint)ex.Data["Language"];

                        string matchString;
                        if (ex.IsTransient(out matchString, langId))
                        {
                            // An exception that already carries a TransientHandled data key is
                            // rethrown at once, without counting a retry or sleeping.
                            foreach (var key in ex.Data.Keys)
                            {
                                if (key.ToString().Equals("TransientHandled"))
                                    throw;
                            }

                            retryCounter++;

                            if (retryCounter > TransientExceptionHandler.RetryCount)
                                throw;

                            _logger.LogErrorMessage("SharePoint Broker",
                                string.Format("{0} {1}",
                                    Properties.Resources.error_TransientErrorRetry, matchString));

                            // Blocks this thread for the Retry-After value or the configured delay
                            // before the next attempt.
                            System.Threading.Thread.Sleep(TransientExceptionHandler.DetermineDelayInterval(ex));
                        }
                        else
                        {
                            // A non-transient error leaves the loop on its first occurrence.
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every error that leaves the retry loop lands here: it is logged to the host
                // server with its data-collection details and reported on ServicePackage with the
                // full exception text.
                string message = ExceptionHandler.BuildErrorMessageFromExceptionAndDataCollection(ex);

                ExceptionHandler.LogExceptionToHostServer(ex, _logger, null, message);

                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error, ex.ToString());
                ServicePackage.IsSuccessful = false;
            }
        }

        public override void Extend()
        {
            // silence is golden
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies every setting from the service configuration into this thread's Configuration. A
        /// missing required key throws ArgumentNullException, and an unparsable number or boolean
        /// throws from Parse; in both cases the calling override reports a failed ServicePackage.
        /// </summary>
        private void GetConfiguration()
        {
            Configuration.SiteUrl = GetServiceConfigurationValue(Properties.Resources.label_SiteUrl, true);
            DescribeType = ServiceObjectHelper.DescribeType.Default;
            if (Configuration.SiteUrl.Contains("?describetype="))
            {
                string[] url = Configuration.SiteUrl.Split(new[] { "?describetype=" }, StringSplitOptions.RemoveEmptyEntries);
                Configuration.SiteUrl = url[0];
                DescribeType =
                    (ServiceObjectHelper.DescribeType)
                        Enum.Parse(typeof(ServiceObjectHelper.DescribeType), url[1].Split('&')[0], true);
                Service.ServiceConfiguration[Properties.Resources.label_SiteUrl] = Configuration.SiteUrl;
            }

            // Optional keys come back as an empty string when absent, which Boolean.Parse and
            // Int32.Parse reject, so each of these keys still needs a value.
            Configuration.DescribeSubsites =
                Boolean.Parse(GetServiceConfigurationValue(Properties.Resources.DescribeSubsites, false));

            Configuration.AdminSiteUrl = GetServiceConfigurationValue(Properties.Resources.AdminSiteUrl, false);
            // The version comes from the file version of the running assembly, not from
            // configuration.
            Configuration.Version = System.Diagnostics.FileVersionInfo
                .GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            Configuration.Dynamic = Boolean.Parse(GetServiceConfigurationValue(Properties.Resources.Dynamic, true));
            Configuration.Office365 =
                Boolean.Parse(GetServiceConfigurationValue(Properties.Resources.Office365, false));
            // Numbers are parsed with the invariant culture, matching the invariant-culture
            // defaults that SetupConfiguration registers.
            Configuration.ServiceTimeOut = Int32.Parse(
                GetServiceConfigurationValue(Properties.Resources.ServiceTimeOut, true),
                CultureInfo.InvariantCulture);
            Configuration.IncludeHiddenLists =
                Boolean.Parse(
                    GetServiceConfigurationValue(Properties.Resources.IncludeHiddenLists,
                        false));
            Configuration.IncludeHiddenLibraries =
                Boolean.Parse(
                    GetServiceConfigurationValue(
                        Properties.Resources.IncludeHiddenLibraries,
                        false));
            Configuration.DocumentsThrottle =
                Int32.Parse(
                    GetServiceConfigurationValue(Properties.Resources.ThrottleDocuments,
                        false), CultureInfo.InvariantCulture);
            Configuration.ListItemsThrottle =
                Int32.Parse(
                    GetServiceConfigurationValue(Properties.Resources.ThrottleListItems,
                        false), CultureInfo.InvariantCulture);
            Configuration.UseInternalFieldNames =
                Boolean.Parse(
                    GetServiceConfigurationValue(Properties.Resources.UseInternalFieldNames,
                        false));
            Configuration.ParseLookupFieldValues =
                Boolean.Parse(
                    GetServiceConfigurationValue(
                        Properties.Resources.ParseLookupFieldValues,
                        false));
            Configuration.LocaleId =
                Int32.Parse(
                    GetServiceConfigurationValue(Properties.Resources.DefaultLocaleId, true),
                    CultureInfo.InvariantCulture);

            var includeViewItemLimit = GetServiceConfigurationValue(Properties.Resources.IncludeViewItemLimit, false);
            var excludedDeprecatedTerms =
                GetServiceConfigurationValue(Properties.Resources.ExcludeDeprecatedTerms, false);

            // These two keys are checked for empty before parsing, so a missing entry defaults to
            // false instead of throwing.
            if (!String.IsNullOrEmpty(includeViewItemLimit))
            {
                Configuration.IncludeViewItemLimit = Boolean.Parse(includeViewItemLimit);
            }
            else
            {
                Configuration.IncludeViewItemLimit = false;
            }

            if (!String.IsNullOrEmpty(excludedDeprecatedTerms))
            {
                Configuration.ExcludeDeprecatedTerms = Boolean.Parse(excludedDeprecatedTerms);
            }
            else
            {
                Configuration.ExcludeDeprecatedTerms = false;
            }

            // Takes the HostServer connection string when the application config has one,
            // otherwise null.
            Configuration.HostServerConnString =
                System.Configuration.ConfigurationManager.ConnectionStrings["HostServer"] == null
                    ? null
                    : System.Configuration.ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString;
            // Credentials are cleared first, so values from an earlier call on this thread never
            // carry over into a different authentication mode.
            Configuration.Domain = "";
            Configuration.Username = "";
            Configuration.Password = null;
            Configuration.OAuthToken = null;
            Configuration.IncludedFields = GetServiceConfigurationValue(Properties.Resources.IncludedFields, false);
            Configuration.ExcludedFields = GetServiceConfigurationValue(Properties.Resources.ExcludedFields, false);
            Configuration.IncludedLists = GetServiceConfigurationValue(Properties.Resources.IncludedLists, false);
            Configuration.ExcludedLists = GetServiceConfigurationValue(Properties.Resources.ExcludedLists, false);

            if (Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode.Equals(AuthenticationMode.Windows)
                || Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode.Equals(
                    AuthenticationMode.Static))
            {
                Configuration.Domain = Service.ServiceConfiguration.ServiceAuthentication.Extra;
                // When the user name contains a colon, only the text after the first colon is
                // kept: label:name becomes name, and a:b:c becomes b.
                Configuration.Username = Service.ServiceConfiguration.ServiceAuthentication.UserName.Contains(":")
                    ? Service.ServiceConfiguration.ServiceAuthentication.UserName.Split(':')[1]
                    : Service.ServiceConfiguration.ServiceAuthentication.UserName;
                Configuration.Password =
                    K2SecureString.FromString(Service.ServiceConfiguration.ServiceAuthentication.Password);
            }
            else if (Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode.Equals(
                AuthenticationMode.OAuth))
            {
                // Checks that a token can be obtained before copying the configured token into the
                // settings.
                EnsureServiceAccountToken();
                Configuration.OAuthToken = Service.ServiceConfiguration.ServiceAuthentication.OAuthToken;
            }
        }

        /// <summary>
        /// Returns the configured value as text. A missing key throws ArgumentNullException, named
        /// after the key, when the key is required; otherwise it returns String.Empty.
        /// </summary>
        private string GetServiceConfigurationValue(string serviceConfigObjectName, bool throwExceptionIfNull)
        {
            if (Service.ServiceConfiguration[serviceConfigObjectName] == null)
            {
                if (throwExceptionIfNull) throw new ArgumentNullException(serviceConfigObjectName);
                return String.Empty;
            }

            return Service.ServiceConfiguration[serviceConfigObjectName].ToString();
        }

        /// <summary>
        /// Each Add takes the key, whether it is required, and its default as text, which
        /// GetConfiguration later parses back.
        /// </summary>
        private void SetupConfiguration()
        {
            Service.ServiceConfiguration.Add(Properties.Resources.label_SiteUrl, true, "http://");
            Service.ServiceConfiguration.Add(Properties.Resources.DescribeSubsites, false, "true");
            Service.ServiceConfiguration.Add(Properties.Resources.AdminSiteUrl, false, "");
            Service.ServiceConfiguration.Add(Properties.Resources.Dynamic, true, "false");
            Service.ServiceConfiguration.Add(Properties.Resources.Office365, true, "false");
            Service.ServiceConfiguration.Add(Properties.Resources.ServiceTimeOut, true, "120000");
            Service.ServiceConfiguration.Add(Properties.Resources.IncludeHiddenLists, false, "false");
            Service.ServiceConfiguration.Add(Properties.Resources.IncludeHiddenLibraries, false, "false");
            Service.ServiceConfiguration.Add(Properties.Resources.ThrottleDocuments, true, "50");
            Service.ServiceConfiguration.Add(Properties.Resources.ThrottleListItems, true, "2000");
            Service.ServiceConfiguration.Add(Properties.Resources.UseInternalFieldNames, false, "false");
            Service.ServiceConfiguration.Add(Properties.Resources.ParseLookupFieldValues, false, "true");
            // The locale default is the current culture's LCID written with invariant digits, so
            // Int32.Parse can read it back regardless of culture.
            Service.ServiceConfiguration.Add(Properties.Resources.DefaultLocaleId, false,
                CultureInfo.CurrentCulture.LCID.ToString(CultureInfo.InvariantCulture));
            Service.ServiceConfiguration.Add(Properties.Resources.IncludedFields, false, string.Empty);
            Service.ServiceConfiguration.Add(Properties.Resources.ExcludedFields, false, string.Empty);
            Service.ServiceConfiguration.Add(Properties.Resources.IncludedLists, false, string.Empty);
            Service.ServiceConfiguration.Add(Properties.Resources.ExcludedLists, false, string.Empty);
            Service.ServiceConfiguration.Add(Properties.Resources.IncludeViewItemLimit, false, "false");
            Service.ServiceConfiguration.Add(Properties.Resources.ExcludeDeprecatedTerms, false, "false");
        }

        private void SetupService()
        {
            // The name and display name are both derived from the site URL with the describetype
            // query already removed, so GetConfiguration must run first.
            Service.Name = ConfigHelper.GenerateInstanceSystemName(Configuration.SiteUrl);
            Service.MetaData.DisplayName = ConfigHelper.GenerateInstanceDisplayName(Configuration.SiteUrl);
            Service.MetaData.Description = Properties.Resources.Service_Description;
        }

        private void DescribeObjects()
        {
            // The context is disposed when describing finishes, including when an exception is
            // thrown.
            using (InitializeContext(Configuration.SiteUrl))
            {
                var sharePointVersion = SharePointVersion.Version15;
                // The version is fixed at Version15, so the default branch applies, and describing
                // throws SecurityException unless the service uses OAuth authentication.
                switch (sharePointVersion)
                {
                    case SharePointVersion.Version14:
                    case SharePointVersion.Version15Compatibility:
                        break;
                    default:
                        if (Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode != AuthenticationMode.OAuth)
                            throw new System.Security.SecurityException(Properties.Resources.error_InvalidAuthenticationMode);
                        break;
                }


                var si = Service.ServiceObjects;

                // When the service already has objects, the first one decides the mode. A name of
                // management, or a type ending in Mngt (any case), selects management executables;
                // anything else selects data executables. An empty list keeps the mode from
                // GetConfiguration.
                if (si.Count > 0)
                {
                    DescribeType = (si[0].Name.Equals("management", StringComparison.OrdinalIgnoreCase) ||
                                    (si[0].Type != null && si[0].Type.EndsWith("Mngt", StringComparison.OrdinalIgnoreCase)))
                        ? ServiceObjectHelper.DescribeType.DescribeManagementExecutables
                        : ServiceObjectHelper.DescribeType.DescribeDataExecutables;
                }

                var doFactory = new ServiceObjectFactory(_logger, ServiceMarshalling, SecurityManager, this, DescribeType,
                    Configuration);
                // Each object built by the factory is registered on the service.
                foreach (var so in doFactory.Create())
                {
                    Service.ServiceObjects.Create(so);
                }
            }
        }

        private void EnsureServiceAccountToken()
        {
            Guid resourceId = Guid.Empty;
            // Nothing is checked when the resource id does not parse as a Guid, or when the
            // extension does not issue app-only tokens.
            if (Guid.TryParse(Service.ServiceConfiguration.ServiceAuthentication.OAuthResourceId, out resourceId))
            {
                OAuthResource resource = _oAuthService.GetOAuthResource(resourceId);
                var extension = (IOAuthExtension)SecurityManager.GetOAuthExtension(resource.Extension);

                //Make sure we are configured for app only
                if (extension != null && extension.IssuesAppOnlyToken)
                {
                    // Impersonate with IntPtr.Zero runs this block under the process identity, and
                    // disposing the context restores the caller's identity afterwards.
                    using (WindowsIdentity.Impersonate(IntPtr.Zero))
                    {
                        var cred = SecurityManager.GetAdminUserCredentialID();
                        OAuthToken token = _oAuthService.GetOAuthToken(cred, resource.ResourceID,
                            Service.ServiceConfiguration.ServiceAuthentication.OAuthResourceAudience, false);
                        // A null token or a blank access token stops configuration with an
                        // exception.
                        if (token == null || String.IsNullOrWhiteSpace(token.AccessToken))
                            throw new Exception("Unable to retrieve token.");
                    }
                }
            }
        }

        #endregion

        #region IHostableType

        /// <summary>
        /// Both arguments are required. The logger is replaced on every call, while the OAuth
        /// service is set only when that hosted service exists. The security manager is fetched
        /// only while none is held, so later Init calls reuse the first one.
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            if (serviceMarshalling == null)
            {
                throw new ArgumentNullException("serviceMarshalling");
            }

            if (serverMarshaling == null)
            {
                throw new ArgumentNullException("serverMarshaling");
            }

            lock (Syncobject)
            {
                ServiceMarshalling = serviceMarshalling;
                _logger = (ILogger)serviceMarshalling.GetHostedService(typeof(ILogger));
                if (serviceMarshalling.IsServiceHosted("SourceCode.Security.OAuth.Service.OAuthService"))
                {
                    _oAuthService = (IOAuthService)serviceMarshalling.GetHostedService(typeof(IOAuthService));
                }
                if (SecurityManager == null)
                {
                    SecurityManager = serverMarshaling.GetSecurityManagerContext();
                    if (SecurityManager == null) throw new Exception("SharePointService.Init, SecurityManager handle invalid");
                }

                // Reached only once a security manager is held, so a failed Init is not counted.
                Servicecount++;
            }
        }

        public void Unload()
        {
            lock (Syncobject)
            {
                // The shared security manager is dropped only at a count of zero, which makes the
                // next Init fetch a fresh one.
                if (Servicecount == 0)
                {
                    SecurityManager = null;
                }
            }
        }

        #endregion

        #region Context Wrapper

        /// <summary>
        /// Builds a client context from this thread's Configuration. A non-empty Username wins,
        /// then a non-empty OAuth token; otherwise only the URL and timeout are passed.
        /// </summary>
        internal static Context InitializeContext(string siteUrl)
        {
            try
            {
                if (Configuration.Username.Length > 0)
                {
                    return new Context(siteUrl,
                        Configuration.Username,
                        Configuration.Password,
                        Configuration.Office365,
                        Configuration.ServiceTimeOut
                        );
                }
                else if (!String.IsNullOrEmpty(Configuration.OAuthToken))
                {
                    return new Context(siteUrl,
                           Configuration.OAuthToken,
                           Configuration.ServiceTimeOut
                           );
                }
                else
                {
                    return new Context(siteUrl,
                        Configuration.ServiceTimeOut
                        );
                }
            }
            catch (Exception ex)
            {
                // On failure, a new message lists the URL, the server correlation id for
                // unauthorized-access errors, and the method name. The wrapped exception is then
                // logged and thrown in place of the original.
                var errorMessage = new System.Text.StringBuilder(Properties.Resources.error_ContextInitializationFailed);
                errorMessage.Append(Environment.NewLine);
                errorMessage.Append(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_Url, siteUrl));
                errorMessage.Append(Environment.NewLine);

                var unauthorized = ex as ServerUnauthorizedAccessException;
                if (unauthorized != null)
                {
                    errorMessage.Append(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_CorrelationId,
                        unauthorized.ServerErrorTraceCorrelationId));
                }
                errorMessage.Append(Environment.NewLine);
                errorMessage.Append(Properties.Resources.error_ErrorDetails);
                errorMessage.Append(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_MethodName,
                               "SharePointService.initializeContext"));

                var exceptionHandling = new ExceptionHandler(ex);
                var newException = exceptionHandling.SurfaceNewExceptionWithDataCollectionInfo(errorMessage.ToString(), true);

                var methodName = string.Format(CultureInfo.InvariantCulture,
                    Properties.Resources.error_MethodName, "SharePointService.initializeContext");

                var message = string.Format(CultureInfo.InvariantCulture, "OriginalExceptionMessage: {0}", errorMessage);

                ExceptionHandler.LogExceptionToHostServer(newException, _logger, methodName, message);

                throw newException;
            }
        }
        #endregion
    }
}
