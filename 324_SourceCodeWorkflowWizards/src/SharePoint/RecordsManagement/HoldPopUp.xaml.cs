/*
 * A wizard page for editing one records hold, using the site of an official-file record: the
 * constructor receives the hold and the official file, and OnInitialized loads resources and adds
 * context-browser buttons to the grid. OnActivate calls LoadData, which attaches context services,
 * collapses grid rows 3 and 4, and puts clones of the hold's name and description and the record's
 * site into the text boxes. The Get Hold button first runs IsValidSite, which may switch to a demo
 * site and stores the resolved records URL on the wizard definition, then opens a SharePoint
 * browser of holds bound to the hold-name box. OnValidate requires a hold name, numeric when it
 * has a design-time value, and OnDeactivate clones the name and description back onto the hold.
 * The credential and host properties read from whichever wizard type the page's data object is.
 */
#region Using Directives


using System.Net;
using System.Windows;
using System.Windows.Controls;

using SourceCode.Framework;
using SourceCode.Workflow.Wizards.Validation;
using System;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SharePoint.RecordsManagement;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.RecordsManagement;
using SourceCode.Workflow.SharePoint.Common;

#endregion // using

namespace SourceCode.Workflow.Wizards.SharePoint.RecordsManagement
{
    /// <summary>
    /// Interaction logic for HoldPopUp.xaml
    /// </summary>
    public partial class HoldPopUp : WizardPage
    {
        #region Declarations

        /// <summary>
        /// Official file supplied by the caller; only its Record.SiteURL is read, to seed the site
        /// box and to resolve the site in ShowHoldListDialog.
        /// </summary>
        SPOfficialFiles _OfficialFile;
        /// <summary>
        /// The constructor replaces this initial instance with the caller's hold, and SaveData
        /// assigns the edited name and description onto that object, so the caller sees them
        /// through its own reference.
        /// </summary>
        SPRecordHold _OfficialHold = new SPRecordHold();
        /// <summary>
        /// Set while GetSPSDetails or ShowHoldListDialog shows a dialog and set back to null in
        /// their finally blocks; Dispose releases it if it is still set.
        /// </summary>
        DialogWindow _browserDialog;
        ResManager _resourceManager;
        String _errorMessage = "";
        /// <summary>
        /// Created in code, not in XAML; InitializeControls puts both buttons in grid column 4
        /// (rows 1 and 5) and makes them the context browser buttons of the name and comment boxes.
        /// </summary>
        System.Windows.Controls.Button _btnHold = new System.Windows.Controls.Button();
        System.Windows.Controls.Button _btnHoldComment = new System.Windows.Controls.Button();
        /// <summary>
        /// Working copy of the resolved records-center URL: replaced in OnInitialized by a field
        /// tied to the wizard, cleared when the record-center test fails, passed by ref to
        /// EvaluateDesignTimeSharePointSite and then cloned onto the definition.
        /// </summary>
        K2Field DesignTimeRecordsURL = new K2Field();

        #endregion

        #region Construction and Deconstruction

        /// <summary>
        /// Initializes a new instance of the <see cref="HoldPopUp"/> class.
        /// </summary>
        /// <param name="obj">The obj.</param>
        public HoldPopUp(PersistableContainerObject obj, SPRecordHold hold, SPOfficialFiles tempOfficialFile)
            : base(obj)
        {
            // Both references are stored before anything else runs; ConfigurePageView, reached
            // from OnActivate, reads them.
            _OfficialFile = tempOfficialFile;
            _OfficialHold = hold;
            this.InitializeComponent();
            this.PageHelpIndex = "17010";
            
        }
        #region private properties
        /// <summary>
        /// The wizard object.
        /// </summary>
        private RecordsManagementWizard RecordsManagementWizard { get { return this.DataObject as RecordsManagementWizard; } }
        /// <summary>
        /// Null unless the data object is a RecordsManagementPropertyWizard; mCredentialCache and
        /// mHost fall back to it when the RecordsManagementWizard cast yields null.
        /// </summary>
        private RecordsManagementPropertyWizard RecordsManagementPropertyWizard { get { return this.DataObject as RecordsManagementPropertyWizard; } }

        #endregion
        #endregion // Construction and Deconstruction

