#region Imports

using System;
using System.Management.Automation.Runspaces;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Services.ExchangeAdminService.ServiceObjects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

#endregion

namespace SourceCode.SmartObjects.Services.ExchangeAdminService
{
    /// <summary>
    /// Creates a SmartObject Service for Exchange administration. 
    /// </summary>
    public class AdminService : ServiceSDK.ServiceAssemblyBase
    {
        #region Config

        /// <summary>
        /// Configuration key for Exchange EWS URL.
        /// </summary>
        public const string ConfigEWSURL = "Exchange EWS URL";

        /// <summary>
        /// Configuration key for Exchange version.
        /// </summary>
        public const string ConfigExchangeVersion = "Exchange Version";

        /// <summary>
        /// Configuration key for use of Auto Discover.
        /// </summary>
        public const string ConfigUseAutoDiscover = "Use Auto Discovery";

        /// <summary>
        /// Configuration key for the Exchange service flavor.
        /// </summary>
        public const string ConfigIsOnlineExchange = "Is Exchange Online";

        #endregion

        #region BridgeComponent Implementation
        /// <summary>
        /// Creates a new instance of the AdminService.
        /// </summary>
        public AdminService()
        {

        }

        /// <summary>
        /// Describes the service schema.
        /// </summary>
        public override string DescribeSchema()
        {
            // The name set here identifies the service; configuration keys and service objects are
            // registered against it, so changing it detaches existing configuration.
            Service.Name = "ExchangeAdminService";
            Service.MetaData.DisplayName = "Exchange Administration Service";
            Service.MetaData.Description = "Exchange administration functionality.";

            // Mailbox object
            Service.ServiceObjects.Create(new ServiceObject(typeof(Mailbox)));

            // Schema details must be set before calling the base, which serializes the current
            // Service definition.
            return base.DescribeSchema();
        }

        /// <summary>
        /// Returns the configuration section string.
        /// </summary>
        public override string GetConfigSection()
        {
            // Defaults shown to an administrator; Mailbox reads these keys by their literal text,
            // so renaming a constant without matching that text breaks lookup.
            Service.ServiceConfiguration.Add(ConfigEWSURL, @"https://[FQDN]/ews/exchange.asmx");
            Service.ServiceConfiguration.Add(ConfigExchangeVersion, "Exchange2007_SP1");
            Service.ServiceConfiguration.Add(ConfigUseAutoDiscover, "True");
            // Compared case-insensitively against "TRUE", so any other value selects on-premises
            // handling.
            Service.ServiceConfiguration.Add(ConfigIsOnlineExchange, "False");

            return base.GetConfigSection();
        }

        /// <summary>
        /// The service has no extensions.
        /// </summary>
        public override void Extend()
        {
        }
        #endregion
    }
}
