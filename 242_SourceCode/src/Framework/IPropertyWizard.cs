using System;

namespace SourceCode.Framework
{
	/// <summary>
	/// A property wizard created from its configuration registration. A wizard host executes it,
	/// shows its pages and moves through them with Next, Back, Finish and Cancel.
	/// </summary>
	public interface IPropertyWizard
	{
		PropertyWizardDefinition Definition { get; set; }
		IWizardPage[] Pages { get; }
		IWizardPage CurrentPage { get; set; }
		IWizardPage StartupPage { get; }
		bool Enabled { get; }
		WizardModes WizardMode { get; }

		event EventHandler WizardModeChanged;
		event EventHandler EnabledChanged;

		bool CanConfigureInstance(object parent);
		void Initialize(WizardInitializeArgs args);
		void Execute(IWizardHostService host);
		void Activated();
		void Deactivated();
		bool Next(IWizardHostService host);
		bool Back(IWizardHostService host);
		bool Finish(IWizardHostService host);
		bool Cancel(IWizardHostService host);
		bool Complete();
		void WizardDroppedMustContinue(object parent, IWizardHostService host);
	}
}
