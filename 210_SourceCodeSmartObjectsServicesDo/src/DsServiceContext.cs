/*
 * DsServiceContext holds the connection settings that every service object receives as IDsContext,
 * with private setters only. FromServiceInstance reads the configuration and picks the Static or
 * OAuth constructor by authentication mode. Both constructors chain to a private one that checks
 * the shared fields, fills in the demo integrator key with its 15-second polling floor, and
 * appends the REST path. An OAuth context leaves Username and Password unset, and a Static one
 * leaves OAuthToken unset.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.DocuSign.Extensions;
using System;

namespace SourceCode.SmartObjects.Services.DocuSign
{
    internal class DsServiceContext : IDsContext
    {
        /// <summary>
        /// REST API path appended to the configured root url
        /// </summary>
        private const string V2ServicePath = "/restapi/v2";

        /// <summary>
        /// Example with no integrator key: a polling interval of 5 or 0 becomes 15, so
        /// PreventIntrusivePolling is true. With a key, 0 stays 0 and PreventIntrusivePolling is
        /// false.
        /// </summary>
        private DsServiceContext(string rootUrl, string accountId, string integratorKey, int pollingInterval)
        {
            Verify.StringNotNullOrEmpty("rootUrl", rootUrl);
            Verify.StringNotNullOrEmpty("accountId", accountId);
            Verify.NonNegativeIntger("pollingInterval", pollingInterval);

            // We allow anonymous sandbox usage with a default integrator key!
            if (string.IsNullOrEmpty(integratorKey))
            {
                integratorKey =  "<DEMO_INTEGRATOR_KEY>"; // The demo-only integator key

                // due to DS restrictions, they allow polling any sandbox account ONLY every 15 seconds!
                if (pollingInterval < 15)
                {
                    pollingInterval = 15;
                }
            }

            RootUrl = rootUrl + V2ServicePath;
            RootUri = new Uri(RootUrl);
            IntegratorKey = integratorKey;
            AccountId = accountId;
            PollingInterval = pollingInterval;
            PreventIntrusivePolling = pollingInterval > 0;
        }

        /// <summary>
        /// Static login constructor
        /// </summary>
        public DsServiceContext(string rootUrl, string accountId, string integratorKey, string username, string password, int pollingInterval)
            : this(rootUrl, accountId, integratorKey, pollingInterval)
        {
            // Username and password are checked after the shared fields, so an empty root URL or
            // account id is reported first.
            Verify.StringNotNullOrEmpty("username", username);
            Verify.StringNotNullOrEmpty("password", password);

            Username = username;
            Password = password;
            AuthenticationMode = AuthMode.Static;
        }

        /// <summary>
        /// OAuth based login constructor
        /// </summary>
        public DsServiceContext(string rootUrl, string accountId, string integratorKey, string oauthToken, int pollingInterval)
            : this(rootUrl, accountId, integratorKey, pollingInterval)
        {
            Verify.StringNotNullOrEmpty("oauthToken", oauthToken);

            OAuthToken = oauthToken;
        }

        public AuthMode AuthenticationMode { get; private set; }

        public string Username { get; private set; }

        public string Password { get; private set; }

        public string RootUrl { get; private set; }

        public string IntegratorKey { get; private set; }

        public string AccountId { get; private set; }

        public Uri RootUri { get; private set; }

        /// <summary>
        /// Only allow polling for new / modified envelopes every 'PollingInterval' seconds!
        /// </summary>
        public bool PreventIntrusivePolling { get; private set; }

        /// <summary>
        /// Polling Interval
        /// </summary>
        public int PollingInterval { get; private set; }

        /// <summary>
        /// Oauth based Token
        /// </summary>
        public string OAuthToken { get; private set; }

        internal static DsServiceContext FromServiceInstance(ServiceInstance service)
        {
            // Any mode other than OAuth is mapped to Static; the Broker has already rejected modes
            // other than these two.
            var authMode = service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode == ServiceSDK.Types.AuthenticationMode.OAuth ? AuthMode.OAuth : AuthMode.Static;
            string rootUrl = service.GetConfigValue<string>(Broker.PropDocuSignUrlKey, true).Trim();
            // The integrator key is optional and may come back null or empty. It is trimmed only
            // when present, and an empty value makes the constructor use the demo key.
            string integrationKey = service.GetConfigValue<string>(Broker.PropIntegratorKeyKey, false);
            if (!string.IsNullOrEmpty(integrationKey))
            {
                integrationKey = integrationKey.Trim();
            }
            string accountId = service.GetConfigValue<string>(Broker.PropAccountIdKey, true).Trim();
            int pollingInterval = service.GetConfigValue<int>(Broker.PropPollingIntervalKey, false);

            // This is checked here under the configuration key name, so the error names the
            // setting rather than the constructor argument.
            Verify.NonNegativeIntger(Broker.PropPollingIntervalKey, pollingInterval);

            if (authMode == AuthMode.Static)
            {
                string username = service.ServiceConfiguration.ServiceAuthentication.UserName;
                string password = service.ServiceConfiguration.ServiceAuthentication.Password;

                var dsContext = new DsServiceContext(rootUrl, accountId, integrationKey, username, password, pollingInterval);
                return dsContext;
            }
            else if (authMode == AuthMode.OAuth)
            {
                string oauthToken = service.ServiceConfiguration.ServiceAuthentication.OAuthToken;

                var dsContext = new DsServiceContext(rootUrl, accountId, integrationKey, oauthToken, pollingInterval);
                return dsContext;
            }

            return null;
        }
    }
}
