/*
 * Backs the page that lists a process's associations and manages them through an action ribbon and
 * two SmartObject option groups. The page works on a shared AssociationsPropertyDefinition: it
 * lists the associations not flagged Deleted, and removal only sets that flag. Add and Edit hand
 * off to Common.ShowAssociationsWizard and then rebuild the list. The two settings buttons and the
 * synchronize button each open a modal window around a child page held in a field, so the OK
 * handler can reach it; the finally block disposes it. OnInitialized builds the ribbon before any
 * handler that touches the ribbon items can run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Collections.Generic;

using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Associations;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.VisualDesigners;
using WizardResources = SourceCode.Workflow.Wizards.Resources;

namespace SourceCode.Workflow.Wizards.Associations
{
    /// <summary>
    /// Interaction logic for AssociationsPropertyPage.xaml
    /// </summary>
    public partial class AssociationsPropertyPage : WizardPage
    {
        #region Fields

        Association _processAssociation;
        AssociationsPropertyDefinition _processAssociationDefinition;
        /// <summary>
        /// Process passed to ShowAssociationsWizard when adding or editing an association.
        /// </summary>
        Process _process;

        /// <summary>
        /// Ribbon buttons created in InitializeRibbon and torn down in DisposeRibbon; the enabling
        /// code assumes all four exist.
        /// </summary>
        K2RibbonItem removeRibbonItem;
        K2RibbonItem removeAllRibbonItem;
        K2RibbonItem addRibbonItem;
        K2RibbonItem editRibbonItem;
        /// <summary>
        /// Held in fields only while their modal window is open, so the OK handlers can call
        /// Synchronize or SaveData on them; set back to null in the finally blocks and in Dispose.
        /// </summary>
        SourceCode.Workflow.Wizards.SmartObjectServices.SmartObjectServicesSynchronizePage _synchronizePage;
        SourceCode.Workflow.Wizards.SmartObjectServices.SmartObjectCreationSettingsPage _settingsPage;
        #endregion

        #region Proeprties

        /// <summary>
        /// Wraps the same field as _processAssociationDefinition, so both names reach one shared
        /// definition object.
        /// </summary>
        AssociationsPropertyDefinition AssociationsPropertyDefinition
        {
            get { return _processAssociationDefinition; }
            set { _processAssociationDefinition = value; }
        }

        #endregion

        #region Events

        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// The fields are assigned before InitializeComponent because OnInitialized reads the
        /// definition's creation flags and mapping setting to fill the checkboxes.
        /// </summary>
        public AssociationsPropertyPage(AssociationsPropertyDefinition processAssociationDefinition, Association processAssociation, Process process)
        {
            _processAssociation = processAssociation;
            _processAssociationDefinition = processAssociationDefinition;
            _process = process;

            InitializeComponent();
            this.PageHelpIndex = "23005";
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Any exception during setup is shown in an error message box rather than passed on, so
        /// the page still opens with whatever was set before the failure.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            try
            {
                base.OnInitialized(e);
                this.Enabled = true;

                Common.InitializeResources(this);

                // The checkboxes start from the definition's CreateTask flags and designer-mapping
                // setting.
                this.chbCreateWorkflowSO.IsChecked = _processAssociationDefinition.WorkflowSmartObjectsCreation.CreateTask;
                this.chbCreateReportingSO.IsChecked = _processAssociationDefinition.ReportingSmartObjectsCreation.CreateTask;
                this.chbEnforceSOIntegrity.IsChecked = _processAssociationDefinition.UseSmartObjectServicesDesignerMapping;
                // The ribbon is built here, so the ribbon fields stay null until the page is
                // initialized.
                InitializeRibbon();
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.ErrorOK, ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The ribbon is torn down first; the modal pages are disposed only if a window is
                // still holding one.
                DisposeRibbon();

                if (_settingsPage != null)
                {
                    _settingsPage.Dispose();
                    _settingsPage = null;
                }

                if (_synchronizePage != null)
                {
                    _synchronizePage.Dispose();
                    _synchronizePage = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Rebinds the list each time the page is activated, so associations changed while another
        /// page was showing appear. Unlike Refresh, it leaves the ribbon's enabled state unchanged.
        /// </summary>
        protected override bool OnActivate()
        {
            InitializeListView();
            return true;
        }

        protected override void OnAfterPageDisplayed()
        {
            base.OnAfterPageDisplayed();
        }

        /// <summary>
        /// Builds a new list holding only associations not flagged Deleted, so the list view gets a
        /// new DataContext object on each call. For example, three associations with one flagged
        /// Deleted give a list of two.
        /// </summary>
        object BuildDataContext()
        {
            List<Association> associations = new List<Association>();
            foreach (Association association in this.AssociationsPropertyDefinition.Associations)
            {
                if (!association.Deleted)
                    associations.Add(association);
            }

            return associations;
        }

        /// <summary>
        /// Called after every add, edit or remove; it rebinds the list and recomputes which ribbon
        /// buttons are enabled.
        /// </summary>
        void Refresh()
        {
            this.lvProcessAssociations.DataContext = BuildDataContext();
            this.UpdateRibbonVisibility();
        }

        void InitializeListView()
        {
            this.lvProcessAssociations.DataContext = BuildDataContext();
        }

        /// <summary>
        /// Builds the ribbon in the order Add, separator, Edit, separator, Remove, separator,
        /// Remove All. Edit and Remove start disabled until something is selected.
        /// </summary>
        void InitializeRibbon()
        {
            // Add
            addRibbonItem = new K2RibbonItem();
            addRibbonItem.SetContent(Associations.Resources.Resources.lblRibbonItem_Add, Common.GetImage(Associations.Resources.Resources.Add));
            addRibbonItem.Click += new RoutedEventHandler(addRibbonItem_Click);
            actionRibbon.Items.Add(addRibbonItem);

            // Seperator
            actionRibbon.Items.Add(new K2RibbonSeperator());

            // Edit
            editRibbonItem = new K2RibbonItem();
            editRibbonItem.SetContent(Associations.Resources.Resources.lblRibbonItem_Edit, Common.GetImage(Associations.Resources.Resources.Edit));
            editRibbonItem.Click += new RoutedEventHandler(editRibbonItem_Click);
            editRibbonItem.IsEnabled = false;
            actionRibbon.Items.Add(editRibbonItem);

            // Seperator
            actionRibbon.Items.Add(new K2RibbonSeperator());

            // Remove
            removeRibbonItem = new K2RibbonItem();
            removeRibbonItem.SetContent(Associations.Resources.Resources.lblRibbonItem_Remove, Common.GetImage(Associations.Resources.Resources.Remove));
            removeRibbonItem.Click += new RoutedEventHandler(removeRibbonItem_Click);
            removeRibbonItem.IsEnabled = false;
            actionRibbon.Items.Add(removeRibbonItem);

            // Seperator
            actionRibbon.Items.Add(new K2RibbonSeperator());

            // Remove All
            removeAllRibbonItem = new K2RibbonItem();
            removeAllRibbonItem.SetContent(Associations.Resources.Resources.lblRibbonItem_RemoveAll, Common.GetImage(Associations.Resources.Resources.RemoveAll));
            removeAllRibbonItem.Click += new RoutedEventHandler(removeAllRibbonItem_Click);
            // Called after removeAllRibbonItem is assigned, because UpdateRibbonVisibility sets
            // IsEnabled on all three of Edit, Remove and Remove All.
            UpdateRibbonVisibility();
            actionRibbon.Items.Add(removeAllRibbonItem);
        }

        /// <summary>
        /// Each button has its Click handler detached, is disposed, taken off the ribbon and
        /// nulled. Since each field is checked for null first, a second call does nothing for that
        /// button. The -= works because a new delegate for the same method and target compares
        /// equal to the one added.
        /// </summary>
        void DisposeRibbon()
        {
            if (addRibbonItem != null)
            {
                addRibbonItem.Click -= new RoutedEventHandler(addRibbonItem_Click);
                addRibbonItem.Dispose();
                if (this.actionRibbon != null)
                    this.actionRibbon.Items.Remove(addRibbonItem);
                addRibbonItem = null;
            }

            if (editRibbonItem != null)
            {
                editRibbonItem.Click -= new RoutedEventHandler(editRibbonItem_Click);
                editRibbonItem.Dispose();
                if (this.actionRibbon != null)
                    this.actionRibbon.Items.Remove(editRibbonItem);
                editRibbonItem = null;
            }

            if (removeRibbonItem != null)
            {
                removeRibbonItem.Click -= new RoutedEventHandler(removeRibbonItem_Click);
                removeRibbonItem.Dispose();
                if (this.actionRibbon != null)
                    this.actionRibbon.Items.Remove(removeRibbonItem);
                removeRibbonItem = null;
            }

            if (removeAllRibbonItem != null)
            {
                removeAllRibbonItem.Click -= new RoutedEventHandler(removeAllRibbonItem_Click);
                removeAllRibbonItem.Dispose();
                if (this.actionRibbon != null)
                    this.actionRibbon.Items.Remove(removeAllRibbonItem);
                removeAllRibbonItem = null;
            }

            // Clearing the items also drops the three separators, which have no fields of their
            // own.
            if (actionRibbon != null)
            {
                actionRibbon.Items.Clear();
                actionRibbon = null;
            }
        }

        /// <summary>
        /// Shared by the Edit button and a double-click on the list. It only acts when the
        /// selection is an Association; the selected object is passed to the wizard to edit, and
        /// the list is then rebuilt.
        /// </summary>
        void EditAssociation()
        {
            try
            {
                if (this.lvProcessAssociations.SelectedItem is Association)
                {
                    Association processAssociation = this.lvProcessAssociations.SelectedItem as Association;

                    Common.ShowAssociationsWizard(this._process, this.Wizard.Host.WindowHandle, processAssociation);

                    this.Refresh();
                }
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.ErrorOK, ex.Message.ToString());
            }
        }

        void addRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null association asks the wizard for a new association rather than an edit;
                // Refresh then shows it if it was added to the definition.
                Common.ShowAssociationsWizard(this._process, this.Wizard.Host.WindowHandle, null);
                this.Refresh();
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.ErrorOK, ex.Message.ToString());
            }
        }

        void editRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            EditAssociation();
        }

        /// <summary>
        /// Asks for Yes/No confirmation first. A removal only sets Deleted, so the object stays in
        /// the definition's collection and BuildDataContext filters it out.
        /// </summary>
        void removeRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.lvProcessAssociations.SelectedItem is Association)
                {
                    ModalWindowButtonTypes[] buttons = { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No };
                    ModalWindowButtonTypes response = Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Question, Associations.Resources.Resources.lblRemoveSingleAssociation, buttons);

                    if (response == ModalWindowButtonTypes.Yes)
                    {
                        Association processAssociation = this.lvProcessAssociations.SelectedItem as Association;
                        processAssociation.Deleted = true;

                        Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.ErrorOK, ex.Message.ToString());
            }
        }

        /// <summary>
        /// After one confirmation, every association in the collection is flagged Deleted,
        /// including ones already flagged, and the list is rebuilt empty.
        /// </summary>
        void removeAllRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ModalWindowButtonTypes[] buttons = { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No };
                ModalWindowButtonTypes response = Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Question, Associations.Resources.Resources.lblRemoveAssociations, buttons);

                if (response == ModalWindowButtonTypes.Yes)
                {
                    foreach (Association processAssociation in this.AssociationsPropertyDefinition.Associations)
                    {
                        processAssociation.Deleted = true;
                    }
                    Refresh();
                }
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.ErrorOK, ex.Message.ToString());
            }
        }

        /// <summary>
        /// Both branches enable Edit and Remove for any non-null selection. When the selection
        /// becomes empty, nothing here disables them; that happens on the next Refresh.
        /// </summary>
        private void lvProcessAssociations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.lvProcessAssociations != null && this.lvProcessAssociations.SelectedItem != null)
            {
                if (this.lvProcessAssociations.SelectedItem is Association)
                {
                    this.editRibbonItem.IsEnabled = true;
                    this.removeRibbonItem.IsEnabled = true;
                }
                else
                {
                    this.editRibbonItem.IsEnabled = true;
                    this.removeRibbonItem.IsEnabled = true;
                }
            }
        }

        private void lvProcessAssociations_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            EditAssociation();
        }

        /// <summary>
        /// Both checks always run, so both error markers can show at once. A group fails when its
        /// checkbox is ticked but none of the process, activity or event flags is set. For example,
        /// workflow ticked with all three workflow flags false gives an error on the workflow
        /// Settings button and returns false.
        /// </summary>
        protected override bool OnValidate()
        {
            bool isValid = true;
            if (this.chbCreateWorkflowSO.IsChecked.Value && !this.AssociationsPropertyDefinition.WorkflowSmartObjectsCreation.CreateProcessSmartObjects
                    && !this.AssociationsPropertyDefinition.WorkflowSmartObjectsCreation.CreateActivitySmartObjects
                                && !this.AssociationsPropertyDefinition.WorkflowSmartObjectsCreation.CreateEventSmartObjects )
            {
                this.ShowK2Error(this.btnCreateWorkflowSOSettings, "Create Workflow SmartObjects enabled but no Process/Activity/Event SmartObject creation enabled. Use the 'Settings' button to resolve this.");
                isValid = false;
            }

            if (this.chbCreateReportingSO.IsChecked.Value && !this.AssociationsPropertyDefinition.ReportingSmartObjectsCreation.CreateProcessSmartObjects
                                && !this.AssociationsPropertyDefinition.ReportingSmartObjectsCreation.CreateActivitySmartObjects
                                && !this.AssociationsPropertyDefinition.ReportingSmartObjectsCreation.CreateEventSmartObjects)
            {
                this.ShowK2Error(this.btnCreateReportingSOSettings, "Create Workflow Reporting SmartObjects enabled but no Process/Activity/Event SmartObject creation enabled. Use the 'Settings' button to resolve this.");
                isValid = false;
            }

            return isValid;
        }
        #endregion

        /// <summary>
        /// Edit and Remove follow whether the list has a selection. Remove All is enabled as soon
        /// as one association in the full collection, Deleted flags included, has a non-null
        /// BindingObject; the loop stops at the first one.
        /// </summary>
        private void UpdateRibbonVisibility()
        {
            if (this.lvProcessAssociations.SelectedItem != null)
            {
                this.removeRibbonItem.IsEnabled = true;
                this.editRibbonItem.IsEnabled = true;

            }
            else
            {
                this.removeRibbonItem.IsEnabled = false;
                this.editRibbonItem.IsEnabled = false;
            }

            bool enableRemoveAll = false;
            foreach (var assoc in _processAssociationDefinition.Associations)
            {
                if (assoc.BindingObject != null)
                {
                    enableRemoveAll = true;
                    break;
                }
            }
            this.removeAllRibbonItem.IsEnabled = enableRemoveAll;
        }


        #region SmartObject Management code

        /// <summary>
        /// The page is kept in _synchronizePage so modalPage_OKClicked can call Synchronize. The
        /// window is sized from the page's Width and Height, truncated to int, and titled with the
        /// button's text.
        /// </summary>
        private void btnSynchronizeSO_Click(object sender, RoutedEventArgs e)
        {
            IModalWindow wnd = null;

            try
            {
                _synchronizePage = new SourceCode.Workflow.Wizards.SmartObjectServices.SmartObjectServicesSynchronizePage(this.AssociationsPropertyDefinition, this.Wizard);
                wnd = this.Wizard.Host.ShowModalWindow(new IWizardPage[] { _synchronizePage }, new System.Drawing.Size((int)_synchronizePage.Width, (int)_synchronizePage.Height), false);
                wnd.SetTitle(btnSynchronizeSO.Content.ToString());
                wnd.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(modalPage_OKClicked);
                wnd.Show();
            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.ErrorOK, WizardResources.MessageBoxTitle_General, ex.Message.ToString(), new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }
            finally
            {
                // Whether Show returned normally or threw, the handler is detached and both the
                // window and the page are disposed and cleared.
                if (wnd != null)
                {
                    wnd.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(modalPage_OKClicked);
                    wnd.Dispose();
                    wnd = null;
                }

                if (_synchronizePage != null)
                {
                    _synchronizePage.Dispose();
                    _synchronizePage = null;
                }
            }
        }

        /// <summary>
        /// Depends on _synchronizePage still being set, which holds only while
        /// btnSynchronizeSO_Click has its window open.
        /// </summary>
        void modalPage_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            _synchronizePage.Synchronize();
        }

        /// <summary>
        /// The workflow group's settings window disables the activity option and enables the event
        /// option.
        /// </summary>
        private void btnCreateWorkflowSOSettings_Click(object sender, RoutedEventArgs e)
        {
            ShowSettings(btnCreateWorkflowSOSettings.Content.ToString(),
                        this.AssociationsPropertyDefinition.WorkflowSmartObjectsCreation,
                        false,
                        true,
                        SourceCode.Workflow.Wizards.SmartObjectServices.SmartObjectCreationSettingsPage.SettingsType.Workflow);
        }

        /// <summary>
        /// The reporting group's settings window enables both the activity and the event option.
        /// </summary>
        private void btnCreateReportingSOSettings_Click(object sender, RoutedEventArgs e)
        {
            ShowSettings(btnCreateReportingSOSettings.Content.ToString(),
                            this.AssociationsPropertyDefinition.ReportingSmartObjectsCreation,
                            true,
                            true,
                            SourceCode.Workflow.Wizards.SmartObjectServices.SmartObjectCreationSettingsPage.SettingsType.WorkflowReporting);

        }

        /// <summary>
        /// Same open, handle OK, dispose pattern as the synchronize window. The two booleans set
        /// IsEnabled on the settings page's activity and event checkboxes before the window is
        /// shown, and settingType is passed to the page.
        /// </summary>
        void ShowSettings(string title, SourceCode.Workflow.Design.SmartObjectServices.SmartObjectCreation smartObjectCreation, bool activityEnabled, bool eventEnabled, SourceCode.Workflow.Wizards.SmartObjectServices.SmartObjectCreationSettingsPage.SettingsType settingType)
        {
            IModalWindow wnd = null;

            try
            {
                _settingsPage = new SourceCode.Workflow.Wizards.SmartObjectServices.SmartObjectCreationSettingsPage(smartObjectCreation, settingType, this.Wizard);
                _settingsPage.chkSmartObjectCreationSettingsPage_Activity.IsEnabled = activityEnabled;
                _settingsPage.chkSmartObjectCreationSettingsPage_Event.IsEnabled = eventEnabled;
                wnd = this.Wizard.Host.ShowModalWindow(new IWizardPage[] { _settingsPage }, new System.Drawing.Size((int)_settingsPage.Width, (int)_settingsPage.Height), false);
                wnd.SetTitle(title);
                wnd.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(settingsPage_OKClicked);
                wnd.Show();
            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.ErrorOK, WizardResources.MessageBoxTitle_General, ex.Message.ToString(), new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }
            finally
            {
                if (wnd != null)
                {
                    wnd.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(settingsPage_OKClicked);
                    wnd.Dispose();
                    wnd = null;
                }

                if (_settingsPage != null)
                {
                    _settingsPage.Dispose();
                    _settingsPage = null;
                }
            }
        }

        /// <summary>
        /// SaveData runs only when OK is clicked, so closing the window another way skips it.
        /// </summary>
        void settingsPage_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            _settingsPage.SaveData();
        }

        /// <summary>
        /// Enables the reporting Settings button exactly when its checkbox is ticked, reading
        /// IsChecked rather than assuming a checked state.
        /// </summary>
        private void chbCreateReportingSO_Checked(object sender, RoutedEventArgs e)
        {
            this.btnCreateReportingSOSettings.IsEnabled = this.chbCreateReportingSO.IsChecked.Value;
        }

        private void chbCreateWorkflowSO_Checked(object sender, RoutedEventArgs e)
        {
            this.btnCreateWorkflowSOSettings.IsEnabled = this.chbCreateWorkflowSO.IsChecked.Value;
        }
        #endregion
    }
}
