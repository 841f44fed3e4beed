/*
 * Shows a project's references in a sortable list view and lets the user add them, remove the
 * selected ones or remove them all through ribbon buttons. The constructor wraps the supplied
 * reference container in a ProjectReferenceCollection, which becomes the list's data context and
 * is also handed to the ProjectReferenceCanvas used for adding. OnInitialized binds the list,
 * applies a default ascending sort by Name and builds the ribbon, and OnActivate sets the column
 * headers each time the page is shown. Header clicks re-sort the list, a selection enables Remove,
 * and every add or remove recomputes whether Remove All is shown from the container's reference
 * count. Errors in these handlers are reported in a detailed message window instead of
 * propagating.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using SourceCode.Framework;
using SourceCode.ProjectSystem;
using SourceCode.Workflow.Design.References;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SCRes = SourceCode.Workflow.Wizards.References.Project.Resources;

namespace SourceCode.Workflow.Wizards.References.Project
{
    /// <summary>
    /// Interaction logic for ProjectReferencesPage.xaml
    /// </summary>
    public partial class ProjectReferencesPage : WizardPage
    {
        #region Custom Events

        /// <summary>
        /// Event fired when the project reference collection changed.
        /// </summary>
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Members

        /// <summary>
        /// Data context of the list; the same instance is passed to the canvas, so adding through
        /// the canvas and removing here work on one collection.
        /// </summary>
        ProjectReferenceCollection _projectReferenceCollection;
        /// <summary>
        /// Its References.Count is the only input that decides whether Remove All is visible.
        /// </summary>
        SourceCode.Framework.IReferenceContainer _referenceContainer;
        /// <summary>
        /// Header of the last sort, null until the first sort; lets a repeat click toggle direction
        /// and lets a newly clicked header clear the previous header's arrow.
        /// </summary>
        private GridViewColumnHeader _lastProjectHeaderClicked;
        /// <summary>
        /// Direction of the last sort, read only when the same header is clicked again.
        /// </summary>
        private ListSortDirection _projectSortDirection;

        /// <summary>
        /// The ribbon items are created in InitializeRibbon, so they stay null until OnInitialized
        /// has run.
        /// </summary>
        private K2RibbonItem _removeRibbonItem;
        private K2RibbonItem _removeAllRibbonItem;
        private K2RibbonItem _addRibbonItem;

        /// <summary>
        /// Shown by the Add button to pick new references.
        /// </summary>
        ProjectReferenceCanvas _projectReferenceCanvas;

        ProjectReferencesPropertyWizardDefinition _projectReferencesPropertyWizardDefinition;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectReferencesPage"/> class.
        /// </summary>
        public ProjectReferencesPage(ProjectReferencesPropertyWizardDefinition projectReferencesPropertyWizardDefinition, IReferenceContainer referenceContainer, SourceCode.Framework.IProject project)
        {
            // The collection is built before the canvas because the canvas constructor takes it.
            _projectReferenceCollection = new ProjectReferenceCollection(referenceContainer);
            _referenceContainer = referenceContainer;
            _projectReferenceCanvas = new ProjectReferenceCanvas(projectReferencesPropertyWizardDefinition, _projectReferenceCollection, project);

            // Save the wizard definition
            _projectReferencesPropertyWizardDefinition = projectReferencesPropertyWizardDefinition;

            // The fields above are assigned first so they are ready for the initialization that
            // runs as the markup loads.
            InitializeComponent();

            PageHelpIndex = "48000";
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Runs once when the page is initialized: binds data, applies the default sort and builds
        /// the ribbon; any failure is shown to the user.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            try
            {
                base.OnInitialized(e);

                Enabled = true;
                Common.InitializeResources(this);

                // Bind data context for ListView Binding
                this.lvProjectReferences.DataContext = _projectReferenceCollection;

                // Initialize Sorting on List View
                if (this.lvProjectReferences.Items.SortDescriptions.Count <= 0)
                {
                    this.lvProjectReferences.Items.SortDescriptions.Clear();
                    // Default order is by the item property Name, ascending, which matches the up
                    // arrow InitializeListView puts on the first column.
                    this.lvProjectReferences.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                }

                InitializeRibbon();
            }
            catch (Exception ex)
            {
                // The message window gets the short message plus the full exception text with its
                // stack trace.
                Common.ShowDetailedMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Handles the GridViewColumnHeader Click event for the list view.
        /// </summary>
        private void ProjectGridViewColumnHeaderClicked(object sender, RoutedEventArgs e)
        {
            // The handler is attached so clicks can come from other sources; anything that is not
            // a column header yields null and is ignored.
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null)
            {
                // The padding header fills the space to the right of the last column and has no
                // column to sort.
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;
                    // A different header starts at Descending, and the same header toggles. For
                    // example, the first click on Reference after load finds no last header and
                    // sorts descending, even though the list starts ascending; a second click then
                    // sorts ascending.
                    if (headerClicked != _lastProjectHeaderClicked)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        if (_projectSortDirection == ListSortDirection.Descending)
                        {
                            direction = ListSortDirection.Ascending;
                        }
                        else
                        {
                            direction = ListSortDirection.Descending;
                        }
                    }
                    // Columns are told apart by their localized header text, so only the column
                    // titled with lblReference sorts; clicks on other columns change nothing.
                    string header = headerClicked.Column.Header.ToString();
                    string sortBy = string.Empty;

                    if (header.Equals(SCRes.Resources.lblReference, StringComparison.InvariantCultureIgnoreCase))
                    // means the "Reference" column was clicked
                    {
                        // "Name" is a property path on the bound items, not the header text.
                        sortBy = "Name";
                        this.ProjectSort(sortBy, direction);
                        if (direction == ListSortDirection.Ascending)
                        {
                            headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                        }
                        else
                        {
                            headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
                        }
                        // Removes the arrow from the previously sorted header so only one column
                        // shows a direction.
                        if (_lastProjectHeaderClicked != null && _lastProjectHeaderClicked != headerClicked)
                        {
                            _lastProjectHeaderClicked.Column.HeaderTemplate = null;
                        }
                        // Remembered only after a sort, so clicks on unsortable columns leave the
                        // toggle state intact.
                        _lastProjectHeaderClicked = headerClicked;
                        _projectSortDirection = direction;

                    }
                }
            }
        }

        /// <summary>
        /// Called when the wizard shows this page; returning true lets the activation proceed, and
        /// the headers are rebuilt on every visit.
        /// </summary>
        protected override bool OnActivate()
        {
            InitializeListView();
            return true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Refresh the page with the sorting direction.
        /// </summary>
        /// <param name="sortBy">The sorting column header</param>
        /// <param name="direction">The sorting direction</param>
        private void ProjectSort(string sortBy, ListSortDirection direction)
        {
            // Sorting through the default view of ItemsSource changes the order the list displays
            // without reordering the collection itself.
            ICollectionView defaultView = CollectionViewSource.GetDefaultView(this.lvProjectReferences.ItemsSource);

            // Clearing first keeps a single sort key, so a new sort replaces the previous order
            // instead of becoming a secondary key.
            defaultView.SortDescriptions.Clear();

            SortDescription sortDescription = new SortDescription(sortBy, direction);
            defaultView.SortDescriptions.Add(sortDescription);
            // Refresh re-applies the sort to the items currently in the view.
            defaultView.Refresh();
        }

        private void InitializeListView()
        {
            // Support deferred reloading of list view column headers
            if (this.lvProjectReferences.View is GridView)
            {
                GridView viewTemp = this.lvProjectReferences.View as GridView;

                viewTemp.Columns[0].Header = SCRes.Resources.lblReference;
                // Resets the up arrow on the Reference column each time the page is activated,
                // matching the default ascending sort.
                viewTemp.Columns[0].HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;

                viewTemp.Columns[1].Header = SCRes.Resources.lblType;

                viewTemp.Columns[2].Header = SCRes.Resources.lblCopyLocal;
            }
        }

        /// <summary>
        /// Builds the ribbon in the order Add, separator, Remove, separator, Remove All; it must
        /// run before any handler that touches the ribbon fields.
        /// </summary>
        private void InitializeRibbon()
        {
            #region Add
            _addRibbonItem = new K2RibbonItem();
            _addRibbonItem.SetContent(SCRes.Resources.lblRibbonItem_Add, Common.GetImage(SCRes.Resources.Add));
            _addRibbonItem.Click += new RoutedEventHandler(AddRibbonItem_Click);

            this.actionRibbon.Items.Add(_addRibbonItem);
            this.actionRibbon.Items.Add(new K2RibbonSeperator());
            #endregion

            #region Remove
            _removeRibbonItem = new K2RibbonItem();
            _removeRibbonItem.SetContent(SCRes.Resources.lblRibbonItem_Remove, Common.GetImage(SCRes.Resources.Remove));
            _removeRibbonItem.Click += new RoutedEventHandler(RemoveRibbonItem_Click);
            // Remove starts disabled and is enabled only by a selection of a Reference.
            _removeRibbonItem.IsEnabled = false;

            this.actionRibbon.Items.Add(_removeRibbonItem);
            this.actionRibbon.Items.Add(new K2RibbonSeperator());
            #endregion

            #region Remove All
            _removeAllRibbonItem = new K2RibbonItem();
            _removeAllRibbonItem.SetContent(SCRes.Resources.lblRibbonItem_RemoveAll, Common.GetImage(SCRes.Resources.RemoveAll));
            _removeAllRibbonItem.Click += new RoutedEventHandler(RemoveAllRibbonItem_Click);

            // Sets the initial Remove All state from whatever references the container already
            // holds.
            UpdateRemoveAllVisibility();

            this.actionRibbon.Items.Add(_removeAllRibbonItem);
            #endregion
        }

        #endregion

        #region Event handlers

        private void AddRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Once the canvas returns, references may have been added, so Remove All
                // visibility is recomputed.
                Common.ShowReferencesCanvas(this.Wizard.Host.WindowHandle, _projectReferenceCanvas);

                UpdateRemoveAllVisibility();
            }
            catch (Exception ex)
            {
                Common.ShowDetailedMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message, ex.ToString());
            }
        }

        private void RemoveRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The user must confirm with Yes; any other answer leaves the list unchanged.
                ModalWindowButtonTypes[] buttons = new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No };
                ModalWindowButtonTypes result = Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Question, SCRes.Resources.lblRemoveSingleReference, buttons);
                if (result == ModalWindowButtonTypes.Yes)
                {
                    // Walks the selection backwards because removing an item shrinks
                    // SelectedItems; with three selected, indexes 2, 1, 0 stay valid as each one
                    // is removed.
                    for (int i = lvProjectReferences.SelectedItems.Count - 1; i >= 0; i--)
                    {
                        ProjectSystem.Reference reference = this.lvProjectReferences.SelectedItems[i] as ProjectSystem.Reference;

                        _projectReferenceCollection.RemoveItem(reference);
                    }

                    // The removed items were the selection, so Remove is disabled until the user
                    // selects again.
                    _removeRibbonItem.IsEnabled = false;
                    UpdateRemoveAllVisibility();
                }
            }
            catch (Exception ex)
            {
                Common.ShowDetailedMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message, ex.ToString());
            }
        }

        private void RemoveAllRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ModalWindowButtonTypes[] buttons = new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No };
                ModalWindowButtonTypes result = Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Question, SCRes.Resources.lblRemoveReferences, buttons);
                if (result == ModalWindowButtonTypes.Yes)
                {
                    // Empties the collection in one call after confirmation, then hides Remove All
                    // if the container is now empty.
                    _projectReferenceCollection.ClearItems();

                    UpdateRemoveAllVisibility();
                }
            }
            catch (Exception ex)
            {
                Common.ShowDetailedMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message, ex.ToString());
            }
        }

        private void ProjectReferences_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a selected Reference enables Remove; clearing the selection does not disable it
            // here, which is left to the remove handler.
            if (lvProjectReferences != null && lvProjectReferences.SelectedItem != null && lvProjectReferences.SelectedItem is SourceCode.ProjectSystem.Reference)
            {
                SourceCode.ProjectSystem.Reference reference = this.lvProjectReferences.SelectedItem as SourceCode.ProjectSystem.Reference;
                _removeRibbonItem.IsEnabled = true;
                UpdateRemoveAllVisibility();
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the item's space in the ribbon, so the other buttons
        /// do not shift when it appears or disappears.
        /// </summary>
        private void UpdateRemoveAllVisibility()
        {
            if (_referenceContainer.References.Count > 0)
            {
                _removeAllRibbonItem.Visibility = Visibility.Visible;
            }
            else
            {
                _removeAllRibbonItem.Visibility = Visibility.Hidden;
            }
        }
        #endregion
    }
}
