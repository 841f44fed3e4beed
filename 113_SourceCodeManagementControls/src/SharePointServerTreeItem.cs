using System.ComponentModel;
using System.Linq;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Tree node for one source server, holding its mapping; its children are the package's sites on it.
    /// </summary>
    public class SharePointServerTreeItem : SharePointItemsBaseTreeItem
    {
        private SharePointServerMapping _mapping;

        public SharePointServerTreeItem(SharePointServerInfo serverInfo)
            : base(serverInfo)
        {
            Mapping = new SharePointServerMapping(serverInfo);
        }

        /// <summary>
        /// A new mapping (a new target service instance) remaps the sites once its target is set.
        /// </summary>
        public SharePointServerMapping Mapping
        {
            get { return _mapping; }
            set
            {
                if (_mapping != null)
                    _mapping.PropertyChanged -= Mapping_PropertyChanged;
                _mapping = value;
                _mapping.PropertyChanged += Mapping_PropertyChanged;
                NotifyPropertyChanged("Mapping");
            }
        }

        private void Mapping_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Target" && _mapping.Target != null)
            {
                foreach (var site in Items.OfType<SharePointSiteTreeItem>().ToList())
                    site.AutoMapSite();
            }
        }

        /// <summary>
        /// Adds one child per distinct site of the package's lists on this server, maps it when the server has a
        /// target, and expands it.
        /// </summary>
        internal override void Expand()
        {
            base.Expand();
            var sites = Model.ServiceInstanceMapping.ListMappings.Select(x => x.Source.Site).Where(x => x.Server.Equals(InfoItem)).Distinct();
            foreach (var site in sites.SortDescending((x, y) => -1 * x.Name.CompareTo(y.Name)))
            {
                var siteItem = (SharePointSiteTreeItem)Model.CreateTreeItem(site);
                Items.Add(siteItem);
                if (_mapping.Target != null)
                    siteItem.AutoMapSite();
                siteItem.Expand();
            }
        }
    }
}
