/*
 * Builds and handles the right-click menu of the object tree. cmiNetFramework_Popup rebuilds the
 * menu each time it opens, picking items from the selected node's Tag type, text, image index or
 * position, and binds each item to a handler. objectTree_MouseDown_1 selects the node under the
 * mouse first, so the popup and every handler work on the node that was clicked. The handlers edit
 * filters, add or remove servers, refresh credentials, or start and stop servers.
 * Registry.Coordinator() is shared between them: it holds the default coordinator's name, which
 * decides which server items are shown and whether adding a server reloads the whole tree.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Server.Repository;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;
using SourceCode.ServiceObjectModel.Server.Runtime.Backend;
using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Server.DataStorage;
using ServiceObjectModelWizard;
using SourceCode.ServiceObjectModel.Core.Globalization;
using SourceCode.ServiceObjectModel.ToolboxHelper;
using SourceCode.ServiceObjectModel.Server.UI;
using SourceCode.ServiceObjectModel.Server.UI.Helper;
using SourceCode.ServiceObjectModel.Server.UI.Backend;
using SourceCode.ServiceObjectModel.Runtime.Messaging;
using System.Net.Sockets;
using SourceCode.ServiceObjectModel.Server.UI.Admin;
using System.Security.Cryptography.X509Certificates;
using SourceCode.ServiceObjectModel.Server.UI.Collections.Generic;
using SourceCode.ServiceObjectModel.Server.UI.Tree;
using SourceCode.ServiceObjectModel.Core.Platform;
using SourceCode.ServiceObjectModel.Core;
using SourceCode.ServiceObjectModel.Core.Security.Crypto;
using ServiceObjectModelObjectExplorer;
using SourceCode.ServiceObjectModel.UI.Shared.Metadata;
using SourceCode.ServiceObjectModel.Server.UI.Admin.MenuSuite;
using Helper = Vsip.ServiceObjectModelComposer.Helper;

namespace ServiceObjectModelObjectExplorer
{
	public partial class ServiceObjectModelExplorer : UserControl
	{
        /// <summary>
        /// Serves both "Add Filter" on a category node and "Edit function filter" on a filter node,
        /// and tells them apart by the selected node's Tag. Nothing happens unless isLoginComplete
        /// accepts the credentials that getUserCredentials resolves for the node.
        /// </summary>
        private void miAddFilter_Click(object sender, EventArgs e)
        {
            Helper.DestinationDetails destinationInformation = this.getUserCredentials(this.objectTree.SelectedNode);
            if (this.isLoginComplete(destinationInformation))
            {
                // A FunctionFilter tag means an existing filter is being edited in place. Any
                // other tag means the node is a category node, matched below by its text, and a
                // new child filter node is added under it.
                if (this.objectTree.SelectedNode.Tag is FunctionFilter)
                {
                    FunctionFilter tag = this.objectTree.SelectedNode.Tag as FunctionFilter;
                    // Filtertype chooses the dialog: 1 opens the plain filter dialog, which gets
                    // no destination details; 2 opens the query filter dialog; 3 or 4 open the web
                    // service filter dialog. These values exclude each other, so at most one
                    // dialog opens.
                    if (tag.Filtertype == 1)
                    {
                        frmAddFilter frmAddFilter = new frmAddFilter();
                        frmAddFilter.FunctionFilter = (this.objectTree.SelectedNode.Tag as FunctionFilter);
                        if (frmAddFilter.ShowDialog() == DialogResult.OK)
                        {
                            // On OK the node takes the edited filter's name and object. Its old
                            // children are dropped and replaced by a single placeholder, so the
                            // node still shows an expand marker. Collapsing it means its contents
                            // are built again, under the changed filter, the next time it is
                            // expanded.
                            this.objectTree.SelectedNode.Text = frmAddFilter.FunctionFilter.Filtername;
                            this.objectTree.SelectedNode.Tag = frmAddFilter.FunctionFilter;
                            this.objectTree.SelectedNode.Nodes.Clear();
                            this.objectTree.SelectedNode.Nodes.Add(new TreeNode("dummy"));
                            this.objectTree.SelectedNode.Collapse();
                        }
                    }
                    if (tag.Filtertype == 2)
                    {
                        frmAddQueryFilter frmAddQueryFilter = new frmAddQueryFilter();
                        frmAddQueryFilter.DestinationDetails = destinationInformation;
                        frmAddQueryFilter.FunctionFilter = (this.objectTree.SelectedNode.Tag as FunctionFilter);
                        if (frmAddQueryFilter.ShowDialog() == DialogResult.OK)
                        {
                            this.objectTree.SelectedNode.Text = frmAddQueryFilter.FunctionFilter.Filtername;
                            this.objectTree.SelectedNode.Tag = frmAddQueryFilter.FunctionFilter;
                            this.objectTree.SelectedNode.Nodes.Clear();
                            // This branch adds DUMMY_TAG as the placeholder, while the filter
                            // branches above and below add a new TreeNode with the text "dummy".
                            this.objectTree.SelectedNode.Nodes.Add(ServiceObjectModelExplorer.DUMMY_TAG);
                            this.objectTree.SelectedNode.Collapse();
                        }
                    }
                    if (tag.Filtertype == 3 || tag.Filtertype == 4)
                    {
                        frmWebServiceFilter frmWebServiceFilter = new frmWebServiceFilter();
                        frmWebServiceFilter.DestinationDetails = destinationInformation;
                        frmWebServiceFilter.FunctionFilter = (this.objectTree.SelectedNode.Tag as FunctionFilter);
                        if (frmWebServiceFilter.ShowDialog() == DialogResult.OK)
                        {
                            this.objectTree.SelectedNode.Text = frmWebServiceFilter.FunctionFilter.Filtername;
                            this.objectTree.SelectedNode.Tag = frmWebServiceFilter.FunctionFilter;
                            this.objectTree.SelectedNode.Nodes.Clear();
                            this.objectTree.SelectedNode.Nodes.Add(new TreeNode("dummy"));
                            this.objectTree.SelectedNode.Collapse();
                            return;
                        }
                    }
                }
                else
                {
                    // Category nodes are found by their Text alone. A new filter becomes a child
                    // of the category, with a placeholder child so it can be expanded.
                    if (this.objectTree.SelectedNode.Text == ServiceObjectModelExplorer.RFC_TAG)
                    {
                        frmAddFilter frmAddFilter2 = new frmAddFilter();
                        if (frmAddFilter2.ShowDialog() == DialogResult.OK)
                        {
                            FunctionFilter functionFilter = frmAddFilter2.FunctionFilter;
                            TreeNode treeNode = this.objectTree.SelectedNode.Nodes.Add(functionFilter.Filtername);
                            treeNode.SelectedImageIndex = (treeNode.ImageIndex = 39);
                            treeNode.Tag = functionFilter;
                            treeNode.Nodes.Add(new TreeNode("dummy"));
                        }
                    }
                    if (this.objectTree.SelectedNode.Text == ServiceObjectModelExplorer.QUERY_TAG)
                    {
                        frmAddQueryFilter frmAddQueryFilter2 = new frmAddQueryFilter();
                        frmAddQueryFilter2.DestinationDetails = destinationInformation;
                        if (frmAddQueryFilter2.ShowDialog() == DialogResult.OK)
                        {
                            FunctionFilter functionFilter2 = frmAddQueryFilter2.FunctionFilter;
                            TreeNode treeNode2 = this.objectTree.SelectedNode.Nodes.Add(functionFilter2.Filtername);
                            treeNode2.SelectedImageIndex = (treeNode2.ImageIndex = 39);
                            treeNode2.Tag = functionFilter2;
                            treeNode2.Nodes.Add(ServiceObjectModelExplorer.DUMMY_TAG);
                        }
                    }
                    if (this.objectTree.SelectedNode.Text == ServiceObjectModelExplorer.WEBMETHODS_TAG)
                    {
                        frmWebServiceFilter frmWebServiceFilter2 = new frmWebServiceFilter();
                        frmWebServiceFilter2.DestinationDetails = destinationInformation;
                        if (frmWebServiceFilter2.ShowDialog() == DialogResult.OK)
                        {
                            FunctionFilter functionFilter3 = frmWebServiceFilter2.FunctionFilter;
                            TreeNode treeNode3 = this.objectTree.SelectedNode.Nodes.Add(functionFilter3.Filtername);
                            // The web service dialog can return either web service filter type.
                            // Type 3 gets image 50 and any other type gets 49, for example type 4
                            // shows image 49.
                            int imageIndex = functionFilter3.Filtertype == 3 ? 50 : 49;
                            treeNode3.ImageIndex = imageIndex;
                            treeNode3.SelectedImageIndex = imageIndex;
                            treeNode3.Tag = functionFilter3;
                            treeNode3.Nodes.Add(ServiceObjectModelExplorer.DUMMY_TAG);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Adds a server to the server list, either as a foreign coordinator of the default
		/// coordinator or, when it is the default coordinator itself, by reloading the whole tree.
		/// </summary>
		private void miAddServer_Click(object sender, System.EventArgs e)
		{
            frmiNetServer frm = new frmiNetServer();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                string localHostNetbiosName = "";
                string tempName = "";

                // The cluster layer is closed in finally, so it is released even if GetClusterName
                // throws. The name it returns is used only for the comparison below.
                ClusterLayer cluster = new ClusterLayer();
                try
                {
                    cluster.Open();
                    localHostNetbiosName = cluster.GetClusterName();
                }
                finally
                {
                    cluster.Close();
                }

                tempName = frm.ServerInfo.Name;
                // The comparison ignores case. If the user typed the cluster's name, that name is
                // replaced with the host name of the first non-null server the coordinator lists
                // for the cluster. If none is found, the typed name is kept. For example, typing
                // "cluster1" while GetClusterName returns "CLUSTER1" swaps in the first node's
                // host name.
                if (tempName.ToLower() == localHostNetbiosName.ToLower())
                {
                    ServiceObjectModelCoordinatorLayer coordinator = new ServiceObjectModelCoordinatorLayer();
                    try
                    {
                        coordinator.Open();

                        foreach (ServiceObjectModelIntegrator node in coordinator.GetClusterServiceObjectModelServers())
                        {
                            if (node != null)
                            {
                                tempName = node.HostName;
                                break;
                            }
                        }
                    }
                    finally
                    {
                        coordinator.Close();
                    }
                }
                frm.ServerInfo.Name = tempName;

                // When no default coordinator is recorded yet, the first server added becomes the
                // default.
                if (string.IsNullOrEmpty(Registry.Coordinator()))
                {
                    Registry.SetCoordinator(frm.ServerInfo.Name);
                }

                try
                {
                    // Asks the entered server for its repository information, using the name, port
                    // and credentials from the dialog. Any exception from here on is caught below
                    // and shown as a message, and the tree is left unchanged.
                    ServiceObjectModelServerInformation soi = ServiceObjectModelComponentRepository.GetCoordinatorInstance(frm.ServerInfo.Name, frm.ServerInfo.Port, frm.ServerInfo.NetworkCredentials).GetComponentRepository(true, frm.ServerInfo.Name, ServiceObjectModelComponentRepository.LoadAllTypes);

                    // If the server is the default coordinator, the whole tree is reloaded.
                    // Otherwise it is registered as a foreign coordinator. A server that was just
                    // made the default at the step above reaches the reload branch when its
                    // reported name matches the entered name, ignoring case.
                    if (soi.Name.ToLower() != Registry.Coordinator().ToLower())
                    {
                        // The progress window is stopped in finally, so it closes even if
                        // registration or the reciprocal step throws.
                        GeneralProgressBar wait = new GeneralProgressBar("Adding CALRELIO connect Server. Please wait...");
                        try
                        {
                            ServiceObjectModelComponentRepository componentRepository = new ServiceObjectModelComponentRepository();
                            ForeignCoordinator soc = new ForeignCoordinator();
                            soc.Hostname = soi.Name;
                            soc.Port = Convert.ToInt32(soi.Port);

                            // The tree node is added only when AddForeignCoordinator returns true.
                            // A false result leaves the list unchanged and shows no message.
                            if (componentRepository.AddForeignCoordinator(soc, Win32Api.GetCurrentUser()))
                            {
                                // Nodes[1] is the root of the server list. The popup handler also
                                // relies on this index for "Add CALRELIO connect Server".
                                TreeNode subNode1 = objectTree.Nodes[1].Nodes.Add(soi.Name);
                                // The node's Tag holds the server information. Later popups and
                                // handlers cast that Tag to find the server.
                                subNode1.ImageIndex = subNode1.SelectedImageIndex = 26;
                                subNode1.Tag = soi;

                                // Opens the added server's repository with null credentials so the
                                // link can be made in both directions.
                                ServiceObjectModelComponentRepository remoteRepo = ServiceObjectModelComponentRepository.GetCoordinatorInstance(soc.Hostname, soc.Port, null);
                                // Becomes true when the added server already lists the local
                                // default coordinator among its foreign coordinators, compared
                                // ignoring case. The local coordinator is registered on the remote
                                // side only while the flag stays false.
                                bool addReciprocelPublisher = false;
                                foreach (ForeignCoordinator node in soi.ForeignCoordinators)
                                {
                                    if (node.Hostname.ToLower() == Registry.Coordinator().ToLower())
                                    {
                                        addReciprocelPublisher = true;
                                        break;
                                    }
                                }

                                if (addReciprocelPublisher == false)
                                {
                                    ForeignCoordinator core = new ForeignCoordinator();
                                    core.Hostname = Registry.Coordinator();
                                    // The reverse entry always uses the fixed port 8085, whatever
                                    // port the local coordinator was reached on.
                                    core.Port = 8085;
                                    remoteRepo.AddForeignCoordinator(core, Win32Api.GetCurrentUser());
                                }

                                // Loads the new server node's repository contents under it.
                                showRepository(subNode1);
                            }
                        }
                        finally
                        {
                            wait.StopThread();
                        }
                    }
                    else
                    {
                        LoadAllItems(true);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Cannot add the remote host to the list.\n" + ex.Message,
                        SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
		}

        /// <summary>
        /// Serves the Start, Stop and Restart items. The clicked item's Text is passed on as the
        /// command together with the server name. The menu attaches this handler only under server
        /// nodes, so the Tag cast matches the node's type.
        /// </summary>
        private void miHandleINetServer(object sender, EventArgs e)
        {
            ServiceObjectModelServerInformation currentServer = (ServiceObjectModelServerInformation)objectTree.SelectedNode.Tag;
            if (currentServer != null)
            {
                try
                {
                    MenuItem menu = (MenuItem)sender;
                    HandleINetConnectionServer(menu.Text, currentServer.Name);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        private void miHandlePublishServer(object sender, EventArgs e)
        {
            // Makes the selected server the default coordinator and then reloads the whole tree.
            // Which server counts as the default, and so which menu items appear, depends on this.
            ServiceObjectModelServerInformation currentServer = (ServiceObjectModelServerInformation)objectTree.SelectedNode.Tag;
            if (currentServer != null)
            {
                Registry.SetCoordinator(currentServer.Name);

                LoadAllItems(true);
            }
        }

        private void miRefreshUserCredentials(object sender, EventArgs e)
        {
            // The handler acts only when the selected node's Tag is a DestinationDetails. The
            // popup offers the item for Destination tags.
            if (objectTree.SelectedNode.Tag is Helper.DestinationDetails)
            {
                Helper.DestinationDetails Item = (Helper.DestinationDetails)Helper.TreeViewHelper.GetTagTypeNode(objectTree.SelectedNode, typeof(Helper.DestinationDetails));
                PasswordEntry dlg = new PasswordEntry();
                // The password dialog is told the destination's SqlId. On OK, username, password
                // and the no-credentials flag are copied onto the resolved DestinationDetails
                // item. Then the node is collapsed.
                dlg.DestinationId = Item.SqlId;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Item.Username = dlg.DestinationInformation.Username;
                    Item.Password = dlg.DestinationInformation.Password;
                    Item.WithoutUserCredentials = dlg.DestinationInformation.WithoutUserCredentials;
                    objectTree.SelectedNode.Collapse();
                }
            }
        }

		private void cmiNetFramework_Popup(object sender, EventArgs e)
		{
            // The painter and image list are assigned before any SetImageIndex call on the new
            // items.
            this.menuExtender.MenuPainter = this.vsMenuPainter;
            this.menuExtender.ImageList = this.popupImages;

			// Clearing first keeps items from the previous opening from piling up. The checks
			// below are separate ifs, not else-ifs, so a node matching more than one check
			// collects the items of each.
			cmiNetFramework.MenuItems.Clear();
			if (objectTree.SelectedNode != null)
			{
                if (objectTree.SelectedNode.Tag != null)
                {
                    if (objectTree.SelectedNode.Tag is Destination)
                    {
                        MenuItem gVitem = new MenuItem("Refresh user credentials", new EventHandler(miRefreshUserCredentials));
                        menuExtender.SetImageIndex(gVitem, 1);
                        cmiNetFramework.MenuItems.Add(gVitem);
                    }
                    if (objectTree.SelectedNode.Tag is ComponentTemplate)
                    {
                        ComponentTemplate template = objectTree.SelectedNode.Tag as ComponentTemplate;
                        if (template != null)
                        {
                            // Templates whose generator GUID equals the business template GUID
                            // offer only "Create new Service Object". Every other template offers
                            // documentation and removal. Duplicate, modify, delta check and
                            // publish are added only when the owning server's name equals the
                            // local host name, ignoring case.
                            if (template.Metadata.GeneratorInformation.Guid == ComponentTemplate.BusinessTemplateGUID)
                            {
                                MenuItem VADOneItem = new MenuItem("Create new Service Object", new EventHandler(onAddToSolution));
                                this.menuExtender.SetImageIndex(VADOneItem, 0);
                                cmiNetFramework.MenuItems.Add(VADOneItem);
                            }
                            else
                            {
                                MenuItem VADOneItem = new MenuItem("Show Entity Documentation", new EventHandler(onShowTemplateDocumentation));
                                this.menuExtender.SetImageIndex(VADOneItem, 13);
                                cmiNetFramework.MenuItems.Add(VADOneItem);

                                MenuItem gItem = new MenuItem("Remove Entity from Repository", new EventHandler(miRemoveHandler));
                                this.menuExtender.SetImageIndex(gItem, 4);
                                cmiNetFramework.MenuItems.Add(gItem);

                                ServiceObjectModelServerInformation info = Helper.TreeViewHelper.GetTagTypeNode(objectTree.SelectedNode, typeof(ServiceObjectModelServerInformation)) as ServiceObjectModelServerInformation;
                                if (info.Name.ToLower() == Win32Api.GetHostIpAndName().HostName.ToLower())
                                {
                                    MenuItem gItemDuplicate = new MenuItem("Duplicate Entity", new EventHandler(onDuplicateComponentTemplate));
                                    this.menuExtender.SetImageIndex(gItemDuplicate, 14);
                                    cmiNetFramework.MenuItems.Add(gItemDuplicate);

                                    MenuItem gItemEdit = new MenuItem("Modify Entity", new EventHandler(onEditComponentTemplate));
                                    this.menuExtender.SetImageIndex(gItemEdit, 15);
                                    cmiNetFramework.MenuItems.Add(gItemEdit);

                                    MenuItem gItemConsitncy = new MenuItem("Perform Delta Check", new EventHandler(onConsistencyCheck));
                                    this.menuExtender.SetImageIndex(gItemConsitncy, 21);
                                    cmiNetFramework.MenuItems.Add(gItemConsitncy);

                                    MenuItem menuItemPublishAsSmart = new MenuItem("Publish as Service Object", new EventHandler(onPublishAsServiceObject));
                                    this.menuExtender.SetImageIndex(menuItemPublishAsSmart, 24);
                                    cmiNetFramework.MenuItems.Add(menuItemPublishAsSmart);
                                }
                            }
                        }
                    }
                    // Server nodes get a submenu. Its Start and Stop or its removal and default
                    // items depend on whether this server is the default coordinator. Restart is
                    // added in every case.
                    if (objectTree.SelectedNode.Tag is ServiceObjectModelServerInformation)
                    {
                        ServiceObjectModelServerInformation currentServer = (ServiceObjectModelServerInformation)objectTree.SelectedNode.Tag;

                        MenuItem gItems1 = new MenuItem("CALRELIO connect Server");
                        this.menuExtender.SetImageIndex(gItems1, 9);

                        string currentName = currentServer.Name;
                        // For a clustered server the cluster name, not the node name, is compared
                        // with the default coordinator.
                        if (currentServer.IsClustered)
                        {
                            currentName = currentServer.ClusterName;
                        }

                        // Start and Stop appear only on the default coordinator's node, and only
                        // when its text begins with "Default ". A server with the coordinator's
                        // name but other node text falls into the remove branch instead.
                        if (currentName.ToLower() == Registry.Coordinator().ToLower() && objectTree.SelectedNode.Text.StartsWith("Default "))
                        {
                            MenuItem Item1 = new MenuItem("Start", new EventHandler(miHandleINetServer));
                            this.menuExtender.SetImageIndex(Item1, 10);
                            gItems1.MenuItems.Add(Item1);

                            MenuItem Item2 = new MenuItem("Stop", new EventHandler(miHandleINetServer));
                            this.menuExtender.SetImageIndex(Item2, 11);
                            gItems1.MenuItems.Add(Item2);
                        }
                        else
                        {
                            MenuItem gItem = new MenuItem("Remove from list", new EventHandler(miRemoveHandler));
                            this.menuExtender.SetImageIndex(gItem, 4);
                            cmiNetFramework.MenuItems.Add(gItem);

                            ServiceObjectModelCoordinatorLayer coor = new ServiceObjectModelCoordinatorLayer();
                            try
                            {
                                coor.Open();

                                // The server is looked up first by its short host name and then by
                                // its fully qualified name. "Set as Default" is offered only when
                                // the coordinator knows it under one of them.
                                string shortName = Win32Api.GetHostByName(currentServer.Name).HostName;
                                string longName = Win32Api.GetHostByName(currentServer.Name).FQDName;
                                ServiceObjectModelIntegrator si = coor.GetServiceObjectModelServer(shortName);

                                if (si == null)
                                {
                                    si = coor.GetServiceObjectModelServer(longName);
                                }

                                if (si != null)
                                {
                                    MenuItem gItems2 = new MenuItem("Set as Default", new EventHandler(miHandlePublishServer));
                                    this.menuExtender.SetImageIndex(gItems2, 16);
                                    cmiNetFramework.MenuItems.Add(gItems2);
                                }
                            }
                            finally
                            {
                                coor.Close();
                            }
                        }
                        // Restart is added after the branch. The submenu is appended last, so it
                        // comes after any remove or default items.
                        MenuItem Item3 = new MenuItem("Restart", new EventHandler(miHandleINetServer));
                        this.menuExtender.SetImageIndex(Item3, 12);
                        gItems1.MenuItems.Add(Item3);
                        cmiNetFramework.MenuItems.Add(gItems1);
                    }

                    // This check goes by image index 10, not by Tag, so it can add items next to
                    // those from the Tag checks above.
                    if (objectTree.SelectedNode.ImageIndex == 10)
                    {
                        MenuItem Item1 = new MenuItem("Expand all nodes", new EventHandler(expandAllNodes));
                        this.menuExtender.SetImageIndex(Item1, 6);
                        cmiNetFramework.MenuItems.Add(Item1);
                        MenuItem Item2 = new MenuItem("Collapse all nodes", new EventHandler(collapseAllNodes));
                        this.menuExtender.SetImageIndex(Item2, 7);
                        cmiNetFramework.MenuItems.Add(Item2);
                    }

                    if (objectTree.SelectedNode.Tag is ApplicationBaseService)
                    {
                        TreeNode currentNode = objectTree.SelectedNode;
                        ServiceObjectModelServerInformation info = (ServiceObjectModelServerInformation)Helper.TreeViewHelper.GetTagTypeNode(currentNode, typeof(ServiceObjectModelServerInformation));
                        ApplicationBaseService applicationBaseService = currentNode.Tag as ApplicationBaseService;
                        MenuItem gVitem = new MenuItem("Access enabled", new EventHandler(onToggleApplicationAccess));
                        this.menuExtender.SetImageIndex(gVitem, 17);
                        // The check mark shows the service's current AccessEnabled value when the
                        // menu opens.
                        gVitem.Checked = applicationBaseService.AccessEnabled;
                        cmiNetFramework.MenuItems.Add(gVitem);
                    }

                    // Modules of the YukonSqlXEvents package type get the test cockpit item.
                    if (objectTree.SelectedNode.Tag is ReflectedModule && (objectTree.SelectedNode.Tag as ReflectedModule).PackageType == SupportedPackages.YukonSqlXEvents)
                    {
                        MenuItem gTest = new MenuItem("CALRELIO connect Test Cockpit", new EventHandler(miStartTestCockpit));
                        this.menuExtender.SetImageIndex(gTest, 5);
                        cmiNetFramework.MenuItems.Add(gTest);
                    }

                    if (objectTree.SelectedNode.Tag is ReflectedFunction)
                    {
                        bool skip = false;

                        ReflectedModule parent = Helper.TreeViewHelper.GetTagTypeNode(objectTree.SelectedNode, typeof(ReflectedModule)) as ReflectedModule;

                        // Functions inside a YukonSqlXEvents module are skipped, and so is any
                        // CustomFunction. Every other reflected function gets the test cockpit
                        // item.
                        if (parent != null && parent.PackageType == SupportedPackages.YukonSqlXEvents)
                        {
                            skip = true;
                        }

                        if (!skip)
                        {
                            if (!(objectTree.SelectedNode.Tag is CustomFunction))
                            {
                                MenuItem gTest = new MenuItem("CALRELIO connect Test Cockpit", new EventHandler(miStartTestCockpit));
                                this.menuExtender.SetImageIndex(gTest, 5);
                                cmiNetFramework.MenuItems.Add(gTest);
                            }
                        }
                    }

                    if (objectTree.SelectedNode.Tag is eTagInformation)
                    {
                        // The Tag holds an eTagInformation value. Only procedure and method values
                        // get the test cockpit item.
                        eTagInformation tag = (eTagInformation)objectTree.SelectedNode.Tag;

                        if (tag == eTagInformation.isProcedure || tag == eTagInformation.isMethod)
                        {
                            MenuItem gTest = new MenuItem("CALRELIO connect Test Cockpit", new EventHandler(miStartTestCockpit));
                            this.menuExtender.SetImageIndex(gTest, 5);
                            cmiNetFramework.MenuItems.Add(gTest);
                        }
                    }

                    if (objectTree.SelectedNode.Tag is ApplicationInstance)
                    {
                        MenuItem gItem1 = new MenuItem("Remove from coordinator", new EventHandler(miRemoveHandler));
                        this.menuExtender.SetImageIndex(gItem1, 4);
                        cmiNetFramework.MenuItems.Add(gItem1);

                        ServiceObjectModelServerInformation coordinator = (ServiceObjectModelServerInformation)Helper.TreeViewHelper.GetTagTypeNode(objectTree.SelectedNode, typeof(ServiceObjectModelServerInformation));
                    }

                    if (objectTree.SelectedNode.Tag is System.Guid)
                    {
                        // A Guid tag gets "Remove Versions from Repository", which uses the same
                        // removal handler as the other remove items.
                        MenuItem gItem1 = new MenuItem("Remove Versions from Repository", new EventHandler(miRemoveHandler));
                        this.menuExtender.SetImageIndex(gItem1, 4);
                        cmiNetFramework.MenuItems.Add(gItem1);
                    }
                }

                // This check runs even when the node has no Tag. Nodes are compared by reference,
                // so only that exact root node gets the add server item.
                if (objectTree.SelectedNode == objectTree.Nodes[1])
                {
                    MenuItem Item = new MenuItem("Add CALRELIO connect Server", new EventHandler(miAddServer_Click));
                    this.menuExtender.SetImageIndex(Item, 8);
                    cmiNetFramework.MenuItems.Add(Item);
                }

                // "Add Filter" appears only on RFC, query or web methods category nodes that
                // getUserCredentials resolves credentials for.
                if (this.isDevelopmentKitTech(objectTree.SelectedNode, ServiceObjectModelExplorer.RFC_TAG) || this.isDevelopmentKitTech(objectTree.SelectedNode, ServiceObjectModelExplorer.QUERY_TAG) || this.isDevelopmentKitTech(objectTree.SelectedNode, ServiceObjectModelExplorer.WEBMETHODS_TAG))
				{
					MenuItem nameFilter = new MenuItem("Add Filter", new System.EventHandler(this.miAddFilter_Click));
                    this.menuExtender.SetImageIndex(nameFilter, 2);
					cmiNetFramework.MenuItems.Add(nameFilter);
				}
                if (objectTree.SelectedNode.Tag is FunctionFilter)
                {
                    FunctionFilter FF = objectTree.SelectedNode.Tag as FunctionFilter;
                    // Read-only filters get no edit or remove items. Edit reuses
                    // miAddFilter_Click, which sees the FunctionFilter tag and takes its edit
                    // path.
                    if (FF != null && !FF.ReadOnly)
                    {
                        MenuItem editFilter = new MenuItem("Edit function filter", new System.EventHandler(this.miAddFilter_Click));
                        this.menuExtender.SetImageIndex(editFilter, 3);
                        cmiNetFramework.MenuItems.Add(editFilter);
                        MenuItem removeFilter = new MenuItem("Remove function filter", new System.EventHandler(this.miRemoveHandler));
                        this.menuExtender.SetImageIndex(removeFilter, 4);
                        cmiNetFramework.MenuItems.Add(removeFilter);
                    }
                }
                // Runs whether or not the earlier Tag checks matched, so a node may also carry
                // items added above.
                if (objectTree.SelectedNode.Tag is QueryInformation)
                {
                    MenuItem gTest = new MenuItem("CALRELIO connect Test Cockpit", new EventHandler(miStartTestCockpit));
                    this.menuExtender.SetImageIndex(gTest, 5);
                    cmiNetFramework.MenuItems.Add(gTest);
                }
            }
		}
        /// <summary>
        /// Returns true only when the node's text equals the given text and that text is one of the
        /// six tag constants. For those, the result is whether getUserCredentials returns non-null
        /// for the node. A null node, null text, differing text or any other text returns false.
        /// </summary>
        private bool isDevelopmentKitTech(TreeNode node, string Text)
        {
            if (node != null && node.Text == Text && Text != null)
            {
                switch (Text)
                {
                    case ServiceObjectModelExplorer.RFC_TAG:
                        return this.getUserCredentials(node) != null;
                    case ServiceObjectModelExplorer.QUERY_TAG:
                        return this.getUserCredentials(node) != null;
                    case ServiceObjectModelExplorer.REPORT_TAG:
                        return this.getUserCredentials(node) != null;
                    case ServiceObjectModelExplorer.BOR_TAG:
                        return this.getUserCredentials(node) != null;
                    case ServiceObjectModelExplorer.OBJ_TAG:
                        return this.getUserCredentials(node) != null;
                    case ServiceObjectModelExplorer.WEBMETHODS_TAG:
                        return this.getUserCredentials(node) != null;
                }
                return false;
            }
            return false;
        }


        /// <summary>
        /// Makes a click with any mouse button select the node under the pointer, so the popup and
        /// handlers act on the clicked node. A click on empty space keeps the previous selection.
        /// </summary>
        private void objectTree_MouseDown_1(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Point pos = new Point(e.X, e.Y);
            TreeNode node = this.objectTree.GetNodeAt(pos);
            if (node != null)
            {
                this.objectTree.SelectedNode = node;
            }
        }
    }
}
