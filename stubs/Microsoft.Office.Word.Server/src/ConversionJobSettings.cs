// Stand-in for SharePoint Server's Word Automation Services (see the project file): only the
// members the SharePoint web services call.
namespace Microsoft.Office.Word.Server.Conversions
{
    /// <summary>
    /// How a conversion job writes its files.
    /// </summary>
    public class ConversionJobSettings
    {
        public bool UpdateFields { get; set; }

        public SaveFormat OutputFormat { get; set; }

        public bool AddThumbnail { get; set; }
    }
}
