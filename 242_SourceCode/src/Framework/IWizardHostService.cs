/*
 * Declares the window that hosts a series of property wizards. Wizards are added or inserted with
 * a parent object and then shown. The host moves through them page by page or jumps with
 * GotoWizard, and it closes with or without committing changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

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
		List<PersistableContainerObject> CustomLayoutData { get; }

		void ShowNextPage();
		void ShowPreviousPage();
		void Close(bool commitChanges);
		void ChangeMouseCursorToWaiting();
		void ResetMouseCursor();
		void AddWizard(IPropertyWizard propertyWizard, object wizardParent);
		/// <summary>
		/// The new wizard is placed before the wizard at insertBeforeIndex.
		/// </summary>
		void InsertWizard(int insertBeforeIndex, IPropertyWizard propertyWizard, object wizardParent);
		bool GotoWizard(IPropertyWizard wizard);
		void ShowWizards();
		List<IPropertyWizard> GetWizards();
		void ShowObjectBrowser();
		object GetObjectBrowserContext();
		void UpdateObjectBrowserContext(object newContext);
		IModalWindow ShowModalWindow(IWizardPage[] pages, Size size, bool showWindow);
		void ShowK2Error(object applyToControl, string errorMessage);
		void HideK2Error(object applyToControl);
	}
}
