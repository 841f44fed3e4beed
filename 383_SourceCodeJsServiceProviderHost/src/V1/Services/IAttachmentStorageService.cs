namespace SourceCode.JsServiceProvider.Host.V1.Services
{
    /// <summary>
    /// Defines methods for managing file attachments, including storage, retrieval, and request folder creation.
    /// </summary>
    public interface IAttachmentStorageService
    {
        /// <summary>
        /// Prepares the storage folder used for the current request's attachments.
        /// </summary>
        void CreateRequestFolder();
        /// <summary>
        /// Asynchronously retrieves a stream containing data from the specified file URI.
        /// </summary>
        /// <param name="fileUri">The URI of the file to retrieve. Cannot be null.</param>
        /// <returns>A ValueTask that represents the asynchronous operation. The result contains a Stream with the file data.</returns>
        ValueTask<Stream> GetAttachmentAsync(Uri fileUri);
        /// <summary>
        /// Synchronous counterpart of GetAttachmentAsync, returning a stream over the file at the
        /// given URI.
        /// </summary>
        Stream GetAttachment(Uri fileUri);

        /// <summary>
        /// Asynchronously writes the contents of a stream to a file and returns the resulting file URI.
        /// </summary>
        /// <param name="responseStream">The stream containing the data to write to the file. Cannot be null.</param>
        /// <param name="cancellationToken">A CancellationToken to observe while waiting for the operation to complete.</param>
        /// <param name="isAsyncCopy">Indicates whether the stream copy operation is performed asynchronously. Set to <see langword="true"/> for
        /// non-blocking behavior; otherwise, <see langword="false"/>.</param>
        /// <returns>A ValueTask that represents the asynchronous operation. The result contains the URI of the created file.</returns>
        ValueTask<Uri> WriteAttachmentAsync(Stream responseStream, CancellationToken cancellationToken, bool isAsyncCopy = true);
    }
}
