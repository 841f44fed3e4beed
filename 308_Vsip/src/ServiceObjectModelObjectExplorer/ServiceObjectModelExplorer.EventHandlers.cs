/*
 * Handles user actions in the explorer tree control: removing selected items, keyboard shortcuts,
 * drag highlighting, tooltips, the developer options dialog, and starting or stopping the
 * coordinator service whose state is shown by three status icons. miRemoveHandler dispatches on
 * the type stored in the selected node's Tag. For each type it finds the owning server through
 * TreeViewHelper, asks for confirmation, calls the repository, and then removes nodes or reloads
 * the tree. The drag handlers and resetSelectedNode share OldNode, the node currently painted as
 * the drop highlight, and restore its colours from the first root node. A timer polls the
 * coordinator service and maps its state onto ShowServiceStatus modes 1 to 3.
 * HandleINetConnectionServer also sets the pending mode when no machine name is given. Paired
 * picture boxes swap visibility on mouse enter and leave so that each pair acts as one button with
 * a hover image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SourceCode.Shared;
using SourceCode.ServiceObjectModel.Server.Repository;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using System.Runtime.InteropServices;
using SourceCode.ServiceObjectModel.Core.Platform;
using SourceCode.ServiceObjectModel.UI.Shared.BPHelpers;
using Vsip.ServiceObjectModelComposer.Helper;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Metadata.Resources;
using System.Resources;
using SourceCode.ServiceObjectModel.Server.Repository.MetaData;
using SourceCode.ServiceObjectModel.Packaging.BuildTimeLayer;
using System.Data.SqlClient;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;
using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Server.Repository.MetaData.Metadata;
using SourceCode.ServiceObjectModel.Server.Repository.MetaData.Builder;
using SourceCode.ServiceObjectModel.Server.Repository.Exceptions;
using System.Collections.Generic;
using System.ServiceProcess;
using SourceCode.ServiceObjectModel.Server.Repository.NetronLight;
using Microsoft.VisualStudio.Shell;
using SourceCode.ServiceObjectModel.Server.Repository.Constants;
using ServerInformation = SourceCode.ServiceObjectModel.Server.Runtime.Service.Information;

namespace ServiceObjectModelObjectExplorer
{
    public partial class ServiceObjectModelExplorer : UserControl
    {
        #region Eventhandlers

        /// <summary>
        /// Handler to remove a selected node (Item) context sensitive
        /// </summary>
        private void miRemoveHandler(object sender, EventArgs e)
        {
            // Any exception from the blocks below is reported in a single error message box
            // instead of reaching the caller. This includes the exceptions thrown on purpose for
            // items that are not on the local host. Tree changes made before the exception are
            // kept.
            try
            {
                // The selection is read once, and each following if block tests its Tag against a
                // different type. Only the block matching the tag's runtime type does any work.
                TreeNode selectedNode = this.objectTree.SelectedNode;
                #region ServerObjectModel deleting
                // A Guid-tagged node that has children is treated as a group. After one
                // confirmation, each child's tag is handled as a ComponentTemplate and deleted in
                // turn.
                if ( (selectedNode.Tag is Guid) && (selectedNode.Nodes.Count > 0))
                {
                    if (MessageBox.Show("Do you really want to delete the selected Components?",
                                        ServerInformation.MessageBoxHeader,
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question)==DialogResult.Yes)
                    {
                        // The server information associated with the selected node decides which
                        // coordinator receives the deletions, using its name, port and network
                        // credentials.
                        ServiceObjectModelServerInformation serverInfo = 
                            (ServiceObjectModelServerInformation)TreeViewHelper.GetTagTypeNode(selectedNode, typeof(ServiceObjectModelServerInformation));
                        ServiceObjectModelComponentRepository repository = 
                            ServiceObjectModelComponentRepository.GetCoordinatorInstance(serverInfo.Name,serverInfo.Port, serverInfo.NetworkCredentials);

                        foreach (TreeNode child in selectedNode.Nodes)
                        {
                            ComponentTemplate ct = child.Tag as ComponentTemplate;
                            // Bit 2 of LockIndicator marks a locked template. For example,
                            // LockIndicator 3 gives 3 & 2 = 2, so that child is skipped with a
                            // message. LockIndicator 1 gives 0, so it is deleted.
                            if ( (ct.LockIndicator & 2) != 2) 
                            {
                                // This per-child try block means a failed deletion only shows its
                                // own message, and the loop goes on with the remaining children.
                                try
                                {
                                    repository.DeleteComponentTemplate(ct);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message,
                                        ServerInformation.MessageBoxHeader,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                                }
                            }
                            else
                            {
                                MessageBox.Show(string.Format("Business Entity [{0}] cannot be deleted, because it's locked.", ct.Metadata.GeneratorInformation.Name),
                                                ServerInformation.MessageBoxHeader,
                                                MessageBoxButtons.OK,
                                                MessageBoxIcon.Error);
                            }
                        }
                        // The child nodes are not removed one by one. Instead the framework
                        // component tree is reloaded once after the loop, so the tree shows both
                        // deleted and skipped templates as the repository now holds them.
                        loadFrameworkComponents(true);
                    }
                }

                // For a single template the lock is checked before the question is asked, so a
                // locked template never gets a confirmation prompt, only the error.
                if (selectedNode.Tag is ComponentTemplate)
                {
                    ComponentTemplate ct = selectedNode.Tag as ComponentTemplate;

                    if ((ct.LockIndicator & 2) != 2)
                    {
                        if (MessageBox.Show("Do you really want to delete the selected component Entity?",
                                         ServerInformation.MessageBoxHeader,
                                         MessageBoxButtons.YesNo,
                                         MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            ServiceObjectModelServerInformation serverInfo =
                                (ServiceObjectModelServerInformation)TreeViewHelper.GetTagTypeNode(selectedNode, typeof(ServiceObjectModelServerInformation));
                            ServiceObjectModelComponentRepository repository =
                                ServiceObjectModelComponentRepository.GetCoordinatorInstance(serverInfo.Name, serverInfo.Port, serverInfo.NetworkCredentials);

                            // The repository delete runs before the node is removed. If it throws,
                            // the outer catch shows the error and the node stays in the tree.
                            repository.DeleteComponentTemplate(ct);
                            selectedNode.Remove();
                        }
                    }
                    else
                    {
                        MessageBox.Show(string.Format("Business Entity [{0}] cannot be deleted, because it's locked.", ct.Metadata.GeneratorInformation.Name),
                                        ServerInformation.MessageBoxHeader,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                    }
                }

                /** Removing a Functionfilter */
                if (selectedNode.Tag is FunctionFilter)
                {
                    FunctionFilter ff = selectedNode.Tag as FunctionFilter;
                    // A read-only filter is left in place without any message, and a null tag is
                    // skipped the same way.
                    if (ff != null && !ff.ReadOnly &&
                        MessageBox.Show("Do you really want to remove the selected function filter from the list?",
                                        ServerInformation.MessageBoxHeader,
                                        MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // Unlike templates, filters are removed through a repository made with the
                        // parameterless constructor, not through the owning coordinator instance.
                        ServiceObjectModelComponentRepository swr = new ServiceObjectModelComponentRepository();
                        swr.RemoveFunctionFilter(ff);
                        selectedNode.Remove();
                    }
                }
                /** Removing a foreign coordinator */
                if (selectedNode.Tag is ServiceObjectModelServerInformation)
                {
                    ServiceObjectModelServerInformation sowm = (ServiceObjectModelServerInformation)selectedNode.Tag;
                    // The local coordinator cannot be removed from the list: its name is compared
                    // with the local host name, ignoring case. For example, "HOST1" and "host1"
                    // match, so no prompt appears and nothing happens.
                    if (sowm is ServiceObjectModelServerInformation && sowm.Name.ToLower() != Win32Api.GetHostIpAndName().HostName.ToLower())
                    {
                        if (MessageBox.Show("Do you really want to remove the selected CALRELIO connect Server from the list?",
                                            ServerInformation.MessageBoxHeader,
                                            MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            // The entry to remove is identified by host name and numeric port. A
                            // port that cannot be converted to an integer throws, and the outer
                            // catch reports it.
                            ForeignCoordinator fc = new ForeignCoordinator();
                            fc.Hostname = sowm.Name;
                            fc.Port = System.Convert.ToInt32(sowm.Port);
                            ServiceObjectModelComponentRepository scd = new ServiceObjectModelComponentRepository();
                            scd.RemoveForeignCoordinator(fc);
                            selectedNode.Remove();
                        }
                    }
                }
                #endregion ServerObjectModel deleting

                #region Component unregistering and Unistalling
                // Components are resolved against the owning server's coordinator.
                // Application-instance components and codebase components follow different paths.
                if (selectedNode.Tag is Component)
                {
                    ServiceObjectModelServerInformation serverInfo =
                        (ServiceObjectModelServerInformation)TreeViewHelper.GetTagTypeNode(selectedNode, typeof(ServiceObjectModelServerInformation));
                    ServiceObjectModelComponentRepository repository =
                        ServiceObjectModelComponentRepository.GetCoordinatorInstance(serverInfo.Name, serverInfo.Port, serverInfo.NetworkCredentials);
                    
                    Component comp = (Component)selectedNode.Tag;
                    if (comp.IsApplicationInstance)
                    {
                        ApplicationServer applicationServer = (ApplicationServer)TreeViewHelper.GetTagTypeNode(selectedNode, typeof(ApplicationServer));
                        // Unregistering is allowed only when the ApplicationServer associated with
                        // the node is the local host. Otherwise the exception below is thrown and
                        // shown by the outer catch.
                        if (applicationServer.Name.ToLower() == Win32Api.GetHostIpAndName().HostName.ToLower())
                        {
                            if (MessageBox.Show("Do you really want to delete the registered Application Component?",
                                                ServerInformation.MessageBoxHeader,
                                                MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                // The parent node's tag is the application instance that contains
                                // this component.
                                ApplicationInstance appIP = (ApplicationInstance)selectedNode.Parent.Tag;
                                
                                // A new instance is built that carries only the parent's name and
                                // this one component. Passing it limits the unregistration to this
                                // component instead of the parent's whole component list.
                                ApplicationInstance appI = new ApplicationInstance();
                                appI.Name = appIP.Name;
                                appI.Components.Add(comp);

                                repository.UnregisterAppInstance(Win32Api.GetHostIpAndName().HostName,
                                                                 appI,
                                                                 Win32Api.GetCurrentUser());

                                // After the repository call, the client remoting catalogue is
                                // loaded, and the entry for the parent's Id and the component's
                                // Guid is removed. The catalogue is then written back with
                                // SetClientRemotingCataloque.
                                ClientRemotingConfiguration remotint2 = ClientRemotingConfiguration.GetClientRemotingCataloque();
                                remotint2.RemotingClients.RemoveApplicationInstanceComponent(appIP.Id, comp.Guid);
                                remotint2.SetClientRemotingCataloque();
                                selectedNode.Remove();
                            }
                        }

                        else
                        {
                            throw (new System.Exception("You can only delete Application Components directed to your local Repository. Please use the CALRELIO connect ClientConsole to delete the Application Component on the specified Server."));
                        }
                    }
                    else
                    {
                        // For a codebase component, confirming removes the node from the tree.
                        if (MessageBox.Show("Do you really want to delete the registered Codebase from the Component Repository?",
                                            ServerInformation.MessageBoxHeader,
                                            MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            selectedNode.Remove();

                        }
                    }
                }
                #endregion Component handling

                #region Application instance unregistering
                // A whole application instance follows the same local-host rule as a component. It
                // is unregistered with all of its components and then removed from the remoting
                // catalogue by its Id.
                if (selectedNode.Tag is ApplicationInstance)
                {
                    ServiceObjectModelServerInformation serverInfo =
                        (ServiceObjectModelServerInformation)TreeViewHelper.GetTagTypeNode(selectedNode, typeof(ServiceObjectModelServerInformation));
                    ServiceObjectModelComponentRepository repository =
                        ServiceObjectModelComponentRepository.GetCoordinatorInstance(serverInfo.Name, serverInfo.Port, serverInfo.NetworkCredentials);
                    ApplicationInstance applicationInstance = (ApplicationInstance)selectedNode.Tag;
                    ApplicationServer applicationServer = (ApplicationServer)TreeViewHelper.GetTagTypeNode(selectedNode, typeof(ApplicationServer));
                    
                    if (applicationServer.Name.ToLower() == Win32Api.GetHostIpAndName().HostName.ToLower())
                    {
                        if (MessageBox.Show("Do you really want to delete the registered Application Instance?",
                                            ServerInformation.MessageBoxHeader,
                                            MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            repository.UnregisterAppInstance(Win32Api.GetHostIpAndName().HostName,
                                                             applicationInstance,
                                                             Win32Api.GetCurrentUser());

                            ClientRemotingConfiguration remotint2 = ClientRemotingConfiguration.GetClientRemotingCataloque();
                            remotint2.RemotingClients.RemoveApplicationInstance(applicationInstance.Id);
                            remotint2.SetClientRemotingCataloque();
                            selectedNode.Remove();
                        }
                    }
                    else
                    {
                        // This exception is not meant to leave the method; the outer catch turns
                        // it into the error message box.
                        throw (new System.Exception("You can only delete Application instances directed to your local host. Use the CALRELIO connect ClientConsole on the Application Server to delete the item."));
                    }
                }

                #endregion Application instance handling
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, so details such as the stack trace are not
                // visible to the user.
                MessageBox.Show(ex.Message,
                    ServerInformation.MessageBoxHeader,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        ///  Eventhandler for keydown events
        /// </summary>
        private void objectTree_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape clears any drag highlight. Delete reuses the remove handler, passing null
            // sender and event args, which that handler never reads.
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Escape:
                    resetSelectedNode();
                    break;
                case System.Windows.Forms.Keys.Delete:
                    TreeNode node = this.objectTree.SelectedNode;
                    // A tagged selection is required, so Delete with nothing selected, or on an
                    // untagged node, does nothing.
                    if (node != null && node.Tag != null)
                    {
                        miRemoveHandler(null, null);
                    }
                    break;
            }
        }

        /// <summary>
        /// Eventhandler for adding a new function filter or to change the namspcae settings
        /// </summary>
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            try
            {
                // The wizard opens only when a default coordinator is configured and a SQL
                // connection string can be read from the registry.
                if (ServiceHelper.isCoordinatorSet())
                {
                    //Check if a DB connection string is set
                    String sqlConnString = Registry.GetSqlConnectionString();
                    // A null or empty string covers both an unset value and a registry that could
                    // not be read. In either case the user is told and the method returns before
                    // the wizard opens.
                    if ( string.IsNullOrEmpty(sqlConnString) )
                    {
                        MessageBox.Show("Connectionstring not set or access to registry is denied",
                                        ServerInformation.MessageBoxHeader,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                        return;
                    }
                    frmWizardOptions frmWizard = new frmWizardOptions();
                    // After OK, the settings are read back from the framework repository. The
                    // custom namespace and the name-beautifying flag are then copied onto the
                    // local server information, so that object matches the values now stored.
                    if (frmWizard.ShowDialog() == DialogResult.OK)
                    {
                        ServiceObjectModelComponentRepository nwr = new ServiceObjectModelComponentRepository();
                        ServiceObjectModelServerInformation ssi = nwr.GetComponentRepository(false, null, RepositoryLoadTypes.Framework);
                        ServiceObjectModelServerInformation sr = this.getLocalServerInfo();
                        sr.DeveloperInfo.Customnamespace = ssi.DeveloperInfo.Customnamespace;
                        sr.DeveloperInfo.BeautifyNames = ssi.DeveloperInfo.BeautifyNames;
                    }
                }
                else
                {
                    MessageBox.Show("Default CALRELIO connect Server not set. Please add a CALRELIO connect Server as default.",
                                    ServerInformation.MessageBoxHeader,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Problem accessing developer settings. " + ex.Message,
                                ServerInformation.MessageBoxHeader,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }



        /// <summary>
        /// Entering pictureBox2 shows pictureBox1, and leaving pictureBox1 shows pictureBox2. The
        /// two images therefore swap while the pointer hovers over the same spot.
        /// </summary>
        private void pictureBox2_MouseEnter(object sender, EventArgs e)
        {
            this.pictureBox2.Visible = false;
            this.pictureBox1.Visible = true;
        }

        private void pictureBox1_MouseLeave(object sender, EventArgs e)
        {
            this.pictureBox2.Visible = true;
            this.pictureBox1.Visible = false;
        }
        #endregion
        #region internal functions
        /// <summary>
        /// This function ensures that the already selected node has been deselected
        /// </summary>
        private void resetSelectedNode()
        {
            // The highlighted node gets back the colours of the first root node, which serve as
            // the default look. OldNode is then cleared so the next DragOver highlights afresh.
            if (OldNode != null)
            {
                this.OldNode.BackColor = this.objectTree.Nodes[0].BackColor;
                this.OldNode.ForeColor = this.objectTree.Nodes[0].ForeColor;
            }
            this.OldNode = null;
        }

        /// <summary>
        /// This enum defines the contect sensitive tag-type of a node in the treeview. You can use it to check which type of node has been clicked in the winform.
        /// </summary>
        public enum eTagInformation
        {
            /// <summary>
            /// Explicit values 0 to 6 keep each tag kind's number fixed if members are reordered.
            /// </summary>
            isMethods = 0,
            isMethod = 1,
            isQueryMethods = 2,
            isQueryMethod = 3,
            isStructure = 4,
            isTable = 5,
            isUsergroup = 6
        };

        #endregion

        #region Drag and Drop handlers
        /// <summary>
        /// Scrolling treeview while draging.
        /// </summary>
        private void objectTree_DragOver(object sender, DragEventArgs e)
        {
            // The tree view that raised the event is taken from sender, so the scrolling uses its
            // own size and coordinates.
            TreeView treeView = sender as TreeView;

            //Scrolling TreeView;
            Point point = treeView.PointToClient(new Point(e.X, e.Y));
            // This is the distance from the pointer to the bottom edge, in client coordinates.
            // With Height 400 and point.Y 300, the distance is 100, which is under 200, so the
            // next visible node is revealed and the tree scrolls down. With point.Y 100, the
            // distance is 300, so the previous node is revealed and it scrolls up. A distance of
            // exactly 200 does neither.
            int distanceToBottom = treeView.Height - point.Y;
            if (distanceToBottom < treeView.Height / 2 && distanceToBottom > 0)
            {
                TreeNode node = treeView.GetNodeAt(point.X, point.Y);
                if (node != null && node.NextVisibleNode != null)
                {
                    node.NextVisibleNode.EnsureVisible();
                }
            }

            if (distanceToBottom > treeView.Height / 2 && distanceToBottom < treeView.Height)
            {
                TreeNode node = treeView.GetNodeAt(point.X, point.Y);
                if (node != null && node.PrevVisibleNode != null)
                {
                    node.PrevVisibleNode.EnsureVisible();
                }
            }

            //Highlight hovered item 
            TreeNode overingNode = null;
            // When a template or application instance is being dragged, the highlight target is
            // the server node above whatever node is under the pointer.
            TreeNode selectedNode = this.objectTree.SelectedNode;

            // With no selected node, the default highlight target below is used.
            if (selectedNode != null && selectedNode.Tag != null)
            {
                if (selectedNode.Tag is ComponentTemplate || selectedNode.Tag is ApplicationInstance)
                {
                    overingNode = this.objectTree.GetNodeAt(objectTree.PointToClient(new Point(e.X, e.Y)));
                    // The hovered node is resolved to its node tagged with
                    // ServiceObjectModelServerInformation. This can be null, for example when no
                    // node is under the pointer.
                    overingNode = TreeViewHelper.GetTreeNodeByTagType(overingNode, typeof(ServiceObjectModelServerInformation));
                }
            }

            // The fallback target is the first child of the second root node, so the tree needs at
            // least two roots and the second must have a child.
            if (overingNode == null)
                overingNode = this.objectTree.Nodes[1].Nodes[0];

            // Repainting happens only when the target changes, so repeated DragOver events over
            // the same node leave its highlight untouched.
            if (OldNode != overingNode)
            {
                resetSelectedNode();
                overingNode.BackColor = Color.DarkBlue;
                overingNode.ForeColor = Color.White;
                OldNode = overingNode;
            }
        }

        /// <summary>
        /// This function resets the highglight node.
        /// </summary>
        private void objectTree_DragLeave(object sender, EventArgs e)
        {
            resetSelectedNode();
        }

        /// <summary>
        /// This function checks is an item is removed around the tree.
        /// </summary>
        private void objectTree_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // The highlight is cleared whenever the current drag effect does not include Move, for
            // example while the pointer is over an area that refuses the drop.
            if ((e.Effect & DragDropEffects.Move) != DragDropEffects.Move)
            {
                resetSelectedNode();
            }
        }
        #endregion

        #region INet server handling
        /// <summary>
        /// This function sets the server publishing status
        /// </summary>
        private void SetPublishServer()
        {
            ServiceObjectModelComponentRepository scr = new ServiceObjectModelComponentRepository();
            SourceCode.ServiceObjectModel.Server.DataStorage.ForeigniNetCoordinator fic = new SourceCode.ServiceObjectModel.Server.DataStorage.ForeigniNetCoordinator();
            fic.Update();
        }
        /// <summary>
        /// This function handles the INet server via the coordinator - Stop,Start or Restart the CALRELIO.net Server
        /// </summary>
        /// <param name="Command">string command</param>
        private void HandleINetConnectionServer(string Command, string machineName)
        {
            // The verb is used only for the progress text, and its lookup ignores case. An
            // unrecognised command leaves the verb empty.
            string Verb = string.Empty;
            switch (Command.ToLower())
            {
                case "start":
                    Verb = "Starting";
                    break;
                case "stop":
                    Verb = "Stopping";
                    break;
                case"restart":
                    Verb = "Restarting";
                    break;
            }
            // The progress bar runs from construction until StopThread in the finally block, so it
            // also stops when a service controller call throws.
            SourceCode.ServiceObjectModel.Server.UI.Admin.GeneralProgressBar pb = new SourceCode.ServiceObjectModel.Server.UI.Admin.GeneralProgressBar(Verb + " CALRELIO connect Server. Please wait...");

            try
            {
                // The commands are matched with exact casing, as pictureBox4_Click passes them
                // ("Start" and "Stop").
                if(Command == "Restart" )
                {
                    if(machineName != null)
                    {
                        ServiceObjectModelServiceController.Restart(machineName);
                    }
                    else
                    {
                        // With no machine name, the status icons switch to pending before the
                        // blocking call.
                        ShowServiceStatus(2);
                        ServiceObjectModelServiceController.Restart(machineName);
                    }
                }
                if(Command == "Stop" )
                {
                    if(machineName != null)
                        ServiceObjectModelServiceController.Stop(machineName);
                    else
                    {
                        ShowServiceStatus(2);
                        ServiceObjectModelServiceController.Stop(machineName);
                    }
                }
                if(Command == "Start" )
                {
                    if(machineName != null)
                        ServiceObjectModelServiceController.Start(machineName);
                    else
                    {
                        ShowServiceStatus(2);
                        ServiceObjectModelServiceController.Start(machineName);
                    }
                }
            }
            finally
            {
                pb.StopThread();
            }
        }

        private void pictureBox4_Click(object sender, EventArgs e)
        {
            try
            {
                // The coordinator's service status is read once. Stopped offers a start, Running
                // offers a stop, and pending or other states do nothing. Because one value is
                // tested, at most one prompt appears.
                if (ServiceHelper.isCoordinatorSet())
                {
                    string CoordinatorName = SourceCode.ServiceObjectModel.Core.Configuration.Registry.Coordinator();
					ServiceControllerStatus os = ServiceObjectModelServiceController.GetStatus(CoordinatorName);

					if (os.Equals(ServiceControllerStatus.Stopped))
                        if(MessageBox.Show("Do you want to start the CALRELIO connect Server on '" + CoordinatorName + "'?",
                                        ServerInformation.MessageBoxHeader,
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question)==DialogResult.Yes) 
                            HandleINetConnectionServer("Start", CoordinatorName);

                    if (os.Equals(ServiceControllerStatus.Running))
                        if(MessageBox.Show("Do you want to stop the CALRELIO connect Server on '" + CoordinatorName + "'?",
                                        ServerInformation.MessageBoxHeader,
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question)==DialogResult.Yes) 
                            HandleINetConnectionServer("Stop", CoordinatorName);
                }
                else
                {
                    MessageBox.Show("Default CALRELIO connect Server not set. Please add a CALRELIO connect Server as default.",
                                            ServerInformation.MessageBoxHeader,
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("CALRELIO connect Server failed.\n" + ex.Message,
                                ServerInformation.MessageBoxHeader,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }
        #endregion

        /// <summary>
        /// This polls the coordinator service state on each tick. Paused or other unlisted states
        /// leave the icons unchanged. Any exception, for example while reaching the machine, is
        /// swallowed, so the icons keep their last state.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
				switch (SourceCode
					.ServiceObjectModel
					.Server
					.Repository
					.ServiceObjectModelServiceController
					.GetStatus(SourceCode.ServiceObjectModel.Core.Configuration.Registry.Coordinator()))
				{
                    case ServiceControllerStatus.Stopped:
                        ShowServiceStatus(1);
                        break;
                    case ServiceControllerStatus.StartPending:
                    case ServiceControllerStatus.StopPending:
                        ShowServiceStatus(2);
                        break;
                    case ServiceControllerStatus.Running:
                        ShowServiceStatus(3);
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Function to show status depending on given mode
        /// mode 1 shows stopped
        /// mode 2 shows pending
        /// mode 3 shows Running
        /// </summary>
        /// <param name="mode"></param>
        private void ShowServiceStatus(int mode)
        {
            // Modes 1 to 3 make exactly one icon visible, and any other value hides all three.
            // Calling Refresh repaints each icon at once, so the change shows before the blocking
            // service call that follows in HandleINetConnectionServer.
            pbStatusGreen.Visible = (mode == 3);
            pbStatusYellow.Visible = (mode == 2);
            pbStatusRed.Visible = (mode == 1);

            pbStatusGreen.Refresh();
            pbStatusYellow.Refresh();
            pbStatusRed.Refresh();
        }

        private void objectTree_MouseMove(object sender, MouseEventArgs e)
        {
            // The tooltip is updated only when the pointer reaches a different node than the one
            // last shown, which tempToolTipNode remembers. Moving within that node therefore does
            // not re-show the tip on every event.
            TreeNode currentNode = this.objectTree.GetNodeAt(e.X, e.Y);
            if (currentNode != null)
            {
                if (tempToolTipNode == null || tempToolTipNode != currentNode)
                {
                    object tag = currentNode.Tag;

                    // For a template, its component documentation is shown. Any other tag is shown
                    // only if it is a DocumentationBase, trimmed, for 1500 milliseconds.
                    if (tag is ComponentTemplate)
                        tag = (tag as ComponentTemplate).Metadata.ComponentDocumentation;
                    
                    if (tag is DocumentationBase)
                    {
                        DocumentationBase documenation = tag as DocumentationBase;
                        tempToolTipNode = currentNode;
                        this.toolTip1.Show(documenation.Documentation.Trim(),
                                           this.objectTree,
                                           e.X, e.Y, 1500);
                    }
                    else
                    {
                        this.toolTip1.Hide(this.objectTree);
                    }
                }
            }
        }

        /// <summary>
        /// The publish processing dialog is shown modally for the given service object name, with
        /// an empty second value, and closed once ShowDialog returns.
        /// </summary>
        private void RefreshAndPublish(string ServiceObjectName)
        {
            SourceCode.ServiceObjectModel.Server.UI.Admin.frmPublishProcessing frmPP = new SourceCode.ServiceObjectModel.Server.UI.Admin.frmPublishProcessing();
            frmPP.SetValues(ServiceObjectName, "");

            frmPP.ShowDialog();
            frmPP.Close();
        }

		private void pictureBox3_Click(object sender, EventArgs e)
		{
			SourceCode.ServiceObjectModel.Server.UI.Admin.Configure.AdministrateSmartObjectSettings();
		}

		/// <summary>
		/// This hover pair works like pictureBox1 and pictureBox2: leaving pictureBox3 shows
		/// pictureBox4, and entering pictureBox4 shows pictureBox3.
		/// </summary>
		private void pictureBox3_MouseLeave(object sender, EventArgs e)
		{
			this.pictureBox3.Visible = false;
			this.pictureBox4.Visible = true;
		}

		private void pictureBox4_MouseEnter(object sender, EventArgs e)
		{
			this.pictureBox3.Visible = true;
			this.pictureBox4.Visible = false;
		}
		

    }

}
