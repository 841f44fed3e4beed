/*
 * Runs one wizard page that edits the versioning and document-template settings of a SharePoint
 * list or library event item, with a layout that differs between the CopyList action and the
 * others. The constructor reads the event and its wizard definition and wires the control
 * handlers. OnActivate rebuilds the screen through InitScreen only when the selected action
 * differs from the one recorded in _state; InitScreen lays out the code-created text boxes,
 * configures them and fills them from the event item. The user then picks radio buttons or browses
 * for a document template. OnValidate checks the two text boxes, and OnDeactivate writes the
 * choices back into EnableVersioning, EnableTemplateVersioning and SPDocTemplate. _tmpK2Field
 * serves as scratch space for editing the design-time site URL.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries {
    
    
    /// <summary>
    /// AdvDetailsPage
    /// </summary>
    public partial class AdvDetailsPage : SourceCode.Workflow.WizardFramework.WizardPage, System.Windows.Markup.IComponentConnector {
        
        #region Field
        
        /// <summary>
        /// _propertyWizard
        /// </summary>
        private SourceCode.Workflow.WizardFramework.PropertyWizard _propertyWizard;
        
        /// <summary>
        /// _resMngr
        /// </summary>
        private SourceCode.Workflow.WizardFramework.Localization.ResManager _resMngr;
        
        /// <summary>
        /// _wizardData
        /// </summary>
        private SourceCode.Workflow.Wizards.SharePoint.Common.WizardData _wizardData;
        
        /// <summary>
        /// _sharePointValidation
        /// </summary>
        private SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation _sharePointValidation;
        
        /// <summary>
        /// _listAndLibraryWizardDefintion
        /// </summary>
        private SourceCode.Workflow.Design.SharePoint.ListsAndLibraries.ListAndLibraryWizardDefinition _listAndLibraryWizardDefintion;
        
        /// <summary>
        /// _tmpK2Field
        /// </summary>
        private SourceCode.Workflow.Authoring.K2Field _tmpK2Field;
        
        #endregion
        
        #region Properties
        
        /// <summary>
        /// PropertyWizard
        /// </summary>
        public SourceCode.Workflow.WizardFramework.PropertyWizard PropertyWizard {
            // Prefers the framework's Wizard over the cached value and refreshes the cache from it
            // on every read, so a value given to the setter survives only while Wizard is null. It
            // throws only when both are null.
            get {
                if ((_propertyWizard == null) 
                            && (this.Wizard == null)) {
                    throw new System.NullReferenceException("PropertyWizard cannot be null.");
                }
                if ((this.Wizard != null)) {
                    this._propertyWizard = this.Wizard;
                }
                return this._propertyWizard;
            }
            set {
                this._propertyWizard = value;
            }
        }
        
        /// <summary>
        /// Event
        /// </summary>
        public SourceCode.Workflow.Design.SharePoint.ListsAndLibraries.ListAndLibraryEvent Event {
            get {
                // The 'as' cast yields null when DataObject is not a ListAndLibraryEvent.
                return (this.DataObject as SourceCode.Workflow.Design.SharePoint.ListsAndLibraries.ListAndLibraryEvent);
            }
        }
        
        /// <summary>
        /// EventItem
        /// </summary>
        public SourceCode.Workflow.Design.SharePoint.ListsAndLibraries.ListAndLibraryEventItem EventItem {
            get {
                // Dereferences the 'as' cast directly, so this throws a NullReferenceException
                // when DataObject is not a ListAndLibraryEvent.
                return (this.DataObject as SourceCode.Workflow.Design.SharePoint.ListsAndLibraries.ListAndLibraryEvent).EventItem;
            }
        }
        
        /// <summary>
        /// ResMngr
        /// </summary>
        public SourceCode.Workflow.WizardFramework.Localization.ResManager ResMngr {
            get {
                // Created lazily on first use. Dispose sets the field to null, so a later read
                // would build a new manager.
                if ((this._resMngr == null)) {
                    this._resMngr = new SourceCode.Workflow.WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources.Resource");
                }
                return this._resMngr;
            }
        }
        
        /// <summary>
        /// CI
        /// </summary>
        public System.Globalization.CultureInfo CI {
            get {
                // Read fresh on every access, so it follows any change to the thread's UI culture.
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }

        /// <summary>
        /// WizardData
        /// </summary>
        public SourceCode.Workflow.Wizards.SharePoint.Common.WizardData WizardData {
            get {
                return this._wizardData;
            }
            set {
                this._wizardData = value;
            }
        }

        /// <summary>
        /// SharePointValidation
        /// </summary>
        public SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation SharePointValidation {
            get {
                // Rebuilt whenever no instance exists or the last one was built while the wizard
                // host was null. Once it is built with a host, it is reused. Because
                // _isSPValidationHostNull starts true, an instance assigned through the setter is
                // replaced on the next read unless an earlier read already found a host. Building
                // it needs _wizardData to be non-null.
                if ((this._sharePointValidation == null) 
                            || this._isSPValidationHostNull) {
                    this._isSPValidationHostNull = this.PropertyWizard.Host == null;
                    this._sharePointValidation = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(this.PropertyWizard.Host, this.DataObject, this._wizardData.GlobalCredentialCache);
                }
                return this._sharePointValidation;
            }
            set {
                this._sharePointValidation = value;
            }
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Starts as Delete, so the first OnActivate rebuilds the screen for any other selected
        /// action, such as CopyList or Update.
        /// </summary>
        private SourceCode.Workflow.Common.SharePoint.ListsAndLibraries.ActionTypes _state = SourceCode.Workflow.Common.SharePoint.ListsAndLibraries.ActionTypes.Delete;
        /// <summary>
        /// Created in code rather than markup. InitPageLayout places these text boxes and their
        /// context-browser buttons into grdMain.
        /// </summary>
        private SourceCode.Workflow.WizardFramework.Controls.K2TextBox _k2TxtEnableVerUseThis = new SourceCode.Workflow.WizardFramework.Controls.K2TextBox();
        private SourceCode.Workflow.WizardFramework.Controls.K2TextBox _k2TxtSPDocType = new SourceCode.Workflow.WizardFramework.Controls.K2TextBox();
        private System.Windows.Controls.Button _btnEnableVerUseThis = new System.Windows.Controls.Button();
        private System.Windows.Controls.Button _btnSPDocType = new System.Windows.Controls.Button();
        /// <summary>
        /// The validity flags are reset at the start of OnValidate and combined by IsValidPage.
        /// IsValidSite can also clear _validDocType when the site check fails.
        /// </summary>
        private bool _validEnableVerUseThis = true;
        private bool _validDocType = true;
        /// <summary>
        /// Starts true so the first read of SharePointValidation builds the validation object.
        /// </summary>
        private bool _isSPValidationHostNull = true;
        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="obj">CALRELIO PersistableContainerObject</param>
        /// <param name="wizardData">Wizard data</param>
        public AdvDetailsPage(SourceCode.Framework.PersistableContainerObject obj, SourceCode.Workflow.Wizards.SharePoint.Common.WizardData wizardData) : base(obj) {
            // Must run first so the named controls (radYes, btnBrowse and the others) exist before
            // handlers are attached to them.
            this.InitializeComponent();
            // The switch below dereferences this cast, so the constructor throws if the event's
            // wizard definition is not a ListAndLibraryWizardDefinition.
            this._listAndLibraryWizardDefintion = this.Event.WizardDefinition as SourceCode.Workflow.Design.SharePoint.ListsAndLibraries.ListAndLibraryWizardDefinition;
            this._wizardData = wizardData;
            // Initial scratch field. IsValidSite and the design-time label handler later point it
            // at the definition's DesignTimeSiteURL.
            this._tmpK2Field = new SourceCode.Workflow.Authoring.K2Field(this.EventItem);

            //Set page help index depending on Action shape selected
            switch (this._listAndLibraryWizardDefintion.SelectedAction) {
                case SourceCode.Workflow.Common.SharePoint.ListsAndLibraries.ActionTypes.CopyList:
                    this.PageHelpIndex = "14005"; //Topic ID for Help.
                    break;
                case SourceCode.Workflow.Common.SharePoint.ListsAndLibraries.ActionTypes.Update:
                    this.PageHelpIndex = "14008"; //Topic ID for Help.
                    break;
            }

            //event handlers
            this.lblSetupDesignTimeValues.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.lblSetupDesignTimeValues_MouseDown);
            this.radYes.Checked += new System.Windows.RoutedEventHandler(this.radYes_Checked);
            this.radNo.Checked += new System.Windows.RoutedEventHandler(this.radNo_Checked);
            this.radUseThis.Checked += new System.Windows.RoutedEventHandler(this.radUseThis_Checked);
            this.radUseThis.Unchecked += new System.Windows.RoutedEventHandler(this.radUseThis_Unchecked);
            this.btnBrowse.Click += new System.Windows.RoutedEventHandler(this.btnBrowse_Click);
            this.Loaded += new System.Windows.RoutedEventHandler(this.AdvDetailsPage_Loaded);
        }
        
        /// <summary>
        /// OnSetPluginContext
        /// </summary>
        protected override void OnSetPluginContext() {
            // Resources are applied here and again in every InitScreen.
            base.OnSetPluginContext();

            //place plugin initialization code here
            this.InitializeResources();

            //adding available macro prefixes for use in context browser
            if ((this.PropertyWizard != null)) {
                // Gives both text boxes the context-browser service so that macro fields can be
                // picked into them.
                SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(this._k2TxtEnableVerUseThis, this.PropertyWizard);
                SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(this._k2TxtSPDocType, this.PropertyWizard);
            }
        }
        
        /// <summary>
        /// OnActivate
        /// </summary>
        /// <returns>true/false</returns>
        protected override bool OnActivate() {
            // A return to the page with the same action keeps whatever is on screen. Only a
            // changed action repopulates the page from the event item. Activation is never
            // refused.
            if (!this._listAndLibraryWizardDefintion.SelectedAction.Equals(this._state)) {
                this.InitScreen();
            }

            return true;
        }
        
        /// <summary>
        /// OnDeactivate
        /// </summary>
        /// <returns>true/false</returns>
        protected override bool OnDeactivate() {
            // Both fields are emptied before they are rebuilt, so values are never appended to
            // stale parts.
            this.EventItem.EnableTemplateVersioning.Parts.Clear();
            this.EventItem.EnableVersioning.Parts.Clear();

            //Must be done so the control will replace with the correct value
            if (this.radIgnoreVersion.IsChecked.Value) {
                this.EventItem.EnableVersioning.Parts.Add(new SourceCode.Workflow.Design.ValueTypePart("false"));
                this.EventItem.EnableTemplateVersioning.Parts.Add(new SourceCode.Workflow.Design.ValueTypePart("true"));
            } else {
                if (this.radUseThis.IsChecked.Value) {
                    // A copy of the text box's field is assigned, so the event item does not share
                    // the field with the control.
                    this.EventItem.EnableVersioning = this._k2TxtEnableVerUseThis.K2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
                } else {
                    // bool.ToString gives "True" or "False". For example, with radNo checked
                    // radYes is false, so "False" is stored. PopulatePage reads it back with
                    // Boolean.Parse, which ignores case.
                    this.EventItem.EnableVersioning.Parts.Add(new SourceCode.Workflow.Design.ValueTypePart(this.radYes.IsChecked.Value.ToString()));
                }

                // Template versioning records whether radUseTemplate is checked, and is always
                // rebuilt in this branch.
                this.EventItem.EnableTemplateVersioning.Parts.Add(new SourceCode.Workflow.Design.ValueTypePart(this.radUseTemplate.IsChecked.Value.ToString()));

                //Update Doc Type
                this.EventItem.SPDocTemplate = this._k2TxtSPDocType.K2Field;
            }

            return true;
        }
        
        /// <summary>
        /// OnValidate
        /// </summary>
        /// <returns>true/false</returns>
        protected override bool OnValidate() {
            // Flags are reset and earlier errors hidden first, so an error fixed since the last
            // validation no longer shows.
            this._validEnableVerUseThis = true;
            this.HideK2Error(this._k2TxtEnableVerUseThis);

            this._validDocType = true;
            this.HideK2Error(this._k2TxtSPDocType);

            if (this.radUseThis.IsChecked.Value) {
                // An empty "use this" value is an error only while that radio is checked. The
                // message fills "{0}" with the radio's label after every colon is removed.
                if (SourceCode.Workflow.Wizards.Validation.StandardValidation.IsEmpty(this._k2TxtEnableVerUseThis)) {
                    this.ShowK2Error(this._k2TxtEnableVerUseThis, SPSharedResources.errorEmptyField.Replace("{0}", SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources.Resource.radUseThis.Replace(":", "")));
                    this._validEnableVerUseThis = false;
                }
            }

            // The document type is required only for CopyList. For Update its box is disabled in
            // InitPageControls.
            if (this._listAndLibraryWizardDefintion.SelectedAction.Equals(SourceCode.Workflow.Common.SharePoint.ListsAndLibraries.ActionTypes.CopyList)) {
                if (SourceCode.Workflow.Wizards.Validation.StandardValidation.IsEmpty(this._k2TxtSPDocType)) {
                    this.ShowK2Error(this._k2TxtSPDocType, SPSharedResources.errorEmptyField.Replace("{0}", SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources.Resource.lblDocType.Replace(":", "")));
                    this._validDocType = false;
                }
            }

            return this.IsValidPage();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">Disposing</param>
        protected override void Dispose(bool disposing) {
            // Each -= builds a new delegate on the same target and method, which compares equal to
            // the one added in the constructor, so the handler is detached.
            if (disposing) {
                //remove event handlers
                if ((this.lblSetupDesignTimeValues != null)) {
                    this.lblSetupDesignTimeValues.MouseDown -= new System.Windows.Input.MouseButtonEventHandler(this.lblSetupDesignTimeValues_MouseDown);
                }
                if ((this.radYes != null)) {
                    this.radYes.Checked -= new System.Windows.RoutedEventHandler(this.radYes_Checked);
                }
                if ((this.radNo != null)) {
                    this.radNo.Checked -= new System.Windows.RoutedEventHandler(this.radNo_Checked);
                }
                if ((this.radUseThis != null)) {
                    this.radUseThis.Checked -= new System.Windows.RoutedEventHandler(this.radUseThis_Checked);
                    this.radUseThis.Unchecked -= new System.Windows.RoutedEventHandler(this.radUseThis_Unchecked);
                }
                if ((this.btnBrowse != null)) {
                    this.btnBrowse.Click -= new System.Windows.RoutedEventHandler(this.btnBrowse_Click);
                }
                this.Loaded -= new System.Windows.RoutedEventHandler(this.AdvDetailsPage_Loaded);

                //clean resources
                if ((this._k2TxtEnableVerUseThis != null)) {
                    // The text boxes and the scratch field are disposed and set to null. The
                    // context-browser buttons are not disposed here.
                    this._k2TxtEnableVerUseThis.Dispose();
                    this._k2TxtEnableVerUseThis = null;
                }
                if ((this._k2TxtSPDocType != null)) {
                    this._k2TxtSPDocType.Dispose();
                    this._k2TxtSPDocType = null;
                }
                if ((this._tmpK2Field != null)) {
                    this._tmpK2Field.Dispose();
                    this._tmpK2Field = null;
                }
                if ((this._resMngr != null)) {
                    this._resMngr.Dispose();
                }
                if (_sharePointValidation != null) {
                    _sharePointValidation.Dispose();
                }
            }
            // Done even when disposing is false. A later read of ResMngr or SharePointValidation
            // would build new instances.
            this._resMngr = null;
            this._sharePointValidation = null;
            base.Dispose(disposing);
        }

        #endregion
        
        #region Private Methods
        
        // -----------------------------------------------------------------------------------------
        // EVENTS
        // -----------------------------------------------------------------------------------------
        /// <summary>
        /// Event for whenever page has loaded
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void AdvDetailsPage_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // Set tabindexes
            this.radYes.TabIndex = 1;
            // Tab order runs Yes, No, Use this, then its text box, then the document type box and
            // the browse button.
            this.radNo.TabIndex = 2;           
            this.radUseThis.TabIndex = 3;
            this._k2TxtEnableVerUseThis.TabIndex = 4;
            this._k2TxtSPDocType.TabIndex = 5;
            this.btnBrowse.TabIndex = 6;
        }

        /// <summary>
        /// Event for whenever the browse button is clicked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void btnBrowse_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Switches to the wait cursor first. Every path through the method reaches
            // ResetMouseCursor at the end.
            this.Wizard.Host.ChangeMouseCursorToWaiting();

            // Passes true for isRequired. If the site check fails, IsValidSite shows its error on
            // the document-type box and no dialog opens.
            if (this.IsValidSite(true)) {
                using (SourceCode.Workflow.Wizards.SharePoint.Browser.DialogWindow browserForm = new SourceCode.Workflow.Wizards.SharePoint.Browser.DialogWindow(this.PropertyWizard.Host)) {
                    // Fill for selected DocType
                    try {
                        browserForm.Type = SourceCode.Workflow.Wizards.SharePoint.Browser.BrowserType.DocumentTemplates;
                        // The browse dialog gets the site resolved from the event item's site URL
                        // and the design-time site URL, which IsValidSite may just have updated.
                        browserForm.SiteURL = this.SharePointValidation.GetSharePointSite(this.EventItem.SPSiteURL, this._listAndLibraryWizardDefintion.DesignTimeSiteURL);
                        browserForm.CredentialCache = this.WizardData.GlobalCredentialCache;
                        // The dialog writes its selection into the document-type text box.
                        browserForm.ResultField = this._k2TxtSPDocType;
                        browserForm.ViewHidden = false;
                        browserForm.ShowDialog();
                    } catch (System.Exception ex) {
                        // An exception from the dialog appears as an error on the document-type
                        // box instead of leaving the handler.
                        this.ShowK2Error(this._k2TxtSPDocType, ex.Message);
                    }
                }
            }

            // The design-time label is refreshed because IsValidSite may have changed the
            // definition's DesignTimeSiteURL.
            this.SetDesignTimeEditValue();
            this.Wizard.Host.ResetMouseCursor();
        }
        
        /// <summary>
        /// Event for whenever the "Yes" radio button is checked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void radYes_Checked(object sender, System.Windows.RoutedEventArgs e) {
            // Selecting a fixed Yes drops any field held in the "use this" box and hides its
            // error. radNo_Checked does the same.
            this._k2TxtEnableVerUseThis.K2Field.Parts.Clear();
            this.HideK2Error(this._k2TxtEnableVerUseThis);
        }
        
        /// <summary>
        /// Event for whenever the "No" radio button is checked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void radNo_Checked(object sender, System.Windows.RoutedEventArgs e) {
            this._k2TxtEnableVerUseThis.K2Field.Parts.Clear();
            this.HideK2Error(this._k2TxtEnableVerUseThis);
        }
        
        /// <summary>
        /// Event for whenever the "Use This" radio button is checked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void radUseThis_Checked(object sender, System.Windows.RoutedEventArgs e) {
            // The "use this" box becomes editable and required only while its radio is checked.
            this._k2TxtEnableVerUseThis.IsEnabled = true;
            this._k2TxtEnableVerUseThis.IsRequired = true;
        }
        
        /// <summary>
        /// Event for whenever the "Use This" radio button is unchecked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void radUseThis_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
            // Clears the box as well as disabling it, so a value the user abandons is not kept.
            this._k2TxtEnableVerUseThis.Clear();
            this._k2TxtEnableVerUseThis.IsEnabled = false;
            this._k2TxtEnableVerUseThis.IsRequired = false;
        }
        
        /// <summary>
        /// Event for user can edit the design time values
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void lblSetupDesignTimeValues_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // The scratch field first refers to the definition's field. EditSharePointSite may
            // change it through the ref parameter, and a clone of the result is stored back, so
            // the definition does not keep the scratch object.
            this._tmpK2Field = this._listAndLibraryWizardDefintion.DesignTimeSiteURL;
            this.SharePointValidation.EditSharePointSite(this.EventItem.SPSiteURL, ref this._tmpK2Field);
            this._listAndLibraryWizardDefintion.DesignTimeSiteURL = this._tmpK2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
        }
        
        // -----------------------------------------------------------------------------------------
        // FUNCTIONS
        // -----------------------------------------------------------------------------------------
        /// <summary>
        /// Initialize page layout
        /// </summary>
        private void InitPageLayout() {
            // Init context control
            if (this.grdMain.Children.Contains(this._k2TxtEnableVerUseThis)) {
                this.grdMain.Children.Remove(this._k2TxtEnableVerUseThis);
                this.grdMain.Children.Remove(this._btnEnableVerUseThis);
            }
            if (this.grdMain.Children.Contains(this._k2TxtSPDocType)) {
                this.grdMain.Children.Remove(this._k2TxtSPDocType);
                this.grdMain.Children.Remove(this._btnSPDocType);
            }

            // Re nesting
            System.Windows.Controls.Grid.SetColumn(this._k2TxtEnableVerUseThis, 2);
            System.Windows.Controls.Grid.SetRow(this._k2TxtEnableVerUseThis, 10);
            this.grdMain.Children.Add(this._k2TxtEnableVerUseThis);
            System.Windows.Controls.Grid.SetColumn(this._btnEnableVerUseThis, 4);
            System.Windows.Controls.Grid.SetRow(this._btnEnableVerUseThis, 10);
            this.grdMain.Children.Add(this._btnEnableVerUseThis);
            this._btnEnableVerUseThis.Style = ((System.Windows.Style)(this.FindResource("K2ContextBrowserButtonStyle")));
            // Links the text box to the button that opens its context browser.
            this._k2TxtEnableVerUseThis.ContextBrowserButton = this._btnEnableVerUseThis;

            System.Windows.Controls.Grid.SetColumn(this._k2TxtSPDocType, 1);
            System.Windows.Controls.Grid.SetColumnSpan(this._k2TxtSPDocType, 2);
            System.Windows.Controls.Grid.SetRow(this._k2TxtSPDocType, 12);
            this.grdMain.Children.Add(this._k2TxtSPDocType);
            System.Windows.Controls.Grid.SetColumn(this._btnSPDocType, 4);
            System.Windows.Controls.Grid.SetRow(this._btnSPDocType, 12);
            this.grdMain.Children.Add(this._btnSPDocType);
            this._btnSPDocType.Style = ((System.Windows.Style)(this.FindResource("K2ContextBrowserButtonStyle")));
            this._k2TxtSPDocType.ContextBrowserButton = this._btnSPDocType;

            // Layout
            if (this._listAndLibraryWizardDefintion.SelectedAction.Equals(SourceCode.Workflow.Common.SharePoint.ListsAndLibraries.ActionTypes.CopyList)) {
                this.grdMain.RowDefinitions[5].Height = new System.Windows.GridLength(0);
                this.grdMain.RowDefinitions[6].Height = new System.Windows.GridLength(0);
                this.grdMain.RowDefinitions[7].Height = new System.Windows.GridLength(6);
                this.grdMain.RowDefinitions[8].Height = System.Windows.GridLength.Auto;
                this.grdMain.RowDefinitions[9].Height = new System.Windows.GridLength(6);

                this.grdMain.RowDefinitions[12].Height = System.Windows.GridLength.Auto;
            } else {
                // For other actions, rows 5 to 7 are shown instead, while rows 8, 9 and 12 (the
                // document-type row) collapse to 0.
                this.grdMain.RowDefinitions[5].Height = new System.Windows.GridLength(6);
                this.grdMain.RowDefinitions[6].Height = System.Windows.GridLength.Auto;
                this.grdMain.RowDefinitions[7].Height = new System.Windows.GridLength(6);
                this.grdMain.RowDefinitions[8].Height = new System.Windows.GridLength(0);
                this.grdMain.RowDefinitions[9].Height = new System.Windows.GridLength(0);

                this.grdMain.RowDefinitions[12].Height = new System.Windows.GridLength(0);
            }
        }

        /// <summary>
        /// Initialize controls
        /// </summary>
        private void InitPageControls() {
            // Common
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(this._k2TxtEnableVerUseThis, true);
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.SetK2TextboxProperties(this._k2TxtSPDocType, true);

            // Update disables the document-type label, box and browse button and makes the box
            // optional. The default branch re-enables them but leaves IsRequired as it was.
            switch (this._listAndLibraryWizardDefintion.SelectedAction) {
                case SourceCode.Workflow.Common.SharePoint.ListsAndLibraries.ActionTypes.Update:
                    this.lblDocType.IsEnabled = false;
                    this._k2TxtSPDocType.IsEnabled = false;
                    this._k2TxtSPDocType.IsRequired = false;
                    this.btnBrowse.IsEnabled = false;
                    break;
                default:
                    this.lblDocType.IsEnabled = true;
                    this._k2TxtSPDocType.IsEnabled = true;
                    this.btnBrowse.IsEnabled = true;
                    break;
            }

            // A "use this" value is kept only while its radio is checked. The box is still
            // disabled below even then, and PopulatePage re-enables it when the stored versioning
            // field is not a plain value.
            if (!this.radUseThis.IsChecked.Value) {
                this._k2TxtEnableVerUseThis.Clear();
            }
            this._k2TxtEnableVerUseThis.AllowUserInput = false;
            this._k2TxtEnableVerUseThis.IsEnabled = false;
            this._k2TxtEnableVerUseThis.IsRequired = false;
            this.lblSetupDesignTimeValues.Cursor = System.Windows.Input.Cursors.Hand;
            this.SetDesignTimeEditValue();

            // Page Title
            switch (this._listAndLibraryWizardDefintion.SelectedAction) {
                case SourceCode.Workflow.Common.SharePoint.ListsAndLibraries.ActionTypes.CopyList:
                    this.TitleBarContent = SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources.Resource.labelAvdDetailsPageTitle_Create;
                    this.InfoBarContent = SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources.Resource.infoAvdDetailsPage_Create;
                    break;
                case SourceCode.Workflow.Common.SharePoint.ListsAndLibraries.ActionTypes.Update:
                    this.TitleBarContent = SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources.Resource.labelAvdDetailsPageTitle_Update;
                    this.InfoBarContent = SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources.Resource.infoAvdDetailsPage_Update;
                    break;
            }
        }

        /// <summary>
        /// Populates the page with default values
        /// </summary>
        private void PopulatePage() {
            // Template versioning counts as false when the field has no parts. Boolean.Parse
            // throws a FormatException when the design-time value is not "true" or "false" in any
            // casing.
            bool tempVer = false;

            if (this.EventItem.EnableTemplateVersioning.Parts.Count > 0) {
                tempVer = System.Boolean.Parse(this.EventItem.EnableTemplateVersioning.DesignTimeValue);
            }

            this.radYes.IsChecked = false;
            this.radNo.IsChecked = false;
            this.radIgnoreVersion.IsChecked = false;
            this.radUseTemplate.IsChecked = false;
            // The text box gets a clone of the stored versioning field, so edits in the box do not
            // change the event item until OnDeactivate writes them back.
            this._k2TxtEnableVerUseThis.K2Field = this.EventItem.EnableVersioning.Clone<SourceCode.Workflow.Authoring.K2Field>();
            
            // A versioning field with no parts defaults the page to Yes.
            if (this.EventItem.EnableVersioning.Parts.Count.Equals(0)) {
                this.radYes.IsChecked = true;
                this._k2TxtEnableVerUseThis.Clear();
            } else {
                // A plain value first part selects one of the fixed radios. Any other kind of
                // first part selects "use this" and leaves the cloned field in the box.
                if (Common.K2FieldAssist.IsValueTypePart(this.EventItem.EnableVersioning.Parts[0])) {
                    bool tempUserChoice = System.Boolean.Parse(this.EventItem.EnableVersioning.DesignTimeValue);
                    // Example: OnDeactivate with "ignore version" stores versioning "false" and
                    // template "true". For Update, tempVer is then true and the choice false, so
                    // radIgnoreVersion is checked again. If template versioning is true and the
                    // action is not Update, none of these radios is checked here.
                    if (!tempVer) {
                        if (tempUserChoice) {
                            this.radYes.IsChecked = true;
                        } else {
                            this.radNo.IsChecked = true;
                        }
                    } else if (this._listAndLibraryWizardDefintion.SelectedAction == SourceCode.Workflow.Common.SharePoint.ListsAndLibraries.ActionTypes.Update) {
                        if (tempUserChoice) {
                            this.radYes.IsChecked = true;
                        } else {
                            this.radIgnoreVersion.IsChecked = true;
                        }
                    }
                    this._k2TxtEnableVerUseThis.Clear();
                } else {
                    this.radUseThis.IsChecked = true;
                    this._k2TxtEnableVerUseThis.IsEnabled = true;
                    this._k2TxtEnableVerUseThis.IsRequired = true;
                }
            }

            // Use template condition
            if (this._listAndLibraryWizardDefintion.SelectedAction == SourceCode.Workflow.Common.SharePoint.ListsAndLibraries.ActionTypes.CopyList) {
                this.radUseTemplate.IsChecked = tempVer;
            }
            // The box takes the event item's document-template field itself, matching how
            // OnDeactivate stores it back.
            this._k2TxtSPDocType.K2Field = this.EventItem.SPDocTemplate;
        }

        /// <summary>
        /// Set the design time edit value
        /// </summary>
        private void SetDesignTimeEditValue() {
            // The link starts empty and disabled. It is enabled only when the definition has a
            // non-empty design-time site URL or list name.
            this.lblSetupDesignTimeValues.Text = "";
            this.lblSetupDesignTimeValues.IsEnabled = false;

            if (!this._listAndLibraryWizardDefintion.DesignTimeSiteURL.DesignTimeValue.Equals("")
                        || !this._listAndLibraryWizardDefintion.DesignTimeListName.DesignTimeValue.Equals("")) {
                this.lblSetupDesignTimeValues.IsEnabled = true;
                // The underline is set only here, but when the link is disabled its text is empty,
                // so nothing underlined shows.
                this.lblSetupDesignTimeValues.TextDecorations = System.Windows.TextDecorations.Underline;
                this.lblSetupDesignTimeValues.Text = SPSharedResources.labelSetupDesignTimeValues;
            }
        }

        /// <summary>
        /// Validate SharePoint site
        /// </summary>
        /// <param name="isRequired">Required</param>
        /// <returns>true/false</returns>
        private bool IsValidSite(bool isRequired) {
            // The scratch field starts as the definition's site URL.
            // EvaluateDesignTimeSharePointSite may replace it through ref and returns a modal
            // button result.
            this._tmpK2Field = this._listAndLibraryWizardDefintion.DesignTimeSiteURL;
            SourceCode.Framework.ModalWindowButtonTypes mwbResult = this.SharePointValidation.EvaluateDesignTimeSharePointSite(this.EventItem.SPSiteURL, ref this._tmpK2Field, isRequired);
            
            // Any result other than OK counts as a failure. The definition stays unchanged and the
            // error appears on the document-type box. _validDocType stays false until the next
            // OnValidate resets it.
            if (!mwbResult.Equals(SourceCode.Framework.ModalWindowButtonTypes.OK)) {
                this.ShowK2Error(this._k2TxtSPDocType, this.SharePointValidation.ErrorMessage);
                this._validDocType = false;
                return false;
            }

            // A clone is stored so the definition does not hold the scratch object.
            this._listAndLibraryWizardDefintion.DesignTimeSiteURL = this._tmpK2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
            return true;
        }
        
        /// <summary>
        /// Check for valid page
        /// </summary>
        /// <returns>true/false</returns>
        private bool IsValidPage() {
            // The page is valid only when neither text box check failed.
            return this._validEnableVerUseThis && this._validDocType;
        }

        // -----------------------------------------------------------------------------------------
        // PUBLIC METHODS
        // -----------------------------------------------------------------------------------------
        /// <summary>
        /// Initialize wizard screens upon selection of a shape type
        /// </summary>
        public void InitScreen() {
            // The action is recorded first, so OnActivate skips the rebuild until the selected
            // action changes.
            this._state = this._listAndLibraryWizardDefintion.SelectedAction;

            this.InitializeResources();
            // The order matters. Layout puts the text boxes into the grid. InitPageControls then
            // configures, clears and disables them, and PopulatePage runs last so that its values
            // and its re-enabling of the "use this" box are not undone.
            this.InitPageLayout();
            this.InitPageControls();
            this.PopulatePage();
        }

        /// <summary>
        /// Clears out data on this page
        /// </summary>
        public void ClearData() {
            // Only the two text boxes are cleared. The radio buttons and the event item keep their
            // values.
            this._k2TxtEnableVerUseThis.Clear();
            this._k2TxtSPDocType.Clear();
        }

        // -----------------------------------------------------------------------------------------
        // PRIVATE METHODS
        // -----------------------------------------------------------------------------------------
        /// <summary>
        /// Initialize resources
        /// </summary>
        private void InitializeResources() {
            // Applies the localized resources to this page's controls through the lazily created
            // ResMngr.
            this.ResMngr.InitializeResources(this);
        }
        #endregion
    }
}
