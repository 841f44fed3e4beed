namespace SourceCode.JsServiceProvider.Domain.Services;

/// <summary>
/// Stores and reads the attachment files of a request.
/// </summary>
public interface IAttachmentStorageService
{
    /// <summary>
    /// Prepares the storage folder used for the current request's attachments.
    /// </summary>
    void CreateRequestFolder();

    /// <summary>
    /// Opens the stored file at the URI.
    /// </summary>
    ValueTask<Stream> GetAttachmentAsync(Uri fileUri);

    /// <summary>
    /// Synchronous counterpart of GetAttachmentAsync.
    /// </summary>
    Stream GetAttachment(Uri fileUri);

    /// <summary>
    /// Writes the stream to a new file of the request and returns the file's URI.
    /// </summary>
    ValueTask<Uri> WriteAttachmentAsync(Stream responseStream, CancellationToken cancellationToken = default, bool isAsyncCopy = true);
}
