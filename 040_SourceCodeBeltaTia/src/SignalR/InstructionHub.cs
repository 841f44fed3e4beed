/*
 * A SignalR hub through which a designer client creates, loads, edits, saves and deploys a process
 * definition held as JSON. Loading takes one of two routes: if the repository already has a
 * session id for the project, the flattened objects are read back from the collaboration store and
 * rebuilt; otherwise the process JSON comes from the process data provider, gets a root id and is
 * flattened into the repository, possibly on a background task that reports back to the caller.
 * Edits arrive as batches of instructions that are deduplicated by buffer hash and applied in one
 * repository transaction, and Flush sends the rebuilt JSON back through the process management
 * provider. Per-connection log details sit in the static Sessions dictionary, and failures reach
 * the client as HubException with an optional ErrorBehaviour attached.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Events;
using Base = SourceCode.Designer.Client;
using SourceCode.Designer.Client;
using SourceCode.Designer.Client.Exceptions.Deployment;
using SourceCode.BeltaTia.Pipeline.SignalR;
using SourceCode.WebDesigner.Logging;
using WDInterfaces = SourceCode.WebDesigner.Interfaces;

namespace SourceCode.BeltaTia.SignalR
{
	[AuthorizeK2]
	public class InstructionHub : Hub, IInstructionHub
	{
		/// <summary>
		/// The four providers come in through the constructor and are disposed with the hub in
		/// Dispose; their setters are public, so they can also be replaced after construction.
		/// </summary>
		public WDInterfaces.Providers.IProcessManagementProvider ProcessManagementProvider { get; set; }
		public WDInterfaces.Providers.IProcessDataProvider ProcessDataProvider { get; set; }
		public WDInterfaces.Providers.ICategoryManagementProvider CategoryManagementProvider { get; set; }
		public WDInterfaces.Providers.ICategoryDataProvider CategoryDataProvider { get; set; }

		/// <summary>
		/// Maps the connection's principal to a user name and supplies the designer client used by
		/// Fetch.
		/// </summary>
		private readonly IConnectionClassContext _connectionClassContext;

		/// <summary>
		/// SignalR builds a hub instance for each call, so this value is carried only within one
		/// hub method. It is set by the load routines and read by Fetch's finally block and by
		/// EnsureOpenProject.
		/// </summary>
		internal LoadProgress _loadProgress;

		/// <summary>
		/// The key under which BuildSignalRError and BuildAsyncError store an ErrorBehaviour in
		/// Exception.Data.
		/// </summary>
		private readonly string ErrorBehaviour = "ErrorBehaviour";



		/// <summary>
		/// BuildSignalRError compares an exception's HResult with this value; on a match, the
		/// message sent to the client comes from the innermost exception.
		/// </summary>
		private const int TargetInvocationExceptionHResult = unchecked((int)0x80131604);

		private readonly IRepository _repository;
		/// <summary>
		/// Read once from the IncludeExceptionDetails app setting. When it is false, the exceptions
		/// sent to clients are replaced by new ones that carry only the message, with no stack or
		/// inner chain.
		/// </summary>
		private readonly bool _includeExceptionDetails;
		/// <summary>
		/// Static, so every hub instance shares it, and it is keyed by connection id.
		/// GetCurrentSession adds entries only when Debug logging is enabled, and OnDisconnected
		/// removes them.
		/// </summary>
		public static readonly ConcurrentDictionary<string, SessionLogInfo> Sessions = new ConcurrentDictionary<string, SessionLogInfo>();
		private readonly JsonSerializerSettings _jsonSerializerSettings;
		private readonly ILogger _logger;
		/// <summary>
		/// UpgradeOnLoad runs these in list order and hands each one the output of the one before
		/// it through a shared context. An upgrader placed later therefore works on JSON that the
		/// earlier ones have already changed.
		/// </summary>
		internal List<IUpgrade> _upgraders = new List<IUpgrade> { new V1SmartWizardUpgade()
			, new V4CollabDataUpgrade()  , new V5RichTextUpgrade()
			, new V5SmartWizardUpgrade()
			, new V6DuplicateItemRefUpgrade()
			, new V7DuplicateDataFieldUpgrade(), new V8DeadlineRepetitionsUpgrade(), new V9ReturnsArrayUpgrade(), new V10SmartWizardUpgrade(), new V11SmartWizardUpgade(), new V13ItemRefControlNameUpgrade(), new V14SmartObjectFieldUpgrade() };

		public InstructionHub(IRepository repository, JsonSerializerSettings jsonSerializerSettings, IConnectionClassContext connectionClassContext, WDInterfaces.Providers.IProcessManagementProvider processManagementProvider, WDInterfaces.Providers.IProcessDataProvider processDataProvider, WDInterfaces.Providers.ICategoryManagementProvider categoryManagementProvider, WDInterfaces.Providers.ICategoryDataProvider categoryDataProvider, ILogger logger)
		{
			_connectionClassContext = connectionClassContext;
			_loadProgress = new LoadProgress();
			_repository = repository;
			_jsonSerializerSettings = jsonSerializerSettings;
			_includeExceptionDetails = Utilities.GetConfigurationAppSettingAsBoolean("IncludeExceptionDetails");
			ProcessManagementProvider = processManagementProvider;
			ProcessDataProvider = processDataProvider;
			CategoryManagementProvider = categoryManagementProvider;
			CategoryDataProvider = categoryDataProvider;
			_logger = logger;
		}

		/// <summary>
		/// Disposes each injected provider that is not null.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (ProcessManagementProvider != null)
				ProcessManagementProvider.Dispose();

			if (ProcessDataProvider != null)
				ProcessDataProvider.Dispose();

			if (CategoryManagementProvider != null)
				CategoryManagementProvider.Dispose();

			if (CategoryDataProvider != null)
				CategoryDataProvider.Dispose();
		}

		/// <summary>
		/// Tells every client that a client connected, then counts the connection on the session
		/// info. With Debug logging off, GetCurrentSession returns a fresh object, so the count is
		/// not kept.
		/// </summary>
		public override Task OnConnected()
		{
			Clients.All.clientConnected();

			var session = GetCurrentSession();
			session.ConnectionCount++;

			return base.OnConnected();
		}

		public override Task OnReconnected()
		{
			Clients.All.clientConnected();

			var session = GetCurrentSession();
			session.ReconnectCount++;

			return base.OnReconnected();
		}

		public override Task OnDisconnected(bool stopCalled)
		{
			// TryRemove leaves session null when the connection was never tracked, as happens when
			// Debug logging is off. In that case only the warning is written.
			if (!Sessions.TryRemove(Context.ConnectionId, out var session))
				Log(LogEventLevel.Warning, $"Unable to remove contextID from session dictionary on disconnect. Sessions Contains the ConnectionId of {Context.ConnectionId}? {Sessions.ContainsKey(Context.ConnectionId)}");

			if (session != null)
				Log(LogEventLevel.Information, $"Session disconnected: {session.UserName}{(stopCalled ? ". Stop Called" : "")}");

			return base.OnDisconnected(stopCalled);
		}

		

		/// <summary>
		/// Creates a new process: a fresh session id becomes the root object id, the JSON is
		/// flattened into the repository, and the process is saved, all inside one repository
		/// transaction. The OpenProject starts with ProjectId 0, and FlushInternal replaces that
		/// with the saved id. For example, a SavedId of "42" yields ProjectId 42 in the returned
		/// Project.
		/// </summary>
		public Project Create(string host, string solutionId, string categoryId, string title, string json, string clientIdentifier)
		{
			var log = GetCurrentSession();
			try
			{
				log.AttemptedToCreateNewWorkflow = true;
				log.SolutionId = solutionId;
				log.ProcessName = title;

				log.AttemptedToCreateNewWorkflow = true;
				// A client identifier that is not a Guid throws here; the catch below turns it
				// into a HubException.
				if (!Guid.TryParse(clientIdentifier, out var clientIndentifierGuid))
					throw new ArgumentOutOfRangeException(nameof(clientIdentifier));

				IRootObject rootObject = null;
				OpenProject project = null;
				var sessionId = Guid.NewGuid().ToString();
				_repository.ExecuteTransaction(repository =>
				{
					// Passes false for asynchronousFlatten, so flattening finishes before the save
					// below reads rootObject.Json.
					rootObject = CreateRootObject(host, solutionId, categoryId, title, GetCurrentUserFQN(), json, sessionId, false);

					project = new OpenProject
					{
						ObjectId = rootObject.ObjectId,
						ObjectReference = rootObject.Qp,
						SolutionId = solutionId,
						Host = host,
						ProjectId = 0,
						ProcessName = title,
						CategoryId = categoryId,
						ObjectIds = rootObject.ObjectIds,
						Users = new List<string> { Context.ConnectionId }
					};

					// Passes deploy false, closeProject false and shouldUpdateHistory true.
					FlushInternal(project, rootObject, clientIndentifierGuid, false, false, true);
				});

				log.NewlyCreatedWorkflow = true;
				return new Project(SourceCode.Designer.Client.VersionManager.GetCurrentVersion())
				{
					Json = rootObject.Json,
					ObjectId = rootObject.ObjectId,
					ProjectId = project.ProjectId
				};
			}
			catch (Exception exception)
			{
				log.NewlyCreatedWorkflow = false;
				Log(exception, "Error creating new project.");
				// Every failure sends the client an unrecoverable-error behaviour: a confirmation
				// box, an error bar, a redirect, and a request to disable the hub.
				throw BuildSignalRError(exception, new ErrorBehaviour
				{
					VanityErrorMessage = Resources.Resources.Error_Generic_Unrecoverable_Error_Text,
					RequiresErrorConfirmation = true,
					RequiresErrorBar = true,
					MessageHeader = Resources.Resources.Error_Create_Process_Header,
					RequiresRedirect = true,
					DisableHub = true
				});
			}
		}

		/// <summary>
		/// Chooses the load route. A non-empty session id, either passed in or looked up for the
		/// project, means the collaboration copy exists and is read back. An empty one means the
		/// definition is loaded from the process database and flattened anew. The connection is
		/// then recorded once in the project's Users.
		/// </summary>
		internal OpenProject GetOrOpenProjectInternal(string host, string solutionId, int projectId, bool includeJsonForRoot, bool asynchronousFlatten, out IRootObject rootObject, Guid rootObjectId = default(Guid))
		{
			Log(LogEventLevel.Debug, "Calling GetOrOpenProjectInternal");
			rootObject = null;
			OpenProject project;

			if (Guid.Empty.Equals(rootObjectId))
				rootObjectId = _repository.GetSessionIdForProject(projectId);

			if (!Guid.Empty.Equals(rootObjectId))
			{
				// The rootObjectId found above is not passed on, so LoadFromCollabDatabase looks
				// up the session id again.
				project = LoadFromCollabDatabase(host, solutionId, projectId, includeJsonForRoot, out rootObject);
			}
			else
			{
				project = LoadFromProcessDatabase(host, solutionId, projectId, asynchronousFlatten, out rootObject);
			}

			if (project != null)
			{
				if (!project.Users.Contains(Context.ConnectionId))
					project.Users.Add(Context.ConnectionId);
			}

			return project;
		}

		/// <summary>
		/// Builds an OpenProject for a project whose flattened objects are already in the
		/// repository. Errors are logged and rethrown, and either way the finally block marks
		/// loading as complete, carrying the exception if there was one.
		/// </summary>
		internal OpenProject LoadFromCollabDatabase(string host, string solutionId, int projectId, bool includeJsonForRoot, out IRootObject rootObject, Guid rootObjectId = default(Guid))
		{
			var log = GetCurrentSession();
			log.LoadFromCollaborationDB = true;

			Log(LogEventLevel.Information, "Loading from Collab DB");

			OpenProject project = null;
			rootObject = null;
			Exception exception = null;
			try
			{
				if (Guid.Empty.Equals(rootObjectId))
					rootObjectId = _repository.GetSessionIdForProject(projectId);

				project = new OpenProject
				{
					ProjectId = projectId,
					SolutionId = solutionId,
					Host = host,
					PreviousFlush = 0,
					Users = new List<string>(),
					ObjectIds = new List<string>()
				};

				const string rootName = "root";

				// The reference path has the form "solution\\session id\\root". For example,
				// solution "S" and id g give S\g\root.
				rootObject = new RootObject
				{
					Qp = $"{solutionId}\\{rootObjectId}\\{rootName}"
				};

				// When includeJsonForRoot is false, the placeholder keeps only Qp, so
				// project.ObjectId below ends up null. When it is true, GetRootObject may return
				// null if the root object is not stored.
				if (includeJsonForRoot)
					rootObject = GetRootObject(rootObjectId.ToString(), project.ObjectIds);

				if (rootObject != null)
				{
					project.ObjectId = rootObject.ObjectId;
					project.ObjectReference = rootObject.Qp;
					log.ProcessName = project.ProcessName;
					log.SolutionId = project.SolutionId;
				}

				Log(LogEventLevel.Information, "Loaded from Collab DB");
			}
			catch (Exception ex)
			{
				exception = ex;
				Log(exception, "Error loading process from Collab DB");
				throw;
			}
			finally
			{
				UpdateLoadProgress(true, exception);
			}
			return project;
		}

		/// <summary>
		/// Loads a process definition and flattens it into the repository under the process's
		/// JsonId. Failures, including a lock held by another user, are not rethrown: the method
		/// returns null and records the exception in _loadProgress, which callers such as
		/// EnsureOpenProject read.
		/// </summary>
		internal OpenProject LoadFromProcessDatabase(string host, string solutionId, int projectId, bool asynchronousFlatten, out IRootObject rootObject)
		{
			var log = GetCurrentSession();
			log.LoadFromProcessDB = true;

			Log(LogEventLevel.Information, "Loading from Process DB");

			OpenProject project = null;
			rootObject = null;
			Exception exception = null;
			try
			{
				var userName = GetCurrentUserFQN();
				var asyncFetchCompleteHandler = new Action<Task>(OnAsyncFetchCompleted);
				string lockedBy;
				var processInfo = GetProcess(projectId, out lockedBy);

				// Throws when another user holds the lock; the catch below turns that into a null
				// result.
				CheckAccess(projectId, lockedBy);

				var categoryId = string.Empty;
				try
				{
					// The category is optional: a failed lookup leaves categoryId empty and the
					// load goes on.
					categoryId = CategoryDataProvider.GetCategoryIdByDataId(projectId.ToString(), SourceCode.Categories.Client.CategoryServer.dataType.Workflow).ToString();
				}
				catch (Exception ex)
				{
					Log(LogEventLevel.Warning, "Unable to determine category for process, continuing...");
					Log(ex, "Unable to determine category for process");
				}

				// Title and category are passed empty. CreateRootObjectInternal takes title, host
				// and categoryId from the JSON itself when it holds them. When asynchronousFlatten
				// is set, flattening runs in the background and OnAsyncFetchCompleted reports the
				// outcome.
				rootObject = CreateRootObject(host, solutionId, string.Empty, string.Empty, userName, processInfo.Json, processInfo.JsonId.ToString(), asynchronousFlatten, asyncFetchCompleteHandler);

				project = new OpenProject
				{
					ProjectId = projectId,
					ObjectId = rootObject.ObjectId,
					ObjectReference = rootObject.Qp,
					SolutionId = solutionId,
					Host = host,
					PreviousFlush = 0,
					Users = new List<string>(),
					CategoryId = categoryId
				};

			}
			catch (Exception ex)
			{
				exception = ex;
				Log(exception, "Error loading process from Process DB");
				UpdateLoadProgress(true, exception);
			}
			finally
			{
				// With asynchronous flattening, a successful load leaves _loadProgress untouched,
				// because the background continuation reports completion instead. A failure was
				// already recorded by the catch above.
				if (!asynchronousFlatten)
					UpdateLoadProgress(true, exception);
			}
			return project;
		}

		public string OpenProject(string name, string host, string solutionId, int projectId)
		{
			TryOpenProject(host, solutionId, projectId);
			return "sid001";
		}

		/// <summary>
		/// Opens only when host and solutionId are non-blank and projectId is 0 or more; for
		/// example, projectId -1 returns false without loading.
		/// </summary>
		bool TryOpenProject(string host, string solutionId, int projectId)
		{
			if (!string.IsNullOrWhiteSpace(host) && !string.IsNullOrWhiteSpace(solutionId) && projectId > -1)
			{
				IRootObject rootObject = null;
				OpenProject project = GetOrOpenProjectInternal(host, solutionId, projectId, false, false, out rootObject);
				return project != null;
			}
			return false;
		}

		/// <summary>
		/// When this connection was the last user of the project, the stored root object and its
		/// flattened object ids are deleted from the repository. Otherwise the connection id is
		/// added back to Users.
		/// </summary>
		private void CloseProject(OpenProject p)
		{
			p.Users.Remove(Context.ConnectionId);

			if (p.Users.Count == 0)
			{
				_repository.DeleteRootObject(new RootObject
				{
					Host = p.Host,
					Qp = p.ObjectReference,
					ObjectIds = p.ObjectIds,
					ObjectId = p.ObjectId
				});
				return;
			}
			p.Users.Add(Context.ConnectionId);
		}

		/// <summary>
		/// Prepares an exception that is pushed to the client through notifyClientFromServer rather
		/// than thrown. A null exception comes back as null. Without exception details, only the
		/// message survives, and the behaviour is attached unless one is already present.
		/// </summary>
		internal Exception BuildAsyncError(Exception exception, ErrorBehaviour behaviour = null)
		{
			if (exception != null)
			{
				if (!_includeExceptionDetails)
					exception = new Exception(exception.Message);

				if (behaviour != null)
				{
					if (!exception.Data.Contains(ErrorBehaviour))
						exception.Data.Add(ErrorBehaviour, behaviour);
				}
			}

			return exception;
		}

		/// <summary>
		/// Runs as the continuation of the background flatten. A faulted task's AggregateException
		/// is reduced to its first inner exception, so the client sees the real cause. The caller
		/// always gets AsyncFetchComplete, with a null error on success.
		/// </summary>
		private void OnAsyncFetchCompleted(Task task)
		{
			Exception exception = null;
			if (task.IsFaulted)
			{
				var aggregateException = task.Exception;
				if (aggregateException != null && aggregateException.InnerExceptions.Count > 0)
					exception = aggregateException.InnerExceptions[0];
				else
					exception = task.Exception;
			}
			if (exception != null)
			{
				exception = BuildAsyncError(exception, new ErrorBehaviour
				{
					VanityErrorMessage = Resources.Resources.Error_Generic_Unrecoverable_Error_Text,
					RequiresErrorConfirmation = true,
					RequiresErrorBar = false,
					MessageHeader = Resources.Resources.Error_Load_Process_Header,
					RequiresRedirect = true,
					DisableHub = true
				});
			}
			NotifyClientFromServer(ServerToClientResultAction.AsyncFetchComplete, string.Empty, exception);
		}

		private void OnVerifyDeletedProcessSessionIdsCompleted(string[] result, Exception exception)
		{
			// The deleted ids go to the client as a JSON array, or as an empty string when the
			// lookup produced none.
			NotifyClientFromServer(ServerToClientResultAction.VerifyDeletedProcessSessionIds, (result != null) ? JsonConvert.SerializeObject(result) : string.Empty, BuildAsyncError(exception));
		}

		/// <summary>
		/// Sends FetchComplete to the caller. A non-null exception first gets the same load-failure
		/// behaviour as an asynchronous fetch failure.
		/// </summary>
		private void OnFetchCompleted(Exception exception)
		{
			if (exception != null)
			{
				exception = BuildAsyncError(exception, new ErrorBehaviour
				{
					VanityErrorMessage = Resources.Resources.Error_Generic_Unrecoverable_Error_Text,
					RequiresErrorConfirmation = true,
					RequiresErrorBar = false,
					MessageHeader = Resources.Resources.Error_Load_Process_Header,
					RequiresRedirect = true,
					DisableHub = true
				});
			}
			NotifyClientFromServer(ServerToClientResultAction.FetchComplete, string.Empty, exception);
		}

		internal void NotifyClientFromServer(ServerToClientResultAction action, string data, Exception error)
		{
			Clients.Caller.notifyClientFromServer(action, data, error);
		}

		/// <summary>
		/// Stores which client instance owns the project for the current user.
		/// IsValidClientIdentifier later compares against this value. A projectId of 0 or less, or
		/// a non-Guid identifier, ends as a HubException.
		/// </summary>
		public void SaveClientIdentifier(int projectId, string clientIdentifier)
		{
			Log(LogEventLevel.Information, "Saving Client Identifier");

			try
			{
				if (projectId <= 0)
					throw new ArgumentOutOfRangeException(nameof(projectId));

				if (!Guid.TryParse(clientIdentifier, out Guid clientIdentifierValue))
					throw new ArgumentOutOfRangeException(nameof(clientIdentifier));

				_repository.SaveClientIdentifier(projectId, clientIdentifierValue, GetCurrentUserFQN());
			}
			catch (Exception exception)
			{
				Log(exception, "Error updating storage identifier");
				ThrowSignalRError(exception);
			}
		}

		/// <summary>
		/// Returns true only when the stored identifier exists and equals the one given. An empty
		/// Guid, or no stored value, gives false. A projectId of 0 or less throws, wrapped as a
		/// HubException.
		/// </summary>
		internal bool IsValidClientIdentifier(Guid clientIdentifier, int projectId)
		{
			try
			{
				if (projectId <= 0)
					throw new ArgumentOutOfRangeException(nameof(projectId));

				if (clientIdentifier.Equals(Guid.Empty))
					return false;

				var clientIdentifierInRepo = _repository.GetClientIdentifier(projectId);
				if (!clientIdentifierInRepo.HasValue)
					return false;

				return clientIdentifier.Equals(clientIdentifierInRepo);
			}
			catch (Exception exception)
			{
				throw BuildSignalRError(exception);
			}
		}

		/// <summary>
		/// Thrown by Flush and ProcessBulk when another client instance has taken over the project,
		/// so the client confirms and is redirected.
		/// </summary>
		internal HubException BuildOwnershipChangedException()
		{
			return BuildSignalRError(new InvalidOperationException(Resources.Resources.Error_Ownership_Changed), new ErrorBehaviour
			{
				RequiresErrorConfirmation = true,
				RequiresRedirect = true,
				MessageHeader = Resources.Resources.Error_Ownership_Changed_Header
			});
		}

		private void UpdateLoadProgress(bool complete, Exception exception)
		{
			// A new LoadProgress replaces the old one, so Complete and Exception always change
			// together.
			_loadProgress = new LoadProgress(complete, exception);
		}

		/// <summary>
		/// Runs every applicable upgrader inside one repository transaction. The first upgrader
		/// that applies opens the project with its JSON into a shared context; each upgrader then
		/// replaces the context's project and root object for the next one. Returns null when no
		/// upgrader applied, so Fetch falls back to a normal open. The transaction's return value
		/// becomes the rootObject out parameter.
		/// </summary>
		internal OpenProject UpgradeOnLoad(SourceCode.Designer.Client.IDesignerClient manager, string host, string solutionId, int projectId, Guid clientIdentifier, out IRootObject rootObject, int designerVersion, string processName = "", Guid rootObjectId = default(Guid))
		{

			Log(LogEventLevel.Information, "On load, trying to upgrade...");
			IUpgradeContext context = null;

			OpenProject openProject = null;
			bool upgraded = false;
			rootObject = null;
			rootObject = _repository.ExecuteTransaction(_ =>
			{
				IRootObject localRootObject = null;
				foreach (var upgrader in _upgraders)
				{
					upgrader.Initialize(manager, _repository, _jsonSerializerSettings);
					// An upgrader runs only when it accepts the stored designer version and
					// reports that the project, identified by project id and solution id, needs
					// it.
					if (upgrader.IsValidUpgrade(designerVersion) && upgrader.IsUpgradeRequired(new string[]
					{
					projectId.ToString(),
					solutionId.ToString()
					}))
					{
						Log(LogEventLevel.Information, $"Is valid upgrade and upgrade is required. From {designerVersion} to {SourceCode.Designer.Client.VersionManager.GetCurrentVersion()}");
						if (context == null)
						{
							context = new UpgradeContext
							{
								OpenProject = GetOrOpenProjectInternal(host, solutionId, projectId, true, false, out localRootObject, rootObjectId),
								RootObject = localRootObject
							};
						}
						openProject = upgrader.Upgrade(context, out localRootObject);
						context.OpenProject = openProject;
						context.RootObject = localRootObject;
						// Once one upgrader reports a change, Upgraded is not asked of the later
						// ones.
						if (!upgraded)
							upgraded = upgrader.Upgraded();
					}
				}
				if (upgraded && localRootObject != null)
				{
					if (string.IsNullOrWhiteSpace(openProject.ProcessName))
						openProject.ProcessName = processName;
					// Saves the upgraded JSON with closeProject true. When this connection is the
					// last user, that drops the collaboration copy, and the project is then
					// reloaded from the freshly saved definition.
					FlushInternal(openProject, localRootObject, clientIdentifier, false, true, false);
					openProject = LoadFromProcessDatabase(host, solutionId, projectId, false, out localRootObject);
				}
				return localRootObject;
			});

			return openProject;
		}

		/// <summary>
		/// A blank lockedBy means the process is not checked out, and access is allowed. Otherwise
		/// the current user must match the lock owner, ignoring case; for example, "DOMAIN\\ann"
		/// matches "domain\\Ann". Any other user gets a redirect to the locked-workflow page.
		/// </summary>
		internal void CheckAccess(int projectId, string lockedBy)
		{
			if (string.IsNullOrWhiteSpace(lockedBy))
				return;

			if (projectId <= 0)
				throw new ArgumentOutOfRangeException(nameof(lockedBy));

			var userName = GetCurrentUserFQN();
			if (!userName.Equals(lockedBy, StringComparison.InvariantCultureIgnoreCase))
				throw BuildProcessLockedException(projectId, lockedBy);
		}

		private HubException BuildProcessLockedException(int projectId, string lockedBy)
		{
			return BuildSignalRError(new InvalidOperationException($"{Resources.Resources.Error_ProcessLocked}{lockedBy}"), new ErrorBehaviour
			{
				RequiresRedirect = true,
				RedirectUrl = $"ErrorWorkflowLocked.aspx?id={projectId}"
			});
		}

		/// <summary>
		/// Loads a project for the client. The process info is read first so that the lock check
		/// and the version check happen before anything is opened; an outdated designer version
		/// goes through UpgradeOnLoad. Client remains are edits the client still holds: they are
		/// applied to the open session, then the project is rebuilt and saved. The finally block
		/// tells the client when a synchronous load has completed.
		/// </summary>
		public Project Fetch(string host, string solutionId, int projectId, string clientIdentifier, string processName = "", BulkInstructionItem[] clientRemains = null, ProjectMetaData projectMetaData = null)
		{
			try
			{
				var log = GetCurrentSession();

				if (!Guid.TryParse(clientIdentifier, out var clientIdentifierValue))
					throw new ArgumentOutOfRangeException(nameof(clientIdentifier));

				IRootObject rootObject = null;
				OpenProject project = null;

				var processHasClientRemains = clientRemains != null && clientRemains.Length != 0;
				// Flattening runs in the background only when there are no remains, because the
				// remains must be applied to objects that are already flattened.
				var asynchronousFlatten = !processHasClientRemains;

				using (var managerClient = GetManagerClient())
				{
					var processInfo = managerClient.GetProcessInfo(projectId);
					CheckAccess(projectId, processInfo.CheckedOutBy);

					// Only a stored version older than the current one triggers upgrading; an
					// equal or newer one opens as it is.
					if (processInfo.DesignerVersion < SourceCode.Designer.Client.VersionManager.GetCurrentVersion())
						project = UpgradeOnLoad(managerClient, host, solutionId, projectId, clientIdentifierValue, out rootObject, processInfo.DesignerVersion, processName);

					if (project == null)
						project = GetOrOpenProjectInternal(host, solutionId, projectId, true, asynchronousFlatten, out rootObject);

					if (clientRemains != null && clientRemains.Length > 0)
					{
						Log(LogEventLevel.Information, $"Client Remains Length: {clientRemains.Length}");
						// The project's ObjectId is the session id that holds its flattened
						// objects.
						ProcessBulkInternal(clientRemains, Guid.Parse(project.ObjectId));
						project = LoadFromCollabDatabase(host, solutionId, projectId, true, out rootObject, Guid.Parse(project.ObjectId));
						if (string.IsNullOrWhiteSpace(project.ProcessName))
							project.ProcessName = processName;
						FlushInternal(project, rootObject, clientIdentifierValue, false, false, false);
					}

					// A null project falls through to return null once the finally block has run.
					if (project != null)
					{
						if (string.IsNullOrWhiteSpace(project.ProcessName))
							project.ProcessName = processName;

						if (!project.Users.Contains(Context.ConnectionId))
							project.Users.Add(Context.ConnectionId);

						log.ProcessName = project.ProcessName;
						log.SolutionId = project.SolutionId;

						var result = new Project(SourceCode.Designer.Client.VersionManager.GetCurrentVersion())
						{
							Json = rootObject.Json,
							ObjectId = project.ObjectId
						};

						Log(LogEventLevel.Information, "Returning Result.");

						return result;
					}
				}
			}
			catch (Exception exception)
			{
				throw BuildSignalRError(exception, new ErrorBehaviour
				{
					VanityErrorMessage = Resources.Resources.Error_Generic_Unrecoverable_Error_Text,
					RequiresErrorConfirmation = true,
					RequiresErrorBar = true,
					MessageHeader = Resources.Resources.Error_Load_Process_Header,
					RequiresRedirect = true,
					DisableHub = true
				});
			}
			finally
			{
				// If the Complete bool is set, we are processing the client remains, as the asynchronous fetch is disabled until the client remains are processed.
				if (_loadProgress.Complete)
					OnFetchCompleted(_loadProgress.Exception);
			}

			Log(LogEventLevel.Information, "Returning null.");
			return null;
		}

		/// <summary>
		/// Returns without telling the client when no metadata or no deleted ids are given.
		/// Otherwise the client always gets a VerifyDeletedProcessSessionIds notification: the
		/// repository's deleted subset on success, or the error. Ids that are not Guids fail during
		/// the lookup and are reported as that error.
		/// </summary>
		public void VerifyDeletedProcessSessionIds(ProjectMetaData projectMetaData = null)
		{
			Log(LogEventLevel.Debug, "Verifying deleted process session IDs");
			if (projectMetaData == null)
				return;
			if (projectMetaData.DeletedProcesses == null || projectMetaData.DeletedProcesses.Length == 0)
				return;
			Exception exception = null;
			string[] result = null;
			try
			{
				var items = projectMetaData.DeletedProcesses.Select(Guid.Parse);
				var deletedIds = _repository.GetDeletedProcesses(items);
				result = deletedIds?.Select(x => x.ToString()).ToArray();
			}
			catch (Exception ex)
			{
				Log(ex, "Error verifying deleted process session IDs");
				exception = ex;
			}
			finally
			{
				OnVerifyDeletedProcessSessionIdsCompleted(result, exception);
			}
		}

		/// <summary>
		/// Returns null for null metadata; otherwise returns the ids the repository reports as
		/// deleted, as strings, or null when the repository returns null.
		/// </summary>
		private string[] GetDeletedProcesses(IProjectMetaData metaData)
		{
			if (metaData == null)
				return null;

			var result = metaData.DeletedProcesses.Select(Guid.Parse);
			var deletedIds = _repository.GetDeletedProcesses(result);
			return deletedIds?.Select(x => x.ToString()).ToArray();
		}

		/// <summary>
		/// Saves the project, and deploys or closes it if asked. The caller must still own the
		/// project. When no session exists, there is nothing open to save, and a successful
		/// DeploymentResult is returned without calling the server. Otherwise the project is
		/// rebuilt from the session, takes processName, and is handed to FlushInternal.
		/// </summary>
		public string Flush(string host, string solutionId, int projectId, string processName, string clientIdentifier, bool deploy = false, bool closeProject = false, bool shouldUpdateHistory = false)
		{
			Log(LogEventLevel.Debug, "Save called externally.");

			if (!Guid.TryParse(clientIdentifier, out var clientIdentifierValue))
				throw new ArgumentOutOfRangeException(nameof(clientIdentifier));

			if (!IsValidClientIdentifier(clientIdentifierValue, projectId))
				throw BuildOwnershipChangedException();

			IRootObject rootObject = null;
			var sessionId = _repository.GetSessionIdForProject(projectId);

			if (Guid.Empty.Equals(sessionId))
			{
				var result = new SourceCode.Designer.Client.DeploymentResult(true, null, null, false);
				return JsonConvert.SerializeObject(result, _jsonSerializerSettings);
			}

			var project = GetOrOpenProjectInternal(host, solutionId, projectId, true, false, out rootObject, sessionId);
			if (project != null)
			{
				// In effect, processName replaces the stored name whenever the two differ.
				if (string.IsNullOrWhiteSpace(project.ProcessName) || project.ProcessName != processName)
					project.ProcessName = processName;
				return FlushInternal(project, rootObject, clientIdentifierValue, deploy, closeProject, shouldUpdateHistory);
			}

			Log(LogEventLevel.Error, $"Project isn't open. Host: {host}, SolutionId: {solutionId}, ProjectId: {projectId}, true, false ");
			throw new HubException("The Project is not open");
		}

		/// <summary>
		/// Increments the save count, saves through SaveProcess, and copies a returned SavedId into
		/// ProjectId; for example, "42" gives 42. A non-numeric SavedId throws and becomes a
		/// HubException. SaveProcessException is rethrown unchanged; other exceptions are wrapped.
		/// The project is closed only when the save succeeded, and the result is returned as JSON.
		/// </summary>
		internal string FlushInternal(OpenProject openProject, IRootObject rootObject, Guid clientIdentifier, bool deploy = false, bool closeProject = false, bool shouldUpdateHistory = false)
		{
			Log(LogEventLevel.Debug, "Saving...");
			var success = true;
			IDeploymentResult result = null;
			try
			{
				var log = GetCurrentSession();
				log.SaveCount++;

				result = SaveProcess(openProject.Host, GetCurrentUserFQN(), openProject.ProjectId,
					rootObject.ObjectId, openProject.ProcessName, openProject.CategoryId, rootObject.Json, clientIdentifier, deploy, closeProject, shouldUpdateHistory);

				if (result != null && !string.IsNullOrWhiteSpace(result.SavedId))
				{
					openProject.ProjectId = Convert.ToInt32(result.SavedId);

					if (result.Errors.Count > 0)
						Log(LogEventLevel.Information, $"Deployment first exception: {result.Exceptions.FirstOrDefault()}");
				}
			}
			catch (SaveProcessException saveProcException)
			{
				Log(saveProcException, "Error saving process.");
				success = false;
				Trace.TraceError("InstructionHub.Flush: \r\n{0}\r\n{1}", saveProcException.Message, saveProcException.StackTrace);
				throw;
			}
			catch (Exception exception)
			{
				Log(exception, "Error saving process.");
				success = false;
				Trace.TraceError("InstructionHub.Flush: \r\n{0}\r\n{1}", exception.Message, exception.StackTrace);
				ThrowSignalRError(exception);
			}
			finally
			{
				if (closeProject && success)
					CloseProject(openProject);
			}

			var results = JsonConvert.SerializeObject(result, _jsonSerializerSettings);
			return results;
		}



		/// <summary>
		/// Exceptions from the user mapping are rethrown as HubException.
		/// </summary>
		public string GetCurrentUserFQN()
		{
			try
			{
				return _connectionClassContext.GetUser(Context.User);
			}
			catch (Exception exception)
			{
				ThrowSignalRError(exception);
				return null;
			}
		}

		/// <summary>
		/// Returns the existing session id, or loads the process from the process database
		/// synchronously to create one. A failed load returns null from LoadFromProcessDatabase,
		/// and the exception it recorded in _loadProgress is thrown here.
		/// </summary>
		private Guid EnsureOpenProject(string host, string solutionId, int projectId)
		{
			Log(LogEventLevel.Information, "Ensuring project is open");
			var sessionId = _repository.GetSessionIdForProject(projectId);

			if (!Guid.Empty.Equals(sessionId))
				return sessionId;

			IRootObject rootObject = null;
			var project = LoadFromProcessDatabase(host, solutionId, projectId, false, out rootObject);

			if (project == null)
				throw BuildSignalRError(_loadProgress.Exception);

			return new Guid(project.ObjectId);
		}

		/// <summary>
		/// The instruction's designer version must be present and exactly equal to the server's
		/// current version. An older or a newer client is rejected.
		/// </summary>
		private bool IsValidInstructionVersion(BulkInstructionItem instruction)
		{
			Log(LogEventLevel.Information, "Verifying that instruction version is valid");
			var isValidInstruction = instruction.Instruction.Context.DesignerVersion.HasValue &&
				instruction.Instruction.Context.DesignerVersion == Base.VersionManager.GetCurrentVersion();
			if (!isValidInstruction)
				Log(LogEventLevel.Warning, $"Invalid instruction version. DesignerVersion: {instruction.Instruction.Context.DesignerVersion}, CurrentVersion: {Base.VersionManager.GetCurrentVersion()}");

			return isValidInstruction;
		}

		/// <summary>
		/// Applies a batch of edits from the client. Only the first instruction's context is read,
		/// for the client identifier, the project, host and solution, so the whole batch is treated
		/// as belonging to one project. A null or empty batch returns without doing anything.
		/// </summary>
		public void ProcessBulk(BulkInstructionItem[] instructions)
		{
			if (instructions == null || instructions.Length == 0)
				return;

			Log(LogEventLevel.Debug, "Processing instructions... ");
			try
			{
				if (!Guid.TryParse(instructions[0].Instruction.Context.ClientIdentifier, out var guid))
				{
					Log(LogEventLevel.Error, $"Invalid Client Identifiers Guid failed parsing: {instructions[0].Instruction.Context.ClientIdentifier}");
					throw new ArgumentException("Invalid Client Identifiers Guid", nameof(instructions));
				}
				if (!IsValidClientIdentifier(guid, instructions[0].Instruction.Context.ProjectId))
				{
					Log(LogEventLevel.Error, $"Invalid Client Identifiers Guid: {guid}, ProjectId: {instructions[0].Instruction.Context.ProjectId}");
					throw BuildOwnershipChangedException();
				}
				var sessionId = EnsureOpenProject(instructions[0].Instruction.Context.Host, instructions[0].Instruction.Context.SolutionId,
					instructions[0].Instruction.Context.ProjectId);

				if (sessionId != Guid.Empty)
					ProcessBulkInternal(instructions, sessionId);
				else
					throw BuildSignalRError(new InvalidOperationException(Resources.Resources.Error_ProcessBulk_No_Session));
			}
			catch (Exception exception)
			{
				Log(exception, "Error processing instructions.");
				ThrowSignalRError(exception);
			}
		}

		/// <summary>
		/// Applies the instructions to a session in one transaction. Only the first instruction's
		/// version is checked. Each instruction type is dispatched to InstructionHandler, and
		/// ApplyInstructionTargetCache runs once after the loop.
		/// </summary>
		internal void ProcessBulkInternal(BulkInstructionItem[] instructions, Guid sessionId)
		{
			Log(LogEventLevel.Debug, "ProcessBulkInternal...");
			if (instructions == null || instructions.Length == 0)
				return;
			try
			{
				if (!IsValidInstructionVersion(instructions[0]))
				{
					Log(LogEventLevel.Error, "Invalid Client version");
					throw BuildSignalRError(new InvalidOperationException(Resources.Resources.Error_Server_Upgraded_While_designing), new ErrorBehaviour
					{
						RequiresErrorConfirmation = true,
						RequiresErrorBar = true,
						MessageHeader = Resources.Resources.Error_SignalR_Upgrade_Error,
						RequiresRedirect = true,
						DisableHub = true
					});
				}
				if (sessionId == Guid.Empty)
				{
					Log(LogEventLevel.Error, "SessionID is empty");
					throw new ArgumentOutOfRangeException(nameof(sessionId));
				}

				_repository.ExecuteTransaction(repo =>
				{
					Log(LogEventLevel.Debug, "Starting the transaction");
					// byte[] compares by reference by default, so matching hashes taken from
					// different arrays relies on BufferEqualityComparer.
					var hashes = new HashSet<byte[]>(BufferEqualityComparer.Default);
					var validHashes = new HashSet<byte[]>(BufferEqualityComparer.Default);
					foreach (var t in instructions)
						validHashes.Add(t.Instruction.Context.BufferHash);
					// Hashes that the repository reports as already executed for this session are
					// dropped, so a resent batch is not applied twice.
					var executedIds = _repository.CheckExecutedInstructions(sessionId, validHashes);

					foreach (var executedId in executedIds)
						validHashes.Remove(executedId);

					// Duplicates inside the batch also reduce the count. For example, 3
					// instructions with 2 distinct hashes and none executed give 2, which is not
					// 3, so the message is logged.
					if (validHashes.Count != instructions.Length)
						Log(LogEventLevel.Information, "There are invalid instructions that have been removed");

					if (validHashes.Count == 0)
					{
						Log(LogEventLevel.Debug, "There are no valid instructions to process. Ending the transaction");
						return;
					}

					var handler = new InstructionHandler(_repository, _jsonSerializerSettings, GetCurrentSession(), _logger);
					foreach (var instruction in instructions)
					{
						// Instructions apply in array order, and each hash applies at most once.
						// Types not listed below are skipped, but their hash still counts as
						// handled.
						if (validHashes.Contains(instruction.Instruction.Context.BufferHash) && !hashes.Contains(instruction.Instruction.Context.BufferHash))
						{
							hashes.Add(instruction.Instruction.Context.BufferHash);
							switch ((InstructionTypes)instruction.Type)
							{
								case InstructionTypes.SetSimpleProperty:
									handler.SetSimpleProperty((SimpleInstructionObject)instruction.Instruction);
									break;
								case InstructionTypes.SetComplexProperty:
									handler.SetComplexProperty((SimpleInstructionObject)instruction.Instruction);
									break;
								case InstructionTypes.AddObjects:
									handler.AddObjects((ArrayInstructionObject)instruction.Instruction);
									break;
								case InstructionTypes.RemoveObjects:
									handler.RemoveObjects((ArrayInstructionObject)instruction.Instruction);
									break;
							}
						}
					}
					handler.ApplyInstructionTargetCache();
					Log(LogEventLevel.Debug, "Ended the transaction");
				});
			}
			catch (Exception exception)
			{
				Log(exception, "Error processing instructions (internal).");
				ThrowSignalRError(exception);
			}
		}

		/// <summary>
		/// When the caller has a Windows identity, the designer client is created while
		/// impersonating that identity, and the impersonation ends when the using block closes. A
		/// null in the using statement is allowed, so other identities create the client without
		/// impersonation. The caller disposes the client.
		/// </summary>
		private Base.IDesignerClient GetManagerClient()
		{
			Base.IDesignerClient manager = null;

			using (var impersonation = Context.User?.Identity is WindowsIdentity ident ? WindowsIdentity.Impersonate(ident.Token) : null)
			{
				manager = _connectionClassContext.GetBaseApi();
			}
			return manager;
		}

		/// <summary>
		/// Same as Flush with deploy set.
		/// </summary>
		public string DeployProcess(string host, string solutionId, int projectId, string processName, string clientIdentifier)
		{
			Log(LogEventLevel.Information, "Deploying Process");

			try
			{
				return Flush(host, solutionId, projectId, processName, clientIdentifier, true);
			}
			catch (Exception exception)
			{
				Log(exception, "Error deploying process.");
				ThrowSignalRError(exception);
				return null;
			}
		}

		/// <summary>
		/// Saves the JSON through the process management provider and deserializes the returned
		/// DeploymentResult. When a categoryId is given and an id was saved, the process is linked
		/// to that category. A failed result with errors throws the first error's message. A
		/// failure with no errors and no compile or deployment errors throws a generic compiler
		/// message. A failure that does carry compile or deployment details is returned with
		/// Success false.
		/// </summary>
		IDeploymentResult SaveProcess(string host, string userName, int processId, string jsonId, string title, string categoryId, string json, Guid clientIdentifier, bool deploy = false, bool close = false, bool shouldUpdateHistory = false)
		{
			Log(LogEventLevel.Debug, "Saving Process");
			string serializedResult = null;

			try
			{
				serializedResult = ProcessManagementProvider.SaveKprx(host, userName, processId, jsonId, title, json, categoryId, Utilities.GetConfigurationAppSettingAsBoolean("IncludeExceptionDetails"), deploy, close, clientIdentifier, shouldUpdateHistory);

				var result = JsonConvert.DeserializeObject<DeploymentResult>(serializedResult, _jsonSerializerSettings);

				if (!string.IsNullOrEmpty(categoryId) && result != null && !string.IsNullOrWhiteSpace(result.SavedId))
				{
					CategoryManagementProvider.LinkProcessToCategory(host, categoryId, result.SavedId, title);
				}

				if (Utilities.GetConfigurationAppSettingAsBoolean("CleanupProcessHistory"))
					ProcessManagementProvider.CleanupProcessHistory(host);

				if (!result.Success)
				{
					if (result.Errors.Count > 0)
					{
						var exception = new Exception(result.Errors[0].Message);
						Log(exception, "Error saving process.");
						ThrowSignalRError(exception);
					}
					else if (!result.CompileResultDetails.HasErrors && !result.DeploymentResultDetails.HasErrors)
					{
						Log(LogEventLevel.Error, "Deployment failed without an error");
						var exception = new Exception(Resources.Resources.Error_Compiler_Fails_With_No_Exceptions);
						ThrowSignalRError(exception);
					}
				}
				
				return result;
			}
			catch (Exception exception)
			{
				Log(exception, "Error saving process.");
				ThrowSignalRError(exception);
			}
			return null;
		}

		/// <summary>
		/// Returns the process info and sets lockedBy to its CheckedOutBy value. A projectId of 0
		/// or less, a missing process or a blank definition throws, wrapped as a HubException, and
		/// lockedBy stays empty.
		/// </summary>
		internal SourceCode.Designer.Client.IProcessInfo GetProcess(int processId,out string lockedBy)
		{
			lockedBy = string.Empty;
			try
			{
				if (processId <= 0)
					throw new ArgumentOutOfRangeException(nameof(processId));

				var processInfo = ProcessDataProvider.GetProcessJson(processId);

				if (processInfo == null)
					throw new ArgumentException("No process could be found for process Id", nameof(processId));

				if (string.IsNullOrWhiteSpace(processInfo.Json))
					throw new ArgumentException("Process has no definition defined", nameof(processId));

				lockedBy = processInfo.CheckedOutBy;
				return processInfo;
			}
			catch (Exception exception)
			{
				Log(exception, "Error getting process.");
				ThrowSignalRError(exception);
			}
			return null;
		}

		/// <summary>
		/// Always throws. CallerMemberName logs the calling method's name rather than this one.
		/// </summary>
		internal void ThrowSignalRError(Exception exception, ErrorBehaviour behaviour = null, [CallerMemberName] string methodName = "")
		{
			var signalRException = BuildSignalRError(exception, behaviour);
			Log(exception, "SignalR error thrown.", methodName);
			throw signalRException;
		}

		/// <summary>
		/// An existing HubException is returned unchanged, and the given behaviour is then ignored.
		/// A SocketException gets the host-not-running message. The behaviour goes into the Data of
		/// the inner exception that the client receives.
		/// </summary>
		internal HubException BuildSignalRError(Exception exception, ErrorBehaviour behaviour = null)
		{
			if (exception is HubException hubException)
				return hubException;

			Exception innerException;
			var primaryException = (exception.HResult == TargetInvocationExceptionHResult) ? GetInnerMostException(exception) : exception;
			var vanityMessage = primaryException.Message;
			if (exception is SocketException)
			{
				vanityMessage = Resources.Resources.Exception_Host_Server_Not_Running;
				exception = new Exception(vanityMessage, exception);
			}

			// Without details, the client gets a new exception that carries only the message.
			if (_includeExceptionDetails)
				innerException = exception;
			else
				innerException = new Exception(vanityMessage);

			if (behaviour != null)
			{
				innerException.Data.Add(ErrorBehaviour, behaviour);
			}

			return new HubException(vanityMessage, innerException);
		}

		/// <summary>
		/// Follows InnerException to the end of the chain; for example, A wrapping B wrapping C
		/// gives C. Null returns null.
		/// </summary>
		internal Exception GetInnerMostException(Exception exception)
		{
			Exception returnException = exception;
			if (exception != null)
			{
				while (returnException.InnerException != null)
					returnException = returnException.InnerException;
			}

			return returnException;
		}
		/// <summary>
		/// Uses the same format as the string overload. At every level except Warning, the last
		/// argument is GetSessionInfoMessage's summary instead of the session object.
		/// </summary>
		private void Log(LogEventLevel level, Func<string> message, [CallerMemberName]string method = "")
		{
			switch (level)
			{

				case LogEventLevel.Debug:
					_logger.Debug("{0} - {1} - {2}\n\t{3}", LogMessageCategory.UIDesigner, JsonConvert.SerializeObject(method), message, GetSessionInfoMessage(GetCurrentSession()));
					break;
				case LogEventLevel.Information:
					_logger.Information("{0} - {1} - {2}\n\t{3}", LogMessageCategory.UIDesigner, JsonConvert.SerializeObject(method), message, GetSessionInfoMessage(GetCurrentSession()));
					break;
				case LogEventLevel.Error:
					_logger.Error("{0} - {1} - {2}\n\t{3}", LogMessageCategory.UIDesigner, JsonConvert.SerializeObject(method), message, GetSessionInfoMessage(GetCurrentSession()));
					break;
				case LogEventLevel.Warning:
					_logger.Warning("{0} - {1} - {2}\n\t{3}", LogMessageCategory.UIDesigner, JsonConvert.SerializeObject(method), message, GetCurrentSession());
					break;

				default:
					_logger.Verbose("{0} - {1} - {2}\n\t{3}", LogMessageCategory.UIDesigner, JsonConvert.SerializeObject(method), message, GetSessionInfoMessage(GetCurrentSession()));
					break;
			}
		}
		/// <summary>
		/// The method name is serialized with JsonConvert, so it appears as a quoted string. Each
		/// call goes through GetCurrentSession and, with Debug logging on, can add the connection
		/// to Sessions.
		/// </summary>
		private void Log(LogEventLevel level, string message, [CallerMemberName]string method = "")
		{
			switch (level)
			{

				case LogEventLevel.Debug:
					_logger.Debug("{0} - {1} - {2}\n\t{3}", LogMessageCategory.UIDesigner, JsonConvert.SerializeObject(method), message, GetCurrentSession());
					break;
				case LogEventLevel.Information:
					_logger.Information("{0} - {1} - {2}\n\t{3}", LogMessageCategory.UIDesigner, JsonConvert.SerializeObject(method), message, GetCurrentSession());
					break;
				case LogEventLevel.Error:
					_logger.Error("{0} - {1} - {2}\n\t{3}", LogMessageCategory.UIDesigner, JsonConvert.SerializeObject(method), message, GetCurrentSession());
					break;
				case LogEventLevel.Warning:
					_logger.Warning("{0} - {1} - {2}\n\t{3}", LogMessageCategory.UIDesigner, JsonConvert.SerializeObject(method), message, GetCurrentSession());
					break;

				default:
					_logger.Verbose("{0} - {1} - {2}\n\t{3}", LogMessageCategory.UIDesigner, JsonConvert.SerializeObject(method), message, GetCurrentSession());
					break;
			}
		}
		private void Log(Exception exception, string message, [CallerMemberName]string method = "")
		{

			_logger.Error(exception, "{0} - {1} - {2}\n\t{3}", LogMessageCategory.UIDesigner, JsonConvert.SerializeObject(method), message, GetCurrentSession());
		}
		/// <summary>
		/// Builds session info for the current connection. With Debug logging on, GetOrAdd returns
		/// the stored entry when there is one, so counters and flags persist across calls, and
		/// UserCount becomes the number of tracked connections. With Debug logging off, a fresh
		/// object is returned each time, and anything written to it is discarded.
		/// </summary>
		private SessionLogInfo GetCurrentSession()
		{
			var userName = Utilities.GetContextUser(Context);

			var session = new SessionLogInfo
			{
				ConnectionId = Context.ConnectionId,
				UserName = userName
			};
			if (_logger.IsEnabled(LogEventLevel.Debug))
			{
				session = Sessions.GetOrAdd(Context.ConnectionId, session);
				session.UserCount = Sessions.Count;
			}
			return session;
		}

		/// <summary>
		/// Throws on null; otherwise gives a one-line summary in which Current Connections is
		/// ConnectionCount and Current Users is UserCount.
		/// </summary>
		internal static string GetSessionInfoMessage(SessionLogInfo sessionInfo)
		{
			if (sessionInfo == null)
				throw new ArgumentNullException(nameof(sessionInfo));

			return string.Format(
				CultureInfo.CurrentCulture,
				"Session Details [ UserName: {0} | ProcessName: {1} | ConnectionId: {2}, | New Workflow: {3} | Loaded Workflow: {4} | Loaded from Collab DB: {5} | Loaded from Process DB: {6} | Save Count: {7} | Current Connections: {8} | Current Users: {9} ]",
				sessionInfo.UserName,
				sessionInfo.ProcessName,
				sessionInfo.ConnectionId,
				sessionInfo.NewlyCreatedWorkflow,
				sessionInfo.LoadedWorkflow,
				sessionInfo.LoadFromCollaborationDB,
				sessionInfo.LoadFromProcessDB,
				sessionInfo.SaveCount,
				sessionInfo.ConnectionCount,
				sessionInfo.UserCount);
		}

		internal IRootObject CreateRootObject(string host, string solutionId, string categoryId, string title, string userName, string json, string rootObjectId, bool asynchronousFlatten, Action<Task> onFlattenComplete = null)
		{
			return CreateRootObjectInternal(host, solutionId, categoryId, title, userName, json, rootObjectId, asynchronousFlatten, onFlattenComplete);
		}

		/// <summary>
		/// Needs non-blank JSON and a Guid root id. The parsed JObject gets the id and the
		/// reference path. Title, host and categoryId are copied from the JSON when present;
		/// userName is taken from the JSON, or else set from userName in both places.
		/// rootObject.Json keeps the string as passed in; only newObject, the object that gets
		/// flattened, carries these changes.
		/// </summary>
		internal IRootObject CreateRootObjectInternal(string host, string solutionId, string categoryId, string title, string userName, string json, string rootObjectId, bool asynchronousFlatten, Action<Task> onFlattenComplete = null)
		{
			if (string.IsNullOrWhiteSpace(json)) throw new ArgumentNullException(nameof(json));
			if (string.IsNullOrWhiteSpace(rootObjectId)) throw new ArgumentNullException(nameof(rootObjectId));

			const string rootName = "root";
			var newObject = JsonConvert.DeserializeObject<JObject>(json, _jsonSerializerSettings);
			var id = Guid.Parse(rootObjectId);
			var rootObject = new RootObject
			{
				Json = json,
				Qp = $"{solutionId}\\{id}\\{rootName}"
			};

			newObject.SetId(id);
			rootObject.ObjectId = id.ToString();

			if (!string.IsNullOrEmpty(rootObject.Title))
				newObject["title"] = rootObject.Title;
			else if (newObject["title"] != null)
				rootObject.Title = newObject.GetString("title");

			if (!string.IsNullOrEmpty(rootObject.Host))
				newObject["host"] = rootObject.Host;
			else if (newObject["host"] != null)
				rootObject.Host = newObject.GetString("host");

			if (!string.IsNullOrEmpty(rootObject.CategoryId))
				newObject["categoryId"] = rootObject.CategoryId;
			else if (newObject["categoryId"] != null)
				rootObject.CategoryId = newObject.GetString("categoryId");

			newObject.SetQP(rootObject.Qp);

			if (!string.IsNullOrEmpty(rootObject.Username))
				newObject["userName"] = rootObject.Username;
			else if (newObject["userName"] != null)
				rootObject.Username = newObject.GetString("userName");
			else
			{
				newObject["userName"] = userName;
				rootObject.Username = userName;
			}

			// With asynchronousFlatten set, the root object is returned before its objects are
			// stored, and onFlattenComplete receives the finished task, faulted or not.
			if (asynchronousFlatten)
			{
				var flattenTask = Task.Factory.StartNew(() => { FlattenAndInjectCollabData(rootObject, newObject, id); });
				flattenTask.ContinueWith(task => { onFlattenComplete(flattenTask); });
			}
			else
			{
				FlattenAndInjectCollabData(rootObject, newObject, id);
			}

			return rootObject;
		}

		/// <summary>
		/// Flattens the JSON tree into objects keyed by Guid and replaces the session's stored
		/// objects in one transaction. Deleting first means a re-flatten replaces the objects
		/// instead of merging with them. Below CollabFetchObjectLimit, all objects are added in one
		/// call; at or above it, they are added in the batches that BatchProcessor yields.
		/// </summary>
		internal void FlattenAndInjectCollabData(RootObject rootObject, JObject newObject, Guid id)
		{
			var flattened = new Dictionary<Guid, JObject>();
			_repository.Flatten(rootObject.Qp, newObject, ref flattened, 0, 2);
			if (flattened.Values.Count < _repository.CollabFetchObjectLimit)
			{
				_repository.ExecuteTransaction(repo =>
				{
					_repository.ExecuteDeleteSession(id);
					_repository.ExecuteAddObject(id, flattened.Values);
				});
			}
			else
			{
				var batchObj = new BatchProcessor<JObject>(flattened.Values);
				_repository.ExecuteTransaction(repo =>
				{
					_repository.ExecuteDeleteSession(id);

					foreach (var items in batchObj)
						_repository.ExecuteAddObject(id, items);
				});
			}
		}

		/// <summary>
		/// Rebuilds the root object from every stored object of the session. The root is the object
		/// whose key is the session id, and Unflatten puts the tree back together from the others.
		/// Returns null when the root is not stored. Errors become a HubException carrying the
		/// original exception.
		/// </summary>
		internal IRootObject GetRootObject(string rootObjectId, List<string> objectIds)
		{
			try
			{
				var id = Guid.Parse(rootObjectId);
				var flattened = new Dictionary<Guid, JObject>();
				var objects = _repository.ExecuteFetchObjects(id);

				foreach (var @object in objects)
					flattened.Add(@object.Key, @object.Value);

				if (flattened.TryGetValue(id, out var newObject))
				{
					_repository.Unflatten(flattened, ref newObject);
					newObject.SetId(Guid.Parse(rootObjectId));

					return new RootObject
					{
						Json = JsonConvert.SerializeObject(newObject, _jsonSerializerSettings),
						CategoryId = newObject.GetString("categoryId"),
						Host = newObject.GetString("host"),
						ObjectId = rootObjectId,
						Title = newObject.GetString("title"),
						Username = newObject.GetString("userName"),
						ObjectIds = flattened.Keys.Select(tmp => tmp.ToString()).ToList()
					};
				}
				return null;
			}
			catch (Exception ex)
			{
				Log(ex, "Error getting root object.");
				throw new HubException(ex.Message, ex);
			}
		}

        /// <summary>
        /// Tells the client which asynchronous result a notifyClientFromServer call carries. The
        /// hub sends AsyncFetchComplete, FetchComplete and VerifyDeletedProcessSessionIds.
        /// </summary>
        public enum ServerToClientResultAction
        {
            None,
            AsyncFetchComplete,
            FetchComplete,
            VerifyDeletedProcessSessionIds
        }
    }
}
