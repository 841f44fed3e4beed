/*
 * A plain data holder of ten string properties, each with a public getter and setter, no
 * validation and no behavior; every value stays null until a caller assigns it.
 */
namespace MigrationTool.Common
{
    public class ScanResultModel
    {
        public string RunID { get; set; }
        public string SiteURL { get; set; }
        public string SettingID { get; set; }
        public string ListID { get; set; }
        public string ListDisplayName { get; set; }
        public string StartFormURL { get; set; }
        public string EditFormURL { get; set; }
        public string DisplayFormURL { get; set; }
        public string CategoryID { get; set; }
        public string DocumentLibrary { get; set; }
       
    }
}
