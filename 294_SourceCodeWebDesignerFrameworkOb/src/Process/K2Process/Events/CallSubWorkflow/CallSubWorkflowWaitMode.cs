namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow
{
    /// <summary>
    /// Represents the wait mode of a call to a sub workflow
    /// </summary>
    public enum CallSubWorkflowWaitMode
    {
        /// <summary>
        /// None specified
        /// </summary>
        None = 0,

        /// <summary>
        /// The All and First members carry no summary, unlike None; All is 1, First is 2.
        /// </summary>
        All = 1,

        First = 2,
        LastItemOnly,
        MoveToNextItem,
        WaitForTurnNumber
    }
}
