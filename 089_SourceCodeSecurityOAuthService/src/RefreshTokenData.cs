/*
 * Carries, for one OAuth identity and resource audience, the refresh-token timing and warning
 * settings used to report expiring tokens.
 */
using System;
namespace SourceCode.Security.OAuth.Service
{
    //Provides the data required for the token
    public class RefreshTokenData
    {
        public Guid ResourceID { get; set; }

        public string ResourceAudience { get; set; }

        public DateTime RefreshTokenUpdatedUtc { get; set; }

        public int RefreshTokenExpiration { get; set; }

        public int ExpirationWarningDays { get; set; }

        public string ExpiringMessage { get; set; }

        public int OAuthIdentityID { get; set; }
    }
}
