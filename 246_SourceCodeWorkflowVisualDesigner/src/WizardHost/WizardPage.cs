/*
 * Shows one page of a wizard as a small live thumbnail and drives the switch to that page. The
 * thumbnail is 42 units tall with the page's aspect ratio, and it is painted with a VisualBrush of
 * the page, so it shows the page as it currently looks. Hovering a page that is not current opens
 * a larger preview tooltip, and releasing the mouse on the thumbnail or clicking that preview goes
 * through GotoPage. ShowPage animates a page-sized copy from the thumbnail or preview into the
 * host's page container while the old content fades out, and OnTooltipReachedDestination then puts
 * the real page in place. The host's IsStillShowingPage flag is set by ShowPage and cleared in
 * ShowAsActivePage, and GotoPage does nothing while it is set, so only one transition runs at a
 * time. Pressing and moving the mouse on a thumbnail starts a drag of the page's data.
 */
namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Media;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Framework.Design;
    using System.IO;
    using System.Windows;
    using System.Windows.Shapes;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using SourceCode.Framework;

    /// <summary>
    /// Wraps a wizard page.
    /// </summary>
    class WizardPage : Canvas, IDisposable
    {
        /// <summary>
        /// The real page element; the same object is both the source of the VisualBrushes and the
        /// child placed into the host's page container.
        /// </summary>
        private SourceCode.Workflow.WizardFramework.WizardPage _page;
        private VisualBrush _toolTipBrush;
        private WizardHost _wizardHost;
        private Rectangle _pagePreviewContainerRect;
        /// <summary>
        /// Black selection outline; it is only among the children while this page is the active
        /// one.
        /// </summary>
        private Rectangle _selectionInner;

        /// <summary>
        /// Flag to tell if the app is busy showing the tooltip page.
        /// </summary>
        private bool _busyShowing;
        /// <summary>
        /// Thumbnail height and the preview tooltip's width, in device-independent units.
        /// </summary>
        private readonly double PageSize = 42;
        private readonly double PagePreviewSize = 350;

        /// <summary>
        /// Gets the page that this represents as an AM wizard page.
        /// </summary>
        internal SourceCode.Workflow.WizardFramework.WizardPage AMWizardPage
        {
            get { return _page; }
        }

        /// <summary>
        /// Initializes a new instance of the WizardPage class.
        /// </summary>
        /// <param name="page"></param>
        public WizardPage(SourceCode.Workflow.WizardFramework.WizardPage page, WizardHost wizardHost)
        {
            WizardHostLayoutData data = WizardHost.LayoutData;
            _wizardHost = wizardHost;
            _page = page;
            // Puts the page at the top left of whatever Canvas later hosts it, which is the main
            // area's page container.
            Canvas.SetLeft(_page, 0);
            Canvas.SetTop(_page, 0);
            // A page with no set size takes the main area's client size, so the ratios below
            // always have a definite height to work with.
            if (Double.IsNaN(_page.Width))
                _page.Width = wizardHost.MainArea.ClientAreaWidth;          
            if (Double.IsNaN(_page.Height))
                _page.Height = wizardHost.MainArea.ClientAreaHeight;         
            this.Height = PageSize;
            // The width keeps the page's aspect ratio: a 600x400 page gives 600 * 42 / 400 = 63
            // wide by 42 tall.
            this.Width = page.Width * (PageSize / _page.Height);
            this.Cursor = Cursors.Hand;
            this.Background = new SolidColorBrush(Colors.White) { Opacity = 0.4 };

            // Filled rectangle 4 larger at offset -2, which forms a 2-unit grey frame around the
            // thumbnail.
            Rectangle outerRect = new Rectangle();
            outerRect.Width = this.Width+4;
            outerRect.Height = this.Height+4;
            outerRect.Fill = new SolidColorBrush(Color.FromRgb(225, 225, 224));
            Canvas.SetTop(outerRect, -2);
            Canvas.SetLeft(outerRect, -2);
            this.Children.Add(outerRect);

            _selectionInner = new Rectangle();
            _selectionInner.Width = this.Width + 2;
            _selectionInner.Height = this.Height + 2;
            _selectionInner.Stroke = Brushes.Black;
            _selectionInner.StrokeThickness = 1;
            Canvas.SetLeft(_selectionInner, -1);
            Canvas.SetTop(_selectionInner, -1);
            // The top z-index keeps the outline above the preview and the border whenever
            // ShowAsActivePage adds it.
            Panel.SetZIndex(_selectionInner, int.MaxValue);

            _pagePreviewContainerRect = new Rectangle();
            _pagePreviewContainerRect.Height = PageSize;
            _pagePreviewContainerRect.Width = page.Width * (PageSize /_page.Height);
            // A VisualBrush paints the page's current look, so the thumbnail follows its changes
            // without copying it.
            _pagePreviewContainerRect.Fill = new VisualBrush(_page);
            Canvas.SetTop(_pagePreviewContainerRect, 1);
            Canvas.SetLeft(_pagePreviewContainerRect, 1);
            this.Children.Add(_pagePreviewContainerRect);

            Rectangle border = new Rectangle();
            border.Width = this.Width+2;
            border.Height = this.Height+2;
            border.RadiusX = 1;
            border.RadiusY = 1;
            border.Stroke = new SolidColorBrush(data.BorderColor);
            this.Children.Add(border);
        }



        /// <summary>
        /// Raises the MouseEnter event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // No preview is offered for the page that is already showing.
            if (_page == _wizardHost.CurrentWizard.CurrentPage)
                DisableTooltip();
            else
                CreateTooltip();
        }


        /// <summary>
        /// Raises the MouseLeave event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            DisableTooltip();
        }


        /// <summary>
        /// Builds a new tooltip each time, showing the page scaled to 350 wide with the same scale
        /// on both axes. A 600x400 page gets a scale of 350 / 600 ≈ 0.583 and a preview about
        /// 350x234. StaysOpen and the click handler let the user click the preview to go to the
        /// page.
        /// </summary>
        internal void CreateTooltip()
        {
            double scaleX = PagePreviewSize / _page.Width;
            double scaleY = scaleX;
            Canvas can = new Canvas();
            _toolTipBrush = new VisualBrush(_page);
            can.Background = _toolTipBrush;
            can.Width = _page.Width;
            can.Height = _page.Height + 1;
            can.LayoutTransform = new ScaleTransform(scaleX, scaleY);
            this.ToolTip = new ToolTip();
            (this.ToolTip as ToolTip).BorderBrush = Brushes.Black;
            can.Opacity = 0.9;
            (this.ToolTip as ToolTip).Content = can;
            (this.ToolTip as ToolTip).StaysOpen = true;
            (this.ToolTip as ToolTip).MouseLeftButtonDown += new MouseButtonEventHandler(OnTooltipClicked);
            (this.ToolTip as ToolTip).Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
            (this.ToolTip as ToolTip).CustomPopupPlacementCallback = new System.Windows.Controls.Primitives.CustomPopupPlacementCallback(PlaceTooltip);
            (this.ToolTip as ToolTip).PlacementTarget = _wizardHost;
            (this.ToolTip as ToolTip).Padding = new System.Windows.Thickness(0);
            (this.ToolTip as ToolTip).Cursor = Cursors.Hand;
            (this.ToolTip as ToolTip).HasDropShadow = false;
            (this.ToolTip as ToolTip).Background = new SolidColorBrush(Colors.White) { Opacity = 0.6 };
        }


        /// <summary>
        /// Returns one placement point relative to the host, which is the placement target. Y is
        /// minus the preview's desired (scaled) height, and X is shifted left by any overflow past
        /// the main and wizard areas' combined width. For example, a thumbnail at X 700 with a
        /// 350-wide preview and a combined width of 900 overflows by 150, so X becomes -150.
        /// </summary>
        private System.Windows.Controls.Primitives.CustomPopupPlacement[] PlaceTooltip(Size popupSize, Size targetSize, Point offset)
        {
            ToolTip tt = this.ToolTip as ToolTip;
            Point locationFromParent = new Point(0, -(tt.Content as Canvas).DesiredSize.Height);
            Point locationFromApp = this.TranslatePoint(new Point(0, 0), _wizardHost);
            if (locationFromApp.X + (tt.Content as Canvas).DesiredSize.Width > _wizardHost.MainArea.Width + _wizardHost.WizardArea.Width)
                locationFromParent.X = -(locationFromApp.X + (tt.Content as Canvas).DesiredSize.Width - (_wizardHost.MainArea.Width + _wizardHost.WizardArea.Width));

            return new System.Windows.Controls.Primitives.CustomPopupPlacement[] {
                new System.Windows.Controls.Primitives.CustomPopupPlacement(locationFromParent, System.Windows.Controls.Primitives.PopupPrimaryAxis.None)
            };          
        }

        /// <summary>
        /// Destroys the tooltip.
        /// </summary>
        internal void DisableTooltip()
        {
            this.ToolTip = null;
        }


        /// <summary>
        /// Show this wizard page as the active page.
        /// </summary>
        /// <param name="tooltipStartPoint">The tooltip start point.</param>
        internal void ShowPage(Point tooltipStartPoint)
        {
            // Animates this page's own image.
            ShowPage(tooltipStartPoint, _page);
        }

        /// <summary>
        /// Shows this page as the active page from the current tooltip start point.
        /// </summary>
        /// <param name="tooltipStartPoint">The top left point of the movable page.</param>
        internal void ShowPage(Point tooltipStartPoint, SourceCode.Workflow.WizardFramework.WizardPage page)
        {
            // Shows a page as the active page: a page-sized mover painted with the page starts at
            // the preview's scale (or the thumbnail's when the preview is closed) and grows to
            // full size. At the same time it slides to the page container's spot, and the
            // container fades to transparent; all of this takes 200 ms. The fade's Completed event
            // drives the rest in OnTooltipReachedDestination.
            try
            {
                if (_wizardHost.CurrentWizard == null)
                    return;

                // Stays set until ShowAsActivePage clears it, and blocks GotoPage meanwhile.
                _wizardHost.IsStillShowingPage = true;
                if (this.ToolTip == null)
                    CreateTooltip();
                double animTime = 200;
                _wizardHost.PageMover.Width = page.Width;
                _wizardHost.PageMover.Height = page.Height;
                _wizardHost.PageMover.Background = new VisualBrush(page);
                // An open preview sets the start scale to its own uniform 350 / width on both
                // axes; otherwise the start scale is the thumbnail's ratio on each axis.
                double scaleX = (this.ToolTip as ToolTip).IsVisible ? PagePreviewSize / page.Width : this.Width / page.Width;
                double scaleY = (this.ToolTip as ToolTip).IsVisible ? PagePreviewSize / page.Width : this.Height / page.Height;
                _wizardHost.PageMover.LayoutTransform = new ScaleTransform(scaleX, scaleY);
                Canvas.SetLeft(_wizardHost.PageMover, tooltipStartPoint.X);
                Canvas.SetTop(_wizardHost.PageMover, tooltipStartPoint.Y);
                _wizardHost.PageMover.Visibility = System.Windows.Visibility.Visible;
                Point tooltipTopLeft = (this.ToolTip as ToolTip).IsVisible ?
                    (this.ToolTip as ToolTip).TranslatePoint(new Point(0, 0), _wizardHost)
                    : TranslatePoint(new Point(0, 0), _wizardHost);
                // The target point adds the page container's offset within the main area to the
                // main area's offset within the host.
                Point destinationPoint = new Point(Canvas.GetLeft(_wizardHost.MainArea) + Canvas.GetLeft(_wizardHost.MainArea.PageContainer),
                    Canvas.GetTop(_wizardHost.MainArea) + Canvas.GetTop(_wizardHost.MainArea.PageContainer));

                DoubleAnimation da = new DoubleAnimation(tooltipTopLeft.X, destinationPoint.X, new Duration(TimeSpan.FromMilliseconds(animTime)));             
                da.FillBehavior = FillBehavior.HoldEnd;
                // Compose hands off from any animation already running on these properties rather
                // than cutting it off.
                _wizardHost.PageMover.BeginAnimation(Canvas.LeftProperty, da, HandoffBehavior.Compose);
                da = new DoubleAnimation(tooltipTopLeft.Y, destinationPoint.Y, new Duration(TimeSpan.FromMilliseconds(animTime)));
                _wizardHost.PageMover.BeginAnimation(Canvas.TopProperty, da, HandoffBehavior.Compose);
                da = new DoubleAnimation(scaleX, 1, new Duration(TimeSpan.FromMilliseconds(animTime)));
                _wizardHost.PageMover.LayoutTransform.BeginAnimation(ScaleTransform.ScaleXProperty, da, HandoffBehavior.Compose);
                da = new DoubleAnimation(scaleY, 1, new Duration(TimeSpan.FromMilliseconds(animTime)));                
                _wizardHost.PageMover.LayoutTransform.BeginAnimation(ScaleTransform.ScaleYProperty, da, HandoffBehavior.Compose);
                // Only the container's fade is watched for completion, because all five animations
                // share the same 200 ms duration.
                da = new DoubleAnimation(0,  new Duration(TimeSpan.FromMilliseconds(animTime)));
                da.Completed += new EventHandler(OnTooltipReachedDestination);
                _wizardHost.MainArea.PageContainer.BeginAnimation(OpacityProperty, da);
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// Raises the MouseLeftButtonDown event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);            
        }

        /// <summary>
        /// Raises the MouseLeftButtonUp event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);            
            // A disabled page ignores the click.
            if (((IWizardPage)_page).Enabled)
                GotoPage(Mouse.GetPosition(_wizardHost));
        }

        /// <summary>
        /// Starts dragging the page's data when the left button is held down.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Moving with the left button held starts a drag of the page's serialized data; a page
            // with no data object is not draggable. DoDragDrop does not return until the drag
            // ends.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Stream data = _page.GetDataObject();
                if (data != null)
                {
                    DataObject dataObject = new DataObject();
                    dataObject.SetData(ClipBoardFormats.CF_PersistableObjectFormat, data);
                    DragDrop.DoDragDrop(this, dataObject, DragDropEffects.All);
                }
            }
        }

        /// <summary>
        /// Shows the current active page.
        /// </summary>
        /// <param name="point"></param>
        private void GotoPage(Point point)
        {
            try
            {
                // Nothing happens when the page is already current, when a show is in progress, or
                // while a transition is still running.
                if (_page == _wizardHost.CurrentWizard.CurrentPage)
                    return;
                else
                {
                    if (_busyShowing)
                        return;                                        
                    if (_wizardHost.IsStillShowingPage)
                        return;
                    
                    SourceCode.Workflow.WizardFramework.WizardPage oldPage = _wizardHost.CurrentWizard.CurrentPage as SourceCode.Workflow.WizardFramework.WizardPage;
                    // The wizard sees the new current page first; the page area is only asked to
                    // show it if the assignment really changed it.
                    _wizardHost.CurrentWizard.CurrentPage = this._page;
                    if (_wizardHost.CurrentWizard.CurrentPage != oldPage)
                    {
                        _wizardHost.PageArea.HideAllPagesAsActivePages();
                        _busyShowing = true;
                        _wizardHost.PageArea.ShowPage(_wizardHost.CurrentWizard.CurrentPage);
                        _busyShowing = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// Raise when the tooltip is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTooltipClicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Subtracting the mouse position in the preview from its position in the host
                // gives the preview's top left in host coordinates.
                Point p1 = Mouse.GetPosition(sender as IInputElement);
                Point p2 = Mouse.GetPosition(_wizardHost);
                GotoPage(new Point(p2.X - p1.X, p2.Y - p1.Y));

                e.Handled = true;
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// Raised when the tooltip getting to our destination.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTooltipReachedDestination(object sender, EventArgs e)
        {
            // Finishes the transition: the mover is hidden and its animations removed, along with
            // the container's fade, which brings the container back to its own opacity. The
            // container's old content is then swapped for the real page, before the page area
            // marks the current page active and focus returns to the host.
            try
            {
                // A disposed page has no host, so a late Completed event is ignored.
                if (_wizardHost == null)
                    return;
                _wizardHost.PageMover.Visibility = System.Windows.Visibility.Collapsed;
                _wizardHost.PageMover.BeginAnimation(Canvas.LeftProperty, null);
                _wizardHost.PageMover.BeginAnimation(Canvas.TopProperty, null);
                _wizardHost.PageMover.LayoutTransform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                _wizardHost.MainArea.PageContainer.BeginAnimation(OpacityProperty, null);
                _wizardHost.MainArea.PageContainer.Children.Clear();
                _wizardHost.MainArea.PageContainer.Children.Add(_page);
                _busyShowing = false;
                _wizardHost.PageArea.ShowCurrentActivePage();
                _wizardHost.DoFocus();
                
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// Checks to see if the drag point is over this canvas.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        internal bool IsMouseOverOnDrag(DragEventArgs e)
        {
            // Counts the point as over the thumbnail when it lies within its width and height,
            // edges included.
            Point p = e.GetPosition(this);
            if (p.X >= 0 && p.X <= this.Width && p.Y >= 0 && p.Y <= this.Height)              
                return true;
            return false;
        }

        /// <summary>
        /// Hides this wizard page as the active page.
        /// </summary>
        internal void HideAsActivePage()
        {
            // Adding and removing the outline are each checked first, so repeat calls leave a
            // single copy or none.
            if (this.Children.Contains(_selectionInner))
                this.Children.Remove(_selectionInner);
        }

        /// <summary>
        /// Shows this wizard page as the active page.
        /// </summary>
        internal void ShowAsActivePage()
        {
            if (!this.Children.Contains(_selectionInner))
                this.Children.Add(_selectionInner);

            // Once the outline shows, old errors are hidden, button states refreshed and the page
            // told it is displayed. The transition flag is cleared last, which lets GotoPage run
            // again.
            _wizardHost.HideAllK2Errors();
            _wizardHost.MainArea.UpdateButtonEnabledAppearances();
            _wizardHost.CurrentWizard.CurrentPage.AfterPageDisplayed();

            _wizardHost.IsStillShowingPage = false;            
        }

        ~WizardPage()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose unhooks the tooltip's click handler; both paths drop the host
        /// and page references, which OnTooltipReachedDestination checks for.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.ToolTip != null && this.ToolTip is ToolTip)
                {
                    (this.ToolTip as ToolTip).MouseLeftButtonDown -= new MouseButtonEventHandler(OnTooltipClicked);                   
                }
            }

            _wizardHost = null;
            _page = null;
        }
    }
}
