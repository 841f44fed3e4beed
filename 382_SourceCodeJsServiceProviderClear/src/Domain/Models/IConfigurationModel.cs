namespace SourceCode.JsServiceProvider.Domain.Models;

/// <summary>
/// A configuration key of a service.
/// </summary>
public interface IConfigurationModel
{
    string SystemName { get; set; }

    string? DisplayName { get; set; }

    string? Value { get; set; }

    bool? Required { get; set; }

    ServiceKeyType Type { get; set; }

    string? ExtendedType { get; set; }
}
