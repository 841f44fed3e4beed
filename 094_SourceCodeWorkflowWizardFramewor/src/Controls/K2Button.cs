using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading;
using System.Windows.Input;

namespace SourceCode.Workflow.WizardFramework.Controls
{
	/// <summary>
	/// New Button Class to allow for consistant styling.
	/// </summary>
	public class K2Button : ContentControl
	{

		#region Global Variables
		/// <summary>
		/// Root visual of the control: holds the outline rectangle under the inner border, and
		/// carries the drop shadow.
		/// </summary>
		private Canvas _button;
		private Rectangle _border;
		private Border _inside;
		private Label _text;
		private bool _isEnabled;
		private Size _defaultSize = new Size(80,26);

		private LinearGradientBrush _normalColor;
		private LinearGradientBrush _hoverColor;
		private Brush _normalBorder;
		private Brush _hoverBorder;

		private DropShadowBitmapEffect _shadow;

		public delegate void OnClick(object sender, EventArgs e);
		public event OnClick Click;

		/// <summary>
		/// Size.Empty makes the sized constructor fall back to the 80 x 26 default.
		/// </summary>
		public K2Button():this(Size.Empty)
		{

		}

		public K2Button(Size size)
		{
			_isEnabled = true;
			if (size.IsEmpty)
			{
				Width = _defaultSize.Width;
				Height = _defaultSize.Height;
			}
			else
			{
				this.Width = size.Width;
				this.Height = size.Height;
			}

			_border = new Rectangle();
			_button = new Canvas();		
			_button.VerticalAlignment = VerticalAlignment.Center;
			_button.HorizontalAlignment = HorizontalAlignment.Center;
			_inside = new Border();
			_inside.VerticalAlignment = VerticalAlignment.Center;
			_inside.HorizontalAlignment = HorizontalAlignment.Center;
			_text = new Label();
			_text.FontFamily = new FontFamily("Arial");
			_text.FontWeight = FontWeights.Normal;
			_text.FontSize = 12;
			_text.VerticalContentAlignment = VerticalAlignment.Center;
			_text.HorizontalContentAlignment = HorizontalAlignment.Center;
			_shadow = new DropShadowBitmapEffect();
			
			_shadow.ShadowDepth = 2;
			_shadow.Softness = 0;
			_shadow.Color = Colors.DarkGray;
			_shadow.Direction = 315;

			GradientStopCollection NormalGradientStops = new GradientStopCollection();
			NormalGradientStops.Add(new GradientStop(Colors.White, 0));
			NormalGradientStops.Add( new GradientStop(Colors.White, 0.2));
			NormalGradientStops.Add( new GradientStop(Color.FromRgb(218,218,218), 1));
			_normalColor = new LinearGradientBrush(NormalGradientStops, new Point(0,0), new Point(0,1));
			
			GradientStopCollection HoverGradientStops = new GradientStopCollection();
			HoverGradientStops.Add(new GradientStop(Colors.White, 0));
			HoverGradientStops.Add(new GradientStop(Color.FromRgb(252,218,132), 1));
			_hoverColor = new LinearGradientBrush(HoverGradientStops, new Point(0.5,0), new Point(0.5, 1));
			_normalBorder = new SolidColorBrush(Color.FromRgb(156, 156, 168));
			_hoverBorder = Brushes.Orange;

			_border.Fill = Brushes.White;
			_border.StrokeThickness = 1;
			_border.RadiusX = 4;
			_border.RadiusY = 4;

			_inside.Child = _text;
			_inside.CornerRadius = new CornerRadius(4);

			_button.Children.Add(_border);
			_button.Children.Add(_inside);
			// Inset of 2 on each side pairs with Render making _inside 4 smaller than the control,
			// so the outline rectangle shows as a frame.
			Canvas.SetTop(_inside,2);
			Canvas.SetLeft(_inside, 2);

			AddChild(_button);
		}

		public K2Button(string Caption):this()
		{
			_text.Content = Caption;			
		}

		/// <summary>
		/// Takes the element's Width and Height as the size; if both are NaN the Size is not Empty,
		/// so the default size is not applied.
		/// </summary>
		public K2Button(FrameworkElement element):this(new Size(element.Width, element.Height))
		{
			// Replaces the caption label, so the Caption setter no longer changes what is shown.
			_inside.Child = element;
		}

