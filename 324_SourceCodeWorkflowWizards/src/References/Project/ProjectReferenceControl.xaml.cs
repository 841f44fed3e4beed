/*
 * Shows the projects from a ProjectCollection in a single-selection list view and exposes them to
 * callers through IReferenceControl. The collection is built in the constructor and is filled by
 * PopulateList on initialization and again whenever EnableFocusVisual runs. Clicking a column
 * header sorts by that column's bound property, flips the direction on repeated clicks and moves
 * the arrow template to that header. The last header clicked and its direction are kept in two
 * fields between clicks. Double-clicking a text cell raises OnDoubleClicked with the selected
 * item, and typed keys select the first item whose name starts with them.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.ProjectSystem;
using RefResources = SourceCode.Workflow.Wizards.References.Project.Resources.Resources;

namespace SourceCode.Workflow.Wizards.References.Project
{
    /// <summary>
    /// Interaction logic for ProjectReferenceControl.xaml
    /// </summary>
    public partial class ProjectReferenceControl : UserControl, IReferenceControl
    {
        /// <summary>
        /// Header sorted by the most recent click; stays null until a header is first clicked.
        /// </summary>
        private GridViewColumnHeader _lastComHeaderClicked;
        /// <summary>
        /// Direction used by the last header click; the next click on the same header flips it.
        /// </summary>
        private ListSortDirection _projectSortDirection;

        private ProjectCollection _projectItemCollection;

        public ProjectReferenceControl(IProject currentProject, ProjectReferenceCollection projectReferences)
        {
            // Created before InitializeComponent because OnInitialized, which runs during it,
            // binds this collection as the list's DataContext.
            _projectItemCollection = new ProjectCollection(currentProject, projectReferences);

            InitializeComponent();
        }

        /// <summary>
        /// OnInitialized
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);

            lvProjectReferences.DataContext = _projectItemCollection;
            // Single selection matches GetReferenceItem, which returns only one item.
            lvProjectReferences.SelectionMode = SelectionMode.Single;

            if (lvProjectReferences.View is GridView)
            {
                GridView view = lvProjectReferences.View as GridView;
                view.Columns[0].Header = RefResources.lblProject;
                // Column 0 starts with the up arrow to match the initial ascending sort by Name
                // set just below.
                view.Columns[0].HeaderTemplate = grdMain.Resources["HeaderTemplateArrowUp"] as DataTemplate;
                view.Columns[1].Header = RefResources.lblPath;
            }

            //sort it first time based on name
            if (lvProjectReferences.Items.SortDescriptions.Count <= 0)
            {
                // The Name sort is added only when no sort description exists yet, so an existing
                // sort is kept.
                lvProjectReferences.Items.SortDescriptions.Clear();
                lvProjectReferences.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }

            _projectItemCollection.PopulateList();
        }

        /// <summary>
        /// Project GridView header column clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProjectGridViewColumnHeaderClicked(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;

            // The padding header is the filler area to the right of the last column and has no
            // Column of its own, so it is ignored, as is any source that is not a header.
            if(header!=null && header.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                // A newly clicked header starts descending, and the same header alternates.
                // Example: the first click on Path sorts Location descending; a second click on
                // Path sorts it ascending.
                if(header != _lastComHeaderClicked)
                {
                    direction = ListSortDirection.Descending;
                }
                else
                {
                    if(_projectSortDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }

                // The header text is matched against the localized labels to recover the bound
                // property name; a header that matches neither label leaves the name empty.
                string colName = header.Column.Header.ToString();
                string bindingXamlName = string.Empty;
                if(colName.Equals(RefResources.lblProject, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    bindingXamlName = "Name";
                }
                else if(colName.Equals(RefResources.lblPath, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    bindingXamlName = "Location";
                }

                ProjectSort(bindingXamlName, direction);
                if(direction == ListSortDirection.Ascending)
                {
                    header.Column.HeaderTemplate = grdMain.Resources["HeaderTemplateArrowUp"] as DataTemplate;
                }
                else // Descending
                {
                    header.Column.HeaderTemplate = grdMain.Resources["HeaderTemplateArrowDown"] as DataTemplate;
                }
                // Remove arrow from previously sorted header 
                if(_lastComHeaderClicked!=null && _lastComHeaderClicked!=header)
                {
                    _lastComHeaderClicked.Column.HeaderTemplate = null;
                }
                _lastComHeaderClicked = header;
                _projectSortDirection = direction;
            }
        }

        #region ListView
        /// <summary>
        /// ProjectReferences_MouseDoubleClick_Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProjectReferences_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(e.Source is ListView)
            {
                // The hit test finds the element under the pointer, so double-clicks on headers or
                // empty space, which are not a TextBlock bound to a ReferenceItem, raise nothing.
                IInputElement element = (e.Source as ListView).InputHitTest(e.GetPosition(e.Source as IInputElement));
                if (OnDoubleClicked != null)
                {
                    if (element is TextBlock && (element as TextBlock).DataContext is ReferenceItem)
                    {
                        // Passes the list's current selection rather than the DataContext of the
                        // element that was hit.
                        ReferenceItem[] selReferences = GetReferenceItem();
                        if (selReferences != null && selReferences.Length > 0)
                        {
                            ReferenceItem selReference = selReferences[0];
                            OnDoubleClicked(this, new DoubleClickEventArgs(selReference));
                        }
                    }
                }            
            }
        }

        /// <summary>
        /// ProjectReferences_SelectionChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProjectReferences_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OnSelectionChanged != null)
            {
                OnSelectionChanged(this, new System.EventArgs());
            }
        }

        private void ProjectSort(string sortBy, ListSortDirection direction)
        {
            // Sorts the default collection view of the list's ItemsSource and replaces any
            // previous sort, so only one property is sorted at a time.
            ICollectionView dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(lvProjectReferences.ItemsSource);

            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }
        #endregion

        /// <summary>
        /// Returns a one-element array in every case; its element is null when nothing is selected
        /// or the selection is not a ReferenceItem.
        /// </summary>
        private ReferenceItem[] GetReferenceItem()
        {
            ReferenceItem selectedProject = null;
            if(lvProjectReferences.SelectedItem is ReferenceItem)
            {
                selectedProject = lvProjectReferences.SelectedItem as ReferenceItem;
            }
            ReferenceItem[] refArray = { selectedProject };
            return refArray;
        }

        #region IReferenceControl Interface

        public event System.EventHandler<DoubleClickEventArgs> OnDoubleClicked;

        public event System.EventHandler<System.EventArgs> OnSelectionChanged;

        public object SelectedItem
        {
            get { return lvProjectReferences.SelectedItem; }
            set { lvProjectReferences.SelectedItem = value; }
        }
        
        public void OnKeysPressed(string inputSequence)
        {
            // Walks the items in the current view order, so under a descending sort the match
            // nearest the top is taken; an empty inputSequence matches the first item.
            foreach(ReferenceItem ri in lvProjectReferences.Items)
            {
                if(ri.Name.StartsWith(inputSequence, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    lvProjectReferences.ScrollIntoView(ri);
                    lvProjectReferences.SelectedItem = ri;
                    break;
                }
            }
        }

        public ReferenceItem[] OnSelectReference()
        {
            return GetReferenceItem();
        }

        /// <summary>
        /// Make visual indication for focused control
        /// </summary>
        public void EnableFocusVisual()
        {
            // Repopulates the list before focusing it, so it reflects the collection's current
            // state each time the focus visual is requested.
            _projectItemCollection.PopulateList();

            // Give focus to the control
            lvProjectReferences.Focus();
        }
        /// <summary>
        /// Always False indicating no "Browse" button is available
        /// </summary>
        public bool AllowBrowseButton
        {
            get{ return false; }
        }
        #endregion
    }
}
