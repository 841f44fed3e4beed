namespace SourceCode.Sync.Providers.SP;

using SourceCode.Sync.Providers.SP.Entities;
using SourceCode.Sync.Interfaces;

using System;
using System.Diagnostics;
using System.Diagnostics.Tracing;

/// <summary>
/// Turns nullable inputs into EventSource events; every string goes through EmptyIfNull before
/// writing.
/// </summary>
internal sealed class SpoProviderLogger : ISpoProviderLogger
{
    /// <summary>
    /// Single shared instance; the constructor is private.
    /// </summary>
    internal static readonly SpoProviderLogger Default = new SpoProviderLogger();

    private SpoProviderLogger()
    {
    }

    public void ExecuteQueryStart(Guid environmentId, IProviderContext providerContext)
    {
        var siteUrl = EmptyIfNull(providerContext?.ServiceConfig?.SiteUrl);
        var changeToken = EmptyIfNull(providerContext?.LastChangeTokenString);

        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        SpoEventSource.Log.ExecuteQueryStart(environmentId, siteUrl, changeToken);
    }

    public void ExecuteQueryFailed(Guid environmentId, Exception e)
    {
        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        var typeName = EmptyIfNull(e?.GetType()?.FullName);
        var message = EmptyIfNull(e?.Message);

        // Failures are written to the Info event with the Error level.
        SpoEventSource.Log.ExecuteQueryInfo(environmentId, typeName, message);
    }

    public void ExecuteQueryStop(Guid environmentId, ChangeLogResult? changeLogResult)
    {
        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        var lastChangeToken = EmptyIfNull(changeLogResult?.LastChangeToken?.StringValue);
        // A missing result or missing collections count as zero.
        var userCount = changeLogResult?.ChangedUserIds?.Count ?? 0;
        var groupCount = changeLogResult?.ChangedGroupIds?.Count ?? 0;

        SpoEventSource.Log.ExecuteQueryStop(environmentId, lastChangeToken, userCount, groupCount);
    }

    public void SyncStart(Guid environmentId, ISyncContext? context)
    {
        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        var providerName = EmptyIfNull(context?.Controller?.ProviderName);
        var instanceName = EmptyIfNull(context?.Controller?.ProviderInstanceName);

        SpoEventSource.Log.SyncStart(environmentId, providerName, instanceName);
    }

    public void SyncFailed(Guid environmentId, Exception? e)
    {
        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        var typeName = EmptyIfNull(e?.GetType()?.FullName);
        var message = EmptyIfNull(e?.Message);

        SpoEventSource.Log.SyncInfo(environmentId, typeName, message);
    }

    public void SyncStop(Guid environmentId)
    {
        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        SpoEventSource.Log.SyncStop(environmentId);
    }

    public void StatusChangedStart(Guid environmentId, StatusInfo? status)
    {
        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        var changeTokenValue = EmptyIfNull(status?.ChangeTokenValue);
        // Status is cast to a byte for the event payload; with no status it is written as
        // SyncStarted.
        var currentStatus = (byte)(status?.CurrentStatus ?? Status.SyncStarted);
        var identityCount = status?.IdentityCount ?? 0;
        var linkCount = status?.LinkCount ?? 0;
        var propertyCount = status?.PropertyCount ?? 0;

        SpoEventSource.Log.StatusChangedStart(environmentId, currentStatus, identityCount, linkCount, propertyCount, changeTokenValue);
    }

    public void StatusChangedFailed(Guid environmentId, Exception e)
    {
        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        var typeName = EmptyIfNull(e?.GetType()?.FullName);
        var message = EmptyIfNull(e?.Message);

        SpoEventSource.Log.StatusChangedInfo(environmentId, typeName, message);
    }

    public void StatusChangedStop(Guid environmentId)
    {
        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        SpoEventSource.Log.StatusChangedStop(environmentId);
    }

