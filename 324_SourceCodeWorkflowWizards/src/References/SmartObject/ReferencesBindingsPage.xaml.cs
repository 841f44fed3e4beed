/*
 * A wizard page that lists the inputs of the reference being configured and lets the user bind
 * each one to a value picked in a popup context browser. When the page is displayed, each input of
 * the reference's property becomes a BindingTarget; the list is sorted and bound to the list view,
 * and validation blocks leaving while a required target has no binding. The Assign ribbon item or
 * a double-click opens the reusable context window, whose tree view offers serialized items. OK
 * deserializes the chosen item into a field part, can run that part's own wizard, and stores the
 * part as the input's only value. Clear and Clear All empty bindings, and the enabled state of the
 * ribbon items follows the selection and whether any input still holds values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.UI;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.References.SmartObject.Resources;

namespace SourceCode.Workflow.Wizards.References.SmartObject
{
	public partial class ReferencesBindingsPage
	{
		#region Members

		bool _firstTimeShown = true;
		bool _showWindow;
		/// <summary>
		/// Process passed in by the wizard; a SmartObjectFieldPart is refreshed against it before
		/// its inputs are read.
		/// </summary>
		Process _process;
		/// <summary>
		/// Reference whose Property supplies the inputs listed on the page and the names shown in
		/// the info bar.
		/// </summary>
		ProcessDependency _currentReference;
		/// <summary>
		/// Stays null until AssignBinding sets it to the wizard host's service provider; it is then
		/// handed to the tree view and the field-part wizard, and walked by FindServiceProvider.
		/// </summary>
		object _context;
		ObjectBrowserTreeView _pluginTreeView;
		/// <summary>
		/// Created once by CreateContextWindow and reused; only its Content is replaced on each
		/// use.
		/// </summary>
		K2InputWindow _contextWindow;
		/// <summary>
		/// Target chosen when the browser was opened; the OK handler writes the new binding into
		/// it, so it must be set before the window is shown.
		/// </summary>
		BindingTarget selectedInput;
		/// <summary>
		/// Stays null until InitializeListView runs on an ISmartFormat property; OnValidate treats
		/// null as a page that cannot be left.
		/// </summary>
		List<BindingTarget> _bindingTargets;
		#endregion
		#region Constructor

		/// <summary>
		/// Constructor for ReferencesBindingsPage.
		/// </summary>
		/// <param name="process">Process that the wizard is being used on.</param>
		/// <param name="currentReference">Reference whose inputs are bound.</param>
		public ReferencesBindingsPage(Process process, ProcessDependency currentReference)
		{
			// Assigned before InitializeComponent because OnInitialized, which builds the ribbon
			// and reads _currentReference through UpdateRemoveAllVisibility, can run while the
			// XAML is loaded.
			_process = process;
			_currentReference = currentReference;
			InitializeComponent();
			PageHelpIndex = "23103";
		} //End Constructor
		#endregion

		#region Events

		#region OnInitialized

		/// <summary>
		/// Raises the initialized event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnInitialized( EventArgs e )
		{
			try
			{
				base.OnInitialized( e );
				this.Enabled = true;

				Common.InitializeResources( this );
				DataContext = this;

				// Runs after base initialization so that actionRibbon and lvReferenceBindings from
				// the XAML already exist. Any failure is shown as a message rather than thrown out
				// of initialization.
				InitializeRibbon();
			}
			catch ( Exception ex )
			{
				Common.ShowMessage( ReferencesWizard.WizardHost.WindowHandle, ModalWindowIconTypes.Error, ex.Message );
			}
		}
		#endregion

		#region OnActivate

		/// <summary>
		/// Raises the activate event.
		/// </summary>
		/// <returns>True to allow activation of the page.</returns>
		protected override bool OnActivate()
		{
			if ( Wizard.Host != null )
			{
				DataContext = this;
			}
			// Runs on every activation; the window itself is created only once, but a new tree
			// view is built for its content.
			InitializeContextWindow();
			// Clear stays off until a selection change re-evaluates it for the selected row.
			removeRibbonItem.IsEnabled = false;
			return true;
		} //End OnActivate
		#endregion

		#region OnValidate

		/// <summary>
		/// Raises the validate event.
		/// </summary>
		/// <returns>True to allow navigation away from the page.</returns>
		protected override bool OnValidate()
		{
			if (_bindingTargets != null)
			{
				foreach (BindingTarget item in _bindingTargets)
				{
					// A required target counts as unbound when its BindingName is null or empty,
					// whatever its input's Values hold.
					if (item.IsRequired && string.IsNullOrEmpty(item.BindingName))
					{
						base.ShowK2Error(lvReferenceBindings, global::SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.lblReferenceBindingsError);
						return false;
					}
				}
			}
			else
			{
				// A null list means the inputs were never loaded, so navigation is refused without
				// showing an error.
				return false;
			}

			return base.OnValidate();
		} //End OnValidate

		#endregion
		
		#region OnAfterPageDisplayed

		protected override void OnAfterPageDisplayed()
		{
			base.OnAfterPageDisplayed();
			
			// The info bar shows the method and field display names for a SmartObjectFieldPart;
			// any other property fills both placeholders with empty strings, so the format string
			// is still satisfied.
			if(_currentReference.Property is SmartObjectFieldPart)
			{
				SmartObjectFieldPart fieldPart = _currentReference.Property as SmartObjectFieldPart;

				this.InfoBarContent = string.Format(global::SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.pageReferencesBindingsPage_InfoBarContent, fieldPart.MethodDisplayName.Text, fieldPart.DisplayName.Text);
			}
			else
			{
				this.InfoBarContent = string.Format(global::SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.pageReferencesBindingsPage_InfoBarContent, string.Empty, string.Empty);
			}

			// The targets are rebuilt on every display, so the list reflects the current input
			// values and any earlier BindingTarget objects are replaced.
			InitializeListView();

		}
		#endregion

		#region Context

		private void InitializeContextWindow()
		{
			try
			{
				CreateContextWindow();
				SetContextWindowContent();
			}
			catch(Exception ex)
			{
				Common.ShowMessage(ReferencesWizard.WizardHost.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
			}
		}

		/// <summary>
		/// Create the context window if needed.
		/// </summary>
		private void CreateContextWindow()
		{
			//Creates the context window when needed
			if ( _contextWindow == null )
			{
				// The OK and Cancel captions and the fixed 400 by 500 size are used by
				// AssignBinding when it places the window; Manual startup location lets its Left
				// and Top take effect.
				_contextWindow = new K2InputWindow();
				_contextWindow.OkCaption = "Add";
				_contextWindow.CancelCaption = "Close";
				_contextWindow.Width = 400;
				_contextWindow.Height = 500;
				_contextWindow.WindowStartupLocation = WindowStartupLocation.Manual;
				_contextWindow.Header = "Context Browser";
				_contextWindow.Content = null;
				if ( Wizard != null && Wizard.Host != null )
				{
					IntPtr temp = Wizard.Host.WindowHandle;
					_contextWindow.WindowHandle = Wizard.Host.WindowHandle;
				}

				// Handlers are attached only inside this creation branch, so repeated activations
				// do not add them again.
				_contextWindow.OkClick += ContextWindow_OkClick;
				_contextWindow.CancelClick += ContextWindow_CancelClick;
			}
		}

        /// <summary>
        /// Finds a service provider for use in the search window.
        /// </summary>
        /// <param name="item">Object to use context within.</param>
        /// <returns>Service provider.</returns>
        private IServiceProvider FindServiceProvider(object item)
        {
            // Walks from a designer item up to its owning Process, which serves as the service
            // provider. For example, an Event goes to its Activity and then to that Activity's
            // Process. Other object kinds give null.
            IServiceProvider serviceProvider = null;

            if (item is K2Object)
            {
                if (item is Process)
                {
                    serviceProvider = item as IServiceProvider;
                }
                else if (item is Line)
                {
                    Process tempProcess = (item as Line).Process;

                    if (tempProcess != null)
                    {
                        serviceProvider = tempProcess;
                    }
                }
                else if (item is Activity)
                {
                    Process tempProcess = (item as Activity).Process;

                    if (tempProcess != null)
                    {
                        serviceProvider = tempProcess;
                    }
                }
                else if (item is Event)
                {
                    Activity tempActivity = (item as Event).Activity;

                    if (tempActivity != null && tempActivity.Process != null)
                    {
                        serviceProvider = tempActivity.Process;
                    }
                }
            }
            else
            {
                ExecutableItem tempItem = item as ExecutableItem;

                if (tempItem != null)
                {
                    // An ExecutableItem that is not a design object defers to its Parent
                    // recursively, until a design object or a non-ExecutableItem (null result) is
                    // reached.
                    return FindServiceProvider(tempItem.Parent);
                }
            }

            return serviceProvider;
        }
        
		void SetContextWindowContent()
		{
			try 
            {
				// A fresh tree view is built each time, initialized with _context and the host's
				// service provider; any failure leaves the window without content instead of
				// throwing.
				_pluginTreeView = new ObjectBrowserTreeView();
				_pluginTreeView.UseVisualStudioMenu = false;
				_pluginTreeView.Initialize(_context, Wizard.Host.ServiceProvider);
				_contextWindow.Content = _pluginTreeView;
			}
			catch
			{
				_contextWindow.Content = null;
			}
		}

		/// <summary>
		/// First refreshes the single Clear item, then enables Clear All if any input of the
		/// reference's property holds at least one value. It reads the model's inputs, not
		/// _bindingTargets, so it works before the list exists.
		/// </summary>
		void UpdateRemoveAllVisibility()
		{
			UpdateRemoveVisibility();
			bool enableRemove = false;
			ISmartFormat objectInformation = null;
			if(_currentReference.Property is ISmartFormat)
			{
				objectInformation = _currentReference.Property as ISmartFormat;
			}

			if (objectInformation != null)
			{
				foreach (Input input in objectInformation.Properties.Inputs.Values)
				{
					if (input.Values.Count > 0)
					{
						enableRemove = true;
						break;
					}
				}
			}

			removeAllRibbonItem.IsEnabled = enableRemove;
		}

		void UpdateRemoveVisibility()
		{
			// When nothing is selected, the Clear item keeps its current state.
			if (lvReferenceBindings.SelectedItem is BindingTarget)
			{
				BindingTarget input = lvReferenceBindings.SelectedItem as BindingTarget;
				if (string.IsNullOrEmpty(input.BindingName))
				{
					removeRibbonItem.IsEnabled = false;
				}
				else
				{
					removeRibbonItem.IsEnabled = true;
				}
			}
		}

		/// <summary>
		/// Hook the input window events.
		/// </summary>
		/// <param name="contextWindow">Input window to hookup.</param>
		void HookInputWindowEvents(K2InputWindow contextWindow)
		{
			// Besides OK and Cancel, this attaches Loaded, which passes the window's handle to the
			// tree view.
			contextWindow.Loaded += ContextWindow_Loaded;
			contextWindow.OkClick += ContextWindow_OkClick;
			contextWindow.CancelClick += ContextWindow_CancelClick;
		}

		
		void ContextWindow_Loaded(object sender, RoutedEventArgs e)
		{
			if (_pluginTreeView != null && _contextWindow != null)
			{
				// Gives the tree view the popup's handle, so windows it opens are parented to the
				// popup.
				_pluginTreeView.SetParentWindowHandle(_contextWindow.WindowHandle);
			}
		}

		void _pluginTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (_pluginTreeView == null || _pluginTreeView.SelectedItem == null)
			{
				return;
			}

			ObjectBrowserTreeViewItem objectBrowserTreeViewItem = _pluginTreeView.SelectedItem as ObjectBrowserTreeViewItem;

			if (objectBrowserTreeViewItem != null)
			{
				IObjectBrowserItem item = objectBrowserTreeViewItem.ObjectBrowserItem;
				// OK is offered only when the selected item carries its drag data as a
				// MemoryStream, the only form the OK handler can deserialize.
				if (item.DragData != null && item.DragData is MemoryStream)
				{
					_contextWindow.OkEnabled = true;
				}
				else
				{
					_contextWindow.OkEnabled = false;
				}
			}
			else
			{
				_contextWindow.OkEnabled = false;
			}
		}

		/// <summary>
		/// Fires if the user cancels the context window.
		/// </summary>
		/// <param name="sender">Object sending the event.</param>
		/// <param name="e">Event arguments.</param>
		void ContextWindow_CancelClick( object sender, RoutedEventArgs e )
		{
			// Content is dropped so that the next open shows a newly built tree view;
			// EnsureParentVisibilty restores the window behind the popup.
			_contextWindow.Content = null;
			_contextWindow.Visibility = Visibility.Collapsed;
			_contextWindow.EnsureParentVisibilty();
		}

		// Ok(Add) button clicked in context browser.
		void ContextWindow_OkClick(object sender, RoutedEventArgs e)
		{
			if (_pluginTreeView != null)
			{
				try
				{
					ObjectBrowserTreeViewItem objectBrowserTreeViewItem = _pluginTreeView.SelectedItem as ObjectBrowserTreeViewItem;
					{
						if (objectBrowserTreeViewItem != null)
						{
							IObjectBrowserItem item = objectBrowserTreeViewItem.ObjectBrowserItem;
							if (item.DragData != null && item.DragData is MemoryStream)
							{
								SerializationInfoProvider provider = new SerializationInfoProvider();
								// The stream is loaded once to test the type and again to obtain
								// the part used below.
								object o = provider.Load(item.DragData as MemoryStream);
								if (o is K2FieldPart)
								{
									K2FieldPart fieldPart = provider.Load(item.DragData as MemoryStream) as K2FieldPart;
									if (fieldPart is IWizardConfigurable)
									{
										IWizardConfigurable configurable = (IWizardConfigurable)fieldPart;
										if (configurable.WizardDefinition != null)
										{
											// A part that has a wizard definition gets its own
											// configuration wizard first, run through the wizard
											// service found from _context.
											IWizard wizard = configurable.WizardDefinition.CreateInstance();
											if (wizard is K2FieldPartWizard)
											{
												K2FieldPartWizard fieldPartWizard = (K2FieldPartWizard)wizard;
												fieldPartWizard.InitializeFieldPart(fieldPart);
												IWizardService service = this.GetWizardService(FindServiceProvider(_context));
												IntPtr windowHandle = IntPtr.Zero;

												if (Wizard.Host != null)
												{
													windowHandle = Wizard.Host.WindowHandle;
												}

												if (service != null)
												{
													// The wizard receives _context and the same
													// Process-based provider; when no service is found,
													// the part is stored as dropped by the block below.
													service.RunWizard(windowHandle, (IPropertyWizard)wizard, new WizardInitializeArgs(_context, false,0), FindServiceProvider(_context), false, null);
													if (!fieldPartWizard.Cancelled)
													{
														fieldPart = ((K2FieldPartWizard)wizard).FieldPart;

														if (fieldPart == null)
														{
															// A cancelled wizard or one with no resulting part
															// returns at once, leaving the binding unchanged.
															return;
														}

														// Create it and add the FieldPart
														K2Field textField = new K2Field();
														textField.Parts.Add(fieldPart);

														// Clearing first means the input ends up with
														// exactly one value, a field wrapping the chosen
														// part; BindingName is set to the part's text for
														// the list.
														selectedInput.Input.Values.Clear();
														selectedInput.Input.Values.Add(textField);

														selectedInput.BindingName = fieldPart.Text;

													}
													else
													{
														return;
													}
												}
											}
										}
									}

									// Parts with no wizard, or whose wizard service was not found,
									// are wrapped and stored here exactly as deserialized.
									if (fieldPart != null)
									{
										// Create it and add the FieldPart
										K2Field textField = new K2Field();
										textField.Parts.Add(fieldPart);

										selectedInput.Input.Values.Clear();
										selectedInput.Input.Values.Add(textField);

										selectedInput.BindingName = fieldPart.Text;
									}
								}
							}
						}
					}
				}
				catch ( Exception ex )
				{
					// Errors are shown in a modal message; the window is still closed below.
					SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage( ModalWindowIconTypes.Error, Wizards.Resources.errorWindowTitle, ex.Message, ModalWindowButtonTypes.OK );
				}
			}

			// The Clear All state is refreshed from the model values before the popup is hidden
			// and its content dropped.
			UpdateRemoveAllVisibility();
			_contextWindow.Visibility = Visibility.Collapsed;
			_contextWindow.EnsureParentVisibilty();
			_contextWindow.Content = null;
		}

		/// <summary>
		/// Gets a wizard service if able.
		/// </summary>
		/// <param name="provider">Service provider to query.</param>
		/// <returns>IWizardService reference or null.</returns>
		internal IWizardService GetWizardService(IServiceProvider provider)
		{
			// A null provider gives null, and the OK handler then skips running the wizard.
			if (provider != null)
			{
				return provider.GetService(typeof(IWizardService)) as IWizardService;
			}

			return null;
		}
		#endregion

		#region Init

		private void InitializeListView()
		{
			// Only ISmartFormat properties produce targets; for any other property the list is
			// left as it was, which is null on first display.
			if(_currentReference.Property is ISmartFormat)
			{
				if(_currentReference.Property is SmartObjectFieldPart)
				{
					SmartObjectFieldPart fieldPart = _currentReference.Property as SmartObjectFieldPart;
					// Refreshing against the process before the read means the inputs enumerated
					// below are current.
					fieldPart.Refresh(_process);
				}

				ISmartFormat objectInformation = _currentReference.Property as ISmartFormat;
				_bindingTargets = new List<BindingTarget>();
				foreach (Input input in objectInformation.Properties.Inputs.Values)
				{
					BindingTarget target = new BindingTarget();
					target.Input = input;
					target.IsRequired = input.IsRequired;
                    if (target.IsRequired)
                    {
                        target.IsRequiredDisplayName = global::SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.lblYes;
                    }

					// BindingName joins the trimmed text of every value with no separator: values
					// " a" and "b " give "ab". An input with no values gets an empty name, which
					// OnValidate reads as unbound when the input is required.
					string bindingName = string.Empty;
					foreach (K2Field field in input.Values)
					{
						bindingName += field.Text.Trim();
					}

					target.BindingName = bindingName;

					// The type column reads as parameter or property, following the input's
					// IsParameter flag.
					if (target.Input.IsParameter)
                    {
                        target.ObjectType = global::SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.lblParameter;
                    }
                    else
                    {
                        target.ObjectType = global::SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.lblProperty; 
                    }

					_bindingTargets.Add(target);
				}
				// Ordering comes from BindingTarget's own comparison, and the list view is then
				// bound to the sorted list.
				_bindingTargets.Sort();
				lvReferenceBindings.DataContext = _bindingTargets;
			}
		}

        /// <summary>
        /// Opens a management connection with the design-time connection string, fetches a
        /// SmartObject definition by name, and builds a client SmartObject from it over that
        /// connection.
        /// </summary>
        SourceCode.SmartObjects.Client.SmartObject TestRefresh(Guid guid, string name)
        {
            SourceCode.SmartObjects.Client.SmartObjectClientServer soClientServer = new SourceCode.SmartObjects.Client.SmartObjectClientServer();
	        SourceCode.SmartObjects.Management.SmartObjectManagementServer soManagementServer = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();
			soManagementServer.CreateConnection();
			soManagementServer.Connection.Open(DesignHelper.GetSmartObjectServerConnectionString());
			string smartObjectDefinition;
			using (soManagementServer.Connection)
			{
				smartObjectDefinition = soManagementServer.GetSmartObjectDefinition("School");
			}
			soClientServer.Connection = soManagementServer.Connection;
			SourceCode.SmartObjects.Client.SmartObject so = soClientServer.GetSmartObjectFromDefinition(smartObjectDefinition);
            return so;
        }

		#endregion

		#region Ribbon

		/// <summary>
		/// Builds the ribbon in the order Assign, separator, Clear, separator, Clear All. Assign
		/// and Clear start disabled until a row is selected, while Clear All is set from the
		/// current input values.
		/// </summary>
		private void InitializeRibbon()
		{
			// Assign
			assignRibbonItem = new K2RibbonItem();
			assignRibbonItem.SetContent(global::SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.lblRibbonItem_Assign, Common.GetImage(global::SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.Add));
			assignRibbonItem.Click += new RoutedEventHandler(assignRibbonItem_Click);
			assignRibbonItem.IsEnabled = false;
			actionRibbon.Items.Add(assignRibbonItem);
			actionRibbon.Items.Add(new K2RibbonSeperator());
			// Remove
			removeRibbonItem = new K2RibbonItem();
			removeRibbonItem.IsEnabled = false;
			removeRibbonItem.SetContent(global::SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.lblRibbonItem_Clear, Common.GetImage(global::SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.Remove));
			removeRibbonItem.Click += new RoutedEventHandler(removeRibbonItem_Click);
			actionRibbon.Items.Add(removeRibbonItem);
			actionRibbon.Items.Add(new K2RibbonSeperator());
			// Remove all
			removeAllRibbonItem = new K2RibbonItem();
			removeAllRibbonItem.SetContent(global::SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.lblRibbonItem_ClearAll, Common.GetImage(global::SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.RemoveAll));
			removeAllRibbonItem.Click += new RoutedEventHandler(removeAllRibbonItem_Click);
			UpdateRemoveAllVisibility();
			actionRibbon.Items.Add(removeAllRibbonItem);
		}

        private K2RibbonItem assignRibbonItem;
        /// <summary>
        /// Does nothing without a selection. selectedInput is recorded first because the OK handler
        /// writes into it, and the context falls back to the host's service provider when it is
        /// still null.
        /// </summary>
        private void AssignBinding()
        {
            if (lvReferenceBindings.SelectedItem != null)
            {
                selectedInput = lvReferenceBindings.SelectedItem as BindingTarget;
                if (_context == null)
                {
                    if (ReferencesWizard.WizardHost != null)
                    {
                        _context = ReferencesWizard.WizardHost.ServiceProvider;
                    }
                }

                SetContextWindowContent();
                System.Drawing.Rectangle screen = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
                // PointFromScreen of the screen origin yields the item's offset as negative
                // numbers, so Math.Abs gives roughly its screen position, which is then shifted
                // 200 right and 20 down.
                Point screenPoint = assignRibbonItem.PointFromScreen(new Point(0, 0));
                screenPoint.X = Math.Abs(screenPoint.X) + 200;
                screenPoint.Y = Math.Abs(screenPoint.Y) + 20;

                // The window is pulled back inside the primary working area. With a width of 1920
                // and X at 1600, 1600 + 400 exceeds 1920, so X becomes 1920 - 400 - 210 = 1310.
                // With a height of 1040 and Y at 700, Y becomes 1040 - 500 - 30 = 510.
                if (screenPoint.X + _contextWindow.Width > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width)
                {
                    screenPoint.X = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - _contextWindow.Width - 210;
                }

                if (screenPoint.Y + _contextWindow.Height > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
                {
                    screenPoint.Y = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - _contextWindow.Height - 30;
                }

                _contextWindow.Header = string.Format(global::SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.lbBrowserTitle, "'" + selectedInput.Input.DisplayName + "'");
                _contextWindow.Left = screenPoint.X;
                _contextWindow.Top = screenPoint.Y;
                _contextWindow.Visibility = Visibility.Visible;
                // ShowDialog blocks until OK or Cancel hides the window, and both handlers take
                // care of the hiding.
                _contextWindow.ShowDialog();
            }
        }

		private void assignRibbonItem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			AssignBinding();
		}

		private K2RibbonItem removeRibbonItem;
		/// <summary>
		/// Clearing resets both the displayed name and the input's stored values, so the model and
		/// the list stay in step.
		/// </summary>
		private void removeRibbonItem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (lvReferenceBindings.SelectedItem is BindingTarget)
			{
				BindingTarget binding = lvReferenceBindings.SelectedItem as BindingTarget;
				binding.BindingName = string.Empty;
				binding.Input.Values.Clear();
				UpdateRemoveAllVisibility();
			}
		}

		private K2RibbonItem removeAllRibbonItem;
		private void removeAllRibbonItem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Every target is emptied in both name and values; the Clear All state is recomputed
			// as the loop runs.
			foreach (BindingTarget item in _bindingTargets)
			{
				item.BindingName = string.Empty;
				item.Input.Values.Clear();
				UpdateRemoveAllVisibility();
			}
		}
		#endregion

		#region ListView

		/// <summary>
		/// ListView SelectionChanged event that will toggle the assign and remove buttons.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The arguments of the event.</param>
		private void lvReferenceBindings_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Assign becomes available for any selected target, and Clear only when that target
			// already has a binding name.
			if (lvReferenceBindings.SelectedItem is BindingTarget)
			{
				BindingTarget target = lvReferenceBindings.SelectedItem as BindingTarget;
				if (string.IsNullOrEmpty(target.BindingName))
				{
					removeRibbonItem.IsEnabled = false;
				}
				else
				{
					removeRibbonItem.IsEnabled = true;
				}
				assignRibbonItem.IsEnabled = true;
			}
		}

		/// <summary>
		/// ListView DoubleClick event that will open the browser window.
		/// </summary>
		/// <param name="sender">The object sending the event.</param>
		/// <param name="e">The arguments of the event.</param>
		private void lvReferenceBindings_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// A double-click takes the same path as the Assign item, including the check for a
			// selection.
			AssignBinding();
		}
		#endregion

		#endregion
	}
}
