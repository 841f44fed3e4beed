/*
 * Builds the vertical column beside the main and page areas, showing one icon per wizard from the
 * host, with up and down buttons that page a ScrollViewer whose scrollbars are hidden.
 * RefreshWizards fills the icons, and HighlightCurrentWizard marks the icon for the host's current
 * wizard. The OnPageArea methods grow or shrink the column, its border, its scroller and its down
 * button together when the page strip opens or closes. The constructor reads the heights of the
 * host's MainArea and PageArea, so both must exist before this area is created.
 */
using SourceCode.Workflow.WizardFramework;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Workflow.Design;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media.Animation;
using System;

namespace SourceCode.Workflow.VisualDesigners.WizardHost
{

    internal class WizardHostWizardArea : Canvas, IDisposable
    {
        private WizardHost _parentWizardHost;
        private Canvas _scrollUpButton;
        private Canvas _scrollDownButton;
        private StackPanel _wizardIconsContainer;
        private ScrollViewer _scroller;
        private Rectangle _border;
        private bool _isVisible;
        private double _wizardIconsContainerYOffset;

        internal WizardHostWizardArea(WizardHost parentWizardHost)
        {
            _parentWizardHost = parentWizardHost;
            WizardHostLayoutData layoutData = WizardHost.LayoutData;
            this.Width = 54;
            // Spans the main area and the page strip, less one pixel; with the 54-high strip that
            // is the main area's height plus 53.
            this.Height = _parentWizardHost.MainArea.Height + _parentWizardHost.PageArea.Height - 1;
            _isVisible = true;

            _border = new Rectangle();
            _border.RadiusX = 4;
            _border.RadiusY = 4;
            _border.Width = this.Width - 2;
            _border.Height = this.Height - 2;
            _border.Stroke = new SolidColorBrush(layoutData.BorderColor);
            // Gradient angle 0, so the blend runs horizontally, across the column.
            LinearGradientBrush lgb = new LinearGradientBrush(
                                        new GradientStopCollection()
                                            {
                                                new GradientStop(System.Windows.Media.Colors.White, -0.2),
                                                new GradientStop(layoutData.DefaultColorForScrollAreas, 2.5)
                                            }, 0);
            _border.Fill = lgb;
            Canvas.SetLeft(_border, 1);
            Canvas.SetTop(_border, 1);
            this.Children.Add(_border);

            // GetScrollUpButton already stores the new canvas in the field; this assignment stores
            // the same object again.
            _scrollUpButton = GetScrollUpButton();
            _scrollUpButton.MouseLeftButtonUp += new MouseButtonEventHandler(_scrollUpButton_MouseLeftButtonUp);
            _scrollUpButton.MouseEnter += new MouseEventHandler(_scrollUpButton_MouseEnter);
            _scrollUpButton.MouseLeave += new MouseEventHandler(_scrollUpButton_MouseLeave);
            Canvas.SetLeft(_scrollUpButton, 3);
            Canvas.SetTop(_scrollUpButton, 3);
            this.Children.Add(_scrollUpButton);

            _scrollDownButton = GetScrollDownButton();
            _scrollDownButton.MouseLeftButtonUp += new MouseButtonEventHandler(_scrollDownButton_MouseLeftButtonUp);
            _scrollDownButton.MouseEnter += new MouseEventHandler(_scrollDownButton_MouseEnter);
            _scrollDownButton.MouseLeave += new MouseEventHandler(_scrollDownButton_MouseLeave);
            // The down button sits 21 above the bottom: its 17 height, the 3-pixel margin and one
            // more pixel.
            Canvas.SetTop(_scrollDownButton, this.Height - 21);
            Canvas.SetLeft(_scrollDownButton, 3);
            this.Children.Add(_scrollDownButton);

            _scroller = new ScrollViewer();
            _scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            _scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            _wizardIconsContainer = new StackPanel();
            _wizardIconsContainer.Orientation = Orientation.Vertical;
            _scroller.Content = _wizardIconsContainer;
            // The scroller starts at 23, just below the up button, and is 47 shorter than the area
            // (17 for the down button plus 30), so it ends 3 pixels above the down button.
            _scroller.Height = this.Height - _scrollDownButton.Height - 30;
            _scroller.Width = this.Width - 8;
            this.Children.Add(_scroller);
            Canvas.SetLeft(_scroller, 4);
            Canvas.SetTop(_scroller, 23);

            RefreshWizards();
        }

