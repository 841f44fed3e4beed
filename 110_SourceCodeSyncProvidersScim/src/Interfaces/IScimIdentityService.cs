using System.Collections.Generic;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Identity.Interfaces;

namespace SourceCode.Sync.Providers.Scim.Interfaces
{
    /// <summary>
    /// Maps identifiers from change records to stored identity keys.
    /// </summary>
    public interface IScimIdentityService
    {
        /// <summary>
        /// Retrieves the scim key for the given scim identifier.
        /// </summary>
        /// <param name="scimId"></param>
        /// <returns></returns>
        string GetKeyForScimId(string scimId);

        /// <summary>
        /// Retrieves the integration service member keys for the given scim ids.
        /// </summary>
        /// <param name="scimIds"></param>
        /// <returns></returns>
        IEnumerable<string> GetMemberKeys(IEnumerable<string> scimIds);

        /// <summary>
        /// Retrieves the <see cref="IScimIdentity"/> for the given key and <see cref="IdentityType"/>
        /// </summary>
        /// <param name="key"></param>
        /// <param name="identityType"></param>
        /// <returns></returns>
        IScimIdentity GetIdentityByKey(string key, IdentityType identityType);
    }
}
