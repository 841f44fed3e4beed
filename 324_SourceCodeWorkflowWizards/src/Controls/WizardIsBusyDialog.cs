using System;
using System.Windows;
using System.Windows.Threading;
namespace SourceCode.Workflow.Wizards.Controls
{
	/// <summary>
	/// Wizard Is Busy Page Class
	/// </summary>
	public class WizardIsBusyDialog
	{
		// Defining the delegates
		/// <summary>
		/// Delegate ShowWindowDelegate
		/// </summary>
		public delegate void ShowWindowDelegate();
		private delegate void UnloadWindowCallback();
		private WizardIsBusyDialogPage _wizardIsBusyPage;
		/// <summary>
		/// _ModalWindow variable
		/// </summary>
		public SourceCode.Framework.IModalWindow _ModalWindow;
		/// <summary>
		/// _wizardIsBusyThread variable
		/// </summary>
		public System.Threading.Thread _wizardIsBusyThread;
		private WizardFramework.PropertyWizard _propertyWizard;
		private DispatcherOperation _dispatcherOperation;
		/// <summary>
		/// Public Default Constructor
		/// </summary>
		public WizardIsBusyDialog()
		{
		}
		/// <summary>
		/// Displays a new modal window.
		/// </summary>
		/// <param name="propertyWizard"></param>
        /// <param name="message"></param>
		public void Show(WizardFramework.PropertyWizard propertyWizard, string message)
		{
            // Process all queued messages to ensure that the UI is fully displayed prior to creating the Modal Window
            System.Windows.Forms.Application.DoEvents();
			_propertyWizard = propertyWizard;
			_wizardIsBusyPage = new WizardIsBusyDialogPage();
			_wizardIsBusyPage.Message = message;

            // The busy window is owned by the wizard host's window handle and holds only the busy
            // page, at 450 by 125.
            _ModalWindow = SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowModalWindow(_propertyWizard.Host.WindowHandle, new SourceCode.Framework.IWizardPage[] { _wizardIsBusyPage }, new Size(450, 125), false);
			_ModalWindow.SetTitle("Wizard Busy");
			_ModalWindow.HideButton(SourceCode.Framework.ModalWindowButtonTypes.Back);
			_ModalWindow.HideButton(SourceCode.Framework.ModalWindowButtonTypes.Next);
			// Back and Next are hidden and standard wizard behaviour is off, so the user cannot
			// page away from the message.
			_ModalWindow.DisableStandardWizardBehaviour();

			// Call the ShowWindow() method on the dispatcher thread of the busy page
			new System.Threading.Thread(delegate ()
			{
				// The window is shown from a throwaway thread that only queues ShowWindow on the
				// page's dispatcher; Show returns without waiting, and Close relies on this
				// operation being set to know the window was ever shown.
				_dispatcherOperation = _wizardIsBusyPage.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ShowWindowDelegate(ShowWindow));
			}).Start();

		}
		private void ShowWindow()
		{
			_ModalWindow.Show();
		}
		/// <summary>
		/// Unload WizardIsBusyDialog from memory thus also closing our Modal Window
		/// </summary>
		public void Close()
		{
			try
			{
				if (_dispatcherOperation != null)
				{
                    // Process all queued messages
                    System.Windows.Forms.Application.DoEvents();

					// On the busy page's own dispatcher thread the window is closed directly
					if (_dispatcherOperation.Dispatcher.CheckAccess())
					{
						CloseWindow();
					}
					else
					{
					// Call the CloseWindow() method on the dispatcher thread of the busy page
					new System.Threading.Thread(delegate ()
					{
						// CloseWindow is queued at the same priority as ShowWindow on the same
						// dispatcher, so it runs after a pending show.
						_wizardIsBusyPage.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ShowWindowDelegate(CloseWindow));
					}).Start();
					// Blocks until the busy page's dispatcher thread exits, so this returns only
					// after that thread has finished; it is reached only from another thread.
					_dispatcherOperation.Dispatcher.Thread.Join();
					}
                    // Process all queued messages
                    System.Windows.Forms.Application.DoEvents();
				}
			}
			catch (System.Threading.ThreadAbortException ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (_dispatcherOperation != null)
				{
					try
					{
						// Abort cancels the show only if it is still queued; a show that already
						// ran is not undone.
						_dispatcherOperation.Abort();
					}
					catch (System.Threading.ThreadAbortException ex)
					{
						System.Windows.Forms.MessageBox.Show(ex.Message);
					}
					// Clearing the operation makes a second Close skip the close and join steps.
					_dispatcherOperation = null;
				}
				_ModalWindow = null;
			}
            // Process all queued messages
            System.Windows.Forms.Application.DoEvents();
		}
		// Private function to close the IsBusyModalDialog window as called in the small thread.. that was started in the beginning of this class
		private void CloseWindow()
		{
			_ModalWindow.Close();
		}
	}
}
