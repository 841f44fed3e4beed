using System;
using System.Linq;
using System.Collections.Specialized;
using System.Web;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Client;
using SourceCode.Forms.Utilities;
using System.Web.UI;
using System.Xml;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Internal class that contains all the logic for the ContentSecurityPolicyModule
    /// </summary>
    public class CspModuleInternal
    {
        /// <summary>
        /// AppSetting key for to turn on/off CSP Report Only, should be an XML boolean value
        /// </summary>
        private const string ConfigCspReportOnlyEnabledKey = "Forms.Headers.Csp.ReportOnly.Enabled";

        /// <summary>
        /// AppSetting key for the CSP Report Only Uri, should be a valid CSP compatible formatted string
        /// </summary>
        private const string ConfigCspReportOnlyPolicyKey = "Forms.Headers.Csp.ReportOnly.Policy";

        /// <summary>
        /// AppSetting for the CSP Report endpoint
        /// </summary>
        private const string ConfigCspReportOnlyEndpointKey = "Forms.Headers.Csp.ReportOnly.Endpoint";

        /// <summary>
        /// AppSetting key for turn on/off CSP, should be an XML boolean value
        /// </summary>
        private const string ConfigCspEnabledKey = "Forms.Headers.Csp.Enabled";

        /// <summary>
        /// AppSetting key for the CSP Policy, should be a valid CSP compatible formatted string
        /// </summary>
        private const string ConfigCspPolicyKey = "Forms.Headers.Csp.Policy";

        /// <summary>
        /// Response Header name for CSP report only 
        /// </summary>
        private const string CspReportOnlyHeaderName = "Content-Security-Policy-Report-Only";

        /// <summary>
        /// Response Header name for CSP
        /// </summary>
        private const string CspHeaderName = "Content-Security-Policy";

        /// <summary>
        /// Placeholder for a basic csp policy, used if none is set via appSeting
        /// </summary>
        private const string LeastStrictCspPolicy = "default-src *; script-src * 'unsafe-inline' 'unsafe-eval'; script-src-elem * 'unsafe-inline' 'unsafe-eval'; worker-src * blob: data:; style-src * 'unsafe-inline'; img-src * data: blob:; font-src * data:; connect-src *; frame-src *;";

        private const string MostStrictCspPolicy = "default-src 'none'; script-src 'self'; script-src-elem 'self'; style-src 'self'; img-src 'self'; font-src 'self'; connect-src 'self'; frame-src 'none'; object-src 'none'; base-uri 'self'; form-action 'self'; frame-ancestors 'none'; upgrade-insecure-requests; block-all-mixed-content;";
        private const string SuggestedCspPolicy = "script-src 'strict-dynamic' 'unsafe-inline' http: https:; script-src-elem 'self'; worker-src 'self' blob:; object-src 'none'; base-uri 'self'; require-trusted-types-for 'script';";
        /// <summary>
        /// The default endpoint that the CSP reports will be sent to
        /// </summary>
        private const string DefaultCspReportOnlyEndpoint = "/designer/ContentSecurityPolicyReportHandler.ashx";

        /// <summary>
        /// Configuration Manager
        /// </summary>
        private readonly IConfigurationManager _configurationManager;

        /// <summary>
        /// Is the CSP Report only currently enabled
        /// </summary>
        public bool CspReportOnlyEnabled { get; private set; }

        /// <summary>
        /// The current CSP Report only Policy
        /// </summary>
        public string CspReportOnlyPolicy { get; private set; }

        /// <summary>
        /// The current CSP Report only endpoint 
        /// </summary>
        public string CspReportOnlyEndpoint { get; private set; }

        /// <summary>
        /// Is the CSP currently enabled
        /// </summary>
        public bool CspEnabled { get; private set; }

        /// <summary>
        /// The current CSP Policy
        /// </summary>
        public string CspPolicy { get; private set; }

        /// <summary>
        /// Constructor for CspModuleInternal
        /// </summary>
        /// <param name="configurationManager">A configuration manager</param>
        public CspModuleInternal(IConfigurationManager configurationManager)
        {
            this._configurationManager = configurationManager;
        }

        /// <summary>
        /// Handles setting configuration and initialization of CSP
        /// </summary>
        public void HandleInit()
        {
            // Csp Report Only Enabled
            try
            {
                // An absent setting counts as "false"; lower-casing lets "True" parse, since
                // XmlConvert accepts only lower-case true/false or 1/0.
                CspReportOnlyEnabled = XmlConvert.ToBoolean((
                 _configurationManager.AppSettings[ConfigCspReportOnlyEnabledKey] ?? "false")
                 .ToLowerInvariant());
            }
            catch
            {
                // Any unparsable value turns report-only off instead of failing module
                // initialisation.
                CspReportOnlyEnabled = false;
            }

            // Sets the CSP Report only header using the value from the configuration AppSetting.
            // If there is no app setting, a default policy is set.
            CspReportOnlyPolicy = _configurationManager.AppSettings[ConfigCspReportOnlyPolicyKey] ?? SuggestedCspPolicy;
            CspReportOnlyEndpoint =
                _configurationManager.AppSettings[ConfigCspReportOnlyEndpointKey] ?? DefaultCspReportOnlyEndpoint;

            // Modifies the report only policy to add the report endpoint to the policy if it is not already
            // there
            if (CspReportOnlyEnabled &&
                !string.IsNullOrEmpty(CspReportOnlyPolicy) &&
                !string.IsNullOrEmpty(CspReportOnlyEndpoint))
            {
                var lowerCasePolicy = CspReportOnlyPolicy.ToLowerInvariant();
                // A policy that already names its own reporting target is left unchanged, so the
                // configured endpoint is not added twice.
                if (lowerCasePolicy.Contains("report-uri") || lowerCasePolicy.Contains("report-to"))
                {
                }
                else
                {
                    // Directives are separated by semicolons, so one is added first when missing,
                    // e.g. "script-src 'self'" becomes "script-src 'self'; report-uri
                    // /designer/ContentSecurityPolicyReportHandler.ashx".
                    if (!CspReportOnlyPolicy.TrimEnd().EndsWith(";"))
                    {
                        CspReportOnlyPolicy += ";";
                    }

                    CspReportOnlyPolicy += $" report-uri {CspReportOnlyEndpoint}";
                }
            }

            // Csp Enabled
            try
            {
                // Parsed the same way as the report-only flag; absent or invalid values disable
                // the enforced header.
                CspEnabled = XmlConvert.ToBoolean((
                         _configurationManager.AppSettings[ConfigCspEnabledKey] ?? "false")
                         .ToLowerInvariant());
            }
            catch
            {
                CspEnabled = false;
            }

            // Sets the CSP  header using the value from the configuration AppSetting.
            // If there is no app setting, a default policy is set.
            CspPolicy = _configurationManager.AppSettings[ConfigCspPolicyKey] ?? LeastStrictCspPolicy;
        }

        /// <summary>
        /// Handles applying header values using existing response headers
        /// </summary>
        /// <param name="existingHeaders">Existing response headers</param>
        /// <returns>A name value collection containing Headers to be set</returns>
        public NameValueCollection HandleOnPreSendRequestHeaders(NameValueCollection existingHeaders)
        {
            // Only headers to add are returned; the caller writes them, keeping this class free of
            // the live response.
            var newHeaders = new NameValueCollection();

            // Add the report only header if enabled and not already set
            if (CspReportOnlyEnabled &&
                string.IsNullOrEmpty(existingHeaders[CspReportOnlyHeaderName]))
            {
                newHeaders[CspReportOnlyHeaderName] = CspReportOnlyPolicy;
            }

            // Add the policy enforced header if enabled and not already set
            if (CspEnabled &&
                string.IsNullOrEmpty(existingHeaders[CspHeaderName]))
            {
                newHeaders[CspHeaderName] = CspPolicy;
            }

            return newHeaders;
        }
    }

    /// <summary>
    /// A module that inserts a configurable Content-Security-Policy headers
    /// </summary>
    public class ContentSecurityPolicyModule : System.Web.IHttpModule
    {
        /// <summary>
        /// CspModuleInternal instance
        /// </summary>
        private readonly CspModuleInternal _cspModuleInternal;

        /// <summary>
        /// Constructor for ContentSecurityPolicyModule
        /// </summary>
        public ContentSecurityPolicyModule()
        : this(new CspModuleInternal(new ConfigurationManagerProvider()))
        {
        }

        /// <summary>
        /// Constructor for ContentSecurityPolicyModule
        /// </summary>
        /// <param name="cspModuleInternal">CspModuleInternal instance</param>
        public ContentSecurityPolicyModule(CspModuleInternal cspModuleInternal)
        {
            _cspModuleInternal = cspModuleInternal;
        }

        /// <summary>
        /// Handles disposing the instance
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Handles initialization of the instance and binds to events
        /// </summary>
        /// <param name="context">Current HttpApplication context</param>
        public void Init(HttpApplication context)
        {
            // Configuration is read once per module instance at Init, so changed settings apply
            // only to newly created modules.
            _cspModuleInternal.HandleInit();
            context.PreSendRequestHeaders += OnPreSendRequestHeaders;
        }

        /// <summary>
        /// Handles responding to the PreSendRequestHeaders event and inspects/modifies the request headers
        /// that are about to be sent.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        public void OnPreSendRequestHeaders(object sender, EventArgs e)
        {
            var httpContext = sender as HttpApplication;
            var httpResponse = httpContext?.Response;

            // Senders that are not an HttpApplication, or have no response, are ignored.
            if (httpResponse == null)
            {
                return;
            }

            var newHeaders = _cspModuleInternal.HandleOnPreSendRequestHeaders(httpResponse.Headers);
            foreach (string key in newHeaders)
            {
                httpResponse.Headers[key] = newHeaders[key];
            }
        }
    }
}
