/*
 * Lets the user pick a list from a three-level tree of servers, sites and lists, all found through
 * the query context. When the control loads, LoadData is queued on the async task manager; it
 * moves back to the UI thread, sets up the node images and adds one node per server. Server and
 * site nodes get a placeholder child so they can be expanded, and BeforeExpand replaces it with
 * the next level by running a new query. ValidateAccept allows only a node whose type derives from
 * List, and Finish stores that node's tag so ListSelected can return it. SetProvider must be
 * called before the Load event, because the load handler reads the provider.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Management.Controls.Framework;
using System.Reflection;

namespace SourceCode.Management.Controls
{
    [UIResizeOverride]
    public partial class ConfigureListSetting : UserControl, IPage
    {
        /// <summary>
        /// Set by SetProvider and read by the Load handler to find the task manager and UI
        /// services.
        /// </summary>
        private IServiceProvider _provider;
        /// <summary>
        /// Host dialog, told to refresh its buttons whenever the tree selection changes; null after
        /// SetProvider(null).
        /// </summary>
        private IDialogHostService _hostService;

        private IQueryContext _queryContext;
        /// <summary>
        /// Set by Finish from the selected node's tag and returned by ListSelected.
        /// </summary>
        private TypeRef _listSelected;

        public ConfigureListSetting(IQueryContext queryContext)
        {
            if (queryContext == null)
            {
                throw new ArgumentNullException("queryContext");
            }

            this.InitializeComponent();

            _queryContext = queryContext;

        }

        /// <summary>
        /// Passing null clears both the provider and the host service; a non-null provider resolves
        /// the host service right away.
        /// </summary>
        public void SetProvider(IServiceProvider parentProvider)
        {
            _provider = parentProvider;
            if (_provider != null)
            {
                _hostService = _provider.GetRequiredService<IDialogHostService>();
            }
            else
            {
                _hostService = null;
            }
        }

        public void Activate()
        {
        }

        private void ConfigureListSetting_Load(object sender, EventArgs e)
        {
            // The task manager is optional: when it is missing or IsAvailable is false, LoadData
            // is never queued and the tree stays empty.
            IAsyncTaskManagerService taskMan = _provider.GetService<IAsyncTaskManagerService>();
            try
            {
                IUIFrameworkService uiService = _provider.GetRequiredService<IUIFrameworkService>();

                if (taskMan != null && taskMan.IsAvailable)
                {
                    // The lambda runs on the task manager's thread; LoadData then posts itself
                    // back to the UI thread, so the tree fills after the Load event has returned.
                    taskMan.Enqueue(QueuePriority.Normal, "", () =>
                    {
                        LoadData();
                    });
                }
            }
            catch
            {
                throw;
            }
        }

        private void LoadData()
        {
            // Tree nodes and image lists belong to the UI thread, so a call from another thread
            // posts itself with BeginInvoke and returns; the rest runs once, on the control's
            // thread.
            if (this.InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => LoadData()));
                return;
            }

            this.Text = Resources.ConfigureListSettingTitle;

            // The keys Server, Site and List must match the ImageKey values set by the three tree
            // loaders, or nodes show no icon.
            ImageList listImg = new ImageList();
            listImg.Images.Add("Server", Resources.SPServer16);
            listImg.Images.Add("Site", Resources.SPSite16);
            listImg.Images.Add("List", Resources.SPList16);
            this.tvSharePoint.ImageList = listImg;

            // Name "*" in the items namespace with base type Server asks for every Server item;
            // .Result blocks until the query finishes.
            TypeRef server = new TypeRef("*", "urn:SourceCode/SharePoint/Items", new TypeRef("Server", "urn:SourceCode/SharePoint"));
            IEnumerable<TypedItemRefBase> spServers = _queryContext.FindItems(QueryItemOptions.CreateInclude(server, QueryItemOptionFlags.All)).Result;

            LoadTreeWithServers(spServers);
        }

        /// <summary>
        /// Only the getter is overridden: the assignment in LoadData goes to the base setter, but
        /// reads always return the title resource.
        /// </summary>
        public override string Text
        {
            get
            {
                return Resources.ConfigureListSettingTitle;
            }
        }

        private void LoadTreeWithServers(IEnumerable<TypedItemRefBase> spServers)
        {
            // Only TypeRef items are kept, and they are sorted by name ignoring case in the
            // current culture, so "beta", "Alpha" become "Alpha", "beta".
            foreach (TypeRef server in spServers.OfType<TypeRef>().Sort((x, y) => StringComparer.CurrentCultureIgnoreCase.Compare(x.Name, y.Name)))
            {
                TreeNode nodeSite = new TreeNode(server.Name);
                nodeSite.ImageKey = "Server";
                nodeSite.SelectedImageKey = "Server";
                nodeSite.Tag = server;
                // The placeholder makes the node show an expander; BeforeExpand clears it before
                // loading the sites.
                nodeSite.Nodes.Add(new TreeNode("Loading ... "));
                // Contains compares node instances, so a new node is added even if another node
                // has the same name.
                if (!this.tvSharePoint.Nodes.Contains(nodeSite))
                {
                    this.tvSharePoint.Nodes.Add(nodeSite);
                }
            }
        }

        public void Deactivate()
        {
        }

        public bool IsDirty
        {
            get
            {
                return false;
            }
        }

        public bool SetMinimumSizeToInitialSize
        {
            get;
            set;
        }

        public bool Cancel()
        {
            return true;
        }

        /// <summary>
        /// Stores the selected node's tag and returns true only when that tag is not null; a node
        /// must be selected.
        /// </summary>
        public bool Finish()
        {
            _listSelected = ((TypeRef)(this.tvSharePoint.SelectedNode.Tag));
            if (_listSelected != null)
            {
                return true;
            }
            return false;
        }

        public TypeRef ListSelected
        {
            get
            {
                return _listSelected;
            }
        }

        public string Description
        {
            get;
            set;
        }

        public int HelpID
        {
            get;
            set;
        }

        /// <summary>
        /// Accepting is allowed only when the selected node's type derives from List, so servers
        /// and sites cannot be confirmed.
        /// </summary>
        bool IPage.ValidateAccept()
        {
            TreeNode selectedNode = this.tvSharePoint.SelectedNode;
            if (selectedNode != null && ((TypeRef)(selectedNode.Tag)).IsInheritedFrom("List", "urn:SourceCode/SharePoint"))
            {
                return true;
            }
            return false;
        }

        public bool ValidateCancel()
        {
            return true;
        }

        /// <summary>
        /// Closing follows the cancel rule, which always allows it.
        /// </summary>
        bool IPage.ValidateClose()
        {
            return ((IPage)this).ValidateCancel();
        }

        public object GetService(Type serviceType)
        {
            return null;
        }

        /// <summary>
        /// Runs before each expansion, so every expand queries again; a node whose tag is neither a
        /// server nor a site is left with no children.
        /// </summary>
        private void tvSharePoint_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            this.UseWaitCursor = true;
            this.Cursor = Cursors.WaitCursor;
            TreeNode selected = e.Node;
            // Clearing first removes the placeholder and any earlier results, so a repeated expand
            // does not duplicate children.
            selected.Nodes.Clear();

            if (((TypeRef)(selected.Tag)).IsInheritedFrom("Server", "urn:SourceCode/SharePoint"))
            {
                LoadTreeWithSitesForServer(selected);
            }
            else if (((TypeRef)(selected.Tag)).IsInheritedFrom("Site", "urn:SourceCode/SharePoint"))
            {
                // Load the lists for the sites
                LoadTreeWithListsForSite(selected);
            }

            this.UseWaitCursor = false;
            this.Cursor = Cursors.Arrow;
        }

        private void LoadTreeWithListsForSite(TreeNode siteNode)
        {
            this.UseWaitCursor = true;
            this.Cursor = Cursors.WaitCursor;
            // DoEvents lets the wait cursor paint before the blocking query; the call inside the
            // loop keeps the window responsive while nodes are added.
            Application.DoEvents();
            TypeRef site = ((TypeRef)siteNode.Tag);
            // A site's lists are searched in a namespace built from the site's own namespace and
            // name.
            TypeRef listsType = new TypeRef("*", new FormalNamespace(site.Namespace, site.Name).ToString(), new TypeRef("List", "urn:SourceCode/SharePoint"));
            IEnumerable<TypedItemRefBase> lists = _queryContext.FindItems(QueryItemOptions.CreateInclude(listsType, QueryItemOptionFlags.All)).Result;
            foreach (TypedItemRefBase list in lists.Sort((x, y) => StringComparer.CurrentCultureIgnoreCase.Compare(x.Name, y.Name)))
            {
                // List nodes get no placeholder child, so they are leaves and cannot be expanded.
                TreeNode nodeReferenced = new TreeNode(list.Name);
                nodeReferenced.ImageKey = "List";
                nodeReferenced.SelectedImageKey = "List";
                nodeReferenced.Tag = list;
                if (!siteNode.Nodes.Contains(nodeReferenced))
                {
                    siteNode.Nodes.Add(nodeReferenced);
                }
                Application.DoEvents();
            }
            this.UseWaitCursor = false;
            this.Cursor = Cursors.Arrow;
        }

        private void LoadTreeWithSitesForServer(TreeNode serverNode)
        {
            this.UseWaitCursor = true;
            this.Cursor = Cursors.WaitCursor;

            TypeRef server = ((TypeRef)serverNode.Tag);
            // A server's sites are searched in a namespace built from the items namespace and the
            // server name, the same namespace used to find the servers.
            TypeRef sitesType = new TypeRef("*", new FormalNamespace("urn:SourceCode/SharePoint/Items", server.Name).ToString(), new TypeRef("Site", "urn:SourceCode/SharePoint"));
            IEnumerable<TypedItemRefBase> sites = _queryContext.FindItems(QueryItemOptions.CreateInclude(sitesType, QueryItemOptionFlags.All)).Result;
            foreach (TypedItemRefBase site in sites.Sort((x, y) => StringComparer.CurrentCultureIgnoreCase.Compare(x.Name, y.Name)))
            {
                TreeNode nodeReferenced = new TreeNode(site.Name);
                nodeReferenced.ImageKey = "Site";
                nodeReferenced.SelectedImageKey = "Site";
                nodeReferenced.Tag = site;
                nodeReferenced.Nodes.Add(new TreeNode("Loading ... "));
                if (!serverNode.Nodes.Contains(nodeReferenced))
                {
                    serverNode.Nodes.Add(nodeReferenced);
                }
            }
            this.UseWaitCursor = false;
            this.Cursor = Cursors.Arrow;
        }

        private void tvSharePoint_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // The host re-checks its buttons, since ValidateAccept depends on which node is
            // selected.
            _hostService.RefreshButtonState();
        }
    }
}
