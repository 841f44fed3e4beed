/*
 * Holds per-call service settings, namely the session cookie and the session connection string,
 * built from process-wide static managers that Broker.Init fills. The private constructor reads
 * those statics, so Broker.Init must have run before Create is called.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Common.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;

namespace SourceCode.SmartObjects.Services.FeatureSettings
{
    /// <summary>
    /// Feature Settings service settings
    /// </summary>
    class FeatureSettingsSettings : IServiceSettings
    {
        #region Static Properties

        /// <summary>
        /// Static fields are shared by every instance and every broker in the process; Broker.Init
        /// assigns four of them, each only while it is still null.
        /// </summary>
        internal static string WorkflowConnectionString;
        internal static IServiceMarshalling ServiceMarshalling;
        internal static IIdentityService IdentityService;
        internal static ISecurityManager SecurityManageer;
        internal static ISessionManager SessionManager;
        internal static IConfigurationManager ConfigurationManager;

        #endregion Static Properties

        FeatureSettingsSettings()
        {
            Requires.NotNull(SessionManager, "SessionManager");
            Requires.NotNull(SecurityManageer, "SecurityManageer");

            // The cookie is taken at construction, so each settings object reflects the session
            // that was current when it was resolved; the connection string is then derived from
            // that cookie.
            SessionCookie = SessionManager.CurrentSessionCookie;
            SessionConnectionString = SecurityManageer.GetSessionConnectionString(this.SessionCookie);
        }

        /// <summary>
        /// Session cookie
        /// </summary>
        public string SessionCookie { get; }

        /// <summary>
        /// Session Connection String
        /// </summary>
        public string SessionConnectionString { get; }

        public static FeatureSettingsSettings Create(ServiceInstance serviceInstance)
        {
            var settings = new FeatureSettingsSettings();
            return settings;
        }
    }

    public class ExchangeTypeSettings
    {
        public string AppId { get; set; }

        public string MSGraphAppId { get; set; }

        public string TrustUrl { get; set; }

        public string TenantDomain { get; set; }
    }
}
