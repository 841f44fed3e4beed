/*
 * Implements the Set cmdlet that configures a SharePoint Online provider instance through the
 * Badger gateway. ProcessRecord validates each required input in turn and throws on the first bad
 * one, so nothing is sent unless all checks pass. It then calls SetSpoProviderInstance, which
 * checks Badger connectivity and sends the values through a BadgerGatewayClient built from the
 * global Badger URI and subscription key. The written output object is built from the inputs,
 * followed by a fixed confirmation string.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [Cmdlet(VerbsCommon.Set, Constants.ModuleName.SpoIdentityProviderConfig)]
    [OutputType(typeof(SetProviderConfigOutput))]
    public class SetSpoProviderConfig : PSCmdlet
    {
        /// <summary>
        /// Positions start at 1, so EnvironmentId is the first positional argument and Name the
        /// second.
        /// </summary>
        [Parameter(
            Position = 1,
            ValueFromPipelineByPropertyName = true,
            HelpMessage = "The environment id.",
            Mandatory = true)]
        public Guid EnvironmentId { get; set; }
        
        [Parameter(
            Position = 2,
            HelpMessage = "Name of the Provider",
            Mandatory = true
        )]
        [Alias("InstanceId", "InstanceName")]
        public string Name { get; set; }

        /// <summary>
        /// The parameter can also be given as Directory. It has no Position, so it must be supplied
        /// by name.
        /// </summary>
        [Parameter(
            HelpMessage = "Site Collection Url. Example: mysite.sharepoint.com",
            Mandatory = true)]
        [Alias("Directory")]
        public string SiteUrl { get; set; }
        
        [Parameter(
            HelpMessage = "The Azure Tenant Id GUID associated to the SharePoint subscription.",
            Mandatory = true)]
        public Guid SharePointTenantId{ get; set; }

        [Parameter(
            HelpMessage = "The subscription's SharePoint resource Id. Format: https://<TenantName>.sharepoint.com",
            Mandatory = true)]
        public string SharePointResourceId { get; set; }

        /// <summary>
        /// This parameter is optional. When it is omitted the int stays 0, and that 0 is passed to
        /// ConfigureSpoProvider unchanged.
        /// </summary>
        [Parameter(
            HelpMessage = "The timeout for calls to SharePoint online in ms.",
            Mandatory = false)]
        public int ServiceTimeoutMilliseconds { get; set; }

        private SetProviderConfigOutput _setIdentityProviderConfigOutput;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;

            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }
            
            // Name rejects only null, empty or illegal characters. SiteUrl below also rejects text
            // that is only whitespace.
            if (string.IsNullOrEmpty(Name) || Utility.ContainsIllegalCharacter(Name))
            {
                throw new ArgumentException("Invalid provider instance Name");
            }
            
            if (string.IsNullOrWhiteSpace(SiteUrl) || Utility.ContainsIllegalCharacter(SiteUrl))
            {
                throw new ArgumentException("Invalid Aad SiteUrl");
            }

            if (SharePointTenantId == Guid.Empty)
            {
                throw new ArgumentException("Invalid Aad SharePointTenantId");
            }

            // Only emptiness and whitespace are checked. The value is neither parsed as a URL nor
            // checked for illegal characters.
            if (string.IsNullOrWhiteSpace(SharePointResourceId))
            {
                throw new ArgumentException("Invalid Aad SharePointResourceId");
            }

            try
            {
                _setIdentityProviderConfigOutput = SetSpoProviderInstance();
            }
            catch (Exception e)
            {
                this.HandleError(e, true);
            }

            base.ProcessRecord();
            Console.ForegroundColor = ConsoleColor.White;
            // The output object is written first, then the confirmation string, both in the
            // default white colour.
            WriteObject((Object)_setIdentityProviderConfigOutput);
            WriteObject("Provider instance successfully configured");
        }
        
        private SetProviderConfigOutput SetSpoProviderInstance()
        {
            Utility.ValidateBadgerConnectivity();

            var c = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            
            c.ConfigureSpoProvider(EnvironmentId, Name, SiteUrl, SharePointTenantId, SharePointResourceId, ServiceTimeoutMilliseconds);
            
            // The result is built from the inputs, not from anything the gateway returns, and it
            // carries only the environment id and name.
            return new SetProviderConfigOutput(EnvironmentId, Name);
        }
    }
}