    public void ProcessSyncInstructionsStart(Guid environmentId, ChangeLogResult? changeLogResult, ISyncContext? syncContext)
    {
        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        var providerName = EmptyIfNull(syncContext?.Controller?.ProviderName);
        var instanceName = EmptyIfNull(syncContext?.Controller?.ProviderInstanceName);
        var lastChangeToken = EmptyIfNull(changeLogResult?.LastChangeToken?.StringValue);
        var userCount = changeLogResult?.ChangedUserIds?.Count ?? 0;
        var groupCount = changeLogResult?.ChangedGroupIds?.Count ?? 0;

        SpoEventSource.Log.ProcessSyncInstructionsStart(environmentId, providerName, instanceName, lastChangeToken, userCount, groupCount);
    }

    public void ProcessSyncInstructionsFailed(Guid environmentId, Exception e)
    {
        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        var typeName = EmptyIfNull(e?.GetType()?.FullName);
        var message = EmptyIfNull(e?.Message);

        SpoEventSource.Log.ProcessSyncInstructionsInfo(environmentId, typeName, message);
    }

    public void ProcessSyncInstructionsStop(Guid environmentId)
    {
        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        SpoEventSource.Log.ProcessSyncInstructionsStop(environmentId);
    }

    public void GetSiteGroupsStart(Guid environmentId, string queryUri)
    {
        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        SpoEventSource.Log.GetSiteGroupsStart(environmentId, EmptyIfNull(queryUri));
    }

    public void GetSiteGroupsStop(Guid environmentId)
    {
        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        SpoEventSource.Log.GetSiteGroupsStop(environmentId);
    }

    public void GetSiteUsersStart(Guid environmentId, string queryUri)
    {
        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        SpoEventSource.Log.GetSiteUsersStart(environmentId, EmptyIfNull(queryUri));
    }

    public void GetSiteUsersStop(Guid environmentId)
    {
        // Using native EventSource logging.
        // See more: https://msdn.microsoft.com/en-us/library/dn904421(v=vs.110).aspx
        SpoEventSource.Log.GetSiteUsersStop(environmentId);
    }

    /// <summary>
    /// EventSource cannot write null strings, so nulls become empty.
    /// </summary>
    internal static string EmptyIfNull(string? s)
    {
        return s ?? string.Empty;
    }

    /// <summary>
    /// The name is the provider identity listeners subscribe to; renaming it stops existing traces
    /// from matching.
    /// </summary>
    [EventSource(Name = "SourceCode-Sync-Providers-SP-V1", LocalizationResources = "SourceCode.Sync.Providers.SP.Properties.Resources")]
    internal sealed class SpoEventSource : EventSource
    {
        /// <summary>
        /// An EventSource name should be registered only once per process, so there is one static
        /// instance.
        /// </summary>
        internal static readonly SpoEventSource Log = new();
        private SpoEventSource() 
        { 
        }
        /// <summary>
        /// Each method's parameters must match the WriteEvent arguments in order and type, and the
        /// Event id must match the one written.
        /// </summary>
        [Event(EventIds.ExecuteQueryInfo, Keywords = Keywords.Sync, Task = Tasks.ExecuteQuery, Opcode = EventOpcode.Info, Level = EventLevel.Error, Channel = EventChannel.Debug)]
        internal void ExecuteQueryInfo(Guid environmentId, string typeName, string message)
        {
            // The IsEnabled check skips building the payload when no listener is attached.
            if (IsEnabled())
            {
                WriteEvent(EventIds.ExecuteQueryInfo, environmentId, typeName, message);
            }
        }

        [Event(EventIds.ExecuteQueryStart, Keywords = Keywords.Sync, Task = Tasks.ExecuteQuery, Opcode = EventOpcode.Start, Level = EventLevel.Verbose, Channel = EventChannel.Debug)]
        internal void ExecuteQueryStart(Guid environmentId, string siteUrl, string changeTokenString)
        {
            if (IsEnabled())
            {
                WriteEvent(EventIds.ExecuteQueryStart, environmentId, siteUrl, changeTokenString);
            }
        }

