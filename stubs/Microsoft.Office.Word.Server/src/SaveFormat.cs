// Stand-in for SharePoint Server's Word Automation Services (see the project file): only the
// members the SharePoint web services call.
namespace Microsoft.Office.Word.Server.Conversions
{
    /// <summary>
    /// The formats a conversion writes.
    /// </summary>
    public enum SaveFormat
    {
        Automatic,
        Document,
        DocumentMacroEnabled,
        Document97,
        Template,
        TemplateMacroEnabled,
        Template97,
        MHTML,
        PDF,
        RTF,
        XML,
        XPS
    }
}
