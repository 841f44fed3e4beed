/*
 * Defines the engine status names as string constants; each constant's value is its own identifier
 * via nameof, so Stopped equals "Stopped".
 */
namespace SourceCode.Sync.Runtime.ETL
{
    internal static class SyncEngineStatuses
    {
        public const string Starting = nameof(Starting);
        public const string Started = nameof(Started);
        public const string Processing = nameof(Processing);
        public const string Stopping = nameof(Stopping);
        public const string Stopped = nameof(Stopped);
        public const string Error = nameof(Error);
    }
}
