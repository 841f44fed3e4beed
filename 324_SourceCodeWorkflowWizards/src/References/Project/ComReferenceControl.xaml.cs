/*
 * Shows COM references in a single-selection, sortable list view and exposes them through
 * IReferenceControl, following the same flow as the assembly list. The constructor creates the COM
 * collection. OnInitialized binds it, sets the column headers and a default ascending Name sort,
 * and then fills it. Header clicks re-sort the default view and move the arrow template, while
 * selection changes and double-clicks on a row's text are raised as events. The selected item is
 * handed back as it is, with no location lookup.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace SourceCode.Workflow.Wizards.References.Project
{
    /// <summary>
    /// Interaction logic for ComReferenceControl.xaml
    /// </summary>
    public partial class ComReferenceControl : UserControl, IReferenceControl
    {
        /// <summary>
        /// Last header sorted and its direction, used to flip the order on repeated clicks of the
        /// same header.
        /// </summary>
        private GridViewColumnHeader _lastComHeaderClicked;
        private ListSortDirection _comSortDirection;

        /// <summary>
        /// Created before InitializeComponent so it is ready when OnInitialized binds and fills it.
        /// </summary>
        private ComCollection _comItemCollection;

        public ComReferenceControl()
        {
            _comItemCollection = new ComCollection();
            InitializeComponent();
        }
        public event EventHandler<DoubleClickEventArgs> OnDoubleClicked;
        public event EventHandler<EventArgs> OnSelectionChanged;

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            //Set up our data contexts and gridview columns.
            lvComReferences.DataContext = _comItemCollection;
            lvComReferences.SelectionMode = SelectionMode.Single;

            //ensure that the data in our Controls are properly setup.
            if (lvComReferences.View is GridView)
            {
                GridView gvStuff = lvComReferences.View as GridView;
                // These header texts are matched in ComGridViewColumnHeaderClicked to choose the
                // sort property. Column 0 starts with the up arrow for the default Name sort.
                gvStuff.Columns[0].Header = global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblComponentName;
                gvStuff.Columns[0].HeaderTemplate = grdMain.Resources["HeaderTemplateArrowUp"] as DataTemplate;
                gvStuff.Columns[1].Header = global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblTypeLib;
                gvStuff.Columns[2].Header = global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblPath;
            }
            //Ensure we have our sort descriptions setup.
            if (lvComReferences.Items.SortDescriptions.Count <= 0)
            {
                // Runs only when no sort is defined, so existing sort descriptions on Items are
                // left in place.
                lvComReferences.Items.SortDescriptions.Clear();
                lvComReferences.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }



            //Pack it
            _comItemCollection.PopulateList();

        }

        /// <summary>
        /// Padding headers are ignored. A different header always starts descending, and the same
        /// header clicked again toggles between descending and ascending.
        /// </summary>
        private void ComGridViewColumnHeaderClicked(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if ((headerClicked != null) && (headerClicked.Role != GridViewColumnHeaderRole.Padding))
            {
                ListSortDirection direction;
                if (!Equals(headerClicked, _lastComHeaderClicked))
                {
                    direction = ListSortDirection.Descending;
                }
                else if (_comSortDirection == ListSortDirection.Ascending)
                {
                    direction = ListSortDirection.Descending;
                }
                else
                {
                    direction = ListSortDirection.Ascending;
                }

                //Determine our sort string.
                string header = headerClicked.Column.Header.ToString();
                // Header text is matched without regard to case: the name column sorts by Name,
                // the type-library column by the Version property, and the path column by
                // Location.
                string sortBy = string.Empty;

                if (header.Equals(global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblComponentName, StringComparison.InvariantCultureIgnoreCase))
                {
                    sortBy = "Name";
                }
                else if (header.Equals(global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblTypeLib, StringComparison.InvariantCultureIgnoreCase))
                {
                    sortBy = "Version";
                }
                else if (header.Equals(global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblPath, StringComparison.InvariantCultureIgnoreCase))
                {
                    sortBy = "Location";
                }

                 ComSort(sortBy, direction);

                // Up arrow for ascending, down arrow for descending, both taken from the grid's
                // resources.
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
                if (_lastComHeaderClicked != null && _lastComHeaderClicked != headerClicked)
                {
                    // Removes the arrow from the previously sorted column so only the current one
                    // shows it.
                    _lastComHeaderClicked.Column.HeaderTemplate = null;
                }


                // Recorded after sorting so the next click knows the current column and direction.
                _lastComHeaderClicked = headerClicked;
                _comSortDirection = direction;
            }
        }

        private void ComReferences_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is ListView)
            {
                // Hit-tests the mouse position so that only double-clicks on a row's TextBlock
                // whose DataContext is a ReferenceItem raise OnDoubleClicked.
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

        private void ComReferences_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OnSelectionChanged != null)
            {
                // Forwards the list's selection change with empty args; listeners query
                // SelectedItem or OnSelectReference for the item.
                OnSelectionChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Clears any previous sort on the default view of the items source, adds the requested one
        /// and refreshes.
        /// </summary>
        private void ComSort(string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView =
              CollectionViewSource.GetDefaultView(lvComReferences.ItemsSource);

            dataView.SortDescriptions.Clear();

            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        /// <summary>
        /// Returns a one-element array whose element is the selected ReferenceItem, or null when
        /// nothing, or something other than a ReferenceItem, is selected.
        /// </summary>
        private ReferenceItem[] GetReferenceItem()
        {
            ReferenceItem referenceSelected = null;
            if (lvComReferences.SelectedItem is ReferenceItem)
            {
                referenceSelected = lvComReferences.SelectedItem as ReferenceItem;
            }
            return new ReferenceItem[] { referenceSelected };
        }

        #region IReferenceControl Members

        public object SelectedItem
        {
            get
            {
                return lvComReferences.SelectedItem;
            }
            set
            {
                lvComReferences.SelectedItem = value;
            }
        }

        public void OnKeysPressed(string inputSequence)
        {
            // Selects and scrolls to the first item in view order whose Name starts with
            // inputSequence, ignoring case; with no match the selection stays as it was.
            foreach (ReferenceItem item in lvComReferences.Items)
            {
                if (item.Name.StartsWith(inputSequence, StringComparison.InvariantCultureIgnoreCase))
                {
                    lvComReferences.ScrollIntoView(item);
                    lvComReferences.SelectedItem = item;
                    break;
                }
            }
        }

        public ReferenceItem[] OnSelectReference()
        {
            return GetReferenceItem();
        }

        public void EnableFocusVisual()
        {
            // Moves keyboard focus to the list.
            lvComReferences.Focus();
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
