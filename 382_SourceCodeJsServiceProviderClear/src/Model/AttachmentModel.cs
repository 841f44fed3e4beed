/*
 * Holds an attachment's file name and location as two nullable properties.
 */
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Clearscript.Model;

internal class AttachmentModel : IAttachmentModel
{
    public string? FileName { get; set; }
    public Uri? Uri { get; set; }
}
