/*
 * Turns sync-engine and repository lifecycle calls into ETW events through a nested EventSource.
 * Callers use the single Default logger and call matching Start and Stop methods around an
 * operation, with a Failed method in between when it throws. The facade methods shape their inputs
 * where needed: nulls become empty strings, exceptions become a type name plus a formatted
 * message, and connection strings lose their user and password values. Each call is then forwarded
 * to one event method on the shared EtwEventSource.Log instance. The Generic* methods choose that
 * event from an object-type and operation-type pair and fall back to generic events for pairs they
 * do not map. Many event methods check IsEnabled before writing, and the ids, keywords and tasks
 * they use come from the nested constant classes.
 */
using System;
using System.Diagnostics.Tracing;
using SourceCode.Sync.Storage.Sql.Interfaces;

namespace SourceCode.Sync.Storage.Sql
{
    /// <summary>
    /// A stateless facade. It has no instance fields, every method ends in a call on
    /// EtwEventSource.Log, and its only work is shaping arguments and choosing which event to
    /// write. The IsEnabled checks sit inside the event methods, not here, so the work done here
    /// (joining argument lists, formatting exceptions, rebuilding connection strings) still runs
    /// when no trace session is listening.
    /// </summary>
    public class SyncEngineRepoLogger : ISyncEngineRepoLogger
    {
        /// <summary>
        /// The one shared instance handed to callers. The constructor is private, so this field is
        /// the only way to get the logger. The class has no instance fields, so concurrent callers
        /// share no mutable state through it.
        /// </summary>
        public static readonly SyncEngineRepoLogger Default = new SyncEngineRepoLogger();

        /// <summary>
        /// Private so that Default stays the only instance. Code that needs logging takes Default
        /// or depends on ISyncEngineRepoLogger.
        /// </summary>
        private SyncEngineRepoLogger()
        {
        }

        /// <summary>
        /// Records that a sync instance was created for an environment. The connection string goes
        /// through ClearCredentials first, so the event carries the server and options with the
        /// user ID and password values emptied. A null or empty string is logged as empty. A string
        /// the SQL client builder cannot parse throws out of this call instead of being logged.
        /// </summary>
        public void CreateSyncInstance(Guid environmentId, string connectionString)
        {
            EtwEventSource.Log.CreateSyncInfo(environmentId, ClearCredentials(connectionString));
        }

        /// <summary>
        /// Marks the start of a ProcessAsync run. instructionCount is logged as given. Null
        /// provider or instance names become empty strings, so the four-field payload never holds a
        /// null string. Pair it with ProcessAsyncStop, and with ProcessAsyncFailed on error, all
        /// for the same environment id, so that trace tools can match the entries.
        /// </summary>
        public void ProcessAsyncStart(Guid environmentId, int instructionCount, string providerName, string providerInstanceName)
        {
            EtwEventSource.Log.ProcessAsyncStart(environmentId, instructionCount, EmptyIfNull(providerName), EmptyIfNull(providerInstanceName));
        }

        /// <summary>
        /// Logs a ProcessAsync failure as the ProcessAsyncInfo event at Error level. Both derived
        /// fields tolerate null. A null exception gives an empty type name and an empty message
        /// instead of throwing. FullName can be null for some types (for example, open generic
        /// parameters), and it is also mapped to empty.
        /// </summary>
        public void ProcessAsyncFailed(Guid environmentId, Exception e)
        {
            EtwEventSource.Log.ProcessAsyncInfo(environmentId, EmptyIfNull(e?.GetType()?.FullName), FormatExceptionMessage(e));
        }

        /// <summary>
        /// Closes the ProcessAsync task opened by ProcessAsyncStart. Only the environment id is
        /// written, so the start and stop entries are matched by that id together with their shared
        /// task and the Start/Stop opcodes.
        /// </summary>
        public void ProcessAsyncStop(Guid environmentId)
        {
            EtwEventSource.Log.ProcessAsyncStop(environmentId);
        }

        /// <summary>
        /// Starts a sync-state processing step. Besides the provider and instance names it records
        /// the syncState text. Each string is mapped from null to empty before the write, so the
        /// event always gets three non-null strings after the environment id.
        /// </summary>
        public void ProcessSyncStateAsyncStart(Guid environmentId, string providerName, string providerInstanceName, string syncState)
        {
            EtwEventSource.Log.ProcessSyncStateAsyncStart(environmentId, EmptyIfNull(providerName), EmptyIfNull(providerInstanceName), EmptyIfNull(syncState));
        }

        /// <summary>
        /// Closes the ProcessSyncStateAsync task. Like the other Stop methods, it carries only the
        /// environment id.
        /// </summary>
        public void ProcessSyncStateAsyncStop(Guid environmentId)
        {
            EtwEventSource.Log.ProcessSyncStateAsyncStop(environmentId);
        }

        /// <summary>
        /// Same shape as ProcessAsyncFailed, but written under the ProcessSyncStateAsync task
        /// (event id 125). A null exception still produces an event, with two empty strings.
        /// </summary>
        public void ProcessSyncStateAsyncFailed(Guid environmentId, Exception e)
        {
            EtwEventSource.Log.ProcessSyncStateAsyncInfo(environmentId, EmptyIfNull(e?.GetType()?.FullName), FormatExceptionMessage(e));
        }

        /// <summary>
        /// Start of the engine's Start phase. The three Start* events carry the ETL keyword, are
        /// not assigned to the Debug channel, and call WriteEvent without an IsEnabled guard of
        /// their own.
        /// </summary>
        public void StartStart()
        {
            EtwEventSource.Log.StartStart();
        }

        /// <summary>
        /// Only the formatted exception text is logged here, with no environment id and no type
        /// name. A null exception logs an empty message at Error level.
        /// </summary>
        public void StartFailed(Exception e)
        {
            EtwEventSource.Log.StartInfo(FormatExceptionMessage(e));
        }

        /// <summary>
        /// The bool is forwarded unchanged as the StartStop event's only payload field. The event
        /// method names that parameter resolvingEnabled, so the two names for this value differ
        /// across the call.
        /// </summary>
        public void StartStop(bool badgerLinkStatus)
        {
            EtwEventSource.Log.StartStop(badgerLinkStatus);
        }

        /// <summary>
        /// Opens the Sync task. SyncStop closes it and SyncFailed reports errors in between. No
        /// argument is logged at the start.
        /// </summary>
        public void SyncStart()
        {
            EtwEventSource.Log.SyncStart();
        }

        /// <summary>
        /// Converts the interval from seconds to TimeSpan ticks (100 ns units) before writing, so
        /// the event's long field holds ticks, not seconds. Example: configuredInterval 30 gives 30
        /// × 10,000,000 = 300,000,000 ticks, 0 gives 0, and −5 gives −50,000,000. Any int number of
        /// seconds fits well inside TimeSpan's range, so this conversion cannot overflow.
        /// </summary>
        public void SyncStop(int configuredInterval)
        {
            var intervalTicks = TimeSpan.FromSeconds(configuredInterval).Ticks;
            EtwEventSource.Log.SyncStop(intervalTicks);
        }

        /// <summary>
        /// Reports a sync failure through the SyncInfo event, which is declared at Error level
        /// despite its name. Only the formatted exception text is written, and a null exception
        /// gives an empty message.
        /// </summary>
        public void SyncFailed(Exception e)
        {
            EtwEventSource.Log.SyncInfo(FormatExceptionMessage(e));
        }

        /// <summary>
        /// Loop start and stop carry no payload, so a consumer can only order them by time within
        /// the Loop task.
        /// </summary>
        public void LoopStart()
        {
            EtwEventSource.Log.LoopStart();
        }

        public void LoopStop()
        {
            EtwEventSource.Log.LoopStop();
        }

        /// <summary>
        /// Loop errors carry only the formatted exception text, with no type name or environment
        /// id.
        /// </summary>
        public void LoopFailed(Exception e)
        {
            EtwEventSource.Log.LoopInfo(FormatExceptionMessage(e));
        }

        /// <summary>
        /// Initialize start and stop are declared at Verbose level, so only sessions that enable
        /// Verbose for this provider see them.
        /// </summary>
        public void InitializeStart()
        {
            EtwEventSource.Log.InitializeStart();
        }

        public void InitializeStop()
        {
            EtwEventSource.Log.InitializeStop();
        }

        /// <summary>
        /// Passes both strings straight through with no null mapping, unlike most facade methods,
        /// so any null reaches the event method as is. The same GenericInfo event is also written
        /// by the fallback branches of GenericStart and GenericStop, where infoFor is the
        /// environment, object type and operation label.
        /// </summary>
        public void GenericInfo(string infoFor, string message)
        {
            EtwEventSource.Log.GenericInfo(infoFor, message);
        }

        /// <summary>
        /// The only path to the Warning-level event. The three strings are forwarded without null
        /// mapping, and task is plain text here, not an EventTask value.
        /// </summary>
        public void GenericWarning(string infoFor, string task, string message)
        {
            EtwEventSource.Log.GenericWarning(infoFor, task, message);
        }

