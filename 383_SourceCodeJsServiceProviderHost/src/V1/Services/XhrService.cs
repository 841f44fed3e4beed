using SourceCode.JsServiceProvider.Domain.Models;
using SourceCode.JsServiceProvider.Domain.Services;
using SourceCode.NetworkSecurity;

namespace SourceCode.JsServiceProvider.Host.V1.Services;

/// <summary>
/// The request context of a script's HTTP requests: the credential of the request that runs the script, and the
/// network rule its requests must pass.
/// </summary>
public sealed class XhrService : IXhrService
{
    private readonly IRule<Uri> _networkSecurityRule;

    public XhrService(IRule<Uri> networkSecurityRule)
    {
        _networkSecurityRule = networkSecurityRule ?? throw new ArgumentNullException(nameof(networkSecurityRule));
    }

    public string? AuthHeader { get; private set; }

    public string? Auth { get; private set; }

    public void Setup(IAuthenticatedRequest request)
    {
        AuthHeader = request?.AuthHeader;
        Auth = request?.Auth;
    }

    public Task<bool> ValidateNetworkSecurityRuleAsync(HttpRequestMessage request)
        => request?.RequestUri is null ? Task.FromResult(false) : _networkSecurityRule.ValidateAsync(request.RequestUri);
}
