/*
 * Exposes the sync service's run history as a SmartObject service object with two list methods,
 * one filtered by a date range and one by run status. DescribeSchema registers the properties and
 * method signatures on a service instance. At run time, Execute maps the incoming method name onto
 * RunHistoryMethods and calls the matching list method. Each list method reads its inputs through
 * the Get helpers, queries _service.SyncService, and adds one row per non-null entry to the table
 * handed to it by ExecuteMethod. The names in PropertyNames tie the schema, the input reads and
 * the output columns together, so they must stay in step.
 */
namespace SourceCode.SmartObjects.Services.Sync.ServiceObjects
{
    using System;
    using System.Data;
    using System.Linq;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using SourceCode.Sync;
    using SourceCode.Sync.Enums;
    using SourceCode.Sync.Interfaces;

    /// <summary>
    /// Provides Method access to the run history entries of the <see cref="ISyncService"/> interface,
    /// listed by date range or by run status.
    /// </summary>
    internal class RunHistory : BaseServiceObject
    {
        /// <summary>
        /// Method names that Execute accepts, matched against the incoming name without regard to
        /// case. Only GetRunHistoryEntriesByDateRange and GetRunHistoryEntriesByStatus are declared
        /// in DescribeSchema and dispatched. Any other member parses but then throws
        /// NotImplementedException in Execute. The declared order also fixes the numeric values, so
        /// a numeric method string such as "6" selects GetRunHistoryEntriesByStatus.
        /// </summary>
        internal enum RunHistoryMethods
        {
            AddRunHistoryEntry,
            UpdateRunHistoryEntry,
            DeleteRunHistoryEntry,
            GetRunHistoryEntry,
            GetRunHistoryEntries,
            GetRunHistoryEntriesByDateRange,
            GetRunHistoryEntriesByStatus
        }

        /// <summary>
        /// Property names shared by the schema, the input reads and the output columns. Renaming
        /// one changes it in all three places at once.
        /// </summary>
        internal static class PropertyNames
        {
            #region Input Properties

            /// <summary>
            /// ProviderInstanceName and ProviderName are inputs only: both list methods take them,
            /// but neither method returns them.
            /// </summary>
            public const string ProviderInstanceName = "ProviderInstanceName";

            public const string ProviderName = "ProviderName";

            #endregion

            #region Properties

            /// <summary>
            /// Run History Entry Identifier
            /// </summary>
            public const string RunHistoryEntryId = "RunHistoryEntryId";

            /// <summary>
            /// The internal system assigned integer value that identifies this instance
            /// </summary>
            public const string ProviderInstanceId = "ProviderInstanceId";

            /// <summary>
            /// The date and time the synchronization has started.
            /// </summary>
            public const string SyncStart = "SyncStart";

            /// <summary>
            /// The date and time the synchronization has first completed.  
            /// The completion indicates the end of the first phase, not the entire sync.
            /// </summary>
            public const string SyncEnd = "SyncEnd";

            /// <summary>
            /// The granular status of the RunHistory entry.
            /// </summary>
            public const string RunStatus = "RunStatus";

            /// <summary>
            /// Identities are new or updated entities as they are read from a provider
            /// and the data written into the data store.
            /// </summary>
            public const string IdentityCount = "IdentityCount";

            /// <summary>
            /// Links are properties that reference another entity and are written into the
            /// data store.  Disconnecting and removing links are a part of the total count.
            /// </summary>
            public const string LinkCount = "LinkCount";

            /// <summary>
            /// Properties that are new or have had their values updated.  This is the total number of 
            /// properties related to the identity.
            /// </summary>
            public const string PropertyCount = "PropertyCount";

            /// <summary>
            /// A string value that has extra information to supplement the sync run.
            /// </summary>
            public const string AdditionalInfo = "AdditionalInfo";

            #endregion
        }

        /// <summary>
        /// Schema version, written onto the service object as the string "1" in DescribeSchema.
        /// </summary>
        private const int Version = 1;

        /// <summary>
        /// Hands the sync service to the base class; the list methods and InstanceServiceObject
        /// then reach it through _service.
        /// </summary>
        public RunHistory(Sync.Service service) : base(service)
        {
        }

