/*
 * Drives SyncLocalClient with a scripted ISyncRepository whose single function answers every
 * member call by name, and checks that a run failing while it records its start still releases the
 * instance lock it took.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Providers.Legacy;
using SourceCode.Sync.Runtime;
using Xunit;

namespace SourceCode.Sync.Providers.Tests
{
    public class SyncLocalClientTests
    {
        [Fact]
        public void A_run_whose_start_cannot_be_recorded_unlocks_its_instance()
        {
            var store = new SyncStore("K2", "Legacy", typeof(LegacyProvider));
            // Each unlock call's argument array is kept so the test can check there was exactly
            // one and what it passed.
            var unlocks = new List<object[]>();
            var repository = Stand<ISyncRepository>.In((name, args) =>
            {
                switch (name)
                {
                    case "TryLockProviderInstance":
                        // The lock succeeds by writing the instance into the last argument, the
                        // out parameter, and returning true.
                        args[args.Length - 1] = store.Instance;
                        return true;
                    case "AddRunHistoryEntry":
                        // Recording the run start fails after the lock is already held, the point
                        // where the lock must be given back.
                        throw new InvalidOperationException("The run history cannot be written.");
                    case "UpdateProviderInstanceActiveServerId":
                        unlocks.Add(args);
                        return null;
                    default:
                        return null;
                }
            });

            using (var client = new SyncLocalClient(Host.Create(), repository, null))
            {
                // The repository's exception must reach the caller rather than be swallowed, and
                // the lock must still be released on the way out.
                Assert.Throws<InvalidOperationException>(() => client.RunSyncJob(new SyncJob(store.Instance.Provider.Name, store.Instance.Name, false, null, CancellationToken.None)));
            }

            // Left locked, the instance would refuse every later sync.
            Assert.Equal(new object[] { 7, null }, Assert.Single(unlocks));
        }
    }
}
