/*
 * Shows an icon beside a text label as one control. Every constructor overload chains into the
 * six-argument constructor. That constructor can scale the icon to a given size, switch to a
 * right-aligned layout, set the font size and apply one cursor everywhere. Dispose removes the
 * icon and unhooks the Loaded handler, and BoldText makes the label bold.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
namespace SourceCode.WebDesigner.DesignerPlugin.General.Client
{
	public partial class IconTextContentControl : UserControl
	{
		/// <summary>
		/// A size of -1 skips scaling, because the main constructor scales only when size is
		/// greater than 0. The chain also supplies an arrow cursor, left alignment and the XAML
		/// font size.
		/// </summary>
		public IconTextContentControl(UserControl icon, string text) : this(icon, text, -1)
		{
		}

		public IconTextContentControl(UserControl icon, string text, double size) : this(icon, text, size, Cursors.Arrow, true, double.NaN)
		{
		}

		public IconTextContentControl(UserControl icon, string text, bool alignLeft) : this(icon, text, -1, Cursors.Arrow, alignLeft, double.NaN)
		{
		}

		/// <summary>
		/// This runs after the chained constructor, so the new left margin replaces the XAML value
		/// while top, right and bottom stay as they were.
		/// </summary>
		public IconTextContentControl(UserControl icon, string text, double size, double textLeftMargin) : this(icon, text, size, Cursors.Arrow, true, double.NaN)
		{
			Text.Margin = new Thickness(textLeftMargin, Text.Margin.Top, Text.Margin.Right, Text.Margin.Bottom);
		}

		public IconTextContentControl(UserControl icon, string text, double size, double textLeftMargin, double fontSize) : this(icon, text, size, Cursors.Arrow, true, fontSize)
		{
			// A NaN margin keeps the margin from the XAML.
			if (!double.IsNaN(textLeftMargin))
			{
				Text.Margin = new Thickness(textLeftMargin, Text.Margin.Top, Text.Margin.Right, Text.Margin.Bottom);
			}
		}

		public IconTextContentControl(UserControl icon, string text, double size, Cursor cursor, bool alignLeft, double fontSize)
		{
			// Required to initialize variables
			InitializeComponent();
			// Scaling fits the icon into a size-by-size box. For example, a 32x32 icon with size
			// 16 gets ScaleX and ScaleY of 0.5, and the control height becomes 16.
			if (size > 0)
			{
				ScaleTransform scaleTransform = new ScaleTransform();
				scaleTransform.ScaleX = size / icon.Width;
				scaleTransform.ScaleY = size / icon.Height;
				icon.RenderTransform = scaleTransform;
				this.Height = size;
			}
			this.Icon.Content = icon;
			this.Text.Text = text;
			// The right-aligned layout fixes the width at 300, pushes the icon to the right edge
			// and gives the text a left margin of 0 and a right margin of 32.
			if (!alignLeft)
			{
				this.Width = 300;
				Icon.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
				Text.Margin = new Thickness(0, Text.Margin.Top, 32, Text.Margin.Bottom);
			}
			// NaN means the font size from the XAML is kept.
			if (!double.IsNaN(fontSize))
			{
				this.Text.FontSize = fontSize;
			}
			this.Loaded += new RoutedEventHandler(IconTextContentControl_Loaded);
			// The same cursor goes on the icon, the text and the control itself, so the pointer
			// shape stays the same over the whole area.
			Icon.Cursor = cursor;
			Text.Cursor = cursor;
			this.Cursor = cursor;
		}

		void IconTextContentControl_Loaded(object sender, RoutedEventArgs e)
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
		/// <summary>
		/// Clearing Content detaches the icon that was passed in from this control. It also removes
		/// the Loaded handler added in the constructor.
		/// </summary>
		internal void Dispose()
		{
			this.Icon.Content = null;
			this.Loaded -= IconTextContentControl_Loaded;
		}

		internal void BoldText()
		{
			this.Text.FontWeight = FontWeights.Bold;
		}
	}
}
