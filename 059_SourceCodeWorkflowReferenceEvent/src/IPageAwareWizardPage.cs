using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.ReferenceEvent
{
	/// <summary>
	/// Wizard page that is told about its sibling pages, the host and its position.
	/// </summary>
	public interface IPageAwareWizardPage : IWizardPage
	{
		IWizardPage[] WizardPages { get; set; }
		IWizardHostService WizardHost { get; set; }
		int Index { get; set; }
		/// <summary>
		/// Called when the wizard closes.
		/// </summary>
		void OnWizardClosed();
	}
}
