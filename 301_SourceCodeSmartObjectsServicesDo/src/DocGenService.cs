using System;
using System.Linq;
using System.Reflection;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.DocGen.Interfaces;
using SourceCode.SmartObjects.Services.DocGen.Extensions;
using SourceCode.SmartObjects.Services.DocGen.Helpers;

namespace SourceCode.SmartObjects.Services.DocGen
{
    /// <summary>
    /// SmartBox service for talking about DocGen SDK
    /// </summary>
    public class DocGenService : ServiceAssemblyBase
    {
        #region Constants

        /// <summary>
        /// These strings are the configuration keys stored in the service instance; renaming them
        /// orphans values already saved under the old names.
        /// </summary>
        public const string PropDocGenUrlKey = "DocGen URL";
        public const string PropApiKey = "Api Key";
        #endregion

        /// <summary>
        /// Gets the configuration section for the service
        /// </summary>
        /// <returns></returns>
        public override string GetConfigSection()
        {
            // define configuration properties for the service as key/value pairs
            Service.ServiceConfiguration.Add(PropDocGenUrlKey, @"https://docgen.url");
            // Stored as secured so the key value is masked in configuration.
            Service.ServiceConfiguration.Add(PropApiKey, true, value: @"xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx", protectedField: true);
            // Impersonation is off because calls use the configured username and password rather
            // than the caller identity.
            Service.ServiceConfiguration.ServiceAuthentication.Impersonate = false;
            Service.ServiceConfiguration.ServiceAuthentication.UserName = "<Username>";
            Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode = AuthenticationMode.Static;

            // Base call serializes the values added above, so the additions must come first.
            return base.GetConfigSection();
        }

        /// <summary>
        /// Describes the schema for the service
        /// </summary>
        /// <returns></returns>
        public override string DescribeSchema()
        {
            // A first call with no name only sets metadata; service objects are created on a later
            // call once the instance is named.
            if (string.IsNullOrEmpty(Service.Name))
            {
                Service.Name = "DocGen";
                Service.MetaData.DisplayName = "DocGen";
                Service.MetaData.Description = "A service for integrating with DocGen at " +
                    Service.ServiceConfiguration[PropDocGenUrlKey];
            }
            else
            {
                // Every type in this assembly implementing IServiceObject is discovered; each
                // needs a public parameterless constructor or CreateInstance throws.
                var cmdObjects = Assembly.GetExecutingAssembly().GetTypes().Where(mytype => mytype.GetInterfaces().Contains(typeof(IServiceObject)));
                foreach (var cmd in cmdObjects)
                {
                    if (Activator.CreateInstance(cmd) is IServiceObject instance)
                    {
                        Service.ServiceObjects.Create(instance.DescribeServiceObject());
                    }
                }
            }
            return base.DescribeSchema();
        }

        /// <summary>
        /// Executes the service logic when a SmartObject is used. Not supported by this service.
        /// </summary>
        public override void Execute()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Adds additional custom functionality to the service. Not supported by this service.
        /// </summary>
        public override void Extend()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Attempts to create an instance of DgServiceContext from the service instance and validates that required configuration values are set.
        /// </summary>
        /// <returns>A populated instance of DgServiceContext on success, or throws an exception on failure</returns>
        private DgServiceContext TryGetServiceSettings()
        {
            if (Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode != AuthenticationMode.Static)
            {
                // Throws, so the remaining steps run only for Static.
                ThrowHelper.ThrowServiceAuthenticationModeNotSupported(Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode.ToString());
            }

            // Passing true makes the lookup required for this key.
            var rootUrl = Service.GetConfigValue<string>(PropDocGenUrlKey, true).Trim();

            //Add Scheme in case it's missing
            if (!rootUrl.StartsWith(Uri.UriSchemeHttps, StringComparison.InvariantCultureIgnoreCase)
                     && !rootUrl.StartsWith(Uri.UriSchemeHttp, StringComparison.InvariantCultureIgnoreCase))
            {
                rootUrl = Uri.UriSchemeHttps + Uri.SchemeDelimiter + rootUrl;
            }

            Verify.ValidWebAddress(PropDocGenUrlKey, rootUrl);
            Uri rootUri = new Uri(rootUrl);

            Service.ServiceConfiguration[PropDocGenUrlKey] = rootUri.GetLeftPart(UriPartial.Authority);

            //Require Username & Password Service Authentication
            if (string.IsNullOrEmpty(Service.ServiceConfiguration.ServiceAuthentication.UserName)
                   || string.IsNullOrEmpty(Service.ServiceConfiguration.ServiceAuthentication.Password))
            {
                // Throws, so the context is built only when both user name and password are
                // non-empty.
                ThrowHelper.ThrowServiceCredentialsNotSpecified();
            }

            // Still returns null if the mode read there is ServiceAccount.
            return DgServiceContext.FromServiceInstance(this.Service);
        }
    }
}
