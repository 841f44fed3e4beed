namespace SourceCode.Deployment.Management
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel.Design;
	using System.Diagnostics.CodeAnalysis;
	using System.Diagnostics.Eventing.Reader;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Security;
	using System.Security.Principal;
	using System.Threading;
	using SourceCode.Collections.Concurrent;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;
	using SourceCode.ComponentModel.Services;
	using SourceCode.Deployment.Management.Properties;
	using SourceCode.Hosting.Server.Interfaces;
	using SourceCode.Security.AccessControl;
	using SourceCode.Security.OAuth.Common;

	public abstract class Session : IModelContainer, IServiceProvider, IQueryContext, IDisposable, IChangesetEvents, IDeployOptions, ISupportDefinition, ISupportVersioning, IModelPropertyChangeEvents, ISession
	{
		#region Data

		/// <summary>
		/// Adds the observer to the list when created and removes it on Dispose. Disposing twice
		/// does nothing more, because of the Contains check.
		/// </summary>
		private class ObserverSession<T> : IDisposable
		{
			private IList<SourceCode.IObserver<T>> _containedlist;
			private SourceCode.IObserver<T> _observer;

			internal ObserverSession(IList<SourceCode.IObserver<T>> list, SourceCode.IObserver<T> observer)
			{
				this._containedlist = list;
				this._observer = observer;

				this._containedlist.Add(this._observer);
			}

			public void Dispose()
			{
				if (this._containedlist.Contains(this._observer))
				{
					this._containedlist.Remove(this._observer);
				}
			}
		}

		protected class ServerQueryContext : IQueryContext
		{
			private Session _session;

			public ServerQueryContext(Session session)
			{
				this._session = session;
			}

			public GetItemResult GetItem(GetItemOptions options)
			{
				return this._session.OnRemoteGetItem(options);
			}

			public FindItemsResult FindItems(QueryItemOptions options)
			{
				return this._session.OnRemoteFindItem(options);
			}
		}

		public event EventHandler OptionChangedEvent;

		public readonly object SessionSync = new object();
		public readonly object ComparisonSync = new object();
		public readonly object ValidationSync = new object();
		public readonly object DeploymentSync = new object();
		public readonly object ModelSync = new object();

		protected ConcurrentQueue<SyncRequest> _outgoingQueue;

		/// <summary>
		/// When <c>false</c> indicates the transport thread should stop.
		/// </summary>
		protected volatile bool _active;

		/// <summary>
		/// The thread handling the I/O with the remote computer.
		/// </summary>
		protected Thread _processSendThread;

		/// <summary>
		/// The threads <see cref="ConcurrentQueue{T}"/> object when empty.
		/// </summary>
		protected AutoResetEvent _sendWaitHandle;

		protected volatile bool _disconnecting;

		protected volatile bool _cancelling;

		private volatile APIComparisonResults _comparisonResults;
		private volatile APIDeploymentResults _deploymentResults;
		private volatile APIValidationResults _validationResults;
		private volatile bool _deploymentInProgress = false;
		private volatile bool _comparisonInProgress = false;
		private volatile bool _validationInProgress = false;
		private volatile bool _packagingInProgress = false;

		/// <summary>
		/// Contains the state after applying a changeset, used for comparison and deployment when not deploying the design/development model.
		/// </summary>
		private IModel _model;

		/// <summary>
		/// Contains the state of the server model, used for validation.
		/// </summary>
		private IModel _externalModel;
		private IServiceProvider _parentServiceProvider;
		private IServiceProvider _serviceProvider;
		private bool _isRequestingService = false;
		private String _name;
		private IList<SourceCode.IObserver<ComparisonResult>> _comparisonObservers;
		private IList<SourceCode.IObserver<DeploymentResult>> _deploymentObservers;
		private IList<SourceCode.IObserver<ValidationResult>> _validationObservers;
		private Dictionary<String, Object> _options;
		private ServerQueryContext _serverQueryContext;
		private CachedQueryContext _builtInTypes;

		/// <summary>
		/// If the package stream is signed, this will be True.
		/// This tells Management to allow System.* IProcess
		/// to be deployed.
		/// </summary>
		private bool _deployAsSystem;

		#endregion

		#region Construction

		protected Session(IServiceProvider provider, String name, FQName owner)
		{
			if (provider == null)
			{
				throw new ArgumentNullException("manager");
			}

			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}

			this._parentServiceProvider = provider;
			this._serviceProvider = new ServiceContainer(this._parentServiceProvider);
			this._name = name;
			this.SessionOwner = owner;
			this._active = true;
			this._comparisonObservers = new List<SourceCode.IObserver<ComparisonResult>>();
			this._deploymentObservers = new List<SourceCode.IObserver<DeploymentResult>>();
			this._validationObservers = new List<SourceCode.IObserver<ValidationResult>>();
			this._options = new Dictionary<String, Object>();
			this._outgoingQueue = new ConcurrentQueue<SyncRequest>();

			// The send thread is a background thread, so it does not keep the process alive. It
			// starts inside the constructor, so the queue and the wait handle must exist before
			// Start is called.
			this._processSendThread = new Thread(ProcessOutgoingQueue);
			this._processSendThread.Name = "DeploymentSession Send";
			this._processSendThread.Priority = ThreadPriority.AboveNormal;
			this._processSendThread.IsBackground = true;
			this._sendWaitHandle = new AutoResetEvent(false);

			this._deploymentResults = new APIDeploymentResults(this);
			this._validationResults = new APIValidationResults(this);
			this._comparisonResults = new APIComparisonResults(this);

			this._processSendThread.Start();

			_deployAsSystem = false;
			_serverQueryContext = new ServerQueryContext(this);
			// The cached query context sits in front of the server query context with a permanent
			// cache. Items fetched through OnGetItem and OnFindItems are kept for the whole life
			// of the session.
			_builtInTypes = new CachedQueryContext("builtInTypes", CacheOptions.Permanent, _serverQueryContext);
		}

		#endregion

		#region Properties

		protected bool HasDeploymentObservers
		{
			get { return this._deploymentObservers.Count > 0; }
		}

		protected bool HasValidationObservers
		{
			get { return this._validationObservers.Count > 0; }
		}

		protected bool HasComparisonObservers
		{
			get { return this._comparisonObservers.Count > 0; }
		}

		protected bool Disposed { get; private set; }
		public IServiceProvider ServiceProvider
		{
			get
			{
				return _serviceProvider;
			}
			set
			{
				_serviceProvider = value;
			}
		}

		public string Name
		{
			get { return _name; }
		}

		public FQName SessionOwner { get; protected set; }

		public IModel Model
		{
			get
			{
				lock (ModelSync)
				{
					return _model;
				}
			}
			// Order matters. The old model is detached and disposed first, then all stored
			// comparison, deployment and validation results are cleared, then the new model is
			// attached. This way no results from the old model survive, and no events from the old
			// model reach this session. Each lock is taken on its own, never nested.
			protected set
			{
				lock (ModelSync)
				{
					if (_model != null)
					{
						IChangesetManagerService changesetManager = _model.GetService<IChangesetManagerService>();

						SystemExtensions.ExecuteIfNotNull(changesetManager, x => x.Unsubscribe(this));

						_model.Members.CollectionChanging -= OnModelMembersChanging;
						_model.ModelProperties.Unsubscribe(this);
						_model.Dispose();
					}
				}

				lock (ComparisonSync)
				{
					if (_comparisonResults != null)
					{
						_comparisonResults.ClearItemsDirect();
					}
				}

				lock (DeploymentSync)
				{
					if (_deploymentResults != null)
					{
						_deploymentResults.ClearItemsDirect();
					}
				}

				lock (ValidationSync)
				{
					if (_validationResults != null)
					{
						_validationResults.ClearItemsDirect();
					}
				}

				lock (ModelSync)
				{
					_model = value;

					if (_model != null)
					{
						// With the ExcludeAll option set, every process package type in the new
						// model is marked excluded. Types already excluded are skipped.
						if (ExcludeAll)
						{
							foreach (ComplexType item in _model.Members.OfType<ComplexType>()
								.Where(x => x.Flags.Contains(ComplexTypeFlags.ProcessPackage) && !x.Exclude))
							{
								item.Exclude = true;
							}
						}

						// Unlike the detach step, attaching requires a changeset manager service.
						// A model without one fails here.
						_model.GetRequiredService<IChangesetManagerService>().Subscribe(this);
						_model.Members.CollectionChanging += OnModelMembersChanging;
						_model.ModelProperties.Subscribe(this);
					}
				}
			}
		}

		public IModel ExternalModel
		{
			get { return _externalModel; }
			protected set
			{
				// The external model gets the same detach, dispose and attach steps as Model. It
				// takes no lock and leaves the stored results untouched.
				if (_externalModel != null)
				{
					IChangesetManagerService changesetManager = _externalModel.GetService<IChangesetManagerService>();

					SystemExtensions.ExecuteIfNotNull(changesetManager, x => x.Unsubscribe(this));

					_externalModel.Members.CollectionChanging -= OnModelMembersChanging;
					_externalModel.ModelProperties.Unsubscribe(this);
					_externalModel.Dispose();
				}

				_externalModel = value;

				if (_externalModel != null)
				{
					_externalModel.GetRequiredService<IChangesetManagerService>().Subscribe(this);
					_externalModel.Members.CollectionChanging += OnModelMembersChanging;
					_externalModel.ModelProperties.Subscribe(this);
				}
			}
		}
		//#Bug 68064, Getting the Cached QueryContext of the session so we have all the items from the server created on a 
		// changeset that has not been deployed yet
		protected CachedQueryContext CachedQueryContext
		{
			get { return _builtInTypes; }
		}
		#endregion

		#region Internal
		/// <summary>
		/// Sets the system-deploy flag only when the stored signature verifies; the flag is reset
		/// to false first, so an unsigned package clears a previous true. The stream must be
		/// seekable. Its position is restored afterwards, so a caller can keep reading from where
		/// it was.
		/// </summary>
		internal void ValidatePackageStream(Stream packageStream)
		{
			// We should check to ensure the package is signed and can be deployed as a system package (IProcess)
			// We need to record this package is signed as a potential flag to tell the management service that it is allowed to deploy IProcesses in the (System.*) namespace
			var original = packageStream.Position;
			packageStream.Seek(0, SeekOrigin.Begin);
			_deployAsSystem = false;
			if (PackageManagerService.VerifyStoredSignature(packageStream))
			{
				_deployAsSystem = true;
			}
			packageStream.Seek(original, SeekOrigin.Begin);
		}
		#endregion

		#region Methods

		#region IModelContainer
		/// <summary>
		/// Keeps the stored results in step with the model. Removing or replacing an item drops the
		/// validation and comparison entries that name it as source or source owner. A reset drops
		/// them all, and a move changes nothing.
		/// </summary>
		private void OnModelMembersChanging(Object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
			case NotifyCollectionChangedAction.Remove:
			case NotifyCollectionChangedAction.Replace:

				lock (ValidationSync)
				{
					for (int i = 0; i < e.OldItems.Count; i++)
					{
						TypedItemBase oldItem = (TypedItemBase)e.OldItems[i];

						// Find and remove all validation entries that exist for the item being removed.
						foreach (ValidationResult result in ValidationResults.Where(x => x.Source.Id == oldItem.Id || (x.SourceOwner != null && x.SourceOwner.Id == oldItem.Id)).ToList())
						{
							ValidationResults.Remove(result);
						}

						// Find and remove all comparison entries that exist for the item being removed.
						foreach (ComparisonResult result in ComparisonResults.Where(x => x.Source.Id == oldItem.Id || (x.SourceOwner != null && x.SourceOwner.Id == oldItem.Id)).ToList())
						{
							ComparisonResults.Remove(result);
						}
					}
				}

				// Falls through to the Move case, which only returns.
				goto case NotifyCollectionChangedAction.Move;
			case NotifyCollectionChangedAction.Reset:

				lock (ValidationSync)
				{
					// Clear all comparison and validation results.
					((APIValidationResults)ValidationResults).ClearItemsDirect();
					((APIComparisonResults)ComparisonResults).ClearItemsDirect();
				}

				goto case NotifyCollectionChangedAction.Move;
			case NotifyCollectionChangedAction.Move:

				// Currently ignored.
				return;
			}
		}
		#endregion

		#region Options
		public bool HaltOnError
		{
			get
			{
				return this.GetOption<bool>("HaltOnError", false);
			}
		}

		public bool NoAnalyze
		{
			get
			{
				return this.GetOption<bool>("NoAnalyze", false);
			}
		}

		public bool ExcludeAll
		{
			get
			{
				return this.GetOption<bool>("ExcludeAll", false);
			}
		}

		public bool AutoAnalyze
		{
			get
			{
				return this.GetOption<bool>("AutoAnalyze", false);
			}
		}

		/// <summary>
		/// Neither the name nor the value may be null. The change event fires only when a key is
		/// added or its value changes by Equals. For example, setting "HaltOnError" to true twice
		/// raises the event once.
		/// </summary>
		public void SetOption(String setting, Object value)
		{
			if (setting == null)
			{
				throw new ArgumentNullException("setting");
			}

			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			if (!this._options.ContainsKey(setting))
			{
				this._options.Add(setting, value);
				this.OnOptionChanged(setting, value);
				return;
			}

			if (!this._options[setting].Equals(value))
			{
				this._options[setting] = value;
				this.OnOptionChanged(setting, value);
			}
		}

		protected virtual void OnOptionChanged(string setting, object value)
		{
			if (this.OptionChangedEvent != null)
			{
				this.OptionChangedEvent(this, new SessionOptionChangedEventArgs(setting));
			}
		}

		public object GetOption(String setting)
		{
			if (this._options.ContainsKey(setting))
			{
				return this._options[setting];
			}

			return null;
		}

		/// <summary>
		/// Falls back to defaultValue when the key is missing or the stored value cannot be turned
		/// into T. An IConvertible value is converted with the invariant culture; for example, the
		/// string "true" read as bool gives true. That conversion can throw if the text does not
		/// parse.
		/// </summary>
		public T GetOption<T>(String setting, T defaultValue = default(T))
		{
			object result = null;

			if (this._options.TryGetValue(setting, out result))
			{
				// If null, the entry exists within the dictionary but the value is nothing returned default.
				if (result == null)
				{
					return defaultValue;
				}

				if (result is T)
				{
					return (T)result;
				}

				IConvertible convertible = result as IConvertible;

				if (convertible != null)
				{
					return ((T)(convertible.ToType(typeof(T), CultureInfo.InvariantCulture)));
				}

				// If the type is string and the conversion fails, typecast the value as an ordinary string...
				if (typeof(T) == typeof(String))
				{
					return (((T)(System.Object)(result.ToString())));
				}

				// Can't do anything else.
				return defaultValue;
			}

			// No match found, return default.
			return defaultValue;
		}
		#endregion

		#region ISession
		public IComparisonResults ComparisonResults
		{
			get
			{
				lock (ComparisonSync)
				{
					return _comparisonResults;
				}
			}
			// Adds the given results to the existing set rather than replacing it. Null is not
			// accepted, because value.ToList() would fail.
			protected set
			{
				lock (ComparisonSync)
				{
					foreach (ComparisonResult item in value.ToList())
					{
						_comparisonResults.AddDirect(item);
					}
				}
			}
		}

		/// <summary>
		/// Drops a comparison result from the session's results.
		/// </summary>
		public void RemoveConflict(ComparisonResult result)
		{
			lock (ComparisonSync)
			{
				_comparisonResults.RemoveDirect(result);
			}
		}

		public IValidationResults ValidationResults
		{
			get
			{
				lock (ValidationSync)
				{
					return _validationResults;
				}
			}
			protected set
			{
				lock (ValidationSync)
				{
					foreach (ValidationResult item in value.ToList())
					{
						_validationResults.AddDirect(item);
					}
				}
			}
		}

		public IDeploymentResults DeploymentResults
		{
			get
			{
				lock (DeploymentSync)
				{
					return _deploymentResults;
				}
			}
			// Results are matched by SourceId. A result whose SourceId is already present replaces
			// the first stored result with that id; otherwise it is added.
			protected set
			{
				lock (DeploymentSync)
				{
					foreach (DeploymentResult dr in value.ToList())
					{
						IEnumerable<DeploymentResult> existing = _deploymentResults.Where(x => x.SourceId == dr.SourceId);

						if (existing.Any())
						{
							_deploymentResults.RemoveDirect(existing.First());
							_deploymentResults.AddDirect(dr);
						}
						else
						{
							_deploymentResults.AddDirect(dr);
						}
					}
				}
			}
		}

		public bool ValidationInProgress
		{
			get { return this._validationInProgress; }
			protected set { this._validationInProgress = value; }
		}

		public bool ComparisonInProgress
		{
			get { return this._comparisonInProgress; }
			protected set { this._comparisonInProgress = value; }
		}

		public bool DeploymentInProgress
		{
			get { return this._deploymentInProgress; }
			protected set { this._deploymentInProgress = value; }
		}

		public bool PackagingInProgress
		{
			get { return this._packagingInProgress; }
			protected set { this._packagingInProgress = value; }
		}

		/// <summary>
		/// Called between deployments to synchronise the data such as MemberIds.
		/// </summary>
		public virtual void SynchroniseDeployment()
		{
		}
		#endregion

		#region IDisposable
		/// <summary>
		/// Cleanup runs only once; later calls return at once. Pending requests are drained before
		/// anything is released, so the send thread never runs a request against fields that are
		/// already null.
		/// </summary>
		protected virtual void Dispose(Boolean disposing)
		{
			if (this.Disposed)
			{
				return;
			}

			this.Disposed = true;

			// Ensure processing is stopped before any thread conflicts.
			this._cancelling = true;
			this.Synchronize();
			this._cancelling = false;

			if (disposing)
			{
				// _active goes false before the handle is set, so the woken send thread sees it
				// and leaves its loop.
				this._active = false;

				if (this._sendWaitHandle != null)
				{
					// Set before Close so a thread blocked in WaitOne is released rather than left
					// waiting on a closed handle.
					this._sendWaitHandle.Set();
					this._sendWaitHandle.Close();
				}

				if (this._comparisonObservers != null)
				{
					this._comparisonObservers.Clear();
				}

				if (this._deploymentObservers != null)
				{
					this._deploymentObservers.Clear();
				}

				if (this._validationObservers != null)
				{
					this._validationObservers.Clear();
				}

				if (_model != null)
				{
					_model.Dispose();
				}
			}

			// These references are cleared whether or not disposing is true. Members that read
			// them, such as the Has*Observers properties or the Notify methods, must not be used
			// after disposal.
			this._deploymentResults = null;
			this._comparisonResults = null;
			this._validationResults = null;
			this._deploymentObservers = null;
			this._processSendThread = null;
			this._sendWaitHandle = null;
			ServiceProvider = null;

			this._comparisonObservers = null;
			this._validationObservers = null;

			this._serviceProvider = null;
			this._parentServiceProvider = null;
			this._outgoingQueue = null;
			this._options = null;
			this._serverQueryContext = null;
			this.SessionOwner = null;
			this._builtInTypes = null;
			this._name = null;
			this._model = null;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		#region IChangesetEvents
		public virtual void OnCommitChangeChangeset(IChangesetManagerService service, IModelChangeset changeset)
		{
		}

		public virtual void OnRevertChangeChangeset(IChangesetManagerService service, IModelChangeset changeset)
		{
		}

		void IChangesetEvents.CommitChangeset(IChangesetManagerService service, IModelChangeset changeset)
		{
			OnCommitChangeChangeset(service, changeset);
		}

		void IChangesetEvents.RevertChangeset(IChangesetManagerService service, IModelChangeset changeset)
		{
			OnRevertChangeChangeset(service, changeset);
		}
		#endregion

		#region IModelPropertyChangeEvents
		internal virtual void OnModelPropertyAdded(string key, string value)
		{
		}

		internal virtual void OnModelPropertyRemoved(string key)
		{
		}

		internal virtual void OnModelPropertySet(string key, string value)
		{
		}

		void IModelPropertyChangeEvents.ModelPropertyAdded(string key, string value)
		{
			OnModelPropertyAdded(key, value);
		}

		void IModelPropertyChangeEvents.ModelPropertyRemoved(string key)
		{
			OnModelPropertyRemoved(key);
		}

		void IModelPropertyChangeEvents.ModelPropertySet(string key, string value)
		{
			OnModelPropertySet(key, value);
		}
		#endregion

		bool IDeployOptions.DeployAsSystem
		{
			get { return this._deployAsSystem; }
		}

		/// <summary>
		/// Only one thread reads the queue and it is first-in first-out. So once this checkpoint
		/// has run, every request queued before it has also been processed.
		/// </summary>
		public void Synchronize()
		{
			// This method wont return until the thread has
			// process all the preceeding requests.

			var message = new CheckpointRequest();
			BeginInstruction(message);
			EndInstruction(message);
		}
		protected void BeginInstruction(SyncRequest request)
		{
			Enqueue(request);
		}

		/// <summary>
		/// Blocks the calling thread until the request has been executed by the send thread, then
		/// rethrows any exception the request recorded. A request not yet queued is queued first,
		/// so this can be called without a matching BeginInstruction. A null request is rejected
		/// with InvalidOperationException.
		/// </summary>
		protected void EndInstruction(SyncRequest request)
		{
			if (request == null)
			{
				throw new InvalidOperationException();
			}

			if (!request.Enqueued)
			{
				BeginInstruction(request);
			}

			// Completed or cancelled requests are not waited on, so calling EndInstruction on a
			// finished request returns at once.
			if (!request.IsCompleted && !request.Cancelled)
			{
				request.AsyncWaitHandle.WaitOne();
			}

			if (request.LastException != null)
			{
				throw request.LastException;
			}
		}

		/// <summary>
		/// While a cancel is in progress, only checkpoint requests are accepted, so Dispose can
		/// still drain the queue through Synchronize. The Enqueued flag keeps a request from being
		/// queued twice when BeginInstruction and EndInstruction are both called.
		/// </summary>
		protected void Enqueue(SyncRequest item)
		{
			if (this._cancelling && !(item is CheckpointRequest))
			{
				throw new InvalidOperationException(Resources.QueueNotAvailable);
			}

			if (item.Enqueued == false)
			{
				this._outgoingQueue.Enqueue(item);
				item.Enqueued = true;
				// Wakes the send thread if it is waiting on an empty queue.
				this._sendWaitHandle.Set();
			}
		}

		/// <summary>
		/// Runs on the background send thread and executes queued requests one at a time, in order.
		/// A request's exception is stored on the request and the loop keeps going, so one failing
		/// request does not stop the thread; the caller sees the error when it rethrows it in
		/// EndInstruction. The loop ends once _active is false; while a cancel is under way it keeps
		/// waiting, so a checkpoint queued during the cancel is still processed.
		/// </summary>
		private void ProcessOutgoingQueue()
		{
			SyncRequest request = null;
			TimeSpan heartBeatPeriod = TimeSpan.Zero;
			Exception error = null;

			while (this._active)
			{
				try
				{
					// The one-minute wait is a heartbeat. Even if no signal arrives, the thread
					// wakes to re-check _active and _cancelling.
					heartBeatPeriod = new TimeSpan(0, 0, 1, 0);

					if (this._outgoingQueue.TryDequeue(out request))
					{
						request.Complete(this);

						// Rethrowing here routes the error to the catch below, which attaches it
						// to the request that caused it.
						if (request.LastException != null)
						{
							throw request.LastException;
						}
					}
					else if ((this._active == true) || (this._cancelling == true))
					{
						// The AutoResetEvent is set by Enqueue and by Dispose. Either one wakes
						// this wait early. The wait goes on during a cancel, so a checkpoint
						// queued by the cancelling thread is still run.
						this._sendWaitHandle.WaitOne(heartBeatPeriod);
					}
				}
				catch (Exception e)
				{
					// The exception is recorded on the request and not rethrown, so the thread
					// stays alive for later requests.
					error = e;

					if (request != null)
					{
						request.LastException = error;
					}
				}
			}
		}
		#endregion

		#region IServiceProvider members
		/// <summary>
		/// The model, the session itself, deploy options and the query context are answered
		/// directly. Everything else goes to the local service container, then to the parent
		/// provider.
		/// </summary>
		public virtual Object GetService(Type serviceType)
		{
			if (typeof(IModel) == serviceType)
			{
				return this.Model;
			}

			if (typeof(Session) == serviceType)
			{
				return this;
			}

			if (typeof(IDeployOptions) == serviceType)
			{
				return this;
			}

			if (typeof(IQueryContext) == serviceType)
			{
				return this;
			}

			// The flag blocks re-entry. If the container's lookup calls back into this method, the
			// call skips the container and goes straight to the parent instead of looping.
			if (_serviceProvider != null && !_isRequestingService)
			{
				try
				{
					_isRequestingService = true;
					Object obj = _serviceProvider.GetService(serviceType);

					if (obj != null)
					{
						return (obj);
					}
				}
				finally
				{
					_isRequestingService = false;
				}
			}

			if (_parentServiceProvider != null)
			{
				return _parentServiceProvider.GetService(serviceType);
			}

			return null;
		}
		#endregion

		#region IObservable members
		public IDisposable Subscribe(SourceCode.IObserver<ComparisonResult> observer)
		{
			return new ObserverSession<ComparisonResult>(this._comparisonObservers, observer);
		}

		public IDisposable Subscribe(SourceCode.IObserver<DeploymentResult> observer)
		{
			return new ObserverSession<DeploymentResult>(this._deploymentObservers, observer);
		}

		public IDisposable Subscribe(SourceCode.IObserver<ValidationResult> observer)
		{
			return new ObserverSession<ValidationResult>(this._validationObservers, observer);
		}
		#endregion

		#region IObserver friended members
		public virtual void BeginUpload(Int32 totalItemCount, Int32 processedItemCount)
		{
		}

		public virtual void EndUpload()
		{
		}

		public virtual void EndUpload(Exception e)
		{
		}
		#endregion

		#region Observers

		/// <summary>
		/// The result is stored before observers are told, so an observer reading DeploymentResults
		/// inside OnNext already sees it.
		/// </summary>
		internal void NotifyObserversOnNextResult(DeploymentResult deploymentResult)
		{
			lock (DeploymentSync)
			{
				_deploymentResults.AddDirect(deploymentResult);
			}

			lock (this._deploymentObservers)
			{
				// Walking backwards keeps the remaining indexes valid if an observer removes
				// itself from the list during the callback.
				for (var i = _deploymentObservers.Count - 1; i >= 0; i--)
				{
					_deploymentObservers[i].OnNext(deploymentResult);
				}
			}
		}

		internal void NotifyObserversOnNextResult(ComparisonResult comparisonResult)
		{
			lock (ComparisonSync)
			{
				_comparisonResults.AddDirect(comparisonResult);
			}

			lock (this._comparisonObservers)
			{
				for (var i = _comparisonObservers.Count - 1; i >= 0; i--)
				{
					_comparisonObservers[i].OnNext(comparisonResult);
				}
			}
		}

		internal void NotifyObserversOnNextResult(ValidationResult validationResult)
		{
			lock (ValidationSync)
			{
				_validationResults.AddDirect(validationResult);
			}

			lock (this._validationObservers)
			{
				for (var i = _validationObservers.Count - 1; i >= 0; i--)
				{
					_validationObservers[i].OnNext(validationResult);
				}
			}
		}

		/// <summary>
		/// The in-progress flag is cleared before OnCompleted is called, so observers see the
		/// deployment as finished.
		/// </summary>
		internal void NotifyDeploymentCompleted()
		{
			DeploymentInProgress = false;

			lock (_deploymentObservers)
			{
				for (var i = _deploymentObservers.Count - 1; i >= 0; i--)
				{
					_deploymentObservers[i].OnCompleted();
				}
			}
		}

		/// <summary>
		/// Unlike deployment and validation, this does not reset ComparisonInProgress.
		/// </summary>
		internal void NotifyComparisonCompleted()
		{
			lock (_comparisonObservers)
			{
				for (var i = _comparisonObservers.Count - 1; i >= 0; i--)
				{
					_comparisonObservers[i].OnCompleted();
				}
			}
		}

		internal void NotifyValidationCompleted()
		{
			ValidationInProgress = false;

			lock (_validationObservers)
			{
				for (var i = _validationObservers.Count - 1; i >= 0; i--)
				{
					_validationObservers[i].OnCompleted();
				}
			}
		}

		internal void NotifyObserversOnDeploymentError(Exception ex)
		{
			lock (this._deploymentObservers)
			{
				for (var i = _deploymentObservers.Count - 1; i >= 0; i--)
				{
					_deploymentObservers[i].OnError(ex);
				}
			}
		}

		internal void NotifyObserversOnComparisonError(Exception ex)
		{
			lock (this._comparisonObservers)
			{
				for (var i = _comparisonObservers.Count - 1; i >= 0; i--)
				{
					_comparisonObservers[i].OnError(ex);
				}
			}
		}

		internal void NotifyObserversOnValidationError(Exception ex)
		{
			lock (this._validationObservers)
			{
				for (var i = _validationObservers.Count - 1; i >= 0; i--)
				{
					_validationObservers[i].OnError(ex);
				}
			}
		}
		#endregion

		#region IQueryContext
		/// <summary>
		/// Returns an empty result rather than null when the cache has no item, so callers can
		/// always read .Result.
		/// </summary>
		protected virtual GetItemResult OnGetItem(GetItemOptions options)
		{
			if (options == null)
			{
				throw new ArgumentNullException("options");
			}

			GetItemResult result = _builtInTypes.GetItem(options);
			if (result != null && result.Result != null)
			{
				return result;
			}

			return new GetItemResult();
		}

		private FindItemsResult OnFindItems(QueryItemOptions options)
		{
			if (options == null)
			{
				throw new ArgumentNullException("options");
			}

			return _builtInTypes.FindItems(options);
		}

		GetItemResult IQueryContext.GetItem(GetItemOptions options)
		{
			return OnGetItem(options);
		}

		FindItemsResult IQueryContext.FindItems(QueryItemOptions options)
		{
			return OnFindItems(options);
		}
		#endregion

		#region Abstract Methods

		/// <summary>
		/// This method loads a SourceCode.Deployment package and
		/// opens a session ready for deployment.
		/// </summary>
		/// <param name="packageStream">The stream to read the package from.</param>
		/// <param name="resourceId">The loader id that hosts resource strings the package has selected.</param>
		public abstract SessionLoadSideEffects Load(Stream packageStream, Int32? resourceId = default(Int32?));

		/// <summary>
		/// Submits changeset information to the service, performs automatic state resolution.
		/// </summary>
		/// <param name="state">Changeset state to send.</param>
		/// <returns>An indication of whether conflicts occurred and what manual intervention may be required.</returns>
		public abstract SyncState Send(SyncState state);

		/// <summary>
		/// Resolves a comparison result, releasing it from the conflicts set.
		/// </summary>
		/// <param name="result">The comparison result to resolve.</param>
		public abstract void ResolveConflict(ComparisonResult result);

		/// <summary>
		/// Excludes a comparison result, releasing it from the conflicts set.
		/// </summary>
		/// <param name="result">The comparison result to exclude.</param>
		public abstract void ExcludeConflict(ComparisonResult result);

		/// <summary>
		/// Resets a comparison result, forcing a new conflict.
		/// </summary>
		/// <param name="result">The comparison result to discard.</param>
		public abstract void ResetConflict(ComparisonResult result);

		/// <summary>
		/// Excludes all items in the validation results object.
		/// </summary>
		/// <param name="results">The results object to exclude.</param>
		public abstract void ExcludeValidationResults(IValidationResults results);

		/// <summary>
		/// Clears entire pending conflicts list.
		/// </summary>
		public abstract void ClearAllConflicts();

		/// <summary>
		/// Clears all validation results in the session.
		/// </summary>
		public abstract void ClearAllValidationResults();

		/// <summary>
		/// Remove all conflicts related to a particular item ID.
		/// </summary>
		/// <param name="itemId"></param>
		public abstract void RemoveRelatedConflicts(UInt32 itemId);

		/// <summary>
		/// Perfroms the actual deployment action which uses
		/// the serialized description to install on the remote
		/// server.
		/// </summary>
		public abstract void Deploy();

		/// <summary>
		/// Performs the actual deployment action which uses
		/// the serialized description to deploy on the remote server.
		/// </summary>
		public abstract void BeginDeploy();

		/// <summary>
		/// Waits for the deployment to complete and leaves
		/// the remote end in a clean state, ready for more
		/// operations or shutdown.
		/// </summary>
		public abstract void EndDeploy();

		/// <summary>
		/// Stops a current deployment action.
		/// </summary>
		public abstract void CancelDeploy();

		/// <summary>
		/// Stops a current comparison action.
		/// </summary>
		public abstract void CancelCompare();

		/// <summary>
		/// Stops a current validation action.
		/// </summary>
		public abstract void CancelValidate();

		/// <summary>
		/// Performs.the actual comparison action which uses
		/// the serialized description to compare on the remote
		/// server.
		/// </summary>
		/// <param name="item">The item to compare with current state.</param>
		/// <returns>An array of comparison results, describing the differences.</returns>
		public abstract ComparisonResult Compare(ITypedItem item);

		/// <summary>
		/// Returns the results that detail the status of performing the validation actions.
		/// </summary>
		/// <param name="item">The item to validate.</param>
		/// <returns>The results that detail the status of performing the validation action.</returns>
		public abstract IValidationResults Validate(ITypedItem item);

		/// <summary>
		/// Creates a deployment plan which will include all the current changesets.
		/// </summary>
		/// <param name="sessionName">The name/unique id for the plan.</param>
		/// <returns>The plan object.</returns>
		public abstract DeploymentPlan CreateDeploymentPlan(String sessionName);

		protected abstract Stream OnGetItemDefinition(MemberRefBase memberRef);

		protected abstract ItemVersions OnGetItemVersions(MemberRefBase memberRef);

		protected abstract IEnumerable<ComplexType> OnGetBaseTypes();

		protected abstract bool OnDiscoverItems(PackageItemOptions options, out IEnumerable<ComplexType> items);

		protected abstract void OnExpireItemCache(TypedItemRefBase item);

		protected abstract void OnClearCache();

		public abstract void BeginPackageItems(PackageItemOptions options);

		public abstract PackageItemResult EndPackageItems();

		public abstract void CancelPackageItems();

		protected abstract GetItemResult OnRemoteGetItem(GetItemOptions options);

		protected abstract FindItemsResult OnRemoteFindItem(QueryItemOptions options);

		protected abstract IValidationResults OnGetReferenceInfo(QueryValidationOptions options);

		public abstract Version GetHostVersion();

		public abstract IEnumerable<TypeRef> GetSPSitesForMapping(String serverURL, string rootWebURL);
		#endregion

		#region ISupportDefinition Members
		public GetItemResult GetItem(GetItemOptions options)
		{
			return OnGetItem(options);
		}

		public FindItemsResult FindItems(QueryItemOptions options)
		{
			return OnFindItems(options);
		}

		public Stream GetItemDefinition(MemberRefBase memberRef)
		{
			return OnGetItemDefinition(memberRef);
		}

		public ItemVersions GetItemVersions(MemberRefBase memberRef)
		{
			return OnGetItemVersions(memberRef);
		}

		public IEnumerable<ComplexType> GetBaseTypes()
		{
			return OnGetBaseTypes();
		}

		public bool DiscoverItems(PackageItemOptions options, out IEnumerable<ComplexType> items)
		{
			return OnDiscoverItems(options, out items);
		}

		/// <summary>
		/// A reference is taken from a referable item, or from the item itself when it is already a
		/// reference. For any other item, null is passed on.
		/// </summary>
		public void ExpireItemCache(ITypedItem item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			TypedItemRefBase reference = null;

			if (item is IReferableItem)
			{
				reference = ((IReferableItem)item).GetReference();
			}
			else if (item is TypedItemRefBase)
			{
				reference = (TypedItemRefBase)item;
			}

			OnExpireItemCache(reference);
		}

		public void ClearCache()
		{
			OnClearCache();
		}
		#endregion

		#region Helper methods
		/// <summary>
		/// Runs packaging on the calling thread by starting it and waiting for the result right
		/// away.
		/// </summary>
		public PackageItemResult PackageItems(PackageItemOptions options)
		{
			BeginPackageItems(options);

			return EndPackageItems();
		}

		/// <summary>
		/// modelNextId is not used here, and items is always empty in this base version.
		/// </summary>
		internal virtual PackageItemResult EndPackageItems(uint modelNextId, out IEnumerable<ComplexType> items)
		{
			items = Enumerable.Empty<ComplexType>();
			return EndPackageItems();
		}

		/// <summary>
		/// Copies the stored definition into the item's definition stream. Nothing is written if
		/// the item has no definition, and nothing is copied if no source is found.
		/// </summary>
		private void AddDefinitionForItem(ComplexType ct)
		{
			if (ct.Definition != null)
			{
				using (var dst = ct.Definition.OpenWrite())
				{
					var src = GetItemDefinition(ct.GetReference());

					if (src != null)
					{
						src.CopyTo(dst);
					}
				}
			}
		}

		/// <summary>
		/// Items are matched to the model by name and namespace. New items are added together with
		/// their definition. An existing category is replaced only when it differs. For any other
		/// existing item, only the DeployAsSystem flag is taken from the incoming item.
		/// </summary>
		protected void AddItemsToModel(IEnumerable<ComplexType> itemsToPackage)
		{
			// Inside a host server context, items that have a parent are cloned, so the model gets
			// its own copy rather than the original.
			var items = HostServerContext.Current == null
				? itemsToPackage
				: itemsToPackage.Select(ct => ct.ParentItem == null ? ct : ct.CreateClone());
			foreach (var ct in items)
			{
				var match = Model.GetModelItemsByName<ComplexType>(ct.Name, ct.Namespace).FirstOrDefault();
				if (match == null)
				{
					Model.Members.Add(ct);
					AddDefinitionForItem(ct);
					continue;
				}

				if (ct.IsInheritedFrom("Category", "urn:SourceCode/Category"))
				{
					if (!match.IsEqual(ct))
					{
						Model.Members.Remove(match);
						Model.Members.Add(ct);
					}
				}
				else
				{
					// Clear the flag, then copy just that bit. For example, if the match has the
					// flag and the incoming item does not, the match ends up without it, and all
					// its other flags stay unchanged.
					match.Flags &= ~ComplexTypeFlags.DeployAsSystem;
					match.Flags |= ct.Flags & ComplexTypeFlags.DeployAsSystem;
				}
			}
		}
		#endregion

		/// <summary>
		/// Returns the reference info
		/// </summary>
		/// <returns>The results that detail the status of performing the deploy action.</returns>
		public IValidationResults GetReferenceInfo(QueryValidationOptions options)
		{
			return OnGetReferenceInfo(options);
		}
	}
}