		/// <summary>
		/// The caption cast runs before the null check below, so a null button fails in the chained
		/// constructor, and non-string content throws on the cast.
		/// </summary>
		public K2Button(Button button):this((string)button.Content)
		{
			if (button != null)
			{
                double dLeft = 0;
                double dTop = 0;

                // Always check for valid height and width
                if (button.Height >= 0 && button.Width >= 0)
                {
                    // We can now reset the size of the button to what it was created with.
                    this.Width = button.Width;
                    this.Height = button.Height;
                }

                // Read before the button leaves its parent; unset attached values come back as NaN
                // and are copied as they are.
                dLeft = Canvas.GetLeft(button);
                dTop = Canvas.GetTop(button);
                
				HorizontalAlignment = button.HorizontalAlignment;
				HorizontalContentAlignment = button.HorizontalAlignment;

				VerticalAlignment = button.VerticalAlignment;
				VerticalContentAlignment = button.VerticalContentAlignment;
                
				if (button.Parent is Canvas)
				{
					Canvas canvas = (Canvas)button.Parent;
					
                    // NaN.ToString() is "NaN", so this tests for an unset (auto) width.
                    if ((button.Width.ToString() == "NaN"))                    
                        this.Width = 76;
					
                    if ((button.Height.ToString() == "NaN"))					
                        this.Height = 26;


					// Removing and then adding puts the new control last in the canvas children,
					// which can change its z-order.
					canvas.Children.Remove(button);
					canvas.Children.Add(this);
					Canvas.SetLeft(this, dLeft);
					Canvas.SetTop(this, dTop);
				}
				else if (button.Parent is Grid)
				{
					Grid gd = (Grid) button.Parent;
					if (gd.ColumnDefinitions.Count > 0 || gd.RowDefinitions.Count > 0)
					{
						// declare grid column and row properties so we can re-apply them to the new button that is taking the place of the last.
						int iGridColumn = Grid.GetColumn(button);
						int iGridRow = Grid.GetRow(button);

						// copy the margin, if there is any.
						if (button.Margin.Top > 0 || button.Margin.Left > 0 || 
							button.Margin.Right > 0 || button.Margin.Bottom > 0)
						{
							this.Margin = button.Margin;
						}
						else
						{
							// no margin so we need to check to see whether we should set the home grid row
							// and column width
							if (iGridColumn < gd.ColumnDefinitions.Count && gd.ColumnDefinitions[iGridColumn].Width.IsAbsolute)
								this.Width = gd.ColumnDefinitions[iGridColumn].Width.Value;
							if (iGridRow < gd.RowDefinitions.Count && gd.RowDefinitions[iGridRow].Height.IsAbsolute)
								this.Height = gd.RowDefinitions[iGridRow].Height.Value;
						}
						
						gd.Children.Remove(button);
						gd.Children.Add(this);

						// Re-apply the grid column and row values.						
						Grid.SetColumn(this, iGridColumn);						
						// The row and column are read before removal because the attached values
						// are tied to the old button.
						Grid.SetRow(this, iGridRow);
						
					}
					else
					{
						gd.Children.Remove(button);
						gd.Children.Add(this);
					}
					
				}
				else if (button.Parent is StackPanel)
				{
					StackPanel stack = ((StackPanel) button.Parent);					
					UIElement[] uiElementCollection = new UIElement[stack.Children.Count];

					for (int i = 0; i < stack.Children.Count; i++)
					{
						// Matching is by reference to the button passed in, so only that button
						// is replaced by this control.
						if (stack.Children[i] == button)                        
							uiElementCollection[i] = this;											
						else                        
							uiElementCollection[i] = stack.Children[i];						
					}

					// The children are rebuilt in their old order so the replacement keeps the
					// button's slot in the stack.
					stack.Children.Clear();

					for(int j = 0; j<uiElementCollection.Length;j++)					
						stack.Children.Add(uiElementCollection[j]);					

					// A StackPanel ignores Canvas attached positions, so these only matter if the
					// control is later moved into a canvas.
					Canvas.SetLeft(this, dLeft);
					Canvas.SetTop(this, dTop);
				}

				// Last check before leaving constructor

				if (this.Width.ToString() == "NaN")				
					this.Width = 76;
								
				if (this.Height.ToString() == "NaN")				
					this.Height = 26;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Initial Rendering of the button
		/// </summary>
		private void Render()
		{
			// Sizes are copied on every render so the visuals follow the current Width and Height;
			// Width must be set, because a NaN Width gives NaN sizes for the parts.
			_button.Width = this.Width;
			_button.Height = this.Height;
			_button.BitmapEffect = _shadow;
			
			_border.Stroke = _normalBorder;			
			_border.Width = this.Width;
			_border.Height = this.Height;
			
			// With the default 80 x 26, the inner area is 76 x 22.
			_inside.Width = this.Width - 4;
			_inside.Height = this.Height - 4;
			_inside.Background = _normalColor;
		}

		/// <summary>
		/// Mouse Hover Method
		/// </summary>
		private void Hover()
		{
			
		}

		#endregion

		#region Overidden Methods

		/// <summary>
		/// OnRender Delegate Method
		/// </summary>
		/// <param name="drawingContext"></param>
		protected override void OnRender(DrawingContext drawingContext)
		{			
			Render();
		}

		/// <summary>
		/// OnMouseEnter Delegate Method
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseEnter(MouseEventArgs e)
		{			
			if (_isEnabled)
			{
				_inside.Background = _hoverColor;
				_border.Stroke = _hoverBorder;
			}
		}

		/// <summary>
		/// OnMouseLeave Delegate Method
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseLeave(MouseEventArgs e)
		{			
			if (_isEnabled)
			{
				_inside.Background = _normalColor;
				_border.Stroke = _normalBorder;
			}
		}

		/// <summary>
		/// OnMouseLeftButtonDown Delegate Method
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{			
			if (_isEnabled)
			{
				_button.BitmapEffect = null;
				// Blocks the UI thread for 80 ms to hold the pressed look; events are not
				// processed during the wait.
				Thread.Sleep(80);
			}
		}

		/// <summary>
		/// OnMouseLeftButtonUp Delegate Method
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{			
			if (_isEnabled)
			{
				// Click is raised on button-up even if the press started outside the control,
				// because the mouse is not captured.
				_button.BitmapEffect = _shadow;
				Thread.Sleep(80);
				if (Click != null)
					Click(this, e);
			}
		}

		#endregion

		#region Public Properties
		/// <summary>
		/// Determine wether the button is Enabled or not
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				// The new state only affects the hover, press and click handlers; the Render call
				// resets the brushes, so a hover highlight is cleared when the state changes.
				_isEnabled = value;
				if (value)
				{
					this.Opacity = 1;
					Render();
				}
				else
				{
					this.Opacity = 0.5;
					Render();
				}
			}
		}

		/// <summary>
		/// This property is write-only, so the caption cannot be read back.
		/// </summary>
		public string Caption
		{
			set
			{
				_text.Content = value;
			}
		}
		#endregion
	}
}
