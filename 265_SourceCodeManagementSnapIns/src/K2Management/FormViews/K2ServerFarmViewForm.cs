/*
 * Shows the servers held by a farm node's ServerManager in a list view hosted in an MMC form view,
 * and lets the user add, edit, delete and refresh them. Initialize must run before the control
 * loads. It takes the K2ServerFarm scope node, hooks the node's action start and end callbacks,
 * and copies its ServerManager, which OnLoad and every handler then use. On first load, one
 * background worker looks for a local server when none is known, and its completion starts a
 * second worker that connects the servers; that worker's completion rebuilds the list. While work
 * runs, ShowStatus disables the control and the node's actions behind a centred status panel.
 */
namespace SourceCode.Management.SnapIns.K2Management.FormViews
{
    #region Namespaces.

    using System;
    using System.Windows.Forms;
    using Microsoft.ManagementConsole;
    using System.ComponentModel;
    using SourceCode.Management.SnapIns.Common;
    using SourceCode.Management.SnapIns.Controls;
    using SourceCode.Management.Controls.Framework;
    #endregion
    public partial class K2ServerFarmViewForm : UserControl, IFormViewControl, IServerManager
    {
        #region Class Scope Declarations.
        /// <summary>Variable to control initial event firing.</summary>
        private bool _isLoaded = false;
        /// <summary>
        /// Set only by Initialize, and only when the scope node is a K2ServerFarm. The handlers and
        /// workers use it without a null check, so they assume Initialize ran with such a node.
        /// </summary>
        private K2ServerFarm _farmNode = null;
        /// <summary>
        /// Both workers are created once in InitializeWorkers and reused; a BackgroundWorker throws
        /// if RunWorkerAsync is called while it is still busy, and ShowStatus disabling the control
        /// keeps the toolbar from starting a second run.
        /// </summary>
        private BackgroundWorker _workerFindServers = null;
        private BackgroundWorker _workerInitializeServers = null;
        /// <summary>
        /// Same instance as the farm node's ServerManager once Initialize has run, so servers added
        /// or removed here are seen by the node.
        /// </summary>
        private ServerManager _serverManager = null;

        /// <summary>
        /// Stays null if the scope node is not an IServiceProvider; it is only handed on to
        /// Helper.DisplayAndLogError.
        /// </summary>
        private IEventLogger eventLogger;
        #endregion

        #region Public Members
        /// <summary>
        /// Gets or sets the <see cref="ServerManager"/>.
        /// </summary>
        /// <value>
        /// The <see cref="ServerManager"/> instance.
        /// </value>
        public ServerManager ServerManager
        {
            get { return _serverManager; }
            set { _serverManager = value; }
        }
        #endregion

        /// <summary>Constructor</summary>
        public K2ServerFarmViewForm()
        {
            // Must come first: the lines below replace the designer's resource images and
            // placeholder button texts with Icons and Resources values.
            InitializeComponent();

            this.Dock = DockStyle.Fill;
            this.toolStripNew.Image = Icons.CreateNewServer16;
            this.toolStripEdit.Image = Icons.EditServer16;
            this.toolStripDelete.Image = Icons.DeleteServer16;
            this.toolStripRefresh.Image = Icons.Refresh16;
            this.toolStripNew.Text = Resources.toolStripNew;
            this.toolStripEdit.Text = Resources.toolStripEdit;
            this.toolStripDelete.Text = Resources.toolStripDelete;
            this.toolStripRefresh.Text = Resources.toolStripRefresh;


            //Build ListView image list to associate with item states
            this.lvwServers.SmallImageList = new ImageList();
            // Index 0 (start icon) marks a running server and index 1 (stop icon) a stopped one;
            // AddServer and UpdateServerListStatus depend on this order.
            lvwServers.SmallImageList.Images.Add(Icons.StartServer16);
            lvwServers.SmallImageList.Images.Add(Icons.StopServer16);

            // Only wires the workers; they are first started from OnLoad.
            InitializeWorkers();
        }

        #region Toolstrip events
        /// <summary>Adds a new server.</summary>
        /// <param name="e">Additional event params.</param>
        private void toolStripNew_Click(object sender, EventArgs e)
        {
            // On OK, the dialog's connection string becomes a new Server in the manager. The
            // initialize worker then runs with no argument, which initializes every server not yet
            // initialized, and its completion rebuilds the list.
            SourceCode.Management.SnapIns.K2Management.Dialogs.K2ServerSettings serverSettings = new Dialogs.K2ServerSettings();
            DialogHost host = new DialogHost(serverSettings);
            host.Text = Resources.Dialog_AddServer;

            if (host.ShowDialog() == DialogResult.OK)
            {
                _serverManager.SetServer(new Server(serverSettings.ConnectionString));
                ShowStatus("Servers found. Retrieving connection information...");
                _workerInitializeServers.RunWorkerAsync();
            }
        }

