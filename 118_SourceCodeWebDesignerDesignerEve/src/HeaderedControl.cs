using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.Designer.Events.InfoPath
{
    /// <summary>
    /// Represents a headered control.
    /// </summary>
    public class HeaderedControl : Control
    {
        /// <summary>
        /// A DependencyProperty object that provides the backing store for the Header property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof (object), typeof (HeaderedControl), null);
        /// <summary>
        /// A DependencyProperty object that provides the backing store for the Content property.
        /// </summary>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof (object), typeof (HeaderedControl), null);

        /// <summary>
        /// Default constructor.
        /// </summary>
        public HeaderedControl()
        {
            // Points the control at the default style keyed to this type, which supplies the
            // template that places Header and Content.
            DefaultStyleKey = typeof (HeaderedControl);
        }

        /// <summary>
        /// Gets or sets a value representing the Header of the HeaderedControl.
        /// </summary>
        public object Header
        {
            // Header is typed as object so the template can present either plain text or any
            // element.
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value representing the Content of the HeaderedControl.
        /// </summary>
        public object Content
        {
            // Content is typed as object, like Header, so any element can be hosted below the
            // header.
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }
    }
}
