using System;
using System.Windows;
using System.Windows.Controls;

namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// Make the outcome rules wizard DropDownListControl drop down items content control
    /// </summary>
    public partial class DropDownListItemControl : UserControl, IDisposable
    {
        #region Private Fields

        DropDownListControl _parent;
        object _tag;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DropDownListItemControl"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="text">The text.</param>
        /// <param name="image">The image.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="isFancy">if set to <c>true</c> [is fancy].</param>
        /// <param name="alignLeft">if set to <c>true</c> [align left].</param>
        /// <param name="isItalic">if set to <c>true</c> [is italic].</param>
        public DropDownListItemControl(DropDownListControl parent, string text, UserControl image, object tag, bool isFancy, bool alignLeft, bool isItalic)
        {
            _parent = parent;
            _tag = tag;
            
            // Required to initialize variables
            InitializeComponent();

            if (image != null)
            {
                Button.Content = text;
                // The 22 pixel left margin leaves room for the icon drawn beside the text.
                Button.Margin = new Thickness(22, 0, 0, 0);
                Icon.Content = image;
                Icon.Visibility = Visibility.Visible;
                Button.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                Button.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            }
            else
            {
                Button.Content = text;
                // Italic styling only applies to items without an image.
                if (isItalic)
                {
                    Button.FontStyle = FontStyles.Italic;
                    Button.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 175, 180, 183));
                }
            }

            // Fancy items show the highlight rectangle and use a fixed height of 26, matching the
            // 26 used by the list's height calculation.
            if (isFancy)
            {
                FancyRectangle.Visibility = Visibility.Visible;
                Height = 26;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the tag.
        /// </summary>
        public object Tag
        {
            get { return _tag; }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the Click event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void Button_Click(object sender, RoutedEventArgs e)
        {
            _parent.OnItemSelected(this);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Text
        {
            get
            {
                // Content is either a plain string or a DropDownIconTextContentControl; any other
                // content makes this throw.
                if(Button.Content is string)
                    return Button.Content as string;
                return (Button.Content as DropDownIconTextContentControl).Text.Text;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            if(Button.Content is DropDownIconTextContentControl)
                (Button.Content as DropDownIconTextContentControl).Dispose();
            Icon.Content = null;
            _tag = null;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Fixes the fansy height.
        /// </summary>
        internal void FixFansyHeight()
        {
            Button.Margin = new Thickness(0, 0, 0, 0);
        }
        
        #endregion
        #region Event Handlers                                                                         

        void UserControl_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _parent.OnItemSelected(this);
        }

        #endregion
        #region Internal Methods                                                                       

        /// <summary>
        /// Fixes the last item icon margin.
        /// </summary>
        internal void FixLastItemIconMargin()
        {
            if (Icon.Content != null)
            {
                // Adds one pixel to the bottom margin; calling it again adds another pixel each
                // time.
                Icon.Margin = new Thickness(Icon.Margin.Left, Icon.Margin.Top, Icon.Margin.Right, Icon.Margin.Bottom + 1);
            }
        }
        #endregion
        #region Event Handlers

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A hidden, non-wrapping copy of the text is measured against the button to detect
            // truncation.
            TextBlock textBlock = new TextBlock();
            textBlock.FontFamily = Button.FontFamily;
            textBlock.FontSize = Button.FontSize;
            textBlock.Text = Button.Content as string;
            textBlock.TextWrapping = TextWrapping.NoWrap;

            LayoutRoot.Children.Add(textBlock);
            // UpdateLayout forces measurement so ActualWidth is valid before the comparison.
            this.UpdateLayout();

            // Ten pixels of the button width are treated as padding; if the text is wider than
            // what remains, the full text becomes the tooltip.
            if (Button.ActualWidth - 10 < textBlock.ActualWidth)
            {
                System.Windows.Controls.ToolTipService.SetToolTip(this, Button.Content as string);
            }
            LayoutRoot.Children.Remove(textBlock);
        }
        #endregion
    }
}