        /// <summary>Edits the connection settings of the selected server.</summary>
        /// <param name="e">Additional event params.</param>
        private void toolStripEdit_Click(object sender, EventArgs e)
        {
            // Acts only on a single selected item whose Tag is a Server; the list view disallows
            // multi-select, so at most one item is selected.
            if ((lvwServers.SelectedItems.Count == 1) && (lvwServers.SelectedItems[0].Tag is Server))
            {
                Server server = (Server)lvwServers.SelectedItems[0].Tag;
                SourceCode.Management.SnapIns.K2Management.Dialogs.K2ServerSettings serverSettings = new Dialogs.K2ServerSettings();
                serverSettings.EditMode();
                serverSettings.ConnectionString = server.ConnectionString;

                DialogHost host = new DialogHost(serverSettings);
                host.Text = Resources.Dialog_EditServer;

                if (host.ShowDialog() == DialogResult.OK)
                {
                    // Cancelling the dialog or confirming it without changes leaves the server
                    // untouched.
                    if (serverSettings.SettingChanged)
                    {
                        ShowStatus("Applying new connection settings...");
                        _serverManager.EditServerConnection(server, serverSettings.ConnectionString);
                        // The string argument sends the worker into its second branch, which calls
                        // StartConnection on each server in the manager; the host value itself
                        // only chooses that branch.
                        _workerInitializeServers.RunWorkerAsync(server.Host);
                    }
                }
            }
        }

        /// <summary>Delete</summary>
        /// <param name="e">Additional event params.</param>
        private void toolStripDelete_Click(object sender, EventArgs e)
        {
            if ((lvwServers.SelectedItems.Count == 1) && (lvwServers.SelectedItems[0].Tag is Server))
            {
                RemoveServer((Server)lvwServers.SelectedItems[0].Tag);
            }
        }

        private void toolStripRefresh_Click(object sender, EventArgs e)
        {
            // Re-reads IsRunning from the Server objects already in the list and updates text and
            // icon; it neither reconnects nor rebuilds the list.
            if (lvwServers.Items.Count > 0)
            {
                UpdateServerListStatus();
            }
        }
        #endregion

        private void lvwServers_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Moving the selection raises a deselect for the old item and a select for the new
            // one. A select passes the server to the node and enables Edit and Delete; a deselect
            // clears the node's selection, refreshes its actions and disables both buttons.
            if (e.IsSelected && e.Item != null && e.Item.Tag is Server)
            {
                _farmNode.SetSelectedServer((Server)e.Item.Tag);
                UpdateToolStripState(true);
            }
            else if (!e.IsSelected)
            {
                _farmNode.SetSelectedServer(null);
                _farmNode.RefreshActions();
                UpdateToolStripState(false);
            }
        }


