using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// Represents a regular button component for the launching pad framework.
    /// </summary>
    public class WizardHostButton : Button
    {
        /// <summary>
        /// Instantiates a dependency property of type <see cref="CornerRadius"/> to be used
        /// for the background corner radius for this button.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(
                "CornerRadius",
                typeof(CornerRadius),
                typeof(WizardHostButton),
                new UIPropertyMetadata(default(CornerRadius)));

        #region Constructor

        /// <summary>
        /// Initializes static members of the <see cref="WizardHostButton"/> class.
        /// </summary>
        static WizardHostButton()
        {
            // Makes WPF use a theme style keyed by WizardHostButton instead of Button's.
            // CornerRadius has an effect only where that style's template uses it.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardHostButton), new FrameworkPropertyMetadata(typeof(WizardHostButton)));
        }
        #endregion

        /// <summary>
        /// Gets or sets the actual <see cref="CornerRadius"/> value.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get
            {
                // The unboxing cast requires the stored value to be a CornerRadius.
                return (CornerRadius)GetValue(CornerRadiusProperty);
            }

            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }
    }
}
