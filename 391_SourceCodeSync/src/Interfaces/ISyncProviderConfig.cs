/*
 * Tuning numbers for the engine: command timeout in seconds, batch size, provider slots and
 * instruction page size.
 */
namespace SourceCode.Sync.Interfaces
{
    public interface ISyncProviderConfig
    {
        int CommandTimeoutSeconds { get; }

        int SyncBatchSize { get; }

        int SyncProviderSlots { get; }

        int SyncProviderInstructionPageSize { get; }
    }
}