        [Event(EventIds.ExecuteQueryStop, Keywords = Keywords.Sync, Task = Tasks.ExecuteQuery, Opcode = EventOpcode.Stop, Level = EventLevel.Verbose, Channel = EventChannel.Debug)]
        internal void ExecuteQueryStop(Guid environmentId, string changeTokenString, int userCount, int groupCount)
        {
            if (IsEnabled())
            {
                WriteEvent(EventIds.ExecuteQueryStop, environmentId, changeTokenString, userCount, groupCount);
            }
        }

        [Event(EventIds.SyncInfo, Keywords = Keywords.Sync, Task = Tasks.Sync, Opcode = EventOpcode.Info, Level = EventLevel.Error, Channel = EventChannel.Debug)]
        internal void SyncInfo(Guid environmentId, string typeName, string message)
        {
            if (IsEnabled())
            {
                WriteEvent(EventIds.SyncInfo, environmentId, typeName, message);
            }
        }

        [Event(EventIds.SyncStart, Keywords = Keywords.Sync, Task = Tasks.Sync, Opcode = EventOpcode.Start, Level = EventLevel.Verbose, Channel = EventChannel.Debug)]
        internal void SyncStart(Guid environmentId, string providerName, string instanceName)
        {
            if (IsEnabled())
            {
                WriteEvent(EventIds.SyncStart, environmentId, providerName, instanceName);
            }
        }

        [Event(EventIds.SyncStop, Keywords = Keywords.Sync, Task = Tasks.Sync, Opcode = EventOpcode.Stop, Level = EventLevel.Verbose, Channel = EventChannel.Debug)]
        internal void SyncStop(Guid environmentId)
        {
            if (IsEnabled())
            {
                WriteEvent(EventIds.SyncStop, environmentId);
            }
        }

        [Event(EventIds.StatusChangedInfo, Keywords = Keywords.Sync, Task = Tasks.StatusChanged, Opcode = EventOpcode.Info, Level = EventLevel.Error, Channel = EventChannel.Debug)]
        internal void StatusChangedInfo(Guid environmentId, string typeName, string message)
        {
            if (IsEnabled())
            {
                WriteEvent(EventIds.StatusChangedInfo, environmentId, typeName, message);
            }
        }

        [Event(EventIds.StatusChangedStart, Keywords = Keywords.Sync, Task = Tasks.StatusChanged, Opcode = EventOpcode.Start, Level = EventLevel.Verbose, Channel = EventChannel.Debug)]
        internal void StatusChangedStart(Guid environmentId, byte currentStatus, int identityCount, int linkCount, int propertyCount, string changeTokenString)
        {
            if (IsEnabled())
            {
                // Mixed argument types take the object[] WriteEvent overload, which boxes each
                // value.
                WriteEvent(EventIds.StatusChangedStart, environmentId, currentStatus, identityCount, linkCount, propertyCount, changeTokenString);
            }
        }

        [Event(EventIds.StatusChangedStop, Keywords = Keywords.Sync, Task = Tasks.StatusChanged, Opcode = EventOpcode.Stop, Level = EventLevel.Verbose, Channel = EventChannel.Debug)]
        internal void StatusChangedStop(Guid environmentId)
        {
            if (IsEnabled())
            {
                WriteEvent(EventIds.StatusChangedStop, environmentId);
            }
        }

        [Event(EventIds.ProcessSyncInstructionsInfo, Keywords = Keywords.Sync, Task = Tasks.ProcessSyncInstructions, Opcode = EventOpcode.Info, Level = EventLevel.Error, Channel = EventChannel.Debug)]
        internal void ProcessSyncInstructionsInfo(Guid environmentId, string typeName, string message)
        {
            if (IsEnabled())
            {
                WriteEvent(EventIds.ProcessSyncInstructionsInfo, environmentId, typeName, message);
            }
        }

        [Event(EventIds.ProcessSyncInstructionsStart, Keywords = Keywords.Sync, Task = Tasks.ProcessSyncInstructions, Opcode = EventOpcode.Start, Level = EventLevel.Verbose, Channel = EventChannel.Debug)]
        internal void ProcessSyncInstructionsStart(Guid environmentId, string providerName, string instanceName, string changeTokenString, int userCount, int groupCount)
        {
            if (IsEnabled())
            {
                WriteEvent(EventIds.ProcessSyncInstructionsStart, environmentId, providerName, instanceName, changeTokenString, userCount, groupCount);
            }
        }

