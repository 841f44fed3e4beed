/*
 * Reads the sync schedule of one provider instance from the Badger gateway. ProcessRecord
 * validates the environment id and name. GetIdentityProviderSchedule queries the gateway, treats a
 * disabled schedule with no positive period as a missing instance, and maps the response through
 * EntityDtoMap. The result is stored in a field and written as a GetProviderScheduleOutput
 * carrying the period and the enabled flag.
 */
using System;
using System.Management.Automation;
using System.Web;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [OutputType(typeof(GetProviderScheduleOutput))]
    [Cmdlet(VerbsCommon.Get, "ProviderSchedule")]
    public sealed class GetProviderSchedule : PSCmdlet
    {
        [Parameter(HelpMessage = "The environment id.", Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public Guid EnvironmentId { get; set; }

        [Parameter(HelpMessage = "Name of the Provider", Position = 2, Mandatory = true)]
        [Alias("InstanceId", "InstanceName")]
        public string Name { get; set; }

        /// <summary>
        /// ValidateSet limits binding to the Spo and Aad names of ProviderType.
        /// </summary>
        [Parameter(HelpMessage = "The provider type. Example Aad or Spo", Mandatory = true)]
        [Alias("ProviderKind")]
        [ValidateSet("Spo", "Aad")]
        public ProviderType ProviderType { get; set; }

        private GetProviderScheduleOutput _getProviderScheduleOutput;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;

            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }

            if (string.IsNullOrEmpty(Name) || Utility.ContainsIllegalCharacter(Name))
            {
                throw new ArgumentException("Invalid provider Name");
            }

            try
            {
                _getProviderScheduleOutput = GetIdentityProviderSchedule();
            }
            catch (Exception ex)
            {
                this.HandleError(ex, true);
            }

            base.ProcessRecord();
            Console.ForegroundColor = ConsoleColor.White;
            WriteObject(_getProviderScheduleOutput);
        }

        private GetProviderScheduleOutput GetIdentityProviderSchedule()
        {
            Utility.ValidateBadgerConnectivity();

            var gatewayClient = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            GetProviderScheduleResponse identityProviderResponse = gatewayClient.GetIdentityProviderSchedule(EnvironmentId, Name, ProviderType);

            // A response counts as not found only when both conditions hold. For example, a
            // disabled schedule with Period 00:00:00 throws, while a disabled one with 01:00:00,
            // or an enabled one with 00:00:00, is returned. The exception is thrown inside
            // ProcessRecord's try block, so it reaches HandleError like any gateway failure.
            if (!identityProviderResponse.IsScheduleEnabled && identityProviderResponse.Period <= TimeSpan.Zero)
            {
                throw new ArgumentException(string.Format(Properties.Resources.Error_ProviderInstanceNotFound, Name));
            }

            return EntityDtoMap.Instance.Map<GetProviderScheduleOutput>(identityProviderResponse);
        }
    }

    /// <summary>
    /// Output shape with settable properties. The parameterless constructor leaves Period at zero
    /// and IsScheduleEnabled false.
    /// </summary>
    public sealed class GetProviderScheduleOutput
    {
        public TimeSpan Period { get; set; }

        public bool IsScheduleEnabled { get; set; }

        public GetProviderScheduleOutput()
        { }

        public GetProviderScheduleOutput(TimeSpan period, bool isScheduleEnabled)
        {
            Period = period;
            IsScheduleEnabled = isScheduleEnabled;
        }
    }
}
