/*
 * Pairs a setting identifier with an event name, both strings.
 */
namespace SourceCode.MigrationTool.Core
{
    public class ProcessSharePointWorkflowEvent
    {
        public string SettingID { get; set; }
        public string Event { get; set; }
    }
}
