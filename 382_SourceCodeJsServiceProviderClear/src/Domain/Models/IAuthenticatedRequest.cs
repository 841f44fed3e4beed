namespace SourceCode.JsServiceProvider.Domain.Models;

/// <summary>
/// A request that carries the credential the script's requests send when they ask for credentials.
/// </summary>
public interface IAuthenticatedRequest
{
    /// <summary>
    /// The credential value.
    /// </summary>
    string? Auth { get; set; }

    /// <summary>
    /// The name of the header that carries <see cref="Auth"/>.
    /// </summary>
    string? AuthHeader { get; set; }
}
