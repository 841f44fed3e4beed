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
            SPList list = site.RootWeb.Lists[site.RootWeb.Lists.Add("Orders", "", SPListTemplateType.GenericList)];

            K2IntegrationList integration = new K2IntegrationList(context);
            integration.AddOrUpdateItem(new K2IntegrationItem { ProcFullName = @"Orders\Approve", SourceListTitle = "Orders", Events = "ItemAdded;ItemUpdated", K2ServerName = "k2", K2ManagementServerName = "k2", SharePointRuntimeServiceSiteURL = "http://events.test/" });
            integration.AddOrUpdateItem(new K2IntegrationItem { ProcFullName = @"Orders\Notify", SourceListTitle = "Orders", Events = "ItemAdded", K2ServerName = "k2", K2ManagementServerName = "k2", SharePointRuntimeServiceSiteURL = "http://events.test/" });
            Register(list, "K2SPItemEvent_Added", SPEventReceiverType.ItemAdded);
            Register(list, "K2SPItemEvent_Updated", SPEventReceiverType.ItemUpdated);
            Register(list, "Audit", SPEventReceiverType.ItemUpdated);

            new EventsIntegration(context).RemoveProcessK2EventsFromList(list.ID, @"Orders\Approve");

            Assert.Equal(new[] { "K2SPItemEvent_Added", "Audit" }, list.EventReceivers.Cast<SPEventReceiverDefinition>().Select(d => d.Name).ToArray());
            Assert.Equal(new[] { @"Orders\Notify" }, integration.GetIntegrationItemsForList("Orders").Select(i => i.ProcFullName).ToArray());
        }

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

            Assert.Throws<SPFarmNotAvailableException>(() => new K2FeatureManager().ActivateK2Feature("http://features.test/", InternalNames.Features.K2SettingsFeatureId, false));
        }
    }
}
