using System.Windows;
using SourceCode.Workflow.Authoring;
using System.Windows.Input;
namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// For the purpose of this class see K2TextBox.cs
    /// </summary>
	public class K2TextBoxEx :  K2TextBox
	{
		bool _ignoreFocusBehaviour;

		/// <summary>
		/// Text to show as empty content caption.
		/// </summary>
		public string WaterMarkText { get; set; }


		/// <summary>
		/// Applies template.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			if (!string.IsNullOrEmpty(WaterMarkText))
			{
				OverrideInfoMessage = true;
				InfoMessage = WaterMarkText;
			}
		}

		/// <summary>
        /// The plug- object context associated with the control.
        /// </summary>
        public object Context
		{
            get { return GetValue(ContextProperty); }
            set { SetValue(ContextProperty, value); }
        }

		/// <summary>
        /// Gets the current parent window.
        /// </summary>
        public Window BindableParentWindow
		{
            get { return (Window)GetValue(BindableParentWindowProperty); }
            set { SetValue(BindableParentWindowProperty, value); }
        }
        
        
		/// <summary>
        /// Keeps the Parts used in this controls.
        /// </summary>
        public K2Field K2FieldPropertyValue
        {
            get { return (K2Field)GetValue(K2FieldProperty); }
            set { SetValue(K2FieldProperty, value); }
        }
		

      

		/// <summary>
		/// Called when [CALRELIO field changed].
		/// </summary>
		/// <param name="d">The d.</param>
		/// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
		private static void OnK2FieldChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

		/// <summary>
		/// Contexts the changed.
		/// </summary>
		/// <param name="d">The d.</param>
		/// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
		private static void ContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((K2TextBoxEx)d).PluginContext = e.NewValue;
        }

		/// <summary>
		/// Parents the window changed.
		/// </summary>
		/// <param name="d">The d.</param>
		/// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
		private static void ParentWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((K2TextBoxEx)d).ParentWindow = (Window)e.NewValue;
        }

        

		/// <summary>
		/// Coerces the CALRELIO field.
		/// </summary>
		/// <param name="d">The d.</param>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		private static object CoerceK2Field(DependencyObject d, object value)
        {
            // A null value passes through without clearing the base K2Field, so the inner field
            // keeps its last value.
            if (value != null)
            {
                ((K2TextBoxEx)d).K2Field = (K2Field)value;
            }
            return value;
        }

		#region Methods

        /// <summary>
        /// Change the default behaviour of the control if it loses focus
        /// </summary>
        public void ChangeFocusBehaviour()
        {
            _ignoreFocusBehaviour = true;
        }

		/// <summary>
		/// Called first when the control loses keyboard focus.
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.Input.KeyboardFocusChangedEventArgs"/> instance containing the event data.</param>
		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Keyboard focus loss also honours the shared TextBoxBase flag; plain focus loss
            // (OnLostFocus) ignores it.
            if (!_ignoreFocusBehaviour && !TextBoxBase.IgnoreInherittedFocusBehaviour)
            {
                // Writing the current K2Field to the two-way property sends the edit back to any
                // binding.
                SetValue(K2FieldProperty, K2Field);
            }
        }

		/// <summary>
		/// Called as the second method when [lost focus].
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            if (!_ignoreFocusBehaviour)
            {
                SetValue(K2FieldProperty, K2Field);
            }
        }

		/// <summary>
		/// Raises the <see cref="E:FieldPartAdded"/> event.
		/// </summary>
		/// <param name="part">The part.</param>
		protected override void OnFieldPartAdded(K2FieldPart part)
        {
            base.OnFieldPartAdded(part);
            if (!_ignoreFocusBehaviour)
            {
                SetValue(K2FieldProperty, K2Field);
            }
        }
		#endregion


		/// <summary>
		/// The registered name is "ContextProperty", not "Context", so XAML and bindings must use
		/// that name.
		/// </summary>
		public static readonly DependencyProperty ContextProperty =
			DependencyProperty.Register("ContextProperty", typeof(object), typeof(K2TextBoxEx), new FrameworkPropertyMetadata(ContextChanged));

		public static readonly DependencyProperty BindableParentWindowProperty =
			DependencyProperty.Register("BindableParentWindowProperty", typeof(Window), typeof(K2TextBoxEx), new FrameworkPropertyMetadata(ParentWindowChanged));

		/// <summary>
		/// The property runs two-way by default. Its coerce callback copies every non-null value
		/// into the base K2Field.
		/// </summary>
		public static DependencyProperty K2FieldProperty =
			DependencyProperty.Register(
			"K2FieldPropertyValue",
			typeof(K2Field),
			typeof(K2TextBoxEx),
			new FrameworkPropertyMetadata(
				null,
				FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				new PropertyChangedCallback(OnK2FieldChanged),
				new CoerceValueCallback(CoerceK2Field)));
	}
}
