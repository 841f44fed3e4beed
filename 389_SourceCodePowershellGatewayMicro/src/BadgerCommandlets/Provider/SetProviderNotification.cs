/*
 * Sets the notification email of one provider instance. ProcessRecord checks the environment id,
 * name and email. SetIdentityProviderNotification sends them, with the provider type, to a client
 * built from the shared GlobalVariables endpoint and key, and a fixed confirmation string is
 * written.
 */
using System;
using System.Web;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [Cmdlet(VerbsCommon.Set, "ProviderNotification")]
    [OutputType(typeof(string))]
    public class SetProviderNotification : PSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Environment Id.")]
        public Guid EnvironmentId { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Instance name of the Provider")]
        [Alias("InstanceId", "ProviderInstance")]
        public string Name { get; set; }

        [Parameter(Mandatory = true, HelpMessage = "The provider type. Example Aad or Spo")]
        [ValidateSet("Spo", "Aad")]
        [Alias("ProviderKind")]
        public ProviderType ProviderType { get; set; }

        /// <summary>
        /// Not pipeline-bound, unlike EnvironmentId and Name, so every piped record uses the same
        /// address given on the command line.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = false, HelpMessage = "Email address for the notification")]
        public string Email { get; set; }

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }

            // Checked before the email, so a bad name is reported first.
            if (string.IsNullOrEmpty(Name) || Utility.ContainsIllegalCharacter(Name))
            {
                throw new ArgumentException("Invalid Name");
            }

            // Only the presence of an @ is tested: "ops@host" passes and "opshost" throws.
            // Mandatory binding already rejects a null or empty Email, so Contains has a string to
            // test.
            if (!Email.Contains("@"))
            {
                throw new ArgumentException("Invalid Email");
            }

            try
            {
                SetIdentityProviderNotification();
            }
            catch (Exception exception)
            {
                this.HandleError(exception, true);
            }

            base.ProcessRecord();

            Console.ForegroundColor = ConsoleColor.Green;
            // Fixed text; the client call returns nothing that is shown.
            WriteObject("Notification property set");
            Console.ForegroundColor = ConsoleColor.White;
        }

        private void SetIdentityProviderNotification()
        {
            Utility.ValidateBadgerConnectivity();

            BadgerGatewayClient client = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            client.SetIdentityProviderNotification(EnvironmentId, Name, Email, ProviderType);
        }
    }
}
