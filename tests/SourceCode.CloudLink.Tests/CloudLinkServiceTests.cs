/*
 * Tests the cloud link service in two ways. First, a real host server engine loads the service and
 * its startup throws once the identity link reaches the database environment lookup. Second, a
 * service built by hand is driven through its allocation and server-running events to show when
 * the singleton sync's cancellation source is created, kept and disposed. A separate test runs the
 * link's sync loop against an in-memory repository whose first run throws, showing that the loop
 * keeps processing at each interval until it is cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.CloudLinkService;
using SourceCode.CloudLinkService.Badger;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Storage.Sql;
using Xunit;

// Host engines share their log file: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.CloudLink.Tests
{
    public class CloudLinkServiceTests
    {
        [Fact]
        public void TheHostLoadsTheCloudLinkServiceUpToTheEnvironmentOfItsDatabaseAndStartsSingletonsOnlyOnARunningAllocatedServer()
        {
            using (var engine = new HostServerEngine())
            {
                try
                {
                    // The host loads the service by its configured name and hands it the session manager; the cloud
                    // identity link then asks for the environment that the host server database holds, which this
                    // machine lacks.
                    var failure = Assert.Throws<NullReferenceException>(() => engine.StartHostServer());
                    // The stack trace proves the exception comes from the link's Initialize
                    // reached through TryInitialize, not from some other part of host startup.
                    Assert.Contains(typeof(BadgerLinkService).FullName + ".Initialize", failure.StackTrace);
                    Assert.Contains(typeof(CloudLinkService.CloudLinkService).FullName + ".TryInitialize", failure.StackTrace);

                    // A service initialised directly with the engine's marshalling contexts lets
                    // the event handlers be driven without the startup that fails above.
                    var service = new CloudLinkService.CloudLinkService();
                    ((IHostableType)service).Init(engine.GetServiceMarshallingContext(), engine.GetServerMarshallingContext());

                    // The singleton sync starts only once this server runs, and stops when it loses the allocation.
                    service.OnServiceAllocated(null, EventArgs.Empty);
                    // An allocation before the server runs starts nothing, so no cancellation
                    // source exists yet.
                    Assert.Null(service._cancellationToken);
                    service.OnServerRunning(null, EventArgs.Empty);
                    service.OnServiceAllocated(null, EventArgs.Empty);
                    var running = service._cancellationToken;
                    Assert.NotNull(running);
                    service.OnServiceAllocated(null, EventArgs.Empty);
                    // A repeat allocation while already running keeps the same source instead of
                    // starting a second sync.
                    Assert.Same(running, service._cancellationToken);
                    service.OnServiceDeallocated(null, EventArgs.Empty);
                    Assert.Null(service._cancellationToken);
                    // Deallocation disposes the source as well as clearing the field, so reading
                    // Token from the old reference throws.
                    Assert.Throws<ObjectDisposedException>(() => running.Token);

                    // Once unloaded, a new allocation starts nothing.
                    ((IHostableType)service).Unload();
                    service.OnServiceAllocated(null, EventArgs.Empty);
                    Assert.Null(service._cancellationToken);
                }
                finally
                {
                    // Stopping in finally leaves the engine stopped even when an assertion fails;
                    // with parallel runs disabled, the next test starts only after this.
                    engine.StopHostServer();
                }
            }
        }

        [Fact]
        public async Task TheSyncLoopProcessesTheProviderDataEachIntervalUntilCancelled()
        {
            var repository = new Repository();
            var link = new BadgerLinkService(repository, SyncEngineRepoLogger.Default, false);
            using (var cancellation = new CancellationTokenSource())
            {
                // The sync task is started but not awaited, so the test can wait for a successful
                // run and then cancel it.
                var sync = link.Sync(cancellation.Token);
                // Only a successful run releases the semaphore, and the first run throws, so a
                // pass here means the loop carried on past that failure; ten seconds bounds the
                // wait.
                Assert.True(repository.Processed.Wait(TimeSpan.FromSeconds(10)));
                cancellation.Cancel();
                // Awaiting after cancellation fails the test if the loop ends by throwing, so the
                // loop must return normally once cancelled.
                await sync;
            }

            Assert.Equal(BadgerLinkService.ServiceGuid, repository.ConfigId);
            // At least two calls, not exactly two, since the loop may start another run before the
            // cancellation lands.
            Assert.True(repository.Calls >= 2, "the failing run is logged and the loop goes on");
        }

        private sealed class Repository : IIdentityRepository
        {
            /// <summary>
            /// Starts at zero so Wait blocks until the first successful run releases it.
            /// </summary>
            public readonly SemaphoreSlim Processed = new SemaphoreSlim(0);
            public Guid ConfigId;
            public int Calls;

            /// <summary>
            /// Records which config id the loop asks about, and returns 1 so runs follow each other
            /// with the shortest non-zero interval.
            /// </summary>
            public int GetETLInterval(Guid configId)
            {
                ConfigId = configId;
                return 1;
            }

            public int ProcessProviderData(Guid configId, CancellationToken cancellationToken)
            {
                // The loop calls from another thread while the test reads Calls, so the count is
                // raised atomically; only the first call throws.
                if (Interlocked.Increment(ref Calls) == 1)
                {
                    throw new InvalidOperationException("The first run fails.");
                }

                Processed.Release();
                return 1;
            }

            public void AddOrUpdateSyncStatus(string hostName, string target, string status)
            {
            }
        }
    }
}
