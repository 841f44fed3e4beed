/*
 * Hosts a guide web page in an HTML div that floats over a side panel, and animates the panel
 * between collapsed and expanded widths. ShowContent sends the div to the guide URL. It then
 * either resizes the panel, if it is already expanded, or expands it through the NewExpand
 * storyboard. On both paths a 100 ms one-shot DispatcherTimer then calls RefreshLocation, which
 * places and sizes the div over the panel in main application coordinates. DoExpandCollaps drives
 * width changes: NaN toggles through the storyboards, whose Completed handlers clear _isBusy,
 * while a number sets the width at once. Owners listen to ExpandedChanged, WidthChanged and
 * VisibilityChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows.Threading;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ProcessGuideContentControl : UserControl
    {
        DivWrapper _divWrapper;
        /// <summary>
        /// Set while a storyboard runs; DoExpandCollaps ignores every call until the matching
        /// Completed handler clears it.
        /// </summary>
        bool _isBusy;
        /// <summary>
        /// Width saved on collapse, or set by ShowContent while collapsed, and copied into
        /// TargetExpandWidth on the next expand.
        /// </summary>
        double _oldWidth;
        /// <summary>
        /// Set when content arrives while collapsed, so that Expand_Completed starts the timer that
        /// places the div.
        /// </summary>
        bool _mustShowDiv;
        /// <summary>
        /// One-shot timer; while it is non-null, ShowContent ignores new content.
        /// </summary>
        DispatcherTimer _helpTimer;

        GuideData _guidData;
        bool _hasContent;
        bool _isExpanded = true;

        public ProcessGuideContentControl()
        {
            InitializeComponent();

            MainHeading.Text = Sourcecode.WebDesigner.Designer.Resources.ProcessGuid_ContetHeading;
            SideHeading.Text = Sourcecode.WebDesigner.Designer.Resources.ProcessGuid_ContetHeading;

            NewCollapse.Completed += new EventHandler(Collapse_Completed);
            NewExpand.Completed += new EventHandler(Expand_Completed);

            _divWrapper = new DivWrapper("GuideDiv", false, string.Empty, false, null);
            _divWrapper.Visibility = Visibility.Collapsed;

            // _isExpanded starts true, so this toggle collapses the panel at once, and with no
            // content yet it cannot be expanded again.
            DoExpandCollaps(double.NaN);
        }

        void Expand_Completed(object sender, EventArgs e)
        {
            _isBusy = false;
            // Snaps to the exact target width if the animation ended elsewhere, and raises
            // ExpandedChanged a second time after the one raised when the expand began.
            if (Width != TargetExpandWidth.Value)
            {
                Width = TargetExpandWidth.Value;
                LayoutRoot.Width = Width;
                if (ExpandedChanged != null)
                {
                    ExpandedChanged(this, EventArgs.Empty);
                }
            }

            CloseButton.Visibility = Visibility.Visible;
            MainHeading.Visibility = Visibility.Visible;

            _divWrapper.Visibility = Visibility.Visible;

            if (_mustShowDiv)
            {
                _divWrapper.Visibility = Visibility.Visible;

                _helpTimer = new DispatcherTimer();
                _helpTimer.Interval = TimeSpan.FromMilliseconds(100);
                _helpTimer.Tick += new EventHandler(_helpTimer_Tick);
                _helpTimer.Start();
            }
        }

        void Collapse_Completed(object sender, EventArgs e)
        {
            if (ExpandedChanged != null)
            {
                ExpandedChanged(this, EventArgs.Empty);
            }
            CloseButton.Visibility = Visibility.Collapsed;
            MainHeading.Visibility = Visibility.Collapsed;

            _isBusy = false;
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
        }

        public event EventHandler ExpandedChanged;
        public event EventHandler VisibilityChanged;
        public event EventHandler WidthChanged;

        void DoExpandCollaps(double targetWidth)
        {
            if (_isBusy)
                return;

            _isBusy = true;

            // NaN means toggle; any number sets that width without animation, forces the expanded
            // state and raises WidthChanged only when the width actually changes.
            if (double.IsNaN(targetWidth))
            {
                if (_isExpanded)
                {
                    _isExpanded = !_isExpanded;
                    _oldWidth = LayoutRoot.Width;
                    _divWrapper.Visibility = Visibility.Collapsed;
                    NewCollapse.Begin();
                }
                else if (_hasContent)
                {
                    // Reached only when collapsed with content; ExpandedChanged fires here, before
                    // the storyboard has finished.
                    _isExpanded = !_isExpanded;
                    TargetExpandWidth.Value = _oldWidth;
                    NewExpand.Begin();

                    if (ExpandedChanged != null)
                    {
                        ExpandedChanged(this, EventArgs.Empty);
                    }
                }
                else
                {
                    // Nothing to show, so the panel stays collapsed and the busy flag is released
                    // here, because no storyboard will clear it.
                    _isBusy = false;
                    return;
                }
            }
            else
            {
                _isExpanded = true;
                if (Width != targetWidth)
                {
                    Width = targetWidth;
                    LayoutRoot.Width = Width;
                    if (WidthChanged != null)
                    {
                        WidthChanged(this, EventArgs.Empty);
                    }
                }
                _isBusy = false;
            }
        }

        void expandCollapseBTN_Click(object sender, RoutedEventArgs e)
        {
            DoExpandCollaps(double.NaN);
        }

        internal void ShowContent(GuideData guidData)
        {
            // A pending timer means a placement is still due, so content shown in that 100 ms
            // window is dropped.
            if (_helpTimer == null)
            {
                _guidData = guidData;
                _divWrapper.NavigateToUrl(MainApplication.MainApplicationControl.RootURL + _guidData.Url, string.Empty);
                _hasContent = true;

                if (_isExpanded)
                {
                    // Example: ContentWidth 300 gives a panel width of 305; the timer below then
                    // places the div 100 ms later.
                    DoExpandCollaps(guidData.ContentWidth + 5);

                    _helpTimer = new DispatcherTimer();
                    _helpTimer.Interval = TimeSpan.FromMilliseconds(100);
                    _helpTimer.Tick += new EventHandler(_helpTimer_Tick);
                    _helpTimer.Start();
                }
                else
                {
                    // Collapsed path: the width is stored for the expand animation, and
                    // Expand_Completed starts the timer once it ends.
                    _mustShowDiv = true;
                    _oldWidth = guidData.ContentWidth + 5;
                    DoExpandCollaps(double.NaN);
                }
            }
        }

        public bool HasContent
        {
            get
            {
                return _hasContent;
            }
        }

        private void RefreshLocation()
        {
            MatrixTransform t0 = (MatrixTransform)this.TransformToVisual(MainApplication.MainApplicationControl);
            // The div sits 212 left and 27 above the panel's position in the main application, and
            // is 3 narrower and 41 shorter; a panel at (400, 100), 305 wide and 500 tall, gives a
            // div at (188, 73) sized 302 by 459.
            _divWrapper.UpdateLocation(new Point(t0.Matrix.OffsetX - 215 + 3, t0.Matrix.OffsetY - 48 + 21), false, new Size(LayoutRoot.Width - 3, this.ActualHeight - 23 - 18));

            if (_isExpanded == false)
            {
                // A numeric width marks the panel expanded without running the storyboard.
                DoExpandCollaps(_guidData.ContentWidth + 5);
                _mustShowDiv = true;
            }
            else
            {
                _mustShowDiv = false;
                _divWrapper.Visibility = Visibility.Visible;
            }
        }

        void _helpTimer_Tick(object sender, EventArgs e)
        {
            // Stopped and cleared first, so the tick runs once and ShowContent accepts content
            // again.
            _helpTimer.Stop();
            _helpTimer = null;
            RefreshLocation();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // With _hasContent false, later toggles cannot expand the panel until ShowContent runs
            // again.
            _hasContent = false;
            Visibility = Visibility.Collapsed;
            _divWrapper.Visibility = Visibility.Collapsed;
            if (VisibilityChanged != null)
            {
                VisibilityChanged(this, EventArgs.Empty);
            }
        }

        private void Dragger_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Dragger_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void Dragger_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        internal void Hide()
        {
            if (_isExpanded)
            {
                // The toggle only collapses here, because _isExpanded is true.
                DoExpandCollaps(double.NaN);
            }
        }

        internal void HideContent()
        {
            _divWrapper.Visibility = Visibility.Collapsed;
        }

        internal bool IsDivVisible
        {
            get
            {
                return _divWrapper.Visibility == Visibility.Visible;
            }
        }

        internal void MakeVisible()
        {
            Visibility = Visibility.Visible;
            _divWrapper.Visibility = Visibility.Visible;
        }

        internal void OnSizeChanged()
        {
            // Repositions only when there is content and the div is showing, so a hidden div is
            // not brought back by a resize.
            if (_hasContent && _divWrapper.Visibility == Visibility.Visible)
            {
                RefreshLocation();
            }
        }

        internal void OnVisiblityChanged()
        {
            // Lets callers that change Visibility themselves raise the same event that
            // CloseButton_Click raises.
            if (VisibilityChanged != null)
            {
                VisibilityChanged(this, EventArgs.Empty);
            }
        }
    }
}
