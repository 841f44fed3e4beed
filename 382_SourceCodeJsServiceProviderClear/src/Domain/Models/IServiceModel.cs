namespace SourceCode.JsServiceProvider.Domain.Models;

/// <summary>
/// The schema a script posts when it is described.
/// </summary>
public interface IServiceModel
{
    /// <summary>
    /// The posted schema object as JSON.
    /// </summary>
    string VerbatimSchema { get; set; }

    IMetadataModel Metadata { get; set; }

    IReadOnlyList<IObjectModel> Objects { get; set; }

    IReadOnlyList<IInboxModel> Inboxes { get; set; }
}
