/*
 * Connection settings: base address, authentication mode with its credentials, account id and
 * polling options.
 */
using System;

namespace SourceCode.SmartObjects.Services.DocuSign
{
    public interface IDsContext
    {
        string RootUrl { get; }
        Uri RootUri { get; }

        AuthMode AuthenticationMode { get; }
        string Username { get; }
        string Password { get; }
        string IntegratorKey { get; }
        string OAuthToken { get; }
        string AccountId { get; }
        bool PreventIntrusivePolling { get; }
        int PollingInterval { get; }
    }

    /// <summary>
    /// An unset AuthMode field holds OAuth, the value 0.
    /// </summary>
    public enum AuthMode
    {
        OAuth,
        Static
    }
}
