using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
  /// <summary>
  /// Wrapper control for K2TextBox
  /// </summary>
	public partial class K2TextBoxWrapperControl : UserControl
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public K2TextBoxWrapperControl()
		{
			// InitializeComponent must run first so txtK2Field and btnContextButton exist before
			// the change handlers and the browser button are wired to them.
			InitializeComponent();

			// Property changes are observed through descriptors rather than metadata callbacks, so
			// each change reaches the handlers registered on this instance only.
			this._dpdK2Field = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(K2TextBoxWrapperControl.K2TextBoxWrapperProperty, typeof(K2TextBoxWrapperControl));
			if (_dpdK2Field != null)
			{
				_dpdK2Field.AddValueChanged(this, new EventHandler(K2Field_ValueChanged));
			}

			this._dpdWindowHandle = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(K2TextBoxWrapperControl.WindowHandleProperty,
																															typeof(K2TextBoxWrapperControl));
			if (_dpdWindowHandle != null)
			{
				_dpdWindowHandle.AddValueChanged(this, new EventHandler(WindowHandle_ValueChanged));
			}

			// The text box launches its context browser from this button, so the button in the
			// second grid column is the one the field uses.
			txtK2Field.ContextBrowserButton = btnContextButton;
		}

		#region WindowHandleDependencyProperty
		/// <summary>
		/// Window handle dependency property
		/// </summary>
		public static readonly DependencyProperty WindowHandleProperty =
			DependencyProperty.Register("WindowHandle",
										typeof(System.IntPtr),
										typeof(K2TextBoxWrapperControl),
										new UIPropertyMetadata(System.IntPtr.Zero));

		/// <summary>
		/// Handles the event when the window handle property is updated
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void WindowHandle_ValueChanged(object sender, EventArgs e)
		{
			// Each new handle is pushed to the text box, which needs it as the owner when its
			// context browser opens.
			this.txtK2Field.ParentWindowHandle = this.WindowHandle;
			return;
		}

	  /// <summary>
		///	The window pointer for the parent window associated with his context browser. This property must be set if the CALRELIO fields context browser should be launched modally. 
		/// </summary>
		public System.IntPtr WindowHandle
		{
			get { return (System.IntPtr)GetValue(K2TextBoxWrapperControl.WindowHandleProperty); }
			set { SetValue(K2TextBoxWrapperControl.WindowHandleProperty, value); }
		}
		#endregion

		#region K2TextBoxWrapperDependencyProperty
		/// <summary>
		/// K2TextBoxWrapper dependency property
		/// </summary>
		public static readonly DependencyProperty K2TextBoxWrapperProperty =
			DependencyProperty.Register("K2TextBoxWrapper",
										typeof(K2TextBoxWrapper),
										typeof(K2TextBoxWrapperControl));

		/// <summary>
		/// Handles the event when the K2Field value has changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void K2Field_ValueChanged(object sender, EventArgs e)
		{
			// Assumes the new wrapper value and its K2Field are not null; clearing the property to
			// null would throw here.
			this.txtK2Field.K2Field = this.K2TextBoxWrapper.K2Field;
			// The field's Parent becomes the plugin context, so the browser is scoped to whatever
			// owns the field.
			this.txtK2Field.PluginContext = this.K2TextBoxWrapper.K2Field.Parent;

			// Hands the text box back to the wrapper so later reads of its K2Field come from the
			// live control rather than the stored copy.
			this.K2TextBoxWrapper.SetK2TextBoxReference(this.txtK2Field);
		}

		/// <summary>
		///	The K2TextBoxWrapper representing the contents visible in this control
		/// </summary>
		public K2TextBoxWrapper K2TextBoxWrapper
		{
			get { return (K2TextBoxWrapper)GetValue(K2TextBoxWrapperControl.K2TextBoxWrapperProperty); }
			set { SetValue(K2TextBoxWrapperControl.K2TextBoxWrapperProperty, value); }
		}
		private System.ComponentModel.DependencyPropertyDescriptor _dpdK2Field;
		private System.ComponentModel.DependencyPropertyDescriptor _dpdWindowHandle;
		#endregion

		#region IsContextBrowserVisibleDependencyProperty
		/// <summary>
		/// IsContextBrowserVisible dependency property
		/// </summary>
		public static readonly DependencyProperty IsContextBrowserVisibleProperty =
			DependencyProperty.Register("IsContextBrowserVisible",
										typeof(bool),
										typeof(K2TextBoxWrapperControl));

		/// <summary>
		///	Determines the visibility of the Context Browser
		/// </summary>
		public bool IsContextBrowserVisible
		{
			get { return (bool)GetValue(K2TextBoxWrapperControl.IsContextBrowserVisibleProperty); }
			set { SetValue(K2TextBoxWrapperControl.IsContextBrowserVisibleProperty, value); }
		}
		#endregion
	}
}
