/*
 * Converts one policy access entry into a flat record, in one direction only. The entry's Fqn is
 * parsed into an FQName whose Label and FQN fill SecurityLabel and Fqn, and the identity type is
 * kept both as the enum and as its name, such as "User".
 */
namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Security
{
    using SourceCode.Hosting.Server.Interfaces;

    public class PolicyAccess
    {
        public PolicyAccess()
        {
        }

        public string DisplayName { get; set; }

        public IdentityType IdentityType { get; set; }

        public string IdentityTypeAsString { get; set; }

        public string SecurityLabel { get; set; }

        public string Fqn { get; set; }

        public static PolicyAccess Convert(
            SourceCode.SmartObjects.Services.SmartBox.Management.PolicyAccess policyAccess)
        {
            var securityLabel = new FQName(policyAccess.Fqn);

            return new PolicyAccess
                {
                    DisplayName = policyAccess.DisplayName,
                    IdentityType = policyAccess.IdentityType,
                    IdentityTypeAsString = policyAccess.IdentityType.ToString(),
                    SecurityLabel = securityLabel.Label,
                    Fqn = securityLabel.FQN
                };
        }
    }
}
