using System;

using SourceCode.Framework;
using SourceCode.Workflow.Wizards.AdvancedSettings;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.Common
{
	/// <summary>
	/// Static helper class for common functions needed by the wizards.
	/// </summary>
	public static class Common
	{
		/// <summary>
		/// Shows the message box.
		/// </summary>
		/// <param name="parentWindowHandle">The parent window handle.</param>
		/// <param name="icon">The icon.</param>
		/// <param name="message">The message.</param>
		/// <returns></returns>
		public static ModalWindowButtonTypes ShowMessage( IntPtr parentWindowHandle, ModalWindowIconTypes icon, string message )
		{
			// With a single OK button, the result is whatever the modal window returns for that
			// button.
			return ShowMessage( parentWindowHandle, icon, message, ModalWindowButtonTypes.OK );
		}

		/// <summary>
		/// Shows the message box.
		/// </summary>
		/// <param name="parentWindowHandle">The parent window handle.</param>
		/// <param name="icon">The icon.</param>
		/// <param name="message">The message.</param>
		/// <param name="buttons">The buttons.</param>
		/// <returns></returns>
		public static ModalWindowButtonTypes ShowMessage( IntPtr parentWindowHandle, ModalWindowIconTypes icon, string message, params ModalWindowButtonTypes[] buttons )
		{
			string title;
			switch( icon )
			{
				case ModalWindowIconTypes.Error: 
					title = Resources.labelMessageTitleError;
					break;
				case ModalWindowIconTypes.Information:
					title = Resources.labelMessageTitleInformation;
					break;
				case ModalWindowIconTypes.Question:
					title = Resources.labelMessageTitleQuestion;
					break;
				case ModalWindowIconTypes.Warning:
					title = Resources.labelMessageTitleWarning;
					break;
				// Any other icon value, including none, gets the neutral title.
				default:
					title = Resources.labelMessageTitleNone;
					break;
			}
			return VisualDesigners.WizardHost.ModalWindow.ShowMessage( parentWindowHandle, icon, title, message, buttons );
		}
		
		/// <summary>
		/// Determines whether all the pages in the host contains valid inforamtion.
		/// </summary>
		/// <param name="host">The host.</param>
		/// <returns>
		///   <c>true</c> if all pages contains valid information; otherwise, <c>false</c>.
		/// </returns>
		public static bool HasValidPages( IWizardHostService host )
		{
			if( host == null )
				throw new ArgumentNullException( "host" );

			IWizardPage firstInvalidPage = null;
			// Pages are checked in collection order, so "first invalid" means the earliest in that
			// order.
			foreach( IWizardPage page in host.CurrentWizard.Pages )
			{
				// Hack to force the wizard to remain in advanced mode
				if( page is AdvancedSettingsPage )
				{
					// An advanced page that fails switches the wizard to advanced mode, even when
					// it is hidden, so the user can reach it. This page is validated again below
					// if it is visible.
					if( !page.Validate() )
					{
						((PropertyWizard)host.CurrentWizard).SetWizardMode( WizardModes.Advanced );
					}
				}
				
				// Find first validaiton fail
				if( page.Visible )
				{
					// Validate runs on every page, even after an invalid one is found, so each
					// page can report its own state; only the first invalid visible page is kept.
					if( !page.Validate() && firstInvalidPage == null )
					{
						firstInvalidPage = page;
					}
				}
			}
			
			// The current page changes only on failure; when all pages are valid the user stays on
			// the page they were on.
			if( firstInvalidPage != null )
				host.CurrentWizard.CurrentPage = firstInvalidPage;

			return firstInvalidPage == null;
		}
	}
}
