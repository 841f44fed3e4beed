/*
 * Collects the settings for a new SharePoint list in a wizard page: title, description, list
 * template, quick-launch navigation and, when the list is an external list, an external content
 * type. The caller must set ListBaseType, SiteURL and CredCache before the page is activated.
 * OnActivate locks the template box if a template was preset, then fills resources and configures
 * the K2 text boxes. InitializeK2Controls asks the site for its version to decide whether the
 * external content type controls are shown. OnValidate checks the fields and, only on success,
 * copies them into the backing fields that the public properties expose.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.SharePoint.Browser
{
    using Shared = SourceCode.Workflow.Wizards.SharePoint.Common.Shared;

    #region Browser.CreatePages.CreateNewList

    /// <summary>
    /// Interaction logic for CreateNewList.xaml
    /// </summary>
    public partial class CreateNewList
    {
        #region Local Variables

        private IWizardHostService _wizardHost;
        private ResManager _resMngr;

        /// <summary>
        /// Starts as UNSPECIFIED, and OnActivate throws while it is still that value, so the caller
        /// must assign ListBaseType first.
        /// </summary>
        private SourceCode.SharePoint.WebServices.K2SPBaseType _listBaseType = SourceCode.SharePoint.WebServices.K2SPBaseType.UNSPECIFIED;        //this is the list base type
        /// <summary>
        /// Unspecified means the user picks a template through the browse dialog. Any other value
        /// makes OnActivate lock the template box and show this value instead.
        /// </summary>
        private SourceCode.SharePoint.WebServices.K2SPListTemplateType _listTemplateType = SourceCode.SharePoint.WebServices.K2SPListTemplateType.Unspecified;        //this is the list template

        private string _siteURL;
        private System.Net.CredentialCache _credCache;
        private bool _allowListTypeSelection; //determines whether the list type selection is allowed or not
        private string _listTitle;
        private string _description;
        /// <summary>
        /// Set from the Yes/No radios in OnValidate. A Discussion template forces it to false in
        /// OnActivate.
        /// </summary>
        private bool _addToNavigation;
        /// <summary>
        /// Only OnActivate writes this, setting it true for a Discussion template. Nothing else in
        /// the page clears it.
        /// </summary>
        private bool _isHidden;
        private string _createType = "";        //this is the List type Name Description used in the header
        /// <summary>
        /// OnValidate copies the external content type box into this field whatever template is
        /// chosen.
        /// </summary>
        private string _externalCT;

        //control references
        private DialogWindow _browserDialog;
        #endregion

        #region Public Properties

        public IWizardHostService WizardHost { get { return _wizardHost; } set { _wizardHost = value; } }

        /// <summary>
        /// Creates the ResManager on first access. Dispose releases it and nulls the field, so a
        /// later access would build a new one.
        /// </summary>
        public ResManager ResMngr { get { if (_resMngr == null) _resMngr = new ResManager(BrowserResources.ResourceString); return _resMngr; } }
        private System.Globalization.CultureInfo CI => System.Globalization.CultureInfo.CurrentUICulture;

        public string SiteURL { get { return _siteURL; } set { _siteURL = value; } }
        public System.Net.CredentialCache CredCache { get { return _credCache; } set { _credCache = value; } }
        public bool AllowListTypeSelection { get { return _allowListTypeSelection; } set { _allowListTypeSelection = value; } }
        public SourceCode.SharePoint.WebServices.K2SPBaseType ListBaseType { get { return _listBaseType; } set { _listBaseType = value; } }
        public SourceCode.SharePoint.WebServices.K2SPListTemplateType ListTemplateType { get { return _listTemplateType; } set { _listTemplateType = value; } }
        public string ListTitle { get { return _listTitle; } set { _listTitle = value; } }
        public string Description { get { return _description; } set { _description = value; } }
        public bool AddToNavigation { get { return _addToNavigation; } set { _addToNavigation = value; } }
        public bool IsHidden { get { return _isHidden; } set { _isHidden = value; } }
        public string ExternalContentType { get { return _externalCT; } set { _externalCT = value; } }

        #endregion

        /// <summary>
        /// Interaction logic for CreateNewList.xaml
        /// </summary>
        public CreateNewList(IWizardHostService wizardHost)
        {
            // Must run before the handlers are attached, because the buttons come from the XAML.
            // The template TextChanged handler is attached later, in InitializeK2Controls.
            InitializeComponent();

            this.WizardHost = wizardHost;
            btnListTemplate.Click += btnListTemplate_Click;
            btnVerifyExternalContentType.Click += btnVerifyExternalContentType_Click;
        }

        #region Dialog Methods

        /// <summary>
        /// Each browse click builds a new dialog and subscribes to its OKClicked.
        /// btnListTemplate_Click disposes it in its finally block.
        /// </summary>
        private void NewDialog()
        {
            _browserDialog = new DialogWindow(WizardHost);
            _browserDialog.OKClicked += _browserDialog_OKClicked;
            _browserDialog.ReturnSelectedObject = true;
        }
        #endregion

        #region Overridable Methods
        protected override bool OnActivate()
        {
            // The template box is required only when the user has to choose a template himself.
            bool isRequired = true;

            if (ListBaseType == SourceCode.SharePoint.WebServices.K2SPBaseType.UNSPECIFIED)
                throw (new Exception(BrowserResources.errorUnspecifiedListBaseType));

            // A preset template is shown read-only, and its browse button is disabled.
            if (ListTemplateType != SourceCode.SharePoint.WebServices.K2SPListTemplateType.Unspecified)
            {
                btnListTemplate.IsEnabled = false;
                isRequired = false;
                txtListTemplate.AllowDrop = false;
                txtListTemplate.AllowUserInput = false;
                txtListTemplate.IsReadOnly = true;
                // A Discussion list always gets No for navigation with both radios disabled.
                // InitializeResources skips checking Yes for this template, so the No choice
                // survives.
                if (ListTemplateType == SourceCode.SharePoint.WebServices.K2SPListTemplateType.Discussion)
                {
                    radNo.IsChecked = true;
                    radNo.IsEnabled = false;
                    radYes.IsEnabled = false;
                    _addToNavigation = false;
                    _isHidden = true;
                }
                else
                {
                    radNo.IsEnabled = true;
                    radYes.IsEnabled = true;
                }
                // Shows the preset template as a single-part field holding the enum member name.
                Authoring.K2Field k2f = new Authoring.K2Field();
                k2f.Parts.Add(ListTemplateType.ToString());
                txtListTemplate.K2Field = k2f;
            }

            // InitializeResources runs ToggleControls and sets the default radio before the text
            // boxes are configured.
            InitializeResources();
            InitializeK2Controls(isRequired);

            txtTitle.Focus();

            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        protected override bool OnValidate()
        {
            // Every check runs before the method returns, so each invalid field shows its own
            // error at once.
            bool someError = false;

            // The title fails when it is empty or when EvaluateSharePointListExpression returns
            // true for its design-time value.
            if (Validation.StandardValidation.IsEmpty(txtTitle) || SharePointValidation.EvaluateSharePointListExpression(txtTitle.K2Field.DesignTimeValue))
            {
                // The field label, with its colon removed, replaces {0}. A label "Title:" gives
                // "Title" in the message.
                ShowK2Error(txtTitle, BrowserResources.errorEmptyField.Replace("{0}", txbNewListTitle.Text.Replace(":", "")));
                someError = true;
            }

            if (Validation.StandardValidation.IsEmpty(txtListTemplate))
            {
                ShowK2Error(txtListTemplate, BrowserResources.errorEmptyField.Replace("{0}", txbListTemplate.Text.Replace(":", "")));
                someError = true;
            }
            else if (txtListTemplate.K2Field.DesignTimeValue.ToLower().Equals("external list"))
            {
                if (Validation.StandardValidation.IsEmpty(txtExternalCT))
                {
                    ShowK2Error(txtExternalCT, BrowserResources.errorEmptyField.Replace("{0}", txbECT.Text.Replace(":", "")));
                    someError = true;
                }
                else
                {
                    // Queries the site with the stored credentials during validation, so this
                    // check makes a remote call.
                    var l = new Lists(SiteURL);
                    if (!l.ExternalContentTypeExists(txtExternalCT.K2Field.DesignTimeValue, CredCache))
                    {
                        ShowK2Error(txtExternalCT, "The external content type entered was not found. Please use the format: <entity name>;<entity namespace>.");
                        someError = true;
                    }
                }
            }

            // On any error nothing is copied, and the properties keep their earlier values.
            if (someError)
                return false;

            _listTitle = txtTitle.K2Field.DesignTimeValue;
            _description = txtDescription.K2Field.DesignTimeValue;
            _externalCT = txtExternalCT.K2Field.DesignTimeValue;

            // When neither radio is checked, _addToNavigation keeps its previous value.
            if (radYes.IsChecked == true)
            {
                _addToNavigation = true;
            }
            else if (radNo.IsChecked == true)
            {
                _addToNavigation = false;
            }
            return true;
        }

        private void InitializeResources()
        {
            this.ResMngr.InitializeResources(this);

            ToggleControls();

            // The same _createType value fills {0} in both the title bar and the info bar text.
            TitleBarContent = BrowserResources.pageCreateNewList_TitleBarContent.Replace("{0}", _createType);
            InfoBarContent = BrowserResources.pageCreateNewList_InfoBarContent.Replace("{0}", _createType);

            if (ListTemplateType != SourceCode.SharePoint.WebServices.K2SPListTemplateType.Discussion)
                radYes.IsChecked = true;
        }

        private void InitializeK2Controls(bool isRequired)
        {
            // This null array is passed to SetK2TextboxProperties for every box.
            Type[] CreationVariablesTypes = null;


            Shared.AddContextService(txtTitle, _wizardHost);
            Shared.SetK2TextboxProperties(txtTitle, true, CreationVariablesTypes);
            Shared.AddContextService(txtDescription, _wizardHost);
            Shared.SetK2TextboxProperties(txtDescription, false, CreationVariablesTypes);
            Shared.AddContextService(txtListTemplate, _wizardHost);
            // The template box is required only as OnActivate decided through isRequired.
            Shared.SetK2TextboxProperties(txtListTemplate, isRequired, CreationVariablesTypes);

            txtTitle.AllowDrop = false;
            txtTitle.SingleField = true;

            txtDescription.AllowDrop = false;
            txtDescription.AcceptsReturn = true;
            txtListTemplate.AllowUserInput = false;
            txtListTemplate.AllowDrop = false;
            txtListTemplate.SingleField = true;

            // The Sites object is disposed after the version check. GetSPVersion uses the stored
            // credentials against _siteURL.
            using (var s = new SourceCode.Workflow.SharePoint.Common.Sites(_siteURL))
            {
                var ver = s.GetSPVersion(_credCache);
                // When the major version is 12, all external content type controls are collapsed
                // and take no layout space.
                if (ver.Major.Equals(12))
                {
                    txtExternalCT.Visibility = Visibility.Collapsed;
                    txbECT.Visibility = Visibility.Collapsed;
                    grdECT.Visibility = Visibility.Collapsed;
                    btnVerifyExternalContentType.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // The external content type box gets its K2 properties and context service
                    // only when the version is not 12.
                    Shared.SetK2TextboxProperties(txtExternalCT, false, CreationVariablesTypes);
                    Shared.AddContextService(txtExternalCT, _wizardHost);
                    txtExternalCT.Visibility = Visibility.Visible;
                    txbECT.Visibility = Visibility.Visible;
                    grdECT.Visibility = Visibility.Visible;
                    btnVerifyExternalContentType.Visibility = Visibility.Visible;
                }
            }

            // The external content type box and its verify button always start disabled.
            // txtListTemplate_TextChanged enables them once the template reads "external list".
            txtExternalCT.IsEnabled = false;
            btnVerifyExternalContentType.IsEnabled = false;
            txtExternalCT.AllowDrop = false;

            txtListTemplate.TextChanged += txtListTemplate_TextChanged;
        }

        /// <summary>
        /// Keeps the external content type box enabled and required only while the template,
        /// compared in lower case, equals "external list". It also enables or disables the verify
        /// button with it.
        /// </summary>
        private void txtListTemplate_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtListTemplate.K2Field.DesignTimeValue.ToLower().Equals("external list"))
            {
                txtExternalCT.IsEnabled = true;
                txtExternalCT.IsRequired = true;
                btnVerifyExternalContentType.IsEnabled = true;
            }
            else
            {
                txtExternalCT.IsEnabled = false;
                txtExternalCT.IsRequired = false;
                btnVerifyExternalContentType.IsEnabled = false;
            }
        }

        /// <summary>
        /// For Discussion, Hidden is used instead of Collapsed, so the navigation and template rows
        /// stay invisible but keep their layout space.
        /// </summary>
        private void ToggleControls()
        {
            //hide the navigation quick launch
            if (ListTemplateType == SourceCode.SharePoint.WebServices.K2SPListTemplateType.Discussion)
            {
                txbNewListNavigation.Visibility = Visibility.Hidden;
                txbNavigationDescription.Visibility = Visibility.Hidden;
                grdNavigation.Visibility = Visibility.Hidden;

                txbListTemplate.Visibility = Visibility.Hidden;
                grdListTemplate.Visibility = Visibility.Hidden;
                btnListTemplate.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Runs the same template and external content type checks as OnValidate, but stores
        /// nothing. It only reports an error or shows a success message.
        /// </summary>
        private void btnVerifyExternalContentType_Click(object sender, RoutedEventArgs e)
        {
            this.WizardHost.ChangeMouseCursorToWaiting();

            if (Validation.StandardValidation.IsEmpty(txtListTemplate))
            {
                ShowK2Error(txtListTemplate, BrowserResources.errorEmptyField.Replace("{0}", txbListTemplate.Text.Replace(":", "")));
            }
            else if (txtListTemplate.K2Field.DesignTimeValue.ToLower().Equals("external list"))
            {
                if (Validation.StandardValidation.IsEmpty(txtExternalCT))
                {
                    ShowK2Error(txtExternalCT, BrowserResources.errorEmptyField.Replace("{0}", txbECT.Text.Replace(":", "")));
                }
                else
                {
                    var l = new Lists(SiteURL);
                    if (!l.ExternalContentTypeExists(txtExternalCT.K2Field.DesignTimeValue, CredCache))
                    {
                        // Lists.ExternalContentTypeExists returned false for the entered value
                        // with the stored credentials.
                        ShowK2Error(txtExternalCT, "The external content type entered was not found. Please use the format: <entity name>;<entity namespace>.");
                    }
                    else
                    {
                        SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(WizardHost.WindowHandle, ModalWindowIconTypes.Information, "Success", "The entered External Content Type exists.", ModalWindowButtonTypes.OK);
                    }
                }
            }
            else
            {
                // Reached when a template is chosen but it is not an external list, so there is
                // nothing to verify.
                ShowK2Error(txtListTemplate, BrowserResources.errorExpectedTemplateExternalListsNotSet.Replace("{0}", txbListTemplate.Text.Replace(":", "")));
            }
        }

        private void btnListTemplate_Click(object sender, RoutedEventArgs e)
        {
            this.WizardHost.ChangeMouseCursorToWaiting();
            NewDialog();

            try
            {
                // Only document library bases get a custom dialog title. Other base types keep the
                // dialog's default.
                if (ListBaseType == SourceCode.SharePoint.WebServices.K2SPBaseType.DocumentLibrary)
                {
                    _browserDialog.BrowserTitle = "Document Library Template";
                }

                _browserDialog.Type = BrowserType.ListTemplates;
                _browserDialog.ListBaseType = ListBaseType;
                // Clears the parts so the dialog sees only the current site URL and not values
                // from an earlier setup.
                _browserDialog.SiteURL.Parts.Clear();
                _browserDialog.SiteURL.Parts.Add(SiteURL);
                // The dialog writes the chosen template into txtListTemplate, which triggers the
                // TextChanged handler.
                _browserDialog.ResultField = txtListTemplate;
                _browserDialog.CredentialCache = CredCache;
                _browserDialog.ShowDialog();

            }
            catch
            {
                // Any exception from setting up or showing the dialog becomes an error on the
                // template box.
                ShowK2Error(txtListTemplate, "There is a problem showing dialog");
                return;
            }
            finally
            {
                // Runs on every path, including the return in the catch, so the dialog is always
                // disposed and the cursor always reset.
                _browserDialog.Dispose();
                this.WizardHost.ResetMouseCursor();
            }
        }

        /// <summary>
        /// Raised when the user confirms in the dialog. ResultField was set to txtListTemplate
        /// before the dialog opened, and the chosen template's type replaces _listTemplateType.
        /// </summary>
        private void _browserDialog_OKClicked(object sender, EventArgs e)
        {
            txtListTemplate = _browserDialog.ResultField;
            _listTemplateType = _browserDialog.SelectedListTemplate.Type;
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Detaches handlers before disposing owned objects, then lets the base class dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_browserDialog != null)
                    _browserDialog.OKClicked -= _browserDialog_OKClicked;

                if (btnListTemplate != null)
                {
                    btnListTemplate.Click -= btnListTemplate_Click;
                    // The TextChanged handler is detached only inside the btnListTemplate null
                    // check.
                    txtListTemplate.TextChanged -= txtListTemplate_TextChanged;
                }
                if (_browserDialog != null)
                {
                    // The dialog is nulled after disposal so the field does not keep a disposed
                    // dialog.
                    _browserDialog.Dispose();
                    _browserDialog = null;
                }

                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                    _resMngr = null;
                }
            }

            base.Dispose(disposing);
        }
        #endregion
    }
    #endregion
}