        [Event(EventIds.ProcessSyncInstructionsStop, Keywords = Keywords.Sync, Task = Tasks.ProcessSyncInstructions, Opcode = EventOpcode.Stop, Level = EventLevel.Verbose, Channel = EventChannel.Debug)]
        internal void ProcessSyncInstructionsStop(Guid environmentId)
        {
            if (IsEnabled())
            {
                WriteEvent(EventIds.ProcessSyncInstructionsStop, environmentId);
            }
        }

        [Event(EventIds.GetSiteGroupsStart, Keywords = Keywords.Sync, Task = Tasks.GetSiteGroups, Opcode = EventOpcode.Start, Level = EventLevel.Verbose, Channel = EventChannel.Debug)]
        internal void GetSiteGroupsStart(Guid environmentId, string queryUri)
        {
            if (IsEnabled())
            {
                WriteEvent(EventIds.GetSiteGroupsStart, environmentId, queryUri);
            }
        }

        [Event(EventIds.GetSiteGroupsStop, Keywords = Keywords.Sync, Task = Tasks.GetSiteGroups, Opcode = EventOpcode.Stop, Level = EventLevel.Verbose, Channel = EventChannel.Debug)]
        internal void GetSiteGroupsStop(Guid environmentId)
        {
            if (IsEnabled())
            {
                WriteEvent(EventIds.GetSiteGroupsStop, environmentId);
            }
        }

        [Event(EventIds.GetSiteUsersStart, Keywords = Keywords.Sync, Task = Tasks.GetSiteUsers, Opcode = EventOpcode.Start, Level = EventLevel.Verbose, Channel = EventChannel.Debug)]
        internal void GetSiteUsersStart(Guid environmentId, string queryUri)
        {
            if (IsEnabled())
            {
                WriteEvent(EventIds.GetSiteUsersStart, environmentId, queryUri);
            }
        }

        [Event(EventIds.GetSiteUsersStop, Keywords = Keywords.Sync, Task = Tasks.GetSiteUsers, Opcode = EventOpcode.Stop, Level = EventLevel.Verbose, Channel = EventChannel.Debug)]
        internal void GetSiteUsersStop(Guid environmentId)
        {
            if (IsEnabled())
            {
                WriteEvent(EventIds.GetSiteUsersStop, environmentId);
            }
        }
        /// <summary>
        /// Ids must stay unique and stable; reusing or renumbering one breaks manifests and
        /// consumers.
        /// </summary>
        public static class EventIds
        {
            public const int SyncStart = 1;
            public const int SyncInfo = 2;
            public const int SyncStop = 3;
            public const int ExecuteQueryStart = 4;
            public const int ExecuteQueryInfo = 5;
            public const int ExecuteQueryStop = 6;
            public const int StatusChangedStart = 7;
            public const int StatusChangedInfo = 8;
            public const int StatusChangedStop = 9;
            public const int ProcessSyncInstructionsStart = 10;
            public const int ProcessSyncInstructionsInfo = 11;
            public const int ProcessSyncInstructionsStop = 12;
            public const int GetSiteGroupsStart = 13;
            public const int GetSiteGroupsStop = 14;
            public const int GetSiteUsersStart = 15;
            public const int GetSiteUsersStop = 16;
        }
        /// <summary>
        /// Task values are distinct bits; keep new ones unique.
        /// </summary>
        public static class Tasks
        {
            public const EventTask Sync = (EventTask)0x1;
            public const EventTask ExecuteQuery = (EventTask)0x2;
            public const EventTask StatusChanged = (EventTask)0x4;
            public const EventTask ProcessSyncInstructions = (EventTask)0x8;
            public const EventTask GetSiteGroups = (EventTask)0x10;
            public const EventTask GetSiteUsers = (EventTask)0x20;
        }
        public static class Keywords
        {
            /// <summary>
            /// The only keyword, so listeners filter all events with it.
            /// </summary>
            public const EventKeywords Sync = (EventKeywords)0x1;
        }
    }
}
