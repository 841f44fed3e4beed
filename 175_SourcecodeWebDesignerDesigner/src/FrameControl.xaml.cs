using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class FrameControl : UserControl
    {
        // Built here as FrameControl.xaml lays it out: WPF gives a XAML-compiled control its own
        // name scope, and the views that place named elements inside a FrameControl fail (MC3093).
        private readonly Grid LayoutRoot = new Grid();
        private readonly TextBlock Caption = new TextBlock { Margin = new Thickness(8, 0, 0, 0), Padding = new Thickness(2, 0, 2, 0), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };

        public FrameControl()
        {
            LayoutRoot.Children.Add(new Border { BorderBrush = new SolidColorBrush(Color.FromRgb(0xA0, 0xA0, 0xA0)), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(3), Margin = new Thickness(0, 8, 0, 0) });
            LayoutRoot.Children.Add(Caption);
            Content = LayoutRoot;
        }

        /// <summary>
        /// Caption shown over the top border of the frame.
        /// </summary>
        public string Text
        {
            get { return Caption.Text; }
            set { Caption.Text = value; }
        }
    }
}
