/*
 * Represents a SharePoint site node in a tree. It pairs the site with a mapping to a target site
 * and passes target changes down to its child list items. When the mapping's Target changes, each
 * child list item is asked to auto-map using the AutoMapChildItems flag. AutoMapSite looks up
 * sites on the parent server's target and picks the one whose name matches the source. If no site
 * matches, or the "SharePointAutoRemap" option is off, it clears the target instead. Expand adds
 * one child per distinct list mapping of this site, and those children auto-map only when a target
 * is already set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using static System.StringComparison;

namespace SourceCode.Management.Controls
{
    public class SharePointSiteTreeItem : SharePointItemsBaseTreeItem
    {
        /// <summary>
        /// Created in the constructor with this site as its source, and its Target changes drive
        /// AutoMapLists.
        /// </summary>
        private SharePointSiteMapping? _mapping;
        private IServiceProvider? _serviceProvider;
        private bool _autoMapChildItems;

        public SharePointSiteTreeItem(SharePointSiteInfo siteInfo, IServiceProvider serviceProvider) : base(siteInfo)
        {
            _serviceProvider = serviceProvider;
            _mapping = new SharePointSiteMapping(siteInfo);
            _mapping.PropertyChanged += _mapping_PropertyChanged;
            // The option is read once here. If no IClientSession service is available, the flag is
            // false.
            _autoMapChildItems = _serviceProvider.GetService<IClientSession>()?.GetOption<bool>("SharePointAutoRemap", defaultValue: true) ?? false;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Only "Target" changes are acted on, and other property names are ignored.
        /// </summary>
        private void _mapping_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Target":
                    AutoMapLists();
                    break;
            }
        }

        public bool AutoMapChildItems
        {
            get => _autoMapChildItems; set => _autoMapChildItems = value;
        }

        private void AutoMapLists()
        {
            // Only children that are SharePointListTreeItem are touched, and any other items are
            // skipped.
            foreach (var childItemControl in Items.OfType<SharePointListTreeItem>())
            {
                childItemControl.AutoMapList(AutoMapChildItems);
            }
        }

        /// <summary>
        /// Reads the option again on each call, so a change made after construction applies here,
        /// unlike AutoMapChildItems.
        /// </summary>
        public void AutoMapSite()
        {
            // Auto-map site
            var autoMap = this.GetService<IClientSession>()?.GetOption<bool>("SharePointAutoRemap", defaultValue: true) ?? false;

            if (autoMap)
            {
                // Requires Parent to be a SharePointServerTreeItem whose mapping already has a
                // Target.
                var serverName = ((SharePointServerTreeItem)(object)Parent).Mapping.Target.Name;
                var serverURL = ((SharePointServerTreeItem)(object)Parent).Mapping.Target.RootWebURL;

                var spSites = Model.ServiceProvider.GetRequiredService<IClientSession>().GetSPSitesForMapping(serverName, serverURL);

                List<SharePointSiteInfo> sharepointSites = new();

                foreach (var site in spSites.SortDescending(static (x, y) => -1 * x.Name.CompareTo(y.Name)))
                {
                    var server = ((SharePointServerTreeItem)(object)Parent).Mapping.Target;
                    sharepointSites.Add(new SharePointSiteInfo(site, server));
                }
                // The match ignores case, so a source named "Finance" matches a server site
                // "FINANCE". If several match, the first one in sorted order wins.
                var result = sharepointSites.FirstOrDefault(s => s.Name.Equals(_mapping!.Source.Name, OrdinalIgnoreCase));
                var queryContext = _serviceProvider!.GetService<IQueryContext>();

                if (result != null)
                {
                    // If this changes Target, the PropertyChanged handler then remaps the child
                    // lists.
                    _mapping!.SetTarget(new SharePointSiteInfo(result.Reference, result.Server), queryContext);
                }
                else
                {
                    // No site on the server has the source's name, so the target is cleared.
                    _mapping!.SetTarget(null, null);
                }
            }
            else
            {
                _mapping!.SetTarget(null, null);

            }
        }

        public SharePointSiteMapping? Mapping => _mapping;

        internal override void Expand()
        {
            base.Expand();

            var autoMap = _serviceProvider!.GetService<IClientSession>()?.GetOption<bool>("SharePointAutoRemap", defaultValue: true) ?? false;

            // Add the list items here
            foreach (var siteListConfiguration in Model.ServiceInstanceMapping.ListMappings.Where(x => x.Source.Site.Equals(InfoItem)).Distinct().SortDescending(static (x, y) => -1 * x.Source.Name.CompareTo(y.Source.Name)))
            {
                var treeitem = Model.CreateTreeItem(siteListConfiguration.Source);
                Items.Add(treeitem);
                // Until the site has a target, its children stay unmapped. They are mapped later,
                // when Target changes.
                if (_mapping!.Target is not null)
                {
                    ((SharePointListTreeItem)(object)treeitem).AutoMapList(autoMap);
                }
            }
        }

        /// <summary>
        /// Uses the model's provider first. It falls back to the constructor's provider when Model,
        /// its provider, or the service is missing.
        /// </summary>
        internal T? GetService<T>() where T : class =>
            Model?.ServiceProvider?.GetService<T>() ?? _serviceProvider?.GetService<T>();
    }
}
