/*
 * Holds one SharePoint setting record. Every field, including the URLs and IDs, is a plain string
 * property, and this class does no validation or parsing.
 */
namespace SourceCode.MigrationTool.Core
{
    public class ProcessSharePointSetting
    {
        public string ID { get; set; }
        public string SiteURL { get; set; }
        public string ListID { get; set; }
        public string ListDisplayName { get; set; }
        public string StartFormURL { get; set; }
        public string EditFormURL { get; set; }
        public string DisplayFormURL { get; set; }
        public string CategoryID { get; set; }
        public string DocumentLibrary { get; set; }
    }
}
