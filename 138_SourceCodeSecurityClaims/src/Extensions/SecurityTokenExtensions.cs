/*
 * Decides whether a security token is usable at a given instant, taken as the current UTC time
 * when none is passed.
 */
using System;
using Microsoft.IdentityModel.Tokens;

namespace SourceCode.Security.Claims.Extensions
{
    public static class SecurityTokenExtensions
    {
        internal static TimeSpan DefaultExpirationDuration { get; } = new TimeSpan(0, minutes: 2, 0);

        public static bool IsValid(this SecurityToken securityToken, DateTime? now = null)
        {
            now ??= DateTime.UtcNow;
            if (now.Value < securityToken.ValidFrom)
            {
                return false;
            }

            // Only the end gets slack. A ValidTo of 10:00:00 still passes at exactly 10:02:00,
            // while ValidFrom gets no grace at all.
            DateTime expirationTime = securityToken.ValidTo.Add(DefaultExpirationDuration);
            if (now.Value > expirationTime)
            {
                return false;
            }

            return true;
        }
    }
}
