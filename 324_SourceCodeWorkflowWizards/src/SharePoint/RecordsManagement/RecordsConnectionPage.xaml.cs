/*
 * Collects the records-center connection settings for one records management event: site URL,
 * library, folder, record name, hold name, aliases, process field and result field. Each
 * activation runs LoadData, which calls ConfigurePageView. That method collapses every grid row,
 * opens only the rows the current action and wizard mode use, and copies values from the shared
 * SPOfficialFiles and SPRecordHold objects into the text boxes. On deactivation SaveData writes
 * those values back and asks the wizard to toggle its pages. OnValidate runs per-action checks
 * through SharePointValidation, which fills the design-time URL and list fields by ref. The button
 * handlers open browser and modal dialogs to pick or create values.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources;
using SourceCode.Workflow.Wizards.SharePoint.Shared;
using SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.SharePoint.ListItems;
using SourceCode.Workflow.Design.SharePoint.ProcessFields;
using SourceCode.Workflow.Design.SharePoint.RecordsManagement;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Authentication;
using SourceCode.Workflow.WizardFramework.Browser;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Common.SharePoint.ProcessFields;
using SourceCode.Workflow.Wizards.Validation;

namespace SourceCode.Workflow.Wizards.SharePoint.RecordsManagement
{
    /// <summary>
    ///     Interaction logic for RecordsConnectionPage.xaml
    /// </summary>
    public partial class RecordsConnectionPage
    {
        /// <summary>
        /// Set to true only by _browserDialog_CancelClicked and reset to false before each browser
        /// dialog opens; btnGetFolder_OnClick reads it after browsing to decide whether the folder
        /// error should be cleared.
        /// </summary>
        private bool _browserDialogCanceled;
        /// <summary>
        /// Holds the modal window only while btnGetPartOfProcess_OnClick runs; that method's
        /// finally block unhooks its handlers, disposes it and sets it back to null.
        /// </summary>
        private SourceCode.Framework.IModalWindow _modal;
        /// <summary>
        /// Settings object handed in by the constructor and kept by reference. ConfigurePageView
        /// reads it into the controls, and SaveData and the check box and combo handlers write back
        /// into it, so the caller sees the edits through the same instance.
        /// </summary>
        private SPOfficialFiles _OfficialFile;
        /// <summary>
        /// Receives a new K2Field each time the process-field dialog opens; the dialog edits it,
        /// and Dispose disposes whichever instance is current.
        /// </summary>
        private K2Field _modelK2Field;
        /// <summary>
        /// Created in OnInitialized from the wizard's resource path; GetResString reads the page
        /// title and info strings through its ResMngr.
        /// </summary>
        private ResManager _resourceManager;
        /// <summary>
        /// Input window whose OK and Cancel handlers are detached and which is disposed in Dispose
        /// when it is not null.
        /// </summary>
        private K2InputWindow _inputWindow;
        /// <summary>
        /// Receives the out message from StandardValidation.IsFileName in IsValidFilename, which
        /// then shows it on the record name box.
        /// </summary>
        string _errorMessage = "";
        /// <summary>
        /// True only while LoadData runs. ConfigurePageView sets IsChecked on the check boxes,
        /// which raises Checked/Unchecked; the handlers return early on this flag so loading does
        /// not write back into _OfficialFile or flip enable states a second time.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// When true, IsDuplicated returns false at once, so an entry being edited is never
        /// reported as a duplicate of the list it is already in.
        /// </summary>
        private bool _isEditing;
        /// <summary>
        /// Created here so SaveData and ConfigurePageView can read and write hold settings even
        /// when no caller has assigned OfficialHold.
        /// </summary>
        private SPRecordHold _OfficialHold = new SPRecordHold();
        /// <summary>
        /// Pixel heights given to GridLength when a row is shown: spacer rows get rowHeight6 (5),
        /// check box rows rowHeight18 (18), text box rows rowHeight25 (25) and the records-center
        /// row rowHeight65 (35). Hidden rows get 0.
        /// </summary>
        private const int rowHeight6 = 5;
        /// <summary>
        /// rowHeight18 is also used as the grid row index of the process-field row, in Grid.SetRow
        /// and in SetProcessFieldVisable, so changing its value moves that row as well as resizing
        /// the check box rows.
        /// </summary>
        private const int rowHeight18 = 18;
        private const int rowHeight25 = 25;
        private const int rowHeight65 = 35;
        /// <summary>
        /// Evaluation errors that IsValidList routes by type: site errors go to the URL box, list
        /// errors to the library box. Dispose clears the list and then sets it to null.
        /// </summary>
        System.Collections.Generic.List<SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation.SharePointEvaluationError> _evalErrorArray = new System.Collections.Generic.List<SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation.SharePointEvaluationError>();
        /// <summary>
        /// Context browser buttons built in code rather than XAML. InitializeControls puts each one
        /// in column 4 of grdMain, on the same row as its text box, and sets it as that box's
        /// ContextBrowserButton. The Set...IsEnable methods enable and disable each one together
        /// with its box.
        /// </summary>
        Button _btnRecordsCenterURL = new Button();
        Button _btnContextRecordsCenterLibrary = new Button();
        Button _btnContextFolderName = new Button();
        Button _btnContextRecordName = new Button();
        Button _btnContextHoldName = new Button();
        Button _btnContextAliases = new Button();
        Button _btnContextProcessField = new Button();
        Button _btnContextResultField = new Button();

        /// <summary>
        /// Design-time site and list fields passed by ref to SharePointValidation, which fills them
        /// while it evaluates the URL and library. InitializeControls rebinds them to the current
        /// wizard, and SaveData, SetDesignTimeEditValue and the design-time label handler store
        /// clones of them in the wizard definition.
        /// </summary>
        SourceCode.Workflow.Authoring.K2Field DesignTimeRecordsURL = new SourceCode.Workflow.Authoring.K2Field();
        SourceCode.Workflow.Authoring.K2Field DesignTimeSiteList = new SourceCode.Workflow.Authoring.K2Field();

        /// <summary>
        ///     Initializes a new instance of the records connection page.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="tempOfficialFile"></param>
        public RecordsConnectionPage(PersistableContainerObject obj, SPOfficialFiles tempOfficialFile) : base(obj)
        {
            // A new page starts in create state; callers set IsEditing afterwards to turn off the
            // duplicate check in IsDuplicated.
            _isEditing = false;
            // The caller's settings object is stored by reference, not rebuilt, so SaveData's
            // changes reach the caller directly.
            _OfficialFile = tempOfficialFile;
            InitializeComponent();
        }

        /// <summary>
        /// DataObject cast with as: null when the page is hosted by RecordsManagementPropertyWizard
        /// instead. The m-prefixed properties at the end of the class try this wizard first, then
        /// the property wizard.
        /// </summary>
        private RecordsManagementWizard RecordsManagementWizard
        {
            get { return DataObject as RecordsManagementWizard; }
        }

        /// <summary>
        /// Counterpart of RecordsManagementWizard for the property wizard; at most one of the two
        /// casts succeeds for a given DataObject.
        /// </summary>
        private RecordsManagementPropertyWizard RecordsManagementPropertyWizard
        {
            get { return DataObject as RecordsManagementPropertyWizard; }
        }

        /// <summary>
        ///     Get or Set the OfficialFile
        /// </summary>
        /// <value>The object.</value>
        public SPOfficialFiles OfficialFile
        {
            // Replacing the object does not refresh the controls; the next activation's
            // ConfigurePageView reads the new one.
            get { return _OfficialFile; }
            set { _OfficialFile = value; }
        }

        public SPRecordHold OfficialHold
        {
            // Replacing the hold only takes effect in the controls on the next ConfigurePageView;
            // SaveData writes the hold name, site URL and result field into whichever instance is
            // set.
            get { return _OfficialHold; }
            set { _OfficialHold = value; }
        }

        /// <summary>
        /// Returns a boolean value indicating whether the page is being edited or not
        /// </summary>
        public bool IsEditing
        {
            // Consulted only by IsDuplicated; nothing in this class sets it to true.
            get { return _isEditing; }
            set { _isEditing = value; }
        }

        /// <summary>
        ///     Raises the <see cref="System.Windows.FrameworkElement.Initialized" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            // The base call runs first so the element is initialized before resources are applied
            // and before InitializeControls adds buttons to grdMain and looks up the button style.
            base.OnInitialized(e);

            // The resource path comes from RecordsManagementWizard, and InitializeResources is
            // applied to this page before the controls are configured.
            _resourceManager = new ResManager(RecordsManagementWizard.ResourcePath);
            _resourceManager.InitializeResources(this);
            InitializeControls();
        }

        /// <summary>
        ///     Called when [activate]. Overridden to load the page data.
        /// </summary>
        protected override bool OnActivate()
        {
            // Data is reloaded on every activation, so going back to this page after other pages
            // have changed the action or mode rebuilds the layout. Returning true lets the page be
            // shown.
            LoadData();
            return true;
        }

        /// <summary>
        ///     Called when [deactivate]. Overridden to save the page data on deactivate in case wizard is being cancelled.
        /// </summary>
        protected override bool OnDeactivate()
        {
            // SaveData also calls mTogglePages, so leaving the page lets the wizard recompute
            // which pages follow from the updated settings.
            SaveData();
            return true;
        }

        /// <summary>
        ///     Called when deciding whether the Wizard engine can move on to the next page. Overriden to perform local validation.
        /// </summary>
        protected override bool OnValidate()
        {
            // Earlier error markers are cleared first, so only the failures from this run remain
            // visible.
            HideErrors();
            // Starts true and is only ever set to false. The checks do not stop at the first
            // failure, so the user sees every failing field at once.
            bool isValidated = true;
            // The records-center check runs for every action whenever the URL box has a
            // design-time value; an empty URL skips it here and is left to the per-action checks.
            if (k2txtRecordsCenterURL.DesignTimeValue != string.Empty)
                if (!IsValidRecordsCenter(true))
                    isValidated = false;
            // Each action requires a different set of fields. Actions with no case only get the
            // records-center check above.
            switch (mEventProperties.Action)
            {
                // For a record taken from a list, site, library and record name are required. For
                // a record identified by a process field, only that field is required.
                case ActionTypes.DeleteOfficialFilesByProcessInstanceID:
                    {
                        //Delete
                        if (!_OfficialFile.Record.PartOfProcess)
                        {
                            // isRequired false, CheckEmpty true: an empty URL fails unless the
                            // default records center box is checked, and the server evaluation is
                            // then run in non-required mode.
                            if (!IsValidSite(false, true))
                                isValidated = false;
                            if (!IsValidList(false))
                                isValidated = false;
                            // The record name must hold at least one part; no file name syntax
                            // check is made for this action, unlike move and remove hold.
                            if (k2txtRecordName.K2Field.Parts.Count == 0)
                            {
                                ShowK2Error(this.k2txtRecordName, Resource.errorNoFieldValueSupplied);
                                isValidated = false;
                            }
                        }
                        else
                        {
                            // In process-field mode no site or library check runs; the process
                            // field alone identifies the record.
                            if (k2txtProcessField.K2Field.Parts.Count == 0)
                            {
                                ShowK2Error(this.k2txtProcessField, Resource.errorNoFieldValueSupplied);
                                isValidated = false;
                            }                            
                        }
                        break;
                    }

                // Creating a hold needs a site evaluated in required mode; no hold name is checked
                // because the hold is created by the action itself.
                case ActionTypes.CreateHold:
                    {
                        if (!IsValidSite(true, true))
                            isValidated = false;
                        break;
                    }

                // Placing a hold checks the site first. Only when that passes is the
                // records-center evaluation run. Its result is not used for isValidated, but it
                // still shows its own error and refreshes the design-time URL.
                case ActionTypes.PlaceHold:
                    {
                        if (!IsValidSite(false, true))
                            isValidated = false;
                        else
                            IsValidRecordsCenter(false);
                        // An empty hold name fails with the required-field message.
                        if (k2txtHoldName.K2Field.Parts.Count == 0)
                        {
                            ShowK2Error(this.k2txtHoldName, Resource.errorNoFieldValueSupplied);
                            isValidated = false;
                        }
                        // A hold name with a design-time value must be numeric: "12" passes, while
                        // "abc" shows errorInvalidFormat. An empty hold name skips this test, so
                        // it does not get a second error.
                        if (k2txtHoldName.K2Field.Parts.Count != 0 && k2txtHoldName.DesignTimeValue != string.Empty && !StandardValidation.IsNumber(k2txtHoldName.DesignTimeValue))
                        {
                            ShowK2Error(this.k2txtHoldName, Resource.errorInvalidFormat);
                            isValidated = false;
                        }
                        break;
                    }

                // Same structure as the delete case, plus IsValidFilename, which also checks file
                // name syntax when the record name box is enabled.
                case ActionTypes.MoveFilesToRecordCenterByProcessInstanceID:
                    {
                        if (!_OfficialFile.Record.PartOfProcess)
                        {
                            if (!IsValidSite(false, true))
                                isValidated = false;
                            if (!IsValidList(false))
                                isValidated = false;
                            if (!IsValidFilename())
                                isValidated = false;
                        }
                        else
                        {
                            if (k2txtProcessField.K2Field.Parts.Count == 0)
                            {
                                ShowK2Error(this.k2txtProcessField, Resource.errorNoFieldValueSupplied);
                                isValidated = false;
                            }
                        }
                        break;
                    }

                // Sending content needs an explicit records-center URL only when the default
                // records center is not used.
                case ActionTypes.SendContent:
                    {
                        // Parts.Count tests whether the field holds any part, so a field built
                        // only from references counts as supplied.
                        if (!chkUseDefaultRecordsCenter.IsChecked.Value && k2txtRecordsCenterURL.K2Field.Parts.Count == 0)
                        {
                            ShowK2Error(k2txtRecordsCenterURL, Resource.errorNoFieldValueSupplied);
                            isValidated = false;
                        }

                        // The process field is required only when the record comes from a process
                        // field; the check box state is read through _OfficialFile, which the
                        // check box handlers keep in sync.
                        if (_OfficialFile.Record.PartOfProcess && k2txtProcessField.K2Field.Parts.Count == 0)
                        {
                            ShowK2Error(this.k2txtProcessField, Resource.errorNoFieldValueSupplied);
                            isValidated = false;
                        }

                        // A duplicate entry is reported on the URL box. The check is skipped
                        // entirely when IsEditing is true.
                        if (IsDuplicated())
                        {
                            isValidated = false;
                            ShowK2Error(k2txtRecordsCenterURL, Resource.errorDuplicateEntry);
                            isValidated = false;
                        }
                        break;
                    }

                // Removing a hold validates the same fields as moving files: site, library and
                // file name for list records, or the process field alone.
                case ActionTypes.RemoveHold:
                    {
                        if (!_OfficialFile.Record.PartOfProcess)
                        {
                            if (!IsValidSite(false, true))
                                isValidated = false;
                            if (!IsValidList(false))
                                isValidated = false;
                            if (!IsValidFilename())
                                isValidated = false;
                        }
                        else
                        {
                            if (k2txtProcessField.K2Field.Parts.Count == 0)
                            {
                                ShowK2Error(this.k2txtProcessField, Resource.errorNoFieldValueSupplied);
                                isValidated = false;
                            }
                        }
                        break;
                    }

                // Other actions need nothing more from this page.
                default:
                    {
                        break;
                    }
            }
            return isValidated;
        }

        /// <summary>
        ///     Called when [get data object]. Overridden to serialize control data into stream for Wizard Engine to save.
        /// </summary>
        protected override Stream OnGetDataObject()
        {
            // Any exception during serialization makes the method return null instead of a stream.
            try
            {
                // Now serialize this data and send it along to the wizard engine to persist
                SerializationInfoProvider sip = new SerializationInfoProvider();
                // Only the URL and library fields are persisted through this stream, under the
                // keys RecordsCenterURL and RecordsCenterLibrary; the other settings travel
                // through _OfficialFile and _OfficialHold.
                ListItemFields li = new ListItemFields();
                li.K2Fields.Add("RecordsCenterURL", k2txtRecordsCenterURL.K2Field);
                li.K2Fields.Add("RecordsCenterLibrary", k2txtRecordsCenterLibrary.K2Field);

                // The stream is returned to the wizard engine, which takes over its use; it is not
                // disposed here.
                MemoryStream ms = new MemoryStream();
                // Save writes the field collection into ms, leaving the stream's position after
                // the written data.
                sip.Save(li, ms);
                return ms;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        ///     Releases the unmanaged resources used by the <see cref="T:System.Windows.Controls.UserControl" /> and optionally
        ///     releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        ///     If this value is set to true when called, the managed resources will be disposed as well as
        ///     the unmanaged ones.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Disposable members and UI references are released only on an explicit dispose. The
            // field resets further down run on both paths.
            if (disposing)
            {
                // Dispose of your managed objects here.
                if (_resourceManager != null)
                    _resourceManager.Dispose();
                // _modelK2Field is only set once the process-field dialog has been opened, so the
                // null check covers pages where it never was.
                if (_modelK2Field != null)
                    _modelK2Field.Dispose();

                // The input window's OK and Cancel handlers are detached so the window no longer
                // references this page.
                if (this._inputWindow != null)
                {
                    this._inputWindow.Dispose();
                    this._inputWindow.OkClick -= this._inputWindow_OkClick;
                    this._inputWindow.CancelClick -= this._inputWindow_CancelClick;
                }

                if (_evalErrorArray != null)
                    _evalErrorArray.Clear();

                // These detach the button handlers attached in InitializeControls. The handler
                // instances are new delegates, and removal works because delegate equality
                // compares target and method.
                this.btnGetAliases.Click -= new System.Windows.RoutedEventHandler(this.btnGetAliases_OnClick);
                this.btnGetFolder.Click -= new System.Windows.RoutedEventHandler(this.btnGetFolder_OnClick);
                this.btnGetHoldName.Click -= new System.Windows.RoutedEventHandler(this.btnGetHoldName_OnClick);
                this.btnGetLibrary.Click -= new System.Windows.RoutedEventHandler(this.btnGetLibrary_OnClick);
                this.btnGetProcessField.Click -= new System.Windows.RoutedEventHandler(this.btnGetPartOfProcess_OnClick);
                btnTestSiteURL.Click -= new RoutedEventHandler(btnTestSiteURL_Click);

                // The named XAML elements are cleared so this page stops referencing them after
                // disposal.
                this.btnGetAliases = null;
                this.btnGetFolder = null;
                this.btnGetHoldName = null;
                this.btnGetLibrary = null;
                this.btnGetProcessField = null;
                this.btnTestSiteURL = null;
                this.lblAliases = null;
                this.lblDocumentSource = null;
                this.lblFolderName = null;
                this.lblHoldName = null;
                this.lblProcessField = null;
                this.lblRecordName = null;
                this.lblRecordsCenterURL = null;
                this.lblResult = null;
                this.lblSetupDesignTimeValues = null;
                this.lblSiteLibrary = null;
                this._inputWindow = null;
            }
            // These fields are reset on both dispose paths, before the base class disposes.
            DesignTimeSiteList = null;
            DesignTimeRecordsURL = null;
            _evalErrorArray = null;
            _OfficialHold = null;
            _modelK2Field = null;
            _resourceManager = null;
            base.Dispose(disposing);
        }

        #region Control Event Handlers

        /// <summary>
        /// SetDesignTimeEditValue hides this label when there is no wizard definition, so this
        /// handler runs only when RecordsManagementWizardDefinition is present.
        /// </summary>
        private void lblSetupDesignTimeValues_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The dialogs edit clones of the definition's fields; the results are copied back into
            // the definition at the end of the method.
            DesignTimeRecordsURL = RecordsManagementWizardDefinition.DesignTimeRecordsURL.Clone();
            DesignTimeSiteList = RecordsManagementWizardDefinition.DesignTimeSiteList.Clone();

            // A design-time list takes priority and edits site and list together. Only when there
            // is no list but a URL is just the site edited. With neither, nothing is edited and
            // the clones are written back unchanged.
            if (!RecordsManagementWizardDefinition.DesignTimeSiteList.DesignTimeValue.Equals(""))
            {
                // Each SharePointValidation is created in a using block, so it is disposed as soon
                // as the edit dialog returns.
                using (SharePointValidation validation = new SharePointValidation(mHost, mRecordsManagementEvent.EventItem, mCredentialCache))
                {
                    validation.EditSharePointList(k2txtRecordsCenterURL.K2Field, ref DesignTimeRecordsURL, k2txtRecordsCenterLibrary.K2Field, ref DesignTimeSiteList, BrowserType.DocumentLibraries);
                }
            }
            else if (!RecordsManagementWizardDefinition.DesignTimeRecordsURL.DesignTimeValue.Equals(""))
            {
                using (SharePointValidation validation = new SharePointValidation(mHost, mRecordsManagementEvent.EventItem, mCredentialCache))
                {
                    validation.EditSharePointSite(k2txtRecordsCenterURL.K2Field, ref DesignTimeRecordsURL);
                }
            }

            // The definition receives clones, so later edits of the page's fields do not change
            // the stored values until the next copy.
            RecordsManagementWizardDefinition.DesignTimeRecordsURL = DesignTimeRecordsURL.Clone();
            RecordsManagementWizardDefinition.DesignTimeSiteList = DesignTimeSiteList.Clone();

            // Refreshes the link text and enabled state from the updated design-time values.
            SetDesignTimeEditValue();
        }

        private void btnTestSiteURL_Click(object sender, RoutedEventArgs e)
        {
            // Old markers are cleared so they do not stay next to the test result.
            HideErrors();
            // The test uses the typed design-time URL and the wizard's credentials; any result is
            // reported by WizardHelper.TestConnection, not by this page.
            WizardHelper.TestConnection(mPropertyWizard, k2txtRecordsCenterURL.DesignTimeValue, mCredentialCache);
        }

        private void btnGetLibrary_OnClick(object sender, RoutedEventArgs e)
        {
            HideErrors();
            // The wait cursor covers both the site evaluation and the browser dialog; it is reset
            // at the end of the method.
            mHost.ChangeMouseCursorToWaiting();
            // The library browser opens only after the site passes required-mode evaluation, which
            // also fills DesignTimeRecordsURL for GetSiteUrl inside GetSPSDetails.
            if (IsValidSite(true, true))
            {
                _browserDialogCanceled = false;
                string SiteURL = k2txtRecordsCenterURL.IsEmpty ? "" : k2txtRecordsCenterURL.DesignTimeValue;
                // The chosen library is written into k2txtRecordsCenterLibrary by the dialog
                // through its ResultField.
                GetSPSDetails(BrowserType.DocumentLibraries, k2txtRecordsCenterLibrary);
            }
            mHost.ResetMouseCursor();
        }

        private void btnGetFolder_OnClick(object sender, RoutedEventArgs e)
        {
            HideErrors();
            mHost.ChangeMouseCursorToWaiting();
            // The folder browser needs a valid library. IsValidList shows the library or site
            // error itself when the check fails.
            if (IsValidList(true))
            {
                _browserDialogCanceled = false;
                // For folders GetSPSDetails sets the dialog's parent to the top-level library
                // segment from GetMainDocLib.
                GetSPSDetails(BrowserType.Folders, k2txtFolderName);
                // The folder error is cleared only when the dialog was not cancelled; the flag is
                // set by _browserDialog_CancelClicked.
                if (!_browserDialogCanceled)
                    HideK2Error(k2txtFolderName);
            }
            mHost.ResetMouseCursor();
        }

        private void btnGetHoldName_OnClick(object sender, RoutedEventArgs e)
        {
            HideErrors();
            mHost.ChangeMouseCursorToWaiting();
            // The hold browser opens only for a URL that passes records-center evaluation in
            // required mode.
            if (IsValidRecordsCenter(true))
            {
                // GetSiteUrl resolves the site through the design-time URL and also stores it in
                // the wizard definition when there is one.
                SourceCode.Workflow.SharePoint.Common.OfficialFiles official = new SourceCode.Workflow.SharePoint.Common.OfficialFiles(GetSiteUrl().DesignTimeValue);
                try
                {
                    // A second, direct server check. When the site is reachable but is not a
                    // records center, the error is shown and the method returns, resetting the
                    // cursor itself because this branch leaves before the end of the method.
                    if (!official.IsValidRecordCenter(mCredentialCache))
                    {
                        ShowK2Error(k2txtRecordsCenterURL, Resource.errorNotValidRecordsCenter);
                        mHost.ResetMouseCursor();
                        return;
                    }
                }
                catch (Exception) { }
                // Exceptions from the direct check are swallowed by the empty catch above, so in
                // that case the browser still opens.
                _browserDialogCanceled = false;
                string siteURL = this.k2txtRecordsCenterURL.IsEmpty ? "" : this.k2txtRecordsCenterURL.DesignTimeValue;
                // For holds GetSPSDetails sets ReturnSelectedObject, IncludeObjects and the parent
                // value "Holds".
                GetSPSDetails(BrowserType.Holds, this.k2txtHoldName);
            }
            mHost.ResetMouseCursor();
        }

        private void btnGetAliases_OnClick(object sender, RoutedEventArgs e)
        {
            HideErrors();
            mHost.ChangeMouseCursorToWaiting();

            // Aliases are chosen from the content types of a records center, so the URL must pass
            // records-center evaluation first.
            if (IsValidRecordsCenter(true))
            {
                string strSiteURL = GetSiteUrl().DesignTimeValue;
                // A resolved site URL of string.Empty ends the method without a message and
                // without opening the browser.
                if (strSiteURL != string.Empty)
                {
                    SourceCode.Workflow.SharePoint.Common.OfficialFiles official = new SourceCode.Workflow.SharePoint.Common.OfficialFiles(strSiteURL);

                    // Unlike the hold handler, this server check is not wrapped in a try block.
                    if (!official.IsValidRecordCenter(mCredentialCache))
                    {
                        ShowK2Error(this.k2txtRecordsCenterURL, Resource.errorNotValidRecordsCenter);
                        mHost.ResetMouseCursor();
                        return;
                    }

                    // Opens the content type browser with hidden items excluded, names rather than
                    // objects returned, and root web content types included.
                    ShowSPBrowser(k2txtAliases, BrowserType.ContentTypes, false, false, true);
                }
            }
            mHost.ResetMouseCursor();
        }

        private void btnGetPartOfProcess_OnClick(object sender, RoutedEventArgs e)
        {
            HideErrors();

            // The dialog edits _modelK2Field; an empty type array and an empty string are passed
            // as the remaining SingleTextBox arguments.
            SingleTextBox singleTextBox = null;
            _modelK2Field = new K2Field();
            Type[] types = new Type[0];
            singleTextBox = new SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent.SingleTextBox(mHost, _modelK2Field, Resource.RecordsManagementDisplayName, true, true, true, types, "");
            try
            {
                // The modal is sized 350 by 70 and hosts the single text box page; the boolean
                // argument is passed as false.
                _modal = mHost.ShowModalWindow(new IWizardPage[] { singleTextBox }, new System.Drawing.Size(350, 70), false);
                // The text box gets the modal's WPF window as its parent so that its own dialogs
                // can be owned by it.
                singleTextBox.ControlParentWindow = (System.Windows.Window)_modal.AvalonWindowObject;
                _modal.SetTitle(Resource.RecordsManagementDisplayName);
                _modal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(modal_CancelClicked);
                _modal.WindowClosed += new EventHandler(_modal_WindowClosed);
                // Show is followed directly by reading ReturnValue, so the code relies on Show
                // returning only after the window closes.
                _modal.Show();
                // A process XML field is created only for a non-empty name that does not already
                // exist on the process. An existing name leaves the text box and check box
                // unchanged.
                if ((singleTextBox.ReturnValue.DesignTimeValue != string.Empty) && (!this.mRecordsManagementEvent.Activity.Process.XmlFields.Contains(singleTextBox.ReturnValue.DesignTimeValue)))
                {
                    CreateNewProcessField(singleTextBox.ReturnValue);
                    // Checking the box raises chkPartOfProcess_Checked, which enables the process
                    // field controls and sets PartOfProcess to true.
                    chkProcessField.IsChecked = true;
                }
            }
            finally
            {
                // The finally block always detaches both handlers, disposes the modal and clears
                // _modal, whether the dialog succeeded or threw.
                _modal.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(modal_CancelClicked);
                _modal.WindowClosed -= new EventHandler(_modal_WindowClosed);
                _modal.Dispose();
                _modal = null;
            }
        }

        private void chkPartOfProcess_Checked(object sender, RoutedEventArgs e)
        {
            // Skips changes that come from ConfigurePageView during LoadData; they would only
            // write back the value just read from the settings object.
            if (_isLoading)
                return;

            // Enabling the controls also makes the process field required through
            // SetProcessFieldIsEnable.
            SetProcessFieldIsEnable(true);
            // The check box state is copied into the record so that OnValidate, which reads
            // _OfficialFile, sees it before SaveData runs.
            _OfficialFile.Record.PartOfProcess = chkProcessField.IsChecked.Value;
        }

        private void chkPartOfProcess_Unchecked(object sender, RoutedEventArgs e)
        {
            // As in the Checked handler, changes raised while loading are ignored.
            if (_isLoading) return;
            // Disabling the process field also makes it not required, so an empty process field no
            // longer fails validation.
            SetProcessFieldIsEnable(false);
            _OfficialFile.Record.PartOfProcess = chkProcessField.IsChecked.Value;
        }

        private void chkUseDefaultRecordsCenter_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores the IsChecked assignment made by ConfigurePageView during load.
            if (_isLoading)
                return;

            // With the default records center, the URL box, its context button and the test button
            // are disabled, and the URL is no longer required.
            SetRecordCenterIsEnable(false);
            _OfficialFile.UseDefaultRecordsCenter = true;
        }
        private void chkUseDefaultRecordsCenter_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_isLoading) return;
            // Unchecking restores the URL controls and makes the URL required again.
            SetRecordCenterIsEnable(true);
            _OfficialFile.UseDefaultRecordsCenter = false;
        }

        #region ComboBox Event Handlers
        private void cboDocumentSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex -1 means no item is selected; it happens while the items are being set
            // up, so the handler does nothing then.
            if (cboDocumentSource.SelectedIndex != -1)
            {
                // Index 0 selects a record taken from a list and index 1 a record identified by a
                // process field.
                if (cboDocumentSource.SelectedIndex == 0)
                    _OfficialFile.Record.PartOfProcess = false;
                if (cboDocumentSource.SelectedIndex == 1)
                    _OfficialFile.Record.PartOfProcess = true;
                // The layout is rebuilt for the new source. For delete, move and remove hold,
                // ConfigurePageView then sets PartOfProcess from mIsprocess and sets SelectedIndex
                // to match it.
                ConfigurePageView();
            }
        }
        #endregion

        #region Modal Handlers
        private void _modal_WindowClosed(object sender, EventArgs e)
        {
            bool result = _modal.MostRecentButtonClicked.Equals(ModalWindowButtonTypes.OK);
        }

        private void _inputWindow_OkClick(object sender, EventArgs e)
        {
            bool empty0 = _modelK2Field.Parts.Count.Equals(0);
        }

        private void _inputWindow_CancelClick(object sender, RoutedEventArgs e)
        {
            // Cancel closes the input window without reading its field.
            _inputWindow.Close();
        }

        private void modal_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
        }

        private void _browserDialog_CancelClicked(object sender, EventArgs e)
        {
            // Read by btnGetFolder_OnClick once the dialog returns; GetSPSDetails attaches this
            // handler before the dialog opens.
            _browserDialogCanceled = true;
        }
        #endregion

        #endregion

        #region Private Methods

        private void LoadData()
        {
            try
            {
                // Set before any control is touched so that the check box handlers fired by
                // ConfigurePageView return early.
                _isLoading = true;
                // The context services let each text box's context browser offer fields from the
                // current wizard. The URL box is also given the records-center environment field
                // type.
                this.k2txtRecordsCenterURL.AddContextService(this.mPropertyWizard, typeof(SourceCode.Workflow.Design.EnvironmentSettings.SharePointRecordsCenterField));
                this.k2txtRecordsCenterLibrary.AddContextService(this.mPropertyWizard);
                this.k2txtFolderName.AddContextService(this.mPropertyWizard);
                this.k2txtRecordName.AddContextService(this.mPropertyWizard);
                this.k2txtHoldName.AddContextService(this.mPropertyWizard);
                this.k2txtAliases.AddContextService(this.mPropertyWizard);
                k2txtProcessField.AddContextService(this.mPropertyWizard);
                k2txtRecordsCenterURL.AddContextService(this.mPropertyWizard, typeof(SourceCode.Workflow.Design.EnvironmentSettings.SharePointRecordsCenterField));

                // The result field box gets the same context service as the others, so the context
                // button placed on its row in InitializeControls can browse wizard fields.
                k2txtResultField.AddContextService(this.mPropertyWizard);

                // The layout and values are rebuilt on each load from the current action, mode and
                // settings objects.
                ConfigurePageView();
            }
            catch (Exception) { } finally { _isLoading = false; }
        }

        private void SaveData()
        {
            // Error markers are cleared because leaving the page makes them stale.
            HideErrors();
            // The default flag is read from the check box, not from _OfficialFile, so the value
            // the user sees is what gets stored.
            _OfficialFile.UseDefaultRecordsCenter = chkUseDefaultRecordsCenter.IsChecked.Value;
            // Only sending content can use the default records center. In that case the record's
            // own site URL is emptied rather than replaced with the box's field.
            if (mEventProperties.Action == ActionTypes.SendContent)
            {
                if (!chkUseDefaultRecordsCenter.IsChecked.Value)
                    _OfficialFile.Record.SiteURL = k2txtRecordsCenterURL.K2Field;
                else
                    _OfficialFile.Record.SiteURL.Parts.Clear();
            }
            else
            {
                // Every other action always stores the URL box's field, even when the check box is
                // checked.
                _OfficialFile.Record.SiteURL = k2txtRecordsCenterURL.K2Field;
            }

            _OfficialFile.Record.Library = k2txtRecordsCenterLibrary.K2Field;
            _OfficialFile.Record.Folder = k2txtFolderName.K2Field;
            _OfficialFile.Record.Name = k2txtRecordName.K2Field;
            // The hold shares the page's records-center URL box with the record, so both objects
            // get the same site field.
            _OfficialHold.Name = k2txtHoldName.K2Field;
            _OfficialHold.SiteURL = k2txtRecordsCenterURL.K2Field;
            _OfficialHold.Result = k2txtResultField.K2Field;

            _OfficialFile.Record.Aliases = k2txtAliases.K2Field;
            _OfficialFile.Record.PartOfProcessField = k2txtProcessField.K2Field;

            // The record source is first taken from the process field check box.
            if (chkProcessField.IsChecked.Value)
                _OfficialFile.Record.PartOfProcess = true;
            else
                _OfficialFile.Record.PartOfProcess = false;

            // For every action other than SendContent, the wizard's IsProcessField value overrides
            // the check box, matching what ConfigurePageView set for those actions.
            if (mEventProperties.Action != ActionTypes.SendContent)
                _OfficialFile.Record.PartOfProcess = mIsprocess;

            // Only RecordsManagementWizard has a definition for the design-time fields; the
            // property wizard keeps none.
            if (this.RecordsManagementWizard != null)
            {
                RecordsManagementWizardDefinition.DesignTimeRecordsURL = DesignTimeRecordsURL.Clone();
                RecordsManagementWizardDefinition.DesignTimeSiteList = DesignTimeSiteList.Clone();
            }
            
            // Pages are toggled after all values are stored, so the wizard decides its page set
            // from the saved settings.
            mTogglePages();
        }

        internal void SetDesignTimeEditValue()
        {
            try
            {
                // Without a definition the design-time link is hidden for the whole page, and the
                // label's click handler never runs.
                if (RecordsManagementWizardDefinition == null)
                {
                    lblSetupDesignTimeValues.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }

                // The link starts empty and disabled and is turned back on below only when a
                // design-time value exists.
                lblSetupDesignTimeValues.Text = "";
                lblSetupDesignTimeValues.IsEnabled = false;

                // The page's current design-time fields are pushed into the definition each time
                // this runs, so any successful validation that calls it also stores the fields.
                RecordsManagementWizardDefinition.DesignTimeRecordsURL = DesignTimeRecordsURL.Clone();
                RecordsManagementWizardDefinition.DesignTimeSiteList = DesignTimeSiteList.Clone();

                if (RecordsManagementWizardDefinition == null)
                    return;

                // The link appears when either the design-time URL or the design-time list has a
                // value; its text comes from the shared resource string.
                if (!RecordsManagementWizardDefinition.DesignTimeRecordsURL.DesignTimeValue.Equals(string.Empty) || !RecordsManagementWizardDefinition.DesignTimeSiteList.DesignTimeValue.Equals(string.Empty))
                {
                    lblSetupDesignTimeValues.IsEnabled = true;
                    lblSetupDesignTimeValues.TextDecorations = TextDecorations.Underline;
                    lblSetupDesignTimeValues.Text = SPSharedResources.labelSetupDesignTimeValues;
                }
            }
            catch
            {
                // Any exception while updating the link hides it instead of failing the caller's
                // validation or load.
                lblSetupDesignTimeValues.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private bool CheckProcessFieldXMLShema()
        {
            bool isValidated = false;
            if (chkProcessField.IsChecked.Value)
            {
                if (k2txtProcessField.K2Field.Parts.Count.Equals(0))
                {
                    isValidated = false;
                    ShowK2Error(this.k2txtProcessField, Resource.errorProvideContentField);
                }
                else
                {
                    string xsd = SourceCode.Workflow.Design.SharePoint.ProcessFields.StaticClass.GetEmbeddedResource("SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml");
                }
            }
            else
            {
                isValidated = true;
            }

            return isValidated;
        }

        private void ShowMessage(string Title, string Message)
        {
            // The message is owned by the host window handle and offers only the OK button.
            SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(mHost.WindowHandle, Title, Message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
        }

        private void ShowSPBrowser(SourceCode.Workflow.WizardFramework.Controls.K2TextBox returnK2TextBox, SourceCode.Workflow.Wizards.SharePoint.Browser.BrowserType type, bool viewHidden, bool returnSelectedObject, bool includeRootWebContentTypes)
        {
            // The wait cursor is reset in the finally block whether or not the dialog opens.
            mHost.ChangeMouseCursorToWaiting();
            SourceCode.Workflow.Wizards.SharePoint.Browser.DialogWindow dialogWindow = new SourceCode.Workflow.Wizards.SharePoint.Browser.DialogWindow(this.mHost);

            try
            {
                // The browser opens only for a site that passes required evaluation; otherwise
                // IsValidSite has already shown its error.
                if (IsValidSite(true, true))
                {
                    dialogWindow.Type = type;
                    // The dialog's site comes from GetSharePointSite, using the design-time URL
                    // filled by IsValidSite just before.
                    using (SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation Validation = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(mHost, this.mRecordsManagementEvent.EventItem, this.mCredentialCache))
                    {
                        dialogWindow.SiteURL = Validation.GetSharePointSite(k2txtRecordsCenterURL.K2Field, DesignTimeRecordsURL);
                    }

                    dialogWindow.CredentialCache = mCredentialCache;
                    dialogWindow.ResultField = returnK2TextBox;
                    dialogWindow.ViewHidden = viewHidden;
                    dialogWindow.ReturnSelectedObject = returnSelectedObject;
                    dialogWindow.IncludeRootWebContentTypes = includeRootWebContentTypes;
                    // The result is written into returnK2TextBox through the dialog's ResultField.
                    dialogWindow.ShowDialog();
                }
            }
            catch (Exception e)
            {
                // Exceptions are reported on the aliases box whichever box was passed in, because
                // only btnGetAliases_OnClick calls this method.
                ShowK2Error(this.k2txtAliases, e.Message);
            }
            finally
            {
                // The finally block disposes the dialog and clears the local whether it opened,
                // was skipped or threw.
                if (dialogWindow != null)
                {
                    dialogWindow.Dispose();
                    dialogWindow.CancelClicked -= new EventHandler(this._browserDialog_CancelClicked);
                    dialogWindow = null;
                }
                mHost.ResetMouseCursor();
            }
        }

        /// <summary>
        /// Clears the markers on every input box except the result field box; each validation and
        /// browse action starts from here.
        /// </summary>
        private void HideErrors()
        {
            HideK2Error(k2txtRecordsCenterURL);
            HideK2Error(k2txtRecordsCenterLibrary);
            HideK2Error(k2txtFolderName);
            HideK2Error(k2txtRecordName);
            HideK2Error(k2txtHoldName);
            HideK2Error(k2txtAliases);
            HideK2Error(k2txtProcessField);
        }

        private void InitializeControls()
        {

            // The design-time fields are bound to whichever wizard is hosting the page. If both
            // casts fail, the field initializers' unbound instances stay.
            if (this.RecordsManagementWizard != null) 
            {
                DesignTimeRecordsURL = new SourceCode.Workflow.Authoring.K2Field(RecordsManagementWizard);
                DesignTimeSiteList = new SourceCode.Workflow.Authoring.K2Field(RecordsManagementWizard);
            }
            if (this.RecordsManagementPropertyWizard != null)
            {
                DesignTimeRecordsURL = new SourceCode.Workflow.Authoring.K2Field(RecordsManagementPropertyWizard);
                DesignTimeSiteList = new SourceCode.Workflow.Authoring.K2Field(RecordsManagementPropertyWizard);
            }


            // Each text box gets a fresh field bound to the event. ConfigurePageView later
            // replaces most of them with the fields stored in _OfficialFile and _OfficialHold.
            k2txtRecordsCenterURL.K2Field = new K2Field(mRecordsManagementEvent);
            k2txtRecordsCenterURL.AllowUserInput = true;
            k2txtRecordsCenterURL.IsRequired = true;

            // Context buttons share column 4 with the text box rows. URL 4, library 6, folder 8,
            // record 10, aliases 12, hold 14, process field 18 and result 20 match the row pairs
            // the Set...Visable methods collapse.
            Grid.SetColumn(_btnRecordsCenterURL, 4);
            Grid.SetRow(_btnRecordsCenterURL, 4);
            this.grdMain.Children.Add(_btnRecordsCenterURL);
            // FindResource throws when the style key cannot be found in the resource lookup, so
            // the style must be defined by the page or its ancestors.
            _btnRecordsCenterURL.Style = (Style)FindResource("K2ContextBrowserButtonStyle");
            this.k2txtRecordsCenterURL.ContextBrowserButton = _btnRecordsCenterURL;

            k2txtRecordsCenterLibrary.K2Field = new K2Field(mRecordsManagementEvent);
            k2txtRecordsCenterLibrary.AllowUserInput = true;
            k2txtRecordsCenterLibrary.IsRequired = true;

            Grid.SetColumn(_btnContextRecordsCenterLibrary, 4);
            Grid.SetRow(_btnContextRecordsCenterLibrary, 6);
            this.grdMain.Children.Add(_btnContextRecordsCenterLibrary);
            _btnContextRecordsCenterLibrary.Style = (Style)FindResource("K2ContextBrowserButtonStyle");
            this.k2txtRecordsCenterLibrary.ContextBrowserButton = _btnContextRecordsCenterLibrary;
            this.btnGetLibrary.Click += new RoutedEventHandler(this.btnGetLibrary_OnClick);

            // Folder has no IsRequired here, and SetFolderIsEnable never sets it, so an empty
            // folder never fails.
            k2txtFolderName.K2Field = new K2Field(mRecordsManagementEvent);
            k2txtFolderName.AllowUserInput = true;

            Grid.SetColumn(_btnContextFolderName, 4);
            Grid.SetRow(_btnContextFolderName, 8);
            this.grdMain.Children.Add(_btnContextFolderName);
            _btnContextFolderName.Style = (Style)FindResource("K2ContextBrowserButtonStyle");
            this.k2txtFolderName.ContextBrowserButton = _btnContextFolderName;
            this.btnGetFolder.Click += new RoutedEventHandler(this.btnGetFolder_OnClick);

            k2txtRecordName.K2Field = new K2Field(mRecordsManagementEvent);
            k2txtRecordName.AllowUserInput = true;
            k2txtRecordName.IsRequired = true;

            Grid.SetColumn(_btnContextRecordName, 4);
            Grid.SetRow(_btnContextRecordName, 10);
            this.grdMain.Children.Add(_btnContextRecordName);
            _btnContextRecordName.Style = (Style)FindResource("K2ContextBrowserButtonStyle");
            this.k2txtRecordName.ContextBrowserButton = _btnContextRecordName;

            k2txtHoldName.K2Field = new K2Field(mRecordsManagementEvent);
            k2txtHoldName.AllowUserInput = true;
            k2txtHoldName.IsRequired = true;

            Grid.SetColumn(_btnContextHoldName, 4);
            Grid.SetRow(_btnContextHoldName, 14);
            this.grdMain.Children.Add(_btnContextHoldName);
            _btnContextHoldName.Style = (Style)FindResource("K2ContextBrowserButtonStyle");
            this.k2txtHoldName.ContextBrowserButton = _btnContextHoldName;
            this.btnGetHoldName.Click += new RoutedEventHandler(this.btnGetHoldName_OnClick);

            k2txtAliases.K2Field = new K2Field(mRecordsManagementEvent);
            k2txtAliases.AllowUserInput = true;

            Grid.SetColumn(_btnContextAliases, 4);
            Grid.SetRow(_btnContextAliases, 12);
            this.grdMain.Children.Add(_btnContextAliases);
            _btnContextAliases.Style = (Style)FindResource("K2ContextBrowserButtonStyle");
            this.k2txtAliases.ContextBrowserButton = _btnContextAliases;
            this.btnGetAliases.Click += new RoutedEventHandler(this.btnGetAliases_OnClick);

            // The process field box accepts no typing and holds a single field; it is filled
            // through the context button or by CreateNewProcessField.
            k2txtProcessField.K2Field = new K2Field(mRecordsManagementEvent);
            // AllowUserInput false means the value can only come from field selection, not free
            // text.
            k2txtProcessField.AllowUserInput = false;
            k2txtProcessField.SingleField = true;

            Grid.SetColumn(_btnContextProcessField, 4);
            Grid.SetRow(_btnContextProcessField, rowHeight18);
            this.grdMain.Children.Add(_btnContextProcessField);
            _btnContextProcessField.Style = (Style)FindResource("K2ContextBrowserButtonStyle");
            this.k2txtProcessField.ContextBrowserButton = _btnContextProcessField;
            this.btnGetProcessField.Click += new RoutedEventHandler(this.btnGetPartOfProcess_OnClick);

            // The check box handlers are attached here, before LoadData first runs, so _isLoading
            // is what stops them from reacting to loading.
            this.chkProcessField.Checked += new RoutedEventHandler(this.chkPartOfProcess_Checked);
            this.chkProcessField.Unchecked += new RoutedEventHandler(this.chkPartOfProcess_Unchecked);

            // The result field is optional and accepts only a single selected field.
            k2txtResultField.AllowUserInput = false;
            k2txtResultField.SingleField = true;
            k2txtResultField.IsRequired = false;

            Grid.SetColumn(_btnContextResultField, 4);
            Grid.SetRow(_btnContextResultField, 20);
            this.grdMain.Children.Add(_btnContextResultField);
            _btnContextResultField.Style = (Style)FindResource("K2ContextBrowserButtonStyle");
            this.k2txtResultField.ContextBrowserButton = _btnContextResultField;

            // The default records center handlers are attached once, during initialization.
            this.chkUseDefaultRecordsCenter.Checked += new RoutedEventHandler(this.chkUseDefaultRecordsCenter_Checked);
            this.chkUseDefaultRecordsCenter.Unchecked += new RoutedEventHandler(this.chkUseDefaultRecordsCenter_Unchecked);

            this.btnTestSiteURL.Click += new RoutedEventHandler(btnTestSiteURL_Click);

            // The label acts as a link: a hand cursor and a mouse-down handler that opens the
            // design-time editor.
            this.lblSetupDesignTimeValues.MouseDown += new MouseButtonEventHandler(lblSetupDesignTimeValues_MouseDown);
            this.lblSetupDesignTimeValues.Cursor = Cursors.Hand;
        }

        private bool GetDefaultRecordsCenter()
        {
            try
            {
                string defaultRecordsCenterURL = "";
                // The server lookup starts from the document's own site URL, not from the
                // records-center URL box.
                using (SourceCode.Workflow.SharePoint.Common.OfficialFiles rmenv = new SourceCode.Workflow.SharePoint.Common.OfficialFiles(_OfficialFile.Document.SiteURL.DesignTimeValue.ToString()))
                {
                    string errMessage = "";
                    System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;
                    // Retry loop. Each failed lookup asks for credentials through EventAssist, and
                    // the loop repeats only while the answer is OK. Any other answer, or a
                    // successful lookup, ends the loop.
                    do
                    {
                        // result is reset to Cancel before each try so that a successful lookup
                        // ends the loop.
                        result = System.Windows.Forms.DialogResult.Cancel;
                        try
                        {
                            defaultRecordsCenterURL = rmenv.GetDefaultRecordsCenter(mCredentialCache);
                        }
                        catch (Exception exx)
                        {
                            // The exception message is passed on to the credentials prompt; a
                            // successful prompt updates mCredentialCache before the next try.
                            result = EventAssist.GetCorrectCredentials(errMessage, mCredentialCache, exx.Message, false);
                        }
                    } while (result == System.Windows.Forms.DialogResult.OK);
                }

                defaultRecordsCenterURL = (defaultRecordsCenterURL.EndsWith("Holds")) ? defaultRecordsCenterURL.Substring(0, (defaultRecordsCenterURL.Length - 26)) : defaultRecordsCenterURL;
                // Only a non-empty URL counts as a found default. Exceptions outside the retry
                // loop return false.
                if (defaultRecordsCenterURL.Length > 0)
                    return true;

                return false;
            }
            catch { return false; }
        }

        private void GetSPSDetails()
        {
            try
            {
                mHost.ChangeMouseCursorToWaiting();
                DialogWindow dialogWindow = new DialogWindow(mHost);
                // PlaceHold browses holds; every other action browses document libraries.
                if (mEventProperties.Action == ActionTypes.PlaceHold)
                {
                    dialogWindow.Type = BrowserType.Holds;
                }
                else
                {
                    dialogWindow.Type = BrowserType.DocumentLibraries;
                }
                using (SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation Validation = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(mHost, this.mRecordsManagementEvent.EventItem, this.mCredentialCache))
                {
                    // This variant resolves the site through the definition's design-time URL
                    // instead of the page's field.
                    dialogWindow.SiteURL = Validation.GetSharePointSite(k2txtRecordsCenterURL.K2Field, RecordsManagementWizardDefinition.DesignTimeRecordsURL);
                }
                dialogWindow.CredentialCache = mCredentialCache;
                // The result always goes into the library box, even when holds are browsed.
                dialogWindow.ResultField = k2txtRecordsCenterLibrary;
                dialogWindow.ShowDialog();
            }
            catch
            {
                // Any failure is shown as errorBrowser on the library box; the finally block still
                // resets the cursor.
                ShowK2Error(k2txtRecordsCenterLibrary, Resource.errorBrowser);
            }
            finally
            {
                mHost.ResetMouseCursor();
            }
        }

        private string GetResString(string field)
        {
            // The name is a resource key such as the page title keys used in ConfigurePageView.
            return _resourceManager.ResMngr.GetString(field);
        }

        /// <summary>
        /// This method has the same name as the GridLength struct, so GridLength(x) inside this
        /// class calls it, producing a pixel-unit height.
        /// </summary>
        private GridLength GridLength(double val)
        {
            return new GridLength(val);
        }

        private void CreateNewProcessField(K2Field value)
        {
            // The process XML field is created with ItemTypes.Site only when the process does not
            // have one with this name yet.
            if (!(this.mRecordsManagementEvent.Activity.Process.XmlFields.Contains(value.DesignTimeValue)))
                SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.CreateXMLField(mRecordsManagementEvent.Activity.Process, value.DesignTimeValue, SourceCode.Workflow.Common.SharePoint.ProcessFields.ItemTypes.Site);
            // The box's current field is emptied before a new field is assigned.
            k2txtProcessField.K2Field.Parts.Clear();
            K2Field InfoField = new K2Field();
            // The new field holds one XmlFieldPart that points to the process XML field of that
            // name, so the box shows a reference and not typed text.
            InfoField.Parts.Add(new XmlFieldPart(mRecordsManagementEvent.Activity.Process.XmlFields[value.DesignTimeValue], ""));
            k2txtProcessField.K2Field = InfoField;
        }

        #endregion

        #region Properies
        /// <summary>
        /// Returns a definition only under RecordsManagementWizard; callers check for null. The
        /// direct cast throws if Definition is of another type.
        /// </summary>
        public RecordsManagementWizardDefinition RecordsManagementWizardDefinition
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                    return (RecordsManagementWizardDefinition)this.RecordsManagementWizard.Definition;

                return null;
            }
        }
        #endregion

        private void txbSetupDesignTimeValues_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void txbSetupDesignTimeValues_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        #region Form views and Content Management
        public void ConfigurePageView()
        {
            // All rows are first collapsed and all controls enabled. Each case below then only
            // opens the rows it needs and disables what it must.
            HideControls();
            EnableControls();

            switch (this.mEventProperties.Action)
            {
                // Creating a hold shows only the site row and the result field row.
                case ActionTypes.CreateHold:
                    {
                        this.pageRecordsManagementRecordsConnectionPage.TitleBarContent = GetResString("pageRecordsManagementRecordsConnection_CreateHold_Record_Page_TitleBarContent");

                        this.pageRecordsManagementRecordsConnectionPage.InfoBarContent = GetResString("pageRecordsManagementRecordsConnection_CreateHold_Record_Page_InfoBarContent");

                        SetRecordCenterVisable(true);
                        SetResultsFieldVisable(true);
                        break;
                    }

                // The record source comes from the wizard's IsProcessField value, and the combo
                // selection is set to match it.
                case ActionTypes.DeleteOfficialFilesByProcessInstanceID:
                    {
                        _OfficialFile.Record.PartOfProcess = mIsprocess;
                        switch (this.mMode)
                        {
                            case WizardModes.Create:
                                {
                                    SetRecordSourceVisable(true);
                                    break;
                                }
                            case WizardModes.Condition:
                                {
                                    SetRecordSourceVisable(false);
                                    break;
                                }
                        }
                        // The process branch shows only the process field row. The list branch
                        // shows site, library, folder and record rows.
                        if (_OfficialFile.Record.PartOfProcess)
                        {
                            this.pageRecordsManagementRecordsConnectionPage.TitleBarContent = GetResString("pageRecordsManagementRecordsConnection_Delete_Process_Page_TitleBarContent");

                            this.pageRecordsManagementRecordsConnectionPage.InfoBarContent = GetResString("pageRecordsManagementRecordsConnection_Delete_Process_Page_InfoBarContent");
                            // Setting the index raises SelectionChanged only when the value
                            // actually changes.
                            cboDocumentSource.SelectedIndex = 1;
                            SetProcessFieldVisable(true);
                        }
                        else
                        {
                            this.pageRecordsManagementRecordsConnectionPage.TitleBarContent = GetResString("pageRecordsManagementRecordsConnection_Delete_Record_Page_TitleBarContent");
                            this.pageRecordsManagementRecordsConnectionPage.InfoBarContent = GetResString("pageRecordsManagementRecordsConnection_Delete_Record_Page_InfoBarContent");
                            cboDocumentSource.SelectedIndex = 0;
                            SetRecordCenterVisable(true);
                            SetListVisable(true);
                            SetFolderVisable(true);
                            SetRecordVisable(true);
                        }
                        // Hidden after the branch because SetProcessFieldVisable always makes this
                        // button visible. Moving this line above the branch would bring the button
                        // back.
                        btnGetProcessField.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    }

                // Same layout rules as delete, with their own title and info resource keys.
                case ActionTypes.MoveFilesToRecordCenterByProcessInstanceID:
                    {
                        _OfficialFile.Record.PartOfProcess = mIsprocess;
                        switch (this.mMode)
                        {
                            case WizardModes.Create:
                                {
                                    SetRecordSourceVisable(true);
                                    break;
                                }
                            case WizardModes.Condition:
                                {
                                    SetRecordSourceVisable(false);
                                    break;
                                }
                        }
                        if (_OfficialFile.Record.PartOfProcess)
                        {
                            this.pageRecordsManagementRecordsConnectionPage.TitleBarContent = GetResString("pageRecordsManagementRecordsConnection_PlaceHold_Process_Page_TitleBarContent");

                            this.pageRecordsManagementRecordsConnectionPage.InfoBarContent = GetResString("pageRecordsManagementRecordsConnection_PlaceHold_Process_Page_InfoBarContent");
                            cboDocumentSource.SelectedIndex = 1;
                            SetProcessFieldVisable(true);
                        }
                        else
                        {
                            this.pageRecordsManagementRecordsConnectionPage.TitleBarContent = GetResString("pageRecordsManagementRecordsConnection_PlaceHold_Record_Page_TitleBarContent");
                            this.pageRecordsManagementRecordsConnectionPage.InfoBarContent = GetResString("pageRecordsManagementRecordsConnection_PlaceHold_Record_Page_InfoBarContent");
                            cboDocumentSource.SelectedIndex = 0;
                            SetRecordCenterVisable(true);
                            SetListVisable(true);
                            SetFolderVisable(true);
                            SetRecordVisable(true);
                        }
                        btnGetProcessField.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    }

                // Placing a hold shows the site row and the hold name row.
                case ActionTypes.PlaceHold:
                    {
                        this.pageRecordsManagementRecordsConnectionPage.TitleBarContent = GetResString("pageRecordsManagementRecordsConnection_CreateHold_Record_Page_TitleBarContent");

                        this.pageRecordsManagementRecordsConnectionPage.InfoBarContent = GetResString("pageRecordsManagementRecordsConnection_CreateHold_Record_Page_InfoBarContent");
                        // The site row is shown with its 5 px spacer and 35 px content row.
                        SetRecordCenterVisable(true);
                        SetHoldNameVisable(true);
                        break;
                    }

                // Same layout rules as delete and move.
                case ActionTypes.RemoveHold:
                    {
                        _OfficialFile.Record.PartOfProcess = mIsprocess;
                        switch (this.mMode)
                        {
                            case WizardModes.Create:
                                {
                                    SetRecordSourceVisable(true);
                                    break;
                                }
                            case WizardModes.Condition:
                                {
                                    SetRecordSourceVisable(false);
                                    break;
                                }
                        }
                        if (_OfficialFile.Record.PartOfProcess)
                        {
                            this.pageRecordsManagementRecordsConnectionPage.TitleBarContent = GetResString("pageRecordsManagementRecordsConnection_RemoveHold_Process_Page_TitleBarContent");

                            this.pageRecordsManagementRecordsConnectionPage.InfoBarContent = GetResString("pageRecordsManagementRecordsConnection_RemoveHold_Process_Page_InfoBarContent");
                            cboDocumentSource.SelectedIndex = 1;
                            SetProcessFieldVisable(true);
                        }
                        else
                        {
                            this.pageRecordsManagementRecordsConnectionPage.TitleBarContent = GetResString("pageRecordsManagementRecordsConnection_RemoveHold_Record_Page_TitleBarContent");
                            this.pageRecordsManagementRecordsConnectionPage.InfoBarContent = GetResString("pageRecordsManagementRecordsConnection_RemoveHold_Record_Page_InfoBarContent");
                            cboDocumentSource.SelectedIndex = 0;
                            SetRecordCenterVisable(true);
                            SetListVisable(true);
                            SetFolderVisable(true);
                            SetRecordVisable(true);
                        }
                        btnGetProcessField.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    }

                // Sending content shows the site, process check box and process field rows.
                case ActionTypes.SendContent:
                    {
                        SetRecordCenterVisable(true);
                        SetCheckBoxVisable(true);

                        SetProcessFieldVisable(true);

                        // In Create mode the alias, site and default check rows are collapsed
                        // again. In Condition mode they are shown. Calls made later override the
                        // SetRecordCenterVisable(true) above.
                        switch (this.mMode)
                        {
                            case WizardModes.Create:
                                {
                                    SetAliasVisable(false);
                                    SetRecordCenterVisable(false);
                                    SetCheckDefVisable(false);
                                    break;
                                }
                            case WizardModes.Condition:
                                {
                                    SetAliasVisable(true);
                                    SetRecordCenterVisable(true);
                                    SetCheckDefVisable(true);
                                    break;
                                }
                        }

                        // Raises Checked or Unchecked. During LoadData the handlers return on
                        // _isLoading; from a combo change they write the same value back.
                        chkUseDefaultRecordsCenter.IsChecked = _OfficialFile.UseDefaultRecordsCenter;

                        // With the default records center, the URL, library, folder and record
                        // controls are disabled, which also makes them not required.
                        if (_OfficialFile.UseDefaultRecordsCenter)
                        {
                            SetRecordCenterIsEnable(false);
                            SetListIsEnable(false);
                            SetFolderIsEnable(false);
                            SetRecordIsEnable(false);
                        }

                        // The check box reflects the stored record source, and the process field
                        // is enabled only when that source is a process field.
                        chkProcessField.IsChecked = _OfficialFile.Record.PartOfProcess;

                        if (_OfficialFile.Record.PartOfProcess)
                        {
                            this.pageRecordsManagementRecordsConnectionPage.TitleBarContent = GetResString("pageRecordsManagementRecordsConnection_Send_Process_Page_TitleBarContent");
                            this.pageRecordsManagementRecordsConnectionPage.InfoBarContent = GetResString("pageRecordsManagementRecordsConnection_Send_Process_Page_InfoBarContent");
                            SetProcessFieldIsEnable(true);
                        }
                        else
                        {
                            this.pageRecordsManagementRecordsConnectionPage.TitleBarContent = GetResString("pageRecordsManagementRecordsConnection_Send_Record_Page_TitleBarContent");
                            this.pageRecordsManagementRecordsConnectionPage.InfoBarContent = GetResString("pageRecordsManagementRecordsConnection_Send_Record_Page_InfoBarContent");
                            SetProcessFieldIsEnable(false);
                        }
                        break;
                    }
            }

            // The URL box is replaced only when the stored record has a site URL. Otherwise it
            // keeps the field it already holds.
            if (_OfficialFile.Record.SiteURL.Parts.Count > 0)
            {
                // Hold actions load the URL and the result field from the hold object rather than
                // from the record.
                if (this.mEventProperties.Action == ActionTypes.CreateHold || this.mEventProperties.Action == ActionTypes.PlaceHold)
                {
                    k2txtRecordsCenterURL.K2Field = _OfficialHold.SiteURL;
                    k2txtResultField.K2Field = _OfficialHold.Result;
                }
                else
                {
                    k2txtRecordsCenterURL.K2Field = _OfficialFile.Record.SiteURL;
                }
            }
            // Refreshes the design-time link after the URL field may have changed.
            SetDesignTimeEditValue();
            // The remaining boxes are always loaded from the settings objects, even for rows that
            // are collapsed for this action.
            k2txtRecordsCenterLibrary.K2Field = _OfficialFile.Record.Library;
            k2txtFolderName.K2Field = _OfficialFile.Record.Folder;
            k2txtRecordName.K2Field = _OfficialFile.Record.Name;
            k2txtHoldName.K2Field = _OfficialHold.Name;
            k2txtAliases.K2Field = _OfficialFile.Record.Aliases;
            k2txtProcessField.K2Field = _OfficialFile.Record.PartOfProcessField;


            // A help topic is set per action. RemoveHold has no assignment here, so the page keeps
            // its previous index.
            if (this.mEventProperties.Action == ActionTypes.SendContent)
                base.PageHelpIndex = "17004";
            if (this.mEventProperties.Action == ActionTypes.MoveFilesToRecordCenterByProcessInstanceID)
                base.PageHelpIndex = "17008";
            if (this.mEventProperties.Action == ActionTypes.MoveFilesToRecordCenterByProcessInstanceID)
                base.PageHelpIndex = "17012";
            if (this.mEventProperties.Action == ActionTypes.CreateHold)
                base.PageHelpIndex = "17014";
            if (this.mEventProperties.Action == ActionTypes.PlaceHold)
                base.PageHelpIndex = "17017";
            if (this.mEventProperties.Action == ActionTypes.DeleteOfficialFilesByProcessInstanceID)
                base.PageHelpIndex = "17006";
        }

        /// <summary>
        /// Sets every optional row pair to height 0, so that each action case starts from an empty
        /// layout.
        /// </summary>
        private void HideControls()
        {
            SetRecordSourceVisable(false);
            SetCheckDefVisable(false);
            SetCheckBoxVisable(false);

            SetRecordCenterVisable(false);
            SetListVisable(false);
            SetFolderVisable(false);
            SetRecordVisable(false);
            SetAliasVisable(false);

            SetHoldNameVisable(false);
            SetCheckBoxVisable(false);
            SetProcessFieldVisable(false);
            SetResultsFieldVisable(false);

        }

        /// <summary>
        /// Re-enables every control and restores IsRequired where the setter ties it to enabled,
        /// undoing any disabling left over from an earlier configuration.
        /// </summary>
        private void EnableControls()
        {
            SetRecordSourceIsEnable(true);
            SetCheckBoxIsEnable(true);
            SetRecordCenterIsEnable(true);
            SetListIsEnable(true);
            SetFolderIsEnable(true);
            SetRecordIsEnable(true);
            SetAliasIsEnable(true);

            SetHoldNameIsEnable(true);
            SetCheckBoxIsEnable(true);
            SetProcessFieldIsEnable(true);
            SetResultFieldIsEnable(true);
        }

        private void SetRecordSourceVisable(bool isVisable)
        {
            if (isVisable)
            {
                grdMain.RowDefinitions[0].Height = GridLength(0);
            }
            else
            {
                grdMain.RowDefinitions[0].Height = GridLength(0);
            }
        }

        /// <summary>
        /// Rows 1 and 2 hold the default records center check box: a 5 px spacer and an 18 px row
        /// when shown.
        /// </summary>
        private void SetCheckDefVisable(bool isVisable)
        {
            if (isVisable)
            {
                grdMain.RowDefinitions[1].Height = GridLength(rowHeight6);
                grdMain.RowDefinitions[2].Height = GridLength(rowHeight18);
            }
            else
            {
                grdMain.RowDefinitions[1].Height = GridLength(0);
                grdMain.RowDefinitions[2].Height = GridLength(0);
            }
        }

        /// <summary>
        /// Rows 3 and 4 hold the records-center URL: a 5 px spacer and a 35 px row when shown.
        /// </summary>
        private void SetRecordCenterVisable(bool isVisable)
        {
            if (isVisable)
            {
                grdMain.RowDefinitions[3].Height = GridLength(rowHeight6); 
                grdMain.RowDefinitions[4].Height = GridLength(rowHeight65);      
            }
            else
            {
                grdMain.RowDefinitions[3].Height = GridLength(0); 
                grdMain.RowDefinitions[4].Height = GridLength(0);      
            }           
        }

        /// <summary>
        /// Rows 5 and 6 hold the library: a 5 px spacer and a 25 px row. The same spacer and
        /// content pattern repeats for the row pairs below.
        /// </summary>
        private void SetListVisable(bool isVisable)
        {
            if (isVisable)
            {
                grdMain.RowDefinitions[5].Height = GridLength(rowHeight6);
                grdMain.RowDefinitions[6].Height = GridLength(rowHeight25); 
            }
            else
            {
                grdMain.RowDefinitions[5].Height = GridLength(0);
                grdMain.RowDefinitions[6].Height = GridLength(0); 
            }
        }

        /// <summary>
        /// Rows 7 and 8 hold the folder box and its context button.
        /// </summary>
        private void SetFolderVisable(bool isVisable)
        {
            if (isVisable)
            {
                grdMain.RowDefinitions[7].Height = GridLength(rowHeight6);
                grdMain.RowDefinitions[8].Height = GridLength(rowHeight25);
            }
            else
            {
                grdMain.RowDefinitions[7].Height = GridLength(0);
                grdMain.RowDefinitions[8].Height = GridLength(0);
            }
        }

        /// <summary>
        /// Rows 9 and 10 hold the record name box and its context button.
        /// </summary>
        private void SetRecordVisable(bool visable)
        {
            if (visable)
            {
                grdMain.RowDefinitions[9].Height = GridLength(rowHeight6);
                grdMain.RowDefinitions[10].Height = GridLength(rowHeight25);
            }
            else
            {
                grdMain.RowDefinitions[9].Height = GridLength(0);
                grdMain.RowDefinitions[10].Height = GridLength(0);
            }
        }

        /// <summary>
        /// Rows 11 and 12 hold the aliases box and its context button.
        /// </summary>
        private void SetAliasVisable(bool visable)
        {
            if (visable)
            {
                grdMain.RowDefinitions[11].Height = GridLength(rowHeight6);
                grdMain.RowDefinitions[12].Height = GridLength(rowHeight25);
            }
            else
            {
                grdMain.RowDefinitions[11].Height = GridLength(0);
                grdMain.RowDefinitions[12].Height = GridLength(0);
            }
        }

        /// <summary>
        /// Rows 13 and 14 hold the hold name box and its context button.
        /// </summary>
        private void SetHoldNameVisable(bool visable)
        {
            if (visable)
            {
                grdMain.RowDefinitions[13].Height = GridLength(rowHeight6);
                grdMain.RowDefinitions[14].Height = GridLength(rowHeight25);
            }
            else
            {
                grdMain.RowDefinitions[13].Height = GridLength(0);
                grdMain.RowDefinitions[14].Height = GridLength(0);
            }
        }

        /// <summary>
        /// Rows 15 and 16 hold the process field check box: a 5 px spacer and an 18 px row.
        /// </summary>
        private void SetCheckBoxVisable(bool visable)
        {
            if (visable)
            {
                grdMain.RowDefinitions[15].Height = GridLength(rowHeight6);
                grdMain.RowDefinitions[16].Height = GridLength(rowHeight18);
            }
            else
            {
                grdMain.RowDefinitions[15].Height = GridLength(0);
                grdMain.RowDefinitions[16].Height = GridLength(0);
            }
        }

        /// <summary>
        /// Rows 17 and 18 hold the process field; row 18 is addressed through the rowHeight18
        /// constant.
        /// </summary>
        private void SetProcessFieldVisable(bool visable)
        {
            // The button is made visible even when the rows are collapsed, so callers that want it
            // hidden must set its visibility after this call.
            btnGetProcessField.Visibility = System.Windows.Visibility.Visible;
            if (visable)
            {
                grdMain.RowDefinitions[17].Height = GridLength(rowHeight6);
                grdMain.RowDefinitions[rowHeight18].Height = GridLength(rowHeight25);
            }
            else
            {
                grdMain.RowDefinitions[17].Height = GridLength(0);
                grdMain.RowDefinitions[rowHeight18].Height = GridLength(0);
            }
        }

        /// <summary>
        /// Rows 19 and 20 hold the result field box and its context button.
        /// </summary>
        private void SetResultsFieldVisable(bool visable)
        {
            if (visable)
            {
                grdMain.RowDefinitions[19].Height = GridLength(rowHeight6);
                grdMain.RowDefinitions[20].Height = GridLength(rowHeight25);
            }
            else
            {
                grdMain.RowDefinitions[19].Height = GridLength(0);
                grdMain.RowDefinitions[20].Height = GridLength(0);
            }
        }

        /// <summary>
        /// Only the combo itself is toggled; its row height is set by SetRecordSourceVisable.
        /// </summary>
        private void SetRecordSourceIsEnable(bool IsEnable)
        {
            cboDocumentSource.IsEnabled = IsEnable;
        }

        private void SetCheckDefIsEnable(bool IsEnable)
        {

        }

        /// <summary>
        /// Disabling the URL also drops its required flag and disables the test button, which is
        /// how the default records center choice turns off URL entry.
        /// </summary>
        private void SetRecordCenterIsEnable(bool IsEnable)
        {
            k2txtRecordsCenterURL.IsEnabled = IsEnable;
            // IsRequired follows IsEnabled, so a disabled box is never marked as required.
            k2txtRecordsCenterURL.IsRequired = IsEnable;
            _btnRecordsCenterURL.IsEnabled = IsEnable; 
            btnTestSiteURL.IsEnabled = IsEnable;
        }

        /// <summary>
        /// The library follows the same rule: required only while enabled.
        /// </summary>
        private void SetListIsEnable(bool IsEnable)
        {
            k2txtRecordsCenterLibrary.IsEnabled = IsEnable;
            k2txtRecordsCenterLibrary.IsRequired = IsEnable;
            _btnContextRecordsCenterLibrary.IsEnabled = IsEnable;            
        }

        /// <summary>
        /// The folder is never marked required, enabled or not.
        /// </summary>
        private void SetFolderIsEnable(bool IsEnable)
        {
            k2txtFolderName.IsEnabled = IsEnable;
            _btnContextFolderName.IsEnabled = IsEnable;
        }

        /// <summary>
        /// The record name is required only while enabled; IsValidFilename also skips a disabled
        /// box.
        /// </summary>
        private void SetRecordIsEnable(bool IsEnable)
        {
            k2txtRecordName.IsEnabled = IsEnable;
            k2txtRecordName.IsRequired = IsEnable;
            _btnContextRecordName.IsEnabled = IsEnable;
        }

        /// <summary>
        /// Aliases are optional, so only enabled state changes.
        /// </summary>
        private void SetAliasIsEnable(bool IsEnable)
        {
            k2txtAliases.IsEnabled = IsEnable;
            _btnContextAliases.IsEnabled = IsEnable;
        }

        /// <summary>
        /// The hold name is required only while enabled.
        /// </summary>
        private void SetHoldNameIsEnable(bool IsEnable)
        {
            k2txtHoldName.IsEnabled = IsEnable;
            k2txtHoldName.IsRequired = IsEnable;
            _btnContextHoldName.IsEnabled = IsEnable;
        }

        /// <summary>
        /// Toggles the process field check box only, not the process field box.
        /// </summary>
        private void SetCheckBoxIsEnable(bool IsEnable)
        {
            chkProcessField.IsEnabled = IsEnable;
        }

        /// <summary>
        /// Also toggles btnGetProcessField, so new process fields can be created only while the
        /// process field is enabled.
        /// </summary>
        private void SetProcessFieldIsEnable(bool IsEnable)
        {
            k2txtProcessField.IsEnabled = IsEnable;
            k2txtProcessField.IsRequired = IsEnable;
            _btnContextProcessField.IsEnabled = IsEnable;
            btnGetProcessField.IsEnabled = IsEnable;
        }

        /// <summary>
        /// The result field has no required flag to toggle.
        /// </summary>
        private void SetResultFieldIsEnable(bool IsEnable)
        {
            k2txtResultField.IsEnabled = IsEnable;
            _btnContextResultField.IsEnabled = IsEnable;
        }

        #endregion

        #region Validation

        #region Site URL

        private bool IsValidSite(bool isRequired, bool CheckEmpty)
        {
            // With CheckEmpty, an empty URL fails at once unless the default records center is
            // used; no server call is made then.
            if (CheckEmpty)
            {
                if (!chkUseDefaultRecordsCenter.IsChecked.Value && k2txtRecordsCenterURL.K2Field.Parts.Count == 0)
                {
                    ShowK2Error(k2txtRecordsCenterURL, Resource.errorNoFieldValueSupplied);
                    return false;
                }
            }

            // When the URL box is empty, a new K2TextBox is used whose field holds only the
            // Resource.lblDemoSite value, so the evaluation always receives a non-empty field.
            K2TextBox validationTextBox = new K2TextBox();
            if (k2txtRecordsCenterURL.K2Field.Parts.Count != 0)
            {
                validationTextBox = k2txtRecordsCenterURL;
            }
            else
            {
                K2Field testField = new K2Field(mRecordsManagementEvent);
                testField.Parts.Add(new SourceCode.Workflow.Design.ValueTypePart(Resource.lblDemoSite));
                validationTextBox.K2Field = testField;
            }
            // The evaluated box gets the wizard's context service, as LoadData does for the page
            // boxes.
            validationTextBox.AddContextService(mPropertyWizard);

            using (SharePointValidation Validation = new SharePointValidation(mHost, mRecordsManagementEvent.EventItem, mCredentialCache))
            {
                // The evaluator may prompt the user and fills DesignTimeRecordsURL by ref. A
                // Cancel result means failure, and its ErrorMessage is shown on the real URL box,
                // even when the temporary box was evaluated.
                if (Validation.EvaluateDesignTimeSharePointSite(validationTextBox, ref DesignTimeRecordsURL, isRequired).Equals(ModalWindowButtonTypes.Cancel))
                {
                    ShowK2Error(k2txtRecordsCenterURL, Validation.ErrorMessage);
                    return false;
                }
                // On success the design-time link is refreshed, which also stores the filled
                // design-time URL in the definition.
                SetDesignTimeEditValue();
            }

            return true;
        }

        /// <summary>
        /// Same box choice as IsValidSite but with records-center evaluation; there is no empty
        /// check, so the default records center setting is not consulted here.
        /// </summary>
        private bool IsValidRecordsCenter(bool isRequired)
        {
            K2TextBox validationTextBox = new K2TextBox();
            if (k2txtRecordsCenterURL.K2Field.Parts.Count != 0)
            {
                validationTextBox = k2txtRecordsCenterURL;
            }
            else
            {
                K2Field testField = new K2Field(mRecordsManagementEvent);
                testField.Parts.Add(new SourceCode.Workflow.Design.ValueTypePart(Resource.lblDemoSite));
                validationTextBox.K2Field = testField;
            }
            validationTextBox.AddContextService(mPropertyWizard);

            using (SharePointValidation Validation = new SharePointValidation(mHost, mRecordsManagementEvent.EventItem, mCredentialCache))
            {
                // The literal "OFFILE" is passed as the evaluator's last argument.
                ModalWindowButtonTypes rtnResult = Validation.EvaluateDesignTimeRecordCenterSite(validationTextBox, ref DesignTimeRecordsURL, isRequired, "OFFILE");
                // Both Cancel and No count as failure here, whereas IsValidSite only treats Cancel
                // as failure.
                if (rtnResult.Equals(ModalWindowButtonTypes.Cancel) || rtnResult.Equals(ModalWindowButtonTypes.No))
                {
                    ShowK2Error(k2txtRecordsCenterURL, Validation.ErrorMessage);
                    return false;
                }
                SetDesignTimeEditValue();
            }
            return true;
        }
        #endregion
        #region List
        /// <summary>
        /// An empty library fails before any server call. If the server check throws, the method
        /// still returns true.
        /// </summary>
        private bool IsValidList(bool isRequired)
        {
            if (k2txtRecordsCenterLibrary.K2Field.Parts.Count == 0)
            {
                ShowK2Error(k2txtRecordsCenterLibrary, Resource.errorNoFieldValueSupplied);
                return false;
            }

            try
            {
                using (SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation Validation = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(mHost, mRecordsManagementEvent.EventItem, mCredentialCache))
                {
                    // Site and library are evaluated together against all list types, filling both
                    // design-time fields by ref.
                    if (Validation.EvaluateDesignTimeSharePointList(k2txtRecordsCenterURL, ref  DesignTimeRecordsURL, k2txtRecordsCenterLibrary, ref DesignTimeSiteList, isRequired, BrowserType.AllLists).Equals(ModalWindowButtonTypes.Cancel))
                    {
                        // Collected errors are routed by type: site errors to the URL box, list
                        // errors to the library box. When there are none, the validator's own
                        // message goes on the library box.
                        if (!_evalErrorArray.Count.Equals(0))
                        {
                            foreach (SharePointValidation.SharePointEvaluationError item in _evalErrorArray)
                            {
                                switch (item.SharePointErrorType)
                                {
                                    case SharePointValidation.eSharePointErrorType.SharePointSite:
                                        {
                                            ShowK2Error(k2txtRecordsCenterURL, item.ErrorMessage);
                                            break;
                                        }
                                    case SharePointValidation.eSharePointErrorType.SharePointList:
                                        {
                                            ShowK2Error(k2txtRecordsCenterLibrary, item.ErrorMessage);
                                            break;
                                        }
                                }
                            }
                        }
                        else
                        {
                            ShowK2Error(k2txtRecordsCenterLibrary, Validation.ErrorMessage);
                        }
                        return false;
                    }
                    else
                    {
                        // On success the link is refreshed and the filled design-time fields are
                        // stored in the definition.
                        SetDesignTimeEditValue();
                    }
                }
            }
            catch { } 
            return true;
        }
        #endregion

        #region Filename
        private bool IsValidFilename()
        {
            // A disabled record name box, as with the default records center, passes without any
            // check.
            if (k2txtRecordName.IsEnabled)
            {
                //Validation FileName or Path
                if (k2txtRecordName.IsEmpty)
                {
                    // An empty name is reported with the required-field message before the syntax
                    // check runs.
                    ShowK2Error(k2txtRecordName, Resource.errorNoFieldValueSupplied);
                    return false;
                }

                // IsFileName checks the field's file name or path and returns its reason through
                // the out parameter.
                if (!StandardValidation.IsFileName(k2txtRecordName.K2Field, out _errorMessage))
                {
                    ShowK2Error(k2txtRecordName, _errorMessage);
                    return false;
                }
            }
            return true;
        }

        #endregion
        #endregion

        #region Private Global Functions
        private void GetSPSDetails(BrowserType ReturnType, K2TextBox ResultField)
        {
            DialogWindow dialogWindow = null;
            // The wait cursor is reset in the finally block on every path.
            this.mHost.ChangeMouseCursorToWaiting();

            try
            {
                dialogWindow = new DialogWindow(mHost);

                dialogWindow.Type = ReturnType;
                // GetSiteUrl resolves the site and, under RecordsManagementWizard, also stores it
                // in the definition.
                dialogWindow.SiteURL = GetSiteUrl();
                dialogWindow.CredentialCache = mCredentialCache;
                dialogWindow.ResultField = ResultField;
                dialogWindow.ViewHidden = false;

                // Folders and content types are browsed under the top-level library segment. Every
                // other type, including document libraries, is set to return the selected object,
                // include objects and use "Holds" as its parent.
                if (ReturnType.Equals(BrowserType.ContentTypes) || ReturnType.Equals(BrowserType.Folders))
                {
                    dialogWindow.ParentValue = GetMainDocLib();
                }
                else
                {
                    dialogWindow.ReturnSelectedObject = true;
                    dialogWindow.IncludeObjects = true;
                    dialogWindow.ParentValue = "Holds";
                }

                // The cancel handler sets _browserDialogCanceled, which is reset just before the
                // dialog opens, so the flag only reflects this dialog.
                dialogWindow.CancelClicked += new EventHandler(_browserDialog_CancelClicked);
                _browserDialogCanceled = false;
                dialogWindow.ShowDialog();
            }
            catch (Exception e)
            {
                // Errors are shown on the box the result was meant for.
                ShowK2Error(ResultField, e.Message);
            }
            finally
            {
                // The dialog may be null when its constructor threw, so it is disposed only if it
                // exists.
                if (dialogWindow != null)
                    dialogWindow.Dispose();
                this.mHost.ResetMouseCursor();
            }
        }

        private K2Field GetDocLib()
        {
            using (SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation Validation = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(mHost, this.mRecordsManagementEvent.EventItem, this.mCredentialCache))
            {
                // The library is resolved against the design-time list filled by earlier list
                // validation.
                return Validation.GetSharePointList(k2txtRecordsCenterLibrary.K2Field, DesignTimeSiteList);
            }

        }

        private string GetMainDocLib()
        {
            K2Field library = GetDocLib();
            // Only the first path segment is kept: a library value of "Documents/Sub" gives
            // "Documents", and a value without a slash is returned as it is.
            if (GetDocLib().DesignTimeValue.Contains("/"))
            {
                return library.DesignTimeValue.Split('/')[0];
            }
            else
            {
                return library.DesignTimeValue;
            }
        }

        /// <summary>
        /// Resolves the site and stores a clone in the wizard definition. Without
        /// RecordsManagementWizard the definition is null, so the site is only returned.
        /// </summary>
        private K2Field GetSiteUrl()
        {
            using (SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation Validation = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(mHost, this.mRecordsManagementEvent.EventItem, this.mCredentialCache))
            {
                K2Field site = Validation.GetSharePointSite(k2txtRecordsCenterURL.K2Field, DesignTimeRecordsURL).Clone();
                if (RecordsManagementWizardDefinition == null)
                    return site;
                RecordsManagementWizardDefinition.DesignTimeRecordsURL = site;
            }
            // The returned field is the one just stored in the definition.
            return RecordsManagementWizardDefinition.DesignTimeRecordsURL;
        }
        #endregion

        #region Send Content
        private bool IsDuplicated()
        {
            int NoOfDuplicateCounter;
            bool isDupplicate;
            try
            {
                // While editing, the entry is never reported as a duplicate.
                if (_isEditing)
                    return false;
                NoOfDuplicateCounter = 0;
                isDupplicate = false;

                // Entries are matched by document name for list documents, and by the process
                // field for process documents. The branch is chosen by
                // _OfficialFile.Document.PartOfProcess.
                if (!_OfficialFile.Document.PartOfProcess)
                {
                    //For through the stored lstToSend, to check is there any duplicate site and filename in the list.
                    foreach (SPOfficialFiles item in mEventProperties.DocumentsToSendFromSharePoint)
                    {
                        // Reset for each list item; it records whether this item matches by either
                        // rule.
                        isDupplicate = false;
                        //To match through the list for finding if there is a script task - Record Center option.
                        if (chkUseDefaultRecordsCenter.IsChecked.Value && StandardValidation.IsMatchingK2Fields(item.Document.Name, _OfficialFile.Document.Name))
                        {
                            // First rule: the default records center is checked, the names match,
                            // and the item also uses the default records center.
                            if (item.UseDefaultRecordsCenter.Equals(chkUseDefaultRecordsCenter.IsChecked.Value))
                            {
                                // In Condition mode one match is enough. In Create mode matches
                                // are counted instead.
                                if (this.mMode == WizardModes.Condition)
                                    return true;
                                else
                                    isDupplicate = true;
                            }
                        }

                        // Second rule: the names match and the item's record site equals the URL
                        // box's field.
                        if (StandardValidation.IsMatchingK2Fields(item.Document.Name, _OfficialFile.Document.Name) && StandardValidation.IsMatchingK2Fields(item.Record.SiteURL, k2txtRecordsCenterURL.K2Field))
                        {          
                            if (this.mMode == WizardModes.Condition)
                                return true;
                            else
                                isDupplicate = true;
                        }

                        //to start the counter to get how many duplicate field found.
                        if (isDupplicate)
                        {
                            // A match needs a count of 2 in Create mode. For example, two list
                            // entries with the same name and site as this page give counts 1 and
                            // 2, and the method returns true; a single matching entry gives 1 and
                            // returns false.
                            NoOfDuplicateCounter++;
                            //if counter found more than 1 duplicate field, return true else 
                            if (NoOfDuplicateCounter >= 2)
                                return true;
                        }
                    }
                }               
                else
                {
                    //For through the stored lstToSend, to check is there any duplicate site and filename in the list.
                    foreach (SPOfficialFiles item in mEventProperties.DocumentsToSendFromSharePoint)
                    {
                        // The process-field branch applies the same two rules, comparing
                        // PartOfProcessField instead of the document name.
                        isDupplicate = false;
                        if (chkUseDefaultRecordsCenter.IsChecked.Value && StandardValidation.IsMatchingK2Fields(item.Document.PartOfProcessField, _OfficialFile.Document.PartOfProcessField))
                        {
                            //to match through the list for finding if there is a script task - Record Center option.
                            if (item.UseDefaultRecordsCenter.Equals(chkUseDefaultRecordsCenter.IsChecked.Value))
                            {
                                if (this.mMode == WizardModes.Condition)
                                    return true;
                                else
                                    isDupplicate = true;
                            }
                        }

                        if (StandardValidation.IsMatchingK2Fields(item.Document.PartOfProcessField, _OfficialFile.Document.PartOfProcessField) && StandardValidation.IsMatchingK2Fields(item.Record.SiteURL, k2txtRecordsCenterURL.K2Field))
                        {
                            //to match through the list for finding if there is a script task - Record Center option.
                            if (this.mMode == WizardModes.Condition)
                                return true;
                            else
                                isDupplicate = true;

                        }
                    
                        //to start the counter to get how many duplicate field found.
                        if (isDupplicate)
                        {
                            // Same count rule as the list branch: the second match found returns
                            // true.
                            NoOfDuplicateCounter++;
                            //if counter found more than 1 duplicate field, return true else 
                            if (NoOfDuplicateCounter >= 2)
                                return true;
                        }
                    }
                }

                // No qualifying match in the list. Exceptions during the scan also return false.
                return false;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region PropertyBag Object

        /// <summary>
        /// The event settings come from whichever wizard hosts the page; the setter writes to both,
        /// but at most one of them is non-null.
        /// </summary>
        public PropertyBag mEventProperties
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                    return this.RecordsManagementWizard.EventProperties;
                if (this.RecordsManagementPropertyWizard != null)
                    return this.RecordsManagementPropertyWizard.EventProperties;
                return null;
            }
            set
            {
                if (this.RecordsManagementWizard != null)
                    this.RecordsManagementWizard.EventProperties = value;
                if (this.RecordsManagementPropertyWizard != null)
                    this.RecordsManagementPropertyWizard.EventProperties = value;
            }
        }

        /// <summary>
        /// Null when neither wizard type hosts the page; the SharePoint helpers receive that value
        /// as it is.
        /// </summary>
        public CredentialCache mCredentialCache
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                    return this.RecordsManagementWizard.CredentialCache;
                if (this.RecordsManagementPropertyWizard != null)
                    return this.RecordsManagementPropertyWizard.CredentialCache;
                return null;
            }
        }

        /// <summary>
        /// Returns the hosting wizard as a PropertyWizard, for context services and the connection
        /// test.
        /// </summary>
        public PropertyWizard mPropertyWizard
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                    return this.RecordsManagementWizard;
                if (this.RecordsManagementPropertyWizard != null)
                    return this.RecordsManagementPropertyWizard;
                return null;
            }
        }

        /// <summary>
        /// The event that the text box fields and the validators are bound to; null without a
        /// records management wizard.
        /// </summary>
        public RecordsManagementEvent mRecordsManagementEvent
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                    return this.RecordsManagementWizard.RecordsManagementEvent;
                if (this.RecordsManagementPropertyWizard != null)
                    return this.RecordsManagementPropertyWizard.RecordsManagementEvent;
                return null;
            }
            set
            {
                if (this.RecordsManagementWizard != null)
                    this.RecordsManagementWizard.RecordsManagementEvent = value;
                if (this.RecordsManagementPropertyWizard != null)
                    this.RecordsManagementPropertyWizard.RecordsManagementEvent = value;
            }
        }

        public WizardModes mMode
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                    return this.RecordsManagementWizard.WizardMode;
                if (this.RecordsManagementPropertyWizard != null)
                    return this.RecordsManagementPropertyWizard.WizardMode;
                // Without either wizard, the mode defaults to Create.
                return WizardModes.Create;
            }
        }

        /// <summary>
        /// Drives PartOfProcess for every action other than SendContent, in both ConfigurePageView
        /// and SaveData.
        /// </summary>
        public bool mIsprocess
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                    return this.RecordsManagementWizard.IsProcessField;
                if (this.RecordsManagementPropertyWizard != null)
                    return this.RecordsManagementPropertyWizard.IsProcessField;
                return false;
            }
            set
            {
                if (this.RecordsManagementWizard != null)
                    this.RecordsManagementWizard.IsProcessField = value;
                if (this.RecordsManagementPropertyWizard != null)
                    this.RecordsManagementPropertyWizard.IsProcessField = value;
            }
        }

        public IWizardHostService mHost
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                {
                    // When the records management wizard has no host of its own, the base Wizard's
                    // host is used instead.
                    if (this.RecordsManagementWizard.Host != null)
                        return this.RecordsManagementWizard.Host;
                    else
                        return this.Wizard.Host;
                }
                if (this.RecordsManagementPropertyWizard != null)
                    return this.RecordsManagementPropertyWizard.Host;
                return null;
            }
        }

        /// <summary>
        /// Forwards to the hosting wizard's ToggleCorrectPages; SaveData calls it after storing the
        /// settings.
        /// </summary>
        private void mTogglePages()
        {
            if (this.RecordsManagementWizard != null)
                this.RecordsManagementWizard.ToggleCorrectPages();
            if (this.RecordsManagementPropertyWizard != null)
                this.RecordsManagementPropertyWizard.ToggleCorrectPages();
        }
        #endregion
    }
}
