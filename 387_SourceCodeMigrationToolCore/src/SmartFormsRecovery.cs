/*
 * Stores one forms recovery entry. Every field, including IsSPFX, DoSave and DateTime, is a
 * string, so no flag or date parsing happens here.
 */
namespace SourceCode.MigrationTool.Core
{
    public class SmartFormsRecovery
    {
        public string RunID { get; set; }
        public string DateTime { get; set; }
        public string SiteURL { get; set; }
        public string ListID { get; set; }
        public string IsSPFX { get; set; }
        public string StateXML { get; set; }
        public string ListContentType { get; set; }
        public string DoSave { get; set; }
        public string Status { get; set; }
    }
}
