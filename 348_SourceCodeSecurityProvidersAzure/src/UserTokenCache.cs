using System;

namespace SourceCode.Security.Providers.AzureActiveDirectory
{
    /// <summary>
    /// This class is used to tell us if there's a User Token stored in cache.
    /// </summary>
    internal class UserTokenCache
    {
        internal string AccessToken { get; set; }
        internal string TenantId { get; set; }
        internal DateTimeOffset ExpiresOn { get; set; }
        internal DateTime DateRetrieved { get; set; }

        internal UserTokenCache(string accessToken, string tenantId, DateTimeOffset expiresOn)
        {
            AccessToken = accessToken;
            TenantId = tenantId;
            ExpiresOn = expiresOn;
            // DateRetrieved is UTC from DateTime, while ExpiresOn is a DateTimeOffset carrying its
            // own offset, so compare them through UtcDateTime rather than raw values.
            DateRetrieved = DateTime.UtcNow;
        }
    }
}
