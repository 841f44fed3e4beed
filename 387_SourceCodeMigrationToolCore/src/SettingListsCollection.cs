/*
 * Groups one setting with one workflow event. Both stay null until assigned.
 */
namespace SourceCode.MigrationTool.Core
{
    public class SettingListsCollection
    {
        public ProcessSharePointSetting processSharePointSetting { get; set; }
        public ProcessSharePointWorkflowEvent processSharePointWorkflowEvent { get; set; }
    }
}
