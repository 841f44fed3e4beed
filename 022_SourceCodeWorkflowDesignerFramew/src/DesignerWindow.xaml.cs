/*
 * A borderless, transparent WPF dialog that hosts either plain content with a chosen row of
 * command buttons, or a list of wizard pages moved through with Back, Next and Finish. All command
 * buttons are built once in the constructor, each tagged with its button type, and every click
 * goes through one dispatcher to a per-type handler. Most handlers raise a cancellable event, may
 * validate and deactivate the current page, and then close, committing or cancelling an optional
 * designer transaction. Requests to show or hide buttons made before the template exists are
 * queued and replayed in OnApplyTemplate. While open, the window puts its own handle into the
 * context browser service and puts the old handle back on close.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.ComponentModel.Design;
using System.Windows.Threading;

using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Interfaces;
using SourceCode.Workflow.DesignerFramework.Properties;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace SourceCode.Workflow.DesignerFramework
{
	/// <summary>
	/// Both the window chrome and the button area come from the default style's template, so much
	/// of this class only works once that template has been applied.
	/// </summary>
	public class ModalWindow : Window, IModalWindow, IDisposable
	{
		/// <summary>
		/// Template parts looked up by name in OnApplyTemplate; they are null until it runs.
		/// </summary>
		Border ObjectBrowserContent;
		Border DragMoveArea;
		Grid CloseButton;
		WizardHostButtonArea ButtonArea;

		/// <summary>
		/// Decides whether RefreshButtons rebuilds the Back/Next/Finish/Cancel set and whether
		/// Finish validates the current page.
		/// </summary>
		bool _inWizardMode = false;
		/// <summary>
		/// True only while OnApplyTemplate runs, so ShowButton and HideButton act at once even
		/// though IsLoaded is still false.
		/// </summary>
		bool _isApplyingTemplate = false;
		/// <summary>
		/// Show/hide requests made before the template exists, kept in call order and replayed then
		/// cleared in OnApplyTemplate.
		/// </summary>
		List<ButtonAction> _pendingShowButtons;
		/// <summary>
		/// One queued request: Add true means show the button type, false means hide it.
		/// </summary>
		private class ButtonAction
		{
			private bool _add;
			private ModalWindowButtonTypes _buttonType;

			public ButtonAction() { }

			public ButtonAction(bool add,ModalWindowButtonTypes buttonType)
			{
				_add = add;
				_buttonType=buttonType;
			}

			public bool Add
			{
				get { return _add; }
				set{_add=value;}
			}

			public ModalWindowButtonTypes ButtonType
			{
				get{return _buttonType;}
				set{_buttonType = value;}
			}
			
		}
		#region Dependency properties

		/// <summary>
		/// Registered as dependency properties so the template and styles can bind to them; both
		/// flags default to false.
		/// </summary>
		public static readonly DependencyProperty IsObjectBrowserAreaVisibleProperty = DependencyProperty.Register(
			"IsObjectBrowserAreaVisible",
			typeof(bool),
			typeof(ModalWindow),
			new UIPropertyMetadata(false));
		internal static readonly DependencyProperty IsButtonAreaVisibleProperty = DependencyProperty.Register(
			"IsButtonAreaVisible",
			typeof(bool),
			typeof(ModalWindow),
			new UIPropertyMetadata(false));
		public static readonly DependencyProperty TitleBarBackgroundProperty = DependencyProperty.Register(
			"TitleBarBackground",
			typeof(Brush),
			typeof(ModalWindow),
			new UIPropertyMetadata(null));

		#endregion Dependency properties

		#region Constructors

		/// <summary>
		/// Makes WPF look up the default style keyed by this type, which supplies the template with
		/// the named parts.
		/// </summary>
		static ModalWindow() 
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ModalWindow), new FrameworkPropertyMetadata(typeof(ModalWindow)));
		}

		/// <summary>
		/// The order matters: buttons, the pending queue and _buttonTypes must exist before
		/// ShowButton is called below. Because the window is not loaded yet, the Info request is
		/// queued rather than applied.
		/// </summary>
		public ModalWindow()
		{
			InitializeButtons();
			this.WindowStyle = System.Windows.WindowStyle.None;
			this.AllowsTransparency = true;
			this.ShowInTaskbar = false;
			this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			_errors = new List<K2Error>();
			_pendingShowButtons = new List<ButtonAction>();
			_timer = new DispatcherTimer();
			// 500 ms delay between Loaded and WindowShowed; Timer_Tick stops the timer, so the
			// event fires once per Start.
			_timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
			_timer.Tick += Timer_Tick;
			_buttonTypes = new List<ModalWindowButtonTypes>();
			this.IsButtonAreaVisible = true;
			this.ShowButton(ModalWindowButtonTypes.Info);
			this.Loaded += ModalWindow2_Loaded;
		}

		public ModalWindow(Window window)
			: this()
		{
			this.Owner = window;
		}

		/// <summary>
		/// Sets the owner from a native window handle, so a window known only by its handle can own
		/// this dialog.
		/// </summary>
		public ModalWindow(IntPtr windowHandle)
			: this()
		{
			WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(this);
			wih.Owner = windowHandle;
		}
		#endregion Constructors

		#region Overriden Methods

		/// <summary>
		/// Requires the template to supply DragMoveArea as a Border, ButtonArea as a
		/// WizardHostButtonArea, CloseButton as a Grid and ObjectBrowserContentHolder as a Border.
		/// The flag is set first so the replayed requests below reach the button area instead of
		/// being queued again.
		/// </summary>
		public override void OnApplyTemplate()
		{
			_isApplyingTemplate = true;
			base.OnApplyTemplate();
			DragMoveArea = this.GetTemplateChild("DragMoveArea") as Border;
			DragMoveArea.PreviewMouseLeftButtonDown += DragMoveArea_PreviewMouseLeftButtonDown;
			ButtonArea = this.GetTemplateChild("ButtonArea") as WizardHostButtonArea;
			ButtonArea.InfoButtonClicked += ButtonArea_InfoButtonClicked;
			// Replayed in the order they were made, so a show followed by a hide of the same type
			// ends hidden.
			if (_pendingShowButtons.Count>0)
			{
				foreach (var buttonAction in _pendingShowButtons)
				{
					if (buttonAction.Add)
					{
						ShowButton(buttonAction.ButtonType);
					}
					else
					{ 
						HideButton(buttonAction.ButtonType); 
					}    
			    }
				_pendingShowButtons.Clear();
			}
			// Brings the wizard buttons in line with the current page after the replay.
			RefreshButtons();
			
			CloseButton = this.GetTemplateChild("CloseButton") as Grid;
			CloseButton.PreviewMouseLeftButtonUp += CloseButton_PreviewMouseLeftButtonUp;
		
			ObjectBrowserContent = this.GetTemplateChild("ObjectBrowserContentHolder") as Border;
			// ShowObjectBrowser was called before the template existed; the browser is built now
			// from the stored context.
			if (_pendingAddObjectBrowser)
			{
				_pendingAddObjectBrowser = false;
				if (_context != null)
				{
					System.IServiceProvider provider = WizardHost.FindServiceProvider(_context);
					if (provider != null)
					{
						IContextBrowserService cbs = provider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
						_objectBrowserTreeView = cbs.CreateContextBrowser(_context, provider);
					}
				}
				ObjectBrowserContent.Child = _objectBrowserTreeView as FrameworkElement;
			}
			_isApplyingTemplate = false;
		}

		/// <summary>
		/// BeforeClosed is raised before base.OnClosing, so its handlers run ahead of Closing
		/// subscribers.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (this.BeforeClosed != null)
			{
				this.BeforeClosed(this, EventArgs.Empty);
			}
			base.OnClosing(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			// Covers paths that close without Close(bool), such as Yes, No and IModalWindow.Close,
			// so an open transaction is still cancelled.
			if (_transaction != null)
			{
				if (!_transaction.Canceled)
				{
					_transaction.Cancel();
				}
			}

			if (this.WindowClosed != null)
			{
				this.WindowClosed(this, e);
			}
			// Undoes any wait cursor set through ChangeMouseCursorToWaiting.
			this.Cursor = Cursors.Arrow;
			Mouse.UpdateCursor();

			// Puts back the context browser handle saved in the Loaded handler, finding the
			// service provider the same way that handler did.
			if (_objectBrowserWindowHandleChanged)
			{
				System.IServiceProvider serviceProvider = null;
				if (_serviceProvider == null && _context != null)
				{
					serviceProvider = WizardService.FindServiceProvider(_context);
				}
				else
				{
					serviceProvider = _serviceProvider;
				}
				if (serviceProvider != null)
				{
					IContextBrowserService cbs = serviceProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
					if (cbs != null)
					{
						cbs.WindowHandle = _oldWindowHandle;
					}
				}
				serviceProvider = null;
			}

			base.OnClosed(e);
		}

		/// <summary>
		/// Error balloons are hidden whenever the window moves; ShowAllK2Errors or ShowK2Error
		/// bring them back.
		/// </summary>
		protected override void OnLocationChanged(System.EventArgs e)
		{
			foreach (K2Error error in _errors)
			{
				error.HideBalloon();
			}
			base.OnLocationChanged(e);
		}

		protected override void OnPreviewKeyUp(KeyEventArgs e)
		{
			base.OnPreviewKeyUp(e);

			// Escape acts only when Cancel is among the requested buttons. It raises CancelClicked
			// directly, so unlike DoCancelClick it does not check whether the Cancel button is
			// enabled. A handler that cancels leaves the key unhandled.
			if (e.Key == Key.Escape)
			{
				if (_buttonTypes.Contains(ModalWindowButtonTypes.Cancel))
				{
					this._mostRecentButtonClicked = ModalWindowButtonTypes.Cancel;
					if (CancelClicked != null)
					{
						SourceCode.Framework.ModalWindowButtonClickEventArgs args = new SourceCode.Framework.ModalWindowButtonClickEventArgs();
						CancelClicked(this, args);
						if (args.Cancelled)
						{
							return;
						}
					}

					this.Close(false);
				}

				e.Handled = true;
			}
			#region Enter key support
			// Enter is left alone when the focused control accepts Return, so typing a new line in
			// multi-line fields still works.
			if (e.Key == Key.Return)
			{
				if (Keyboard.FocusedElement is SourceCode.Workflow.WizardFramework.Controls.K2TextBox && ((SourceCode.Workflow.WizardFramework.Controls.K2TextBox)Keyboard.FocusedElement).AcceptsReturn == true)
				{
					return;
				}
				if (Keyboard.FocusedElement is SourceCode.Workflow.WizardFramework.Controls.K2ComboBox && ((SourceCode.Workflow.WizardFramework.Controls.K2ComboBox)Keyboard.FocusedElement).AcceptsReturn == true)
				{
					return;
				}
				if (Keyboard.FocusedElement is System.Windows.Controls.RichTextBox && ((System.Windows.Controls.RichTextBox)Keyboard.FocusedElement).AcceptsReturn == true)
				{
					return;
				}
				if (Keyboard.FocusedElement is System.Windows.Controls.TextBox && ((System.Windows.Controls.TextBox)Keyboard.FocusedElement).AcceptsReturn == true)
				{
					return;
				}

                #region For pages
                // With one page, Enter acts as OK or else Finish. With several, it finishes only
                // when the current page is the last in the list, whatever its Visible or Enabled
                // state: pages [A,B,C] with C current gives Finish, with B current gives
                // ShowNextPage. ShowNextPage is called directly, so NextClicked is not raised.
                if (_pages != null)
				{
					if (_pages.Count == 1)
					{
						if (this._buttonTypes.Contains(ModalWindowButtonTypes.OK))
						{
							this.DoOkClick();
						}
						else if (this._buttonTypes.Contains(ModalWindowButtonTypes.Finish))
						{
							this.DoFinishClick();
						}
					}
					else if (_pages.Count > 1)
					{
						bool found = false;
						for (int m = 0; m < _pages.Count; m++)
						{
							if (_pages[m] == _currentPage && m == _pages.Count - 1)
							{
								found = true;
								break;
							}
						}
						if (found)
						{
							this.DoFinishClick();
						}
						else
						{ 
							ShowNextPage();
						}
					}
				}
					#endregion
				else if (this._buttonTypes.Contains(ModalWindowButtonTypes.OK))
				{
					this.DoOkClick();
				}
				else if (this._buttonTypes.Contains(ModalWindowButtonTypes.Finish))
				{
					this.DoFinishClick();
				}
                e.Handled = true;
			}
			#endregion
        }

		#endregion

		#region Events

		/// <summary>
		/// IsLoaded is already true here, so every ShowButton call below adds its button at once.
		/// </summary>
		void ModalWindow2_Loaded(object sender, RoutedEventArgs e)
		{
			if (_pages != null)
			{
				if (_pages.Count > 0)
				{
					if (_inWizardMode)
					{
						EnableWizardModeButtons();
					}
				}
				// Sets the first page through CurrentPage, which activates and shows it.
				if (_currentPage == null && _pages.Count > 0)
				{
					CurrentPage = _pages[0];
				}
			}

			// Info is toggled by visibility rather than added to the panel, so it does not count
			// here; with nothing else added, OK and Cancel become the default.
			if (ButtonArea.ButtonPanel.Children.Count == 0)
			{
				ShowButton(ModalWindowButtonTypes.OK);
				ShowButton(ModalWindowButtonTypes.Cancel);
			}

			if (this.WindowLoaded != null)
			{
				this.WindowLoaded(this, e);
			}

			if (_pages != null)
			{
				// Pages get SetPluginContext only after WindowLoaded handlers have run.
				foreach (IWizardPage page in _pages)
				{
					page.SetPluginContext();
				}
			}

			// The native handle is read here because a WPF window has no handle before it is
			// shown.
			WindowInteropHelper wih = new WindowInteropHelper(this);
			this._windowHandle = wih.Handle;

			// An explicitly set ServiceProvider wins; otherwise one is looked up from the context.
			System.IServiceProvider serviceProvider = null;
			if (_serviceProvider == null)
			{
				if (_context != null)
				{
					serviceProvider = WizardService.FindServiceProvider(_context);
				}
			}
			else
			{
				serviceProvider = _serviceProvider;
			}
			if (serviceProvider != null)
			{
				IContextBrowserService cbs = serviceProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
				if (cbs != null)
				{
					// The previous handle is kept so OnClosed can restore it, and the flag tells
					// OnClosed to do so.
					_oldWindowHandle = cbs.WindowHandle;
					cbs.WindowHandle = this._windowHandle;
					_objectBrowserWindowHandleChanged = true;
				}
			}
			serviceProvider = null;
			this._timer.Start();

			if (this.IsObjectBrowserAreaVisible && _objectBrowserTreeView!=null)
			{
				// Same fixed browser height that ShowObjectBrowser applies after load.
				_objectBrowserTreeView.Height = 420;
			}
		}

		void Timer_Tick(object sender, EventArgs e)
		{
			this._timer.Stop();
			if (this.WindowShowed != null)
			{
				this.WindowShowed(this, EventArgs.Empty);
			}
		}

		void DragMoveArea_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove stands in for the title bar that WindowStyle.None removes.
			this.DragMove();
		}
	
		void CloseButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// The close glyph closes without committing.
			Close(false);
		}

		/// <summary>
		/// Routes by the Tag set in InitializeButtons, and also serves InvokeButtonClick. No closes
		/// straight away with no event and no enabled check. Reset only records the click.
		/// </summary>
		void Button_Clicked(object sender, RoutedEventArgs e)
		{
			Button button = (Button)sender;
			if (button.Tag is ModalWindowButtonTypes)
			{
				switch ((ModalWindowButtonTypes)button.Tag)
				{
					case ModalWindowButtonTypes.Back:
						this.DoBackClick();
						break;
					case ModalWindowButtonTypes.Cancel:
						this.DoCancelClick();
						break;
					case ModalWindowButtonTypes.Done:
						this.DoDoneClick();
						break;
					case ModalWindowButtonTypes.Finish:
						this.DoFinishClick();
						break;
					case ModalWindowButtonTypes.Info:
						this.DoInfoClick();
						break;
					case ModalWindowButtonTypes.Next:
						this.DoNextClick();
						break;
					case ModalWindowButtonTypes.No:
						this._mostRecentButtonClicked = ModalWindowButtonTypes.No;
						base.Close();
						break;
					case ModalWindowButtonTypes.OK:
						this.DoOkClick();
						break;
					case ModalWindowButtonTypes.Previous:
						this.DoPreviousClick();
						break;
					case ModalWindowButtonTypes.Reset:
						this._mostRecentButtonClicked = ModalWindowButtonTypes.Reset;
						break;
					case ModalWindowButtonTypes.Retry:
						this.DoRetryClick();
						break;
					case ModalWindowButtonTypes.Yes:
						this.DoYesClick();
						break;
				}
			}
		}

		private void DoFinishClick()
		{
			// The enabled check also covers the Enter and InvokeButtonClick paths, which do not go
			// through the button itself.
			if (_finish.IsEnabled == false)
			{
				return;
			}

			this._mostRecentButtonClicked = ModalWindowButtonTypes.Finish;

			if (_inWizardMode)
			{
                // In wizard mode a page that fails Validate shows all error balloons and keeps the
                // window open. A page that refuses Deactivate also keeps it open.
                if (_currentPage != null)
                {
                    if (_currentPage.Validate() == false)
                    {
                        ShowAllK2Errors();
                        return;
                    }
                    if (!_currentPage.Deactivate())
                    {
                        return;
                    }
                }
            }
            
            if (this.FinishClicked != null)
			{
				SourceCode.Framework.ModalWindowButtonClickEventArgs args = new SourceCode.Framework.ModalWindowButtonClickEventArgs();
				FinishClicked(this, args);
				if (args.Cancelled)
				{
					return;
				}
			}
			// Commits the transaction, if any, then closes.
			this.Close(true);
		}

		/// <summary>
		/// Validates the current page whether or not wizard mode is on. Unlike Finish, it does not
		/// show the error balloons on failure.
		/// </summary>
		private void DoOkClick()
		{
			if (_ok.IsEnabled == false)
			{
				return;
			}
        
            this._mostRecentButtonClicked = ModalWindowButtonTypes.OK;
			if (_currentPage != null)
			{
				if (_currentPage.Validate() == false)
				{
					return;
				}
				if (!_currentPage.Deactivate())
				{
					return;
				}
			}

			if (this.OKClicked != null)
			{
				SourceCode.Framework.ModalWindowButtonClickEventArgs args = new SourceCode.Framework.ModalWindowButtonClickEventArgs();
				OKClicked(this, args);
				if (args.Cancelled)
				{
					return;
				}
			}

			this.Close(true);
		}

		/// <summary>
		/// Done has no enabled check and closes without committing.
		/// </summary>
		private void DoDoneClick()
		{
			this._mostRecentButtonClicked = ModalWindowButtonTypes.Done;
			if (this.DoneClicked != null)
			{
				SourceCode.Framework.ModalWindowButtonClickEventArgs args = new SourceCode.Framework.ModalWindowButtonClickEventArgs();
				DoneClicked(this, args);
				if (args.Cancelled)
				{
					return;
				}
			}
			
			this.Close(false);
		}

		/// <summary>
		/// A null provider or a provider without IHelpService shows nothing.
		/// </summary>
		private void ShowHelp(System.IServiceProvider provider, string id)
		{
			if (provider != null)
			{
				SourceCode.Framework.IHelpService helpService = provider.GetService(typeof(SourceCode.Framework.IHelpService)) as SourceCode.Framework.IHelpService;
				if (helpService != null)
				{
					helpService.ShowHelpForID(id, true);
				}
			}
		}

		/// <summary>
		/// Provider order is the explicit ServiceProvider, then one found from the context, then
		/// the owner as IWizardHostService. The explicit path passes PageHelpIndex even when it is
		/// empty; the other two fall back to topic "0". In the else branches _serviceProvider is
		/// already known to be null, so ShowHelp returns without showing anything.
		/// </summary>
		private void ButtonArea_InfoButtonClicked(object sender, EventArgs e)
		{
			if (_currentPage != null)
			{
				if (_serviceProvider != null)
				{
					this.ShowHelp(this._serviceProvider, this._currentPage.PageHelpIndex);
				}
				else if (_context != null)
				{
					System.IServiceProvider contextProvider = WizardService.FindServiceProvider(_context);
                    if (contextProvider != null)
                    {
                        if (string.IsNullOrEmpty(_currentPage.PageHelpIndex) == false)
                        {
                            this.ShowHelp(contextProvider, this._currentPage.PageHelpIndex);
                            return;
                        }
                        else
                        {
                            this.ShowHelp(contextProvider, "0");
                        }

                    }
                    else
                    {
                        this.ShowHelp(this._serviceProvider, "0");
                    }
				}
				else if (Owner is IWizardHostService)
				{
					SourceCode.Framework.IWizardHostService hostService = (SourceCode.Framework.IWizardHostService)Owner;
					if (hostService.ServiceProvider != null)
					{
						if (string.IsNullOrEmpty(_currentPage.PageHelpIndex) == false)
						{
							this.ShowHelp(hostService.ServiceProvider, this._currentPage.PageHelpIndex);
							return;
						}
                        else
                        {
                            this.ShowHelp(hostService.ServiceProvider, "0");
                        }
					}
                    else
                    {
                        this.ShowHelp(this._serviceProvider, "0");
                    }
				}
				 
			}
		}

		#endregion Events

		#region Implementation IModalWindow
		
		#region Private Methods

		/// <summary>
		/// Also switches wizard mode on, so later RefreshButtons calls manage these buttons.
		/// </summary>
		private void EnableWizardModeButtons()
		{
			this.IsButtonAreaVisible = true;
			ShowButton(ModalWindowButtonTypes.Back);
			ShowButton(ModalWindowButtonTypes.Next);
			ShowButton(ModalWindowButtonTypes.Finish);
			ShowButton(ModalWindowButtonTypes.Cancel);
			_inWizardMode = true;
		}

		private void ClearWizardModeButtons()
		{
			HideButton(ModalWindowButtonTypes.Back);
			HideButton(ModalWindowButtonTypes.Next);
			HideButton(ModalWindowButtonTypes.Finish);
			HideButton(ModalWindowButtonTypes.Cancel);
		}

		/// <summary>
		/// Each Tag carries the button's type for Button_Clicked. Back and Next use their own
		/// content types, and the rest use CreateButtonText.
		/// </summary>
		private void InitializeButtons()
		{
			_back = new WizardHostButton();
			_back.Content = new BackButtonContent();
			_back.Tag = ModalWindowButtonTypes.Back;
			_back.Click += Button_Clicked;
			_next = new WizardHostButton();
			_next.Content = new NextButtonContent();
			_next.Tag = ModalWindowButtonTypes.Next;
			_next.Click += Button_Clicked;
			_finish = new WizardHostButton();
			_finish.Tag = ModalWindowButtonTypes.Finish;
			_finish.Content = CreateButtonText("_Finish");
			_finish.Click += Button_Clicked;
			_cancel = new WizardHostButton();
			_cancel.Tag = ModalWindowButtonTypes.Cancel;
			_cancel.Content = CreateButtonText("_Cancel");
			_cancel.Click += Button_Clicked;
			_done = new WizardHostButton();
			_done.Tag = ModalWindowButtonTypes.Done;
			_done.Content = CreateButtonText("_Done");
			_done.Click += Button_Clicked;
			_no = new WizardHostButton();
			_no.Content = CreateButtonText("_No");
			_no.Tag = ModalWindowButtonTypes.No;
			_no.Click += Button_Clicked;
			_ok = new WizardHostButton();
			_ok.Content = CreateButtonText("_OK");
			_ok.Tag = ModalWindowButtonTypes.OK;
			_ok.Click += Button_Clicked;
			_yes = new WizardHostButton();
			_yes.Content = CreateButtonText("_Yes");
			_yes.Tag = ModalWindowButtonTypes.Yes;
			_yes.Click += Button_Clicked;
			_reset = new WizardHostButton();
			_reset.Content = CreateButtonText("_Reset");
			_reset.Tag = ModalWindowButtonTypes.Reset;
			_reset.Click += Button_Clicked;
			_retry = new WizardHostButton();
			_retry.Content = CreateButtonText("R_etry");
			_retry.Tag = ModalWindowButtonTypes.Retry;
			_retry.Click += Button_Clicked;
			_previous = new WizardHostButton();
			_previous.Content = CreateButtonText("_Previous");
			_previous.Tag = ModalWindowButtonTypes.Previous;
			_previous.Click += Button_Clicked;
		}

		/// <summary>
		/// If no page is current, the first page is treated as current without being shown. The
		/// page must pass Validate and then Deactivate before the next enabled and visible page is
		/// shown: with [A,B,C], A current and B disabled, C is shown. Any exception shows a message
		/// box and returns to the page that was current, or closes without committing if there was
		/// none.
		/// </summary>
		private void ShowNextPage()
		{
			if (_pages != null)
			{
				if (_pages.Count > 0)
				{
					IWizardPage previousPage = null;

					try
					{
						if (_currentPage == null)
						{
							_currentPage = _pages[0];
						}
						else
						{
							previousPage = _currentPage;
						}

						if (_currentPage.Validate())
						{
							if (_currentPage.Deactivate())
							{
								for (int j = _pages.IndexOf(_currentPage) + 1; j < _pages.Count; j++)
								{
									if ((_pages[j].Enabled) && (_pages[j].Visible))
									{
										ShowPage(_pages[j]);
										break;
									}
								}
							}
							// Checked even when Deactivate refused, so Finish can also be offered
							// while staying on the last page.
							if (_pages.IndexOf(_currentPage) == this._pages.Count - 1)
							{
								this.SetWizardState(true);
							}
						}
						else
						{
							this.ShowAllK2Errors();
						}
					}
					catch (Exception ex)
					{
						K2MessageBox.ShowMessage(this, Properties.Resources.MessageError, Properties.Resources.MessageException + ex.Message, ex.Source + "\r\n\r\n" + ex.StackTrace, ModalWindowIconTypes.Error, ModalWindowButtonTypes.OK);
						if (previousPage != null)
						{
							ShowPage(previousPage);
						}
						else
						{
							Close(false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Going back skips Validate and ignores what Deactivate returns. It hides the error
		/// balloons, then shows the nearest earlier page that is enabled and visible.
		/// </summary>
		private void ShowPreviousPage()
		{
			if (_pages != null)
			{
				if (_pages.Count > 0)
				{
					IWizardPage previousPage = null;

					try
					{
						if (_currentPage == null)
						{
							_currentPage = _pages[0];
						}
						else
						{
							previousPage = _currentPage;
						}

						_currentPage.Deactivate();
						this.HideAllK2Errors();
						for (int j = _pages.IndexOf(_currentPage) - 1; j >= 0; j--)
						{
							if ((_pages[j].Enabled) && (_pages[j].Visible))
							{
								ShowPage(_pages[j]);
								break;
							}
						}
					}
					catch (Exception ex)
					{
						K2MessageBox.ShowMessage(this, Properties.Resources.MessageError, Properties.Resources.MessageException + ex.Message, ex.Source + "\r\n\r\n" + ex.StackTrace, ModalWindowIconTypes.Error, ModalWindowButtonTypes.OK);
						if (previousPage != null)
						{
							ShowPage(previousPage);
						}
						else
						{
							Close(false);
						}
					}
				}
			}
		}

		/// <summary>
		/// The page changes only if Activate returns true. Content is set to null first so that
		/// showing the same page again is still a real change of the property.
		/// </summary>
		private void ShowPage(IWizardPage page)
		{
			if (page.Activate())
			{
				this.Content = null;
				this.Content = page as UIElement;
				_currentPage = page;
				RefreshButtons();
			}
		}

		/// <summary>
		/// Validate's result is ignored here; it is called for the errors it may raise on the page.
		/// </summary>
		private void NavigateToPageAndValidate(IWizardPage page)
		{
			if (_currentPage == null)
			{
				ShowPage(page);
				return;
			}

			if (_currentPage != page)
			{
				ShowPage(page);
				page.Validate();
			}
			else
			{
				page.Validate();
			}
		}

		private void ShowAllK2Errors()
		{
			foreach (K2Error error in _errors)
			{
				error.Show();
			}
		}

		private void HideAllK2Errors()
		{
			foreach (K2Error error in _errors)
			{
				error.Hide();
			}
		}

		/// <summary>
		/// Does nothing outside wizard mode. With several pages, Finish starts disabled and is
		/// enabled only on the last page that is both visible and enabled. For example, with pages
		/// [A,B,C] and C hidden, lastVisiblePage is 1, so on B Back is enabled, Next disabled and
		/// Finish enabled.
		/// </summary>
		private void RefreshButtons()
		{
			if (_inWizardMode)
			{
				ClearWizardModeButtons();

				if (_pages != null)
				{
					if (_pages.Count == 1)
					{
						ShowButton(ModalWindowButtonTypes.Finish);
						ShowButton(ModalWindowButtonTypes.Cancel);
						return;
					}

					if (_pages.Count > 1)
					{
						ShowButton(ModalWindowButtonTypes.Back);
						ShowButton(ModalWindowButtonTypes.Next);
						ShowButton(ModalWindowButtonTypes.Finish);
						ShowButton(ModalWindowButtonTypes.Cancel);

						DisableButton(ModalWindowButtonTypes.Finish);

						// This tests list index 0 even when that page is hidden or disabled.
						if (_pages.IndexOf(_currentPage) == 0)
						{
							DisableButton(ModalWindowButtonTypes.Back);
							EnableButton(ModalWindowButtonTypes.Next);
						}
						else
						{
							// Find the index of the last visible and enabled page
							int lastVisiblePage = 0;
							lastVisiblePage = this._pages.Count - 1;
							for (; lastVisiblePage >= 0; lastVisiblePage--)
							{
								if (_pages[lastVisiblePage].Visible && _pages[lastVisiblePage].Enabled)
								{
									break;
								}
							}
							if (_pages.IndexOf(_currentPage) == lastVisiblePage)
							{
								EnableButton(ModalWindowButtonTypes.Back);
								DisableButton(ModalWindowButtonTypes.Next);
								EnableButton(ModalWindowButtonTypes.Finish);
							}
							else
							{
								EnableButton(ModalWindowButtonTypes.Back);
								EnableButton(ModalWindowButtonTypes.Next);
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Info only records the click; the help itself comes from ButtonArea_InfoButtonClicked.
        /// </summary>
        private void DoInfoClick()
		{
			this._mostRecentButtonClicked = ModalWindowButtonTypes.Info;
		}

		/// <summary>
		/// Closes through base.Close, so Close(bool) is skipped and any open transaction is
		/// cancelled in OnClosed.
		/// </summary>
		private void DoYesClick()
		{
			if (_yes.IsEnabled == false)
			{
				return;
			}
			
			this._mostRecentButtonClicked = ModalWindowButtonTypes.Yes;
			base.Close();
		}

		/// <summary>
		/// Retry raises its event but never closes the window.
		/// </summary>
		private void DoRetryClick()
		{
			if (_retry.IsEnabled == false)
			{
				return;
			}

			this._mostRecentButtonClicked = ModalWindowButtonTypes.Retry;
			if (this.RetryClicked != null)
			{
				SourceCode.Framework.ModalWindowButtonClickEventArgs args = new SourceCode.Framework.ModalWindowButtonClickEventArgs();
				RetryClicked(this, args);
				if (args.Cancelled)
				{
					return;
				}
			}
		}

		private void DoNextClick()
		{
			if (_next.IsEnabled == false)
			{
				return;
			}

			this._mostRecentButtonClicked = ModalWindowButtonTypes.Next;
			if (NextClicked != null)
			{
				SourceCode.Framework.ModalWindowButtonClickEventArgs args = new SourceCode.Framework.ModalWindowButtonClickEventArgs();
				NextClicked(this, args);
				if (args.Cancelled)
				{
					return;
				}
			}

			ShowNextPage();
		}

		/// <summary>
		/// Previous raises BackClicked, the same event as Back, before going to the earlier page.
		/// </summary>
		private void DoPreviousClick()
		{
			if (_previous.IsEnabled == false)
			{
				return;
			}

			this._mostRecentButtonClicked = ModalWindowButtonTypes.Previous;
			if (BackClicked != null)
			{
				SourceCode.Framework.ModalWindowButtonClickEventArgs args = new SourceCode.Framework.ModalWindowButtonClickEventArgs();
				BackClicked(this, args);
				if (args.Cancelled)
				{
					return;
				}
			}

			ShowPreviousPage();
		}

		private void DoBackClick()
		{
			if (_back.IsEnabled == false)
			{
				return;
			}

			this._mostRecentButtonClicked = ModalWindowButtonTypes.Back;
			if (BackClicked != null)
			{
				SourceCode.Framework.ModalWindowButtonClickEventArgs args = new SourceCode.Framework.ModalWindowButtonClickEventArgs();
				BackClicked(this, args);
				if (args.Cancelled)
				{
					return;
				}
			}

			ShowPreviousPage();
		}

		private void DoCancelClick()
        {
			if (_cancel.IsEnabled == false)
			{
				return;
			}

			this._mostRecentButtonClicked = ModalWindowButtonTypes.Cancel;
			if (CancelClicked != null)
			{
				SourceCode.Framework.ModalWindowButtonClickEventArgs args = new SourceCode.Framework.ModalWindowButtonClickEventArgs();
				CancelClicked(this, args);
				if (args.Cancelled)
				{
					return;
				}
			}

			this.Close(false);
		}

		/// <summary>
		/// AccessText turns the character after "_" into the access key, so "R_etry" gets Alt+E.
		/// </summary>
		private AccessText CreateButtonText(string text)
		{
			AccessText t = new AccessText();
			t.Foreground = Brushes.White;
			t.FontFamily = new FontFamily("Arial");
			t.FontSize = 12;
			t.FontWeight = FontWeights.Bold;
			t.Text = text;
			return t;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The caller's list is kept by reference, not copied, so AddPage, InsertPage and
		/// RemovePage also change it. The window then sizes to the content of each page.
		/// </summary>
		public void SetPages(List<IWizardPage> pages)
		{
			this.SizeToContent = SizeToContent.WidthAndHeight;
			_pages = pages;
			this.IsButtonAreaVisible = true;
		}

		public void AddPage(IWizardPage page)
		{
			if (_pages == null)
			{
				_pages = new List<IWizardPage>();
			}

			_pages.Add(page);
		}

		/// <summary>
		/// List.Insert needs 0 &lt;= index &lt;= Count; any other index throws.
		/// </summary>
		public void InsertPage(int index, IWizardPage page)
		{
			if (_pages == null)
			{
                _pages = new List<IWizardPage>();
			}

			_pages.Insert(index, page);
		}

		/// <summary>
		/// Removing the current page leaves _currentPage pointing at it.
		/// </summary>
		public void RemovePage(IWizardPage page)
		{
			if (_pages == null)
			{
                return;
			}

			_pages.Remove(page);
		}

		/// <summary>
		/// Hides Window.Show and opens the window modally instead, blocking until it closes.
		/// </summary>
		public void Show()
		{
			this.ShowDialog();
		}

		#endregion

		/// <summary>
		/// Created by EnabledUndoTransaction. Committed or cancelled in Close(bool), and cancelled
		/// if still open in OnClosed and Dispose.
		/// </summary>
		DesignerTransaction _transaction;
		public bool IsTransactionEnabled
		{
			get { return _isTransactionEnabled; }
            set { _isTransactionEnabled = value; }
		}	
		
		public bool IsObjectBrowserAreaVisible
		{
			get { return (bool)GetValue(IsObjectBrowserAreaVisibleProperty); }
			set { SetValue(IsObjectBrowserAreaVisibleProperty,value); }
		}

		DispatcherTimer _timer;

		/// <summary>
		/// Button types requested through ShowButton, including queued requests, minus those
		/// removed by HideButton. The Escape and Enter handling reads it.
		/// </summary>
		List<ModalWindowButtonTypes> _buttonTypes;

		IContextBrowser _objectBrowserTreeView;

		internal bool IsButtonAreaVisible
		{
			get { return (bool)GetValue(IsButtonAreaVisibleProperty); }
			set { SetValue(IsButtonAreaVisibleProperty, value); }
		}		
		
		public Brush TitleBarBackground
		{
			get { return (Brush)GetValue(TitleBarBackgroundProperty); }
			set { SetValue(TitleBarBackgroundProperty, value);}
		}

		/// <summary>
		/// Takes precedence over a context lookup for help and for the browser handle swap.
		/// </summary>
		System.IServiceProvider _serviceProvider;
		internal System.IServiceProvider ServiceProvider
		{
			get { return this._serviceProvider; }
			set { this._serviceProvider = value; }
		}

		/// <summary>
		/// Used to find a service provider when ServiceProvider is not set.
		/// </summary>
		object _context;
		internal object Context
		{
			get { return this._context; }
			set { this._context = value; }
		}

		IntPtr _oldWindowHandle;
		#region Implementation IModalWindow
		public object AvalonWindowObject
		{
			get { return this; }
		}
		
		/// <summary>
		/// Hides Window.DialogResult with a plain stored object; none of the button handlers here
		/// set it.
		/// </summary>
		public object DialogResult
		{
			get { return _dialogResult; }
			set { _dialogResult = value; }
		}
		
		public event System.EventHandler<ModalWindowButtonClickEventArgs> BackClicked;
		public event EventHandler BeforeClosed;
		public event System.EventHandler<ModalWindowButtonClickEventArgs> CancelClicked;
		public void ChangeMouseCursorToWaiting()
		{
			this.Cursor = Cursors.Wait;
		}
		
		/// <summary>
		/// Commits on true and cancels on false before closing; without a transaction it just
		/// closes.
		/// </summary>
		public void Close(bool commitChanges)
		{
			if (_transaction != null)
			{
				if (commitChanges)
				{
					_transaction.Commit();
				}
				else
				{
					_transaction.Cancel();
				}
				base.Close();
			}
			else
			{
				base.Close();
			}
		}
		
		public void CreateButtonArea(bool updateWindowSize)
		{
			this.IsButtonAreaVisible = true;
		}
		
		/// <summary>
		/// The private setter also shows the page through ShowPage.
		/// </summary>
		public IWizardPage CurrentPage
		{
			get { return _currentPage; }
			private set
			{
				_currentPage = value;
				ShowPage(_currentPage);
			}
		}
		public event EventHandler CurrentPageChanged;
		
		/// <summary>
		/// Info maps to the template's InfoButton, so this needs the template to be applied.
		/// </summary>
		public void DisableButton(ModalWindowButtonTypes buttonType)
		{
			System.Windows.Controls.Button foundButton = null;
			switch (buttonType)
			{
				case ModalWindowButtonTypes.Back:
					foundButton = _back;
					break;
				case ModalWindowButtonTypes.Cancel:
					foundButton = _cancel;
					break;
				case ModalWindowButtonTypes.Done:
					foundButton = _done;
					break;
				case ModalWindowButtonTypes.Finish:
					foundButton = _finish;
					break;
				case ModalWindowButtonTypes.Info:
					foundButton = ButtonArea.InfoButton;
					break;
				case ModalWindowButtonTypes.Next:
					foundButton = _next;
					break;
				case ModalWindowButtonTypes.No:
					foundButton = _no;
					break;
				case ModalWindowButtonTypes.OK:
					foundButton = _ok;
					break;
				case ModalWindowButtonTypes.Previous:
					foundButton = _previous;
					break;
				case ModalWindowButtonTypes.Reset:
					foundButton = _reset;
					break;
				case ModalWindowButtonTypes.Retry:
					foundButton = _retry;
					break;
				case ModalWindowButtonTypes.Yes:
					foundButton = _yes;
					break;
			}
			foundButton.IsEnabled = false;
			foundButton = null;
		}

		/// <summary>
		/// Empties the panel directly, so _buttonTypes still lists the removed types and Escape and
		/// Enter still act on them.
		/// </summary>
		public void DisableStandardWizardBehaviour()
		{
			_inWizardMode = false;
			ButtonArea.ButtonPanel.Children.Clear();
		}
		public event System.EventHandler<ModalWindowButtonClickEventArgs> DoneClicked;
		
		
		public void EnableButton(ModalWindowButtonTypes buttonType)
		{
			System.Windows.Controls.Button foundButton = null;
			switch (buttonType)
			{
				case ModalWindowButtonTypes.Back:
					foundButton = _back;
					break;
				case ModalWindowButtonTypes.Cancel:
					foundButton = _cancel;
					break;
				case ModalWindowButtonTypes.Done:
					foundButton = _done;
					break;
				case ModalWindowButtonTypes.Finish:
					foundButton = _finish;
					break;
				case ModalWindowButtonTypes.Info:
					foundButton = ButtonArea.InfoButton;
					break;
				case ModalWindowButtonTypes.Next:
					foundButton = _next;
					break;
				case ModalWindowButtonTypes.No:
					foundButton = _no;
					break;
				case ModalWindowButtonTypes.OK:
					foundButton = _ok;
					break;
				case ModalWindowButtonTypes.Previous:
					foundButton = _previous;
					break;
				case ModalWindowButtonTypes.Reset:
					foundButton = _reset;
					break;
				case ModalWindowButtonTypes.Retry:
					foundButton = _retry;
					break;
				case ModalWindowButtonTypes.Yes:
					foundButton = _yes;
					break;
			}
			foundButton.IsEnabled = true;
			foundButton = null;
		}

		/// <summary>
		/// Only sets the flag; the wizard buttons appear on Loaded or at the next RefreshButtons.
		/// </summary>
		public void EnableStandardWizardBehaviour()
		{
			_inWizardMode = true;
		}

		/// <summary>
		/// The transaction name depends on whether pages were set before this call. The cast throws
		/// if the provider returns a service that is not an IDesignerHost.
		/// </summary>
		public void EnabledUndoTransaction(System.IServiceProvider provider)
		{
			if (provider != null)
			{
				IDesignerHost designerHost = (IDesignerHost)provider.GetService(typeof(IDesignerHost));
				if (designerHost != null)
				{
					string transactionName = "Undo Transaction";
					if (this._pages != null)
					{
						transactionName = "Mini-Wizard Undo Transaction";
					}
					_transaction = designerHost.CreateTransaction(transactionName);
				}
			}
		}
		
		public event System.EventHandler<ModalWindowButtonClickEventArgs> FinishClicked;
		
		/// <summary>
		/// Moves to the first page with no Validate or Deactivate, as do GoNextPage and
		/// GoPreviousPage.
		/// </summary>
		public void GoFirstPage()
		{
			if (_pages != null)
			{
				if (_pages.Count > 0)
				{
					ShowPage(_pages[0]);
				}
			}
		}
		
		/// <summary>
		/// Does nothing when no page is current or the current page is last. If the current page is
		/// not in the list, IndexOf gives -1 and the search starts at index 0.
		/// </summary>
		public void GoNextPage()
		{
			if (_pages != null)
			{
				if (_pages.Count > 0)
				{
					if (_currentPage != null)
					{
						int currentIndex = _pages.IndexOf(_currentPage);
						if (currentIndex != _pages.Count - 1)
						{
							for (int j = currentIndex + 1; j < _pages.Count; j++)
							{
								if ((_pages[j].Enabled) && (_pages[j].Visible))
								{
									ShowPage(_pages[j]);
									break;
								}
							}
						}
					}
				}
			}
		}
		
		public void GoPreviousPage()
		{
			if (_pages != null)
			{
				if (_pages.Count > 0)
				{
					if (_currentPage != null)
					{
						int currentIndex = _pages.IndexOf(_currentPage);
						if (currentIndex > -1)
						{
							for (int j = currentIndex - 1; j >= 0; j--)
							{
								if ((_pages[j].Enabled) && (_pages[j].Visible))
								{
									ShowPage(_pages[j]);
									break;
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// List.Remove drops only one occurrence of the type. The button is removed at once when
		/// loaded or applying the template, and queued otherwise; Info is collapsed rather than
		/// removed.
		/// </summary>
		public void HideButton(ModalWindowButtonTypes buttonType)
		{
			_buttonTypes.Remove(buttonType);
			if (this.IsLoaded || _isApplyingTemplate)
			{
				WizardHostButton buttonToHide = null;
				switch (buttonType)
				{
					case ModalWindowButtonTypes.Back:
						buttonToHide = _back;
						break;
					case ModalWindowButtonTypes.Cancel:
						buttonToHide = _cancel;
						break;
					case ModalWindowButtonTypes.Done:
						buttonToHide = _done;
						break;
					case ModalWindowButtonTypes.Finish:
						buttonToHide = _finish;
						break;
					case ModalWindowButtonTypes.Next:
						buttonToHide = _next;
						break;
					case ModalWindowButtonTypes.No:
						buttonToHide = _no;
						break;
					case ModalWindowButtonTypes.OK:
						buttonToHide = _ok;
						break;
					case ModalWindowButtonTypes.Previous:
						buttonToHide = _previous;
						break;
					case ModalWindowButtonTypes.Reset:
						buttonToHide = _reset;
						break;
					case ModalWindowButtonTypes.Retry:
						buttonToHide = _retry;
						break;
					case ModalWindowButtonTypes.Yes:
						buttonToHide = _yes;
						break;
					case ModalWindowButtonTypes.Info:
						ButtonArea.InfoButton.Visibility =Visibility.Collapsed;
						break;
				}
				if (buttonToHide != null)
				{
					ButtonArea.RemoveButton(buttonToHide);
					buttonToHide = null;
				}
			}
			else
			{
				if (_isApplyingTemplate==false)
				{
					_pendingShowButtons.Add(new ButtonAction(false, buttonType));
				}
			}
		}
		
		/// <summary>
		/// Hides only the first balloon whose placement control Equals the argument; the balloon
		/// stays in the list.
		/// </summary>
		public void HideK2Error(object applyToControl)
		{
			foreach (K2Error error in _errors)
			{
                if (error.PlacementControl.Equals(applyToControl))
				{
					error.Hide();
                    break;
				}
			}
		}
		
		/// <summary>
		/// A throwaway Button carries the type through the same dispatch, so the real buttons'
		/// enabled checks still apply.
		/// </summary>
		public void InvokeButtonClick(ModalWindowButtonTypes buttonType)
		{
			System.Windows.Controls.Button button = new System.Windows.Controls.Button();
			button.Tag = buttonType;
			Button_Clicked(button, new RoutedEventArgs());
		}

		bool _isDefaultButtonBehaviousEnabled;
		public bool IsDefaultButtonBehaviourEnabled
		{
			get { return _isDefaultButtonBehaviousEnabled; }
            set { _isDefaultButtonBehaviousEnabled = value; }
		}
		
		/// <summary>
		/// Set before events and validation run, so it records the click even when a handler
		/// cancels or validation fails.
		/// </summary>
		public ModalWindowButtonTypes MostRecentButtonClicked
		{
			get { return _mostRecentButtonClicked; }
		}
		public event System.EventHandler<ModalWindowButtonClickEventArgs> NextClicked;
		public event System.EventHandler<ModalWindowButtonClickEventArgs> OKClicked;
		public event System.EventHandler<ModalWindowButtonClickEventArgs> ResetClicked;
		public void ResetMouseCursor()
		{
			this.Cursor = Cursors.Arrow;
		}
		public event System.EventHandler<ModalWindowButtonClickEventArgs> RetryClicked;
		public void SetTitle(string title)
		{
			this.Title = title;
		}
		
		/// <summary>
		/// In wizard mode, RefreshButtons rebuilds the set from the pages, so the flag matters only
		/// outside wizard mode, where it decides whether Finish is shown.
		/// </summary>
		public void SetWizardState(bool finished)
		{
			if (finished == true)
			{
                ClearWizardModeButtons();
                ShowButton(ModalWindowButtonTypes.Back);
                ShowButton(ModalWindowButtonTypes.Next);
                ShowButton(ModalWindowButtonTypes.Finish);
                ShowButton(ModalWindowButtonTypes.Cancel);
                RefreshButtons();
            }
			else
			{
				ClearWizardModeButtons();
				ShowButton(ModalWindowButtonTypes.Back);
				ShowButton(ModalWindowButtonTypes.Next);
				ShowButton(ModalWindowButtonTypes.Cancel);
				RefreshButtons();
			}
		}
		
		/// <summary>
		/// The type is recorded even when the button is only queued. A button that already has a
		/// parent is not added again; Back and Next get a fixed width of 73.
		/// </summary>
		public void ShowButton(ModalWindowButtonTypes buttonType)
		{
			_buttonTypes.Add(buttonType);
			if (this.IsLoaded || _isApplyingTemplate)
			{
				WizardHostButton addButton = null;
				switch (buttonType)
				{
					case ModalWindowButtonTypes.Back:
						addButton = _back;
						addButton.Width = 73;
						break;
					case ModalWindowButtonTypes.Cancel:
						addButton = _cancel;
						break;
					case ModalWindowButtonTypes.Done:
						addButton = _done;
						break;
					case ModalWindowButtonTypes.Finish:
						addButton = _finish;
						break;
					case ModalWindowButtonTypes.Info:
						ButtonArea.InfoButton.Visibility = Visibility.Visible;
						break;
					case ModalWindowButtonTypes.Next:
						addButton = _next;
						addButton.Width = 73;
						break;
					case ModalWindowButtonTypes.No:
						addButton = _no;
						break;
					case ModalWindowButtonTypes.OK:
						addButton = _ok;
						break;
					case ModalWindowButtonTypes.Previous:
						addButton = _previous;
						break;
					case ModalWindowButtonTypes.Reset:
						addButton = _reset;
						break;
					case ModalWindowButtonTypes.Retry:
						addButton = _retry;
						break;
					case ModalWindowButtonTypes.Yes:
						addButton = _yes;
						break;
				}
				if (addButton != null)
				{
					if (addButton.Parent == null)
					{
						ButtonArea.AddButton(addButton);
						addButton = null;
					}
				}
			}
			else
			{
				if (_isApplyingTemplate==false)
				{
					_pendingShowButtons.Add(new ButtonAction(true, buttonType));
				}
			}
		}
		
		/// <summary>
		/// The window title is used as the balloon header.
		/// </summary>
		public void ShowK2Error(object applyToControl, string ErrorMessage)
		{
			ShowK2Error(applyToControl, ErrorMessage, Title);
		}
		
		/// <summary>
		/// An existing balloon for the same control, matched by reference, is reused with the new
		/// text. Otherwise a new one is made; a control that is not a UIElement becomes null
		/// through the as cast.
		/// </summary>
		public void ShowK2Error(object applyToControl, string ErrorMessage, string title)
		{
			bool foundError = false;
			foreach (K2Error _error in _errors)
			{
				if (_error.PlacementControl == applyToControl)
				{
					_error.ErrorMessage = ErrorMessage;
					_error.Header = title;
					_error.Show();
					foundError = true;
					break;
				}
			}
			if (!foundError)
			{
                K2Error error = new K2Error(applyToControl as UIElement, ErrorMessage, title);
				error.Show();
				_errors.Add(error);
			}
		}
		
		/// <summary>
		/// The browser is built only on the first call. Before load, the context and provider are
		/// stored and OnApplyTemplate builds it. After load, an existing context is kept and the
		/// provider argument is not stored.
		/// </summary>
		public void ShowObjectBrowser(object context, System.IServiceProvider serviceProvider)
		{
			if (!this.IsObjectBrowserAreaVisible)
			{
				this.IsObjectBrowserAreaVisible = true;
				if (this.IsLoaded)
				{
					if (_context == null)
					{
						this._context = context;
					}
					if (_context != null)
					{
                        System.IServiceProvider provider = WizardHost.FindServiceProvider(_context);
						if (provider != null)
						{
                            IContextBrowserService cbs = provider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
							_objectBrowserTreeView = cbs.CreateContextBrowser(_context, provider);
							_objectBrowserTreeView.UseVisualStudioMenu = false;
                        }
					}
					ObjectBrowserContent.Child = this._objectBrowserTreeView as FrameworkElement;
				}
				else
				{
					this._pendingAddObjectBrowser = true;
					this._context = context;
					this._serviceProvider = serviceProvider;
				}
			}
			// Runs on every call once loaded, including repeat calls, and expects the browser to
			// exist.
			if (this.IsLoaded)
			{
				this._objectBrowserTreeView.Height = 420;
			}
		}

		bool _pendingAddObjectBrowser = false;
		public event System.EventHandler WindowClosed;
		IntPtr _windowHandle;
		public IntPtr WindowHandle
		{
			get { return _windowHandle; }
		}
		public event System.EventHandler WindowLoaded;
		public event System.EventHandler WindowShowed;
		#endregion

		#endregion

		/// <summary>
		/// True only after Loaded swapped the browser handle; it gates the restore in OnClosed.
		/// </summary>
		bool _objectBrowserWindowHandleChanged=false;
		
		#region Data fields
		bool _isTransactionEnabled;
		List<K2Error> _errors;
		ModalWindowButtonTypes _mostRecentButtonClicked;
		IWizardPage _currentPage;
		List<IWizardPage> _pages;
		WizardHostButton _back;
		WizardHostButton _next;
		WizardHostButton _finish;
		WizardHostButton _cancel;
		WizardHostButton _ok;
		WizardHostButton _yes;
		WizardHostButton _no;
		WizardHostButton _reset;
		WizardHostButton _retry;
		WizardHostButton _invalid;
		WizardHostButton _done;
		WizardHostButton _previous;
		object _dialogResult;
		#endregion
		#region IModalWindow Members
		bool IModalWindow.IsVisible
		{
			get { return this.IsVisible; }
		}
		/// <summary>
		/// Bypasses Close(bool); OnClosed still cancels an open transaction.
		/// </summary>
		void IModalWindow.Close()
		{
			base.Close();
		}
		#endregion IModalWindow Members
		#region IDisposable Members
		private bool _isDisposed;
		/// <summary>
		/// The finalizer takes the Dispose(false) path, which only drops references and event
		/// handlers.
		/// </summary>
		~ModalWindow()
		{
			Dispose(false);
		}
		/// <summary>
		/// _isDisposed makes repeat calls return early.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}
			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}
		/// <summary>
		/// With disposing true, it releases the owner, disposes the browser, the pages, the error
		/// balloons and the button area, cancels an open transaction, and unhooks every handler
		/// this class attached. Both paths then clear collections and event subscribers.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				WindowInteropHelper wih = new WindowInteropHelper(this);
				wih.Owner = IntPtr.Zero;
				this.Loaded -= ModalWindow2_Loaded;
				if (_objectBrowserTreeView != null)
				{
					((IDisposable)_objectBrowserTreeView).Dispose();
				}
				if (_pages != null)
				{
					foreach (IWizardPage page in _pages)
					{
						page.Dispose();
					}
					_pages.Clear();
				}
				if (_transaction != null)
				{
					if (!_transaction.Canceled)
					{
						_transaction.Cancel();
					}
				}
				if (_errors != null)
				{
					foreach (K2Error error in _errors)
					{
						error.Dispose();
					}
					_errors.Clear();
				}
				if (_timer != null)
				{
					_timer.Tick -= Timer_Tick;
				}
				if (_back != null)
				{
					_back.Click -= Button_Clicked;
				}
				if (_cancel != null)
				{
					_cancel.Click -= Button_Clicked;
				}
				if (_done != null)
				{
					_done.Click -= Button_Clicked;
				}
				if (_finish != null)
				{
					_finish.Click -= Button_Clicked;
				}
				if (_next != null)
				{
					_next.Click -= Button_Clicked;
				}
				if (_no != null)
				{
					_no.Click -= Button_Clicked;
				}
				if (_ok != null)
				{
					_ok.Click -= Button_Clicked;
				}
				if (_previous != null)
				{
					_previous.Click -= Button_Clicked;
				}
				if (_reset != null)
				{
					_reset.Click -= Button_Clicked;
				}
				if (_retry != null)
				{
					_retry.Click -= Button_Clicked;
				}
				if (_yes != null)
				{
					_yes.Click -= Button_Clicked;
				}
				if (CloseButton != null)
				{
					CloseButton.PreviewMouseLeftButtonUp -= CloseButton_PreviewMouseLeftButtonUp;
				}
				if (DragMoveArea != null)
				{
					DragMoveArea.PreviewMouseLeftButtonDown -= DragMoveArea_PreviewMouseLeftButtonDown;
					DragMoveArea = null;
				}
				if (ButtonArea != null)
				{
					ButtonArea.InfoButtonClicked -= ButtonArea_InfoButtonClicked;
					ButtonArea.Dispose();
				}
				_serviceProvider = null;
				_context = null;
				_back = null;
				_cancel = null;
				_currentPage = null;
				_dialogResult = null;
				_done = null;
				_finish = null;
				_invalid = null;
				_next = null;
				_no = null;
				_ok = null;
				_previous = null;
				_reset = null;
				_retry = null;
				_yes = null;
				ObjectBrowserContent = null;
				_objectBrowserTreeView = null;
				_pendingShowButtons = null;
				ButtonArea = null;
				CloseButton = null;
			}
			_buttonTypes = null;
			_timer = null;
			_errors = null;
			_pages = null;
			_transaction = null;
			_windowHandle = IntPtr.Zero;
			NextClicked = null;
			BackClicked = null;
			FinishClicked = null;
			CancelClicked = null;
			OKClicked = null;
			CancelClicked = null;
			CurrentPageChanged = null;
			BeforeClosed = null;
			DoneClicked = null;
			ResetClicked = null;
			RetryClicked = null;
			WindowClosed = null;
			WindowLoaded = null;
			WindowShowed = null;
		}
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}
        #endregion IDisposable Members
    }
}
