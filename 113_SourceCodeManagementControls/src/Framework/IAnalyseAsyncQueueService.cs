namespace SourceCode.Management.Controls.Framework
{
    /// <summary>
    /// The task queue that analysis work runs on, kept apart from the dialog's other task queue.
    /// </summary>
    public interface IAnalyseAsyncQueueService : IAsyncTaskManagerService
    {
    }
}
