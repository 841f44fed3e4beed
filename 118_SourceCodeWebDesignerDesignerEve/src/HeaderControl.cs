using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.Designer.Events.InfoPath
{
    /// <summary>
    /// Represents a header control.
    /// </summary>
    public class HeaderControl : Control
    {
        /// <summary>
        /// A DependencyProperty object that provides the backing store for the Header property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(HeaderControl), null);
        /// <summary>
        /// A DependencyProperty object that provides the backing store for the CornerRadius property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(HeaderControl), null);

        /// <summary>
        /// Default constructor.
        /// </summary>
        public HeaderControl()
        {
            // Points the control at the default style keyed to this type, which supplies the
            // template that shows Header and CornerRadius.
            DefaultStyleKey = typeof(HeaderControl);
        }

        /// <summary>
        /// Gets or sets a value representing the header.
        /// </summary>
        public object Header
        {
            // Header is typed as object so the template can present either plain text or any
            // element.
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the corner radius of the headered control.
        /// </summary>
        public CornerRadius CornerRadius
        {
            // The stored value is boxed, so it is cast back to the CornerRadius struct on read.
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