        /// <summary>
        /// Writes the Start event for a repository operation, chosen by the objectType and
        /// operationType pair, with the extra args flattened into one string. A known object type
        /// paired with an operation that has no mapped event writes nothing. Object types with no
        /// branch fall to the default case, which writes GenericInfo labelled with the ids and enum
        /// names. GenericFailed and GenericStop use the same table, so any pair that writes a Start
        /// here also writes the matching Info and Stop events there. Change all three switches
        /// together.
        /// </summary>
        public void GenericStart(Guid environmentId, GenericObjectType objectType, GenericOperationType operationType, params object[] args)
        {
            // Each argument is formatted by interpolation, which uses its ToString, and is
            // followed by ", ". A null item adds an empty string, giving an empty slot such as "a,
            // , b". Calling with no extra arguments leaves the string empty, so Start events that
            // take args then log "".
            var arguments = string.Empty;
            foreach (var item in args)
            {
                arguments += $"{item}, ";
            }

            // TrimEnd strips any run of trailing ',' and ' ' characters, not just one literal ", "
            // suffix. Example: args (42, "abc") builds "42, abc, " and trims to "42, abc", and a
            // single argument 5 gives "5". If the last item's own text ends in spaces or commas,
            // those characters are removed as well.
            arguments = arguments.TrimEnd(", ".ToCharArray());
            // The outer switch picks the object type and the inner switch picks the operation. No
            // inner switch has a default, so an operation not listed under its object type falls
            // out without writing anything.
            switch (objectType)
            {
                case GenericObjectType.Provider:
                    switch (operationType)
                    {
                        case GenericOperationType.Add:
                            EtwEventSource.Log.AddProviderStart(environmentId, arguments);
                            break;

                        case GenericOperationType.Update:
                            EtwEventSource.Log.UpdateProviderStart(environmentId, arguments);
                            break;

                        case GenericOperationType.GetById:
                            EtwEventSource.Log.GetByIdProviderStart(environmentId, arguments);
                            break;

                        // These three Provider operations have no Start event in this source and
                        // write nothing. GenericFailed and GenericStop skip the same three.
                        case GenericOperationType.GetByName:
                        case GenericOperationType.GetByNameAndProviderName:
                        case GenericOperationType.GetByKey:
                            break;

                        case GenericOperationType.GetByNameAndType:
                            EtwEventSource.Log.GetByNameAndTypeProviderStart(environmentId, arguments);
                            break;

                        // List and the two Delete operations complete Provider's six mapped
                        // operations. Everything else under Provider is either skipped above or
                        // not listed, and writes nothing.
                        case GenericOperationType.List:
                            EtwEventSource.Log.ListProviderStart(environmentId, arguments);
                            break;

                        case GenericOperationType.DeleteById:
                            EtwEventSource.Log.DeleteByIdProviderStart(environmentId, arguments);
                            break;

                        case GenericOperationType.DeleteByName:
                            EtwEventSource.Log.DeleteByNameProviderStart(environmentId, arguments);
                            break;
                    }

                    break;
                // ProviderInstance maps eight operations (Add, Update, GetById, GetByName,
                // GetByNameAndProviderName, List, DeleteById, DeleteByName). GetByNameAndType,
                // GetByKey and the four filtered List variants have explicit empty cases that
                // write nothing.
                case GenericObjectType.ProviderInstance:
                    switch (operationType)
                    {
                        case GenericOperationType.Add:
                            EtwEventSource.Log.AddProviderInstanceStart(environmentId, arguments);
                            break;

                        case GenericOperationType.Update:
                            EtwEventSource.Log.UpdateProviderInstanceStart(environmentId, arguments);
                            break;

                        case GenericOperationType.GetById:
                            EtwEventSource.Log.GetByIdProviderInstanceStart(environmentId, arguments);
                            break;

                        case GenericOperationType.GetByName:
                            EtwEventSource.Log.GetByNameProviderInstanceStart(environmentId, arguments);
                            break;

                        case GenericOperationType.GetByNameAndType:
                            break;

                        // The lookup by instance name plus provider name has its own task (20),
                        // separate from the plain GetByName event (task 19).
                        case GenericOperationType.GetByNameAndProviderName:
                            EtwEventSource.Log.GetByNameAndProviderNameProviderInstanceStart(environmentId, arguments);
                            break;

                        case GenericOperationType.GetByKey:
                            break;

                        case GenericOperationType.List:
                            EtwEventSource.Log.ListProviderInstanceStart(environmentId, arguments);
                            break;

                        case GenericOperationType.ListForProviderInstanceId:
                            break;

                        case GenericOperationType.ListForProviderTypeId:
                            break;

                        case GenericOperationType.ListByDateRange:
                            break;

                        case GenericOperationType.ListByStatus:
                            break;

                        case GenericOperationType.DeleteById:
                            EtwEventSource.Log.DeleteByIdProviderInstanceStart(environmentId, arguments);
                            break;

                        case GenericOperationType.DeleteByName:
                            EtwEventSource.Log.DeleteByNameProviderInstanceStart(environmentId, arguments);
                            break;
                    }

                    break;
                // ProviderObject has a single mapped operation, a list filtered by provider type
                // id. Every other operation for this object type writes nothing.
                case GenericObjectType.ProviderObject:
                    switch (operationType)
                    {
                        case GenericOperationType.ListForProviderTypeId:
                            EtwEventSource.Log.ListProviderObjectStart(environmentId, arguments);
                            break;
                    }

                    break;
                // For runtime configs, GetByKey and DeleteForProviderInstanceId each have
                // dedicated events. The ListProviderInstanceRuntimeConfig event is written for
                // ListForProviderInstanceId, while plain List writes nothing for this object type.
                case GenericObjectType.ProviderInstanceRuntimeConfig:
                    switch (operationType)
                    {
                        case GenericOperationType.Add:
                            EtwEventSource.Log.AddProviderInstanceRuntimeConfigStart(environmentId, arguments);
                            break;

                        case GenericOperationType.Update:
                            EtwEventSource.Log.UpdateProviderInstanceRuntimeConfigStart(environmentId, arguments);
                            break;

                        case GenericOperationType.GetById:
                            EtwEventSource.Log.GetByIdProviderInstanceRuntimeConfigStart(environmentId, arguments);
                            break;

                        case GenericOperationType.GetByName:
                        case GenericOperationType.GetByNameAndType:
                        case GenericOperationType.GetByNameAndProviderName:
                            break;

                        case GenericOperationType.GetByKey:
                            EtwEventSource.Log.GetByKeyProviderInstanceRuntimeConfigStart(environmentId, arguments);
                            break;

                        case GenericOperationType.List:
                            break;

                        // The list filtered by provider instance id is recorded through the event
                        // named ListProviderInstanceRuntimeConfig. No event exists for an
                        // unfiltered List of this type.
                        case GenericOperationType.ListForProviderInstanceId:
                            EtwEventSource.Log.ListProviderInstanceRuntimeConfigStart(environmentId, arguments);
                            break;

                        case GenericOperationType.DeleteById:
                            EtwEventSource.Log.DeleteByIdProviderInstanceRuntimeConfigStart(environmentId, arguments);
                            break;

                        case GenericOperationType.DeleteForProviderInstanceId:
                            EtwEventSource.Log.DeleteForProviderInstanceIdProviderInstanceRuntimeConfigStart(environmentId, arguments);
                            break;
                    }

                    break;
                // RunHistory maps six operations: Add, Update, DeleteById, GetById,
                // ListByDateRange and ListByStatus. Any other operation for run history writes
                // nothing.
                case GenericObjectType.RunHistory:
                    switch (operationType)
                    {
                        case GenericOperationType.Add:
                            EtwEventSource.Log.AddRunHistoryStart(environmentId, arguments);
                            break;

                        case GenericOperationType.Update:
                            EtwEventSource.Log.UpdateRunHistoryStart(environmentId, arguments);
                            break;

                        case GenericOperationType.DeleteById:
                            EtwEventSource.Log.DeleteByIdRunHistoryStart(environmentId, arguments);
                            break;

                        case GenericOperationType.GetById:
                            EtwEventSource.Log.GetByIdRunHistoryStart(environmentId, arguments);
                            break;

                        case GenericOperationType.ListByDateRange:
                            EtwEventSource.Log.ListByDateRangeRunHistoryStart(environmentId, arguments);
                            break;

                        case GenericOperationType.ListByStatus:
                            EtwEventSource.Log.ListByStatusRunHistoryStart(environmentId, arguments);
                            break;
                    }

                    break;
                // Identities and Membership use the Remove, Get and Save operations instead of the
                // CRUD names. For Identities, Remove is written through the RemoveAsync event
                // family.
                case GenericObjectType.Identities:
                    switch (operationType)
                    {
                        case GenericOperationType.Remove:
                            EtwEventSource.Log.RemoveAsyncStart(environmentId, arguments);
                            break;

                        case GenericOperationType.Get:
                            EtwEventSource.Log.GetIdentitiesStart(environmentId, arguments);
                            break;

                        // SaveIdentitiesStart takes only the environment id, so the joined
                        // argument string built above is not written in this case.
                        case GenericOperationType.Save:
                            EtwEventSource.Log.SaveIdentitiesStart(environmentId);
                            break;
                    }

                    break;
                case GenericObjectType.Membership:
                    switch (operationType)
                    {
                        case GenericOperationType.Get:
                            EtwEventSource.Log.GetMembershipStart(environmentId, arguments);
                            break;

                        // As with identities, the save start event for membership carries no
                        // argument text. Only Get passes the joined args.
                        case GenericOperationType.Save:
                            EtwEventSource.Log.SaveMembershipStart(environmentId);
                            break;
                    }

                    break;
                // Reached for object types with no branch here: ProviderType, SecurityLabel,
                // ResourceOperationLog and EnableSyncStatus. The label joins the Guid's default
                // string form and the two enum names with spaces, for example "{id} SecurityLabel
                // Get", and the joined args become the message.
                default:
                    EtwEventSource.Log.GenericInfo($"{environmentId} {objectType} {operationType}", arguments);
                    break;
            }
        }

        /// <summary>
        /// The failure counterpart of GenericStart, using the same routing table. Each mapped pair
        /// writes its *Info event at Error level, with the exception's full type name and formatted
        /// message. Object types with no branch go to GenericError instead of GenericInfo, so
        /// failures on those types are still logged at Error level, under the Generic task.
        /// </summary>
        public void GenericFailed(Guid environmentId, GenericObjectType objectType, GenericOperationType operationType, Exception ex)
        {
            // Formatted once, before routing, because every branch below needs the same text. For
            // a null ex, both this and the type name become empty strings, and mapped pairs still
            // write an event.
            var message = FormatExceptionMessage(ex);
            switch (objectType)
            {
                case GenericObjectType.Provider:
                    switch (operationType)
                    {
                        case GenericOperationType.Add:
                            EtwEventSource.Log.AddProviderInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.Update:
                            EtwEventSource.Log.UpdateProviderInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.GetById:
                            EtwEventSource.Log.GetByIdProviderInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        // Mirrors GenericStart: these Provider operations have no Info event and
                        // are not logged on failure.
                        case GenericOperationType.GetByName:
                        case GenericOperationType.GetByNameAndProviderName:
                        case GenericOperationType.GetByKey:
                            break;

                        case GenericOperationType.GetByNameAndType:
                            EtwEventSource.Log.GetByNameAndTypeProviderInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.List:
                            EtwEventSource.Log.ListProviderInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.DeleteById:
                            EtwEventSource.Log.DeleteByIdProviderInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.DeleteByName:
                            EtwEventSource.Log.DeleteByNameProviderInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;
                    }

                    break;
                // The same eight ProviderInstance operations as in GenericStart write failure
                // events, and the others fall through silently.
                case GenericObjectType.ProviderInstance:
                    switch (operationType)
                    {
                        case GenericOperationType.Add:
                            EtwEventSource.Log.AddProviderInstanceInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.Update:
                            EtwEventSource.Log.UpdateProviderInstanceInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.GetById:
                            EtwEventSource.Log.GetByIdProviderInstanceInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.GetByName:
                            EtwEventSource.Log.GetByNameProviderInstanceInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.GetByNameAndType:
                            break;

                        case GenericOperationType.GetByNameAndProviderName:
                            EtwEventSource.Log.GetByNameAndProviderNameProviderInstanceInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.GetByKey:
                            break;

                        case GenericOperationType.List:
                            EtwEventSource.Log.ListProviderInstanceInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.ListForProviderInstanceId:
                            break;

                        case GenericOperationType.ListForProviderTypeId:
                            break;

                        case GenericOperationType.ListByDateRange:
                            break;

                        case GenericOperationType.ListByStatus:
                            break;

                        case GenericOperationType.DeleteById:
                            EtwEventSource.Log.DeleteByIdProviderInstanceInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.DeleteByName:
                            EtwEventSource.Log.DeleteByNameProviderInstanceInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;
                    }

                    break;
                // Only the provider-type-filtered list of provider objects has a failure event.
                case GenericObjectType.ProviderObject:
                    switch (operationType)
                    {
                        case GenericOperationType.ListForProviderTypeId:
                            EtwEventSource.Log.ListProviderObjectInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;
                    }

                    break;
                // Same mapping as the runtime-config branch of GenericStart. Here List is grouped
                // with the other skipped operations, with the same effect.
                case GenericObjectType.ProviderInstanceRuntimeConfig:
                    switch (operationType)
                    {
                        case GenericOperationType.Add:
                            EtwEventSource.Log.AddProviderInstanceRuntimeConfigInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.Update:
                            EtwEventSource.Log.UpdateProviderInstanceRuntimeConfigInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.GetById:
                            EtwEventSource.Log.GetByIdProviderInstanceRuntimeConfigInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.GetByName:
                        case GenericOperationType.GetByNameAndType:
                        case GenericOperationType.GetByNameAndProviderName:
                        case GenericOperationType.List:
                            break;

                        case GenericOperationType.GetByKey:
                            EtwEventSource.Log.GetByKeyProviderInstanceRuntimeConfigInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.ListForProviderInstanceId:
                            EtwEventSource.Log.ListProviderInstanceRuntimeConfigInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.DeleteById:
                            EtwEventSource.Log.DeleteByIdProviderInstanceRuntimeConfigInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.DeleteForProviderInstanceId:
                            EtwEventSource.Log.DeleteForProviderInstanceIdProviderInstanceRuntimeConfigInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;
                    }

                    break;
                // Failure events for the six mapped run-history operations, each written under its
                // own task and the RunHistory keyword.
                case GenericObjectType.RunHistory:
                    switch (operationType)
                    {
                        case GenericOperationType.Add:
                            EtwEventSource.Log.AddRunHistoryInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.Update:
                            EtwEventSource.Log.UpdateRunHistoryInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.DeleteById:
                            EtwEventSource.Log.DeleteByIdRunHistoryInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.GetById:
                            EtwEventSource.Log.GetByIdRunHistoryInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.ListByDateRange:
                            EtwEventSource.Log.ListByDateRangeRunHistoryInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.ListByStatus:
                            EtwEventSource.Log.ListByStatusRunHistoryInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;
                    }

                    break;
                // Identity failures: Remove goes to RemoveAsyncInfo. Get and Save each have their
                // own Info event.
                case GenericObjectType.Identities:
                    switch (operationType)
                    {
                        case GenericOperationType.Remove:
                            EtwEventSource.Log.RemoveAsyncInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.Get:
                            EtwEventSource.Log.GetIdentitiesInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.Save:
                            EtwEventSource.Log.SaveIdentitiesInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;
                    }

                    break;
                // Membership failures have events for Get and Save only.
                case GenericObjectType.Membership:
                    switch (operationType)
                    {
                        case GenericOperationType.Get:
                            EtwEventSource.Log.GetMembershipInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;

                        case GenericOperationType.Save:
                            EtwEventSource.Log.SaveMembershipInfo(environmentId, EmptyIfNull(ex?.GetType()?.FullName), message);
                            break;
                    }

                    break;
                // The label has the same form as in GenericStart's default branch, so the start
                // and failure of an unmapped operation can be matched by text. Here the
                // Error-level GenericError event is used.
                default:
                    EtwEventSource.Log.GenericError($"{environmentId} {objectType} {operationType}", EmptyIfNull(ex?.GetType()?.FullName), message);
                    break;
            }
        }

