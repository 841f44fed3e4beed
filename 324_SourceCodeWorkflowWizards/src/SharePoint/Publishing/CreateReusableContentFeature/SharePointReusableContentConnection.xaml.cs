/*
 * Lets the user choose the SharePoint site, list, folder, content type and, for the two reuse
 * actions, an item ID for a publishing server event, and stores them on a
 * SharePointReusableContent object. Bind copies that object's fields into the textboxes, and Save
 * copies them back; Save runs whenever the page is left and after validation passes. OnValidate
 * runs the shared SharePointValidation checks and routes each error to its textbox, then checks
 * the folder and the item ID against rules that depend on the event's publishing action. The
 * browse buttons open a DialogWindow that writes the choice into the matching textbox, and MyOK
 * then updates the link to the design-time values. InitializePage must run before the textboxes
 * are used: it runs from OnSetPluginContext, or from OnActivate when no Wizard is attached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SPSharedResources = SourceCode.Workflow.Wizards.SharePoint.Common.Resources.Shared;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Design.EnvironmentSettings;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.CreateReusableContentFeature
{
    /// <summary>
    /// Interaction logic for SharePointReusableContentConnection.xaml
    /// </summary>
    public partial class SharePointReusableContentConnection : WizardPage
    {
        #region Delcarations

        /// <summary>
        /// 
        /// </summary>
        private ResManager _resourceManager;
        /// <summary>
        /// 
        /// </summary>
        private IWizardHostService _wizardHostService;
        /// <summary>
        /// 
        /// </summary>
        private IModalWindow _modalWindow;

        /// <summary>
        /// 
        /// </summary>
        private DialogWindow _sharePointBrowserWindow;
        /// <summary>
        /// 
        /// </summary>
        private SharePointReusableContent _sharePointReusableContent;
        /// <summary>
        /// 
        /// </summary>
        private SharePointValidation _sharePointValidation;

        #endregion

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataObj"></param>
        public SharePointReusableContentConnection(PersistableContainerObject dataObj)
            : base(dataObj)
        {
            // The named XAML controls are only assigned by InitializeComponent, so it must run
            // before the item ID textbox is subscribed to; otherwise the next line would fail on a
            // null field.
            InitializeComponent();
            // The Loaded handler is empty; it is subscribed here and unsubscribed again in
            // Dispose.
            this.Loaded += new System.Windows.RoutedEventHandler(SharePointReusableContentConnection_Loaded);
            // For each part added to the item ID textbox, this handler returns a boolean to the
            // textbox; only Integer and String data field parts get true.
            this.K2TxTSharePointContentReuseItemID.AddingFieldPart += new AddingPartHandler(K2TxTSharePointContentReuseItemID_AddingFieldPart);
        }

        #endregion

        #region Properties

        /// <summary>
        /// 
        /// </summary>
        private PublishingServerEventItem EventItem
        {
            // Uses an 'as' cast, so a DataObject that is not a PublishingServerEvent gives a
            // NullReferenceException here rather than a cast error; almost every member of the
            // page reads EventItem.
            get { return (this.DataObject as PublishingServerEvent).EventItem; }
        }

        /// <summary>
        /// 
        /// </summary>
        public IWizardHostService WizardHost
        {
            get { return _wizardHostService; }
            set { _wizardHostService = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public PublishingServerEventWizardDefinition WizardDefinition
        {
            // Goes through Event to reach WizardDefinition and then casts with 'as'; any other
            // definition type yields null, and callers use SharePointSite, SharePointList and
            // SharePointContentType without checking for that.
            get { return ((Event)(this.DataObject as PublishingServerEvent)).WizardDefinition as PublishingServerEventWizardDefinition; }
        }

        /// <summary>
        /// 
        /// </summary>
        public SharePointReusableContent SharePointReusableContent
        {
            get
            {
                // For ReuseContentMultipleFromLibrary and ReuseContentSingleFromLibrary the event
                // item's own object is returned and anything passed to the setter is ignored; for
                // every other action the setter's value is returned, which stays null until
                // something assigns it.
                if ((this.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.ReuseContentMultipleFromLibrary)
                    || (this.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.ReuseContentSingleFromLibrary))
                {
                    return this.EventItem.SharePointReusableContent;
                }

                // Bind checks this value for null, but Save and OnDeactivate use it directly, so
                // non-reuse actions need the setter called before the page is left.
                return _sharePointReusableContent;
            }
            set
            {
                _sharePointReusableContent = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public SharePointValidation SharePointValidation
        {
            get
            {
                // Built lazily and only once the host service has been assigned; until then the
                // getter returns null (or whatever the setter stored), and every caller
                // dereferences the result without a check.
                if ((_wizardHostService != null) && (_sharePointValidation == null))
                {
                    // The validator is given the host service, the event item and its credential
                    // cache, and the same instance is reused for the rest of the page's life.
                    _sharePointValidation = new SharePointValidation(_wizardHostService, this.EventItem, this.EventItem.CredentialCache);
                }

                return _sharePointValidation;
            }
            set { _sharePointValidation = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public ResManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    // Created on first use under this resource base name and disposed in Dispose.
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public CultureInfo CultureInfo
        {
            // Read again on each call, so a later change to the UI culture affects the next
            // resource lookup.
            get { return CultureInfo.CurrentUICulture; }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// OnInitialized
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// OnActivate
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            // true is set to indicate the page can be viewed
            if (this.Wizard == null)
            {
                // With no Wizard attached the page is hosted through WizardHost, so it is fully
                // initialized here; LoadData then runs a second time after InitializePage has
                // already called it, which rebinds the fields and refreshes the link once more.
                this.InitializePage();
                this.LoadData();
            }
            else
            {
                // With a Wizard attached, only the rebinding and the link refresh run here.
                this.LoadData();
            }

            return base.OnActivate();
        }

        /// <summary>
        /// OnDeactivate
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            // always save the data before leaving a page
            this.Save();

            // Save runs before the base call, so the textbox values are written to
            // SharePointReusableContent whichever way the page is left.
            return base.OnDeactivate();
        }

        /// <summary>
        /// OnValidate
        /// </summary>
        /// <returns></returns>
        protected override bool OnValidate()
        {
            // The empty list is replaced by the out parameter of the evaluation call below.
            List<SharePointValidation.SharePointEvaluationError> error = new List<SharePointValidation.SharePointEvaluationError>();
            bool validationOk = false;
            // Local copies are passed by ref so the validator can replace them; they are written
            // back to the wizard definition only when the result is OK, so a cancelled evaluation
            // leaves the definition as it was.
            K2Field sharePointSite = this.WizardDefinition.SharePointSite;
            K2Field sharePointList = this.WizardDefinition.SharePointList;
            K2Field sharePointContentType = this.WizardDefinition.SharePointContentType;
            // This checks site, list and content type in one call, with content type passed as
            // required and lists as the browser type.
            if (this.SharePointValidation.EvaluateDesignTimeSharePointContentType(this.K2TxTSharePointSite, ref sharePointSite, this.K2TxTSharePointList, ref sharePointList, this.K2TxTSharePointContentType, ref sharePointContentType, true, true, BrowserType.Lists, out error) == ModalWindowButtonTypes.OK)
            {
                this.WizardDefinition.SharePointSite = sharePointSite;
                this.WizardDefinition.SharePointList = sharePointList;
                this.WizardDefinition.SharePointContentType = sharePointContentType;
                validationOk = true;
            }

            if (!validationOk)
            {
                // Each error is shown on the textbox for its type, and any other type is ignored.
                // The page returns false even if the evaluation failed without adding any errors.
                foreach (SharePointValidation.SharePointEvaluationError item in error)
                {
                    switch (item.SharePointErrorType)
                    {
                        case SharePointValidation.eSharePointErrorType.SharePointSite:
                            this.ShowK2Error(this.K2TxTSharePointSite, item.ErrorMessage);
                            break;
                        case SharePointValidation.eSharePointErrorType.SharePointList:
                            this.ShowK2Error(this.K2TxTSharePointList, item.ErrorMessage);
                            break;
                        case SharePointValidation.eSharePointErrorType.SharePointContentType:
                            this.ShowK2Error(this.K2TxTSharePointContentType, item.ErrorMessage);
                            break;
                        default:
                            break;
                    }
                }

                return false;
            }

            // Validate Folder
            if (!this.IsValidSharePointFolder())
            {
                // IsValidSharePointFolder accepts an empty folder, so this error only appears for
                // a folder value that is entered but fails evaluation.
                this.ShowK2Error(this.K2TxTSharePointFolder, SPSharedResources.errorInvalidFolder);
                return false;
            }
            else
            {
                // Clears any folder error left from an earlier failed attempt.
                this.HideK2Error(this.K2TxTSharePointFolder);
            }

            // Validate Content Reuse Item ID
            if (this.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.ReuseContentMultipleFromLibrary)
            {
                // For multiple-item reuse the item ID is required; an empty field fails at once.
                if (this.K2TxTSharePointContentReuseItemID.IsEmpty)
                {
                    this.ShowK2Error(this.K2TxTSharePointContentReuseItemID, SPSharedResources.errorInvalidListItemID);
                    return false;
                }
                else
                {
                    // Only a field the validator treats as a value-type part is parsed; a field
                    // built from other parts skips the numeric check.
                    if (this.SharePointValidation.IsValueTypePartField(this.K2TxTSharePointContentReuseItemID.K2Field))
                    {
                        int designItemId = -1;
                        // TryParse must succeed: "42" passes, while "abc", "4.5" or "3000000000"
                        // (too big for Int32) fail and show the invalid item ID error.
                        if (!Int32.TryParse(this.K2TxTSharePointContentReuseItemID.DesignTimeValue, out designItemId))
                        {
                            this.ShowK2Error(this.K2TxTSharePointContentReuseItemID, SPSharedResources.errorInvalidListItemID);
                            return false;
                        }
                    }
                }
            }
            // For single-item reuse the item ID is optional, but when one is given it must not be
            // a value-type part; only the non-value parts the textbox accepts get through.
            if (this.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.ReuseContentSingleFromLibrary)
            {
                if (!this.K2TxTSharePointContentReuseItemID.IsEmpty)
                {
                    if (this.SharePointValidation.IsValueTypePartField(this.K2TxTSharePointContentReuseItemID.K2Field))
                    {
                        this.ShowK2Error(this.K2TxTSharePointContentReuseItemID, SPSharedResources.errorInvalidListItemID);
                        return false;
                    }
                }
            }

            // Saves on success as well, so the entered values are stored even if the page is not
            // deactivated.
            this.Save();

            return base.OnValidate();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected internal virtual string OnGetInfoTipText()
        {
            // Looks up this key through the page's resource manager in the current UI culture.
            return this.ResourceManager.GetString("TODO_INFOTIP", this.CultureInfo);
        }

        /// <summary>
        /// 
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            // The plugin context is set at this point, so InitializePage can now wire the
            // textboxes to a Wizard or to the host's current wizard.
            this.InitializePage();
        }

        #endregion

        #region Events

        #region TextBlock Events

        /// <summary>
        /// MouseDown Event TxTDesignTimeValues
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxTDesignTimeValues_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Evaluate Design Time Values
            K2Field sharePointSite = this.WizardDefinition.SharePointSite;
            // Works on copies of the definition's fields, which are committed below only when the
            // chosen editor returns OK.
            K2Field sharePointList = this.WizardDefinition.SharePointList;
            K2Field sharePointContentType = this.WizardDefinition.SharePointContentType;

            ModalWindowButtonTypes buttonType = ModalWindowButtonTypes.OK;

            // The most specific field that has parts picks the editor: content type first, then
            // list, then site. For example, a site with parts but an empty list and content type
            // opens only EditSharePointSite.
            if (sharePointContentType.Parts.Count != 0)
            {
                buttonType = this.SharePointValidation.EditSharePointContentType(this.K2TxTSharePointSite, ref sharePointSite, this.K2TxTSharePointList, ref sharePointList, this.K2TxTSharePointContentType, ref sharePointContentType, true, BrowserType.Lists);
            }
            else if (sharePointList.Parts.Count != 0)
            {
                buttonType = this.SharePointValidation.EditSharePointList(this.K2TxTSharePointSite, ref sharePointSite, this.K2TxTSharePointList, ref sharePointList, BrowserType.Lists);
            }
            else if (sharePointSite.Parts.Count != 0)
            {
                buttonType = this.SharePointValidation.EditSharePointSite(this.K2TxTSharePointSite, ref sharePointSite);
            }

            // If none of the three fields has parts, buttonType stays OK and the unchanged values
            // are written back to the definition.
            if (buttonType == ModalWindowButtonTypes.OK)
            {
                // Save Values
                this.WizardDefinition.SharePointSite = sharePointSite;
                this.WizardDefinition.SharePointList = sharePointList;
                this.WizardDefinition.SharePointContentType = sharePointContentType;
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes the objects the page created and detaches the handlers it attached. The block
        /// after the if clears fields whether or not disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_resourceManager != null)
                {
                    // The resource manager is disposed but only set to null further down, after
                    // the disposing check.
                    _resourceManager.Dispose();
                }

                if (_sharePointValidation != null)
                {
                    _sharePointValidation.Dispose();
                }

                if (_modalWindow != null)
                {
                    _modalWindow.Dispose();
                    _modalWindow = null;
                }

                if (_sharePointBrowserWindow != null)
                {
                    // Detaches every handler that any of the three Read methods may have attached,
                    // because the field holds whichever browser was opened last; for a standard
                    // event, removing a handler that was never added does nothing.
                    _sharePointBrowserWindow.OKClicked -= SharePointBrowserWindowList_OKClicked;
                    _sharePointBrowserWindow.OKClicked -= MyOK;
                    _sharePointBrowserWindow.CancelClicked -= MyCancel;
                    _sharePointBrowserWindow.OKClicked -= SharePointBrowserWindowFolder_OKClicked;
                    _sharePointBrowserWindow.OKClicked -= MyOK;
                    _sharePointBrowserWindow.CancelClicked -= MyCancel;
                    _sharePointBrowserWindow.OKClicked -= SharePointBrowserWindowCT_OKClicked;
                    _sharePointBrowserWindow.OKClicked -= MyOK;
                    _sharePointBrowserWindow.CancelClicked -= MyCancel;
                    _sharePointBrowserWindow.Dispose();
                    _sharePointBrowserWindow = null;
                }

                if (_sharePointReusableContent != null)
                {
                    // Only the page-held object is disposed here; for the reuse actions the getter
                    // returns the event item's object, and that object is left alone.
                    _sharePointReusableContent.Dispose();
                }

                if (this.K2TxTSharePointContentReuseItemID != null)
                {
                    // Detaches the handler attached in the constructor before the textbox is
                    // disposed and its field cleared.
                    this.K2TxTSharePointContentReuseItemID.AddingFieldPart -= new AddingPartHandler(K2TxTSharePointContentReuseItemID_AddingFieldPart);
                    this.K2TxTSharePointContentReuseItemID.Dispose();
                    this.K2TxTSharePointContentReuseItemID = null;
                }

                if (this.K2TxTSharePointContentType != null)
                {
                    this.K2TxTSharePointContentType.Dispose();
                    this.K2TxTSharePointContentType = null;
                }

                if (this.K2TxTSharePointFolder != null)
                {
                    this.K2TxTSharePointFolder.Dispose();
                    this.K2TxTSharePointFolder = null;
                }

                if (this.K2TxTSharePointList != null)
                {
                    this.K2TxTSharePointList.Dispose();
                    this.K2TxTSharePointList = null;
                }

                if (this.K2TxTSharePointSite != null)
                {
                    this.K2TxTSharePointSite.Dispose();
                    this.K2TxTSharePointSite = null;
                }

                this.Loaded -= new System.Windows.RoutedEventHandler(SharePointReusableContentConnection_Loaded);
            }
            // These references are cleared even when disposing is false, before the base class
            // finishes its own disposal.
            _wizardHostService = null;
            _resourceManager = null;
            this.TxTDesignTimeValues = null;
            _sharePointValidation = null;
            _sharePointReusableContent = null;
            base.Dispose(disposing);
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Loades the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void SharePointReusableContentConnection_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MyCancel(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MyOK(object sender, EventArgs e)
        {
            // Evaluate Design Time Link
            this.EvaluateDesignTimeLink();
        }

        /// <summary>
        /// Handles the Click event of the CMDReadSharePointList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CMDReadSharePointList_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The site must pass evaluation and the top-level site check before the list browser
            // opens; on failure the validator's last ErrorMessage is shown on the site textbox.
            bool valid = this.IsValidSharePointSite(true);
            if (!valid)
            {
                this.ShowK2Error(this.K2TxTSharePointSite, this.SharePointValidation.ErrorMessage);
                return;
            }

            // Read SharePoint List
            this.ReadSharePointList(this.SharePointValidation.GetSharePointSite(this.K2TxTSharePointSite, this.WizardDefinition.SharePointSite));
        }

        /// <summary>
        /// Handles the Click event of the CMDReadSharePointFolder control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CMDReadSharePointFolder_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool valid = this.IsValidSharePointSite(true);
            if (!valid)
            {
                this.ShowK2Error(this.K2TxTSharePointSite, this.SharePointValidation.ErrorMessage);
                return;
            }

            // The folder browser needs both a valid site and a valid list, because it browses
            // inside the list's design-time value.
            valid = this.IsValidSharePointList(true);
            if (!valid)
            {
                this.ShowK2Error(this.K2TxTSharePointList, this.SharePointValidation.ErrorMessage);
                return;
            }

            // Read SharePoint Folder
            this.ReadSharePointFolder(this.SharePointValidation.GetSharePointSite(this.K2TxTSharePointSite, this.WizardDefinition.SharePointSite));
        }

        /// <summary>
        /// Handles the Click event of the CMDReadSharePointContentType control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CMDReadSharePointContentType_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool valid = this.IsValidSharePointSite(true);
            if (!valid)
            {
                this.ShowK2Error(this.K2TxTSharePointSite, this.SharePointValidation.ErrorMessage);
                return;
            }

            valid = this.IsValidSharePointList(true);
            if (!valid)
            {
                this.ShowK2Error(this.K2TxTSharePointList, this.SharePointValidation.ErrorMessage);
                return;
            }

            // The content type browser is given the list's design-time value as a string, which
            // becomes the browser's ParentValue.
            this.ReadSharePointContentType(this.SharePointValidation.GetSharePointSite(this.K2TxTSharePointSite, this.WizardDefinition.SharePointSite), this.SharePointValidation.GetSharePointList(this.K2TxTSharePointList, this.WizardDefinition.SharePointList).DesignTimeValue);
        }

        /// <summary>
        /// Handles the Click event of the CMDSharePointSiteTest control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CMDSharePointSiteTest_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Testing Site URL
            if (this.Wizard != null)
            {
                // Tests the raw design-time value of the site textbox with the event item's
                // credentials; when no Wizard is attached, the host's current wizard is cast with
                // 'as' to PropertyWizard, which gives null for any other wizard type.
                WizardHelper.TestConnection(this.Wizard, this.K2TxTSharePointSite.DesignTimeValue, this.EventItem.CredentialCache);
            }
            else
            {
                WizardHelper.TestConnection((this.WizardHost.CurrentWizard as PropertyWizard), this.K2TxTSharePointSite.DesignTimeValue, this.EventItem.CredentialCache);
            }
        }

        /// <summary>
        /// Adding Field Parts
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="part"></param>
        /// <returns></returns>
        private bool K2TxTSharePointContentReuseItemID_AddingFieldPart(object sender, K2FieldPart part)
        {
            // Check if part is DataFieldPart
            if (part is DataFieldPart)
            {
                // Multi-instance shanges are only allowed with String and Integer values
                if (((part as DataFieldPart).Type == SourceCode.Workflow.Authoring.DataTypes.Integer) ||
                    ((part as DataFieldPart).Type == SourceCode.Workflow.Authoring.DataTypes.String))
                {
                    // A DataFieldPart gets true only if its type is Integer or String; a Date or
                    // Boolean data field, for example, gets false.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Any part that is not a DataFieldPart gets false, whatever its content.
                return false;
            }
        }

        /// <summary>
        /// Determines whether [is valid share point site].
        /// </summary>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <returns></returns>
        private bool IsValidSharePointSite(bool required)
        {
            // Passed by ref so the evaluation can replace it; it is stored back on the definition
            // only when the result is OK.
            K2Field sharePointSite = this.WizardDefinition.SharePointSite;
            bool validationOk = false;
            if (this.SharePointValidation.EvaluateDesignTimeSharePointSite(this.K2TxTSharePointSite, ref sharePointSite, required) == ModalWindowButtonTypes.OK)
            {
                this.WizardDefinition.SharePointSite = sharePointSite;
                validationOk = true;
                // On success the method returns the top-level site check for the resolved site, so
                // a site that evaluates fine but is not top level still gives false to the browse
                // handlers.
                return this.SharePointValidation.IsTopLevelSite(this.SharePointValidation.GetSharePointSite(this.K2TxTSharePointSite, this.WizardDefinition.SharePointSite));
            }

            // This is reached only when the evaluation did not return OK, so it is always false.
            return validationOk;
        }

        /// <summary>
        /// Determines whether [is valid share point list].
        /// </summary>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <returns></returns>
        private bool IsValidSharePointList(bool required)
        {
            // Site and list are evaluated together, so a changed site can also be written back
            // here along with the list.
            K2Field sharePointSite = this.WizardDefinition.SharePointSite;
            K2Field sharePointList = this.WizardDefinition.SharePointList;
            bool validationOk = false;
            if (this.SharePointValidation.EvaluateDesignTimeSharePointList(this.K2TxTSharePointSite, ref sharePointSite, this.K2TxTSharePointList, ref sharePointList, required, BrowserType.Lists) == ModalWindowButtonTypes.OK)
            {
                this.WizardDefinition.SharePointSite = sharePointSite;
                this.WizardDefinition.SharePointList = sharePointList;
                validationOk = true;
            }
            return validationOk;
        }

        /// <summary>
        /// Determines whether [is valid share point folder].
        /// </summary>
        /// <returns></returns>
        private bool IsValidSharePointFolder()
        {
            // Folder is not required
            if (this.K2TxTSharePointFolder.IsEmpty)
                return true;

            // Folder evaluation works on the textbox alone and changes no definition field, unlike
            // the site, list and content type checks.
            bool validationOk = false;
            if (this.SharePointValidation.EvaluateDesignTimeSharePointFolder(this.K2TxTSharePointFolder) == true)
            {
                validationOk = true;
            }
            return validationOk;
        }

        /// <summary>
        /// Determines whether [is valid share point content type] [the specified required].
        /// </summary>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <returns>
        ///   <c>true</c> if [is valid share point content type] [the specified required]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsValidSharePointContentType(bool required)
        {
            // Content type is required
            K2Field sharePointSite = this.WizardDefinition.SharePointSite;
            // Runs the same content type evaluation as OnValidate's first step, but lets the
            // caller decide whether the field is required and collects no error list.
            K2Field sharePointList = this.WizardDefinition.SharePointList;
            K2Field sharePointContentType = this.WizardDefinition.SharePointContentType;
            bool validationOk = false;
            if (this.SharePointValidation.EvaluateDesignTimeSharePointContentType(this.K2TxTSharePointSite, ref sharePointSite, this.K2TxTSharePointList, ref sharePointList, this.K2TxTSharePointContentType, ref sharePointContentType, required, true, BrowserType.Lists) == ModalWindowButtonTypes.OK)
            {
                this.WizardDefinition.SharePointSite = sharePointSite;
                this.WizardDefinition.SharePointList = sharePointList;
                this.WizardDefinition.SharePointContentType = sharePointContentType;
                validationOk = true;
            }
            return validationOk;
        }

        /// <summary>
        /// 
        /// </summary>
        private void InitializeResources()
        {
            // Applies this page's localized resources to its controls through the lazily created
            // resource manager.
            this.ResourceManager.InitializeResources(this);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sharePointSite"></param>
        private void ReadSharePointList(K2Field sharePointSite)
        {
            try
            {
                // Every browse call creates a new DialogWindow and keeps it in the field,
                // replacing the previous one, so that Dispose can detach and dispose the last
                // browser opened.
                _sharePointBrowserWindow = new DialogWindow(_wizardHostService);
                _sharePointBrowserWindow.OKClicked += SharePointBrowserWindowList_OKClicked;
                _sharePointBrowserWindow.Type = SourceCode.Workflow.Wizards.SharePoint.Browser.BrowserType.Lists;
                // Limits the list browser to generic list templates.
                _sharePointBrowserWindow.ListTemplateTypes = new SourceCode.SharePoint.WebServices.K2SPListTemplateType[] { 
                    SourceCode.SharePoint.WebServices.K2SPListTemplateType.GenericList
                };
                _sharePointBrowserWindow.SiteURL = sharePointSite;
                _sharePointBrowserWindow.CredentialCache = this.EventItem.CredentialCache;
                // The browser writes the selected list into this textbox when it returns the
                // selected object.
                _sharePointBrowserWindow.ResultField = K2TxTSharePointList;
                // Added after the type-specific handler, so on OK the empty list handler runs
                // first and MyOK then refreshes the design-time link.
                _sharePointBrowserWindow.OKClicked += new EventHandler(MyOK);
                _sharePointBrowserWindow.CancelClicked += new EventHandler(MyCancel);
                _sharePointBrowserWindow.ReturnSelectedObject = true;
                _sharePointBrowserWindow.ShowDialog();
            }
            catch
            {
                // Any exception while setting up or showing the browser is shown as an
                // invalid-site error on the list textbox.
                this.ShowK2Error(this.K2TxTSharePointList, SPSharedResources.errorInvalidSite);
            }
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="sharePointSite"></param>
        private void ReadSharePointFolder(K2Field sharePointSite)
        {
            try
            {
                // Same setup as the list browser, but for folders, with the target textbox being
                // the folder field.
                _sharePointBrowserWindow = new DialogWindow(_wizardHostService);
                _sharePointBrowserWindow.OKClicked += SharePointBrowserWindowFolder_OKClicked;
                _sharePointBrowserWindow.Type = SourceCode.Workflow.Wizards.SharePoint.Browser.BrowserType.Folders;
                _sharePointBrowserWindow.SiteURL = sharePointSite;
                _sharePointBrowserWindow.CredentialCache = this.EventItem.CredentialCache;
                _sharePointBrowserWindow.ResultField = K2TxTSharePointFolder;
                // The list's design-time value is the parent, so only folders inside the chosen
                // list are offered.
                _sharePointBrowserWindow.ParentValue = this.SharePointValidation.GetSharePointList(this.K2TxTSharePointList, this.WizardDefinition.SharePointList).DesignTimeValue;
                _sharePointBrowserWindow.OKClicked += new EventHandler(MyOK);
                _sharePointBrowserWindow.CancelClicked += new EventHandler(MyCancel);
                _sharePointBrowserWindow.ReturnSelectedObject = true;
                _sharePointBrowserWindow.ShowDialog();
            }
            catch
            {
                // Setup or browsing failures appear as an invalid-site error on the folder
                // textbox.
                this.ShowK2Error(this.K2TxTSharePointFolder, SPSharedResources.errorInvalidSite);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sharePointSite"></param>
        /// <param name="sharePointList"></param>
        private void ReadSharePointContentType(K2Field sharePointSite, string sharePointList)
        {
            try
            {
                _sharePointBrowserWindow = new DialogWindow(_wizardHostService);
                _sharePointBrowserWindow.OKClicked += SharePointBrowserWindowCT_OKClicked;
                _sharePointBrowserWindow.Type = SourceCode.Workflow.Wizards.SharePoint.Browser.BrowserType.ContentTypes;
                // The list name passed in by the click handler scopes the content types shown.
                _sharePointBrowserWindow.ParentValue = sharePointList;
                _sharePointBrowserWindow.SiteURL = sharePointSite;
                _sharePointBrowserWindow.CredentialCache = this.EventItem.CredentialCache;
                _sharePointBrowserWindow.ResultField = K2TxTSharePointContentType;
                _sharePointBrowserWindow.OKClicked += new EventHandler(MyOK);
                _sharePointBrowserWindow.CancelClicked += new EventHandler(MyCancel);
                _sharePointBrowserWindow.ReturnSelectedObject = true;
                _sharePointBrowserWindow.ShowDialog();
            }
            catch 
            {
                // Failures here are reported on the list textbox.
                this.ShowK2Error(this.K2TxTSharePointList, SPSharedResources.errorInvalidSite);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SharePointBrowserWindowList_OKClicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SharePointBrowserWindowFolder_OKClicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SharePointBrowserWindowCT_OKClicked(object sender, EventArgs e)
        {
        }



        /// <summary>
        /// 
        /// </summary>
        private void InitializePage()
        {
            // Fixes the help topic for this page. The steps below must run in this order: LoadData
            // binds the fields first, then the textboxes get their context services and flags,
            // then resources are applied and the page context is loaded.
            this.PageHelpIndex = "20016";

            // Data is bound before the CALRELIO controls are initialized and the resources are
            // loaded.
            this.LoadData();

            // Initialize CALRELIO Controls
            this.InitializeK2();

            // Initialize Resources
            this.InitializeResources();

            // Load Page Context
            this.LoadPageContext();
        }

        /// <summary>
        /// 
        /// </summary>
        private void LoadData()
        {
            // Bind does nothing when SharePointReusableContent is null, but the row layout and the
            // link below are still updated.
            this.Bind();

            if ((this.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.PublishToLibraryOrChildSite) ||
                (this.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CreateReusableContent))
            {
                // Row index 6 of the grid is given zero height for the publish-to-library and
                // create-reusable-content actions and automatic height for all other actions, so
                // the grid must keep at least seven rows.
                this.gridSharePointContentReuseConnection.RowDefinitions[6].Height = new System.Windows.GridLength(0d);
            } 
            else 
            {
                this.gridSharePointContentReuseConnection.RowDefinitions[6].Height = new System.Windows.GridLength(0d, System.Windows.GridUnitType.Auto);
            }

            // Refreshes the design-time link after binding, so it matches the definition's current
            // fields.
            this.EvaluateDesignTimeLink();
        }

        /// <summary>
        /// 
        /// </summary>
        private void Bind()
        {
            // Each textbox is given the stored field itself, so what the user types ends up in
            // that field object; Save then assigns each textbox's field back.
            if (this.SharePointReusableContent != null)
            {
                this.K2TxTSharePointSite.K2Field = this.SharePointReusableContent.PublishingServer.SharePointSite;
                this.K2TxTSharePointList.K2Field = this.SharePointReusableContent.PublishingServer.SharePointList;
                this.K2TxTSharePointFolder.K2Field = this.SharePointReusableContent.PublishingServer.SharePointFolder;
                if ((this.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.ReuseContentMultipleFromLibrary) ||
                    (this.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.ReuseContentSingleFromLibrary))
                {
                    // The item ID is bound only for the two reuse actions; for other actions the
                    // textbox keeps whatever field it already had.
                    this.K2TxTSharePointContentReuseItemID.K2Field = this.SharePointReusableContent.ItemID;
                }
                this.K2TxTSharePointContentType.K2Field = this.SharePointReusableContent.SharePointContentType;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void LoadPageContext()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        private void InitializeK2()
        {
            //  CALRELIO Supporting
            if (this.Wizard != null)
            {
                // Only the site textbox is registered with the SharePointURL context type; the
                // others get a plain context service from the Wizard, or from the host's current
                // wizard when no Wizard is attached.
                Shared.AddContextService(this.K2TxTSharePointSite, this.Wizard, typeof(SharePointURL));
            }
            else
            {
                Shared.AddContextService(this.K2TxTSharePointSite, (this.WizardHost.CurrentWizard as PropertyWizard), typeof(SharePointURL));
            }
            // The site textbox gets four flags here, and the list and content type textboxes get a
            // single true, while the folder gets false.
            Shared.SetK2TextboxProperties(this.K2TxTSharePointSite, true, true, true, false);
            this.K2TxTSharePointSite.ContextBrowserButton = this.CMDK2CTXSharePointSite;

            if (this.Wizard != null)
            {
                Shared.AddContextService(this.K2TxTSharePointList, this.Wizard);
            }
            else
            {
                Shared.AddContextService(this.K2TxTSharePointList, (this.WizardHost.CurrentWizard as PropertyWizard));
            }
            Shared.SetK2TextboxProperties(this.K2TxTSharePointList, true);
            this.K2TxTSharePointList.ContextBrowserButton = this.CMDK2CTXSharePointList;

            if (this.Wizard != null)
            {
                Shared.AddContextService(this.K2TxTSharePointFolder, this.Wizard);
            }
            else
            {
                Shared.AddContextService(this.K2TxTSharePointFolder, (this.WizardHost.CurrentWizard as PropertyWizard));
            }
            Shared.SetK2TextboxProperties(this.K2TxTSharePointFolder, false);
            this.K2TxTSharePointFolder.ContextBrowserButton = this.CMDK2CTXSharePointFolder;

            if (this.Wizard != null)
            {
                Shared.AddContextService(this.K2TxTSharePointContentReuseItemID, this.Wizard);
            }
            else
            {
                Shared.AddContextService(this.K2TxTSharePointContentReuseItemID, (this.WizardHost.CurrentWizard as PropertyWizard));
            }
            // The item ID textbox is limited to DataFieldPart with flag false for single-item
            // reuse and true for multiple-item reuse; for any other action these properties are
            // not set.
            if (this.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.ReuseContentSingleFromLibrary)
            {
                Shared.SetK2TextboxProperties(this.K2TxTSharePointContentReuseItemID, false, typeof(DataFieldPart));
            } 
            else if (this.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.ReuseContentMultipleFromLibrary)
            {
                Shared.SetK2TextboxProperties(this.K2TxTSharePointContentReuseItemID, true, typeof(DataFieldPart));
            }
            // The browser button is attached for every action, including those whose item ID row
            // LoadData hides.
            this.K2TxTSharePointContentReuseItemID.ContextBrowserButton = this.CMDK2CTXSharePointContentReuseItemID;
            
            if (this.Wizard != null)
            {
                Shared.AddContextService(this.K2TxTSharePointContentType, this.Wizard);
            }
            else
            {
                Shared.AddContextService(this.K2TxTSharePointContentType, (this.WizardHost.CurrentWizard as PropertyWizard));
            }
            Shared.SetK2TextboxProperties(this.K2TxTSharePointContentType, true);
            this.K2TxTSharePointContentType.ContextBrowserButton = this.CMDK2CTXSharePointContentType;
        }

        /// <summary>
        /// Evaluates the design time link.
        /// </summary>
        private void EvaluateDesignTimeLink()
        {
            // Evaluate Visibility
            if (this.WizardDefinition.SharePointSite.Parts.Count != 0)
            {
                // The link is shown and enabled if any one of site, list or content type has at
                // least one part; the nested checks only settle which branch sets the same result.
                this.TxTDesignTimeValues.IsEnabled = true;
                this.TxTDesignTimeValues.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                if (this.WizardDefinition.SharePointList.Parts.Count != 0)
                {
                    this.TxTDesignTimeValues.IsEnabled = true;
                    this.TxTDesignTimeValues.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    if (this.WizardDefinition.SharePointContentType.Parts.Count != 0)
                    {
                        this.TxTDesignTimeValues.IsEnabled = true;
                        this.TxTDesignTimeValues.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        this.TxTDesignTimeValues.IsEnabled = false;
                        // Hidden, unlike Collapsed, keeps the link's space in the layout, so the
                        // page does not shift when it appears.
                        this.TxTDesignTimeValues.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
        }

        #region Save Data
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private bool Save()
        {
            // save info to the exposed property
            this.SharePointReusableContent.PublishingServer.SharePointSite = this.K2TxTSharePointSite.K2Field;
            // Writes each textbox's current field back to the shared object; it throws if
            // SharePointReusableContent is null, which can happen for non-reuse actions when
            // nothing has assigned it.
            this.SharePointReusableContent.PublishingServer.SharePointList = this.K2TxTSharePointList.K2Field;
            this.SharePointReusableContent.PublishingServer.SharePointFolder = this.K2TxTSharePointFolder.K2Field;
            if ((this.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.ReuseContentMultipleFromLibrary) ||
                (this.EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.ReuseContentSingleFromLibrary))
            {
                // The item ID is stored only for the two reuse actions, matching Bind.
                this.SharePointReusableContent.ItemID = this.K2TxTSharePointContentReuseItemID.K2Field;
            }
            this.SharePointReusableContent.SharePointContentType = this.K2TxTSharePointContentType.K2Field;

            // Always returns true; none of the callers in this file check the result.
            return true;
        }
        #endregion
        #endregion
    }
}
