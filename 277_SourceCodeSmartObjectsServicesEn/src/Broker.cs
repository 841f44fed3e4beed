/*
 * Acts as the Salesforce service broker for the hosting platform. DescribeSchema fills in a
 * default name and display text for an unnamed service. For a configured one, it resolves the
 * instance URL and REST API version from the OAuth token, validates them in Service.MetaData and
 * adds SObject and picklist service objects. Execute picks an SObject or picklist handler from the
 * first service object's metadata and stores its results. Init must run before OAuth resource
 * lookup because it is the only place _oAuthService is assigned, and failures in DescribeSchema
 * and Execute go to ErrorHandling instead of propagating.
 */
using System;
using System.Globalization;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Config;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Converters;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Properties;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce
{
    public class Broker : ServiceAssemblyBase, IHostableType
    {
        #region Instance - Fields and Autoproperties

        /// <summary>
        /// Stays null unless Init finds the OAuth service hosted.
        /// </summary>
        private IOAuthService _oAuthService;

        private SalesforceClient _salesforceClient;
        internal SalesforceClient SalesforceClient
        {
            // Do not dispose this instance as some objects are being used after the execution.
            get
            {
                // Built lazily from the service configuration on first read and reused afterwards;
                // setting null makes the next read build a new one.
                if (_salesforceClient == null)
                    _salesforceClient = new SalesforceClient(Service.ServiceConfiguration.ToSalesforceConfig());

                return _salesforceClient;
            }
            set
            {
                _salesforceClient = value;
            }
        }

        #endregion

        #region Methods - Public

        /// <summary>
        /// Describe SO Schema
        /// </summary>
        public override string DescribeSchema()
        {
            try
            {
                // An unnamed service only gets defaults, and no Salesforce call is made.
                if (string.IsNullOrEmpty(Service.Name))
                {
                    //Regular design time code
                    Service.Name = "Salesforce";
                    Service.MetaData.DisplayName = Resources.SalesforceDisplayName;
                    Service.MetaData.Description = Resources.SalesforceDescription;
                }
                else
                {
                    if (string.IsNullOrEmpty(Service.ServiceConfiguration.ServiceAuthentication.OAuthToken))
                        throw new ArgumentNullException("OAuthToken", Resources.NullTokenException);

                    // SetDynamicConfiguration writes the instanceUrl and apiVersion metadata that
                    // ValidateConfiguration checks, and service objects are built only after both
                    // succeed.
                    SetDynamicConfiguration();
                    ValidateConfiguration();

                    var sobjectServiceObject = new SObjectServiceObject(this);
                    sobjectServiceObject.AddServiceObjects();
                    sobjectServiceObject.AddChildAssociations();

                    var picklistServiceObject = new PicklistServiceObject(this);
                    picklistServiceObject.AddServiceObjects();

                    // IsSuccessful is reached only when every earlier step finished without
                    // throwing.
                    Service.SortAssociations();
                    Service.ServiceFolders.Sort();
                    ServicePackage.IsSuccessful = true;
                }
            }
            catch (Exception ex)
            {
                ServiceObjects.Extensions.ServiceAssemblyBaseExtensions.ErrorHandling(this, ex);
            }

            return null;
        }

        /// <summary>
        /// Uses a temporary client made from the token and login URL, not the cached
        /// SalesforceClient, to discover the instance URL and API version.
        /// </summary>
        private void SetDynamicConfiguration()
        {
            var salesforceConfig = new SalesforceConfig
            {
                OAuthToken = Service.ServiceConfiguration.ServiceAuthentication.OAuthToken,
                LoginUrl = GetLoginUrlFromOAuthResource()
            };
            var restManager = new SalesforceClient(salesforceConfig);

            var instanceUrl = restManager.DescribeManager.GetInstanceUrl();

            if (string.IsNullOrEmpty(instanceUrl))
                throw new Exception(Resources.NullRestAddressException);

            // The config copy is trimmed, while the metadata keeps the value as returned.
            salesforceConfig.InstanceUrl = instanceUrl.Trim();
            Service.MetaData.SetValue("instanceUrl", instanceUrl);

            var apiVersion = restManager.DescribeManager.GetApiVersionUrl();
            // A non-empty configured version that differs from the detected one, ignoring case,
            // wins; otherwise the detected version is written back to the setting. Example:
            // setting empty and detected vA gives vA in both, while setting vB and detected vA
            // keeps vB.
            var restApiVersion = Service.ServiceConfiguration[Resources.RestApiVersion]?.ToString().Trim();
            if (!string.IsNullOrEmpty(restApiVersion) &&
                !restApiVersion.Equals(apiVersion, StringComparison.OrdinalIgnoreCase))
            {
                apiVersion = restApiVersion;
            }
            else
            {
                // ReSharper disable once RedundantCast
                Service.ServiceConfiguration[Resources.RestApiVersion] = (object)apiVersion;
            }
            
            Service.MetaData.SetValue("apiVersion", apiVersion);
        }

        private void ValidateConfiguration()
        {
            if (string.IsNullOrEmpty(Service.MetaData.GetValue<string>("instanceUrl")))
                throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, Resources.NullConfigurationParameterException, Resources.InstanceUrl));

            if (string.IsNullOrEmpty(Service.MetaData.GetValue<string>("apiVersion")))
                throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, Resources.NullConfigurationParameterException, Resources.RestApiVersion));

            // The instance URL must parse as absolute, so a bare host name without a scheme fails.
            if (!Uri.TryCreate(Service.MetaData.GetValue<string>("instanceUrl"), UriKind.Absolute, out Uri _))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Resources.InvalidConfigurationParameterFormatException, Resources.InstanceUrl, Resources.DefaultInstanceUrl));
        }

        internal string GetLoginUrlFromOAuthResource(bool useFallback = true)
        {
            if (Guid.TryParse(Service?.ServiceConfiguration?.ServiceAuthentication?.OAuthResourceId, out Guid resource))
            {
                var oauthUrl = new Uri(_oAuthService.GetOAuthResource(resource).AuthorizationEndpoint);
                return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", oauthUrl.Scheme, Uri.SchemeDelimiter, oauthUrl.Authority);
            }
            // fallback to the default login address
            if (!useFallback) return null;

            return "https://login.salesforce.com";
        }

        /// <summary>
        /// Execute SO
        /// </summary>
        public override void Execute()
        {
            try
            {
                var objectType = Service.ServiceObjects[0].MetaData.GetEnumServiceElement<SalesforceObjectType>();

                ISalesforceServiceObject serviceObject;
                switch (objectType.Value)
                {
                    case SalesforceObjectType.SObject:
                        serviceObject = new SObjectServiceObject(this);
                        break;
                    case SalesforceObjectType.Picklist:
                        serviceObject = new PicklistServiceObject(this);
                        break;
                    // The exception is caught below and passed to ErrorHandling like any other
                    // failure.
                    default:
                        throw new ArgumentOutOfRangeException(objectType.Value.ToString());
                }

                Service.SetResults(serviceObject.Execute());
            }
            catch (Exception ex)
            {
                ServiceObjects.Extensions.ServiceAssemblyBaseExtensions.ErrorHandling(this, ex);
            }
        }

        ///<inheritdoc />
        public override void Extend()
        {

        }

        /// <summary>
        /// Config Section
        /// </summary>
        public override string GetConfigSection()
        {
            // Registers the RestApiVersion setting with an empty default before the base builds
            // the section, so SetDynamicConfiguration can read it or fill it in.
            Service.ServiceConfiguration.Add(Resources.RestApiVersion, false, "");
            return base.GetConfigSection();
        }

        /// <summary>
        /// Init
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            // Both arguments are checked before any OAuth lookup.
            if (serverMarshaling == null)
                throw new ArgumentNullException(nameof(serverMarshaling));

            if (serviceMarshalling == null)
                throw new ArgumentNullException(nameof(serviceMarshalling));

            //Get OAuth Services
            if (serviceMarshalling.IsServiceHosted("SourceCode.Security.OAuth.Service.OAuthService"))
            {
                _oAuthService = (IOAuthService)serviceMarshalling.GetHostedService(typeof(IOAuthService));
            }
        }

        /// <summary>
        /// Unload
        /// </summary>
        public void Unload()
        {
        }

        #endregion
    }
}