        /// <summary>
        /// The Stop counterpart, writing events that carry only the environment id. The routing
        /// mirrors GenericStart, so the Start and Stop for a pair land on the same task with the
        /// Start and Stop opcodes, which lets trace tools pair them. Object types with no branch
        /// get a GenericInfo with an empty message instead of a Stop-opcode event, so those
        /// operations appear as two informational entries, not as a start/stop pair.
        /// </summary>
        public void GenericStop(Guid environmentId, GenericObjectType objectType, GenericOperationType operationType)
        {
            switch (objectType)
            {
                case GenericObjectType.Provider:
                    switch (operationType)
                    {
                        case GenericOperationType.Add:
                            EtwEventSource.Log.AddProviderStop(environmentId);
                            break;

                        case GenericOperationType.Update:
                            EtwEventSource.Log.UpdateProviderStop(environmentId);
                            break;

                        case GenericOperationType.GetById:
                            EtwEventSource.Log.GetByIdProviderStop(environmentId);
                            break;

                        // Skipped here to match the cases that write no Start or Info event for
                        // Provider.
                        case GenericOperationType.GetByName:
                        case GenericOperationType.GetByNameAndProviderName:
                        case GenericOperationType.GetByKey:
                            break;

                        case GenericOperationType.GetByNameAndType:
                            EtwEventSource.Log.GetByNameAndTypeProviderStop(environmentId);
                            break;

                        case GenericOperationType.List:
                            EtwEventSource.Log.ListProviderStop(environmentId);
                            break;

                        case GenericOperationType.DeleteById:
                            EtwEventSource.Log.DeleteByIdProviderStop(environmentId);
                            break;

                        case GenericOperationType.DeleteByName:
                            EtwEventSource.Log.DeleteByNameProviderStop(environmentId);
                            break;
                    }

                    break;
                case GenericObjectType.ProviderInstance:
                    switch (operationType)
                    {
                        case GenericOperationType.Add:
                            EtwEventSource.Log.AddProviderInstanceStop(environmentId);
                            break;

                        case GenericOperationType.Update:
                            EtwEventSource.Log.UpdateProviderInstanceStop(environmentId);
                            break;

                        case GenericOperationType.GetById:
                            EtwEventSource.Log.GetByIdProviderInstanceStop(environmentId);
                            break;

                        case GenericOperationType.GetByName:
                            EtwEventSource.Log.GetByNameProviderInstanceStop(environmentId);
                            break;

                        case GenericOperationType.GetByNameAndType:
                            break;

                        case GenericOperationType.GetByNameAndProviderName:
                            EtwEventSource.Log.GetByNameAndProviderNameProviderInstanceStop(environmentId);
                            break;

                        case GenericOperationType.GetByKey:
                            break;

                        case GenericOperationType.List:
                            EtwEventSource.Log.ListProviderInstanceStop(environmentId);
                            break;

                        case GenericOperationType.ListForProviderInstanceId:
                            break;

                        case GenericOperationType.ListForProviderTypeId:
                            break;

                        case GenericOperationType.ListByDateRange:
                            break;

                        case GenericOperationType.ListByStatus:
                            break;

                        case GenericOperationType.DeleteById:
                            EtwEventSource.Log.DeleteByIdProviderInstanceStop(environmentId);
                            break;

                        case GenericOperationType.DeleteByName:
                            EtwEventSource.Log.DeleteByNameProviderInstanceStop(environmentId);
                            break;
                    }

                    break;
                case GenericObjectType.ProviderObject:
                    switch (operationType)
                    {
                        case GenericOperationType.ListForProviderTypeId:
                            EtwEventSource.Log.ListProviderObjectStop(environmentId);
                            break;
                    }

                    break;
                // Matches the runtime-config Start and Failed tables case for case, including the
                // event for ListForProviderInstanceId and no event for plain List.
                case GenericObjectType.ProviderInstanceRuntimeConfig:
                    switch (operationType)
                    {
                        case GenericOperationType.Add:
                            EtwEventSource.Log.AddProviderInstanceRuntimeConfigStop(environmentId);
                            break;

                        case GenericOperationType.Update:
                            EtwEventSource.Log.UpdateProviderInstanceRuntimeConfigStop(environmentId);
                            break;

                        case GenericOperationType.GetById:
                            EtwEventSource.Log.GetByIdProviderInstanceRuntimeConfigStop(environmentId);
                            break;

                        case GenericOperationType.GetByName:
                        case GenericOperationType.GetByNameAndType:
                        case GenericOperationType.GetByNameAndProviderName:
                        case GenericOperationType.List:
                            break;

                        case GenericOperationType.GetByKey:
                            EtwEventSource.Log.GetByKeyProviderInstanceRuntimeConfigStop(environmentId);
                            break;

                        case GenericOperationType.ListForProviderInstanceId:
                            EtwEventSource.Log.ListProviderInstanceRuntimeConfigStop(environmentId);
                            break;

                        case GenericOperationType.DeleteById:
                            EtwEventSource.Log.DeleteByIdProviderInstanceRuntimeConfigStop(environmentId);
                            break;

                        case GenericOperationType.DeleteForProviderInstanceId:
                            EtwEventSource.Log.DeleteForProviderInstanceIdProviderInstanceRuntimeConfigStop(environmentId);
                            break;
                    }

                    break;
                case GenericObjectType.RunHistory:
                    switch (operationType)
                    {
                        case GenericOperationType.Add:
                            EtwEventSource.Log.AddRunHistoryStop(environmentId);
                            break;

                        case GenericOperationType.Update:
                            EtwEventSource.Log.UpdateRunHistoryStop(environmentId);
                            break;

                        case GenericOperationType.DeleteById:
                            EtwEventSource.Log.DeleteByIdRunHistoryStop(environmentId);
                            break;

                        case GenericOperationType.GetById:
                            EtwEventSource.Log.GetByIdRunHistoryStop(environmentId);
                            break;

                        case GenericOperationType.ListByDateRange:
                            EtwEventSource.Log.ListByDateRangeRunHistoryStop(environmentId);
                            break;

                        case GenericOperationType.ListByStatus:
                            EtwEventSource.Log.ListByStatusRunHistoryStop(environmentId);
                            break;
                    }

                    break;
                // Identity stops cover Remove, Get and Save, each closing the task its Start
                // opened.
                case GenericObjectType.Identities:
                    switch (operationType)
                    {
                        case GenericOperationType.Remove:
                            EtwEventSource.Log.RemoveAsyncStop(environmentId);
                            break;

                        case GenericOperationType.Get:
                            EtwEventSource.Log.GetIdentitiesStop(environmentId);
                            break;

                        case GenericOperationType.Save:
                            EtwEventSource.Log.SaveIdentitiesStop(environmentId);
                            break;
                    }

                    break;
                case GenericObjectType.Membership:
                    switch (operationType)
                    {
                        case GenericOperationType.Get:
                            EtwEventSource.Log.GetMembershipStop(environmentId);
                            break;

                        case GenericOperationType.Save:
                            EtwEventSource.Log.SaveMembershipStop(environmentId);
                            break;
                    }

                    break;
                default:
                    // The message is empty because a stop has no payload of its own. Only the
                    // label tells which unmapped operation finished.
                    EtwEventSource.Log.GenericInfo($"{environmentId} {objectType} {operationType}", string.Empty);
                    break;
            }
        }

        /// <summary>
        /// Opens the Validation task. This event is Verbose, so a session must enable Verbose for
        /// this provider to see it.
        /// </summary>
        public void ValidationStart()
        {
            EtwEventSource.Log.ValidationStart();
        }

        /// <summary>
        /// Convert.ToString on the generic dto uses its object overload. A null dto becomes an
        /// empty string, and a type that does not override ToString logs its type name. The result
        /// is written as the identifier field, next to the reason, which is passed through without
        /// null mapping.
        /// </summary>
        public void ValidationStop<T>(T dto, string reason)
        {
            EtwEventSource.Log.ValidationStop(Convert.ToString(dto), reason);
        }

        /// <summary>
        /// Logs the dto text and the caller's message as the Error-level ValidationInfo event.
        /// Unlike the Failed methods, it takes text instead of an exception, so no type name is
        /// recorded.
        /// </summary>
        public void ValidationFailure<T>(T dto, string exceptionMessage)
        {
            EtwEventSource.Log.ValidationInfo(Convert.ToString(dto), exceptionMessage);
        }

        /// <summary>Clears the credentials.</summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>System.String.</returns>
        private string ClearCredentials(string connectionString)
        {
            // Null and empty input short-circuit to an empty result, so the builder is never
            // constructed from nothing. A non-empty string that the builder cannot parse still
            // throws from its constructor, and that exception reaches the CreateSyncInstance
            // caller.
            if (string.IsNullOrEmpty(connectionString))
            {
                return string.Empty;
            }

            // The builder parses the string into keyword/value pairs, and the initializer then
            // overwrites the user and password values with empty strings. The ConnectionString
            // returned is regenerated by the builder, so its keyword spelling and order can differ
            // from the input. Example: "Server=s;User ID=u;Password=p" comes back naming server s,
            // with neither u nor p present.
            var builder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(connectionString)
            {
                UserID = string.Empty,
                Password = string.Empty
            };

            return builder.ConnectionString;
        }

        /// <summary>Emptys if null.</summary>
        /// <param name="s">The text.</param>
        /// <returns>The passed in text or <see cref="string.Empty" /> if null.</returns>
        internal static string EmptyIfNull(string s)
        {
            // Applied to provider names, instance names, sync state and exception type names
            // before they reach the event methods, so those payload fields always receive a
            // non-null string.
            return s == null ? string.Empty : s;
        }

        /// <summary>Formats the message for an exception.</summary>
        /// <param name="ex">The exception.</param>
        /// <returns>A formatted message or <see cref="string.Empty" /> if the exception is null.</returns>
        internal static string FormatExceptionMessage(Exception ex)
        {
            // Supplies Message, StackTrace and InnerException as format arguments 0, 1 and 2 of
            // the resource template. A null InnerException formats as empty, and a non-null one is
            // rendered through its ToString. StackTrace is null for an exception that was never
            // thrown, and that slot then formats as empty too.
            return ex == null ? string.Empty : string.Format(Properties.Resources.error_Message, ex.Message, ex.StackTrace, ex.InnerException);
        }

        /// <summary>
        /// Declares the ETW provider. Trace sessions enable it by this Name, from which EventSource
        /// derives the provider GUID when none is given. LocalizationResources points EventSource
        /// at the assembly's resource set for localized event strings.
        /// </summary>
        [EventSource(Name = "SourceCode-Sync-Storage-Sql", LocalizationResources = "SourceCode.Sync.Storage.Sql.Properties.Resources")]
        internal sealed class EtwEventSource : EventSource
        {
            /// <summary>
            /// The single event source object. EventSource registers with ETW when it is
            /// constructed, so creating it once here gives every facade method the same provider.
            /// </summary>
            internal static EtwEventSource Log = new EtwEventSource();

            #region Constructor

            /// <summary>
            /// Private so that Log stays the only instance and the provider is not registered
            /// twice.
            /// </summary>
            private EtwEventSource()
            { }
            #endregion

            #region Events