        /// <summary>
        /// Registers the run history service object on the given service instance. It declares each
        /// property with its type, then both list methods with their inputs and returns, then
        /// stamps the version and creates the object. serviceFolders is only null-checked here.
        /// </summary>
        public static void DescribeSchema(ServiceInstance service, ServiceFolders serviceFolders)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            if (serviceFolders == null)
            {
                throw new ArgumentNullException(nameof(serviceFolders));
            }

            // Name is passed to the builder here and is also the key InstanceServiceObject uses to
            // find the object again.
            var serviceObjectBuilder =
                new ServiceObjectBuilder<RunHistoryMethods>(Name,
                                                    Sync.Properties.Resources.RunHistoryDisplayName,
                                                    Sync.Properties.Resources.RunHistoryDescription);

            serviceObjectBuilder.WithServiceType("SyncService");
            serviceObjectBuilder.WithProperty(PropertyNames.RunHistoryEntryId, SoType.Number);
            serviceObjectBuilder.WithProperty(PropertyNames.ProviderInstanceId, SoType.Number);
            serviceObjectBuilder.WithProperty(PropertyNames.ProviderInstanceName, SoType.Text);
            serviceObjectBuilder.WithProperty(PropertyNames.ProviderName, SoType.Text);
            serviceObjectBuilder.WithProperty(PropertyNames.RunStatus, SoType.Text);
            serviceObjectBuilder.WithProperty(PropertyNames.SyncStart, SoType.DateTime);
            serviceObjectBuilder.WithProperty(PropertyNames.SyncEnd, SoType.DateTime);
            serviceObjectBuilder.WithProperty(PropertyNames.IdentityCount, SoType.Number);
            serviceObjectBuilder.WithProperty(PropertyNames.LinkCount, SoType.Number);
            serviceObjectBuilder.WithProperty(PropertyNames.PropertyCount, SoType.Number);
            serviceObjectBuilder.WithProperty(PropertyNames.AdditionalInfo, SoType.Text);

            // In both methods, ProviderInstanceName is the only input passed false. At run time a
            // blank value for it becomes an empty string, while a blank ProviderName throws.
            // Neither method lists the two provider name inputs among its returns.
            serviceObjectBuilder.WithMethodBuilder(RunHistoryMethods.GetRunHistoryEntriesByDateRange,
                                                   MethodType.List)
                .WithInput(true, PropertyNames.ProviderName)
                .WithInput(false, PropertyNames.ProviderInstanceName)
                .WithInput(true, PropertyNames.SyncStart)
                .WithInput(true, PropertyNames.SyncEnd)
                .WithReturn(PropertyNames.RunHistoryEntryId)
                .WithReturn(PropertyNames.ProviderInstanceId)
                .WithReturn(PropertyNames.RunStatus)
                .WithReturn(PropertyNames.SyncStart)
                .WithReturn(PropertyNames.SyncEnd)
                .WithReturn(PropertyNames.IdentityCount)
                .WithReturn(PropertyNames.LinkCount)
                .WithReturn(PropertyNames.PropertyCount)
                .WithReturn(PropertyNames.AdditionalInfo)
            .EndMethod()
            .WithMethodBuilder(RunHistoryMethods.GetRunHistoryEntriesByStatus,
                               MethodType.List)
                .WithInput(true, PropertyNames.ProviderName)
                .WithInput(false, PropertyNames.ProviderInstanceName)
                .WithInput(true, PropertyNames.RunStatus)
                .WithReturn(PropertyNames.RunHistoryEntryId)
                .WithReturn(PropertyNames.ProviderInstanceId)
                .WithReturn(PropertyNames.RunStatus)
                .WithReturn(PropertyNames.SyncStart)
                .WithReturn(PropertyNames.SyncEnd)
                .WithReturn(PropertyNames.IdentityCount)
                .WithReturn(PropertyNames.LinkCount)
                .WithReturn(PropertyNames.PropertyCount)
                .WithReturn(PropertyNames.AdditionalInfo)
            .EndMethod();

            serviceObjectBuilder.Service.Version = Version.ToString();
            service.ServiceObjects.Create(serviceObjectBuilder.Service);
        }

