/*
 * Holds one tenant row for the tenant list cmdlet, with the id kept as a string; the parameterless
 * constructor lets an instance be created empty and filled through its setters.
 */
using SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Subscription;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Tenant
{
    public class GetTenantListOutput
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string PrimaryContact { get; set; }

        public GetTenantListOutput()
        { }

        public GetTenantListOutput(string id, string name, string primaryContact)
        {
            Id = id;
            Name = name;
            PrimaryContact = primaryContact;
        }
    }
}
