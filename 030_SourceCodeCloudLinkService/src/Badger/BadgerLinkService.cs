/*
 * Runs a background loop that periodically pulls provider data into the identity repository for
 * the current environment. Initialize stores the marshalling objects, reads the environment guid
 * and builds an IdentityRepository from the HostserverDB connection string unless one was
 * injected; it must run before Start, which reads _serviceMarshalling. Start looks up the hosted
 * IIdentityService and launches Sync on the thread pool only when that service's ResolvingEnabled
 * is false. Sync reads the interval, optionally waits out pending SyncEngine migrations, then
 * repeats wait-then-process until cancelled, taking each next interval from ProcessProviderData.
 * Failures go to both the repo logger and the hosted logger.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Storage.Sql;
using SourceCode.Sync.Storage.Sql.Interfaces;
using SourceCode.Sync.Storage.Sql.Repositories;

namespace SourceCode.CloudLinkService.Badger
{
    /// <summary>
    /// Provides the methods to transfer cloud identity data to the host server.
    /// </summary>
    public class BadgerLinkService : ICloudService
    {
        /// <summary>
        /// Receives start, stop and failure notifications for every phase; required, since the
        /// constructor rejects null.
        /// </summary>
        private readonly ISyncEngineRepoLogger _logger;
        /// <summary>
        /// Hosted-server logger looked up in Initialize; it can be null, so every use goes through
        /// the null-conditional operator.
        /// </summary>
        private ILogger _hsLogger;
        /// <summary>
        /// Identity store; when it is still null at Initialize, one is created for the environment.
        /// </summary>
        internal IIdentityRepository _repo;
        private IServiceMarshalling _serviceMarshalling;
        private IServerMarshaling _serverMarshalling;
        private int _serverId;
        private Guid _environmentId;
        /// <summary>
        /// When false, Sync skips the wait for pending SyncEngine migrations; the public
        /// constructor ends up passing true.
        /// </summary>
        private readonly bool _checkSyncEngineMigrationComplete;

        /// <inheritdoc />
        public CloudServiceParameters CloudServiceParameters => CloudServiceParameters.ClusterSingleton;

        /// <summary>
        /// Initializes a new instance of the <see cref="BadgerLinkService"/> class.
        /// </summary>
        public BadgerLinkService() : this(null, SyncEngineRepoLogger.Default)
        { }

        /// <summary>
        /// Keeps the migration check on; the public constructor comes through here with a null
        /// repository and the default logger.
        /// </summary>
        internal BadgerLinkService(IIdentityRepository repo, ISyncEngineRepoLogger logger) : this(repo, logger, true)
        { }

        internal BadgerLinkService(IIdentityRepository repo, ISyncEngineRepoLogger logger, bool checkSyncEngineMigrationComplete)
        {
            _repo = repo;
            _logger = logger ?? throw new ArgumentException(nameof(logger));
            _checkSyncEngineMigrationComplete = checkSyncEngineMigrationComplete;
        }

        #region Public Methods

        /// <summary>
        /// Initializes the service.
        /// </summary>
        /// <param name="serviceMarshalling">The <see cref="IServiceMarshalling" /> instance that provides access to common services.</param>
        /// <param name="serverMarshalling">The <see cref="IServerMarshaling" /> instance that provides access to appliance specific functionality.</param>
        public void Initialize(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
        {
            _logger.InitializeStart();
            _serviceMarshalling = serviceMarshalling;
            _serverMarshalling = serverMarshalling;
            // Requires a non-null serviceMarshalling; the load-balanced context supplies both the
            // server id and the environment guid.
            _serverId = _serviceMarshalling.GetLoadBalancedServerManagerContext().CurrentServerId;
            _environmentId = _serviceMarshalling.GetLoadBalancedServerManagerContext().Environment.Guid;
            _hsLogger = (ILogger)_serviceMarshalling?.GetHostedService(typeof(ILogger));

            // A repository supplied through the internal constructors is kept; otherwise one is
            // scoped to the environment guid read above.
            if (_repo == null)
            {
                _repo = new IdentityRepository(_environmentId, GetConnectionString());
            }
            _logger.InitializeStop();
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        public void Start(CancellationToken cancellationToken)
        {
            // Declared outside the try so the finally can always report it; it stays false if the
            // lookup throws.
            var resolvingEnabled = false;
            try
            {
                _logger.StartStart();
                var service = (IIdentityService)_serviceMarshalling.GetHostedService(typeof(IIdentityService));

                // A missing identity service throws; the catch logs StartFailed and rethrows to
                // the caller.
                if (service == null)
                    throw new ArgumentException("identityService");

                resolvingEnabled = service.ResolvingEnabled;
                // With resolving enabled no sync loop is started; the finally still logs StartStop
                // with true.
                if (resolvingEnabled)
                {
                    return;
                }

                // Start returns without waiting; the token stops the task from starting if already
                // cancelled and is also observed by Sync's delays.
                var task = Task.Run(() => Sync(cancellationToken), cancellationToken);
                //Do not await need to wait until cancellation requested to await
            }
            catch (Exception e)
            {
                _logger.StartFailed(e);
                throw;
            }
            finally
            {
                _logger.StartStop(resolvingEnabled);
            }
        }

        internal async Task Sync(CancellationToken cancellationToken)
        {
            // This default is kept only if GetETLInterval throws; whatever value is current at
            // exit is reported to SyncStop.
            var intervalSeconds = 60;
            try
            {
                _logger.SyncStart();

                // Get ETL src environment interval settings
                intervalSeconds = _repo.GetETLInterval(ServiceGuid);

                // Check SyncEngine Database Migration is completed
                if (_checkSyncEngineMigrationComplete)
                {
                    // The context is disposed once no migrations remain; the pending list is
                    // re-queried after each wait of intervalSeconds, and a cancellation during
                    // that wait is caught by the outer catch and logged as SyncFailed.
                    using (var syncContext = new SyncEngineContext(GetConnectionString()))
                    {
                        while (syncContext.Database.GetPendingMigrations().Any())
                        {
                            _hsLogger?.LogWarningMessage(nameof(BadgerLinkService), "ETL delayed due to Pending SyncEngine Database Schema Migrations.");
                            await Task.Delay(TimeSpan.FromSeconds(intervalSeconds), cancellationToken);
                        }
                    }
                }

                // Each pass waits first and processes second, so with an interval of 60 the first
                // ProcessProviderData call happens about 60 seconds after Sync begins.
                while (true)
                {
                    // Checked before LoopStart so a cancel seen between passes ends the loop
                    // without logging a failure.
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    _logger.LoopStart();
                    try
                    {
                        _hsLogger?.LogInfoMessage(nameof(BadgerLinkService), $"ETL Scheduled Sync will run in {intervalSeconds} seconds");
                        // Cancellation during this delay throws OperationCanceledException, which
                        // the handler below turns into a return.
                        await Task.Delay(TimeSpan.FromSeconds(intervalSeconds), cancellationToken);

                        _hsLogger?.LogInfoMessage(nameof(BadgerLinkService), "ETL Scheduled Sync Started");

                        // Sync Incoming Changes 
                        intervalSeconds = _repo.ProcessProviderData(ServiceGuid, cancellationToken);

                        _hsLogger?.LogInfoMessage(nameof(BadgerLinkService), "ETL Scheduled Sync Finished");
                    }
                    catch (OperationCanceledException)
                    {
                        // The inner finally (LoopStop) and the outer finally (SyncStop) still run
                        // on this return.
                        return;
                    }
                    catch (Exception e)
                    {
                        // The loop continues after other failures, keeping the previous
                        // intervalSeconds because the assignment from ProcessProviderData never
                        // happened.
                        _logger.LoopFailed(e);
                        _hsLogger?.LogErrorMessage(nameof(BadgerLinkService), $"ETL Scheduled Sync Failed: {e.Message}");
                    }
                    finally
                    {
                        _logger.LoopStop();
                    }
                }
            }
            catch (Exception e)
            {
                // Reached by failures outside the loop body: the interval read, the migration
                // check, or cancellation during the migration wait.
                _logger.SyncFailed(e);
            }
            finally
            {
                _logger.SyncStop(intervalSeconds);
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Used by both Initialize and Sync; a missing entry or empty value throws
        /// ConfigurationErrorsException, which propagates from Initialize but is logged as
        /// SyncFailed in Sync.
        /// </summary>
        private string GetConnectionString()
        {
            var connectionString = ConfigurationManager.ConnectionStrings["HostserverDB"];
            if (string.IsNullOrEmpty(connectionString?.ConnectionString))
                throw new ConfigurationErrorsException("HostserverDB connection string not found.");

            return connectionString.ConnectionString;
        }

        #endregion

        /// <summary>
        /// Passed to the repository for both the interval lookup and each processing pass.
        /// </summary>
        internal static readonly Guid ServiceGuid = new Guid("579e84d3-758b-42f6-a6db-ab1bd63c0296");
    }
}
