using System;

namespace SourceCode.Framework
{
	/// <summary>
	/// A page shown by a wizard host or a modal window.
	/// </summary>
	public interface IWizardPage : IDisposable
	{
		bool Visible { get; set; }
		bool Enabled { get; set; }
		string PageHelpIndex { get; }

		event EventHandler VisibilityChanged;
		event EventHandler EnabledChanged;

		bool Activate();
		bool Deactivate();
		bool Validate();
		void AfterPageDisplayed();
		void SetPluginContext();
	}
}
