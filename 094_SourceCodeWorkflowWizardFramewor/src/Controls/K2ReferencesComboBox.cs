/*
 * A WPF ComboBox whose editable area is a templated K2TextBoxBase holding a K2Field built from
 * field parts. Choosing a dropdown item writes that item's field into the text box. Typing in the
 * box clears the selection when AllowUserInput is true and re-raises TextChanged from this
 * control. The text box exists only after the template is applied, so setters that run earlier
 * store their values in pending fields, and OnApplyTemplate replays them. A button opens a context
 * browser window, built from an IContextBrowserService found through PluginContext.
 * Double-clicking an item or pressing Add turns the item's drag data into a field part and inserts
 * it at the caret.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Automation.Peers;
using System.ComponentModel;
using System.IO;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework.Interfaces;
using SourceCode.Workflow.WizardFramework;
using System.Linq;
using SourceCode.Framework;
using SourceCode.Workflow.Functions.Design;


namespace SourceCode.Workflow.WizardFramework.Controls
{
	#region K2ReferencesComboBox
	/// <summary>
	/// OnApplyTemplate uses this part with no null check, so every template for this control must
	/// supply an element of this name and type.
	/// </summary>
	[TemplatePart(Name="PART_K2TextBoxBase", Type=typeof(K2TextBoxBase))]
	public class K2ReferencesComboBox : ComboBox, IDisposable
	{

		#region InternalFields
		/// <summary>
		/// Null until OnApplyTemplate runs. Most members test it to decide between writing straight
		/// to the text box and storing a pending value.
		/// </summary>
		K2TextBoxBase PART_K2TextBoxBase;
		Grid PART_DropDown;
		System.Windows.Controls.Primitives.ToggleButton PART_ToggleButton;
		/// <summary>
		/// Holds a field assigned before the template exists. The K2Field getter returns it
		/// meanwhile, and OnApplyTemplate applies it and then clears it.
		/// </summary>
		K2Field _pendingK2Field = null;

		/// <summary>
		/// Handle of the context browser window, recorded in its Loaded handler and handed back to
		/// the service each time the window becomes visible.
		/// </summary>
		IntPtr _contextBrowserWindowHandle = IntPtr.Zero;
		/// <summary>
		/// Cache filled by the EnvironmentLibrary property on the first lookup that succeeds.
		/// </summary>
		SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager _environmentLibrary = null;

		/// <summary>
		/// Set by the Loaded handler. OnApplyTemplate sizes the dropdown only after this, because
		/// ActualWidth values are zero before layout.
		/// </summary>
		bool _hasLoaded = false;
		/// <summary>
		/// Kept so Dispose can pass this same delegate to RemoveValueChanged. Until then the
		/// descriptor keeps a reference to this control.
		/// </summary>
		EventHandler _allowDropEvent;
		/// <summary>
		/// Defaults to true and is copied to the text box's ExecuteWizard in OnApplyTemplate.
		/// </summary>
		bool _pendingExecuteWizard = true;
		/// <summary>
		/// -1 means no pending selection. Set by OnSelectionChanged while the template is missing.
		/// </summary>
		int _pendingSelectedIndex = -1;

		/// <summary>
		/// The service's window handle from before the context window took it over; restored when
		/// that window is hidden.
		/// </summary>
		IntPtr _oldWindowHandle = IntPtr.Zero;
		/// <summary>
		/// True only after the context window's Loaded handler found a service and swapped its
		/// handle. VisibilityChanged does nothing while this is false.
		/// </summary>
		bool _windowHandleChanged = false;
		object _pendingSelectedItem = null;
		bool _windowShowed = false;

		/// <summary>
		/// The browser tree currently in use. It is disposed and recreated on every browser button
		/// click that finds a service.
		/// </summary>
		IContextBrowser _pluginTreeView = null;
		K2InputWindow _contextWindow;
		/// <summary>
		/// Set by SetContextWindowContent when it creates a browser. ContextBrowserButton_Click
		/// positions and shows the window only when this is true.
		/// </summary>
		bool _showWindow = false;
		
		#endregion

		#region DependencyProperty
		/// <summary>
		/// Only the CLR setters of AllowUserInput, FieldPartFilter and SingleField regenerate
		/// InfoMessage. A binding or style that writes through SetValue skips that step.
		/// </summary>
		public static readonly DependencyProperty AllowUserInputProperty = DependencyProperty.Register("AllowUserInput", typeof(Boolean), typeof(K2ReferencesComboBox), new UIPropertyMetadata(true));
		public static readonly DependencyProperty HasFocusProperty = DependencyProperty.Register("HasFocus", typeof(Boolean), typeof(K2ReferencesComboBox), new UIPropertyMetadata(false));
		public static readonly DependencyProperty OverrideInfoMessageProperty = DependencyProperty.Register("OverrideInfoMessage", typeof(Boolean), typeof(K2ReferencesComboBox), new UIPropertyMetadata(false));
		public static readonly DependencyProperty InfoMessageProperty = DependencyProperty.Register("InfoMessage", typeof(String), typeof(K2ReferencesComboBox), new UIPropertyMetadata(""));
		public static readonly DependencyProperty IsRequiredProperty = DependencyProperty.Register("IsRequired", typeof(Boolean), typeof(K2ReferencesComboBox), new UIPropertyMetadata(false));
		/// <summary>
		/// Plugin context, forwarded to the text box and used as the starting point for every
		/// service provider lookup.
		/// </summary>
		object _context;
		public static readonly DependencyProperty CollapseRequiredVisualSpaceProperty = DependencyProperty.Register("CollapseRequiredVisualSpace", typeof(Boolean), typeof(K2ReferencesComboBox), new UIPropertyMetadata(false));
		public static readonly DependencyProperty IsEmptyProperty = DependencyProperty.Register("IsEmpty", typeof(Boolean), typeof(K2ReferencesComboBox), new UIPropertyMetadata(true));
		/// <summary>
		/// Type asked for in GetDefaultField; null disables default field insertion.
		/// </summary>
		Type _defaultType = null;
		public static readonly DependencyProperty AcceptsReturnProperty = DependencyProperty.Register("AcceptsReturn", typeof(Boolean), typeof(K2ReferencesComboBox), new UIPropertyMetadata(false));
		public static readonly DependencyProperty AcceptsTabProperty = DependencyProperty.Register("AcceptsTab", typeof(Boolean), typeof(K2ReferencesComboBox), new UIPropertyMetadata(false));
		public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(Boolean), typeof(K2ReferencesComboBox), new UIPropertyMetadata(false));
		public static readonly DependencyProperty DataFieldTypeFilterProperty = DependencyProperty.Register("DataFieldTypeFilter", typeof(SourceCode.Workflow.Authoring.DataTypes[]), typeof(K2ReferencesComboBox), new UIPropertyMetadata(null));
		public static readonly DependencyProperty EnableFormattingProperty = DependencyProperty.Register("EnableFormatting", typeof(Boolean), typeof(K2ReferencesComboBox), new UIPropertyMetadata(false));
		public static readonly DependencyProperty FieldPartFilterProperty = DependencyProperty.Register("FieldPartFilter", typeof(Type[]), typeof(K2ReferencesComboBox), new UIPropertyMetadata(null));
		public static readonly DependencyProperty SingleFieldProperty = DependencyProperty.Register("SingleField", typeof(bool), typeof(K2ReferencesComboBox), new UIPropertyMetadata(false));
		bool _skipUpdate = false;
		bool _skipTextChanged = false;
		Window _window = null;
		public static readonly DependencyProperty DisableSmartWindowProperty = DependencyProperty.Register("DisableSmartWindow", typeof(Boolean), typeof(K2ReferencesComboBox), new UIPropertyMetadata(false));
		public static readonly DependencyProperty ListFieldProperty = DependencyProperty.Register("ListField", typeof(ListType), typeof(K2ReferencesComboBox), new UIPropertyMetadata(ListType.Any));
		Button _contextBrowserButton = null;
		/// <summary>
		/// Used as the context window's owner through interop when ParentWindow is null.
		/// </summary>
		public static readonly DependencyProperty ParentWindowHandleProperty = DependencyProperty.Register("ParentWindowHandle", typeof(IntPtr), typeof(K2ReferencesComboBox), new UIPropertyMetadata(IntPtr.Zero));

		#endregion

		#region Constructor
		static K2ReferencesComboBox()
		{
			// Makes WPF look up the theme style keyed by this type instead of the ComboBox style.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(K2ReferencesComboBox), new FrameworkPropertyMetadata(typeof(K2ReferencesComboBox)));
		}

		public K2ReferencesComboBox()
			:base()
		{
			Loaded += new RoutedEventHandler(K2ComboBox_Loaded);
			// AllowDrop is a property inherited from UIElement, so its changes are observed
			// through a descriptor rather than a metadata callback. This keeps InfoMessage in step
			// with drop support.
			DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(AllowDropProperty, typeof(K2ReferencesComboBox));
			if (descriptor != null)
			{
				_allowDropEvent = new EventHandler(AllowDropEvent_Changed);
				descriptor.AddValueChanged(this, _allowDropEvent);
			}
		}
		#endregion

		#region Methods

		void AllowDropEvent_Changed(object sender, EventArgs e)
		{
			if (!this.OverrideInfoMessage)
				this.InfoMessage = GenerateInfoMessage();
		}

		private void K2ComboBox_Loaded(object sender, RoutedEventArgs e)
		{
			if (PART_DropDown != null && PART_K2TextBoxBase != null)
			{
				// Sizes the dropdown to the text box plus the toggle button, less 28, with a floor
				// of zero. For example, widths of 200 and 20 give 192.
				PART_DropDown.Width = Math.Max(0, (PART_K2TextBoxBase.ActualWidth + PART_ToggleButton.ActualWidth) - 28);
			}
			_hasLoaded = true;

			try
			{
				// Walks logical parents for at most 100 steps and stops at the first Window found.
				// Any exception during the walk leaves ParentWindow unchanged.
				FrameworkElement fe = this.Parent as FrameworkElement;
				int maxLookUps = 100;
				while (fe != null && maxLookUps > 0)
				{
					fe = fe.Parent as FrameworkElement;
					maxLookUps--;
					if (fe is System.Windows.Window)
					{
						break;
					}
				}

				if (fe is System.Windows.Window)
				{
					this.ParentWindow = fe as System.Windows.Window;
					// The text box receives the same window so the two controls share one owner.
					this.PART_K2TextBoxBase.ParentWindow = this.ParentWindow;
				}
			}
			catch
			{ 
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			#region Set PART_K2TextBoxBase
			// GetTemplateChild returns null when the part is missing, and the next line then
			// fails.
			PART_K2TextBoxBase = (K2TextBoxBase)GetTemplateChild("PART_K2TextBoxBase");
			// Context and window set before the template existed are pushed into the new text box
			// here.
			PART_K2TextBoxBase.Context = _context;
			PART_K2TextBoxBase.ParentWindow = _window;
			// A Clear() that came before the template runs before the pending field and selection
			// are applied, so whatever they insert is kept.
			if (_clearPending)
			{
				PART_K2TextBoxBase.Document.Blocks.Clear();
				_clearPending = false;
			}
			if (_pendingK2Field != null)
			{
				PART_K2TextBoxBase.K2Field = _pendingK2Field;
				_pendingK2Field = null;
			}
			#endregion

			#region Set Pending Selected Item

			// A pending index takes precedence over a pending item. An item that is not a
			// FieldPartRenderer becomes a one-part field from its ToString; for example, the
			// string "Yes" becomes a K2Field with a single ValueTypePart "Yes".
			if (_pendingSelectedIndex != -1 && Items.Count > 0)
			{
				object item = Items[_pendingSelectedIndex];
				if (item is FieldPartRenderer)
				{
					PART_K2TextBoxBase.K2Field = (item as FieldPartRenderer).K2Field;
				}
				else
				{
					K2FieldPart fieldPart = new ValueTypePart(item.ToString());
					PART_K2TextBoxBase.K2Field = new K2Field(fieldPart);
				}
			}
			else if (_pendingSelectedItem != null)
			{
				if (_pendingSelectedItem is FieldPartRenderer)
				{
					PART_K2TextBoxBase.K2Field = (_pendingSelectedItem as FieldPartRenderer).K2Field;
				}
				else
				{
					K2FieldPart fieldPart = new ValueTypePart(this._pendingSelectedItem.ToString());
					PART_K2TextBoxBase.K2Field = new K2Field(fieldPart);
				}

			}

			if (!_pendingExecuteWizard)
			{
				PART_K2TextBoxBase.ExecuteWizard = false;
			}

			#endregion

			// Built here because AllowDrop and the filters can be final only once the template is
			// applied.
			if (!OverrideInfoMessage)
				InfoMessage = GenerateInfoMessage();		//--- generate info message
			// These three handlers relay text box events to this control's events. Dispose unhooks
			// them.
			PART_K2TextBoxBase.TextChanged += new System.Windows.Controls.TextChangedEventHandler(PART_K2TextBoxBase_TextChanged);		//--- Add event handler for TextChanged
			PART_K2TextBoxBase.AddingFieldPart += new AddingPartHandler(PART_K2TextBoxBase_AddingFieldPart);
			PART_K2TextBoxBase.FieldPartAdded += new FieldPartAddedHandler(PART_K2TextBoxBase_FieldPartAdded);

			#region Set PART_DropDown Width
			// Looked up under the names "DropDown" and "ToggleButton" and cast directly, so the
			// template must give those elements these types.
			PART_DropDown = (Grid)GetTemplateChild("DropDown");
			PART_ToggleButton = (System.Windows.Controls.Primitives.ToggleButton)GetTemplateChild("ToggleButton");

			// Before Loaded, ActualWidth is still zero, so the Loaded handler sets the width
			// instead.
			if (_hasLoaded)
			{
				PART_DropDown.Width = PART_K2TextBoxBase.ActualWidth + PART_ToggleButton.ActualWidth;
			}
			#endregion

            // GetDefaultField adds a field only when the current field has no parts, so a pending
            // field applied above takes precedence over the default.
            if (_defaultType != null)
            {
                this.GetDefaultField();
            }

			#region Set Pending Execute Wizard
			// Applied last, so the pending value stands whatever the steps above did.
			PART_K2TextBoxBase.ExecuteWizard = _pendingExecuteWizard;
			#endregion
		}

		public event AddingPartHandler AddingFieldPart;
		/// <summary>
		/// With no subscriber every part is accepted. Otherwise the subscriber's answer decides,
		/// with this combo box as the sender. With several subscribers, the last one's result
		/// counts.
		/// </summary>
		private bool PART_K2TextBoxBase_AddingFieldPart(object sender, K2FieldPart part)
		{
			if (AddingFieldPart == null)
			{
				return true;
			}

			return AddingFieldPart.Invoke(this, part);
		}

		public event FieldPartAddedHandler FieldPartAdded;
		private void PART_K2TextBoxBase_FieldPartAdded(object sender, K2FieldPart part)
		{
			OnFieldPartAdded(part);
		}
		/// <summary>
		/// Override point for subclasses. The event is raised with this control, not the text box,
		/// as sender.
		/// </summary>
		protected virtual void OnFieldPartAdded(K2FieldPart part)
		{
			if (FieldPartAdded != null)
			{
				FieldPartAdded(this, part);
			}
		}

		//--- Overwrite ComboBox TextChanged Event -- Pass data from K2RitchTextBox down to this curent UserControl
		public event TextChangedEventHandler TextChanged;
		/// <summary>
		/// Clearing the selection while typing stops SelectedK2Field from reporting a stale item.
		/// With SelectedItem null and SelectedIndex -1, OnSelectionChanged changes nothing, so the
		/// typed text stays.
		/// </summary>
		public virtual void OnTextChanged(TextChangedEventArgs e)
		{
			if (AllowUserInput)
			{
				this.SelectedIndex = -1;
			}
			if (TextChanged != null)
			{
				TextChanged(this, e);
			}
		}

		//--- PART_K2TextBoxBase Event -- Pass data from K2RitchTextBox down to this curent UserControl
		void PART_K2TextBoxBase_TextChanged(object sender, TextChangedEventArgs e)
		{
			OnTextChanged(e);
		}

		//--- Overwrite ComboBox SelectedItemChanged Event -- Pass data from current UserControl down to K2RitchTextBox
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			// Before the template exists, the index is remembered for OnApplyTemplate. Afterwards
			// the selection is written straight into the text box.
			base.OnSelectionChanged(e);
			if (PART_K2TextBoxBase == null)
			{
				_pendingSelectedIndex = this.SelectedIndex;
				_pendingSelectedItem = this._pendingSelectedItem;
			}
			else
			{
				if (this.SelectedItem != null)
				{
					if (this.SelectedItem is FieldPartRenderer)
					{
						PART_K2TextBoxBase.K2Field = (this.SelectedItem as FieldPartRenderer).K2Field;
					}
					else
					{
						K2FieldPart fieldPart = new ValueTypePart(this.SelectedItem.ToString());
						PART_K2TextBoxBase.K2Field = new K2Field(fieldPart);
					}
				}
				else if (this.SelectedIndex != -1 && this.Items.Count > 0)
				{
					object item = this.Items[this.SelectedIndex];
					if (item is FieldPartRenderer)
					{
						PART_K2TextBoxBase.K2Field = (item as FieldPartRenderer).K2Field;
					}
					else
					{
						K2FieldPart fieldPart = new ValueTypePart(item.ToString());
						PART_K2TextBoxBase.K2Field = new K2Field(fieldPart);
					}
				}
			}
		}

		#region Plug In Tree View functions

		/// <summary>
		/// Created once and reused, since later closes only hide it. The owner is the WPF
		/// ParentWindow when there is one, and otherwise the raw ParentWindowHandle set through
		/// interop.
		/// </summary>
		void CreateContextWindow()
		{
			if (_contextWindow == null)
			{
				_contextWindow = new K2InputWindow();
				_contextWindow.OkCaption = "Add";
				_contextWindow.CancelCaption = "Close";
				_contextWindow.Width = 400;
				_contextWindow.Height = 500;
				_contextWindow.WindowStartupLocation = WindowStartupLocation.Manual;
				_contextWindow.Header = "Context Browser";
				_contextWindow.Content = null;
				if (ParentWindow != null && _contextWindow.Owner == null)
				{
					_contextWindow.Owner = ParentWindow;
				}
				else if (!this.ParentWindowHandle.Equals(IntPtr.Zero))
				{
					System.Windows.Interop.WindowInteropHelper wi = new System.Windows.Interop.WindowInteropHelper(_contextWindow);
					wi.Owner = this.ParentWindowHandle;
				}

				_contextWindow.Loaded += new RoutedEventHandler(_contextWindow_Loaded);
				_contextWindow.OkClick += new RoutedEventHandler(_contextWindow_OkClick);
				_contextWindow.CancelClick += new RoutedEventHandler(_contextWindow_CancelClick);
				_contextWindow.CloseClick += new RoutedEventHandler(_contextWindow_CloseClick);
				_contextWindow.VisibilityChanged += new EventHandler(_contextWindow_VisibilityChanged);
			}
		}

		/// <summary>
		/// Resolves a provider: the context itself when it is an IServiceProvider, otherwise the
		/// text box's FindServiceProvider. It then gets the browser service and replaces the old
		/// tree with a fresh one. _showWindow turns true only when a service is found, so without
		/// one the window stays hidden.
		/// </summary>
		void SetContextWindowContent()
		{
			IServiceProvider pProvider = null;
			IContextBrowserService service = null;
			//--------------------------------------------------------------------------------------
			// New Service Provider
			//--------------------------------------------------------------------------------------
			if (this._context is IServiceProvider)
			{
				pProvider = _context as IServiceProvider; ;
			}
			else if (this._context != null)
			{
				pProvider = this.PART_K2TextBoxBase.FindServiceProvider(_context);
			}

			if (pProvider != null)
			{
				service = pProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;

				if (service != null)
				{
					//Implement parent back reference
					service.Parent = this;
					if (service.Context != _context)
					{
						service.Context = _context;
					}

					if (_pluginTreeView != null)
					{
						// The old tree is unhooked, detached from the window and then disposed, so
						// the window never hosts a disposed element. Removing with a new delegate
						// works because delegates compare by target and method.
						_pluginTreeView.ItemDoubleClick -= new EventHandler<ContextBrowserEventArgs>(_pluginTreeView_ItemDoubleClick);
						if (ReferenceEquals(this._contextWindow.Content, _pluginTreeView))
						{
							this._contextWindow.Content = null;
						}
						_pluginTreeView.Dispose();
						_pluginTreeView = null;
					}

					//--- create a new context browser instance for each control
					_pluginTreeView = service.CreateContextBrowser(this.PluginContext, pProvider);
					_showWindow = true;
					// Reopening the browser restores the path the service remembers as selected.
					if (service.SelectedPath.Count > 0)
					{
						_pluginTreeView.SetSelectedPath(service.SelectedPath);
					}
				}
			}

			// Content is null after every close, so a fresh tree is hosted here. A tree that
			// already has a parent cannot be placed in a second one, so another instance is
			// created for that case.
			if (this._contextWindow.Content == null && _showWindow)
			{
				if (_pluginTreeView.Parent == null)
				{
					this._contextWindow.Content = _pluginTreeView as FrameworkElement;
				}
				else
				{
					if (service != null)
					{
						//--- create a new context browser instance for each control
						_pluginTreeView = service.CreateContextBrowser(this.PluginContext, pProvider);
						this._contextWindow.Content = _pluginTreeView as FrameworkElement;
					}
				}
			}

			if (_pluginTreeView != null)
			{
				_pluginTreeView.UseVisualStudioMenu = false;
				_pluginTreeView.ItemDoubleClick += new EventHandler<ContextBrowserEventArgs>(_pluginTreeView_ItemDoubleClick);
			}			
		}

		/// <summary>
		/// Drag data that is a Stream is deserialized, and the result is kept only if it is a
		/// K2FieldPart. A part that is itself a K2FieldPart is used directly. The text box's filter
		/// must allow the part. Any exception is swallowed and nothing is inserted.
		/// </summary>
		void _pluginTreeView_ItemDoubleClick(object sender, ContextBrowserEventArgs e)
		{
			if (_pluginTreeView != null)
			{
				try
				{
					if (e.Item != null)
					{
						K2FieldPart part = null;
						if (e.Item.DragData != null && e.Item.DragData is Stream)
						{
							using (SerializationInfoProvider provider = new SerializationInfoProvider())
							{
								object o = provider.Load(e.Item.DragData as Stream);
								if (o is K2FieldPart)
								{
									part = (K2FieldPart)o;
								}
							}
						}
						else if (e.Item.DragData != null && e.Item.DragData is K2FieldPart)
						{
							part = (K2FieldPart)e.Item.DragData;
						}

						if (part != null)
						{
							if (this.PART_K2TextBoxBase.IsFieldPartAllowed(part))
							{
								// The third InsertFieldPart argument is true only when
								// CanExecuteWizard holds and the part is IWizardConfigurable. A
								// ComplexTypeReferenceFieldPart passes its CanConfigureInstance
								// instead. For example, such a part with CanConfigureInstance
								// false passes false. Every branch closes the window before
								// inserting.
								if (CanExecuteWizard && part is SourceCode.Framework.IWizardConfigurable)
								{
									if (part is ComplexTypeReferenceFieldPart)
									{
										if (((ComplexTypeReferenceFieldPart)part).CanConfigureInstance)
										{
											this.CloseContextBrowserWindow();
											PART_K2TextBoxBase.InsertFieldPart(part, PART_K2TextBoxBase.CaretPosition, true);
										}
										else
										{
											this.CloseContextBrowserWindow();
											PART_K2TextBoxBase.InsertFieldPart(part, PART_K2TextBoxBase.CaretPosition, false);
										}
									}
									else
									{
										this.CloseContextBrowserWindow();
										PART_K2TextBoxBase.InsertFieldPart(part, PART_K2TextBoxBase.CaretPosition, true);
									}
								}
								else
								{
									this.CloseContextBrowserWindow();
									PART_K2TextBoxBase.InsertFieldPart(part, PART_K2TextBoxBase.CaretPosition, false);
								}
							}
						}
					}
				}
				catch
				{
				}
			}
		}

		private void _pluginTreeView_BeforeDoDragDrop(object sender, EventArgs e)
		{
			CloseContextBrowserWindow();
		}

		/// <summary>
		/// _showWindow is reset first, so the window opens only if this click produced a browser.
		/// </summary>
		private void ContextBrowserButton_Click(object sender, RoutedEventArgs e)
		{
			this._showWindow = false;

			this.CreateContextWindow();
			this.SetContextWindowContent();

			if (_showWindow)
			{
				System.Drawing.Rectangle primary = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

                //--- calculate up-right hand corner
                Point pos = (sender as Button).PointFromScreen(new Point(0, 0));
                pos.X = Math.Abs(pos.X);
                pos.Y = Math.Abs(pos.Y);

                // Keeps the window inside the primary working area with a 10-unit margin. For
                // example, with a width of 1920, a window of 400 and x at 1700, 1700+400 exceeds
                // 1920, so x becomes 1510.
                if (pos.X + this._contextWindow.Width > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width)
                {
                    pos.X = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this._contextWindow.Width - 10;
                }
                if (pos.Y + this._contextWindow.Height > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
                {
                    pos.Y = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - this._contextWindow.Height - 10;
                }

                this._contextWindow.Left = pos.X;
                this._contextWindow.Top = pos.Y;
                this._contextWindow.Visibility = Visibility.Visible;
			}
		}
		
		/// <summary>
		/// A Process is its own provider. Line and Activity use their Process, and Event uses its
		/// Activity's Process. Other K2Object types give null. A non-K2Object ExecutableItem
		/// recurses to its Parent, and the recursion ends at a null or non-ExecutableItem parent.
		/// </summary>
		IServiceProvider FindServiceProvider(object item)
		{
			IServiceProvider pProvider = null;

			if (item is K2Object)
			{
				if (item is Process)
				{
					pProvider = item as IServiceProvider;
				}
				else if (item is Line)
				{
					Process p = (item as Line).Process;
					if (p != null)
					{
						pProvider = p;
					}
				}
				else if (item is Activity)
				{
					Process p = (item as Activity).Process;
					if (p != null)
					{
						pProvider = p;
					}
				}
				else if (item is Event)
				{
					Activity parent = (item as Event).Activity;
					if (parent != null && parent.Process != null)
					{
						pProvider = parent.Process;
					}
				}
			}
			else
			{
				ExecutableItem exItem = item as ExecutableItem;
				if (exItem != null)
				{
					pProvider = FindServiceProvider(exItem.Parent);
				}
			}
			return pProvider;
		}

		void _contextWindow_CloseClick(object sender, RoutedEventArgs e)
		{
			// Clearing Content makes the next SetContextWindowContent host a new tree.
			this._contextWindow.Content = null;
			this._contextWindow.EnsureParentVisibilty();
		}

		void _contextWindow_CancelClick(object sender, RoutedEventArgs e)
		{
			this._contextWindow.Content = null;
			this._contextWindow.Visibility = Visibility.Hidden;
			this._contextWindow.EnsureParentVisibilty();
		}

		/// <summary>
		/// Uses the same conversion and insertion rules as the double-click handler, but takes the
		/// tree's selected item instead of the event item.
		/// </summary>
		void _contextWindow_OkClick(object sender, RoutedEventArgs e)
		{
			if (_pluginTreeView != null)
			{
				try
				{
					IContextBrowserItem item = _pluginTreeView.GetSelectedItem();
					if (item != null)
					{
						K2FieldPart part = null;
						if (item.DragData != null && item.DragData is Stream)
						{
							using (SerializationInfoProvider provider = new SerializationInfoProvider())
							{
								object o = provider.Load(item.DragData as Stream);
								if (o is K2FieldPart)
								{
									part = (K2FieldPart)o;
								}
							}
						}
						else if (item.DragData != null && item.DragData is K2FieldPart)
						{
							part = (K2FieldPart)item.DragData;
						}
						if (part != null)
						{
							if (this.PART_K2TextBoxBase.IsFieldPartAllowed(part))
							{
								if (CanExecuteWizard && part is SourceCode.Framework.IWizardConfigurable)
								{
									if (part is ComplexTypeReferenceFieldPart)
									{
										if (((ComplexTypeReferenceFieldPart)part).CanConfigureInstance)
										{
											this.CloseContextBrowserWindow();
											PART_K2TextBoxBase.InsertFieldPart(part, PART_K2TextBoxBase.CaretPosition, true);
										}
										else
										{
											this.CloseContextBrowserWindow();
											PART_K2TextBoxBase.InsertFieldPart(part, PART_K2TextBoxBase.CaretPosition, false);
										}
									}
									else
									{
										this.CloseContextBrowserWindow();
										PART_K2TextBoxBase.InsertFieldPart(part, PART_K2TextBoxBase.CaretPosition, true);
									}
								}
								else
								{
									this.CloseContextBrowserWindow();
									PART_K2TextBoxBase.InsertFieldPart(part, PART_K2TextBoxBase.CaretPosition, false);
								}  
							}
						}
					}
				}
				catch
				{
				}
			}
		}

		private void _contextWindow_VisibilityChanged(object sender, EventArgs e)
		{
			// Runs only after the window's Loaded handler took over the service handle. When
			// shown, the service points at this window. When hidden, it gets back the handle it
			// had before. The provider is looked up from _context on each change.
			if (this._windowHandleChanged)
			{
				if (sender is System.Windows.Window)
				{
					if (((System.Windows.Window)sender).Visibility == Visibility.Visible)
					{
						//--- set back new window handle
						IServiceProvider pProvider = this.PART_K2TextBoxBase.FindServiceProvider(this._context);
						if (pProvider != null)
						{
							IContextBrowserService service = pProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
							if (service != null)
							{
								service.WindowHandle = this._contextBrowserWindowHandle;
							}
						}
					}
					else
					{
						IServiceProvider pProvider = this.PART_K2TextBoxBase.FindServiceProvider(this._context);
						if (pProvider != null)
						{
							IContextBrowserService service = pProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
							if (service != null)
							{
								service.WindowHandle = this._oldWindowHandle;
							}
						}
					}
				}
			}

		}

		private void _contextWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// The flag is reset first, so without a context, provider or service the visibility
			// handler does nothing.
			this._windowHandleChanged = false;
			if (sender is System.Windows.Window)
			{
				System.Windows.Interop.WindowInteropHelper wi = new System.Windows.Interop.WindowInteropHelper((Window)sender);
				if (this._context != null)
				{
					IServiceProvider pProvider = this.PART_K2TextBoxBase.FindServiceProvider(this._context);
					
					if (pProvider != null)
					{
						IContextBrowserService service = pProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
						if (service != null)
						{
							//--- track down changes in window handles
							_oldWindowHandle = service.WindowHandle;
							this._windowHandleChanged = true;
							this._contextBrowserWindowHandle = wi.Handle;
							service.WindowHandle = wi.Handle;
						}
					}
				}
			}
		}

		#endregion
	
		#region Public Functions

		/// <summary>
		/// Items are wrapped in FieldPartRenderer, 17 high, so the selection handlers pass the
		/// field through unchanged instead of rebuilding it from ToString.
		/// </summary>
		public void AddField(K2Field field)
		{
			FieldPartRenderer rend = new FieldPartRenderer();
			rend.Height = 17;
			rend.K2Field = field;
			this.Items.Add(rend);
		}

		public void AddField(string value)
		{
			FieldPartRenderer rend = new FieldPartRenderer();
			rend.Height = 17;
			rend.K2Field = new K2Field(new ValueTypePart(value));
			this.Items.Add(rend);
		}

		/// <summary>
		/// A renderer item returns its own field instance, and any other item returns a new
		/// one-part field each call. An index outside Items throws from the collection.
		/// </summary>
		public K2Field GetField(int index)
		{
			if (this.Items[index] is FieldPartRenderer)
			{
				return (this.Items[index] as FieldPartRenderer).K2Field;
			}
			K2FieldPart part = new ValueTypePart(this.Items[index].ToString());
			return new K2Field(part);
		}

		public void Clear()
		{
			// Before the template, a flag is set and the pending field dropped, so OnApplyTemplate
			// starts from an empty document.
			if (PART_K2TextBoxBase != null)
			{
				PART_K2TextBoxBase.Document.Blocks.Clear();
			}
			else
			{
				_clearPending = true;
				_pendingK2Field = null;
			}
		}
		bool _clearPending = false;

		/// <summary>
		/// The text box's skip flags are raised around BuildK2Field and cleared afterwards. The
		/// index comes from IndexOf, which gives -1 for a part not present. Before the template
		/// this method returns 0.
		/// </summary>
		public int GetPartIndex(K2FieldPart part)
		{
			int index = 0;
			if (PART_K2TextBoxBase != null)
			{
				this.PART_K2TextBoxBase.SkipTextChanged = true;
				this.PART_K2TextBoxBase.SkipUpdate = true;
				this.PART_K2TextBoxBase.BuildK2Field();
				index = this.PART_K2TextBoxBase.InternalField.Parts.IndexOf(part);
				this.PART_K2TextBoxBase.SkipTextChanged = false;
				this.PART_K2TextBoxBase.SkipUpdate = false;
			}
			return index;
		}

		/// <summary>
		/// Asks the current environment for the default field of DefaultTypeToSelect, wraps it in
		/// an ArtifactLibraryFieldPart, and installs it only when the field has no parts yet. The
		/// new K2Field uses the text box's K2FieldParent.
		/// </summary>
		public void GetDefaultField()
		{
			if (_defaultType != null && this.EnvironmentLibrary != null)
			{
                // EnvironmentLibrary is null when no service provider is found from PluginContext,
                // and no default field is inserted then.
                var field = this.EnvironmentLibrary.CurrentEnvironment.GetDefaultField(this.DefaultTypeToSelect);
				if (field != null)
				{
					ArtifactLibraryFieldPart fieldPart = new ArtifactLibraryFieldPart(field);
					if (K2Field.Parts.Count == 0)
					{
						K2Field fld = new K2Field(PART_K2TextBoxBase.K2FieldParent);
						fld.Parts.Add(fieldPart);
						this.PART_K2TextBoxBase.K2Field = fld;
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when the window was never created. Clearing Content makes the next open
		/// build a fresh tree.
		/// </summary>
		public void CloseContextBrowserWindow()
		{
			if (this._contextWindow != null)
			{
				this._contextWindow.Content = null;
				this._contextWindow.Visibility = Visibility.Hidden;
			}
			if (this._contextWindow != null)
			{
				this._contextWindow.EnsureParentVisibilty();
			}
		}

		/// <summary>
		/// Starts with the input text when AllowUserInput is true. A FieldPartFilter that is an
		/// empty array, not null, stops there. With AllowDrop on, the "and" joiner is added when
		/// input is allowed, then the single-field or multiple-field text. For example, input
		/// false, drop true and single true give only the single-field text.
		/// </summary>
		string GenerateInfoMessage()
		{
			string info = string.Empty;
			if (this.AllowUserInput)
			{
				info += SourceCode.Workflow.WizardFramework.Resources.K2TextBox_Message_Text;
			}

			if (this.FieldPartFilter != null && this.FieldPartFilter.Length == 0)
			{
				return info;
			}

			if (this.AllowDrop == true)
			{
				if (this.SingleField)
				{
					if (this.AllowUserInput)
						info += SourceCode.Workflow.WizardFramework.Resources.K2TextBox_Message_And;
					info += SourceCode.Workflow.WizardFramework.Resources.K2TextBox_Message_SingleField;
				}
				else
				{
					if (this.AllowUserInput)
						info += SourceCode.Workflow.WizardFramework.Resources.K2TextBox_Message_And;
					info += SourceCode.Workflow.WizardFramework.Resources.K2TextBox_Message_MultipleField;
				}
			}
			else if (this.AllowUserInput == false)
			{
				info = "";
			}
			return info;
		}

		#endregion

		#region Public Properties
		/// <summary>
		/// Empty until the template exists; afterwards it reads the text box's built field.
		/// </summary>
		public string DesignTimeValue
		{
			get
			{
				if (this.PART_K2TextBoxBase != null)
				{
					return this.PART_K2TextBoxBase.InternalField.DesignTimeValue;
				}
				else
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Builds a new list on every get, so changing it leaves Items as they are. Items that are
		/// not renderers become one-part fields.
		/// </summary>
		public List<K2Field> FieldItems
		{
			get
			{
				List<K2Field> fields = new List<K2Field>();
				foreach (object item in this.Items)
				{
					if (item is FieldPartRenderer)
					{
						fields.Add((item as FieldPartRenderer).K2Field);
					}
					else
					{
						fields.Add(new K2Field(new ValueTypePart(item.ToString())));
					}
				}
				return fields;
			}
		}

		public K2Field SelectedK2Field
		{
			get
			{
				// If SelectedItem is null, there is no selected field.
				if (this.SelectedItem == null)
				{
					return null;
				}
				// A renderer's field is returned as the same instance, while other items yield a
				// new field on each call.
				if (this.SelectedItem is FieldPartRenderer)
				{
					return (this.SelectedItem as FieldPartRenderer).K2Field;
				}
				K2FieldPart part = new ValueTypePart(this.SelectedItem.ToString());
				return new K2Field(part);
			}
		}

		/// <summary>
		/// Before the template the getter returns the pending field, which may be null, and the
		/// setter only stores it.
		/// </summary>
		public K2Field K2Field
		{
			get
			{
				if (PART_K2TextBoxBase != null)
				{
					return PART_K2TextBoxBase.K2Field;
				}
				else
				{
					return _pendingK2Field;
				}
			}
			set
			{
				if (PART_K2TextBoxBase != null)
				{
					PART_K2TextBoxBase.K2Field = value;
				}
				else
				{
					_pendingK2Field = value;
				}
			}
		}

		/// <summary>
		/// If true, end user will be able to type in actual value; else end user should be able
		/// to drag and drop a model KCD values.
		/// </summary>
		public Boolean AllowUserInput
		{
			get { return (Boolean)GetValue(AllowUserInputProperty); }
			// SetValue runs first, so GenerateInfoMessage reads the new value.
			set
			{
				SetValue(AllowUserInputProperty, value);
				if (!this.OverrideInfoMessage)
				{
					this.InfoMessage = GenerateInfoMessage();
				}
			}
		}

		public Boolean HasFocus
		{
			get { return (Boolean)GetValue(HasFocusProperty); }
			set { SetValue(HasFocusProperty, value); }
		}

		public Boolean OverrideInfoMessage
		{
			get { return (Boolean)GetValue(OverrideInfoMessageProperty); }
			set { SetValue(OverrideInfoMessageProperty, value); }
		}

		/// <summary>
		/// Gets or sets the message displayed through tooltip in mouse over.
		/// </summary>
		public string InfoMessage
		{
			get { return (string)GetValue(InfoMessageProperty); }
			set { SetValue(InfoMessageProperty, value); }
		}

		/// <summary>
		/// Gets or sets the value indicates whether to require a field.
		/// </summary>
		public bool IsRequired
		{
			get { return (bool)GetValue(IsRequiredProperty); }
			set { SetValue(IsRequiredProperty, value); }
		}

		/// <summary>
		/// Get or sets the plugin context
		/// </summary>
		public Object PluginContext
		{
			// The text box receives the context only once the template exists. Before that,
			// OnApplyTemplate forwards it. The cached EnvironmentLibrary is not looked up again
			// when the context changes.
			get { return _context; }
			set
			{
				_context = value;
				if (PART_K2TextBoxBase != null)
				{
					PART_K2TextBoxBase.Context = _context;
				}
			}
		}

		/// <summary>
		/// If IsRequired is false, we would like to also collapse the 'required' image visual space.
		/// </summary>
		public bool CollapseRequiredVisualSpace
		{
			get { return (bool)GetValue(CollapseRequiredVisualSpaceProperty); }
			set { SetValue(CollapseRequiredVisualSpaceProperty, value); }
		}

		/// <summary>
		/// Set the value indicates there must be at least one field option.
		/// </summary>
		public bool IsEmpty
		{
			get { return (bool)GetValue(IsEmptyProperty); }
			set { SetValue(IsEmptyProperty, value); }
		}

		public System.Type DefaultTypeToSelect
		{
			get { return _defaultType; }
			set { _defaultType = value; }
		}

		/// <summary>
		/// Set whether to accept carriage return in TextBoxBase.
		/// </summary>
		public bool AcceptsReturn
		{
			get { return (bool)GetValue(AcceptsReturnProperty); }
			set { SetValue(AcceptsReturnProperty, value); }
		}

		/// <summary>
		/// Set whether there would be a tab in TextBoxBase when a tab keystroke is received.
		/// </summary>
		public bool AcceptsTab
		{
			get { return (bool)GetValue(AcceptsTabProperty); }
			set { SetValue(AcceptsTabProperty, value); }
		}

		/// <summary>
		/// Set whether to be readonly of the textboxbase.
		/// </summary>
		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		/// <summary>
		/// Set or get the data type filter.
		/// </summary>
		public SourceCode.Workflow.Authoring.DataTypes[] DataFieldTypeFilter
		{
			get { return (SourceCode.Workflow.Authoring.DataTypes[])GetValue(DataFieldTypeFilterProperty); }
			set { SetValue(DataFieldTypeFilterProperty, value); }
		}

		public bool EnableFormatting
		{
			get { return (bool)GetValue(EnableFormattingProperty); }
			set { SetValue(EnableFormattingProperty, value); }
		}

		/// <summary>
		/// Set or get the allowed field part filter. Setting this will not directly fire 'can execute wizard' check.
		/// </summary>
		public Type[] FieldPartFilter
		{
			get { return (Type[])GetValue(FieldPartFilterProperty); }
			set { SetValue(FieldPartFilterProperty, value); if (!OverrideInfoMessage) { InfoMessage = GenerateInfoMessage(); } }
		}

		/// <summary>
		/// Counts parts that are not ValueTypePart. For example, parts [ValueTypePart "Hi ", a
		/// reference part, ValueTypePart "!"] give 1. It reads K2Field, so before the template it
		/// counts the pending field.
		/// </summary>
		public int FieldPartCount
		{
			get
			{
				int partCount = 0;
				for (int i = 0; i < K2Field.Parts.Count; i++)
				{
					if (!(K2Field.Parts[i] is ValueTypePart))
					{
						partCount++;
					}
				}
				return partCount;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether there can only be a single k2field instance in the dropdown.
		/// </summary>
		public bool SingleField
		{
			get { return (bool)GetValue(SingleFieldProperty); }
			set { SetValue(SingleFieldProperty, value); if (!OverrideInfoMessage) { InfoMessage = GenerateInfoMessage(); } }
		}

		/// <summary>
		/// Stored only on this control and never passed to the text box. GetPartIndex sets the text
		/// box's own flags.
		/// </summary>
		public bool SkipUpdate
		{
			get { return _skipUpdate; }
			set { _skipUpdate = value; }
		}

		public bool SkipTextChanged
		{
			get { return _skipTextChanged; }
			set { _skipTextChanged = value; }
		}

		/// <summary>
		/// Filled by the Loaded walk and used as the context window's owner when that window is
		/// created.
		/// </summary>
		public System.Windows.Window ParentWindow
		{
			get { return _window; }
			set { _window = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to disable the attempt to find a parent window.
		///
		/// If this is enabled the caller should use ParentWindowHandle to give this control a window to 
		/// stick to
		/// </summary>
		public bool DisableSmartWindow
		{
			get { return (bool)GetValue(DisableSmartWindowProperty); }
			set { SetValue(DisableSmartWindowProperty, value); }
		}

		public ListType ListField
		{
			get { return (ListType)GetValue(ListFieldProperty); }
			set { SetValue(ListFieldProperty, value); }
		}

		public Button ContextBrowserButton
		{
			get { return _contextBrowserButton; }
			// The setter hooks Click to open the browser. Dispose unhooks the button held at that
			// time.
			set 
			{
				_contextBrowserButton = value;
				_contextBrowserButton.Click += new RoutedEventHandler(ContextBrowserButton_Click);
			}
		}

		/// <summary>
		/// Resolved lazily from PluginContext and cached once found. A provider without the
		/// service leaves it null.
		/// </summary>
		private SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager EnvironmentLibrary
		{
			get
			{
				if (_environmentLibrary == null)
				{
					// Uses this class's FindServiceProvider, which walks K2 objects, not the text
					// box's. The lookup repeats on each get until a manager is found.
					IServiceProvider service = this.FindServiceProvider(PluginContext);
					if (service != null)
					{
						IEnvironmentLibraryService lib = (IEnvironmentLibraryService)service.GetService(typeof(IEnvironmentLibraryService));
						if (lib != null)
						{
							_environmentLibrary = lib.EnvironmentSettingsManager;
						}
					}
				}
				return _environmentLibrary;
			}
		}

		public IntPtr ParentWindowHandle
		{
			get { return (IntPtr)GetValue(ParentWindowHandleProperty); }
			set { SetValue(ParentWindowHandleProperty, value); }
		}

		/// <summary>
		/// The setter stores a pending value before the template, while the getter always reads the
		/// text box.
		/// </summary>
		public bool CanExecuteWizard
		{
			get { return this.PART_K2TextBoxBase.ExecuteWizard; }
			set 
			{
				if (this.PART_K2TextBoxBase != null)
				{
					PART_K2TextBoxBase.ExecuteWizard = value; 
				}
				else
				{
					_pendingExecuteWizard = value;
				}
			}
		}

		public ReadOnlyCollection<K2FieldPart> FieldParts
		{
			get
			{
				return this.PART_K2TextBoxBase.FieldParts;
			}
		}

		#endregion

		#region IDisposable Members
		/// <summary>
		/// The finalizer path runs only the unconditional part of Dispose(bool), which clears the
		/// context, the pending field and the event lists.
		/// </summary>
		~K2ReferencesComboBox()
		{
			Dispose(false);
			_isDisposed = true;
		}

		/// <summary>
		/// The _isDisposed flag makes repeated calls do nothing. SuppressFinalize stops the
		/// finalizer from running cleanup a second time.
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

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Removing with a new delegate works because delegates compare by target and
				// method. The AllowDrop descriptor needs the stored instance.
				this.Loaded -= new RoutedEventHandler(K2ComboBox_Loaded);
				DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(AllowDropProperty, typeof(K2ReferencesComboBox));
				if (descriptor != null)
				{
					descriptor.RemoveValueChanged(this, _allowDropEvent);
				}
				if ((PART_K2TextBoxBase != null))
				{
					PART_K2TextBoxBase.TextChanged -= new TextChangedEventHandler(PART_K2TextBoxBase_TextChanged);
					PART_K2TextBoxBase.AddingFieldPart -= new AddingPartHandler(PART_K2TextBoxBase_AddingFieldPart);
					PART_K2TextBoxBase.FieldPartAdded -= new FieldPartAddedHandler(PART_K2TextBoxBase_FieldPartAdded);
				}
				if ((this._contextWindow != null))
				{
					this._contextWindow.OkClick -= new System.Windows.RoutedEventHandler(this._contextWindow_OkClick);
					this._contextWindow.CancelClick -= new System.Windows.RoutedEventHandler(this._contextWindow_CancelClick);
					this._contextWindow.CloseClick -= new System.Windows.RoutedEventHandler(this._contextWindow_CloseClick);
				}

				if (this._contextBrowserButton != null)
				{
					this._contextBrowserButton.Click -= new System.Windows.RoutedEventHandler(this.ContextBrowserButton_Click);
				}

				// The tree is disposed here, but the context window itself is only dereferenced,
				// not closed.
				if (this._pluginTreeView != null)
				{
					this._pluginTreeView.Dispose();
				}

				descriptor = null;
				this.Tag = null;
				this.ParentWindow = null;
				this.ParentWindowHandle = IntPtr.Zero;

				PART_DropDown = null;
				PART_K2TextBoxBase = null;
				PART_ToggleButton = null;

				this._contextBrowserButton = null;
				this._contextWindow = null;
				this._defaultType = null;
				this._environmentLibrary = null;
				this._pendingSelectedItem = null;
				this._pluginTreeView = null;
				this._window = null;
			}
			_context = null;
			_pendingK2Field = null;
			_allowDropEvent = null;

			this.TextChanged = null;
			this.AddingFieldPart = null;
			this.FieldPartAdded = null;
		}

		bool _isDisposed = false;
		public bool IsDisposed
		{
			get { return this._isDisposed; }
		}

		#endregion

		#endregion
	}
	#endregion
}
