/*
 * Broker connects the DocuSign integration to the SmartObject service host. It declares the
 * configuration keys and their defaults, and builds the schema by reflecting over service object
 * types. It runs each call by creating the class whose name is stored in the called service
 * object's metadata. DescribeSchema (once the service is named) and Execute both go through
 * TryGetServiceSettings. That method checks the authentication mode, cuts the configured URL down
 * to scheme and authority, and writes it back into configuration before DsServiceContext reads it.
 * Failures in Execute are not rethrown; they become an error ServiceMessage with IsSuccessful set
 * to false.
 */
using SourceCode.SmartObjects.Services.DocuSign.Extensions;
using SourceCode.SmartObjects.Services.DocuSign.Interfaces;
using SourceCode.SmartObjects.Services.DocuSign.ServiceObjects;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Linq;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.DocuSign
{
    /// <summary>
    /// This class is derived from ServiceAssemblyBase to manage the ServicePackage.
    /// </summary>
    public class Broker : ServiceAssemblyBase
    {
        #region Constants

        /// <summary>
        /// These names are the configuration keys. DsServiceContext.FromServiceInstance looks up
        /// the same fields, so a renamed key changes what both classes read.
        /// </summary>
        internal static string PropDocuSignUrlKey = "DocuSign URL";
        internal static string PropIntegratorKeyKey = "Integrator Key";
        internal static string PropAccountIdKey = "Account Id";
        internal static string PropPollingIntervalKey = "Polling Interval";

        #endregion

        /// <summary>
        /// This method returns the service configuration and property information.

        /// </summary>
        public override string GetConfigSection()
        {
            Service.ServiceConfiguration.Add(PropDocuSignUrlKey, "https://demo.docusign.net");
            Service.ServiceConfiguration.Add(PropAccountIdKey, true, "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx", true);
            Service.ServiceConfiguration.Add(PropIntegratorKeyKey, false, "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx", true);
            // The default of 15 seconds matches the floor DsServiceContext applies when no
            // integrator key is set, so the default is never raised for the demo key.
            Service.ServiceConfiguration.Add(PropPollingIntervalKey, false, "15");

            // Impersonation is off, so Static mode depends on the UserName and Password entered
            // here, and TryGetServiceSettings rejects either one when empty.
            Service.ServiceConfiguration.ServiceAuthentication.Impersonate = false;
            Service.ServiceConfiguration.ServiceAuthentication.UserName = "<Username>";

            return base.GetConfigSection();
        }

        /// <summary>
        /// This method will create a schema per in the service configuration.
        /// </summary>
        public override string DescribeSchema()
        {
            // Check if Service.Name is empty. If so, add service object metadata. 
            // Otherwise, the metadata will not be updated by the toolkit.
            if (string.IsNullOrEmpty(Service.Name))
            {
                Service.Name = "DocuSign";
                Service.MetaData.DisplayName = "DocuSign";
                Service.MetaData.Description = @"A service for integrating with DocuSign at " + Service.ServiceConfiguration[PropDocuSignUrlKey];
            }
            else
            {
                // Logging in before any service object is described makes a wrong URL, bad
                // credentials or an unknown account id fail schema description, instead of
                // publishing objects that fail later.
                TryVerifyLogin();

                // We want to load all types that are derived from the Base Service Object
                var descMethods = Assembly.GetExecutingAssembly()
                    .GetTypes()
                    .Where(p => p.IsSubclassOf(typeof(ServiceObjects.BaseServiceObject)))
                    .ToList()
                    .Select(type => type.GetMethod("DescribeServiceObject"))
                    .Where(descMethod => descMethod != null)
                    .ToList();

                // Each BaseServiceObject subclass with a public DescribeServiceObject adds one
                // service object; types without one were filtered out as null. Invoke(null, null)
                // needs that method to be static and parameterless, otherwise it throws and
                // describing fails.
                foreach (var descMethod in descMethods)
                    Service.ServiceObjects.Create((ServiceObject)descMethod.Invoke(null, null));
            }
            return base.DescribeSchema();
        }

        /// <summary>
        /// Extend service objects programmatically at developer time   
        /// </summary>
        public override void Extend() { }

        /// <summary>
        /// Execute the specific service method with defined parameters
        /// </summary>
        public override void Execute()
        {
            //Clear ResultTable and ServiceMessages
            ServicePackage.ResultTable = null;

            try
            {
                var settings = TryGetServiceSettings();

                // Only the first service object is read; the host passes the one being called.
                var so = Service.ServiceObjects[0];

                // typeName is the FullName stored by each DescribeServiceObject. Type.GetType
                // finds a name without an assembly only in the calling assembly or mscorlib, so
                // this works because the service object classes live in this assembly.
                var typeName = so.MetaData.ServiceProperties["typeName"].ToString();
                //new instance with requred parameters
                var parameters = new object[] { so, settings };

                IExecute service;
                try
                {
                    // The class needs a constructor taking (ServiceObject, IDsContext). A missing
                    // type (null from GetType), a missing constructor or a constructor exception
                    // all become the same generic message.
                    service = (ServiceObjects.BaseServiceObject)Activator.CreateInstance(Type.GetType(typeName), parameters);
                }
                catch (Exception)
                {
                    throw new Exception("Unable to locate the specified type");
                }
                // IsSuccessful becomes true only after the service object returns its table; any
                // throw above skips this and lands in the catch.
                ServicePackage.ResultTable = service.Execute();
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new ServiceSDK.Objects.ServiceMessage(ex.Message, ServiceSDK.Types.MessageSeverity.Error));
            }
        }

        /// <summary>
        /// Tries the get service settings .
        /// </summary>
        /// <returns></returns>
        private DsServiceContext TryGetServiceSettings()
        {
            // Only Static and OAuth are accepted; FromServiceInstance treats any mode that is not
            // OAuth as Static, so this check keeps other modes out.
            if (Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode != ServiceSDK.Types.AuthenticationMode.Static &&
                Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode != ServiceSDK.Types.AuthenticationMode.OAuth)
            {
                ThrowHelper.ThrowServiceAuthenticationModeNotSupported(Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode.ToString());
            }

            string rootUrl = Service.GetConfigValue<string>(PropDocuSignUrlKey, true).Trim();
            if (!rootUrl.StartsWith(Uri.UriSchemeHttps, StringComparison.InvariantCultureIgnoreCase) &&
                !rootUrl.StartsWith(Uri.UriSchemeHttp, StringComparison.InvariantCultureIgnoreCase))
            {
                rootUrl = Uri.UriSchemeHttps + "://" + rootUrl;
            }

            Verify.ValidWebAddress(PropDocuSignUrlKey, rootUrl);

            var restUri = new Uri(rootUrl);
            Service.ServiceConfiguration[PropDocuSignUrlKey] = restUri.GetLeftPart(UriPartial.Authority);

            if (Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode == ServiceSDK.Types.AuthenticationMode.Static)
            {
                // Only Static mode is checked here; an empty OAuth token is rejected later by the
                // OAuth constructor of DsServiceContext.
                if (string.IsNullOrEmpty(Service.ServiceConfiguration.ServiceAuthentication.UserName) || string.IsNullOrEmpty(Service.ServiceConfiguration.ServiceAuthentication.Password))
                {
                    ThrowHelper.ThrowServiceCredentialsNotSpecified();
                }
            }

            var dsContext = DsServiceContext.FromServiceInstance(Service);
            return dsContext;
        }

        /// <summary>
        /// Tries to verify that the authentication works
        /// </summary>
        private void TryVerifyLogin()
        {
            // This will verify that we can authenticate properly
            var svcContext = TryGetServiceSettings();
            // The configured account must appear among the accounts the login returns.
            // SingleOrDefault also throws if more than one of them matches.
            var foundAccount = DsClient.Login(svcContext).SingleOrDefault(p => p.AccountIdGuid == svcContext.AccountId);

            if (foundAccount == null)
            {
                throw new InvalidOperationException(Properties.Errors.InvalidAccoutId);
            }
        }
    }
}
