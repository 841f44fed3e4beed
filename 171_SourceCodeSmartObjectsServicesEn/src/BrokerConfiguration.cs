/*
 * Reads the broker's settings from two sources: the per-service configuration supplies the
 * method-logging threshold, and the host server configuration supplies the integration base URL
 * and the account values that decide whether the broker counts as set up. Members that need the
 * host configuration throw InvalidOperationException when it was not supplied, rather than
 * returning a default.
 */
using System;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Properties;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces;
using SourceCode.SmartObjects.Services.FeatureSettings.Repository;
using SourceCode.SmartObjects.Services.FeatureSettings.Repository.Interfaces;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage
{
    using static System.FormattableString;

    internal class BrokerConfiguration : IBrokerConfiguration
    {
        /// <summary>
        /// Single key used both to read the base URL and to clear it, so the read and the clear
        /// refer to the same entry.
        /// </summary>
        private const string CeElementsBaseUrlKey = "CeElementsBaseUrl";

        private readonly IServiceConfiguration _serviceConfiguration;
        private readonly ILogger _logger;
        private readonly IHostServerConfiguration _hostServiceConfiguration;
        private readonly IServiceAuthentication _serviceAuthentication;
        private readonly IConfigurationRepository _configurationRepository;

        public BrokerConfiguration(
            IServiceConfiguration serviceConfiguration,
            ILogger logger,
            IHostServerConfiguration hostServiceConfiguration,
            IServiceAuthentication serviceAuthentication,
            IConfigurationRepository configurationRepository)
        {
            _serviceConfiguration = serviceConfiguration;
            _logger = logger;
            _hostServiceConfiguration = hostServiceConfiguration;
            _serviceAuthentication = serviceAuthentication;
            _configurationRepository = configurationRepository;
        }

        public int LogMethodAfterDuration
        {
            get
            {
                int duration;
                // The as-cast gives null when the configuration is absent, the key is missing or
                // the value isn't a string, so TryParse fails and -1 is returned. For example,
                // "250" gives 250 and "abc" gives -1.
                string durationString = _serviceConfiguration?[Resources.ServiceConfigurationKeyLogMethodAfterDuration] as string;
                if (int.TryParse(durationString, out duration))
                {
                    return duration;
                }
                return -1;
            }
        }

        public string CeElementsBaseUrl
        {
            get
            {
                // Both collaborators are required here, because an empty value is reported through
                // _logger.
                if ((_logger == null) || (_hostServiceConfiguration == null))
                {
                    throw new InvalidOperationException(Resources.ErrorMisconfiguredBroker);
                }

                string value = _hostServiceConfiguration.GetConfigurationValue(CeElementsBaseUrlKey);
                // An empty or whitespace value only produces a warning and is not rejected; the
                // caller still receives it unchanged.
                if (string.IsNullOrWhiteSpace(value))
                {
                    _logger.LogWarningMessage(Resources.LoggingMessageSource, string.Format(Resources.WarningDbReturnedEmptyValueForConfigurationToken, "[INTEGRATION_BASE_URL]"));
                }

                return value;
            }
        }

        public bool IsConfigured
        {
            get
            {
                if (_hostServiceConfiguration == null)
                {
                    throw new InvalidOperationException(Resources.ErrorMisconfiguredBroker);
                }

                // The broker counts as configured only when both the account id and the integrator
                // key are non-blank. A single missing value is enough to return false.
                string accountIdValue = _hostServiceConfiguration.GetConfigurationValueNoCache("[ACCOUNT_ID]");
                string integratorKeyValue = _hostServiceConfiguration.GetConfigurationValueNoCache("[INTEGRATOR_KEY]");
                return (!string.IsNullOrWhiteSpace(accountIdValue) && !string.IsNullOrWhiteSpace(integratorKeyValue));
            }
        }

        public void ClearCeElementsBaseUrl(out string previousValue)
        {
            // Delegates to the host configuration, which hands back the value held before clearing
            // through previousValue.
            _hostServiceConfiguration.ClearCacheValue(CeElementsBaseUrlKey, out previousValue);
        }
    }
}
