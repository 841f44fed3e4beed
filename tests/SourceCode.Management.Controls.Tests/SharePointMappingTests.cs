/*
 * Exercises how a package's SharePoint service instances, sites, lists and fields are mapped onto
 * a target server. Fields answers FindItems from a dictionary keyed by the queried namespace, and
 * Inline runs queued work on the calling thread, so every load has finished before the next
 * assert. List and Package build the references the mapping classes read: a server TypeRef, a site
 * TypeRef in the server's items namespace, and a list TypeRef in a namespace formed from those
 * two. FieldNamespace gives the key under which a list's fields are seeded, so each test fills
 * Fields for both lists before it asks for a comparison.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Management.Controls.Framework;
using Xunit;

namespace SourceCode.Management.Controls.Tests
{
    /// <summary>
    /// The SharePoint mapping pages of a deployment: the package's service instances paired with the server's,
    /// their sites and lists in a tree, a target list chosen and its fields compared with the source list's.
    /// </summary>
    public class SharePointMappingTests
    {
        /// <summary>
        /// The target server's items (service instances, lists, fields) by the namespace they are asked in.
        /// </summary>
        private class Fields : IQueryContext
        {
            /// <summary>
            /// Keys must equal the queried namespace string exactly, because the default comparer
            /// is ordinal. A namespace that was never seeded yields no items, not an error.
            /// </summary>
            public readonly Dictionary<string, string[]> ByNamespace = new Dictionary<string, string[]>();

            /// <summary>
            /// Every single-item lookup answers null, so FindItems is the only source of data.
            /// </summary>
            public GetItemResult GetItem(GetItemOptions options) => null;

            public FindItemsResult FindItems(QueryItemOptions options)
            {
                // names stays null when the namespace was never seeded, and the next line turns
                // that into an empty result.
                ByNamespace.TryGetValue(options.Item.Namespace, out var names);
                // Each name becomes a TypeRef in the namespace that was asked. For example,
                // seeding a namespace with Title and Amount yields two references, both in that
                // namespace.
                return new FindItemsResult((names ?? new string[0]).Select(n => (TypedItemRefBase)new TypeRef(n, options.Item.Namespace)));
            }
        }

        /// <summary>
        /// Runs the queued work at once, in order.
        /// </summary>
        private class Inline : IAsyncTaskManagerService
        {
            /// <summary>
            /// Running the work item at once means a view model's load completes before its setter
            /// returns. That is why the tests can assert Loaded straight after assigning Model.
            /// </summary>
            public void Enqueue(QueuePriority queuePriority, Action workItem) => workItem();
            public void Enqueue(QueuePriority priority, string startMessage, Action callback) => callback();
            public void Cancel() { }
            public bool IsProcessing => false;
            public bool IsAvailable => true;
            public void UpdateProgress(int totalItems, int itemsProcessed, string description) { }
            /// <summary>
            /// The accessors drop every subscriber, so progress is never raised.
            /// </summary>
            public event EventHandler<UIProgressChangedEventArgs> ProgressChanged { add { } remove { } }
            public void Activate() { }
            public void Deactivate() { }
            public void Dispose() { }
        }

        private static SharePointListInfo List(string site, string name)
        {
            var server = new TypeRef("http://sp", "urn:SourceCode/SharePoint/Items", new TypeRef("Server", "urn:SourceCode/SharePoint"));
            var siteNs = new FormalNamespace("urn:SourceCode/SharePoint/Items?http://sp", site).ToString();
            return new SharePointListInfo(server, new TypeRef(site, "urn:SourceCode/SharePoint/Items?http://sp"), new TypeRef(name, siteNs));
        }

        /// <summary>
        /// A list's fields live under its own namespace extended by its name. The tests seed fields
        /// under this key, and the comparisons then see them.
        /// </summary>
        private static string FieldNamespace(SharePointListInfo list) =>
            new FormalNamespace(FormalNamespace.Parse(list.Reference.Namespace), list.Name).ToString();

        [Fact]
        public void ListMappingComparesTheFieldsOfBothLists()
        {
            var source = List("/sites/hr", "Orders");
            // Both lists are named Orders but sit on different sites, so only their fields can
            // tell them apart.
            var target = List("/sites/finance", "Orders");
            var context = new Fields();
            context.ByNamespace[FieldNamespace(source)] = new[] { "Title", "Amount" };
            context.ByNamespace[FieldNamespace(target)] = new[] { "Title" };

            var mapping = new SharePointListMapping(source);
            // A new mapping has no target, so it asks for action.
            Assert.Equal(SharePointItemMappingStatus.ActionRequired, mapping.Status);

            mapping.SetTarget(target, context, null, null);
            // Amount exists only in the source, so the status is Bad and Amount is the single
            // difference.
            Assert.Equal(SharePointItemMappingStatus.Bad, mapping.Status);
            Assert.Equal("Amount", mapping.Differences.Single().Item);

            // Lower-case title still matches Title. Extra exists only in the target and is not
            // reported, so only source fields absent from the target count.
            context.ByNamespace[FieldNamespace(target)] = new[] { "title", "Amount", "Extra" };
            mapping.SetTarget(target, context, null, null);
            Assert.Equal(SharePointItemMappingStatus.OK, mapping.Status);
            Assert.Empty(mapping.Differences);

            // Clearing the target returns the mapping to ActionRequired.
            mapping.SetTarget(null, null, null, null);
            Assert.Equal(SharePointItemMappingStatus.ActionRequired, mapping.Status);
            // The /sites/none source has no seeded fields, and the test expects CheckTarget to
            // throw MissingSharePointItemException instead of answering false.
            Assert.Throws<MissingSharePointItemException>(() => mapping.CheckTarget(List("/sites/none", "Gone"), target, context, null, null));
        }

        /// <summary>
        /// A package whose SharePoint service objects, on the service instance HR, read three lists of two sites.
        /// </summary>
        private static Model Package(TypeRef instance)
        {
            var model = Model.Create("Sales");
            var server = new TypeRef("http://sp", "urn:SourceCode/SharePoint/Items", new TypeRef("Server", "urn:SourceCode/SharePoint"));
            // Each entry is site|list. Two of the lists share /sites/hr, so the tree tests can see
            // one site holding two lists.
            foreach (var pair in new[] { "/sites/it|Tickets", "/sites/hr|Orders", "/sites/hr|Leave" })
            {
                // Both halves come from splitting on the single separator. An entry without '|'
                // would throw on index 1.
                string site = pair.Split('|')[0], list = pair.Split('|')[1];
                var siteNs = new FormalNamespace("urn:SourceCode/SharePoint/Items?http://sp", site).ToString();
                // The setting is named after the list, and its namespace ends with the site path.
                // Orders and Leave therefore share a namespace, while Tickets gets its own.
                var setting = new ComplexType(list, "urn:SourceCode/SharePoint/ListSettings" + site, new TypeRef("ListSetting", "urn:SourceCode/SharePoint"));
                // The value is the string False, held as a String property rather than a boolean.
                setting.Members.Add(new Property("IsDocumentLibrary", setting.Namespace, new TypeRef(DataType.String), AssignableModifiers.ReadWrite, new ValueRef("False"), false));
                // The server, the site and then the list are referenced in that order. This chain
                // is what places the list under its site and server.
                setting.References.Add(server);
                setting.References.Add(new TypeRef(site, "urn:SourceCode/SharePoint/Items?http://sp", new TypeRef("Site", "urn:SourceCode/SharePoint")));
                setting.References.Add(new TypeRef(list, siteNs, new TypeRef("List", "urn:SourceCode/SharePoint")));
                model.Members.Add(setting);
                // The service object has the list's name and a site-suffixed namespace, like its
                // setting.
                var serviceObject = new ComplexType(list, "urn:SourceCode/SmartObjects/ServiceObject" + site, new TypeRef("ServiceObject", "urn:SourceCode/SmartObjects"));
                // A new TypeRef that copies the instance's name, namespace and base type ties each
                // of the three service objects to the same service instance.
                serviceObject.References.Add(new TypeRef(instance.Name, instance.Namespace, instance.BaseType));
                serviceObject.References.Add(new TypeRef(setting.Name, setting.Namespace, setting.BaseType));
                model.Members.Add(serviceObject);
            }
            return model;
        }

        /// <summary>
        /// The source service instance is HR. Its base type is the SharePoint service type in the
        /// service namespace.
        /// </summary>
        private static readonly TypeRef Instance = new TypeRef("HR", "urn:SourceCode/SmartObjects/ServiceInstance", new TypeRef("SourceCode.SmartObjects.Services.SharePoint.SharePointService", "urn:SourceCode/SmartObjects/Service"));

        [Fact]
        public void ServiceInstancesOfThePackageArePairedWithTheServersInstances()
        {
            var provider = new ServiceContainer();
            provider.AddService(typeof(IAsyncTaskManagerService), new Inline());
            var context = new Fields();
            // The server offers Intranet and Finance, seeded in that order.
            context.ByNamespace["urn:SourceCode/SmartObjects/ServiceInstance"] = new[] { "Intranet", "Finance" };
            provider.AddService(typeof(IQueryContext), context);

            var viewModel = new MapServicesInstanceControlViewModel { ServiceProvider = provider };
            // Assigning Model starts the load, which Inline completes before the setter returns.
            viewModel.Model = Package(Instance);

            Assert.Equal(LoadingState.Loaded, viewModel.MappingsLoadState);
            var mapping = viewModel.ServiceInstanceMappings.Single();
            Assert.Equal("HR", mapping.Source.Name);
            // The targets come back ordered by name, Finance before Intranet, even though they
            // were seeded the other way round.
            Assert.Equal(new[] { "Finance", "Intranet" }, mapping.Targets.Select(x => x.Name));
            // No target is chosen for the user.
            Assert.Null(mapping.Target);
            // The command to open the SharePoint items is refused while the mapping has no target.
            Assert.False(viewModel.OpenMapSharePointItems.CanExecute(mapping));
        }

        [Fact]
        public void MapTreeShowsTheServerSitesAndListsOfTheServiceInstance()
        {
            var provider = new ServiceContainer();
            provider.AddService(typeof(IAsyncTaskManagerService), new Inline());

            // There are no server instances and no IQueryContext here, so everything asserted
            // below comes from the package alone.
            var mapping = new ServiceInstanceMapping(provider, ServiceType.SharePoint, new ServiceInstanceInfo(Instance), new List<ServiceInstanceInfo>(), Package(Instance));

            // The mapping starts at Action.
            Assert.Equal(ServiceInstanceMappingStatus.Action, mapping.Status);
            // There is one list mapping for each of the three lists in the package.
            Assert.Equal(3, mapping.ListMappings.Count());
            var serverItem = Assert.IsType<SharePointServerTreeItem>(mapping.SharePointItemsModel.Root.Items.Single());
            // Sites are ordered by path, and the two hr lists share a single site item.
            Assert.Equal(new[] { "/sites/hr", "/sites/it" }, serverItem.Items.Select(x => x.Name));
            // Within a site, lists are ordered by name, so Leave comes before Orders.
            Assert.Equal(new[] { "Leave", "Orders" }, serverItem.Items[0].Items.Select(x => x.Name));
            // The first list item found is Leave, and its Parent is the very /sites/hr item.
            Assert.Same(serverItem.Items[0], serverItem.GetAllItems<SharePointListTreeItem>().First().Parent);
        }

        [Fact]
        public void TargetListsAreOfferedAndTheChosenOneComparedWithTheSource()
        {
            var provider = new ServiceContainer();
            provider.AddService(typeof(IAsyncTaskManagerService), new Inline());
            var context = new Fields();
            provider.AddService(typeof(IQueryContext), context);
            var mapping = new ServiceInstanceMapping(provider, ServiceType.SharePoint, new ServiceInstanceInfo(Instance), new List<ServiceInstanceInfo>(), Package(Instance));
            // Items[0] is /sites/hr, given the ordering shown above.
            var site = (SharePointSiteTreeItem)mapping.SharePointItemsModel.Root.Items.Single().Items[0];
            var finance = new SharePointSiteInfo(new TypeRef("/sites/finance", "urn:SourceCode/SharePoint/Items?http://sp"), new SharePointServerInfo(new TypeRef("http://sp", "urn:SourceCode/SharePoint/Items")));
            // Mapping the hr site to /sites/finance on the same server is what the select view
            // model reads to offer finance's lists.
            site.Mapping.SetTarget(finance, null);
            // The lists are seeded unsorted, after SetTarget and before the view model loads.
            context.ByNamespace[new FormalNamespace("urn:SourceCode/SharePoint/Items?http://sp", "/sites/finance").ToString()] = new[] { "Orders", "Leave" };

            var select = new SelectSharePointItemControlViewModel { ServiceProvider = provider };
            int loaded = 0;
            select.ItemsLoaded += (sender, e) => loaded++;
            // site.Items[1] is Orders. Setting it loads the target site's lists, and ItemsLoaded
            // fires once.
            select.SharePointTreeItem = site.Items[1];

            var offered = Assert.IsType<SelectSharePointSiteTreeItem>(select.Root.Items.Single());
            Assert.Equal(1, loaded);
            // The offered lists are sorted just like the source tree.
            Assert.Equal(new[] { "Leave", "Orders" }, offered.Items.Select(x => x.Name));

            // Items[1] is Orders on /sites/finance.
            var chosen = (SelectSharePointListTreeItem)offered.Items[1];
            var source = (SharePointListInfo)site.Items[1].InfoItem;
            context.ByNamespace[FieldNamespace(source)] = new[] { "Title", "Amount" };
            context.ByNamespace[FieldNamespace((SharePointListInfo)chosen.InfoItem)] = new[] { "Title" };
            // The chosen list lacks Amount, so CheckTarget answers false.
            Assert.False(chosen.Mapping.CheckTarget(source, (SharePointListInfo)chosen.InfoItem, context, null, null));

            // Setting SelectedTarget alone is enough for the details view to compute the
            // differences and both site addresses.
            var details = new ListCompareMoreInfoControlViewModel { SelectedTarget = chosen };
            Assert.Equal("Amount", details.Differences.Single().Item);
            Assert.Equal("http://sp/sites/hr", details.SourceSite);
            Assert.Equal("http://sp/sites/finance", details.TargetSite);
        }

        [Fact]
        public void ChoosingOrClearingTheTargetServiceInstanceSettlesTheStatusInsteadOfLeavingItChecking()
        {
            var provider = new ServiceContainer();
            provider.AddService(typeof(IAsyncTaskManagerService), new Inline());
            var mapping = new ServiceInstanceMapping(provider, ServiceType.SharePoint, new ServiceInstanceInfo(Instance), new List<ServiceInstanceInfo>(), Package(Instance));

            // No list has a target yet, so the chosen instance needs action.
            mapping.Target = new ServiceInstanceInfo(new TypeRef("Intranet", Instance.Namespace, Instance.BaseType));
            Assert.Equal(ServiceInstanceMappingStatus.Action, mapping.Status);

            // Clearing the target also settles on Action rather than any in-between state.
            mapping.Target = null;
            Assert.Equal(ServiceInstanceMappingStatus.Action, mapping.Status);
        }

        [Fact]
        public void SitesNamedInOtherLetterCaseAreOneSiteAndAListNeverEqualsAnotherKindOfItem()
        {
            var orders = List("/sites/HR", "Orders");
            var leave = List("/sites/hr", "Leave");

            // /sites/HR and /sites/hr compare equal, so Distinct keeps one site.
            Assert.Single(new[] { orders.Site, leave.Site }.Distinct());
            // The test expects a list never to equal a plain SharePointInfo, even one built over
            // the very same reference.
            Assert.False(orders.Equals(new SharePointInfo(orders.Reference)));
        }
    }
}
