/*
 * Pulls changed identities and memberships out of SQL Server stored procedures for a rowversion
 * window, checks and reshapes each row, and writes the results back in table-valued batches.
 * ProcessProviderData drives the run: a load check, one end stamp from @@DBTS, then the identity
 * pass (ProcessIdentities → ReadIdentities → SaveIdentities) and then the membership pass
 * (ProcessMembership → ReadMembership → SaveMembership). Both passes share one ETLConfig, which
 * carries the saved start stamps, batch sizes and load limits, and each pass saves its own stamp
 * after every batch. After each procedure call, EvaluateDTUParameters may pause the thread when
 * the reported load reaches the configured limit, and WriteAuditEntry may queue an audit row.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Sync.Extensions;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Storage.Sql.Config;
using SourceCode.Sync.Storage.Sql.Interfaces;
using SourceCode.Sync.Storage.Sql.Models;
using SourceCode.Sync.Storage.Sql.Properties;

namespace SourceCode.Sync.Storage.Sql.Repositories
{
    using Identity = SourceCode.Sync.Storage.Sql.Models.Identity;

    /// <summary>
    /// Holds no mutable state of its own. Every method opens a fresh SyncEngineContext or
    /// SqlConnection from ConnectionString, so one instance can run many sync cycles in turn.
    /// </summary>
    public class IdentityRepository : IIdentityRepository
    {
        /// <summary>
        /// Passed to every GenericStart, GenericFailed and GenericStop call, so log entries can be
        /// grouped by environment.
        /// </summary>
        internal readonly Guid EnvironmentId;
        /// <summary>
        /// Stored as the builder's normalized ConnectionString, so both constructors end up with
        /// the same form of the string for the contexts and connections opened later.
        /// </summary>
        internal readonly string ConnectionString;
        /// <summary>
        /// Set to SyncEngineRepoLogger.Default and never reassigned in this class. The constructor
        /// and the processing methods all log through it.
        /// </summary>
        internal readonly ISyncEngineRepoLogger Logger = SyncEngineRepoLogger.Default;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityRepository"/> class.
        /// </summary>
        /// <param name="environmentId">The environment identifier.</param>
        /// <param name="sqlConnectionString">The SQL connection string.</param>
        public IdentityRepository(Guid environmentId, string sqlConnectionString)
            : this(environmentId, new SqlConnectionStringBuilder(sqlConnectionString))
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityRepository"/> class.
        /// </summary>
        /// <param name="environmentId">The environment identifier.</param>
        /// <param name="builder">The SQL connection string builder.</param>
        public IdentityRepository(Guid environmentId, SqlConnectionStringBuilder builder)
        {
            // The logger is told about the environment and connection string at construction,
            // before any processing method runs.
            EnvironmentId = environmentId;
            ConnectionString = builder.ConnectionString;
            Logger.CreateSyncInstance(EnvironmentId, ConnectionString);
        }

        /// <summary>
        /// Public entry point. It builds a config for the given id and runs one full
        /// identity-then-membership cycle, returning the interval that the cycle's config holds.
        /// </summary>
        public int ProcessProviderData(Guid configId, CancellationToken cancellationToken)
        {
            // Only the id and connection string are set here. The config's settings are read from
            // the database later, by GetConfigSettings inside each pass.
            var etlConfig = new ETLConfig(configId, ConnectionString);

            return ProcessProviderData(etlConfig, cancellationToken);
        }

        /// <summary>
        /// Runs the steps in a fixed order: load check, one shared end stamp, identities, then
        /// memberships. An exception in the identity pass is rethrown, so the membership pass is
        /// skipped for that cycle.
        /// </summary>
        internal int ProcessProviderData(ETLConfig etlConfig, CancellationToken cancellationToken)
        {
            // The parameter name is passed as the exception message, not as the paramName
            // argument.
            if (etlConfig == null) { throw new ArgumentException("etlConfig"); }

            // Runs before any data is read, so a database that is already busy can hold the thread
            // for the back-off interval before work starts.
            EvaluateDTU(etlConfig);

            // Read once so both passes use the same upper bound. Rows changed after this stamp
            // fall into the next cycle's window.
            byte[] endDateTimeStamp = GetCurrentTimestamp(cancellationToken);
            ProcessIdentities(endDateTimeStamp, cancellationToken, etlConfig);
            ProcessMembership(endDateTimeStamp, cancellationToken, etlConfig);

            // Returns whatever IntervalSeconds the config holds after both passes have loaded
            // their settings.
            return etlConfig.IntervalSeconds;
        }

        /// <summary>
        /// Looks up the config entry whose Id matches and whose key is "IntervalSeconds". If no
        /// such entry exists, the "60" fallback makes the result 60.
        /// </summary>
        public int GetETLInterval(Guid id)
        {
            using (var context = new SyncEngineContext(this.ConnectionString))
            {
                var config = context.RepositoryConfigEntries.FirstOrDefault(rc => rc.Id.Equals(id) && rc.ConfigKey.Equals("IntervalSeconds"));
                // Int32.Parse throws FormatException when a stored value is not a whole number, so
                // "abc" fails while "120" returns 120.
                return Int32.Parse(config?.ConfigValue ?? "60");
            }
        }

        /// <summary>
        /// Rejects null, empty or whitespace-only arguments before opening a context, then passes
        /// the three values to the status procedure.
        /// </summary>
        public void AddOrUpdateSyncStatus(string hostName, string target, string status)
        {
            if (String.IsNullOrWhiteSpace(hostName)) { throw new ArgumentException("hostName"); }
            if (String.IsNullOrWhiteSpace(target)) { throw new ArgumentException("target"); }
            if (String.IsNullOrWhiteSpace(status)) { throw new ArgumentException("status"); }

            using (var context = new SyncEngineContext(ConnectionString))
            {
                // Each NVarChar parameter has a fixed Size (255, 20 and 50). SqlClient truncates
                // longer input strings to that length when it sends them.
                var hostNameSqlParm = new SqlParameter()
                {
                    ParameterName = "HostName",
                    SqlDbType = System.Data.SqlDbType.NVarChar,
                    Size = 255,
                    Direction = System.Data.ParameterDirection.Input,
                    Value = hostName
                };

                var sqlTargetParm = new SqlParameter()
                {
                    ParameterName = "Target",
                    SqlDbType = SqlDbType.NVarChar,
                    Size = 20,
                    Direction = ParameterDirection.Input,
                    Value = target
                };

                var sqlStatusParm = new SqlParameter()
                {
                    ParameterName = "Status",
                    SqlDbType = SqlDbType.NVarChar,
                    Size = 50,
                    Direction = ParameterDirection.Input,
                    Value = status
                };

                var sqlParams = new[] { hostNameSqlParm, sqlTargetParm, sqlStatusParm };
                // The procedure name is not preceded by EXEC. The three values are bound by
                // parameter name, not as interpolated text.
                context.Database.ExecuteSqlRaw("[SyncEngine].[AddOrUpdateStatus] @HostName, @Target, @Status", sqlParams);
            }
        }

        internal byte[] GetCurrentTimestamp(CancellationToken cancellationToken)
        {
            using (var dbConnection = new SqlConnection(ConnectionString))
            {
                var query = "SELECT @@DBTS;";

                dbConnection.Open();
                using (var cmd = new SqlCommand(query, dbConnection))
                {
                    // Checked after the connection opens but before the query runs, so
                    // cancellation at this point costs a connection open and nothing more.
                    cancellationToken.ThrowIfCancellationRequested();
                    // @@DBTS comes back as varbinary, so the scalar can be cast straight to a byte
                    // array.
                    return (byte[])cmd.ExecuteScalar();
                }
            }
        } // GetCurrentTimestamp()

        /// <summary>
        /// Reads identities and manager claims changed between the saved IdentityState and the end
        /// stamp, saves them batch by batch, and moves IdentityState forward as each batch is
        /// saved.
        /// </summary>
        internal void ProcessIdentities(byte[] endDateTimeStamp, CancellationToken cancellationToken, ETLConfig etlConfig)
        {
            if (etlConfig == null) { throw new ArgumentException("etlConfig"); }

            try
            {
                // The start log records both the previous state and the new end stamp, which shows
                // the window that this pass covers.
                Logger.GenericStart(this.EnvironmentId, SyncEngineRepoLogger.GenericObjectType.Identities, SyncEngineRepoLogger.GenericOperationType.Get, etlConfig.IdentityState, endDateTimeStamp);
                cancellationToken.ThrowIfCancellationRequested();
                using (var context = new SyncEngineContext(this.ConnectionString, etlConfig.CommandTimeoutSeconds))
                {
                    // Reloads settings from the database in this context, so IdentityState is the
                    // value saved by the last successful pass and not a stale copy held in memory.
                    etlConfig.GetConfigSettings(context);
                    // A null state (nothing saved yet) becomes an empty array, so the procedures
                    // receive an empty Start value on the first run.
                    var startDateTimeStamp = etlConfig.IdentityState ?? new byte[0];

                    // When the saved state already equals the end stamp, nothing changed. The
                    // method returns without saving anything, and the finally block still logs the
                    // stop.
                    if (endDateTimeStamp.SequenceEqual(startDateTimeStamp)) { return; } // No change

                    // Saves the new state through this context's SaveChanges. That same call also
                    // writes any audit entries that WriteAuditEntry has queued on the context
                    // since the last save.
                    Action<byte[]> updateConfigState = state =>
                    {
                        etlConfig.IdentityState = state;
                        etlConfig.SetConfigSettings(context);
                        context.SaveChanges();
                    };

                    // Start and End are sent as varbinary of size 8, the width of a rowversion
                    // value.
                    var startDateTimeStampSqlParm = new SqlParameter()
                    {
                        ParameterName = "Start",
                        Value = startDateTimeStamp,
                        SqlDbType = System.Data.SqlDbType.VarBinary,
                        Size = 8,
                        Direction = System.Data.ParameterDirection.Input
                    };

                    var endDateTimeStampSqlParm = new SqlParameter()
                    {
                        ParameterName = "End",
                        Value = endDateTimeStamp,
                        SqlDbType = System.Data.SqlDbType.VarBinary,
                        Size = 8,
                        Direction = System.Data.ParameterDirection.Input
                    };

                    // Output parameter that the procedure fills with the time its load reading
                    // applies to. EvaluateDTUParameters substitutes DateTime.Now when it comes
                    // back null.
                    var endTimeDTUSqlParm = new SqlParameter()
                    {
                        ParameterName = "DTUEndTime",
                        SqlDbType = SqlDbType.DateTime,
                        Direction = ParameterDirection.Output
                    }; // https://stackoverflow.com/a/32974138

                    var percentageDTUSqlParm = new SqlParameter() { ParameterName = "DTUPercentage", SqlDbType = SqlDbType.Decimal, Direction = ParameterDirection.Output };

                    var sqlParms = new[] { startDateTimeStampSqlParm, endDateTimeStampSqlParm, endTimeDTUSqlParm, percentageDTUSqlParm };
                    // ToList consumes the whole reader. SqlClient fills output parameters only
                    // after the result set is closed, which is why the DTU values are read after
                    // this line.
                    var identities = context.Identities.FromSqlRaw("[SyncEngine].[GetIdentities] @Start, @End, @DTUEndTime OUTPUT, @DTUPercentage OUTPUT", sqlParms).AsNoTracking().ToList();
                    // Can pause the thread here if the read left the database at or above the load
                    // limit.
                    EvaluateDTUParameters(percentageDTUSqlParm, endTimeDTUSqlParm, etlConfig, out Decimal percentageDTU, out DateTime endTimeDTU);
                    WriteAuditEntry(context, etlConfig, percentageDTU, endTimeDTU, "GetIdentities", identities.Count());

                    // New parameter objects are built for the second call, because a SqlParameter
                    // already held by one command's parameter collection cannot be added to
                    // another collection.
                    startDateTimeStampSqlParm = new SqlParameter()
                    {
                        ParameterName = "Start",
                        Value = startDateTimeStamp,
                        SqlDbType = System.Data.SqlDbType.VarBinary,
                        Size = 8,
                        Direction = System.Data.ParameterDirection.Input
                    };

                    endDateTimeStampSqlParm = new SqlParameter()
                    {
                        ParameterName = "End",
                        Value = endDateTimeStamp,
                        SqlDbType = System.Data.SqlDbType.VarBinary,
                        Size = 8,
                        Direction = System.Data.ParameterDirection.Input
                    };

                    endTimeDTUSqlParm = new SqlParameter()
                    {
                        ParameterName = "DTUEndTime",
                        SqlDbType = System.Data.SqlDbType.DateTime,
                        Direction = System.Data.ParameterDirection.Output
                    }; // https://stackoverflow.com/a/32974138

                    percentageDTUSqlParm = new SqlParameter() { ParameterName = "DTUPercentage", SqlDbType = System.Data.SqlDbType.Decimal, Direction = System.Data.ParameterDirection.Output };

                    sqlParms = new[] { startDateTimeStampSqlParm, endDateTimeStampSqlParm, endTimeDTUSqlParm, percentageDTUSqlParm };
                    // Returns manager results for the same window. The full list is kept and later
                    // handed to ConvertPropertiesToXml for each identity.
                    var identitiesManager = context.IdentityManagerResults.FromSqlRaw("[SyncEngine].[GetIdentityManager] @Start, @End, @DTUEndTime OUTPUT, @DTUPercentage OUTPUT", sqlParms).AsNoTracking().ToList();
                    EvaluateDTUParameters(percentageDTUSqlParm, endTimeDTUSqlParm, etlConfig, out percentageDTU, out endTimeDTU);
                    WriteAuditEntry(context, etlConfig, percentageDTU, endTimeDTU, "GetIdentityManager", identitiesManager.Count());

                    // Fix Manager Claims with Null Bytes
                    // Some Claims may have Identities orginally imported without a BackSlash Formatted NamePart
                    // Previous logic used Distinct below which clobbered the the first Manager of Claims once distinct HashKeys were calculated and saved for each Identity.
                    if (identitiesManager.Any())
                    {
                        // Finds manager rows whose (ProviderInstanceId, HashKey) pair matches no
                        // identity fetched in this window. Example: a manager row (3, 42) with no
                        // fetched identity (3, 42) ends up in an empty group and is selected.
                        // Anonymous-type keys compare by value, field by field.
                        var unmatchedNamepartClaims = identitiesManager //Filter Out Claims with filled HashKeys which don't match any fetched Identities
                            .GroupJoin(identities, //Include Everything
                                identityManager => new { identityManager.ProviderInstanceId, identityManager.HashKey },
                                identity => new { identity.ProviderInstanceId, identity.HashKey },
                                (identityManager, identitiesMatched) => new { identityManager, identitiesMatched }) //Group Joins
                            .Where(a => !a.identitiesMatched.Any()) //Get Empty Groups
                            .Select(a => a.identityManager); //Select Unmatched Claims

                        if (unmatchedNamepartClaims.Any())
                        {
                            // Grouping by provider instance lets each follow-up query filter on
                            // one instance id plus a list of hash keys.
                            foreach (var identitiesForLoadGroup in unmatchedNamepartClaims.GroupBy(identity => identity.ProviderInstanceId)
                            .Select(identitiesForLoadGroup => new { identitiesForLoadGroup.Key, Identities = identitiesForLoadGroup }))
                            {
                                // Batch with IdentityBatchSize limits how many hash keys go into
                                // one IN list. Cancellation is checked before each query.
                                foreach (var identitiesBatch in identitiesForLoadGroup.Identities.Batch(etlConfig.IdentityBatchSize))
                                {
                                    cancellationToken.ThrowIfCancellationRequested();

                                    // Duplicate hash keys are removed before the query, so a key
                                    // that appears on several manager rows is sent only once.
                                    var hashKeys = identitiesBatch.Select(s => s.HashKey).Distinct().ToArray();
                                    // Loads the stored identities that these manager rows refer
                                    // to, ordered by LastModified. These identities did not change
                                    // in this window, but their manager data did.
                                    var identitiesToUpdate = context.Identities.AsNoTracking()
                                        .Where(w => w.ProviderInstanceId.Equals(identitiesForLoadGroup.Key) && hashKeys.Contains(w.HashKey))
                                        .OrderBy(o => o.LastModified)
                                        .ToList();

                                    if (identitiesToUpdate.Any())
                                    {
                                        // Re-saves these identities so that their Manager property
                                        // is rebuilt from the new manager rows. IdentityState is
                                        // not moved here.
                                        ReadIdentities(identitiesToUpdate, identitiesManager, context, etlConfig, cancellationToken);
                                    }
                                }
                            }
                        }
                    }

                    if (identities.Any())
                    {
                        // Main pass: each batch is converted and saved by ReadIdentities before
                        // the state is moved.
                        foreach (var identitiesBatch in identities.Batch(etlConfig.IdentityBatchSize))
                        {
                            ReadIdentities(identitiesBatch, identitiesManager, context, etlConfig, cancellationToken);
                            // Moves the state to the LastModified of the batch's last row after
                            // that batch is saved. If a later batch fails, the next run starts
                            // from this point and earlier batches are not repeated.
                            updateConfigState(identitiesBatch.LastOrDefault().LastModified);
                        } // foreach
                    }

                    // Runs even when no identities were returned, so the next run's window starts
                    // at this cycle's end stamp.
                    updateConfigState(endDateTimeStamp);
                } // using
            }
            catch (Exception ex)
            {
                // The failure is logged and rethrown. IdentityState stays at the last value saved,
                // and ProcessProviderData stops before the membership pass.
                Logger.GenericFailed(this.EnvironmentId, SyncEngineRepoLogger.GenericObjectType.Identities, SyncEngineRepoLogger.GenericOperationType.Get, ex);
                throw;
            }
            finally
            {
                // Runs on every exit, including the early "no change" return, so each start log
                // has a matching stop.
                Logger.GenericStop(this.EnvironmentId, SyncEngineRepoLogger.GenericObjectType.Identities, SyncEngineRepoLogger.GenericOperationType.Get);
            }
        } // ProcessIdentities()

        /// <summary>
        /// Turns Identity rows into rows of an in-memory table shaped for the IdentityBatch table
        /// type. Invalid rows are skipped, and the table is flushed whenever a key would repeat and
        /// once more at the end.
        /// </summary>
        internal void ReadIdentities(IEnumerable<Identity> identities, IEnumerable<IdentityManagerResult> identitiesManager, SyncEngineContext context, ETLConfig etlConfig, CancellationToken cancellationToken)
        {
            // Column order matters: a DataTable sent as a table-valued parameter is matched to the
            // SQL table type by column position.
            var da = new DataTable();
            // Holds "[ProviderInstanceId][HashKey]" keys for the rows now in the table, so the
            // same identity never appears twice in one save.
            var identitiesBatchContains = new HashSet<string>(); // Used to track if an identity already exists in the batch based on ProviderInstanceID, HashKey.
            // Sql Type Mapping: https://www.connectionstrings.com/store-and-retrieve-.net-datatable-objects-with-sql-server/#step5

            da.Columns.Add("FQN", typeof(string));
            da.Columns.Add("Name", typeof(string));
            da.Columns.Add("Label", typeof(string));
            // Holds the identity type enum cast to byte.
            da.Columns.Add("Type", typeof(byte));
            da.Columns.Add("Enabled", typeof(bool));
            da.Columns.Add("Properties", typeof(string));
            da.Columns.Add("ProviderInstanceID", typeof(int));
            da.Columns.Add("HashKey", typeof(long));
            // Holds the identity's LastModified bytes, so the saved row carries the rowversion it
            // was read at.
            da.Columns.Add("SyncState", typeof(byte[]));

            // Provider instances are cached by id for this call only. A null lookup result is
            // cached too, and IsValidIdentity then rejects that id each time without querying
            // again.
            var identitiesProviderInstanceCache = new Dictionary<int, ProviderInstance>();
            var identityPropertiesCache = new List<IdentityProperty>();
            // Loads all stored properties for the incoming identities up front, one query per
            // provider instance and batch, so each identity's properties can be filtered in memory
            // later.
            foreach (var identitiesForLoadGroup in identities.GroupBy(identity => identity.ProviderInstanceId)
                .Select(identitiesForLoadGroup => new { identitiesForLoadGroup.Key, Identities = identitiesForLoadGroup }))
            {
                foreach (var identitiesBatch in identitiesForLoadGroup.Identities.Batch(etlConfig.IdentityBatchSize))
                {
                    // Only the distinct hash keys of this batch are sent in the IN list.
                    var hashKeys = identitiesBatch.Select(s => s.HashKey).Distinct().ToArray();
                    var identityPropertiesForLoad = context.IdentityProperties.AsNoTracking()
                        .Where(w => w.ProviderInstanceId.Equals(identitiesForLoadGroup.Key) && hashKeys.Contains(w.HashKey))
                        .ToList();

                    if (identityPropertiesForLoad.Any())
                    {
                        identityPropertiesCache.AddRange(identityPropertiesForLoad);
                    }
                }
            }

            foreach (var identity in identities)
            {
                // Checked once per identity. Cancellation is not caught by the per-identity catch
                // below it, because it is thrown before the try block.
                cancellationToken.ThrowIfCancellationRequested();

                // Starts as Success, so the finally log reports Success for rows that were added
                // and for rows that threw before any check set a code.
                ValidationCode code = ValidationCode.Success;
                string message = String.Empty;
                string identityLogInfo = String.Format("PIId:{0}, HashKey:{1}, Name:{2}, IdentifierNamePart:{3}", identity.ProviderInstanceId, identity.HashKey, identity.Name, identity.IdentifierNamePart);
                try
                {
                    // Example: ProviderInstanceId 3 and HashKey 42 give the key "[3][42]".
                    var identityBatchContainsKey = $"[{identity.ProviderInstanceId}][{identity.HashKey}]";
                    // For the input (3,42), (3,7), (3,42), the first two rows are saved when the
                    // second (3,42) arrives. The table then restarts with that row alone.
                    if (identitiesBatchContains.Contains(identityBatchContainsKey))
                    {
                        // Duplicate found, so it should be written out
                        SaveIdentities(da, context, etlConfig, cancellationToken);
                        // Clear removes the rows but keeps the column definitions, so the table
                        // can be reused for the next group.
                        da.Clear();
                        identitiesBatchContains.Clear();
                    }

                    ProviderInstance providerInstance = null;
                    if (identitiesProviderInstanceCache.ContainsKey(identity.ProviderInstanceId))
                    {
                        providerInstance = identitiesProviderInstanceCache[identity.ProviderInstanceId];
                    }
                    else
                    {
                        // The Include loads Provider, Type and ProviderObjects in the same query,
                        // because TryParseFQN, the provider-object lookup and GetManagerLabel all
                        // read them.
                        identitiesProviderInstanceCache[identity.ProviderInstanceId] = providerInstance = context.ProviderInstances
                            .Include(pi => pi.Provider.Type.ProviderObjects)
                            .Where(pi => pi.Id.Equals(identity.ProviderInstanceId))
                            .SingleOrDefault();
                    }

                    Logger.ValidationStart();
                    // A continue inside the try still runs the finally block, so the rejected
                    // identity's code is logged by ValidationStop.
                    if (!this.IsValidIdentity(providerInstance, identity, out string validIdentityName, out code, out message))
                    {
                        Logger.GenericWarning(identityLogInfo, "IsValidIdentity", $"{code.ToString()} - {message}");
                        continue;
                    }

                    // Only reached once IsValidIdentity has passed, so providerInstance and its
                    // Provider and Type are non-null here.
                    if (!this.TryParseFQN(providerInstance, identity.IdentifierNamePart, out string fqn))
                    {
                        // The failure code is set here so that the finally log reports InvalidFQN
                        // and not Success.
                        code = ValidationCode.InvalidFQN;
                        Logger.GenericWarning(identityLogInfo, "TryParseFQN", code.ToString());
                        continue;
                    }

                    // Matches the provider object whose Name equals the identity type's enum name.
                    // If more than one matches, SingleOrDefault throws, and the identity is logged
                    // as a failure and skipped.
                    var providerObject = providerInstance.Provider.Type.ProviderObjects.Where(po => po.Name.Equals(identity.Type.ToString())).SingleOrDefault();
                    // Properties are loaded explicitly only when the collection is empty, so later
                    // identities of the same type reuse the loaded list.
                    if (providerObject != null && providerObject.Properties.Count.Equals(0))
                    {
                        context.Entry(providerObject).Collection(po => po.Properties).Load();
                    }

                    // Filters the properties loaded earlier, in memory, down to this identity's
                    // (ProviderInstanceId, HashKey).
                    var identityPropertiesFiltered = identityPropertiesCache.Where(ip => ip.ProviderInstanceId.Equals(identity.ProviderInstanceId) && ip.HashKey.Equals(identity.HashKey)).ToList();

                    // True unless the provider's name appears in LegacyPropertyBehavior (compared
                    // without regard to case). When true, ConvertPropertiesToXml overwrites the
                    // "Name" property with the identity name.
                    var replacePropNameWithIdentityName = etlConfig.LegacyPropertyBehavior == null || !etlConfig.LegacyPropertyBehavior.Contains(providerInstance.Provider.Name, StringComparer.OrdinalIgnoreCase);
                    // Values follow the column order defined above. Enabled is true only for the
                    // Enabled status.
                    da.Rows.Add(
                        fqn,
                        validIdentityName,
                        providerInstance.Provider.Name,
                        (byte)identity.Type,
                        identity.Status.Equals(IdentityStatus.Enabled), // Note that Suspended or Invalid Identities are disabled
                        this.ConvertPropertiesToXml(context, providerObject?.Properties, identity, validIdentityName, identitiesManager, GetManagerLabel(providerInstance, etlConfig), identityPropertiesFiltered, replacePropNameWithIdentityName),
                        identity.ProviderInstanceId,
                        identity.HashKey,
                        identity.LastModified);
                    // The key is recorded only after the row has been added, so a row that was
                    // skipped or threw does not trigger a flush later.
                    identitiesBatchContains.Add(identityBatchContainsKey);
                }
                catch (Exception ex)
                {
                    // Not rethrown: one bad identity is logged and the loop moves on to the next.
                    Logger.ValidationFailure(identityLogInfo, ex.Message);
                    // Do NOT save state here, as we should only save state once processing as completed succesfully
                }
                finally
                {
                    // Logs the final code for every identity, whether it was added, rejected or
                    // threw.
                    Logger.ValidationStop(identityLogInfo, code.ToString());
                }
            } // foreach

            // Saves whatever remains. An empty table causes no database call.
            SaveIdentities(da, context, etlConfig, cancellationToken);
        } // ReadIdentities()

        /// <summary>
        /// Gets the manager label for a provider instance, which determines if the label is included or not.
        /// </summary>
        /// <param name="providerInstance">Provider instance.</param>
        /// <param name="config">ETL config.</param>
        /// <returns>The resolved manager label to use.</returns>
        internal string GetManagerLabel(ProviderInstance providerInstance, ETLConfig config)
        {
            // Returns "ProviderName:" only when the config enables the label and the provider type
            // is PowerShell or AzureAD. Example: provider "Dir" turns a manager name "boss" into
            // "Dir:boss".
            if (config.IncludeManagerLabelForAad && (providerInstance.Provider.Type.Type.Equals(SourceCode.Sync.Enums.ProviderType.PowerShell.ToString()) || providerInstance.Provider.Type.Type.Equals(SourceCode.Sync.Enums.ProviderType.AzureAD.ToString())))
            {
                return $"{providerInstance.Provider.Name}:";
            }

            // Any other case returns an empty prefix, so manager names are stored as they are.
            return string.Empty;
        }

        /// <summary>
        /// Sends one table of identity rows to the save procedure and records the load and audit
        /// data. It logs start and stop even when there is nothing to send.
        /// </summary>
        internal void SaveIdentities(DataTable identities, SyncEngineContext context, ETLConfig etlConfig, CancellationToken cancellationToken)
        {
            // Only a null table is rejected. An empty table is allowed and just skips the call.
            if (identities == null) { throw new ArgumentException("identities"); }

            try
            {
                Logger.GenericStart(this.EnvironmentId, SyncEngineRepoLogger.GenericObjectType.Identities, SyncEngineRepoLogger.GenericOperationType.Save);
                // Cancellation is checked only when there are rows, right before the database
                // call.
                if (identities.Rows.Count > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // A structured parameter: TypeName names the SQL table type, and the
                    // DataTable's columns must match it by position.
                    var identitiesSqlParam = new SqlParameter { ParameterName = "Identities", Value = identities, TypeName = "[SyncEngine].[IdentityBatch]", Direction = ParameterDirection.Input };
                    var endTimeDTUSqlParm = new SqlParameter()
                    {
                        ParameterName = "DTUEndTime",
                        SqlDbType = SqlDbType.DateTime,
                        Direction = ParameterDirection.Output
                    }; // https://stackoverflow.com/a/32974138
                    var percentageDTUSqlParm = new SqlParameter() { ParameterName = "DTUPercentage", SqlDbType = SqlDbType.Decimal, Direction = ParameterDirection.Output };

                    var sqlParms = new[] { identitiesSqlParam, endTimeDTUSqlParm, percentageDTUSqlParm };
                    // Output parameters of a non-query are readable as soon as ExecuteSqlRaw
                    // returns.
                    context.Database.ExecuteSqlRaw("[SyncEngine].[SaveIdentities] @Identities, @DTUEndTime OUTPUT, @DTUPercentage OUTPUT", sqlParms);
                    EvaluateDTUParameters(percentageDTUSqlParm, endTimeDTUSqlParm, etlConfig, out Decimal percentageDTU, out DateTime endTimeDTU);
                    // The audit row count is the number of rows in this flush, not in the whole
                    // batch.
                    WriteAuditEntry(context, etlConfig, percentageDTU, endTimeDTU, nameof(SaveIdentities), identities.Rows.Count);
                } // if
            }
            catch (Exception ex)
            {
                Logger.GenericFailed(this.EnvironmentId, SyncEngineRepoLogger.GenericObjectType.Identities, SyncEngineRepoLogger.GenericOperationType.Save, ex);
                throw;
            }
            finally
            {
                Logger.GenericStop(this.EnvironmentId, SyncEngineRepoLogger.GenericObjectType.Identities, SyncEngineRepoLogger.GenericOperationType.Save);
            }
        } // SaveIdentities()

        /// <summary>
        /// Same flow as ProcessIdentities for membership links. It uses its own MembershipState
        /// stamp and MembershipBatchSize but the same end stamp.
        /// </summary>
        internal void ProcessMembership(byte[] endDateTimeStamp, CancellationToken cancellationToken, ETLConfig etlConfig)
        {
            if (etlConfig == null) { throw new ArgumentException("etlConfig"); }

            try
            {
                Logger.GenericStart(this.EnvironmentId, SyncEngineRepoLogger.GenericObjectType.Membership, SyncEngineRepoLogger.GenericOperationType.Get, etlConfig.MembershipState, endDateTimeStamp);
                cancellationToken.ThrowIfCancellationRequested();
                using (var context = new SyncEngineContext(this.ConnectionString, etlConfig.CommandTimeoutSeconds))
                {
                    // Reloads the settings in a fresh context, which picks up the IdentityState
                    // just saved by the identity pass along with the membership state.
                    etlConfig.GetConfigSettings(context);
                    // A missing membership state becomes an empty array, so the first run sends an
                    // empty Start value.
                    var startDateTimeStamp = etlConfig.MembershipState ?? new byte[0];

                    // Returns without saving anything when MembershipState already equals this
                    // cycle's end stamp.
                    if (endDateTimeStamp.SequenceEqual(startDateTimeStamp)) { return; } // No change

                    // Saving the state also writes the audit entries queued on this context.
                    Action<byte[]> updateConfigState = state =>
                    {
                        etlConfig.MembershipState = state;
                        etlConfig.SetConfigSettings(context);
                        context.SaveChanges();
                    };

                    var startDateTimeStampSqlParm = new SqlParameter()
                    {
                        ParameterName = "Start",
                        Value = startDateTimeStamp,
                        SqlDbType = System.Data.SqlDbType.VarBinary,
                        Size = 8,
                        Direction = System.Data.ParameterDirection.Input
                    };

                    var endDateTimeStampSqlParm = new SqlParameter()
                    {
                        ParameterName = "End",
                        Value = endDateTimeStamp,
                        SqlDbType = System.Data.SqlDbType.VarBinary,
                        Size = 8,
                        Direction = System.Data.ParameterDirection.Input
                    };

                    var endTimeDTUSqlParm = new SqlParameter()
                    {
                        ParameterName = "DTUEndTime",
                        SqlDbType = SqlDbType.DateTime,
                        Direction = ParameterDirection.Output
                    }; // https://stackoverflow.com/a/32974138

                    var percentageDTUSqlParm = new SqlParameter() { ParameterName = "DTUPercentage", SqlDbType = SqlDbType.Decimal, Direction = ParameterDirection.Output };

                    var sqlParms = new[] { startDateTimeStampSqlParm, endDateTimeStampSqlParm, endTimeDTUSqlParm, percentageDTUSqlParm };
                    // ToList drains the reader, so the DTU output values below are filled.
                    var members = context.IdentityLinkResults.FromSqlRaw("[SyncEngine].[GetMembership] @Start, @End, @DTUEndTime OUTPUT, @DTUPercentage OUTPUT", sqlParms).AsNoTracking().ToList();
                    EvaluateDTUParameters(percentageDTUSqlParm, endTimeDTUSqlParm, etlConfig, out Decimal percentageDTU, out DateTime endTimeDTU);
                    WriteAuditEntry(context, etlConfig, percentageDTU, endTimeDTU, "GetMembership", members.Count);

                    if (members.Any())
                    {
                        // Each batch is checked and saved before the state moves, so a failure
                        // leaves the stamp at the last completed batch.
                        foreach (var membershipEntries in members.Batch(etlConfig.MembershipBatchSize))
                        {
                            this.ReadMembership(membershipEntries, context, etlConfig, cancellationToken);
                            // Moves the state to the last entry's LastModified in this batch.
                            updateConfigState(membershipEntries.LastOrDefault().LastModified);
                        } // foreach
                    }

                    // Set even when no entries were returned, which closes the window at this
                    // cycle's end stamp.
                    updateConfigState(endDateTimeStamp);
                } // using
            }
            catch (Exception ex)
            {
                // Logged and rethrown to ProcessProviderData. MembershipState keeps its last saved
                // value.
                Logger.GenericFailed(this.EnvironmentId, SyncEngineRepoLogger.GenericObjectType.Membership, SyncEngineRepoLogger.GenericOperationType.Get, ex);
                throw;
            }
            finally
            {
                Logger.GenericStop(this.EnvironmentId, SyncEngineRepoLogger.GenericObjectType.Membership, SyncEngineRepoLogger.GenericOperationType.Get);
            }
        } // ProcessMembership()

        /// <summary>
        /// Copies membership links into a table shaped for the MembershipBatch type. Links with a
        /// missing or disabled provider instance on either side are skipped, and the table is
        /// flushed on a repeated key.
        /// </summary>
        internal void ReadMembership(IEnumerable<IdentityLinkResult> membershipEntries, SyncEngineContext syncEngineContext, ETLConfig etlConfig, CancellationToken cancellationToken)
        {
            var da = new DataTable();
            // The key is the full log string, which holds both instance ids, both hash keys and
            // the type. Two entries count as duplicates only when all five match.
            var identitiesBatchContains = new HashSet<string>(); // Used to track if an entry already exists in the batch.
            // Sql Type Mapping: https://www.connectionstrings.com/store-and-retrieve-.net-datatable-objects-with-sql-server/#step5
            da.Columns.Add("SourceProviderInstanceID", typeof(int));
            da.Columns.Add("SourceHashKey", typeof(long));
            da.Columns.Add("TargetProviderInstanceID", typeof(int));
            da.Columns.Add("TargetHashKey", typeof(long));
            da.Columns.Add("Type", typeof(byte));
            da.Columns.Add("Enabled", typeof(bool));

            foreach (var membershipEntry in membershipEntries)
            {
                cancellationToken.ThrowIfCancellationRequested();

                ValidationCode code = ValidationCode.Success;
                string membershipEntryLogInfo = String.Format("SourcePI:{0}, SourceHash:{1}, TargetPI:{2}, TargetHash:{3}, Type:{4}", membershipEntry.SourceProviderInstanceId, membershipEntry.SourceHashKey, membershipEntry.TargetProviderInstanceId, membershipEntry.TargetHashKey, membershipEntry.Type.ToString());
                try
                {
                    // A repeated link flushes the table first, as in ReadIdentities, so one save
                    // never receives the same link twice.
                    if (identitiesBatchContains.Contains(membershipEntryLogInfo))
                    {
                        // Duplicate found, so it should be written out
                        this.SaveMembership(da, syncEngineContext, etlConfig, cancellationToken);
                        da.Clear();
                        identitiesBatchContains.Clear();
                    }

                    // Find returns an entity the context already tracks without running a query.
                    // Repeated instance ids are therefore looked up in the database only once per
                    // context.
                    var sourceProviderInstance = syncEngineContext.ProviderInstances.Find(membershipEntry.SourceProviderInstanceId);
                    var targetProviderInstance = syncEngineContext.ProviderInstances.Find(membershipEntry.TargetProviderInstanceId);

                    Logger.ValidationStart();

                    // Check for problem cases that have to be excluded
                    if (sourceProviderInstance == null || targetProviderInstance == null || !sourceProviderInstance.Enabled || !targetProviderInstance.Enabled)
                    {
                        // Setting the code before the continue makes the finally block log
                        // ProviderInstance for the skipped link.
                        code = ValidationCode.ProviderInstance;
                        continue;
                    }

                    // Values follow the column order above: source pair, target pair, type,
                    // enabled flag.
                    da.Rows.Add(
                        membershipEntry.SourceProviderInstanceId,
                        membershipEntry.SourceHashKey,
                        membershipEntry.TargetProviderInstanceId,
                        membershipEntry.TargetHashKey,
                        membershipEntry.Type,
                        membershipEntry.Enabled);
                    // Recorded only after the row was added, so skipped links never cause a flush.
                    identitiesBatchContains.Add(membershipEntryLogInfo);
                }
                catch (Exception ex)
                {
                    // The failure is logged and processing moves to the next link. The finally
                    // block still logs the stop.
                    Logger.ValidationFailure(membershipEntryLogInfo, ex.Message);
                    continue;
                }
                finally
                {
                    Logger.ValidationStop(membershipEntryLogInfo, code.ToString());
                }
            } // foreach

            // Final flush of the remaining rows. An empty table makes no database call.
            this.SaveMembership(da, syncEngineContext, etlConfig, cancellationToken);
        } // ReadMembership()

        /// <summary>
        /// Mirrors SaveIdentities for membership links: a no-op on an empty table, one
        /// structured-parameter call otherwise, then the load check and audit.
        /// </summary>
        internal void SaveMembership(DataTable members, SyncEngineContext context, ETLConfig etlConfig, CancellationToken cancellationToken)
        {
            if (members == null) { throw new ArgumentException("members"); }

            try
            {
                Logger.GenericStart(this.EnvironmentId, SyncEngineRepoLogger.GenericObjectType.Membership, SyncEngineRepoLogger.GenericOperationType.Save);
                if (members.Rows.Count > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // TypeName ties the DataTable to the MembershipBatch SQL table type.
                    var membersRowSqlParam = new SqlParameter { ParameterName = "Members", Value = members, TypeName = "[SyncEngine].[MembershipBatch]", Direction = System.Data.ParameterDirection.Input };
                    var endTimeDTUSqlParm = new SqlParameter()
                    {
                        ParameterName = "DTUEndTime",
                        SqlDbType = SqlDbType.DateTime,
                        Direction = ParameterDirection.Output
                    }; // https://stackoverflow.com/a/32974138
                    var percentageDTUSqlParm = new SqlParameter() { ParameterName = "DTUPercentage", SqlDbType = SqlDbType.Decimal, Direction = ParameterDirection.Output };

                    var sqlParms = new[] { membersRowSqlParam, endTimeDTUSqlParm, percentageDTUSqlParm };
                    // Output values are ready once the call returns, ahead of the load check
                    // below.
                    context.Database.ExecuteSqlRaw("[SyncEngine].[SaveMembers] @Members, @DTUEndTime OUTPUT, @DTUPercentage OUTPUT", sqlParms);
                    EvaluateDTUParameters(percentageDTUSqlParm, endTimeDTUSqlParm, etlConfig, out Decimal percentageDTU, out DateTime endTimeDTU);
                    WriteAuditEntry(context, etlConfig, percentageDTU, endTimeDTU, "SaveMembers", members.Rows.Count);
                } // if
            }
            catch (Exception ex)
            {
                Logger.GenericFailed(this.EnvironmentId, SyncEngineRepoLogger.GenericObjectType.Membership, SyncEngineRepoLogger.GenericOperationType.Save, ex);
                throw;
            }
            finally
            {
                Logger.GenericStop(this.EnvironmentId, SyncEngineRepoLogger.GenericObjectType.Membership, SyncEngineRepoLogger.GenericOperationType.Save);
            }
        } // SaveMembership()

        /// <summary>
        /// Runs the checks in a fixed order and returns at the first failure with its code. Only a
        /// row that passes every check gets a non-empty identityName.
        /// </summary>
        internal bool IsValidIdentity(ProviderInstance providerInstance, Identity identity, out string identityName, out ValidationCode code, out string message)
        {
            message = String.Empty;
            // Both text outputs are set to empty first, so every early return leaves them defined.
            identityName = String.Empty;

            // 1. Check Provider Instance
            if (providerInstance == null || !providerInstance.Enabled) { code = ValidationCode.ProviderInstance; return false; }

            // 2. Check Provider
            var provider = providerInstance.Provider;
            // The provider is reached only through the already-checked instance, so a disabled
            // provider rejects all of its instances.
            if (provider == null || !provider.Enabled) { code = ValidationCode.Provider; return false; }

            // 3. Check Provider Type
            if (provider.Type == null) { code = ValidationCode.ProviderType; return false; }

            // 4. Check Identity Type
            if (identity.Type == IdentityType.Unknown) { code = ValidationCode.IdentityType; return false; }

            // 5. Check SystemIdentityType 
            if (identity.Type == IdentityType.Fsp) { code = ValidationCode.SystemIdentityType; return false; }

            // 6. Check Identity Status
            if (identity.Status.Equals(IdentityStatus.None)) { code = ValidationCode.IdentityStatus; return false; }

            // 7. Check IdentifierNamePart (this will prevent bad data from being processed to begin with)
            // Negative Check for Non-Blank and for Disallowed Characters, see https://msdn.microsoft.com/en-us/library/aa302333(v=vs.71).aspx
            if (string.IsNullOrWhiteSpace(identity.IdentifierNamePart) || identity.IdentifierNamePart.Where(c => !char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c) && !char.IsPunctuation(c) && !char.IsSymbol(c)).Any())
            {
                // Reached when the name part is blank or holds a character that is not a letter,
                // digit, whitespace, punctuation or symbol, such as a control character like
                // U+0001.
                code = ValidationCode.IdentifierNamePart;
                message = Resources.warning_IdentityIdentifierNamePart;
                return false;
            }

            // 8. Check SharePoint Cases
            if (provider.Type.Type.Equals(SourceCode.Sync.Enums.ProviderType.SharePoint.ToString()))
            {
                // For SharePoint providers, user identities are always rejected, and groups are
                // rejected when their Name starts with "c:0".
                if (identity.Type.Equals(IdentityType.User))
                {
                    code = ValidationCode.TenantUserInSharePoint;
                    return false;
                }

                if (identity.Type.Equals(IdentityType.Group) && identity.Name.StartsWith("c:0"))
                {
                    code = ValidationCode.TenantGroupInSharePointOrSPBuildInGroup;
                    return false;
                }
            }

            // 9. Check IdentityName
            identityName = this.GetIdentityName(providerInstance.Name, identity.IdentifierNamePart);
            if (String.IsNullOrWhiteSpace(identityName))
            {
                code = ValidationCode.IdentityName;
                message = Resources.warning_IdentityName;
                return false;
            }

            // Only reached when every earlier check has passed.
            code = ValidationCode.Success;
            return true;
        }

        /// <summary>
        /// Builds "ProviderName:InstanceName" followed by the trimmed name part, then checks its
        /// shape for the provider type. It returns false with an empty fqn if anything throws, such
        /// as a null provider.
        /// </summary>
        internal bool TryParseFQN(ProviderInstance providerInstance, string identifierNamePart, out string fqn)
        {
            try
            {
                fqn = String.Format("{0}:{1}{2}", providerInstance.Provider.Name, providerInstance.Name, FormatIdentifierNamePart(identifierNamePart));
                if (providerInstance.Provider.Type.Type.Equals(SourceCode.Sync.Enums.ProviderType.AzureAD.ToString()) || providerInstance.Provider.Type.Type.Equals(SourceCode.Sync.Enums.ProviderType.MSGraph.ToString()) || providerInstance.Provider.Type.Type.Equals(SourceCode.Sync.Enums.ProviderType.AzureDirectoryGraphAPI.ToString()) || providerInstance.Provider.Type.Type.Equals(SourceCode.Sync.Enums.ProviderType.PowerShell.ToString()))
                {
                    // For the AzureAD, MSGraph, AzureDirectoryGraphAPI and PowerShell types, the
                    // only requirement is that a colon is present.
                    return fqn.Contains(":"); //AD/Azure Colon vs SAP _vs OData \
                }
                else
                {
                    var idxBackslashSlash = fqn.IndexOf("\\");
                    return fqn.IndexOf(":") < idxBackslashSlash && idxBackslashSlash > -1;
                }
            }
            catch
            {
                // Any exception yields an empty fqn and false, so ReadIdentities records
                // InvalidFQN and skips the row.
                fqn = String.Empty;
                return false;
            }
        }

        /// <summary>
        /// Adds the formatted name part to the instance name and trims the result, so spaces at
        /// either end of the combined string are dropped.
        /// </summary>
        internal string GetIdentityName(string providerInstanceName, string identifierNamePart)
        {
            return (providerInstanceName + FormatIdentifierNamePart(identifierNamePart)).Trim();
        }

        /// <summary>
        /// Null, empty or whitespace-only input is returned unchanged, not trimmed. Anything else
        /// has its leading and trailing whitespace removed.
        /// </summary>
        internal string FormatIdentifierNamePart(string identifierNamePart)
        {
            if (String.IsNullOrWhiteSpace(identifierNamePart)) { return identifierNamePart; }

            return identifierNamePart.Trim();
        }

        /// <summary>
        /// Convert the data into a serialized string to represent the custom properties
        /// </summary>
        /// <param name="context">The DB context to use</param>
        /// <param name="identity">The identity used to convert the properties for</param>
        /// <param name="identitiesManager">The list of managers used to convert properties with</param>
        /// <param name="identityProperties">The list of identity properties to convert</param>
        /// <returns>A string with the serialized properties used by the Identity data model</returns>
        internal string ConvertPropertiesToXml(SyncEngineContext context, IEnumerable<ProviderObjectProperty> providerObjectProperties, Identity identity, string identityName, IEnumerable<IdentityManagerResult> identitiesManager, string managerLabel, IEnumerable<IdentityProperty> identityProperties, bool replacePropNameWithIdentityName)
        {
            // Custom properties need to be defined in a way that is updatable. Initially, we need to add defaults
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Names of computed properties are collected so that stored values for them are left
            // out of the XML.
            var computedProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (providerObjectProperties != null)
            {
                foreach (var providerObjectProperty in providerObjectProperties)
                {
                    if (providerObjectProperty.ComputedProperty)
                    {
                        computedProperties.Add(providerObjectProperty.Name);
                    }
                    else
                    {
                        // Non-computed properties start as empty strings. Add throws on a name
                        // repeated without regard to case, and since this is outside the try,
                        // ReadIdentities then logs the identity as failed.
                        properties.Add(providerObjectProperty.Name, String.Empty);
                    }
                }
            }

            try
            {
                IList<IdentityProperty> identityPropertiesFiltered;
                // A null list means a database query for this identity alone. ReadIdentities
                // always passes a list, so on that path the filtering happens in memory.
                if (identityProperties == null)
                {
                    identityPropertiesFiltered = context.IdentityProperties
                        .Where(ip => ip.ProviderInstanceId.Equals(identity.ProviderInstanceId) && ip.HashKey.Equals(identity.HashKey) && !computedProperties.Contains(ip.Name))
                        .ToList();
                }
                else
                {
                    identityPropertiesFiltered = identityProperties.Where(w => !computedProperties.Contains(w.Name)).ToList();
                }

                // Replace specific custom properties with provider data
                foreach (var identityProperty in identityPropertiesFiltered)
                {
                    // Stored values overwrite the defaults, and names the provider object does not
                    // declare are added as new entries.
                    properties[identityProperty.Name] = identityProperty.Value ?? string.Empty; // Takes care of DB null and .NET null
                }

                if (replacePropNameWithIdentityName)
                {
                    // Overwrites any stored "Name" with the computed identity name, unless the
                    // provider is listed for legacy behaviour.
                    properties["Name"] = identityName;
                }

                // DisplayName is copied without a null check. A null value is still written as an
                // empty value by GeneratePropertiesXml.
                properties["DisplayName"] = identity.DisplayName;
                properties["Description"] = identity.Description ?? string.Empty;
                properties["Email"] = identity.Email ?? string.Empty;

                // The manager is filled only when the identity has a ManagerHashKey, a "Manager"
                // entry already exists and manager results were supplied.
                if (identity.ManagerHashKey != null && properties.ContainsKey("Manager") && identitiesManager != null)
                {
                    // Manager rows are matched on the identity's own ProviderInstanceId and
                    // HashKey, and the first match wins. Example: label "Dir:" and manager name
                    // "boss" give "Dir:boss".
                    var identityManagerName = identitiesManager.FirstOrDefault(i => i.ProviderInstanceId.Equals(identity.ProviderInstanceId) && i.HashKey.Equals(identity.HashKey))?.ManagerName ?? String.Empty; //Fetch Manager Name based on current ManagerHashKey.
                    properties["Manager"] = String.IsNullOrWhiteSpace(identityManagerName) ? String.Empty : managerLabel + identityManagerName;
                }
                
                // A query for each identity. If no instance is found, the null dereference on the
                // next line jumps to the catch, which returns the properties built so far.
                var providerInstance = context.ProviderInstances.FirstOrDefault(p => p.Id == identity.ProviderInstanceId);
                var providerType = providerInstance.Provider.Type.Type;
                
                if (providerType == SourceCode.Sync.Enums.ProviderType.AzureAD.ToString() || providerType == SourceCode.Sync.Enums.ProviderType.PowerShell.ToString())
                {
                    var propObjectId = identityPropertiesFiltered.FirstOrDefault(p => p.Name == "ObjectId");
                    // For AzureAD and PowerShell types, ObjectSID copies the ObjectId property's
                    // value. If ObjectId is missing, it becomes null and is written as empty.
                    properties["ObjectSID"] = propObjectId?.Value;
                }

                // Turns the finished dictionary into the XML text stored in the Properties column.
                return this.GeneratePropertiesXml(properties);
            }
            catch
            {
                // Ignore any property mapping error.
                return this.GeneratePropertiesXml(properties);
            }
        }

        /// <summary>
        /// Writes each entry as an item element with name and value attributes under a namespaced
        /// properties root. Blank values become empty strings.
        /// </summary>
        private string GeneratePropertiesXml(Dictionary<string, string> properties)
        {
            var ns = (XNamespace)"http://schemas.vendor.example/identity/customProperties.xsd";
            // A value containing any character not allowed in XML is passed through
            // XmlConvert.EncodeName, which escapes characters as _xHHHH_. Example: "a" + U+0001 +
            // "b" becomes "a_x0001_b".
            var xml = new XElement(
                ns + "properties",
                from property in properties
                select new XElement(ns + "item", new XAttribute("name", property.Key), new XAttribute("value", string.IsNullOrWhiteSpace(property.Value) ? string.Empty : property.Value.All(ch => XmlConvert.IsXmlChar(ch)) ? property.Value : XmlConvert.EncodeName(property.Value))));
            return xml.ToString();
        }

        /// <summary>
        /// Queues an audit row only when auditing is enabled. Nothing is written until SaveChanges
        /// runs on the same context.
        /// </summary>
        internal static void WriteAuditEntry(SyncEngineContext context, ETLConfig etlConfig, Decimal percentageDTU, DateTime endTimeDTU, string task, int rowCount)
        {
            if (etlConfig.EnableAudit)
            {
                // TimeStamp uses local time, as does the DateTime.Now fallback for DTUEndTime.
                context.AuditEntries.Add(new IdentityAudit()
                {
                    TimeStamp = DateTime.Now,
                    DTUEndTime = endTimeDTU,
                    DTUPercentage = percentageDTU,
                    Task = task,
                    RowCount = rowCount
                });
            }
        }

        /// <summary>
        /// Opens a short-lived context using the configured command timeout just for the load check
        /// at the start of a cycle.
        /// </summary>
        private void EvaluateDTU(ETLConfig etlConfig)
        {
            using (var context = new SyncEngineContext(this.ConnectionString, etlConfig.CommandTimeoutSeconds))
            {
                EvaluateDTU(context, etlConfig);
            }
        }

        /// <summary>
        /// Asks the database for its current load through output parameters only. No rows are read.
        /// </summary>
        private static void EvaluateDTU(SyncEngineContext context, ETLConfig etlConfig)
        {
            var endTimeDTUSqlParm = new SqlParameter()
            {
                ParameterName = "DTUEndTime",
                SqlDbType = SqlDbType.DateTime,
                Direction = ParameterDirection.Output
            }; // https://stackoverflow.com/a/32974138
            var percentageDTUSqlParm = new SqlParameter() { ParameterName = "DTUPercentage", SqlDbType = SqlDbType.Decimal, Direction = ParameterDirection.Output };

            var sqlParms = new[] { endTimeDTUSqlParm, percentageDTUSqlParm };
            context.Database.ExecuteSqlRaw("[SyncEngine].[GetDTUStatus] @DTUEndTime OUTPUT, @DTUPercentage OUTPUT", sqlParms);
            EvaluateDTUParameters(percentageDTUSqlParm, endTimeDTUSqlParm, etlConfig, out Decimal percentageDTU, out DateTime endTimeDTU);
            // The audit row count is 0 because this call reads no data rows.
            WriteAuditEntry(context, etlConfig, percentageDTU, endTimeDTU, nameof(EvaluateDTU), 0);
        }

        /// <summary>
        /// Converts the two output values and pauses when the load reaches the limit. Example:
        /// limit 80 and a reading of 85.5 make the thread sleep for DTUBackOffIntervalSeconds.
        /// </summary>
        internal static void EvaluateDTUParameters(SqlParameter percentageDTUSqlParm, SqlParameter endTimeDTUSqlParm, ETLConfig etlConfig, out Decimal percentageDTU, out DateTime endTimeDTU)
        {
            // A null or DBNull reading counts as zero load, so it triggers a pause only when the
            // limit is zero or below.
            percentageDTU = percentageDTUSqlParm.Value is DBNull || percentageDTUSqlParm.Value == null ? Decimal.Zero : (Decimal)percentageDTUSqlParm.Value;
            endTimeDTU = endTimeDTUSqlParm.Value is DBNull || endTimeDTUSqlParm.Value == null ? DateTime.Now : (DateTime)endTimeDTUSqlParm.Value;

            if (percentageDTU >= etlConfig.DTULimitPercentage)
            {
                // Thread.Sleep blocks the calling thread and ignores the cancellation token for
                // the whole back-off interval.
                Thread.Sleep(TimeSpan.FromSeconds(etlConfig.DTUBackOffIntervalSeconds));
            }
        }
    }
}
