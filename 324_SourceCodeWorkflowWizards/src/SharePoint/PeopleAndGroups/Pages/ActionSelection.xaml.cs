/*
 * Hosts a WPF wizard page where the user picks one of six people-and-groups actions for a
 * user-management event, names the event and, in Edit mode, picks a target item type under the
 * chosen action. When the plugin context is set, InitializePage builds the action selector, and
 * LoadData copies EventItem.Action (and, in Edit mode, CurrentItem.SharePointItemType) into the
 * selection; OnActivate repeats LoadData each time the page is shown. OnValidate walks the
 * selector, and UpdateWizardItem and UpdateWizardItemOption write the chosen action and item type
 * back onto EventItem. Whenever either value changes, they set IsWizardConfigured to false and
 * IsWizardSelectionUpdated to true, and OnDeactivate reads that flag to clear the collected items
 * and SharePoint fields. Every method relies on the same fixed positions of the top-level and
 * sub-items, so the order of the items is a contract across the class.
 */
using System;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Attributes;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Common.Pages;
using SourceCode.Workflow.Wizards.SharePoint.Common.Properties;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Wizards.Properties;

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
    /// <summary>
    /// Interaction logic for ActionSelection.xaml
    /// </summary>
    public partial class ActionSelection: WizardPage
    {
        #region Declarations

        /// <summary>
        /// Backing field of WizardHost. When it is null, K2ActionItem_Selected falls back to
        /// base.Wizard.Host, and SharePointValidation holds off creating its validator.
        /// </summary>
        public IWizardHostService _IWizardHostService;
        /// <summary>
        /// Created lazily by the ResourceManager property and disposed in Dispose.
        /// </summary>
        private ResManager _resourceManager;
        /// <summary>
        /// Built in InitializePage with six top-level items. The other methods address these items
        /// by position: 0 add users, 1 remove users, 2 create group, 3 delete group, 4 manage
        /// permissions, 5 reset inheritance.
        /// </summary>
        private K2ActionSelector K2ActionSelector;
        /// <summary>
        /// Created lazily by the SharePointValidation getter once a host is available, and disposed
        /// in Dispose when set.
        /// </summary>
        private SharePointValidation _sharePointValidation;
        private IWizardHostService _wizardHostService;
        private SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;
        private IModalWindow _modalWindow;

        /// <summary>
        /// Receives the message from StandardValidation.IsValidK2ObjectName so OnValidate can show
        /// it on the event name box.
        /// </summary>
        private string _errorMessage;
        private string _exceptionMessage;
        /// <summary>
        /// InitializePage reuses this field for each of the six top-level items it creates. Once it
        /// finishes, the field refers to the last item added, and that is the instance Dispose
        /// detaches and releases.
        /// </summary>
        private SourceCode.Workflow.WizardFramework.Controls.K2ActionItem k2ActionItem;
        /// <summary>
        /// InitializeNormalMode reuses this field for every sub-item it creates, so it ends up
        /// holding the most recently added sub-item, which is the one Dispose detaches and
        /// releases.
        /// </summary>
        private SourceCode.Workflow.WizardFramework.Controls.K2ActionItem k2ItemOption;

        #endregion

        #region Constructor

        /// <summary>
        /// Passes the persisted container to WizardPage. The page later reads its user-management
        /// event through base.DataObject.
        /// </summary>
        public ActionSelection(PersistableContainerObject obj)
            : base(obj)
        {
            // Creates the XAML-declared elements, such as K2TxTEventName and K2SelectorGrid, which
            // InitializePage and LoadData use later.
            this.InitializeComponent();

            // The handler does nothing. Dispose removes it again when disposing.
            this.Loaded += new RoutedEventHandler(ActionSelection_Loaded);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The direct cast throws when DataObject is not a UserManagementEvent. Each read evaluates
        /// the cast again, so the page always sees the event item currently held by DataObject.
        /// </summary>
        private UserManagementEventItem EventItem
        {
            get
            {
                return ((UserManagementEvent) base.DataObject as UserManagementEvent).EventItem;
            }
        }
        /// <summary>
        /// Can be set from outside the page. The lazy SharePointValidation and
        /// K2ActionItem_Selected both read it.
        /// </summary>
        public IWizardHostService WizardHost
        {
            get
            {
                return _IWizardHostService;
            }
            set
            {
                _IWizardHostService = value;
            }
        }

        /// <summary>
        /// The final as-cast yields null when the event's definition is not a
        /// UserManagementWizardDefinition. Callers such as UpdateWizardItem then dereference it
        /// directly.
        /// </summary>
        public UserManagementWizardDefinition WizardDefinition
        {
            get
            {
                return ((UserManagementEvent) base.DataObject as UserManagementEvent).WizardDefinition as UserManagementWizardDefinition;
            }
        }
        /// <summary>
        /// The validator is created only once WizardHost is non-null and is built from the event
        /// item's credential cache. Until then the getter returns whatever was last assigned, null
        /// by default. The setter replaces the field without disposing the previous instance.
        /// </summary>
        public SharePointValidation SharePointValidation
        {
            get
            {
                if (((WizardHost != null) && (_sharePointValidation == null)))
                {
                    _sharePointValidation = new SharePointValidation(WizardHost, EventItem, EventItem.CredentialCache);
                }
                return _sharePointValidation;
            }
            set
            {
                _sharePointValidation = value;
            }
        }

        /// <summary>
        /// Created once per page with a fixed resource base name. Every label lookup and
        /// InitializeResources share this instance until Dispose.
        /// </summary>
        public ResManager ResourceManager
        {
            get
            {
                if ((_resourceManager == null))
                {
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Common.Resources.Resource");
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// Read again on each access, so labels use the UI culture that is current when
        /// InitializePage runs.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }

        #endregion

        #region Base Overrides

        /// <summary>
        /// When OnValidate has recorded a changed action or item type, this discards the collected
        /// people-and-groups items. It also swaps the site, list, folder, group and list item
        /// fields for new K2Fields bound to the same definition, so later pages do not keep values
        /// chosen for the previous selection. The flag is not cleared here; OnValidate resets it at
        /// its start.
        /// </summary>
        protected override bool OnDeactivate()
        {
            this.Save();

            if ((EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated)
            {
                EventItem.SharePointPeopleAndGroupsItemCollection.Clear();
                this.WizardDefinition.SharePointSite = new K2Field(EventItem.Event.WizardDefinition);
                this.WizardDefinition.SharePointList = new K2Field(EventItem.Event.WizardDefinition);
                this.WizardDefinition.SharePointFolder = new K2Field(EventItem.Event.WizardDefinition);
                this.WizardDefinition.SharePointGroup = new K2Field(EventItem.Event.WizardDefinition);
                this.WizardDefinition.SharePointListItem = new K2Field(EventItem.Event.WizardDefinition);
            }

            // Whether the page may be left is decided by WizardPage; this override adds no veto of
            // its own.
            return base.OnDeactivate();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Reloads the selection from EventItem every time the page becomes active. Edit-mode
        /// sub-items are built only on the first load, because LoadData checks whether item 0
        /// already has children.
        /// </summary>
        protected override bool OnActivate()
        {
            LoadData();

            return base.OnActivate();
        }

        /// <summary>
        /// Returns false when no action can be resolved from the selector or when the event name
        /// fails a check. The action is written to EventItem before the name is checked, so a
        /// failed name check can still leave a changed Action behind. K2ActionItem_Selected and
        /// K2ActionItem_DoubleClick also call this method. The reset of IsWizardSelectionUpdated
        /// that follows makes the flag reflect only changes found during this pass.
        /// </summary>
        protected override bool OnValidate()
        {
            bool isActionSelected = false;
            (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = false;

            string actionSelected = string.Empty;

            // Items are visited in display order, and the first one that resolves an action ends
            // the loop.
            for (int Index = 0; Index < K2ActionSelector.Items.Count; Index++)
            {
                // In Create mode only leaf items count. LoadData clears the children of items 0,
                // 1, 4 and 5 in this mode, so every top-level item is a leaf and the selected one
                // decides the action.
                if ((base.Wizard.WizardMode == SourceCode.Framework.WizardModes.Create)
                    && (((K2ActionItem)K2ActionSelector.Items[Index]).Items.Count == 0)
                    && ((K2ActionItem)K2ActionSelector.Items[Index]).IsSelected)
                {
                    isActionSelected = UpdateWizardItem(Index);

                    if (isActionSelected)
                        break;
                }

                // In Edit mode, items 2 and 3 never receive children, so they resolve through the
                // leaf test. Items 0, 1, 4 and 5 have children and resolve through their expanded
                // state.
                if (base.Wizard.WizardMode == SourceCode.Framework.WizardModes.Edit)
                {
                    // A selected leaf maps its position straight to an action.
                    if ((((K2ActionItem)K2ActionSelector.Items[Index]).Items.Count == 0)
                        && ((K2ActionItem)K2ActionSelector.Items[Index]).IsSelected)
                    {
                        isActionSelected = UpdateWizardItem(Index);

                        if (isActionSelected)
                            break;
                    }

                    // An expanded parent marks a candidate action, but it only counts if one of
                    // its children is selected. The action and both flags are captured first
                    // because UpdateWizardItem changes them before that is known.
                    if ((((K2ActionItem)K2ActionSelector.Items[Index]).Items.Count > 0)
                        && ((K2ActionItem)K2ActionSelector.Items[Index]).IsExpanded)
                    {
                        var previousAction = EventItem.Action;
                        var previousConfigured = WizardDefinition.IsWizardConfigured;
                        var previousUpdated = (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated;

                        // UpdateWizardItem sets the action for this position and returns true for
                        // 0–5. Its result is then replaced by UpdateWizardItemOption, which
                        // switches on the action just set and reports whether a child was
                        // selected.
                        isActionSelected = UpdateWizardItem(Index);
                        isActionSelected = UpdateWizardItemOption(Index);

                        // A selected child completes the choice, so the action and item type just
                        // written are kept.
                        if (isActionSelected)
                            break;

                        // With no child selected, the captured values are restored and the loop
                        // moves on. Example: item 4 is expanded with no child selected while
                        // Action is AddUsersToRoles. Action briefly becomes ManagePermissions with
                        // both flags changed, then all three values return to what they were.
                        EventItem.Action = previousAction;
                        WizardDefinition.IsWizardConfigured = previousConfigured;
                        (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = previousUpdated;
                    }
                }

                actionSelected = ((K2ActionItem)K2ActionSelector.Items[Index]).Text;
            }

            // No action was resolved. The method returns false without showing an error on the
            // page.
            if (!isActionSelected)
            {
                return false;
            }
            
            // An empty event name is rejected before the other checks and shown on the name box.
            if (K2TxTEventName.IsEmpty)
            {
                base.ShowK2Error(K2TxTEventName, SPSharedResources.errorEmptyValue);
                return false;
            }

            // A design-time value that StandardValidation.EvaluateExpression reports as true is
            // rejected with the errorSupplyValue message.
            if (StandardValidation.EvaluateExpression(K2TxTEventName.DesignTimeValue))
            {
                base.ShowK2Error(K2TxTEventName, SPSharedResources.errorSupplyValue);
                return false;
            }

            // The name is also checked against the event through
            // StandardValidation.IsValidK2ObjectName, and the message it returns is shown when the
            // check fails.
            if (!StandardValidation.IsValidK2ObjectName(EventItem.Event, K2TxTEventName.DesignTimeValue, out _errorMessage))
            {
                base.ShowK2Error(K2TxTEventName, _errorMessage);
                return false;
            }
            
            // The name is stored only after every check passes, so any failed check leaves
            // Event.Name unchanged.
            EventItem.Event.Name = K2TxTEventName.DesignTimeValue;

            // Removes any error that an earlier failed attempt left on the name box.
            base.HideK2Error(this.K2TxTEventName);

            this.Save();

            return base.OnValidate();
        }

        protected internal virtual string OnGetInfoTipText()
        {
            return this.ResourceManager.GetString("TODO_INFOTIP", this.CultureInfo);
        }

        /// <summary>
        /// The page contents are built here rather than in the constructor, after the base has
        /// applied the plugin context. InitializePage then reads base.Wizard, DataObject and the
        /// resource manager.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            this.InitializePage();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Releases the disposable members, detaches this page's handlers from the top-level item
        /// and sub-item held in the two item fields, and removes the Loaded handler. The nulling of
        /// the references after the if-block runs whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if ((_resourceManager != null))
                {
                    this._resourceManager.Dispose();
                }
                
                if ((this._sharePointValidation != null))
                {
                    this._sharePointValidation.Dispose();
                }
                if ((this._modalWindow != null))
                {
                    this._modalWindow.Dispose();
                }
                if (this.K2TxTEventName != null)
                {
                    K2TxTEventName.Dispose();
                }
                if ((this.K2ActionSelector != null))
                {
                    this.K2ActionSelector.Dispose();
                }
                if (k2ActionItem != null)
                {
                    k2ActionItem.Selected -= new RoutedEventHandler(K2ActionItem_Selected);
                    k2ActionItem.DoubleClick -= new MouseButtonEventHandler(K2ActionItem_DoubleClick);
                    k2ActionItem.Selected -= new RoutedEventHandler(K2ActionItem_Selected);
                    k2ActionItem.DoubleClick -= new MouseButtonEventHandler(K2ActionItem_DoubleClick);
                    k2ActionItem.Selected -= new RoutedEventHandler(K2ActionItem_Selected);
                    k2ActionItem.DoubleClick -= new MouseButtonEventHandler(K2ActionItem_DoubleClick);
                    k2ActionItem.Selected -= new RoutedEventHandler(K2ActionItem_Selected);
                    k2ActionItem.DoubleClick -= new MouseButtonEventHandler(K2ActionItem_DoubleClick);
                    k2ActionItem.Selected -= new RoutedEventHandler(K2ActionItem_Selected);
                    k2ActionItem.DoubleClick -= new MouseButtonEventHandler(K2ActionItem_DoubleClick);
                    k2ActionItem.Selected -= new RoutedEventHandler(K2ActionItem_Selected);
                    k2ActionItem.DoubleClick -= new MouseButtonEventHandler(K2ActionItem_DoubleClick);
                    k2ActionItem.Selected -= new RoutedEventHandler(K2ActionItem_Selected);
                    k2ActionItem.DoubleClick -= new MouseButtonEventHandler(K2ActionItem_DoubleClick);
                    k2ActionItem.Selected -= new RoutedEventHandler(K2ActionItem_Selected);
                    k2ActionItem.DoubleClick -= new MouseButtonEventHandler(K2ActionItem_DoubleClick);
                    k2ActionItem.Dispose();
                    k2ActionItem = null;
                }
                if (k2ItemOption != null)
                {
                    k2ItemOption.Selected -= new RoutedEventHandler(K2ActionItem_Selected);
                    k2ItemOption.DoubleClick -= new MouseButtonEventHandler(K2ActionItem_DoubleClick);
                    k2ItemOption.Selected -= new RoutedEventHandler(K2ActionItem_Selected);
                    k2ItemOption.DoubleClick -= new MouseButtonEventHandler(K2ActionItem_DoubleClick);
                    k2ItemOption.Selected -= new RoutedEventHandler(K2ActionItem_Selected);
                    k2ItemOption.DoubleClick -= new MouseButtonEventHandler(K2ActionItem_DoubleClick);
                    k2ItemOption.Selected -= new RoutedEventHandler(K2ActionItem_Selected);
                    k2ItemOption.DoubleClick -= new MouseButtonEventHandler(K2ActionItem_DoubleClick);
                    k2ItemOption.Selected -= new RoutedEventHandler(K2ActionItem_Selected);
                    k2ItemOption.DoubleClick -= new MouseButtonEventHandler(K2ActionItem_DoubleClick);
                    k2ItemOption.Selected -= new RoutedEventHandler(K2ActionItem_Selected);
                    k2ItemOption.DoubleClick -= new MouseButtonEventHandler(K2ActionItem_DoubleClick);
                    k2ItemOption.Dispose();
                    k2ItemOption = null;
                }
                // Pairs with the subscription made in the constructor.
                this.Loaded -= new RoutedEventHandler(ActionSelection_Loaded);
            }

            // References are cleared outside the disposing check, so even the finalizer path
            // leaves the page holding none of them.
            _IWizardHostService = null;
            _resourceManager = null;
            _sharePointValidation = null;
            _modalWindow = null;
            this.K2TxTEventName = null;
            K2ActionSelector = null;

            // The base class is disposed last, after the page's own members.
            base.Dispose(disposing);
        }

        #endregion

        #region Event Handlers

        private void ActionSelection_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void K2ActionSelector_SelectedItemChanged(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Every top-level item and every sub-item raises this handler. A successful OnValidate
        /// writes the new choice into EventItem, and then the wizard's page collection is updated,
        /// reset and initialized again so the following pages match the chosen action. If
        /// validation fails, for example because the event name is empty, the page collection is
        /// left as it was. Wizards of any type other than the two handled below are left unchanged.
        /// </summary>
        private void K2ActionItem_Selected(object sender, RoutedEventArgs e)
        {
            if (this.OnValidate())
            {
                // A host assigned through WizardHost takes precedence over the wizard's own host.
                IWizardHostService wizardHost = WizardHost ?? base.Wizard.Host;

                // Both wizard types receive the same three calls in the same order: update with
                // the host, reset, then initialize.
                if (base.Wizard is UserManagementWizard)
                {
                    (base.Wizard as UserManagementWizard).UpdatePageCollection(wizardHost);
                    (base.Wizard as UserManagementWizard).ResetPageCollection();
                    (base.Wizard as UserManagementWizard).InitializePageCollection();
                }
                else if (base.Wizard is UserManagementPropertyWizard)
                {
                    (base.Wizard as UserManagementPropertyWizard).UpdatePageCollection(wizardHost);
                    (base.Wizard as UserManagementPropertyWizard).ResetPageCollection();
                    (base.Wizard as UserManagementPropertyWizard).InitializePageCollection();
                }
            }
        }

        /// <summary>
        /// Double-clicking acts as select-and-Next: the wizard moves to the next page only when
        /// OnValidate succeeds.
        /// </summary>
        private void K2ActionItem_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.OnValidate())
            {
                base.Wizard.Host.ShowNextPage();
            }
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Runs last in InitializePage, after the selector has been added to the page and the name
        /// box configured.
        /// </summary>
        private void InitializeResources()
        {
            ResourceManager.InitializeResources(this);
        }

        /// <summary>
        /// Shows the create-group, delete-group and reset-inheritance items in Create mode and
        /// collapses them in Edit mode; other modes leave visibility unchanged. It indexes
        /// positions 2, 3 and 5 directly, so InitializePage must have run first.
        /// </summary>
        public void UpdateWizardActions()
        {
            if (base.Wizard.WizardMode == SourceCode.Framework.WizardModes.Create)
            {
                
                (K2ActionSelector.Items[2] as K2ActionItem).Visibility = Visibility.Visible;
                (K2ActionSelector.Items[3] as K2ActionItem).Visibility = Visibility.Visible;
                (K2ActionSelector.Items[5] as K2ActionItem).Visibility = Visibility.Visible;
            }
            else if (base.Wizard.WizardMode == SourceCode.Framework.WizardModes.Edit)
            {
                
                (K2ActionSelector.Items[2] as K2ActionItem).Visibility = Visibility.Collapsed;
                (K2ActionSelector.Items[3] as K2ActionItem).Visibility = Visibility.Collapsed;
                (K2ActionSelector.Items[5] as K2ActionItem).Visibility = Visibility.Collapsed;
            }
        }
        
        /// <summary>
        /// Creates the selector and its six top-level items in a fixed order, and that order is the
        /// position mapping that LoadData, OnValidate, UpdateWizardItem and UpdateWizardActions
        /// rely on. Reordering these blocks requires changing every one of those methods. Each item
        /// gets the same Selected and DoubleClick handlers.
        /// </summary>
        private void InitializePage()
        {
            base.PageHelpIndex = "21002";

            K2ActionSelector = new K2ActionSelector();

            k2ActionItem = new K2ActionItem();
            k2ActionItem.Text = this.ResourceManager.GetString("actionAddSharePointUsersAndGroups", CultureInfo);
            k2ActionItem.Selected += new RoutedEventHandler(K2ActionItem_Selected);
            k2ActionItem.DoubleClick += new MouseButtonEventHandler(K2ActionItem_DoubleClick);

            K2ActionSelector.Items.Add(k2ActionItem);

            k2ActionItem = new K2ActionItem();
            k2ActionItem.Text = this.ResourceManager.GetString("actionRemoveSharePointUsersAndGroups", CultureInfo);
            k2ActionItem.Selected += new RoutedEventHandler(K2ActionItem_Selected);
            k2ActionItem.DoubleClick += new MouseButtonEventHandler(K2ActionItem_DoubleClick);

            K2ActionSelector.Items.Add(k2ActionItem);

            k2ActionItem = new K2ActionItem();
            k2ActionItem.Text = this.ResourceManager.GetString("actionCreateSharePointGroup", CultureInfo);
            k2ActionItem.Selected += new RoutedEventHandler(K2ActionItem_Selected);
            k2ActionItem.DoubleClick += new MouseButtonEventHandler(K2ActionItem_DoubleClick);

            K2ActionSelector.Items.Add(k2ActionItem);

            k2ActionItem = new K2ActionItem();
            k2ActionItem.Text = this.ResourceManager.GetString("actionDeleteSharePointGroup", CultureInfo);
            k2ActionItem.Selected += new RoutedEventHandler(K2ActionItem_Selected);
            k2ActionItem.DoubleClick += new MouseButtonEventHandler(K2ActionItem_DoubleClick);

            K2ActionSelector.Items.Add(k2ActionItem);

            k2ActionItem = new K2ActionItem();
            k2ActionItem.Text = this.ResourceManager.GetString("actionManagePermissions", CultureInfo);
            k2ActionItem.Selected += new RoutedEventHandler(K2ActionItem_Selected);
            k2ActionItem.DoubleClick += new MouseButtonEventHandler(K2ActionItem_DoubleClick);

            K2ActionSelector.Items.Add(k2ActionItem);

            k2ActionItem = new K2ActionItem();
            k2ActionItem.Text = this.ResourceManager.GetString("actionResetInheritance", CultureInfo);
            k2ActionItem.Selected += new RoutedEventHandler(K2ActionItem_Selected);
            k2ActionItem.DoubleClick += new MouseButtonEventHandler(K2ActionItem_DoubleClick);

            K2ActionSelector.Items.Add(k2ActionItem);

            // The selector becomes part of the visual tree only once it is added to the grid
            // declared in XAML.
            this.K2SelectorGrid.Children.Add(K2ActionSelector);

            // LoadData indexes Items[0] to Items[5], so it has to run after all six items are
            // added.
            this.LoadData();

            // Configures the name box after LoadData has assigned its K2Field.
            this.InitializeK2();

            InitializeResources();
        }

        /// <summary>
        /// Puts the event's current name into the name box as a K2Field with a single
        /// ValueTypePart, then selects the entries that match the stored action. Create mode
        /// selects top-level items only. Edit mode expands a parent and selects a child by item
        /// type.
        /// </summary>
        private void LoadData()
        {             
            K2Field K2Event = new K2Field();
            K2Event.Parts.Add(new ValueTypePart(EventItem.Event.Name));
            K2TxTEventName.K2Field = K2Event;

            // In Create mode each action selects its own top-level position, and any unrecognized
            // action falls back to item 0. The children of items 0, 1, 4 and 5 are then cleared,
            // so every item acts as a leaf.
            if (base.Wizard.WizardMode == SourceCode.Framework.WizardModes.Create)
            {
                switch (EventItem.Action)
                {
                    case UserManagementEventItem.ePeopleAndGroupsAction.AddUsersToRoles:
                        {
                            (K2ActionSelector.Items[0] as K2ActionItem).IsSelected = true;
                            break;
                        }
                    case UserManagementEventItem.ePeopleAndGroupsAction.RemoveUsersFromRoles:
                        {
                            (K2ActionSelector.Items[1] as K2ActionItem).IsSelected = true;
                            break;
                        }
                    case UserManagementEventItem.ePeopleAndGroupsAction.CreateGroup:
                        {
                            (K2ActionSelector.Items[2] as K2ActionItem).IsSelected = true;
                            break;
                        }
                    case UserManagementEventItem.ePeopleAndGroupsAction.DeleteGroup:
                        {
                            (K2ActionSelector.Items[3] as K2ActionItem).IsSelected = true;
                            break;
                        }
                    case UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions:
                        {
                            (K2ActionSelector.Items[4] as K2ActionItem).IsSelected = true;
                            break;
                        }
                    case UserManagementEventItem.ePeopleAndGroupsAction.ResetPermissionInheritance:
                        {
                            (K2ActionSelector.Items[5] as K2ActionItem).IsSelected = true;
                            break;
                        }
                    // An action outside the six known values selects the add-users item.
                    default:
                        {
                            (K2ActionSelector.Items[0] as K2ActionItem).IsSelected = true;
                            break;
                        }
                }

                (K2ActionSelector.Items[0] as K2ActionItem).Items.Clear();
                (K2ActionSelector.Items[1] as K2ActionItem).Items.Clear();
                (K2ActionSelector.Items[4] as K2ActionItem).Items.Clear();
                (K2ActionSelector.Items[5] as K2ActionItem).Items.Clear();
            }
            else if (base.Wizard.WizardMode == SourceCode.Framework.WizardModes.Edit)
            {
                // Sub-items are added only when item 0 has none yet, so repeated activations do
                // not duplicate them.
                if ((K2ActionSelector.Items[0] as K2ActionItem).Items.Count == 0)
                {
                    InitializeWizardMode();
                }

                // The two conditions together mean the count is exactly one. In that case the
                // single collected item becomes CurrentItem; otherwise CurrentItem keeps its
                // value. The switches below dereference CurrentItem, so it must be set whenever
                // the action has sub-items.
                if ((EventItem.SharePointPeopleAndGroupsItemCollection.Count != 0)
                    && (EventItem.SharePointPeopleAndGroupsItemCollection.Count == 1))
                {
                    EventItem.CurrentItem = EventItem.SharePointPeopleAndGroupsItemCollection[0];
                }

                // Add users, remove users and manage permissions each expand their parent and
                // select a child by item type. Create group and delete group select items 2 and 3
                // directly, and any other action selects item 0.
                if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.AddUsersToRoles)
                {
                    (K2ActionSelector.Items[0] as K2ActionItem).IsExpanded = true;

                    // The type-to-child mapping follows the order of InitializeNormalMode without
                    // the reset flag: Unspecified 0, Site 1, List 2, Folder 3, ListItem 4, Group
                    // 5.
                    switch (EventItem.CurrentItem.SharePointItemType)
                    {
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.Unspecified:
                        {
                            (((K2ActionSelector.Items[0] as K2ActionItem).Items[0]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointSite:
                        {
                            (((K2ActionSelector.Items[0] as K2ActionItem).Items[1]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointList:
                        {
                            (((K2ActionSelector.Items[0] as K2ActionItem).Items[2]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointFolder:
                        {
                            (((K2ActionSelector.Items[0] as K2ActionItem).Items[3]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointListItem:
                        {
                            (((K2ActionSelector.Items[0] as K2ActionItem).Items[4]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup:
                        {
                            (((K2ActionSelector.Items[0] as K2ActionItem).Items[5]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        // Any other item type leaves the expanded parent with no child selected.
                        default: 
                            break;
                    }
                }
                else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.RemoveUsersFromRoles)
                {
                    (K2ActionSelector.Items[1] as K2ActionItem).IsExpanded = true;
                    // Same type-to-child mapping as for adding users, applied to item 1.
                    switch (EventItem.CurrentItem.SharePointItemType)
                    {
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.Unspecified:
                        {
                            (((K2ActionSelector.Items[1] as K2ActionItem).Items[0]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointSite:
                        {
                            (((K2ActionSelector.Items[1] as K2ActionItem).Items[1]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointList:
                        {
                            (((K2ActionSelector.Items[1] as K2ActionItem).Items[2]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointFolder:
                        {
                            (((K2ActionSelector.Items[1] as K2ActionItem).Items[3]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointListItem:
                        {
                            (((K2ActionSelector.Items[1] as K2ActionItem).Items[4]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup:
                        {
                            (((K2ActionSelector.Items[1] as K2ActionItem).Items[5]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        default:
                            break;
                    }
                }
                else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.CreateGroup)
                {
                    (K2ActionSelector.Items[2] as K2ActionItem).IsSelected = true;
                }
                else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.DeleteGroup)
                {
                    (K2ActionSelector.Items[3] as K2ActionItem).IsSelected = true;
                }
                else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions)
                {
                    (K2ActionSelector.Items[4] as K2ActionItem).IsExpanded = true;
                    // Same type-to-child mapping, applied to item 4.
                    switch (EventItem.CurrentItem.SharePointItemType)
                    {
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.Unspecified:
                        {
                            (((K2ActionSelector.Items[4] as K2ActionItem).Items[0]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointSite:
                        {
                            (((K2ActionSelector.Items[4] as K2ActionItem).Items[1]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointList:
                        {
                            (((K2ActionSelector.Items[4] as K2ActionItem).Items[2]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointFolder:
                        {
                            (((K2ActionSelector.Items[4] as K2ActionItem).Items[3]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointListItem:
                        {
                            (((K2ActionSelector.Items[4] as K2ActionItem).Items[4]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup:
                        {
                            (((K2ActionSelector.Items[4] as K2ActionItem).Items[5]) as K2ActionItem).IsSelected = true;
                            break;
                        }
                        default:
                            break;
                    }
                }
                else if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.ResetPermissionInheritance)
                {
                    (K2ActionSelector.Items[5] as K2ActionItem).IsExpanded = true;
                    // Item 5 is built with the reset flag, so it has no leading child and every
                    // position shifts down by one: Site 0, List 1, Folder 2, ListItem 3, Group 4.
                    // Unspecified has no position here and falls to the default case.
                    switch (EventItem.CurrentItem.SharePointItemType)
                    {
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointSite:
                            {
                                (((K2ActionSelector.Items[5] as K2ActionItem).Items[0]) as K2ActionItem).IsSelected = true;
                                break;
                            }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointList:
                            {
                                (((K2ActionSelector.Items[5] as K2ActionItem).Items[1]) as K2ActionItem).IsSelected = true;
                                break;
                            }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointFolder:
                            {
                                (((K2ActionSelector.Items[5] as K2ActionItem).Items[2]) as K2ActionItem).IsSelected = true;
                                break;
                            }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointListItem:
                            {
                                (((K2ActionSelector.Items[5] as K2ActionItem).Items[3]) as K2ActionItem).IsSelected = true;
                                break;
                            }
                        case SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup:
                            {
                                (((K2ActionSelector.Items[5] as K2ActionItem).Items[4]) as K2ActionItem).IsSelected = true;
                                break;
                            }
                        default:
                            break;
                    }
                }
                else
                {
                    (K2ActionSelector.Items[0] as K2ActionItem).IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Passes ValueTypePart as the only entry in the valid-types array for the event name box.
        /// This matches LoadData, which fills the box with a single ValueTypePart.
        /// </summary>
        private void InitializeK2()
        {
            Type[] validTypes = {
                                    typeof(ValueTypePart)
                                };

            Shared.SetK2TextboxProperties(K2TxTEventName, true, false, true, validTypes);
        }

        /// <summary>
        /// In Edit mode, items 0, 1 and 4 each get six children and item 5 gets five. In any other
        /// mode the children of those four items are cleared.
        /// </summary>
        private void InitializeWizardMode()
        {
            if (base.Wizard.WizardMode == SourceCode.Framework.WizardModes.Edit)
            {
                this.InitializeNormalMode((K2ActionSelector.Items[0] as K2ActionItem), false);
                this.InitializeNormalMode((K2ActionSelector.Items[1] as K2ActionItem), false);
                this.InitializeNormalMode((K2ActionSelector.Items[4] as K2ActionItem), false);
                this.InitializeNormalMode((K2ActionSelector.Items[5] as K2ActionItem), true);
            }
            else
            {
            (K2ActionSelector.Items[0] as K2ActionItem).Items.Clear();
            (K2ActionSelector.Items[1] as K2ActionItem).Items.Clear();
            (K2ActionSelector.Items[4] as K2ActionItem).Items.Clear();
            (K2ActionSelector.Items[5] as K2ActionItem).Items.Clear();
        }
        }

        /// <summary>
        /// Appends the target-type children to Item, and every child gets the same Selected and
        /// DoubleClick handlers as the top-level items. Without the reset flag the resource-key
        /// sequence starts with actionSubItemSharePointGroup, giving six children at positions 0–5.
        /// With the flag that first child is skipped, so Item gets five children starting at
        /// actionSubItemSharePointSite. UpdateWizardItemOption and LoadData index children by these
        /// positions.
        /// </summary>
        private void InitializeNormalMode(K2ActionItem Item, bool IsReset)
        {
            if (!IsReset)
            {
                k2ItemOption = new K2ActionItem();
                k2ItemOption.Text = this.ResourceManager.GetString("actionSubItemSharePointGroup", CultureInfo);
                k2ItemOption.Selected += new RoutedEventHandler(K2ActionItem_Selected);
                k2ItemOption.DoubleClick += new MouseButtonEventHandler(K2ActionItem_DoubleClick);

                Item.Items.Add(k2ItemOption);
            }

            k2ItemOption = new K2ActionItem();
            k2ItemOption.Text = this.ResourceManager.GetString("actionSubItemSharePointSite", CultureInfo);
            k2ItemOption.Selected += new RoutedEventHandler(K2ActionItem_Selected);
            k2ItemOption.DoubleClick += new MouseButtonEventHandler(K2ActionItem_DoubleClick);

            Item.Items.Add(k2ItemOption);

            k2ItemOption = new K2ActionItem();
            k2ItemOption.Text = this.ResourceManager.GetString("actionSubItemSharePointList", CultureInfo);
            k2ItemOption.Selected += new RoutedEventHandler(K2ActionItem_Selected);
            k2ItemOption.DoubleClick += new MouseButtonEventHandler(K2ActionItem_DoubleClick);

            Item.Items.Add(k2ItemOption);

            k2ItemOption = new K2ActionItem();
            k2ItemOption.Text = this.ResourceManager.GetString("actionSubItemSharePointFolder", CultureInfo);
            k2ItemOption.Selected += new RoutedEventHandler(K2ActionItem_Selected);
            k2ItemOption.DoubleClick += new MouseButtonEventHandler(K2ActionItem_DoubleClick);

            Item.Items.Add(k2ItemOption);

            k2ItemOption = new K2ActionItem();
            k2ItemOption.Text = this.ResourceManager.GetString("actionSubItemSharePointListItem", CultureInfo);
            k2ItemOption.Selected += new RoutedEventHandler(K2ActionItem_Selected);
            k2ItemOption.DoubleClick += new MouseButtonEventHandler(K2ActionItem_DoubleClick);

            Item.Items.Add(k2ItemOption);

            k2ItemOption = new K2ActionItem();
            k2ItemOption.Text = this.ResourceManager.GetString("actionSubItemK2ProcessItem", CultureInfo);
            k2ItemOption.Selected += new RoutedEventHandler(K2ActionItem_Selected);
            k2ItemOption.DoubleClick += new MouseButtonEventHandler(K2ActionItem_DoubleClick);

            Item.Items.Add(k2ItemOption);
        }

        /// <summary>
        /// Maps a top-level position to EventItem.Action. When the new action differs from the
        /// stored one, it also clears IsWizardConfigured and sets IsWizardSelectionUpdated so
        /// OnDeactivate discards the old target data. Example: Action is AddUsersToRoles and Index
        /// is 3, so both flags change, Action becomes DeleteGroup and the method returns true. With
        /// Index 0 only Action is reassigned. Positions outside 0–5 return false and change
        /// nothing.
        /// </summary>
        private bool UpdateWizardItem(int Index)
        {
            // A definition whose own mode is Edit, used while the wizard runs in Create mode, is
            // always marked as not configured, even when the action stays the same.
            if ((EventItem.Event.WizardDefinition as UserManagementWizardDefinition).WizardMode == SourceCode.Framework.WizardModes.Edit
                && base.Wizard.WizardMode == SourceCode.Framework.WizardModes.Create)
            {
                WizardDefinition.IsWizardConfigured = false;
            }
            if (Index == 0)
            {
                if (EventItem.Action != UserManagementEventItem.ePeopleAndGroupsAction.AddUsersToRoles)
                {
                    WizardDefinition.IsWizardConfigured = false;
                    (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                }

                EventItem.Action = UserManagementEventItem.ePeopleAndGroupsAction.AddUsersToRoles;

                return true;
            }

            if (Index == 1)
            {
                if (EventItem.Action != UserManagementEventItem.ePeopleAndGroupsAction.RemoveUsersFromRoles)
                {
                    WizardDefinition.IsWizardConfigured = false;
                    (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                }

                EventItem.Action = UserManagementEventItem.ePeopleAndGroupsAction.RemoveUsersFromRoles;

                return true;
            }

            if (Index == 2)
            {
                if (EventItem.Action != UserManagementEventItem.ePeopleAndGroupsAction.CreateGroup)
                {
                    WizardDefinition.IsWizardConfigured = false;
                    (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                }

                EventItem.Action = UserManagementEventItem.ePeopleAndGroupsAction.CreateGroup;

                return true;
            }

            if (Index == 3)
            {
                if (EventItem.Action != UserManagementEventItem.ePeopleAndGroupsAction.DeleteGroup)
                {
                    WizardDefinition.IsWizardConfigured = false;
                    (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                }

                EventItem.Action = UserManagementEventItem.ePeopleAndGroupsAction.DeleteGroup;

                return true;
            }

            if (Index == 4)
            {
                if (EventItem.Action != UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions)
                {
                    WizardDefinition.IsWizardConfigured = false;
                    (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                }

                EventItem.Action = UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions;

                return true;
            }

            if (Index == 5)
            {
                if (EventItem.Action != UserManagementEventItem.ePeopleAndGroupsAction.ResetPermissionInheritance)
                {
                    WizardDefinition.IsWizardConfigured = false;
                    (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                }

                EventItem.Action = UserManagementEventItem.ePeopleAndGroupsAction.ResetPermissionInheritance;
                 
                return true;
            }

            // Reached only for positions outside 0–5; EventItem is left untouched.
            return false;
        }

        /// <summary>
        /// Finds the selected child of the parent at Index and writes the matching item type into
        /// EventItem.CurrentItem. As in UpdateWizardItem, a change of type clears
        /// IsWizardConfigured and sets IsWizardSelectionUpdated. The switch reads EventItem.Action,
        /// so UpdateWizardItem must already have set the action for the same Index; the action
        /// decides whether the six-child or the five-child layout applies. CurrentItem must be
        /// non-null, and the parent must have as many children as the layout indexes. Create group,
        /// delete group and no selected child all return false.
        /// </summary>
        private bool UpdateWizardItemOption(int Index)
        {
            switch (EventItem.Action)
            {
                case UserManagementEventItem.ePeopleAndGroupsAction.AddUsersToRoles:
                case UserManagementEventItem.ePeopleAndGroupsAction.RemoveUsersFromRoles:
                case UserManagementEventItem.ePeopleAndGroupsAction.ManagePermissions:
                {
                    // Children are tested from position 0 upward, and the first selected one
                    // decides the type.
                    if ((((K2ActionSelector.Items[Index] as K2ActionItem).Items[0]) as K2ActionItem).IsSelected)
                    {
                        if (EventItem.CurrentItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.Unspecified)
                        {
                            WizardDefinition.IsWizardConfigured = false;
                            (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                        }

                        EventItem.CurrentItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.Unspecified;

                        return true;
                    }
                    else if ((((K2ActionSelector.Items[Index] as K2ActionItem).Items[1]) as K2ActionItem).IsSelected)
                    {
                        if (EventItem.CurrentItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointSite)
                        {
                            WizardDefinition.IsWizardConfigured = false;
                            (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                        }

                        EventItem.CurrentItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointSite;

                        return true;
                    }
                    else if ((((K2ActionSelector.Items[Index] as K2ActionItem).Items[2]) as K2ActionItem).IsSelected)
                    {
                        if (EventItem.CurrentItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointList)
                        {
                            WizardDefinition.IsWizardConfigured = false;
                            (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                        }

                        EventItem.CurrentItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointList;

                        return true;
                    }
                    else if ((((K2ActionSelector.Items[Index] as K2ActionItem).Items[3]) as K2ActionItem).IsSelected)
                    {
                        if (EventItem.CurrentItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointFolder)
                        {
                            WizardDefinition.IsWizardConfigured = false;
                            (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                        }

                        EventItem.CurrentItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointFolder;

                        return true;
                    }
                    else if ((((K2ActionSelector.Items[Index] as K2ActionItem).Items[4]) as K2ActionItem).IsSelected)
                    {
                        if (EventItem.CurrentItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointListItem)
                        {
                            WizardDefinition.IsWizardConfigured = false;
                            (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                        }

                        EventItem.CurrentItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointListItem;

                        return true;
                    }
                    else if ((((K2ActionSelector.Items[Index] as K2ActionItem).Items[5]) as K2ActionItem).IsSelected)
                    {
                        if (EventItem.CurrentItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup)
                        {
                            WizardDefinition.IsWizardConfigured = false;
                            (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                        }

                        EventItem.CurrentItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup;

                        return true;
                    }
                    // No child of this parent is selected, so control falls through to return
                    // false.
                    break;
                }
                // Reset inheritance uses the five-child layout, so position 0 maps to Site and
                // position 4 maps to Group.
                case UserManagementEventItem.ePeopleAndGroupsAction.ResetPermissionInheritance:
                {
                    if ((((K2ActionSelector.Items[Index] as K2ActionItem).Items[0]) as K2ActionItem).IsSelected)
                    {
                        if (EventItem.CurrentItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointSite)
                        {
                            WizardDefinition.IsWizardConfigured = false;
                            (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                        }

                        EventItem.CurrentItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointSite;

                        return true;
                    }
                    else if ((((K2ActionSelector.Items[Index] as K2ActionItem).Items[1]) as K2ActionItem).IsSelected)
                    {
                        if (EventItem.CurrentItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointList)
                        {
                            WizardDefinition.IsWizardConfigured = false;
                            (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                        }

                        EventItem.CurrentItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointList;

                        return true;
                    }
                    else if ((((K2ActionSelector.Items[Index] as K2ActionItem).Items[2]) as K2ActionItem).IsSelected)
                    {
                        if (EventItem.CurrentItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointFolder)
                        {
                            WizardDefinition.IsWizardConfigured = false;
                            (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                        }

                        EventItem.CurrentItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointFolder;

                        return true;
                    }
                    else if ((((K2ActionSelector.Items[Index] as K2ActionItem).Items[3]) as K2ActionItem).IsSelected)
                    {
                        if (EventItem.CurrentItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointListItem)
                        {
                            WizardDefinition.IsWizardConfigured = false;
                            (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                        }

                        EventItem.CurrentItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointListItem;

                        return true;
                    }
                    else if ((((K2ActionSelector.Items[Index] as K2ActionItem).Items[4]) as K2ActionItem).IsSelected)
                    {
                        if (EventItem.CurrentItem.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup)
                        {
                            WizardDefinition.IsWizardConfigured = false;
                            (EventItem.Event.WizardDefinition as UserManagementWizardDefinition).IsWizardSelectionUpdated = true;
                        }

                        EventItem.CurrentItem.SharePointItemType = SharePointPeopleAndGroupsItem.eSharePointItemType.SharePointGroup;

                        return true;
                    }
                    break;
                }
            }

            // The action has no sub-items or no child is selected; EventItem is left unchanged
            // apart from what UpdateWizardItem already wrote.
            return false;
        }

        private bool Save()
        {
            return true;
        }
        #endregion
    }
}