        #region WizardPage Overrides
        /// <summary>
        /// Activates this instance.
        /// </summary>
        protected override bool OnActivate()
        {
            // Runs on every entry, so the boxes are refilled from the hold and the context
            // services and window handles are in place before the user edits.
            this.LoadData();
            return base.OnActivate();
        }
        /// <summary>
        /// Raises the System.Windows.FrameworkElement.Initialized event. This method is 
        /// invoked whenever System.Windows.FrameworkElement.IsInitialized is set to true 
        /// internally.
        /// </summary>
        /// <param name="e">The System.Windows.RoutedEventArgs that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            // Reads the wizard and its ResourcePath through the RecordsManagementWizard cast, so
            // initialization needs a data object of that type.
            DesignTimeRecordsURL = new K2Field(RecordsManagementWizard);
            _resourceManager = new ResManager(RecordsManagementWizard.ResourcePath);
            _resourceManager.InitializeResources(this);
            // Buttons are added and the Get Hold click is hooked before base.OnInitialized raises
            // the Initialized event.
            this.InitializeControls();
            base.OnInitialized(e);
        }
        /// <summary>
        /// Inherited from IWizardPage, this allows you to handle the "leave" event of the page; that is, the event where the wizard user clicks the "next" button to go forward or the "back" button to go backward.
        /// </summary>
        /// <returns>
        /// True if data is okay and user is free to change pages, false if not &amp; user is not allowed to leave current page.
        /// </returns>
        protected override bool OnDeactivate()
        {
            // Always saves and always allows leaving; checking the input is left to OnValidate.
            this.SaveData();
            return true;
        }
        /// <summary>
        /// Inherited from IWizardPage, this allows you to handle the "leave" event of the page; that is, the event where the wizard user clicks the "next" button to go forward or the "back" button to go backward.
        /// </summary>
        /// <returns>
        /// True if data is okay and user is free to change pages, false if not &amp; user is not allowed to leave current page.
        /// </returns>
        protected override bool OnValidate()
        {
            // Clears an earlier error first so that a passing check leaves nothing shown.
            this.HideK2Error(k2txtHoldName);
            // A field with no parts fails with the no-value error.
            if (k2txtHoldName.K2Field.Parts.Count.Equals(0))
            {
                this.ShowK2Error(k2txtHoldName, Resource.errorNoFieldValueSupplied);
                return false;
            }
            // The number check applies only to a non-empty design-time value, so a field with
            // parts whose design-time value is empty passes.
            if (k2txtHoldName.DesignTimeValue != string.Empty)
            {
                if (!StandardValidation.IsNumber(k2txtHoldName.DesignTimeValue))
                {
                    this.ShowK2Error(k2txtHoldName, Resource.errorInvalidFormat);
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources for the <see cref="HoldPopUp"/> class.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed members are released only when disposing; the two fields after this block
            // are nulled in both cases.
            if (disposing)
            {
                if (_resourceManager != null)
                    _resourceManager.Dispose();
                if (DesignTimeRecordsURL != null)
                    DesignTimeRecordsURL.Dispose();
                // A dialog still set here is disposed and detached from the cancel handler before
                // the reference is dropped.
                if (_browserDialog != null)
                {
                    _browserDialog.Dispose();
                    _browserDialog.CancelClicked -= new EventHandler(_browserDialog_CancelClicked);
                    _browserDialog = null;
                }
                // Removes the click handler added in InitializeControls.
                btnGetHold.Click -= new RoutedEventHandler(btnGetHold_Click);
                btnGetHold = null;
                lblHoldComment = null;
                lblHoldName = null;
            }
            DesignTimeRecordsURL = null;
            _resourceManager = null;
            base.Dispose(disposing);
        }
        #endregion // RequiredItemsPage Overrides
        #region private Events
        private void btnGetHold_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The browser opens only when the site check returns true; passing true marks the site
            // as required for EvaluateDesignTimeSharePointSite.
            if (IsValidSite(true))
                GetSPSDetails(BrowserType.Holds, k2txtHoldName);
        }
        void _browserDialog_CancelClicked(object sender, EventArgs e)
        {
            
        }
        #endregion
        #region private methods
        /// <summary>
        /// Wraps a pixel height for grid rows; LoadData passes 0 to collapse rows.
        /// </summary>
        private System.Windows.GridLength GridLength(double val)
        {
            return new System.Windows.GridLength(val);
        }
        /// <summary>
        /// Reads from the resource manager created in OnInitialized, so it works only after
        /// initialization.
        /// </summary>
        private String GetResString(String field)
        {
            return _resourceManager.ResMngr.GetString(field);
        }
        #region private properties
        /// <summary>
        /// The wizard object.
        /// </summary>
        public RecordsManagementWizardDefinition RecordsManagementWizardDefinition { get { return (RecordsManagementWizardDefinition)this.RecordsManagementWizard.Definition; } }


        /// <summary>
        /// Shows Hold List Dialog.
        /// </summary>
        private void ShowHoldListDialog()
        {
            // Any exception is swallowed and the cursor is reset; unlike GetSPSDetails, the site
            // comes from the official file's record URL and the dialog is not told to return the
            // selected object.
            try
            {
                _browserDialog = new DialogWindow(RecordsManagementWizard.Host);
                _browserDialog.Type = BrowserType.Holds;
                using (SharePointValidation spValidation = new SharePointValidation(mHost, RecordsManagementPropertyWizard, mCredentialCache))
                {
                    // GetSharePointSite is given the record's site URL and the definition's stored
                    // design-time records URL.
                    _browserDialog.SiteURL = spValidation.GetSharePointSite(_OfficialFile.Record.SiteURL, RecordsManagementWizardDefinition.DesignTimeRecordsURL);
                }
                try
                {
                    _browserDialog.CredentialCache = this.RecordsManagementWizard.CredentialCache;
                    // k2txtHoldName is handed to the dialog as its result field; ShowDialog is
                    // modal.
                    _browserDialog.ResultField = k2txtHoldName;
                    _browserDialog.ViewHidden = false;
                    _browserDialog.ShowDialog();
                }
                finally
                {
                    _browserDialog.Dispose();
                    _browserDialog.CancelClicked -= new EventHandler(_browserDialog_CancelClicked);
                    _browserDialog = null;
                }
            }
            catch
            {
            }
            finally
            {
                // Runs whether the dialog succeeded or threw.
                RecordsManagementWizard.wizardHost.ResetMouseCursor();
            }
        }

        private void InitializeControls()
        {
            // The name box accepts typing, holds a single field and is marked required.
            k2txtHoldName.AllowUserInput = true;
            k2txtHoldName.SingleField = true;
            k2txtHoldName.IsRequired = true;
            // Places the button beside the name box; FindResource throws if the style key is
            // missing.
            System.Windows.Controls.Grid.SetColumn(_btnHold, 4);
            System.Windows.Controls.Grid.SetRow(_btnHold, 1);
            grdMain.Children.Add(_btnHold);
            _btnHold.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
            k2txtHoldName.ContextBrowserButton = _btnHold;
            // The XAML button btnGetHold, not _btnHold, starts the hold browser; Dispose removes
            // this handler.
            this.btnGetHold.Click += new System.Windows.RoutedEventHandler(this.btnGetHold_Click);

            // The comment box is multi-line plain text: no formatting, Return and Tab accepted,
            // fixed height 195, with its browse button top-aligned in row 5.
            k2txtHoldComment.EnableFormatting = false;
            k2txtHoldComment.AcceptsReturn = true;
            k2txtHoldComment.AcceptsTab = true;
            k2txtHoldComment.Height = 195;
            _btnHoldComment.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            System.Windows.Controls.Grid.SetColumn(_btnHoldComment, 4);
            System.Windows.Controls.Grid.SetRow(_btnHoldComment, 5);
            grdMain.Children.Add(_btnHoldComment);
            _btnHoldComment.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
            k2txtHoldComment.ContextBrowserButton = _btnHoldComment;
        }

        /// <summary>
        /// Configures the page view.
        /// </summary>
        public void ConfigurePageView()
        {
            // Clones keep edits in the boxes off the hold and the record until SaveData copies the
            // name and description back; the site is never written back.
            this.k2txtHoldName.K2Field = _OfficialHold.Name.Clone<K2Field>();
            this.k2txtHoldComment.K2Field = _OfficialHold.Description.Clone<K2Field>();
            this.k2txtSite.K2Field = _OfficialFile.Record.SiteURL.Clone<K2Field>();
        }
        /// <summary>
        /// Determine whether IsValidSite or not.
        /// </summary>
        private bool IsValidSite(bool isRequired)
        {
             // Any exception in the check makes the method return true, so the browser still
             // opens; only a Cancel from EvaluateDesignTimeSharePointSite returns false.
             try
            {
             
             K2TextBox ValidateSite = new K2TextBox();
            PropertyWizard rmPropertyWizard = RecordsManagementWizard;
             // When the site field is empty, get the default value from designer.
             if (k2txtSite.K2Field.Parts.Count != 0)
             {
                 ValidateSite = k2txtSite;
             }
             else
             {                 
                 K2Field DemoSite = new K2Field(RecordsManagementWizardDefinition);
                 DemoSite.Parts.Add(new ValueTypePart(SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources.Resource.lblDemoSite));
                 ValidateSite.K2Field = DemoSite;
                 k2txtSite = ValidateSite;
             }    
            // Tests the design-time value from GetSiteUrl, not the raw box, to see whether the
            // site is a record center.
            SourceCode.Workflow.SharePoint.Common.OfficialFiles tempOfficialfile = new SourceCode.Workflow.SharePoint.Common.OfficialFiles(GetSiteUrl().DesignTimeValue);
            try
            {
                // If the site is not a record center, or the test throws, validation switches to
                // the demo site and the cached records URL is emptied before being passed by ref.
                if (!tempOfficialfile.IsValidRecordCenter(mCredentialCache))
                {
                    K2Field DemoSite = new K2Field(RecordsManagementWizardDefinition);
                    DemoSite.Parts.Add(new ValueTypePart(SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources.Resource.lblDemoSite));
                    ValidateSite.K2Field = DemoSite;
                    DesignTimeRecordsURL.Parts.Clear();
                }
            }
            catch
            {
                K2Field DemoSite = new K2Field(RecordsManagementWizardDefinition);
                DemoSite.Parts.Add(new ValueTypePart(SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources.Resource.lblDemoSite));
                ValidateSite.K2Field = DemoSite;
                DesignTimeRecordsURL.Parts.Clear();                
            }


            if (rmPropertyWizard == null)
            {
                rmPropertyWizard = RecordsManagementWizard;
            }
             // Add Service
             Shared.AddContextService(ValidateSite, rmPropertyWizard);

             // Try connecting to the SharePoint site, to see if the connection succeeds
             using (SharePointValidation spValidation =  new SharePointValidation(mHost, RecordsManagementPropertyWizard, mCredentialCache))
             {
                 // DesignTimeRecordsURL is passed by ref and may be replaced; a Cancel result
                 // shows an error on the hold name and stops the browse.
                 if (spValidation.EvaluateDesignTimeSharePointSite(ValidateSite, ref DesignTimeRecordsURL, isRequired) == ModalWindowButtonTypes.Cancel)
                 {
                     this.ShowK2Error(k2txtHoldName, _errorMessage);
                     return false;
                 }
                 else
                 {
                     // Any other result clones the resolved URL onto the definition, where
                     // GetSiteUrl and ShowHoldListDialog read it.
                     RecordsManagementWizardDefinition.DesignTimeRecordsURL = DesignTimeRecordsURL.Clone<K2Field>();
                 }
             }

                return true;
            }
            catch (Exception)
            {
                return true;
            }
        }
        /// <summary>
        /// Retrieves the SPS details.
        /// </summary>
        /// <param name="ReturnType">Type of the return.</param>
        /// <param name="ResultField">The result field.</param>
        private void GetSPSDetails(BrowserType ReturnType, K2TextBox ResultField)
        {
            try
            {
                _browserDialog = new DialogWindow(RecordsManagementWizard.Host);
                // A waiting cursor is shown until the finally block resets it.
                RecordsManagementWizard.Host.ChangeMouseCursorToWaiting();

                try
                {
                    _browserDialog.Type = ReturnType;
                    _browserDialog.SiteURL = GetSiteUrl();
                    _browserDialog.CredentialCache = this.RecordsManagementWizard.CredentialCache;
                    _browserDialog.ResultField = ResultField;
                    _browserDialog.ViewHidden = false;
                    // The dialog returns the selected object from under the "Holds" parent into
                    // ResultField; the cancel handler is attached here and removed in finally.
                    _browserDialog.ReturnSelectedObject = true;
                    _browserDialog.IncludeObjects = true;
                    _browserDialog.ParentValue = "Holds";
                    _browserDialog.CancelClicked += new EventHandler(_browserDialog_CancelClicked);
                    _browserDialog.ShowDialog();
                }
                catch (Exception ex)
                {
                    // Errors while setting up or showing the dialog appear on the result field;
                    // errors from creating it are swallowed by the outer catch.
                    this.ShowK2Error(ResultField, ex.Message);
                }
                finally
                {
                    RecordsManagementWizard.Host.ResetMouseCursor();
                    // On every path the dialog is disposed and the field is cleared, so
                    // _browserDialog is null again after the method.
                    _browserDialog.Dispose();
                    _browserDialog.CancelClicked -= new EventHandler(_browserDialog_CancelClicked);
                    _browserDialog = null;
                }
            }
            catch (Exception )
            {
            }

        }
        /// <summary>
        /// Gets the doc lib.
        /// </summary>
        private K2Field GetDocLib()
        {
            using (SharePointValidation spValidation = new SharePointValidation(mHost, RecordsManagementWizardDefinition, mCredentialCache))
            {
                // Resolves the list from the current site box and the definition's
                // DesignTimeSiteList.
                return spValidation.GetSharePointList(k2txtSite.K2Field, RecordsManagementWizardDefinition.DesignTimeSiteList);
            }
        }
        /// <summary>
        /// Gets the main doc lib.
        /// </summary>
        private string GetMainDocLib()
        {
            K2Field sitelist = GetDocLib();

            // Keeps only the text before the first slash, e.g. "Documents/Sub" gives "Documents";
            // a value without a slash is returned whole.
            if (GetDocLib().DesignTimeValue.Contains("/"))
            {
                return sitelist.DesignTimeValue.Split('/')[0];
            }
            else
            {
                return sitelist.DesignTimeValue;
            }
        }
        /// <summary>
        /// Gets the site URL.
        /// </summary>
        private K2Field GetSiteUrl()
        {
            using (SharePointValidation spValidation =  new SharePointValidation(mHost, RecordsManagementWizardDefinition, mCredentialCache))
            {
                // Resolves the site from the current site box and the definition's stored records
                // URL; IsValidSite and GetSPSDetails both use it.
                return spValidation.GetSharePointSite(k2txtSite.K2Field, RecordsManagementWizardDefinition.DesignTimeRecordsURL);
            }
        }
        /// <summary>
        /// Loads data.
        /// </summary>
        private void LoadData()
        {
            // Parent window handles are set only when the page is attached to a wizard.
            if (this.Wizard != null)
            {
                k2txtHoldName.ParentWindowHandle = this.Wizard.Host.WindowHandle;
                k2txtSite.ParentWindowHandle = this.Wizard.Host.WindowHandle;
                k2txtHoldComment.ParentWindowHandle = this.Wizard.Host.WindowHandle;
            }
            PropertyWizard rmPropertyWizard = this.RecordsManagementWizard;
            if (rmPropertyWizard == null)
            {
                rmPropertyWizard = this.RecordsManagementWizard;
            }
            // Add Service
            Shared.AddContextService(k2txtHoldName, rmPropertyWizard);
            Shared.AddContextService(k2txtHoldComment, rmPropertyWizard);
            try
            {
                Shared.AddContextService(k2txtSite, rmPropertyWizard);
            }
            catch { }
            // Rows 3 and 4 are collapsed to zero height on every activation.
            grdMain.RowDefinitions[3].Height = GridLength(0);
            grdMain.RowDefinitions[4].Height = GridLength(0);
            // Load saved page view.
            ConfigurePageView();
        }

        /// <summary>
        /// Saves the data.
        /// </summary>
        private void SaveData()
        {
            // Clones the boxes' fields onto the hold; the site box is not saved.
            _OfficialHold.Name = k2txtHoldName.K2Field.Clone<K2Field>();
            _OfficialHold.Description = k2txtHoldComment .K2Field.Clone<K2Field>();
        }

      
        #endregion // private methods
        #endregion
        #region public properties
        public CredentialCache mCredentialCache
        {
            get 
            {
                // Uses the RecordsManagementWizard when the data object is one, else the property
                // wizard, else null; every SharePointValidation here and the record-center test
                // receive this value.
                if (RecordsManagementWizard != null)
                    return RecordsManagementWizard.CredentialCache;
                else if (RecordsManagementPropertyWizard != null)
                    return RecordsManagementPropertyWizard.CredentialCache;

                return null;
            }
        }
        public IWizardHostService mHost
        {
            get {
                
                // For a RecordsManagementWizard without its own host, falls back to the page's
                // Wizard host.
                if (RecordsManagementWizard != null)
                {
                    if (RecordsManagementWizard.Host != null)
                        return RecordsManagementWizard.Host;
                    else
                        return this.Wizard.Host;
                }
                else if (RecordsManagementPropertyWizard != null)
                    return RecordsManagementPropertyWizard.Host;

                return null;
            }
        }
        #endregion
    }
}
