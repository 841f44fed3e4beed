namespace SourceCode.JsServiceProvider.Domain.Models;

/// <summary>
/// A property of a service object, or a parameter of a method.
/// </summary>
public interface IPropertyModel
{
    string SystemName { get; set; }

    string? DisplayName { get; set; }

    string? Description { get; set; }

    string? ExtendedType { get; set; }

    PropertyType Type { get; set; }
}
