/*
 * Exception carrying a message and a settable flag that records whether an expired token caused
 * it.
 */
using System;

namespace SourceCode.Sync.Providers.AAD.Net
{
    public class OAuthException : Exception
    {
        public bool ExpiredToken { get; set; }

        public OAuthException(string message, bool expiredToken)
                : base(message)
        {
            ExpiredToken = expiredToken;
        }
    }
}
