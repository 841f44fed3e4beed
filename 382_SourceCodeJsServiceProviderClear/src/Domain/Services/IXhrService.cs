using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Domain.Services;

/// <summary>
/// The request context of a script's HTTP requests: the credential they may send and the network rules they obey.
/// </summary>
public interface IXhrService
{
    string? AuthHeader { get; }

    string? Auth { get; }

    /// <summary>
    /// Takes the credential of the request that runs the script.
    /// </summary>
    void Setup(IAuthenticatedRequest request);

    /// <summary>
    /// Whether the network rules let the request be sent.
    /// </summary>
    Task<bool> ValidateNetworkSecurityRuleAsync(HttpRequestMessage request);
}
