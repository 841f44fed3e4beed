namespace SourceCode.Workflow.Wizards.IPC
{
    /// <summary>
    /// An IPC wizard page that holds state the wizard clears when it finishes or is cancelled.
    /// </summary>
    public interface IIPCPage
    {
        void CleanupPage();
    }
}
