using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.DesignerFramework
{
    /// <summary>
    /// Represents a Wizard Host Button
    /// </summary>
    public class WizardHostButton : Button
    {
        /// <summary>
        /// The Corner Radius Property
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(WizardHostButton), new UIPropertyMetadata(default(CornerRadius)));

        /// <summary>
        /// Initializes the <see cref="WizardHostButton"/> class.
        /// </summary>
        static WizardHostButton()
        {
            // Without this override the control keeps the plain Button look; the theme must supply
            // a style keyed to WizardHostButton.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardHostButton), new FrameworkPropertyMetadata(typeof(WizardHostButton)));
        }

        /// <summary>
        /// Gets or sets the corner radius.
        /// </summary>
        /// <value>The corner radius.</value>
        public CornerRadius CornerRadius
        {
            // Read by the control template to round its border; WizardHostButtonArea sets it from
            // the button's position in the row.
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
