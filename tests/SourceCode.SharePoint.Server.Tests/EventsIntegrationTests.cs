/*
 * Tests how processes are tied to lists and their events. K2IntegrationList stores which process
 * uses which list and events, and EventsIntegration takes a process's event receivers off a list.
 * Each test opens its own site at a distinct URL and adds integration items. It then checks both
 * the receivers left on the list and the items left in the integration list. The last test checks
 * that activating a feature through K2FeatureManager ends in SPFarmNotAvailableException.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SourceCode.SharePoint;
using SourceCode.SharePoint.Administration;
using SourceCode.SharePoint.Workflow.Integration;
using Xunit;

namespace SourceCode.SharePoint.Server.Tests
{
    public class EventsIntegrationTests
    {
        [Fact]
        public void RemovingAProcessDeletesOnlyTheReceiversNoOtherProcessOfTheListUses()
        {
            SPSite site = new SPSite("http://events.test/");
            K2SPContext context = new K2SPContext();
            context.Site = site;
            context.Web = site.RootWeb;
            // Lists.Add returns the new list's Guid, which is then used as the index to get the
            // list back.
            SPList list = site.RootWeb.Lists[site.RootWeb.Lists.Add("Orders", "", SPListTemplateType.GenericList)];

            K2IntegrationList integration = new K2IntegrationList(context);
            // Both processes are tied to "Orders" and both use ItemAdded, but only Approve uses
            // ItemUpdated, so removing Approve must leave the ItemAdded receiver in place.
            integration.AddOrUpdateItem(new K2IntegrationItem { ProcFullName = @"Orders\Approve", SourceListTitle = "Orders", Events = "ItemAdded;ItemUpdated", K2ServerName = "k2", K2ManagementServerName = "k2", SharePointRuntimeServiceSiteURL = "http://events.test/" });
            integration.AddOrUpdateItem(new K2IntegrationItem { ProcFullName = @"Orders\Notify", SourceListTitle = "Orders", Events = "ItemAdded", K2ServerName = "k2", K2ManagementServerName = "k2", SharePointRuntimeServiceSiteURL = "http://events.test/" });
            Register(list, "K2SPItemEvent_Added", SPEventReceiverType.ItemAdded);
            Register(list, "K2SPItemEvent_Updated", SPEventReceiverType.ItemUpdated);
            // "Audit" does not carry a K2 receiver name, so the removal below must not touch it
            // even though it listens to the same event type.
            Register(list, "Audit", SPEventReceiverType.ItemUpdated);

            new EventsIntegration(context).RemoveProcessK2EventsFromList(list.ID, @"Orders\Approve");

            // Expected result: K2SPItemEvent_Added stays because Notify still needs ItemAdded,
            // K2SPItemEvent_Updated goes because no remaining process uses ItemUpdated, and Audit
            // stays. The survivors keep their order of registration.
            Assert.Equal(new[] { "K2SPItemEvent_Added", "Audit" }, list.EventReceivers.Cast<SPEventReceiverDefinition>().Select(d => d.Name).ToArray());
            // Removing the process also drops its integration item, so only Notify is still listed
            // for "Orders".
            Assert.Equal(new[] { @"Orders\Notify" }, integration.GetIntegrationItemsForList("Orders").Select(i => i.ProcFullName).ToArray());
        }

        /// <summary>
        /// Builds an item for the "Orders" list with the same server and site values the first test
        /// spells out in full.
        /// </summary>
        static K2IntegrationItem Item(string process, string events)
        {
            return new K2IntegrationItem { ProcFullName = process, SourceListTitle = "Orders", Events = events, K2ServerName = "k2", K2ManagementServerName = "k2", SharePointRuntimeServiceSiteURL = "http://events.test/" };
        }

        [Fact]
        public void AnItemWithoutEventsIsPassedOverWhenFindingOrRemovingAProcess()
        {
            SPSite site = new SPSite("http://noevents.test/");
            K2IntegrationList integration = new K2IntegrationList(new K2SPContext { Site = site, Web = site.RootWeb });
            // This item has null Events, so both the event lookup and the removal have to skip it
            // instead of failing on it.
            integration.AddOrUpdateItem(Item(@"Orders\Draft", null));
            integration.AddOrUpdateItem(Item(@"Orders\Approve", "ItemAdded"));

            // Only Approve lists ItemAdded, so the lookup returns it even though the Draft item
            // comes first.
            Assert.Equal(@"Orders\Approve", integration.GetIntegrationItemForEvents("Orders", "ItemAdded").ProcFullName);
            Assert.True(integration.RemoveItem("Orders", @"Orders\Approve"));
        }

        [Fact]
        public void RemovingOneWebsAssociationKeepsTheProcessForTheOtherWebsOnly()
        {
            SPSite site = new SPSite("http://associations.test/");
            K2IntegrationList integration = new K2IntegrationList(new K2SPContext { Site = site, Web = site.RootWeb });
            integration.AddOrUpdateItem(Item(@"Orders\Approve", "ItemAdded"));
            // The integration items are stored in a list whose title is the root web's ID, so the
            // test fetches it by that string.
            SPList list = site.RootWeb.Lists[site.RootWeb.ID.ToString()];
            list.Fields.Add("Associations", SPFieldType.Note, false);
            Guid kept = Guid.NewGuid(), removed = Guid.NewGuid();
            // The item's Associations field holds web IDs joined by commas, here two of them.
            list.Items[0]["Associations"] = kept + "," + removed;
            list.Items[0].Update();

            // Passing a web ID removes only that web's association and reports success.
            Assert.True(integration.RemoveItem(removed, "Orders", @"Orders\Approve"));

            Assert.Empty(integration.GetIntegrationItemsForList(removed, "Orders"));
            // The other web still sees the process, so the item itself was kept.
            Assert.Single(integration.GetIntegrationItemsForList(kept, "Orders"));
        }

        [Fact]
        public void CreatingTheListOverAnOlderOneMakesItsFolioMultiLine()
        {
            SPSite site = new SPSite("http://folio.test/");
            // Sets up a list that already exists under the integration list's title, with Folio as
            // a single-line Text field.
            SPList list = site.RootWeb.Lists[site.RootWeb.Lists.Add(site.RootWeb.ID.ToString(), "", SPListTemplateType.ExtendedList)];
            list.Fields.Add("Folio", SPFieldType.Text, false);

            new K2IntegrationList(new K2SPContext { Site = site, Web = site.RootWeb }).CreateList();

            // CreateList does not fail on the existing list. It changes Folio to a multi-line Note
            // field.
            Assert.Equal(SPFieldType.Note, list.Fields["Folio"].Type);
        }

        /// <summary>
        /// Adds a receiver to the list under the given name and event type. All receivers get the
        /// same Data.
        /// </summary>
        static void Register(SPList list, string name, SPEventReceiverType type)
        {
            SPEventReceiverDefinition definition = list.EventReceivers.Add();
            definition.Name = name;
            definition.Type = type;
            definition.Data = "process";
            definition.Update();
        }

        [Fact]
        public void ActivatingAFeatureStopsAtTheFarm()
        {
            new SPSite("http://features.test/");

            // The site opens, but activation throws SPFarmNotAvailableException.
            Assert.Throws<SPFarmNotAvailableException>(() => new K2FeatureManager().ActivateK2Feature("http://features.test/", InternalNames.Features.K2SettingsFeatureId, false));
        }
    }
}
