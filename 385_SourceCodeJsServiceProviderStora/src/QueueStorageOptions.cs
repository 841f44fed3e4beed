/*
 * Holds an optional queue name as a settable options value.
 */
namespace SourceCode.JsServiceProvider.Storage.AzureQueue;

public sealed class QueueStorageOptions
{
    public string? QueueName { get; set; }
}
