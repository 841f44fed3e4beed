/*
 * Models how one source service instance maps to a chosen target instance, and derives a single
 * display Status from a loading state and a check state. Construction queues background work that
 * finds the SharePoint list settings referenced by the source instance's service objects and
 * builds one list mapping per setting. When that work completes, loading becomes Loaded, the
 * SharePoint item view model is created and the first check runs. Each later target change or tree
 * item status change queues a new comparison whose result comes back through the doneComparing
 * event. Changes to the loading state and to the check state both go through UpdateState, which
 * sets Status and raises its property change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{

    /// <summary>
    /// Serves as a model for SharePoint Item Mappings based on Service instance mappings.
    /// </summary>
    public class ServiceInstanceMapping : NotifyPropertyChangedBase
    {

        #region construction
        /// <summary>
        /// Internal result of comparing the list mappings against the target. UpdateState
        /// translates each value into the public ServiceInstanceMappingStatus, but only once
        /// loading is Loaded.
        /// </summary>
        private enum CheckStatusEnum
        {
            Checking,
            Action,
            Good,
            Bad
        }

        private ServiceInstanceInfo _target;
        /// <summary>
        /// Starts as Action, but the constructor moves it to Loading at once through
        /// SetLoadingState.
        /// </summary>
        private ServiceInstanceMappingStatus _status = ServiceInstanceMappingStatus.Action;
        private MapSharePointItemsControlViewModel _sharePointItemsModel;
        private readonly IServiceProvider _provider;
        /// <summary>
        /// Empty set until the background load replaces it with the built mappings.
        /// </summary>
        private IEnumerable<SharePointListMapping> _listMappings;
        private readonly Model _model;
        private LoadingState _loadingState;
        /// <summary>
        /// Combined with _loadingState by UpdateState. It affects Status only while the loading
        /// state is Loaded.
        /// </summary>
        private CheckStatusEnum _checkStatus = CheckStatusEnum.Action;

        /// <summary>
        /// Raised by the queued comparison work with its result. SetCheckStatus subscribes
        /// ServiceInstanceMapping_DoneComparing before queueing, so the result is stored in
        /// _checkStatus.
        /// </summary>
        private EventHandler<CheckStatusEnum> doneComparing;

        /// <summary>
        /// Initializes a new instance of Service Instance Mapping with the specified provider and SharePoint Item <paramref name="model"/>.
        /// </summary>
        /// <param name="provider">The service provider</param>
        /// <param name="type">The type of the service instance</param>
        /// <param name="sourceInfo">The source service instance info</param>
        /// <param name="targets">The list of target of source service instance info</param>
        /// <param name="model">The model to be used to show SharePoint sites and lists.</param>
        public ServiceInstanceMapping(IServiceProvider provider, ServiceType type, ServiceInstanceInfo sourceInfo, List<ServiceInstanceInfo> targets, Model model)
        {
            this.Type = type;
            this.Source = sourceInfo;
            this.Targets = targets;
            this._provider = provider;
            this._model = model;
            this._listMappings = new HashSet<SharePointListMapping>();
            // Starts the background load last, after _provider, _model and _listMappings are set,
            // because the queued work and the state updates read them.
            this.StartCreatingSharePointListMappingsPerServiceInstance(sourceInfo.Reference);
        }
        #endregion construction

        #region functions
        /// <summary>
        /// Records the loading state and recomputes Status. On Loaded it creates the SharePoint
        /// items view model for this mapping and subscribes to its tree status changes, so later
        /// edits trigger a recheck. It then runs the first check, which can proceed only because
        /// _loadingState was already set to Loaded before the call.
        /// </summary>
        private void SetLoadingState(LoadingState state)
        {
            _loadingState = state;

            if (_loadingState == LoadingState.Loaded)
            {
                _sharePointItemsModel = new MapSharePointItemsControlViewModel(this);
                SharePointItemsModel.TreeItemStatusChanged += SharePointItemsModel_TreeItemStatusChanged;
                SetCheckStatus();
            }

            UpdateState();
        }

        /// <summary>
        /// Overload for a known check result. Unlike the parameterless SetCheckStatus it does no
        /// comparison; it stores the value and refreshes Status.
        /// </summary>
        private void SetCheckStatus(CheckStatusEnum status)
        {
            _checkStatus = status;
            UpdateState();
        }

        /// <summary>
        /// Any status change in the item tree re-runs the comparison against the current target.
        /// </summary>
        private void SharePointItemsModel_TreeItemStatusChanged(object sender, MappingChangedArgs e)
        {
            SetCheckStatus();
        }
        #endregion functions

        #region Public Properties
        /// <summary>
        ///The source service instance
        /// </summary>
        public ServiceInstanceInfo Source { get; private set; }

        /// <summary>
        ///The service provider
        /// </summary>
        public IServiceProvider ServiceProvider => _provider;

        /// <summary>
        ///The SharePoint items for mapping
        /// </summary>
        public MapSharePointItemsControlViewModel SharePointItemsModel => _sharePointItemsModel;

        /// <summary>
        /// The mapping status for this view
        /// </summary>
        public ServiceInstanceMappingStatus Status
        {
            get => _status;
            private set
            {
                _status = value;
                NotifyPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Loading and NotLoaded set Status directly, and the check status decides only when
        /// loading is Loaded. For example, Loaded with Good gives OK, while Loading with Good still
        /// gives Loading.
        /// </summary>
        private void UpdateState()
        {
            if (_loadingState == LoadingState.Loading)
            {
                Status = ServiceInstanceMappingStatus.Loading;
            }
            else if (_loadingState == LoadingState.NotLoaded)
            {
                Status = ServiceInstanceMappingStatus.NotLoaded;
            }
            else if (_loadingState == LoadingState.Loaded)
            {
                switch (_checkStatus)
                {
                    case CheckStatusEnum.Action:
                        Status = ServiceInstanceMappingStatus.Action;
                        break;
                    case CheckStatusEnum.Bad:
                        Status = ServiceInstanceMappingStatus.Bad;
                        break;
                    case CheckStatusEnum.Checking:
                        Status = ServiceInstanceMappingStatus.Checking;
                        break;
                    case CheckStatusEnum.Good:
                        Status = ServiceInstanceMappingStatus.OK;
                        break;
                }
            }
        }

        /// <summary>
        ///The target service instance
        /// </summary>
        public ServiceInstanceInfo Target
        {
            get => _target;
            set
            {
                _target = value;
                // Shows Checking first so the view reflects a pending comparison, then starts the
                // comparison. Before loading completes, the second call returns early and Status
                // stays at Loading. The check runs later, when SetLoadingState reaches Loaded.
                SetCheckStatus(CheckStatusEnum.Checking);
                SetCheckStatus();
                // Reads the event into a local before the null check. It then starts each
                // subscriber through BeginInvoke instead of calling them one after another on this
                // thread.
                EventHandler selected = TargetServiceInstanceSelected;
                if (selected != null)
                {
                    foreach (EventHandler handler in selected.GetInvocationList())
                    {
                        handler.BeginInvoke(this, EventArgs.Empty, null, null);
                    }
                }
                NotifyPropertyChanged("Target");
            }
        }

        /// <summary>
        /// Re-evaluates the mapping status against the selected target service instance.
        /// </summary>
        internal void SetCheckStatus()
        {
            // Because this happens after a target is choosen
            // And the possibility for loading SPListMapping to still not be loaded.
            if (_loadingState != LoadingState.Loaded)
            {
                return;
            }

            // With no target there is nothing to compare, so the check status is Action.
            if (Target == null)
            {
                SetCheckStatus(CheckStatusEnum.Action);
                return;
            }

            // Subscribes the handler that copies the comparison result into _checkStatus, before
            // the comparison is queued.
            doneComparing += ServiceInstanceMapping_DoneComparing;

            // The comparison runs as normal-priority queued work. It reads Target when it runs, so
            // if the target changes in between, the newer target is the one compared.
            _provider.GetService<IAsyncTaskManagerService>()
                .Enqueue(QueuePriority.Normal, () =>
                {
                    CheckStatusEnum checkStatus = GetCheckStatus(Target);
                    doneComparing?.Invoke(this, checkStatus);
                });
        }

        private void ServiceInstanceMapping_DoneComparing(object sender, CheckStatusEnum checkStatus)
        {
            SetCheckStatus(checkStatus);
        }

        /// <summary>
        /// Decides in priority order. No target or no mappings gives Action, and any mapping
        /// without a target also gives Action. Otherwise any mapping whose status is not OK gives
        /// Bad, and only all-OK mappings give Good. For example, three mappings that all have
        /// targets, with one not OK, give Bad.
        /// </summary>
        private CheckStatusEnum GetCheckStatus(ServiceInstanceInfo target)
        {
            CheckStatusEnum checkStatus = CheckStatusEnum.Action;

            if (target != null && _listMappings.Any())
            {
                if (_listMappings.Any(mapping => mapping.Target == null))
                {
                    checkStatus = CheckStatusEnum.Action;
                }
                else if (_listMappings.Any(x => x.Status != SharePointItemMappingStatus.OK))
                {
                    checkStatus = CheckStatusEnum.Bad;
                }
                else
                {
                    checkStatus = CheckStatusEnum.Good;
                }
            }

            return checkStatus;
        }

        /// <summary>
        ///The targets for mapping to
        /// </summary>
        public List<ServiceInstanceInfo> Targets { get; private set; }

        /// <summary>
        /// The list mappings to the target SharePoint
        /// </summary>
        public IEnumerable<SharePointListMapping> ListMappings
        {
            get => _listMappings;
            set
            {
                _listMappings = value;
                NotifyPropertyChanged("ListMappings");
            }
        }

        /// <summary>
        /// The service instance type
        /// </summary>
        public ServiceType Type { get; }

        /// <summary>
        /// Raised by the background load with the built set. Its handler stores the mappings and
        /// marks loading as done.
        /// </summary>
        private EventHandler<HashSet<SharePointListMapping>> _creatingSharePointSiteMappingsPerServiceInstance;
        private void StartCreatingSharePointListMappingsPerServiceInstance(TypeRef serviceInstanceRef)
        {
            // Status shows Loading from here until the queued work completes.
            SetLoadingState(LoadingState.Loading);
            _creatingSharePointSiteMappingsPerServiceInstance += ServiceInstanceMapping_CreatingSharePointSiteMappingsPerServiceInstance;
            // Queues the load at high priority. If the build throws
            // MissingSharePointItemException, the handler here shows the error over the first open
            // form, marks the UI not dirty and closes all forms; the loading state stays at
            // Loading.
            _provider.GetService<IAsyncTaskManagerService>().Enqueue(
                queuePriority: QueuePriority.High,
                workItem: () =>
                {
                    try
                    {
                        _creatingSharePointSiteMappingsPerServiceInstance?.Invoke(this, CreateSharePointListMappingsPerServiceInstance(serviceInstanceRef));
                    }
                    catch (MissingSharePointItemException)
                    {
                        IUIFrameworkService uiService = ServiceProvider.GetService<IUIFrameworkService>();
                        uiService.ShowError(Resources.IncompletePackageErrorMessageTitle,
                                            Resources.IncompletePackageErrorMessage,
                                            string.Empty,
                                            uiService.OpenForms.FirstOrDefault());
                        uiService.SetUIDirty(false);
                        uiService.CloseAllForms();
                    }
                });
        }

        /// <summary>
        /// Builds one mapping per SharePoint list setting. It first finds the model's complex types
        /// that inherit ServiceObject and reference the given service instance. For each of them it
        /// resolves the first ListSetting reference to a complex type and collects these in a set.
        /// From each setting it then reads the Server, Site and List references and the
        /// IsDocumentLibrary property.
        /// </summary>
        private HashSet<SharePointListMapping> CreateSharePointListMappingsPerServiceInstance(TypeRef serviceInstanceRef)
        {
            HashSet<SharePointListMapping> listMappings = new HashSet<SharePointListMapping>();

            IEnumerable<ComplexType> list = _model.Members.OfType<ComplexType>().Where(
                x => x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects") &&
                     x.References.OfType<TypeRef>().Where(
                            y => TypeRefNameNamespaceComparer.Default.Equals(y, serviceInstanceRef)).Any());

            // No matching service object means the SharePoint items are absent. The exception is
            // caught in the queued load work, which closes the forms.
            if (!list.Any())
            {
                throw new MissingSharePointItemException();
            }

            // Create a collection of list settings from the references of the servuce instance.
            HashSet<ComplexType> range = new HashSet<ComplexType>();
            foreach (ComplexType model in list)
            {
                TypeRef listSettingRef = model.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint")).FirstOrDefault();
                if (listSettingRef != null)
                {
                    // A ListSetting reference that does not resolve to a ComplexType is also
                    // treated as a missing item. A service object with no ListSetting reference is
                    // skipped.
                    if (!(_model.GetItem(GetItemOptions.Create((TypedItemRefBase)listSettingRef)).Result is ComplexType listSettingModel))
                    {
                        throw new MissingSharePointItemException();
                    }
                    else
                    {
                        range.Add(listSettingModel);
                    }
                }
            }

            foreach (ComplexType model in range)
            {
                // First throws if the setting has no Server, Site or List reference. Names and
                // namespaces are matched case-insensitively.
                TypeRef serverRef = model.References.OfType<TypeRef>().First(rf => rf.BaseType.Name.Equals("Server", StringComparison.OrdinalIgnoreCase) && rf.BaseType.Namespace.Equals("urn:SourceCode/SharePoint", StringComparison.OrdinalIgnoreCase));
                TypeRef siteRef = model.References.OfType<TypeRef>().First(rf => rf.BaseType.Name.Equals("Site", StringComparison.OrdinalIgnoreCase) && rf.BaseType.Namespace.Equals("urn:SourceCode/SharePoint", StringComparison.OrdinalIgnoreCase));
                TypeRef listRef = model.References.OfType<TypeRef>().First(rf => rf.BaseType.Name.Equals("List", StringComparison.OrdinalIgnoreCase) && rf.BaseType.Namespace.Equals("urn:SourceCode/SharePoint", StringComparison.OrdinalIgnoreCase));
                SharePointListInfo targetInfo = new SharePointListInfo(serverRef, siteRef, listRef);
                // IsDocumentLibrary is looked up in the namespace of the setting's first member
                // and parsed with bool.Parse. Its text must therefore read true or false, ignoring
                // case.
                targetInfo.IsDocumentLibrary = bool.Parse(model.GetMember<Property>("IsDocumentLibrary", model.Members[0].Namespace).GetValue());
                listMappings.Add(new SharePointListMapping(targetInfo));
            }

            return listMappings;
        }
        /// <summary>
        /// Runs inside the queued load work. It replaces the mappings without raising the
        /// ListMappings property change, then marks loading done, which creates the item model and
        /// runs the first check.
        /// </summary>
        private void ServiceInstanceMapping_CreatingSharePointSiteMappingsPerServiceInstance(object sender, HashSet<SharePointListMapping> listMappings)
        {
            _listMappings = listMappings;
            SetLoadingState(LoadingState.Loaded);
        }

        #endregion Public Properties

        #region Events
        /// <summary>
        /// Event that gets raised once the user has selected a target service instance.
        /// </summary>
        public event EventHandler TargetServiceInstanceSelected;
        #endregion Events
    }
}
