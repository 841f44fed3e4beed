/*
 * Lets the user choose one of three actions (Create, Update, Delete) for a SharePoint sites event
 * and give the event a name. When the plugin context is set, the page localizes itself and builds
 * the action selector once; LoadData then highlights the item that matches the event item's
 * current ActionType. Changing the selection writes the ActionType straight back and asks the
 * shared SitesCommon to refresh which pages are shown. Double-clicking an item sets the type and
 * moves to the next page. On validation the name is checked, then SaveData records the numeric
 * action index and copies the name onto the event.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework.Plugins;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Design.SharePoint.SitesAndWorkspaces;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Common.SharePoint.SitesWorkspaces;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.Pages
{
    public partial class ActionSelectionPage : WizardPage
    {
        #region Instance Variables

        /// <summary>
        /// SelectedAction on this definition holds the last saved index (0, 1 or 2). SaveData
        /// compares it with the new choice to decide whether the event item's values must be reset.
        /// </summary>
        private SitesPropertyWizardDefinition _propWizDefinition;
        private ResManager _resMngr;
        /// <summary>
        /// The selector and its three items stay null until AddActions creates them. Dispose checks
        /// each one for null for that reason.
        /// </summary>
        private K2ActionSelector _actionSelector;
        private K2ActionItem _action1;
        private K2ActionItem _action2;
        private K2ActionItem _action3;
        
        private SitesEvent _event;
        private SitesWizardDefinition _wizardDef;
        private SitesCommon _sitesCommon;

        #endregion Instance Variables

        #region Constructors

        /// <summary>
        /// The event item becomes the base DataObject and is read back through EventItem. The
        /// wizard definition is cast with as, so it is null when the event's definition is of
        /// another type.
        /// </summary>
        public ActionSelectionPage(SitesEventItem sitesEventItem, SitesEvent sitesEvent, SitesPropertyWizardDefinition propWizDefinition, SitesCommon sitesCommon)
            : base(sitesEventItem)
        {
            PageHelpIndex = "13002";
            _event = sitesEvent;
            _wizardDef = sitesEvent.WizardDefinition as SitesWizardDefinition;
            _propWizDefinition = propWizDefinition;
            _sitesCommon = sitesCommon;
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        public SitesPropertyWizardDefinition PropWizDefinition
        {
            get
            {
                return _propWizDefinition;
            }
        }
        /// <summary>
        /// This is the object the page edits. LoadData reads its ActionType, while
        /// SetSelectedAction and the double-click handlers write it.
        /// </summary>
        private SitesEventItem EventItem
        {
            get
            {
                return base.DataObject as SitesEventItem;
            }
        }
        /// <summary>
        /// The resource manager is created on first access and reused after that. Dispose releases
        /// it.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.SitesResources");
                }

                return _resMngr;
            }
        }
        public CultureInfo CI { get { return CultureInfo.CurrentUICulture; } }

        #endregion Properties

        #region Wizard Overrides

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// InitializeResources runs first, which builds the selector and loads the saved action.
        /// The name field is then created from the event's current name and marked as required.
        /// </summary>
        protected override void  OnSetPluginContext()
        {
            base.OnSetPluginContext();
            InitializeResources();

            //Set up the K2 field on load
            txtEventName.K2Field = Shared.GetNewK2Field(_event.Name);
            txtEventName.IsRequired = true;
        }

        /// <summary>
        /// The handle is assigned on every activation, not only once.
        /// </summary>
        protected override bool OnActivate()
        {
            // Set the window handle so the autocomplete window can be parented correctly
            txtEventName.ParentWindowHandle = this.Wizard.Host.WindowHandle;
            return true;
        }
        /// <summary>
        /// The name field is copied to the wizard definition every time the page is left, whether
        /// or not validation passed.
        /// </summary>
        protected override bool OnDeactivate()
        {
            _wizardDef.EventName = txtEventName.K2Field;
            return true;
        }
        /// <summary>
        /// An invalid name shows the error and returns false without saving. Errors inside SaveData
        /// are caught there, so this method still returns true if the save itself fails.
        /// </summary>
        protected override bool OnValidate()
        {
            bool returnValue = true;
            string message = string.Empty;

            if (!StandardValidation.IsValidK2ObjectName(_event, txtEventName.DesignTimeValue, out message))
            {
                ShowK2Error(txtEventName, message);
                returnValue = false;
            }
            else
            {
                HideK2Error(txtEventName);

                // Perform the data save.
                SaveData();
            }

            return returnValue;
        }

        /// <summary>
        /// Each control's handlers are removed before the control is disposed and its field
        /// cleared. The reference fields below are cleared even when disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_resMngr != null)
                    _resMngr.Dispose();
                if (txtEventName != null)
                {
                    txtEventName.Dispose();
                    txtEventName = null;
                }
                if (_action1 != null)
                {
                    _action1.DoubleClick -= _action1_DoubleClick;
                    _action1.Dispose();
                    _action1 = null;
                }
                if (_action2 != null)
                {
                    _action2.DoubleClick -= _action2_DoubleClick;
                    _action2.Dispose();
                    _action2 = null;
                }
                if (_action3 != null)
                {
                    _action3.DoubleClick -= _action3_DoubleClick;
                    _action3.Dispose();
                    _action3 = null;
                }
                if (_actionSelector != null)
                {
                    _actionSelector.SelectedItemChanged -= _actionSelector_SelectedItemChanged;
                    _actionSelector.Dispose();
                    _actionSelector = null;
                }
            }
            _resMngr = null;
            _propWizDefinition = null;
            _event = null;
            _wizardDef = null;
            _sitesCommon = null;

            base.Dispose(disposing);
        }

        #endregion Wizard Overrides

        #region Private Methods

        /// <summary>
        /// An ActionType other than the three listed leaves no item selected. A
        /// NullReferenceException is treated as serious: a message is shown and the host is closed
        /// with false. Any other exception only shows a message and keeps the wizard open.
        /// </summary>
        internal void LoadData()
        {
            try
            {
                _actionSelector.Focus();

                // Set Action Selected
                switch (this.EventItem.ActionType)
                {
                    case ActionType.Create:
                        _action1.IsSelected = true;
                        break;
                    case ActionType.Update:
                        _action2.IsSelected = true;
                        break;
                    case ActionType.Delete:
                        _action3.IsSelected = true;
                        break;
                }
            }
            catch (NullReferenceException ex)
            {
                // The {0} placeholder in the resource text is replaced with the load-action
                // description.
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, SitesResources.errorWindowTitle, SitesResources.errorSeriousErrorLoadingData.Replace("{0}", SitesResources.errorLoadAction), ex.Message, ModalWindowButtonTypes.OK);
                this.Wizard.Host.Close(false);
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, SitesResources.errorWindowTitle, SitesResources.errorUnknownErrorLoadingData.Replace("{0}", SitesResources.errorLoadAction), ex.Message, ModalWindowButtonTypes.OK);
            }
        }

        /// <summary>
        /// SetSelectedAction returns the index and also sets ActionType. For example, if
        /// SelectedAction is 0 (Create) and Delete is now chosen, the result 2 differs from 0. The
        /// code then stores 2, raises the wizard-wide change flag and resets the event item's
        /// action-specific values. If the index is unchanged, the existing values are kept. The
        /// event name is copied in either case.
        /// </summary>
        private void SaveData()
        {
            try
            {
                int selectedAction = SetSelectedAction();

                // We need to check if the action is changing and the event data must be reset

                if (selectedAction != this.PropWizDefinition.SelectedAction)
                {
                    this.PropWizDefinition.SelectedAction = selectedAction;
                    // This flag is static on SitesWizard, so it is visible to the rest of the
                    // wizard rather than to this page alone.
                    SitesWizard.ActionSelectionChanged = true;
                    this.EventItem.ResetValuesForActionChange();
                }

                _event.Name = txtEventName.DesignTimeValue;
            }
            catch (NullReferenceException ex)
            {
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, SitesResources.errorWindowTitle, SitesResources.errorSeriousErrorLoadingData.Replace("{0}", SitesResources.errorSaveAction), ex.Message, ModalWindowButtonTypes.OK);
                this.Wizard.Host.Close(false);
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, SitesResources.errorWindowTitle, SitesResources.errorUnknownErrorLoadingData.Replace("{0}", SitesResources.errorSaveAction), ex.Message, ModalWindowButtonTypes.OK);
            }
        }

        #region UI Utilities

        private void InitializeResources()
        {
            //Localize the controls for the wizard page
            this.ResMngr.InitializeResources(this);

            //Add the list item
            AddActions();
        }
        /// <summary>
        /// Despite the name, this reads the current selection, writes the matching ActionType onto
        /// the event item and returns its index. A null Tag or an unrecognized string returns -1
        /// and leaves ActionType unchanged.
        /// </summary>
        private int SetSelectedAction()
        {
            int selectedAction = -1;
            K2ActionItem selectedItem = _actionSelector.SelectedItem as K2ActionItem;
            if (selectedItem.Tag != null)
            {
                switch (selectedItem.Tag.ToString())
                {
                    case "Create":
                        this.EventItem.ActionType = ActionType.Create;
                        selectedAction = 0;
                        break;
                    case "Update":
                        this.EventItem.ActionType = ActionType.Update;
                        selectedAction = 1;
                        break;
                    case "Delete":
                        this.EventItem.ActionType = ActionType.Delete;
                        selectedAction = 2;
                        break;
                }
            }
            return selectedAction;
        }
        /// <summary>
        /// The null check means a repeated plugin-context call does not add a second selector. The
        /// Tag strings must match the cases in SetSelectedAction. The order in which items are
        /// added follows the indices 0, 1 and 2 used there. The Update item is labelled with the
        /// edit resource text.
        /// </summary>
        private void AddActions()
        {
            if(_actionSelector == null)
            {
                _actionSelector = new K2ActionSelector();
                _actionSelector.SelectedItemChanged += _actionSelector_SelectedItemChanged;

                _action1 = new K2ActionItem();
                _action1.Text = SitesResources.actionCreate;
                _action1.Tag = "Create";
                _action1.DoubleClick += _action1_DoubleClick;
                _actionSelector.Items.Add(_action1);

                _action2 = new K2ActionItem();
                _action2.Text = SitesResources.actionEdit;
                _action2.Tag = "Update";
                _action2.DoubleClick += _action2_DoubleClick;
                _actionSelector.Items.Add(_action2);

                _action3 = new K2ActionItem();
                _action3.Text = SitesResources.actionDelete;
                _action3.Tag = "Delete";
                _action3.DoubleClick += _action3_DoubleClick;
                _actionSelector.Items.Add(_action3);
                // LoadData is called only after all three items exist and the selector is in the
                // grid, because it sets IsSelected on those items.
                grdActions.Children.Add(_actionSelector);
                LoadData();
            }
        }

        /// <summary>
        /// This keeps ActionType in step with the selection before SitesCommon recomputes the pages
        /// to display. The returned index is discarded here; PropWizDefinition.SelectedAction
        /// changes only in SaveData.
        /// </summary>
        private void _actionSelector_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetSelectedAction();
            _sitesCommon.InitializePagesForDisplay();
        }
        /// <summary>
        /// This sets the type directly rather than through SetSelectedAction, then asks the host to
        /// advance.
        /// </summary>
        private void _action1_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.EventItem.ActionType = ActionType.Create;
            this.Wizard.Host.ShowNextPage();
        }
        /// <summary>
        /// Same as the Create handler, but for Update.
        /// </summary>
        private void _action2_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.EventItem.ActionType = ActionType.Update;
            this.Wizard.Host.ShowNextPage();
        }
        /// <summary>
        /// Same as the Create handler, but for Delete.
        /// </summary>
        private void _action3_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.EventItem.ActionType = ActionType.Delete;
            this.Wizard.Host.ShowNextPage();
        }

        #endregion UI Utilities

        #endregion Private Methods

        #region Private Event Handlers

        #endregion Private Event Handlers
    }
}
