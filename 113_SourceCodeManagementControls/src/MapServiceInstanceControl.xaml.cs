/*
 * Hosts the service-instance mapping list and acts as a thin view over a
 * MapServicesInstanceControlViewModel that must already be its DataContext once the markup is
 * loaded. Model and ServiceProvider are forwarded straight to that view model, which loads the
 * mappings. The control groups the list by each item's Type and raises its own TargetSelected
 * whenever the view model reports a target change or a combo box selection changes. ValidateAccept
 * lets the hosting page refuse acceptance until loading has finished and every mapping is OK.
 */
using SourceCode.Clients.Windows.Controls;
using SourceCode.ComponentModel;
using SourceCode.Management.Controls;
using System;
using System.Linq;
using IServiceProvider = System.IServiceProvider;
using SourceCode.Clients.SystemUI.Dialogs.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Interaction logic for MapServiceInstanceControl.xaml
    /// </summary>
    public partial class MapServiceInstanceControl : UserControl, IUserControlPage
    {
        public event EventHandler TargetSelected;

        #region Constructor
        public MapServiceInstanceControl()
        {
            InitializeComponent();
            // Grouping works on the default view of the bound ItemsSource, so it applies to
            // whatever collection the list is bound to when the constructor runs.
            CollectionView cv = (CollectionView)CollectionViewSource.GetDefaultView(this.ServiceInstanceMappingsListView.ItemsSource);
            PropertyGroupDescription groupOnArtifactType = new PropertyGroupDescription("Type");
            cv.GroupDescriptions.Add(groupOnArtifactType);

            ((MapServicesInstanceControlViewModel)DataContext).TargetSelected += MapServiceInstanceControl_TargetSelected;
        }

        private void MapServiceInstanceControl_TargetSelected(object sender, EventArgs e)
        {
            TargetSelected?.Invoke(this, EventArgs.Empty);
        }

        #endregion Constructor

        #region Properties
        /// <summary>
        /// Write-only: the value is handed to the view model, which needs it before Model is set
        /// because setting Model starts the load.
        /// </summary>
        public IServiceProvider ServiceProvider
        {
            set
            {
                ((MapServicesInstanceControlViewModel)DataContext).ServiceProvider = value;
            }
        }

        public Model Model
        {
            get
            {
                return ((MapServicesInstanceControlViewModel)DataContext).Model;
            }
            set
            {
                ((MapServicesInstanceControlViewModel)DataContext).Model = value;
            }
        }

        public MapServicesInstanceControlViewModel ViewModel
        {
            get
            {
                return (MapServicesInstanceControlViewModel)DataContext;
            }
        }

        #endregion Properties

        /// <summary>
        /// Returns false while loading, when there are no mappings, or when any mapping is not OK.
        /// For example, three mappings with one still Checking gives false.
        /// </summary>
        public bool ValidateAccept()
        {
            bool valid = true;

            if (((MapServicesInstanceControlViewModel)DataContext).SpinnerActive)
            {
                return false;
            }

            var itemsCollection = ((MapServicesInstanceControlViewModel)DataContext).ServiceInstanceMappings;
            if (!itemsCollection.Any() || itemsCollection.Any(x => x.Status != ServiceInstanceMappingStatus.OK))
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Raises the same event as the view model path, so listeners are notified of target picks
        /// made directly in the grid.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TargetSelected?.Invoke(this, EventArgs.Empty);
        }
    }
}
