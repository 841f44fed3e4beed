/*
 * Lists tenants from the gateway and writes each one to the pipeline as a GetTenantListOutput.
 * ProcessRecord calls ListTenants, which checks connectivity, queries a gateway client built from
 * the global URI and subscription key, and maps the responses to output objects. The result is
 * kept in a field and then written one item at a time, or a message is written instead when
 * nothing was loaded.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.FireAnt;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Tenant
{
    [Cmdlet(VerbsCommon.Get, "TenantList", SupportsShouldProcess = false)]
    [OutputType(typeof(IEnumerable<GetTenantListOutput>))]
    public class GetTenantList : PSCmdlet
    {
        private IEnumerable<GetTenantListOutput> _tenantCollection;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            try
            {
                _tenantCollection = ListTenants();
            }
            catch (Exception ex)
            {
                this.HandleError(ex, true);
            }

            base.ProcessRecord();
            // Null is reached when ListTenants threw and HandleError returned, or when the mapper
            // gave null; an empty collection writes nothing and no message.
            if (_tenantCollection == null)
            {
                this.WriteObject("No tenants currently loaded");
                return;
            }

            foreach (GetTenantListOutput output in _tenantCollection)
            {
                Console.ForegroundColor = ConsoleColor.Cyan;
                this.WriteObject(output);
            }

            Console.ForegroundColor = ConsoleColor.White;
        }

        private IEnumerable<GetTenantListOutput> ListTenants()
        {
            Utility.ValidateFireAntConnectivity();
            var fireAntClient = new FireAntGatewayClient(GlobalVariables.FireAntUri, GlobalVariables.SubscriptionKey);
            IEnumerable<BasicTenantResponse> tenants = fireAntClient.ListTenantsAsync();
            return EntityDtoMap.Instance.Map<IEnumerable<GetTenantListOutput>>(tenants);
        }
    }
}
