/*
 * Fetches the notification settings of one provider instance from the Badger gateway and writes
 * them as a GetProviderNotificationOutput. ProcessRecord validates the environment id and name.
 * GetIdentityProviderNotification checks connectivity, queries by environment, name and provider
 * type, and converts the response through the shared EntityDtoMap instance. The converted object
 * is kept in a field and written after the try block.
 */
using System;
using System.Management.Automation;
using System.Web;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [OutputType(typeof(GetProviderNotificationOutput))]
    [Cmdlet(VerbsCommon.Get, "ProviderNotification")]
    public class GetProviderNotification : PSCmdlet
    {
        [Parameter(HelpMessage = "Environment Id Guid.", Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public Guid EnvironmentId { get; set; }

        /// <summary>
        /// Like EnvironmentId, this binds from the pipeline by property name. Piped objects
        /// exposing the property, or one of its aliases, can therefore fill it without naming it.
        /// </summary>
        [Parameter(HelpMessage = "Instance name of the Provider", Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [Alias("InstanceId", "ProviderInstance")]
        public string Name { get; set; }

        [Parameter(HelpMessage = "The provider type. Example Aad or Spo", Mandatory = true)]
        [Alias("ProviderKind")]
        [ValidateSet("Spo", "Aad")]
        public ProviderType ProviderType { get; set; }

        private GetProviderNotificationOutput _getProviderNotificationOutput;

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
                _getProviderNotificationOutput = GetIdentityProviderNotification();
            }
            catch (Exception ex)
            {
                this.HandleError(ex, true);
            }

            base.ProcessRecord();
            Console.ForegroundColor = ConsoleColor.White;
            WriteObject(_getProviderNotificationOutput);
        }

        private GetProviderNotificationOutput GetIdentityProviderNotification()
        {
            Utility.ValidateBadgerConnectivity();

            var gatewayClient = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            GetProviderNotificationResponse identityProviderResponse = gatewayClient.GetIdentityProviderNotification(EnvironmentId, Name, ProviderType);

            // The conversion is done by EntityDtoMap rather than by calling the output constructor
            // directly, as the config cmdlets do.
            return EntityDtoMap.Instance.Map<GetProviderNotificationOutput>(identityProviderResponse);
        }
    }

    /// <summary>
    /// There is no parameterless constructor, so any code creating one must supply the email.
    /// </summary>
    public class GetProviderNotificationOutput
    {
        public string Email { get; set; }

        public GetProviderNotificationOutput(string email)
        {
            this.Email = email;
        }
    }
}
