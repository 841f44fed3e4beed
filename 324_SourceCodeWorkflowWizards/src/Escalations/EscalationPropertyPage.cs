/*
 * Shows the escalations of the process, activity or event held in DataObject in a list view, with
 * ribbon buttons to add, edit, remove or remove all of them and to open the code of a selected
 * escalation. Adding or editing runs a modal mini wizard: EscalationMiniWizard chooses or creates
 * the escalation in EscItem, opens a designer transaction, builds the pages with GetPages and
 * shows the window. The Finish handler commits the transaction, and the Cancel and window-closed
 * handlers cancel it. While the window is open, the Next handler enables only the rule and action
 * detail pages that match the type chosen on the rule and action pages, finding them by type in
 * _pages. _pages, _miniWizardTransaction and _manageAdvancedSettings are shared between the mini
 * wizard and these handlers. The first two are reset when the wizard ends, and then the list and
 * the ribbon buttons are refreshed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using System.Drawing;
using System.Drawing.Imaging;
using System.ServiceModel;
using System.Security.Principal;



using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Authoring;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Wizards;
using SourceCode.Workflow.Wizards.Mail;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Mail;
using SourceCode.Workflow.Design.Escalations;
using SourceCode.Workflow.Design.Escalations.Action;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.Mail.Authoring;
using SourceCode.Workflow.Plugins.Escalations.Action;
using SourceCode.Workflow.Plugins.Escalations.Authoring;
using SourceCode.Workflow.Plugins.Escalations.Rule;

namespace SourceCode.Workflow.Wizards.Escalations
{
    /// <summary>
    /// Interaction logic for EscalationPropertyPage.xaml
    /// </summary>
    public partial class EscalationPropertyPage : WizardPage
    {
        #region Private Member Variables

        /// <summary>
        /// Pages of the mini wizard that is open now. EscalationMiniWizard sets them just before
        /// the window opens and sets them back to null in its finally block, so MailAttachmentPage,
        /// GetWizardPageIndex and the Next handler only have pages to work on while the window is
        /// open.
        /// </summary>
        private IWizardPage[] _pages;
        /// <summary>
        /// Escalation being added or edited in the mini wizard. It stays set after the window
        /// closes, so that RefreshListView can reselect it in the list.
        /// </summary>
        private Escalation _escitem;
        /// <summary>
        /// Transaction opened for one run of the mini wizard. Finish commits it, Cancel or closing
        /// the window cancels it, and the finally block of EscalationMiniWizard clears it.
        /// </summary>
        private DesignerTransaction _miniWizardTransaction = null;

        /// <summary>
        /// Built by GetPages for the current escalation. Its Page is the advanced settings page of
        /// the mini wizard, and on Finish that page's SMTP setting is copied back into an email
        /// action.
        /// </summary>
        private Wizards.AdvancedSettings.ManageAdvancedSettings _manageAdvancedSettings;

        #endregion


        #region Constructor
        #region OpenK2Wizard (0)

        /// <summary>
        /// Initializes a new instance of the <see cref="EscalationPropertyPage"/> class.
        /// </summary>
        /// <param name="k2object">The <see cref="PersistableContainerObject">CALRELIO object</see> concerned.</param>
        public EscalationPropertyPage(PersistableContainerObject k2object)
            : base(k2object)
        {
            // InitializeComponent must come first because every later step touches the XAML
            // controls. LoadData then sets the column headers, fills the list and sets the
            // buttons. CheckForDocumentService may hide the view code button after that.
            InitializeComponent();
            InitializeResources();

            LoadData();

            CheckForDocumentService(Project);

            this.PageHelpIndex = "38001";
        }

        #endregion
        #endregion


        #region Public & Private Properties
        #region DesignManager (0)
        /// <summary>
        /// Gets the current Project.
        /// </summary>
        /// <value>The Project.</value>
        private IProject Project
        {
            get
            {
                // Only a Process, Activity or Event data object has a project. Any other object
                // gives null, and CheckForDocumentService then skips its check.
                if (this.DataObject is Process)
                    return (this.DataObject as Process).Project;
                else if (this.DataObject is Activity)
                    return (this.DataObject as Activity).Project;
                else if (this.DataObject is Event)
                    return (this.DataObject as Event).Project;
                else
                    return null;
            }
        }

        private EscalationCollection EscCollection
        {
            get
            {
                // Uses the same type dispatch as Project. For any other data object it is null,
                // and RefreshListView then leaves the list source unchanged.
                if (this.DataObject is Process)
                    return (this.DataObject as Process).Escalations;
                else if (this.DataObject is Activity)
                    return (this.DataObject as Activity).Escalations;
                else if (this.DataObject is Event)
                    return (this.DataObject as Event).Escalations;
                else
                    return null;
            }
        }


        private Escalation EscItem
        {
            get
            {
                return _escitem;
            }
            set
            {
                _escitem = value;
            }
        }

        private MailEventItemAttachmentPropertyPage MailAttachmentPage
        {
            get
            {
                // Finds the attachment page by its exact type in _pages, so this only works while
                // the mini wizard pages exist. GetWizardPageIndex gives -1 when no such page is
                // found.
                int position = GetWizardPageIndex(typeof(MailEventItemAttachmentPropertyPage));

                return _pages[position] as MailEventItemAttachmentPropertyPage;
            }
        }
        #endregion
        #endregion


        #region Protected Methods

        protected override void OnAfterPageDisplayed()
        {
            base.OnAfterPageDisplayed();

            // Set size as per content
            lvEscalations.MinWidth = lvEscalations.ActualWidth;
            // A measured width of 0 would clamp MaxWidth to zero, so the maximum is only fixed
            // once layout has given the list a real width. The height below follows the same rule.
            // After the first real layout, the list keeps that size whatever its content.
            if (lvEscalations.ActualWidth > 0)
                lvEscalations.MaxWidth = lvEscalations.ActualWidth;

            lvEscalations.MinHeight = lvEscalations.ActualHeight;
            if (lvEscalations.ActualHeight > 0)
                lvEscalations.MaxHeight = lvEscalations.ActualHeight;
        }

        protected override bool OnActivate()
        {
            // Reloading on every activation keeps the list and buttons in step with changes made
            // while the page was not shown.
            LoadData();

            return true;
        }

        protected override bool OnDeactivate()
        {
            // SaveData has an empty body, so leaving the page always succeeds and stores nothing.
            SaveData();

            return true;
        }

        protected override bool OnValidate()
        {
            // ValidData always returns true, so this page never blocks navigation.
            return ValidData();
        }

        #region  Dispose (0)

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="EscalationPropertyPage"/> class and 
        /// optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual new void Dispose(bool disposing)
        {
            // The pages and the escalation are disposed only on the managed path. _escitem is set
            // to null on both paths before the base class disposes.
            if (disposing)
            {
                if (_miniWizardTransaction != null)
                    _miniWizardTransaction = null;

                if (_pages != null)
                {
                    // Each mini wizard page is disposed before the array is dropped. _pages is
                    // normally already null here, because EscalationMiniWizard clears it when it
                    // ends.
                    foreach (IWizardPage page in _pages)
                    {
                        page.Dispose();
                    }

                    _pages = null;
                }

                // Disposes the last escalation added or edited through the mini wizard.
                if (_escitem != null)
                    _escitem.Dispose();
            }

            _escitem = null;

            base.Dispose(disposing);
        }
        #endregion

        #endregion
        #region Private Methods

        #region Events & Overrides

        private void addRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            // With no escalation passed in, the mini wizard creates a new one and adds it to the
            // collection.
            EscalationMiniWizard();
            SetRibbonButtonsAccordingToSelectedItem();
        }
        private void editRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            // Edit opens only the escalation that WPF reports as SelectedItem, even when several
            // rows are selected.
            if (this.lvEscalations.SelectedItem != null)
            {
                EscalationMiniWizard((Escalation)this.lvEscalations.SelectedItem);
            }

            SetRibbonButtonsAccordingToSelectedItem();
        }

        private void removeAllRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            // The collection is cleared only after the user answers Yes. An exception from Clear
            // is shown in an error box and not rethrown, and after a Yes the ribbon buttons are
            // updated either way.
            if (VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                this.Wizard.Host.WindowHandle,
                ModalWindowIconTypes.Question,
                Wizards.Resources.MessageBoxTitle_General,
                Escalations.Resources.Resource.confirmation_RemoveEscalationAll,
                ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No) == ModalWindowButtonTypes.Yes)
            {
                try
                {
                    this.EscCollection.Clear();
                    RefreshListView();
                }
                catch (Exception ex)
                {
                    VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                        Wizard.Host.WindowHandle,
                        ModalWindowIconTypes.Error,
                        Wizards.Resources.MessageBoxTitle_General,
                        ex.Message.ToString(),
                        ModalWindowButtonTypes.OK);
                }
                SetRibbonButtonsAccordingToSelectedItem();
            }
        }

        private void viewCodeRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            // SaveData runs before the selection check, and its body is empty in this class.
            SaveData();

            if (this.lvEscalations.SelectedItem != null)
            {

                try
                {
                    Escalation esc = (Escalation)this.lvEscalations.SelectedItem;

                    // Call the extender OpenWindow methods
                    esc.Rule.Extender.OpenWindow();
                    // The rule code window opens first and the action code window second. If
                    // opening the rule window throws, the action window never opens and the host
                    // stays open, because the catch only reports the error.
                    esc.Action.Extender.OpenWindow();
                    // The wizard host is closed only after both code windows have opened.
                    Wizard.Host.Close(true);
                }
                catch (Exception ex)
                {
                    VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                        Wizard.Host.WindowHandle,
                        ModalWindowIconTypes.Error,
                        Wizards.Resources.MessageBoxTitle_General,
                        ex.Message.ToString(),
                        ModalWindowButtonTypes.OK);
                }
            }
        }

        private void removeRibbonItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                            this.Wizard.Host.WindowHandle,
                            ModalWindowIconTypes.Question,
                            Wizards.Resources.MessageBoxTitle_General,
                            Escalations.Resources.Resource.confirmation_RemoveEscalation,
                            ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No) == ModalWindowButtonTypes.Yes)
                {
                    // Every selected row is removed, not only SelectedItem. Each row goes through
                    // RemoveEscalation on the underlying collection.
                    foreach (object item in this.lvEscalations.SelectedItems)
                    {
                        RemoveEscalation((Escalation)item);
                    }

                    // Clearing the selection before rebinding lets SetSelectedEscalationItem
                    // reselect EscItem if it is still in the list, or else scroll to the first
                    // row.
                    this.lvEscalations.SelectedItems.Clear();
                    RefreshListView();
                }
            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                            Wizard.Host.WindowHandle,
                            ModalWindowIconTypes.Error,
                            Wizards.Resources.MessageBoxTitle_General,
                            ex.Message.ToString(),
                            ModalWindowButtonTypes.OK);
            }
            SetRibbonButtonsAccordingToSelectedItem();
        }

        private void viewRuleCodeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.lvEscalations.SelectedItem != null)
            {
                try
                {
                    // EscItem is set to the selected escalation, so a later refresh of this page
                    // reselects it.
                    this.EscItem = (Escalation)this.lvEscalations.SelectedItem;
                    SaveData();

                    // Call the extender OpenWindow methods
                    this.EscItem.Rule.Extender.OpenWindow();
                    Wizard.Host.Close(true);
                }
                catch (Exception ex)
                {
                    VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                        Wizard.Host.WindowHandle,
                        ModalWindowIconTypes.Error,
                        Wizards.Resources.MessageBoxTitle_General,
                        ex.Message.ToString(),
                        ModalWindowButtonTypes.OK);
                }
            }
        }

        /// <summary>
        /// Same flow as the rule handler, but it opens only the action's code window.
        /// InitializeResources hides this menu item when the code editing feature is not enabled.
        /// </summary>
        private void viewActionCodeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.lvEscalations.SelectedItem != null)
            {
                try
                {
                    this.EscItem = (Escalation)this.lvEscalations.SelectedItem;
                    SaveData();

                    // Call the extender OpenWindow methods
                    this.EscItem.Action.Extender.OpenWindow();
                    Wizard.Host.Close(true);
                }
                catch (Exception ex)
                {
                    VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                        Wizard.Host.WindowHandle,
                        ModalWindowIconTypes.Error,
                        Wizards.Resources.MessageBoxTitle_General,
                        ex.Message.ToString(),
                        ModalWindowButtonTypes.OK);
                }
            }
        }
        private void lvEscalations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetRibbonButtonsAccordingToSelectedItem();
        }

        private void lvEscalations_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with nothing selected opens nothing and only refreshes the ribbon
            // buttons.
            if (this.lvEscalations.SelectedItem != null)
                EscalationMiniWizard((Escalation)this.lvEscalations.SelectedItem);

            SetRibbonButtonsAccordingToSelectedItem();
        }

        private void Wizard_WizardModeChanged(object sender, EventArgs e)
        {
            // Keeps the advanced-only mini wizard pages in line with the wizard's mode.
            // EscalationMiniWizard subscribes this handler only while its window is shown.
            if (this.Wizard.WizardMode == WizardModes.Advanced)
            {
                SetAdvancedModePagesVisibility(true);
            }
            else
            {
                SetAdvancedModePagesVisibility(false);
            }
        }
        #endregion


        #region Methods

        private void InitializeResources()
        {
            try
            {
                // The base name must match this assembly's embedded resources. ResManager applies
                // its strings to the page before the ribbon items get their own texts and images.
                using (ResManager resManager = new ResManager("SourceCode.Workflow.Wizards.Escalations.Resources.Resource"))
                {
                    resManager.InitializeResources(this);

                    this.addRibbonItem.SetContent(Escalations.Resources.Resource.ribbonEscalationPropertyPage_Add, GetImage(Escalations.Resources.Resource.AddImage));
                    this.editRibbonItem.SetContent(Escalations.Resources.Resource.ribbonEscalationPropertyPage_Edit, GetImage(Escalations.Resources.Resource.EditImage));
                    this.removeRibbonItem.SetContent(Escalations.Resources.Resource.ribbonEscalationPropertyPage_Remove, GetImage(Escalations.Resources.Resource.RemoveImage));
                    this.removeAllRibbonItem.SetContent(Escalations.Resources.Resource.ribbonEscalationPropertyPage_RemoveAll, GetImage(Escalations.Resources.Resource.RemoveAllImage));
                    this.viewCodeRibbonItem.SetContent(Escalations.Resources.Resource.ribbonEscalationPropertyPage_ViewCode, GetImage(Escalations.Resources.Resource.ViewAllCodeImage));

                    this.viewRuleCodeMenuItem.Header = Escalations.Resources.Resource.ribbonEscalationPropertyPage_ViewCode_Rule;
                    this.viewActionCodeMenuItem.Header = Escalations.Resources.Resource.ribbonEscalationPropertyPage_ViewCode_Action;


                    // When the license provider reports the code editing feature as disabled, the
                    // view all code button and the action code menu item are hidden. The rule code
                    // menu item stays visible.
                    if (!K2LicenseProvider.IsFeatureEnabled("Allow Code Editing"))
                    {
                        viewCodeRibbonItem.Visibility = Visibility.Hidden;
                        viewActionCodeMenuItem.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                        Wizard.Host.WindowHandle,
                        ModalWindowIconTypes.Error,
                        Wizards.Resources.MessageBoxTitle_General,
                        ex.Message.ToString(),
                        ModalWindowButtonTypes.OK);
            }
        }

        private void InitializeListView()
        {
            try
            {
                // Set the header of the pages to display the appropriate values - Changing this will affect the UI design..
                GridView gridView = (GridView)this.lvEscalations.View;
                // Columns are set by index, so the XAML GridView must have at least three columns,
                // in Name, Rule, Action order.
                gridView.Columns[0].Header = Escalations.Resources.Resource.lvEscalationPropertyPage_Name;
                gridView.Columns[1].Header = Escalations.Resources.Resource.lvEscalationPropertyPage_Rule;
                gridView.Columns[2].Header = Escalations.Resources.Resource.lvEscalationPropertyPage_Action;
            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                        Wizard.Host.WindowHandle,
                        ModalWindowIconTypes.Error,
                        Wizards.Resources.MessageBoxTitle_General,
                        ex.Message.ToString(),
                        ModalWindowButtonTypes.OK);
            }
        }
        private void RefreshListView()
        {
            if (this.EscCollection != null)
            {
                // Setting ItemsSource to the collection and then calling Items.Refresh redraws the
                // rows from the collection's current contents after adds and removes.
                this.lvEscalations.ItemsSource = this.EscCollection;
                this.lvEscalations.Items.Refresh();

                // The last row is scrolled into view so that a newly added escalation is visible.
                // An empty list has nothing to scroll to.
                if (this.lvEscalations.Items.Count > 0)
                    this.lvEscalations.ScrollIntoView(this.lvEscalations.Items[this.lvEscalations.Items.Count - 1]);
            }

            // Runs even when EscCollection is null, so the selection still follows EscItem.
            SetSelectedEscalationItem();
        }

        private void SetSelectedEscalationItem()
        {
            // Replaces any multi-selection with EscItem alone. If EscItem is null or not in the
            // list, nothing stays selected and the view scrolls to the first row instead.
            this.lvEscalations.SelectedItems.Clear();
            this.lvEscalations.SelectedItem = this.EscItem;

            if (this.lvEscalations.SelectedItem != null)
                this.lvEscalations.ScrollIntoView(this.lvEscalations.SelectedItem);
            else
                if (this.lvEscalations.Items.Count > 0)
                    this.lvEscalations.ScrollIntoView(this.lvEscalations.Items[0]);
        }

        private void EscalationMiniWizard()
        {
            EscalationMiniWizard(null);
        }
        /// <summary>
        /// Runs the add or edit mini wizard synchronously. The window is modal, so Show returns
        /// only after the user finishes, cancels or closes it. The handlers attached before Show
        /// commit or cancel _miniWizardTransaction while the window is open.
        /// </summary>
        private void EscalationMiniWizard(Escalation escalation)
        {
            // Create the Modal Window object
            IModalWindow miniWizardWindow = null;
            bool newEscalation = false;

            try
            {
                // With no service provider there is no designer transaction to open, so the error
                // text is thrown and then shown by the catch below.
                if (this.Wizard.Host.ServiceProvider == null)
                {
                    throw new Exception(Escalations.Resources.Resource.pageEscalationPropertyPage_Select_Activity);
                }

                // The transaction is opened before a new escalation is created and added, so the
                // add is made while the transaction is open.
                _miniWizardTransaction = WizardHelper.GetDesignerTransaction(this.Wizard.Host.ServiceProvider, "Run Escalation Mini Wizard");

                //Logic for updating an escalation
                if (escalation != null)
                {
                    EscItem = escalation;
                }
                else
                {
                    //Logic for adding a new escalation
                    EscItem = CreateNewEscalationInstance();
                    // newEscalation only decides the window title.
                    newEscalation = true;
                }

                // Pages are built only after EscItem is chosen, because every page is constructed
                // around that escalation.
                _pages = GetPages(this.EscItem);

                // For an email action, the attachment and advanced settings pages start hidden or
                // shown according to the action's own RunAdvanceMode flag, not the wizard's
                // current mode.
                if (this.EscItem.Action is EmailEscalationAction)
                {
                    SetAdvancedModePagesVisibility((this.EscItem.Action as EmailEscalationAction).RunAdvanceMode);
                }

                this.Wizard.WizardModeChanged += new EventHandler(Wizard_WizardModeChanged);

                // The window size comes from the first page, which in GetPages is always the
                // welcome page.
                miniWizardWindow = this.Wizard.Host.ShowModalWindow(_pages,
                                                                    new System.Drawing.Size((int)(this._pages[0] as WizardPage).Width, (int)(this._pages[0] as WizardPage).Height),
                                                                    false); //false = modal

                // Text boxes on several pages need the new window as their parent, and that window
                // only exists once ShowModalWindow has returned.
                UpdatePageCollectionWithWindowHandle(miniWizardWindow, _pages);

                // Attach the Event Handlers
                miniWizardWindow.NextClicked += new EventHandler<ModalWindowButtonClickEventArgs>(EscalationMiniWizard_NextClicked);
                miniWizardWindow.FinishClicked += new EventHandler<ModalWindowButtonClickEventArgs>(EscalationMiniWizard_FinishClicked);
                miniWizardWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(EscalationMiniWizard_CancelClicked);
                miniWizardWindow.WindowClosed += new EventHandler(EscalationMiniWizard_WindowClosed);

                // Get and set the formats of the window
                if (newEscalation == true)
                    miniWizardWindow.SetTitle(Escalations.Resources.Resource.miniWizardTitle_AddEscalation);
                else
                    miniWizardWindow.SetTitle(Escalations.Resources.Resource.miniWizardTitle_EditEscalation);


                miniWizardWindow.EnableStandardWizardBehaviour();
                miniWizardWindow.ShowButton(ModalWindowButtonTypes.Next);
                miniWizardWindow.ShowButton(ModalWindowButtonTypes.Finish);
                miniWizardWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                miniWizardWindow.ShowButton(ModalWindowButtonTypes.Help);


                // Blocks until the window closes. The handlers are detached afterwards, so a later
                // run does not fire them twice on a reused window or wizard.
                miniWizardWindow.Show();

                // Release the event handles
                miniWizardWindow.NextClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(EscalationMiniWizard_NextClicked);
                miniWizardWindow.FinishClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(EscalationMiniWizard_FinishClicked);
                miniWizardWindow.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(EscalationMiniWizard_CancelClicked);
                miniWizardWindow.WindowClosed -= new EventHandler(EscalationMiniWizard_WindowClosed);
                this.Wizard.WizardModeChanged -= new EventHandler(Wizard_WizardModeChanged);
            }
            catch (Exception ex)
            {
                // Any failure while preparing or running the window is shown as an error box and
                // not rethrown.
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                        Wizard.Host.WindowHandle,
                        ModalWindowIconTypes.Error,
                        Wizards.Resources.MessageBoxTitle_General,
                        ex.Message.ToString(),
                        ModalWindowButtonTypes.OK);
            }
            finally
            {
                // Shared state is dropped on every exit path, so the handlers and
                // MailAttachmentPage cannot reach stale pages. EscItem is kept, so the refresh
                // below reselects the escalation just handled.
                miniWizardWindow = null;
                _miniWizardTransaction = null;
                _pages = null;

                RefreshListView();
                SetRibbonButtonsAccordingToSelectedItem();
            }
        }

        /// <summary>
        /// Builds the page order that the Next handler and GetWizardPageIndex rely on. The order is
        /// welcome, general, rule type, the on, after and interval detail pages, working hours,
        /// action type, the mail header, body and attachment pages, advanced settings, redirect
        /// (activities only), goto (processes and activities), and finished. All pages share one
        /// escalation, and most get the parent wizard.
        /// </summary>
        private IWizardPage[] GetPages(Escalation esc)
        {
            List<IWizardPage> pages = new List<IWizardPage>();

            pages.Add(new WelcomePage(esc));
            (pages[pages.Count - 1] as WelcomePage).baseWizard = base.Wizard;
            pages.Add(new EscalationGeneralPage(esc));
            (pages[pages.Count - 1] as EscalationGeneralPage).baseWizard = base.Wizard;
            pages.Add(new EscalationRulePage(esc));
            (pages[pages.Count - 1] as EscalationRulePage).baseWizard = base.Wizard;
            pages.Add(new EscalationRuleOnPage(esc));
            (pages[pages.Count - 1] as EscalationRuleOnPage).baseWizard = base.Wizard;
            pages.Add(new EscalationRuleAfterPage(esc));
            (pages[pages.Count - 1] as EscalationRuleAfterPage).baseWizard = base.Wizard;
            pages.Add(new EscalationRuleIntervalPage(esc));
            (pages[pages.Count - 1] as EscalationRuleIntervalPage).baseWizard = base.Wizard;
            pages.Add(new EscalationWorkingHoursPage(esc));
            (pages[pages.Count - 1] as EscalationWorkingHoursPage).baseWizard = base.Wizard;
            pages.Add(new EscalationActionPage(esc));
            (pages[pages.Count - 1] as EscalationActionPage).baseWizard = base.Wizard;
            pages.Add(new MailEventItemHeaderPropertyPage(esc));
            (pages[pages.Count - 1] as MailEventItemHeaderPropertyPage).baseWizard = base.Wizard;
            (pages[pages.Count - 1] as MailEventItemHeaderPropertyPage).WizardHost = base.Wizard.Host;
            ((WizardPage)pages[pages.Count - 1]).PageHelpIndex = "38014";
            pages.Add(new MailEventItemBodyPropertyPage(esc));
            (pages[pages.Count - 1] as MailEventItemBodyPropertyPage).baseWizard = base.Wizard;
            ((WizardPage)pages[pages.Count - 1]).PageHelpIndex = "38015";
            pages.Add(new MailEventItemAttachmentPropertyPage(esc));
            (pages[pages.Count - 1] as MailEventItemAttachmentPropertyPage).BaseWizard = base.Wizard;
            Dictionary<Type, K2Field> requiredSettings = new Dictionary<Type, K2Field>();
            requiredSettings.Add(typeof(SMTPField), new K2Field(esc));
            // GetPages is always called with EscItem, so the SMTP setting handed to the advanced
            // settings manager belongs to the same escalation as esc.
            this._manageAdvancedSettings = new Wizards.AdvancedSettings.ManageAdvancedSettings(this.GetAdvancedSettings(this.EscItem), base.Wizard);
            this._manageAdvancedSettings.Page.Tag = "Required";
            // Outside advanced mode the advanced settings page loads its data right away. In
            // advanced mode it is left to load later.
            if (this.Wizard.WizardMode != WizardModes.Advanced)
            {
                this._manageAdvancedSettings.Page.LoadData();
            }
            pages.Add(this._manageAdvancedSettings.Page);
            ((WizardPage)pages[pages.Count - 1]).PageHelpIndex = "38016";
            // Redirect applies only to activities, so a process or event gets no redirect page.
            // The Next handler checks the same condition before looking the page up.
            if (this.DataObject is Activity)
            {
                pages.Add(new EscalationActionRedirectPage(esc));
                (pages[pages.Count - 1] as EscalationActionRedirectPage).baseWizard = base.Wizard;
            }
            // Processes and activities get a goto page, events do not. For an activity this page
            // lands at index 13, after redirect at 12. For a process it lands at 12.
            if (this.DataObject is Process || this.DataObject is Activity)
            {
                pages.Add(new EscalationActionGotoPage(esc));
                (pages[pages.Count - 1] as EscalationActionGotoPage).baseWizard = base.Wizard;
            }

            pages.Add(new FinishedPage());

            return pages.ToArray();
        }
        /// <summary>
        /// Returns a map with one entry keyed by SMTPField. For a mail action the value is the
        /// action's own SMTP server field, so the page edits the action directly. For any other
        /// action it is a new field built on the escalation.
        /// </summary>
        public Dictionary<Type, K2Field> GetAdvancedSettings(Escalation esc)
        {
            Dictionary<Type, K2Field> dictionary = new Dictionary<Type, K2Field>();
            if (esc.Action is IMailItem)
            {
                dictionary.Add(typeof(SMTPField), (esc.Action as EmailEscalationAction).SMTPServer);
                return dictionary;
            }

            dictionary.Add(typeof(SMTPField), new K2Field(esc));
            return dictionary;
        }

        /// <summary>
        /// Sets the parent window of the text boxes in all the wizard pages
        /// </summary>
        /// <param name="modalWindow"></param>
        /// <param name="pageCollection"></param>
        private void UpdatePageCollectionWithWindowHandle(IModalWindow modalWindow, IWizardPage[] pageCollection)
        {
            // Each page is matched by type. Only the rule-on, working hours, mail header, mail
            // body and advanced settings pages have text boxes that get the window as parent, and
            // the other branches do nothing. The cast gives null when AvalonWindowObject is not a
            // WPF Window.
            foreach (IWizardPage page in pageCollection)
            {
                if (page is EscalationGeneralPage)
                {
                }
                else if (page is EscalationRulePage)
                {
                }
                else if (page is EscalationRuleOnPage)
                {
                    (page as EscalationRuleOnPage).k2txtDateTime.ParentWindow = modalWindow.AvalonWindowObject as System.Windows.Window;
                }
                else if (page is EscalationRuleAfterPage)
                {
                }
                else if (page is EscalationRuleIntervalPage)
                {
                }
                else if (page is EscalationWorkingHoursPage)
                {
                    (page as EscalationWorkingHoursPage).k2txtZone.ParentWindow = modalWindow.AvalonWindowObject as System.Windows.Window;
                }
                else if (page is EscalationActionPage)
                {
                }
                else if (page is MailEventItemHeaderPropertyPage)
                {
                    (page as MailEventItemHeaderPropertyPage).k2txtTo.ParentWindow = modalWindow.AvalonWindowObject as System.Windows.Window;
                    (page as MailEventItemHeaderPropertyPage).k2txtCc.ParentWindow = modalWindow.AvalonWindowObject as System.Windows.Window;
                    (page as MailEventItemHeaderPropertyPage).k2txtBcc.ParentWindow = modalWindow.AvalonWindowObject as System.Windows.Window;
                    (page as MailEventItemHeaderPropertyPage).k2txtFrom.ParentWindow = modalWindow.AvalonWindowObject as System.Windows.Window;
                    (page as MailEventItemHeaderPropertyPage).k2txtSubject.ParentWindow = modalWindow.AvalonWindowObject as System.Windows.Window;
                    (page as MailEventItemHeaderPropertyPage).k2txtEventName.ParentWindow = modalWindow.AvalonWindowObject as System.Windows.Window;
                }
                else if (page is MailEventItemBodyPropertyPage)
                {
                    (page as MailEventItemBodyPropertyPage).k2txtBody.ParentWindow = modalWindow.AvalonWindowObject as System.Windows.Window;
                }
                else if (page is SourceCode.Workflow.Wizards.AdvancedSettings.AdvancedSettingsPage)
                {
                    (page as SourceCode.Workflow.Wizards.AdvancedSettings.AdvancedSettingsPage).txtSmartObjectServer.ParentWindow = modalWindow.AvalonWindowObject as System.Windows.Window;
                    (page as SourceCode.Workflow.Wizards.AdvancedSettings.AdvancedSettingsPage).txtSmtpServer.ParentWindow = modalWindow.AvalonWindowObject as System.Windows.Window;
                    (page as SourceCode.Workflow.Wizards.AdvancedSettings.AdvancedSettingsPage).txtWorkflowManagementServer.ParentWindow = modalWindow.AvalonWindowObject as System.Windows.Window;
                    (page as SourceCode.Workflow.Wizards.AdvancedSettings.AdvancedSettingsPage).txtWorkflowServer.ParentWindow = modalWindow.AvalonWindowObject as System.Windows.Window;
                    (page as SourceCode.Workflow.Wizards.AdvancedSettings.AdvancedSettingsPage).txtWorkflowWebServicesUrl.ParentWindow = modalWindow.AvalonWindowObject as System.Windows.Window;
                }
                else if (page is EscalationActionRedirectPage)
                {
                }
                else if (page is EscalationActionGotoPage)
                {
                }
            }
        }

        private int GetWizardPageIndex(Type wizardtype)
        {
            // Returns the index of the first page whose runtime type equals wizardtype exactly, so
            // a subclass does not match, and -1 when none does. With the order from GetPages,
            // EscalationRuleOnPage is at 3 and AdvancedSettingsPage at 11.
            for (int wizardpage = 0; wizardpage <= _pages.GetUpperBound(0); wizardpage++)
            {
                if (_pages[wizardpage].GetType().Equals(wizardtype))
                {
                    return wizardpage;
                }
            }

            return -1;
        }

        public void SetAdvancedModePagesVisibility(bool visible)
        {
            // Only email actions have pages to toggle. For action Version 2 or higher the advanced
            // settings page is always hidden, so Version 2 with visible true still hides it. Below
            // 2 it follows visible. The attachment page follows visible in both cases. This needs
            // _pages and _manageAdvancedSettings from a running mini wizard.
            if (this.EscItem.Action is EmailEscalationAction)
            {
                if ((this.EscItem.Action as EmailEscalationAction).Version >= 2)
                {
                    this._manageAdvancedSettings.Page.Visible = false;
                }
                else
                {
                    this._manageAdvancedSettings.Page.Visible = visible;
                }
                this.MailAttachmentPage.Visible = visible;
            }
        }
        #endregion

        #region EscalationMiniWizard Event Handlers

        private void EscalationMiniWizard_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // Cancelling undoes the designer transaction opened for this run, if one is still
            // open.
            if (_miniWizardTransaction != null)
                _miniWizardTransaction.Cancel();
        }

        private void EscalationMiniWizard_FinishClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // Commits first, then gives an email action a clone of the advanced page's SMTP field,
            // so the action ends up with its own copy rather than the page's object.
            if (_miniWizardTransaction != null)
                _miniWizardTransaction.Commit();

            if (this.EscItem != null && this.EscItem.Action != null && this.EscItem.Action is EmailEscalationAction)
            {
                (this.EscItem.Action as EmailEscalationAction).SMTPServer = this._manageAdvancedSettings.Page.RequiredSettings[typeof(SMTPField)].Clone<K2Field>();
            }
        }

        private void EscalationMiniWizard_NextClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // Runs on each Next click and looks at the page being left. When it is the rule type
            // page, it enables only the detail page for the chosen rule type.
            if ((sender as IModalWindow).CurrentPage is EscalationRulePage)
            {
                bool on = false;
                bool after = false;
                bool interval = false;
                // For example, choosing EscalateAfter enables only EscalationRuleAfterPage and
                // disables the on and interval pages. A type not listed in the switch leaves all
                // three disabled.
                switch (((sender as IModalWindow).CurrentPage as EscalationRulePage).SelectedType)
                {
                    case EscalationRulePage.EscalationRuleType.EscalateOn:
                        {
                            on = true;
                            after = false;
                            interval = false;
                            break;
                        }
                    case EscalationRulePage.EscalationRuleType.EscalateAfter:
                        {
                            on = false;
                            after = true;
                            interval = false;
                            break;
                        }
                    case EscalationRulePage.EscalationRuleType.EscalateInterval:
                        {
                            on = false;
                            after = false;
                            interval = true;
                            break;
                        }
                }

                this._pages[GetWizardPageIndex(typeof(EscalationRuleOnPage))].Enabled = on;
                this._pages[GetWizardPageIndex(typeof(EscalationRuleAfterPage))].Enabled = after;
                this._pages[GetWizardPageIndex(typeof(EscalationRuleIntervalPage))].Enabled = interval;
            }

            // When the page being left is the action type page, it enables only the pages for the
            // chosen action type.
            if ((sender as IModalWindow).CurrentPage is EscalationActionPage)
            {
                bool email = false;
                bool redirect = false;
                bool gotoActivity = false;
                // Default and ExpireActivity need no follow-up page, so every flag stays false.
                // Email enables the three mail pages and the advanced settings page. Redirect and
                // GotoActivity each enable their own page.
                switch (((sender as IModalWindow).CurrentPage as EscalationActionPage).SelectedType)
                {
                    case EscalationActionPage.EscalationActionType.Default:
                        {
                            email = false;
                            redirect = false;
                            gotoActivity = false;
                            break;
                        }
                    case EscalationActionPage.EscalationActionType.Email:
                        {
                            email = true;
                            redirect = false;
                            gotoActivity = false;
                            break;
                        }
                    case EscalationActionPage.EscalationActionType.ExpireActivity:
                        {
                            email = false;
                            redirect = false;
                            gotoActivity = false;
                            break;
                        }
                    case EscalationActionPage.EscalationActionType.GotoActivity:
                        {
                            email = false;
                            redirect = false;
                            gotoActivity = true;
                            break;
                        }
                    case EscalationActionPage.EscalationActionType.Redirect:
                        {
                            email = false;
                            redirect = true;
                            gotoActivity = false;
                            break;
                        }
                }

                // If the advanced page still holds an SMTP field whose parent is not an email
                // action, it is swapped for the email action's own SMTP server field. That old
                // field is the one GetAdvancedSettings made for a non-mail action, and the swap
                // makes the page edit the action's setting.
                if (this.EscItem.Action is EmailEscalationAction)
                {
                    if ((((AdvancedSettings.AdvancedSettingsPage)this._pages[GetWizardPageIndex(typeof(AdvancedSettings.AdvancedSettingsPage))]).RequiredSettings[typeof(SMTPField)]).Parent is EmailEscalationAction == false)
                    {
                        Dictionary<Type, K2Field> tempDictionary = new Dictionary<Type, K2Field>();
                        tempDictionary.Add(typeof(SMTPField), (this.EscItem.Action as EmailEscalationAction).SMTPServer);
                        ((AdvancedSettings.AdvancedSettingsPage)this._pages[GetWizardPageIndex(typeof(AdvancedSettings.AdvancedSettingsPage))]).RequiredSettings = tempDictionary;
                    }
                }

                this._pages[GetWizardPageIndex(typeof(MailEventItemHeaderPropertyPage))].Enabled = email;
                this._pages[GetWizardPageIndex(typeof(MailEventItemBodyPropertyPage))].Enabled = email;
                this._pages[GetWizardPageIndex(typeof(MailEventItemAttachmentPropertyPage))].Enabled = email;
                this._pages[GetWizardPageIndex(typeof(AdvancedSettings.AdvancedSettingsPage))].Enabled = email;

                // Redirect and goto pages are looked up only under the same data object conditions
                // that GetPages used to add them.
                if (this.DataObject is Activity)
                {
                    this._pages[GetWizardPageIndex(typeof(EscalationActionRedirectPage))].Enabled = redirect;
                }

                if (this.DataObject is Process || this.DataObject is Activity)
                {
                    this._pages[GetWizardPageIndex(typeof(EscalationActionGotoPage))].Enabled = gotoActivity;
                }
            }
        }

        private void EscalationMiniWizard_WindowClosed(object sender, EventArgs e)
        {
            // Closing the window also cancels the transaction while the field still holds one.
            if (_miniWizardTransaction != null)
                _miniWizardTransaction.Cancel();
        }
        #endregion

        private void SetRibbonButtonsAccordingToSelectedItem()
        {
            // Since the Remove button must be disabled if EscalationCollection.Items.Count = 0 and enabled if > 0
            if (this.lvEscalations.Items.Count > 0)
            {
                this.removeAllRibbonItem.IsEnabled = true;

                // Manage the Edit and Remove buttons when no item is selected in the list view.
                if (this.lvEscalations.SelectedItems.Count == 0)
                {
                    this.editRibbonItem.IsEnabled = false;
                    this.removeRibbonItem.IsEnabled = false;
                    this.viewCodeRibbonItem.IsEnabled = false;
                }
                else
                {
                    this.editRibbonItem.IsEnabled = true;
                    this.removeRibbonItem.IsEnabled = true;
                    this.viewCodeRibbonItem.IsEnabled = true;
                }
            }
            else
            {
                this.editRibbonItem.IsEnabled = false;
                this.removeRibbonItem.IsEnabled = false;
                this.removeAllRibbonItem.IsEnabled = false;
                this.viewCodeRibbonItem.IsEnabled = false;
            }
        }


        /// <summary>
        /// Initialises the page from the DataSource
        /// </summary>
        private void LoadData()
        {
            // Headers are set first, then the list is rebound and reselected, and the buttons come
            // last because they read the list's rows and selection.
            InitializeListView();
            RefreshListView();
            SetRibbonButtonsAccordingToSelectedItem();
        }

        private bool ValidData()
        {
            return true;
        }

        private void SaveData()
        {
        }

        #region Image Helper Methods

        /// <summary>
        /// Converts a resource Bitmap into a WPF Image through PNG encoding, for use as a ribbon
        /// item icon.
        /// </summary>
        private System.Windows.Controls.Image GetImage(Bitmap image)
        {
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
            img.Source = CommonMethods.CreateBitmapFromSource(image, ImageFormat.Png);

            return img;
        }

        #endregion
        #region Document Service Helper Methods

        private void CheckForDocumentService(IProject project)
        {
            // Hides the view code button and its separator when the project's service container
            // offers no document service. With no project or no container the button is left as it
            // is, and the code menu items are not touched.
            if (project != null)
            {
                //try to load the document service.

                System.ComponentModel.Design.IServiceContainer serviceLoader = project.GetService(typeof(IServiceContainer)) as IServiceContainer;
                if (serviceLoader != null)
                {
                    if (serviceLoader.GetService(typeof(IDocumentService)) == null)
                    {
                        seperatorBeforeViewCodeRibbonItem.Visibility = Visibility.Hidden;
                        viewCodeRibbonItem.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Removes through the base persistable collection type. The parameter hides the EscItem
        /// property inside this method.
        /// </summary>
        private void RemoveEscalation(Escalation EscItem)
        {
            ((PersistableObjectCollectionBase<K2Object, Escalation>)EscCollection).Remove(EscItem);
        }

        /// <summary>
        /// Every new escalation is a DefaultEscalation. It is added to the data object's collection
        /// at once, before any wizard page exists. On failure the error is shown and null is
        /// returned.
        /// </summary>
        private Escalation CreateNewEscalationInstance()
        {
            try
            {

                //Creates a new default esceslation as we only have 1 type of escalation currently.
                Escalation esc = new DefaultEscalation();

                ((PersistableObjectCollectionBase<K2Object, Escalation>)EscCollection).Add(esc);


                return esc;

            }
            catch (Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                        Wizard.Host.WindowHandle,
                        ModalWindowIconTypes.Error,
                        Wizards.Resources.MessageBoxTitle_General,
                        ex.Message.ToString(),
                        ModalWindowButtonTypes.OK);
            }

            return null;
        }
        #endregion
    }
}
