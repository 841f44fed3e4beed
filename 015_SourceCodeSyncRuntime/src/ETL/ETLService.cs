/*
 * Runs a background loop that repeatedly asks the identity repository to process provider data,
 * but only when the hosted identity service is not already resolving. Initialize must run before
 * Start: it keeps the hosting marshalling objects, reads the current server and environment, and,
 * when no repository was injected, builds a SQL-backed IdentityRepository from the HostserverDB
 * connection string. Start reads the identity service's ResolvingEnabled flag and, if it is false,
 * launches Sync on a thread-pool task without awaiting it. Sync waits an interval, processes data,
 * and uses the interval the repository returns for the next wait until the token is cancelled.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Storage.Sql;
using SourceCode.Sync.Storage.Sql.Interfaces;
using SourceCode.Sync.Storage.Sql.Repositories;
using System;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Sync.Runtime.ETL
{
    public class ETLService
    {
        internal readonly ISyncEngineRepoLogger _logger;
        private ILogger _hsLogger;
        /// <summary>
        /// Stays null after the public constructor until Initialize creates it; the internal
        /// constructor lets a caller supply one instead.
        /// </summary>
        internal IIdentityRepository _repo;
        private IServiceMarshalling _serviceMarshalling;
        private IServerMarshaling _serverMarshalling;
        private int _serverId;
        private Guid _environmentId;

        internal static readonly Guid ServiceGuid = new Guid("{579E84D3-758B-42F6-A6DB-AB1BD63C0296}");

        /// <summary>
        /// A null repository here makes Initialize build one once the environment id is known.
        /// </summary>
        public ETLService() : this(null, SyncEngineRepoLogger.Default)
        {
        }

        internal ETLService(IIdentityRepository repo, ISyncEngineRepoLogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentException("logger");
            }

            _repo = repo;
            _logger = logger;
        }

        public void Initialize(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
        {
            _logger.InitializeStart();

            _serviceMarshalling = serviceMarshalling;
            _serverMarshalling = serverMarshalling;

            _serverId = _serviceMarshalling.GetLoadBalancedServerManagerContext().CurrentServerId;
            _environmentId = _serviceMarshalling.GetLoadBalancedServerManagerContext().Environment.Guid;
            _hsLogger = (ILogger)_serviceMarshalling?.GetHostedService(typeof(ILogger));

            // The default repository is built only when none was injected, so an injected
            // repository is kept.
            if (_repo == null)
            {
                _repo = new IdentityRepository(_environmentId, GetConnectionString());
            }

            _logger.InitializeStop();
        }

        public void Start(CancellationToken cancellationToken)
        {
            bool serviceResolvingEnabled = false;

            try
            {
                _logger.StartStart();

                // A missing hosted service, or one that is not an IIdentityService, throws; the
                // catch below logs it through StartFailed and rethrows it.
                if (!(_serviceMarshalling.GetHostedService(typeof(IIdentityService)) is IIdentityService identityService))
                {
                    throw new ArgumentException("identityService");
                }

                serviceResolvingEnabled = identityService.ResolvingEnabled;
                //ETL service should not start when Identity Service is running
                //This is to prevent multiple instances of identity profile resolution in Cloud Lite scenario
                if (serviceResolvingEnabled)
                {
                    // Returning here still runs the finally block, so StartStop is logged with
                    // true.
                    return;
                }

                // Start does not wait for Sync; Sync catches and logs its own failures, so they
                // never reach the caller. The token passed to Task.Run only stops the task from
                // starting if cancellation is already requested.
                Task.Run(() => Sync(cancellationToken), cancellationToken);
            }
            catch (Exception e)
            {
                _logger.StartFailed(e);
                throw;
            }
            finally
            {
                _logger.StartStop(serviceResolvingEnabled);
            }
        }

        internal async Task Sync(CancellationToken cancellationToken)
        {
            // The fallback of 60 is kept only if GetETLInterval throws; the outer catch then logs
            // the failure and SyncStop reports 60.
            int intervalSeconds = 60;

            try
            {
                _logger.SyncStart();
                // The first wait uses the stored interval and later waits use what
                // ProcessProviderData returns; for example 300 from here gives a 300-second first
                // wait, and a returned 120 makes the next wait 120 seconds.
                intervalSeconds = _repo.GetETLInterval(ServiceGuid);

                while (true)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // This check catches cancellation that arrives while ProcessProviderData
                        // runs without throwing.
                        break;
                    }

                    _logger.LoopStart();

                    try
                    {
                        _hsLogger?.LogInfoMessage("ETLService", $"ETL Scheduled Sync will run in {intervalSeconds} seconds");
                        // The delay observes the token, so cancelling during the wait throws
                        // TaskCanceledException, an OperationCanceledException that ends Sync
                        // quietly.
                        await Task.Delay(TimeSpan.FromSeconds(intervalSeconds), cancellationToken);

                        _hsLogger?.LogInfoMessage("ETLService", $"ETL Scheduled Sync Started");

                        intervalSeconds = _repo.ProcessProviderData(ServiceGuid, cancellationToken);

                        _hsLogger?.LogInfoMessage("ETLService", $"ETL Scheduled Sync Finished");
                    }
                    catch (OperationCanceledException)
                    {
                        //Suppress
                        return;
                    }
                    catch (Exception e)
                    {
                        // Any other failure is logged and the loop goes on, retrying after the
                        // interval from the previous pass.
                        _logger.LoopFailed(e);
                        _hsLogger?.LogErrorMessage("ETLService", $"ETL Scheduled Sync Failed: {e.Message}");
                    }
                    finally
                    {
                        _logger.LoopStop();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.SyncFailed(e);
            }
            finally
            {
                _logger.SyncStop(intervalSeconds);
            }
        }

        /// <summary>
        /// A missing entry and an empty connection string both throw ConfigurationErrorsException,
        /// which propagates out of Initialize.
        /// </summary>
        private string GetConnectionString()
        {
            ConnectionStringSettings connectionStringSettings = ConfigurationManager.ConnectionStrings["HostserverDB"];

            if (string.IsNullOrEmpty(connectionStringSettings?.ConnectionString))
            {
                throw new ConfigurationErrorsException("HostserverDB connection string not found.");
            }

            return connectionStringSettings.ConnectionString;
        }
    }
}
