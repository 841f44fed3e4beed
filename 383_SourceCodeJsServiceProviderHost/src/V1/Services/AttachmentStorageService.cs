/*
 * Stores attachments for a single request as files in a per-request folder and reads them back by
 * file URI. The folder is named by a hash of the request's trace identifier and sits under the
 * configured local path. It is created on the first write and reused for later writes by the same
 * instance. Each write makes a new GUID-named file and returns its file URI, which GetAttachment
 * turns back into a path. The last stream opened for reading is kept so that disposing the service
 * closes it.
 */
using System.IO.Abstractions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Domain.Services;
using SourceCode.JsServiceProvider.Host.Helpers;
using SourceCode.JsServiceProvider.Host.Properties;

namespace SourceCode.JsServiceProvider.Host.V1.Services;

public class AttachmentStorageService : IAttachmentStorageService, IAsyncDisposable, IDisposable
{
    private readonly IFileSystem _fileSystem;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILogger<AttachmentStorageService> _logger;
    private readonly string _localPath;
    private Stream _stream;
    private string _requestPath;

    public AttachmentStorageService(IFileSystem fileSystem, IHttpContextAccessor httpContextAccessor, ILoggerFactory loggerFactory, AttachmentStorageOptions options)
    {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        _logger = loggerFactory.CreateLogger<AttachmentStorageService>() ?? throw new ArgumentOutOfRangeException(nameof(loggerFactory));

        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        // Resolved once to a full path, so request folders and returned URIs are absolute.
        _localPath = _fileSystem.Path.GetFullPath(options.LocalPath);
    }

    public async ValueTask<Uri> WriteAttachmentAsync(Stream responseStream, CancellationToken cancellationToken, bool isAsyncCopy = true)
    {
        if (string.IsNullOrWhiteSpace(_requestPath))
        {
            _logger.LogTrace(Resources.CreatingRequestFolderLog);
            CreateRequestFolder();
        }

        var newFileName = Guid.NewGuid().ToString();
        // A fresh GUID for each file means attachments in the same request never overwrite one
        // another.
        var newPath = _fileSystem.Path.GetFullPath(_fileSystem.Path.Combine(_requestPath, newFileName));

        var fileStream = _fileSystem.FileStream.New(newPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
        try
        {
            if (isAsyncCopy)
            {
                await responseStream.CopyToAsync(fileStream, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // The synchronous copy does not take the cancellation token; only the flush below
                // observes it.
                responseStream.CopyTo(fileStream);
            }

            await fileStream.FlushAsync(cancellationToken).ConfigureAwait(false);
            _logger.LogTrace("Attachment written at " + newPath);
            // A file Uri is returned; GetAttachment later reads it back through LocalPath.
            return new Uri(newPath);
        }
        finally
        {
            if (fileStream != null)
            {
                // The file stream is disposed whether or not the copy succeeds, and the returned
                // URI stays readable because the file itself is kept.
                await fileStream.DisposeAsync();
            }
        }
    }

    public ValueTask<Stream> GetAttachmentAsync(Uri fileUri)
    {
        return new ValueTask<Stream>(GetAttachment(fileUri));
    }

    public Stream GetAttachment(Uri fileUri)
    {
        if (fileUri == null || !_fileSystem.File.Exists(fileUri.LocalPath))
        {
            _logger.LogError(Resources.FileNotFoundErrorLog + " " + fileUri?.AbsolutePath);
            // A null URI or a missing file yields Stream.Null rather than an exception, so callers
            // read zero bytes.
            return Stream.Null;
        }

        // Each call replaces _stream, so Dispose and DisposeAsync close only the stream from the
        // most recent call.
        _stream = _fileSystem.FileStream.New(fileUri.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        _logger.LogTrace("File stream fetched from " + fileUri.AbsolutePath);
        return _stream;
    }

    public void CreateRequestFolder()
    {
        // Needs a current HttpContext, and CreateDirectory leaves an existing folder in place.
        var requestId = Util.Hash(_httpContextAccessor.HttpContext.TraceIdentifier);

        _requestPath = _fileSystem.Path.Combine(_localPath, requestId);
        _fileSystem.Directory.CreateDirectory(_requestPath);

        _logger.LogTrace("Directory created for request at " + _requestPath);
    }

    public void Dispose()
    {
        _stream?.Dispose();
    }

    public ValueTask DisposeAsync()
    {
        return _stream?.DisposeAsync() ?? ValueTask.CompletedTask;
    }
}
