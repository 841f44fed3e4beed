/*
 * Shows property wizards, batches of wizards and page-based mini wizards in modal windows, and
 * wraps each run in an optional designer transaction. The transaction comes from the IDesignerHost
 * that the supplied service provider exposes, and it commits only when the user finishes or
 * confirms; otherwise it is cancelled. The RunWizard overloads and RunWizards settle the
 * transaction before they return. CreateMiniWizard instead parks its transaction in a field and
 * settles it in the window-closed handler, so that field is shared state between the two.
 * FindServiceProvider walks workflow objects up to their Process, which acts as the service
 * provider.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
#endregion

namespace SourceCode.Workflow.DesignerFramework
{
	public class WizardService : IWizardService, IEnvironmentService, IDisposable 
	{
		#region Fields 

		/// <summary>
		/// Pending transaction of the last CreateMiniWizard call; window_WindowClosed commits or
		/// cancels it and clears it.
		/// </summary>
		private DesignerTransaction _transaction;
		private IServiceProvider _site;
		/// <summary>
		/// Set by Dispose or the finalizer so that a second Dispose call returns at once.
		/// </summary>
		bool _isDisposed;

		#endregion

		#region Interface: IWizardService

		/// <summary>
		/// Builds a window that sizes itself to its content and has its Close button hidden; the
		/// caller still has to show it.
		/// </summary>
		public IModalWindow CreateModalWindow(IntPtr parentHandle, object content)
		{
			ModalWindow window = new ModalWindow(parentHandle);
			window.SizeToContent = SizeToContent.WidthAndHeight;
			window.Content = content;
			window.HideButton(ModalWindowButtonTypes.Close);
			return window;
		}

		/// <summary>
		/// Same as the full overload with WizardHostDisplayStates.None, so no display area is
		/// forced visible and each keeps the host's default.
		/// </summary>
		public WizardHostResults RunWizard(IntPtr parentHandle, IPropertyWizard wizard, WizardInitializeArgs args, System.IServiceProvider serviceProvider, bool createTransaction, string transactionMessage)
		{
			return this.RunWizard(parentHandle, wizard, args, serviceProvider, createTransaction, transactionMessage, WizardHostDisplayStates.None);
		}

		/// <summary>
		/// Runs one wizard in a WizardHost. If the wizard can't configure args.Parent, nothing is
		/// shown, no transaction is opened and WizardCancelled is returned. Otherwise the order is
		/// host initialise, wizard initialise, Execute, add to host, Run. Result and commit are
		/// then read from host.Result.
		/// </summary>
		public WizardHostResults RunWizard(IntPtr parentHandle, IPropertyWizard wizard, WizardInitializeArgs args, System.IServiceProvider serviceProvider, bool createTransaction, string transactionMessage, WizardHostDisplayStates states)
		{
			if (wizard == null)
				throw new ArgumentException("Parameter cannot be null", "wizard");

			if (args == null)
				throw new ArgumentException("Parameter cannot be null", "args");

			WizardHostResults result = WizardHostResults.WizardCancelled;
			WizardHost host = null;

			if (wizard.CanConfigureInstance(args.Parent))
			{
				DesignerTransaction transaction = null;

				// A transaction is opened only when a provider is given, it yields an
				// IDesignerHost, and createTransaction is true. An empty message falls back to
				// "Run Wizard".
				if (serviceProvider != null)
				{
					IDesignerHost iDesigner = serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
					if (iDesigner != null)
						if (createTransaction)
							transaction = iDesigner.CreateTransaction(string.IsNullOrEmpty(transactionMessage) ? "Run Wizard" : transactionMessage);
				}

				bool commit = false;

				try
				{
					using (host = new WizardHost(parentHandle))
					{
						host.Initialize(args.Parent);

						wizard.Initialize(args);

						wizard.Execute(host);

						IWizardPage[] pages = wizard.Pages;

						// A wizard with no pages is never added or run; its result is whatever the
						// host holds after Execute.
						if (pages != null && pages.Length > 0)
						{
							host.AddWizard(wizard, args);

							// Each flag is tested by masking, so a combined value such as
							// ObjectBrowserVisible plus WizardAreaVisible turns on both areas.
							if ((states & WizardHostDisplayStates.ObjectBrowserVisible) == WizardHostDisplayStates.ObjectBrowserVisible)
								host.IsObjectBrowserAreaVisible = true;

							if ((states & WizardHostDisplayStates.WizardAreaVisible) == WizardHostDisplayStates.WizardAreaVisible)
								host.IsWizardAreaVisible = true;

							if ((states & WizardHostDisplayStates.WizardPageAreaVisible) == WizardHostDisplayStates.WizardPageAreaVisible)
								host.IsWizardPageAreaVisible = true;

							host.Run();

							// Clears each slot of the array that Pages returned once the host has
							// finished running.
							for (int i = 0; i < pages.Length; i++)
								pages[i] = null;
						}

						pages = null;
						result = host.Result;
						// Only WizardFinished commits; for example, a cancelled host leaves commit
						// false, so the finally block cancels the transaction.
						commit = (host.Result == WizardHostResults.WizardFinished ? true : false);
					}
				}
				catch (Exception)
				{
					commit = false;
					if (transaction != null)
						transaction.Cancel();
					throw;
				}
				finally
				{
					if (transaction != null)
					{
						if (commit)
							transaction.Commit();
						else
							transaction.Cancel();

						((IDisposable)transaction).Dispose();
					}

					transaction = null;
					host = null;
				}
			}

			return result;
		}

		/// <summary>
		/// Same as the full RunWizards overload with no display areas forced visible.
		/// </summary>
		public WizardHostResults RunWizards(IntPtr parentHandle, List<IPropertyWizard> wizards, List<WizardInitializeArgs> args, IServiceProvider serviceProvider, bool createTransaction, string transactionMessage)
		{
			return RunWizards(parentHandle, wizards, args, serviceProvider, createTransaction, transactionMessage, WizardHostDisplayStates.None);
		}

		/// <summary>
		/// Runs the wizards in list order, each with the args entry at the same index, inside a
		/// single transaction for the whole batch. The commit decision and the returned result come
		/// only from the last wizard that was shown.
		/// </summary>
		public WizardHostResults RunWizards(IntPtr parentHandle, List<IPropertyWizard> wizards, List<WizardInitializeArgs> args, IServiceProvider serviceProvider, bool createTransaction, string transactionMessage, WizardHostDisplayStates states)
		{
			if (wizards == null)
				throw new ArgumentException("Parameter cannot be null", "wizard");

			if (args == null)
				throw new ArgumentException("Parameter cannot be null", "args");

			// Pairs wizards and args by index, so both lists must have equal counts.
			if (wizards.Count != args.Count)
				throw new InvalidOperationException("Wizards and there initialize agruments must be of the same length.  Parameters: wizards, args");

			WizardHostResults result = WizardHostResults.WizardCancelled;
			WizardHost host = null;

			bool commit = false;
			DesignerTransaction transaction = null;

			try
			{
				if (serviceProvider != null)
				{
					IDesignerHost iDesigner = serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
					if (iDesigner != null)
						if (createTransaction)
							transaction = iDesigner.CreateTransaction(string.IsNullOrEmpty(transactionMessage) ? "Run Wizard" : transactionMessage);
				}

				for (int i = 0; i < wizards.Count; i++)
				{
					// Reset on every pass. If the last wizard is skipped because it can't
					// configure its parent, commit stays false and the batch is cancelled, while
					// result keeps the value from the earlier host.
					commit = false;

					IPropertyWizard wizard = wizards[i];
					WizardInitializeArgs arg = args[i];

					if (wizard.CanConfigureInstance(arg.Parent))
					{
						using (host = new WizardHost(parentHandle))
						{
							host.Initialize(arg.Parent);

							wizard.Initialize(arg);

							wizard.Execute(host);

							IWizardPage[] pages = wizard.Pages;

							if (pages != null && pages.Length > 0)
							{
								host.AddWizard(wizard, arg);

								if ((states & WizardHostDisplayStates.ObjectBrowserVisible) == WizardHostDisplayStates.ObjectBrowserVisible)
									host.IsObjectBrowserAreaVisible = true;

								if ((states & WizardHostDisplayStates.WizardAreaVisible) == WizardHostDisplayStates.WizardAreaVisible)
									host.IsWizardAreaVisible = true;

								if ((states & WizardHostDisplayStates.WizardPageAreaVisible) == WizardHostDisplayStates.WizardPageAreaVisible)
									host.IsWizardPageAreaVisible = true;

								host.Run();

								for (int j = 0; j < pages.Length; j++)
									pages[j] = null;
							}

							pages = null;
							// Commit is set only when the host finished.
							commit = (host.Result == WizardHostResults.WizardFinished ? true : false);
							result = host.Result;
						}
					}
				}
			}
			catch (Exception)
			{
				commit = false;
				if (transaction != null)
					transaction.Cancel();
				throw;
			}
			finally
			{
				if (transaction != null)
				{
					if (commit)
						transaction.Commit();
					else
						transaction.Cancel();

					((IDisposable)transaction).Dispose();
				}

				transaction = null;
				host = null;
			}

			return result;
		}

		/// <summary>
		/// Shows a page-based wizard and settles its transaction before returning the window. The
		/// window's most recent button is read as soon as Show returns.
		/// </summary>
		public IModalWindow RunMiniWizard(IntPtr parentHandle, List<IWizardPage> wizardPages, object context, IServiceProvider serviceProvider, string title, bool createTransaction, string transactionDescription)
		{
			bool commit = false;
			DesignerTransaction transaction = null;

			try
			{
				// Unlike RunWizard, this uses transactionDescription as given, with no default
				// text. It also reads the service provider without a null check, but only when
				// createTransaction is true.
				if (createTransaction)
				{
					IDesignerHost designer = serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
					if (designer != null)
						transaction = designer.CreateTransaction(transactionDescription);
				}

				IModalWindow window = CreateModalWindowForMiniWizards(parentHandle, wizardPages, context, serviceProvider, title, createTransaction, transactionDescription);
				window.Show();

				// Finish, Ok, Save and Yes count as accepting; any other button, such as Cancel,
				// cancels the transaction.
				if (window.MostRecentButtonClicked == ModalWindowButtonTypes.Finish ||
					window.MostRecentButtonClicked == ModalWindowButtonTypes.Ok ||
					window.MostRecentButtonClicked == ModalWindowButtonTypes.Save ||
					window.MostRecentButtonClicked == ModalWindowButtonTypes.Yes)
					commit = true;

				return window;
			}
			finally
			{
				if (transaction != null)
				{
					if (commit)
						transaction.Commit();
					else
						transaction.Cancel();

					((IDisposable)transaction).Dispose();
					transaction = null;
				}
			}
		}

		/// <summary>
		/// Returns an unshown mini wizard window. Its transaction stays open in _transaction until
		/// the window raises WindowClosed, and the handler decides there. A later call to this
		/// method replaces whatever transaction the field holds at that point.
		/// </summary>
		public IModalWindow CreateMiniWizard(IntPtr parentHandle, List<IWizardPage> wizardPages, object context, IServiceProvider serviceProvider, string title, bool createTransaction, string transactionDescription)
		{
			_transaction = null;

			if (createTransaction)
			{
				IDesignerHost designer = serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
				if (designer != null)
					_transaction = designer.CreateTransaction(transactionDescription);
			}

			IModalWindow window = CreateModalWindowForMiniWizards(parentHandle, wizardPages, context, serviceProvider, title, createTransaction, transactionDescription);
			// Sets again the provider and context that CreateModalWindowForMiniWizards already
			// applied to this ModalWindow.
			if (window is ModalWindow)
			{
				(window as ModalWindow).ServiceProvider = serviceProvider;
				(window as ModalWindow).Context = context;
			}
			window.WindowClosed += new EventHandler(window_WindowClosed);

			return window;
		}

		/// <summary>
		/// Settles the transaction opened by CreateMiniWizard, using the same accept buttons as
		/// RunMiniWizard.
		/// </summary>
		void window_WindowClosed(object sender, EventArgs e)
		{
			IModalWindow window = (IModalWindow)sender;
			// A new delegate for the same target and method compares equal, so this removal does
			// detach the handler added in CreateMiniWizard.
			window.WindowClosed -= new EventHandler(window_WindowClosed);
			bool commit = false;

			if (window.MostRecentButtonClicked == ModalWindowButtonTypes.Finish ||
					window.MostRecentButtonClicked == ModalWindowButtonTypes.Ok ||
					window.MostRecentButtonClicked == ModalWindowButtonTypes.Save ||
					window.MostRecentButtonClicked == ModalWindowButtonTypes.Yes)
				commit = true;

			// Exceptions from Commit, Cancel or Dispose are swallowed here, so they never reach
			// the code that raised WindowClosed.
			try
			{
				if (_transaction != null)
				{
					if (commit)
						_transaction.Commit();
					else
						_transaction.Cancel();

					((IDisposable)_transaction).Dispose();
					_transaction = null;
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Builds the shared mini-wizard window: standard wizard buttons, then provider, context
		/// and title, then each page added in list order. The window is sized to its content.
		/// </summary>
		private IModalWindow CreateModalWindowForMiniWizards(IntPtr parentHandle, List<IWizardPage> wizardPages, object context, IServiceProvider serviceProvider, string title, bool createTransaction, string transactionDescription)
		{
			ModalWindow window = new ModalWindow(parentHandle);

			window.EnableStandardWizardBehaviour();
			window.ServiceProvider = serviceProvider;
			window.Context = context;
			window.Title = title;

			// A null page list would throw here, because foreach reads it directly.
			foreach (IWizardPage item in wizardPages)
				window.AddPage(item);

			window.SizeToContent = SizeToContent.WidthAndHeight;

			return window;
		}

		/// <summary>
		/// Fixed-size variant: SizeToContent is set to Manual, so the given width and height apply
		/// instead of the content's size.
		/// </summary>
		public IModalWindow CreateModalWindow(IntPtr parentHandle, object content, double width, double height)
		{
			ModalWindow window = new ModalWindow(parentHandle);
			window.SizeToContent = SizeToContent.Manual;
			window.Width = width;
			window.Height = height;
			window.Content = content;
			window.HideButton(ModalWindowButtonTypes.Close);
			return window;
		}
		#endregion

		#region Interface: IEnvironmentService

		/// <summary>
		/// Provider held for IEnvironmentService; Dispose(true) sets it back to null.
		/// </summary>
		public System.IServiceProvider Site
		{
			get { return _site; }
			set { _site = value; }
		}

		#endregion

		#region Interface: IDisposable

		/// <summary>
		/// The finalizer passes false, so no managed fields are touched during finalization.
		/// </summary>
		~WizardService()
		{
			Dispose(false);
			_isDisposed = true;
		}

		public void Dispose()
		{
			if (_isDisposed)
				return;

			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Only drops references; the pending transaction is released without being committed or
		/// cancelled.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_transaction = null;
				_site = null;
			}
		}

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		#endregion

		#region Internal Members

		/// <summary>
		/// Finds the Process that owns an item and returns it as the service provider. A Process
		/// returns itself; a Line or Activity returns its Process; an Event returns its Activity's
		/// Process. An ExecutableItem recurses into its Parent, and any other PersistableObject
		/// searches its containers for a Process. Any other input, including null, yields null.
		/// </summary>
		internal static IServiceProvider FindServiceProvider(object item)
		{
			IServiceProvider site = null;

			if (item is K2Object)
			{
				if (item is Process)
					site = item as System.IServiceProvider;
				else if (item is Line)
				{
					Process process = (item as Line).Process;
					if (process != null)
						site = process;
				}
				else if (item is Activity)
				{
					Process process = (item as Activity).Process;
					if (process != null)
						site = process;
				}
				else if (item is Event)
				{
					Activity activity = (item as Event).Activity;
					if (activity != null && activity.Process != null)
						site = activity.Process;
				}
			}
			else if (item is ExecutableItem)
			{
				// Recursion stops at the first parent that is not an ExecutableItem; a null Parent
				// ends with null.
				return FindServiceProvider((item as ExecutableItem).Parent);
			}
			else if (item is PersistableObject)
			{
				Process process = (item as PersistableObject).FindContainerOfType<Process>();
				if (process != null)
					site = process;
			}

			return site;
		}

		#endregion

		#region Interface (IWizardService)
		/// <summary>
		/// Window-based variant of RunWizard: it rejects any parent that isn't a WPF Window, then
		/// hosts the wizard under that window and follows the same run and transaction steps.
		/// </summary>
		public WizardHostResults RunWizard(object parentWindow, IPropertyWizard wizard, WizardInitializeArgs args, System.IServiceProvider serviceProvider, bool createTransaction, string transactionMessage, WizardHostDisplayStates states)
		{
			if (!(parentWindow is Window))
				throw new ArgumentException("Parameter must be of type System.Windows.Window", "parentWindow");

			if (wizard == null)
				throw new ArgumentException("Parameter cannot be null", "wizard");

			if (args == null)
				throw new ArgumentException("Parameter cannot be null", "args");

			WizardHostResults result = WizardHostResults.WizardCancelled;
			WizardHost host = null;

			if (wizard.CanConfigureInstance(args.Parent))
			{
				DesignerTransaction transaction = null;

				if (serviceProvider != null)
				{
					IDesignerHost iDesigner = serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
					if (iDesigner != null)
						if (createTransaction)
							transaction = iDesigner.CreateTransaction(string.IsNullOrEmpty(transactionMessage) ? "Run Wizard" : transactionMessage);
				}

				bool commit = false;

				try
				{
					using (host = new WizardHost((Window)parentWindow))
					{
						host.Initialize(args.Parent);

						wizard.Initialize(args);

						wizard.Execute(host);

						IWizardPage[] pages = wizard.Pages;

						if (pages != null && pages.Length > 0)
						{
							host.AddWizard(wizard, args);

							if ((states & WizardHostDisplayStates.ObjectBrowserVisible) == WizardHostDisplayStates.ObjectBrowserVisible)
								host.IsObjectBrowserAreaVisible = true;

							if ((states & WizardHostDisplayStates.WizardAreaVisible) == WizardHostDisplayStates.WizardAreaVisible)
								host.IsWizardAreaVisible = true;

							if ((states & WizardHostDisplayStates.WizardPageAreaVisible) == WizardHostDisplayStates.WizardPageAreaVisible)
								host.IsWizardPageAreaVisible = true;

							host.Run();

							for (int i = 0; i < pages.Length; i++)
								pages[i] = null;
						}

						pages = null;
						result = host.Result;
						commit = (host.Result == WizardHostResults.WizardFinished ? true : false);
					}
				}
				catch (Exception)
				{
					commit = false;
					if (transaction != null)
						transaction.Cancel();
					throw;
				}
				finally
				{
					if (transaction != null)
					{
						if (commit)
							transaction.Commit();
						else
							transaction.Cancel();

						((IDisposable)transaction).Dispose();
					}

					transaction = null;
					host = null;
				}
			}

			return result;
		}

		/// <summary>
		/// Forwards the native parent handle and the message details to K2MessageBox, returning the
		/// button that was clicked.
		/// </summary>
		public ModalWindowButtonTypes ShowMessage(IntPtr parent, string title, string message, string additionalInfo, ModalWindowIconTypes icon, params ModalWindowButtonTypes[] buttons)
		{
			return K2MessageBox.ShowMessage(parent, title, message, additionalInfo, icon, buttons);
		}

		/// <summary>
		/// A parent that isn't a Window is passed on as null by the "as" cast.
		/// </summary>
		public ModalWindowButtonTypes ShowMessage(object parent, string title, string message, string additionalInfo, ModalWindowIconTypes icon, params ModalWindowButtonTypes[] buttons)
		{
			return K2MessageBox.ShowMessage(parent as Window, title, message, additionalInfo, icon, buttons);
		}
		#endregion
	}
}
