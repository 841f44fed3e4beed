namespace SourceCode.JsServiceProvider.Domain.Services;

/// <summary>
/// Sends script log messages to a storage queue.
/// </summary>
public interface IQueueStorageService
{
    /// <summary>
    /// Connects to the storage account of the connection string; an empty one leaves the queue unset.
    /// </summary>
    void Setup(string connectionString);

    Task AddMessage(string message);
}
