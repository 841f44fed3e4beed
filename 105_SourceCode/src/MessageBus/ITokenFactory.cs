using System;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// Hands out OAuth access tokens for the resources the destinations connect with.
    /// </summary>
    public interface ITokenFactory
    {
        string GetAccessToken(string resource, string audience);
        string GetAccessToken(string resource, string audience, out DateTime tokenExpirationTime);
        bool IsResourceAppOnly(string resource);
    }
}
