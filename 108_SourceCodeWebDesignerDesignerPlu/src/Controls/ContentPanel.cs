/*
 * A content control that carries a Header value beside its content. Its default style key is its
 * own type, so its template comes from that type's default style. Header is a dependency property,
 * so it can be bound and styled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public class ContentPanel : ContentControl
    {
        public ContentPanel()
        {
            this.DefaultStyleKey = typeof(ContentPanel);
        }

        public object Header
        {
            get { return (object)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }


        /// <summary>
        /// HeaderProperty
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ContentPanel), null);

    }
}
