/*
 * Registers the Exchange service with the service SDK. DescribeSchema names the service and adds
 * four service objects built from their attributed types. GetConfigSection declares the settings
 * and default values that those objects later read through their ServiceConfiguration property.
 * Both overrides finish by delegating to the base class.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK;

using SourceCode.SmartObjects.Services.ExchangeManagementService;
using SourceCode.SmartObjects.Services.ExchangeAdminService;
using SourceCode.SmartObjects.Services.ExchangeService;

namespace SourceCode.SmartObjects.Services.ExchangeService
{
    public class ExchangeService : ServiceAssemblyBase
    {
        public ExchangeService()
        {
        }

        public override void Extend()
        {
        }

        public override string DescribeSchema()
        {
            Service.Name = "ExchangeService";
            Service.MetaData.DisplayName = "Exchange Service";
            Service.MetaData.Description = "Exchange related functionality.";

            // Each ServiceObject is built from a type, so that type's Property and Method
            // attributes decide what the service exposes.
            Service.ServiceObjects.Add(new ServiceObject(typeof(Calendar)));
            Service.ServiceObjects.Add(new ServiceObject(typeof(Task)));
            Service.ServiceObjects.Add(new ServiceObject(typeof(Management)));
            Service.ServiceObjects.Add(new ServiceObject(typeof(UserAvailability)));

            return base.DescribeSchema();
        }

        public override string GetConfigSection()
        {
            Service.ServiceConfiguration.Add("Exchange EWS URL", "https://[FQDN]/ews/exchange.asmx");
            // Every service method matches this value by lowercase substring. With this default
            // value, calls go to the Exchange 2007 helpers until the setting is changed.
            Service.ServiceConfiguration.Add("Exchange Version", "Exchange2007_SP1");
            // The numeric settings are stored as strings and must be parsed by whatever reads
            // them.
            Service.ServiceConfiguration.Add("Default difference between two successive slots in the free/busy information", "30");
            Service.ServiceConfiguration.Add("Maximum amount of hours after work to Consider", "0");
            Service.ServiceConfiguration.Add("Maximum amount of meetings per day", "20");
            // The EWS helpers also read these two settings.
            Service.ServiceConfiguration.Add(ManagementService.ConfigUseAutoDiscover, true.ToString());
            Service.ServiceConfiguration.Add(ManagementService.ConfigIsOnlineExchange, false.ToString());

            return base.GetConfigSection();
        }
    }
}
