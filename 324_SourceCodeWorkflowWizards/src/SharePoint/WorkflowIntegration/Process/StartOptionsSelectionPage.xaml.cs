/*
 * Lets the user choose which events start the workflow by mapping five checkboxes onto the start
 * flags of the WFIntegrationPropertyWizardDefinition held as DataObject. LoadData copies the flags
 * into the checkboxes, and SaveData copies them back when the page is left; both the plugin
 * context setup and every activation call LoadData. The checkbox handlers keep the options
 * consistent: unticking manual start clears and disables the manage-lists permission, and content
 * approval clears and locks the item-created and item-changed options. Validation requires at
 * least one start option unless the definition's SelectedAction is 1.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SourceCode.Framework;
using SourceCode.Framework.Wizard;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using ResourceHelper = SourceCode.Workflow.WizardFramework.Localization.ResManager;
using WizardPage = SourceCode.Workflow.WizardFramework.WizardPage;

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process
{
    /// <summary>
    /// Selection of the options that start the workflow
    /// </summary>
    public partial class StartOptionsSelectionPage : WizardPage
    {
        private ResourceHelper _resMngr = null;

        public IWizardHostService _IWizardHostService;

        #region Context

        private WFIntegrationPropertyWizardDefinition Definition
        {
            // The as-cast yields null for any other data object type, which SaveData then meets as
            // a NullReferenceException.
            get { return DataObject as WFIntegrationPropertyWizardDefinition; }
        }

        public ResourceHelper ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResourceHelper("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resource");
                }
                return _resMngr;
            }
        }

        public System.Globalization.CultureInfo CI
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }

        public WizardData WizardData
        {
            get
            {
                if (Wizard is WorkflowIntegrationWizard)
                    return (Wizard as WorkflowIntegrationWizard).WizardData;
                if (Wizard is WorkflowIntegrationPropertyWizard)
                    return (Wizard as WorkflowIntegrationPropertyWizard).WizardData;
                return null;
            }
        }
        #endregion

        #region Constructor
        public StartOptionsSelectionPage(PersistableContainerObject obj)
            : base(obj)
        {
            InitializeComponent();
            PageHelpIndex = "04005";
            // Handlers are attached after InitializeComponent because the checkboxes are created
            // there; only manual start and content approval affect other boxes.
            chkAllowManual.Checked += new RoutedEventHandler(chkAllowManual_Checked);
            chkAllowManual.Unchecked += new RoutedEventHandler(chkAllowManual_Unchecked);
            chkContentApproval.Checked += new RoutedEventHandler(chkContentApproval_Checked);
            chkContentApproval.Unchecked += new RoutedEventHandler(chkContentApproval_Unchecked);
        }
        #endregion

        #region Wizard

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            InitializeResources();
            InitializeK2Controls();
            // LoadData runs here as well as in OnActivate, so the checkboxes show the definition's
            // values as soon as the plugin context is set.
            LoadData();
        }

        protected override bool OnActivate()
        {
            LoadData();
            return true;
        }

        protected override bool OnDeactivate()
        {
            SaveData();
            return true;
        }

        protected override bool OnValidate()
        {
            string message = "";

            // Any SelectedAction other than 1 requires a start option; with 1 the page passes
            // without this check.
            if (Definition.SelectedAction != 1)
            {
                // IsChecked is a nullable bool, so a box in the indeterminate (null) state does
                // not equal false and counts as selected here.
                if (chkAllowManual.IsChecked == false && chkItemChanged.IsChecked == false 
                    && chkNewItem.IsChecked == false && chkContentApproval.IsChecked == false)
                {
                    message = Resource.errorNoStartOptionSelected;
                    ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Resource.errorMessageBoxTitle, message, ModalWindowButtonTypes.OK);
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Data

        internal void LoadData()
        {
            try
            {
                // Enables content approval for document library targets and disables it for all
                // other targets before the values are assigned.
                CheckIsModeration();

                //Set focus I needed 
                chkAllowManual.Focus();

                // Assigning IsChecked raises Checked or Unchecked when the value changes, so the
                // handlers below run during loading. For example, a true
                // AllowStartOnItemMajorCheckIn is assigned last and clears the item-created and
                // item-changed boxes that were just set.
                chkAllowManual.IsChecked = Definition.AllowStartManually;
                chkManageLists.IsChecked = Definition.RequireManageListPermission;
                chkNewItem.IsChecked = Definition.AllowStartOnItemCreated;                
                chkItemChanged.IsChecked = Definition.AllowStartOnItemChanged;
                chkContentApproval.IsChecked = Definition.AllowStartOnItemMajorCheckIn;

                //Default to the "On Item Created" option when no start option is selected.
                if (chkAllowManual.IsChecked == false && chkNewItem.IsChecked == false && chkItemChanged.IsChecked == false 
                                                        && chkContentApproval.IsChecked == false)
                {
                    // Example: if all four start flags in the definition are false, New item ends
                    // up ticked, and SaveData later writes AllowStartOnItemCreated as true.
                    chkNewItem.IsChecked = true;
                }
            }
            catch
            {
                // A load error only shows a message; the wizard stays open, and the boxes keep
                // whatever values were set before the failure.
                ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Resource.errorWindowTitle,
                                    Resource.errorUnknownErrorLoadingData.Replace("{0}", Resource.errorLoadAction),
                                    ModalWindowButtonTypes.OK);
            }
        }

        private void SaveData()
        {
            try
            {
                // GetValueOrDefault turns an indeterminate (null) box into false.
                Definition.AllowStartManually = chkAllowManual.IsChecked.GetValueOrDefault();
                Definition.AllowStartOnItemCreated = chkNewItem.IsChecked.GetValueOrDefault();
                Definition.AllowStartOnItemChanged = chkItemChanged.IsChecked.GetValueOrDefault();
                Definition.AllowStartOnItemMajorCheckIn = chkContentApproval.IsChecked.GetValueOrDefault();
                Definition.RequireManageListPermission = chkManageLists.IsChecked.GetValueOrDefault();
            }
            catch (NullReferenceException ne)
            {
                // A null Definition surfaces here; its exception message is shown and the wizard
                // host is closed, while any other exception only produces the message below.
                ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Resource.errorWindowTitle,
                                    Resource.errorSeriousErrorLoadingData.Replace("{0}", Resource.errorSaveAction), ne.Message,
                                    ModalWindowButtonTypes.OK);
                Wizard.Host.Close(false);
            }
            catch
            {
                ModalWindow.ShowMessage(Wizard.Host.WindowHandle, Resource.errorWindowTitle,
                                    Resource.errorUnknownErrorLoadingData.Replace("{0}", Resource.errorSaveAction),
                                    ModalWindowButtonTypes.OK);
            }
        }
        #endregion

        #region Methods

        private void InitializeResources()
        {
            //Resources for the entire page
 
            ResMngr.InitializeResources(this);
        }

        private void InitializeK2Controls()
        {
            //Set focus I needed 
            chkAllowManual.Focus();
        }

        private void CheckIsModeration()
        {
            // Only document library targets enable content approval; for other targets the box is
            // disabled, but LoadData still assigns its value from the definition.
            if (Definition.TargetType == SourceCode.Workflow.Common.WorkflowIntegration.TargetTypes.DocumentLibrary)
            {
                chkContentApproval.IsEnabled = true;
            }
            else
            {
                chkContentApproval.IsEnabled = false;
            }
        }
        #endregion

        #region EventHandlers

        protected void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            //Resources for the entire page
            InitializeResources();
            InitializeK2Controls();
        }

        protected void chkAllowManual_Checked(object sender, EventArgs e)
        {
            // Re-enables manage lists but does not tick it again.
            chkManageLists.IsEnabled = true;
        }

        private void chkAllowManual_Unchecked(object sender, RoutedEventArgs e)
        {
            // Cleared before it is disabled, so SaveData writes RequireManageListPermission as
            // false while manual start is off.
            chkManageLists.IsChecked = false;
            chkManageLists.IsEnabled = false;
        }

        /// <summary>
        /// Example: with New item ticked, ticking content approval unticks and locks it; unticking
        /// content approval afterwards unlocks New item but leaves it unticked.
        /// </summary>
        protected void chkContentApproval_Checked(object sender, EventArgs e)
        {

            chkItemChanged.IsEnabled = false;
            chkNewItem.IsEnabled = false;
            chkItemChanged.IsChecked = false;
            chkNewItem.IsChecked = false;
        }

        private void chkContentApproval_Unchecked(object sender, RoutedEventArgs e)
        {
            chkItemChanged.IsEnabled = true;
            chkNewItem.IsEnabled = true;
        }

        #endregion
    }
}
