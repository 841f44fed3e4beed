/*
 * Status row for the sync engine and the resolvers, tagged with a host name, each part carrying a
 * status string and an optional last date.
 */
using System;

namespace SourceCode.Sync.Interfaces
{
    public interface ISyncEngineStatus
    {
        long Id { get; }
        
        string HostName { get; }

        string SyncEngineStatus { get; }

        DateTimeOffset? SyncEngineLastDate { get; }

        string ResolversStatus { get; }

        DateTimeOffset? ResolversLastDate { get; }
    }
}