        /// <summary>
        /// Creates the canvas once and caches it in the field; later calls return the same canvas.
        /// </summary>
        private Canvas GetScrollUpButton()
        {
            if (_scrollUpButton == null)
            {
                Canvas c = new Canvas();
                c.Width = 48;
                c.Height = 17;
                c.Background = new VisualBrush(Utilities.CreateBitmapFromResource(WizardHostResources.ScrollWizardsUp));
                _scrollUpButton = c;
            }
            return _scrollUpButton;
        }

        private Canvas GetScrollDownButton()
        {
            if (_scrollDownButton == null)
            {
                Canvas c = new Canvas();
                c.Width = 48;
                c.Height = 17;
                c.Background = new VisualBrush(Utilities.CreateBitmapFromResource(WizardHostResources.ScrollWizardsDown));
                _scrollDownButton = c;
            }
            return _scrollDownButton;
        }

        /// <summary>
        /// Clears and rebuilds the icon list in the order GetWizards returns; an error goes to
        /// Utilities.DisplayError and leaves the icons added before the failure.
        /// </summary>
        internal void RefreshWizards()
        {
            try
            {
                _wizardIconsContainer.Children.Clear();
                foreach (SourceCode.Framework.IPropertyWizard iWizard in _parentWizardHost.GetWizards())
                {
                    // set up a wizard icon
                    WizardIcon wi = new WizardIcon(_parentWizardHost, iWizard);
                    Canvas.SetLeft(wi, 10);
                    Canvas.SetTop(wi, 10);
                    // add this icon to the wizard area
                    _wizardIconsContainer.Children.Add(wi);
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// True when the drag point, taken in this area's coordinates, lies within its width and
        /// height, edges included.
        /// </summary>
        internal bool IsMouseOverOnDrag(DragEventArgs e)
        {
            Point p = e.GetPosition(this);
            if (p.X >= 0 && p.X <= this.Width && p.Y >= 0 && p.Y <= this.Height)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shrinks the column, border and scroller at once by the strip height plus 2 (56 for the
        /// 54-high strip) and lifts the down button by the same amount, keeping its gap to the
        /// bottom. Each call shrinks again.
        /// </summary>
        internal void OnPageAreaClosing()
        {
            this.Height = this.Height - _parentWizardHost.PageArea.Height - 2;
            Canvas.SetTop(_scrollDownButton, Canvas.GetTop(_scrollDownButton) - _parentWizardHost.PageArea.Height - 2);
            _border.Height = _border.Height - _parentWizardHost.PageArea.Height - 2;
            _scroller.Height = _scroller.Height - _parentWizardHost.PageArea.Height - 2;
        }

        /// <summary>
        /// Animated form of the shrink. The animations hold their end values, so those sizes stay
        /// in force over later local values, and a following open reads these animated heights as
        /// its start. HeightProperty named through this class is the inherited FrameworkElement
        /// property, so it also applies to the rectangle and the scroller.
        /// </summary>
        internal void OnPageAreaClosing(Duration duration)
        {
            DoubleAnimation da = new DoubleAnimation(this.Height - _parentWizardHost.PageArea.Height - 2,
                            duration, FillBehavior.HoldEnd);
            this.BeginAnimation(WizardHostWizardArea.HeightProperty, da);
            da = new DoubleAnimation(Canvas.GetTop(_scrollDownButton) - _parentWizardHost.PageArea.Height - 2,
                            duration, FillBehavior.HoldEnd);
            _scrollDownButton.BeginAnimation(Canvas.TopProperty, da);
            da = new DoubleAnimation(_border.Height - _parentWizardHost.PageArea.Height - 2,
                            duration, FillBehavior.HoldEnd);
            _border.BeginAnimation(WizardHostWizardArea.HeightProperty, da);
            da = new DoubleAnimation(_scroller.Height - _parentWizardHost.PageArea.Height - 2,
                            duration, FillBehavior.HoldEnd);
            _scroller.BeginAnimation(WizardHostWizardArea.HeightProperty, da);
        }

        /// <summary>
        /// Reverses the animated shrink by adding the same strip height plus 2 back, starting from
        /// the current, possibly animated, values.
        /// </summary>
        internal void OnPageAreaOpening(Duration duration)
        {
            DoubleAnimation da = new DoubleAnimation(this.Height + _parentWizardHost.PageArea.Height + 2,
                            duration, FillBehavior.HoldEnd);
            this.BeginAnimation(WizardHostWizardArea.HeightProperty, da);
            da = new DoubleAnimation(Canvas.GetTop(_scrollDownButton) + _parentWizardHost.PageArea.Height + 2,
                            duration, FillBehavior.HoldEnd);
            _scrollDownButton.BeginAnimation(Canvas.TopProperty, da);
            da = new DoubleAnimation(_border.Height + _parentWizardHost.PageArea.Height + 2,
                            duration, FillBehavior.HoldEnd);
            _border.BeginAnimation(WizardHostWizardArea.HeightProperty, da);
            da = new DoubleAnimation(_scroller.Height + _parentWizardHost.PageArea.Height + 2,
                            duration, FillBehavior.HoldEnd);
            _scroller.BeginAnimation(WizardHostWizardArea.HeightProperty, da);
        }

        /// <summary>
        /// Highlights the icon whose wizard is the host's current wizard and unhighlights the rest;
        /// children that are not WizardIcon are skipped.
        /// </summary>
        internal void HighlightCurrentWizard()
        {
            foreach (FrameworkElement fe in _wizardIconsContainer.Children)
            {
                if (fe is WizardIcon)
                {
                    if ((fe as WizardIcon).Wizard == _parentWizardHost.CurrentWizard)
                    {
                        (fe as WizardIcon).Highlight();
                    }
                    else
                    {
                        (fe as WizardIcon).Unhighlight();
                    }
                }
            }
        }
        /// <summary>
        /// The finalizer passes false, so only the references are dropped and the handlers stay
        /// attached.
        /// </summary>
        ~WizardHostWizardArea()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true, it removes the six mouse handlers from the two buttons; the button
        /// and host references are dropped in either case.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_scrollUpButton != null)
                {
                    _scrollUpButton.MouseLeftButtonUp -= _scrollUpButton_MouseLeftButtonUp;
                    _scrollUpButton.MouseEnter -= _scrollUpButton_MouseEnter;
                    _scrollUpButton.MouseLeave -= _scrollUpButton_MouseLeave;
                }

                if (_scrollDownButton != null)
                {
                    _scrollDownButton.MouseLeftButtonUp -= _scrollDownButton_MouseLeftButtonUp;
                    _scrollDownButton.MouseEnter -= _scrollDownButton_MouseEnter;
                    _scrollDownButton.MouseLeave -= _scrollDownButton_MouseLeave;
                }
            }
            _scrollDownButton = null;
            _scrollUpButton = null;
            _parentWizardHost = null;
        }


        void _scrollUpButton_MouseLeave(object sender, MouseEventArgs e)
        {
            _scrollUpButton.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        void _scrollUpButton_MouseEnter(object sender, MouseEventArgs e)
        {
            _scrollUpButton.Cursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// PageUp and PageDown move the viewer by one viewport height, which lets the buttons
        /// scroll the icons even though the scrollbars are hidden.
        /// </summary>
        void _scrollUpButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _scroller.PageUp();
        }

        void _scrollDownButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _scroller.PageDown();
        }

        /// <summary>
        /// The down button's enter and leave handlers set the cursor on the whole area, while the
        /// up button's handlers set it on the button itself.
        /// </summary>
        void _scrollDownButton_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        void _scrollDownButton_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }
    }
}
