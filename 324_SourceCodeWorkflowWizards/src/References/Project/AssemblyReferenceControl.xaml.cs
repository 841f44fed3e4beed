/*
 * Shows .NET assembly references in a single-selection, sortable list view and serves them to the
 * reference dialog through IReferenceControl. The constructor creates the item collection.
 * OnInitialized binds that collection, sets a default Name sort and the column headers, and then
 * fills it. Header clicks re-sort the default collection view and move the arrow template.
 * Selection changes and double-clicks on a row's text are raised as events, and GetReferenceItem,
 * used by both the double-click handler and OnSelectReference, tries to load the chosen assembly
 * to fill in its Location before handing the item out.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Reflection;

namespace SourceCode.Workflow.Wizards.References.Project
{
    /// <summary>
    /// Interaction logic for AssemblyReferenceControl.xaml
    /// </summary>
    public partial class AssemblyReferenceControl : UserControl, IReferenceControl
    {
        /// <summary>
        /// Header and direction of the most recent sort; together they decide whether the next
        /// click on the same header flips the order.
        /// </summary>
        private GridViewColumnHeader _lastNetHeaderClicked;
        private ListSortDirection _netSortDirection;

        /// <summary>
        /// Backing list for the view, created before InitializeComponent so it exists when
        /// OnInitialized binds and fills it.
        /// </summary>
        private AssemblyItemCollection _assemblyItemCollection;

        public AssemblyReferenceControl()
        {
            _assemblyItemCollection = new AssemblyItemCollection();
            InitializeComponent();
        }
        public event EventHandler<DoubleClickEventArgs> OnDoubleClicked;
        public event EventHandler<EventArgs> OnSelectionChanged;
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            //Set up our data contexts and gridview columns.
            lvNetReferences.DataContext = _assemblyItemCollection;
            lvNetReferences.SelectionMode = SelectionMode.Single;

            //Ensure we have our sort descriptions setup.
            if (lvNetReferences.Items.SortDescriptions.Count <= 0)
            {
                lvNetReferences.Items.SortDescriptions.Clear();
                lvNetReferences.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
            //ensure that the data in our Controls are properly setup.
            if (lvNetReferences.View is GridView)
            {
                GridView gvStuff = lvNetReferences.View as GridView;
                // The header texts set here are what NetGridViewColumnHeaderClicked compares
                // against to pick the sort property, so both must use the same resource strings.
                // Column 0 starts with the up arrow to reflect the default Name sort.
                gvStuff.Columns[0].Header = global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblComponentName;
                gvStuff.Columns[0].HeaderTemplate = grdMain.Resources["HeaderTemplateArrowUp"] as DataTemplate;
                gvStuff.Columns[1].Header = global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblVersion;
                gvStuff.Columns[2].Header = global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblPath;
            }

            //Pack it


            _assemblyItemCollection.PopulateList();



        }

        /// <summary>
        /// Padding headers are ignored. A header other than the last one sorted always starts
        /// descending, and clicking the same header again flips the direction. For example, the
        /// first click on Version sorts descending and a second click sorts ascending.
        /// </summary>
        private void NetGridViewColumnHeaderClicked(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if ((headerClicked != null) && (headerClicked.Role != GridViewColumnHeaderRole.Padding))
            {
                ListSortDirection direction;
                if (!Equals(headerClicked, _lastNetHeaderClicked))
                {
                    direction = ListSortDirection.Descending;
                }
                else if (_netSortDirection == ListSortDirection.Ascending)
                {
                    direction = ListSortDirection.Descending;
                }
                else
                {
                    direction = ListSortDirection.Ascending;
                }

                //Determine our sort string.
                string header = headerClicked.Column.Header.ToString();
                // Header text maps to ReferenceItem property names, ignoring case: component name
                // to Name, version to Version, path to Location. A header matching none leaves
                // sortBy at its initial value.
                string sortBy = string.Empty;

                if (header.Equals(global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblComponentName, StringComparison.InvariantCultureIgnoreCase))
                {
                    sortBy = "Name";
                }
                else if (header.Equals(global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblVersion, StringComparison.InvariantCultureIgnoreCase))
                {
                    sortBy = "Version";
                }
                else if (header.Equals(global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblPath, StringComparison.InvariantCultureIgnoreCase))
                {
                    sortBy = "Location";
                }

                 NetSort(sortBy, direction);

                // Shows an up arrow for ascending and a down arrow for descending, both taken from
                // the grid's resources.
                if (direction == ListSortDirection.Ascending)
                {
                    headerClicked.Column.HeaderTemplate =
                      grdMain.Resources["HeaderTemplateArrowUp"] as DataTemplate;
                }
                else
                {
                    headerClicked.Column.HeaderTemplate =
                      grdMain.Resources["HeaderTemplateArrowDown"] as DataTemplate;
                }

                // Remove arrow from previously sorted header 
                if (_lastNetHeaderClicked != null && _lastNetHeaderClicked != headerClicked)
                {
                    // Clears the previous header's template so only the current sort column shows
                    // an arrow.
                    _lastNetHeaderClicked.Column.HeaderTemplate = null;
                }


                // Stored after sorting so the next click can compare against this header and
                // direction.
                _lastNetHeaderClicked = headerClicked;
                _netSortDirection = direction;
            }
        }

        private void NetReferences_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OnSelectionChanged != null)
            {
                // Raised with empty args; listeners read the selection back through SelectedItem
                // or OnSelectReference.
                OnSelectionChanged(this, new EventArgs());
            }
        }

        private void NetReferences_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is ListView)
            {
                // Hit-tests the point under the mouse so that only double-clicks landing on a
                // row's TextBlock bound to a ReferenceItem fire OnDoubleClicked; clicks on headers
                // or empty space do not.
                IInputElement source = (e.Source as ListView).InputHitTest(e.GetPosition(e.Source as IInputElement));
                if (OnDoubleClicked != null && source is TextBlock && (source as TextBlock).DataContext is ReferenceItem)
                {
                    ReferenceItem[] refItems = GetReferenceItem();
                    if (refItems != null && refItems.Length > 0)
                    {
                        ReferenceItem referenceItem = refItems[0];
                        OnDoubleClicked(this, new DoubleClickEventArgs(referenceItem));
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any existing sort on the default view of the list's items source with a single
        /// sort on sortBy, then refreshes so the new order shows at once.
        /// </summary>
        private void NetSort(string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView =
              CollectionViewSource.GetDefaultView(lvNetReferences.ItemsSource);

            dataView.SortDescriptions.Clear();

            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        /// <summary>
        /// Always returns a one-element array, whose element is null when no ReferenceItem is
        /// selected. For an item holding an AssemblyName under "AssemblyName" in AdditionalInfo,
        /// the assembly is loaded and its Location is written back onto the selected item itself,
        /// which raises that item's Location change notification.
        /// </summary>
        public ReferenceItem[] GetReferenceItem()
        {
            ReferenceItem referenceSelected = null;
            if (lvNetReferences.SelectedItem is ReferenceItem)
            {
                referenceSelected = lvNetReferences.SelectedItem as ReferenceItem;
                // Get our Reference location.
                Assembly assembly = null;
                // Any exception while reading the name or loading the assembly is swallowed, and
                // Location is left as it was.
                try
                {
                    if (referenceSelected.AdditionalInfo.ContainsKey("AssemblyName"))
                    {
                        AssemblyName assemblyName = referenceSelected.AdditionalInfo["AssemblyName"] as AssemblyName;
                        assembly = Assembly.Load(assemblyName);
                    }

                }
                catch (Exception) { }

                if (assembly != null)
                {
                    referenceSelected.Location = assembly.Location;
                }

            }
            return new ReferenceItem[] { referenceSelected };
        }

        #region IReferenceControl Members

        public object SelectedItem
        {
            get
            {
                return lvNetReferences.SelectedItem;
            }
            set
            {
                lvNetReferences.SelectedItem = value;
            }
        }
        public void EnableFocusVisual()
        {
            // Gives keyboard focus to the list.
            lvNetReferences.Focus();        
        }

        public void OnKeysPressed(string inputSequence)
        {
            // Walks the items in current view order and selects and scrolls to the first whose
            // Name starts with inputSequence, ignoring case. An empty sequence matches the first
            // item, and no match leaves the selection unchanged.
            foreach (ReferenceItem item in lvNetReferences.Items)
            {
                if (item.Name.StartsWith(inputSequence, StringComparison.InvariantCultureIgnoreCase))
                {
                    lvNetReferences.ScrollIntoView(item);
                    lvNetReferences.SelectedItem = item;
                    break;
                }
            }
        }

        public ReferenceItem[] OnSelectReference()
        {
            return GetReferenceItem();
        }


        /// <summary>
        /// Control should appear when a component is clicked.
        /// </summary>
        public bool AllowBrowseButton
        {
            get { return true; }
        }
        #endregion
    }
}
