namespace SourceCode.JsServiceProvider.Domain.Models;

/// <summary>
/// An inbox of a service, which receives messages.
/// </summary>
public interface IInboxModel
{
    string SystemName { get; set; }

    string? DisplayName { get; set; }

    string? Description { get; set; }
}
