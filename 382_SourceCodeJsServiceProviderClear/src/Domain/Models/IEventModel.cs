namespace SourceCode.JsServiceProvider.Domain.Models;

/// <summary>
/// An event a service object raises.
/// </summary>
public interface IEventModel
{
    string SystemName { get; set; }

    string? DisplayName { get; set; }

    string? Description { get; set; }

    string? AssociatedMethod { get; set; }

    IReadOnlyList<string>? Properties { get; set; }
}
