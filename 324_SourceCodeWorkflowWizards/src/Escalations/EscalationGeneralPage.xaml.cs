/*
 * Edits an escalation's name and description on a wizard page. Activation copies both values into
 * the text boxes and puts the caret in the name box with its text selected. Deactivation writes
 * both values back without checking them, while validation checks the name separately.
 */
using System;
using System.Windows;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Wizards.Escalations;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Validation;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Workflow.Wizards.Escalations
{
    public partial class EscalationGeneralPage : SourceCode.Workflow.WizardFramework.WizardPage
    {
        #region Constructors
        public EscalationGeneralPage(SourceCode.Workflow.Authoring.Escalation escalation)
            : base(escalation)
        {
            this.InitializeComponent();
            this.InitializeResources();

            //page help index
            this.PageHelpIndex = "38002";
        }
        #endregion

        #region Methods
        protected override bool OnActivate()
        {
            this.LoadData();
            // Selecting the whole name lets the user overwrite it by typing straight away.
            this.txtName.SelectAll();
            this.txtName.Focus();
            return true;
        }

        protected override bool OnDeactivate()
        {
            // Leaving the page always copies the text boxes back, even a blank or invalid name.
            return this.SaveData();
        }

        protected override bool OnValidate()
        {
            return this.ValidateData();
        }
        #endregion

        #region Helper Methods
        private void InitializeResources()
        {
            // Localization of titles/labels
            try
            {
                using (ResManager resmgr = new ResManager("SourceCode.Workflow.Wizards.Escalations.Resources.Resource"))
                {
                    resmgr.InitializeResources(this);
                }
            }
            catch (System.Exception ex)
            {
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }
        }

        /// <summary>
        /// Focuses the name box once the page has loaded.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtName.Focus();
        }

        private void LoadData()
        {
            this.txtName.Text = this.EscItem.Name;
            this.txtDescription.Text = this.EscItem.Description;
        }

        /// <summary>
        /// A name that is empty after trimming fails with the page's own message. Otherwise the
        /// shared object-name rule decides, and its tooltip text becomes the error shown. For
        /// example, "   " fails the first check and never reaches the name rule.
        /// </summary>
        private bool ValidateData()
        {
            bool validationPassed = true;
            
            //validate for value
            if (this.txtName.Text.Trim() == "")
            {
                validationPassed = false;
                ShowK2Error(this.txtName, Wizards.Escalations.Resources.Resource.errEscalationGeneralPage_Name);
            }
            else
            {
                String tooltipText = String.Empty;
                //validate for name
                if (!SourceCode.Workflow.Wizards.Validation.StandardValidation.IsValidK2ObjectName(this.EscItem, this.txtName.Text, out tooltipText))
                {
                    ShowK2Error(this.txtName, tooltipText);
                    validationPassed = false;
                }
                else
                {
                    HideK2Error(this.txtName);
                }
            }

            return validationPassed;
        }

        private bool SaveData()
        {
            bool success = false;
            try
            {
                // If either setter throws, the exception reaches the caller instead of a false
                // result.
                this.EscItem.Name = this.txtName.Text;
                this.EscItem.Description = this.txtDescription.Text;
                success = true;
            }
            catch (System.Exception ex)
            {
                throw (ex);
            }

            return success;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Ties the wizard to the parent window wizard
        /// </summary>
        public SourceCode.Workflow.WizardFramework.PropertyWizard baseWizard
        {
            set
            {
                this.Wizard = value;
            }
        }

        /// <summary>
        /// Reference to the data
        /// </summary>
        private SourceCode.Workflow.Authoring.Escalation EscItem
        {
            get
            {
                // Null when DataObject holds something other than an Escalation.
                return (this.DataObject as SourceCode.Workflow.Authoring.Escalation);
            }
        }
        #endregion
    }
}