        /// <summary>Initial load event.</summary>
        /// <param name="e">Additional event params.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The flag makes the workers start only on the first load, even if OnLoad runs again.
            if (!_isLoaded)
            {
                _isLoaded = true;

                // Only when both the manager and the list are empty does the control search for a
                // local server; otherwise it goes straight to connecting the known servers.
                if (_serverManager.Servers.Count == 0 && (lvwServers.Items.Count == 0))
                {
                    ShowStatus("Resolving local server...");
                    _workerFindServers.RunWorkerAsync();
                }
                else
                {
                    ShowStatus("Servers found. Retrieving connection information...");
                    _workerInitializeServers.RunWorkerAsync();
                }
            }
        }

        #region Methods

        #region Server UI update
        private void InitializeWorkers()
        {
            _workerFindServers = new BackgroundWorker();
            _workerFindServers.WorkerSupportsCancellation = true;
            _workerFindServers.DoWork += new DoWorkEventHandler(WorkerFindServers_DoWork);
            _workerFindServers.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerFindServers_RunWorkerCompleted);

            _workerInitializeServers = new BackgroundWorker();
            _workerInitializeServers.WorkerSupportsCancellation = true;
            _workerInitializeServers.DoWork += new DoWorkEventHandler(WorkerInitiaizeServers_DoWork);
            _workerInitializeServers.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerInitiaizeServers_RunWorkerCompleted);
        }


        /// <summary>
        /// Runs on the UI thread. A worker exception is reported, yet the list is still rebuilt and
        /// the node's actions refreshed, which also restores the actions ShowStatus disabled.
        /// </summary>
        private void WorkerInitiaizeServers_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideStatus();
            if (e.Error != null)
            {
                Helper.DisplayAndLogError(_farmNode.GetService<SnapIn>(), eventLogger, e.Error.Message, e.Error);
            }

            UpdateServerList();
            _farmNode.RefreshActions();
        }

        /// <summary>
        /// Runs on a worker thread. A null argument initializes each server not yet initialized; a
        /// string argument calls StartConnection on each server. A server's connection error is
        /// read from the server after the call, not thrown, and shown on the UI thread through
        /// Invoke, which blocks this thread until ShowError returns.
        /// </summary>
        private void WorkerInitiaizeServers_DoWork(object sender, DoWorkEventArgs e)
        {
            Exception connectionException = null;
            IUIFrameworkService uiService = _farmNode.GetRequiredService<IUIFrameworkService>();

            if (e.Argument == null)
            {
                //initialize all...
                foreach (Server server in _serverManager.Servers)
                {
                    if (!server.IsInitialized)
                    {
                        connectionException = null;
                        server.Initialize();
                        connectionException = server.ConnnectionException;
                        if (connectionException != null)
                        {
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(() =>
                                {
                                    ShowError(uiService, connectionException, server);
                                }));
                            }
                            else
                            {
                                ShowError(uiService, connectionException, server);
                            }
                        }
                    }
                }
            }
            else
            {
                if (e.Argument is string)
                {
                    string hostname = e.Argument.ToString();
                    foreach (Server server in _serverManager.Servers)
                    {
                        connectionException = null;
                        server.StartConnection();
                        connectionException = server.ConnnectionException;
                        if (connectionException != null)
                        {
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(() =>
                                {
                                    ShowError(uiService, connectionException, server);

                                }));
                            }
                            else
                            {
                                ShowError(uiService, connectionException, server);
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// The error dialog is parented to the containing form, or to the direct parent control if
        /// the control is not yet in a form. The message is built from the resource format with
        /// host, port and exception text.
        /// </summary>
        private void ShowError(IUIFrameworkService uiService, Exception ex, Server server)
        {
            Control dialogParent = this.FindForm() == null ? this.Parent : this.FindForm();
            uiService.ShowError(ex, String.Format(Resources.ConnectionFailedMessageFormat, server.Host, server.Port.ToString(), ex.Message), dialogParent);
        }
        /// <summary>
        /// After a search, the initialize worker is started only if at least one server was found;
        /// with none, the status panel is hidden and the list stays empty.
        /// </summary>
        private void WorkerFindServers_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideStatus();
            if (e.Error != null)
            {
                Helper.DisplayAndLogError(_farmNode.GetService<SnapIn>(), eventLogger, e.Error.Message, e.Error);
            }

            if (_serverManager.Servers.Count > 0)
            {
                ShowStatus("Servers found. Retrieving connection information...");
                _workerInitializeServers.RunWorkerAsync();
            }
        }

        private void WorkerFindServers_DoWork(object sender, DoWorkEventArgs e)
        {
            // Any exception here reaches the completed handler through e.Error.
            _serverManager.FindLocalServer();
        }

        #region Server UI management methods
        /// <summary>
        /// Needs a non-null Parent, because the panel is centred in the parent's client area. It
        /// disables the node's actions, which HideStatus does not re-enable; callers restore them
        /// through RefreshActions.
        /// </summary>
        private void ShowStatus(string message)
        {
            this.Enabled = false;
            statusFarm.Visible = true;
            statusFarm.SetMessage(message);
            statusFarm.Center(this.Parent.ClientSize.Width, this.Parent.ClientSize.Height);
            statusFarm.Invalidate();
            _farmNode.DisableAllActions();
        }

        private void HideStatus()
        {
            this.Enabled = true;
            statusFarm.Visible = false;
        }

        private void AddServer(Server server)
        {
            // A server with Host "srv1" and Port 5555 shows as "srv1:5555".
            string hostname = string.Format("{0}:{1}", server.Host, server.Port);
            string status = server.IsRunning ? "Running" : "Stopped";
            int imgIndex = server.IsRunning ? 0 : 1;

            ListViewItem item = new ListViewItem(new string[] { hostname, status }, imgIndex);
            item.Tag = server;

            lvwServers.Items.Add(item);
        }

        private void UpdateServerList()
        {
            // Rebuilds the list from scratch. Selecting the first item raises
            // ItemSelectionChanged, so that server is pushed to the node and Edit and Delete are
            // enabled.
            lvwServers.Items.Clear();
            foreach (Server server in _serverManager.Servers)
            {
                AddServer(server);
            }

            if (lvwServers.Items.Count > 0)
            {
                lvwServers.Items[0].Selected = true;
            }
        }

        private void UpdateServerListStatus()
        {
            foreach (ListViewItem item in lvwServers.Items)
            {
                // The cast relies on every item's Tag being a Server, as AddServer sets it;
                // sub-item 1 is the Status column.
                Server server = (Server)item.Tag;
                item.SubItems[1].Text = server.IsRunning ? "Running" : "Stopped";
                item.ImageIndex = server.IsRunning ? 0 : 1;
            }
        }

        private void RemoveServer(Server server)
        {
            // Nothing changes unless the user answers Yes. On Yes the server is removed, the list
            // is rebuilt, and the node's selection is then cleared and its actions refreshed.
            DialogResult answer = Helper.DisplayQuestion(_farmNode.GetService<SnapIn>(), "Are you sure you want to remove the server?", Resources.AppName);
            if (answer == DialogResult.Yes)
            {
                _serverManager.RemoveServer(server);
                UpdateServerList();
                _farmNode.SetSelectedServer(null);
                _farmNode.RefreshActions();

                // With no servers left, the buttons are looked up by the Name values set in the
                // designer, so renaming those controls would break these lookups.
                if (_farmNode.ServerManager.Servers.Count == 0)
                {
                    this.toolRibbon.Items["toolStripEdit"].Enabled = false;
                    this.toolRibbon.Items["toolStripDelete"].Enabled = false;
                    this.toolRibbon.Items["toolStripRefresh"].Enabled = false;
                }
            }
        }

        void UpdateToolStripState(bool enable)
        {
            toolStripEdit.Enabled = enable;
            toolStripDelete.Enabled = enable;
        }
        #endregion

        #endregion

        #endregion
        #region IFormViewControl implementation
        /// <summary>
        /// Called by the MMC form view before the control loads. It stores the farm node, routes
        /// the node's action start and end notifications to this control, and shares the node's
        /// ServerManager.
        /// </summary>
        public void Initialize(FormView view)
        {
            if (view.ScopeNode is K2ServerFarm)
            {
                _farmNode = (K2ServerFarm)view.ScopeNode;
                _farmNode.ActionStarting = new Action<string>(ActionStarted);
                _farmNode.ActionEnding = new Action<string>(ActionEnded);

                _serverManager = _farmNode.ServerManager;
            }

            if (view.ScopeNode is IServiceProvider)
            {
                eventLogger = (view.ScopeNode as IServiceProvider).GetService<IEventLogger>();
            }
        }

        /// <summary>
        /// Maps a node action name to a status message. "farmproperties" shows the same text as
        /// "restartfarm", and "removeserver" shows no panel: it runs RemoveServer on the first
        /// selected item, with its own confirmation. Unrecognised names do nothing.
        /// </summary>
        private void ActionStarted(string action)
        {
            if (action == "startserver")
            {
                ShowStatus("Starting server...");
            }
            else
            {
                if (action == "stopserver")
                {
                    ShowStatus("Stopping server...");
                }
                else
                {
                    if (action == "restartserver")
                    {
                        ShowStatus("Restarting server...");
                    }
                    else
                    {
                        if (action == "restartfarm")
                        {
                            ShowStatus("Restarting farm...");
                        }
                        else
                        {
                            if (action == "farmproperties")
                            {
                                ShowStatus("Restarting farm...");
                            }
                            else
                            {
                                if (action == "removeserver")
                                {
                                    if (lvwServers.SelectedItems.Count > 0)
                                    {
                                        RemoveServer((Server)lvwServers.SelectedItems[0].Tag);
                                    }
                                }
                                else
                                {
                                    if (action == "refreshfarm")
                                    {
                                        ShowStatus("Refreshing farm...");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For every action that ActionStarted covered with a status panel, this hides the panel
        /// and re-reads each listed server's running state; "removeserver" and unrecognised names
        /// need no step here.
        /// </summary>
        private void ActionEnded(string action)
        {
            if (action == "startserver")
            {
                HideStatus();
                UpdateServerListStatus();
            }
            else
            {
                if (action == "stopserver")
                {
                    HideStatus();
                    UpdateServerListStatus();
                }
                else
                {
                    if (action == "restartserver")
                    {
                        HideStatus();
                        UpdateServerListStatus();
                    }
                    else
                    {
                        if (action == "restartfarm")
                        {
                            HideStatus();
                            UpdateServerListStatus();
                        }
                        else
                        {
                            if (action == "farmproperties")
                            {
                                HideStatus();
                                UpdateServerListStatus();
                            }
                            else
                            {
                                if (action == "refreshfarm")
                                {
                                    HideStatus();
                                    UpdateServerListStatus();
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

    }
}
