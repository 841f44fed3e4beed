/*
 * Wizard page for naming the ASP.NET task page that is generated for a SharePoint client event. A
 * K2 text box built in code is bound to the page name in the event item's single page generation
 * properties. When that name is empty, LoadData fills it with a default derived from the project
 * and process names. OnValidate rejects an empty name or one that K2Regex.CheckForExpression
 * flags, then SaveData writes copies of the name to both the page generation properties and the
 * task form's Name. A layout button opens a modal window with an object browser for the current
 * activity and process.
 */
using Core = SourceCode.Workflow.Authoring;
using Design = SourceCode.Workflow.Design;

using System;
using SourceCode.Workflow.VisualDesigners;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Management;
using System.Globalization;
using SourceCode.Framework.Design;
using SourceCode.Framework.Workflow.Routing;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Plugins.Providers.Rules;
using SourceCode.Workflow.Design.Plugins.Providers.BaseClasses.Activites;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.Util;
using SourceCode.Workflow.Design.SmartObjects;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ServerEvent;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Server;
using SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent.Pages.InfoPath;
using View = SourceCode.Framework.Design.View;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Design.SharePoint.Common;
using SourceCode.SharePoint.WebServices.Client;
using SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Pages;
using System.ServiceModel;
using SourceCode.Workflow.Design.Plugins.Providers.Public.Rules.SPService;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration;
using SourceCode.Workflow.Design.SharePoint.Common.Authentication;
using SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent.Controls;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client.Mail;

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent
{
    /// <summary>
    /// Interaction logic for ASPNETSettingsPage.xaml
    /// </summary>
    public partial class ASPNETSettingsPage : WizardPage
    {
        #region Fields
        /// <summary>
        /// Modal window opened by RunMiniWizard, kept so the cancel handler can be attached and
        /// removed on the same instance.
        /// </summary>
        private IModalWindow _modal = null;
        /// <summary>
        /// Set to true by modal_CancelClicked and reset to false just before the modal window is
        /// shown.
        /// </summary>
        private bool _modalCanceled;
        private PersistableContainerObject _wizardDefinition;
        /// <summary>
        /// Created in InitializeK2TextBoxControls rather than in XAML, so it is null until
        /// OnInitialized has run.
        /// </summary>
        private K2TextBox _k2TxtTaskForm;        
        private ResManager _resMngr = null;
        #endregion       
        
        #region Constructor
        public ASPNETSettingsPage(PersistableContainerObject obj) : base(obj)
        {
            _wizardDefinition = obj;
            InitializeComponent();
            PageHelpIndex = "04009";
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns null outside the two SharePoint integration wizards. GetControlName needs a
        /// non-null value, so this page expects one of those wizards as its host.
        /// </summary>
        public WizardData WizardData
        {
            get
            {
                if (Wizard is SPIntegrationClientWizard)
                {
                    return (WizardData)(Wizard as SPIntegrationClientWizard).WizardData;
                }
                else if (Wizard is SPIntegrationClientPropertyWizard)
                {
                    return (WizardData)(Wizard as SPIntegrationClientPropertyWizard).WizardData;
                }

                return null;
            }
        }

        /// <summary>
        /// Represents the Object that the wizard edits
        /// </summary>
        private SharePointEventItem ClientItem
        {
            // Casts DataObject to SharePointEvent; the page expects the wizard to edit one.
            get { return ((SharePointEvent)DataObject).EventItem; }
        }

        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent.Resource");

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

        #region Methods

        #region Internal Methods

        /// <summary>
        /// If the stored page name has no design-time text, its parts are replaced by one value
        /// part holding the default name. The text box then shares that stored field object, so
        /// typing edits PageName directly until SaveData replaces it with a copy.
        /// </summary>
        internal void LoadData()
        {
            if (ClientItem.ASPNETSinglePageGenerationProperties.PageName.DesignTimeValue == string.Empty)
            {
                ClientItem.ASPNETSinglePageGenerationProperties.PageName.Parts.Clear();
                ClientItem.ASPNETSinglePageGenerationProperties.PageName.Parts.Add(new ValueTypePart(GetControlName("Task")));
            }
            _k2TxtTaskForm.K2Field = ClientItem.ASPNETSinglePageGenerationProperties.PageName;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Both targets get separate clones, so PageName and TaskForm.Name are equal but
        /// independent objects. The text box keeps the old object until LoadData binds it to the
        /// new PageName on the next activation. The result is always true.
        /// </summary>
        private Boolean SaveData()
        {
            ClientItem.ASPNETSinglePageGenerationProperties.PageName = this._k2TxtTaskForm.K2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
            ClientItem.TaskForm.Name = this._k2TxtTaskForm.K2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();

            return true;
        }

        /// <summary>
        /// Runs the layout mini wizard for the task page
        /// </summary>
        private void btnLayoutTaskPage_Click(object sender, RoutedEventArgs e)
        {

            // Clears the text box error before the modal window opens.
            this.HideAllErrors();
            this.RunMiniWizard(ClientItem.ASPNETSinglePageGenerationProperties);
        }

        /// <summary>
        /// This event is triggered when the modal window is Cancelled
        /// </summary>
        private void modal_CancelClicked(Object sender, ModalWindowButtonClickEventArgs e)
        {
            this._modalCanceled = true;
        }

        /// <summary>
        /// Builds Project_Process_Type: each name is trimmed, spaces become underscores, and
        /// backslashes and forward slashes are dropped. Example: project " My Project " and process
        /// "Leave/Request" with Type "Task" give My_Project_LeaveRequest_Task.
        /// </summary>
        private string GetControlName(string Type)
        {
            return WizardData.CurrentProcess.Project.Name.Trim().Replace(" ", "_").Replace(@"\", "").Replace("/", "").ToString() + "_" + 
                   WizardData.CurrentProcess.Name.Trim().Replace(" ", "_").Replace(@"\", "").Replace("/", "").ToString() + "_" + Type;
        }

        private void HideAllErrors()
        {
            this.HideK2Error(_k2TxtTaskForm); 
        }

        /// <summary>
        /// Run mini wizard for layout
        /// </summary>
        private void RunMiniWizard(ASPNETSinglePageGenerationProperties pageproperties)
        {
            // The host must implement IWizardHostService, or the cast throws. A 560 by 95 window
            // shows the object browser with OK and Cancel buttons, and _modalCanceled is reset
            // before Show. The cancel handler is removed afterwards; removal with a new delegate
            // works because delegates compare equal by target and method. Exceptions are rethrown
            // unchanged.
            try
            {
                IWizardHostService wizardHostService = (IWizardHostService)this.Wizard.Host;
                _modal = wizardHostService.ShowModalWindow(null, new System.Drawing.Size { Width = 560, Height = 95 }, false);
                _modal.ShowObjectBrowser(this.WizardData.CurrentActivity, this.WizardData.CurrentProcess);
                _modal.SetTitle("SharePoint Workflow Integration");
                _modal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(modal_CancelClicked);

                _modalCanceled = false;

                _modal.ShowButton(ModalWindowButtonTypes.OK);
                _modal.ShowButton(ModalWindowButtonTypes.Cancel);
                _modal.Show();

                _modal.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(modal_CancelClicked);
            }
            catch
            {                
                throw;
            }
        }

        private void InitializeK2TextBoxControls()
        {
            // Places the code-built text box inside the txtTaskPage container from the XAML;
            // empty-name errors are shown on that container.
            this._k2TxtTaskForm = new K2TextBox();    
            this.txtTaskPage.Children.Add(this._k2TxtTaskForm);
        }

        /// <summary>
        /// Initialize resources
        /// </summary>
        private void InitializeResources()
        {
            this.ResMngr.InitializeResources(this);
        }

        /// <summary>
        /// Checks the expression mar kup in a text box for invalid characters
        /// </summary>
        /// <param name="box">The CALRELIO text box</param>
        private Boolean HasSpecialCharacters(K2TextBox box)
        {
            // Returns the result of K2Regex.CheckForExpression on the design-time text; true makes
            // OnValidate reject the name.
            if (K2Regex.CheckForExpression(box.DesignTimeValue))
            {
                return true;
            }

            return false;
        }


        #endregion

        #endregion    
    
        #region Event Overrides
        protected override bool OnActivate()
        {
            // Reloads on every activation, so an emptied name gets the default again each time the
            // page is shown.
            this.LoadData();
            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        /// <summary>
        /// Earlier errors are hidden first, and the method returns at the first failed check, so
        /// only one error shows at a time. An empty name is flagged on the container, while a
        /// flagged name is marked on the text box itself.
        /// </summary>
        protected override bool OnValidate()
        {
            this.HideAllErrors();

            if (_k2TxtTaskForm.DesignTimeValue == string.Empty)
            {
                this.ShowK2Error((FrameworkElement)this.txtTaskPage, Resource.errorNoTaskPage);
                return false;
            }

            if (this.HasSpecialCharacters(this._k2TxtTaskForm))
            {
                this.ShowK2Error((FrameworkElement)_k2TxtTaskForm, "No special characters are allowed in the name.");
                return false;
            }            

            this.SaveData();
            return true;
        }

        protected override void OnInitialized(EventArgs e)
        {
            // The text box must exist before resources are applied and before LoadData binds it,
            // so it is created first and base.OnInitialized runs last.
            this.InitializeK2TextBoxControls();
            this.InitializeResources();
            base.OnInitialized(e);
        }

        #endregion
    }
}
