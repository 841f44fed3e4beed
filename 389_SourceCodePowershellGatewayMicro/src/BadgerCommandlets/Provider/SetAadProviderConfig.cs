/*
 * Registers an Aad provider instance under an environment, tied to a tenant id. ProcessRecord
 * checks the environment id, instance name and tenant id. SetAadProviderInstance then calls
 * ConfigureAadProvider on a client built from the shared GlobalVariables endpoint and key. It
 * returns an output record built from the caller's own inputs, which is written together with a
 * confirmation string.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [Cmdlet(VerbsCommon.Set, "AadIdentityProviderConfig")]
    [OutputType(typeof(SetProviderConfigOutput))]
    public class SetAadProviderConfig : PSCmdlet
    {
        [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The environment Id.")]
        public Guid EnvironmentId { get; set; }

        [Parameter(Position = 2, Mandatory = true, HelpMessage = "Name of the Provider")]
        [Alias("InstanceId", "InstanceName")]
        public string Name { get; set; }

        /// <summary>
        /// Bound as a Guid, so input that PowerShell cannot convert to a Guid fails at binding,
        /// before ProcessRecord runs.
        /// </summary>
        [Parameter(Mandatory = true, HelpMessage = "Name Aad directory domain name. Example: mycompany.onmicrosoft.com")]
        [Alias("DirectoryId")]
        public Guid AadTenantId { get; set; }

        SetProviderConfigOutput _setIdentityProviderConfigOutput;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");

            }
            if (string.IsNullOrEmpty(Name) || Utility.ContainsIllegalCharacter(Name))
            {
                throw new ArgumentException("Invalid provider instance Name");
            }
            // A separate check for the tenant id, so no call is made with an empty tenant.
            if (AadTenantId == Guid.Empty)
            {
                throw new ArgumentException("Invalid Aad AadTenantId");
            }

            try
            {
                _setIdentityProviderConfigOutput = SetAadProviderInstance();
            }
            catch (Exception exception)
            {
                this.HandleError(exception, true);
            }

            base.ProcessRecord();


            Console.ForegroundColor = ConsoleColor.White;
            // Two objects reach the pipeline: the output record, then the confirmation string.
            WriteObject(_setIdentityProviderConfigOutput);
            WriteObject("Provider instance successfully configured");
        }

        SetProviderConfigOutput SetAadProviderInstance()
        {
            Utility.ValidateBadgerConnectivity();

            BadgerGatewayClient client = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            client.ConfigureAadProvider(EnvironmentId, Name, AadTenantId);

            // Built from the inputs, not from anything ConfigureAadProvider returns.
            return new SetProviderConfigOutput(EnvironmentId, Name);
        }
    }

    /// <summary>
    /// Output shape holding the environment id and instance name of a configured provider.
    /// </summary>
    public class SetProviderConfigOutput
    {
        public SetProviderConfigOutput()
        {
        }

        public SetProviderConfigOutput(Guid environmentId, string name)
        {
            EnvironmentId = environmentId;
            Name = name;
        }

        public Guid EnvironmentId { get; set; }

        public string Name { get; set; }
    }
}
