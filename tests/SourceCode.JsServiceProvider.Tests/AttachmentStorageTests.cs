/*
 * Writes an attachment through AttachmentStorageService into a local folder whose name contains a
 * space. It reads the attachment back through the URI the write returned, then disposes the
 * service and deletes the folder.
 */
using System.IO.Abstractions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using SourceCode.JsServiceProvider.Host.V1.Services;
using Xunit;

namespace SourceCode.JsServiceProvider.Tests;

public class AttachmentStorageTests
{
    [Fact]
    public async Task An_attachment_is_read_back_from_a_storage_folder_with_a_space_in_its_name()
    {
        // The space in the folder name means the returned URI must survive the path's encoding
        // when it is resolved back to the file.
        var folder = Path.Combine(Path.GetTempPath(), "js attachments " + Guid.NewGuid().ToString("N"));
        // The service takes an HTTP context accessor, so a bare DefaultHttpContext is supplied.
        var context = new HttpContextAccessor { HttpContext = new DefaultHttpContext() };
        var storage = new AttachmentStorageService(new FileSystem(), context, NullLoggerFactory.Instance, new AttachmentStorageOptions { LocalPath = folder });
        try
        {
            var uri = await storage.WriteAttachmentAsync(new MemoryStream("hello attachment"u8.ToArray()), CancellationToken.None);

            using var reader = new StreamReader(await storage.GetAttachmentAsync(uri));
            Assert.Equal("hello attachment", await reader.ReadToEndAsync());
        }
        finally
        {
            // The service is disposed first and the folder deleted afterwards, even when the
            // assertions fail.
            await storage.DisposeAsync();
            Directory.Delete(folder, true);
        }
    }
}
