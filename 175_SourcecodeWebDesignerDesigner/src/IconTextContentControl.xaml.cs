using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class IconTextContentControl : UserControl
    {
        #region Constructors
        #region public IconTextContentControl(UserControl Icon, string text)
        /// <summary>
        /// Creates a new instance of IconTextContentControl
        /// </summary>
        /// <param name="icon">The icon to use as lead image</param>
        /// <param name="text">The icon text</param>
        public IconTextContentControl(UserControl icon, string text)
            : this(icon, text, -1, Cursors.Arrow, true, double.NaN)
        {
        } 
        #endregion

        #region public IconTextContentControl(UserControl icon, string text, bool alignLeft)
        /// <summary>
        /// Creates a new instance of IconTextContentControl
        /// </summary>
        /// <param name="icon">The icon to use as lead image</param>
        /// <param name="text">The icon text</param>
        /// <param name="alignLeft">If true the icon and text controls will be left aligned</param>
        public IconTextContentControl(UserControl icon, string text, bool alignLeft)
            : this(icon, text, -1, Cursors.Arrow, alignLeft, double.NaN)
        {
        } 
        #endregion

        #region public IconTextContentControl(UserControl icon, string text, double size)
        /// <summary>
        /// Creates a new instance of IconTextContentControl
        /// </summary>
        /// <param name="icon">The icon to use as lead image</param>
        /// <param name="text">The icon text</param>
        /// <param name="size">The size of the icon. If -1 the default icon size is used.</param>
        public IconTextContentControl(UserControl icon, string text, double size)
            : this(icon, text, size, Cursors.Arrow, true, double.NaN)
        {
        }
        #endregion

        #region public IconTextContentControl(UserControl icon, string text, double size, double textLeftMargin)
        /// <summary>
        /// Creates a new instance of IconTextContentControl
        /// </summary>
        /// <param name="icon">The icon to use as lead image</param>
        /// <param name="text">The icon text</param>
        /// <param name="size">The size of the icon. If -1 the default icon size is used.</param>
        /// <param name="textLeftMargin">The left margin of the textblock</param>
        public IconTextContentControl(UserControl icon, string text, double size, double textLeftMargin)
            : this(icon, text, size, Cursors.Arrow, true, double.NaN)
        {
            // This replaces only the left margin of the text, so a custom icon width can be
            // cleared.
            Text.Margin = new Thickness(textLeftMargin, Text.Margin.Top, Text.Margin.Right, Text.Margin.Bottom);
        }
        #endregion

        #region public IconTextContentControl(UserControl icon, string text, double size, double textLeftMargin, double fontSize)
        /// <summary>
        /// Creates a new instance of IconTextContentControl
        /// </summary>
        /// <param name="icon">The icon to use as lead image</param>
        /// <param name="text">The icon text</param>
        /// <param name="size">The size of the icon. If -1 the default icon size is used.</param>
        /// <param name="textLeftMargin">The left margin of the textblock</param>
        public IconTextContentControl(UserControl icon, string text, double size, double textLeftMargin, double fontSize)
            : this(icon, text, size, Cursors.Arrow, true, fontSize)
        {
            // NaN keeps the default 24-pixel left margin.
            if (!double.IsNaN(textLeftMargin))
            {
                Text.Margin = new Thickness(textLeftMargin, Text.Margin.Top, Text.Margin.Right, Text.Margin.Bottom);
            }
        }
        #endregion

        #region public IconTextContentControl(UserControl icon, string text, double size, Cursor cursor, bool alignLeft)
        /// <summary>
        /// Creates a new instance of IconTextContentControl
        /// </summary>
        /// <param name="icon">The icon to use as lead image</param>
        /// <param name="text">The icon text</param>
        /// <param name="size">The size of the icon. If -1 the default icon size is used.</param>
        /// <param name="cursor">The mouse cursor type</param>
        /// <param name="alignLeft">If true the icon and text controls will be left aligned</param>
        /// <param name="fontSize">The font size to use for the text</param>
        public IconTextContentControl(UserControl icon, string text, double size, Cursor cursor, bool alignLeft, double fontSize)
        {
            InitializeComponent();

            // A size of 0 or less, such as -1, keeps the icon's own size. Otherwise the icon is
            // scaled to size on both axes; for example, a 16-wide icon at size 24 gets a scale of
            // 1.5. Icon.Width must be set, since NaN or 0 would give an invalid scale.
            if (size > 0)
            {
                ScaleTransform scaleTransform = new ScaleTransform();
                scaleTransform.ScaleX = size / icon.Width;
                scaleTransform.ScaleY = size / icon.Height;
                icon.RenderTransform = scaleTransform;
                Height = size;
            }

            Icon.Content = icon;

            Text.Text = text;

            // Right alignment fixes the width at 300 and puts the icon on the right, leaving a
            // 32-pixel right margin for the text beside it.
            if (!alignLeft)
            {
                this.Width = 300;
                Icon.HorizontalAlignment = HorizontalAlignment.Right;
                Text.Margin = new Thickness(0, Text.Margin.Top, 32, Text.Margin.Bottom);
            }
            if (!double.IsNaN(fontSize))
            {
                this.Text.FontSize = fontSize;
            }

            // Dispose detaches this handler again.
            this.Loaded += new RoutedEventHandler(IconTextContentControl_Loaded);

            this.Icon.Cursor = cursor;
            this.Text.Cursor = cursor;
            this.Cursor = cursor;
        } 
        #endregion
        #endregion

        private void IconTextContentControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region Events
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
        #endregion

        #region Dispose
        /// <summary>
        /// Releases the icon so it can be reparented elsewhere.
        /// </summary>
        internal void Dispose()
        {
            this.Icon.Content = null;

            this.Loaded -= new RoutedEventHandler(IconTextContentControl_Loaded);
        }
        #endregion

        internal void BoldText()
        {
            Text.FontWeight = FontWeights.Bold;
        }
    }
}
