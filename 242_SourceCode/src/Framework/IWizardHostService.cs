using System;
using System.Collections.Generic;

namespace SourceCode.Framework
{
	/// <summary>
	/// The window that hosts wizards and their pages.
	/// </summary>
	public interface IWizardHostService
	{
		IntPtr WindowHandle { get; }
		IServiceProvider ServiceProvider { get; }
		object AvalonWindowObject { get; }
		WizardHostFinishBehaviour FinishButtonBehaviour { get; set; }
		IPropertyWizard CurrentWizard { get; set; }

		void ShowNextPage();
		void ShowPreviousPage();
		void Close(bool commitChanges);
		void ChangeMouseCursorToWaiting();
		void ResetMouseCursor();
		void AddWizard(IPropertyWizard propertyWizard, object wizardParent);
		List<IPropertyWizard> GetWizards();
		void ShowObjectBrowser();
		object GetObjectBrowserContext();
		void UpdateObjectBrowserContext(object newContext);
	}
}
