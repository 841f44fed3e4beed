/*
 * Declares a modal window that shows content or wizard pages. Callers show or close it, set its
 * title, build and toggle its buttons, and show or hide error messages on a given control. They
 * also listen for load, close and per-button click events.
 */
using System;

namespace SourceCode.Framework
{
	/// <summary>
	/// A modal window that shows content or wizard pages with a row of buttons.
	/// </summary>
	public interface IModalWindow : IDisposable
	{
		IntPtr WindowHandle { get; }
		object AvalonWindowObject { get; }
		IWizardPage CurrentPage { get; }
		bool IsVisible { get; }
		/// <summary>
		/// The last button pressed, as one of the same ModalWindowButtonTypes values that the show,
		/// hide, enable and disable methods take.
		/// </summary>
		ModalWindowButtonTypes MostRecentButtonClicked { get; }
		object DialogResult { get; set; }
		bool IsDefaultButtonBehaviourEnabled { get; set; }

		event EventHandler WindowLoaded;
		event EventHandler WindowClosed;
		event EventHandler BeforeClosed;
		/// <summary>
		/// Each button has its own click event carrying ModalWindowButtonClickEventArgs, so a
		/// handler knows which button was pressed from the event it subscribed to.
		/// </summary>
		event EventHandler<ModalWindowButtonClickEventArgs> OKClicked;
		event EventHandler<ModalWindowButtonClickEventArgs> CancelClicked;
		event EventHandler<ModalWindowButtonClickEventArgs> BackClicked;
		event EventHandler<ModalWindowButtonClickEventArgs> NextClicked;
		event EventHandler<ModalWindowButtonClickEventArgs> FinishClicked;
		event EventHandler<ModalWindowButtonClickEventArgs> DoneClicked;
		event EventHandler<ModalWindowButtonClickEventArgs> ResetClicked;
		event EventHandler<ModalWindowButtonClickEventArgs> RetryClicked;

		void Show();
		void Close();
		void SetTitle(string title);
		void CreateButtonArea(bool updateWindowSize);
		void ShowButton(ModalWindowButtonTypes buttonType);
		void HideButton(ModalWindowButtonTypes buttonType);
		void EnableButton(ModalWindowButtonTypes buttonType);
		void DisableButton(ModalWindowButtonTypes buttonType);
		void EnableStandardWizardBehaviour();
		void DisableStandardWizardBehaviour();
		void SetWizardState(bool finished);
		void GoPreviousPage();
		void EnabledUndoTransaction(IServiceProvider provider);
		void ShowObjectBrowser(object context, IServiceProvider serviceProvider);
		void ShowK2Error(object applyToControl, string errorMessage);
		void ShowK2Error(object applyToControl, string errorMessage, string title);
		void HideK2Error(object applyToControl);
	}
}
