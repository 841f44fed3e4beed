/*
 * Registers the Exchange service with the SmartObject service SDK by giving it a name and
 * descriptions, adding three service object types (calendar, task and user availability), and
 * publishing the settings with their default values. The setting names are public constants so
 * that the service objects use the same keys as this class; Calendar and Task, for example, read
 * the Exchange version through ConfigExchangeVersion.
 */
using Microsoft.Exchange.WebServices.Data;
using System;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService
{
    public class ManagementService : SourceCode.SmartObjects.Services.ServiceSDK.ServiceAssemblyBase
    {
        /// <summary>
        /// Each string is both the key passed to ServiceConfiguration.Add here and the key the
        /// service objects use to read the setting, so changing a value changes the key on both
        /// sides.
        /// </summary>
        public const string ConfigEWSURL = "Exchange EWS URL";
        public const string ConfigExchangeVersion = "Exchange Version";
        public const string ConfigMergedFreeBusyIntervalInMinutes = "Default difference between two successive slots in the free/busy information";
        public const string ConfigMaximumNonWorkHourResultsByDay = "Maximum amount of hours after work to Consider";
        public const string ConfigMaximumResultsByDay = "Maximum amount of meetings per day";
        public const string ConfigUseAutoDiscover = "Use Auto Discovery";
        public const string ConfigIsOnlineExchange = "Is Exchange Online";

        public ManagementService()
        {
        }

        public override void Extend()
        {
        }

        public override string DescribeSchema()
        {
            Service.Name = "ExchangeManagementService";
            Service.MetaData.DisplayName = "Exchange Management Service";
            Service.MetaData.Description = "Exchange management functionality.";

            // The types are added to the service before base.DescribeSchema() is called, so they
            // are already registered when the base runs.
            Service.ServiceObjects.Create(new ServiceSDK.Objects.ServiceObject(typeof(ServiceObjects.Calendar)));
            Service.ServiceObjects.Create(new ServiceSDK.Objects.ServiceObject(typeof(ServiceObjects.Task)));
            Service.ServiceObjects.Create(new ServiceSDK.Objects.ServiceObject(typeof(ServiceObjects.UserAvailability)));
            return base.DescribeSchema();
        }

        public override string GetConfigSection()
        {
            // The default URL holds the [FQDN] placeholder, so the setting has to be edited before
            // it points at a real server.
            Service.ServiceConfiguration.Add(ConfigEWSURL, "https://[FQDN]/ews/exchange.asmx");
            // Stored as the enum name "Exchange2007_SP1". The service objects lowercase the
            // setting and look for "exchange2007", so this default sends them to the 2007 helper.
            Service.ServiceConfiguration.Add(ConfigExchangeVersion, ExchangeVersion.Exchange2007_SP1.ToString());
            Service.ServiceConfiguration.Add(ConfigMergedFreeBusyIntervalInMinutes, "30");
            Service.ServiceConfiguration.Add(ConfigMaximumNonWorkHourResultsByDay, "0");
            Service.ServiceConfiguration.Add(ConfigMaximumResultsByDay, "20");
            // bool.ToString gives "True" or "False", so both flags are stored as text, in the same
            // way as the numeric defaults above.
            Service.ServiceConfiguration.Add(ConfigUseAutoDiscover, true.ToString());
            Service.ServiceConfiguration.Add(ConfigIsOnlineExchange, false.ToString());
            return base.GetConfigSection();
        }
    }
}
