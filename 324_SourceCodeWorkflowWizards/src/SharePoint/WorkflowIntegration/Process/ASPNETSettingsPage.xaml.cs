/*
 * Wizard page that collects the ASP.NET page names for a SharePoint workflow's association and
 * instantiation forms. OnInitialized builds two K2TextBox controls in code and places them in
 * panels declared in the XAML. Each time the page is activated, LoadData fills any empty page name
 * with a default built from the project and process names, then binds the boxes to those fields.
 * OnValidate checks both boxes and only calls SaveData when both pass, so values reach the
 * definition's form names only through a successful validation.
 */
using System.Windows.Controls;
using System.Windows;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Framework;
using System;
using K2FieldPart = SourceCode.Workflow.Authoring.K2FieldPart;
using ValueTypePart = SourceCode.Workflow.Design.ValueTypePart;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Wizards.Validation;

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process
{
    public partial class ASPNETSettingsPage : WizardPage
    {
        PersistableContainerObject _wizardDefinition;
        /// <summary>
        /// Created in InitializeK2TextBoxControls rather than in XAML; LoadData, SaveData and
        /// OnValidate dereference these fields, so they must exist before the page is activated.
        /// </summary>
        K2TextBox _k2TxtAssociationForm;
        K2TextBox _k2TxtInstantiationForm;
        #region Contructor
        public ASPNETSettingsPage(PersistableContainerObject obj)
            : base(obj)
        {
            _wizardDefinition = obj;
            InitializeComponent();
            PageHelpIndex = "06041";
        }
        #endregion

        #region Properties

        public Common.WizardData WizardData
        {
            get 
            {
                // Works with either wizard that hosts this page; any other host gives null.
                if (Wizard is WorkflowIntegrationWizard)
                {   
                    return (Wizard as WorkflowIntegrationWizard).WizardData;
                }
                else if (Wizard is WorkflowIntegrationPropertyWizard)
                {
                    return (Wizard as WorkflowIntegrationPropertyWizard).WizardData;
                }   
                return null;
            }
        }

        Design.SharePoint.WorkflowIntegration.Process.WFIntegrationPropertyWizardDefinition Definition
        {
            get
            {
                // An 'as' cast, so this is null when DataObject is another type, and every member
                // that reads Definition would then throw.
                return DataObject as Design.SharePoint.WorkflowIntegration.Process.WFIntegrationPropertyWizardDefinition;
            }
        }

        private WizardFramework.Localization.ResManager _resMngr;
        public WizardFramework.Localization.ResManager ResMngr
        {
            get
            {
                // Created lazily on first use and then reused.
                if (_resMngr == null)
                    _resMngr = new WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.Resource");

                return _resMngr;
            }
        }

        public System.Globalization.CultureInfo CI
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }

        private string GetControlName(string Type)
        {
            // Builds "Project_Process_Type": each name is trimmed, inner spaces become
            // underscores, and slashes and backslashes are dropped. For example, project "My
            // Project" and process "Leave/Request" with Type "InstantiationControl" give
            // "My_Project_LeaveRequest_InstantiationControl".
            return string.Concat((Definition.Process).Project.Name.Trim().Replace(" ", "_").Replace("\\", "").Replace("/", "").ToString(), "_" + (Definition.Process).Name.Trim().Replace(" ", "_").Replace("\\", "").Replace("/", "").ToString(), "_" + Type);
        }

        #endregion

        #region Page Level Methods

        internal void LoadData()
        {
            // Only an empty name is replaced with the default, so a name the user entered earlier
            // survives reactivation.
            if (Definition.ASPNETAssociationPageGenerationProperties.PageName.DesignTimeValue == string.Empty)
            {
                // Clearing first leaves exactly one literal part instead of adding to any existing
                // parts.
                Definition.ASPNETAssociationPageGenerationProperties.PageName.Parts.Clear();
                Definition.ASPNETAssociationPageGenerationProperties.PageName.Parts.Add(new ValueTypePart(GetControlName("AssocitationControl")));
            }

            if (Definition.ASPNETInstantiationPageGenerationProperties.PageName.DesignTimeValue == string.Empty)
            {
                Definition.ASPNETInstantiationPageGenerationProperties.PageName.Parts.Clear();
                Definition.ASPNETInstantiationPageGenerationProperties.PageName.Parts.Add(new ValueTypePart(GetControlName("InstantiationControl")));
            }

            //Load the association
            _k2TxtAssociationForm.K2Field = Definition.ASPNETAssociationPageGenerationProperties.PageName;

            //Load the instantiation
            _k2TxtInstantiationForm.K2Field = Definition.ASPNETInstantiationPageGenerationProperties.PageName;
        }

        /// <summary>
        /// Writes each box's field back as the page name, and replaces the form name with one
        /// literal part holding the box's design-time text. It always returns true.
        /// </summary>
        private bool SaveData()
        {
            //Association part
            Definition.ASPNETAssociationPageGenerationProperties.PageName = _k2TxtAssociationForm.K2Field;
            Definition.AssociationForm.Name.Parts.Clear();
            Definition.AssociationForm.Name.Parts.Add(new ValueTypePart(_k2TxtAssociationForm.DesignTimeValue));

            //Instantiation part
            Definition.ASPNETInstantiationPageGenerationProperties.PageName = _k2TxtInstantiationForm.K2Field;
            Definition.InstantiationForm.Name.Parts.Clear();
            Definition.InstantiationForm.Name.Parts.Add(new ValueTypePart(_k2TxtInstantiationForm.DesignTimeValue));
            return true;
        }
        #endregion

        #region Events
        private void modal_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
                
        }
        #endregion

        #region Methods

        void HideAllErrors()
        {
            // Clears messages from an earlier validation so that only the current problems are
            // shown.
            HideK2Error(_k2TxtAssociationForm);
            HideK2Error(_k2TxtInstantiationForm);
        }

        void InitializeK2TextBoxControls()
        {
            _k2TxtAssociationForm = new K2TextBox();
            // txtAssociationPage and txtInstantiationPage are the containers from the XAML that
            // host the boxes.
            txtAssociationPage.Children.Add(_k2TxtAssociationForm);

            _k2TxtInstantiationForm = new K2TextBox();
            txtInstantiationPage.Children.Add(_k2TxtInstantiationForm);
        }

        void InitializeResources()
        {
            ResMngr.InitializeResources(this);
        }

        private bool HasSpecialCharacters(K2TextBox box)
        {
            // A true result from K2Regex.CheckForExpression is treated as the name containing
            // disallowed characters.
            if (K2Regex.CheckForExpression(box.DesignTimeValue))
                return true;

            return false;
        }
        #endregion

        #region Overrides

        protected override bool OnActivate()
        {
            // Reloads on every activation so the boxes reflect the definition after other pages
            // have changed it.
            LoadData();
            return true;
        }
        protected override bool OnDeactivate()
        {
            // Nothing is saved on leaving the page; values are stored only through OnValidate.
            return true;
        }
        protected override bool OnValidate()
        {
            HideAllErrors();
            // Every check runs even after one fails, so errors for both boxes can be shown in one
            // pass.
            bool validateError = false;
            if (_k2TxtAssociationForm.DesignTimeValue == string.Empty)
            {
                ShowK2Error(_k2TxtAssociationForm, Resource.errorNoAssociationFormSelected);
                validateError = true;
            }
            if (HasSpecialCharacters(_k2TxtAssociationForm))
            {
                ShowK2Error(_k2TxtAssociationForm, "No special characters are allowed in the name.");
                validateError = true;
            }

            if (_k2TxtInstantiationForm.DesignTimeValue == string.Empty)
            {
                ShowK2Error(_k2TxtInstantiationForm, Resource.errorNoInstantiationFormSelected);
                validateError = true;
            }
            if (HasSpecialCharacters(_k2TxtInstantiationForm))
            {
                ShowK2Error(_k2TxtInstantiationForm, "No special characters are allowed in the name.");
                validateError = true;
            }
            
            // Any failure stops here, so SaveData never stores an empty or rejected name.
            if (validateError)
                return false;

            SaveData();

            return true;
        }
        protected override void OnInitialized(EventArgs e)
        {
            // The text boxes are created before resources are initialized, so both boxes are
            // already in the page when ResMngr.InitializeResources runs.
            InitializeK2TextBoxControls();
            InitializeResources();
            base.OnInitialized(e);
        }

        #endregion
    }
}
