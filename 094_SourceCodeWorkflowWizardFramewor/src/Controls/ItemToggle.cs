/*
 * Draws a 16 by 16 rounded, gradient-filled button with two stacked chevrons that point down or
 * up, and flips them on each left-button release. A click toggles the state, redraws all four line
 * paths through SwapArrow and then raises Click. Setting Expanded redraws the same way but raises
 * nothing. The hand cursor shows only while the pointer is over the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SourceCode.Workflow.WizardFramework.Controls
{
	internal class ItemToggle : Border
	{
		/// <summary>
		/// Two line segments that meet at (3.5,4) and form a 7 by 4 V; each arrow path takes one
		/// segment, points 0 to 1 and points 2 to 3.
		/// </summary>
		Point[] _downArrowData =
		{
		new Point(0,0),
		new Point(3.5,4),
		new Point(3.5,4),
		new Point(7,0)
		};

		/// <summary>
		/// Mirror of the down arrow: the segments meet at (3.5,0), so the V is inverted.
		/// </summary>
		Point[] _upArrowData =
		{
		new Point(0,4),
		new Point(3.5,0),
		new Point(3.5,0),
		new Point(7,4)
		};

		Canvas _topPath;
		Path _top1;
		Path _top2;
		Canvas _bottomPath;
		Path _bottom1;
		Path _bottom2;
		Canvas _host;
		/// <summary>
		/// False draws down arrows and true draws up arrows; a new control starts with down arrows.
		/// </summary>
		bool _toggled;

		public event MouseButtonEventHandler Click;

		public ItemToggle()
		{
			_top1 = new Path();
			_top1.Data = new LineGeometry(_downArrowData[0], _downArrowData[1]);
			_top1.Stroke = Brushes.Black;
			_top1.StrokeThickness = 1;

			_top2 = new Path();
			_top2.Data = new LineGeometry(_downArrowData[2], _downArrowData[3]);
			_top2.Stroke = Brushes.Black;
			_top2.StrokeThickness = 1;

			_topPath = new Canvas();
			_topPath.Width = 7;
			_topPath.Height = 4;
			_topPath.Children.Add(_top1);
			_topPath.Children.Add(_top2);

			_bottom1 = new Path();
			_bottom1.Data = new LineGeometry(_downArrowData[0], _downArrowData[1]);
			_bottom1.Stroke = Brushes.Black;
			_bottom1.StrokeThickness = 1;

			_bottom2 = new Path();
			_bottom2.Data = new LineGeometry(_downArrowData[2], _downArrowData[3]);
			_bottom2.Stroke = Brushes.Black;
			_bottom2.StrokeThickness = 1;

			_bottomPath = new Canvas();
			_bottomPath.Width = 7;
			_bottomPath.Height = 4;
			_bottomPath.Children.Add(_bottom1);
			_bottomPath.Children.Add(_bottom2);

			_host = new Canvas();
			_host.Width = 16;
			_host.Height = 16;
			_host.Children.Add(_topPath);
			_host.Children.Add(_bottomPath);

			// The chevron tops sit at 3 and 7, four units apart, and share a left offset of 3.5,
			// so the two canvases stack into a double arrow.
			Canvas.SetTop(_topPath, 3);
			Canvas.SetLeft(_topPath, 3.5);
			Canvas.SetTop(_bottomPath, 7);
			Canvas.SetLeft(_bottomPath, 3.5);

			LinearGradientBrush brush = new LinearGradientBrush();
			brush.GradientStops.Add(new GradientStop(Color.FromRgb(250, 250, 250), 0.00));
			brush.GradientStops.Add(new GradientStop(Color.FromRgb(180, 180, 180), 1.00));

			Background = brush;
			BorderBrush = Brushes.Gray;
			BorderThickness = new Thickness(1);
			CornerRadius = new CornerRadius(8);
			Width = 16;
			Height = 16;
			Child = _host;
		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			this.Cursor = Cursors.Hand;
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			this.Cursor = Cursors.Arrow;
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);

			// The state flips before Click is raised, so handlers that read Expanded see the new
			// value.
			_toggled = !_toggled;

			SwapArrow(_toggled);

			if (Click != null)
				Click(this, e);
		}

		void SwapArrow(bool side)
		{
			if (side)
			{
				_top1.Data = new LineGeometry(_upArrowData[0], _upArrowData[1]);
				_top2.Data = new LineGeometry(_upArrowData[2], _upArrowData[3]);
				_bottom1.Data = new LineGeometry(_upArrowData[0], _upArrowData[1]);
				_bottom2.Data = new LineGeometry(_upArrowData[2], _upArrowData[3]);
			}
			else
			{
				_top1.Data = new LineGeometry(_downArrowData[0], _downArrowData[1]);
				_top2.Data = new LineGeometry(_downArrowData[2], _downArrowData[3]);
				_bottom1.Data = new LineGeometry(_downArrowData[0], _downArrowData[1]);
				_bottom2.Data = new LineGeometry(_downArrowData[2], _downArrowData[3]);
			}
		}

		/// <summary>
		/// Setting this only redraws the arrows; unlike a click, it raises no Click event.
		/// </summary>
		public bool Expanded
		{
			get
			{
				return _toggled;
			}
			set
			{
				_toggled = value;
				SwapArrow(value);
			}
		}
	}
}