            /// <summary>
            /// Written to the Debug channel under the Diagnostic keyword. Every event method here
            /// follows the same rule: the id passed to WriteEvent must equal the id in its Event
            /// attribute, and the arguments must follow the method's parameter order, or the
            /// manifest and the payload no longer match. The Guid argument sends the call through
            /// WriteEvent's params object[] overload, and the IsEnabled guard avoids that
            /// allocation when nobody listens.
            /// </summary>
            [Event(EventIds.CreateSyncInfo, Channel = EventChannel.Debug, Keywords = Keywords.Diagnostic, Level = EventLevel.Informational, Task = Tasks.CreateSync, Opcode = EventOpcode.Info)]
            internal void CreateSyncInfo(Guid environmentId, string connectionString)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.CreateSyncInfo, environmentId, connectionString);
                }
            }

            /// <summary>
            /// Shared by the facade's GenericInfo and by the fallback branches of GenericStart and
            /// GenericStop. It sits on the Generic task (42) at Informational level.
            /// </summary>
            [Event(EventIds.GenericInfo, Channel = EventChannel.Debug, Keywords = Keywords.Diagnostic, Level = EventLevel.Informational, Task = Tasks.Generic, Opcode = EventOpcode.Info)]
            internal void GenericInfo(string infoFor, string message)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GenericInfo, infoFor, message);
                }
            }

            /// <summary>
            /// The only Warning-level event in the source. It carries three strings and shares the
            /// Generic task with GenericInfo and GenericError.
            /// </summary>
            [Event(EventIds.GenericWarning, Channel = EventChannel.Debug, Keywords = Keywords.Diagnostic, Level = EventLevel.Warning, Task = Tasks.Generic, Opcode = EventOpcode.Info)]
            internal void GenericWarning(string infoFor, string task, string message)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GenericWarning, infoFor, task, message);
                }
            }

            /// <summary>
            /// Error-level event written only by GenericFailed's default branch. Its fields are the
            /// label, the exception type name and the formatted message.
            /// </summary>
            [Event(EventIds.GenericError, Channel = EventChannel.Debug, Keywords = Keywords.Diagnostic, Level = EventLevel.Error, Task = Tasks.Generic, Opcode = EventOpcode.Info)]
            internal void GenericError(string infoFor, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GenericError, infoFor, exceptionType, exceptionMessage);
                }
            }

            /// <summary>
            /// StartStart, StartInfo and StartStop form task 5 with the Start, Info and Stop
            /// opcodes. They use the ETL keyword, have no Channel, and call WriteEvent without an
            /// IsEnabled guard, leaving the enabled check to WriteEvent itself.
            /// </summary>
            [Event(EventIds.StartStart, Keywords = Keywords.ETL, Task = Tasks.Start, Opcode = EventOpcode.Start, Level = EventLevel.Verbose)]
            internal void StartStart()
            {
                WriteEvent(EventIds.StartStart);
            }

            /// <summary>
            /// Named Info but declared at Error level, like the other *Info events that carry
            /// exception text. A session filtering at Error receives these and not the Start or
            /// Stop entries.
            /// </summary>
            [Event(EventIds.StartInfo, Keywords = Keywords.ETL, Task = Tasks.Start, Opcode = EventOpcode.Info, Level = EventLevel.Error)]
            internal void StartInfo(string exceptionMessage)
            {
                WriteEvent(EventIds.StartInfo, exceptionMessage);
            }

            /// <summary>
            /// The bool payload has no typed WriteEvent overload, so it goes through the params
            /// object[] path.
            /// </summary>
            [Event(EventIds.StartStop, Keywords = Keywords.ETL, Task = Tasks.Start, Opcode = EventOpcode.Stop, Level = EventLevel.Verbose)]
            internal void StartStop(bool resolvingEnabled)
            {
                WriteEvent(EventIds.StartStop, resolvingEnabled);
            }

            /// <summary>
            /// The Sync task events are Informational, so a session at Informational level sees
            /// both ends of each sync pass.
            /// </summary>
            [Event(EventIds.SyncStart, Keywords = Keywords.ETL, Task = Tasks.Sync, Opcode = EventOpcode.Start, Level = EventLevel.Informational)]
            internal void SyncStart()
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.SyncStart);
                }
            }

            /// <summary>
            /// The payload is the interval already converted to ticks by the facade's SyncStop,
            /// written through the (int, long) overload.
            /// </summary>
            [Event(EventIds.SyncStop, Keywords = Keywords.ETL, Task = Tasks.Sync, Opcode = EventOpcode.Stop, Level = EventLevel.Informational)]
            internal void SyncStop(long intervalTicks)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.SyncStop, intervalTicks);
                }
            }

            /// <summary>
            /// Error-level sync failure carrying one string, the formatted exception text.
            /// </summary>
            [Event(EventIds.SyncInfo, Keywords = Keywords.ETL, Task = Tasks.Sync, Opcode = EventOpcode.Info, Level = EventLevel.Error)]
            internal void SyncInfo(string exceptionMessage)
            {
                WriteEvent(EventIds.SyncInfo, exceptionMessage);
            }

            /// <summary>
            /// The Loop events carry no data apart from SyncInfo-style error text in LoopInfo.
            /// Start and Stop are Informational and have no IsEnabled guard.
            /// </summary>
            [Event(EventIds.LoopStart, Keywords = Keywords.ETL, Task = Tasks.Loop, Opcode = EventOpcode.Start, Level = EventLevel.Informational)]
            internal void LoopStart()
            {
                WriteEvent(EventIds.LoopStart);
            }

            [Event(EventIds.LoopStop, Keywords = Keywords.ETL, Task = Tasks.Loop, Opcode = EventOpcode.Stop, Level = EventLevel.Informational)]
            internal void LoopStop()
            {
                WriteEvent(EventIds.LoopStop);
            }

            /// <summary>
            /// Error-level loop failure. Its task (7) ties it to LoopStart and LoopStop.
            /// </summary>
            [Event(EventIds.LoopInfo, Keywords = Keywords.ETL, Task = Tasks.Loop, Opcode = EventOpcode.Info, Level = EventLevel.Error)]
            internal void LoopInfo(string exceptionMessage)
            {
                WriteEvent(EventIds.LoopInfo, exceptionMessage);
            }

            /// <summary>
            /// Initialize has only Start and Stop events, both Verbose, and no Info event, so this
            /// source writes no initialize failure.
            /// </summary>
            [Event(EventIds.InitializeStart, Keywords = Keywords.ETL, Task = Tasks.Initialize, Opcode = EventOpcode.Start, Level = EventLevel.Verbose)]
            internal void InitializeStart()
            {
                WriteEvent(EventIds.InitializeStart);
            }

            [Event(EventIds.InitializeStop, Keywords = Keywords.ETL, Task = Tasks.Initialize, Opcode = EventOpcode.Stop, Level = EventLevel.Verbose)]
            internal void InitializeStop()
            {
                WriteEvent(EventIds.InitializeStop);
            }

            /// <summary>
            /// The Identities keyword (bit 6) covers the ProcessAsync, RemoveAsync,
            /// ProcessSyncStateAsync, GetIdentities, SaveIdentities and Validation events, so one
            /// keyword bit enables that whole family. This is the Error-level failure event of task
            /// 1.
            /// </summary>
            [Event(EventIds.ProcessAsyncInfo, Channel = EventChannel.Debug, Keywords = Keywords.Identities, Level = EventLevel.Error, Task = Tasks.ProcessAsync, Opcode = EventOpcode.Info)]
            internal void ProcessAsyncInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ProcessAsyncInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            /// <summary>
            /// A four-field payload: Guid, int, string, string. No typed WriteEvent overload takes
            /// this mix, so the call goes through params object[], which allocates an array and
            /// boxes the Guid and int. The IsEnabled guard keeps that cost off the path when nobody
            /// listens.
            /// </summary>
            [Event(EventIds.ProcessAsyncStart, Channel = EventChannel.Debug, Keywords = Keywords.Identities, Level = EventLevel.Informational, Task = Tasks.ProcessAsync, Opcode = EventOpcode.Start)]
            internal void ProcessAsyncStart(Guid environmentId, int instructionCount, string providerName, string providerInstanceName)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ProcessAsyncStart, environmentId, instructionCount, providerName, providerInstanceName);
                }
            }

            /// <summary>
            /// The Stop events in this source set no Level in their attribute. Their payload is
            /// only the environment id.
            /// </summary>
            [Event(EventIds.ProcessAsyncStop, Channel = EventChannel.Debug, Keywords = Keywords.Identities, Task = Tasks.ProcessAsync, Opcode = EventOpcode.Stop)]
            internal void ProcessAsyncStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ProcessAsyncStop, environmentId);
                }
            }

            /// <summary>
            /// The RemoveAsync trio (ids 16–18, task 8) is reached from the Generic* methods for
            /// Identities with Remove. This one carries the exception type and the formatted
            /// message.
            /// </summary>
            [Event(EventIds.RemoveAsyncInfo, Channel = EventChannel.Debug, Keywords = Keywords.Identities, Level = EventLevel.Error, Task = Tasks.RemoveAsync, Opcode = EventOpcode.Info)]
            internal void RemoveAsyncInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.RemoveAsyncInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            /// <summary>
            /// args is the comma-joined argument text from GenericStart.
            /// </summary>
            [Event(EventIds.RemoveAsyncStart, Channel = EventChannel.Debug, Keywords = Keywords.Identities, Level = EventLevel.Informational, Task = Tasks.RemoveAsync, Opcode = EventOpcode.Start)]
            internal void RemoveAsyncStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.RemoveAsyncStart, environmentId, args);
                }
            }

            [Event(EventIds.RemoveAsyncStop, Channel = EventChannel.Debug, Keywords = Keywords.Identities, Task = Tasks.RemoveAsync, Opcode = EventOpcode.Stop)]
            internal void RemoveAsyncStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.RemoveAsyncStop, environmentId);
                }
            }

            /// <summary>
            /// A Guid followed by provider name, instance name and sync state. The facade has
            /// already replaced nulls in all three strings with empty values.
            /// </summary>
            [Event(EventIds.ProcessSyncStateAsyncStart, Channel = EventChannel.Debug, Keywords = Keywords.Identities, Level = EventLevel.Informational, Task = Tasks.ProcessSyncStateAsync, Opcode = EventOpcode.Start)]
            internal void ProcessSyncStateAsyncStart(Guid environmentId, string providerName, string providerInstanceName, string syncState)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ProcessSyncStateAsyncStart, environmentId, providerName, providerInstanceName, syncState);
                }
            }

            /// <summary>
            /// Closes task 43. The Start and Info events of that task share its Debug channel and
            /// Identities keyword.
            /// </summary>
            [Event(EventIds.ProcessSyncStateAsyncStop, Channel = EventChannel.Debug, Keywords = Keywords.Identities, Task = Tasks.ProcessSyncStateAsync, Opcode = EventOpcode.Stop)]
            internal void ProcessSyncStateAsyncStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ProcessSyncStateAsyncStop, environmentId);
                }
            }

            [Event(EventIds.ProcessSyncStateAsyncInfo, Channel = EventChannel.Debug, Keywords = Keywords.Identities, Level = EventLevel.Error, Task = Tasks.ProcessSyncStateAsync, Opcode = EventOpcode.Info)]
            internal void ProcessSyncStateAsyncInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ProcessSyncStateAsyncInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            /// <summary>
            /// The GetIdentities trio (ids 19–21, task 9) is reached for Identities with Get. The
            /// Start event carries the joined args.
            /// </summary>
            [Event(EventIds.GetIdentitiesStart, Channel = EventChannel.Debug, Keywords = Keywords.Identities, Level = EventLevel.Informational, Task = Tasks.GetIdentities, Opcode = EventOpcode.Start)]
            internal void GetIdentitiesStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetIdentitiesStart, environmentId, args);
                }
            }

            [Event(EventIds.GetIdentitiesInfo, Channel = EventChannel.Debug, Keywords = Keywords.Identities, Level = EventLevel.Error, Task = Tasks.GetIdentities, Opcode = EventOpcode.Info)]
            internal void GetIdentitiesInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetIdentitiesInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.GetIdentitiesStop, Channel = EventChannel.Debug, Keywords = Keywords.Identities, Task = Tasks.GetIdentities, Opcode = EventOpcode.Stop)]
            internal void GetIdentitiesStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetIdentitiesStop, environmentId);
                }
            }

            /// <summary>
            /// The SaveIdentities trio (ids 101–103, task 36). Its Start event takes only the
            /// environment id, matching the call in GenericStart.
            /// </summary>
            [Event(EventIds.SaveIdentitiesStart, Channel = EventChannel.Debug, Keywords = Keywords.Identities, Level = EventLevel.Informational, Task = Tasks.SaveIdentities, Opcode = EventOpcode.Start)]
            internal void SaveIdentitiesStart(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.SaveIdentitiesStart, environmentId);
                }
            }

            [Event(EventIds.SaveIdentitiesInfo, Channel = EventChannel.Debug, Keywords = Keywords.Identities, Level = EventLevel.Error, Task = Tasks.SaveIdentities, Opcode = EventOpcode.Info)]
            internal void SaveIdentitiesInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.SaveIdentitiesInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.SaveIdentitiesStop, Channel = EventChannel.Debug, Keywords = Keywords.Identities, Task = Tasks.SaveIdentities, Opcode = EventOpcode.Stop)]
            internal void SaveIdentitiesStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.SaveIdentitiesStop, environmentId);
                }
            }

            /// <summary>
            /// The GetMembership trio (ids 107–109, task 38) uses the Membership keyword (bit 11),
            /// so it is enabled separately from the identity events.
            /// </summary>
            [Event(EventIds.GetMembershipStart, Channel = EventChannel.Debug, Keywords = Keywords.Membership, Level = EventLevel.Informational, Task = Tasks.GetMembership, Opcode = EventOpcode.Start)]
            internal void GetMembershipStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetMembershipStart, environmentId, args);
                }
            }

            [Event(EventIds.GetMembershipInfo, Channel = EventChannel.Debug, Keywords = Keywords.Membership, Level = EventLevel.Error, Task = Tasks.GetMembership, Opcode = EventOpcode.Info)]
            internal void GetMembershipInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetMembershipInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.GetMembershipStop, Channel = EventChannel.Debug, Keywords = Keywords.Membership, Task = Tasks.GetMembership, Opcode = EventOpcode.Stop)]
            internal void GetMembershipStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetMembershipStop, environmentId);
                }
            }

            /// <summary>
            /// The SaveMembership trio (ids 110–112) uses task 44. Like SaveIdentitiesStart, its
            /// Start event has no args field.
            /// </summary>
            [Event(EventIds.SaveMembershipStart, Channel = EventChannel.Debug, Keywords = Keywords.Membership, Level = EventLevel.Informational, Task = Tasks.SaveMembership, Opcode = EventOpcode.Start)]
            internal void SaveMembershipStart(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.SaveMembershipStart, environmentId);
                }
            }

            [Event(EventIds.SaveMembershipInfo, Channel = EventChannel.Debug, Keywords = Keywords.Membership, Level = EventLevel.Error, Task = Tasks.SaveMembership, Opcode = EventOpcode.Info)]
            internal void SaveMembershipInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.SaveMembershipInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.SaveMembershipStop, Channel = EventChannel.Debug, Keywords = Keywords.Membership, Task = Tasks.SaveMembership, Opcode = EventOpcode.Stop)]
            internal void SaveMembershipStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.SaveMembershipStop, environmentId);
                }
            }

            /// <summary>
            /// The Validation events (ids 104–106, task 37) use the Identities keyword but no
            /// Channel and no IsEnabled guard. Start and Stop are Verbose, and Info is Error.
            /// </summary>
            [Event(EventIds.ValidationStart, Keywords = Keywords.Identities, Task = Tasks.Validation, Opcode = EventOpcode.Start, Level = EventLevel.Verbose)]
            internal void ValidationStart()
            {
                WriteEvent(EventIds.ValidationStart);
            }

            /// <summary>
            /// identifier is the Convert.ToString text of the validated object, and reason is
            /// written as the caller passed it.
            /// </summary>
            [Event(EventIds.ValidationStop, Keywords = Keywords.Identities, Task = Tasks.Validation, Opcode = EventOpcode.Stop, Level = EventLevel.Verbose)]
            internal void ValidationStop(string identifier, string reason)
            {
                WriteEvent(EventIds.ValidationStop, identifier, reason);
            }

            [Event(EventIds.ValidationInfo, Keywords = Keywords.Identities, Task = Tasks.Validation, Opcode = EventOpcode.Info, Level = EventLevel.Error)]
            internal void ValidationInfo(string identifier, string exceptionMessage)
            {
                WriteEvent(EventIds.ValidationInfo, identifier, exceptionMessage);
            }

            /// <summary>
            /// The ListProviderObject trio (ids 113–115, task 39) under the ProviderObjects keyword
            /// (bit 12). It is written only for ProviderObject with ListForProviderTypeId.
            /// </summary>
            [Event(EventIds.ListProviderObjectStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderObjects, Level = EventLevel.Informational, Task = Tasks.ListProviderObject, Opcode = EventOpcode.Start)]
            internal void ListProviderObjectStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListProviderObjectStart, environmentId, args);
                }
            }

            [Event(EventIds.ListProviderObjectInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderObjects, Level = EventLevel.Error, Task = Tasks.ListProviderObject, Opcode = EventOpcode.Info)]
            internal void ListProviderObjectInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListProviderObjectInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.ListProviderObjectStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderObjects, Task = Tasks.ListProviderObject, Opcode = EventOpcode.Stop)]
            internal void ListProviderObjectStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListProviderObjectStop, environmentId);
                }
            }

            /// <summary>
            /// The AddProvider trio (ids 22–24, task 10) under the Providers keyword (bit 7). Start
            /// is Informational and carries the joined args, Info is Error and carries the
            /// exception type and message, and Stop carries only the environment id. The Generic*
            /// methods reach it for Provider with Add.
            /// </summary>
            [Event(EventIds.AddProviderStart, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Level = EventLevel.Informational, Task = Tasks.AddProvider, Opcode = EventOpcode.Start)]
            internal void AddProviderStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.AddProviderStart, environmentId, args);
                }
            }

            [Event(EventIds.AddProviderInfo, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Level = EventLevel.Error, Task = Tasks.AddProvider, Opcode = EventOpcode.Info)]
            internal void AddProviderInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.AddProviderInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.AddProviderStop, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Task = Tasks.AddProvider, Opcode = EventOpcode.Stop)]
            internal void AddProviderStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.AddProviderStop, environmentId);
                }
            }

            /// <summary>
            /// The UpdateProvider trio (ids 25–27, task 11), reached for Provider with Update, with
            /// the same Start/Info/Stop payload pattern.
            /// </summary>
            [Event(EventIds.UpdateProviderStart, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Level = EventLevel.Informational, Task = Tasks.UpdateProvider, Opcode = EventOpcode.Start)]
            internal void UpdateProviderStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.UpdateProviderStart, environmentId, args);
                }
            }

            [Event(EventIds.UpdateProviderInfo, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Level = EventLevel.Error, Task = Tasks.UpdateProvider, Opcode = EventOpcode.Info)]
            internal void UpdateProviderInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.UpdateProviderInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.UpdateProviderStop, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Task = Tasks.UpdateProvider, Opcode = EventOpcode.Stop)]
            internal void UpdateProviderStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.UpdateProviderStop, environmentId);
                }
            }

            /// <summary>
            /// The GetByIdProvider trio (ids 28–30, task 12), reached for Provider with GetById.
            /// </summary>
            [Event(EventIds.GetByIdProviderStart, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Level = EventLevel.Informational, Task = Tasks.GetByIdProvider, Opcode = EventOpcode.Start)]
            internal void GetByIdProviderStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByIdProviderStart, environmentId, args);
                }
            }

            [Event(EventIds.GetByIdProviderInfo, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Level = EventLevel.Error, Task = Tasks.GetByIdProvider, Opcode = EventOpcode.Info)]
            internal void GetByIdProviderInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByIdProviderInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.GetByIdProviderStop, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Task = Tasks.GetByIdProvider, Opcode = EventOpcode.Stop)]
            internal void GetByIdProviderStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByIdProviderStop, environmentId);
                }
            }

            /// <summary>
            /// The GetByNameAndTypeProvider trio (ids 31–33, task 13). For Provider, this is the
            /// only name-based lookup with events. GetByName, GetByNameAndProviderName and GetByKey
            /// have none.
            /// </summary>
            [Event(EventIds.GetByNameAndTypeProviderStart, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Level = EventLevel.Informational, Task = Tasks.GetByNameAndTypeProvider, Opcode = EventOpcode.Start)]
            internal void GetByNameAndTypeProviderStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByNameAndTypeProviderStart, environmentId, args);
                }
            }

            [Event(EventIds.GetByNameAndTypeProviderInfo, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Level = EventLevel.Error, Task = Tasks.GetByNameAndTypeProvider, Opcode = EventOpcode.Info)]
            internal void GetByNameAndTypeProviderInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByNameAndTypeProviderInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.GetByNameAndTypeProviderStop, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Task = Tasks.GetByNameAndTypeProvider, Opcode = EventOpcode.Stop)]
            internal void GetByNameAndTypeProviderStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByNameAndTypeProviderStop, environmentId);
                }
            }

            /// <summary>
            /// The ListProvider trio (ids 34–36, task 14), reached for Provider with List.
            /// </summary>
            [Event(EventIds.ListProviderStart, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Level = EventLevel.Informational, Task = Tasks.ListProvider, Opcode = EventOpcode.Start)]
            internal void ListProviderStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListProviderStart, environmentId, args);
                }
            }

            [Event(EventIds.ListProviderInfo, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Level = EventLevel.Error, Task = Tasks.ListProvider, Opcode = EventOpcode.Info)]
            internal void ListProviderInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListProviderInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.ListProviderStop, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Task = Tasks.ListProvider, Opcode = EventOpcode.Stop)]
            internal void ListProviderStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListProviderStop, environmentId);
                }
            }

            /// <summary>
            /// The DeleteByIdProvider trio (ids 37–39, task 15), reached for Provider with
            /// DeleteById.
            /// </summary>
            [Event(EventIds.DeleteByIdProviderStart, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Level = EventLevel.Informational, Task = Tasks.DeleteByIdProvider, Opcode = EventOpcode.Start)]
            internal void DeleteByIdProviderStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByIdProviderStart, environmentId, args);
                }
            }

            [Event(EventIds.DeleteByIdProviderInfo, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Level = EventLevel.Error, Task = Tasks.DeleteByIdProvider, Opcode = EventOpcode.Info)]
            internal void DeleteByIdProviderInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByIdProviderInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.DeleteByIdProviderStop, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Task = Tasks.DeleteByIdProvider, Opcode = EventOpcode.Stop)]
            internal void DeleteByIdProviderStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByIdProviderStop, environmentId);
                }
            }

            /// <summary>
            /// The DeleteByNameProvider trio uses ids 116–118 and task 40, not numbers next to the
            /// other provider events. Both lists stay unique, which is what EventSource requires.
            /// </summary>
            [Event(EventIds.DeleteByNameProviderStart, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Level = EventLevel.Informational, Task = Tasks.DeleteByNameProvider, Opcode = EventOpcode.Start)]
            internal void DeleteByNameProviderStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByNameProviderStart, environmentId, args);
                }
            }

            [Event(EventIds.DeleteByNameProviderInfo, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Level = EventLevel.Error, Task = Tasks.DeleteByNameProvider, Opcode = EventOpcode.Info)]
            internal void DeleteByNameProviderInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByNameProviderInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.DeleteByNameProviderStop, Channel = EventChannel.Debug, Keywords = Keywords.Providers, Task = Tasks.DeleteByNameProvider, Opcode = EventOpcode.Stop)]
            internal void DeleteByNameProviderStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByNameProviderStop, environmentId);
                }
            }

            /// <summary>
            /// The AddProviderInstance trio (ids 40–42, task 16) under the ProviderInstances
            /// keyword (bit 8), reached for ProviderInstance with Add.
            /// </summary>
            [Event(EventIds.AddProviderInstanceStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Informational, Task = Tasks.AddProviderInstance, Opcode = EventOpcode.Start)]
            internal void AddProviderInstanceStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.AddProviderInstanceStart, environmentId, args);
                }
            }

            [Event(EventIds.AddProviderInstanceInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Error, Task = Tasks.AddProviderInstance, Opcode = EventOpcode.Info)]
            internal void AddProviderInstanceInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.AddProviderInstanceInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.AddProviderInstanceStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Task = Tasks.AddProviderInstance, Opcode = EventOpcode.Stop)]
            internal void AddProviderInstanceStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.AddProviderInstanceStop, environmentId);
                }
            }

            /// <summary>
            /// The UpdateProviderInstance trio (ids 43–45, task 17), reached for ProviderInstance
            /// with Update.
            /// </summary>
            [Event(EventIds.UpdateProviderInstanceStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Informational, Task = Tasks.UpdateProviderInstance, Opcode = EventOpcode.Start)]
            internal void UpdateProviderInstanceStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.UpdateProviderInstanceStart, environmentId, args);
                }
            }

            [Event(EventIds.UpdateProviderInstanceInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Error, Task = Tasks.UpdateProviderInstance, Opcode = EventOpcode.Info)]
            internal void UpdateProviderInstanceInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.UpdateProviderInstanceInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.UpdateProviderInstanceStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Task = Tasks.UpdateProviderInstance, Opcode = EventOpcode.Stop)]
            internal void UpdateProviderInstanceStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.UpdateProviderInstanceStop, environmentId);
                }
            }

            /// <summary>
            /// The GetByIdProviderInstance trio (ids 46–48, task 18), reached for ProviderInstance
            /// with GetById.
            /// </summary>
            [Event(EventIds.GetByIdProviderInstanceStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Informational, Task = Tasks.GetByIdProviderInstance, Opcode = EventOpcode.Start)]
            internal void GetByIdProviderInstanceStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByIdProviderInstanceStart, environmentId, args);
                }
            }

            [Event(EventIds.GetByIdProviderInstanceInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Error, Task = Tasks.GetByIdProviderInstance, Opcode = EventOpcode.Info)]
            internal void GetByIdProviderInstanceInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByIdProviderInstanceInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.GetByIdProviderInstanceStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Task = Tasks.GetByIdProviderInstance, Opcode = EventOpcode.Stop)]
            internal void GetByIdProviderInstanceStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByIdProviderInstanceStop, environmentId);
                }
            }

            /// <summary>
            /// The GetByNameProviderInstance trio (ids 49–51, task 19), reached for
            /// ProviderInstance with GetByName.
            /// </summary>
            [Event(EventIds.GetByNameProviderInstanceStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Informational, Task = Tasks.GetByNameProviderInstance, Opcode = EventOpcode.Start)]
            internal void GetByNameProviderInstanceStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByNameProviderInstanceStart, environmentId, args);
                }
            }

            [Event(EventIds.GetByNameProviderInstanceInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Error, Task = Tasks.GetByNameProviderInstance, Opcode = EventOpcode.Info)]
            internal void GetByNameProviderInstanceInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByNameProviderInstanceInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.GetByNameProviderInstanceStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Task = Tasks.GetByNameProviderInstance, Opcode = EventOpcode.Stop)]
            internal void GetByNameProviderInstanceStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByNameProviderInstanceStop, environmentId);
                }
            }

            /// <summary>
            /// The GetByNameAndProviderNameProviderInstance trio (ids 52–54, task 20), reached for
            /// ProviderInstance with GetByNameAndProviderName.
            /// </summary>
            [Event(EventIds.GetByNameAndProviderNameProviderInstanceStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Informational, Task = Tasks.GetByNameAndProviderNameProviderInstance, Opcode = EventOpcode.Start)]
            internal void GetByNameAndProviderNameProviderInstanceStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByNameAndProviderNameProviderInstanceStart, environmentId, args);
                }
            }

            [Event(EventIds.GetByNameAndProviderNameProviderInstanceInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Error, Task = Tasks.GetByNameAndProviderNameProviderInstance, Opcode = EventOpcode.Info)]
            internal void GetByNameAndProviderNameProviderInstanceInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByNameAndProviderNameProviderInstanceInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.GetByNameAndProviderNameProviderInstanceStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Task = Tasks.GetByNameAndProviderNameProviderInstance, Opcode = EventOpcode.Stop)]
            internal void GetByNameAndProviderNameProviderInstanceStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByNameAndProviderNameProviderInstanceStop, environmentId);
                }
            }

            /// <summary>
            /// The ListProviderInstance trio (ids 55–57, task 21), reached for ProviderInstance
            /// with plain List. The filtered List variants write nothing for this object type.
            /// </summary>
            [Event(EventIds.ListProviderInstanceStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Informational, Task = Tasks.ListProviderInstance, Opcode = EventOpcode.Start)]
            internal void ListProviderInstanceStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListProviderInstanceStart, environmentId, args);
                }
            }

            [Event(EventIds.ListProviderInstanceInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Error, Task = Tasks.ListProviderInstance, Opcode = EventOpcode.Info)]
            internal void ListProviderInstanceInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListProviderInstanceInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.ListProviderInstanceStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Task = Tasks.ListProviderInstance, Opcode = EventOpcode.Stop)]
            internal void ListProviderInstanceStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListProviderInstanceStop, environmentId);
                }
            }

            /// <summary>
            /// The DeleteByIdProviderInstance trio (ids 58–60, task 22), reached for
            /// ProviderInstance with DeleteById.
            /// </summary>
            [Event(EventIds.DeleteByIdProviderInstanceStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Informational, Task = Tasks.DeleteByIdProviderInstance, Opcode = EventOpcode.Start)]
            internal void DeleteByIdProviderInstanceStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByIdProviderInstanceStart, environmentId, args);
                }
            }

            [Event(EventIds.DeleteByIdProviderInstanceInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Error, Task = Tasks.DeleteByIdProviderInstance, Opcode = EventOpcode.Info)]
            internal void DeleteByIdProviderInstanceInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByIdProviderInstanceInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.DeleteByIdProviderInstanceStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Task = Tasks.DeleteByIdProviderInstance, Opcode = EventOpcode.Stop)]
            internal void DeleteByIdProviderInstanceStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByIdProviderInstanceStop, environmentId);
                }
            }

            /// <summary>
            /// The DeleteByNameProviderInstance trio (ids 119–121, task 41), reached for
            /// ProviderInstance with DeleteByName.
            /// </summary>
            [Event(EventIds.DeleteByNameProviderInstanceStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Informational, Task = Tasks.DeleteByNameProviderInstance, Opcode = EventOpcode.Start)]
            internal void DeleteByNameProviderInstanceStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByNameProviderInstanceStart, environmentId, args);
                }
            }

            [Event(EventIds.DeleteByNameProviderInstanceInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Level = EventLevel.Error, Task = Tasks.DeleteByNameProviderInstance, Opcode = EventOpcode.Info)]
            internal void DeleteByNameProviderInstanceInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByNameProviderInstanceInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.DeleteByNameProviderInstanceStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstances, Task = Tasks.DeleteByNameProviderInstance, Opcode = EventOpcode.Stop)]
            internal void DeleteByNameProviderInstanceStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByNameProviderInstanceStop, environmentId);
                }
            }

            /// <summary>
            /// The AddProviderInstanceRuntimeConfig trio (ids 61–63, task 23) under the
            /// ProviderInstanceRuntimeConfigs keyword (bit 9), reached for
            /// ProviderInstanceRuntimeConfig with Add.
            /// </summary>
            [Event(EventIds.AddProviderInstanceRuntimeConfigStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Level = EventLevel.Informational, Task = Tasks.AddProviderInstanceRuntimeConfig, Opcode = EventOpcode.Start)]
            internal void AddProviderInstanceRuntimeConfigStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.AddProviderInstanceRuntimeConfigStart, environmentId, args);
                }
            }

            [Event(EventIds.AddProviderInstanceRuntimeConfigInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Level = EventLevel.Error, Task = Tasks.AddProviderInstanceRuntimeConfig, Opcode = EventOpcode.Info)]
            internal void AddProviderInstanceRuntimeConfigInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.AddProviderInstanceRuntimeConfigInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.AddProviderInstanceRuntimeConfigStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Task = Tasks.AddProviderInstanceRuntimeConfig, Opcode = EventOpcode.Stop)]
            internal void AddProviderInstanceRuntimeConfigStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.AddProviderInstanceRuntimeConfigStop, environmentId);
                }
            }

            /// <summary>
            /// The UpdateProviderInstanceRuntimeConfig trio (ids 64–66, task 24), reached for
            /// ProviderInstanceRuntimeConfig with Update.
            /// </summary>
            [Event(EventIds.UpdateProviderInstanceRuntimeConfigStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Level = EventLevel.Informational, Task = Tasks.UpdateProviderInstanceRuntimeConfig, Opcode = EventOpcode.Start)]
            internal void UpdateProviderInstanceRuntimeConfigStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.UpdateProviderInstanceRuntimeConfigStart, environmentId, args);
                }
            }

            [Event(EventIds.UpdateProviderInstanceRuntimeConfigInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Level = EventLevel.Error, Task = Tasks.UpdateProviderInstanceRuntimeConfig, Opcode = EventOpcode.Info)]
            internal void UpdateProviderInstanceRuntimeConfigInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.UpdateProviderInstanceRuntimeConfigInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.UpdateProviderInstanceRuntimeConfigStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Task = Tasks.UpdateProviderInstanceRuntimeConfig, Opcode = EventOpcode.Stop)]
            internal void UpdateProviderInstanceRuntimeConfigStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.UpdateProviderInstanceRuntimeConfigStop, environmentId);
                }
            }

            /// <summary>
            /// The GetByIdProviderInstanceRuntimeConfig trio (ids 67–69, task 25), reached for
            /// ProviderInstanceRuntimeConfig with GetById.
            /// </summary>
            [Event(EventIds.GetByIdProviderInstanceRuntimeConfigStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Level = EventLevel.Informational, Task = Tasks.GetByIdProviderInstanceRuntimeConfig, Opcode = EventOpcode.Start)]
            internal void GetByIdProviderInstanceRuntimeConfigStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByIdProviderInstanceRuntimeConfigStart, environmentId, args);
                }
            }

            [Event(EventIds.GetByIdProviderInstanceRuntimeConfigInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Level = EventLevel.Error, Task = Tasks.GetByIdProviderInstanceRuntimeConfig, Opcode = EventOpcode.Info)]
            internal void GetByIdProviderInstanceRuntimeConfigInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByIdProviderInstanceRuntimeConfigInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.GetByIdProviderInstanceRuntimeConfigStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Task = Tasks.GetByIdProviderInstanceRuntimeConfig, Opcode = EventOpcode.Stop)]
            internal void GetByIdProviderInstanceRuntimeConfigStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByIdProviderInstanceRuntimeConfigStop, environmentId);
                }
            }

            /// <summary>
            /// The GetByKeyProviderInstanceRuntimeConfig trio (ids 70–72, task 26). Runtime config
            /// is the only object type for which GetByKey writes events.
            /// </summary>
            [Event(EventIds.GetByKeyProviderInstanceRuntimeConfigStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Level = EventLevel.Informational, Task = Tasks.GetByKeyProviderInstanceRuntimeConfig, Opcode = EventOpcode.Start)]
            internal void GetByKeyProviderInstanceRuntimeConfigStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByKeyProviderInstanceRuntimeConfigStart, environmentId, args);
                }
            }

            [Event(EventIds.GetByKeyProviderInstanceRuntimeConfigInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Level = EventLevel.Error, Task = Tasks.GetByKeyProviderInstanceRuntimeConfig, Opcode = EventOpcode.Info)]
            internal void GetByKeyProviderInstanceRuntimeConfigInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByKeyProviderInstanceRuntimeConfigInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.GetByKeyProviderInstanceRuntimeConfigStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Task = Tasks.GetByKeyProviderInstanceRuntimeConfig, Opcode = EventOpcode.Stop)]
            internal void GetByKeyProviderInstanceRuntimeConfigStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByKeyProviderInstanceRuntimeConfigStop, environmentId);
                }
            }

            /// <summary>
            /// Despite the plain List name, this trio (ids 73–75, task 27) is written for
            /// ProviderInstanceRuntimeConfig with ListForProviderInstanceId.
            /// </summary>
            [Event(EventIds.ListProviderInstanceRuntimeConfigStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Level = EventLevel.Informational, Task = Tasks.ListProviderInstanceRuntimeConfig, Opcode = EventOpcode.Start)]
            internal void ListProviderInstanceRuntimeConfigStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListProviderInstanceRuntimeConfigStart, environmentId, args);
                }
            }

            [Event(EventIds.ListProviderInstanceRuntimeConfigInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Level = EventLevel.Error, Task = Tasks.ListProviderInstanceRuntimeConfig, Opcode = EventOpcode.Info)]
            internal void ListProviderInstanceRuntimeConfigInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListProviderInstanceRuntimeConfigInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.ListProviderInstanceRuntimeConfigStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Task = Tasks.ListProviderInstanceRuntimeConfig, Opcode = EventOpcode.Stop)]
            internal void ListProviderInstanceRuntimeConfigStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListProviderInstanceRuntimeConfigStop, environmentId);
                }
            }

            /// <summary>
            /// The DeleteByIdProviderInstanceRuntimeConfig trio (ids 76–78, task 28), reached for
            /// ProviderInstanceRuntimeConfig with DeleteById.
            /// </summary>
            [Event(EventIds.DeleteByIdProviderInstanceRuntimeConfigStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Level = EventLevel.Informational, Task = Tasks.DeleteByIdProviderInstanceRuntimeConfig, Opcode = EventOpcode.Start)]
            internal void DeleteByIdProviderInstanceRuntimeConfigStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByIdProviderInstanceRuntimeConfigStart, environmentId, args);
                }
            }

            [Event(EventIds.DeleteByIdProviderInstanceRuntimeConfigInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Level = EventLevel.Error, Task = Tasks.DeleteByIdProviderInstanceRuntimeConfig, Opcode = EventOpcode.Info)]
            internal void DeleteByIdProviderInstanceRuntimeConfigInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByIdProviderInstanceRuntimeConfigInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.DeleteByIdProviderInstanceRuntimeConfigStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Task = Tasks.DeleteByIdProviderInstanceRuntimeConfig, Opcode = EventOpcode.Stop)]
            internal void DeleteByIdProviderInstanceRuntimeConfigStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByIdProviderInstanceRuntimeConfigStop, environmentId);
                }
            }

            /// <summary>
            /// The DeleteForProviderInstanceId trio uses ids 79, 81 and 82 with task 29. It removes
            /// runtime configs by owning instance, and it is the only use of the
            /// DeleteForProviderInstanceId operation.
            /// </summary>
            [Event(EventIds.DeleteForProviderInstanceIdProviderInstanceRuntimeConfigStart, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Level = EventLevel.Informational, Task = Tasks.DeleteForProviderInstanceIdProviderInstanceRuntimeConfig, Opcode = EventOpcode.Start)]
            internal void DeleteForProviderInstanceIdProviderInstanceRuntimeConfigStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteForProviderInstanceIdProviderInstanceRuntimeConfigStart, environmentId, args);
                }
            }

            [Event(EventIds.DeleteForProviderInstanceIdProviderInstanceRuntimeConfigInfo, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Level = EventLevel.Error, Task = Tasks.DeleteForProviderInstanceIdProviderInstanceRuntimeConfig, Opcode = EventOpcode.Info)]
            internal void DeleteForProviderInstanceIdProviderInstanceRuntimeConfigInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteForProviderInstanceIdProviderInstanceRuntimeConfigInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.DeleteForProviderInstanceIdProviderInstanceRuntimeConfigStop, Channel = EventChannel.Debug, Keywords = Keywords.ProviderInstanceRuntimeConfigs, Task = Tasks.DeleteForProviderInstanceIdProviderInstanceRuntimeConfig, Opcode = EventOpcode.Stop)]
            internal void DeleteForProviderInstanceIdProviderInstanceRuntimeConfigStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteForProviderInstanceIdProviderInstanceRuntimeConfigStop, environmentId);
                }
            }

            /// <summary>
            /// The AddRunHistory trio (ids 83–85, task 30) under the RunHistory keyword (bit 10),
            /// reached for RunHistory with Add.
            /// </summary>
            [Event(EventIds.AddRunHistoryStart, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Level = EventLevel.Informational, Task = Tasks.AddRunHistory, Opcode = EventOpcode.Start)]
            internal void AddRunHistoryStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.AddRunHistoryStart, environmentId, args);
                }
            }

            [Event(EventIds.AddRunHistoryInfo, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Level = EventLevel.Error, Task = Tasks.AddRunHistory, Opcode = EventOpcode.Info)]
            internal void AddRunHistoryInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.AddRunHistoryInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.AddRunHistoryStop, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Task = Tasks.AddRunHistory, Opcode = EventOpcode.Stop)]
            internal void AddRunHistoryStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.AddRunHistoryStop, environmentId);
                }
            }

            /// <summary>
            /// The UpdateRunHistory trio (ids 86–88, task 31), reached for RunHistory with Update.
            /// </summary>
            [Event(EventIds.UpdateRunHistoryStart, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Level = EventLevel.Informational, Task = Tasks.UpdateRunHistory, Opcode = EventOpcode.Start)]
            internal void UpdateRunHistoryStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.UpdateRunHistoryStart, environmentId, args);
                }
            }

            [Event(EventIds.UpdateRunHistoryInfo, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Level = EventLevel.Error, Task = Tasks.UpdateRunHistory, Opcode = EventOpcode.Info)]
            internal void UpdateRunHistoryInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.UpdateRunHistoryInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.UpdateRunHistoryStop, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Task = Tasks.UpdateRunHistory, Opcode = EventOpcode.Stop)]
            internal void UpdateRunHistoryStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.UpdateRunHistoryStop, environmentId);
                }
            }

            /// <summary>
            /// The DeleteByIdRunHistory trio (ids 89–91, task 32), reached for RunHistory with
            /// DeleteById.
            /// </summary>
            [Event(EventIds.DeleteByIdRunHistoryStart, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Level = EventLevel.Informational, Task = Tasks.DeleteByIdRunHistory, Opcode = EventOpcode.Start)]
            internal void DeleteByIdRunHistoryStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByIdRunHistoryStart, environmentId, args);
                }
            }

            [Event(EventIds.DeleteByIdRunHistoryInfo, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Level = EventLevel.Error, Task = Tasks.DeleteByIdRunHistory, Opcode = EventOpcode.Info)]
            internal void DeleteByIdRunHistoryInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByIdRunHistoryInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.DeleteByIdRunHistoryStop, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Task = Tasks.DeleteByIdRunHistory, Opcode = EventOpcode.Stop)]
            internal void DeleteByIdRunHistoryStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.DeleteByIdRunHistoryStop, environmentId);
                }
            }

            /// <summary>
            /// The GetByIdRunHistory trio (ids 92–94, task 33), reached for RunHistory with
            /// GetById.
            /// </summary>
            [Event(EventIds.GetByIdRunHistoryStart, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Level = EventLevel.Informational, Task = Tasks.GetByIdRunHistory, Opcode = EventOpcode.Start)]
            internal void GetByIdRunHistoryStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByIdRunHistoryStart, environmentId, args);
                }
            }

            [Event(EventIds.GetByIdRunHistoryInfo, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Level = EventLevel.Error, Task = Tasks.GetByIdRunHistory, Opcode = EventOpcode.Info)]
            internal void GetByIdRunHistoryInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByIdRunHistoryInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.GetByIdRunHistoryStop, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Task = Tasks.GetByIdRunHistory, Opcode = EventOpcode.Stop)]
            internal void GetByIdRunHistoryStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.GetByIdRunHistoryStop, environmentId);
                }
            }

            /// <summary>
            /// The ListByDateRangeRunHistory trio (ids 95–97, task 34). Run history is the only
            /// object type for which ListByDateRange writes events.
            /// </summary>
            [Event(EventIds.ListByDateRangeRunHistoryStart, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Level = EventLevel.Informational, Task = Tasks.ListByDateRangeRunHistory, Opcode = EventOpcode.Start)]
            internal void ListByDateRangeRunHistoryStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListByDateRangeRunHistoryStart, environmentId, args);
                }
            }

            [Event(EventIds.ListByDateRangeRunHistoryInfo, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Level = EventLevel.Error, Task = Tasks.ListByDateRangeRunHistory, Opcode = EventOpcode.Info)]
            internal void ListByDateRangeRunHistoryInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListByDateRangeRunHistoryInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.ListByDateRangeRunHistoryStop, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Task = Tasks.ListByDateRangeRunHistory, Opcode = EventOpcode.Stop)]
            internal void ListByDateRangeRunHistoryStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListByDateRangeRunHistoryStop, environmentId);
                }
            }

            /// <summary>
            /// The ListByStatusRunHistory trio (ids 98–100, task 35), reached for RunHistory with
            /// ListByStatus.
            /// </summary>
            [Event(EventIds.ListByStatusRunHistoryStart, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Level = EventLevel.Informational, Task = Tasks.ListByStatusRunHistory, Opcode = EventOpcode.Start)]
            internal void ListByStatusRunHistoryStart(Guid environmentId, string args)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListByStatusRunHistoryStart, environmentId, args);
                }
            }

            [Event(EventIds.ListByStatusRunHistoryInfo, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Level = EventLevel.Error, Task = Tasks.ListByStatusRunHistory, Opcode = EventOpcode.Info)]
            internal void ListByStatusRunHistoryInfo(Guid environmentId, string exceptionType, string exceptionMessage)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListByStatusRunHistoryInfo, environmentId, exceptionType, exceptionMessage);
                }
            }

            [Event(EventIds.ListByStatusRunHistoryStop, Channel = EventChannel.Debug, Keywords = Keywords.RunHistory, Task = Tasks.ListByStatusRunHistory, Opcode = EventOpcode.Stop)]
            internal void ListByStatusRunHistoryStop(Guid environmentId)
            {
                if (IsEnabled())
                {
                    WriteEvent(EventIds.ListByStatusRunHistoryStop, environmentId);
                }
            }

            #endregion

            /// <summary>
            /// Each keyword is a single bit, so a session enables any set of families by OR-ing
            /// them into its mask, and an event is delivered when its keyword bit is in that mask.
            /// Example: Providers (1 &lt;&lt; 7 = 128) plus RunHistory (1 &lt;&lt; 10 = 1024) gives
            /// mask 1152 (0x480), which enables both families and none of the others.
            /// </summary>
            public static class Keywords
            {
                public const EventKeywords Sync = (EventKeywords)(1L << 2);
                public const EventKeywords Deployment = (EventKeywords)(1L << 2);
                /// <summary>
                /// Bit 3 (value 8) marks CreateSyncInfo and the three Generic events.
                /// </summary>
                public const EventKeywords Diagnostic = (EventKeywords)(1L << 3);
                public const EventKeywords Remove = (EventKeywords)(1L << 4);
                /// <summary>
                /// Bit 5 (value 32) marks the Start, Sync, Loop and Initialize events, none of
                /// which are on the Debug channel.
                /// </summary>
                public const EventKeywords ETL = (EventKeywords)(1L << 5);
                /// <summary>
                /// Bit 6 (value 64) covers the identity-related and validation events, as listed at
                /// ProcessAsyncInfo.
                /// </summary>
                public const EventKeywords Identities = (EventKeywords)(1L << 6);
                public const EventKeywords Providers = (EventKeywords)(1L << 7);
                public const EventKeywords ProviderInstances = (EventKeywords)(1L << 8);
                public const EventKeywords ProviderInstanceRuntimeConfigs = (EventKeywords)(1L << 9);
                public const EventKeywords RunHistory = (EventKeywords)(1L << 10);
                public const EventKeywords Membership = (EventKeywords)(1L << 11);
                /// <summary>
                /// Bit 12 (value 4096) is the highest keyword in use. A new family would take bit
                /// 13 or above.
                /// </summary>
                public const EventKeywords ProviderObjects = (EventKeywords)(1L << 12);
            }

            /// <summary>
            /// A task number groups one event family. Events sharing a task with the Start and Stop
            /// opcodes form one activity for trace tools, and the Info events of that task attach
            /// to it. Values must be distinct. SaveMembership holds 44, the highest in use, so a
            /// new task takes 45 or above.
            /// </summary>
            public static class Tasks
            {
                public const EventTask ProcessAsync = (EventTask)1;
                public const EventTask UpgradeDatabase = (EventTask)2;
                /// <summary>
                /// Task 3 is used only by CreateSyncInfo, which has no Start or Stop event.
                /// </summary>
                public const EventTask CreateSync = (EventTask)3;
                public const EventTask Initialize = (EventTask)4;
                public const EventTask Start = (EventTask)5;
                public const EventTask Sync = (EventTask)6;
                public const EventTask Loop = (EventTask)7;
                public const EventTask RemoveAsync = (EventTask)8;
                public const EventTask GetIdentities = (EventTask)9;
                public const EventTask AddProvider = (EventTask)10;
                public const EventTask UpdateProvider = (EventTask)11;
                public const EventTask GetByIdProvider = (EventTask)12;
                public const EventTask GetByNameAndTypeProvider = (EventTask)13;
                public const EventTask ListProvider = (EventTask)14;
                public const EventTask DeleteByIdProvider = (EventTask)15;
                public const EventTask AddProviderInstance = (EventTask)16;
                public const EventTask UpdateProviderInstance = (EventTask)17;
                public const EventTask GetByIdProviderInstance = (EventTask)18;
                public const EventTask GetByNameProviderInstance = (EventTask)19;
                public const EventTask GetByNameAndProviderNameProviderInstance = (EventTask)20;
                public const EventTask ListProviderInstance = (EventTask)21;
                public const EventTask DeleteByIdProviderInstance = (EventTask)22;
                public const EventTask AddProviderInstanceRuntimeConfig = (EventTask)23;
                public const EventTask UpdateProviderInstanceRuntimeConfig = (EventTask)24;
                public const EventTask GetByIdProviderInstanceRuntimeConfig = (EventTask)25;
                public const EventTask GetByKeyProviderInstanceRuntimeConfig = (EventTask)26;
                public const EventTask ListProviderInstanceRuntimeConfig = (EventTask)27;
                public const EventTask DeleteByIdProviderInstanceRuntimeConfig = (EventTask)28;
                public const EventTask DeleteForProviderInstanceIdProviderInstanceRuntimeConfig = (EventTask)29;
                public const EventTask AddRunHistory = (EventTask)30;
                public const EventTask UpdateRunHistory = (EventTask)31;
                public const EventTask DeleteByIdRunHistory = (EventTask)32;
                public const EventTask GetByIdRunHistory = (EventTask)33;
                public const EventTask ListByDateRangeRunHistory = (EventTask)34;
                public const EventTask ListByStatusRunHistory = (EventTask)35;
                public const EventTask SaveIdentities = (EventTask)36;
                public const EventTask Validation = (EventTask)37;
                public const EventTask GetMembership = (EventTask)38;
                public const EventTask SaveMembership = (EventTask)44;
                public const EventTask ListProviderObject = (EventTask)39;
                public const EventTask DeleteByNameProvider = (EventTask)40;
                public const EventTask DeleteByNameProviderInstance = (EventTask)41;
                /// <summary>
                /// Task 42 groups GenericInfo, GenericWarning and GenericError, which take the
                /// place of dedicated tasks for unmapped operations.
                /// </summary>
                public const EventTask Generic = (EventTask)42;
                public const EventTask ProcessSyncStateAsync = (EventTask)43;
            }

            /// <summary>
            /// Each id is what its event method passes to WriteEvent and must equal the Event
            /// attribute on that method. Each value must also be unique within the source. The
            /// highest id in use is 127 (GenericError), so a new event takes 128 or above.
            /// </summary>
            public static class EventIds
            {
                /// <summary>
                /// Id for ProcessAsyncInfo event.
                /// </summary>
                public const int ProcessAsyncInfo = 1;

                /// <summary>
                /// Id for CreateSyncInfo event.
                /// </summary>
                public const int CreateSyncInfo = 2;

                /// <summary>
                /// Id for ProcessAsyncStart event.
                /// </summary>
                public const int ProcessAsyncStart = 3;

                /// <summary>
                /// Id for ProcessAsyncStop event.
                /// </summary>
                public const int ProcessAsyncStop = 4;

                /// <summary>
                /// Id for StartStart event.
                /// </summary>
                public const int StartStart = 5;

                /// <summary>
                /// Id for StartInfo event.
                /// </summary>
                public const int StartInfo = 6;

                /// <summary>
                /// Id for StartStop event.
                /// </summary>
                public const int StartStop = 7;

                /// <summary>
                /// Id for SyncStart event.
                /// </summary>
                public const int SyncStart = 8;

                /// <summary>
                /// Id for SyncStop event.
                /// </summary>
                public const int SyncStop = 9;

                /// <summary>
                /// Id for SyncInfo event.
                /// </summary>
                public const int SyncInfo = 10;

                /// <summary>
                /// Id for LoopStart event.
                /// </summary>
                public const int LoopStart = 11;

                /// <summary>
                /// Id for LoopStop event.
                /// </summary>
                public const int LoopStop = 12;

                /// <summary>
                /// Id for LoopInfo event.
                /// </summary>
                public const int LoopInfo = 13;

                /// <summary>
                /// Id for InitializeStart event.
                /// </summary>
                public const int InitializeStart = 14;

                /// <summary>
                /// Id for InitializeStop event.
                /// </summary>
                public const int InitializeStop = 15;

                /// <summary>
                /// Id for RemoveAsyncStart event.
                /// </summary>
                public const int RemoveAsyncStart = 16;

                /// <summary>
                /// Id for RemoveAsyncInfo event.
                /// </summary>
                public const int RemoveAsyncInfo = 17;

                /// <summary>
                /// Id for RemoveAsyncStop event.
                /// </summary>
                public const int RemoveAsyncStop = 18;

                /// <summary>
                /// Id for GetIdentitiesStart event.
                /// </summary>
                public const int GetIdentitiesStart = 19;

                /// <summary>
                /// Id for GetIdentitiesInfo event.
                /// </summary>
                public const int GetIdentitiesInfo = 20;

                /// <summary>
                /// Id for GetIdentitiesStop event.
                /// </summary>
                public const int GetIdentitiesStop = 21;

                /// <summary>
                /// Id for AddProviderStart event.
                /// </summary>
                public const int AddProviderStart = 22;

                /// <summary>
                /// Id for AddProviderInfo event.
                /// </summary>
                public const int AddProviderInfo = 23;

                /// <summary>
                /// Id for AddProviderStop event.
                /// </summary>
                public const int AddProviderStop = 24;

                /// <summary>
                /// Id for UpdateProviderStart event.
                /// </summary>
                public const int UpdateProviderStart = 25;

                /// <summary>
                /// Id for UpdateProviderInfo event.
                /// </summary>
                public const int UpdateProviderInfo = 26;

                /// <summary>
                /// Id for UpdateProviderStop event.
                /// </summary>
                public const int UpdateProviderStop = 27;

                /// <summary>
                /// Id for GetByIdProviderStart event.
                /// </summary>
                public const int GetByIdProviderStart = 28;

                /// <summary>
                /// Id for GetByIdProviderInfo event.
                /// </summary>
                public const int GetByIdProviderInfo = 29;

                /// <summary>
                /// Id for GetByIdProviderStop event.
                /// </summary>
                public const int GetByIdProviderStop = 30;

                /// <summary>
                /// Id for GetByNameAndTypeProviderStart event.
                /// </summary>
                public const int GetByNameAndTypeProviderStart = 31;

                /// <summary>
                /// Id for GetByNameAndTypeProviderInfo event.
                /// </summary>
                public const int GetByNameAndTypeProviderInfo = 32;

                /// <summary>
                /// Id for GetByNameAndTypeProviderStop event.
                /// </summary>
                public const int GetByNameAndTypeProviderStop = 33;

                /// <summary>
                /// Id for ListProviderStart event.
                /// </summary>
                public const int ListProviderStart = 34;

                /// <summary>
                /// Id for ListProviderInfo event.
                /// </summary>
                public const int ListProviderInfo = 35;

                /// <summary>
                /// Id for ListProviderStop event.
                /// </summary>
                public const int ListProviderStop = 36;

                /// <summary>
                /// Id for DeleteByIdProviderStart event.
                /// </summary>
                public const int DeleteByIdProviderStart = 37;

                /// <summary>
                /// Id for DeleteByIdProviderInfo event.
                /// </summary>
                public const int DeleteByIdProviderInfo = 38;

                /// <summary>
                /// Id for DeleteByIdProviderStop event.
                /// </summary>
                public const int DeleteByIdProviderStop = 39;

                /// <summary>
                /// Id for AddProviderInstanceStart event.
                /// </summary>
                public const int AddProviderInstanceStart = 40;

                /// <summary>
                /// Id for AddProviderInstanceInfo event.
                /// </summary>
                public const int AddProviderInstanceInfo = 41;

                /// <summary>
                /// Id for AddProviderInstanceStop event.
                /// </summary>
                public const int AddProviderInstanceStop = 42;

                /// <summary>
                /// Id for UpdateProviderInstanceStart event.
                /// </summary>
                public const int UpdateProviderInstanceStart = 43;

                /// <summary>
                /// Id for UpdateProviderInstanceInfo event.
                /// </summary>
                public const int UpdateProviderInstanceInfo = 44;

                /// <summary>
                /// Id for UpdateProviderInstanceStop event.
                /// </summary>
                public const int UpdateProviderInstanceStop = 45;

                /// <summary>
                /// Id for GetByIdProviderInstanceStart event.
                /// </summary>
                public const int GetByIdProviderInstanceStart = 46;

                /// <summary>
                /// Id for GetByIdProviderInstanceInfo event.
                /// </summary>
                public const int GetByIdProviderInstanceInfo = 47;

                /// <summary>
                /// Id for GetByIdProviderInstanceStop event.
                /// </summary>
                public const int GetByIdProviderInstanceStop = 48;

                /// <summary>
                /// Id for GetByNameProviderInstanceStart event.
                /// </summary>
                public const int GetByNameProviderInstanceStart = 49;

                /// <summary>
                /// Id for GetByNameProviderInstanceInfo event.
                /// </summary>
                public const int GetByNameProviderInstanceInfo = 50;

                /// <summary>
                /// Id for GetByNameProviderInstanceStop event.
                /// </summary>
                public const int GetByNameProviderInstanceStop = 51;

                /// <summary>
                /// Id for GetByNameAndProviderNameProviderInstanceStart event.
                /// </summary>
                public const int GetByNameAndProviderNameProviderInstanceStart = 52;

                /// <summary>
                /// Id for GetByNameAndProviderNameProviderInstanceInfo event.
                /// </summary>
                public const int GetByNameAndProviderNameProviderInstanceInfo = 53;

                /// <summary>
                /// Id for GetByNameAndProviderNameProviderInstanceStop event.
                /// </summary>
                public const int GetByNameAndProviderNameProviderInstanceStop = 54;

                /// <summary>
                /// Id for ListProviderInstanceStart event.
                /// </summary>
                public const int ListProviderInstanceStart = 55;

                /// <summary>
                /// Id for ListProviderInstanceInfo event.
                /// </summary>
                public const int ListProviderInstanceInfo = 56;

                /// <summary>
                /// Id for ListProviderInstanceStop event.
                /// </summary>
                public const int ListProviderInstanceStop = 57;

                /// <summary>
                /// Id for DeleteByIdProviderInstanceStart event.
                /// </summary>
                public const int DeleteByIdProviderInstanceStart = 58;

                /// <summary>
                /// Id for DeleteByIdProviderInstanceInfo event.
                /// </summary>
                public const int DeleteByIdProviderInstanceInfo = 59;

                /// <summary>
                /// Id for DeleteByIdProviderInstanceStop event.
                /// </summary>
                public const int DeleteByIdProviderInstanceStop = 60;

                /// <summary>
                /// Id for AddProviderInstanceRuntimeConfigStart event.
                /// </summary>
                public const int AddProviderInstanceRuntimeConfigStart = 61;

                /// <summary>
                /// Id for AddProviderInstanceRuntimeConfigInfo event.
                /// </summary>
                public const int AddProviderInstanceRuntimeConfigInfo = 62;

                /// <summary>
                /// Id for AddProviderInstanceRuntimeConfigStop event.
                /// </summary>
                public const int AddProviderInstanceRuntimeConfigStop = 63;

                /// <summary>
                /// Id for UpdateProviderInstanceRuntimeConfigStart event.
                /// </summary>
                public const int UpdateProviderInstanceRuntimeConfigStart = 64;

                /// <summary>
                /// Id for UpdateProviderInstanceRuntimeConfigInfo event.
                /// </summary>
                public const int UpdateProviderInstanceRuntimeConfigInfo = 65;

                /// <summary>
                /// Id for UpdateProviderInstanceRuntimeConfigStop event.
                /// </summary>
                public const int UpdateProviderInstanceRuntimeConfigStop = 66;

                /// <summary>
                /// Id for GetByIdProviderInstanceRuntimeConfigStart event.
                /// </summary>
                public const int GetByIdProviderInstanceRuntimeConfigStart = 67;

                /// <summary>
                /// Id for GetByIdProviderInstanceRuntimeConfigInfo event.
                /// </summary>
                public const int GetByIdProviderInstanceRuntimeConfigInfo = 68;

                /// <summary>
                /// Id for GetByIdProviderInstanceRuntimeConfigStop event.
                /// </summary>
                public const int GetByIdProviderInstanceRuntimeConfigStop = 69;

                /// <summary>
                /// Id for GetByKeyProviderInstanceRuntimeConfigStart event.
                /// </summary>
                public const int GetByKeyProviderInstanceRuntimeConfigStart = 70;

                /// <summary>
                /// Id for GetByKeyProviderInstanceRuntimeConfigInfo event.
                /// </summary>
                public const int GetByKeyProviderInstanceRuntimeConfigInfo = 71;

                /// <summary>
                /// Id for GetByKeyProviderInstanceRuntimeConfigStop event.
                /// </summary>
                public const int GetByKeyProviderInstanceRuntimeConfigStop = 72;

                /// <summary>
                /// Id for ListProviderInstanceRuntimeConfigStart event.
                /// </summary>
                public const int ListProviderInstanceRuntimeConfigStart = 73;

                /// <summary>
                /// Id for ListProviderInstanceRuntimeConfigInfo event.
                /// </summary>
                public const int ListProviderInstanceRuntimeConfigInfo = 74;

                /// <summary>
                /// Id for ListProviderInstanceRuntimeConfigStop event.
                /// </summary>
                public const int ListProviderInstanceRuntimeConfigStop = 75;

                /// <summary>
                /// Id for DeleteByIdProviderInstanceRuntimeConfigStart event.
                /// </summary>
                public const int DeleteByIdProviderInstanceRuntimeConfigStart = 76;

                /// <summary>
                /// Id for DeleteByIdProviderInstanceRuntimeConfigInfo event.
                /// </summary>
                public const int DeleteByIdProviderInstanceRuntimeConfigInfo = 77;

                /// <summary>
                /// Id for DeleteByIdProviderInstanceRuntimeConfigStop event.
                /// </summary>
                public const int DeleteByIdProviderInstanceRuntimeConfigStop = 78;

                /// <summary>
                /// Id for DeleteForProviderInstanceIdProviderInstanceRuntimeConfigStart event.
                /// </summary>
                public const int DeleteForProviderInstanceIdProviderInstanceRuntimeConfigStart = 79;

                /// <summary>
                /// Id for DeleteForProviderInstanceIdProviderInstanceRuntimeConfigInfo event.
                /// </summary>
                public const int DeleteForProviderInstanceIdProviderInstanceRuntimeConfigInfo = 81;

                /// <summary>
                /// Id for DeleteForProviderInstanceIdProviderInstanceRuntimeConfigStop event.
                /// </summary>
                public const int DeleteForProviderInstanceIdProviderInstanceRuntimeConfigStop = 82;

                /// <summary>
                /// Id for AddRunHistoryStart event.
                /// </summary>
                public const int AddRunHistoryStart = 83;

                /// <summary>
                /// Id for AddRunHistoryInfo event.
                /// </summary>
                public const int AddRunHistoryInfo = 84;

                /// <summary>
                /// Id for AddRunHistoryStop event.
                /// </summary>
                public const int AddRunHistoryStop = 85;

                /// <summary>
                /// Id for UpdateRunHistoryStart event.
                /// </summary>
                public const int UpdateRunHistoryStart = 86;

                /// <summary>
                /// Id for UpdateRunHistoryInfo event.
                /// </summary>
                public const int UpdateRunHistoryInfo = 87;

                /// <summary>
                /// Id for UpdateRunHistoryStop event.
                /// </summary>
                public const int UpdateRunHistoryStop = 88;

                /// <summary>
                /// Id for DeleteByIdRunHistoryStart event.
                /// </summary>
                public const int DeleteByIdRunHistoryStart = 89;

                /// <summary>
                /// Id for DeleteByIdRunHistoryInfo event.
                /// </summary>
                public const int DeleteByIdRunHistoryInfo = 90;

                /// <summary>
                /// Id for DeleteByIdRunHistoryStop event.
                /// </summary>
                public const int DeleteByIdRunHistoryStop = 91;

                /// <summary>
                /// Id for GetByIdRunHistoryStart event.
                /// </summary>
                public const int GetByIdRunHistoryStart = 92;

                /// <summary>
                /// Id for GetByIdRunHistoryInfo event.
                /// </summary>
                public const int GetByIdRunHistoryInfo = 93;

                /// <summary>
                /// Id for GetByIdRunHistoryStop event.
                /// </summary>
                public const int GetByIdRunHistoryStop = 94;

                /// <summary>
                /// Id for ListByDateRangeRunHistoryStart event.
                /// </summary>
                public const int ListByDateRangeRunHistoryStart = 95;

                /// <summary>
                /// Id for ListByDateRangeRunHistoryInfo event.
                /// </summary>
                public const int ListByDateRangeRunHistoryInfo = 96;

                /// <summary>
                /// Id for ListByDateRangeRunHistoryStop event.
                /// </summary>
                public const int ListByDateRangeRunHistoryStop = 97;

                /// <summary>
                /// Id for ListByStatusRunHistoryStart event.
                /// </summary>
                public const int ListByStatusRunHistoryStart = 98;

                /// <summary>
                /// Id for ListByStatusRunHistoryInfo event.
                /// </summary>
                public const int ListByStatusRunHistoryInfo = 99;

                /// <summary>
                /// Id for ListByStatusRunHistoryStop event.
                /// </summary>
                public const int ListByStatusRunHistoryStop = 100;

                /// <summary>
                /// Id for SaveIdentitiesStart event.
                /// </summary>
                public const int SaveIdentitiesStart = 101;

                /// <summary>
                /// Id for SaveIdentitiesInfo event.
                /// </summary>
                public const int SaveIdentitiesInfo = 102;

                /// <summary>
                /// Id for SaveIdentitiesStop event.
                /// </summary>
                public const int SaveIdentitiesStop = 103;

                /// <summary>
                /// Id for ValidationStart event.
                /// </summary>
                public const int ValidationStart = 104;

                /// <summary>
                /// Id for ValidationStop event.
                /// </summary>
                public const int ValidationStop = 105;

                /// <summary>
                /// Id for ValidationInfo event.
                /// </summary>
                public const int ValidationInfo = 106;

                /// <summary>
                /// Id for GetMembershipStart event.
                /// </summary>
                public const int GetMembershipStart = 107;

                /// <summary>
                /// Id for GetMembershipInfo event.
                /// </summary>
                public const int GetMembershipInfo = 108;

                /// <summary>
                /// Id for GetMembershipStop event.
                /// </summary>
                public const int GetMembershipStop = 109;

                /// <summary>
                /// Id for SaveMembershipStart event.
                /// </summary>
                public const int SaveMembershipStart = 110;

                /// <summary>
                /// Id for SaveMembershipInfo event.
                /// </summary>
                public const int SaveMembershipInfo = 111;

                /// <summary>
                /// Id for SaveMembershipStop event.
                /// </summary>
                public const int SaveMembershipStop = 112;

                /// <summary>
                /// Id for ListProviderObjectStart event.
                /// </summary>
                public const int ListProviderObjectStart = 113;

                /// <summary>
                /// Id for ListProviderObjectInfo event.
                /// </summary>
                public const int ListProviderObjectInfo = 114;

                /// <summary>
                /// Id for ListProviderObjectStop event.
                /// </summary>
                public const int ListProviderObjectStop = 115;

                /// <summary>
                /// Id for DeleteByNameProviderStart event.
                /// </summary>
                public const int DeleteByNameProviderStart = 116;

                /// <summary>
                /// Id for DeleteByNameProviderInfo event.
                /// </summary>
                public const int DeleteByNameProviderInfo = 117;

                /// <summary>
                /// Id for DeleteByNameProviderStop event.
                /// </summary>
                public const int DeleteByNameProviderStop = 118;

                /// <summary>
                /// Id for DeleteByNameProviderInstanceStart event.
                /// </summary>
                public const int DeleteByNameProviderInstanceStart = 119;

                /// <summary>
                /// Id for DeleteByNameProviderInstanceInfo event.
                /// </summary>
                public const int DeleteByNameProviderInstanceInfo = 120;

                /// <summary>
                /// Id for DeleteByNameProviderInstanceStop event.
                /// </summary>
                public const int DeleteByNameProviderInstanceStop = 121;

                /// <summary>
                /// Id for GenericInfo event.
                /// </summary>
                public const int GenericInfo = 122;

                /// <summary>
                /// Id for ProcessSyncStateAsyncStart event.
                /// </summary>
                public const int ProcessSyncStateAsyncStart = 123;

                /// <summary>
                /// Id for ProcessSyncStateAsyncStop event.
                /// </summary>
                public const int ProcessSyncStateAsyncStop = 124;

                /// <summary>
                /// Id for ProcessSyncStateAsyncInfo event.
                /// </summary>
                public const int ProcessSyncStateAsyncInfo = 125;

                /// <summary>
                /// Id for GenericWarning event.
                /// </summary>
                public const int GenericWarning = 126;

                /// <summary>
                /// Id for GenericError event.
                /// </summary>
                public const int GenericError = 127;
            }
        }

        /// <summary>
        /// The object kinds the Generic* methods route on. Provider, ProviderInstance,
        /// ProviderObject, ProviderInstanceRuntimeConfig, RunHistory, Identities and Membership
        /// have dedicated branches. The names appear in the generic-event labels through ToString,
        /// so renaming a member changes the logged text.
        /// </summary>
        public enum GenericObjectType
        {
            Provider,
            ProviderInstance,
            ProviderObject,
            ProviderInstanceRuntimeConfig,
            RunHistory,
            /// <summary>
            /// Has no branch in the Generic* switches, so its operations are logged only through
            /// the GenericInfo and GenericError events.
            /// </summary>
            ProviderType,
            Identities,
            Membership,
            /// <summary>
            /// Like ProviderType, this reaches the default branches and is logged through the
            /// generic events.
            /// </summary>
            SecurityLabel,
            /// <summary>
            /// Handled by the default branches, with the operation name appearing only in the label
            /// text.
            /// </summary>
            ResourceOperationLog,
            /// <summary>
            /// Handled by the default branches, like the other object types that have no dedicated
            /// events.
            /// </summary>
            EnableSyncStatus
        }

        /// <summary>
        /// The operation kinds paired with an object type. Which pairs produce a dedicated event is
        /// decided by the inner switches, and a pair with no case there writes nothing.
        /// </summary>
        public enum GenericOperationType
        {
            Add,
            Update,
            GetById,
            GetByName,
            GetByNameAndType,
            GetByNameAndProviderName,
            /// <summary>
            /// Writes events only for ProviderInstanceRuntimeConfig. The Provider and
            /// ProviderInstance branches have explicit empty cases for it.
            /// </summary>
            GetByKey,
            List,
            /// <summary>
            /// Writes events only for runtime configs, through the
            /// ListProviderInstanceRuntimeConfig event family.
            /// </summary>
            ListForProviderInstanceId,
            /// <summary>
            /// Writes events only for ProviderObject. ProviderInstance lists it as an empty case.
            /// </summary>
            ListForProviderTypeId,
            ListByDateRange,
            ListByStatus,
            DeleteById,
            DeleteByName,
            /// <summary>
            /// Used only with ProviderInstanceRuntimeConfig, where it has its own task and events.
            /// </summary>
            DeleteForProviderInstanceId,
            /// <summary>
            /// Together with Get and Save, this is mapped only under Identities and Membership.
            /// Remove is only under Identities, through the RemoveAsync events.
            /// </summary>
            Remove,
            Get,
            /// <summary>
            /// Save start events for Identities and Membership carry only the environment id, so
            /// any args passed with Save are not logged.
            /// </summary>
            Save
        }
    }
}
