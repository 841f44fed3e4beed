/*
 * Sets how often a provider instance's sync schedule fires. ProcessRecord checks the environment
 * id and name. SetIdentityProviderSchedule sends the period and provider type to a client built
 * from the shared GlobalVariables endpoint and key. The command then writes a record of the name
 * and period, followed by a confirmation string.
 */
using System;
using System.Web;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [Cmdlet(VerbsCommon.Set, "ProviderSchedulePeriod")]
    [OutputType(typeof(SetProviderSchedulePeriodOutput))]
    public class SetProviderSchedulePeriod : PSCmdlet
    {
        /// <summary>
        /// None of this command's parameters take pipeline input, so their values come from the
        /// command line.
        /// </summary>
        [Parameter(Mandatory = true, HelpMessage = "Environment Id")]
        public Guid EnvironmentId { get; set; }

        [Parameter(Mandatory = true, HelpMessage = "Instance key of the Provider")]
        [Alias("InstanceId", "ProviderInstance")]
        public string Name { get; set; }

        [Parameter(Mandatory = true, HelpMessage = "The provider type. Example Aad or Spo")]
        [ValidateSet("Spo", "Aad")]
        [Alias("ProviderKind")]
        public ProviderType ProviderType { get; set; }

        /// <summary>
        /// PowerShell converts text such as 00:30:00 to a TimeSpan of 30 minutes. The period gets
        /// no range check here and is passed to the client as bound.
        /// </summary>
        [Parameter(Mandatory = true, HelpMessage = "The interval period for the schedule to be triggered. Example: 00:30:00")]
        public TimeSpan Period { get; set; }

        SetProviderSchedulePeriodOutput _setIdentityProviderScheduleOutput;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }

            if (string.IsNullOrEmpty(Name) || Utility.ContainsIllegalCharacter(Name))
            {
                throw new ArgumentException("Invalid Name");
            }

            try
            {
                _setIdentityProviderScheduleOutput = SetIdentityProviderSchedule();
            }
            catch (Exception exception)
            {
                this.HandleError(exception, true);
            }

            base.ProcessRecord();

            Console.ForegroundColor = ConsoleColor.White;
            // Two pipeline objects result: the output record, then the confirmation string.
            WriteObject(_setIdentityProviderScheduleOutput);

            Console.ForegroundColor = ConsoleColor.Green;
            WriteObject("Provider instance schedule set");
            Console.ForegroundColor = ConsoleColor.White;
        }

        SetProviderSchedulePeriodOutput SetIdentityProviderSchedule()
        {
            Utility.ValidateBadgerConnectivity();

            BadgerGatewayClient client = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            client.SetIdentityProviderSchedule(EnvironmentId, Name, Period, ProviderType);

            // Echoes the requested name and period, not a value read back from the gateway, and
            // leaves out the environment id.
            return new SetProviderSchedulePeriodOutput(Name, Period);
        }
    }

    /// <summary>
    /// Sealed output shape for the name and period that were set.
    /// </summary>
    public sealed class SetProviderSchedulePeriodOutput
    {
        public SetProviderSchedulePeriodOutput()
        {
        }

        public SetProviderSchedulePeriodOutput(string name, TimeSpan period)
        {
            Name = name;
            Period = period;
        }

        public string Name { get; set; }

        public TimeSpan Period { get; set; }
    }
}
