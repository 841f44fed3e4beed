/*
 * Builds the mapping rows between the SharePoint service instances used in a package model and
 * those available on the target. Setting Model sets the load state to Loading and enqueues work on
 * the async task manager. That work reads the target instances through Context, collects unique
 * source instance references from the model, builds one ServiceInstanceMapping per reference and
 * may auto-assign targets. The result comes back through a private event whose handler hooks each
 * mapping's PropertyChanged, publishes the list and sets the state to Loaded, which clears
 * SpinnerActive. Later Target or Status changes on a mapping refresh OpenMapSharePointItems and
 * raise TargetSelected. ServiceProvider must be set before Model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using SourceCode.Clients.Framework;
using SourceCode.Clients.SystemUI.Dialogs.Properties;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using SourceCode.ExceptionHandling.Extensions;
using SourceCode.Logging.Extensions;
using SourceCode.Management.Controls.Framework;
using IServiceProvider = System.IServiceProvider;

namespace SourceCode.Management.Controls
{
    public class MapServicesInstanceControlViewModel : NotifyPropertyChangedBase
    {
        #region Fields
        private Model _model;
        private SourceCode.ComponentModel.Services.IQueryContext _context;
        private IServiceProvider _serviceProvider;
        private OpenMapSharePointItems _openMapSharePointItems;
        private List<ServiceInstanceMapping> _serviceInstanceMappings = new List<ServiceInstanceMapping>();
        private ObservableCollection<ServiceInstanceInfo> _targetSharePointServiceInstances = new ObservableCollection<ServiceInstanceInfo>();
        private CheckingDispatcher _dispatcher;
        /// <summary>
        /// Width and minimum pairs back the three column-width properties; each setter raises the
        /// width to its minimum instead of rejecting smaller values.
        /// </summary>
        private ColumnWith _serviceInstancePackageColumnWidth = new ColumnWith() { Width = 350, MinWidth = 100 };
        private ColumnWith _serviceInstanceTargetColumnWidth = new ColumnWith() { Width = 350, MinWidth = 100 };
        private ColumnWith _mappingStatusColumnWidth = new ColumnWith() { Width = 130, MinWidth = 50 };
        private LoadingState _mappingsLoadState;
        /// <summary>
        /// Starts true so the control reports busy before any load has begun.
        /// </summary>
        private bool _spinnerActive = true;
        #endregion Fields

        #region Constructor
        public MapServicesInstanceControlViewModel()
        {
            OpenMapSharePointItems = new OpenMapSharePointItems();
            _dispatcher = new CheckingDispatcher();
        }
        #endregion Constructor

        #region Events
        public event EventHandler TargetSelected;

        /// <summary>
        /// Carries the built list from the queued work back into the view model; it is private, so
        /// only StartBuildingServiceInstanceMappings subscribes to it.
        /// </summary>
        private event EventHandler<List<ServiceInstanceMapping>> buildingServiceInstanceMappingsCompleted;
        #endregion Events

        #region Properties
        public double ServiceInstancePackageColumnWidth
        {
            get
            {
                return _serviceInstancePackageColumnWidth.Width;
            }

            set
            {
                // Clamps to the minimum: setting 40 stores 100, and setting 500 stores 500.
                _serviceInstancePackageColumnWidth.Width = value < _serviceInstancePackageColumnWidth.MinWidth ? _serviceInstancePackageColumnWidth.MinWidth : value;
                NotifyPropertyChanged(nameof(this.ServiceInstancePackageColumnWidth));
            }
        }

        public double ServiceInstanceTargetColumnWidth
        {
            get
            {
                return _serviceInstanceTargetColumnWidth.Width;
            }

            set
            {
                _serviceInstanceTargetColumnWidth.Width = value < _serviceInstancePackageColumnWidth.MinWidth ? _serviceInstanceTargetColumnWidth.MinWidth : value;
                NotifyPropertyChanged(nameof(this.ServiceInstanceTargetColumnWidth));
            }
        }

        public double MappingStatusColumnWidth
        {
            get
            {
                return _mappingStatusColumnWidth.Width;
            }

            set
            {
                // With a minimum of 50, setting 40 stores 50.
                _mappingStatusColumnWidth.Width = value < _mappingStatusColumnWidth.MinWidth ? _mappingStatusColumnWidth.MinWidth : value;
                NotifyPropertyChanged(nameof(this.MappingStatusColumnWidth));
            }
        }

        public OpenMapSharePointItems OpenMapSharePointItems
        {
            get
            {
                return _openMapSharePointItems;
            }
            set
            {
                _openMapSharePointItems = value;
                NotifyPropertyChanged(nameof(this.OpenMapSharePointItems));
            }
        }

        public Model Model
        {
            get
            {
                return _model;
            }

            set
            {
                _model = value;
                // Assigning the model immediately starts an asynchronous rebuild of all mappings.
                StartBuildingServiceInstanceMappings();
            }
        }

        public IQueryContext Context
        {
            get
            {
                // Resolved on first use and cached; GetRequiredService needs _serviceProvider to
                // be non-null.
                if (_context == null)
                {
                    _context = _serviceProvider.GetRequiredService<IQueryContext>();
                }
                return _context;
            }
        }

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

        public List<ServiceInstanceMapping> ServiceInstanceMappings
        {
            get
            {
                return _serviceInstanceMappings;
            }

            set
            {
                _serviceInstanceMappings = value;
                NotifyPropertyChanged(nameof(this.ServiceInstanceMappings));
            }
        }

        public LoadingState MappingsLoadState
        {
            get
            {
                return _mappingsLoadState;
            }

            set
            {
                _mappingsLoadState = value;
                NotifyPropertyChanged(nameof(this.MappingsLoadState));
                // The spinner is on for every state except Loaded, so ValidateAccept keeps
                // returning false until a load completes.
                SpinnerActive = _mappingsLoadState != LoadingState.Loaded;
            }
        }

        public bool SpinnerActive
        {
            get
            {
                return _spinnerActive;
            }

            set
            {
                _spinnerActive = value;
                NotifyPropertyChanged(nameof(this.SpinnerActive));
            }
        }

        #endregion Properties

        #region Methods
        private void StartBuildingServiceInstanceMappings()
        {
            MappingsLoadState = LoadingState.Loading;

            this.buildingServiceInstanceMappingsCompleted += this.MapServicesInstanceControlViewModel_buildingServiceInstanceMappingsCompleted;
            // The build runs as queued work, and the completion event is raised from inside that
            // work, so the handler runs wherever the task manager executes it.
            ServiceProvider.GetService<IAsyncTaskManagerService>().Enqueue(QueuePriority.Normal, () =>
            {
                var serviceInstanceMappings = BuildingServiceInstanceMappings();
                this.buildingServiceInstanceMappingsCompleted?.Invoke(this, serviceInstanceMappings);
            });
        }

        private void MapServicesInstanceControlViewModel_buildingServiceInstanceMappingsCompleted(object sender, List<ServiceInstanceMapping> serviceInstanceMappings)
        {
            // Subscribing to each mapping lets later Target or Status changes refresh the command
            // and notify listeners.
            serviceInstanceMappings.ForEach(serviceInstanceMapping =>
            {
                serviceInstanceMapping.PropertyChanged += this.ServiceInstanceMappingPropertyChanged;
            });

            ServiceInstanceMappings = serviceInstanceMappings;
            // Set after the list is published, so the spinner clears only once the rows are
            // available.
            MappingsLoadState = LoadingState.Loaded;
        }

        private List<ServiceInstanceMapping> BuildingServiceInstanceMappings()
        {
            List<ServiceInstanceInfo> targetSharePointServiceInstances = PopulateTargetSharePointServiceInstances();
            var serviceInstanceMappings = GetUniqueServiceInstanceRefs().SortDescending((x, y) => -1 * x.Name.CompareTo(y.Name)).Select(serviceInstanceRef => new ServiceInstanceMapping(_serviceProvider, ServiceType.SharePoint, new ServiceInstanceInfo(serviceInstanceRef), targetSharePointServiceInstances, _model)).ToList();

            // Auto-remap is on unless the session option says otherwise; with no client session it
            // is off.
            bool autoRemap = ServiceProvider.GetService<IClientSession>()?.GetOption("SharePointAutoRemap", true) ?? false;
            if (autoRemap)
            {
                foreach (ServiceInstanceMapping siMapping in serviceInstanceMappings)
                {
                    // A single available target is chosen whatever its name.
                    if (siMapping.Targets.Count == 1)
                    {
                        siMapping.Target = siMapping.Targets.First();
                        continue;
                    }

                    // With several targets, only an exact, case-sensitive DisplayName match is
                    // chosen; otherwise Target stays unset. For example, a source named "HR Site"
                    // picks the target "HR Site" but not "hr site".
                    ServiceInstanceInfo target = siMapping.Targets.Where(x => x.DisplayName.Equals(siMapping.Source.DisplayName)).FirstOrDefault();
                    if (target != null)
                    {
                        siMapping.Target = target;
                    }
                }
            }

            return serviceInstanceMappings;
        }

        private IEnumerable<TypeRef> GetUniqueServiceInstanceRefs()
        {
            var dict = new Dictionary<Tuple<string, string>, TypeRef>();
            // Keeps references to the SharePoint service whose parent is a TypeRef under a complex
            // type inheriting SmartObject or ServiceObject, then removes repeats with
            // TypeRefNameNamespaceComparer.
            var typeRefs = _model.GetItemReferences("SourceCode.SmartObjects.Services.SharePoint.SharePointService", "urn:SourceCode/SmartObjects/Service").Where(sir => sir.ParentItem is TypeRef && (((TypeRef)sir.ParentItem).GetRootParentOfType<SourceCode.ComponentModel.ComplexType>().IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") || ((TypeRef)sir.ParentItem).GetRootParentOfType<SourceCode.ComponentModel.ComplexType>().IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"))).Select(sir => sir.ParentItem as SourceCode.ComponentModel.TypeRef).Distinct(new TypeRefNameNamespaceComparer());

            // With no matching references, the package is reported as incomplete, the UI is marked
            // clean so closing does not prompt, and all forms are closed; the method still returns
            // an empty set.
            if (!typeRefs.Any())
            {
                IUIFrameworkService uIFrameworkService = ServiceProvider.GetService<IUIFrameworkService>();
                uIFrameworkService.ShowError(Resources.IncompletePackageErrorMessageTitle, Resources.IncompletePackageErrorMessage, string.Empty, uIFrameworkService.OpenForms.FirstOrDefault());
                uIFrameworkService.SetUIDirty(isDirty: false);
                uIFrameworkService.CloseAllForms();
            }

            foreach (var item in typeRefs)
            {
                Tuple<string, string> key = new Tuple<string, string>(item.Name, item.Namespace);
                // Keyed by name and namespace, so the first reference for a key is kept unless a
                // later one passes the replacement rule below.
                if (!dict.ContainsKey(key))
                {
                    dict.Add(key, item);
                }
                else
                {
                    // A later duplicate replaces the kept entry only if its display name differs
                    // from the kept one ignoring case and its own Name differs from its
                    // DisplayName.
                    if (!dict[key].DisplayName.Equals(item.DisplayName, StringComparison.OrdinalIgnoreCase) && !item.Name.Equals(item.DisplayName))
                    {
                        dict[key] = item;
                    }
                }
            }

            return dict.Values;
        }

        private List<ServiceInstanceInfo> PopulateTargetSharePointServiceInstances()
        {
            QueryItemOptions 
            queryOptions = QueryItemOptions.Create(new TypeRef("*", "urn:SourceCode/SmartObjects/ServiceInstance", new TypeRef("SourceCode.SmartObjects.Services.SharePoint.SharePointService", "urn:SourceCode/SmartObjects/Service")));
            // Result blocks the calling thread until the query finishes; instances are ordered by
            // Name before wrapping.
            return Context.FindItems(queryOptions).Result.OfType<TypeRef>().OrderBy(x => x.Name).Select(serviceInstanceTypeRef => new ServiceInstanceInfo(serviceInstanceTypeRef)).ToList();
        }

        private void ServiceInstanceMappingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes are ignored, since only Target and Status affect whether the
            // command can run and whether a target was chosen.
            if (e.PropertyName == "Target" || e.PropertyName == "Status")
            {
                this._dispatcher.Dispatch(() => {
                    OpenMapSharePointItems.CanExecuteHasChanged();
                    TargetSelected?.Invoke(this, EventArgs.Empty);
                });
            }
        }
        #endregion Methods
    }
}
