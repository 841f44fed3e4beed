using System;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// View model of the tree from which a target site or list is chosen for a package item: the target server's
    /// sites for a site, the target site's lists for a list.
    /// </summary>
    public class SelectSharePointItemControlViewModel : TreeControlModel
    {
        private IQueryContext _context;
        private IServiceProvider _serviceProvider;
        private TreeItem _sharePointTreeItem;
        private bool _spinnerActive;

        public TreeItem Root { get; set; } = new TreeItem();

        /// <summary>
        /// The tree is filled once both the provider and the package item being mapped are set.
        /// </summary>
        public IServiceProvider ServiceProvider
        {
            get { return _serviceProvider; }
            set
            {
                _serviceProvider = value;
                _context = null;
                Refill();
            }
        }

        public TreeItem SharePointTreeItem
        {
            get { return _sharePointTreeItem; }
            set
            {
                _sharePointTreeItem = value;
                Refill();
                NotifyPropertyChanged("SharePointTreeItem");
            }
        }

        private void Refill()
        {
            Root.Items.Clear();
            if (_serviceProvider != null && _sharePointTreeItem != null)
                PopulateTree();
        }

        public IQueryContext Context
        {
            get
            {
                if (_context == null)
                    _context = ServiceProvider.GetRequiredService<IQueryContext>();
                return _context;
            }
        }

        public bool SpinnerActive
        {
            get { return _spinnerActive; }
            set
            {
                _spinnerActive = value;
                NotifyPropertyChanged("SpinnerActive");
            }
        }

        internal override TreeItem OnCreateTreeItem(SharePointInfo info)
        {
            if (info is SharePointServerInfo)
                return new SelectSharePointServerTreeItem((SharePointServerInfo)info);
            if (info is SharePointSiteInfo)
                return new SelectSharePointSiteTreeItem((SharePointSiteInfo)info);
            if (info is SharePointListInfo)
                return new SelectSharePointListTreeItem((SharePointListInfo)info);
            if (info is SharePointListsNotFoundInfo)
                return new SharePointListsNotFoundTreeItem((SharePointListsNotFoundInfo)info);
            return base.OnCreateTreeItem(info);
        }

        /// <summary>
        /// A site is chosen among the sites of its server's target; a list among the lists of its site's target.
        /// Nothing is shown while that target is not set.
        /// </summary>
        internal void PopulateTree()
        {
            SharePointInfo rootInfo = null;
            if (_sharePointTreeItem is SharePointSiteTreeItem)
                rootInfo = (_sharePointTreeItem.Parent as SharePointServerTreeItem)?.Mapping.Target;
            else if (_sharePointTreeItem is SharePointListTreeItem)
                rootInfo = (_sharePointTreeItem.Parent as SharePointSiteTreeItem)?.Mapping?.Target;
            if (rootInfo == null)
                return;

            var rootItem = CreateTreeItem(rootInfo);
            Root.Items.Add(rootItem);
            rootItem.Expand();
        }
    }
}
