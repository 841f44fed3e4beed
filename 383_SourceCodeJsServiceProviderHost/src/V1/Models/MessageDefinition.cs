/*
 * Names the target inbox, plus auth data. Unlike the other request definitions, AuthHeader has no
 * default and may be null.
 */
using Destructurama.Attributed;
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Host.V1.Models;

public class MessageDefinition : IAuthenticatedRequest, ILoggingRequest
{
    public string? Inbox { get; set; }
    [NotLogged]
    public string? Auth { get; set; }

    public string? AuthHeader { get; set; }

    [NotLogged]
    public string? AzureStorageConnectionString { get; set; }
}
