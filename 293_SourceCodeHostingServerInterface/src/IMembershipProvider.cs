using System.Collections.Generic;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Defines the properties an Identity Membership should make use of.
    /// </summary>
    public interface IMembershipProvider
    {
        /// <summary>
        /// Gets membership info for a collection of identities.
        /// </summary>
        /// <param name="identities">The identities to get membership info.</param>
        IDictionary<IdentityReference, ICollection<IdentityData>> GetMembers(IEnumerable<IdentityReference> identities);

        /// <summary>
        /// Gets containing info for a collection of identities.
        /// </summary>
        /// <param name="identities">The identities to get containing info.</param>
        IDictionary<IdentityReference, ICollection<IdentityData>> GetContainers(IEnumerable<IdentityReference> identities);
    }
}
