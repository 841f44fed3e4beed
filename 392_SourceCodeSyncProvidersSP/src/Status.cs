/*
 * Lists sync progress stages, from start through querying, processing and saving to completed,
 * cancelled or failed.
 */
namespace SourceCode.Sync.Providers.SP
{
	public enum Status
    {
        SyncStarted                 = 0,
        InitialFullSyncQuerying,
        InitialFullSyncProcessing,
        ChangeLogQuerying,
        ChangeLogProcessing,
        WritingSyncInstructions,
        InstructionFlushDone,
        SavingState,
        SyncCompleted,
        SyncCancelled,
        SyncFailed,
    }
}
