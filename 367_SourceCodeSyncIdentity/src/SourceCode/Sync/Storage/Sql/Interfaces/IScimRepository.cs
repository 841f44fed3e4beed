/*
 * Async reads of SCIM identities from storage, each scoped by provider name and provider instance
 * name. Single identities are fetched by SCIM ID or by key for one identity type, optionally with
 * sub-attributes. Properties come by numeric identity ID, and lists come either as a page driven
 * by request options or as a set matched by SCIM IDs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SourceCode.Models.Scim.RequestOptions;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Identity.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Interfaces
{
    public interface IScimRepository
    {
        /// <summary>
        /// The extra nullable maxResults parameter is the only difference from the overload below.
        /// </summary>
        Task<IScimIdentity> GetIdentityAsync(string providerName, string providerInstanceName, string scimId, IdentityType identityType, bool includeSubattributes, int? maxResults);
        
        Task<IScimIdentity> GetIdentityAsync(string providerName, string providerInstanceName, string scimId, IdentityType identityType, bool includeSubattributes);
        
        Task<IScimIdentity> GetIdentityByKeyAsync(string providerName, string providerInstanceName, string key, IdentityType identityType, bool includeSubattributes, int? maxResults);
        
        Task<IScimIdentity> GetIdentityByKeyAsync(string providerName, string providerInstanceName, string key, IdentityType identityType, bool includeSubattributes);

        Task<IEnumerable<IScimIdentityProperty>> GetIdentityPropertiesAsync(int identityId);
        
        Task<IPagedResult<IScimIdentity>> QueryIdentitiesAsync(string providerName, string providerInstanceName, IdentityType identityType, ScimRequestOptions scimRequestOptions);
        
        Task<IEnumerable<IScimIdentity>> GetIdentitiesAsync(string providerName, string providerInstanceName, IEnumerable<string> scimIds);
    }
}
