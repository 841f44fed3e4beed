/*
 * Shows an icon next to a text, optionally scaling the icon to a square of a given size and
 * right-aligning both in a 300-pixel-wide row. The shorter constructors chain to the full one with
 * a size of -1 (no scaling), the arrow cursor and left alignment. Dispose detaches the icon and
 * removes the Loaded handler the constructor added.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class IconTextContentControlSmall : UserControl
    {
        public IconTextContentControlSmall(UserControl icon, string text) : this(icon, text, -1, Cursors.Arrow, true) { }
        public IconTextContentControlSmall(UserControl icon, string text, double size) : this(icon, text, size, Cursors.Arrow, true) { }
        public IconTextContentControlSmall(UserControl icon, string text, bool alignLeft) : this(icon, text, -1, Cursors.Arrow, alignLeft) { }
        public IconTextContentControlSmall(UserControl icon, string text, double size, bool alignLeft) : this(icon, text, size, Cursors.Arrow, alignLeft) { }
        public IconTextContentControlSmall(UserControl icon, string text, double size, Cursor cursor, bool alignLeft)
        {
            InitializeComponent();
            // A size of zero or less leaves the icon unscaled. A 32 by 24 icon with size 16 scales
            // by 0.5 and 0.667, filling a 16 by 16 box.
            if (size > 0)
            {
                ScaleTransform scale = new ScaleTransform();
                scale.ScaleX = size / icon.Width;
                scale.ScaleY = size / icon.Height;
                icon.RenderTransform = scale;
                this.Height = size;
            }
            Icon.Content = icon;
            Text.Text = text;
            // Right alignment fixes the width at 300, moves the icon to the right and keeps a
            // 32-pixel right margin on the text for it.
            if (!alignLeft)
            {
                this.Width = 300;
                Icon.HorizontalAlignment = HorizontalAlignment.Right;
                Text.Margin = new Thickness(0, Text.Margin.Top, 32, Text.Margin.Bottom);
            }
            this.Loaded += new RoutedEventHandler(IconTextContentControl_Loaded);
            // The same cursor is set on the icon, the text and the control so it shows over the
            // whole row.
            Icon.Cursor = cursor;
            Text.Cursor = cursor;
            this.Cursor = cursor;
        }

        private void IconTextContentControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        internal void Dispose()
        {
            this.Icon.Content = null;
            // A new delegate for the same instance method compares equal, so this removes the
            // handler added in the constructor.
            this.Loaded -= new RoutedEventHandler(IconTextContentControl_Loaded);
        }
    }
}
