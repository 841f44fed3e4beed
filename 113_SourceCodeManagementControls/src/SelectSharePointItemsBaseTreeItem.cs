/*
 * Defines the picker-side tree nodes for servers, sites and lists, each building its own mapping
 * object from its info. Server and site nodes expand lazily: a placeholder child is shown, a
 * background task builds the real children, and a completion handler swaps them in and calls
 * ItemsFinishedLoading. A server's children are the sites the client session returns for that
 * server's root web URL. A site's children are lists or document libraries, chosen by the kind of
 * list being mapped and found through a query on the view model's context, with a "not found" node
 * when the query returns nothing.
 */
namespace SourceCode.Management.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using SourceCode.ComponentModel.Services;
    using SourceCode.Deployment.Management;
    using SourceCode.Management.Controls.Framework;
    using Res = Resources;
    using SourceCode.ComponentModel;


    public class SelectSharePointItemsBaseTreeItem : TreeItem
    {
        public SelectSharePointItemsBaseTreeItem(SharePointInfo info) : base(info)
        {
        }

        /// <summary>
        /// The cast means base.Model must be a SelectSharePointItemControlViewModel, or reading
        /// Model throws.
        /// </summary>
        public SelectSharePointItemControlViewModel Model { get { return (SelectSharePointItemControlViewModel)base.Model; } }
    }
    /// <summary>
    /// Represents a SharePoint list in the mapping process.
    /// </summary>
    public class SelectSharePointListTreeItem : SelectSharePointItemsBaseTreeItem
    {

        private SharePointListMapping _mapping;
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the SelectSharePointListTreeItem class.
        /// </summary>
        /// <param name="listInfo">The list being represented.</param>
        public SelectSharePointListTreeItem(SharePointListInfo listInfo)
            : base(listInfo)
        {
            // Each node builds its own mapping from the list info it was given.
            this._mapping = new SharePointListMapping(listInfo);
        }

        #endregion

        #region Properties
        public SharePointListMapping Mapping
        {
            get { return this._mapping; }
        }
        #endregion


    }

    /// <summary>
    /// Represents a server in a SharePoint farm.
    /// </summary>
    public class SelectSharePointServerTreeItem : SelectSharePointItemsBaseTreeItem
    {

        private SharePointServerMapping _mapping;



        #region Constructor

        /// <summary>
        /// Initializes a new instance of the SelectSharePointServerTreeItem class.
        /// </summary>
        /// <param name="serverInfo">The server being represented.</param>
        public SelectSharePointServerTreeItem(SharePointServerInfo serverInfo)
                : base(serverInfo)
        {
            this._mapping = new SharePointServerMapping(serverInfo);
        }

        #endregion
        #region Properties
        public SharePointServerMapping Mapping
        {
            get { return this._mapping; }
        }
        /// <summary>
        /// Expansion runs the placeholder-then-background sequence in StartExpanding.
        /// </summary>
        internal override void Expand()
        {
            this.StartExpanding();
        }

        /// <summary>
        /// Event to notify interested parties when sub-items are expanded.
        /// </summary>
        private event EventHandler<List<TreeItem>> _doneExpanding;

        private void StartExpanding()
        {
            // The placeholder child is shown until the completion handler replaces Items.
            this.Items.Add(new ExpandingTreeItem());
            // The handler is attached before the work is queued, so the completion raised from the
            // background task finds it.
            _doneExpanding += SelectSharePointServerTreeItem_DoneExpanding;
            this.Model.ServiceProvider.GetService<IAsyncTaskManagerService>().Enqueue(QueuePriority.Normal, () =>
            {
                List<TreeItem> results = this.Expanding();
                _doneExpanding?.Invoke(this, results);
            });
        }

        private void SelectSharePointServerTreeItem_DoneExpanding(object sender, List<TreeItem> items)
        {
            // A new collection replaces Items, which drops the placeholder, instead of the results
            // being added to the existing collection.
            this.Items = new TreeItemCollection(this, items);
            ItemsFinishedLoading();
        }
        private List<TreeItem> Expanding()
        {
            var spInfo = (SharePointServerInfo)this.InfoItem;
            string serverName = spInfo.Name;
            string url = spInfo.RootWebURL;
            // The server's name and root web URL are passed to the client session's
            // GetSPSitesForMapping, and each returned reference becomes a site node through the
            // model's CreateTreeItem.
            var webUrls = this.Model.ServiceProvider.GetRequiredService<IClientSession>().GetSPSitesForMapping(serverName, url);

            var returnValue = new List<TreeItem>();

            // Ordered by SortDescending with a comparer that negates Name.CompareTo.
            foreach (var webUrl in webUrls.SortDescending((x, y) => -1 * x.Name.CompareTo(y.Name)))
            {
                var newSiteInfo = new SharePointSiteInfo(webUrl, (SharePointServerInfo)this.InfoItem);
                TreeItem treeItem = this.Model.CreateTreeItem(newSiteInfo);
                returnValue.Add(treeItem);
            }

            return returnValue;
        }


        #endregion

    }

    /// <summary>
    /// Represents a site collection in a SharePoint server.
    /// </summary>
    public class SelectSharePointSiteTreeItem : SelectSharePointItemsBaseTreeItem
    {



        private SharePointSiteMapping _mapping;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the SelectSharePointSiteTreeItem class.
        /// </summary>
        /// <param name="siteInfo">The site being represented.</param>
        public SelectSharePointSiteTreeItem(SharePointSiteInfo siteInfo)
            : base(siteInfo)
        {
            this._mapping = new SharePointSiteMapping(siteInfo);
            // SiteUrl joins the server name and site name with no separator, so any slash between
            // them must already be part of the site name.
            this.SiteUrl = siteInfo.Server.Name + siteInfo.Name;
        }
        #endregion


        #region Properties
        public SharePointSiteMapping Mapping
        {
            get { return this._mapping; }
        }
        public string SiteUrl { get; private set; }
        internal override void Expand()
        {
            this.StartExpand();
        }
        /// <summary>
        /// Event to notify interested parties when sub-items are expanded.
        /// </summary>
        private event EventHandler<List<TreeItem>> _doneExpanding;

        /// <summary>
        /// Uses the same placeholder-then-background sequence as the server node.
        /// </summary>
        private void StartExpand()
        {
            this.Items.Add(new ExpandingTreeItem());
            _doneExpanding += SelectSharePointSiteTreeItem_DoneExpanding;
            this.Model.ServiceProvider.GetService<IAsyncTaskManagerService>().Enqueue(QueuePriority.Normal, () =>
            {
                List<TreeItem> results = this.Expanding();
                _doneExpanding?.Invoke(this, results);
            });
        }

        private void SelectSharePointSiteTreeItem_DoneExpanding(object sender, List<TreeItem> items)
        {
            this.Items = new TreeItemCollection(this, items);
            ItemsFinishedLoading();
        }
        private List<TreeItem> Expanding()
        {
            var spInfo = (SharePointSiteInfo)this.InfoItem;
            // Joins the SharePoint items URN and the server name with "?"; FormalNamespace then
            // combines that with the site name.
            var serverReferenceName = "urn:SourceCode/SharePoint/Items" + "?" + spInfo.Server.Name;
            // Picks the list type to query from the item being mapped: a document library queries
            // "DocLib" items and anything else queries "List". The item being mapped must have a
            // SharePointListInfo as its InfoItem, or the cast throws.
            var treeLevel = ((SharePointListInfo)this.Model.SharePointTreeItem.InfoItem).IsDocumentLibrary ? "DocLib" : "List";

            var typeRef = new TypeRef("*", new FormalNamespace(serverReferenceName, spInfo.Name).ToString(), new TypeRef(treeLevel, "urn:SourceCode/SharePoint"));

            // Queries the members of that type under the site, including subtypes and friendly
            // names, and keeps only the TypeRef results.
            var webListRelatives = this.Model.Context.FindItems(QueryItemOptions.CreateInclude(typeRef, QueryItemOptionFlags.IncludeMembership | QueryItemOptionFlags.IncludeSubTypes | QueryItemOptionFlags.IncludeTypeFriendlyNames)).Result.OfType<TypeRef>();

            var returnValue = new List<TreeItem>();
            foreach (var listInfo in webListRelatives.SortDescending((x, y) => -1 * x.Name.CompareTo(y.Name)))
            {
                returnValue.Add(this.Model.CreateTreeItem(new SharePointListInfo(listInfo, spInfo)));
            }

            // An empty result still yields one child, a SharePointListsNotFoundInfo node, so an
            // expanded site never ends up with no children.
            if (returnValue.Count == 0)
            {
                var noListsTreeItem = this.Model.CreateTreeItem(new SharePointListsNotFoundInfo(spInfo));
                returnValue.Add(noListsTreeItem);
            }
            return returnValue;
        }
        #endregion
    }
}
