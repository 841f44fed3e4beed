namespace SourceCode.JsServiceProvider.Host.V1.Services;

/// <summary>
/// Where request attachments are stored. Bound from the "AttachmentStorage" configuration section.
/// </summary>
public class AttachmentStorageOptions
{
    /// <summary>
    /// The folder of the attachments, under the temp folder.
    /// </summary>
    public string LocalPath { get; set; } = "JsServiceProvider";
}
