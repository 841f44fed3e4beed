/*
 * Shows an introductory page for the default activity wizard whose activate, deactivate and
 * validate steps always succeed, so it never blocks moving through the wizard; its controls get
 * localized text from the default activity resource set when constructed.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.DefaultActivity
{
	public partial class WelcomePage : WizardPage
	{
		#region Constructors

		public WelcomePage(Design.DefaultActivity defaultAct) : base(defaultAct)
		{
			InitializeComponent();
			InitializeResources();
		}

		#endregion Constructors

		#region Virtual Method Members

		protected override bool OnActivate()
		{
			return true;
		}

		protected override bool OnDeactivate()
		{
			return true;
		}

		protected override bool OnValidate()
		{
			return true;
		}

        #endregion Virtual Method Members

        private void InitializeResources()
        {
            // Any failure while loading resources is shown as an error message over the host
            // window instead of escaping the constructor.
            try
            {
                using (var resMan = new ResManager("SourceCode.Workflow.Wizards.DefaultActivity.Resources.Resource"))
                {
                    resMan.InitializeResources(this);
                }
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }
        }

	}
}