        /// <summary>
        /// Dispatches a named method. A null or empty name throws ArgumentNullException. A name
        /// that does not parse into RunHistoryMethods throws NotImplementedException, with the
        /// method name in the message.
        /// </summary>
        public override void Execute(string method)
        {
            if (String.IsNullOrEmpty(method))
            {
                throw new ArgumentNullException(nameof(method));
            }

            RunHistoryMethods providerMethod;
            // TryParse ignores case, so "getrunhistoryentriesbystatus" matches. It also accepts
            // numeric strings: "99" parses to an undefined value and reaches the default branch
            // below.
            if (!Enum.TryParse(method, true, out providerMethod))
            {
                throw new NotImplementedException(String.Format(Sync.Properties.Resources.ServiceObjectMethodNotImplemented, method, "com_K2_System_Sync_Provider"));
            }

            switch (providerMethod)
            {
                case RunHistoryMethods.GetRunHistoryEntriesByDateRange:
                    GetRunHistoryEntriesByDateRange();
                    break;
                case RunHistoryMethods.GetRunHistoryEntriesByStatus:
                    GetRunHistoryEntriesByStatus();
                    break;
                // Enum members with no handler here, and undefined numeric values, end up here.
                default:
                    throw new NotImplementedException(method);
            }
        }

        /// <summary>
        /// Lists run history entries for a provider between two sync times. ProviderName is
        /// required and ProviderInstanceName is optional. SyncStart and SyncEnd are both read as
        /// DateTimeOffset and passed on unchanged.
        /// </summary>
        internal void GetRunHistoryEntriesByDateRange()
        {
            ExecuteMethod((returnValues) =>
                {
                    string providerName = GetProviderName();
                    // Whitespace counts as missing, so " " throws just as null does. The check
                    // runs inside the lambda given to ExecuteMethod.
                    if (String.IsNullOrWhiteSpace(providerName))
                    {
                        throw new ArgumentNullException(nameof(providerName));
                    }

                    string providerInstanceName = GetProviderInstanceName();
                    DateTimeOffset syncStart = GetSyncStart();
                    DateTimeOffset syncEnd = GetSyncEnd();

                    var runHistoryEntries = _service.SyncService.GetRunHistoryEntriesByDateRange(providerName, providerInstanceName, syncStart, syncEnd);
                    // A null result yields an empty table rather than an error, and null items
                    // within the result are skipped one by one.
                    if (runHistoryEntries != null)
                    {
                        foreach (var historyEntry in runHistoryEntries)
                        {
                            if (historyEntry == null)
                            {
                                continue;
                            }

                            // Rows.Add is positional, so the values must follow the DataColumn
                            // order given after the lambda, where PropertyCount comes before
                            // LinkCount. Start and end are converted to UTC, so 10:00 +02:00
                            // becomes 08:00. When SyncEnd has no value, null goes into that
                            // column.
                            returnValues.Rows.Add(historyEntry.Id,
                                                historyEntry.ProviderInstanceId,
                                                historyEntry.RunStatus.ToString(),
                                                historyEntry.SyncStart.UtcDateTime,
                                                historyEntry.SyncEnd?.UtcDateTime,
                                                historyEntry.IdentityCount,
                                                historyEntry.PropertyCount,
                                                historyEntry.LinkCount,
                                                historyEntry.AdditionalInfo);
                        }
                    }
                },
                new DataColumn(PropertyNames.RunHistoryEntryId, typeof(Int64)),
                new DataColumn(PropertyNames.ProviderInstanceId, typeof(Int32)),
                new DataColumn(PropertyNames.RunStatus, typeof(String)),
                new DataColumn(PropertyNames.SyncStart, typeof(DateTime)),
                new DataColumn(PropertyNames.SyncEnd, typeof(DateTime)),
                new DataColumn(PropertyNames.IdentityCount, typeof(Int32)),
                new DataColumn(PropertyNames.PropertyCount, typeof(Int32)),
                new DataColumn(PropertyNames.LinkCount, typeof(Int32)),
                new DataColumn(PropertyNames.AdditionalInfo, typeof(String)));
        }

