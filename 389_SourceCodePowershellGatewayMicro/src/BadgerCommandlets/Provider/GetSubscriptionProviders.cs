/*
 * Lists the identity provider configurations of one environment as PowerShell output.
 * ProcessRecord rejects an empty environment id, then ListSubscriptionProviders builds a gateway
 * client from the shared GlobalVariables endpoint and key, fetches the configurations, and maps
 * them through EntityDtoMap into GetSubscriptionProvidersOutput records. Those records are written
 * to the pipeline as one collection.
 */
using System;
using System.Management.Automation;
using System.Collections.Generic;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [Cmdlet(VerbsCommon.Get, "SubscriptionProviders")]
    [OutputType(typeof(IEnumerable<GetSubscriptionProvidersOutput>))]
    public class GetSubscriptionProviders : PSCmdlet
    {
        [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The environment Id.")]
        public Guid EnvironmentId { get; set; }

        /// <summary>
        /// Holds the mapped result between the try block and WriteObject; each ProcessRecord call
        /// overwrites it.
        /// </summary>
        IEnumerable<GetSubscriptionProvidersOutput> _getSubscriptionProvidersOutput;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;      
            // EnvironmentId binds by property name, so ProcessRecord runs once per piped record,
            // and each record is checked here before any gateway call.
            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");

            }
            try
            {
                _getSubscriptionProvidersOutput = ListSubscriptionProviders();
            }
            catch (Exception exception)
            {
                this.HandleError(exception, true);
            }

            base.ProcessRecord();

            Console.ForegroundColor = ConsoleColor.White;
            // WriteObject with a single argument does not enumerate, so the whole list arrives
            // downstream as one object, not one object per provider.
            WriteObject(_getSubscriptionProvidersOutput);
        }

        IEnumerable<GetSubscriptionProvidersOutput> ListSubscriptionProviders()
        {
            Utility.ValidateBadgerConnectivity();

            BadgerGatewayClient client = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            IEnumerable<ListProviderConfigurationResponse> listResponse = client.ListIdentityProviderConfiguration(EnvironmentId);
            var outputResult = EntityDtoMap.Instance.Map<IEnumerable<GetSubscriptionProvidersOutput>>(listResponse);
            return outputResult;
        }


    }

    /// <summary>
    /// Row shape for one listed provider. The four-argument constructor fills each property; the
    /// parameterless one leaves them at their defaults.
    /// </summary>
    public class GetSubscriptionProvidersOutput
    {
        public GetSubscriptionProvidersOutput()
        {
        }

        public GetSubscriptionProvidersOutput(string providerName, string providerType, TimeSpan period, bool scheduleEnabled)
        {
            ProviderName = providerName;
            ProviderType = providerType;
            Period = period;
            ScheduleEnabled = scheduleEnabled;
        }

        public string ProviderName { get; set; }

        public string ProviderType { get; set; }

        public TimeSpan Period { get; set; }

        public bool ScheduleEnabled { get; set; }
    }
}
