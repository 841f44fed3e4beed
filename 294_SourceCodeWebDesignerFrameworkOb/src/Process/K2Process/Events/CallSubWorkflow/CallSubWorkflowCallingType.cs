namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow
{
    /// <summary>
    /// Represents the calling types of a call to a workflow from a workflow
    /// </summary>
    public enum CallSubWorkflowCallingType
    {
        /// <summary>
        /// A single call. Most commonly used for a MI process
        /// </summary>
        Single = 1,

        /// <summary>
        /// Multiple calls. This will be for repeat instances of the workflow
        /// </summary>
        Multiple = 2,
        CallProcessSet,
        CallSubProcess,
        SubProcess
    }
}
