/*
 * Holds the claim type URI that identifies a security label claim.
 */
namespace SourceCode.Security.Claims
{
    public class ClaimTypes 
    {
        public const string SecurityLabelClaim = @"http://schemas.vendor.example/identity/claims/securitylabelname";
    }
}
