/*
 * Builds the cloud identity ConfigurationResponse for one environment from the "cloudIdentity"
 * section of the application configuration. If that section names a Badger endpoint, its values
 * are returned directly. Otherwise the Armadillo gateway settings are validated and used to build
 * a GatewayClient, which must pass a connectivity check before it is asked for the environment's
 * configuration. The logger and environment id are set by the constructor and used on every call,
 * so failures and completions are logged against that environment.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net.Http;

using SourceCode.Sync.Runtime.Cloud.Interfaces;
using SourceCode.Sync.Runtime.Properties;

namespace SourceCode.Sync.Runtime.Cloud.Configuration
{
    internal class ConfigProvider : IConfigProvider
    {
        internal ICloudIdentityLogger _logger;

        internal Guid _environmentId;

        public ConfigProvider(ICloudIdentityLogger logger, Guid environmentId)
        {
            _logger = logger;
            _environmentId = environmentId;
        }

        public ConfigurationResponse GetConfiguration()
        {
            // GetSection returns null when the section is absent, so a missing section throws
            // here; a section of another type fails at the cast instead.
            NameValueCollection config = (NameValueCollection)ConfigurationManager.GetSection("cloudIdentity");
            if (config == null)
            {
                throw new ConfigurationErrorsException("cloudIdentity");
            }

            string badgerUri = config["badgerUri"];
            // A Badger URI that is blank or whitespace counts as absent and selects the gateway
            // path. The Badger version and subscription key are passed on unchecked and may be
            // null.
            if (!string.IsNullOrWhiteSpace(badgerUri))
            {
                string badgerApiVersion = config["badgerApiVersion"];
                string subscriptionKey = config["subscriptionKey"];

                ConfigurationResponse response = new ConfigurationResponse(_environmentId, badgerUri, badgerApiVersion, subscriptionKey);
                return response;
            }

            string armadilloUri = config["armadilloUri"];
            string armadilloApiVersion = config["armadilloApiVersion"];
            string thubmprint = config["armadilloCertificateThumbprint"];

            ConfigurationResponse pearlConfig = GetPearlConfig(armadilloUri, armadilloApiVersion, thubmprint);
            return pearlConfig;
        }

        internal ConfigurationResponse GetPearlConfig(string uriString, string version, string thumbprint)
        {
            // Each of the three settings must be non-blank and must not equal its bracketed
            // placeholder token, compared ignoring case. Every failed check throws the same
            // InvalidConfiguration error.
            if (string.IsNullOrWhiteSpace(uriString))
                throw new ConfigurationErrorsException(Resources.error_InvalidConfiguration);

            else if (uriString.Equals("[ARMADILLO_ENDPOINT]", StringComparison.OrdinalIgnoreCase))
                throw new ConfigurationErrorsException(Resources.error_InvalidConfiguration);

            else if (string.IsNullOrWhiteSpace(version))
                throw new ConfigurationErrorsException(Resources.error_InvalidConfiguration);

            else if (version.Equals("[ARMADILLO_VERSION]", StringComparison.OrdinalIgnoreCase))
                throw new ConfigurationErrorsException(Resources.error_InvalidConfiguration);

            else if (string.IsNullOrWhiteSpace(thumbprint))
                throw new ConfigurationErrorsException(Resources.error_InvalidConfiguration);

            else if (thumbprint.Equals("[ARMADILLO_THUMBPRINT]", StringComparison.OrdinalIgnoreCase))
                throw new ConfigurationErrorsException(Resources.error_InvalidConfiguration);

            GatewayClient client = new GatewayClient(new Uri(Config.EnsureTrailingSlash(uriString)), version, thumbprint);
            ConfigurationResponse response = GetPearlConfig(client);
            return response;
        }

        /// <summary>
        /// The overload takes the interface, so any IConfigurationGatewayClient can run the same
        /// connectivity, fetch and logging sequence.
        /// </summary>
        internal ConfigurationResponse GetPearlConfig(IConfigurationGatewayClient client)
        {
            ConfigurationResponse response = null;
            try
            {
                // On failure the error text is logged here, and the thrown exception is caught
                // below and logged again through the Exception overload.
                if (!client.CheckConnectivity(out string error))
                {
                    _logger.GetPearlConfigFailed(_environmentId, error);
                    throw new InvalidOperationException(Resources.error_ValidateArmadillo, new Exception(error));
                }

                global::SourceCode.Powershell.GatewayMicro.Net.Armadillo.BasicConfigResponse pearlConfig = client.GetPearlConfig(_environmentId);
                // A null reply is treated as an environment with no configuration on the gateway.
                if (pearlConfig == null)
                    throw new InvalidOperationException(Resources.error_EnvironmentNotConfigured);

                // The gateway's fields go into the same constructor as the direct path, with
                // ApimKey in the place the subscription key takes there.
                response = new ConfigurationResponse(pearlConfig.EnvironmentId, pearlConfig.BadgerUri, pearlConfig.BadgerApiVersion, pearlConfig.ApimKey);
                return response;
            }
            catch (Exception ex)
            {
                _logger.GetPearlConfigFailed(_environmentId, ex);
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
            finally
            {
                // Runs on success and on failure. Response is assigned only after every check
                // passes, so the stop entry receives null whenever an exception was thrown.
                _logger.GetPearlConfigStop(_environmentId, response);
            }
        }
    }
}
