/*
 * Edits the task settings of a SharePoint client event item: the event name, the task title, the
 * forms source and the default form type. OnSetPluginContext builds the combo boxes and loads
 * values while isLoading is set. OnDeactivate and OnValidate write the values back through
 * SaveData. A forms source selection is pushed into the item's TaskForm at once, and it switches
 * the default form type controls and the generate-forms check box on or off. Choosing the second
 * default form type turns on the wizard's StartActionPage. The credential cache and wizard data
 * come from whichever of the two client wizard types hosts the page.
 */
#region Namespace Imports
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Framework.Design;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.Design;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;
using SourceCode.Workflow.Design.ExtensionMethods;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.WizardFramework.Controls.Filters;
using SourceCode.Workflow.Common;
using System.Globalization;
using SourceCode.Workflow.Common.WorkflowIntegration;
using SourceCode.Workflow.Common.Icons;
using SourceCode.Workflow.WizardFramework.Controls.CommonDialogs;
using SourceCode.Net;
using SourceCode.Workflow.Wizards.SharePoint.Common.Validation;
using SourceCode.Workflow.Wizards.SharePoint.Common.Process;
using System.Security.AccessControl;
using SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process;
using SourceCode.Design;
#endregion

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent
{
    /// <summary>
    /// Interaction logic for TaskSettingsPage.xaml
    /// </summary>
    public partial class TaskSettingsPage : SourceCode.Workflow.WizardFramework.WizardPage
    {
        #region ::: DataObject - Private Members :::
        /// <summary>
        /// Requires DataObject to be a SharePointEvent; with any other object the cast gives null
        /// and reading EventItem throws.
        /// </summary>
        private SharePointEventItem ClientItem
        {
            get
            {
                return (DataObject as SharePointEvent).EventItem;
            }
        }
        #endregion

        #region :: Loading - Private Members ::
        /// <summary>
        /// True only while OnSetPluginContext runs, so ClearFormsSourceVariables leaves the item
        /// untouched during the first population.
        /// </summary>
        private bool isLoading = false;
        #endregion

        #region ::: Globalization - Private Members :::
        private ResManager _resMngr = null;
        /// <summary>
        /// Created on first read and shared by every localized lookup on this page, including
        /// GetResString.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent.Resource");
                }
                return _resMngr;
            }
        }

        public CultureInfo CI
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
        }
        #endregion

        #region ::: CALRELIO Objects - Private Members :::
        /// <summary>
        /// Passes through to the host wizard's MyCredentialCache. When the wizard is neither
        /// SPIntegrationClientWizard nor SPIntegrationClientPropertyWizard, get returns null and
        /// set does nothing.
        /// </summary>
        private System.Net.CredentialCache CredCache
        {
            get
            {
                if (Wizard is SPIntegrationClientWizard)
                {
                    return (this.Wizard as SPIntegrationClientWizard).MyCredentialCache;
                }
                else if (Wizard is SPIntegrationClientPropertyWizard)
                {
                    return (this.Wizard as SPIntegrationClientPropertyWizard).MyCredentialCache;
                }
                return null;
            }
            set
            {
                if (Wizard is SPIntegrationClientWizard)
                {
                    (Wizard as SPIntegrationClientWizard).MyCredentialCache = value;
                }
                else if (Wizard is SPIntegrationClientPropertyWizard)
                {
                    (Wizard as SPIntegrationClientPropertyWizard).MyCredentialCache = value;
                }
            }
        }

        /// <summary>
        /// Same host-wizard dispatch as CredCache; it returns null for any other wizard type.
        /// </summary>
        private WizardData WizardData
        {
            get
            {
                if (Wizard is SPIntegrationClientWizard)
                {
                    return (Wizard as SPIntegrationClientWizard).WizardData;
                }
                else if (Wizard is SPIntegrationClientPropertyWizard)
                {
                    return (Wizard as SPIntegrationClientPropertyWizard).WizardData;
                }
                return null;
            }
        }

        /// <summary>
        /// Replaced by RefreshDefaultFormTypes. Entries whose Name is null are not added to the
        /// combo, so combo indexes can drift from list indexes.
        /// </summary>
        private List<DefaultForm> _defaultForms = new List<DefaultForm>(3);

        #endregion


        /// <summary>
        /// The selection handlers are attached here so that both user changes and code changes to
        /// the combos update the item and the dependent controls.
        /// </summary>
        public TaskSettingsPage(SourceCode.Framework.PersistableContainerObject obj)
            : base(obj)
		{
			this.InitializeComponent();
            this.PageHelpIndex = "18002";
            cboFormsSource.SelectionChanged += new SelectionChangedEventHandler(cboFormsSource_SelectionChanged);
            cboDefaultFormType.SelectionChanged += new SelectionChangedEventHandler(cboDefaultFormType_SelectionChanged);
		}

        /// <summary>
        /// Loading waits for this call because the data and execution context only become available
        /// here. The order matters: controls are set up and toggled, the combos are filled with
        /// ignoreExisting true, and then LoadData selects the stored values.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            //we want to load data when the context is set, cause stuff like data and execution set come in only at this point

            isLoading = true;

            base.OnSetPluginContext();

            InitializeResources();
            InitializeK2Controls();
            ToggleControlsForWizardMode();
            ToggleDefaultFormsControls();
            RefreshFormsSources(true);
            RefreshDefaultFormTypes(true);
            LoadData();

            isLoading = false;
        }

        #region :: Overrides Methods ::
        /// <summary>
        /// The generate-forms box starts checked each time the page is shown. It is cleared only
        /// when the item's wizard has already completed, for example when a finished event is
        /// reopened.
        /// </summary>
        protected override bool OnActivate()
        {
            chkGenerateForms.IsChecked = true;
            if (ClientItem.WizardCompleted)
            {
                chkGenerateForms.IsChecked = false;
            }
            
            return true;
        }

        /// <summary>
        /// Stores the page values whenever the user leaves the page, whether or not they passed
        /// validation.
        /// </summary>
        protected override bool OnDeactivate()
        {
            SaveData();
            return true;
        }

        /// <summary>
        /// Runs every check before returning, so each field shows or clears its own error. Any
        /// exception is reported as an event name error and blocks the page.
        /// </summary>
        protected override bool OnValidate()
        {
            try
            {
                var message = "";
                var anyErrors = false;
                var item = ClientItem.Event;

                // worklist item name
                if (txtEventName.DesignTimeValue.Trim() == string.Empty)
                {
                    ShowK2Error(txtEventName, Resource.errorFormatIncorrect);
                    anyErrors = true;
                }
                else if (!StandardValidation.IsValidK2ObjectName(item, txtEventName.DesignTimeValue, out message))
                {
                    ShowK2Error(txtEventName, Resource.errorFormatIncorrect);
                    anyErrors = true;
                }
                else
                {
                    HideK2Error(txtEventName);
                }

                // The task title is optional: an empty value clears any earlier error, and only a
                // non-empty value must be a valid object name.
                if (txtTaskTitle.DesignTimeValue != string.Empty)
                {
                    if (!StandardValidation.IsValidK2ObjectName(item, txtTaskTitle.DesignTimeValue, out message))
                    {
                        ShowK2Error(txtTaskTitle, Resource.errorFormatIncorrect);
                        anyErrors = true;
                    }
                    else
                    {
                        HideK2Error(txtTaskTitle);
                    }
                }
                else
                {
                    HideK2Error(txtTaskTitle);
                }

                // Returns before SaveData, so invalid values are not written here. OnDeactivate
                // can still store them.
                if (anyErrors)
                {
                    return false;
                }

                SaveData();
            }
            catch (Exception)
            {
                ShowK2Error(txtEventName, "The format of the event name is incorrect please correct.");
                return false;
            }
            SaveData();
            return true;
        }
        #endregion
        /// <summary>
        /// This method loads data associated with the page.
        /// </summary>
        private void LoadData()
        {

            // The forms source combo is read-only from here on; only the stored source or the page
            // logic selects its entry.
            cboFormsSource.IsEnabled = false;
            if (Wizard.WizardMode == Framework.WizardModes.Basic)
            {
                // The info bar text changes with the current mode, basic or advanced.
                pageConnection.InfoBarContent = GetResString("pageConnectionBasic_InfoBarContent");
            }
            else
            {
                pageConnection.InfoBarContent = GetResString("pageConnectionAdvanced_InfoBarContent");
            } 
            ToggleControlsForWizardMode();

            // Registers the wizard context service on the task title text box.
            Shared.AddContextService(txtTaskTitle, Wizard);
            Shared.AddContextService(txtTaskTitle, Wizard);

            InitializeResources();
            
            // The event name is wrapped in a new field. The task title is cloned, so edits in the
            // text box do not change the item until SaveData clones it back.
            txtEventName.K2Field = Shared.GetNewK2Field(ClientItem.Event.Name);
            txtTaskTitle.K2Field = ClientItem.TaskTitle.Clone<K2Field>();
            txtTaskTitle.IsRequired = false;

            // Any forms technology other than ASP.NET is labelled as the IP forms type.
            if (ClientItem.ProcessDefinition.FormsTechnology == FormsTechnologies.ASPNet)
            {
                txtFormsTechnology.Text = Process.Resource.labelASPNETFormsType;
            }
            else {
                txtFormsTechnology.Text = Process.Resource.labelIPFormsType;
            }
            // With false, the existing combo list is kept. Only the SharePoint entry step can
            // still run.
            RefreshFormsSources(false);
            SetSelectedFormsSource();

            // The default form controls are toggled here using the forms source entry that was
            // just selected.
            ToggleDefaultFormsControls();
            RefreshDefaultFormTypes(false);
            SetSelectedDefaultFormsType();
        }

        /// <summary>
        /// This method saves data on the page.
        /// </summary>
        private void SaveData()
        {
            try
            {
                ClientItem.Event.Name = txtEventName.DesignTimeValue;
            }
            catch
            {
            }

            ClientItem.TaskTitle = txtTaskTitle.K2Field.Clone<K2Field>();
            
            GetSelectedFormsSource();

            GetSelectedDefautFormsSource();

        }

        private string GetResString(string field)
        {
            return ResMngr.GetString(field);
        }

        /// <summary>
        /// Lists the different forms sources
        /// </summary>
        /// <param name="ignoreExisting"></param>
        private void RefreshFormsSources(bool ignoreExisting) {
            // With no process definition the combo stays as it is.
            if (ClientItem.ProcessDefinition == null) return;
            // The list is built only when the combo is empty and ignoreExisting is true. ASP.NET
            // gets three entries in this order: default pages, network share, generate pages.
            // Other technologies get only default forms. Either way, index 0 is the default entry
            // that ToggleDefaultFormsControls looks for.
            if ((cboFormsSource.Items.Count == 0) && ignoreExisting)
            {
                //in any case clear the cmb
                cboFormsSource.Items.Clear();
                if (ClientItem.ProcessDefinition.FormsTechnology == FormsTechnologies.ASPNet)
                {
                    cboFormsSource.Items.Add(Resource.labelUseDefaultPages);
                    cboFormsSource.Items.Add(Resource.labelNetworkShare);
                    cboFormsSource.Items.Add(Resource.labelGeneratePages);
                }
                else {
                    cboFormsSource.Items.Add(Resource.labelUseDefaultForms);
                }
            }
            // A SharePoint forms source adds its own entry and locks the combo so it cannot be
            // changed.
            if (ClientItem.TaskForm.FormsSource == FormsSources.SharePoint)
            {
                cboFormsSource.Items.Add(Resource.labelSharePointServer);
                cboFormsSource.IsEnabled = false;
            }
            

        }
        /// <summary>
        /// Lists the default form types
        /// </summary>
        /// <param name="ignoreExisting"></param>
        private void RefreshDefaultFormTypes(bool ignoreExisting)
        {
            if (ClientItem.ProcessDefinition == null) return;
            // Like the forms source list, this list is built only once, when the combo is empty
            // and ignoreExisting is true.
            if ((cboDefaultFormType.Items.Count == 0) && ignoreExisting)
            {
                cboDefaultFormType.Items.Clear();
                // The list is chosen by forms technology, for client pages.
                _defaultForms = WICommon.GetDefaultForms(ClientItem.ProcessDefinition.FormsTechnology, FormPageTypes.Client);
                foreach (DefaultForm d in _defaultForms)
                {
                    if (d.Name != null)
                    {
                        this.cboDefaultFormType.Items.Add(d.Name);
                    }
                }
                // Selects the first type as a starting value; SetSelectedDefaultFormsType later
                // replaces it with the stored type.
                cboDefaultFormType.SelectedIndex = 0;

            }
        }

        /// <summary>
        /// Maps the stored FormsSource to its label. DefaultFromK2 picks the pages or forms label
        /// by technology. If the label is not in the combo, SetSelectedItem leaves the selection
        /// unchanged.
        /// </summary>
        private void SetSelectedFormsSource()
        {
            if (ClientItem.TaskForm.FormsSource == FormsSources.DefaultFromK2)
            {
                if (ClientItem.ProcessDefinition.FormsTechnology == FormsTechnologies.ASPNet)
                {
                    SetSelectedItem(Resource.labelUseDefaultPages);
                }
                else
                {
                    SetSelectedItem(Resource.labelUseDefaultForms);
                }
            }
            if (ClientItem.TaskForm.FormsSource == FormsSources.NetworkShare)
            {
                SetSelectedItem(Resource.labelNetworkShare);
            }
            if (ClientItem.TaskForm.FormsSource == FormsSources.GenerateWebFiles)
            {
                SetSelectedItem(Resource.labelGeneratePages);
            }
            if (ClientItem.TaskForm.FormsSource == FormsSources.VSProject)
            {
                SetSelectedItem(Resource.labelUseProjectSystem);
            }
            if (ClientItem.TaskForm.FormsSource == FormsSources.SharePoint)
            {
                SetSelectedItem(Resource.labelSharePointServer);
            }
        }

        /// <summary>
        /// Uses the same index mapping as GetSelectedDefautFormsSource: 0 is ManualAction and 1 is
        /// StartProcessAction. Any other stored type leaves the current selection.
        /// </summary>
        private void SetSelectedDefaultFormsType()
        {
            switch (ClientItem.TaskForm.DefaultFormType)
            {
                case DefaultFormTypes.ManualAction:
                    cboDefaultFormType.SelectedIndex = 0;
                    break;
                case DefaultFormTypes.StartProcessAction:
                    cboDefaultFormType.SelectedIndex = 1;
                    break;
            }

        }

        /// <summary>
        /// Does nothing while loading or with no selection. Otherwise it resets every TaskForm
        /// property to null or None, sets the technology to ASP.NET, and empties the single-page
        /// generation field and SmartObject collections.
        /// </summary>
        private void ClearFormsSourceVariables()
        {
            if (isLoading) return;
            if (cboFormsSource.SelectedItem == null) return;

            ClientItem.TaskForm.AssemblyPath = null;
            ClientItem.TaskForm.FilePath = null;
            ClientItem.TaskForm.FormsSource = FormsSources.None;
            ClientItem.TaskForm.FormsTechnology = FormsTechnologies.ASPNet;
            ClientItem.TaskForm.Name = null;
            ClientItem.TaskForm.PageType = ASPXPageTypes.None;
            ClientItem.TaskForm.URL = null;
            ClientItem.TaskForm.DefaultFormType = DefaultFormTypes.None;
            ClientItem.ASPNETSinglePageGenerationProperties.DataFields.Clear();
            ClientItem.ASPNETSinglePageGenerationProperties.SmartObjects.Clear();
            ClientItem.ASPNETSinglePageGenerationProperties.XmlFields.Clear();
        }

        /// <summary>
        /// Turns the selected label back into a FormsSource. Both default labels map to
        /// DefaultFromK2 and both generate labels map to GenerateWebFiles. A label that matches
        /// none of them leaves the stored value unchanged.
        /// </summary>
        private void GetSelectedFormsSource()
        {
            if (cboFormsSource.SelectedItem == null) return;
            string value = cboFormsSource.SelectedItem.ToString();

            if (value == Resource.labelUseDefaultPages || value == Resource.labelUseDefaultForms)
            {
                ClientItem.TaskForm.FormsSource = FormsSources.DefaultFromK2;
            }
            if (value == Resource.labelNetworkShare)
            {
                ClientItem.TaskForm.FormsSource = FormsSources.NetworkShare;
            }
            if (value == Resource.labelUseProjectSystem)
            {
                ClientItem.TaskForm.FormsSource = FormsSources.VSProject;
            }
            if (value == Resource.labelSharePointServer)
            {
                ClientItem.TaskForm.FormsSource = FormsSources.SharePoint;
            }
            if (value == Resource.labelGenerateForms || value == Resource.labelGeneratePages)
            {
                ClientItem.TaskForm.FormsSource = FormsSources.GenerateWebFiles;
            }

        }

        /// <summary>
        /// Only indexes 0 and 1 are mapped. With no selection (-1) or a higher index, the stored
        /// type stays as it was.
        /// </summary>
        private void GetSelectedDefautFormsSource()
        {
            switch (cboDefaultFormType.SelectedIndex)
            {
                case 0:
                    ClientItem.TaskForm.DefaultFormType = DefaultFormTypes.ManualAction;
                    break;
                case 1:
                    ClientItem.TaskForm.DefaultFormType = DefaultFormTypes.StartProcessAction;
                    break;
            }

        }

        #region :: INIT ::
        /// <summary>
        /// Applies localized strings to the page elements through the resource manager.
        /// </summary>
        private void InitializeResources()
        {
            cboFormsSource.SelectionChanged += new SelectionChangedEventHandler(cboFormsSource_SelectionChanged);
            ResMngr.InitializeResources(this);
        }

        /// <summary>
        /// Both text boxes get the same settings, and each is linked to its own context browser
        /// button styled from the page resource. The event name is also limited to one line and a
        /// single field.
        /// </summary>
        private void InitializeK2Controls()
        {
            Shared.SetK2TextboxProperties(txtEventName, true, true, true, null);

            _btnContextEventName.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
            txtEventName.ContextBrowserButton = _btnContextEventName;

            Shared.SetK2TextboxProperties(txtTaskTitle, true, true, true, null);
            _btnContextTaskTitle.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
            txtTaskTitle.ContextBrowserButton = _btnContextTaskTitle;
            txtEventName.AcceptsReturn = false;
            txtEventName.SingleField = true;
        }
        #endregion ENDINIT ::

        #region :: DATA HANDLING ::
        #endregion ENDDATA HANDLING ::

        #region :: Toggle ::
        /// <summary>
        /// Basic mode hides the forms source label and combo. Any exception while reading the mode
        /// or setting visibility is ignored, and the default form controls are still toggled
        /// afterwards.
        /// </summary>
        public void ToggleControlsForWizardMode()
        {
            try
            {
                if (Wizard.WizardMode == Framework.WizardModes.Basic)
                {
                    txbFormsSource.Visibility = Visibility.Collapsed;
                    cboFormsSource.Visibility = Visibility.Collapsed;
                }
                else /* Advanced */
                {
                    txbFormsSource.Visibility = Visibility.Visible;
                    cboFormsSource.Visibility = Visibility.Visible;
                }
            }
            catch (Exception) { }
            ToggleDefaultFormsControls();
        }

        private void ToggleDefaultFormsControls()
        {
            // The default form type is shown only when the forms source is visible (advanced mode)
            // and its first entry is selected. For example, in advanced ASP.NET mode, choosing
            // network share (index 1) hides it.
            if (cboFormsSource.Visibility == Visibility.Visible && cboFormsSource.SelectedIndex == 0)
            {
                txbDefaultFormType.Visibility = Visibility.Visible;
                cboDefaultFormType.Visibility = Visibility.Visible;
                
            }
            else {
                txbDefaultFormType.Visibility = Visibility.Collapsed;
                cboDefaultFormType.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        /// <summary>
        /// Compares the entries as strings from the top and selects the first match. With no match,
        /// the selection stays as it was.
        /// </summary>
        private void SetSelectedItem(string value)
        {
            for (int i = 0; i < cboFormsSource.Items.Count; i++)
            {
                if (cboFormsSource.Items[i].ToString() == value)
                {
                    cboFormsSource.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Reloads every value from the item when the page's Loaded event fires.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.LoadData();
        }

        /// <summary>
        /// The chosen source is written to the item right away, not only on SaveData.
        /// </summary>
        private void cboFormsSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboFormsSource.SelectedIndex > -1)
            {
                GetSelectedFormsSource();
                ToggleDefaultFormsControls();
            }
            if (cboFormsSource.SelectedItem != null)
            {
                var selectedValue = cboFormsSource.SelectedItem.ToString();
                // The generate-forms box is hidden but forced to checked for every source, and it
                // is shown only for the generate labels. Hidden keeps its layout space, unlike
                // Collapsed.
                chkGenerateForms.Visibility = Visibility.Hidden;
                chkGenerateForms.IsChecked = true;
                if (selectedValue == Resource.labelGenerateForms || selectedValue == Resource.labelGeneratePages) 
                {
                    chkGenerateForms.Visibility = Visibility.Visible;
                   
                }
            }
        }

        /// <summary>
        /// Selecting index 1 makes StartActionPage visible and enabled on every such page in the
        /// wizard. Choosing any other index leaves those pages as they are.
        /// </summary>
        private void cboDefaultFormType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (WizardPage c in Wizard.Pages)
            {
                if (c is StartActionPage)
                {
                    if (cboDefaultFormType.SelectedIndex == 1)
                    {
                        StartActionPage s = c as StartActionPage;
                        s.Visible = true;
                        s.Enabled = true;
                    }

                }

            }

        }
    }
}
