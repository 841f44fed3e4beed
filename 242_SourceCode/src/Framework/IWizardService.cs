/*
 * Declares how the designer runs a property wizard over a parent window, given either as a handle
 * or as an object. It also shows a message box, and builds a modal window or a small wizard from a
 * list of pages.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Framework
{
	/// <summary>
	/// The designer's service that runs property wizards and shows messages over a window.
	/// </summary>
	public interface IWizardService
	{
		WizardHostResults RunWizard(IntPtr parentHandle, IPropertyWizard wizard, WizardInitializeArgs args, IServiceProvider serviceProvider, bool createTransaction, string transactionMessage);

		WizardHostResults RunWizard(IntPtr parentHandle, IPropertyWizard wizard, WizardInitializeArgs args, IServiceProvider serviceProvider, bool createTransaction, string transactionMessage, WizardHostDisplayStates states);

		WizardHostResults RunWizard(object parentWindow, IPropertyWizard wizard, WizardInitializeArgs args, IServiceProvider serviceProvider, bool createTransaction, string transactionMessage, WizardHostDisplayStates states);

		/// <summary>
		/// The buttons are a params array, so any number can be passed, and the result is one of
		/// the ModalWindowButtonTypes values.
		/// </summary>
		ModalWindowButtonTypes ShowMessage(IntPtr parent, string title, string message, string additionalInfo, ModalWindowIconTypes icon, params ModalWindowButtonTypes[] buttons);

		IModalWindow CreateModalWindow(IntPtr parentHandle, object content);

		IModalWindow CreateMiniWizard(IntPtr parentHandle, List<IWizardPage> wizardPages, object context, IServiceProvider serviceProvider, string title, bool createTransaction, string transactionDescription);
	}
}
