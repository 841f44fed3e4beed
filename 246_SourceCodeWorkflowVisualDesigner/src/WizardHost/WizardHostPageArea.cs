/*
 * Shows the current wizard's visible pages as a horizontal strip of thumbnails inside a rounded,
 * gradient-filled box, with a scroll button at each end. RefreshPages rebuilds the thumbnails from
 * the host's current wizard. ShowPage and ShowCurrentPage mark one thumbnail as the shown page and
 * scroll toward it, while ChangeVisibility and ChangeEnabled react to page state changes.
 * Scrolling moves the inner container canvas by one thumbnail step and shifts its clip rectangle
 * the other way, so the visible window stays over the same part of the strip; the completion
 * handlers then replace the held animations with plain values. The host must already have a
 * MainArea, because the constructor sizes the strip from it.
 */
using SourceCode.Workflow.WizardFramework;
using System.Windows.Controls;
using SourceCode.Workflow.Design;
using System.Windows.Media;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System;

namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    internal class WizardHostPageArea : Canvas, IDisposable
    {
        private WizardHost _parentWizardHost;
        private Rectangle _border;
        private bool _isVisible;
        private Canvas _pageContainer;
        private Canvas _scrollLeftButton;
        private Canvas _scrollRightButton;
        /// <summary>
        /// Targets of the scroll animation in progress, kept so the completion handler can write
        /// them as plain values once the animation is removed.
        /// </summary>
        private double _newPageContainerLeft;
        private Rect _newPageContainerClip;
        /// <summary>
        /// Raised when the thumbnail last passed through ShowPage is unloaded; ShowPage moves the
        /// handler, so only the shown thumbnail is watched.
        /// </summary>
        internal event OnPageUnloadedDelegate OnPageUnloaded;

        public WizardHostPageArea(WizardHost parentWizardHost)
        {
            WizardHostLayoutData layoutData = WizardHost.LayoutData;
            _parentWizardHost = parentWizardHost;
            // Ten pixels narrower than the host's main area; the height is fixed at 54, and the
            // wizard area resizes itself by this height.
            this.Width = parentWizardHost.MainArea.Width - 10;
            this.Height = 54;
            _isVisible = true;

            _border = new Rectangle();
            _border.RadiusX = 4;
            _border.RadiusY = 4;
            _border.Width = this.Width - 2;
            _border.Height = this.Height - 2;
            _border.Stroke = new SolidColorBrush(layoutData.BorderColor);
            // Vertical gradient (angle 90) from white to the scroll-area colour; the stops lie
            // outside 0..1, so only the middle part of the blend is visible.
            LinearGradientBrush lgb = new LinearGradientBrush(
                                        new GradientStopCollection()
                                            {
                                                new GradientStop(System.Windows.Media.Colors.White, -0.2),
                                                new GradientStop(layoutData.DefaultColorForScrollAreas, 2)
                                            }, 90);
            _border.Fill = lgb;
            Canvas.SetLeft(_border, 1);
            Canvas.SetTop(_border, 1);
            this.Children.Add(_border);

            _scrollLeftButton = GetScrollLeftButton(layoutData.ButtonColor);
            Canvas.SetLeft(_scrollLeftButton, 3);
            Canvas.SetTop(_scrollLeftButton, 3);
            _scrollLeftButton.MouseLeftButtonDown += new MouseButtonEventHandler(_scrollLeftButton_MouseLeftButtonDown);
            this.Children.Add(_scrollLeftButton);

            _scrollRightButton = GetScrollRightButton(layoutData.ButtonColor);
            // The right button sits 3 pixels in from the right edge; the left button's width is
            // used here because both buttons are built 17 wide.
            Canvas.SetLeft(_scrollRightButton, this.Width - _scrollLeftButton.Width - 3);
            Canvas.SetTop(_scrollRightButton, 3);
            _scrollRightButton.MouseLeftButtonDown += new MouseButtonEventHandler(_scrollRightButton_MouseLeftButtonDown);
            this.Children.Add(_scrollRightButton);

            _pageContainer = new Canvas();
            // The container starts just past the left button, at Left 18; the scroll-left handler
            // and CheckScrollability treat a Left below the button width as scrolled away from
            // this start.
            Canvas.SetLeft(_pageContainer, _scrollLeftButton.Width + 1);
            Canvas.SetTop(_pageContainer, 0);
            RectangleGeometry rg = new RectangleGeometry(new Rect(0, 0, 0, 0));
            _pageContainer.Clip = rg;
            ((_pageContainer.Clip as RectangleGeometry)).Rect = new Rect(3, 0, this.Width - 46, this.Height);
            this.Children.Add(_pageContainer);
        }

        /// <summary>
        /// Scrolls one step right unless the last thumbnail's right edge, measured in this canvas,
        /// already lies inside the clip width. The step is the first thumbnail's width plus the 17
        /// button pixels, the same spacing RefreshPages uses between thumbnails. For example, with
        /// a 40-wide thumbnail the step is 57: the container moves from 18 to -39 and the clip left
        /// from 3 to 60 over 100 ms.
        /// </summary>
        void _scrollRightButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point p = (_pageContainer.Children[_pageContainer.Children.Count - 1] as FrameworkElement).TranslatePoint(new Point(0, 0), this);
            double clipWidth = (_pageContainer.Clip as RectangleGeometry).Rect.Width;
            if (p.X + (_pageContainer.Children[_pageContainer.Children.Count - 1] as FrameworkElement).Width < clipWidth)
            {
                return;
            }
            double offset = (_pageContainer.Children[0] as Canvas).Width + _scrollLeftButton.Width;
            _newPageContainerLeft = Canvas.GetLeft(_pageContainer) - offset;
            DoubleAnimation da = new DoubleAnimation(_newPageContainerLeft, new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
            da.Completed += new EventHandler(OnScrolledRight);
            _pageContainer.BeginAnimation(Canvas.LeftProperty, da);
            double oldClipLeft = (_pageContainer.Clip as RectangleGeometry).Rect.Left;
            double newClipWidth = (_pageContainer.Clip as RectangleGeometry).Rect.Width;
            // Moving the clip by the same offset the container moves keeps the visible window over
            // the same screen area while the content slides under it.
            _newPageContainerClip = new Rect(oldClipLeft + offset, 0, newClipWidth, this.Height);
            RectAnimation ra = new RectAnimation(_newPageContainerClip, new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
            _pageContainer.Clip.BeginAnimation(RectangleGeometry.RectProperty, ra);
        }

        /// <summary>
        /// Returns if Dispose has already nulled the container. The held animations are removed
        /// first because a HoldEnd animation keeps overriding any local value; the stored targets
        /// are then set as plain values, so later reads of Left and the clip start from them.
        /// </summary>
        private void OnScrolledRight(object sender, EventArgs e)
        {
            if (_pageContainer == null)
                return;
            _pageContainer.BeginAnimation(Canvas.LeftProperty, null);
            Canvas.SetLeft(_pageContainer, _newPageContainerLeft);
            _pageContainer.Clip.BeginAnimation(RectangleGeometry.RectProperty, null);
            ((_pageContainer.Clip as RectangleGeometry)).Rect = _newPageContainerClip;
            CheckScrollability();
        }

        void _scrollLeftButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Scrolls back only while the container is left of its start at 18; each left step
            // undoes exactly one right step, since both use the same offset.
            if (Canvas.GetLeft(_pageContainer) < _scrollLeftButton.Width)
            {
                double offset = (_pageContainer.Children[0] as Canvas).Width + _scrollLeftButton.Width;
                _newPageContainerLeft = Canvas.GetLeft(_pageContainer) + offset;
                DoubleAnimation da = new DoubleAnimation(_newPageContainerLeft, new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
                da.Completed += new EventHandler(OnScrolledLeft);
                _pageContainer.BeginAnimation(Canvas.LeftProperty, da);
                double oldClipLeft = (_pageContainer.Clip as RectangleGeometry).Rect.Left;
                double newClipWidth = (_pageContainer.Clip as RectangleGeometry).Rect.Width;
                _newPageContainerClip = new Rect(oldClipLeft - offset, 0, newClipWidth, this.Height);
                RectAnimation ra = new RectAnimation(_newPageContainerClip, new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
                _pageContainer.Clip.BeginAnimation(RectangleGeometry.RectProperty, ra);
            }
        }

        /// <summary>
        /// Same finish as OnScrolledRight, applied after a left scroll.
        /// </summary>
        private void OnScrolledLeft(object sender, EventArgs e)
        {
            if (_pageContainer == null)
                return;
            _pageContainer.BeginAnimation(Canvas.LeftProperty, null);
            Canvas.SetLeft(_pageContainer, _newPageContainerLeft);
            _pageContainer.Clip.BeginAnimation(RectangleGeometry.RectProperty, null);
            ((_pageContainer.Clip as RectangleGeometry)).Rect = _newPageContainerClip;
            CheckScrollability();
        }

        /// <summary>
        /// Gives each button a hand cursor when it can still scroll and an arrow when it cannot,
        /// using the same tests as the two click handlers. It reads the last child, so it expects
        /// at least one thumbnail.
        /// </summary>
        private void CheckScrollability()
        {
            if (Canvas.GetLeft(_pageContainer) < _scrollLeftButton.Width + 1)
            {
                _scrollLeftButton.Cursor = System.Windows.Input.Cursors.Hand;
            }
            else
            {
                _scrollLeftButton.Cursor = System.Windows.Input.Cursors.Arrow;
            }

            Point p = (_pageContainer.Children[_pageContainer.Children.Count - 1] as FrameworkElement).TranslatePoint(new Point(0, 0), this);
            double clipWidth = (_pageContainer.Clip as RectangleGeometry).Rect.Width;
            if (p.X + (_pageContainer.Children[_pageContainer.Children.Count - 1] as FrameworkElement).Width > clipWidth)
            {
                _scrollRightButton.Cursor = System.Windows.Input.Cursors.Hand;
            }
            else
            {
                _scrollRightButton.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Takes at most one scroll step toward the current page's thumbnail: right if its right
        /// edge passes the clip width, left if it starts left of this canvas. The click handlers
        /// are called with null arguments, which they do not read. Every child is cast to
        /// WizardPage, matching what RefreshPages adds.
        /// </summary>
        private void EnsureCurrentThumbnailVisible()
        {
            foreach (WizardPage page in _pageContainer.Children)
            {
                if (page.AMWizardPage == _parentWizardHost.CurrentWizard.CurrentPage)
                {
                    int index = _pageContainer.Children.IndexOf(page);
                    Point p = (_pageContainer.Children[index] as FrameworkElement).TranslatePoint(new Point(0, 0), this);
                    double clipWidth = (_pageContainer.Clip as RectangleGeometry).Rect.Width;
                    if (p.X + (_pageContainer.Children[index] as FrameworkElement).Width > clipWidth)
                    {
                        _scrollRightButton_MouseLeftButtonDown(null, null);
                        return;
                    }
                    if (p.X < 0)
                    {
                        _scrollLeftButton_MouseLeftButtonDown(null, null);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the unload handler from every thumbnail, then shows the one whose wizard page
        /// equals pageToShow and watches only that one, so OnPageUnloaded follows the shown page.
        /// If no thumbnail matches, nothing is shown and none is watched. Errors are reported
        /// through Utilities.DisplayError rather than thrown.
        /// </summary>
        internal void ShowPage(SourceCode.Framework.IWizardPage pageToShow)
        {
            try
            {
                foreach (WizardPage page in _pageContainer.Children)
                {
                    page.Unloaded -= wp_Unloaded;
                }
                foreach (WizardPage page in _pageContainer.Children)
                {
                    if (page.AMWizardPage == pageToShow)
                    {
                        ShowCurrentPage(page);
                        page.Unloaded += wp_Unloaded;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        void wp_Unloaded(object sender, RoutedEventArgs e)
        {
            if (OnPageUnloaded != null)
            {
                OnPageUnloaded();
            }
        }

        /// <summary>
        /// Rebuilds the thumbnails from the current wizard's pages, skipping invisible ones. Each
        /// page must be a WizardFramework.WizardPage; any other type fails the cast, and the catch
        /// ends the rebuild with the thumbnails added so far.
        /// </summary>
        internal void RefreshPages(bool showDefaultPage)
        {
            try
            {
                _pageContainer.Children.Clear();
                int counter = 0;
                foreach (SourceCode.Framework.IWizardPage iWizardPage in _parentWizardHost.CurrentWizard.Pages)
                {
                    SourceCode.Workflow.WizardFramework.WizardPage wizardPage = (SourceCode.Workflow.WizardFramework.WizardPage)iWizardPage;
                    // set up a wizard page thumbnail
                    WizardPage wpf = new WizardPage(wizardPage, _parentWizardHost);
                    // set up its position in the page container
                    if (iWizardPage.Visible)
                    {
                        // counter counts only visible pages, so thumbnails stay evenly spaced with
                        // no gaps for hidden ones; with a 40-wide thumbnail they land at 9, 66 and
                        // 123.
                        Canvas.SetLeft(wpf, (counter) * (wpf.Width + _scrollLeftButton.Width) + 9);
                        Canvas.SetTop(wpf, 6);
                        counter++;
                        // add this page to the page area
                        _pageContainer.Children.Add(wpf);
                    }
                }
                if (_pageContainer.Children.Count > 0)
                {
                    // The strip is resized to end 5 pixels past the last thumbnail, using the
                    // first thumbnail's width: for three 40-wide thumbnails, 123 + 40 + 5 = 168.
                    this.Width = Canvas.GetLeft(_pageContainer.Children[_pageContainer.Children.Count - 1]) + (_pageContainer.Children[0] as Canvas).Width + 5;
                }
                else
                {
                    this.Width = 0;
                }

                if (_pageContainer.Children.Count > 0)
                {
                    // When asked, the first visible page becomes the wizard's current page and is
                    // shown; with false, the current page and the unload watch are left as they
                    // were.
                    if (showDefaultPage)
                    {
                        _parentWizardHost.CurrentWizard.CurrentPage = (_pageContainer.Children[0] as WizardPage).AMWizardPage;
                        ShowPage((_pageContainer.Children[0] as WizardPage).AMWizardPage);
                    }
                }
                else
                {
                    // With no visible pages, the main area's page content is cleared.
                    _parentWizardHost.MainArea.PageContainer.Children.Clear();
                }
                // Here the right button's cursor comes from a fixed count of seven thumbnails, not
                // from CheckScrollability's geometry test.
                if (_pageContainer.Children.Count >= 7)
                {
                    _scrollRightButton.Cursor = System.Windows.Input.Cursors.Hand;
                }
                else
                {
                    _scrollRightButton.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        internal void HideAllPagesAsActivePages()
        {
            foreach (WizardPage page in _pageContainer.Children)
            {
                page.HideAsActivePage();
            }
        }

        /// <summary>
        /// Clears the active look from all thumbnails, then shows this one and scrolls toward it.
        /// The point passed to the thumbnail sums the Canvas offsets of this strip, the container
        /// and the thumbnail, giving the thumbnail's position in this strip's parent.
        /// </summary>
        private void ShowCurrentPage(WizardPage page)
        {
            try
            {
                HideAllPagesAsActivePages();
                page.ShowPage(new Point(Canvas.GetLeft(this) + Canvas.GetLeft(_pageContainer) + Canvas.GetLeft(page),
                                        Canvas.GetTop(this) + Canvas.GetTop(_pageContainer) + Canvas.GetTop(page)));
                EnsureCurrentThumbnailVisible();
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
        }

        internal Canvas PageContainer
        {
            get
            {
                return _pageContainer;
            }
        }

        /// <summary>
        /// Visibility changes need a full rebuild because the positions depend on how many pages
        /// are visible; passing false leaves the current page unchanged.
        /// </summary>
        internal void ChangeVisibility(SourceCode.Framework.IWizardPage iWizardPage)
        {
            RefreshPages(false);
        }

        /// <summary>
        /// Disabled pages are dimmed to 0.3 opacity and enabled ones restored to 1; nothing else
        /// about the thumbnail changes.
        /// </summary>
        internal void ChangeEnabled(SourceCode.Framework.IWizardPage iWizardPage)
        {
            foreach (WizardPage page in _pageContainer.Children)
            {
                if (page.AMWizardPage == iWizardPage)
                {
                    if (iWizardPage.Enabled)
                    {
                        page.Opacity = 1;
                    }
                    else
                    {
                        page.Opacity = 0.3;
                    }
                }
            }
        }

        internal delegate void OnPageUnloadedDelegate();

        /// <summary>
        /// Builds a 17 by 48 canvas painted with the ScrollPagesLeft resource bitmap; the strip's
        /// layout offsets depend on this 17 width.
        /// </summary>
        private Canvas GetScrollLeftButton(System.Windows.Media.Color color)
        {
            Canvas c = new Canvas();
            c.Width = 17;
            c.Height = 48;
            c.Background = new VisualBrush(Utilities.CreateBitmapFromResource(WizardHostResources.ScrollPagesLeft));
            return c;
        }

        private Canvas GetScrollRightButton(System.Windows.Media.Color color)
        {
            Canvas c = new Canvas();
            c.Width = 17;
            c.Height = 48;
            c.Background = new VisualBrush(Utilities.CreateBitmapFromResource(WizardHostResources.ScrollPagesRight));
            return c;
        }

        /// <summary>
        /// Marks the current page's thumbnail as active and has the host prepare its tab stops; it
        /// does nothing if the current page has no thumbnail, for example when that page is hidden.
        /// </summary>
        internal void ShowCurrentActivePage()
        {
            foreach (WizardPage page in _pageContainer.Children)
            {
                if (page.AMWizardPage == _parentWizardHost.CurrentWizard.CurrentPage)
                {
                    page.ShowAsActivePage();
                    _parentWizardHost.PrepareTabStops();
                    break;
                }
            }
        }
        /// <summary>
        /// The finalizer passes false, so only the references are dropped; handlers and thumbnails
        /// are left alone.
        /// </summary>
        ~WizardHostPageArea()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true, it unhooks both click handlers and each thumbnail's unload handler,
        /// then disposes every thumbnail. Fields are nulled in both cases, which also makes a
        /// scroll completion still pending return early.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_scrollLeftButton != null)
                {
                    _scrollLeftButton.MouseLeftButtonDown -= _scrollLeftButton_MouseLeftButtonDown;
                }

                if (_scrollRightButton != null)
                {
                    _scrollRightButton.MouseLeftButtonDown -= _scrollRightButton_MouseLeftButtonDown;
                }

                if (_pageContainer != null)
                {
                    foreach (WizardPage page in _pageContainer.Children)
                    {
                        page.Unloaded -= wp_Unloaded;
                        page.Dispose();
                    }
                    _pageContainer.Children.Clear();
                }
            }

            _scrollLeftButton = null;
            _scrollRightButton = null;
            _parentWizardHost = null;
            _pageContainer = null;
        }
    }
}
