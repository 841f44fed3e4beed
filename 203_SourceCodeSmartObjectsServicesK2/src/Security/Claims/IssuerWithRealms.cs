/*
 * An Issuer with a Realms string, which GetIssuersWithRealms fills with the issuer's realm URIs.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Security.Claims
{
    public class IssuerWithRealms : Issuer
    {
        public string Realms
        {
            get; set;
        }
    }
}
