using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
    /// <summary>
    /// Gives the data fields of a workflow integration's start action a home: every runtime field
    /// taken from the process data becomes a data field of the process or of the task's activity.
    /// </summary>
    public static class SharedHelper
    {
        public static void CreateFieldsStartAction(SourceCode.Workflow.Authoring.Process process, RuntimeFieldCollection runtimeFields)
        {
            if (process != null && runtimeFields != null)
                AddDataFields(process.DataFields, runtimeFields);
        }

        public static void UpdateAllTaskEventStartActionFields(SharePointEventItem eventItem)
        {
            if (eventItem != null && eventItem.Event != null && eventItem.Event.Activity != null)
                AddDataFields(eventItem.Event.Activity.DataFields, eventItem.RuntimeFields);
        }

        private static void AddDataFields(DataFieldCollection dataFields, RuntimeFieldCollection runtimeFields)
        {
            foreach (RuntimeField runtimeField in runtimeFields)
            {
                string name = runtimeField.Name.DesignTimeValue;
                if (runtimeField.RuntimeFieldType != RuntimeFieldType.DataField || string.IsNullOrEmpty(name) || dataFields.Contains(name))
                    continue;

                DataField dataField = new DataField();
                dataField.Name = name;
                dataField.Type = DataTypes.String;
                dataFields.Add(dataField);
            }
        }
    }
}
