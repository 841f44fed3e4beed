/*
 * A finishing page for the default activity wizard with no checks of its own: its constructor
 * builds the XAML content and then applies localized strings, and its activate, deactivate and
 * validate hooks all return true, so the page never holds back navigation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Framework;
using SourceCode.Configuration;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Workflow.Wizards.DefaultActivity
{
	/// <summary>
	/// Interaction logic for FinishedPage.xaml
	/// </summary>
	public partial class FinishedPage : WizardPage
	{
        public FinishedPage()
        {
			InitializeComponent();
			InitializeResources();
        }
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
		private void InitializeResources()
		{
			try
			{
				// The resource manager is disposed as soon as the page's strings are applied; any
				// exception is shown as an information message with an Ok button instead of being
				// thrown.
				using (ResManager resMngr = new ResManager("SourceCode.Workflow.Wizards.DefaultActivity.Resources.Resource"))
				{
					resMngr.InitializeResources(this);
				}
			}
			catch (Exception e)
			{
				SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle,
					ModalWindowIconTypes.Information,
					SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General,
					e.Message.ToString(),
					 new ModalWindowButtonTypes[] {
                                      ModalWindowButtonTypes.Ok
                                    });

			}
		}
	}
}
