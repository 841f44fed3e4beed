/*
 * Points a provider instance at a SQL database. ProcessRecord validates the environment id and
 * name. SetProviderDatabaseConfig passes the server name, database name and provider type to
 * SetIdentityProviderDatabase on a client built from the shared GlobalVariables endpoint and key.
 * An output record echoing the environment, instance and provider type is then written.
 */
using System;
using System.Web;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [Cmdlet(VerbsCommon.Set, "ProviderDbConfig")]
    [OutputType(typeof(string))]
    public class SetProviderDbConfig : PSCmdlet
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
        /// ServerFqn and DbName are checked only by mandatory binding, which rejects null or empty
        /// strings; their contents go to the client unchanged.
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Sql instance fqn. Example: sqlserver.example")]
        public string ServerFqn { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Sql Database Name")]
        public string DbName { get; set; }

        /// <summary>
        /// Holds the result between the try block and WriteObject; each ProcessRecord call
        /// overwrites it.
        /// </summary>
        SetProviderDbConfigOutput _setProviderDbConfigOutput;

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
                _setProviderDbConfigOutput = SetProviderDatabaseConfig();
            }
            catch (Exception exception)
            {
                this.HandleError(exception, true);
            }

            base.ProcessRecord();

            Console.ForegroundColor = ConsoleColor.White;
            // This record is the only pipeline object; no confirmation string follows, unlike the
            // Aad and schedule period commands.
            WriteObject(_setProviderDbConfigOutput);
        }

        SetProviderDbConfigOutput SetProviderDatabaseConfig()
        {
            Utility.ValidateBadgerConnectivity();

            BadgerGatewayClient client = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            client.SetIdentityProviderDatabase(EnvironmentId, Name, ServerFqn, DbName, ProviderType);
            // ProviderType is stored as its enum name, so an Aad binding yields the string "Aad"
            // in the output.
            return new SetProviderDbConfigOutput(EnvironmentId, Name, ProviderType.ToString());
        }
    }

    /// <summary>
    /// Unlike SetProviderConfigOutput, it also carries the provider type, as text rather than the
    /// enum.
    /// </summary>
    public class SetProviderDbConfigOutput
    {
        public SetProviderDbConfigOutput()
        {
        }

        public SetProviderDbConfigOutput(Guid environmentId, string name, string providerType)
        {
            EnvironmentId = environmentId;
            Name = name;
            ProviderType = providerType;
        }

        public Guid EnvironmentId { get; set; }

        public string Name { get; set; }

        public string ProviderType { get; set; }
    }
}
