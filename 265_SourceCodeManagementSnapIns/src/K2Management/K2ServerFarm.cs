/*
 * Builds the console scope node for a server farm and runs its package commands. The constructor
 * sets up actions, the form view, two background workers and a server manager. InitializeFarm then
 * picks a local or given server and connects every server off the UI thread. SetSelectedServer
 * decides which package actions are enabled and may act once on command-line arguments. Create,
 * edit and deploy each open one deployment manager and one session for the selected server and run
 * a wizard over it. GetService hands that live connection to the wizard pages, rebuilding it first
 * if it has dropped.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Framework.Behavior;
using SourceCode.Management.Controls.Framework.Commands;
using SourceCode.Management.Controls.Tree;
using SourceCode.Management.Controls;
using Action = Microsoft.ManagementConsole.Action;
using DialogResult = System.Windows.Forms.DialogResult;
using SourceCode.Management.SnapIns.Common;
using SourceCode.Management.SnapIns.K2Management.FormViews;
using SourceCode.Management.SnapIns.K2Management.Preferences;
using FormStartPosition = System.Windows.Forms.FormStartPosition;

namespace SourceCode.Management.SnapIns.K2Management
{
	/// <summary>
	/// Acts as its own service provider. It answers the host-connection service itself and passes
	/// every other lookup to the provider given at construction.
	/// </summary>
	[NodeType("{ED5FAE9A-5500-4227-9437-F4D1F73331F1}",
		Description = "Server node that can be extended")]
	public class K2ServerFarm : ScopeNode, System.IServiceProvider
	{
		#region Members

		/// <summary>
		/// Raised with one of the action keys below when a background operation begins.
		/// ActionEnding is raised with the same key when the operation completes.
		/// </summary>
		public System.Action<string> ActionStarting;
		public System.Action<string> ActionEnding;

		/// <summary>
		/// These keys are passed to the general worker as its argument, echoed back as its result,
		/// and handed to ActionStarting and ActionEnding.
		/// </summary>
		internal const string ActionStartServer = "startserver";
		internal const string ActionStopServer = "stopserver";
		internal const string ActionRestartServer = "restartserver";
		internal const string ActionRestartFarm = "restartfarm";
		internal const string ActionFarmProperties = "farmproperties";
		internal const string ActionRemoveServer = "removeserver";
		internal const string ActionRefreshFarm = "refreshfarm";

		/// <summary>
		/// The server the package actions run against. SetSelectedServer sets it, and
		/// RefreshActions, CreateManager, the worker and GetService read it.
		/// </summary>
		private Server _selectedServer;
		ServerManager _serverManager;
		/// <summary>
		/// Holds a value only while a create, edit or deploy runs. CreateManager refuses to build a
		/// second manager while it is set, and each caller clears it in a finally block.
		/// </summary>
		PackageDeploymentManager _currentManager;
		/// <summary>
		/// The session of the running wizard, or null. RestoreConnection reads it to copy the model
		/// onto a fresh connection.
		/// </summary>
		Session _currentSession;
		Server _initializedServer;
		private IEventLogger _eventLogger;
		private readonly IServiceProvider _parentServiceProvider;
		ActionGroup _actionGroupServer;
		Action _actionCreatePackage;
		Action _actionOpenPackage;
		Action _actionDeployPackage;
		BackgroundWorker _worker;
		BackgroundWorker _workerInitializeServers;
		/// <summary>
		/// Makes command-line handling run at most once for the life of this node.
		/// </summary>
		private bool _processedCommandLine;

		#endregion Members

		#region Constructors

		public K2ServerFarm(IServiceProvider provider)
		{
			// A failure while loading preferences is swallowed, so the node is still built.
			try
			{
				PreferencesContainer.Instance.Load();
			}
			catch (Exception)
			{
			}

			// Assigned before the event-logger lookup, because any lookup other than the host
			// connection falls through to this provider.
			_parentServiceProvider = provider;
			_eventLogger = this.GetService<IEventLogger>();

			InitializeActions();
			InitializeFormViewDescription();

			ImageIndex = 1;
			SelectedImageIndex = 1;
			EnabledStandardVerbs = StandardVerbs.Refresh | StandardVerbs.Properties;

			// The workers must exist before InitializeFarm can queue server initialization.
			InitializeWorkers();
			_serverManager = new ServerManager(this.SnapIn);
		}

		/// <summary>
		/// With no parent provider, GetService can answer only the host-connection service, and
		/// every other lookup returns null.
		/// </summary>
		public K2ServerFarm()
			: this(null)
		{
		}

		#endregion Constructors

		#region Properties

		public ServerManager ServerManager
		{
			get
			{
				return _serverManager;
			}

			set
			{
				_serverManager = value;
			}
		}

		#endregion Properties

		#region Public Methods

		/// <summary>
		/// Call after construction. A null server makes the manager look for a local server;
		/// otherwise the given server is used. The worker runs only if at least one server results,
		/// and it runs with a null argument, which selects the initialize-each-server branch.
		/// BackgroundWorker throws if RunWorkerAsync is called while it is still busy, so a second
		/// call during initialization fails.
		/// </summary>
		public void InitializeFarm(Server server)
		{
			_initializedServer = server;

			if (_initializedServer == null)
				_serverManager.FindLocalServer();
			else
				_serverManager.SetServer(_initializedServer);

			if (_serverManager.Servers.Count > 0)
				this._workerInitializeServers.RunWorkerAsync();
		}

		/// <summary>
		/// The action group's title shows the server as "host:port", for example "srv01:5555", or
		/// "&lt;None&gt;" when cleared.
		/// </summary>
		public void SetSelectedServer(Server server)
		{
			_selectedServer = server;
			if (server != null)
			{
				_actionGroupServer.DisplayName = string.Format("{0}:{1}", server.Host, server.Port);
			}
			else
			{
				_actionGroupServer.DisplayName = "<None>";
			}
			// Actions are refreshed before command-line arguments are processed, because that
			// processing checks whether the deploy and open actions are enabled.
			RefreshActions();
			ProcessCommandlineArguments();
		}

		/// <summary>
		/// Scans the process arguments. "/deploy" or "/edit", matched without regard to case,
		/// chooses the action. The first argument that names an existing file with the extension
		/// ".kspx" becomes the package, and the scan stops there. For example, "/deploy C:\a.kspx"
		/// deploys the file, but "C:\a.kspx /deploy" stops before reaching "/deploy" and does
		/// nothing. The extension check is case-sensitive.
		/// </summary>
		private void ProcessCommandlineArguments()
		{
			if (_processedCommandLine)
				return;

			// The flag is set before anything is checked. If the first selection leaves the
			// actions disabled, the arguments are never acted on later.
			_processedCommandLine = true;

			string packageFile = null;
			string runAction = null;
			foreach (var item in Environment.GetCommandLineArgs())
			{
				var arg = item.Trim();
				if (arg.Equals("/deploy", StringComparison.OrdinalIgnoreCase))
					runAction = "deploy";
				else if (arg.Equals("/edit", StringComparison.OrdinalIgnoreCase))
					runAction = "edit";

				if (File.Exists(arg) && Path.GetExtension(arg) == ".kspx")
				{
					packageFile = item;
					break;
				}
			}

			// A requested action without a package still runs: deploy gets a null file, and edit
			// then prompts for one.
			if (runAction == "deploy" && _actionDeployPackage.Enabled)
			{
				DeployPackage(packageFile);
			}
			else if (runAction == "edit" && _actionOpenPackage.Enabled)
			{
				EditPackage(packageFile);
			}
		}

		#endregion Public Methods

		#region Private (serverfarm) methods

		private void InitializeFormViewDescription()
		{
			var viewDescription = new FormViewDescription();

			viewDescription = new FormViewDescription();
			viewDescription.DisplayName = Resources.ServerFarm;
			viewDescription.ControlType = typeof(K2ServerFarmViewForm);
			viewDescription.ViewType = typeof(K2ServerFarmView);

			ViewDescriptions.Add(viewDescription);
		}

		/// <summary>
		/// Enables create, open and deploy only when a server is selected and running and its
		/// instance exception is null or has a native code other than AccessDenied. Every other
		/// case leaves them disabled.
		/// </summary>
		public void RefreshActions()
		{
			DisableAllActions();

			if (_selectedServer != null && _selectedServer.IsRunning )
			{
				if (_selectedServer.InstanceException == null || (_selectedServer.InstanceException != null && _selectedServer.InstanceException.GetNativeErrorCode() != NativeErrorCodes.AccessDenied))
				{
					_actionCreatePackage.Enabled = true;
					_actionOpenPackage.Enabled = true;
					_actionDeployPackage.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Top-level actions named Farm Properties or Restart Farm stay as they are. Every other
		/// top-level action, and every action inside a group, is disabled. Matching uses the
		/// localized display name.
		/// </summary>
		public void DisableAllActions()
		{
			foreach (object item in ActionsPaneItems)
			{
				if (item is Action)
				{
					if (!(((Action)item).DisplayName.Equals(Resources.Action_FarmProperties) || ((Action)item).DisplayName.Equals(Resources.Action_RestartFarm)))
						((Action)item).Enabled = false;
				}
				else if (item is ActionGroup)
				{
					foreach (object actionGroupItem in ((ActionGroup)item).Items)
					{
						if (actionGroupItem is Action)
							((Action)actionGroupItem).Enabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Create and open share image index 2, and deploy uses 3. The server group is shown as a
		/// region in the actions pane. Everything starts disabled until RefreshActions runs.
		/// </summary>
		private void InitializeActions()
		{
			_actionCreatePackage = new Action(Resources.Action_CreatePackage, Resources.CreatePackageTooltip, 2);
			_actionDeployPackage = new Action(Resources.Action_DeployPackage, Resources.DeployPackageTooltip, 3);
			_actionOpenPackage = new Action(Resources.Action_OpenPackage, Resources.EditPackageTooltip, 2);
			_actionGroupServer = new ActionGroup("<None>", string.Empty);
			_actionGroupServer.RenderAsRegion = true;

			ActionsPaneItems.Add(_actionGroupServer);
			ActionsPaneItems.Add(_actionCreatePackage);
			ActionsPaneItems.Add(_actionOpenPackage);
			ActionsPaneItems.Add(_actionDeployPackage);

			DisableAllActions();
		}

		private void ActionStart(string action)
		{
			// The delegate is copied to a local first, so a concurrent unsubscribe cannot null it
			// between the check and the call.
			var starting = ActionStarting;
			if (starting != null)
				starting(action);
		}

		private void ActionEnd(string action)
		{
			var ending = ActionEnding;
			if (ending != null)
				ending(action);
		}

		#endregion Private methods

		#region ScopeNode Methods

		protected override void OnRename(string newText, SyncStatus status)
		{
			base.OnRename(newText, status);

			// The base handler runs first, then the node takes the new text as its display name.
			DisplayName = newText;
		}

		/// <summary>
		/// Handles a Refresh notification issued by the console.
		/// </summary>
		/// <param name="status">The asynchronous result object for the operation.</param>
		protected override void OnRefresh(AsyncStatus status)
		{
			// The refresh worker does no work and only echoes its key, so the ActionStarting
			// raised here is paired with an ActionEnding when it completes. Calling this again
			// before completion makes RunWorkerAsync throw because the worker is still busy.
			base.OnRefresh(status);
			ActionStart(ActionRefreshFarm);
			_worker.RunWorkerAsync(ActionRefreshFarm);
		}

		/// <summary>
		/// Handles Action pane actions.
		/// </summary>
		/// <param name="action">The <see cref="Action"/> object representing
		/// the action whose method was called.</param>
		/// <param name="status">The asynchronous result object for the operation.</param>
		protected override void OnAction(Action action, AsyncStatus status)
		{
			base.OnAction(action, status);

			// Dispatches by comparing references to the three stored action objects. Any other
			// action is ignored.
			if (action == _actionCreatePackage)
			{
				CreatePackage();
			}
			else if (action == _actionOpenPackage)
			{
				EditPackage();
			}
			else if (action == _actionDeployPackage)
			{
				DeployPackage();
			}
		}

		#endregion ScopeNode Methods

		#region Worker Threads

		/// <summary>
		/// Runs on completion of the general worker. It logs and displays any error, then matches
		/// the echoed key. For start, restart and restart farm it refreshes the actions and then
		/// raises ActionEnding. For stop it raises ActionEnding first. For properties and refresh
		/// it only raises ActionEnding.
		/// </summary>
		private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				this.GetService<SnapIn>().DisplayAndLogError(_eventLogger, e.Error.Message, e.Error);
			}

			if (e.Result is string)
			{
				if (e.Result.ToString() == ActionStartServer)
				{
					RefreshActions();
					ActionEnd(ActionStartServer);
				}
				else if (e.Result.ToString() == ActionStopServer)
				{
					ActionEnd(ActionStopServer);
					RefreshActions();
				}
				else if (e.Result.ToString() == ActionRestartServer)
				{
					RefreshActions();
					ActionEnd(ActionRestartServer);
				}
				else if (e.Result.ToString() == ActionRestartFarm)
				{
					RefreshActions();
					ActionEnd(ActionRestartFarm);
				}
				else if (e.Result.ToString() == ActionFarmProperties)
				{
					ActionEnd(ActionFarmProperties);
				}
				else if (e.Result.ToString() == ActionRefreshFarm)
				{
					ActionEnd(ActionRefreshFarm);
				}
			}
		}

		/// <summary>
		/// Runs off the UI thread. The start key only reports the selected server's stored
		/// connection exception. Stop and restart act on the selected server. Restart farm and farm
		/// properties both restart the server manager. Refresh does nothing. Each branch echoes its
		/// key as the result.
		/// </summary>
		private void Worker_DoWork(object sender, DoWorkEventArgs e)
		{
			Exception ex = null;

			var uiService = this.GetRequiredService<IUIFrameworkService>();

			if (e.Argument is string)
			{
				if (e.Argument.ToString() == ActionStartServer)
				{
					ex = null;

					ex = _selectedServer.ConnnectionException;

					if (ex != null)
					{
						uiService.ShowError(ex, string.Format(Resources.ConnectionFailedMessageFormat, _selectedServer.Host, _selectedServer.Port.ToString(), ex.Message), null);
					}

					e.Result = K2ServerFarm.ActionStartServer;
				}
				else if (e.Argument.ToString() == ActionStopServer)
				{
					_selectedServer.StopInstance();
					e.Result = K2ServerFarm.ActionStopServer;
				}
				else if (e.Argument.ToString() == K2ServerFarm.ActionRestartServer)
				{
					ex = null;
					// The connection exception is read after the restart, so it reflects that
					// attempt.
					_selectedServer.Restart();
					ex = _selectedServer.ConnnectionException;

					if (ex != null)
					{

						uiService.ShowError(ex, string.Format(Resources.ConnectionFailedMessageFormat, _selectedServer.Host, _selectedServer.Port.ToString(), ex.Message), null);
					}

					e.Result = K2ServerFarm.ActionRestartServer;
				}
				else if (e.Argument.ToString() == K2ServerFarm.ActionRestartFarm)
				{
					_serverManager.Restart();
					e.Result = K2ServerFarm.ActionRestartFarm;
				}
				else if (e.Argument.ToString() == K2ServerFarm.ActionFarmProperties)
				{
					_serverManager.Restart();
					e.Result = K2ServerFarm.ActionFarmProperties;
				}
				else if (e.Argument.ToString() == K2ServerFarm.ActionRefreshFarm)
				{
					e.Result = K2ServerFarm.ActionRefreshFarm;
				}
			}
		}

		private void InitializeWorkers()
		{
			_worker = new BackgroundWorker();
			_worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
			_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);

			_workerInitializeServers = new BackgroundWorker();
			// Only the initialization worker allows cancellation, and neither DoWork handler
			// checks for it.
			_workerInitializeServers.WorkerSupportsCancellation = true;
			_workerInitializeServers.DoWork += new DoWorkEventHandler(WorkerInitiaizeServers_DoWork);
			_workerInitializeServers.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerInitiaizeServers_RunWorkerCompleted);
		}

		private void WorkerInitiaizeServers_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				this.GetService<SnapIn>().DisplayAndLogError(_eventLogger, e.Error.Message, e.Error);
			}
		}

		/// <summary>
		/// A null argument initializes each server not yet initialized. Any string argument instead
		/// restarts the connection on every server. A failure on one server is shown and the loop
		/// moves on to the next.
		/// </summary>
		private void WorkerInitiaizeServers_DoWork(object sender, DoWorkEventArgs e)
		{
			Exception ex = null;
			var uiService = this.GetRequiredService<IUIFrameworkService>();

			if (e.Argument == null)
			{
				foreach (var server in _serverManager.Servers)
				{
					if (!server.IsInitialized)
					{
						ex = null;

						server.Initialize();
						ex = server.ConnnectionException;

						if (ex != null)
						{
							uiService.ShowError(ex, string.Format(Resources.ConnectionFailedMessageFormat, server.Host, server.Port.ToString(), ex.Message), null);
						}
					}
				}
			}
			else if (e.Argument is string)
			{
				foreach (var server in _serverManager.Servers)
				{
					ex = null;
					server.StartConnection();
					ex = server.ConnnectionException;
					if (ex != null)
					{

						uiService.ShowError(ex, string.Format(Resources.ConnectionFailedMessageFormat, server.Host, server.Port.ToString(), ex.Message), null);
					}
				}
			}
		}
		#endregion Worker Threads

		#region (PackageManager) Methods

		/// <summary>
		/// Builds the single manager for one package operation. The field is assigned before the
		/// connection steps, so a failure still leaves it set until the caller's finally clears it.
		/// If the selected server is not connected, it connects first and rethrows that server's
		/// connection exception. The manager's own connection is then opened with the server's
		/// connection string.
		/// </summary>
		private PackageDeploymentManager CreateManager()
		{
			if (_currentManager != null)
			{
				throw new InvalidOperationException(Resources.ErrorManagerAlreadyCreated);
			}

			_currentManager = new PackageDeploymentManager(this);

			if (!_selectedServer.IsConnected)
			{
				_selectedServer.StartConnection();
				if (_selectedServer.ConnnectionException != null)
				{
					throw _selectedServer.ConnnectionException;
				}
			}

			_currentManager.CreateConnection();
			_currentManager.Connection.Open(_selectedServer.ConnectionString);

			return _currentManager;
		}

		/// <summary>
		/// Used by GetService when the manager's connection reports it is disconnected. If a ping
		/// fails, it opens a replacement connection, disposes the old one, saves the session model
		/// to memory under the session's sync lock, and recreates the same-named session on the new
		/// connection from that copy. Any failure deletes and nulls the connection, so callers may
		/// then get a service over a null connection.
		/// </summary>
		private void RestoreConnection()
		{
			try
			{
				if (_currentManager != null && _currentManager.Connection != null)
				{
					if (_currentManager.Ping() == false)
					{
						using (_currentManager.Connection)
						{
							_currentManager.Connection = _currentManager.CreateConnection();

							_currentManager.Connection.Open(_selectedServer.ConnectionString);

							lock (_currentSession.ModelSync)
							{
								using (MemoryStream ms = new MemoryStream())
								{
									_currentSession.Model.Save(ms);

									// The stream is rewound so CreateSession reads the saved model
									// from its start.
									ms.Seek(0, SeekOrigin.Begin);
									_currentManager.CloseSession(_currentSession.Name);
									_currentManager.CreateSession(_currentSession.Name, ms);
								}
							}
						}
					}
				}
			}
			catch
			{
				if (_currentManager != null && _currentManager.Connection != null)
				{
					_currentManager.DeleteConnection();
					_currentManager.Connection = null;
				}
			}
		}

		/// <summary>
		/// Builds the two-page create wizard: a start page, then a content tree over the session
		/// model with its command handlers. It shows the wizard modally through the console with a
		/// wait cursor.
		/// </summary>
		private void BeginPackaging(Model model, IWizardHostService service)
		{
			ModelView viewModel = new ModelView(model, model);

			var packageContentPage = new ModelTreeControl(viewModel, UIDisplayOptions.EnableAutoChildCheck | UIDisplayOptions.HideCheckboxes | UIDisplayOptions.HideActionColumn);
			packageContentPage.SetModel(viewModel);
			packageContentPage.TreeView.AsyncExpanding = false;
			packageContentPage.Text = Resources.CreatePackage;
			packageContentPage.Description = Resources.PackageContentTopDescr;
			packageContentPage.HelpID = 70005;
			packageContentPage.RegisterCommandHandlers(new ValidationDetailsCommandHandler().BindToEvent(CommandEventBinding.NodeMouseDoubleClick));
			packageContentPage.RegisterCommandHandlers(new AddItemCommandHandler());
			packageContentPage.RegisterCommandHandlers(new RemoveCommandHandler());
			packageContentPage.RegisterCommandHandlers(new AnalyseCommandHandler());
			packageContentPage.RegisterCommandHandlers(new VariablesCommandHandler());
			packageContentPage.RegisterCommandHandlers(new SetAsDefaultFormCommandHandler());
			packageContentPage.RegisterCommandHandlers(new CountCommandHandler());
			packageContentPage.RegisterCommandHandlers(new ContentSmartObjectDataCommandHandler());
			packageContentPage.RegisterCommandHandlers(new PackageByRefCommandHandler());

			var applyFilter = false;
			// Holding left Shift, K and 2 together as the wizard opens adds a filter handler and
			// turns on signing on the start page.
			if (Keyboard.IsKeyDown(Keys.LShiftKey) && Keyboard.IsKeyDown(Keys.K) &&
				Keyboard.IsKeyDown(Keys.D2))
			{
				packageContentPage.RegisterCommandHandlers(new FilterCommandHandler(true));
				applyFilter = true;
			}

			// Returns true only when both async services exist and are available, the tree holds a
			// ModelView with at least one node, and no idle analysis, analysis run, task,
			// validation or comparison is pending.
			packageContentPage.ValidatetFunc = () =>
			{
				var tool = packageContentPage.GetService<IAsyncTaskManagerService>();
				var analyseTool = packageContentPage.GetService<IAnalyseAsyncQueueService>();

				if (tool != null && tool.IsAvailable && analyseTool != null &&
					analyseTool.IsAvailable)
				{
					var session = packageContentPage.GetRequiredService<Session>();

					if (packageContentPage.TreeView.Model is ModelView)
					{
						return !packageContentPage.AnalyseAllSignalOnIdle &&
							   !AnalyseCommandHandler.BusyAnalysing &&
							   !analyseTool.IsProcessing &&
							   !tool.IsProcessing &&
							   !session.ValidationInProgress &&
							   !session.ComparisonInProgress &&
							   packageContentPage.TreeView.AllNodes.Any();
					}
				}
				return false;
			};

			var contentSelection = applyFilter
				? new ModelStartPage(UIModelStartDisplayOptions.EnableSigning)
				: new ModelStartPage();
			contentSelection.HelpID = 70005;

			service.Pages.Add(contentSelection);
			service.Pages.Add(packageContentPage);

			service.GetRequiredService<IUIFrameworkService>().ShowDialog((Form)service, (frm, par) => SnapIn.Console.ShowDialog(frm, new Microsoft.ManagementConsole.Advanced.WaitCursor()));
		}

		/// <summary>
		/// The order is: manager, rights check, denied-items check, session, wizard. CreatePackage
		/// closes any session with the same name before creating its own. Errors at any step are
		/// shown to the user, and the manager field is always cleared.
		/// </summary>
		private void CreatePackage()
		{
			var uiService = this.GetRequiredService<IUIFrameworkService>();
			var uiSizeService = this.GetRequiredService<IUISizeRecallService>();

			try
			{
				using (WindowsIdentity current = WindowsIdentity.GetCurrent())
				{
					using (var manager = CreateManager())
					{
						manager.ValidateUserRights();

						// If any items are denied, the dialog has already been shown, and the
						// return still runs the finally blocks that dispose and clear.
						if (CheckAnyDeniedCategoriesAndDataForUser(manager))
							return;

						// The name combines the Windows account with the current UTC time,
						// formatted by the current culture, so names differ only down to the
						// second.
						var sessionName = String.Format("{0}_{1}", current.Name, DateTime.UtcNow.ToString());

						manager.CloseSession(sessionName);
						using (var session = manager.CreateSession(sessionName))
						{
							try
							{
								_currentSession = session;

								using (var myWizard = UIManagerService.CreateWizard(session))
								{
									session.ServiceProvider = myWizard;

									uiSizeService.AttachTo(myWizard as Form);

									var model = (Model)session.Model;
									model.ModelProperties["PackageTool"] = 1.ToString();
									// The platform is stored as the enum's integer value,
									// formatted as a string.
									model.ModelProperties["PackagePlatform"] = ((int)GetCurrentPlatform(session)).ToString();

									BeginPackaging(model, myWizard);
								}
							}
							finally
							{
								_currentSession = null;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				uiService.ShowError(ex, ex.Message, null);
			}
			finally
			{
				_currentManager = null;
			}
		}

		/// <summary>
		/// Reads the "Platform" property of the default environment item. Only the exact string "2"
		/// yields Online. A null session, a missing item or property, or any other value leaves
		/// OnPremise.
		/// </summary>
		private PackagePlatform GetCurrentPlatform(ClientSession session)
		{
			PackagePlatform currentPlatform = PackagePlatform.OnPremise;
			if (session != null)
			{
				var instance = session.GetItem(GetItemOptions.CreateInclude(new TypeRef("Default", "urn:SourceCode/EnvironmentSettings/Environments", new TypeRef("Environment", "urn:SourceCode/EnvironmentSettings")), GetOptionFlags.HonorTruncateLimits)).Result as ComplexType;
				if (instance != null)
				{
					var platformProperty = instance.GetMember<Property>("Platform");
					if (platformProperty != null)
					{
						var platform = platformProperty.GetValue();
						if (!string.IsNullOrEmpty(platform) && platform.Equals("2"))
						{
							currentPlatform = PackagePlatform.Online;
						}
					}
				}
			}
			return currentPlatform;
		}

		private void DeployPackage()
		{
			DeployPackage(null);
		}

		/// <summary>
		/// Runs the same manager and session steps as create, but does not close an existing
		/// session of the same name first. A null package file lets the selection page choose the
		/// file. The wait cursor is reset on both the error path and the normal path.
		/// </summary>
		private void DeployPackage(string packageFile)
		{
			var uiService = this.GetRequiredService<IUIFrameworkService>();
			var uiSizeService = this.GetRequiredService<IUISizeRecallService>();

			try
			{
				Cursor.Current = Cursors.WaitCursor;
				using (WindowsIdentity current = WindowsIdentity.GetCurrent())
				{
					using (var manager = CreateManager())
					{
						manager.ValidateUserRights();

						if (CheckAnyDeniedCategoriesAndDataForUser(manager))
							return;

						var sessionName = String.Format("{0}_{1}", current.Name, DateTime.UtcNow.ToString());

						using (var session = manager.CreateSession(sessionName))
						{
							try
							{
								_currentSession = session;

								using (var dialog = UIManagerService.CreateWizard(session))
								{
									session.ServiceProvider = dialog;
									dialog.CalculateSize = true;

									uiSizeService.AttachTo(dialog as Form);

									BeginDeploying(dialog, packageFile);
								}
							}
							finally
							{
								_currentSession = null;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				uiService.ShowError(ex, ex.Message, null);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
				_currentManager = null;
			}
		}

		/// <summary>
		/// Builds the three-page deploy wizard (select package, content tree, summary) with its
		/// handlers and shows it modally through the console.
		/// </summary>
		private void BeginDeploying(IWizardHostService service, string packageFile)
		{
			var packageContentPage = new ModelTreeControl(null, UIDisplayOptions.HideData);
			packageContentPage.Text = Resources.DeployPackage;
			packageContentPage.Description = Resources.DeployPackageDescr;
			packageContentPage.HelpID = 70007;
			// Returns false while any task or analysis is running, page initialization is
			// unfinished, or a comparison or deployment is in progress. With analysis on and a
			// ModelView present, it requires no errors, at least one active item and no pending
			// analysis. With analysis off, errors block it; otherwise at least one active item is
			// enough. For example, NoAnalyze with 3 active items and no errors returns true.
			packageContentPage.ValidatetFunc = () =>
			{
				var tool = packageContentPage.GetService<IAsyncTaskManagerService>();
				var analyseTool = packageContentPage.GetService<IAnalyseAsyncQueueService>();
				if (tool != null && tool.IsAvailable && analyseTool != null &&
					analyseTool.IsAvailable)
				{
					var session = packageContentPage.GetRequiredService<Session>();
					var packageInfo = packageContentPage.GetRequiredService<IPackageInfoService>();
					var modelView = packageContentPage.TreeView.Model as ModelView;

					if (tool.IsProcessing || analyseTool.IsProcessing || !packageContentPage.InitializationComplete || session.ComparisonInProgress || session.DeploymentInProgress)
						return false;

					if (session.NoAnalyze == false)
					{
						if (modelView != null)
							return !modelView.HasErrors && packageInfo.ActiveItemCount > 0 && modelView.RequireAnalysis == false;
					}
					
					if (session.NoAnalyze == true && modelView != null && modelView.HasErrors)
					{
						return false;
					}
					
					if (packageInfo.ActiveItemCount > 0)
					{
						return true;
					}
				}
				return false;
			};
			packageContentPage.RegisterCommandHandlers(new ConfigureListSettingCommandHandler());
			packageContentPage.RegisterCommandHandlers(new ConfigureCommandHandler().BindToEvent(CommandEventBinding.NodeMouseDoubleClick, UICommands.Configure));
			packageContentPage.RegisterCommandHandlers(new AnalyseCommandHandler(true));
			packageContentPage.RegisterCommandHandlers(new VariablesCommandHandler(true));
			packageContentPage.RegisterCommandHandlers(new DeploymentCheckCommandHandler());

			var applyFilter = false;
			// The Shift+K+2 combination swaps in a filter handler built with both flags set and
			// shows signing status on the selection page. Otherwise the default filter handler is
			// used.
			if (Keyboard.IsKeyDown(Keys.LShiftKey) && Keyboard.IsKeyDown(Keys.K) &&
				Keyboard.IsKeyDown(Keys.D2))
			{
				packageContentPage.RegisterCommandHandlers(new FilterCommandHandler(true, true));
				applyFilter = true;
			}
			else
			{
				packageContentPage.RegisterCommandHandlers(new FilterCommandHandler());
			}

			packageContentPage.RegisterCommandHandlers(new ConflictCommandHandler());
			packageContentPage.RegisterCommandHandlers(new ChangeValueCommandHandler());
			packageContentPage.RegisterCommandHandlers(new CountCommandHandler());

			packageContentPage.TreeView.LoadOnDemand = false;
			packageContentPage.TreeView.AsyncExpanding = false;

			var selectPage = applyFilter
				? new DeploySelectPackage(packageFile, UIDeploySelectPageOptions.EnableSignStatusDisplay)
				: new DeploySelectPackage(packageFile);
			selectPage.Text = Resources.DeploySelectPackage;
			selectPage.HelpID = 70007;
			var deploySummary = new DeploySummary();
			deploySummary.Text = Resources.DeploySummary;
			deploySummary.HelpID = 70007;

			service.Pages.Add(selectPage);
			service.Pages.Add(packageContentPage);
			service.Pages.Add(deploySummary);

			service.GetRequiredService<IUIFrameworkService>().ShowDialog((Form)service, (frm, par) => SnapIn.Console.ShowDialog(frm, new Microsoft.ManagementConsole.Advanced.WaitCursor()));
		}

		private void EditPackage()
		{
			EditPackage(null);
		}

		/// <summary>
		/// Holding Ctrl at start sets the session's NoAnalyze option. With no file given, an
		/// open-file dialog asks for one, and cancelling ends the method quietly. The file is read
		/// only while the edit session is created. An inner InvalidPackageException is shown as an
		/// incompatibility warning; every other error is shown as an error.
		/// </summary>
		private void EditPackage(string packageFile)
		{
			var uiService = this.GetRequiredService<IUIFrameworkService>();

			try
			{
				Cursor.Current = Cursors.WaitCursor;
				using (WindowsIdentity current = WindowsIdentity.GetCurrent())
				{
					using (var manager = CreateManager())
					{
						manager.ValidateUserRights();

						if (CheckAnyDeniedCategoriesAndDataForUser(manager))
							return;

						var noAnalyze = false;
						if (Keyboard.IsKeyDown(Keys.ControlKey))
						{
							noAnalyze = true;
						}
						if (packageFile == null)
						{
							using (var open = new OpenFileDialog())
							{

								open.Filter = Resources.OpenDialogFileFilter;
								open.RestoreDirectory = true;
								if (SnapIn.Console.ShowDialog(open) == DialogResult.OK)
								{
									packageFile = open.FileName;
								}
							}
						}
						if (packageFile != null)
						{
							ClientSession session = null;
							var sessionName = String.Format("{0}_{1}", current.Name, DateTime.UtcNow.ToString());

							using (var stream = new FileStream(packageFile, FileMode.Open, FileAccess.Read))
							{
								session = manager.CreateEditSession(sessionName, stream);
							}
							using (session)
							{
								session.SetOption("NoAnalyze", noAnalyze);
								try
								{
									_currentSession = session;

									using (var myWizard = UIManagerService.CreateWizard(session))
									{
										session.ServiceProvider = myWizard;

										BeginEditing(session.Model, myWizard, packageFile);
									}
								}
								finally
								{
									_currentSession = null;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				if (ex.InnerException != null && ex.InnerException is InvalidPackageException)
					uiService.ShowMessage(ex.InnerException.Message, Resources.IncompatiblePackageWarning, System.Windows.Forms.MessageBoxIcon.Exclamation);
				else
					uiService.ShowError(ex, ex.Message, null);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
				_currentManager = null;
			}
		}

		/// <summary>
		/// Builds the edit wizard: a content tree with its handlers and a summary page that records
		/// the original file name, folder and description, then shows it modally.
		/// </summary>
		private void BeginEditing(IModel model, IWizardHostService service, string fileName)
		{
			ModelView viewModel = new ModelView(model, model);

			var packageContentPage = new ModelTreeControl(viewModel, UIDisplayOptions.EnableAutoChildCheck | UIDisplayOptions.HideCheckboxes | UIDisplayOptions.HideActionColumn);
			packageContentPage.SetModel(viewModel);
			packageContentPage.TreeView.AsyncExpanding = false;
			packageContentPage.Text = Resources.EditPackage;
			packageContentPage.Description = Resources.PackageContentTopDescr;
			packageContentPage.HelpID = 70014;
			packageContentPage.RegisterCommandHandlers(new ValidationDetailsCommandHandler().BindToEvent(CommandEventBinding.NodeMouseDoubleClick));
			packageContentPage.RegisterCommandHandlers(new AddItemCommandHandler());
			packageContentPage.RegisterCommandHandlers(new RemoveCommandHandler());
			packageContentPage.RegisterCommandHandlers(new AnalyseCommandHandler());
			packageContentPage.RegisterCommandHandlers(new VariablesCommandHandler());
			packageContentPage.RegisterCommandHandlers(new PackageByRefCommandHandler());
			if (Keyboard.IsKeyDown(Keys.LShiftKey) && Keyboard.IsKeyDown(Keys.K) &&
				Keyboard.IsKeyDown(Keys.D2))
			{
				packageContentPage.RegisterCommandHandlers(new FilterCommandHandler(true));
			}
			packageContentPage.RegisterCommandHandlers(new SetAsDefaultFormCommandHandler());
			packageContentPage.RegisterCommandHandlers(new CountCommandHandler());

			// Like the create check, but only tasks, analysis and validation block it, and the
			// tree must hold at least one node.
			packageContentPage.ValidatetFunc = () =>
			{
				var tool = packageContentPage.GetService<IAsyncTaskManagerService>();
				var analyseTool = packageContentPage.GetService<IAnalyseAsyncQueueService>();

				if (tool != null && tool.IsAvailable && analyseTool != null &&
					analyseTool.IsAvailable)
				{
					var session = packageContentPage.GetRequiredService<Session>();

					if (packageContentPage.TreeView.Model is ModelView)
					{
						return !tool.IsProcessing &&
							   !analyseTool.IsProcessing &&
							   !session.ValidationInProgress &&
							   packageContentPage.TreeView.AllNodes.Any();
					}
				}
				return false;
			};


			var modelSummaryPage = new ModelSummary(viewModel);
			modelSummaryPage.HelpID = 70005;
			modelSummaryPage.Text = Resources.EditPackage;
			modelSummaryPage.OriginalFileName = Path.GetFileName(fileName);
			modelSummaryPage.OriginalLocation = Path.GetDirectoryName(fileName);
			modelSummaryPage.OriginalDescription = ((Model)model).Description;

			service.Pages.Add(packageContentPage);
			service.Pages.Add(modelSummaryPage);

			service.GetRequiredService<IUIFrameworkService>().ShowDialog((Form)service, (frm, par) => SnapIn.Console.ShowDialog(frm, new Microsoft.ManagementConsole.Advanced.WaitCursor()));
		}

		#endregion (PackageManager) Methods

		#region Helper Methods

		/// <summary>
		/// Asks the manager for categories and data the user lacks rights to view. If any exist, it
		/// shows them in a modal dialog and returns true so the caller stops. Otherwise it returns
		/// false.
		/// </summary>
		private bool CheckAnyDeniedCategoriesAndDataForUser(PackageDeploymentManager manager)
		{
			var deniedRightItemsForUser = manager.GetCategoriesAndDataWithoutRights(false);

			if (deniedRightItemsForUser.Any())
			{
				using (var dialog = UIManagerService.CreateDialog())
				{
					dialog.CalculateSize = true;
					dialog.Page = new DeniedCategoriesAndData(deniedRightItemsForUser, "view");
					dialog.DialogButtons = DialogButtons.OK;
					dialog.HelpDirectUrl = "https://docs.example/help/PandD/Rights/Authorization";
					dialog.ShowDialog();
				}
				return true;
			}
			return false;
		}
		#endregion Helper Methods

		/// <summary>
		/// For the host-connection service it prefers the running manager's connection and restores
		/// it first if it reports disconnected. With no manager it falls back to the selected
		/// server's connection when present. Every other type, and the host-connection request when
		/// neither connection exists, goes to the parent provider, or returns null without one.
		/// </summary>
		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(IHostServerConnectionService))
			{
				if (_currentManager != null)
				{
					if (
						_currentManager.Connection != null &&
						_currentManager.Connection.IsConnected == false)
					{
						this.RestoreConnection();
					}
					return new HostServerConnectionService(_currentManager.Connection);
				}
				else
				{
					if (_selectedServer?.Connection != null)
					{
						return new HostServerConnectionService(_selectedServer.Connection);
					}
				}
			}

			if (this._parentServiceProvider != null)
			{
				return this._parentServiceProvider.GetService(serviceType);
			}

			return null;
		}
	}
}
