/*
 * Reads the configuration of one Aad provider instance from the Badger gateway and writes it to
 * the pipeline. ProcessRecord validates the inputs, and GetProviderConfig fetches the response and
 * keeps only its Domain. The resulting GetAadProviderConfigOutput is stored in a field and then
 * written. There is no provider type parameter because the gateway call used is the Aad-specific
 * one.
 */
using System;
using System.Management.Automation;
using System.Web;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [OutputType(typeof(GetAadProviderConfigOutput))]
    [Cmdlet(VerbsCommon.Get, "AadProviderConfig")]
    public class GetAadProviderConfig : PSCmdlet
    {
        [Parameter(HelpMessage = "The environment Id.", Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public Guid EnvironmentId { get; set; }

        [Parameter(HelpMessage = "Name of the Provider", Position = 2, Mandatory = true)]
        [Alias("InstanceId", "InstanceName")]
        public string Name { get; set; }

        private GetAadProviderConfigOutput _getProviderConfigOutput;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;

            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }

            // IsNullOrWhiteSpace also rejects a name made only of spaces, which IsNullOrEmpty
            // would let through.
            if (string.IsNullOrWhiteSpace(Name) || Utility.ContainsIllegalCharacter(Name))
            {
                throw new ArgumentException("Invalid provider Name");
            }

            try
            {
                _getProviderConfigOutput = GetProviderConfig();
            }
            catch (Exception ex)
            {
                this.HandleError(ex, true);
            }

            base.ProcessRecord();
            Console.ForegroundColor = ConsoleColor.White;
            WriteObject(_getProviderConfigOutput);
        }

        private GetAadProviderConfigOutput GetProviderConfig()
        {
            Utility.ValidateBadgerConnectivity();

            var gatewayClient = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            var response = gatewayClient.GetAadProviderConfig(EnvironmentId, Name);

            // Only Domain is copied from the response, so nothing else it carries reaches the
            // output.
            return new GetAadProviderConfigOutput(response.Domain);
        }
    }

    /// <summary>
    /// Plain output shape. The parameterless constructor leaves Domain null.
    /// </summary>
    public class GetAadProviderConfigOutput
    {
        public string Domain { get; set; }
        
        public GetAadProviderConfigOutput()
        { }

        public GetAadProviderConfigOutput(string domain)
        {
            this.Domain = domain;
        }
    }
}
