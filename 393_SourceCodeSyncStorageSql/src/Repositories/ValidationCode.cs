/*
 * Lists validation outcomes as byte values from 0 to 11, where Success is zero and each other
 * value names the check that did not pass.
 */
namespace SourceCode.Sync.Storage.Sql.Repositories
{
    internal enum ValidationCode : byte
    {
        Success = 0,
        IdentityType = 1,
        IdentifierNamePart = 2,
        ProviderType = 3,
        ProviderInstance = 4,
        Provider = 5,
        IdentityStatus = 6,
        InvalidFQN = 7,
        TenantUserInSharePoint = 8,
        TenantGroupInSharePointOrSPBuildInGroup = 9,
        SystemIdentityType = 10,
        IdentityName = 11,
    }
}
