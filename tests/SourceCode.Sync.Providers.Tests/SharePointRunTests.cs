/*
 * Runs the SharePoint provider end to end against a LocalSite whose answer function defers to
 * ProviderRunTests.SharePointAnswer and overrides at most one endpoint per test. Each test builds
 * a store bound to the site through ProviderRunTests.SharePointStore, runs it with
 * ProviderRunTests.Run, then reads the run records, the saved state or the written instructions
 * back from that store.
 */
using System;
using System.Linq;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Storage.Sql.Models;
using Xunit;
using ProviderObject = SourceCode.Sync.Storage.Sql.Models.ProviderObject;

namespace SourceCode.Sync.Providers.Tests
{
    /// <summary>
    /// SharePoint runs against the local site, as the local sync client runs them.
    /// </summary>
    public class SharePointRunTests
    {
        [Fact]
        public void AFirstRunWhoseUsersRequestFailsFailsAndStartsNoChangeLog()
        {
            // Any request for the site users makes the answer function throw, which LocalSite
            // turns into a 500 response carrying the exception text, so the provider sees a failed
            // HTTP call rather than an empty list.
            using (var site = new LocalSite((request, body) => request.Contains("/_api/web/siteusers")
                ? throw new InvalidOperationException("The site is busy.")
                : ProviderRunTests.SharePointAnswer(request, body)))
            {
                var store = ProviderRunTests.SharePointStore(site);

                // The run must surface an error, leave no state behind so the next run still
                // starts from scratch, and record its one run as Failed.
                Assert.NotNull(Record.Exception(() => ProviderRunTests.Run(store)));
                Assert.Null(store.State);
                Assert.Equal(RunStatus.Failed, store.Runs.Single().RunStatus);
            }
        }

        [Fact]
        public void AGroupIsWrittenWithItsJoinRequestFlag()
        {
            using (var site = new LocalSite((request, body) => request.Contains("/_api/web/sitegroups")
                ? "{\"value\":[{\"Id\":3,\"Title\":\"Owners\",\"LoginName\":\"Owners\",\"AllowRequestToJoinLeave\":true,\"Users\":[]}]}"
                : ProviderRunTests.SharePointAnswer(request, body)))
            {
                var store = ProviderRunTests.SharePointStore(site);
                // The store's object definitions declare the Group property that the assertion
                // below reads back from the written instruction.
                store.Objects.Add(new ProviderObject { Name = "Group", Properties = { new ProviderObjectProperty { Name = "AllowRequestToJoinLeave" } } });
                ProviderRunTests.Run(store);

                var group = store.Of<PropertyInstruction>().Single(p => p.Key.StringValue == "3");
                // The JSON boolean true comes back as the string "True", the form bool.ToString
                // gives.
                Assert.Equal("True", group.Properties.Single(p => p.Name == "AllowRequestToJoinLeave").Value);
            }
        }

        [Fact]
        public void AStoredSkipDeletedSettingGivesWayToTheJobs()
        {
            using (var site = new LocalSite((request, body) => ProviderRunTests.SharePointAnswer(request, body)))
            {
                var store = ProviderRunTests.SharePointStore(site);
                // A stored SkipDeleted value must not stop the run, which still completes.
                store.Settings["SkipDeleted"] = "True";
                ProviderRunTests.Run(store);

                Assert.Equal(RunStatus.Completed, store.Runs.Single().RunStatus);
            }
        }
    }
}