        /// <summary>
        /// Lists run history entries for a provider that have the requested RunStatus. The provider
        /// name handling matches GetRunHistoryEntriesByDateRange.
        /// </summary>
        internal void GetRunHistoryEntriesByStatus()
        {
            ExecuteMethod((returnValues) =>
            {
                string providerName = GetProviderName();
                if (String.IsNullOrWhiteSpace(providerName))
                {
                    throw new ArgumentNullException(nameof(providerName));
                }

                string providerInstanceName = GetProviderInstanceName();
                // Read once, before the query, and reused for every row below.
                RunStatus runStatus = GetRunStatus();

                var runHistoryEntries = _service.SyncService.GetRunHistoryEntriesByStatus(providerName, providerInstanceName, runStatus);
                if (runHistoryEntries != null)
                {
                    foreach (var historyEntry in runHistoryEntries)
                    {
                        if (historyEntry == null)
                        {
                            continue;
                        }

                        // The status column is filled from the requested runStatus rather than
                        // from each entry's own RunStatus. The other values follow the same
                        // positional column order as in the date range method.
                        returnValues.Rows.Add(historyEntry.Id,
                                            historyEntry.ProviderInstanceId,
                                            runStatus,
                                            historyEntry.SyncStart.UtcDateTime,
                                            historyEntry.SyncEnd?.UtcDateTime,
                                            historyEntry.IdentityCount,
                                            historyEntry.PropertyCount,
                                            historyEntry.LinkCount,
                                            historyEntry.AdditionalInfo);
                    }
                }
            },
            new DataColumn(PropertyNames.RunHistoryEntryId, typeof(Int64)),
            new DataColumn(PropertyNames.ProviderInstanceId, typeof(Int32)),
            new DataColumn(PropertyNames.RunStatus, typeof(String)),
            new DataColumn(PropertyNames.SyncStart, typeof(DateTime)),
            new DataColumn(PropertyNames.SyncEnd, typeof(DateTime)),
            new DataColumn(PropertyNames.IdentityCount, typeof(Int32)),
            new DataColumn(PropertyNames.PropertyCount, typeof(Int32)),
            new DataColumn(PropertyNames.LinkCount, typeof(Int32)),
            new DataColumn(PropertyNames.AdditionalInfo, typeof(String)));
        }

        /// <summary>
        /// Normalizes the optional instance name: null, empty or whitespace-only values such as "
        /// " all return String.Empty. The sync service therefore always receives a non-null string.
        /// </summary>
        internal string GetProviderInstanceName()
        {
            string propertyName = PropertyNames.ProviderInstanceName;
            string providerInstanceName = GetPropertyValue<String>(propertyName);
            if (String.IsNullOrWhiteSpace(providerInstanceName))
            {
                return String.Empty;
            }

            return providerInstanceName;
        }

        /// <summary>
        /// Returned unchecked; both list methods reject a blank value themselves.
        /// </summary>
        internal string GetProviderName()
        {
            string propertyName = PropertyNames.ProviderName;
            return GetPropertyValue<String>(propertyName);
        }

        /// <summary>
        /// Read as the RunStatus enum directly, so the text input is converted by GetPropertyValue
        /// rather than parsed here.
        /// </summary>
        internal RunStatus GetRunStatus()
        {
            string propertyName = PropertyNames.RunStatus;
            return GetPropertyValue<RunStatus>(propertyName);
        }

        /// <summary>
        /// SyncStart and SyncEnd are each read as DateTimeOffset, which keeps any offset the caller
        /// supplies.
        /// </summary>
        internal DateTimeOffset GetSyncStart()
        {
            string propertyName = PropertyNames.SyncStart;
            return GetPropertyValue<DateTimeOffset>(propertyName);
        }

        internal DateTimeOffset GetSyncEnd()
        {
            string propertyName = PropertyNames.SyncEnd;
            return GetPropertyValue<DateTimeOffset>(propertyName);
        }

        /// <summary>
        /// Resolves this object from the service instance's ServiceObjects by Name, the same name
        /// handed to the builder in DescribeSchema.
        /// </summary>
        internal override ServiceObject InstanceServiceObject => _service.Service.ServiceObjects[Name];

        /// <summary>
        /// System name of the service object. Registration and lookup both use it, so changing it
        /// affects both.
        /// </summary>
        public const string Name = "com_K2_System_Sync_RunHistory";
    }
}
