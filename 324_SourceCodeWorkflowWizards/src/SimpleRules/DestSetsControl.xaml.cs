using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using K2Field=SourceCode.Workflow.Authoring.K2Field;
using K2FieldPart=SourceCode.Workflow.Authoring.K2FieldPart;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
    /// <summary>
    /// Interaction logic for DestSetsControl.xaml
    /// </summary>
    public partial class DestSetsControl : Grid
    {
        #region Fields

        private Activity _activity;

        private DestinationSetItems _destSetItems;

        private SourceCode.Framework.IWizardHostService _wizardHostService;

        // Cache a DestinationSet smart object used to hold whatever was 
        //  newly created in the Advance Sets MWiz.
        private DestinationSet _newDestSet;
        private DestinationSet _existingDestSet;
        private DestinationSetItem _existingDestSetItem;

        private System.ComponentModel.Design.DesignerTransaction _transaction;

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DestSetsControl class.
        /// </summary>
        public DestSetsControl() : this (null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DestSetsControl class.
        /// </summary>
        public DestSetsControl(Activity activity)
        {
            _activity = activity;
            _destSetItems = new DestinationSetItems();

            InitializeComponent();

            InitializeResources();
            InitializeK2Ribbon();
            InitializeDestinationSets();

            UpdateUI();
            ToggleRibbonButtons();
        }

        #endregion

        public IWizardHostService WizardHostService
        {
            get { return _wizardHostService; }
            set { _wizardHostService = value; }
        }


        #region Event Handlers

        /// <summary>
        /// Event handler for the edit action.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Additional information.</param>
        private void EditAction_Click(object sender, RoutedEventArgs e)
        {
            StartEditExistingSet();
        }

        /// <summary>
        /// Event handler for the remove all action.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Additional information.</param>
        private void RemoveAllAction_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Validate that we have a Destination rule first.
            if (SimpleDestinationRule != null)
            {
                // ensure there are destination sets to remove
                if (SimpleDestinationRule.DestinationSets.Count == 0)
                    return;

                // prompt user to make sure they want to really remove all in istaed of just one at a time.
                var resp = VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                    ModalWindowIconTypes.Question,
                    Wizards.Resources.MessageBoxTitle_General,
                    DestinationRule.Resources.confirmRemoveAllSets,
                    ModalWindowButtonTypes.Ok,
                    ModalWindowButtonTypes.Cancel);

                if (resp == ModalWindowButtonTypes.Ok)
                {
                    // Really do the deletion.
                    SimpleDestinationRule.DestinationSets.Clear();
                    _destSetItems.Clear();
                }
            }
        }

        /// <summary>
        /// Event handler for the remove action.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Additional information.</param>
        private void RemoveAction_Click(object sender, RoutedEventArgs e)
        {
            // Validate that we have a Destination rule first.
            if (SimpleDestinationRule == null)
                return;

            // The selection is copied first because removing items from the bound collection
            // changes SelectedItems during the loop.
            DestinationSetItem[] list = new DestinationSetItem[lvSets.SelectedItems.Count];
            lvSets.SelectedItems.CopyTo(list, 0);
            foreach (DestinationSetItem destSetItem in list)
            {
                if (SimpleDestinationRule.DestinationSets.Contains(destSetItem.Name) == true)
                {
                    DestinationSet destSet = SimpleDestinationRule.DestinationSets[destSetItem.Name];

                    // Remove the one they wanted to remove.
                    if (destSet != null)
                        SimpleDestinationRule.DestinationSets.Remove(destSet);
                    else
                    {
                        // Contains matched the name but the indexer gave null, so the set is found
                        // by a case-insensitive name scan and removed by index.
                        for (int i = 0; i < SimpleDestinationRule.DestinationSets.Count; i++)
                        {
                            if (String.Compare(destSetItem.Name, SimpleDestinationRule.DestinationSets[i].Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                SimpleDestinationRule.DestinationSets.RemoveAt(i);
                                break;
                            }
                        }
                    }

                    // Remove from the list
                    _destSetItems.Remove(destSetItem);
                }
            }
        }

        /// <summary>
        /// Event handler for the move up action.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Additional information.</param>
        private void MoveUpAction_Click(object sender, RoutedEventArgs e)
        {
            // Validate that we have a Destination rule first.
            if (SimpleDestinationRule == null)
                return;

            if (lvSets.SelectedItems.Count == 0)
                return;

            List<DestinationSet> selectedDestSets = new List<DestinationSet>();
            List<DestinationSetItem> selectedDestSetItems = new List<DestinationSetItem>();
            foreach (var item in lvSets.SelectedItems)
            {
                DestinationSetItem destSetItem = (DestinationSetItem)item;
                // The indexer looks sets up by name, so the display items and the rule's sets must
                // keep matching names for the move to pair them.
                DestinationSet selectedDestSet = SimpleDestinationRule.DestinationSets[destSetItem.Name];

                selectedDestSets.Add(selectedDestSet);
                selectedDestSetItems.Add(destSetItem);
            }

            // The view collection and the rule's sets are moved in the same direction with the
            // same selection so their orders stay aligned.
            CollectionMethods.MoveItems(_destSetItems, lvSets.SelectedItems, CollectionMethods.MoveDirection.Up);
            CollectionMethods.MoveItems(SimpleDestinationRule.DestinationSets, selectedDestSets, CollectionMethods.MoveDirection.Up);

            foreach (var item in selectedDestSetItems)
            {
                // Reselecting each moved item in turn restores a selection after the move; setting
                // SelectedItem one by one keeps only the last.
                lvSets.SelectedItem = item;
            }
        }

        /// <summary>
        /// Event handler for the move down action.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Additional information.</param>
        private void MoveDownAction_Click(object sender, RoutedEventArgs e)
        {
            // Validate that we have a Destination rule first.
            if (SimpleDestinationRule == null)
                return;

            if (lvSets.SelectedItems.Count == 0)
                return;

            List<DestinationSet> selectedDestSets = new List<DestinationSet>();
            List<DestinationSetItem> selectedDestSetItems = new List<DestinationSetItem>();
            foreach (var item in lvSets.SelectedItems)
            {
                DestinationSetItem destSetItem = (DestinationSetItem)item;
                DestinationSet selectedDestSet = SimpleDestinationRule.DestinationSets[destSetItem.Name];

                selectedDestSets.Add(selectedDestSet);
                selectedDestSetItems.Add(destSetItem);
            }

            // As in MoveUpAction_Click, both lists move together so the display order matches the
            // saved order.
            CollectionMethods.MoveItems(_destSetItems, lvSets.SelectedItems, CollectionMethods.MoveDirection.Down);
            CollectionMethods.MoveItems(SimpleDestinationRule.DestinationSets, selectedDestSets, CollectionMethods.MoveDirection.Down);

            foreach (var item in selectedDestSetItems)
            {
                lvSets.SelectedItem = item;
            }
        }

        /// <summary>
        /// Event handler for the add action.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Additional information.</param>
        private void AddAction_Click(object sender, RoutedEventArgs e)
        {
            // A non-null _newDestSet marks the wizard run as an add; StartAddDestMiniWizard clears
            // it afterwards so an edit is not mistaken for an add.
            _newDestSet = new DestinationSet();
            StartAddDestMiniWizard(_activity, _newDestSet);
        }

        /// <summary>
        /// Event hander for the list view item double click action.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Additional information.</param>
        private void lvSets_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StartEditExistingSet();
        }

        /// <summary>
        /// Required event handler for the ListView control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Additional information.</param>
        private void lvSets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ToggleRibbonButtons();
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Initializes the destination sets.
        /// </summary>
        private void InitializeDestinationSets()
        {
            lvSets.ItemsSource = _destSetItems;
        }

        /// <summary>
        /// Initializes the resources used in this control.
        /// </summary>
        private void InitializeResources()
        {
            containsColumn.Header = DestinationRule.Resources.grdcolSetContains;
            setNameColumn.Header = DestinationRule.Resources.grdcolSetName;
        }

        /// <summary>
        /// Initializes the K2Ribbon control for the list view.
        /// </summary>
        private void InitializeK2Ribbon()
        {
            // Without a simple rule the whole ribbon is disabled and no labels or images are set.
            if (SimpleDestinationRule == null)
            {
                actionRibbon.IsEnabled = false;
                return;
            }

            addAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionAdd, GetImage(SimpleRules.Resources.AddImage));
            editAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionEdit, GetImage(SimpleRules.Resources.EditImage));
            removeAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionRemove, GetImage(SimpleRules.Resources.RemoveImage));
            removeAllAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionRemoveAll, GetImage(SimpleRules.Resources.RemoveAllImage));
            moveUpAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionMoveUp, GetImage(SimpleRules.Resources.UpArrow));
            moveDownAction.SetContent(SimpleRules.Resources.AddDestSetUsersPage_ActionMoveDown, GetImage(SimpleRules.Resources.DownArrow));
        }

        /// <summary>
        /// Updates this control's UI.
        /// </summary>
        public void UpdateUI()
        {
            if (SimpleDestinationRule == null)
                return;

            // Adds to the existing items without clearing, so calling this again would list each
            // set twice.
            foreach (DestinationSet destSet in SimpleDestinationRule.DestinationSets)
                _destSetItems.Add(new DestinationSetItem(destSet.Name, ""));
        }

        /// <summary>
        /// Starts editing the selected destination set.
        /// </summary>
        private void StartEditExistingSet()
        {
            if (SimpleDestinationRule == null)
                return;

            if (lvSets.SelectedItem == null)
                return;

            DestinationSetItem selectedDestSetItem = lvSets.SelectedItem as DestinationSetItem;
            if (selectedDestSetItem == null)
                return;

            string name = selectedDestSetItem.Name;
            if (String.IsNullOrEmpty(name) == true)
                return;

            // Editing works on the rule's own set object, so changes made in the mini wizard land
            // directly in the model.
            _existingDestSet = SimpleDestinationRule.DestinationSets[name];
            StartAddDestMiniWizard(_activity, _existingDestSet);
        }

        /// <summary>
        /// Shows the mini wizard for adding or editing a destination set.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <param name="destSet">The destination set to add or edit.</param>
        private void StartAddDestMiniWizard(Activity activity, DestinationSet destSet)
        {
            // Create MWiz pages for the Destination Set stuffd
            IWizardService wiz = (IWizardService)activity.Process.GetService(typeof(IWizardService));
            if (wiz == null)
                return;

            List<IWizardPage> pages = new List<IWizardPage>();
            AddDestSetAdvPage1 page1 = new AddDestSetAdvPage1(activity, destSet);
            AddDestSetAdvPage2 page2 = new AddDestSetAdvPage2(activity, destSet);
            pages.Add(page1);
            pages.Add(page2);

            // Needs WizardHostService to be set beforehand; its window handle parents the mini
            // wizard.
            IModalWindow modalWizard = wiz.CreateMiniWizard(this.WizardHostService.WindowHandle,
                                                    pages,
                                                    activity,
                                                    activity.Process,
                                                    DestinationRule.Resources.editDestSetMiniWizardTitle,
                                                    true,
                                                    "DestinationSetMiniWizard");

            // Manually call the Initialize function on each page.
            page1.Initialize(modalWizard as System.Windows.Window, WizardHostService);
            // The mini wizard pages are initialized by hand after creation, since they need the
            // created window and host service.
            page2.Initialize(modalWizard as System.Windows.Window, WizardHostService);

            using (modalWizard)
            {
                // Show the Mini Wiz.
                modalWizard.Show();

                // Get paths if the finish button was clicked.
                if (modalWizard.MostRecentButtonClicked == ModalWindowButtonTypes.Finish)
                {
                    // new?
                    if (_newDestSet != null)
                    {
                        // On finish a new set is shown in the list even when there is no simple
                        // rule to add it to.
                        _destSetItems.Add(new DestinationSetItem(_newDestSet.Name, ""));

                        if (SimpleDestinationRule != null)
                            SimpleDestinationRule.DestinationSets.Add(_newDestSet);
                    }
                    else
                    {
                        // The edit path refreshes only the selected item's Name, which notifies
                        // the view through PropertyChanged.
                        _existingDestSetItem = lvSets.SelectedItem as DestinationSetItem;
                        _existingDestSetItem.Name = _existingDestSet.Name;

                        _existingDestSetItem = null;
                        _existingDestSet = null;
                    }
                }
                // Cleared on every close, finished or cancelled, so a cancelled add leaves nothing
                // behind for the next run.
                _newDestSet = null;
            }
        }

        #endregion


        #region Private Properties

        /// <summary>
        /// Gets the Destination Rule for the current Activity.
        /// </summary>
        private SimpleDestinationRule SimpleDestinationRule
        {
            get
            {
                if (_activity == null)
                    return null;

                if (_activity.DestinationRule == null)
                    return null;

                return _activity.DestinationRule as SimpleDestinationRule;
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Returns a WPF image created from the given bitmap.
        /// </summary>
        /// <param name="image">The bitmap.</param>
        /// <returns>System.Windows.Controls.Image</returns>
        private Image GetImage(System.Drawing.Bitmap image)
        {
            Image img = new Image();

            img.Source = SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(image, System.Drawing.Imaging.ImageFormat.Png);

            return img;
        }

        /// <summary>
        /// Toggles the state of the K2 Ribbon buttons.
        /// </summary>
        private void ToggleRibbonButtons()
        {
            // Toggle Remove, RemoveAll and Edit Buttons.
            removeAction.IsEnabled = Common.GetRemoveEnabledState(lvSets.SelectedItems);
            // Remove all depends on the whole item list, while remove and edit depend on the
            // current selection.
            removeAllAction.IsEnabled = Common.GetRemoveAllEnabledState(lvSets.Items);
            editAction.IsEnabled = Common.GetEditEnabledState(lvSets.SelectedItems);
        }

        #endregion


        /// <summary>
        /// View model for one row; it raises PropertyChanged so a renamed set updates in the
        /// ListView without rebuilding the list.
        /// </summary>
        class DestinationSetItem : INotifyPropertyChanged
        {
            string _name;
            string _contains;

            #region Constructors

            public DestinationSetItem()
            {
            }

            public DestinationSetItem(string name, string contains)
            {
                _name = name;
                _contains = contains;
            }

            #endregion

            #region Properties

            public string Name
            {
                get { return _name; }
                set 
                { 
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }

            public string Contains
            {
                get { return _contains; }
                set 
                { 
                    _contains = value;
                    OnPropertyChanged("Contains");
                }
            }

            #endregion

            #region Events

            public event PropertyChangedEventHandler PropertyChanged;

            protected internal void OnPropertyChanged(string propertyName)
            {
                // Raise the event.
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }

            #endregion
        }
        /// <summary>
        /// An ObservableCollection, so adds, removes and moves show in lvSets as soon as they
        /// happen.
        /// </summary>
        class DestinationSetItems : System.Collections.ObjectModel.ObservableCollection<DestinationSetItem>
        {
        }
    }
}
