/*
 * Wraps a rich-text editor (K2TextBoxBase) in a WPF ContentControl, copies this control's
 * dependency properties and fonts onto it, and re-raises its text, field-part and drag events with
 * this control as sender. It also converts the editor's FlowDocument to and from K2Field values.
 * The constructor builds the inner editor and registers value-changed callbacks, OnApplyTemplate
 * places the editor in the template's Border, and the Loaded handler finds the owning Window and
 * may insert a default field. Reading HTML walks blocks and inlines into the shared _html field as
 * tag strings and field parts; setting it strips the wrapper tags and rebuilds blocks with parsers
 * that hand a part index to one another. The context-browser button lazily creates a window filled
 * from an IContextBrowserService, which inserts the chosen part at the caret, and Dispose unhooks
 * the callbacks and handlers and drops the references.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Collections;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using System.Collections.Generic;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.WizardFramework.Interfaces;
using System.Windows.Documents;
using System.Windows.Input;
using System.Globalization;
using SourceCode.Framework;
using System.Text.RegularExpressions;
using System.Windows.Interop;

namespace SourceCode.Workflow.WizardFramework.Controls
{
	/// <summary>
	/// 
	/// </summary>
	[TemplatePart(Name = "PART_K2TextBoxBase", Type = typeof(ContentPresenter))]
	[TemplatePart(Name = "PART_ContextButton", Type = typeof(K2TextBoxBase))]
	public class K2TextBox : ContentControl, IDisposable
	{
		/// <summary>
		/// 
		/// </summary>
		/// <param name="field"></param>
		public delegate void K2FieldChangedHandler(K2Field field);

		#region Members

		/// <summary>
		/// Menu with a single "Reset" item, built in the constructor; clicking the item calls Reset
		/// on the inner editor, and _requiredRectangle_MouseLeftButtonUp opens the menu only while
		/// the inner editor reports IsModified.
		/// </summary>
		private ContextMenu _resetMenu;
		/// <summary>
		/// Border taken from the control template in OnApplyTemplate; the inner editor is assigned
		/// as its Child there, so the editor only becomes visible once a template has been applied.
		/// </summary>
		private Border PART_K2TextBoxBase;
		/// <summary>
		/// The inner editor that does the actual editing; created in the constructor before any
		/// template exists, so the property callbacks registered afterwards always have a target,
		/// and set to null in Dispose.
		/// </summary>
		private K2TextBoxBase _k2TextBoxBase;
		/// <summary>
		/// Filled lazily by the EnvironmentLibrary getter from the service provider and then
		/// reused; while it stays null, each read of that property repeats the lookup.
		/// </summary>
		private EnvironmentSettingsManager _environmentLibrary;
		/// <summary>
		/// Context-browser window, created once by CreateContextWindow on the first button click
		/// and afterwards hidden and shown rather than closed, so later clicks reuse the same
		/// instance.
		/// </summary>
		private K2InputWindow _contextWindow;
		private bool _loaded;
		/// <summary>
		/// Window handle the context browser service held before _contextWindow_Loaded replaced it;
		/// _contextWindow_VisibilityChanged puts it back whenever the context window is hidden.
		/// </summary>
		private IntPtr _oldWindowHandle;
		/// <summary>
		/// Native handle of the context window itself, captured in _contextWindow_Loaded and handed
		/// back to the service each time the window becomes visible again.
		/// </summary>
		private IntPtr _contextBrowserWindowHandle;
		/// <summary>
		/// Set true only when _contextWindow_Loaded found the service and swapped its handle; while
		/// false, visibility changes leave the service's handle alone.
		/// </summary>
		private bool _windowHandleChanged;
		/// <summary>
		/// Context browser produced by the service; SetContextWindowContent disposes the previous
		/// one and creates a new one on every button click.
		/// </summary>
		private IContextBrowser _pluginTreeView;
		/// <summary>
		/// Reset to false before each SetContextWindowContent call and set true only when a browser
		/// was created, which decides whether the button click shows the window.
		/// </summary>
		private bool _showWindow;

		#endregion

		#region Events

		/// <summary>
		/// The value-changed callbacks are kept in fields because RemoveValueChanged in Dispose
		/// needs the same delegate instances that AddValueChanged received in the constructor.
		/// </summary>
		private EventHandler _hasContentEvent;
		private EventHandler _acceptsReturnEvent;
		private EventHandler _acceptsTabEvent;
		private EventHandler _singleFieldEvent;
		private EventHandler _disableSmartWindowEvent;
		private EventHandler _allowUserInputEvent;
		private EventHandler _isReadOnlyEvent;
		private EventHandler _fontFamilyEvent;
		private EventHandler _fontWeightEvent;
		private EventHandler _fontStyleEvent;
		private EventHandler _fontStretchEvent;
		private EventHandler _fontSizeEvent;
		private EventHandler _listFieldEvent;
		private EventHandler _allowDropEvent;
		private EventHandler _parentWindowEvent;
		private EventHandler _parentWindowHandleEvent;
		private EventHandler _tabIndexEvent;
		/// <summary>
		/// 
		/// </summary>
		public event System.Windows.Controls.TextChangedEventHandler TextChanged;
		/// <summary>
		/// 
		/// </summary>
		public event AddingPartHandler AddingFieldPart;
		/// <summary>
		/// 
		/// </summary>
		public event FieldPartAddedHandler FieldPartAdded;
		/// <summary>
		/// 
		/// </summary>
		public event FieldPartsPastedHandler FieldPartsPasted;
		/// <summary>
		/// 
		/// </summary>
		public event K2FieldChangedHandler K2FieldChanged;
		/// <summary>
		/// 
		/// </summary>
		public event EventHandler<K2FieldPartEventArgs> PreparingFieldPart;
		/// <summary>
		/// 
		/// </summary>
		public event System.Windows.DragEventHandler DragEnter;
		/// <summary>
		/// 
		/// </summary>
		public event System.Windows.DragEventHandler DragOver;
		/// <summary>
		/// 
		/// </summary>
		public event System.Windows.DragEventHandler Drop;
		/// <summary>
		/// 
		/// </summary>
		public event System.Windows.DragEventHandler DragLeave;
		#endregion

		#region DependancyProperties

		/// <summary>
		/// 
		/// </summary>
		public static readonly DependencyProperty HasFocusProperty =
			DependencyProperty.Register("HasFocus", typeof(bool), typeof(K2TextBox), new UIPropertyMetadata(false));

		/// <summary>
		/// 
		/// </summary>
		public static readonly DependencyProperty OverrideInfoMessageProperty =
			DependencyProperty.Register("OverrideInfoMessage", typeof(bool), typeof(K2TextBoxBase), new UIPropertyMetadata(false));

		/// <summary>
		/// 
		/// </summary>
		public static readonly DependencyProperty K2FieldIsListProperty =
			DependencyProperty.Register("K2FieldIsList", typeof(bool), typeof(K2TextBoxBase), new UIPropertyMetadata(false));

		/// <summary>
		/// 
		/// </summary>
		public static readonly DependencyProperty InfoMessageProperty =
			DependencyProperty.Register("InfoMessage", typeof(string), typeof(K2TextBox), new UIPropertyMetadata(""));

		/// <summary>
		/// 
		/// </summary>
		public static readonly DependencyProperty IsRequiredProperty =
			DependencyProperty.Register("IsRequired", typeof(bool), typeof(K2TextBox), new UIPropertyMetadata(false));

		/// <summary>
		/// Plugin context set through PluginContext; used as the starting point for every
		/// service-provider lookup and handed to the context browser service.
		/// </summary>
		private object _context;

		/// <summary>
		/// 
		/// </summary>
		public static readonly DependencyProperty CollapseRequiredVisualSpaceProperty =
			DependencyProperty.Register("CollapseRequiredVisualSpace", typeof(bool), typeof(K2TextBox), new UIPropertyMetadata(false));

		/// <summary>
		/// Internal flag that mirrors the inner editor's emptiness; it starts true and is updated
		/// only in _k2TextBoxBase_EmptyChanged, unlike IsEmpty, which reads the editor live.
		/// </summary>
		internal static readonly DependencyProperty EmptyProperty =
			DependencyProperty.Register("Empty", typeof(bool), typeof(K2TextBox), new UIPropertyMetadata(true));

		/// <summary>
		/// Backing field of DefaultTypeToSelect; while it is non-null, GetDefaultField can run and
		/// the inner editor's context menu gains a "get default field" item.
		/// </summary>
		private Type _defaultType;
		private Button _contextBrowserButton;
		/// <summary>
		/// Output buffer shared by every GenHTML method; the HTML getter clears and refills this
		/// same object on each read, so a K2Field returned earlier is overwritten by the next read.
		/// </summary>
		private K2Field _html;

		/// <summary>
		/// 
		/// </summary>
		public static readonly DependencyProperty AcceptsReturnProperty =
			DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(K2TextBox), new UIPropertyMetadata(false));
		/// <summary>
		/// 
		/// </summary>
		public static readonly DependencyProperty AcceptsTabProperty =
			DependencyProperty.Register("AcceptsTab", typeof(bool), typeof(K2TextBox), new UIPropertyMetadata(false));
		/// <summary>
		/// 
		/// </summary>
		public static readonly DependencyProperty IsReadOnlyProperty =
			DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(K2TextBox), new UIPropertyMetadata(false));
		/// <summary>
		/// 
		/// </summary>
		public static readonly DependencyProperty AllowUserInputProperty =
			DependencyProperty.Register("AllowUserInput", typeof(bool), typeof(K2TextBox), new UIPropertyMetadata(true));
		/// <summary>
		/// 
		/// </summary>
		public static readonly DependencyProperty SingleFieldProperty =
			DependencyProperty.Register("SingleField", typeof(bool), typeof(K2TextBox), new UIPropertyMetadata(false));
		/// <summary>
		/// 
		/// </summary>
		public static readonly DependencyProperty ListFieldProperty =
			DependencyProperty.Register("ListField", typeof(ListType), typeof(K2TextBox), new UIPropertyMetadata(ListType.Any));
		/// <summary>
		/// Owner window found in the Loaded handler or set from outside; forwarded to the inner
		/// editor and used as the Owner of the context window.
		/// </summary>
		private Window _parentWindow;
		/// <summary>
		/// Native owner handle used by CreateContextWindow when no WPF ParentWindow is available;
		/// the setter forwards it to the inner editor.
		/// </summary>
		private IntPtr _parentWindowHandle;
		/// <summary>
		/// 
		/// </summary>
		public static readonly DependencyProperty DisableSmartWindowProperty =
			DependencyProperty.Register("DisableSmartWindow", typeof(bool), typeof(K2TextBox), new UIPropertyMetadata(false));

		#endregion

		/// <summary>
		/// 
		/// </summary>
		static K2TextBox()
		{
			// Points the default style key at K2TextBox, so the style registered for this type
			// supplies the template that has to contain the PART_K2TextBoxBase Border.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(K2TextBox), new FrameworkPropertyMetadata(typeof(K2TextBox)));
		}

		/// <summary>
		/// 
		/// </summary>
		public K2TextBox()
			: base()
		{
			_resetMenu = new ContextMenu();
			MenuItem resetItem = new MenuItem();
			resetItem.Header = "Reset";
			_resetMenu.Items.Add(resetItem);
			resetItem.Click += new RoutedEventHandler(resetItem_Click);
			
			// The inner editor is built before any descriptor is registered, because every
			// callback below writes straight into _k2TextBoxBase.
			InitializeK2TextBoxBase();
			_k2TextBoxBase.AllowDrop = true;
			_k2TextBoxBase.BorderBrush = Brushes.Transparent;
			this.Loaded += new RoutedEventHandler(K2TextBox_Loaded);
			
			// Each block below watches one dependency property of this control through
			// DependencyPropertyDescriptor.AddValueChanged and stores the handler in a field;
			// Dispose later removes every one of them in the same order.
			DependencyPropertyDescriptor hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(ContentControl.HasContentProperty, typeof(K2TextBox));
			if (hasContentPropertyDescriptor != null)
			{
				_hasContentEvent = ((d, e) =>
				{
					var goofy = HasFocus;
				});
				hasContentPropertyDescriptor.AddValueChanged(this, _hasContentEvent);
			}

			hasContentPropertyDescriptor = null;
			hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(AcceptsReturnProperty, typeof(K2TextBox));
			if (hasContentPropertyDescriptor != null)
			{
				// AcceptsReturn, AcceptsTab, DisableSmartWindow and ListField are copied
				// one-to-one onto the inner editor whenever they change here.
				_acceptsReturnEvent = ((d, e) =>
				{
					_k2TextBoxBase.AcceptsReturn = AcceptsReturn;
				});
				hasContentPropertyDescriptor.AddValueChanged(this, _acceptsReturnEvent);
			}

			hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(AcceptsTabProperty, typeof(K2TextBox));
			if (hasContentPropertyDescriptor != null)
			{
				_acceptsTabEvent = ((d, e) =>
				{
					_k2TextBoxBase.AcceptsTab = AcceptsTab;
				});
				hasContentPropertyDescriptor.AddValueChanged(this, _acceptsTabEvent);
			}

			hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(SingleFieldProperty, typeof(K2TextBox));
			if (hasContentPropertyDescriptor != null)
			{
				// SingleField changes also rebuild InfoMessage unless OverrideInfoMessage is set,
				// because GenerateInfoMessage picks its wording from SingleField.
				_singleFieldEvent = ((d, e) =>
				{
					_k2TextBoxBase.SingleField = SingleField;
					if (!OverrideInfoMessage)
						InfoMessage = GenerateInfoMessage();
				});
				hasContentPropertyDescriptor.AddValueChanged(this, _singleFieldEvent);
			}

			hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(DisableSmartWindowProperty, typeof(K2TextBox));
			if (hasContentPropertyDescriptor != null)
			{
				_disableSmartWindowEvent = ((d, e) =>
				{
					_k2TextBoxBase.DisableSmartWindow = DisableSmartWindow;
				});
				hasContentPropertyDescriptor.AddValueChanged(this, _disableSmartWindowEvent);
			}

			hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(AllowUserInputProperty, typeof(K2TextBox));
			if (hasContentPropertyDescriptor != null)
			{
				// AllowUserInput and IsReadOnly also feed GenerateInfoMessage, so the message is
				// rebuilt after the value is copied, unless OverrideInfoMessage is set.
				_allowUserInputEvent = ((d, e) =>
				{
					_k2TextBoxBase.AllowUserInput = AllowUserInput;
					if (!OverrideInfoMessage)
						InfoMessage = GenerateInfoMessage();
				});
				hasContentPropertyDescriptor.AddValueChanged(this, _allowUserInputEvent);
			}

			hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(IsReadOnlyProperty, typeof(K2TextBox));
			if (hasContentPropertyDescriptor != null)
			{
				_isReadOnlyEvent = ((d, e) =>
				{
					_k2TextBoxBase.IsReadOnly = IsReadOnly;
					if (!OverrideInfoMessage)
						InfoMessage = GenerateInfoMessage();
				});
				hasContentPropertyDescriptor.AddValueChanged(this, _isReadOnlyEvent);
			}

			// The five font properties (family, size, weight, style, stretch) are copied onto the
			// inner editor whenever they change on this control.
			hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(FontFamilyProperty, typeof(K2TextBox));
			if (hasContentPropertyDescriptor != null)
			{
				_fontFamilyEvent = ((d, e) =>
				{
					_k2TextBoxBase.FontFamily = this.FontFamily;
				});
				hasContentPropertyDescriptor.AddValueChanged(this, _fontFamilyEvent);
			}

			hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(FontSizeProperty, typeof(K2TextBox));
			if (hasContentPropertyDescriptor != null)
			{
				_fontSizeEvent = ((d, e) =>
				{
					_k2TextBoxBase.FontSize = this.FontSize;
				});
				hasContentPropertyDescriptor.AddValueChanged(this, _fontSizeEvent);
			}

			hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(FontWeightProperty, typeof(K2TextBox));
			if (hasContentPropertyDescriptor != null)
			{
				_fontWeightEvent = ((d, e) =>
				{
					_k2TextBoxBase.FontWeight = this.FontWeight;
				});
				hasContentPropertyDescriptor.AddValueChanged(this, _fontWeightEvent);
			}

			hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(FontStyleProperty, typeof(K2TextBox));
			if (hasContentPropertyDescriptor != null)
			{
				_fontStyleEvent = ((d, e) =>
				{
					_k2TextBoxBase.FontStyle = this.FontStyle;
				});
				hasContentPropertyDescriptor.AddValueChanged(this, _fontStyleEvent);
			}
		
			hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(FontStretchProperty, typeof(K2TextBox));
			if (hasContentPropertyDescriptor != null)
			{
				_fontStretchEvent = ((d, e) =>
				{
					_k2TextBoxBase.FontStretch = this.FontStretch;
				});
				hasContentPropertyDescriptor.AddValueChanged(this, _fontStretchEvent);
			}

			hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(ListFieldProperty, typeof(K2TextBox));
			if (hasContentPropertyDescriptor != null)
			{
				_listFieldEvent = ((d, e) =>
				{
					_k2TextBoxBase.ListField = ListField;
				});
				hasContentPropertyDescriptor.AddValueChanged(this, _listFieldEvent);
			}

			hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(AllowDropProperty, typeof(K2TextBox));
			if (hasContentPropertyDescriptor != null)
			{
				// The message is rebuilt before the editor's AllowDrop is set; the order makes no
				// difference, because GenerateInfoMessage reads this control's AllowDrop.
				_allowDropEvent = ((d, e) =>
				{
					if (!OverrideInfoMessage)
						InfoMessage = GenerateInfoMessage();
					_k2TextBoxBase.AllowDrop = AllowDrop;
				});
				hasContentPropertyDescriptor.AddValueChanged(this, _allowDropEvent);
			}

			hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(TabIndexProperty, typeof(K2TextBox));
			if (hasContentPropertyDescriptor != null)
			{
				// TabIndex uses a named method instead of a lambda, but the handler is still
				// stored in _tabIndexEvent so that Dispose can remove it.
				_tabIndexEvent += new EventHandler(OnTabIndexChanged);
				hasContentPropertyDescriptor.AddValueChanged(this, _tabIndexEvent);
			}
		}

		private void OnTabIndexChanged(object sender, EventArgs e)
		{
			_k2TextBoxBase.TabIndex = this.TabIndex;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
		{
			// Raised only while the inner editor's SkipTextChanged is false; ClearHTMLFormatting,
			// GetPartIndex and the HTML setter set that flag while they rebuild content, so
			// subscribers do not see those intermediate edits.
			if (!_k2TextBoxBase.SkipTextChanged)
			{
				if (TextChanged != null)
					TextChanged(this, e);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="part"></param>
		/// <returns></returns>
		protected virtual bool OnAddingFieldPart(K2FieldPart part)
		{
			// Returns the subscriber's verdict on whether the part may be added, or true when
			// nobody subscribed; with several subscribers, the multicast call returns the last
			// handler's result.
			if (AddingFieldPart != null)
				return AddingFieldPart(this, part);

			return true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="part"></param>
		protected virtual void OnFieldPartAdded(K2FieldPart part)
		{
			if (FieldPartAdded != null)
				FieldPartAdded(this, part);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parts"></param>
		/// <returns></returns>
		protected K2FieldPart[] OnFieldPartsPasted(K2FieldPart[] parts)
		{
			// A subscriber may return a replacement array of pasted parts; with no subscriber the
			// parts pass through unchanged.
			if (FieldPartsPasted != null)
				return FieldPartsPasted(this, parts);

			return parts;
		}

		/// <summary>
		/// Initialize K2TextboxBase with defualt settings
		/// </summary>
		private void InitializeK2TextBoxBase()
		{
			// Every handler attached here is detached in Dispose by creating a new delegate for
			// the same method, which matches because delegate equality compares target and method.
			_k2TextBoxBase = new K2TextBoxBase();
			_k2TextBoxBase.AcceptsReturn = false;
			_k2TextBoxBase.MouseRightButtonUp += new MouseButtonEventHandler(_k2TextBoxBase_MouseRightButtonUp);
			_k2TextBoxBase.TextChanged += new System.Windows.Controls.TextChangedEventHandler(_k2TextBoxBase_TextChanged);
			_k2TextBoxBase.EmptyChanged += new RoutedEventHandler(_k2TextBoxBase_EmptyChanged);
			_k2TextBoxBase.GotFocus += new RoutedEventHandler(_k2TextBoxBase_GotFocus);
			_k2TextBoxBase.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(_k2TextBoxBase_GotKeyboardFocus);
			_k2TextBoxBase.LostFocus += new RoutedEventHandler(_k2TextBoxBase_LostFocus);
			_k2TextBoxBase.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(_k2TextBoxBase_LostKeyboardFocus);
			_k2TextBoxBase.PreparingFieldPart += new EventHandler<K2FieldPartEventArgs>(_k2TextBoxBase_PreparingFieldPart);
			_k2TextBoxBase.AddingFieldPart += new AddingPartHandler(PART_K2TextBoxBase_AddingFieldPart);
			_k2TextBoxBase.FieldPartAdded += new FieldPartAddedHandler(PART_K2TextBoxBase_FieldPartAdded);
			_k2TextBoxBase.FieldPartsPasted += new FieldPartsPastedHandler(PART_K2TextBoxBase_FieldPartsPasted);
			_k2TextBoxBase.AddingContextMenuItems += new AddingContextMenuItemsHandler(_k2TextBoxBase_AddingContextMenuItems);
			// Preview drag events of the inner editor are re-raised as this control's DragEnter,
			// DragLeave, DragOver and Drop, with this control as sender.
			_k2TextBoxBase.PreviewDragEnter += new DragEventHandler(_k2TextBoxBase_DragEnter);
			_k2TextBoxBase.PreviewDragLeave += new DragEventHandler(_k2TextBoxBase_DragLeave);
			_k2TextBoxBase.PreviewDragOver += new DragEventHandler(_k2TextBoxBase_DragOver);
			_k2TextBoxBase.PreviewDrop += new DragEventHandler(_k2TextBoxBase_Drop);
			_k2TextBoxBase.IsModifiedChanged += new EventHandler(_k2TextBoxBase_IsModifiedChanged);
		}

		private void _k2TextBoxBase_PreparingFieldPart(object sender, K2FieldPartEventArgs e)
		{
			if (PreparingFieldPart != null)
				PreparingFieldPart(this, e);
		}

		private void _k2TextBoxBase_Drop(object sender, System.Windows.DragEventArgs e)
		{
			if (Drop != null)
				Drop(this, e);
		}

		private void _k2TextBoxBase_DragOver(object sender, System.Windows.DragEventArgs e)
		{
			if (DragOver != null)
				DragOver(this, e);
		}

		private void _k2TextBoxBase_DragLeave(object sender, System.Windows.DragEventArgs e)
		{
			if (DragLeave != null)
				DragLeave(this, e);
		}

		private void _k2TextBoxBase_DragEnter(object sender, System.Windows.DragEventArgs e)
		{
			if (DragEnter != null)
				DragEnter(this, e);
		}

		private void _k2TextBoxBase_SmartWindowOpening(SmartWindow window)
		{
			if (_contextWindow != null)
			{
				_contextWindow.Content = null;
				_contextWindow.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		private void _k2TextBoxBase_AddingContextMenuItems(object sender, MouseButtonEventArgs e, FieldPartVisual fpv)
		{
			// Before the menu is shown, ContextMenuItem_Click is detached from any item whose
			// header equals the default-field resource text; a separator and a fresh default-field
			// item are then appended whenever DefaultTypeToSelect is set.
			if (_k2TextBoxBase.ContextMenu.Items.Count > 0)
			{
				for (int i = 0; i < _k2TextBoxBase.ContextMenu.Items.Count; i++)
				{
					var item = _k2TextBoxBase.ContextMenu.Items[i] as MenuItem;
					if (item != null)
					{
						if (item.Header != null && item.Header.ToString().Equals(WizardFramework.Resources.MenuItem_GetDefaultField))
						{
							item.Click -= new RoutedEventHandler(ContextMenuItem_Click);
						}
					}
				}
			}

			if (DefaultTypeToSelect != null)
			{
				_k2TextBoxBase.ContextMenu.Items.Add(new K2Separator());
				MenuItem getDefaultFieldMenuItem = new MenuItem();
				getDefaultFieldMenuItem.Header = WizardFramework.Resources.MenuItem_GetDefaultField;
				getDefaultFieldMenuItem.Click += new RoutedEventHandler(ContextMenuItem_Click);
				_k2TextBoxBase.ContextMenu.Items.Add(getDefaultFieldMenuItem);
			}
		}

		private void ContextMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// The default field is fetched only in single-field mode while the box holds no field
			// parts, so it never lands beside content that is already there.
			if ((sender as MenuItem).Header.ToString() == WizardFramework.Resources.MenuItem_GetDefaultField)
			{
				if (SingleField && FieldPartCount < 1)
				{
					GetDefaultField();
				}
			}
		}

		private void _k2TextBoxBase_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{

		}

		/// <summary>
		/// 
		/// </summary>
		public void MoveCaretToEnd()
		{
			_k2TextBoxBase.MoveCaretToEnd();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		private string GenerateInfoMessage()
		{
			// Builds the hint from resource fragments. Read-only wins outright; otherwise: input
			// and drop allowed with SingleField false gives Text+And+MultipleField, and with
			// SingleField true gives Text+And+SingleField; drop alone gives just the field
			// wording; neither gives "".
			if (IsReadOnly)
				return "TextBox is Read Only";

			var allowedMessage = "";
			if (AllowUserInput)
			{
				allowedMessage += WizardFramework.Resources.K2TextBox_Message_Text;
			}

			// An empty but non-null FieldPartFilter returns after the text fragment, with no
			// wording about fields; a null filter carries on to the drop checks.
			if (FieldPartFilter != null && FieldPartFilter.Length == 0)
			{
				return allowedMessage;
			}

			if (AllowDrop)
			{
				if (SingleField)
				{
					if (AllowUserInput)
					{
						allowedMessage += WizardFramework.Resources.K2TextBox_Message_And;
					}
					allowedMessage += WizardFramework.Resources.K2TextBox_Message_SingleField;
				}
				else
				{
					if (AllowUserInput)
					{
						allowedMessage += WizardFramework.Resources.K2TextBox_Message_And;
					}
					allowedMessage += WizardFramework.Resources.K2TextBox_Message_MultipleField;
				}
			}
			else
			{
				if (!AllowUserInput)
				{
					allowedMessage = "";
				}
			}
			return allowedMessage;
		}

		#region Generate HTMK Text

		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		/// <param name="decorations"></param>
		/// <returns></returns>
		private string GenHTMLStyleAttribute(TextElement e, TextDecorationCollection decorations)
		{
			// Spans, runs and hyperlinks have no alignment of their own, so this overload writes
			// Left.
			return GenHTMLStyleAttribute(e, decorations, TextAlignment.Left);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		/// <param name="decorations"></param>
		/// <param name="alignment"></param>
		/// <returns></returns>
		private string GenHTMLStyleAttribute(TextElement e, TextDecorationCollection decorations, TextAlignment alignment)
		{
			// The single-quoted style attribute written here is exactly what
			// SetTextElementFromStyle reads back with its regexes, so the property names and
			// separators in this format must stay in step with those patterns.
			const string STYLE_ATTR = "style='font-family:{0};font-size:{1}pt;font-weight:{2};font-style:{3};font-stretch:{4};color:{5};text-align:{6};text-decoration:{7}'";

			string decorationStrings = "";

			// Decoration locations are joined with " | ", for example Underline plus Strikethrough
			// gives "Underline | Strikethrough"; a null or empty collection becomes "None", which
			// the reader skips.
			if (decorations != null)
			{
				foreach (TextDecoration decoration in decorations)
				{
					if (decorationStrings == "")
						decorationStrings = decorationStrings + decoration.Location.ToString();
					else
						decorationStrings = decorationStrings + " | " + decoration.Location.ToString();
				}
			}

			if (decorationStrings == String.Empty)
				decorationStrings = "None";

			// The foreground is cast to SolidColorBrush and written through
			// ColorTranslator.ToHtml, which gives "#RRGGBB" for a colour built with FromArgb, for
			// example (255,165,165,165) becomes "#A5A5A5".
			string styleString = String.Format(STYLE_ATTR, e.FontFamily.ToString(), e.FontSize.ToString(), e.FontWeight.ToString(),
				e.FontStyle.ToString(), e.FontStretch.ToString(), System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(((SolidColorBrush)e.Foreground).Color.A, ((SolidColorBrush)e.Foreground).Color.R,
				((SolidColorBrush)e.Foreground).Color.G, ((SolidColorBrush)e.Foreground).Color.B)), alignment.ToString(), decorationStrings);

			// Line height is read from the inner editor, not from the element being styled; when
			// it is set, it goes in before the closing quote, so "...text-decoration:None'"
			// becomes "...text-decoration:None;line-height:20'".
			double lineHeight = (double)TextBoxBase.GetValue(Block.LineHeightProperty);

			if (!Double.IsNaN(lineHeight))
			{
				styleString = styleString.Insert(styleString.Length - 1, ";line-height:" + lineHeight.ToString());
			}

			return styleString;
		}

		/// <summary>
		/// Generate Plain Text from the blocks in the document.
		/// </summary>
		/// <param name="blocks">Blocks to generate plain text from.</param>
		/// <param name="target">Store plain text in this K2Field</param>
		private void GenPlainTextFromBlocks(IEnumerable<Block> blocks, K2Field target)
		{
			// Owns the writer for the whole walk. The recursive overloads take it by ref and may
			// swap in a new one each time a field part flushes the text before it, so finally
			// disposes whichever writer is current and text after the last field part becomes the
			// final ValueTypePart.
			StringWriter tw = new StringWriter();
			try
			{
				GenPlainTextFromBlocks(blocks, target, ref tw, 0);
				string newText = tw.ToString();
				
				if (newText.Length > 0)
					target.Parts.Add(new ValueTypePart(newText));
			}
			finally
			{
				if (tw != null)
					tw.Dispose();
			}
		}

		/// <summary>
		/// Paragraphs and sections are prefixed with `indent` spaces and end with a newline;
		/// BlockUIContainer and Table blocks add nothing to the plain text.
		/// </summary>
		private void GenPlainTextFromBlocks(IEnumerable<Block> blocks, K2Field target, ref StringWriter tw, int indent)
		{
			foreach (Block block in blocks)
			{
				if (block is Paragraph)
				{
					tw.Write(new string(' ', indent));
					GenPlainTextFromInlines(((Paragraph)block).Inlines, target, ref tw, indent);
					tw.WriteLine();
				}
				else
					if (block is BlockUIContainer)
					{
					}
					else
						if (block is List)
						{
							List list = block as List;
							TextMarkerStyle style = list.MarkerStyle;
							// Circle, Disc, Box and Square lists use a fixed symbol; every other
							// marker style, Decimal and None included, is numbered from 1.
							int listOrder = -1;
							string listOrderString = null;

							switch (style)
							{
								case TextMarkerStyle.Circle:
									listOrderString = "○";
									break;
								case TextMarkerStyle.Disc:
									listOrderString = "●";
									break;
								case TextMarkerStyle.Box:
									listOrderString = "□";
									break;
								case TextMarkerStyle.Square:
									listOrderString = "■";
									break;
								default:
									listOrder = 1;
									break;
							}

							foreach (ListItem item in list.ListItems)
							{
								string curOrigListOrderStr;
								if (listOrderString == null)
									curOrigListOrderStr = listOrder.ToString(CultureInfo.CurrentUICulture) + ".";
								else
									curOrigListOrderStr = listOrderString;

								// Pads so that the marker ends one column before the indent; for
								// example, indent 8 with "1." gives offset 8-2-1 = 5 spaces, while
								// at indent 0 the offset is negative and no padding is written.
								// The item's own blocks then nest four columns deeper.
								int offset = indent - curOrigListOrderStr.Length - 1;
								if (offset > 0)
									tw.Write(new string(' ', offset));
								tw.Write(curOrigListOrderStr);
								tw.Write(" ");
								GenPlainTextFromBlocks(item.Blocks, target, ref tw, indent + 4);
								listOrder++;
							}
						}
						else
							if (block is Table)
							{
							}
							else
								if (block is Section)
								{
									tw.Write(new string(' ', indent));
									GenPlainTextFromBlocks(((Section)block).Blocks, target, ref tw, indent);
									tw.WriteLine();
								}
			}
		}

		/// <summary>
		/// Hyperlinks write their text followed by "&lt;uri&gt;", spans recurse, runs write their
		/// text, and line breaks start a new line indented to the current depth.
		/// </summary>
		private void GenPlainTextFromInlines(InlineCollection inlines, K2Field target, ref StringWriter tw, int indent)
		{
			foreach (Inline inline in inlines)
			{
				if (inline is Hyperlink)
				{
					Hyperlink hl = inline as Hyperlink;
					GenPlainTextFromInlines(hl.Inlines, target, ref tw, indent);
					tw.Write("<");
					tw.Write(hl.NavigateUri != null ? hl.NavigateUri.ToString() : "");
					tw.Write(">");
				}
				else
					if (inline is Span)
					{
						Span span = inline as Span;
						GenPlainTextFromInlines(span.Inlines, target, ref tw, indent);
					}
					else
						if (inline is Run)
						{
							tw.Write(((Run)inline).Text);
						}
						else
							if (inline is LineBreak)
							{
								tw.WriteLine();
								tw.Write(new string(' ', indent));
							}
							else
								if (inline is InlineUIContainer)
								{
									InlineUIContainer uiCon = inline as InlineUIContainer;
									// At a field part, the text gathered so far is flushed as a
									// ValueTypePart, the part itself is appended, and the writer
									// is replaced, so target.Parts alternates text and field parts
									// in document order: "Hi [Name]!" gives "Hi ", the part, then
									// "!" plus newline from the outer overload.
									if (uiCon.Child is FieldPartVisual)
									{
										if (((FieldPartVisual)uiCon.Child).K2FieldPart != null)
										{
											string currentValue = tw.ToString();
											if (currentValue.Length > 0)
												target.Parts.Add(new ValueTypePart(currentValue));
											
											target.Parts.Add(((FieldPartVisual)uiCon.Child).K2FieldPart);
											tw.Dispose();
											tw = new StringWriter();
										}
									}
								}
								else
								{
									//Unsupported Inline type
								}
			}
		}

		/// <summary>
		/// Appends an opening tag, the contents and a closing tag to _html for each block. Circle
		/// and Disc map to ul types of those names, Box and Square to type='square', Decimal to ol;
		/// other marker styles write no list tags but still emit li items. Tables write an empty
		/// table.
		/// </summary>
		private void GenHTMLFromBlocks(BlockCollection blocks)
		{
			foreach (Block block in blocks)
			{
				if (block is Paragraph)
				{
					Paragraph p = block as Paragraph;
					// A paragraph's style carries its own decorations and alignment, and its
					// inlines are generated as not wrapped in a span.
					_html.Parts.Add("<p " + GenHTMLStyleAttribute(p, p.TextDecorations, p.TextAlignment) + ">");
					GenHTMLFromInlines(p.Inlines, false);
					_html.Parts.Add("</p>");
				}
				else
					if (block is BlockUIContainer)
					{
					}
					else
						if (block is List)
						{
							List list = block as List;
							if (list.MarkerStyle == TextMarkerStyle.Circle)
								_html.Parts.Add("<ul type='circle'>");
							else
								if (list.MarkerStyle == TextMarkerStyle.Disc)
									_html.Parts.Add("<ul type='disc'>");
								else
									if ((list.MarkerStyle == TextMarkerStyle.Box) || (list.MarkerStyle == TextMarkerStyle.Square))
										_html.Parts.Add("<ul type='square'>");
									else
										if (list.MarkerStyle == TextMarkerStyle.Decimal)
											_html.Parts.Add("<ol>");

							foreach (ListItem item in list.ListItems)
							{
								_html.Parts.Add("<li>");
								GenHTMLFromBlocks(item.Blocks);
								_html.Parts.Add("</li>");
							}

							if ((list.MarkerStyle == TextMarkerStyle.Circle) ||
								(list.MarkerStyle == TextMarkerStyle.Disc) ||
								(list.MarkerStyle == TextMarkerStyle.Box) ||
								(list.MarkerStyle == TextMarkerStyle.Square))
								_html.Parts.Add("</ul>");
							else
								if (list.MarkerStyle == TextMarkerStyle.Decimal)
									_html.Parts.Add("</ol>");
						}
						else
							if (block is Table)
							{
								_html.Parts.Add("<table>");
								_html.Parts.Add("</table>");
							}
							else
								if (block is Section)
								{
									Section section = block as Section;
									_html.Parts.Add("<div " + GenHTMLStyleAttribute(section, null, section.TextAlignment));
									GenHTMLFromBlocks(section.Blocks);
									_html.Parts.Add("</div>");
								}
			}
		}

		/// <summary>
		/// Scratch state for one hyperlink: reset when GenHTMLFromInlines meets a Hyperlink, then
		/// filled by GenHyperLinkInlines.
		/// </summary>
		private string _hyperLinkRun = "";
		private string _hyperLinkStyle = "";

		/// <summary>
		/// Flattens a hyperlink's nested spans and runs into one text string; only the first run's
		/// formatting becomes the link's style.
		/// </summary>
		private void GenHyperLinkInlines(InlineCollection inlines)
		{
			foreach (Inline inline in inlines)
			{
				if (inline is Span)
				{
					GenHyperLinkInlines(((Span)inline).Inlines);
				}
				else
					if (inline is Run)
					{
						if (_hyperLinkStyle == "")
							_hyperLinkStyle = GenHTMLStyleAttribute(inline, ((Run)inline).TextDecorations);

						_hyperLinkRun = _hyperLinkRun + ((Run)inline).Text;
					}
			}
		}

		/// <summary>
		/// Writes one field part wrapped in a span whose style is taken from the nearest earlier
		/// run span, then optionally from the part's own FormattingOptions, and pushes the
		/// resulting font settings back onto the visual.
		/// </summary>
		private void GenFieldPartVisualInlines(FieldPartVisual fieldPart, bool isWrappedInSpanTags)
		{
			K2FieldPart part = fieldPart.K2FieldPart;
			K2FieldPart previousPart = _html.Parts[_html.Parts.Count - 1];
			Span sp = new Span();

			string lastRunStyle = string.Empty;

			// When wrapped, the last part added so far is removed and its text applied as style to
			// sp; no closing span is written below in this case, so the enclosing span's "</span>"
			// from GenHTMLFromInlines closes it.
			if (isWrappedInSpanTags)
			{
				_html.Parts.RemoveAt(_html.Parts.Count - 1);
				SetTextElementFromStyle(previousPart.Text, sp);
			}

			// Searches backwards for the latest run span (marked id='run') and reuses its style
			// without the marker, so a field part picks up the formatting of the text before it;
			// if none is found, the style stays empty and changes nothing.
			for (int i = _html.Parts.Count - 1; i >= 0; i--)
			{
				K2FieldPart fPart = _html.Parts[i];

				if (fPart.Text.Contains("<span") && fPart.Text.Contains(" id='run'"))
				{
					lastRunStyle = fPart.Text.Replace(" id='run'", string.Empty);
					break;
				}
			}

			SetTextElementFromStyle(lastRunStyle, sp);

			// The part's FormattingOptions are applied last, so they override the inherited run
			// style.
			if (!string.IsNullOrEmpty(part.FormattingOptions))
			{
				// For the serial-number part, when the inherited run has the 8pt grey styling that
				// GenHTMLFromInlines forces on the serial-number sentence (165 = 0xA5), the visual
				// is first given that size.
				if (part.DesignTimeValue.Equals("WorklistItemSerialNumber"))
				{
					if (lastRunStyle.Contains("font-size:8pt"))
					{
						if (lastRunStyle.Contains("color:#A5A5A5"))
						{
							// set part font size to run font size
							fieldPart.SetFontFormattingOption(FieldPartVisual.FontFormattingType.Size, sp.FontSize);
						}
					}
				}
				SetTextElementFromStyle(part.FormattingOptions, sp);
			}

			_html.Parts.Add("<span " + GenHTMLStyleAttribute(sp, sp.TextDecorations) + ">");
			// A FormsPage context part is written as "<a href='", the part, then "'>" plus the
			// click-to-open text and "</a>", so the part's value becomes the link target; the
			// parsers skip the bare "<a href='" part through their Equals check.
			if (part is WorkflowContextFieldPart)
			{
				if (((WorkflowContextFieldPart)part).WorkflowContextProperty.Equals(WorkflowContextProperty.FormsPage))
				{
					_html.Parts.Add("<a href='");
					_html.Parts.Add(part);
					_html.Parts.Add("'>" + WizardFramework.Resources.ClickToOpen + "</a>");
				}
				else
				{
					_html.Parts.Add(part);
				}
			}
			else
			{
				_html.Parts.Add(part);
			}

			// Only for unwrapped parts is the span closed here and the computed family, size,
			// weight, style and underline written back to the visual, so the visual shows what the
			// HTML carries.
			if (!isWrappedInSpanTags)
			{
				_html.Parts.Add("</span>");

				if (sp.FontFamily.FamilyNames.Count > 0)
					fieldPart.SetFontFormattingOption(FieldPartVisual.FontFormattingType.Family, sp.FontFamily.Source);
				fieldPart.SetFontFormattingOption(FieldPartVisual.FontFormattingType.Size, sp.FontSize);
				fieldPart.SetFontFormattingOption(FieldPartVisual.FontFormattingType.Bold, sp.FontWeight);
				fieldPart.SetFontFormattingOption(FieldPartVisual.FontFormattingType.Italic, sp.FontStyle);

				bool isUnderline = false;

				foreach (TextDecoration td in sp.TextDecorations)
				{
					if (td.Location.Equals(TextDecorationLocation.Underline))
					{
						isUnderline = true;
						break;
					}
				}

				fieldPart.SetFontFormattingOption(FieldPartVisual.FontFormattingType.Underline, isUnderline);
			}
		}

		/// <summary>
		/// Emits HTML parts for one inline collection; isWrappedInSpanTags tells
		/// GenFieldPartVisualInlines whether an enclosing span tag is already open.
		/// </summary>
		private void GenHTMLFromInlines(InlineCollection inlines, bool isWrappedInSpanTags)
		{
			foreach (Inline inline in inlines)
			{
				if (inline is Hyperlink)
				{
					Hyperlink hl = inline as Hyperlink;
					// The href uses NavigateUri.OriginalString (plain text uses ToString), and the
					// link is written as three parts: opening tag with the first run's style,
					// flattened text, and "</a>".
					string hyperlinkOpeningTag = "<a href='" + (hl.NavigateUri != null ? hl.NavigateUri.OriginalString : "") + "' ";
					_hyperLinkRun = "";
					_hyperLinkStyle = "";

					GenHyperLinkInlines(hl.Inlines);

					hyperlinkOpeningTag += _hyperLinkStyle + ">";

					_html.Parts.Add(hyperlinkOpeningTag);
					_html.Parts.Add(_hyperLinkRun);
					_html.Parts.Add("</a>");
				}
				else
					if (inline is Span)
					{
						Span sp = inline as Span;
						_html.Parts.Add("<span " + GenHTMLStyleAttribute(sp, sp.TextDecorations) + ">");
						GenHTMLFromInlines(sp.Inlines, true);
						_html.Parts.Add("</span>");
					}
					else
						if (inline is Run)
						{
							Run r = inline as Run;
							if (!string.IsNullOrEmpty(r.Text))
							{
								bool isDecorator = false;
								// replace CRLF with <br>
								string currentRunText = r.Text.Replace("\r\n", "<br>").Replace("\r\n", "<br/>").Replace("\n", "<br>").Replace("\n", "<br/>");
								// Looks back for the latest WorkflowContextFieldPart or end
								// DecoratorPart; only when an end decorator comes first is the run
								// treated as following a decorator.
								for (int i = _html.Parts.Count - 1; i >= 0; i--)
								{
									K2FieldPart part = _html.Parts[i];
									if (part is WorkflowContextFieldPart)
									{
										isDecorator = false;
										break;
									}
									else if (part is DecoratorPart)
									{
										if (((DecoratorPart)part).DecoratorPartOption.Equals(DecoratorPartOptions.EndDecorator))
										{
											isDecorator = true;
											break;
										}
									}
								}

								// After an end decorator, one of a doubled leading break is
								// dropped: "<br><br>Text" becomes "<br>Text" by skipping the first
								// four characters, and "<br/><br/>Text" loses five.
								if (isDecorator)
								{
									isDecorator = false;
									if (currentRunText.StartsWith("<br><br>"))
									{
										currentRunText = currentRunText.Substring(4, currentRunText.Length - 4);
									}
									if (currentRunText.StartsWith("<br/><br/>"))
									{
										currentRunText = currentRunText.Substring(5, currentRunText.Length - 5);
									}
								}

								// Runs containing the serial-number sentence are forced to 8pt and
								// RGB 165,165,165; this changes the Run in the document itself,
								// not just the output, and GenFieldPartVisualInlines later looks
								// for the same values.
								if (currentRunText.Contains("The serial number for this task, ") || currentRunText.Contains(", must be included in the thread in order for the server to process the action. You may also reply with 'Help' or 'Actions' to see further information and examples."))
								{
									r.FontSize = double.Parse("8");
									r.Foreground = new SolidColorBrush(Color.FromRgb(165, 165, 165));
								}

								
								// The id='run' marker tells text-run spans apart from container
								// spans for the parsers and the backward searches; each run always
								// takes three parts: tag, text, "</span>".
								_html.Parts.Add("<span " + GenHTMLStyleAttribute(r, r.TextDecorations) + " id='run'>");
								_html.Parts.Add(currentRunText);
								_html.Parts.Add("</span>");
							}
						}
						else
							if (inline is LineBreak)
							{
								_html.Parts.Add("<br/>");
							}
							else
								if (inline is InlineUIContainer)
								{
									InlineUIContainer uiCon = inline as InlineUIContainer;
									if (uiCon.Child is FieldPartVisual)
									{
										FieldPartVisual fieldPart = uiCon.Child as FieldPartVisual;
										if (fieldPart.K2FieldPart != null)
										{
											K2FieldPart part = fieldPart.K2FieldPart;
											if (part is DecoratorPart)
											{
												// Before an end decorator, and only once more than
												// two parts exist, the text part right after the
												// latest run tag loses one trailing break, for
												// example "Hi<br>" becomes "Hi"; every check reads
												// the original text, so only the matching suffix is
												// trimmed.
												if (((DecoratorPart)part).DecoratorPartOption.Equals(DecoratorPartOptions.EndDecorator))
												{
													if (_html.Parts.Count > 2)
													{
														int indexAfterRun = - 1;
														for (int i = _html.Parts.Count - 1; i >= 0; i--)
														{
															K2FieldPart fPart = _html.Parts[i];

															if (fPart.Text.Contains("<span") && fPart.Text.Contains(" id='run'"))
															{
																indexAfterRun = i + 1;
																break;
															}
														}
														if (indexAfterRun != -1)
														{
															K2FieldPart fPart = _html.Parts[indexAfterRun];
															if (fPart is ValueTypePart)
															{
																if (fPart.DesignTimeValue.EndsWith("<br>"))
																{
																	_html.Parts[indexAfterRun] = new ValueTypePart(fPart.DesignTimeValue.Substring(0, fPart.DesignTimeValue.Length - 4));
																}
																if (fPart.DesignTimeValue.EndsWith("<br/>"))
																{
																	_html.Parts[indexAfterRun] = new ValueTypePart(fPart.DesignTimeValue.Substring(0, fPart.DesignTimeValue.Length - 5));
																}
																if (fPart.DesignTimeValue.EndsWith("<br/> "))
																{
																	_html.Parts[indexAfterRun] = new ValueTypePart(fPart.DesignTimeValue.Substring(0, fPart.DesignTimeValue.Length - 6));
																}
															}
														}
													}
												}
											}
											GenFieldPartVisualInlines(fieldPart, isWrappedInSpanTags);
										}
									}
								}
								else
								{
									//Unsupported Inline element
								}
			}
		}
		#endregion

		#region Generate Blocks From HTML

		/// <summary>
		/// Top-level parser. Each helper returns the index of the last part it consumed, and the
		/// loop's increment steps past it; parts that start no known block, such as closing tags,
		/// are skipped.
		/// </summary>
		private void GenBlocksFromHTML(K2Field htmlField)
		{
			for (int i = 0; i < htmlField.Parts.Count; i++)
			{
				K2FieldPart currentPart = htmlField.Parts[i];
				// The top level matches tags with StartsWith, while the nested parsers use
				// Contains.
				if (currentPart.Text.StartsWith("<p"))
				{
					Paragraph p = new Paragraph();
					SetTextElementFromStyle(currentPart.Text, p);
					i = AddInlinesToParagraph(p, htmlField, i + 1);
					_k2TextBoxBase.Document.Blocks.Add(p);
				}
				else
					if (currentPart.Text.StartsWith("<ul"))
					{
						List list = new List();
						list.MarkerStyle = TextMarkerStyle.Disc;
						SetListMarkerStyle(currentPart.Text, list);
						SetTextElementFromStyle(currentPart.Text, list);
						i = AddBulletsToList(list, htmlField, i + 1);
						_k2TextBoxBase.Document.Blocks.Add(list);
						// AddBulletsToList returns the index of the closing list tag; stepping
						// back makes the loop revisit that tag, where it matches no branch.
						i--; // the for loop automatically increments i
					}
					else
						if (currentPart.Text.StartsWith("<ol"))
						{
							List list = new List();
							list.MarkerStyle = TextMarkerStyle.Decimal;
							SetTextElementFromStyle(currentPart.Text, list);
							i = AddBulletsToList(list, htmlField, i + 1);
							_k2TextBoxBase.Document.Blocks.Add(list);
							i--; // the for loop automatically increments i
						}
						else
							if (currentPart.Text.StartsWith("<div"))
							{
								Section section = new Section();
								SetTextElementFromStyle(currentPart.Text, section);
								i = AddBlocksToSection(section, htmlField, i + 1);
								_k2TextBoxBase.Document.Blocks.Add(section);
							}
			}
		}

		/// <summary>
		/// Consumes parts into the section until one containing "&lt;/div" and returns that index.
		/// The closing test uses the part read at the top of the iteration, so a closing tag
		/// consumed inside a nested call does not end this section; nested paragraphs get zero
		/// margins.
		/// </summary>
		private int AddBlocksToSection(Section section, K2Field htmlField, int index)
		{
			int i = index;
			for (; i < htmlField.Parts.Count; i++)
			{
				K2FieldPart currentPart = htmlField.Parts[i];
				if (currentPart.Text.Contains("<p"))
				{
					Paragraph p = new Paragraph();
					p.Margin = new Thickness(0);
					SetTextElementFromStyle(currentPart.Text, p);
					i = AddInlinesToParagraph(p, htmlField, i + 1);
					section.Blocks.Add(p);
				}
				else
					if (currentPart.Text.Contains("<ul"))
					{
						List list = new List();
						list.MarkerStyle = TextMarkerStyle.Disc;
						SetListMarkerStyle(currentPart.Text, list);
						SetTextElementFromStyle(currentPart.Text, list);
						i = AddBulletsToList(list, htmlField, i + 1);
						section.Blocks.Add(list);
					}
					else
						if (currentPart.Text.Contains("<ol"))
						{
							List list = new List();
							list.MarkerStyle = TextMarkerStyle.Decimal;
							SetTextElementFromStyle(currentPart.Text, list);
							i = AddBulletsToList(list, htmlField, i + 1);
							section.Blocks.Add(list);
						}
						else
							if (currentPart.Text.Contains("<div"))
							{
								Section newSection = new Section();
								SetTextElementFromStyle(currentPart.Text, newSection);
								i = AddBlocksToSection(newSection, htmlField, i + 1);
								section.Blocks.Add(newSection);
							}

				if (currentPart.Text.Contains("</div"))
					break;
			}

			return i;
		}

		/// <summary>
		/// Fills one list item until the next "&lt;li&gt;" or "&lt;/li&gt;" and returns that index;
		/// AddBulletsToList steps back so that the same tag either starts the next item or is
		/// passed over.
		/// </summary>
		private int AddBlocksToListItem(ListItem item, K2Field htmlField, int index)
		{
			int i = index;
			for (; i < htmlField.Parts.Count; i++)
			{
				K2FieldPart currentPart = htmlField.Parts[i];
				if (currentPart.Text.Contains("<p"))
				{
					Paragraph p = new Paragraph();
					p.Margin = new Thickness(0);
					SetTextElementFromStyle(currentPart.Text, p);
					i = AddInlinesToParagraph(p, htmlField, i + 1);
					item.Blocks.Add(p);
				}
				else
					if (currentPart.Text.Contains("<ul"))
					{
						List list = new List();
						// A nested ul starts as Circle, but SetListMarkerStyle then resets it to
						// Disc unless the tag names circle or square.
						list.MarkerStyle = TextMarkerStyle.Circle;
						SetListMarkerStyle(currentPart.Text, list);
						SetTextElementFromStyle(currentPart.Text, list);
						i = AddBulletsToList(list, htmlField, i + 1);
						item.Blocks.Add(list);
					}
					else
						if (currentPart.Text.Contains("<ol"))
						{
							List list = new List();
							list.MarkerStyle = TextMarkerStyle.Decimal;
							SetTextElementFromStyle(currentPart.Text, list);
							i = AddBulletsToList(list, htmlField, i + 1);
							item.Blocks.Add(list);
						}
						else
							if (currentPart.Text.Contains("<div"))
							{
								Section section = new Section();
								SetTextElementFromStyle(currentPart.Text, section);
								i = AddBlocksToSection(section, htmlField, i + 1);
								item.Blocks.Add(section);
							}

				if (currentPart.Text.Contains("<li>") || currentPart.Text.Contains("</li>"))
					break;
			}

			return i;
		}

		/// <summary>
		/// Reads type='...' from the tag, case-insensitively: "&lt;ul type='circle'&gt;" gives
		/// Circle, 'square' gives Square, and anything else, disc or no type at all, gives Disc.
		/// </summary>
		private void SetListMarkerStyle(string partText, List list)
		{
			list.MarkerStyle = TextMarkerStyle.Disc;
			if (partText.Contains("type"))
			{
				Match typeMatch = Regex.Match(partText, "type='(?<type>\\w+?)'");
				if (typeMatch.Groups["type"].Success)
				{
					switch (typeMatch.Groups["type"].Value.ToUpperInvariant())
					{
						case "CIRCLE":
							list.MarkerStyle = TextMarkerStyle.Circle;
							break;
						case "SQUARE":
							list.MarkerStyle = TextMarkerStyle.Square;
							break;
						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Adds a ListItem for each "&lt;li&gt;" until a part containing "&lt;/ul" or "&lt;/ol" and
		/// returns that index; the i-- lets the loop re-examine the tag at which the item parser
		/// stopped.
		/// </summary>
		private int AddBulletsToList(List list, K2Field htmlField, int index)
		{
			int i = index;

			for (; i < htmlField.Parts.Count; i++)
			{
				K2FieldPart currentPart = htmlField.Parts[i];
				if (currentPart.Text.Contains("<li>"))
				{
					ListItem item = new ListItem();
					i = AddBlocksToListItem(item, htmlField, i + 1);
					list.ListItems.Add(item);
					i--; // for loop incremented automatically
				}

				if (currentPart.Text.Contains("</ul") || currentPart.Text.Contains("</ol"))
					break;
			}

			return i;
		}

		/// <summary>
		/// Same scheme as AddInlinesToParagraph but inside a span, ending at a part containing
		/// "&lt;/span"; the closing test again uses the part read at the top of the iteration.
		/// </summary>
		private int AddInlinesToSpan(System.Windows.Documents.Span sp, K2Field htmlField, int index)
		{
			int i = index;
			for (; i < htmlField.Parts.Count; i++)
			{
				K2FieldPart currentPart = htmlField.Parts[i];
				if (!(currentPart is ValueTypePart))
				{
					// Any part that is not a ValueTypePart is a field part: it becomes a
					// FieldPartVisual holding a clone of the part, with the span's font settings.
					var uiCon = new System.Windows.Documents.InlineUIContainer(new FieldPartVisual() {Text = currentPart.Text, TextDecorations = sp.TextDecorations, FontWeight = sp.FontWeight,
					FontSize = sp.FontSize, FontStyle = sp.FontStyle, FontStretch = sp.FontStretch, FontFamily = sp.FontFamily, K2FieldPart = currentPart.Clone<K2FieldPart>()});
					sp.Inlines.Add(uiCon);
				}

				if (currentPart.Text.Contains("<span") && currentPart.Text.Contains(" id='run'"))
				{
					Run r = new Run();
					// The run text is the next part; the extra i++ skips it, and "<br>" and
					// "<br/>" turn back into CRLF.
					r.Text = htmlField.Parts[i + 1].Text.Replace("<br>", "\r\n").Replace("<br/>", "\r\n");
					SetTextElementFromStyle(currentPart.Text, r);
					sp.Inlines.Add(r);
					i++;
				}
				else
					if (currentPart.Text.Contains("<a") && !currentPart.Text.Equals("<a href='", StringComparison.OrdinalIgnoreCase))
					{
						Hyperlink hl = new Hyperlink();
						int hrefIndex = currentPart.Text.IndexOf("href='");
						int endHrefIndex = currentPart.Text.IndexOf("'", hrefIndex + 6);
						string url = ExtractString(currentPart.Text, hrefIndex + 6, endHrefIndex);

						if (!string.IsNullOrEmpty(url))
							hl.NavigateUri = new Uri(url);

						Run run = new Run();
						SetTextElementFromStyle(currentPart.Text, run);
						run.Text = htmlField.Parts[i + 1].Text;
						hl.Inlines.Add(run);
						SetTextElementFromStyle(currentPart.Text, hl);
						sp.Inlines.Add(hl);
						i++;
					}
					else
						if (currentPart.Text.Contains("<span"))
						{
							System.Windows.Documents.Span childSpan = new System.Windows.Documents.Span();
							SetTextElementFromStyle(currentPart.Text, childSpan);
							i = AddInlinesToSpan(childSpan, htmlField, i + 1);
							sp.Inlines.Add(childSpan);
						}

				if (currentPart.Text.Contains("</span"))
					break;
			}
			return i;
		}

		/// <summary>
		/// Fills a paragraph until a part containing "&lt;/p" and returns that index, so
		/// GenBlocksFromHTML continues after the paragraph's closing tag.
		/// </summary>
		private int AddInlinesToParagraph(Paragraph par, K2Field htmlField, int index)
		{
			int i = index;

			for (; i < htmlField.Parts.Count; i++)
			{
				K2FieldPart currentPart = htmlField.Parts[i];
				if (!(currentPart is ValueTypePart))
				{
					var uiCon = new System.Windows.Documents.InlineUIContainer(new FieldPartVisual() { Text = currentPart.Text, FontWeight = par.FontWeight, TextDecorations = par.TextDecorations, FontSize = par.FontSize,
					FontStyle = par.FontStyle, FontStretch = par.FontStretch, FontFamily = par.FontFamily, K2FieldPart = currentPart.Clone<K2FieldPart>()});
					par.Inlines.Add(uiCon);
				}

				if (currentPart.Text.Contains("<span") && currentPart.Text.Contains(" id='run'"))
				{
					Run r = new Run();
					r.Text = htmlField.Parts[i+1].Text.Replace("<br>", "\r\n").Replace("<br/>", "\r\n");
					SetTextElementFromStyle(currentPart.Text, r);
					par.Inlines.Add(r);
					i++; // already included this part above
				} 
				else if (currentPart.Text.Contains("<a") && !currentPart.Text.Equals("<a href='", StringComparison.OrdinalIgnoreCase))
				{
					Hyperlink hl = new Hyperlink();
					int hrefIndex = currentPart.Text.IndexOf("href='");
					int endHrefIndex = currentPart.Text.IndexOf("'", hrefIndex + 6);
					string url = ExtractString(currentPart.Text, hrefIndex + 6, endHrefIndex);
					if (!string.IsNullOrEmpty(url))
						hl.NavigateUri = new Uri(url);

					Run run = new Run();
					SetTextElementFromStyle(currentPart.Text, run);
					run.Text = htmlField.Parts[i + 1].Text;
					hl.Inlines.Add(run);
					SetTextElementFromStyle(currentPart.Text, hl);
					par.Inlines.Add(hl);
					i++;// already included this part above
				} 
				else if (currentPart.Text.Contains("<span"))
				{
					System.Windows.Documents.Span childSpan = new System.Windows.Documents.Span();
					SetTextElementFromStyle(currentPart.Text, childSpan);
					i = AddInlinesToSpan(childSpan, htmlField, i + 1);
					par.Inlines.Add(childSpan);
				}
				else if (currentPart.Text.Contains("<br>") || currentPart.Text.Contains("<br/>"))
				{
					LineBreak lb = new LineBreak();
					par.Inlines.Add(lb);
				}

				if (currentPart.Text.Contains("</p"))
					break;
			}

			return i;
		}

		private void AddInlineToElement(object obj, Inline inl)
		{
			if (obj is Paragraph)
			{
				(obj as Paragraph).Inlines.Add(inl);
			}
			else
				if (obj is System.Windows.Documents.Span)
				{
					(obj as System.Windows.Documents.Span).Inlines.Add(inl);
				}
		}

		/// <summary>
		/// Applies an HTML style string to a text element, one regex per property; a property is
		/// set only when its pattern yields a non-empty value, so missing entries leave the
		/// element's current or inherited value alone.
		/// </summary>
		private void SetTextElementFromStyle(string style, TextElement element)
		{
			if (style.Contains("font-family"))
			{
				// The value after "font-family:" is read up to the first character that is not a
				// letter, comma or space, so the ";" that follows in the generated attribute ends
				// it.
				Regex r = new Regex("font-family:[a-z,A-Z,\\ ]*");
				string font = r.Match(style).Value;
				font = font.Substring(font.LastIndexOf(":") + 1, font.Length - font.LastIndexOf(":") - 1);
				if (!string.IsNullOrEmpty(font))
				{
					element.FontFamily = new System.Windows.Media.FontFamily(font);
				}
			}
			// Also accepts a shorthand "font:" entry; "font-family:" never matches the "font:"
			// pattern, so generated styles are unaffected.
			if (style.Contains("font"))
			{
				Regex r = new Regex("font:[a-z,A-Z,\\ ]*");
				string font = r.Match(style).Value;
				font = font.Substring(font.LastIndexOf(":") + 1, font.Length - font.LastIndexOf(":") - 1);
				if (!string.IsNullOrEmpty(font))
				{
					element.FontFamily = new System.Windows.Media.FontFamily(font);
				}
			}
			if (style.Contains("font-size"))
			{
				Regex r = new Regex("font-size:[0-9,\\ ]*");
				string fontSize = r.Match(style).Value;
				fontSize = fontSize.Substring(fontSize.LastIndexOf(":") + 1, fontSize.Length - fontSize.LastIndexOf(":") - 1);
				if (!string.IsNullOrEmpty(fontSize))
				{
					element.FontSize = double.Parse(fontSize);
				}
			}
			// The general "size:" pattern also finds the size inside "font-size:12pt", giving
			// "size:12" and then 12.0.
			if (style.Contains("size"))
			{
				Regex r = new Regex("size:[0-9,\\ ]*");
				string fontSize = r.Match(style).Value;
				fontSize = fontSize.Substring(fontSize.LastIndexOf(":") + 1, fontSize.Length - fontSize.LastIndexOf(":") - 1);
				if (!string.IsNullOrEmpty(fontSize))
				{
					element.FontSize = double.Parse(fontSize);
				}
			}
			if (style.Contains("font-style"))
			{
				Regex r = new Regex("font-style:[a-z,A-Z]*");
				string fontStyle = r.Match(style).Value;
				fontStyle = fontStyle.Substring(fontStyle.LastIndexOf(":") + 1, fontStyle.Length - fontStyle.LastIndexOf(":") - 1);
				if (!string.IsNullOrEmpty(fontStyle))
				{
					if (fontStyle.ToLower() == "italic")
						element.FontStyle = FontStyles.Italic;
					else
						if (fontStyle.ToLower() == "normal")
							element.FontStyle = FontStyles.Normal;
						else
							if (fontStyle.ToLower() == "oblique")
								element.FontStyle = FontStyles.Oblique;
				}
			}
			// Bare "<i>", "<b>" and "<u>" tags are honoured too, so hand-written HTML with those
			// tags still gets italic, bold or underline.
			if (style.Contains("<i>"))
				element.FontStyle = FontStyles.Italic;

			if (style.Contains("font-weight"))
			{
				Regex r = new Regex("font-weight:[a-z,A-Z]*");
				string fontWeight = r.Match(style).Value;
				fontWeight = fontWeight.Substring(fontWeight.LastIndexOf(":") + 1, fontWeight.Length - fontWeight.LastIndexOf(":") - 1);

				if (!string.IsNullOrEmpty(fontWeight))
				{
					if (fontWeight.ToLower().Equals("bold"))
					{
						element.FontWeight = FontWeights.Bold;
					}
					else
					{
						element.FontWeight = FontWeights.Normal;
					}
				}
			}
			if (style.Contains("<b>"))
				element.FontWeight = FontWeights.Bold;

			if (style.Contains("color"))
			{
				// Colours of nine characters ("#AARRGGBB") read alpha first; any other length is
				// treated as "#RRGGBB" with alpha 255, so "#A5A5A5" gives (255,165,165,165). If
				// parsing throws, the foreground becomes black.
				Regex r = new Regex("color:\\#[A-Z,a-z,0-9]*");
				string color = r.Match(style).Value;
				color = color.Substring(color.LastIndexOf(":") + 1, color.Length - color.LastIndexOf(":") - 1);
				try
				{
					byte alpha, red, green, blue;
					if (color.Length == 9)
					{
						alpha = byte.Parse(color.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
						red = byte.Parse(color.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
						green = byte.Parse(color.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);
						blue = byte.Parse(color.Substring(7, 2), System.Globalization.NumberStyles.HexNumber);
					}
					else
					{
						//No transparency value, so fully opaque
						alpha = 255;
						red = byte.Parse(color.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
						green = byte.Parse(color.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
						blue = byte.Parse(color.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);
					}

					element.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(alpha, red, green, blue));
				}
				catch
				{
					element.Foreground = System.Windows.Media.Brushes.Black;
				}
			}

			if (style.Contains("font-stretch"))
			{
				Regex r = new Regex("font-stretch:[a-z,A-Z]*");
				var fontStretch = r.Match(style).Value;
				fontStretch = fontStretch.Substring(fontStretch.LastIndexOf(":") + 1, fontStretch.Length - fontStretch.LastIndexOf(":") - 1);
			}

			if (element is Block)
			{
				if (style.Contains("text-align"))
				{
					// Alignment applies only to blocks and is parsed case-sensitively with
					// Enum.Parse, matching the TextAlignment names GenHTMLStyleAttribute writes,
					// such as "Left".
					Regex r = new Regex("text-align:[a-z,A-Z]*");
					string alignment = r.Match(style).Value;
					alignment = alignment.Substring(alignment.LastIndexOf(":") + 1, alignment.Length - alignment.LastIndexOf(":") - 1);
					(element as Block).TextAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), alignment);
				}
			}

			if (element is Inline)
			{
				if (style.Contains("text-decoration"))
				{
					// Decorations apply only to inlines: the value is split on '|', "None" and
					// empty pieces are skipped, and the rest is parsed case-insensitively into a
					// fresh collection that replaces the element's decorations.
					Regex r = new Regex("text-decoration:[a-z,A-Z]*");
					string decoration = r.Match(style).Value;
					decoration = decoration.Substring(decoration.IndexOf(":") + 1, decoration.Length - decoration.IndexOf(":") - 1);
					TextDecorationCollection textDecorations = new TextDecorationCollection();
					foreach (string decorationLocation in decoration.Split(new char[] { '|' }))
					{
						TextDecoration textDecoration = new TextDecoration();
						if (!string.IsNullOrEmpty(decorationLocation))
						{
							if (decorationLocation != "None")
							{
								textDecoration.Location = (TextDecorationLocation)Enum.Parse(typeof(TextDecorationLocation), decorationLocation, true);
								textDecorations.Add(textDecoration);
							}
						}
					}
					(element as Inline).TextDecorations = textDecorations;
				}
			}

			// "<u>" adds an underline only if the element does not already have one.
			if (style.Contains("<u>"))
			{
				bool isUnderline = false;
				foreach (TextDecoration td in (element as Inline).TextDecorations)
				{
					if (td.Location.Equals(TextDecorationLocation.Underline))
					{
						isUnderline = true;
						break;
					}
				}

				if (!isUnderline)
				{
					TextDecoration textDecoration = new TextDecoration();
					textDecoration.Location = TextDecorationLocation.Underline;
					(element as Inline).TextDecorations.Add(textDecoration);
				}
			}
		}

		/// <summary>
		/// Copies the characters from index1 up to, but not including, index2; returns "" when
		/// index2 is not greater than index1, as when IndexOf found no closing quote and gave -1.
		/// </summary>
		private string ExtractString(string str, int index1, int index2)
		{
			string returnStr = "";
			for (int i = index1; i < index2; i++)
			{
				returnStr = returnStr + str[i].ToString();
			}
			return returnStr;
		}

		#endregion

		/// <summary>
		/// 
		/// </summary>
		public void Clear()
		{
			_k2TextBoxBase.Document.Blocks.Clear();
		}

		/// <summary>
		/// 
		/// </summary>
		public void SelectAll()
		{
			_k2TextBoxBase.SelectAll();
		}

		/// <summary>
		/// 
		/// </summary>
		public void GetDefaultField()
		{
			// Inserts the environment's default field for DefaultTypeToSelect only if a type is
			// set, the field exists and is empty, the environment is available, and a default
			// field is found; the inner editor's field is then replaced directly, so
			// K2FieldChanged is not raised.
			if (_defaultType != null && K2Field != null)
			{
				if (K2Field.Parts.Count == 0)
				{
					if (EnvironmentLibrary != null)
					{
						if (EnvironmentLibrary.CurrentEnvironment != null)
						{
							EnvironmentField field = EnvironmentLibrary.CurrentEnvironment.GetDefaultField(DefaultTypeToSelect);

							if (field != null)
							{
								ArtifactLibraryFieldPart part = new ArtifactLibraryFieldPart(field);
								if (K2Field.Parts.Count == 0)
								{
									K2Field k2Field = new K2Field(_k2TextBoxBase.K2FieldParent);
									k2Field.Parts.Add(part);
									_k2TextBoxBase.K2Field = k2Field;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void ClearFormatting()
		{
			// ClearAllProperties over the full document range strips local formatting from all
			// text while keeping the content.
			TextRange documentRange = new TextRange(_k2TextBoxBase.Document.ContentStart, _k2TextBoxBase.Document.ContentEnd);
			documentRange.ClearAllProperties();
		}

		/// <summary>
		/// 
		/// </summary>
		public void CloseContextBrowserWindow()
		{
			if (_contextWindow != null)
			{
				_contextWindow.EnsureParentVisibilty();
				_contextWindow.Content = null;
				_contextWindow.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="part"></param>
		/// <param name="position"></param>
		public void InsertFieldPart(K2FieldPart part, TextPointer position)
		{
			_k2TextBoxBase.InsertFieldPart(part, position);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="part"></param>
		/// <param name="position"></param>
		/// <param name="runWizard"></param>
		public void InsertFieldPart(K2FieldPart part, TextPointer position, bool runWizard)
		{
			_k2TextBoxBase.InsertFieldPart(part, position, runWizard);
		}

		/// <summary>
		/// 
		/// </summary>
		public void ClearHTMLFormatting()
		{
			// Suppresses change notifications and updates, copies the blocks into a list before
			// clearing the document (the flow walk needs them after the collection is emptied),
			// then rebuilds the content as plain text parts and resets both flags.
			_k2TextBoxBase.SkipTextChanged = true;
			_k2TextBoxBase.SkipUpdate = true;
			K2Field plainTextField = new K2Field();
			var blocks = new List<Block>(_k2TextBoxBase.Document.Blocks);
			_k2TextBoxBase.Document.Blocks.Clear();

			GenPlainTextFromBlocks(blocks, plainTextField);
			_k2TextBoxBase.K2Field = plainTextField;
			_k2TextBoxBase.SkipTextChanged = false;
			_k2TextBoxBase.SkipUpdate = false;
		}

		/// <summary>
		/// Gets the index of the specified <see cref="K2FieldPart"/> within the Internal K2Field of the K2TextBoxBase.
		/// <param name="part">the part to search for</param>
		/// </summary>
		/// <returns></returns>
		public int GetPartIndex(K2FieldPart part)
		{
			// Rebuilds the inner editor's InternalField with notifications suppressed so the index
			// reflects the current document; returns -1 when the part is not found.
			_k2TextBoxBase.SkipTextChanged = true;
			_k2TextBoxBase.SkipUpdate = true;

			_k2TextBoxBase.BuildK2Field();

			var index = _k2TextBoxBase.InternalField.Parts.IndexOf(part);
			_k2TextBoxBase.SkipTextChanged = false;
			_k2TextBoxBase.SkipUpdate = false;
			
			return index;
		}

		private string GetPlainText(Block block, string uniqueId)
		{
			var sb = new StringBuilder();
			if (block is List)
			{
				foreach (var item in (block as List).ListItems)
				{
					foreach (var subBlock in item.Blocks)
					{
						sb.Append(GetPlainText(subBlock, uniqueId));
						sb.Append("\r\n");
					}
				}
			}
			else if (block is Paragraph)
			{
				foreach (var inline in (block as Paragraph).Inlines)
				{
					sb.Append(GetPlainTextFromInline(inline, uniqueId));
				}
			}
			else if (block is Section)
			{
				foreach (var partBlock in (block as Section).Blocks)
				{
					sb.Append(GetPlainText(partBlock, uniqueId));
				}
			}
			return sb.ToString();
		}

		private string GetPlainTextFromInline(Inline inline, string uniqueId)
		{
			var sb = new StringBuilder();
			if (inline is InlineUIContainer)
			{
				sb.Append(uniqueId);
			}
			else if (inline is AnchoredBlock)
			{
				foreach (var block in (inline as AnchoredBlock).Blocks)
				{
					sb.Append(GetPlainText(block, uniqueId));
				}
			}
			else if (inline is LineBreak)
			{
				const string newLine = "\r\n";
				sb.Append(newLine);
			}
			else if (inline is Run)
			{
				sb.Append((inline as Run).Text);
			}
			else if (inline is Span)
			{
				foreach (var subInline in (inline as Span).Inlines)
				{
					sb.Append(GetPlainTextFromInline(subInline, uniqueId));
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// 
		/// </summary>
		protected void CheckIfEmpty()
		{
			// Pushes the inner editor's own emptiness check into IsEmpty.
			IsEmpty = TextBoxBase.CheckIfEmpty();
		}

		private void K2TextBox_Loaded(object sender, RoutedEventArgs e)
		{
			// Walks up logical parents to the first Window and hands it to this control and the
			// inner editor; any exception during the walk is swallowed, so a control without a
			// Window in its logical tree keeps whatever ParentWindow it had.
			_loaded = true;
			try
			{
				DependencyObject parent = LogicalTreeHelper.GetParent(this);
				while (parent != null && (parent as Window == null))
				{
					parent = LogicalTreeHelper.GetParent(parent);
					if (parent is Window)
						break;
				}
				if (parent != null)
					if (parent is Window)
					{
						ParentWindow = (Window)parent;
						_k2TextBoxBase.ParentWindow = ParentWindow;
					}
			}
			catch
			{
			}
			// A default field is attempted on load only when both the environment library and a
			// default type are available.
			if (EnvironmentLibrary != null)
			{
				if (_defaultType != null)
				{
					GetDefaultField();
				}
			}
			if (ParentWindow != null)
			{
				if (_k2TextBoxBase.ParentWindow == null)
					_k2TextBoxBase.ParentWindow = ParentWindow;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			// Keyboard focus that lands on this wrapper is moved to the inner editor, so tabbing
			// into the control reaches the text.
			_k2TextBoxBase.Focus();
		}

		#region Methods

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The template must contain a Border named PART_K2TextBoxBase; otherwise the as-cast
			// yields null and assigning Child throws.
			PART_K2TextBoxBase = GetTemplateChild("PART_K2TextBoxBase") as Border;
			PART_K2TextBoxBase.Child = _k2TextBoxBase;
		}

		#endregion

		#region Events Handlers

		#region Events Handlers Privates
		private void _k2TextBoxBase_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			OnTextChanged(e);
		}

		private void _k2TextBoxBase_EmptyChanged(object sender, RoutedEventArgs e)
		{
			// Copies the inner editor's emptiness into the Empty property and rebuilds the hint
			// unless OverrideInfoMessage is set.
			Empty = _k2TextBoxBase.IsEmpty;
			if (!OverrideInfoMessage)
				InfoMessage = GenerateInfoMessage();
		}

		private void _k2TextBoxBase_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// HasFocus is driven by both the logical and the keyboard focus events of the inner
			// editor.
			HasFocus = false;
		}

		private void _k2TextBoxBase_LostFocus(object sender, RoutedEventArgs e)
		{
			HasFocus = false;
		}

		private void _k2TextBoxBase_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			HasFocus = true;
		}

		private void _k2TextBoxBase_GotFocus(object sender, RoutedEventArgs e)
		{
			HasFocus = true;
		}

		private K2FieldPart[] PART_K2TextBoxBase_FieldPartsPasted(object sender, K2FieldPart[] parts)
		{
			return OnFieldPartsPasted(parts);
		}

		private bool PART_K2TextBoxBase_AddingFieldPart(object sender, K2FieldPart part)
		{
			return OnAddingFieldPart(part);
		}

		private void PART_K2TextBoxBase_FieldPartAdded(object sender, K2FieldPart part)
		{
			OnFieldPartAdded(part);
		}
		#endregion

		#region Event From FieldPartVisual
		private void K2TextBoxBase_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			OnTextChanged(e);
		}
		#endregion

		/// <summary>
		/// Only after _contextWindow_Loaded swapped the handle: showing the window points the
		/// service at the context window's handle again, and hiding it restores the handle the
		/// service had before.
		/// </summary>
		private void _contextWindow_VisibilityChanged(object sender, EventArgs e)
		{
			if (_windowHandleChanged)
			{
				if (sender is Window)
				{
					if (((Window)sender).Visibility == System.Windows.Visibility.Visible)
					{
						IServiceProvider serviceProvider = _k2TextBoxBase.FindServiceProvider(_context);
						if (serviceProvider != null)
						{
							IContextBrowserService contextBrowserService = serviceProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
							if (contextBrowserService != null)
							{
								contextBrowserService.WindowHandle = _contextBrowserWindowHandle;
							}
						}
					}
					else
					{
						IServiceProvider serviceProvider = _k2TextBoxBase.FindServiceProvider(_context);
						if (serviceProvider != null)
						{
							IContextBrowserService contextBrowserService = serviceProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
							if (contextBrowserService != null)
							{
								contextBrowserService.WindowHandle = _oldWindowHandle;
							}
						}
					}
				}
			}
		}

		private void _contextWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Records the service's current handle and replaces it with the context window's
			// native handle; _windowHandleChanged becomes true only when a service was found.
			_windowHandleChanged = false;
			if (sender is Window)
			{
				WindowInteropHelper helper = new WindowInteropHelper(sender as Window);
				if (_context != null)
				{
					IServiceProvider serviceProvider = _k2TextBoxBase.FindServiceProvider(_context);
					if (serviceProvider != null)
					{
						IContextBrowserService contextBrowserService = serviceProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
						if (contextBrowserService != null)
						{
							_oldWindowHandle = contextBrowserService.WindowHandle;
							_windowHandleChanged = true;
							_contextBrowserWindowHandle = helper.Handle;
							contextBrowserService.WindowHandle = helper.Handle;
						}
					}
				}
			}
		}

		/// <summary>
		/// Close clears the window's content and restores parent visibility without hiding the
		/// window, while Cancel below also hides it.
		/// </summary>
		private void _contextWindow_CloseClick(object sender, RoutedEventArgs e)
		{
			_contextWindow.Content = null;
			_contextWindow.EnsureParentVisibilty();
		}

		private void _contextWindow_CancelClick(object sender, RoutedEventArgs e)
		{
			_contextWindow.EnsureParentVisibilty();
			_contextWindow.Content = null;
			_contextWindow.Visibility = System.Windows.Visibility.Hidden;
		}

		/// <summary>
		/// DragData is either a stream deserialized with SerializationInfoProvider or a K2FieldPart
		/// instance; anything else, or a part the editor's filter rejects, is ignored, and
		/// exceptions are swallowed.
		/// </summary>
		private void _contextWindow_OkClick(object sender, RoutedEventArgs e)
		{
			if (_pluginTreeView != null)
			{
				try
				{
					IContextBrowserItem item = _pluginTreeView.GetSelectedItem();
					if (item != null)
					{
						K2FieldPart part = null;
						if (item.DragData != null)
						{
							if (item.DragData is Stream)
							{
								using (SerializationInfoProvider provider = new SerializationInfoProvider())
								{
									object obj = provider.Load(item.DragData as Stream);
									if (obj is K2FieldPart)
									{
										part = (K2FieldPart)obj;
									}
								}
							}
							else
							{
								if (item.DragData is K2FieldPart)
								{
									part = (K2FieldPart)item.DragData;
								}
							}
						}
						if (part != null && _k2TextBoxBase.IsFieldPartAllowed(part))
						{
							// The window is closed before every insertion. The wizard runs only
							// when CanExecuteWizard is set and the part is IWizardConfigurable,
							// and for a ComplexTypeReferenceFieldPart also only when
							// CanConfigureInstance is true.
							if (CanExecuteWizard)
							{
								if(part is SourceCode.Framework.IWizardConfigurable)
								{
									if (part is ComplexTypeReferenceFieldPart)
									{
										if (((ComplexTypeReferenceFieldPart)part).CanConfigureInstance)
										{
											CloseContextBrowserWindow();
											_k2TextBoxBase.InsertFieldPart(part, _k2TextBoxBase.CaretPosition, true);
										}
										else
										{
											CloseContextBrowserWindow();
											// do not run wizard - wizard does not provide anything
											_k2TextBoxBase.InsertFieldPart(part, _k2TextBoxBase.CaretPosition, false);
										}
									}
									else
									{
										CloseContextBrowserWindow();
										_k2TextBoxBase.InsertFieldPart(part, _k2TextBoxBase.CaretPosition, true);
									}
								}
								else
								{
									CloseContextBrowserWindow();
									_k2TextBoxBase.InsertFieldPart(part, _k2TextBoxBase.CaretPosition, false);
								}
							}
							else
							{
								CloseContextBrowserWindow();
								_k2TextBoxBase.InsertFieldPart(part, _k2TextBoxBase.CaretPosition, false);
							}
						}
					}
				}
				catch
				{

				}
			}
		}

		private void SetContextWindowContent()
		{
			IServiceProvider serviceProvider = null;
			IContextBrowserService contextBrowserService = null;
			// Uses the context directly when it is itself a service provider; otherwise the inner
			// editor searches from it, and a null context yields no provider.
			if (_context is IServiceProvider)
				serviceProvider = _context as IServiceProvider;
			else
				if (_context != null)
					serviceProvider = _k2TextBoxBase.FindServiceProvider(_context);
			
			if (serviceProvider != null)
			{
				contextBrowserService = serviceProvider.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
				if (contextBrowserService != null)
				{
					// The service is given this control as parent and the current context; the
					// previous browser is detached, removed from the window and disposed before a
					// new one is created with the last selected path restored.
					contextBrowserService.Parent = this;
					if (contextBrowserService.Context != _context)
						contextBrowserService.Context = _context;

					if (_pluginTreeView != null)
					{
						_pluginTreeView.ItemDoubleClick -= new EventHandler<ContextBrowserEventArgs>(_pluginTreeView_ItemDoubleClick);
						if (ReferenceEquals(_contextWindow.Content, _pluginTreeView))
							_contextWindow.Content = null;
						_pluginTreeView.Dispose();
						_pluginTreeView = null;
					}
					_pluginTreeView = contextBrowserService.CreateContextBrowser(PluginContext, serviceProvider);

					_showWindow = true;
					if (contextBrowserService.SelectedPath.Count > 0)
					{
						_pluginTreeView.SetSelectedPath(contextBrowserService.SelectedPath);
					}
				}
			}

			// Content is set only when a browser was created; if the browser already has a visual
			// parent, a second one is created for the window.
			if (_contextWindow.Content == null && _showWindow)
			{
				if (_pluginTreeView.Parent == null)
					_contextWindow.Content = _pluginTreeView as FrameworkElement;
				else
				{
					if (contextBrowserService != null)
					{
						_pluginTreeView = contextBrowserService.CreateContextBrowser(PluginContext, serviceProvider);
						_contextWindow.Content = _pluginTreeView as FrameworkElement;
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
		/// Double-clicking an item follows the same rules as the Add button: deserialize or cast,
		/// check the filter, close the window, then insert at the caret with or without the wizard.
		/// </summary>
		private void _pluginTreeView_ItemDoubleClick(object sender, ContextBrowserEventArgs e)
		{
			if (_pluginTreeView != null)
			{
				try
				{
					if (e.Item != null)
					{
						K2FieldPart part = null;
						if (e.Item.DragData != null)
						{
							if (e.Item.DragData is Stream)
							{
								using (SerializationInfoProvider provider = new SerializationInfoProvider())
								{
									object obj = provider.Load(e.Item.DragData as Stream);
									if (obj is K2FieldPart)
									{
										part = (K2FieldPart)obj;
									}
								}
							}
							else
							{
								if (e.Item.DragData is K2FieldPart)
								{
									part = (K2FieldPart)e.Item.DragData;
								}
							}
						}
						if (part != null && _k2TextBoxBase.IsFieldPartAllowed(part))
						{
							if (CanExecuteWizard)
							{
								if (part is SourceCode.Framework.IWizardConfigurable)
								{
									if (part is ComplexTypeReferenceFieldPart)
									{
										if (((ComplexTypeReferenceFieldPart)part).CanConfigureInstance)
										{
											CloseContextBrowserWindow();
											_k2TextBoxBase.InsertFieldPart(part, _k2TextBoxBase.CaretPosition, true);
										}
										else
										{
											CloseContextBrowserWindow();
											//do not run wizards - wizard does not provide anything
											_k2TextBoxBase.InsertFieldPart(part, _k2TextBoxBase.CaretPosition, false);
										}
									}
									else
									{
										CloseContextBrowserWindow();
										_k2TextBoxBase.InsertFieldPart(part, _k2TextBoxBase.CaretPosition, true);
									}
								}
								else
								{
									CloseContextBrowserWindow();
									_k2TextBoxBase.InsertFieldPart(part, _k2TextBoxBase.CaretPosition, false);
								}
							}
							else
							{
								CloseContextBrowserWindow();
								_k2TextBoxBase.InsertFieldPart(part, _k2TextBoxBase.CaretPosition, false);
							}
						}
					}
				}
				catch
				{

				}
			}
		}

		private void _pluginTreeView_BeforeDoDragDrop(object sender, System.EventArgs e)
		{
			CloseContextBrowserWindow();
		}

		/// <summary>
		/// Built once: 400 by 500 with manual placement, owned by ParentWindow when there is one,
		/// otherwise by the native ParentWindowHandle through WindowInteropHelper, with the handle
		/// also given to the window itself.
		/// </summary>
		private void CreateContextWindow()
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
					_contextWindow.Owner = ParentWindow;
				else
					if (!ParentWindowHandle.Equals(IntPtr.Zero))
					{
						WindowInteropHelper helper = new WindowInteropHelper(_contextWindow);
						helper.Owner = ParentWindowHandle;

						//for plugin
						_contextWindow.WindowHandle = ParentWindowHandle;
					}
				_contextWindow.Loaded += new RoutedEventHandler(_contextWindow_Loaded);
				_contextWindow.OkClick += new RoutedEventHandler(_contextWindow_OkClick);
				_contextWindow.CancelClick += new RoutedEventHandler(_contextWindow_CancelClick);
				_contextWindow.CloseClick += new RoutedEventHandler(_contextWindow_CloseClick);
				_contextWindow.VisibilityChanged += new EventHandler(_contextWindow_VisibilityChanged);
			}
		}

		private void ContextBrowserButton_Click(object sender, RoutedEventArgs e)
		{
			_showWindow = false;
			CreateContextWindow();
			SetContextWindowContent();
			if (_showWindow)
			{
				// PointFromScreen of the screen origin gives the negated screen position of the
				// button; the absolute values recover it. The window is then clamped into the
				// primary working area: width 1920 with X 1700 gives 1700+400 > 1920, so X =
				// 1920-400-10 = 1510.
				Point location = (sender as Button).PointFromScreen(new Point(0, 0));
				location.X = Math.Abs(location.X);
				location.Y = Math.Abs(location.Y);
				if (location.X + _contextWindow.Width > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width)
				{
					location.X = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - _contextWindow.Width - 10;
				}
				if (location.Y + _contextWindow.Height > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
				{
					location.Y = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - _contextWindow.Height - 10;
				}
				_contextWindow.Left = location.X;
				_contextWindow.Top = location.Y;
				_contextWindow.Visibility = Visibility.Visible;
			}
		}

		private void ObjectBrowserTreeView_ItemSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			IContextBrowserItem item = null;
			try
			{
				item = _pluginTreeView.GetSelectedItem();
			}
			catch
			{

			}
			if (item != null)
			{
				if (item.DragData != null && item.DragData is System.IO.Stream)
				{
					using (SerializationInfoProvider provider = new SerializationInfoProvider())
					{
						object obj = provider.Load(item.DragData as System.IO.Stream);
						if (obj is K2FieldPart)
						{
							if (_k2TextBoxBase.IsFieldPartAllowed(obj as K2FieldPart))
							{
								_contextWindow.OkEnabled = true;
								return;
							}
							else
								_contextWindow.OkEnabled = false;
						}
					}
				}
				else
				{
					_contextWindow.OkEnabled = false;
				}
			}
		}

		private void _pluginTreeView_ObjectBrowserTreeDoubleClick(object sender, MouseButtonEventArgs e)
		{

		}

		private void OnParentWindowChanged(object sender, EventArgs e)
		{
			_k2TextBoxBase.ParentWindow = ParentWindow;
		}

		private void OnParentWindowHandleChanged(object sender, EventArgs e)
		{
			_k2TextBoxBase.ParentWindowHandle = ParentWindowHandle;
		}
		private void _requiredRectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_k2TextBoxBase.IsModified)
				_resetMenu.IsOpen = true;
		}
		private void resetItem_Click(object sender, RoutedEventArgs e)
		{
			_k2TextBoxBase.Reset();
		}
		private Brush _previousRectangleBrush;

		private void _k2TextBoxBase_IsModifiedChanged(object sender, EventArgs e)
		{
		}

		#endregion

		#region Methods

		#region Public
		/// <summary>
		/// 
		/// </summary>
		public string DesignTimeValue
		{
			get { return _k2TextBoxBase.DesignTimeValue; }
		}

		/// <summary>
		/// 
		/// </summary>
		public bool HasFocus
		{
			get { return (bool)this.GetValue(HasFocusProperty); }
			set { this.SetValue(HasFocusProperty, value); }
		}

		/// <summary>
		/// 
		/// </summary>
		public bool OverrideInfoMessage
		{
			get { return (bool)GetValue(OverrideInfoMessageProperty); }
			set { SetValue(OverrideInfoMessageProperty, value); }
		}

		/// <summary>
		/// 
		/// </summary>
		public bool K2FieldIsList
		{
			get { return (bool)GetValue(K2FieldIsListProperty); }
			set { SetValue(K2FieldIsListProperty, value); }
		}

		/// <summary>
		/// 
		/// </summary>
		public string InfoMessage
		{
			get { return (string)GetValue(InfoMessageProperty); }
			set { SetValue(InfoMessageProperty, value); }
		}
		
		/// <summary>
		/// 
		/// </summary>
		public bool IsRequired
		{
			get { return (bool)GetValue(IsRequiredProperty); }
			set { SetValue(IsRequiredProperty, value); }
		}
		
		/// <summary>
		/// 
		/// </summary>
		public Object PluginContext
		{
			// Stored both here and on the inner editor; the local copy is what the service lookups
			// in this class use.
			get { return _context; }
			set
			{
				_context = value;
				_k2TextBoxBase.Context = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool CollapseRequiredVisualSpace
		{
			get { return (bool)GetValue(CollapseRequiredVisualSpaceProperty); }
			set { SetValue(CollapseRequiredVisualSpaceProperty, value); }
		}
		
		/// <summary>
		/// return true if number of <see cref="FieldParts"/> = 0
		/// </summary>
		public bool IsEmpty
		{
			// Reads and writes the inner editor's emptiness directly, unlike Empty, which changes
			// only when EmptyChanged fires.
			get { return _k2TextBoxBase.IsEmpty; }
			internal set { _k2TextBoxBase.IsEmpty = value; }
		}

		internal bool Empty
		{
			get { return (bool)GetValue(EmptyProperty); }
			set { SetValue(EmptyProperty, value); }
		}

		/// <summary>
		/// 
		/// </summary>
		public Type DefaultTypeToSelect
		{
			get { return _defaultType; }
			set
			{
				// Fetches a default field right away only if the environment library has already
				// been cached; otherwise the Loaded handler tries it later.
				_defaultType = value;
				if (_environmentLibrary != null)
				{
					GetDefaultField();
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public Button ContextBrowserButton
		{
			get { return _contextBrowserButton; }
			set
			{
				// Moves the click handler from the old button to the new one; the value must not
				// be null, since the handler is attached to it without a check.
				if (_contextBrowserButton != null)
				{
					_contextBrowserButton.Click -= new RoutedEventHandler(ContextBrowserButton_Click);
				}
				_contextBrowserButton = value;
				_contextBrowserButton.Click += new RoutedEventHandler(ContextBrowserButton_Click);
			}
		}

		protected internal K2TextBoxBase TextBoxBase
		{
			get { return _k2TextBoxBase; }
		}

		internal K2Field RawHTML
		{
			// Returns the last generated buffer without regenerating it, unless it has been
			// disposed, in which case the HTML getter rebuilds it; before any generation this is
			// null.
			get
			{
				if (_html != null)
				{
					if (_html.IsDisposed)
						return this.HTML;
				}
				return _html;
			}
		}

		/// <summary>
		/// Gets or sets the K2Field with the HTML values.
		/// </summary>
		public K2Field HTML
		{
			// Regenerates on every read into the same _html object, wrapping the body in HTML,
			// HEAD and BODY parts.
			get
			{
				if (_html == null || _html.IsDisposed)
					_html = new K2Field();

				_html.Parts.Clear();

				_html.Parts.Add("<HTML>");
				_html.Parts.Add("<HEAD>");
				_html.Parts.Add("</HEAD>");
				_html.Parts.Add("<BODY>");
				//Keep the regex cache small while generating the HTML, as the K2Field parsing uses many regular expressions.
				Regex.CacheSize = 1;
				GenHTMLFromBlocks(_k2TextBoxBase.Document.Blocks);
				//Resetting the cache on Regex back to the .net4 default.
				Regex.CacheSize = 15;
				_html.Parts.Add("</BODY>");
				_html.Parts.Add("</HTML>");

				// Walks backwards so that inserts after i do not disturb parts still to be
				// visited. When the part two before an end decorator does not open a paragraph,
				// the span tag, decorator and closing span get their own paragraph: [X, span, D,
				// /span, W] becomes [X, </p>, <p>, span, D, /span, </p>, <p>, W].
				for (int i = _html.Parts.Count - 1; i >= 0; i--)
				{
					K2FieldPart part = _html.Parts[i];
					if (part is DecoratorPart)
					{
						if (((DecoratorPart)part).DecoratorPartOption.Equals(DecoratorPartOptions.EndDecorator))
						{
							if (!_html.Parts[i - 2].DesignTimeValue.StartsWith("<p"))
							{
								_html.Parts.Insert(i + 2, new ValueTypePart("<p>"));
								_html.Parts.Insert(i + 2, new ValueTypePart("</p>"));
								_html.Parts.Insert(i -1, new ValueTypePart("<p>"));
								_html.Parts.Insert(i -1, new ValueTypePart("</p>"));
							}
						}
					}
				}
				return _html;
			}
			set
			{
				// GetHtmlField returns the field it was given, so _html refers to the caller's
				// K2Field, and the removals below edit that object.
				_html = GetHtmlField(value);

				_k2TextBoxBase.SkipTextChanged = true;
				Clear();
				// With at least six parts and an HTML marker first, three head parts are removed,
				// then BODY if present (otherwise the last part), then the last two:
				// [<HTML>,<HEAD>,</HEAD>,<BODY>, body…, </BODY>,</HTML>] leaves only the body
				// parts.
				if (_html.Parts.Count >= 6)
				{
					if (_html.Parts[0].Text.Contains("HTML"))
					{
						// Remove the first 3 parts - these parts are pre-generated as <HTML><HEAD></HEAD> 
						_html.Parts.RemoveAt(0);
						_html.Parts.RemoveAt(0);
						_html.Parts.RemoveAt(0);
						// Check if the next part is <BODY>, if so remove it as well. Otherwise assume the HTML is hand-coded and does not further
						//      need something removed, other than the last parts which we are about to remove
						if (_html.Parts[0].Text.Contains("BODY"))
							_html.Parts.RemoveAt(0);
						else
							_html.Parts.RemoveAt(_html.Parts.Count - 1);

						// Remove last 2 parts, </BODY></HTML>, because these are expected to be there every time
						_html.Parts.RemoveAt(_html.Parts.Count - 1);
						_html.Parts.RemoveAt(_html.Parts.Count - 1);
					}
				}

				GenBlocksFromHTML(_html);
				_k2TextBoxBase.SkipTextChanged = false;
				// Emptiness is recomputed once after rebuilding, because text-change notifications
				// were suppressed during the rebuild.
				_k2TextBoxBase.IsEmpty = _k2TextBoxBase.CheckIfEmpty();
			}
		}

		private K2Field GetHtmlField(K2Field field)
		{
			if (field.Parts != null)
			{
				if (field.Parts.Count == 0)
					return field;
			}
			foreach (K2FieldPart part in field.Parts)
			{
				if (part.Text.Contains("HTML"))
				{
					return field;
				}
				else if (part is K2Field)
				{
					GetHtmlField((K2Field)part);
				}
			}
			return field;
		}

		/// <summary>
		/// 
		/// </summary>
		private EnvironmentSettingsManager EnvironmentLibrary
		{
			get
			{
				// Lazily resolves the environment manager from the plugin context's service
				// provider; any failure, such as a missing service, is swallowed and leaves null,
				// so the lookup is retried on the next read.
				try
				{
					if (_environmentLibrary == null)
					{
						IServiceProvider serviceProvider = _k2TextBoxBase.FindServiceProvider(PluginContext);
						if (serviceProvider != null)
						{
							IEnvironmentLibraryService environmentLibraryService = (IEnvironmentLibraryService)serviceProvider.GetService(typeof(IEnvironmentLibraryService));
							_environmentLibrary = environmentLibraryService.EnvironmentSettingsManager;
						}
					}
				}
				catch
				{
				}
				return _environmentLibrary;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool AcceptsReturn
		{
			get { return (bool)GetValue(AcceptsReturnProperty); }
			set { SetValue(AcceptsReturnProperty, value); }
		}

		/// <summary>
		/// 
		/// </summary>
		public bool AcceptsTab
		{
			get { return (bool)GetValue(AcceptsTabProperty); }
			set { SetValue(AcceptsTabProperty, value); }
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		/// <summary>
		/// 
		/// </summary>
		public bool AllowUserInput
		{
			get { return (bool)GetValue(AllowUserInputProperty); }
			set { SetValue(AllowUserInputProperty, value); }
		}

		/// <summary>
		/// 
		/// </summary>
		public DataTypes[] DataFieldTypeFilter
		{
			get { return _k2TextBoxBase.DataFieldTypeFilter; }
			set { _k2TextBoxBase.DataFieldTypeFilter = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public bool EnableFormatting
		{
			get { return _k2TextBoxBase.EnableFormatting; }
			set { _k2TextBoxBase.EnableFormatting = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public Type[] FieldPartFilter
		{
			get { return _k2TextBoxBase.FieldPartFilter; }
			set
			{
				// The hint is rebuilt because GenerateInfoMessage checks FieldPartFilter for the
				// empty-filter case.
				_k2TextBoxBase.FieldPartFilter = value;
				if (!OverrideInfoMessage)
					InfoMessage = GenerateInfoMessage();
			}
		}

        public List<string> ItemFilterByName
        {
            get { return _k2TextBoxBase.ItemFilterByName; }
            set { _k2TextBoxBase.ItemFilterByName = value; }
        }

		public int FieldPartCount
		{
			get { return _k2TextBoxBase.FieldPartCount; }
		}

		/// <summary>
		/// 
		/// </summary>
		public K2Field K2Field
		{
		get
		{
		// With AcceptsReturn set, a trailing part whose design-time value is exactly CRLF is
		// removed from the field the inner editor returned before it is handed back.
		if (AcceptsReturn)
		{
		var temp = _k2TextBoxBase.K2Field;
			string tempDesignTimeValue = temp.DesignTimeValue;
		if (temp.Parts.Count > 0 && temp.Parts[temp.Parts.Count - 1].DesignTimeValue == "\r\n")
		{
				temp.Parts.RemoveAt(temp.Parts.Count - 1);
				}
				return temp;
				}
				return _k2TextBoxBase.K2Field;
				}
				set
				{
				_k2TextBoxBase.K2Field = value;
				// Setting the field raises K2FieldChanged with the new value; assignments made
				// directly to the inner editor, as in GetDefaultField, do not raise it.
				if (K2FieldChanged != null)
				K2FieldChanged(value);
				}
			}

		/// <summary>
		/// 
		/// </summary>
		public bool SingleField
		{
			get { return (bool)GetValue(SingleFieldProperty); }
			set { SetValue(SingleFieldProperty, value); }
		}

		/// <summary>
		/// 
		/// </summary>
		public ListType ListField
		{
			get { return (ListType)GetValue(ListFieldProperty); }
			set { SetValue(ListFieldProperty, value); }
		}

		/// <summary>
		/// 
		/// </summary>
		public Window ParentWindow
		{
			get { return _parentWindow; }
			set
			{
				_parentWindow = value;
				if (_k2TextBoxBase != null)
					_k2TextBoxBase.ParentWindow = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public IntPtr ParentWindowHandle
		{
			get { return _parentWindowHandle; }
			set
			{
				_parentWindowHandle = value;
				// The handle is forwarded only when it differs from the inner editor's current
				// one.
				if (_k2TextBoxBase.ParentWindowHandle != value)
					_k2TextBoxBase.ParentWindowHandle = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool DisableSmartWindow
		{
			get { return (bool)GetValue(DisableSmartWindowProperty); }
			set { SetValue(DisableSmartWindowProperty, value); }
		}

		/// <summary>
		/// 
		/// </summary>
		public TextPointer CaretPosition
		{
			get { return _k2TextBoxBase.CaretPosition; }
		}

		/// <summary>
		/// 
		/// </summary>
		public bool DisableMenuItems
		{
			get { return _k2TextBoxBase.DisableMenuItems; }
			set { _k2TextBoxBase.DisableMenuItems = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public bool CanExecuteWizard
		{
			// Maps to the inner editor's ExecuteWizard, which the Add and double-click paths read
			// to decide whether the wizard runs.
			get { return _k2TextBoxBase.ExecuteWizard; }
			set { _k2TextBoxBase.ExecuteWizard = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public TextPointer ContentStart
		{
			get { return _k2TextBoxBase.Document.ContentStart; }
		}

		/// <summary>
		/// 
		/// </summary>
		public TextPointer ContentEnd
		{
			get { return _k2TextBoxBase.Document.ContentEnd; }
		}

		internal K2TextBoxBase Base
		{
			get { return _k2TextBoxBase; }
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<K2FieldPart> FieldParts
		{
			get { return _k2TextBoxBase.FieldParts; }
		}

		#endregion
		#endregion

				#region Cleanup Code

		#region IDisposable
		/// <summary>
		/// 
		/// </summary>
		~K2TextBox()
		{
			// The finalizer path calls Dispose(false), which only clears references and event
			// fields; it does not unhook from other objects.
			Dispose(false);
			_isDisposed = true;
		}

		/// <summary>
		/// 
		/// </summary>
		public void Dispose()
		{
			// Repeated calls return early, so the unhooking and disposal happen only once.
			if (_isDisposed)
				return;
			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}
		#endregion

		private bool _isDisposed;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Only on explicit disposal are callbacks removed, handlers unhooked and owned objects
			// disposed; this must happen before the fields are cleared below, since removal needs
			// the stored delegates and references.
			if (disposing)
			{
				DependencyPropertyDescriptor hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(ContentControl.HasContentProperty, typeof(K2TextBox));
				if (hasContentPropertyDescriptor != null)
				{
					// RemoveValueChanged matches the exact delegate instance registered in the
					// constructor, which is why every callback lives in a field.
					hasContentPropertyDescriptor.RemoveValueChanged(this, _hasContentEvent);
				}

				hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(AcceptsReturnProperty, typeof(K2TextBox));
				if (hasContentPropertyDescriptor != null)
				{
					hasContentPropertyDescriptor.RemoveValueChanged(this, _acceptsReturnEvent);
				}

				hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(AcceptsTabProperty, typeof(K2TextBox));
				if (hasContentPropertyDescriptor != null)
				{
					hasContentPropertyDescriptor.RemoveValueChanged(this, _acceptsTabEvent);
				}

				hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(SingleFieldProperty, typeof(K2TextBox));
				if (hasContentPropertyDescriptor != null)
				{
					hasContentPropertyDescriptor.RemoveValueChanged(this, _singleFieldEvent);
				}

				hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(DisableSmartWindowProperty, typeof(K2TextBox));
				if (hasContentPropertyDescriptor != null)
				{
					hasContentPropertyDescriptor.RemoveValueChanged(this, _disableSmartWindowEvent);
				}

				hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(AllowUserInputProperty, typeof(K2TextBox));
				if (hasContentPropertyDescriptor != null)
				{
					hasContentPropertyDescriptor.RemoveValueChanged(this, _allowUserInputEvent);
				}

				hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(IsReadOnlyProperty, typeof(K2TextBox));
				if (hasContentPropertyDescriptor != null)
				{
					hasContentPropertyDescriptor.RemoveValueChanged(this, _isReadOnlyEvent);
				}

				hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(FontFamilyProperty, typeof(K2TextBox));
				if (hasContentPropertyDescriptor != null)
				{
					hasContentPropertyDescriptor.RemoveValueChanged(this, _fontFamilyEvent);
				}

				hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(FontSizeProperty, typeof(K2TextBox));
				if (hasContentPropertyDescriptor != null)
				{
					hasContentPropertyDescriptor.RemoveValueChanged(this, _fontSizeEvent);
				}

				hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(FontWeightProperty, typeof(K2TextBox));
				if (hasContentPropertyDescriptor != null)
				{
					hasContentPropertyDescriptor.RemoveValueChanged(this, _fontWeightEvent);
				}

				hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(FontStyleProperty, typeof(K2TextBox));
				if (hasContentPropertyDescriptor != null)
				{
					hasContentPropertyDescriptor.RemoveValueChanged(this, _fontStyleEvent);
				}

				hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(FontStretchProperty, typeof(K2TextBox));
				if (hasContentPropertyDescriptor != null)
				{
					hasContentPropertyDescriptor.RemoveValueChanged(this, _fontStretchEvent);
				}

				hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(ListFieldProperty, typeof(K2TextBox));
				if (hasContentPropertyDescriptor != null)
				{
					hasContentPropertyDescriptor.RemoveValueChanged(this, _listFieldEvent);
				}

				hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(AllowDropProperty, typeof(K2TextBox));
				if (hasContentPropertyDescriptor != null)
				{
					hasContentPropertyDescriptor.RemoveValueChanged(this, _allowDropEvent);
				}

				hasContentPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(TabIndexProperty, typeof(K2TextBox));
				if (hasContentPropertyDescriptor != null)
				{
					hasContentPropertyDescriptor.RemoveValueChanged(this, _tabIndexEvent);
				}

				hasContentPropertyDescriptor = null;

				// The context window is unhooked from the handlers attached in CreateContextWindow
				// and then disposed.
				if (_contextWindow != null)
				{
					_contextWindow.OkClick -= new RoutedEventHandler(_contextWindow_OkClick);
					_contextWindow.CancelClick -= new RoutedEventHandler(_contextWindow_CancelClick);
					_contextWindow.CloseClick -= new RoutedEventHandler(_contextWindow_CloseClick);
					_contextWindow.Loaded -= new RoutedEventHandler(_contextWindow_Loaded);
					_contextWindow.VisibilityChanged -= new EventHandler(_contextWindow_VisibilityChanged);
					_contextWindow.Dispose();
				}

				this.Loaded -= new RoutedEventHandler(K2TextBox_Loaded);
				// Every handler attached in InitializeK2TextBoxBase is detached before the inner
				// editor is disposed.
				if (_k2TextBoxBase != null)
				{
					_k2TextBoxBase.MouseRightButtonUp -= new MouseButtonEventHandler(_k2TextBoxBase_MouseRightButtonUp);
					_k2TextBoxBase.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(_k2TextBoxBase_TextChanged);
					_k2TextBoxBase.EmptyChanged -= new RoutedEventHandler(_k2TextBoxBase_EmptyChanged);
					_k2TextBoxBase.PreparingFieldPart -= new EventHandler<K2FieldPartEventArgs>(_k2TextBoxBase_PreparingFieldPart);
					_k2TextBoxBase.GotFocus -= new RoutedEventHandler(_k2TextBoxBase_GotFocus);
					_k2TextBoxBase.GotKeyboardFocus -= new KeyboardFocusChangedEventHandler(_k2TextBoxBase_GotKeyboardFocus);
					_k2TextBoxBase.LostFocus -= new RoutedEventHandler(_k2TextBoxBase_LostFocus);
					_k2TextBoxBase.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(_k2TextBoxBase_LostKeyboardFocus);
					_k2TextBoxBase.AddingFieldPart -= new AddingPartHandler(PART_K2TextBoxBase_AddingFieldPart);
					_k2TextBoxBase.FieldPartAdded -= new FieldPartAddedHandler(PART_K2TextBoxBase_FieldPartAdded);
					_k2TextBoxBase.FieldPartsPasted -= new FieldPartsPastedHandler(PART_K2TextBoxBase_FieldPartsPasted);
					_k2TextBoxBase.AddingContextMenuItems -= new AddingContextMenuItemsHandler(_k2TextBoxBase_AddingContextMenuItems);
					_k2TextBoxBase.PreviewDragEnter -= new DragEventHandler(_k2TextBoxBase_DragEnter);
					_k2TextBoxBase.PreviewDragLeave -= new DragEventHandler(_k2TextBoxBase_DragLeave);
					_k2TextBoxBase.PreviewDragOver -= new DragEventHandler(_k2TextBoxBase_DragOver);
					_k2TextBoxBase.PreviewDrop -= new DragEventHandler(_k2TextBoxBase_Drop);
					_k2TextBoxBase.IsModifiedChanged -= new EventHandler(_k2TextBoxBase_IsModifiedChanged);
					_k2TextBoxBase.Dispose();
				}

				if (_pluginTreeView != null)
				{
					_pluginTreeView.BeforeDoDragDrop -= new EventHandler(_pluginTreeView_BeforeDoDragDrop);
				}

				if (_pluginTreeView != null)
				{
					_pluginTreeView.BeforeDoDragDrop -= new EventHandler(_pluginTreeView_BeforeDoDragDrop);
					_pluginTreeView.Dispose();
				}

				if (_contextBrowserButton != null)
				{
					_contextBrowserButton.Click -= new RoutedEventHandler(ContextBrowserButton_Click);
				}

				if (_contextWindow != null)
				{
					_contextWindow.Dispose();
				}

				PART_K2TextBoxBase = null;
				_contextBrowserButton = null;
				_contextWindow = null;
				_k2TextBoxBase = null;
				_parentWindow = null;
				_pluginTreeView = null;
			}

			// These assignments run on both the explicit and finalizer paths, releasing references
			// and delegates either way.
			_environmentLibrary = null; //weak ref
			_fontFamilyEvent = null;
			_fontSizeEvent = null;
			_fontStretchEvent = null;
			_fontWeightEvent = null;
			_hasContentEvent = null;
			_isReadOnlyEvent = null;
			_listFieldEvent = null;
			_parentWindowEvent = null;
			_singleFieldEvent = null;
			_html = null;
			_defaultType = null;
			_disableSmartWindowEvent = null;
			_parentWindowHandleEvent = null;
			_allowDropEvent = null;
			_acceptsReturnEvent = null;
			_acceptsTabEvent = null;
			_allowUserInputEvent = null;
			_disableSmartWindowEvent = null;
			_environmentLibrary = null;
			_fontFamilyEvent = null;
			_fontSizeEvent = null;
			_fontStretchEvent = null;
			_fontStyleEvent = null;
			_fontWeightEvent = null;
			_hasContentEvent = null;
			_html = null;
			_isReadOnlyEvent = null;
			_context = null;
			_parentWindowHandle = IntPtr.Zero;
			_parentWindow = null;
			_contextWindow = null;
			_k2TextBoxBase = null;
			_contextWindow = null;
			_environmentLibrary = null;
			_pluginTreeView = null;
			_contextBrowserButton = null;
			_listFieldEvent = null;
			_parentWindowEvent = null;
			_parentWindowHandleEvent = null;
			_singleFieldEvent = null;
			// Clearing the public event fields drops every external subscriber to this control's
			// events.
			PreparingFieldPart = null;
			AddingFieldPart = null;
			DragEnter = null;
			DragEnter = null;
			DragLeave = null;
			DragOver = null;
			Drop = null;
			FieldPartAdded = null;
			FieldPartsPasted = null;
			K2FieldChanged = null;
			TextChanged = null;
			_acceptsReturnEvent = null;
			_acceptsTabEvent = null;
			_allowDropEvent = null;
			_allowUserInputEvent = null;
			_context = null;
			_tabIndexEvent = null;
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		#endregion
	}
}
