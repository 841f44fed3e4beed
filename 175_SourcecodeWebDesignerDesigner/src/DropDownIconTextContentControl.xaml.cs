/*
 * Shows a caller-supplied icon next to a text label, with an optional icon scale, cursor, font
 * size, text margin and right alignment. The shorter constructors fill defaults and pass them to
 * the six-argument one: no scaling (-1), an arrow cursor, left alignment and an unchanged font
 * size (NaN). The two with a text margin then adjust it afterwards. Dispose releases the icon so
 * it can be hosted elsewhere.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class DropDownIconTextContentControl : UserControl
    {
        public DropDownIconTextContentControl(UserControl icon, string text) : this(icon, text, -1, Cursors.Arrow, true, double.NaN) { }
        public DropDownIconTextContentControl(UserControl icon, string text, double size) : this(icon, text, size, Cursors.Arrow, true, double.NaN) { }
        public DropDownIconTextContentControl(UserControl icon, string text, bool alignLeft) : this(icon, text, -1, Cursors.Arrow, alignLeft, double.NaN) { }
        /// <summary>
        /// The margin is applied without a NaN check here, unlike the five-argument form below,
        /// which skips the change when textLeftMargin is NaN.
        /// </summary>
        public DropDownIconTextContentControl(UserControl icon, string text, double size, double textLeftMargin) : this(icon, text, size, Cursors.Arrow, true, double.NaN) { Text.Margin = new Thickness(textLeftMargin, Text.Margin.Top, Text.Margin.Right, Text.Margin.Bottom); }
        public DropDownIconTextContentControl(UserControl icon, string text, double size, double textLeftMargin, double fontSize) : this(icon, text, size, Cursors.Arrow, true, fontSize) { if (!double.IsNaN(textLeftMargin)) Text.Margin = new Thickness(textLeftMargin, Text.Margin.Top, Text.Margin.Right, Text.Margin.Bottom); }

        public DropDownIconTextContentControl(UserControl icon, string text, double size, Cursor cursor, bool alignLeft, double fontSize)
        {
            InitializeComponent();

            // Scales the icon so both sides fit size. For example, size 24 on a 48 by 32 icon
            // gives ScaleX 0.5 and ScaleY 0.75. The icon's Width and Height must be set, otherwise
            // the ratios are not numbers.
            if (size > 0)
            {
                ScaleTransform st = new ScaleTransform();
                st.ScaleX = size / icon.Width;
                st.ScaleY = size / icon.Height;
                icon.RenderTransform = st;
                this.Height = size;
            }

            // Clears any earlier content before the new icon is placed.
            if (Icon.Content != null)
            {
                Icon.Content = null;
            }

            Icon.Content = icon;
            Text.Text = text;
            // Right alignment fixes the control at 300 wide, pushes the icon right and keeps 32
            // units between the text and the right edge.
            if (!alignLeft)
            {
                this.Width = 300;
                Icon.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                Text.Margin = new Thickness(0, Text.Margin.Top, 32, Text.Margin.Bottom);
            }

            if (!double.IsNaN(fontSize))
            {
                Text.FontSize = fontSize;
            }

            Loaded += new RoutedEventHandler(IconTextContentControl_Loaded);

            Icon.Cursor = cursor;
            Text.Cursor = cursor;
            this.Cursor = cursor;
        }



        void IconTextContentControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        internal void Dispose()
        {
            Icon.Content = null;

            // Removing a new delegate works because delegates with the same target and method
            // compare equal.
            Loaded -= new RoutedEventHandler(IconTextContentControl_Loaded);
        }

        /// <summary>
        /// Bolds the text.
        /// </summary>
        internal void BoldText()
        {
            Text.FontWeight = System.Windows.FontWeights.Bold;
        }
    }
}
