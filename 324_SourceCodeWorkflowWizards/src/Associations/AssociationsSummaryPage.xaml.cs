/*
 * Summary page of the associations wizard; it has no logic of its own beyond setup. On
 * initialization it loads resources and the custom background image and shows any failure in an
 * error box. Activation and deactivation always succeed, so the wizard can move onto and off this
 * page freely.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Associations;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.Associations
{
    /// <summary>
    /// Interaction logic for AssociationsSummaryPage.xaml
    /// </summary>
    public partial class AssociationsSummaryPage : WizardPage
    {
        #region Constructor

        public AssociationsSummaryPage()
        {
            InitializeComponent();
            this.PageHelpIndex = "23004";
        }

        #endregion

        #region Event handlers

        protected override void OnInitialized(EventArgs e)
        {
            try
            {
                base.OnInitialized(e);
                this.Enabled = true;

                Common.InitializeResources(this);
                Common.CustomizeWizardBackgroundImage(this);
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.ErrorOK, ex.Message);
            }
        }

        protected override bool OnActivate()
        {
            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }
        #endregion

    }
}
