namespace SourceCode.JsServiceProvider.Domain.Models;

/// <summary>
/// A file passed to or from a script: its name and where its content is stored.
/// </summary>
public interface IAttachmentModel
{
    string? FileName { get; set; }

    Uri? Uri { get; set; }
}
