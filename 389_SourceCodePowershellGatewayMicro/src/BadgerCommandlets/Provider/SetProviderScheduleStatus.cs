/*
 * Turns the sync schedule of one provider instance on or off. ProcessRecord checks the environment
 * id and name. SetIdentityProviderScheduleStatus sends the flag and provider type to a client
 * built from the shared GlobalVariables endpoint and key, and a line reporting the requested state
 * is written.
 */
using System;
using System.Web;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [Cmdlet(VerbsCommon.Set, "ProviderScheduleStatus")]
    [OutputType(typeof(string))]
    public sealed class SetProviderScheduleStatus : PSCmdlet
    {
        [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The environment id.")]
        public Guid EnvironmentId { get; set; }

        [Parameter(Position = 2, Mandatory = true, HelpMessage = "Name of the Provider")]
        [Alias("InstanceId", "InstanceName")]
        public string Name { get; set; }

        [Parameter(Mandatory = true, HelpMessage = "The provider type. Example Aad or Spo")]
        [ValidateSet("Spo", "Aad")]
        [Alias("ProviderKind")]
        public ProviderType ProviderType { get; set; }

        /// <summary>
        /// A mandatory bool, so the caller passes it explicitly, for example -Status $false to turn
        /// the schedule off.
        /// </summary>
        [Parameter(Position = 3, Mandatory = true, HelpMessage = "Schedule enabled or not")]
        [Alias("Status")]
        public bool IsScheduleEnabled { get; set; }

        /// <summary>
        /// Runs once per piped record, since EnvironmentId binds by property name, and each run
        /// builds its own client.
        /// </summary>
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
                SetIdentityProviderScheduleStatus();
            }
            catch (Exception exception)
            {
                this.HandleError(exception, true);
            }

            base.ProcessRecord();

            Console.ForegroundColor = ConsoleColor.White;
            // Reports the value that was requested, for example "Provider schedule enabled:
            // False", not a state read back from the gateway.
            WriteObject($"Provider schedule enabled: {IsScheduleEnabled}");
        }

        void SetIdentityProviderScheduleStatus()
        {
            Utility.ValidateBadgerConnectivity();

            BadgerGatewayClient client = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            client.SetIdentityProviderScheduleStatus(EnvironmentId, Name, IsScheduleEnabled, ProviderType);
        }
    }
}
