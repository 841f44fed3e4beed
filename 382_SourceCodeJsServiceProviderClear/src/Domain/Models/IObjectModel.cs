namespace SourceCode.JsServiceProvider.Domain.Models;

/// <summary>
/// A service object of a described script.
/// </summary>
public interface IObjectModel
{
    string SystemName { get; set; }

    string? DisplayName { get; set; }

    string? Description { get; set; }

    bool? IsActive { get; set; }

    string? Version { get; set; }

    IReadOnlyList<IPropertyModel> Properties { get; }

    IReadOnlyList<IMethodModel> Methods { get; }

    IReadOnlyList<IEventModel> Events { get; }
}
