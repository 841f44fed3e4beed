/*
 * Runs a wizard page that sets what a workflow form does after submit: show a message, call a form
 * rule, or navigate to a form or URL. It also sets where the workflow view strip sits and,
 * optionally, an item reference built from the form's views. The constructor fills the labels and
 * calls Init, which copies ConstructorInfo into fields and starts two asynchronous service calls:
 * PopulateActions loads the current action and PopulateStateRules fills the rule list. Init then
 * calls InitializeControls, which first starts a reference lookup through LoadTheViews. The
 * lookup's callback, TestItemReferences, decides whether references are available and calls
 * InitializeControls again to apply the reference state. GetResultXml writes the choices back as
 * an ActionSettings element, and BeforeNext passes the chosen reference to the DataBindings page
 * that OnActivated found in the wizard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
using System.Windows.Input;
using System.ServiceModel;
using Sourcecode.WebDesigner.Designer;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins
{
    public partial class ActionSettingsItemReferences : UserControl, IWizardControl, IDisposable, IDragDrop, IActivityContextParameter
    {
        #region ConstructorInfo
        /// <summary>
        /// Holds the inputs that Init copies into the private fields. Init(ConstructorInfo) swaps
        /// in a new instance and runs the whole load again. UserState travels with both service
        /// calls and the reference lookup, and comes back in the CallBackArgs of
        /// OnItemReferenceLoaded. ConfiguredActionSettings is expected in the ActionSettings shape
        /// that GetResultXml produces.
        /// </summary>
        public class ConstructorInfo
        {
            public ConstructorInfo() { }
            public string FormId { get; set; }
            public string FormName { get; set; }
            public string SmoConnection { get; set; }
            public string StateId { get; set; }
            public string StateName { get; set; }
            public string ActivityName { get; set; }
            public string ModifiedDate { get; set; }
            public bool IsReferenceMapped { get; set; }
            public bool IsFirstRun { get; set; }
            public bool ActionSettingsChanged { get; set; }
            public string CurrentItemReference { get; set; }
            public bool ItemReferencesEnabled { get; set; }
            public XElement ConfiguredActionSettings { get; set; }
            public object UserState { get; set; }
        };
        #endregion

        #region Public Fields
        /// <summary>
        /// GetResultXml writes these member names through ToString as the ActionCommand text.
        /// LoadSavedData compares them case-insensitively against the same names, so renaming a
        /// member changes the saved XML and stops older settings from loading.
        /// </summary>
        public enum ActionCommand
        {
            ShowMessage,
            CallARule,
            NavigateTo
        }
        /// <summary>
        /// Raised at the end of GetItemReferencesLoaded, and by InitializeControls when references
        /// are disabled or unavailable. Both raise it with Complete and Success set to true and the
        /// current _userState.
        /// </summary>
        public delegate void ItemReferencesLoadedHandler(object sender, CallBackArgs e);
        public event ItemReferencesLoadedHandler OnItemReferenceLoaded;
        /// <summary>
        /// Raised last in TestItemReferences with the CallBackArgs the lookup delivered, after
        /// Loading is cleared, the wizard buttons are reset and the reference state has been
        /// applied.
        /// </summary>
        public delegate void LoadingComplete(object sender, CallBackArgs args);
        public event LoadingComplete OnLoadingComplete;

        /// <summary>
        /// LoadTheViews sets this to true and TestItemReferences sets it back to false. While it is
        /// true, _wizardContainer_OnCancelling stops the wizard from closing.
        /// </summary>
        public bool Loading { get; set; }
        public bool IsReferenceMapped
        {
            get { return _isReferenceMapped; }
            set { _isReferenceMapped = value; }
        }
        public bool ItemReferencesEnabled
        {
            get { return _itemReferencesEnabled; }
            set { _itemReferencesEnabled = value; }
        }
        /// <summary>
        /// Starts as true in the constructor. BeforeNext overwrites it with the CanContinue result.
        /// InitializeControls sets it to false when a saved reference fails validation. The
        /// reference popup and the Unchecked handler set it back to true.
        /// </summary>
        public bool IsItemReferenceValid { get; set; }
        public bool PopulateNewItemReference
        {
            get { return _populateNewItemReference; }
            set { _populateNewItemReference = value; }
        }
        /// <summary>
        /// Returns the reference field's XML, or an empty string when the field is empty.
        /// BeforeNext passes any non-empty value to XElement.Parse, so GetXml must return
        /// well-formed XML.
        /// </summary>
        public string SelectedItemReference
        {
            get
            {
                if (txtItemRefUserTask.IsEmpty())
                {
                    return string.Empty;
                }
                else
                {
                    return txtItemRefUserTask.GetXml();
                }
            }
        }
        /// <summary>
        /// Only Init(ConstructorInfo) replaces this. Init reads every field from it, so it must not
        /// be null when the constructor runs.
        /// </summary>
        public ConstructorInfo ConstructorProperties { get; private set; }
        public XElement ConfiguredActionsSettings
        {
            get { return _elConfiguredActionsSettings; }
            set { _elConfiguredActionsSettings = value; }
        }
        public object UserState
        {
            get { return _userState; }
            set { _userState = value; }
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// GetResultXml writes this as the ActionType text. LoadSavedData restores nothing unless
        /// the saved ActionType equals it, ignoring case.
        /// </summary>
        private const string ACTION_TYPE_WORKFLOWVIEW = "WorkflowView";
        private BrowseFormsControl _categoryControl;
        private ConfigureItemReferenceControl _referenceControl;
        /// <summary>
        /// Kept so LoadTheViews subscribes TestItemReferences to the lookup object once. Dispose
        /// drops both this and the lookup object, so the next LoadTheViews creates and subscribes
        /// fresh ones.
        /// </summary>
        FormSmoItemReferences.FormSmoItemReferencesCompleteHandler _formSmoItemReferencesCompleteHandler;
       private FormSmoItemReferences _formSmoItemReferences;
        private string _smoConnection = string.Empty;
        private string _formId = string.Empty;
        private string _formName = string.Empty;
        private string _stateId = string.Empty;
        private string _stateName = string.Empty;
        private string _heading = string.Empty;
        /// <summary>
        /// These seven saved-rule fields hold the identity of the rule chosen earlier. LoadData or
        /// LoadSavedData fills them, and PopulateStateRules matches each returned rule against them
        /// to pick the combo selection.
        /// </summary>
        private string _savedRuleID = string.Empty;
        private string _savedRuleDefinitionID = string.Empty;
        private string _savedSourceID = string.Empty;
        private string _savedSourceType = string.Empty;
        private string _savedType = string.Empty;
        private string _savedInstanceGuid = string.Empty;
        private string _savedSubFormGuid = string.Empty;
        /// <summary>
        /// Copied from ConstructorInfo. InitializeControls reads it when deciding whether to fill
        /// in a new reference.
        /// </summary>
        private bool _isFirstRun = true;
        /// <summary>
        /// Starts as true, but TestItemReferences sets it to false before checking. Only a
        /// successful lookup with at least one matching view method sets it back to true.
        /// InitializeControls applies reference state only when this and _itemReferencesEnabled are
        /// both true.
        /// </summary>
        private bool _itemReferenceAvailable = true;
        /// <summary>
        /// The two service completion handlers are stored so that Init, which can run more than
        /// once on the same page, subscribes each one only once. Dispose uses the stored handlers
        /// to unsubscribe.
        /// </summary>
        EventHandler<Service.GetFormStateRulesXmlCompletedEventArgs> _getFormStateRulesXmlCompletedEventArgs;
        EventHandler<Service.GetCurrentFormStateActionXmlCompletedEventArgs> _getCurrentFormStateActionXmlCompletedEventArgs;
        private Popup _categoryPopup;
        private Popup _referencePopup;
        Service.FormsWebServiceSoapClient _soapClient;
        WizardContainer _wizardContainer;
        WizardContainer _referenceWizardContainer;
        WizardContainer _categoryWizardContainer;
        DataBindings _databindingsControl;
        XElement _elReferenceItemSettings;
        XElement _elActions;
        /// <summary>
        /// An Instances element listing the matching view instances, passed to
        /// ConfigureItemReferenceControl. It stays null until GetItemReferencesLoaded finds a
        /// match. btnSelectItemRef_Click treats null as "not loaded yet" and loads before opening
        /// the popup.
        /// </summary>
        XElement _elMultipleViewInstances;
        /// <summary>
        /// Settings configured earlier but not yet saved, in the ActionSettings shape. When
        /// _actionSettingsChanged is set, PopulateActions lays them over the server's actions
        /// through LoadSavedData.
        /// </summary>
        XElement _elConfiguredActionsSettings;
        XElement _elSavedActions;
        /// <summary>
        /// A snapshot of the wizard's pages taken in OnActivated.
        /// </summary>
        object[] _allPages;
        string _activityName;
        string _modifiedDate;
        string _currentItemReference;
        object _userState;
        bool _actionSettingsChanged = false;
        /// <summary>
        /// Set by btnSelectItemRef_Click when instances have not been loaded yet.
        /// GetItemReferencesLoaded opens the popup at its end while this is still true. Only its
        /// no-match branches reset it to false, and while it is set a single match is not filled in
        /// automatically.
        /// </summary>
        bool _mustOpenPopupWhenViewsLoaded = false;
        bool _isReferenceMapped = false;
        bool _populateNewItemReference = false;
        bool _itemReferencesEnabled = false;
        Dictionary<object, string> _initialValues;
        /// <summary>
        /// Init sets this to true just before InitializeControls, so the first pass starts the
        /// lookup. TestItemReferences and Dispose clear it, so the next pass applies the reference
        /// state instead of starting another lookup.
        /// </summary>
        bool waitForItemReferenceLoadComplete = false;
        #endregion

        /// <summary>
        /// Fills the labels and radio text, sets the alignment choices, configures the three
        /// expression fields and wires the radio handlers. It then calls Init, which starts the
        /// server calls at once, so the ConstructorInfo must already carry the form and state
        /// identifiers.
        /// </summary>
        public ActionSettingsItemReferences(ConstructorInfo constructorInfo)
        {
            InitializeComponent();
            this.IsItemReferenceValid = true;
            this.ConstructorProperties = constructorInfo;
            LayoutTasksHeader.Text = Properties.Resources.ActionSettings_TaskSettingsHeader;
            lblTaskHeadingPosition.Text = Properties.Resources.ActionSettings_WorkflowViewAtTop;
            // The data strings "top" and "bottom" are what GetResultXml stores as ViewAt, and what
            // LoadData and LoadSavedData select by.
            cboViewAllignment.AddItem(Properties.Resources.Top, "top");
            cboViewAllignment.AddItem(Properties.Resources.Bottom, "bottom");
            cboViewAllignment.SelectFirst();
            lblOfTheForm.Text = Properties.Resources.ActionSettings_OfTheForm;
            lblAfterSubmit.Text = Properties.Resources.ActionSettings_AfterSubmit;
            rdbShowMessage.Content = Properties.Resources.ActionSettings_ShowMessage;
            txtShowMessage.EnableSimpleExpressions();
            txtShowMessage.TypeOnly();
            rdbCallARule.Content = Properties.Resources.ActionSettings_CallARule;
            rdbNavigateTo.Content = Properties.Resources.ActionSettings_NavigateTo;
            txtNavigateTo.EnableSimpleExpressions();
            txtNavigateTo.Watermark = Properties.Resources.ExpressionTypOrDropHere;
            LayoutItemRefHeader.Text = Properties.Resources.ActionSettings_ItemReferencesHeader;
            chkUseReference.Content = Properties.Resources.FormsUserTask_CreateItemReferenceCheckBoxText;
            lblItemReference.Text = Properties.Resources.ConfigureItemRefControl_ItemRefLabelText;
            // The reference field takes one dropped value and no typing, so its content can only
            // come from a drop or from SetValue calls in this class.
            txtItemRefUserTask.DisableMultipleDrop();
            txtItemRefUserTask.DropOnly();
            txtItemRefUserTask.Watermark = Properties.Resources.FormsProcessSettingsDetails_CreateItemReferenceWaterMark;
            // The handlers are wired before Init because ClearControls, which runs inside Init,
            // checks rdbShowMessage and relies on its handler to set which fields are enabled.
            rdbShowMessage.Checked += new RoutedEventHandler(rdbShowMessage_Checked);
            rdbCallARule.Checked += new RoutedEventHandler(rdbCallARule_Checked);
            rdbNavigateTo.Checked += new RoutedEventHandler(rdbNavigateTo_Checked);
            Init();
        }

        #region Public Methods
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
        }
        public bool BeforeBack()
        {
            return true;
        }

        /// <summary>
        /// Validates through CanContinue. When the page is valid and a DataBindings page was found,
        /// it hands the chosen reference to that page twice: as CurrentItemReferenceElement and as
        /// ReferenceElement in its ConstructorInfo. It then runs that page's Init again. An empty
        /// reference sets both to null. The result is also stored in IsItemReferenceValid.
        /// </summary>
        public bool BeforeNext()
        {
            bool valid = false;
            valid = CanContinue();
            if (valid && _databindingsControl != null)
            {
                if (!string.IsNullOrEmpty(this.SelectedItemReference))
                {
                    _databindingsControl.CurrentItemReferenceElement = XElement.Parse(this.SelectedItemReference);
                }
                else
                {
                    _databindingsControl.CurrentItemReferenceElement = null;
                }

                // This is the DataBindings page's own ConstructorInfo object. It is updated in
                // place with that page's current data and form details and this wizard container,
                // then passed back to Init.
                DataBindings.ConstructorInfo constructorInfo = _databindingsControl.ConstructorProperties;
                constructorInfo.DatafieldElement = _databindingsControl.CurrentDataSettings;
                constructorInfo.LoadFormElement = _databindingsControl.CurrentFormDetails;
                constructorInfo.WizardContainer = _wizardContainer;
                if (!string.IsNullOrEmpty(this.SelectedItemReference))
                {
                    constructorInfo.ReferenceElement = XElement.Parse(this.SelectedItemReference);
                }
                else
                {
                    constructorInfo.ReferenceElement = null;
                }
                _databindingsControl.Init(constructorInfo);
            }
            IsItemReferenceValid = valid;
            return valid;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public string ContextBrowserType
        {
            get { return "FormsUserTask"; }
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public int HelpId
        {
            get { return -1; }
        }

        /// <summary>
        /// Checks only the option whose radio is checked, and only when showMessages is true. With
        /// showMessages false it returns true without checking anything. For example, with
        /// ShowMessage checked and an empty message, it shows the RequiredField text and returns
        /// false.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            if (showMessages)
            {
                // IsChecked is a nullable bool, and the cast throws if it is null.
                if ((bool)rdbShowMessage.IsChecked)
                {
                    if (txtShowMessage.IsEmpty())
                    {
                        MainPage.ShowMessage(string.Format(Properties.Resources.RequiredField, Properties.Resources.ActionSettings_ShowMessage), false);
                        return false;
                    }
                }
            }
            if (showMessages)
            {
                if ((bool)rdbCallARule.IsChecked)
                {
                    if (cboCallARule.SelectedItemData == null)
                    {
                        MainPage.ShowMessage(string.Format(Properties.Resources.RequiredField, Properties.Resources.ActionSettings_CallARule), false);
                        return false;
                    }
                }
            }
            if (showMessages)
            {
                if ((bool)rdbNavigateTo.IsChecked)
                {
                    if (txtNavigateTo.IsEmpty())
                    {
                        MainPage.ShowMessage(string.Format(Properties.Resources.RequiredField, Properties.Resources.ActionSettings_NavigateTo), false);
                        return false;
                    }
                }
            }
            return true;
        }

        public bool IsMinMaxButtonEnabled { get; set; }

        public Point Location
        {
            get { return new Point(); }
            set { }
        }

        /// <summary>
        /// Calls back at once, so the host treats the page as initialized while the service calls
        /// and the reference lookup may still be running.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        /// <summary>
        /// Clears _userState, so later OnItemReferenceLoaded events carry null. It also copies the
        /// wizard's pages and keeps a reference to the DataBindings page. The loop does not break,
        /// so if there are several, the last one found wins.
        /// </summary>
        public void OnActivated()
        {
            _userState = null;
            if (_wizardContainer != null)
            {
                _allPages = _wizardContainer.Pages.ToArray();
                foreach (IWizardControl page in _wizardContainer.Pages)
                {
                    if (page is DataBindings)
                    {
                        _databindingsControl = (DataBindings)page;
                    }
                }
            }
        }

        public void OnClose()
        {
        }

        public void OnDeactivated()
        {
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public string PageHeading
        {
            get
            {
                return _heading;
            }
        }

        public string PageTitle
        {
            get { return Properties.Resources.ActionSettings; }
        }

        public double RequiredHeight
        {
            get { return this.Height; }
        }

        public double RequiredWidth
        {
            // Asks for 10 more than the control's own Width.
            get { return this.Width + 10; }
        }

        public bool RequiresContextBrowser
        {
            get { return false; }
        }

        public bool RequiresIcon
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public void SetDragPanel(Panel panel)
        {
        }

        /// <summary>
        /// Subscribes to the container's OnCancelling event. Each call adds another subscription,
        /// so calling it twice with the same container runs the handler twice.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
            _wizardContainer.OnCancelling += new EventHandler<WizardContainer.CancelArgs>(_wizardContainer_OnCancelling);

        }

        /// <summary>
        /// Keeps the wizard open while a reference lookup is running. Its callback,
        /// TestItemReferences, still touches this page's controls and the wizard buttons.
        /// </summary>
        void _wizardContainer_OnCancelling(object sender, WizardContainer.CancelArgs e)
        {
            if (this.Loading)
            {
                e.CloseWizard = false;
            }
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Applies the same check as BeforeNext but only sets Finished. It does not pass the
        /// reference to the DataBindings page.
        /// </summary>
        public bool TryFinish()
        {
            bool valid = CanContinue();
            if (valid)
            {
                Finished = true;
            }
            return valid;
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public bool Finished { get; set; }
        #endregion

        #region Private Methods
        #region EVENT HANDLERS
        #region rdb click handlers
        /// <summary>
        /// Each option handler shows the required marker for its own option, enables every
        /// after-submit control through EnableAfterSubmit, then disables the other options' inputs.
        /// The order matters: calling EnableAfterSubmit after the per-control lines would enable
        /// everything again.
        /// </summary>
        void rdbNavigateTo_Checked(object sender, RoutedEventArgs e)
        {
            reqShowMessage.Visibility = Visibility.Collapsed;
            reqCallARule.Visibility = Visibility.Collapsed;
            reqNavigateTo.Visibility = Visibility.Visible;
            EnableAfterSubmit(true);
            txtShowMessage.IsEnabled = false;
            cboCallARule.IsEnabled = false;
            txtNavigateTo.IsEnabled = true;
            SelectCategory.IsEnabled = true;
            // Choosing NavigateTo empties only the message. The rule combo keeps its selection,
            // but GetResultXml ignores it because it only reads the checked option.
            txtShowMessage.SetValue(string.Empty);

        }

        /// <summary>
        /// Choosing CallARule empties both text inputs. Only the rule combo stays enabled, together
        /// with the radios.
        /// </summary>
        void rdbCallARule_Checked(object sender, RoutedEventArgs e)
        {
            reqShowMessage.Visibility = Visibility.Collapsed;
            reqCallARule.Visibility = Visibility.Visible;
            reqNavigateTo.Visibility = Visibility.Collapsed;
            EnableAfterSubmit(true);
            txtShowMessage.IsEnabled = false;
            cboCallARule.IsEnabled = true;
            txtNavigateTo.IsEnabled = false;
            SelectCategory.IsEnabled = false;
            txtNavigateTo.SetValue(string.Empty);
            txtShowMessage.SetValue(string.Empty);

        }

        /// <summary>
        /// Choosing ShowMessage puts the default message text in place when the box is empty, and
        /// empties the navigate target. It does not replace a message the user has already typed.
        /// </summary>
        void rdbShowMessage_Checked(object sender, RoutedEventArgs e)
        {
            reqShowMessage.Visibility = Visibility.Visible;
            reqCallARule.Visibility = Visibility.Collapsed;
            reqNavigateTo.Visibility = Visibility.Collapsed;
            EnableAfterSubmit(true);
            txtShowMessage.IsEnabled = true;
            cboCallARule.IsEnabled = false;
            txtNavigateTo.IsEnabled = false;
            SelectCategory.IsEnabled = false;
            if(txtShowMessage.IsEmpty())
            {
                txtShowMessage.SetValue(Properties.Resources.DefaultShowMessageText);
            }
            txtNavigateTo.SetValue(string.Empty);
        }
        #endregion

        /// <summary>
        /// Unchecking the box removes the reference and marks it unmapped. It also disables the
        /// reference inputs and marks the page valid, because CanContinue only needs a reference
        /// while the box is checked. The null check keeps the handler from running while
        /// chkUseReference is not yet assigned.
        /// </summary>
        void chkUseReference_Unchecked(object sender, RoutedEventArgs e)
        {
            if (chkUseReference != null)
            {
                txtItemRefUserTask.Clear();
                _isReferenceMapped = false;
                EnableDisableReferenceControls(false);
                IsItemReferenceValid = true;
            }
        }

        /// <summary>
        /// Only a page with both a form id and a form name starts filling in a reference. Otherwise
        /// the box is checked but nothing is loaded and _isReferenceMapped stays unchanged.
        /// </summary>
        void chkUseReference_Checked(object sender, RoutedEventArgs e)
        {
            if (chkUseReference != null && !string.IsNullOrEmpty(_formId) && !string.IsNullOrEmpty(_formName))
            {
                _isReferenceMapped = true;
                PopulateItemReference();
            }
        }

        /// <summary>
        /// When no instances have been loaded, it sets the flag and processes the lookup response,
        /// so GetItemReferencesLoaded opens the popup once the instance list is built. Otherwise
        /// the popup opens straight away with the cached list.
        /// </summary>
        void btnSelectItemRef_Click(object sender, RoutedEventArgs e)
        {
            if (_elMultipleViewInstances == null)
            {
                _mustOpenPopupWhenViewsLoaded = true;
                GetItemReferencesLoaded();
            }
            else
            {
                ShowItemReferencesControl();
            }
        }

        /// <summary>
        /// Opens a form browser in a popup, starting from the form currently in the navigate field.
        /// That form id is read from the field's expression when it holds a template field.
        /// Otherwise it is this page's own form. Finishing the browser writes the chosen form into
        /// the navigate field and reloads the context browser's Controls view for this page's form.
        /// </summary>
        void SelectCategory_Click(object sender, RoutedEventArgs e)
        {
            _categoryWizardContainer = new WizardContainer();
            try
            {
                XElement el = null;
                string formId = string.Empty;
                if (!txtNavigateTo.IsEmpty())
                {
                    el = XElement.Parse(txtNavigateTo.GetXml());
                    if (el.XPathSelectElement("ExpressionField/Template") != null)
                    {
                        formId = Helpers.General.GetFormId(el);
                    }
                    else
                    {
                        formId = _formId;
                    }
                }
                else
                {
                    formId = _formId;
                }
                _categoryControl = new BrowseFormsControl(-1, formId);
                _categoryWizardContainer.AddPage(_categoryControl);
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }

            // The popup opens even when building the browser page threw. In that case the message
            // has been shown and the container has no page.
            _categoryPopup = MainPage.ShowPopup(_categoryWizardContainer, null, true);
            _categoryWizardContainer.SetIcon(new SaveProcessIcon());
            Panel panel = MainPage.GetPopupDragPanel(_categoryPopup);
            _categoryWizardContainer.SetDragPanel(panel);
            // The handler starts as null so the lambda can refer to itself and unsubscribe on
            // close. It then disposes the container, closes and detaches the popup, and drops both
            // references, so each click builds a new popup.
            EventHandler categoryWizardContainerHandler = null;
            categoryWizardContainerHandler = (senderObject, arguments) =>
            {
                _categoryWizardContainer.Closed -= categoryWizardContainerHandler;
                if (_categoryWizardContainer.Finished)
                {
                    txtNavigateTo.SetValue(Helpers.General.FormField(_categoryControl.FormName, _categoryControl.FormId));
                    _wizardContainer.ContextBrowser.LoadContextBrowser("Controls", false, false, _formId);
                }
                _categoryWizardContainer.Dispose();
                _categoryPopup.IsOpen = false;
                _categoryPopup.Child = null;
                _categoryWizardContainer = null;
                _categoryPopup = null;
            };
            _categoryWizardContainer.Closed += categoryWizardContainerHandler;
        }
        #endregion
        /// <summary>
        /// Callback of the reference lookup started by LoadTheViews. It only decides whether any
        /// view method in the response matches a method allowed by the process reference fields,
        /// and it changes no field values. It then enables or disables the reference controls,
        /// releases the wizard and calls InitializeControls for the second pass.
        /// </summary>
        private void TestItemReferences(CallBackArgs e)
        {
            // Starts as false, so a failed lookup or a response without ViewCount leaves
            // references unavailable.
            _itemReferenceAvailable = false;
            if (e.Success)
            {
                XElement elResponse = XElement.Parse(_formSmoItemReferences.FormSmartObjectForItemReference);
                XElement elViewCount = elResponse.XPathSelectElement("ViewCount");
                int itemRefCount = 0;
                if (elViewCount != null)
                {
                    // ViewCount selects the branch: 1 checks the single SmartObject element, more
                    // than 1 checks every non-ViewCount child, and 0 means none. int.Parse throws
                    // if the text is not an integer.
                    itemRefCount = int.Parse(elViewCount.Value);
                    string referenceSmoName = string.Empty;
                    string oldSmoName = string.Empty;
                    foreach (ReferenceField field in MainApplicationControl.Process.ReferenceFields)
                    {
                        if (field.Primary)
                        {
                            referenceSmoName = field.Name;
                            // The primary reference field supplies two names: its own, and the
                            // first objectName value in its settings, matched ignoring case.
                            // Instance object names have the second replaced by the first before
                            // comparison. For example, if the primary field is "NewObj" and its
                            // objectName is "OldObj", a view on "OldObj" compares as "NewObj".
                            oldSmoName = field.EnumSettings.Descendants().FirstOrDefault(x => x.Name.ToString().Equals("objectName", StringComparison.OrdinalIgnoreCase)).Value;
                            break;
                        }
                    }
                    if (itemRefCount == 1)
                    {
                        XElement elInstance = elResponse.XPathSelectElement("SmartObject");
                        XElement elInstanceMethod = elResponse.XPathSelectElement("SmartObject/Method");
                        string methodNameToCompare = "";
                        string methodDisplayNameToCompare = "";
                        string methodTypeToCompare = "";
                        if (elInstanceMethod != null)
                        {
                            methodNameToCompare = elInstanceMethod.Element("Name").Value;
                            methodDisplayNameToCompare = elInstanceMethod.Element("DisplayName").Value;
                            methodTypeToCompare = elInstanceMethod.Element("Type").Value;
                        }
                        if (elInstance != null)
                        {
                            // A match needs three things, all compared ignoring case: an object
                            // name equal to a reference field's name, and a methodName and
                            // methodType in that field's settings equal to the instance method's
                            // Name and Type.
                            if (MainApplicationControl.Process.ReferenceFields.Count > 0)
                            {
                                bool validReference = false;
                                foreach (ReferenceField refField in MainApplicationControl.Process.ReferenceFields)
                                {
                                    foreach (XElement el in refField.EnumSettings)
                                    {
                                        string referenceItemSmo = string.Empty;
                                        if (!string.IsNullOrEmpty(oldSmoName))
                                        {
                                            referenceItemSmo = elInstance.Element("SmartObjectName").Value.Replace(oldSmoName, referenceSmoName);
                                        }
                                        else
                                        {
                                            referenceItemSmo = elInstance.Element("SmartObjectName").Value;
                                        }
                                        if (string.Compare(referenceItemSmo, refField.Name, true) == 0)
                                        {
                                            if (string.Compare(el.Element("methodName").Value, methodNameToCompare, true) == 0)
                                            {
                                                if (string.Compare(el.Element("methodType").Value, methodTypeToCompare, true) == 0)
                                                {
                                                    _itemReferenceAvailable = true;
                                                    validReference = true;
                                                    // Stops at the first match. The break only leaves
                                                    // the settings loop, so validReference then breaks
                                                    // the outer field loop.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    if (validReference)
                                    {
                                        break;
                                    }
                                }
                                if (!validReference)
                                {
                                    _itemReferenceAvailable = false;
                                }
                            }
                            else
                            {
                                _itemReferenceAvailable = false;
                            }
                        }
                        else
                        {
                            _itemReferenceAvailable = false;
                        }
                    }
                    else if (itemRefCount > 1)
                    {
                        if (MainApplicationControl.Process.ReferenceFields.Count > 0)
                        {
                            int intReferenceAvailable = 0;
                            foreach (ReferenceField refField in MainApplicationControl.Process.ReferenceFields)
                            {
                                foreach (XElement el in elResponse.Elements())
                                {
                                    if (el.Name != "ViewCount")
                                    {
                                        if (el.Element("Method") != null)
                                        {
                                            string referenceItemSmo = string.Empty;
                                            referenceItemSmo = el.Element("SmartObjectName").Value;
                                            if (!string.IsNullOrEmpty(oldSmoName))
                                            {
                                                referenceItemSmo = referenceItemSmo.Replace(oldSmoName, referenceSmoName);
                                            }
                                            if (string.Compare(referenceItemSmo, refField.Name, true) == 0)
                                            {
                                                foreach (XElement item in refField.EnumSettings)
                                                {
                                                    if (string.Compare(item.Element("methodName").Value, el.Element("Method").Element("Name").Value, true) == 0)
                                                    {
                                                        if (string.Compare(item.Element("methodType").Value, el.Element("Method").Element("Type").Value, true) == 0)
                                                        {
                                                            intReferenceAvailable = intReferenceAvailable + 1;

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            if (intReferenceAvailable >= 1)
                            {
                                _itemReferenceAvailable = true;
                            }
                            if (intReferenceAvailable == 0)
                            {
                                _itemReferenceAvailable = false;
                            }
                        }
                        else
                        {
                            _itemReferenceAvailable = false;
                        }
                    }
                    // A ViewCount of 0 reaches only this check and leaves references unavailable.
                    // A negative count matches no branch and keeps the false set at the start.
                    if (itemRefCount == 0)
                    {
                        _itemReferenceAvailable = false;
                    }
                }
            }
            // Unavailable references also clear the check box and the mapping through
            // autoCheckStatus. Available ones are enabled but leave the check state as it is, for
            // InitializeControls to decide.
            if (!_itemReferenceAvailable)
            {
                EnableDisableAllReferenceControls(false, true);
            }
            else
            {
                EnableDisableAllReferenceControls(true, false);
            }

            // Order matters. Loading is cleared and the buttons are reset before the wait flag is
            // cleared. InitializeControls then runs its second pass, which applies the saved or
            // new reference. Only then is OnLoadingComplete raised, so listeners see the final
            // state.
            this.Loading = false;
            if (_wizardContainer != null)
            {
                _wizardContainer.ResetButtonStates();
            }
            waitForItemReferenceLoadComplete = false;
            InitializeControls();
            if (OnLoadingComplete != null)
            {
                OnLoadingComplete(this, e);
            }
        }
        /// <summary>
        /// Works on the response cached by the lookup object, so LoadTheViews must have created it
        /// and the lookup must have finished. It repeats the matching in TestItemReferences but
        /// also builds _elMultipleViewInstances and fills the reference field when the choice is
        /// clear. At the end it may open the selection popup and always raises
        /// OnItemReferenceLoaded.
        /// </summary>
        private void GetItemReferencesLoaded()
        {

            if (!string.IsNullOrEmpty(_formSmoItemReferences.FormSmartObjectForItemReference))
            {
                XElement elResponse = XElement.Parse(_formSmoItemReferences.FormSmartObjectForItemReference);
                _elMultipleViewInstances = null;
                XElement elViewCount = elResponse.XPathSelectElement("ViewCount");
                int itemRefCount = 0;
                // Enables everything first, which also checks the box silently and marks the
                // reference mapped. The no-match branches below turn this back off.
                EnableDisableAllReferenceControls(true);
                if (elViewCount != null)
                {
                    itemRefCount = int.Parse(elViewCount.Value);
                    string referenceSmoName = string.Empty;
                    string oldSmoName = string.Empty;
                    foreach (ReferenceField field in MainApplicationControl.Process.ReferenceFields)
                    {
                        if (field.Primary)
                        {
                            referenceSmoName = field.Name;
                            oldSmoName = field.EnumSettings.Descendants().FirstOrDefault(x => x.Name.ToString().Equals("objectName", StringComparison.OrdinalIgnoreCase)).Value;
                            break;
                        }
                    }
                    // With a single view, the first allowed method fills the field directly. Its
                    // display text is the view display name and method display name joined by " -
                    // ", for example "Orders - Load". The original response element becomes the
                    // only entry in the Instances list.
                    if (itemRefCount.Equals(1))
                    {
                        XElement elInstance = elResponse.XPathSelectElement("SmartObject");
                        XElement elInstanceMethod = elResponse.XPathSelectElement("SmartObject/Method");
                        string methodNameToCompare = "";
                        string methodDisplayNameToCompare = "";
                        string methodTypeToCompare = "";
                        if (elInstanceMethod != null)
                        {
                            methodNameToCompare = elInstanceMethod.Element("Name").Value;
                            methodDisplayNameToCompare = elInstanceMethod.Element("DisplayName").Value;
                            methodTypeToCompare = elInstanceMethod.Element("Type").Value;
                        }
                        if (elInstance != null)
                        {
                            if (MainApplicationControl.Process.ReferenceFields.Count > 0)
                            {
                                bool validReference = false;
                                foreach (ReferenceField refField in MainApplicationControl.Process.ReferenceFields)
                                {
                                    foreach (XElement el in refField.EnumSettings)
                                    {
                                        string referenceItemSmo = string.Empty;
                                        if (!string.IsNullOrEmpty(oldSmoName))
                                        {
                                            referenceItemSmo = elInstance.Element("SmartObjectName").Value.Replace(oldSmoName, referenceSmoName);
                                        }
                                        else
                                        {
                                            referenceItemSmo = elInstance.Element("SmartObjectName").Value;
                                        }
                                        if (string.Compare(referenceItemSmo, refField.Name, true) == 0)
                                        {
                                            if (string.Compare(el.Element("methodName").Value, methodNameToCompare, true) == 0)
                                            {
                                                if (string.Compare(el.Element("methodType").Value, methodTypeToCompare, true) == 0)
                                                {
                                                    txtItemRefUserTask.SetValue(Helpers.General.ReferenceField(_formName, _formId, elInstance.Element("SmartObjectName").Value, elInstance.Element("SmartObjectDisplayName").Value, elInstance.Element("SmartObjectID").Value, elInstance.Element("SmartObjectSourceID").Value,
                                                        elInstance.Element("ViewName").Value, elInstance.Element("ViewID").Value, elInstance.Element("InstanceID").Value, methodNameToCompare, methodDisplayNameToCompare, methodTypeToCompare, elInstance.Element("ViewDisplayName").Value + " - " + methodDisplayNameToCompare, elInstance.Element("ViewType").Value));
                                                    XElement elReferenceItemSettings = new XElement("Instance");
                                                    elReferenceItemSettings.Add(new XElement("SmartObjectName", elInstance.Element("SmartObjectName").Value));
                                                    elReferenceItemSettings.Add(new XElement("SmartObjectDisplayName", elInstance.Element("SmartObjectDisplayName").Value));
                                                    elReferenceItemSettings.Add(new XElement("SmartObjectID", elInstance.Element("SmartObjectID").Value));
                                                    elReferenceItemSettings.Add(new XElement("SmartObjectSourceID", elInstance.Element("SmartObjectSourceID").Value));
                                                    elReferenceItemSettings.Add(new XElement("ViewName", elInstance.Element("ViewName").Value));
                                                    elReferenceItemSettings.Add(new XElement("ViewType", elInstance.Element("ViewType").Value));
                                                    elReferenceItemSettings.Add(new XElement("ViewDisplayName", elInstance.Element("ViewDisplayName").Value));
                                                    elReferenceItemSettings.Add(new XElement("ViewID", elInstance.Element("ViewID").Value));
                                                    elReferenceItemSettings.Add(new XElement("InstanceID", elInstance.Element("InstanceID").Value));
                                                    XElement elMethod = new XElement("Method");
                                                    elMethod.Add(new XElement("Name", elInstance.Element("Method").Element("Name").Value));
                                                    elMethod.Add(new XElement("DisplayName", elInstance.Element("Method").Element("DisplayName").Value));
                                                    elMethod.Add(new XElement("Type", elInstance.Element("Method").Element("Type").Value));
                                                    elReferenceItemSettings.Add(elMethod);
                                                    _elMultipleViewInstances = new XElement("Instances");
                                                    _elMultipleViewInstances.Add(elInstance);
                                                    validReference = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    if (validReference)
                                    {
                                        break;
                                    }
                                }
                                if (!validReference)
                                {
                                    EnableDisableAllReferenceControls(false, true);
                                }
                            }
                            else
                            {
                                EnableDisableAllReferenceControls(false, true);
                            }
                        }
                        else
                        {
                            // When the response lacks a SmartObject element, only the inputs are
                            // disabled. The check box and the mapping stay as set above.
                            EnableDisableReferenceControls(false);
                        }
                    }
                    else if (itemRefCount > 1)
                    {
                        // With several views, each matching instance and setting pair adds a
                        // rebuilt Instance element with the same child names as the response. That
                        // is the shape ShowItemReferencesControl and ConfigureItemReferenceControl
                        // read.
                        if (MainApplicationControl.Process.ReferenceFields.Count > 0)
                        {
                            int intReferenceAvailable = 0;
                            _elMultipleViewInstances = new XElement("Instances");
                            foreach (ReferenceField refField in MainApplicationControl.Process.ReferenceFields)
                            {
                                foreach (XElement el in elResponse.Elements())
                                {
                                    if (el.Name != "ViewCount")
                                    {
                                        if (el.Element("Method") != null)
                                        {
                                            string referenceItemSmo = string.Empty;
                                            referenceItemSmo = el.Element("SmartObjectName").Value;
                                            if (!string.IsNullOrEmpty(oldSmoName))
                                            {
                                                referenceItemSmo = referenceItemSmo.Replace(oldSmoName, referenceSmoName);
                                            }
                                            if (string.Compare(referenceItemSmo, refField.Name, true) == 0)
                                            {
                                                foreach (XElement item in refField.EnumSettings)
                                                {
                                                    if (string.Compare(item.Element("methodName").Value, el.Element("Method").Element("Name").Value, true) == 0)
                                                    {
                                                        if (string.Compare(item.Element("methodType").Value, el.Element("Method").Element("Type").Value, true) == 0)
                                                        {
                                                            intReferenceAvailable = intReferenceAvailable + 1;

                                                            XElement instance = new XElement("Instance");
                                                            instance.Add(new XElement("SmartObjectName", el.Element("SmartObjectName").Value));
                                                            instance.Add(new XElement("SmartObjectDisplayName", el.Element("SmartObjectDisplayName").Value));
                                                            instance.Add(new XElement("SmartObjectID", el.Element("SmartObjectID").Value));
                                                            instance.Add(new XElement("SmartObjectSourceID", el.Element("SmartObjectSourceID").Value));
                                                            instance.Add(new XElement("ViewName", el.Element("ViewName").Value));
                                                            instance.Add(new XElement("ViewType", el.Element("ViewType").Value));
                                                            instance.Add(new XElement("ViewDisplayName", el.Element("ViewDisplayName").Value));
                                                            instance.Add(new XElement("ViewID", el.Element("ViewID").Value));
                                                            instance.Add(new XElement("InstanceID", el.Element("InstanceID").Value));
                                                            XElement elInstanceMethod = new XElement("Method");
                                                            elInstanceMethod.Add(new XElement("Name", el.Element("Method").Element("Name").Value));
                                                            elInstanceMethod.Add(new XElement("DisplayName", el.Element("Method").Element("DisplayName").Value));
                                                            elInstanceMethod.Add(new XElement("Type", el.Element("Method").Element("Type").Value));
                                                            instance.Add(elInstanceMethod);
                                                            _elMultipleViewInstances.Add(instance);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Exactly one match fills the field unless the popup is about to open.
                            // Two or more matches leave the field as PopulateItemReference cleared
                            // it, so the user must pick one in the popup.
                            if (intReferenceAvailable == 1)
                            {
                                if (!_mustOpenPopupWhenViewsLoaded)
                                {
                                    if (_elMultipleViewInstances != null)
                                    {
                                        txtItemRefUserTask.SetValue(Helpers.General.ReferenceField(_formName, _formId, 
                                            _elMultipleViewInstances.Element("Instance").Element("SmartObjectName").Value, 
                                            _elMultipleViewInstances.Element("Instance").Element("SmartObjectDisplayName").Value, 
                                            _elMultipleViewInstances.Element("Instance").Element("SmartObjectID").Value, 
                                            _elMultipleViewInstances.Element("Instance").Element("SmartObjectSourceID").Value,
                                            _elMultipleViewInstances.Element("Instance").Element("ViewName").Value, 
                                            _elMultipleViewInstances.Element("Instance").Element("ViewID").Value, 
                                            _elMultipleViewInstances.Element("Instance").Element("InstanceID").Value, 
                                            _elMultipleViewInstances.Element("Instance").Element("Method").Element("Name").Value, 
                                            _elMultipleViewInstances.Element("Instance").Element("Method").Element("DisplayName").Value, 
                                            _elMultipleViewInstances.Element("Instance").Element("Method").Element("Type").Value,
                                            _elMultipleViewInstances.Element("Instance").Element("ViewDisplayName").Value + " - " + _elMultipleViewInstances.Element("Instance").Element("Method").Element("DisplayName").Value,
                                            _elMultipleViewInstances.Element("Instance").Element("ViewType").Value));
                                    }
                                }
                            }
                            if (intReferenceAvailable == 0)
                            {
                                _mustOpenPopupWhenViewsLoaded = false;
                                EnableDisableAllReferenceControls(false, true);
                            }
                        }
                        else
                        {
                            _mustOpenPopupWhenViewsLoaded = false;
                            EnableDisableAllReferenceControls(false, true);
                        }
                    }
                    if (itemRefCount == 0)
                    {
                        _mustOpenPopupWhenViewsLoaded = false;
                        EnableDisableAllReferenceControls(false, true);
                    }
                }
            }
            // The flag is not reset here, so later calls also open the popup until a no-match
            // branch clears it.
            if (_mustOpenPopupWhenViewsLoaded)
            {
                ShowItemReferencesControl();
            }
            if (OnItemReferenceLoaded != null)
            {
                OnItemReferenceLoaded(this, new CallBackArgs() { Complete = true, Success = true, UserState = _userState });
            }
        }
        /// <summary>
        /// Completion of the current-action call. A transport error or a result starting with
        /// "&lt;Error&gt;" shows a message; the error result is parsed as XML and its text content
        /// is shown. A result with child elements goes to LoadData. After either path, pending
        /// configured settings are laid on top, so they take precedence over what the server
        /// returned.
        /// </summary>
        private void PopulateActions(object sender, Service.GetCurrentFormStateActionXmlCompletedEventArgs e)
        {
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string message = string.Empty;
                if (e.Error != null)
                {
                    message = e.Error.Message;
                }
                else
                {
                    message = XElement.Parse(e.Result).Value;
                }
                MainPage.ShowMessage(message, false);
            }
            else
            {
                _elActions = XElement.Parse(e.Result);
                if (_elActions != null)
                {
                    if (_elActions.HasElements)
                    {
                        LoadData(_elActions);
                    }
                }
            }
            if (_actionSettingsChanged)
            {
                LoadSavedData(_elConfiguredActionsSettings);
            }
        }
        /// <summary>
        /// Completion of the rule-list call. Each rule element becomes a combo item that carries
        /// the element itself. A rule is chosen when its SourceID, SourceType, Type, InstanceGuid
        /// and SubFormGuid all match the saved values, ignoring case. Later matches keep replacing
        /// the choice until one also matches the saved id or definitionGuid. With no match, the
        /// first rule is selected.
        /// </summary>
        private void PopulateStateRules(object sender, GetFormStateRulesXmlCompletedEventArgs e)
        {
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string message = string.Empty;
                if (e.Error != null)
                {
                    message = e.Error.Message;
                }
                else
                {
                    message = XElement.Parse(e.Result).Value;
                }
                MainPage.ShowMessage(message, false);
            }
            else
            {
                XElement elFormRules = XElement.Parse(e.Result);
                cboCallARule.ClearItems();
                bool ruleFound = false;
                bool savedRuleFound = false;
                foreach (XElement el in elFormRules.Elements())
                {
                    cboCallARule.AddItem(el.Element("DisplayName").Value, el);
                    // For example, if rules A and B both match the five fields and only B has the
                    // saved id, A is selected first and then B. B sets savedRuleFound, so no later
                    // rule can replace it. The saved values come from the action loading in
                    // PopulateActions, so the match depends on that response having been handled
                    // first.
                    if (string.Equals(el.Element("SourceID").Value, _savedSourceID, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(el.Element("SourceType").Value, _savedSourceType, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(el.Element("Type").Value, _savedType, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(el.Element("InstanceGuid").Value, _savedInstanceGuid, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(el.Element("SubFormGuid").Value, _savedSubFormGuid, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!savedRuleFound)
                        {
                            ruleFound = true;
                            cboCallARule.SelectedItemData = el;
                            cboCallARule.Select();
                            if (el.Attribute("id") != null)
                            {
                                if (string.Equals(el.Attribute("id").Value, _savedRuleID, StringComparison.OrdinalIgnoreCase))
                                {
                                    savedRuleFound = true;
                                }
                            }
                            if (el.Attribute("definitionGuid") != null)
                            {
                                if (string.Equals(el.Attribute("definitionGuid").Value, _savedRuleDefinitionID, StringComparison.OrdinalIgnoreCase))
                                {
                                    savedRuleFound = true;
                                }
                            }
                        }
                    }
                }
                if (!ruleFound)
                {
                    if (cboCallARule.ItemCount > 0)
                    {
                        cboCallARule.SelectFirst();
                    }
                }
            }
        }
        /// <summary>
        /// Puts the page back to its defaults: the first alignment ("top"), the first rule, no
        /// reference, an empty message and the ShowMessage option.
        /// </summary>
        private void ClearControls()
        {
            if (cboViewAllignment.ItemCount > 0)
            {
                cboViewAllignment.SelectFirst();
            }
            if (cboCallARule.ItemCount > 0)
            {
                cboCallARule.SelectFirst();
            }
            _populateNewItemReference = false;
            chkUseReference.IsChecked = false;
            txtItemRefUserTask.Clear();
            EnableDisableReferenceControls(false);
            txtShowMessage.Clear();
            rdbShowMessage.IsChecked = true;
            // The handler is called directly because setting IsChecked to true when the radio is
            // already checked raises no Checked event. The direct call makes the enabled states
            // and the default message apply either way.
            rdbShowMessage_Checked(null, null);
        }
        /// <summary>
        /// Creates the service client once. It uses transport security when the root URL starts
        /// with https, ignoring case, and no security otherwise; for example, an https root gives
        /// BasicHttpSecurityMode.Transport.
        /// </summary>
        private void SetupWebService()
        {
            if (_soapClient == null)
            {
                EndpointAddress endpoint = new EndpointAddress(MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx");
                BasicHttpBinding binding = Helpers.General.GetWebServiceBinding(endpoint.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                _soapClient = new Service.FormsWebServiceSoapClient(binding, endpoint);
            }
        }
        /// <summary>
        /// Resets the controls, copies every ConstructorInfo value into its field and sets up the
        /// client. It subscribes the two completion handlers only once and starts both service
        /// calls with _userState. Only after that does it set the wait flag and call
        /// InitializeControls, so the first pass starts the reference lookup.
        /// </summary>
        public void Init()
        {
            ClearControls();
            _formId = ConstructorProperties.FormId;
            _formName = ConstructorProperties.FormName;
            _smoConnection = ConstructorProperties.SmoConnection;
            _stateId = ConstructorProperties.StateId;
            _stateName = ConstructorProperties.StateName;
            _activityName = ConstructorProperties.ActivityName;
            _modifiedDate = ConstructorProperties.ModifiedDate;
            _isReferenceMapped = ConstructorProperties.IsReferenceMapped;
            _isFirstRun = ConstructorProperties.IsFirstRun;
            _currentItemReference = ConstructorProperties.CurrentItemReference;
            _itemReferencesEnabled = ConstructorProperties.ItemReferencesEnabled;
            _elConfiguredActionsSettings = ConstructorProperties.ConfiguredActionSettings;
            _actionSettingsChanged = ConstructorProperties.ActionSettingsChanged;
            _userState = ConstructorProperties.UserState;
            _initialValues = new Dictionary<object, string>();

            SetupWebService();
            if (_getFormStateRulesXmlCompletedEventArgs == null)
            {
                _getFormStateRulesXmlCompletedEventArgs = new EventHandler<GetFormStateRulesXmlCompletedEventArgs>(PopulateStateRules);
                _soapClient.GetFormStateRulesXmlCompleted += _getFormStateRulesXmlCompletedEventArgs;
            }
            if (_getCurrentFormStateActionXmlCompletedEventArgs == null)
            {
                _getCurrentFormStateActionXmlCompletedEventArgs = new EventHandler<GetCurrentFormStateActionXmlCompletedEventArgs>(PopulateActions);
                _soapClient.GetCurrentFormStateActionXmlCompleted += _getCurrentFormStateActionXmlCompletedEventArgs;
            }
            // Both calls run at the same time, and the code sets no order between their
            // completions. The rules call passes true as its extra flag.
            _soapClient.GetCurrentFormStateActionXmlAsync(_formId, _formName, _stateId, _stateName, _smoConnection, _activityName, _userState);
            _soapClient.GetFormStateRulesXmlAsync(_formId, _formName, _stateId, _stateName, _smoConnection, true, _userState);
            waitForItemReferenceLoadComplete = true;
            InitializeControls();
        }
        /// <summary>
        /// Runs in two passes. While the wait flag is set, it only starts the lookup. Later, when
        /// references are enabled and available, it restores or fills in the reference. Otherwise
        /// it disables the reference section and reports the load as complete.
        /// </summary>
        private void InitializeControls()
        {
            if (waitForItemReferenceLoadComplete)
            {
                LoadTheViews(_userState);
            }
            else
            {
                if (_itemReferencesEnabled && _itemReferenceAvailable)
                {
                    // When action settings have changed, the inputs are not enabled here. The
                    // branches below then decide their state.
                    if (!_actionSettingsChanged)
                    {
                        EnableDisableReferenceControls(true);
                    }

                    // A saved reference that passes validation is restored and the box is checked
                    // without firing its handler. One that fails validation is cleared, the field
                    // is disabled and the page is marked invalid. The box itself is not unchecked
                    // then.
                    if (_isReferenceMapped && !string.IsNullOrEmpty(_currentItemReference)) //saved reference exists
                    {
                        XElement el = XElement.Parse(_currentItemReference);
                        if (Helpers.General.IsSmartObjectReferenceExpressionFieldValid(el))
                        {
                            _populateNewItemReference = false;
                            txtItemRefUserTask.SetValue(el);
                            _isReferenceMapped = true;
                            SetUseItemReferenceCheckBoxStatus(true);
                            EnableDisableReferenceControls(true);
                            IsItemReferenceValid = true;
                        }
                        else
                        {
                            _populateNewItemReference = false;
                            txtItemRefUserTask.Clear();
                            _isReferenceMapped = false;
                            txtItemRefUserTask.IsEnabled = false;
                            IsItemReferenceValid = false;
                        }
                    }
                    else
                    {
                        // A reference marked as mapped but with no saved value gets a new one
                        // filled in. A reference that is not mapped ends up with the box unchecked
                        // and the inputs disabled.
                        if (_isReferenceMapped && string.IsNullOrEmpty(_currentItemReference))
                        {
                            _populateNewItemReference = true;
                        }
                        else
                        {
                            if (_isReferenceMapped && _isFirstRun && !_actionSettingsChanged)
                            {
                                _populateNewItemReference = true;
                            }
                            else
                            {
                                SetUseItemReferenceCheckBoxStatus(false);
                                EnableDisableReferenceControls(false);
                            }
                        }
                    }

                    if (_populateNewItemReference)
                    {
                        PopulateItemReference();
                    }
                }
                else
                {
                    EnableDisableAllReferenceControls(false);
                    if (OnItemReferenceLoaded != null)
                    {
                        OnItemReferenceLoaded(this, new CallBackArgs() { Complete = true, Success = true, UserState = _userState });
                    }
                }
            }
        }
        /// <summary>
        /// Removes the handler for the change being made, sets IsChecked, then adds the handler
        /// back. Checking in code therefore neither starts PopulateItemReference nor clears the
        /// field. Only the handler for that direction is removed.
        /// </summary>
        private void SetUseItemReferenceCheckBoxStatus(bool status)
        {
            if (status)
            {
                chkUseReference.Checked -= new RoutedEventHandler(chkUseReference_Checked);
                chkUseReference.IsChecked = status;
                chkUseReference.Checked += new RoutedEventHandler(chkUseReference_Checked);
            }
            else
            {
                chkUseReference.Unchecked -= new RoutedEventHandler(chkUseReference_Unchecked);
                chkUseReference.IsChecked = status;
                chkUseReference.Unchecked += new RoutedEventHandler(chkUseReference_Unchecked);
            }
            
        }
        /// <summary>
        /// Ignores a null argument. Otherwise it replaces ConstructorProperties and runs the full
        /// Init again, with new service calls and a new reference lookup.
        /// </summary>
        public void Init(ConstructorInfo constructorInfo)
        {
            if (constructorInfo != null)
            {
                ConstructorProperties = constructorInfo;
                Init();
            }
        }
        /// <summary>
        /// Does its work only when a client exists. It aborts the client, removes both completion
        /// handlers, drops the lookup object and its handler, clears the wait flag and sets the
        /// client to null, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_soapClient != null)
            {
                _soapClient.Abort();
                if (_getFormStateRulesXmlCompletedEventArgs != null)
                {
                    _soapClient.GetFormStateRulesXmlCompleted -= _getFormStateRulesXmlCompletedEventArgs;
                    _getFormStateRulesXmlCompletedEventArgs = null;

                }
                if (_getCurrentFormStateActionXmlCompletedEventArgs != null)
                {
                    _soapClient.GetCurrentFormStateActionXmlCompleted -= _getCurrentFormStateActionXmlCompletedEventArgs;
                    _getCurrentFormStateActionXmlCompletedEventArgs = null;
                }
                _formSmoItemReferences = null;     
                if(_formSmoItemReferencesCompleteHandler != null)
                {
                    _formSmoItemReferencesCompleteHandler = null;
                }
                waitForItemReferenceLoadComplete = false;
                _soapClient = null;
            }
        }
        /// <summary>
        /// Opens the reference picker in a popup with the loaded instance list and the current
        /// field XML, or null when the field is empty. On close it tidies up the popup and
        /// container and removes its own handler, so each call builds a new popup.
        /// </summary>
        public void ShowItemReferencesControl()
        {
            _referenceWizardContainer = new WizardContainer();
            _referenceControl = new ConfigureItemReferenceControl();
            if (!txtItemRefUserTask.IsEmpty())
            {
                _referenceControl.Init(_elMultipleViewInstances, txtItemRefUserTask.GetXml());    
            }
            else
            {
                _referenceControl.Init(_elMultipleViewInstances,null);
            }
            
            _referenceWizardContainer.AddPage(_referenceControl);
            _referencePopup = MainPage.ShowPopup(_referenceWizardContainer, null, true);
            _referenceWizardContainer.SetIcon(new SaveProcessIcon());
            Panel panel = MainPage.GetPopupDragPanel(_referencePopup);
            _referenceWizardContainer.SetDragPanel(panel);
            EventHandler referenceControlHandler = null;
            referenceControlHandler = (sender, e) =>
            {
                if (_referenceWizardContainer.Finished)
                {
                    // The picker's ViewName holds an Instance element as XML. It is parsed and
                    // turned into a reference field with the same display text format that
                    // GetItemReferencesLoaded uses.
                    _elReferenceItemSettings = XElement.Parse(_referenceControl.ViewName);
                    txtItemRefUserTask.SetValue(Helpers.General.ReferenceField(_formName, _formId, _elReferenceItemSettings.Element("SmartObjectName").Value, _elReferenceItemSettings.Element("SmartObjectDisplayName").Value, _elReferenceItemSettings.Element("SmartObjectID").Value, _elReferenceItemSettings.Element("SmartObjectSourceID").Value,
                        _elReferenceItemSettings.Element("ViewName").Value, _elReferenceItemSettings.Element("ViewID").Value, _elReferenceItemSettings.Element("InstanceID").Value, _elReferenceItemSettings.Element("Method").Element("Name").Value, _elReferenceItemSettings.Element("Method").Element("DisplayName").Value, _elReferenceItemSettings.Element("Method").Element("Type").Value, _elReferenceItemSettings.Element("ViewDisplayName").Value + " - " + _elReferenceItemSettings.Element("Method").Element("DisplayName").Value, _elReferenceItemSettings.Element("ViewType").Value));
                    IsItemReferenceValid = true;
                }
                _referencePopup.IsOpen = false;
                _referencePopup = null;
                _referenceWizardContainer.Closed -= referenceControlHandler;
                _referenceWizardContainer.Dispose();
                _referenceWizardContainer = null;
                panel = null;
            };
            _referenceWizardContainer.Closed += referenceControlHandler;
        }
        /// <summary>
        /// Enables or disables the check box. When autoCheckStatus is true, it also sets the check
        /// state without firing its handlers and sets _isReferenceMapped to match. It then changes
        /// the reference inputs the same way.
        /// </summary>
        private void EnableDisableAllReferenceControls(bool enable, bool autoCheckStatus = true)
        {

            chkUseReference.IsEnabled = enable;
            if (autoCheckStatus)
            {
                SetUseItemReferenceCheckBoxStatus(enable);
                _isReferenceMapped = enable;
            }
            EnableDisableReferenceControls(enable);
        }
        /// <summary>
        /// A disabled section dims the required marker to half opacity instead of hiding it. The
        /// field and the select button follow enable.
        /// </summary>
        private void EnableDisableReferenceControls(bool enable)
        {
            if (enable)
            {
                requiredFieldReference.Opacity = 1;
            }
            else
            {
                requiredFieldReference.Opacity = 0.5;
            }
            txtItemRefUserTask.IsEnabled = enable;
            btnSelectItemRef.IsEnabled = enable;
        }
        /// <summary>
        /// Overrides the wizard buttons, passing false, false, false and true, and sets Loading
        /// before starting the lookup. The lookup object is created once with the connection and
        /// service URL. Later calls only update its form id and name, and TestItemReferences is
        /// subscribed once.
        /// </summary>
        private void LoadTheViews(object userState = null)
        {
            if (_wizardContainer != null)
            {
                _wizardContainer.OverrideButtonStates(false, false, false, true);
            }
            Loading = true;
            string url = MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx";
            if (_formSmoItemReferences == null)
            {
                _formSmoItemReferences = new FormSmoItemReferences(_formId, _formName, _smoConnection, url);
            }
            else
            {
                _formSmoItemReferences.FormId = _formId;
                _formSmoItemReferences.FormName = _formName;
            }
            if (_formSmoItemReferencesCompleteHandler == null)
            {
                _formSmoItemReferencesCompleteHandler = new FormSmoItemReferences.FormSmoItemReferencesCompleteHandler(TestItemReferences);
                _formSmoItemReferences.SmoItemReferencesCompleteEvent += _formSmoItemReferencesCompleteHandler;
            }
            _formSmoItemReferences.GetSMOItemReferencesFromWebService(userState);
        }
        /// <summary>
        /// Fills the page from the server's action XML, but only when WorkflowStripLocation has a
        /// value. The first non-empty of WFMessage, WFAfterSubmitEventID and WFNavigateURL decides
        /// the option. For a rule, the identity fields are taken from WFAfterSubmitData/Rule.
        /// </summary>
        private void LoadData(XElement newData)
        {
            if (newData != null)
            {
                if (!string.IsNullOrEmpty(newData.XPathSelectElement("WorkflowStripLocation").Value))
                {
                    cboViewAllignment.SelectedItemData = newData.XPathSelectElement("WorkflowStripLocation").Value;
                    cboViewAllignment.Select();
                    if (!string.IsNullOrEmpty(newData.XPathSelectElement("WFMessage").Value))
                    {
                        rdbShowMessage.IsChecked = true;
                        // Message text starting with "<" is tried as an expression element. If
                        // parsing fails, the text is used as plain message text.
                        if (newData.XPathSelectElement("WFMessage").Value.Trim().StartsWith("<"))
                        {
                            try
                            {
                                txtShowMessage.SetValue(XElement.Parse(newData.XPathSelectElement("WFMessage").Value));
                            }
                            catch
                            {
                                txtShowMessage.SetValue(newData.XPathSelectElement("WFMessage").Value);
                            }
                        }
                        else
                        {
                            txtShowMessage.SetValue(newData.XPathSelectElement("WFMessage").Value);
                        }
                    }
                    else if (!string.IsNullOrEmpty(newData.XPathSelectElement("WFAfterSubmitEventID").Value))
                    {
                        rdbCallARule.IsChecked = true;
                        XElement el = newData.Element("WFAfterSubmitData");
                        _savedRuleID = el.Element("Rule").Attribute("id") != null ? el.Element("Rule").Attribute("id").Value : string.Empty;
                        _savedRuleDefinitionID = el.Element("Rule").Attribute("definitionGuid") != null ? el.Element("Rule").Attribute("definitionGuid").Value : string.Empty;
                        _savedSourceID = el.Element("Rule").Element("SourceID").Value;
                        _savedSourceType = el.Element("Rule").Element("SourceType").Value;
                        _savedType = el.Element("Rule").Element("Type").Value;
                        _savedInstanceGuid = el.Element("Rule").Element("InstanceGuid").Value;
                        _savedSubFormGuid = el.Element("Rule").Element("SubFormGuid").Value;
                        cboCallARule.SelectedItemData = el.Element("Rule");
                        cboCallARule.Select();
                    }
                    else if (!string.IsNullOrEmpty(newData.XPathSelectElement("WFNavigateURL").Value))
                    {
                        XElement el = newData.Element("WFNavigateURL");
                        rdbNavigateTo.IsChecked = true;
                        // A navigate target saved as FormId and FormName is turned into a form
                        // expression by GetExpressionXML. A URL containing "<" is treated as an
                        // expression, and any other URL is plain text.
                        if (newData.XPathSelectElement("WFNavigateURL/FormId") != null)
                        {
                            string formId = el.Element("FormId").Value;
                            string formName = el.Element("FormName").Value;
                            string expression = GetExpressionXML(formName, formId);
                            txtNavigateTo.SetValue(XElement.Parse(expression));
                        }
                        else if (newData.XPathSelectElement("WFNavigateURL/URL") != null)
                        {
                            string url = el.Element("URL").Value;
                            if (el.Element("URL").Value.Contains("<"))
                            {
                                txtNavigateTo.SetValue(XElement.Parse(url));
                            }
                            else
                            {
                                txtNavigateTo.SetValue(url);
                            }
                        }
                    }
                }
            }
            else
            {
                // Without action data, the message box gets the default text.
                txtShowMessage.SetValue(Properties.Resources.DefaultShowMessageText);
            }
        }
        /// <summary>
        /// Restores settings in the shape GetResultXml writes. ViewAt selects the alignment, and
        /// the ActionCommand text picks the option. A CallARule value must hold a Rule element with
        /// SourceID, SourceType, Type, InstanceGuid and SubFormGuid. A NavigateTo value is XML
        /// stored as text and is parsed back. An empty NavigateTo or ShowMessage value checks the
        /// radio but sets no text.
        /// </summary>
        private void LoadSavedData(XElement elSaved)
        {
            if (elSaved != null && elSaved.XPathSelectElement("ActionType") != null)
            {
                XElement elActionType = elSaved.XPathSelectElement("ActionType");
                XElement elValue = elSaved.XPathSelectElement("Value");
                if (string.Equals(ACTION_TYPE_WORKFLOWVIEW, elActionType.Value, StringComparison.OrdinalIgnoreCase))
                {
                    string command = elSaved.XPathSelectElement("ActionCommand").Value;
                    cboViewAllignment.SelectedItemData = elSaved.XPathSelectElement("ViewAt").Value;
                    cboViewAllignment.Select();
                    if (string.Equals(command, ActionCommand.CallARule.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        rdbCallARule.IsChecked = true;
                        XElement el = elValue.Element("Rule");
                        _savedRuleID = el.Attribute("id") != null ? el.Attribute("id").Value : string.Empty;
                        _savedRuleDefinitionID = el.Attribute("definitionGuid") != null ? el.Attribute("definitionGuid").Value : string.Empty;
                        _savedSourceID = el.Element("SourceID").Value;
                        _savedSourceType = el.Element("SourceType").Value;
                        _savedType = el.Element("Type").Value;
                        _savedInstanceGuid = el.Element("InstanceGuid").Value;
                        _savedSubFormGuid = el.Element("SubFormGuid").Value;
                        cboCallARule.SelectedItemData = el;
                        cboCallARule.Select();
                    }
                    else
                    {
                        if (string.Equals(command, ActionCommand.NavigateTo.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            rdbNavigateTo.IsChecked = true;
                            if (!string.IsNullOrEmpty(elValue.Value))
                            {
                                txtNavigateTo.SetValue(XElement.Parse(elValue.Value));
                            }
                        }
                        else
                        {
                            if (string.Equals(command, ActionCommand.ShowMessage.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                rdbShowMessage.IsChecked = true;
                                if (!string.IsNullOrEmpty(elValue.Value))
                                {
                                    if (elValue.Value.Trim().StartsWith("<"))
                                    {
                                        try
                                        {
                                            txtShowMessage.SetValue(XElement.Parse(elValue.Value));
                                        }
                                        catch
                                        {
                                            txtShowMessage.SetValue(elValue.Value);
                                        }
                                    }
                                    else
                                    {
                                        txtShowMessage.SetValue(elValue.Value);
                                    }
                                }

                            }
                        }
                    }
                }
            }
            else
            {
                // Only a missing element or a missing ActionType reaches the default message. An
                // ActionType other than WorkflowView leaves the page untouched.
                txtShowMessage.SetValue(Properties.Resources.DefaultShowMessageText);
            }
        }
        /// <summary>
        /// Builds a form template expression by putting the form name in every {PAGENAME}
        /// placeholder and the form id in {PAGEGUID}. The template field ends with "Form|name|id",
        /// whose first segment OnDragOver also checks. LoadData parses the result.
        /// </summary>
        private string GetExpressionXML(string FormName, string FormGuid)
        {
            StringBuilder sb = new StringBuilder("<Expression Simple=\"True\" Name=\"\" ReturnType=\"\" RichText=\"False\" MailTemplate=\"False\"><Default><![CDATA[{PAGENAME}]]></Default><ExpressionField Type=\"template\"><Text><![CDATA[{PAGENAME}]]></Text><TemplateName><![CDATA[{PAGENAME}]]></TemplateName><Template><![CDATA[System.String~Forms~{PAGENAME}~{PAGENAME}~Form|{PAGENAME}|{PAGEGUID}]]></Template><ImageName>Forms/Page16.png</ImageName><DesigntimeValue><![CDATA[{PAGENAME}]]></DesigntimeValue></ExpressionField></Expression>");
            sb.Replace("{PAGENAME}", FormName);
            sb.Replace("{PAGEGUID}", FormGuid);
            return sb.ToString();
        }
        /// <summary>
        /// Builds a control template expression by filling the six placeholders for control name,
        /// form id, source instance id, control id, view name and view id. The view name appears
        /// twice: alone, and as "view - control".
        /// </summary>
        private string GetExistingControlExpressionXML(string ControlName, string ViewName, string ViewGuid, string ControlGuid, string SourceInstanceID, string FormGuid)
        {
            StringBuilder sb = new StringBuilder("<Expression Simple=\"True\" Name=\"\" ReturnType=\"\" RichText=\"False\" MailTemplate=\"False\"><Default><![CDATA[]]></Default><ExpressionField Type=\"template\"><Text><![CDATA[{CONTROLNAME}]]></Text><TemplateName><![CDATA[{CONTROLNAME}]]></TemplateName><Template><![CDATA[System.String~Forms~{CONTROLNAME}~{CONTROLNAME}~Control|{VIEWNAME} - {CONTROLNAME}|{VIEWNAME}|{VIEWID}|{CONTROLID}|{CONTROLNAME}|{SOURCEINSTANCEID}|{FORMID}]]></Template><ImageName>Forms/DropdownList16.png</ImageName><DesigntimeValue><![CDATA[]]></DesigntimeValue></ExpressionField></Expression>");
            sb.Replace("{CONTROLNAME}", ControlName);
            sb.Replace("{FORMID}", FormGuid);
            sb.Replace("{SOURCEINSTANCEID}", SourceInstanceID);
            sb.Replace("{CONTROLID}", ControlGuid);
            sb.Replace("{VIEWNAME}", ViewName);
            sb.Replace("{VIEWID}", ViewGuid);
            return sb.ToString();
        }
        /// <summary>
        /// Writes ActionSettings with ActionType, ViewAt, ActionCommand and Value. For example:
        /// WorkflowView, top, ShowMessage, and the message text. CallARule stores the selected rule
        /// element as child XML. NavigateTo stores the expression XML as escaped text. With no
        /// radio checked, ActionCommand is left empty and no Value is added.
        /// </summary>
        public XElement GetResultXml()
        {
            XElement xel = new XElement("ActionSettings");
            XElement elActionType = new XElement("ActionType");
            xel.Add(elActionType);
            elActionType.Value = ACTION_TYPE_WORKFLOWVIEW;
            xel.Add(new XElement("ViewAt", cboViewAllignment.SelectedItemData.ToString()));
            XElement elCommand = new XElement("ActionCommand");
            xel.Add(elCommand);

            // Going through ToString and bool.Parse turns the nullable IsChecked into a bool.
            // "True" and "False" parse, while a null value gives an empty string, which throws.
            if (bool.Parse(rdbShowMessage.IsChecked.ToString()))
            {
                elCommand.Value = ActionCommand.ShowMessage.ToString();
                xel.Add(new XElement("Value", txtShowMessage.GetText()));
            }
            else
            {
                if (bool.Parse(rdbCallARule.IsChecked.ToString()))
                {
                    elCommand.Value = ActionCommand.CallARule.ToString();
                    // The selected item data is the rule element added in PopulateStateRules, or
                    // the one assigned by LoadData or LoadSavedData. It is copied here by
                    // rendering it to a string and parsing it again.
                    xel.Add(new XElement("Value", XElement.Parse(cboCallARule.SelectedItemData.ToString())));
                }
                else
                {
                    if (bool.Parse(rdbNavigateTo.IsChecked.ToString()))
                    {
                        elCommand.Value = ActionCommand.NavigateTo.ToString();
                        xel.Add(new XElement("Value", txtNavigateTo.GetXml()));
                    }
                }
            }
            return xel;
        }
        /// <summary>
        /// Switches every after-submit radio and input together. The radio handlers call it with
        /// true, then disable the inputs that do not belong to the chosen option.
        /// </summary>
        private void EnableAfterSubmit(bool enable)
        {
            rdbShowMessage.IsEnabled = enable;
            txtShowMessage.IsEnabled = enable;
            rdbCallARule.IsEnabled = enable;
            cboCallARule.IsEnabled = enable;
            rdbNavigateTo.IsEnabled = enable;
            txtNavigateTo.IsEnabled = enable;
            SelectCategory.IsEnabled = enable;
        }
        /// <summary>
        /// With references enabled, it clears the field and works through the cached lookup
        /// response, which may fill it in again. Otherwise it unchecks and disables the whole
        /// section, without firing the check box handlers.
        /// </summary>
        private void PopulateItemReference()
        {
            if (_itemReferencesEnabled)
            {
                txtItemRefUserTask.Clear();
                GetItemReferencesLoaded();
            }
            else
            {
                EnableDisableAllReferenceControls(false, true);
            }
        }

        /// <summary>
        /// Blocks only in one case: references enabled, the box checked and the field empty. Then
        /// it shows the ReferenceRequired message. Every other case passes.
        /// </summary>
        private bool CanContinue()
        {
            bool valid = true;
            if (this.ItemReferencesEnabled)
            {
                if (chkUseReference.IsChecked == true)
                {
                    if (txtItemRefUserTask.IsEmpty())
                    {
                        MainPage.ShowMessage(Properties.Resources.ReferenceRequired, false);
                        valid = false;
                    }
                }
            }
            return valid;
        }

        /// <summary>
        /// Sets IsChecked directly instead of through SetUseItemReferenceCheckBoxStatus, so if the
        /// box was unchecked, the Checked handler runs and fills in a reference.
        /// </summary>
        internal void SetUseReference()
        {
            chkUseReference.IsChecked = true;
        }
        #endregion

        /// <summary>
        /// Measures the pointer from the navigate field's top-left corner but bounds it by this
        /// control's own ActualWidth and ActualHeight, excluding the zero edges. Inside that area,
        /// only a drag whose ExtraData starts with "Form" before the first '|' is passed to the
        /// navigate field. For example, "Form|Orders|id" is passed on and any other kind gives
        /// null.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;
            Point p = e.GetPosition(txtNavigateTo);
            if (p.X > 0 && p.X < ActualWidth && p.Y > 0 && p.Y <= ActualHeight)
            {
                var contextDragRule = dragData as ContextRuleTemplate;
                if (string.Equals(contextDragRule.ExtraData.Split('|')[0], "Form", StringComparison.OrdinalIgnoreCase))
                {
                    result = txtNavigateTo.OnDragOver(dragData, e);
                }
            }
            return result;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        public bool IsDisposed
        {
            get { return false; }
        }

        /// <summary>
        /// Gives the context browser this page's form id.
        /// </summary>
        public string ContextBrowserParameter
        {
            get { return _formId; }
        }
    }
}
