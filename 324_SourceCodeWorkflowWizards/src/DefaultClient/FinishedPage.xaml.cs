/*
 * Provides the closing page of the default client wizard, which holds no data of its own.
 * Activation, deactivation and validation always succeed. The constructor loads localized text and
 * a background image, and any failure there is shown in a modal error box instead of being thrown.
 */
using System;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.Validation;
using Authoring = SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;


namespace SourceCode.Workflow.Wizards.DefaultClient
{
	#region FinishedPage
	public partial class FinishedPage : WizardPage
	{
		#region Constructor
		public FinishedPage()
		{
			this.InitializeComponent();
			this.InitializeResources();
			base.PageHelpIndex = "06003";
		}
		#endregion

		#region WizardPage Methods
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
		#endregion

		#region InitializeResources
		private void InitializeResources()
		{
			try
			{
				using (WizardFramework.Localization.ResManager resManager = new WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource"))
				{
					resManager.InitializeResources((WizardPage)this);				
					// The page background is a brush made from the wizard's GIF image resource.
					this.Background = new  ImageBrush(WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(Wizards.Resources.DefaultClientEventWizardImage, System.Drawing.Imaging.ImageFormat.Gif));
				}
			}
			catch (Exception excp)
			{
				SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(base.Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, excp.Message.ToString(), SourceCode.Framework.ModalWindowButtonTypes.OK);
			}
		}
		#endregion
	}
	#endregion
}
