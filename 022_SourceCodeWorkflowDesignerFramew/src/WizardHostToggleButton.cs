using System.Windows;
using System.Windows.Controls.Primitives;

namespace SourceCode.Workflow.DesignerFramework
{
    /// <summary>
    /// Represents a ToggleButton in the WizardHost
    /// </summary>
    public class WizardHostToggleButton : ToggleButton
    {
        /// <summary>
        /// The Corner Radius Property
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(WizardHostToggleButton), new UIPropertyMetadata(default(CornerRadius)));

        /// <summary>
        /// Initializes the <see cref="WizardHostToggleButton"/> class.
        /// </summary>
        static WizardHostToggleButton()
        {
            // Points the default style at WizardHostToggleButton, so the theme must define a style
            // for this type or it renders as a plain ToggleButton.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardHostToggleButton), new FrameworkPropertyMetadata(typeof(WizardHostToggleButton)));
        }

        /// <summary>
        /// Gets or sets the corner radius.
        /// </summary>
        /// <value>The corner radius.</value>
        public CornerRadius CornerRadius
        {
            // Same role as WizardHostButton.CornerRadius; the template reads it to round the
            // border. WizardHostButtonArea does not set it, because that area only accepts
            // WizardHostButton.
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }


    }
}
