/*
 * Reads the configuration of one Spo provider instance from the Badger gateway and writes it to
 * the pipeline. ProcessRecord validates the environment id and name. GetProviderConfig calls the
 * Spo-specific gateway method and copies three values from its response. The output object is
 * stored in a field before being written.
 */
using System;
using System.Management.Automation;
using System.Web;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [OutputType(typeof(GetSpoProviderConfigOutput))]
    [Cmdlet(VerbsCommon.Get, "SpoProviderConfig")]
    public class GetSpoProviderConfig : PSCmdlet
    {
        /// <summary>
        /// Positions 1 and 2 let the environment id and name be given without parameter names, in
        /// that order.
        /// </summary>
        [Parameter(HelpMessage = "The environment Id.", Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public Guid EnvironmentId { get; set; }

        [Parameter(HelpMessage = "Name of the Provider", Position = 2, Mandatory = true)]
        [Alias("InstanceId", "InstanceName")]
        public string Name { get; set; }

        private GetSpoProviderConfigOutput _getProviderConfigOutput;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;

            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }

            // Whitespace-only names fail here, as do empty ones and any flagged by
            // ContainsIllegalCharacter.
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

        private GetSpoProviderConfigOutput GetProviderConfig()
        {
            Utility.ValidateBadgerConnectivity();

            var gatewayClient = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            var response = gatewayClient.GetSpoProviderConfig(EnvironmentId, Name);

            // The arguments follow the constructor order: site url, tenant id, resource id. All
            // three are strings, so a swap would compile and silently mislabel the output.
            return new GetSpoProviderConfigOutput(response.SiteUrl, response.TenantId, response.SharePointResourceId);

        }
    }

    /// <summary>
    /// Plain output shape. The parameterless constructor leaves all three values null.
    /// </summary>
    public class GetSpoProviderConfigOutput
    {
        public string SiteUrl { get; set; }

        public string TenantId { get; set; }

        public string SharePointResourceId { get; set; }

        public GetSpoProviderConfigOutput()
        { }

        public GetSpoProviderConfigOutput(string siteUrl, string tenantId, string sharePointResourceId)
        {
            this.SiteUrl = siteUrl;
            this.TenantId = tenantId;
            this.SharePointResourceId = sharePointResourceId;
        }
    }
}
