namespace SourceCode.JsServiceProvider.Domain.Models;

/// <summary>
/// The service a script declares in its metadata global.
/// </summary>
public interface IMetadataModel
{
    string SystemName { get; set; }

    string? DisplayName { get; set; }

    string? Description { get; set; }

    List<IConfigurationModel> Configuration { get; set; }
}
