/*
 * Drives one wizard page where the user picks the SharePoint site, list, folder, content type,
 * item ID and, for some actions, a process field for a list-item event. InitScreen, run on every
 * activation, reads the chosen action from the shared ListItemWizardDefinition, rebuilds the grid
 * for that action and fills the boxes from the current item or from the last item of the matching
 * collection. OnValidate clears six _valid* flags, runs cascaded
 * site/list/folder/content-type/item checks plus duplicate checks that clear those flags, and
 * IsValidPage ANDs them. OnDeactivate writes the box values back to the current item. One class
 * serves both the source and destination pages of a copy, switched by _isDestinationPage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Authoring.Conditions;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Common.SharePoint.ProcessFields;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.ListItems;
using SourceCode.Workflow.Design.SharePoint.ProcessFields;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent;
using SourceCode.Workflow.Wizards.Validation.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SPShared = SourceCode.Workflow.Wizards.SharePoint.Common.Shared;

namespace SourceCode.Workflow.Wizards.SharePoint.ListItems
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : WizardPage
    {
        /// <summary>
        /// Prefers the base Wizard whenever it is set and caches it in _propertyWizard, so a value
        /// given through the setter is used only while Wizard is null. When both are null the
        /// getter throws, so it never returns null.
        /// </summary>
        public PropertyWizard PropertyWizard
        {
            get
            {
                if (_propertyWizard == null && Wizard == null)
                {
                    throw new NullReferenceException("PropertyWizard cannot be null.");
                }

                if (Wizard != null)
                {
                    _propertyWizard = Wizard;
                }

                return _propertyWizard;
            }
            set
            {
                _propertyWizard = value;
            }
        }

        /// <summary>
        /// Read by SetK2TextBoxHandles, which gives the text boxes this WPF window when it is set
        /// and the host's native window handle otherwise.
        /// </summary>
        public Window ControlParentWindow
        {
            get { return _controlParentWindow; }
            set { _controlParentWindow = value; }
        }

        /// <summary>
        /// Uses an `as` cast, so it yields null when DataObject is not a ListItemEvent.
        /// </summary>
        public ListItemEvent Event { get { return (DataObject as ListItemEvent); } }

        /// <summary>
        /// Has no null guard after the cast, so the page requires DataObject to be a ListItemEvent;
        /// any other object makes this getter throw NullReferenceException.
        /// </summary>
        public ListItemEventItem EventItem { get { return (DataObject as ListItemEvent).EventItem; } }

        /// <summary>
        /// Created lazily on first use and kept for the page's lifetime; Dispose releases it.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource");
                }
                return _resMngr;
            }
        }

        public CultureInfo CI
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        public WizardData WizardData
        {
            get { return _wizardData; }
            set { _wizardData = value; }
        }

        /// <summary>
        /// Rebuilt on each access for as long as the last build saw a null host, so the first
        /// access after the host appears gets a validator bound to it; after that the instance is
        /// cached. _wizardData must already be set, which the constructor does before anything
        /// else.
        /// </summary>
        public SharePointValidation SharePointValidation
        {
            get
            {
                if (_sharePointValidation == null || _isSPValidationHostNull)
                {
                    _isSPValidationHostNull = PropertyWizard.Host == null;
                    _sharePointValidation = new SharePointValidation(PropertyWizard.Host, DataObject, _wizardData.GlobalCredentialCache);
                }
                return _sharePointValidation;
            }
            set { _sharePointValidation = value; }
        }

        /// <summary>
        /// These boxes are created in code, not in XAML; InitPageLayout, ToggleContentTypes and
        /// InitCheckBoxControl place them into grdMain at run time.
        /// </summary>
        private K2TextBox _k2TxtSharePointSiteUrl = new K2TextBox();
        private K2TextBox _k2TxtListName = new K2TextBox();
        private K2TextBox _k2TxtListFolder = new K2TextBox();
        private K2TextBox _k2TxtContentType = new K2TextBox();
        private K2TextBox _k2TxtItemID = new K2TextBox();
        private K2TextBox _k2TxtProcessField = new K2TextBox();

        /// <summary>
        /// Context-browser buttons that get paired with the boxes above through
        /// ContextBrowserButton; _btnNewProcessField instead opens the modal that creates a new
        /// process field.
        /// </summary>
        private Button _btnSharePointSiteUrl = new Button();
        private Button _btnListName = new Button();
        private Button _btnListFolder = new Button();
        private Button _btnContentType = new Button();
        private Button _btnItemID = new Button();
        private Button _btnProcessField = new Button();
        private Button _btnNewProcessField = new Button();

        /// <summary>
        /// When false the content-type row is never filled, IsValidContentType skips its
        /// evaluation, and the item ID controls move up into row 6.
        /// </summary>
        private bool _showContentTypes = true;

        private Label _lblSharePointContentType = new Label();
        private Label _lblProcessField = new Label();

        private Button _btnGetContentType = new Button();
        private Label _lblItemID = new Label();

        /// <summary>
        /// Starts as Maintain, which none of the switches in this class handle; InitScreen replaces
        /// it with the definition's SelectedAction before anything reads it.
        /// </summary>
        private ListItem.ActionTypes _state = ListItem.ActionTypes.Maintain;

        /// <summary>
        /// Preserve-metadata and version-history boxes appear only for Update and the copy
        /// destination page; the version-history box is enabled only while preserve metadata is
        /// checked.
        /// </summary>
        private CheckBox _chkPreserveMetadata = new CheckBox();
        private CheckBox _chkIncludeVersionHistory = new CheckBox();

        /// <summary>
        /// Shown only for Create and the copy destination page; its Checked and Unchecked handlers
        /// turn the process field controls on and off.
        /// </summary>
        private CheckBox _chkProcessPart = new CheckBox();

        /// <summary>
        /// Receives the out message from GetFormattedUri in IsValidSite.
        /// </summary>
        private string _errorMessage = "";
        /// <summary>
        /// Filled through the out parameter of the SharePointValidation evaluation calls and routed
        /// by error type to the matching box.
        /// </summary>
        List<SharePointValidation.SharePointEvaluationError> _evalErrorArray = new List<SharePointValidation.SharePointEvaluationError>();
        /// <summary>
        /// All six flags start true; OnValidate resets them, each check clears only its own flag or
        /// the flags named by returned errors, and IsValidPage requires all of them to be true.
        /// </summary>
        private bool _validSiteURL = true;
        private bool _validList = true;
        private bool _validListFolder = true;
        private bool _validCType = true;
        private bool _validItemID = true;
        private bool _validProcessField = true;

        /// <summary>
        /// Starts true so the first SharePointValidation access builds an instance; it stays true
        /// while the host is null so the validator is rebuilt later.
        /// </summary>
        private bool _isSPValidationHostNull = true;

        /// <summary>
        /// Needs DataObject to be a ListItemEvent whose WizardDefinition is a
        /// ListItemWizardDefinition, since both casts are dereferenced later. showContentTypes and
        /// isDestinationPage are fixed here for the page's lifetime. Every handler wired below is
        /// removed again in Dispose.
        /// </summary>
        public SettingsPage(PersistableContainerObject obj, WizardData wizardData, bool showContentTypes, bool isDestinationPage)
            : base(obj)
        {
            InitializeComponent();
            _wizardData = wizardData;
            // Event returns ListItemEvent; the extra cast to Event reaches the WizardDefinition
            // member on that type.
            _listItemWizardDefinition = (Event as Event).WizardDefinition as ListItemWizardDefinition;
            _showContentTypes = showContentTypes;
            _isDestinationPage = isDestinationPage;

            // Scratch field reused by CheckContentType and CreateNewProcessField; those methods
            // hand out clones so the boxes never share it.
            _tmpK2Field = new K2Field(EventItem);

            Loaded += new RoutedEventHandler(ListItemSettingsPage_Loaded);
            btnTestSiteURL.Click += new RoutedEventHandler(btnTestSiteURL_Click);
            btnGetList.Click += new RoutedEventHandler(btnGetList_Click);
            btnGetListFolder.Click += new RoutedEventHandler(btnGetListFolder_Click);
            _btnNewProcessField.Click += new RoutedEventHandler(_btnNewProcessField_Click);
            lblSetupDesignTimeValues.MouseDown += new MouseButtonEventHandler(lblSetupDesignTimeValues_MouseDown);

            _chkPreserveMetadata.Checked += new RoutedEventHandler(chkPreserveMetadata_Checked);
            _chkPreserveMetadata.Unchecked += new RoutedEventHandler(chkPreserveMetadata_Unchecked);

            _chkProcessPart.Checked += new RoutedEventHandler(_chkProcessPart_Checked);
            _chkProcessPart.Unchecked += new RoutedEventHandler(_chkProcessPart_Unchecked);
            _k2TxtProcessField.AddingFieldPart += new AddingPartHandler(_k2TxtProcessField_AddingFieldPart);

            _btnGetContentType.Click += new RoutedEventHandler(_btnGetContentType_Click);
        }

        /// <summary>
        /// Loads the localized resources and registers the context services on the boxes once the
        /// plugin context exists; InitScreen repeats both on each activation.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            InitializeResources();
            SetControlsPluginContext();
        }

        /// <summary>
        /// Rebuilds the whole page on every activation so a changed action or a different current
        /// item is picked up; activation never fails.
        /// </summary>
        protected override bool OnActivate()
        {
            InitScreen();
            return true;
        }

        /// <summary>
        /// Copies the box values into the current item of the type matching _state. CurrentItem is
        /// cast with `as` and then dereferenced, so it must be of that type. Maintain is not
        /// handled and stores nothing. Deactivation never fails.
        /// </summary>
        protected override bool OnDeactivate()
        {
            switch (_state)
            {
                case ListItem.ActionTypes.Create:
                    _currentCreateItem = _listItemWizardDefinition.CurrentItem as CreateItem;
                    _currentCreateItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
                    _currentCreateItem.ListName = _k2TxtListName.K2Field;
                    _currentCreateItem.ListFolder = _k2TxtListFolder.K2Field;
                    _currentCreateItem.ContentType = _k2TxtContentType.K2Field;
                    _currentCreateItem.ItemID = _k2TxtItemID.K2Field;
                    // The bool cast throws if IsChecked is null; that cannot happen while the
                    // checkbox stays two-state, which is the WPF default.
                    _currentCreateItem.IsPartOfProcess = (bool)_chkProcessPart.IsChecked;
                    // The process field is stored only when the item is part of the process; when
                    // unchecked, any ProcessField already on the item is left as it was.
                    if (_currentCreateItem.IsPartOfProcess)
                    {
                        _currentCreateItem.ProcessField = _k2TxtProcessField.K2Field;

                        if (!_k2TxtProcessField.IsEmpty)
                        {
                            // Takes the name from the first part; the box is SingleField with the
                            // ContentField filter, and _k2TxtProcessField_AddingFieldPart only
                            // admits valid XmlFieldParts, so one XmlFieldPart is expected here.
                            _currentCreateItem.ProcessFieldName = (_k2TxtProcessField.K2Field.Parts[0] as XmlFieldPart).XmlFieldName;
                        }
                    }
                    break;

                case ListItem.ActionTypes.Update:
                    _currentUpdateItem = _listItemWizardDefinition.CurrentItem as UpdateItem;
                    _currentUpdateItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
                    _currentUpdateItem.ListName = _k2TxtListName.K2Field;
                    _currentUpdateItem.ListFolder = _k2TxtListFolder.K2Field;
                    _currentUpdateItem.ContentType = _k2TxtContentType.K2Field;
                    _currentUpdateItem.ItemID = _k2TxtItemID.K2Field;
                    _currentUpdateItem.PreserveMetadata = (bool)_chkPreserveMetadata.IsChecked;
                    break;

                case ListItem.ActionTypes.Copy:
                    _currentCopyItem = _listItemWizardDefinition.CurrentItem as CopyItem;
                    // The source and destination pages share one CopyItem: the destination page
                    // writes the Target* members and the copy options, the source page writes the
                    // source site, list, folder and item ID.
                    if (_isDestinationPage)
                    {
                        _currentCopyItem.TargetSiteURL = _k2TxtSharePointSiteUrl.K2Field;
                        _currentCopyItem.TargetListName = _k2TxtListName.K2Field;
                        _currentCopyItem.TargetListFolder = _k2TxtListFolder.K2Field;
                        _currentCopyItem.PreserveMetadata = (bool)_chkPreserveMetadata.IsChecked;
                        _currentCopyItem.IncludeVersionHistory = (bool)_chkIncludeVersionHistory.IsChecked;
                        _currentCopyItem.TargetIsPartOfProcess = (bool)_chkProcessPart.IsChecked;
                        if (_currentCopyItem.TargetIsPartOfProcess)
                        {
                            _currentCopyItem.TargetProcessField = _k2TxtProcessField.K2Field;

                            if (!_k2TxtProcessField.IsEmpty)
                            {
                                _currentCopyItem.TargetProcessFieldName = (_k2TxtProcessField.K2Field.Parts[0] as XmlFieldPart).XmlFieldName;
                            }
                        }
                    }
                    else
                    {
                        _currentCopyItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
                        _currentCopyItem.ListName = _k2TxtListName.K2Field;
                        _currentCopyItem.ListFolder = _k2TxtListFolder.K2Field;
                        _currentCopyItem.ItemID = _k2TxtItemID.K2Field;
                    }
                    break;

                case ListItem.ActionTypes.LoadMetaData:
                    _currentLoadMetaDataItem = _listItemWizardDefinition.CurrentItem as LoadMetaDataItem;
                    _currentLoadMetaDataItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
                    _currentLoadMetaDataItem.ListName = _k2TxtListName.K2Field;
                    _currentLoadMetaDataItem.ListFolder = _k2TxtListFolder.K2Field;
                    _currentLoadMetaDataItem.ContentType = _k2TxtContentType.K2Field;
                    _currentLoadMetaDataItem.ItemID = _k2TxtItemID.K2Field;
                    break;

                case ListItem.ActionTypes.Delete:
                    _currentDeletionItem = _listItemWizardDefinition.CurrentItem as DeletionItem;
                    _currentDeletionItem.SPSUrl = _k2TxtSharePointSiteUrl.K2Field;
                    _currentDeletionItem.ListName = _k2TxtListName.K2Field;
                    _currentDeletionItem.ListFolder = _k2TxtListFolder.K2Field;
                    _currentDeletionItem.ItemID = _k2TxtItemID.K2Field;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Validation runs in three stages: reset every flag and error, run the action's checks,
        /// then compare against the other items of the same kind. The final answer is the AND of
        /// the flags, not the return values of the individual checks.
        /// </summary>
        protected override bool OnValidate()
        {
            int loopCount = 0;

            HideK2Error(_k2TxtSharePointSiteUrl);
            _validSiteURL = true;
            HideK2Error(_k2TxtListName);
            _validList = true;
            HideK2Error(_k2TxtListFolder);
            _validListFolder = true;
            HideK2Error(_k2TxtContentType);
            _validCType = true;
            HideK2Error(_k2TxtItemID);
            _validItemID = true;
            HideK2Error(_k2TxtProcessField);
            _validProcessField = true;

            // For each action the most specific filled level is validated: a content type when
            // shown and filled, else a folder, else the list. The content-type and folder checks
            // evaluate site and list too, so one check covers the levels above it. The item ID is
            // only checked when that check passes.
            switch (_state)
            {
                case ListItem.ActionTypes.Create:
                    if (_showContentTypes && !_k2TxtContentType.IsEmpty)
                    {
                        if (IsValidContentType(true))
                        {
                            IsValidItemID();
                        }
                    }
                    else if (!_k2TxtListFolder.IsEmpty)
                    {
                        if (IsValidListFolder(true))
                        {
                            IsValidItemID();
                        }
                    }
                    else if (IsValidList(true))
                    {
                        // After the list passes, site and list are resolved to design-time strings
                        // so the actual SharePoint site can be queried.
                        string tmpCurrentSiteURL = SharePointValidation.GetSharePointSite(_k2TxtSharePointSiteUrl, _listItemWizardDefinition.DesignTimeSiteURL).DesignTimeValue;
                        string tmpCurrentList = SharePointValidation.GetSharePointList(_k2TxtListName, _listItemWizardDefinition.DesignTimeListName).DesignTimeValue;
                        using (Sites xSites = new Sites(tmpCurrentSiteURL))
                        {
                            // Only when the site reports major version 14 is the list fetched and,
                            // if it is an external list, required to expose a "Creator" method;
                            // otherwise the error is shown on the list name box.
                            int mainVersion = xSites.GetSPVersion(_listItemWizardDefinition.CredCache).Major;
                            if (mainVersion.Equals(14))
                            {
                                using (Lists xLists = new Lists(tmpCurrentSiteURL))
                                {
                                    SourceCode.SharePoint.WebServices.K2SPList selectedList = xLists.GetList(tmpCurrentList, false, false, false, _listItemWizardDefinition.CredCache);
                                    if ((selectedList.BaseTemplate == SourceCode.SharePoint.WebServices.K2SPListTemplateType.ExternalList) &&
                                        !xLists.ExternalListHasMethod(tmpCurrentList, "Creator", _listItemWizardDefinition.CredCache))
                                    {
                                        ShowK2Error(_k2TxtListName, Wizards.SharePoint.ListItems.Resources.Resource.errorExternalListNoCreate);
                                        _validList = false;
                                    }
                                }
                            }
                        }
                        // Runs even when the external-list test above has just cleared _validList,
                        // so both errors can appear together.
                        IsValidItemID();
                    }

                    // Runs regardless of the branch taken above; it does nothing while the process
                    // field box is disabled.
                    IsValidProcessField();

                    // loopCount is the index into CreateColl, and the entry at SelectedItemID is
                    // skipped because it is the item being edited. For example, with
                    // SelectedItemID 1 and three items, only indices 0 and 2 are compared.
                    // IsValidPage is checked on every pass, so once a duplicate clears
                    // _validItemID, the remaining entries are skipped.
                    if (EventItem.CreateColl.Count > 0)
                    {
                        foreach (CreateItem xItem in EventItem.CreateColl)
                        {
                            if (IsValidPage())
                            {
                                if (!_listItemWizardDefinition.SelectedItemID.Equals(loopCount))
                                {
                                    bool isMatchingSiteURL = Validation.StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, xItem.SPSUrl);
                                    bool isMatchingListName = Validation.StandardValidation.IsMatchingK2Fields(_k2TxtListName.K2Field, xItem.ListName);
                                    bool isMatchingListFolder = Validation.StandardValidation.IsMatchingK2Fields(_k2TxtListFolder.K2Field, xItem.ListFolder);
                                    // A duplicate needs site, list, folder and item ID all
                                    // matching. The item ID is optional for Create, so an empty ID
                                    // never counts as a duplicate.
                                    if (isMatchingSiteURL && isMatchingListName && isMatchingListFolder && !_k2TxtItemID.IsEmpty &&
                                        Validation.StandardValidation.IsMatchingK2Fields(_k2TxtItemID.K2Field, xItem.ItemID))
                                    {
                                        ShowK2Error(_k2TxtItemID, SPSharedResources.errorDuplicateItem);
                                        _validItemID = false;
                                    }
                                    else
                                    {
                                        HideK2Error(_k2TxtItemID);
                                    }
                                }
                            }

                            // Incremented whether or not the entry was compared, so the index
                            // stays aligned with the collection.
                            loopCount += 1;
                        }
                    }
                    break;

                // Same cascade as Create, but an external list must expose an "Updater" method and
                // the process field is not checked.
                case ListItem.ActionTypes.Update:
                    if (_showContentTypes && !_k2TxtContentType.IsEmpty)
                    {
                        if (IsValidContentType(true))
                        {
                            IsValidItemID();
                        }
                    }
                    else if (!_k2TxtListFolder.IsEmpty)
                    {
                        if (IsValidListFolder(true))
                        {
                            IsValidItemID();
                        }
                    }
                    else if (IsValidList(true))
                    {
                        string tmpCurrentSiteURL = SharePointValidation.GetSharePointSite(_k2TxtSharePointSiteUrl, _listItemWizardDefinition.DesignTimeSiteURL).DesignTimeValue;
                        string tmpCurrentList = SharePointValidation.GetSharePointList(_k2TxtListName, _listItemWizardDefinition.DesignTimeListName).DesignTimeValue;
                        using (Sites xSites = new Sites(tmpCurrentSiteURL))
                        {
                            int mainVersion = xSites.GetSPVersion(_listItemWizardDefinition.CredCache).Major;
                            if (mainVersion.Equals(14))
                            {
                                using (Lists xLists = new Lists(tmpCurrentSiteURL))
                                {
                                    SourceCode.SharePoint.WebServices.K2SPList selectedList = xLists.GetList(tmpCurrentList, false, false, false, _listItemWizardDefinition.CredCache);
                                    if ((selectedList.BaseTemplate == SourceCode.SharePoint.WebServices.K2SPListTemplateType.ExternalList) &&
                                        !xLists.ExternalListHasMethod(tmpCurrentList, "Updater", _listItemWizardDefinition.CredCache))
                                    {
                                        ShowK2Error(_k2TxtListName, Wizards.SharePoint.ListItems.Resources.Resource.errorExternalListNoUpdate);
                                        _validList = false;
                                    }
                                }
                            }
                        }
                        IsValidItemID();
                    }

                    if (EventItem.UpdateColl.Count > 0)
                    {
                        foreach (UpdateItem xItem in EventItem.UpdateColl)
                        {
                            if (IsValidPage())
                            {
                                if (!_listItemWizardDefinition.SelectedItemID.Equals(loopCount))
                                {
                                    bool isMatchingSiteURL = Validation.StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, xItem.SPSUrl);
                                    bool isMatchingListName = Validation.StandardValidation.IsMatchingK2Fields(_k2TxtListName.K2Field, xItem.ListName);
                                    bool isMatchingListFolder = Validation.StandardValidation.IsMatchingK2Fields(_k2TxtListFolder.K2Field, xItem.ListFolder);
                                    // Unlike Create there is no empty-ID test here; Update makes
                                    // the item ID required, so an empty ID already fails
                                    // IsValidItemID, and IsValidPage then skips this loop.
                                    if (isMatchingSiteURL && isMatchingListName && isMatchingListFolder &&
                                        Validation.StandardValidation.IsMatchingK2Fields(_k2TxtItemID.K2Field, xItem.ItemID))
                                    {
                                        ShowK2Error(_k2TxtItemID, SPSharedResources.errorDuplicateItem);
                                        _validItemID = false;
                                    }
                                    else
                                    {
                                        HideK2Error(_k2TxtItemID);
                                    }
                                }
                            }

                            loopCount += 1;
                        }
                    }
                    break;

                // On the destination page site, list and folder are evaluated separately with
                // isRequired false, so each can report its own error, and the process field is
                // checked. The source page uses the folder-or-list cascade and then the item ID.
                case ListItem.ActionTypes.Copy:
                    if (_isDestinationPage)
                    {
                        IsValidSite(false);
                        IsValidList(false);
                        IsValidListFolder(false);
                        IsValidProcessField();
                    }
                    else
                    {
                        if (!_k2TxtListFolder.IsEmpty)
                        {
                            if (IsValidListFolder(true))
                            {
                                IsValidItemID();
                            }
                        }
                        else if (IsValidList(true))
                        {
                            IsValidItemID();
                        }
                    }

                    // The duplicate check runs only on the destination page and compares the
                    // destination boxes with each stored item's SPSUrl, ListName and ListFolder,
                    // and the current item's ItemID with the stored ItemID.
                    if (EventItem.CopyColl.Count > 0 && _isDestinationPage)
                    {
                        foreach (CopyItem xItem in EventItem.CopyColl)
                        {
                            if (IsValidPage())
                            {
                                if (!_listItemWizardDefinition.SelectedItemID.Equals(loopCount))
                                {
                                    bool isMatchingSiteURL = Validation.StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, xItem.SPSUrl);
                                    bool isMatchingListName = Validation.StandardValidation.IsMatchingK2Fields(_k2TxtListName.K2Field, xItem.ListName);
                                    bool isMatchingListFolder = Validation.StandardValidation.IsMatchingK2Fields(_k2TxtListFolder.K2Field, xItem.ListFolder);
                                    if (isMatchingSiteURL && isMatchingListName && isMatchingListFolder &&
                                        Validation.StandardValidation.IsMatchingK2Fields((_listItemWizardDefinition.CurrentItem as CopyItem).ItemID, xItem.ItemID))
                                    {
                                        // The duplicate error is shown on the list name box
                                        // because the destination page hides the item ID box.
                                        ShowK2Error(_k2TxtListName, SPSharedResources.errorDuplicateItem);
                                        _validItemID = false;
                                    }
                                    else
                                    {
                                        HideK2Error(_k2TxtListName);
                                    }
                                }
                            }

                            loopCount += 1;
                        }
                    }
                    break;

                // Load-metadata only runs the cascade; it has no external-list method test and no
                // duplicate check.
                case ListItem.ActionTypes.LoadMetaData:
                    if (_showContentTypes && !_k2TxtContentType.IsEmpty)
                    {
                        if (IsValidContentType(true))
                        {
                            IsValidItemID();
                        }
                    }
                    else if (!_k2TxtListFolder.IsEmpty)
                    {
                        if (IsValidListFolder(true))
                        {
                            IsValidItemID();
                        }
                    }
                    else if (IsValidList(true))
                    {
                        IsValidItemID();
                    }
                    break;

                // Delete never uses a content type, so its cascade starts at the folder;
                // duplicates are checked as for Update.
                case ListItem.ActionTypes.Delete:
                    if (!_k2TxtListFolder.IsEmpty)
                    {
                        if (IsValidListFolder(true))
                        {
                            IsValidItemID();
                        }
                    }
                    else if (IsValidList(true))
                    {
                        IsValidItemID();
                    }

                    if (EventItem.DeletionColl.Count > 0)
                    {
                        foreach (DeletionItem xItem in EventItem.DeletionColl)
                        {
                            if (IsValidPage())
                            {
                                if (!_listItemWizardDefinition.SelectedItemID.Equals(loopCount))
                                {
                                    bool isMatchingSiteURL = Validation.StandardValidation.IsMatchingK2Fields(_k2TxtSharePointSiteUrl.K2Field, xItem.SPSUrl);
                                    bool isMatchingListName = Validation.StandardValidation.IsMatchingK2Fields(_k2TxtListName.K2Field, xItem.ListName);
                                    bool isMatchingListFolder = Validation.StandardValidation.IsMatchingK2Fields(_k2TxtListFolder.K2Field, xItem.ListFolder);
                                    if (isMatchingSiteURL && isMatchingListName && isMatchingListFolder &&
                                        Validation.StandardValidation.IsMatchingK2Fields(_k2TxtItemID.K2Field, xItem.ItemID))
                                    {
                                        ShowK2Error(_k2TxtItemID, SPSharedResources.errorDuplicateItem);
                                        _validItemID = false;
                                    }
                                    else
                                    {
                                        HideK2Error(_k2TxtItemID);
                                    }
                                }
                            }

                            loopCount += 1;
                        }
                    }
                    break;
            }

            return IsValidPage();
        }

        /// <summary>
        /// Removes every handler the constructor wired, then disposes the dialogs, modal, text
        /// boxes and helpers this page created. Removing with a new delegate instance works because
        /// delegates compare equal by target and method.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_modal != null)
                {
                    _modal.WindowClosed -= new EventHandler(_modal_WindowClosed);
                }
                if (_browserDialog != null)
                {
                    _browserDialog.CancelClicked -= new EventHandler(_browserDialog_CancelClicked);
                }
                if (btnTestSiteURL != null)
                {
                    btnTestSiteURL.Click -= new RoutedEventHandler(btnTestSiteURL_Click);
                }
                if (btnGetList != null)
                {
                    btnGetList.Click -= new RoutedEventHandler(btnGetList_Click);
                }
                if (btnGetListFolder != null)
                {
                    btnGetListFolder.Click -= new RoutedEventHandler(btnGetListFolder_Click);
                }
                if (_btnNewProcessField != null)
                {
                    _btnNewProcessField.Click -= new RoutedEventHandler(_btnNewProcessField_Click);
                }
                if (lblSetupDesignTimeValues != null)
                {
                    lblSetupDesignTimeValues.MouseDown -= new MouseButtonEventHandler(lblSetupDesignTimeValues_MouseDown);
                }
                if (_chkPreserveMetadata != null)
                {
                    _chkPreserveMetadata.Checked -= new RoutedEventHandler(chkPreserveMetadata_Checked);
                    _chkPreserveMetadata.Unchecked -= new RoutedEventHandler(chkPreserveMetadata_Unchecked);
                }
                if (_chkProcessPart != null)
                {
                    _chkProcessPart.Checked -= new RoutedEventHandler(_chkProcessPart_Checked);
                    _chkProcessPart.Unchecked -= new RoutedEventHandler(_chkProcessPart_Unchecked);
                }
                if (_k2TxtProcessField != null)
                {
                    _k2TxtProcessField.AddingFieldPart -= new AddingPartHandler(_k2TxtProcessField_AddingFieldPart);
                }
                if (_btnGetContentType != null)
                {
                    _btnGetContentType.Click -= new RoutedEventHandler(_btnGetContentType_Click);
                }

                Loaded -= new RoutedEventHandler(ListItemSettingsPage_Loaded);

                // The dialog and modal are disposed only after their handlers are detached above,
                // so no event reaches this page during teardown.
                if (_browserDialog != null)
                {
                    _browserDialog.Dispose();
                    _browserDialog = null;
                }
                if (_modal != null)
                {
                    _modal.Dispose();
                    _modal = null;
                }
                if (_singleTextBoxPage != null)
                {
                    _singleTextBoxPage.Dispose();
                    _singleTextBoxPage = null;
                }
                if (_tmpK2Field != null)
                {
                    _tmpK2Field.Dispose();
                }
                if (_k2TxtContentType != null)
                {
                    _k2TxtContentType.Dispose();
                    _k2TxtContentType = null;
                }
                if (_k2TxtItemID != null)
                {
                    _k2TxtItemID.Dispose();
                    _k2TxtItemID = null;
                }
                if (_k2TxtListFolder != null)
                {
                    _k2TxtListFolder.Dispose();
                    _k2TxtListFolder = null;
                }
                if (_k2TxtListName != null)
                {
                    _k2TxtListName.Dispose();
                    _k2TxtListName = null;
                }
                if (_k2TxtProcessField != null)
                {
                    _k2TxtProcessField.Dispose();
                    _k2TxtProcessField = null;
                }
                if (_k2TxtSharePointSiteUrl != null)
                {
                    _k2TxtSharePointSiteUrl.Dispose();
                    _k2TxtSharePointSiteUrl = null;
                }
                if (_modelK2Field != null)
                {
                    _modelK2Field.Dispose();
                    _modelK2Field = null;
                }
                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }
                if (_sharePointValidation != null)
                {
                    _sharePointValidation.Dispose();
                }
            }

            // These references are cleared whether or not disposing is true, so the page keeps no
            // item or field objects after Dispose.
            _resMngr = null;
            _sharePointValidation = null;
            _currentCreateItem = null;
            _currentUpdateItem = null;
            _currentCopyItem = null;
            _currentLoadMetaDataItem = null;
            _currentDeletionItem = null;
            _tmpK2Field = null;
            _tmpDesignSiteURL = null;
            _tmpDesignDocLib = null;
            _tmpDesignFolder = null;
            _tmpDesignCType = null;

            base.Dispose(disposing);
        }

        private void btnTestSiteURL_Click(object sender, RoutedEventArgs e)
        {
            // Tests the raw design-time text of the site box with the shared credential cache; it
            // does not run IsValidSite first.
            WizardHelper.TestConnection(PropertyWizard, _k2TxtSharePointSiteUrl.DesignTimeValue, _wizardData.GlobalCredentialCache);
        }

        /// <summary>
        /// The list browser opens only after the site validates. The previous list name is kept so
        /// a different choice clears the content type, which CheckContentType then refills from the
        /// new list. For example, with "Tasks" stored and "Issues" picked, the content type box is
        /// emptied and then gets the first content type of "Issues".
        /// </summary>
        private void btnGetList_Click(object sender, RoutedEventArgs e)
        {
            if (IsValidSite(true))
            {
                _browserDialogCanceled = false;

                string tmpList = _k2TxtListName.IsEmpty ? "" : _k2TxtListName.DesignTimeValue;
                GetSPSDetails(BrowserType.Lists, _k2TxtListName);
                if (_showContentTypes && !_browserDialogCanceled && !_k2TxtListName.IsEmpty)
                {
                    if (!tmpList.Equals("") && !tmpList.Equals(_k2TxtListName.DesignTimeValue))
                    {
                        _k2TxtContentType.Clear();
                    }
                    // Uses the list object the browser returned, since GetSPSDetails asks the
                    // dialog to return the selected object for list browsing.
                    CheckContentType(_browserDialog.SelectedList, true, false, false);
                    HideK2Error(_k2TxtListName);
                    HideK2Error(_k2TxtContentType);
                }
            }

            // Runs whether or not a selection was made, so the design-time link reflects any
            // design-time values the validation step stored.
            SetDesignTimeEditValue();
        }

        /// <summary>
        /// Folder browsing needs a valid list, because GetSPSDetails passes the top-level list name
        /// as the folder browser's parent.
        /// </summary>
        private void btnGetListFolder_Click(object sender, RoutedEventArgs e)
        {
            if (IsValidList(true))
            {
                _browserDialogCanceled = false;

                GetSPSDetails(BrowserType.Folders, _k2TxtListFolder);
                if (!_browserDialogCanceled)
                {
                    HideK2Error(_k2TxtListFolder);
                }
            }

            SetDesignTimeEditValue();
        }

        private void _btnGetContentType_Click(object sender, RoutedEventArgs e)
        {
            // Browsing opens only when the list validates and CheckContentType confirms the list
            // has content types enabled and has at least one; otherwise that call shows a warning
            // and the browser stays closed.
            if (IsValidList(true) && CheckContentType(null, false, true, true))
            {
                _browserDialogCanceled = false;

                GetSPSDetails(BrowserType.ContentTypes, _k2TxtContentType);
                if (!_browserDialogCanceled)
                {
                    HideK2Error(_k2TxtContentType);
                }
            }

            SetDesignTimeEditValue();
        }

        /// <summary>
        /// Opens the editor for the most specific level that has a stored design-time value:
        /// content type, then list, then site. All three values are then written back, even when no
        /// editor was opened. The content type always uses the source-side DesignTimeContentType,
        /// while site and list follow _isDestinationPage.
        /// </summary>
        private void lblSetupDesignTimeValues_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _tmpDesignSiteURL = GetDesignTimeSiteUrl();
            _tmpDesignDocLib = GetDesignTimeListName();
            _tmpDesignCType = _listItemWizardDefinition.DesignTimeContentType;

            if (!_listItemWizardDefinition.DesignTimeContentType.DesignTimeValue.Equals(""))
            {
                SharePointValidation.EditSharePointContentType(_k2TxtSharePointSiteUrl, ref _tmpDesignSiteURL, _k2TxtListName, ref _tmpDesignDocLib, _k2TxtContentType, ref _tmpDesignCType, false, BrowserType.Lists);
            }
            else if (!GetDesignTimeListName().DesignTimeValue.Equals(""))
            {
                SharePointValidation.EditSharePointList(_k2TxtSharePointSiteUrl, ref _tmpDesignSiteURL, _k2TxtListName, ref _tmpDesignDocLib, BrowserType.Lists);
            }
            else if (!GetDesignTimeSiteUrl().DesignTimeValue.Equals(""))
            {
                SharePointValidation.EditSharePointSite(_k2TxtSharePointSiteUrl, ref _tmpDesignSiteURL);
            }

            SetDesignTimeSiteUrl(_tmpDesignSiteURL);
            SetDesignTimeListName(_tmpDesignDocLib);
            _listItemWizardDefinition.DesignTimeContentType = _tmpDesignCType;
        }

        /// <summary>
        /// The button is disabled so a second modal cannot open; _modal_WindowClosed enables it
        /// again. The dialog collects one field name, and its process is set so the name can be
        /// validated against the process's fields.
        /// </summary>
        private void _btnNewProcessField_Click(object sender, RoutedEventArgs e)
        {
            _btnNewProcessField.IsEnabled = false;
            _modelK2Field = new K2Field(EventItem);
            _singleTextBoxPage = new SingleTextBox(
                PropertyWizard.Host,
                _modelK2Field,
                SPSharedResources.ContentFieldName,
                true,
                true,
                false,
                FieldFilters.Empty,
                "");
            _singleTextBoxPage.ShowContextButton = false;
            _singleTextBoxPage.CurrentProcessForProcessFieldNameValidation = _wizardData.CurrentProcess;

            _modal = PropertyWizard.Host.ShowModalWindow(new IWizardPage[] { _singleTextBoxPage }, new System.Drawing.Size(350, 70), false);
            _modal.ShowButton(ModalWindowButtonTypes.OK);
            _modal.ShowButton(ModalWindowButtonTypes.Cancel);
            _modal.SetTitle(Wizards.SharePoint.ListItems.Resources.Resource.DialogHeading);
            _modal.WindowClosed += new EventHandler(_modal_WindowClosed);
            _modal.Show();
        }

        /// <summary>
        /// Only OK creates the field; any other close just enables the button again.
        /// </summary>
        private void _modal_WindowClosed(object sender, EventArgs e)
        {
            if (_modal.MostRecentButtonClicked.Equals(ModalWindowButtonTypes.OK))
            {
                _modelK2Field = _singleTextBoxPage.ReturnValue;
                CreateNewProcessField(_modelK2Field);
            }

            _btnNewProcessField.IsEnabled = true;
        }

        /// <summary>
        /// Callers reset the flag before each GetSPSDetails call and read it afterwards to tell a
        /// cancel from a selection.
        /// </summary>
        private void _browserDialog_CancelClicked(object sender, EventArgs e)
        {
            _browserDialogCanceled = true;
        }

        /// <summary>
        /// Puts focus and selection in the site box and sets the tab order for the controls created
        /// in code, numbered 1 to 13 from site to new-process-field button.
        /// </summary>
        private void ListItemSettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            _k2TxtSharePointSiteUrl.Focus();
            _k2TxtSharePointSiteUrl.SelectAll();

            _k2TxtSharePointSiteUrl.TabIndex = 1;
            _k2TxtListName.TabIndex = 2;
            btnGetList.TabIndex = 3;
            _k2TxtListFolder.TabIndex = 4;
            btnGetListFolder.TabIndex = 5;
            _k2TxtContentType.TabIndex = 6;
            _btnGetContentType.TabIndex = 7;
            _k2TxtItemID.TabIndex = 8;
            _chkPreserveMetadata.TabIndex = 9;
            _chkIncludeVersionHistory.TabIndex = 10;
            _chkProcessPart.TabIndex = 11;
            _k2TxtProcessField.TabIndex = 12;
            _btnNewProcessField.TabIndex = 13;
        }

        /// <summary>
        /// Version history may only be included while preserve metadata is checked; a null
        /// IsChecked counts as unchecked.
        /// </summary>
        private void chkPreserveMetadata_Checked(object sender, RoutedEventArgs e)
        {
            _chkIncludeVersionHistory.IsEnabled = _chkPreserveMetadata.IsChecked.HasValue ? _chkPreserveMetadata.IsChecked.GetValueOrDefault() : false;
        }

        /// <summary>
        /// Unchecking also clears version history, so OnDeactivate never stores
        /// IncludeVersionHistory true without PreserveMetadata.
        /// </summary>
        private void chkPreserveMetadata_Unchecked(object sender, RoutedEventArgs e)
        {
            _chkIncludeVersionHistory.IsEnabled = false;
            _chkIncludeVersionHistory.IsChecked = false;
        }

        /// <summary>
        /// Checking makes the process field required and enables its box, browse button and create
        /// button; IsValidProcessField checks it only while enabled.
        /// </summary>
        private void _chkProcessPart_Checked(object sender, RoutedEventArgs e)
        {
            _k2TxtProcessField.IsRequired = true;
            _lblProcessField.IsEnabled = true;
            _k2TxtProcessField.IsEnabled = true;
            _btnProcessField.IsEnabled = true;

            _btnNewProcessField.IsEnabled = true;
        }

        /// <summary>
        /// Disables the controls and hides any earlier error, so an unchecked box cannot block
        /// validation.
        /// </summary>
        private void _chkProcessPart_Unchecked(object sender, RoutedEventArgs e)
        {
            _k2TxtProcessField.IsRequired = false;
            _lblProcessField.IsEnabled = false;
            _k2TxtProcessField.IsEnabled = false;
            _btnProcessField.IsEnabled = false;

            _btnNewProcessField.IsEnabled = false;

            HideK2Error(_k2TxtProcessField);
        }

        /// <summary>
        /// Returning false rejects the part. An XmlFieldPart is admitted only if it is a valid
        /// SharePoint integration field of Content or Item type in the current process; otherwise
        /// the box is emptied and the error is shown. Any other part type is accepted and clears
        /// the error flag.
        /// </summary>
        private bool _k2TxtProcessField_AddingFieldPart(object sender, K2FieldPart part)
        {
            if (part is XmlFieldPart && !Wizards.Validation.StandardValidation.IsValidSPIntegrationField(_wizardData.CurrentProcess, part as XmlFieldPart, new ItemTypes[] { ItemTypes.Content, ItemTypes.Item }))
            {
                (sender as K2TextBox).Clear();
                ShowK2Error(sender as K2TextBox, SPSharedResources.errorInvalidContent);
                _validProcessField = false;
                return false;
            }

            _validProcessField = true;
            return true;
        }

        #region Private Functions

        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);
        }

        /// <summary>
        /// Collapses the content-type and item ID rows first; ToggleContentTypes opens them again
        /// when needed. Each box is removed before it is added, because this runs on every
        /// activation and WPF throws when an element that already has a parent is added again.
        /// </summary>
        private void InitPageLayout()
        {
            rowCTSpace.Height = new GridLength(0);
            rowCT.Height = new GridLength(0);
            rowItemIDSpace.Height = new GridLength(0);
            rowItemID.Height = new GridLength(0);

            if (grdMain.Children.Contains(_k2TxtSharePointSiteUrl))
            {
                grdMain.Children.Remove(_k2TxtSharePointSiteUrl);
            }
            if (grdMain.Children.Contains(_btnSharePointSiteUrl))
            {
                grdMain.Children.Remove(_btnSharePointSiteUrl);
            }
            if (grdMain.Children.Contains(_k2TxtListName))
            {
                grdMain.Children.Remove(_k2TxtListName);
            }
            if (grdMain.Children.Contains(_btnListName))
            {
                grdMain.Children.Remove(_btnListName);
            }
            if (grdMain.Children.Contains(_k2TxtListFolder))
            {
                grdMain.Children.Remove(_k2TxtListFolder);
            }
            if (grdMain.Children.Contains(_btnListFolder))
            {
                grdMain.Children.Remove(_btnListFolder);
            }

            // The site box keeps the default row 0; list and folder go to rows 2 and 4, each with
            // its browse button in column 4.
            Grid.SetColumn(_k2TxtSharePointSiteUrl, 1);
            Grid.SetColumnSpan(_k2TxtSharePointSiteUrl, 2);
            grdMain.Children.Add(_k2TxtSharePointSiteUrl);
            Grid.SetColumn(_btnSharePointSiteUrl, 4);
            grdMain.Children.Add(_btnSharePointSiteUrl);
            _btnSharePointSiteUrl.Style = (Style)FindResource("K2ContextBrowserButtonStyle");

            Grid.SetColumn(_k2TxtListName, 1);
            Grid.SetColumnSpan(_k2TxtListName, 2);
            Grid.SetRow(_k2TxtListName, 2);
            grdMain.Children.Add(_k2TxtListName);
            Grid.SetColumn(_btnListName, 4);
            Grid.SetRow(_btnListName, 2);
            grdMain.Children.Add(_btnListName);
            _btnListName.Style = (Style)FindResource("K2ContextBrowserButtonStyle");

            Grid.SetColumn(_k2TxtListFolder, 1);
            Grid.SetColumnSpan(_k2TxtListFolder, 2);
            Grid.SetRow(_k2TxtListFolder, 4);
            grdMain.Children.Add(_k2TxtListFolder);
            Grid.SetColumn(_btnListFolder, 4);
            Grid.SetRow(_btnListFolder, 4);
            grdMain.Children.Add(_btnListFolder);
            _btnListFolder.Style = (Style)FindResource("K2ContextBrowserButtonStyle");

            // Checkbox rows come before ToggleContentTypes, and ToggleIncludeVerionHistory needs
            // the preserve-metadata box in place before it sets enablement.
            InitCheckBoxControl();

            ToggleContentTypes();
            ToggleIncludeVerionHistory();
            SetBarDetails();
        }

        /// <summary>
        /// Gives each box a fresh, empty field bound to EventItem; PopulatePage later overwrites
        /// these with the current item's values. The process field accepts only a single selected
        /// field, never typed text.
        /// </summary>
        private void InitPageControls()
        {
            // Associate the context buttons with the K2 Textboxes
            _k2TxtSharePointSiteUrl.ContextBrowserButton = _btnSharePointSiteUrl;
            _k2TxtListName.ContextBrowserButton = _btnListName;
            _k2TxtListFolder.ContextBrowserButton = _btnListFolder;

            _k2TxtSharePointSiteUrl.K2Field = new K2Field(EventItem);
            _k2TxtListName.K2Field = new K2Field(EventItem);
            _k2TxtListFolder.K2Field = new K2Field(EventItem);
            _k2TxtItemID.K2Field = new K2Field(EventItem);
            _k2TxtProcessField.K2Field = new K2Field(EventItem);
            _k2TxtProcessField.AllowUserInput = false;
            _k2TxtProcessField.SingleField = true;
            lblSetupDesignTimeValues.Cursor = System.Windows.Input.Cursors.Hand;

            _lblItemID.Content = Wizards.SharePoint.ListItems.Resources.Resource.labelSharePointItemID;
            if (_showContentTypes)
            {
                _lblSharePointContentType.Content = Wizards.SharePoint.ListItems.Resources.Resource.labelSharePointContentType;
                // The content type box gets a field only when content types are shown; otherwise
                // it keeps whatever it held before.
                _k2TxtContentType.K2Field = new K2Field(EventItem);
            }

            // Follows the checkbox state set by InitCheckBoxControl; PopulatePage may change the
            // checkbox later, and its handlers then update IsRequired.
            _k2TxtProcessField.IsRequired = (bool)_chkProcessPart.IsChecked;

            SPShared.SetK2TextboxProperties(_k2TxtSharePointSiteUrl, true);
            SPShared.SetK2TextboxProperties(_k2TxtListName, true);
            SPShared.SetK2TextboxProperties(_k2TxtItemID, true);
            SPShared.SetK2TextboxProperties(_k2TxtProcessField, (bool)_chkProcessPart.IsChecked, FieldFilters.ContentField);

            // For Create the item ID is optional; PopulatePage sets it required for every other
            // action.
            if (_state.Equals(ListItem.ActionTypes.Create))
            {
                _k2TxtItemID.IsRequired = false;
            }

            // Hidden here on each activation; SetDesignTimeEditValue shows it again when any
            // design-time value exists.
            lblSetupDesignTimeValues.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Opens the SharePoint browser modally for lists, folders or content types and writes the
        /// choice into resultField. Folder and content-type browsing need the top-level list as
        /// parent; list browsing returns the selected list object, which btnGetList_Click reads.
        /// Any exception is shown on resultField and clears _validSiteURL, whichever box was
        /// passed.
        /// </summary>
        private void GetSPSDetails(BrowserType returnType, K2TextBox resultField)
        {
            try
            {
                _browserDialog = new DialogWindow(PropertyWizard.Host);
                _browserDialog.Type = returnType;
                _browserDialog.SiteURL = GetSiteUrl();
                _browserDialog.CredentialCache = WizardData.GlobalCredentialCache;
                _browserDialog.ResultField = resultField;
                _browserDialog.ViewHidden = false;

                if (returnType.Equals(BrowserType.ContentTypes) || returnType.Equals(BrowserType.Folders))
                {
                    _browserDialog.ParentValue = GetMainListName();
                }
                else
                {
                    _browserDialog.ReturnSelectedObject = true;
                    _browserDialog.IncludeObjects = true;
                }

                _browserDialog.CancelClicked += new EventHandler(_browserDialog_CancelClicked);
                _browserDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                ShowK2Error(resultField, ex.Message);
                _validSiteURL = false;
            }
            finally
            {
                _browserDialog.Dispose();
            }
        }

        /// <summary>
        /// With content types shown, the content type controls take row 6 and the item ID controls
        /// take row 8. Without them, the item ID controls take row 6, and rowCT/rowCTSpace get
        /// height only for Delete or a copy source page while _lblItemID is visible; otherwise they
        /// keep the zero height InitPageLayout gave them. The Contains tests stop a second add when
        /// the page is shown again.
        /// </summary>
        private void ToggleContentTypes()
        {
            if (_showContentTypes)
            {
                rowCTSpace.Height = new GridLength(4);
                rowCT.Height = GridLength.Auto;
                rowItemIDSpace.Height = new GridLength(4);
                rowItemID.Height = GridLength.Auto;

                if (!grdMain.Children.Contains(_lblSharePointContentType))
                {
                    Grid.SetColumn(_lblSharePointContentType, 0);
                    Grid.SetRow(_lblSharePointContentType, 6);
                    grdMain.Children.Add(_lblSharePointContentType);
                    Grid.SetColumn(_k2TxtContentType, 1);
                    Grid.SetColumnSpan(_k2TxtContentType, 2);
                    Grid.SetRow(_k2TxtContentType, 6);
                    grdMain.Children.Add(_k2TxtContentType);
                    Grid.SetColumn(_btnContentType, 4);
                    Grid.SetRow(_btnContentType, 6);
                    grdMain.Children.Add(_btnContentType);
                    _btnContentType.Style = (Style)FindResource("K2ContextBrowserButtonStyle");

                    _k2TxtContentType.ContextBrowserButton = _btnContentType;

                    _btnGetContentType.Content = Wizards.SharePoint.ListItems.Resources.Resource.btnBrowse;
                    Grid.SetColumn(_btnGetContentType, 6);
                    Grid.SetRow(_btnGetContentType, 6);
                    grdMain.Children.Add(_btnGetContentType);
                }

                if (!grdMain.Children.Contains(_lblItemID))
                {
                    Grid.SetColumn(_lblItemID, 0);
                    Grid.SetRow(_lblItemID, 8);
                    grdMain.Children.Add(_lblItemID);
                    Grid.SetColumn(_k2TxtItemID, 1);
                    Grid.SetColumnSpan(_k2TxtItemID, 2);
                    Grid.SetRow(_k2TxtItemID, 8);
                    grdMain.Children.Add(_k2TxtItemID);
                    Grid.SetColumn(_btnItemID, 4);
                    Grid.SetRow(_btnItemID, 8);
                    grdMain.Children.Add(_btnItemID);
                    _btnItemID.Style = (Style)FindResource("K2ContextBrowserButtonStyle");

                    _k2TxtItemID.ContextBrowserButton = _btnItemID;
                }
            }
            else
            {
                if (_lblItemID.Visibility.Equals(System.Windows.Visibility.Visible))
                {
                    if (_state.Equals(ListItem.ActionTypes.Delete) || (_state.Equals(ListItem.ActionTypes.Copy) && !_isDestinationPage))
                    {
                        rowCTSpace.Height = new GridLength(4);
                        rowCT.Height = GridLength.Auto;
                    }
                }
                if (!grdMain.Children.Contains(_lblItemID))
                {
                    Grid.SetColumn(_lblItemID, 0);
                    Grid.SetRow(_lblItemID, 6);
                    grdMain.Children.Add(_lblItemID);
                    Grid.SetColumn(_k2TxtItemID, 1);
                    Grid.SetColumnSpan(_k2TxtItemID, 2);
                    Grid.SetRow(_k2TxtItemID, 6);
                    grdMain.Children.Add(_k2TxtItemID);
                    Grid.SetColumn(_btnItemID, 4);
                    Grid.SetRow(_btnItemID, 6);
                    grdMain.Children.Add(_btnItemID);
                    _btnItemID.Style = (Style)FindResource("K2ContextBrowserButtonStyle");

                    _k2TxtItemID.ContextBrowserButton = _btnItemID;
                }
            }
        }

        /// <summary>
        /// Only the copy destination page shows version history, so enablement is set only there; a
        /// null IsChecked counts as unchecked.
        /// </summary>
        private void ToggleIncludeVerionHistory()
        {
            if ((_state == ListItem.ActionTypes.Copy) && _isDestinationPage)
            {
                _chkIncludeVersionHistory.IsEnabled = _chkPreserveMetadata.IsChecked.HasValue ? _chkPreserveMetadata.IsChecked.GetValueOrDefault() : false;
            }
        }

        /// <summary>
        /// Combines the site box with this page's design-time site, which is the source or
        /// destination value depending on _isDestinationPage.
        /// </summary>
        private K2Field GetSiteUrl()
        {
            return (SharePointValidation.GetSharePointSite(_k2TxtSharePointSiteUrl, GetDesignTimeSiteUrl()));
        }

        /// <summary>
        /// Source pages read DesignTimeSiteURL and the copy destination page reads
        /// DestDesignTimeSiteURL, so the two copy pages keep separate design-time sites.
        /// </summary>
        internal K2Field GetDesignTimeSiteUrl()
        {
            if (!_isDestinationPage)
            {
                return _listItemWizardDefinition.DesignTimeSiteURL;
            }
            else
            {
                return _listItemWizardDefinition.DestDesignTimeSiteURL;
            }
        }

        /// <summary>
        /// Writes to the same source or destination slot that GetDesignTimeSiteUrl reads.
        /// </summary>
        internal void SetDesignTimeSiteUrl(K2Field siteUrl)
        {
            if (_isDestinationPage)
            {
                _listItemWizardDefinition.DestDesignTimeSiteURL = siteUrl;
            }
            else
            {
                _listItemWizardDefinition.DesignTimeSiteURL = siteUrl;
            }
        }

        private K2Field GetListName()
        {
            return (SharePointValidation.GetSharePointList(_k2TxtListName, GetDesignTimeListName()));
        }

        /// <summary>
        /// Same source/destination split as the site URL, for the list name.
        /// </summary>
        private K2Field GetDesignTimeListName()
        {
            if (!_isDestinationPage)
            {
                return _listItemWizardDefinition.DesignTimeListName;
            }
            else
            {
                return _listItemWizardDefinition.DestDesignTimeListName;
            }
        }

        internal void SetDesignTimeListName(K2Field listName)
        {
            if (_isDestinationPage)
            {
                _listItemWizardDefinition.DestDesignTimeListName = listName;
            }
            else
            {
                _listItemWizardDefinition.DesignTimeListName = listName;
            }
        }

        /// <summary>
        /// Content types have only one design-time slot, shared by every page.
        /// </summary>
        private K2Field GetContentType()
        {
            return (SharePointValidation.GetSharePointContentType(_k2TxtContentType, _listItemWizardDefinition.DesignTimeContentType));
        }

        /// <summary>
        /// Returns the part before the first '/'. For example, "Shared Documents/Reports" gives
        /// "Shared Documents", and a value without '/' is returned whole.
        /// </summary>
        private string GetMainListName()
        {
            K2Field tmpList = GetListName();

            if (!tmpList.DesignTimeValue.Contains("/"))
            {
                return tmpList.DesignTimeValue;
            }
            else
            {
                return tmpList.DesignTimeValue.Split('/')[0];
            }
        }

        /// <summary>
        /// Create and the copy destination page get the process-part checkbox in row 14 and the
        /// process field with its browse and create buttons in row 16, each removed first so a
        /// repeated activation does not add it twice. Every other action removes all of these
        /// controls.
        /// </summary>
        private void InitCheckBoxControl()
        {
            if (_state.Equals(ListItem.ActionTypes.Create) || (_state.Equals(ListItem.ActionTypes.Copy) && _isDestinationPage))
            {
                if (grdMain.Children.Contains(_chkPreserveMetadata))
                {
                    grdMain.Children.Remove(_chkPreserveMetadata);
                }
                if (grdMain.Children.Contains(_chkIncludeVersionHistory))
                {
                    grdMain.Children.Remove(_chkIncludeVersionHistory);
                }

                if (grdMain.Children.Contains(_chkProcessPart))
                {
                    grdMain.Children.Remove(_chkProcessPart);
                }
                if (grdMain.Children.Contains(_lblProcessField))
                {
                    grdMain.Children.Remove(_lblProcessField);
                }
                if (grdMain.Children.Contains(_k2TxtProcessField))
                {
                    grdMain.Children.Remove(_k2TxtProcessField);
                }
                if (grdMain.Children.Contains(_btnProcessField))
                {
                    grdMain.Children.Remove(_btnProcessField);
                }
                if (grdMain.Children.Contains(_btnNewProcessField))
                {
                    grdMain.Children.Remove(_btnNewProcessField);
                }

                // Starts checked; when this changes the value, the Checked handler enables the
                // process field controls, and PopulatePage may then load the stored value.
                _chkProcessPart.IsChecked = true;
                _chkProcessPart.Content = Wizards.SharePoint.ListItems.Resources.Resource.labelProcessPart;
                _chkProcessPart.Margin = new Thickness(6, 0, 0, 0);
                Grid.SetColumn(_chkProcessPart, 1);
                Grid.SetColumnSpan(_chkProcessPart, 4);
                Grid.SetRow(_chkProcessPart, 14);
                grdMain.Children.Add(_chkProcessPart);

                _lblProcessField.Content = Wizards.SharePoint.ListItems.Resources.Resource.lblProcessField;
                Grid.SetColumn(_lblProcessField, 0);
                Grid.SetRow(_lblProcessField, 16);
                grdMain.Children.Add(_lblProcessField);
                Grid.SetColumn(_k2TxtProcessField, 1);
                Grid.SetColumnSpan(_k2TxtProcessField, 2);
                Grid.SetRow(_k2TxtProcessField, 16);
                grdMain.Children.Add(_k2TxtProcessField);
                Grid.SetColumn(_btnProcessField, 4);
                Grid.SetRow(_btnProcessField, 16);
                grdMain.Children.Add(_btnProcessField);
                _btnProcessField.Style = (Style)FindResource("K2ContextBrowserButtonStyle");

                _k2TxtProcessField.ContextBrowserButton = _btnProcessField;
                _btnNewProcessField.Content = Wizards.SharePoint.ListItems.Resources.Resource.labelCreate;
                Grid.SetColumn(_btnNewProcessField, 6);
                Grid.SetRow(_btnNewProcessField, 16);
                grdMain.Children.Add(_btnNewProcessField);
            }
            else
            {
                grdMain.Children.Remove(_chkPreserveMetadata);
                grdMain.Children.Remove(_chkIncludeVersionHistory);
                grdMain.Children.Remove(_chkProcessPart);
                grdMain.Children.Remove(_lblProcessField);
                grdMain.Children.Remove(_k2TxtProcessField);
                grdMain.Children.Remove(_btnProcessField);
                grdMain.Children.Remove(_btnNewProcessField);
            }

            // && binds tighter than ||, so this reads (Copy and destination page) or Update. Those
            // two cases get the preserve-metadata checkbox in row 10, and items below version 2.0
            // have the preserve rows collapsed to zero height.
            if (_state.Equals(ListItem.ActionTypes.Copy) && _isDestinationPage || _state.Equals(ListItem.ActionTypes.Update))
            {
                if (EventItem.CurrentVersion < new Version("2.0"))
                {
                    rowPerserveMetadataSpace.Height = new GridLength(0);
                    rowPerserveMetadata.Height = new GridLength(0);
                    rowPreserveVersionHistorySpace.Height = new GridLength(0);
                    rowPreserveVersionHistory.Height = new GridLength(0);
                }

                _chkPreserveMetadata.Content = Wizards.SharePoint.ListItems.Resources.Resource.labelPreserveMetadata;
                _chkPreserveMetadata.Margin = new Thickness(6, 0, 0, 0);
                Grid.SetColumn(_chkPreserveMetadata, 1);
                Grid.SetColumnSpan(_chkPreserveMetadata, 4);
                Grid.SetRow(_chkPreserveMetadata, 10);
                // Added without a Contains test because both branches above have already removed
                // this checkbox earlier in the same call.
                grdMain.Children.Add(_chkPreserveMetadata);

                if (_state.Equals(ListItem.ActionTypes.Copy) && _isDestinationPage)
                {
                    _chkIncludeVersionHistory.Content = Wizards.SharePoint.ListItems.Resources.Resource.labelIncludeVersionHistory;
                    _chkIncludeVersionHistory.Margin = new Thickness(6, 0, 0, 0);
                    // Placed one column right of preserve metadata, in row 12, so it reads as a
                    // sub-option of it.
                    Grid.SetColumn(_chkIncludeVersionHistory, 2);
                    Grid.SetColumnSpan(_chkIncludeVersionHistory, 4);
                    Grid.SetRow(_chkIncludeVersionHistory, 12);
                    grdMain.Children.Add(_chkIncludeVersionHistory);
                }

                if (_state.Equals(ListItem.ActionTypes.Update))
                {
                    // Update keeps the same checkbox but replaces its label text.
                    _chkPreserveMetadata.Content = Wizards.SharePoint.ListItems.Resources.Resource.labelPreserveMetadataNotUpdated;
                }
            }
        }

        /// <summary>
        /// Sets the title, info text and help index for each action, with separate texts for the
        /// copy source and destination pages; Maintain leaves them unchanged.
        /// </summary>
        private void SetBarDetails()
        {
            switch (_state)
            {
                case ListItem.ActionTypes.Create:
                    TitleBarContent = Wizards.SharePoint.ListItems.Resources.Resource.labelSettingsPageTitle_Create;
                    InfoBarContent = Wizards.SharePoint.ListItems.Resources.Resource.InfoSettingsPage_Create;
                    PageHelpIndex = "15003";
                    break;

                case ListItem.ActionTypes.Update:
                    TitleBarContent = Wizards.SharePoint.ListItems.Resources.Resource.labelSettingsPageTitle_Update;
                    InfoBarContent = Wizards.SharePoint.ListItems.Resources.Resource.InfoSettingsPage_Update;
                    PageHelpIndex = "15005";
                    break;

                case ListItem.ActionTypes.Copy:
                    if (_isDestinationPage)
                    {
                        TitleBarContent = Wizards.SharePoint.ListItems.Resources.Resource.labelSettingsPageTitle_CopyDest;
                        InfoBarContent = Wizards.SharePoint.ListItems.Resources.Resource.InfoSettingsPage_CopyDest;
                        PageHelpIndex = "15009";
                    }
                    else
                    {
                        TitleBarContent = Wizards.SharePoint.ListItems.Resources.Resource.labelSettingsPageTitle_CopySource;
                        InfoBarContent = Wizards.SharePoint.ListItems.Resources.Resource.InfoSettingsPage_CopySource;
                        PageHelpIndex = "15010";
                    }
                    break;

                case ListItem.ActionTypes.LoadMetaData:
                    TitleBarContent = Wizards.SharePoint.ListItems.Resources.Resource.labelSettingsPageTitle_LoadMetaData;
                    InfoBarContent = Wizards.SharePoint.ListItems.Resources.Resource.InfoSettingsPage_GetMetaData;
                    PageHelpIndex = "15013";
                    break;

                case ListItem.ActionTypes.Delete:
                    TitleBarContent = Wizards.SharePoint.ListItems.Resources.Resource.labelSettingsPageTitle_Delete;
                    InfoBarContent = Wizards.SharePoint.ListItems.Resources.Resource.InfoSettingsPage_Delete;
                    PageHelpIndex = "15015";
                    break;
            }
        }

        /// <summary>
        /// Clears and disables the link first, then shows it underlined when any of the design-time
        /// site, list or content type holds a non-empty value. This method never hides the link
        /// again; InitPageControls does that on each activation.
        /// </summary>
        private void SetDesignTimeEditValue()
        {
            lblSetupDesignTimeValues.Text = "";
            lblSetupDesignTimeValues.IsEnabled = false;

            if (!GetDesignTimeSiteUrl().DesignTimeValue.Equals("") || !GetDesignTimeListName().DesignTimeValue.Equals("") || !_listItemWizardDefinition.DesignTimeContentType.DesignTimeValue.Equals(""))
            {
                lblSetupDesignTimeValues.IsEnabled = true;
                lblSetupDesignTimeValues.TextDecorations = System.Windows.TextDecorations.Underline;
                lblSetupDesignTimeValues.Text = SPSharedResources.labelSetupDesignTimeValues;
                lblSetupDesignTimeValues.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Creates a Content-type XML field, named by the dialog text, in the current process, then
        /// points the process field box at it through a single XmlFieldPart. The scratch field is
        /// cloned so the box does not share an object this class reuses.
        /// </summary>
        private void CreateNewProcessField(K2Field value)
        {
            DefaultField.CreateXMLField(_wizardData.CurrentProcess, value.DesignTimeValue, ItemTypes.Content);
            _tmpK2Field.Parts.Clear();
            _tmpK2Field.Parts.Add(new XmlFieldPart(_wizardData.CurrentProcess.XmlFields[value.DesignTimeValue], ""));
            _k2TxtProcessField.K2Field = _tmpK2Field.Clone();
        }

        /// <summary>
        /// For each action, loads the boxes from the current item when it has the expected type. If
        /// the site box is still empty, site, list, folder and, where used, content type are copied
        /// from the last item of the matching collection. For example, with three items in
        /// CreateColl, the values at index 2 are used. The item ID box is then set up for the
        /// action.
        /// </summary>
        private void PopulatePage()
        {
            switch (_state)
            {
                case ListItem.ActionTypes.Create:
                    _currentCreateItem = _listItemWizardDefinition.CurrentItem as CreateItem;
                    if (_currentCreateItem != null)
                    {
                        _k2TxtSharePointSiteUrl.K2Field = _currentCreateItem.SPSUrl;
                        _k2TxtListName.K2Field = _currentCreateItem.ListName;
                        _k2TxtListFolder.K2Field = _currentCreateItem.ListFolder;
                        _k2TxtContentType.K2Field = _currentCreateItem.ContentType;
                        _k2TxtItemID.K2Field = _currentCreateItem.ItemID;

                        _chkProcessPart.IsChecked = _currentCreateItem.IsPartOfProcess;
                        _k2TxtProcessField.K2Field = _currentCreateItem.ProcessField;
                    }

                    if (_k2TxtSharePointSiteUrl.IsEmpty)
                    {
                        if (!(EventItem.CreateColl.Count.Equals(0)))
                        {
                            _k2TxtSharePointSiteUrl.K2Field = EventItem.CreateColl[EventItem.CreateColl.Count - 1].SPSUrl;
                            _k2TxtListName.K2Field = EventItem.CreateColl[EventItem.CreateColl.Count - 1].ListName;
                            _k2TxtListFolder.K2Field = EventItem.CreateColl[EventItem.CreateColl.Count - 1].ListFolder;
                            _k2TxtContentType.K2Field = EventItem.CreateColl[EventItem.CreateColl.Count - 1].ContentType;
                        }
                    }

                    // For Create the item ID can only be a data or XML field part, selected and
                    // never typed, since the ID exists only after the item is created.
                    _k2TxtItemID.FieldPartFilter = FieldFilters.DataAndXMLFieldParts;
                    _k2TxtItemID.IsEnabled = true;
                    _k2TxtItemID.Visibility = Visibility.Visible;
                    _k2TxtItemID.SingleField = true;
                    _k2TxtItemID.AllowUserInput = false;

                    break;

                case ListItem.ActionTypes.Update:
                    _currentUpdateItem = _listItemWizardDefinition.CurrentItem as UpdateItem;
                    if (_currentUpdateItem != null)
                    {
                        _k2TxtSharePointSiteUrl.K2Field = _currentUpdateItem.SPSUrl;
                        _k2TxtListName.K2Field = _currentUpdateItem.ListName;
                        _k2TxtListFolder.K2Field = _currentUpdateItem.ListFolder;
                        _k2TxtContentType.K2Field = _currentUpdateItem.ContentType;
                        _k2TxtItemID.K2Field = _currentUpdateItem.ItemID;

                        _chkPreserveMetadata.IsChecked = _currentUpdateItem.PreserveMetadata;
                    }

                    if (_k2TxtSharePointSiteUrl.IsEmpty)
                    {
                        if (!(EventItem.UpdateColl.Count.Equals(0)))
                        {
                            _k2TxtSharePointSiteUrl.K2Field = EventItem.UpdateColl[EventItem.UpdateColl.Count - 1].SPSUrl;
                            _k2TxtListName.K2Field = EventItem.UpdateColl[EventItem.UpdateColl.Count - 1].ListName;
                            _k2TxtListFolder.K2Field = EventItem.UpdateColl[EventItem.UpdateColl.Count - 1].ListFolder;
                            _k2TxtContentType.K2Field = EventItem.UpdateColl[EventItem.UpdateColl.Count - 1].ContentType;
                        }
                    }

                    // Update clears the part filter and accepts a typed, required single value.
                    _k2TxtItemID.FieldPartFilter = null;
                    _k2TxtItemID.IsRequired = true;
                    _k2TxtItemID.SingleField = true;
                    _k2TxtItemID.AllowUserInput = true;

                    break;

                case ListItem.ActionTypes.Copy:
                    _currentCopyItem = _listItemWizardDefinition.CurrentItem as CopyItem;
                    if (_isDestinationPage)
                    {
                        if (_currentCopyItem != null)
                        {
                            _k2TxtSharePointSiteUrl.K2Field = _currentCopyItem.TargetSiteURL;
                            _k2TxtListName.K2Field = _currentCopyItem.TargetListName;
                            _k2TxtListFolder.K2Field = _currentCopyItem.TargetListFolder;
                            _chkPreserveMetadata.IsChecked = _currentCopyItem.PreserveMetadata;
                            _chkIncludeVersionHistory.IsChecked = _currentCopyItem.IncludeVersionHistory;

                            _chkProcessPart.IsChecked = _currentCopyItem.TargetIsPartOfProcess;
                            _k2TxtProcessField.K2Field = _currentCopyItem.TargetProcessField;
                        }

                        // The destination page copies only the target site from the last copy;
                        // list and folder are left as they are.
                        if (_k2TxtSharePointSiteUrl.IsEmpty)
                        {
                            if (!(EventItem.CopyColl.Count.Equals(0)))
                            {
                                _k2TxtSharePointSiteUrl.K2Field = EventItem.CopyColl[EventItem.CopyColl.Count - 1].TargetSiteURL;
                            }
                        }

                        // The destination page hides the item ID. Its ContextBrowserButton was set
                        // by ToggleContentTypes, which InitScreen runs before PopulatePage, so it
                        // is not null here.
                        _lblItemID.Visibility = Visibility.Hidden;
                        _k2TxtItemID.IsEnabled = false;
                        _k2TxtItemID.Visibility = Visibility.Hidden;
                        _k2TxtItemID.ContextBrowserButton.IsEnabled = false;
                        _k2TxtItemID.ContextBrowserButton.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        if (_currentCopyItem != null)
                        {
                            _k2TxtSharePointSiteUrl.K2Field = _currentCopyItem.SPSUrl;
                            _k2TxtListName.K2Field = _currentCopyItem.ListName;
                            _k2TxtListFolder.K2Field = _currentCopyItem.ListFolder;
                            _k2TxtItemID.K2Field = _currentCopyItem.ItemID;
                        }

                        if (_k2TxtSharePointSiteUrl.IsEmpty)
                        {
                            if (!(EventItem.CopyColl.Count.Equals(0)))
                            {
                                _k2TxtSharePointSiteUrl.K2Field = EventItem.CopyColl[EventItem.CopyColl.Count - 1].SPSUrl;
                                _k2TxtListName.K2Field = EventItem.CopyColl[EventItem.CopyColl.Count - 1].ListName;
                                _k2TxtListFolder.K2Field = EventItem.CopyColl[EventItem.CopyColl.Count - 1].ListFolder;
                            }
                        }

                        _k2TxtItemID.FieldPartFilter = null;
                        _lblItemID.Visibility = Visibility.Visible;
                        _k2TxtItemID.IsEnabled = true;
                        _k2TxtItemID.Visibility = Visibility.Visible;
                        _k2TxtItemID.IsRequired = true;
                        _k2TxtItemID.SingleField = true;
                        _k2TxtItemID.AllowUserInput = true;
                    }
                    break;

                case ListItem.ActionTypes.LoadMetaData:
                    _currentLoadMetaDataItem = _listItemWizardDefinition.CurrentItem as LoadMetaDataItem;
                    if (_currentLoadMetaDataItem != null)
                    {
                        _k2TxtSharePointSiteUrl.K2Field = _currentLoadMetaDataItem.SPSUrl;
                        _k2TxtListName.K2Field = _currentLoadMetaDataItem.ListName;
                        _k2TxtListFolder.K2Field = _currentLoadMetaDataItem.ListFolder;
                        _k2TxtContentType.K2Field = _currentLoadMetaDataItem.ContentType;
                        _k2TxtItemID.K2Field = _currentLoadMetaDataItem.ItemID;
                    }

                    if (_k2TxtSharePointSiteUrl.IsEmpty)
                    {
                        if (!(EventItem.LoadMetaDataColl.Count.Equals(0)))
                        {
                            _k2TxtSharePointSiteUrl.K2Field = EventItem.LoadMetaDataColl[EventItem.LoadMetaDataColl.Count - 1].SPSUrl;
                            _k2TxtListName.K2Field = EventItem.LoadMetaDataColl[EventItem.LoadMetaDataColl.Count - 1].ListName;
                            _k2TxtListFolder.K2Field = EventItem.LoadMetaDataColl[EventItem.LoadMetaDataColl.Count - 1].ListFolder;
                            _k2TxtContentType.K2Field = EventItem.LoadMetaDataColl[EventItem.LoadMetaDataColl.Count - 1].ContentType;
                        }
                    }

                    _k2TxtItemID.FieldPartFilter = null;
                    _lblItemID.Visibility = Visibility.Visible;
                    _k2TxtItemID.IsEnabled = true;
                    _k2TxtItemID.Visibility = Visibility.Visible;
                    _k2TxtItemID.IsRequired = true;
                    _k2TxtItemID.SingleField = true;
                    _k2TxtItemID.AllowUserInput = true;

                    break;

                case ListItem.ActionTypes.Delete:
                    _currentDeletionItem = _listItemWizardDefinition.CurrentItem as DeletionItem;
                    if (_currentDeletionItem != null)
                    {
                        _k2TxtSharePointSiteUrl.K2Field = _currentDeletionItem.SPSUrl;
                        _k2TxtListName.K2Field = _currentDeletionItem.ListName;
                        _k2TxtListFolder.K2Field = _currentDeletionItem.ListFolder;
                        _k2TxtItemID.K2Field = _currentDeletionItem.ItemID;
                    }

                    if (_k2TxtSharePointSiteUrl.IsEmpty)
                    {
                        if (!(EventItem.DeletionColl.Count.Equals(0)))
                        {
                            _k2TxtSharePointSiteUrl.K2Field = EventItem.DeletionColl[EventItem.DeletionColl.Count - 1].SPSUrl;
                            _k2TxtListName.K2Field = EventItem.DeletionColl[EventItem.DeletionColl.Count - 1].ListName;
                            _k2TxtListFolder.K2Field = EventItem.DeletionColl[EventItem.DeletionColl.Count - 1].ListFolder;
                        }
                    }

                    _k2TxtItemID.FieldPartFilter = null;
                    _lblItemID.Visibility = Visibility.Visible;
                    _k2TxtItemID.IsEnabled = true;
                    _k2TxtItemID.Visibility = Visibility.Visible;
                    _k2TxtItemID.IsRequired = true;
                    _k2TxtItemID.SingleField = true;
                    _k2TxtItemID.AllowUserInput = true;

                    break;
            }
        }

        /// <summary>
        /// Reformats the URI in the site box, then evaluates the site against this page's
        /// design-time site. A non-OK result shows the validator's message and clears
        /// _validSiteURL; OK stores the possibly changed design-time site.
        /// </summary>
        private bool IsValidSite(bool isRequired)
        {
            _tmpDesignSiteURL = GetDesignTimeSiteUrl();
            Validation.StandardValidation.GetFormattedUri(_k2TxtSharePointSiteUrl, out _errorMessage);

            if (!SharePointValidation.EvaluateDesignTimeSharePointSite(_k2TxtSharePointSiteUrl, ref _tmpDesignSiteURL, isRequired).Equals(ModalWindowButtonTypes.OK))
            {
                ShowK2Error(_k2TxtSharePointSiteUrl, SharePointValidation.ErrorMessage);
                _validSiteURL = false;
                return false;
            }

            SetDesignTimeSiteUrl(_tmpDesignSiteURL);

            return true;
        }

        /// <summary>
        /// Evaluates site and list together and routes each returned error to the site or list box.
        /// A non-OK result that lists no errors goes on to the success path, which stores the
        /// design-time site and list and returns true.
        /// </summary>
        private bool IsValidList(bool isRequired)
        {
            _tmpDesignSiteURL = GetDesignTimeSiteUrl();
            _tmpDesignDocLib = GetDesignTimeListName();

            if (!SharePointValidation.EvaluateDesignTimeSharePointList(_k2TxtSharePointSiteUrl, ref _tmpDesignSiteURL, _k2TxtListName, ref _tmpDesignDocLib, isRequired, BrowserType.Lists, out _evalErrorArray).Equals(ModalWindowButtonTypes.OK))
            {
                if (!_evalErrorArray.Count.Equals(0))
                {
                    foreach (SharePointValidation.SharePointEvaluationError xError in _evalErrorArray)
                    {
                        switch (xError.SharePointErrorType)
                        {
                            case SharePointValidation.eSharePointErrorType.SharePointSite:
                                ShowK2Error(_k2TxtSharePointSiteUrl, xError.ErrorMessage);
                                _validSiteURL = false;
                                break;

                            case SharePointValidation.eSharePointErrorType.SharePointList:
                                ShowK2Error(_k2TxtListName, xError.ErrorMessage);
                                _validList = false;
                                break;
                        }
                    }

                    return false;
                }
            }

            SetDesignTimeSiteUrl(_tmpDesignSiteURL);
            SetDesignTimeListName(_tmpDesignDocLib);

            return true;
        }

        /// <summary>
        /// Runs the same list evaluation as IsValidList and also routes folder errors to the folder
        /// box. The design-time folder is not passed to the evaluation, so it is written back with
        /// the value read here.
        /// </summary>
        private bool IsValidListFolder(bool isRequired)
        {
            _tmpDesignSiteURL = GetDesignTimeSiteUrl();
            _tmpDesignDocLib = GetDesignTimeListName();
            _tmpDesignFolder = _listItemWizardDefinition.DesignTimeListFolder;

            if (!SharePointValidation.EvaluateDesignTimeSharePointList(_k2TxtSharePointSiteUrl, ref _tmpDesignSiteURL, _k2TxtListName, ref _tmpDesignDocLib, isRequired, BrowserType.Lists, out _evalErrorArray).Equals(ModalWindowButtonTypes.OK))
            {
                if (!_evalErrorArray.Count.Equals(0))
                {
                    foreach (SharePointValidation.SharePointEvaluationError xError in _evalErrorArray)
                    {
                        switch (xError.SharePointErrorType)
                        {
                            case SharePointValidation.eSharePointErrorType.SharePointSite:
                                ShowK2Error(_k2TxtSharePointSiteUrl, xError.ErrorMessage);
                                _validSiteURL = false;
                                break;

                            case SharePointValidation.eSharePointErrorType.SharePointList:
                                ShowK2Error(_k2TxtListName, xError.ErrorMessage);
                                _validList = false;
                                break;

                            case SharePointValidation.eSharePointErrorType.SharePointFolder:
                                ShowK2Error(_k2TxtListFolder, xError.ErrorMessage);
                                _validListFolder = false;
                                break;
                        }
                    }

                    return false;
                }
            }

            SetDesignTimeSiteUrl(_tmpDesignSiteURL);
            SetDesignTimeListName(_tmpDesignDocLib);
            _listItemWizardDefinition.DesignTimeListFolder = _tmpDesignFolder;

            return true;
        }

        /// <summary>
        /// Always uses the source-side design-time values, since the content type row exists only
        /// on non-destination pages. With content types hidden the evaluation is skipped, the
        /// values are written back unchanged, and the method returns true.
        /// </summary>
        private bool IsValidContentType(bool isRequired)
        {
            _tmpDesignSiteURL = _listItemWizardDefinition.DesignTimeSiteURL;
            _tmpDesignDocLib = _listItemWizardDefinition.DesignTimeListName;
            _tmpDesignFolder = _listItemWizardDefinition.DesignTimeListFolder;
            _tmpDesignCType = _listItemWizardDefinition.DesignTimeContentType;

            if (_showContentTypes)
            {
                if (!SharePointValidation.EvaluateDesignTimeSharePointContentType(_k2TxtSharePointSiteUrl, ref _tmpDesignSiteURL, _k2TxtListName, ref _tmpDesignDocLib, _k2TxtContentType, ref _tmpDesignCType, isRequired, false, BrowserType.Lists, out _evalErrorArray).Equals(ModalWindowButtonTypes.OK))
                {
                    if (!_evalErrorArray.Count.Equals(0))
                    {
                        foreach (SharePointValidation.SharePointEvaluationError xError in _evalErrorArray)
                        {
                            switch (xError.SharePointErrorType)
                            {
                                case SharePointValidation.eSharePointErrorType.SharePointSite:
                                    ShowK2Error(_k2TxtSharePointSiteUrl, xError.ErrorMessage);
                                    _validSiteURL = false;
                                    break;

                                case SharePointValidation.eSharePointErrorType.SharePointList:
                                    ShowK2Error(_k2TxtListName, xError.ErrorMessage);
                                    _validList = false;
                                    break;

                                case SharePointValidation.eSharePointErrorType.SharePointFolder:
                                    ShowK2Error(_k2TxtListFolder, xError.ErrorMessage);
                                    _validListFolder = false;
                                    break;

                                case SharePointValidation.eSharePointErrorType.SharePointContentType:
                                    ShowK2Error(_k2TxtContentType, xError.ErrorMessage);
                                    _validCType = false;
                                    break;
                            }
                        }

                        return false;
                    }
                }
            }

            _listItemWizardDefinition.DesignTimeSiteURL = _tmpDesignSiteURL;
            _listItemWizardDefinition.DesignTimeListName = _tmpDesignDocLib;
            _listItemWizardDefinition.DesignTimeListFolder = _tmpDesignFolder;
            _listItemWizardDefinition.DesignTimeContentType = _tmpDesignCType;

            return true;
        }

        /// <summary>
        /// Three checks: a required item ID must not be empty; a typed value must be numeric unless
        /// the list is external; and an XML field reference whose XPath is at most one character is
        /// rejected. The last check only clears _validItemID, so OnValidate sees it through
        /// IsValidPage rather than this return value.
        /// </summary>
        private bool IsValidItemID()
        {
            if (_k2TxtItemID.IsRequired && _k2TxtItemID.IsEmpty)
            {
                // Puts the item ID label, with every colon removed, into the {0} slot; for example
                // a label reading "Item ID:" becomes "Item ID".
                ShowK2Error(_k2TxtItemID, SPSharedResources.errorEmptyField.Replace("{0}", Wizards.SharePoint.ListItems.Resources.Resource.labelSharePointItemID.Replace(":", "")));
                _validItemID = false;
                return false;
            }
            else if (!String.IsNullOrEmpty(_k2TxtItemID.DesignTimeValue) && Wizards.SharePoint.Common.K2FieldAssist.IsValueTypePart(_k2TxtItemID.K2Field.Parts[0]))
            {
                bool isCTEmpty = false;
                using (Lists xLists = new Lists(SharePointValidation.GetSharePointSite(_k2TxtSharePointSiteUrl, _listItemWizardDefinition.DesignTimeSiteURL).DesignTimeValue))
                {
                    string tmpCurrentList = SharePointValidation.GetSharePointList(_k2TxtListName, _listItemWizardDefinition.DesignTimeListName).DesignTimeValue;

                    SourceCode.SharePoint.WebServices.K2SPList selectedList = xLists.GetList(tmpCurrentList, false, false, false, _listItemWizardDefinition.CredCache);
                    if (selectedList.BaseTemplate == SourceCode.SharePoint.WebServices.K2SPListTemplateType.ExternalList)
                    {
                        isCTEmpty = true;
                    }
                }

                // For example, "12" passes and "abc" fails for an ordinary list, while an external
                // list accepts any text.
                if (!isCTEmpty && !Wizards.Validation.K2Regex.IsNumeric(_k2TxtItemID.DesignTimeValue))
                {
                    ShowK2Error(_k2TxtItemID, SPSharedResources.errorSupplyValue);
                    _validItemID = false;
                    return false;
                }
            }

            if (!_k2TxtItemID.IsEmpty && _k2TxtItemID.K2Field.Parts[0].GetType().Equals(typeof(XmlFieldPart)))
            {
                if ((_k2TxtItemID.K2Field.Parts[0] as XmlFieldPart).XPath.Length <= 1)
                {
                    ShowK2Error(_k2TxtItemID, SPSharedResources.errorValueIsXmlField);
                    _validItemID = false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checked only while the box is enabled, so an unchecked process-part box skips it. The
        /// selected field must exist in the activity's process and match the schema named by the
        /// embedded resource; each failure shows its own message.
        /// </summary>
        private bool IsValidProcessField()
        {
            if (_k2TxtProcessField.IsEnabled)
            {
                if (_k2TxtProcessField.IsEmpty)
                {
                    ShowK2Error(_k2TxtProcessField, SPSharedResources.errorEmptyField.Replace("{0}", Wizards.SharePoint.ListItems.Resources.Resource.lblProcessField.Replace(":", "")));
                    _validProcessField = false;
                    return false;
                }

                XmlFieldPart tmpSelectedProcessField = _k2TxtProcessField.K2Field.Parts[0] as XmlFieldPart;
                if (Event.Activity.Process.XmlFields.Contains(tmpSelectedProcessField.XmlFieldName))
                {
                    if (!Wizards.Validation.StandardValidation.EvaluateXmlFieldPartWithSchema(Event.Activity.Process, tmpSelectedProcessField, "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml"))
                    {
                        ShowK2Error(_k2TxtProcessField, SPSharedResources.errorInvalidXMLStructure);
                        _validProcessField = false;
                        return false;
                    }
                }
                else
                {
                    ShowK2Error(_k2TxtProcessField, SPSharedResources.errorMissingXMLField);
                    _validProcessField = false;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the list from the current site when none is passed. With checkCTEnabled it warns
        /// and returns false if the list has content types disabled. It returns true only when the
        /// list has at least one content type; when populateCT is set and the box is empty, the
        /// first one fills it. For example, content types A and B give A. With none, the box is
        /// cleared and false is returned, with a warning when showMessage is set.
        /// </summary>
        private bool CheckContentType(SourceCode.SharePoint.WebServices.K2SPList selectedList, bool populateCT, bool checkCTEnabled, bool showMessage)
        {
            bool foundSpecType = false;

            if (selectedList == null)
            {
                using (Lists xLists = new Lists(GetSiteUrl().DesignTimeValue))
                {
                    selectedList = xLists.GetList(GetMainListName(), false, true, false, WizardData.GlobalCredentialCache);
                }
            }

            if (checkCTEnabled && !selectedList.ContentTypesEnabled)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(PropertyWizard.Host.WindowHandle, SPSharedResources.warningHeading_ContentType, SPSharedResources.warningCTNotEnabledList, ModalWindowButtonTypes.OK);
                return false;
            }

            if (selectedList.HasContentTypes)
            {
                foreach (SourceCode.SharePoint.WebServices.K2SPContentType xCT in selectedList.ContentTypes)
                {
                    // foundSpecType turns true on the first pass, so only the first content type
                    // can fill the box and later ones are skipped.
                    if (!foundSpecType)
                    {
                        if (populateCT && _showContentTypes && _k2TxtContentType.IsEmpty)
                        {
                            _tmpK2Field.Parts.Clear();
                            _tmpK2Field.Parts.Add(new ValueTypePart(xCT.Name));
                            _k2TxtContentType.K2Field = _tmpK2Field.Clone();
                        }

                        foundSpecType = true;
                    }
                }
            }

            if (!foundSpecType)
            {
                _k2TxtContentType.Clear();

                if (showMessage)
                {
                    SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(PropertyWizard.Host.WindowHandle, SPSharedResources.warningHeading_ContentType, SPSharedResources.warningCTNoAvailCTs, ModalWindowButtonTypes.OK);
                    _k2TxtContentType.K2Field.Parts.Clear();
                }

                _k2TxtContentType.UpdateLayout();
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when none of the checks since the last reset in OnValidate has cleared its
        /// flag.
        /// </summary>
        private bool IsValidPage()
        {
            return (_validSiteURL && _validList && _validListFolder && _validCType && _validItemID && _validProcessField);
        }

        /// <summary>
        /// The order matters: _state must be current before the layout and population switches read
        /// it, ToggleContentTypes inside InitPageLayout sets the item ID browse button PopulatePage
        /// uses, and InitPageControls creates the empty fields that PopulatePage then replaces.
        /// </summary>
        public void InitScreen()
        {
            if (!_state.Equals(_listItemWizardDefinition.SelectedAction))
            {
                _state = _listItemWizardDefinition.SelectedAction;
            }

            InitializeResources();
            SetControlsPluginContext();
            InitPageLayout();
            InitPageControls();
            SetDesignTimeEditValue();
            PopulatePage();
        }

        /// <summary>
        /// Registers the wizard's context services on all six boxes; the site box also gets the
        /// SharePoint URL environment setting type.
        /// </summary>
        private void SetControlsPluginContext()
        {
            if (PropertyWizard != null)
            {
                SPShared.AddContextService(_k2TxtSharePointSiteUrl, PropertyWizard, typeof(SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL));
                SPShared.AddContextService(_k2TxtListName, PropertyWizard);
                SPShared.AddContextService(_k2TxtListFolder, PropertyWizard);
                SPShared.AddContextService(_k2TxtContentType, PropertyWizard);
                SPShared.AddContextService(_k2TxtItemID, PropertyWizard);
                SPShared.AddContextService(_k2TxtProcessField, PropertyWizard);
            }
        }

        /// <summary>
        /// Uses ControlParentWindow when set; otherwise it uses the host's window handle, and when
        /// the host is also null the boxes are left unchanged.
        /// </summary>
        private void SetK2TextBoxHandles()
        {
            if (ControlParentWindow == null)
            {
                if (PropertyWizard.Host != null)
                {
                    IntPtr tmpParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    _k2TxtSharePointSiteUrl.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    _k2TxtListName.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    _k2TxtListFolder.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    _k2TxtContentType.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    _k2TxtItemID.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    _k2TxtProcessField.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                }
            }
            else
            {
                _k2TxtSharePointSiteUrl.ParentWindow = ControlParentWindow;
                _k2TxtListName.ParentWindow = ControlParentWindow;
                _k2TxtListFolder.ParentWindow = ControlParentWindow;
                _k2TxtContentType.ParentWindow = ControlParentWindow;
                _k2TxtItemID.ParentWindow = ControlParentWindow;
                _k2TxtProcessField.ParentWindow = ControlParentWindow;
            }
        }

        #endregion

        private PropertyWizard _propertyWizard;
        private Window _controlParentWindow;
        /// <summary>
        /// Shared wizard state: the selected action, the current item and its index, and the
        /// design-time site, list, folder and content type values that the validation methods read
        /// and write.
        /// </summary>
        private ListItemWizardDefinition _listItemWizardDefinition;
        private ResManager _resMngr;
        private WizardData _wizardData;
        private SharePointValidation _sharePointValidation;
        /// <summary>
        /// Holds the dialog opened last by GetSPSDetails; btnGetList_Click reads its SelectedList
        /// after the call returns.
        /// </summary>
        private DialogWindow _browserDialog;
        private bool _browserDialogCanceled;
        /// <summary>
        /// Fixed in the constructor; true only for the copy destination page, and it selects the
        /// Dest* design-time values and the Target* item members.
        /// </summary>
        private bool _isDestinationPage;
        private IModalWindow _modal;
        private K2Field _modelK2Field;
        /// <summary>
        /// Scratch field reused when building a new box value; only clones of it are handed to the
        /// boxes.
        /// </summary>
        private K2Field _tmpK2Field;
        private SingleTextBox _singleTextBoxPage;
        /// <summary>
        /// Scratch design-time values passed by ref to the SharePointValidation calls, which may
        /// replace them before they are stored back on the definition.
        /// </summary>
        private K2Field _tmpDesignSiteURL;
        private K2Field _tmpDesignDocLib;
        private K2Field _tmpDesignFolder;
        private K2Field _tmpDesignCType;
        /// <summary>
        /// Typed references to the definition's current item, refreshed from CurrentItem in
        /// PopulatePage and OnDeactivate.
        /// </summary>
        private CreateItem _currentCreateItem;
        private UpdateItem _currentUpdateItem;
        private CopyItem _currentCopyItem;
        private LoadMetaDataItem _currentLoadMetaDataItem;
        private DeletionItem _currentDeletionItem;
    }
}
