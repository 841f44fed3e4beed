/*
 * Creates Blob host objects whose content is read as UTF-8 text from attachment storage when the
 * content delegate runs. That delegate calls GetFileText, enlists the pending read with
 * CurrentEventLoop, then awaits it. CurrentEventLoop must therefore be set before any blob content
 * is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using SourceCode.JsServiceProvider.Clearscript.HostObjects;
using SourceCode.JsServiceProvider.Clearscript.Services.Events;
using SourceCode.JsServiceProvider.Domain.Services;

namespace SourceCode.JsServiceProvider.Clearscript.Services;

internal class BlobService : IBlobService
{
    private readonly IAttachmentStorageService _attachmentStorageService;
    private List<Blob> _blobs = new List<Blob>();

    public BlobService(IAttachmentStorageService attachmentStorageService)
    {
        _attachmentStorageService = attachmentStorageService ?? throw new ArgumentNullException(nameof(attachmentStorageService));

        // This is the default reader; GetFileText has a public setter, and each content read uses
        // whatever value it holds at that moment.
        GetFileText = async (uriStr) =>
        {
            var uri = new Uri(uriStr, UriKind.RelativeOrAbsolute);
            using Stream fileStream = await _attachmentStorageService.GetAttachmentAsync(uri).ConfigureAwait(false);
            using var reader = new StreamReader(fileStream, Encoding.UTF8);
            return await reader.ReadToEndAsync().ConfigureAwait(false);
        };
    }

    public EventLoop CurrentEventLoop { get; set; }

    public Func<string, Task<string>> GetFileText { get; set; }

    public Blob CreateBlob(string uri)
    {
        Func<string, Task<string>> getContent = async (uriStr) =>
        {
            try
            {
                var blobTask = GetFileText(uriStr);
                var awaitableTask = blobTask.GetAwaiter();

                // The awaiter is handed to the event loop, whose callback here only waits one
                // millisecond.
                CurrentEventLoop.EnlistAwaiter(awaitableTask, (EventLoop el, TaskAwaiter<string> aw) =>
                {
                    Task.Delay(1).Wait();
                });

                return await blobTask;
            }
            catch (Exception ex)
            {
                // Any failure, including a null CurrentEventLoop, is rethrown with the original
                // exception kept as the inner exception.
                throw new Exception("Error reading attachment content.", ex);
            }
        };

        return new Blob(-1, "application/octet-stream", uri, getContent);
    }
}
