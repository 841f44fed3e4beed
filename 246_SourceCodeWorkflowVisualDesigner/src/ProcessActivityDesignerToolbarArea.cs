/*
 * Builds and runs the icon strip across the top of a process activity. The strip has a rounded
 * gradient border, a white top highlight, two scroll buttons and a clipped canvas of 16 by 16
 * icons, one per property wizard of the activity and of its first client or plain event.
 * RefreshActivityStripItems rebuilds the icons and records their total width, and SetWidth sizes
 * the parts and the clip. CheckScrollability enables or disables each scroll button from the icon
 * width and the visible width. The CheckOn methods take drag-over, drop and left-click arguments
 * and find the icon under the pointer through the WizardData in its Tag. Each scroll click
 * animates the inner canvas 20 pixels and blocks further scrolling until that animation completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Line = System.Windows.Shapes.Line;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Design;
using SourceCode.Framework;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Constructs the toolbar for the <see cref="ProcessActivityDesigner"/>.
    ///  The border rectangle represents the colorful part of the toolbar.
    ///  The LinearGradientBrush goes vertically.
    ///  The white rectangle on top only shows the top part of the toolbar.
    ///  The icons container holds the icons that will be showed in the toolbar, between the two scroll buttons.
    /// </summary>
    internal class ProcessActivityDesignerToolbarArea : Canvas, IDisposable
    {
        #region Variables

        /// <summary>
        /// Owning designer; its ParentDesigner is cast to ProcessDesigner for layout data and for
        /// running wizards, and its Activity supplies the wizard definitions and events.
        /// </summary>
        private ProcessActivityDesigner _parentActivityDesigner;

        private Rectangle _iconsInnerBorder;
        private Rectangle _topWhiteRect;
        private Canvas _iconsContainer;

        private Line _leftButtonLine;
        private Line _rightButtonLine;
        private Canvas _scrollLeftButton;
        private Canvas _scrollRightButton;

        /// <summary>
        /// Recreated by each RefreshActivityStripItems and null until the first refresh, which
        /// every drag, click and scroll check tests for; its Canvas.Left is the scroll offset, 0 or
        /// negative.
        /// </summary>
        private Canvas _insideContainer; //this holds all the configurable icons

        /// <summary>
        /// Total strip width of the icons, 23 per icon plus 3, so 4 icons give 95; compared with
        /// Width - 20 to decide whether right scrolling is possible.
        /// </summary>
        private double _calculatedWidth;
        /// <summary>
        /// Set while a scroll animation runs and cleared in OnFinishedScrolling; clicks in between
        /// are ignored, so each scroll starts from a settled offset.
        /// </summary>
        private bool _isScrolling = false;

        /// <summary>
        /// Written only by CheckScrollability and read by ScrollLeft and ScrollRight, so they
        /// reflect the offset and widths at the last check.
        /// </summary>
        private bool _allowLeftScroll = false;
        private bool _allowRightScroll = false;
        #endregion
        # region Methods - internal
        internal ProcessActivityDesignerToolbarArea(ProcessActivityDesigner parentActivityDesigner)
        {
            _parentActivityDesigner = parentActivityDesigner;
            // Assumes the parent designer is a ProcessDesigner; its layout data gives the strip
            // height and corner radius used here.
            ProcessActivityDesignerLayoutData layoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ActivityLayoutData;

            Height = layoutData.MainAreaLayoutData.ActivityStripHeight;

            _iconsInnerBorder = new Rectangle();
            _iconsInnerBorder.Width = 10;
            _iconsInnerBorder.Height = layoutData.MainAreaLayoutData.ActivityStripHeight;
            _iconsInnerBorder.RadiusX = layoutData.MainAreaLayoutData.ActivityStripRadius;
            _iconsInnerBorder.RadiusY = layoutData.MainAreaLayoutData.ActivityStripRadius;
            _iconsInnerBorder.SnapsToDevicePixels = true;

            Children.Add(_iconsInnerBorder);

            //Create the upper rectangle.
            _topWhiteRect = new Rectangle();
            _topWhiteRect.Height = 10;
            _topWhiteRect.RadiusX = _iconsInnerBorder.RadiusX;
            _topWhiteRect.RadiusY = _iconsInnerBorder.RadiusY;
            _topWhiteRect.SnapsToDevicePixels = true;
            // Offset by one pixel so the white stroke sits just inside the coloured border;
            // SetWidth makes it 2 pixels narrower to match.
            Canvas.SetTop(_topWhiteRect, 1);
            Canvas.SetLeft(_topWhiteRect, 1);

            Children.Add(_topWhiteRect);

            //does the coloring
            ChangeColor(layoutData.DefaultActivityColor,
                    layoutData.DefaultActivityButtonsColor);

            // Built after ChangeColor because RefreshActivityStripItems ends in
            // CheckScrollability, which sets properties on the scroll buttons that BuildButtons
            // creates. Its left of 10 leaves room for the left button and divider.
            _iconsContainer = new Canvas();
            Canvas.SetLeft(_iconsContainer, 10);
            Children.Add(_iconsContainer);

            // Start activities get no icons and no subscription, so their strip stays empty and
            // _insideContainer stays null.
            if (!(_parentActivityDesigner.Activity is StartActivity))
            {
                if (_parentActivityDesigner.Activity.WizardDefinition != null)
                {
                    // Removed again in Dispose(true); until then the wizard definition holds a
                    // reference to this instance through the handler.
                    _parentActivityDesigner.Activity.WizardDefinition.AnyItemAdded += new EventHandler<ItemChangeEventArgs>(
                        WizardDefinition_AnyItemAdded);

                    RefreshActivityStripItems();
                }
            }
        }
        private void WizardDefinition_AnyItemAdded(object sender, ItemChangeEventArgs e)
        {
            // Only added property wizards change the strip, and each one rebuilds the whole strip.
            if (e.Item is PropertyWizardDefinition)
                RefreshActivityStripItems();
        }

        private Grid CreateActivityStripItem(PropertyWizardDefinition propWiz, IK2Object parent)
        {
            Grid icon = null;
            // An element from GetK2Image takes precedence over the image type switch; it is scaled
            // to 16 by 16 from its own size, so 32 by 24 gives 0.5 by about 0.667.
            FrameworkElement f = Utilities.GetK2Image(propWiz);
            if (f != null)
            {
                icon = new Grid();
                f.LayoutTransform = new ScaleTransform(((double)16 / f.Width), ((double)16 / f.Height));
                icon.Children.Add(f);
            }
            else
            {
                // Reached only when GetK2Image returns null; None gets the blank grid, the other
                // branches wrap their image in a new Grid.
                switch (propWiz.Image.Type)
                {
                    case K2ImageType.None:
                        icon = GetBlankIcon();
                        break;
                    case K2ImageType.Icon:
                        icon = new Grid();
                        Image image = new Image();
                        image.Source = CommonMethods.CreateBitmapSourceFromBitmap(propWiz.Image.Icon);
                        icon.Children.Add(image);
                        break;
                    case K2ImageType.Xaml:
                    case K2ImageType.XamlBytes:
                        icon = new Grid();
                        FrameworkElement fe = KPREditorsContainer.GetXAMLObject(propWiz.Image.XamlBytes);

                        // XAML with no explicit size is treated as 16 by 16.
                        double xamlWidth = double.IsNaN(fe.Width) ? 16 : fe.Width;
                        double xamlHeight = double.IsNaN(fe.Height) ? 16 : fe.Height;
                        // Same 16-pixel scaling, so a 48 by 48 XAML element is scaled by one
                        // third.
                        fe.LayoutTransform = new ScaleTransform(((double)16 / xamlWidth), ((double)16 / xamlHeight));
                        icon.Children.Add(fe);
                        break;
                    case K2ImageType.Png:
                        // OnLoad decodes the whole stream now, and only the first frame is shown.
                        PngBitmapDecoder decoder = new PngBitmapDecoder(
                        propWiz.Image.PngStream,
                        BitmapCreateOptions.PreservePixelFormat,
                        BitmapCacheOption.OnLoad);
                        BitmapSource src = decoder.Frames[0];
                        icon = new Grid();
                        Image i = new Image();
                        i.Source = src;
                        icon.Children.Add(i);
                        break;
                }
            }
            // Overrides whatever size each branch gave, including the 64 by 64 of GetBlankIcon, so
            // every item lays out as 16 by 16 and the 23-pixel spacing holds.
            icon.Width = 16;
            icon.Height = 16;
            icon.Background = Brushes.Transparent;
            icon.Cursor = Cursors.Hand;
            // Drag, drop, click and Dispose all find the wizard and its owner, the activity or the
            // event, through this tag.
            icon.Tag = new ProcessActivityDesignerToolbarArea.WizardData(propWiz, parent);
            // The hover handlers animate this scale between 1 and 1.2 over 100 ms, so a hovered
            // icon grows to about 19.2 by 19.2 pixels.
            icon.LayoutTransform = new ScaleTransform(1, 1, 8, 8);
            // Icons without a registered item still get a tooltip, built from an empty string.
            if(propWiz.RegisteredItem != null){
                icon.ToolTip = KPREditorsContainer.CreateSimpleTooltip(propWiz.RegisteredItem.Text);
            }
            else {
                icon.ToolTip = KPREditorsContainer.CreateSimpleTooltip("");
            }
            // HoldEnd keeps the 1.2 scale after the animation ends until MouseLeave animates it
            // back to 1.
            icon.MouseEnter += delegate(object sender, MouseEventArgs e)
            {
                DoubleAnimation da = new DoubleAnimation(1.2, new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
                ((icon.LayoutTransform as ScaleTransform)).BeginAnimation(ScaleTransform.ScaleXProperty, da);
                ((icon.LayoutTransform as ScaleTransform)).BeginAnimation(ScaleTransform.ScaleYProperty, da);
            };

            icon.MouseLeave += delegate(object sender, MouseEventArgs e)
            {
                DoubleAnimation da = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
                ((icon.LayoutTransform as ScaleTransform)).BeginAnimation(ScaleTransform.ScaleXProperty, da);
                ((icon.LayoutTransform as ScaleTransform)).BeginAnimation(ScaleTransform.ScaleYProperty, da);
            };

            return icon;
        }

        /// <summary>
        /// Transparent placeholder for wizards with no image; CreateActivityStripItem resizes it to
        /// 16 by 16.
        /// </summary>
        internal Grid GetBlankIcon()
        {
            return new Grid
            {
                Background = new SolidColorBrush(Colors.Transparent),
                Width = 64,
                Height = 64
            };
        }

        /// <summary>
        /// Measures against the icon's own rendered Width and Height, so only points inside the
        /// icon count as over it.
        /// </summary>
        internal bool IsMouseOverOnDrag(Grid i, DragEventArgs e)
        {
            // Position is relative to the icon, so 0,0 is its top-left corner; points on the edges
            // also count as inside.
            System.Windows.Point p = e.GetPosition(i);

            if (p.X >= 0 && p.X <= i.ActualWidth
                && p.Y >= 0 && p.Y <= i.ActualHeight)
            {
                return true;
            }
            return false;
        }

        internal void CheckOnDrop(DragEventArgs e)
        {
            // Before the first refresh there are no icons, so the drop is left unhandled.
            if (_insideContainer != null)
            {
                // RefreshActivityStripItems fills the container with Grid icons, so each child is
                // read as a Grid.
                foreach (Grid i in _insideContainer.Children)
                {
                    // Only the first icon under the pointer is considered.
                    if (IsMouseOverOnDrag(i, e))
                    {
                        // The drag data is converted and wrapped separately for the check and for
                        // delivery; it is delivered only if the wizard accepts it.
                        if ((i.Tag as ProcessActivityDesignerToolbarArea.WizardData).PropertyWizardDefinition.CanAcceptDataObject(new WizardDataObject(Utilities.ConvertDataObjectForWizardDataObject(e.Data))))
                        {
                            (i.Tag as ProcessActivityDesignerToolbarArea.WizardData).PropertyWizardDefinition.DataObjectReceived(new WizardDataObject(Utilities.ConvertDataObjectForWizardDataObject(e.Data)));
                        }
                        // Marked handled even when the wizard refuses the data, so a drop onto any
                        // icon goes no further.
                        e.Handled = true;
                        return;
                    }
                }
            }
        }

        internal void CheckOnDragOver(DragEventArgs e)
        {
            if (_insideContainer != null)
            {
                foreach (Grid i in _insideContainer.Children)
                {
                    if (IsMouseOverOnDrag(i, e))
                    {
                        // Copy signals that the wizard would accept the data, None that it would
                        // not; drags outside every icon leave Effects and Handled untouched.
                        if ((i.Tag as ProcessActivityDesignerToolbarArea.WizardData).PropertyWizardDefinition.CanAcceptDataObject(new WizardDataObject(Utilities.ConvertDataObjectForWizardDataObject(e.Data))))
                        {
                            e.Effects = DragDropEffects.Copy;
                        }
                        else
                        {
                            e.Effects = DragDropEffects.None;
                        }
                        e.Handled = true;
                        return;
                    }
                }
            }
        }
     
        internal void RefreshActivityStripItems()
        {
            // Clearing discards the old inner canvas, so the rebuilt strip starts at offset 0 and
            // any earlier scroll position is lost.
            _iconsContainer.Children.Clear();
            _insideContainer = new Canvas();
            Canvas.SetLeft(_insideContainer, 0);
            _iconsContainer.Children.Add(_insideContainer);

            int count = 0;

            if (_parentActivityDesigner.Activity.WizardDefinition != null)
            {
                //this is for the activity strips
                foreach (PropertyWizardDefinition pwd in _parentActivityDesigner.Activity.WizardDefinition.PropertyWizardDefinitions)
                {
                    // Activity-level wizards appear only if flagged; event-level wizards below are
                    // added without this check.
                    if (pwd.ShowIconInActivityStrip)
                    {
                        Grid g = CreateActivityStripItem(pwd, _parentActivityDesigner.Activity);
                        _insideContainer.Children.Add(g);
                        // Icons sit 23 pixels apart starting 3 in, so the third icon (count 2) is
                        // at 49 and 2 from the top.
                        Canvas.SetLeft(g, count * 23 + 3);
                        Canvas.SetTop(g, 2);
                        count++;
                    }
                }
            }

            // Only the first event that is a ClientEvent or of type Event contributes; a null
            // wizard definition and the end of its icon loop both leave the event loop.
            foreach (SourceCode.Workflow.Authoring.Event evt in _parentActivityDesigner.Activity.Events)
            {
                if (evt is ClientEvent || evt.Type == EventTypes.Event)
                {
                    if (evt.WizardDefinition == null)
                        break;

                    foreach (PropertyWizardDefinition pwd in evt.WizardDefinition.PropertyWizardDefinitions)
                    {
                        Grid g = CreateActivityStripItem(pwd, evt);
                        _insideContainer.Children.Add(g);
                        Canvas.SetLeft(g, count * 23 + 3);
                        Canvas.SetTop(g, 2);
                        count++;
                    }

                    break;
                }
            }

            // Equals the left edge the next icon would get; with no icons it is 3.
            _calculatedWidth = (count) * 23 + 3;
            CheckScrollability();
        }

        /// <summary>
        /// Sets the total width for the whole toolbar
        /// </summary>
        /// <param name="newWidth">The new width for the toolbar</param>
        public void SetWidth(double newWidth)
        {
            Width = newWidth;
            _iconsInnerBorder.Width = newWidth;

            // Two pixels narrower because it starts one pixel in; the clip keeps only its top 3
            // pixels, a thin white highlight.
            _topWhiteRect.Width = newWidth - 2;
            _topWhiteRect.Clip =
                new RectangleGeometry(new Rect(
                    0,
                    0,
                    _topWhiteRect.Width, 3));

            // Clips to Width - 20, the space between the two scroll buttons, hiding icons scrolled
            // past either edge.
            _iconsContainer.Clip =
                new RectangleGeometry(new Rect(
                    0, //needs to be 0 so that you don't hide the scroll buttons
                    0,
                    Width - 20, Height));

            _iconsContainer.Width = Width - 20;
            _iconsContainer.Height = Height;

            // These right-side parts depend on Width, so they are moved on every resize;
            // BuildButtons places them with the Width in effect when it runs.
            Canvas.SetLeft(_rightButtonLine, Width - 18);
            Canvas.SetLeft(_scrollRightButton, Width - 6);

            // A resize can reveal or hide icons, so both button states are recomputed.
            CheckScrollability();
        }
        private void CheckScrollability()
        {
            if (_insideContainer != null)
            {
                // Right scrolling is enabled while the icons' right end lies past the visible
                // width: with width 100 and 4 icons, 95 + 0 > 80.
                if (_calculatedWidth + Canvas.GetLeft(_insideContainer) > Width - 20)  //20 is the size of the left button + its offset
                {
                    _scrollRightButton.Opacity = 1;
                    _scrollRightButton.Cursor = Cursors.Hand;
                    _allowRightScroll = true;
                }
                else
                {
                    // Half opacity and an arrow cursor mark a disabled button.
                    _scrollRightButton.Opacity = 0.5;
                    _scrollRightButton.Cursor = Cursors.Arrow;
                    _allowRightScroll = false;
                }

                // Any negative offset means icons are hidden on the left.
                if (Canvas.GetLeft(_insideContainer) < 0)
                {
                    _scrollLeftButton.Opacity = 1;
                    _scrollLeftButton.Cursor = Cursors.Hand;
                    _allowLeftScroll = true;
                }
                else
                {
                    _allowLeftScroll = false;
                    _scrollLeftButton.Opacity = 0.5;
                    _scrollLeftButton.Cursor = Cursors.Arrow;
                }
            }
        }
        /// <summary>
        /// Check if the item that is being clicked is one of the activity strip icons and runs its wizard
        /// </summary>
        /// <param name="e">The arguments from the MouseLeftButtonDown event</param>
        internal void CheckMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (_insideContainer != null)
            {
                foreach (Grid grid in _insideContainer.Children)
                {
                    // Uses the WPF hover state rather than a position test; the first hovered icon
                    // wins.
                    if (grid.IsMouseOver)
                    {
                        ProcessActivityDesignerToolbarArea.WizardData wd =
                        grid.Tag as ProcessActivityDesignerToolbarArea.WizardData;

                        // The owner is passed as an IWizardConfigurable, and each click creates a
                        // fresh wizard instance from the definition.
                        WizardInitializeArgs initializeargs = new WizardInitializeArgs(wd.Parent as IWizardConfigurable, false, 0);
                        (_parentActivityDesigner.ParentDesigner as ProcessDesigner).RunWizard(wd.PropertyWizardDefinition.CreateInstance(), initializeargs, wd.Parent, false, new System.Windows.Point(), false, false);

                        // Marked handled so handlers later in the route do not process the click.
                        e.Handled = true;
                        return;
                    }
                }
            }
        }
        #region Scroll
        private Canvas GetScrollLeftButton()
        {
            Canvas can = new Canvas();
            can.Width = 4;
            can.Height = 7;
            // Starts at half opacity, the disabled look, until CheckScrollability enables it.
            can.Background = new VisualBrush(Utilities.CreateBitmapFromResource(ProcessDesignerResources.ScrollToolbarLeftIcon));
            can.Opacity = 0.5;
            can.Cursor = Cursors.Hand;
            can.MouseLeftButtonDown += ScrollLeft_MouseDown;
            return can;
        }
        private void ScrollLeft()
        {
            if (_isScrolling)
                return;
            else if (!_allowLeftScroll)
                return;

            _isScrolling = true;
            double endValue = 0;

            // Moves 20 pixels right, clamped so the first icon never moves past its start: from
            // -15 it goes to 0, not 5.
            endValue = (Canvas.GetLeft(_insideContainer) + 20);
            if (endValue > 0)
                endValue = 0;

            // HoldEnd keeps the end value, which Canvas.GetLeft then reads as the new offset.
            DoubleAnimation da = new DoubleAnimation(endValue, TimeSpan.FromMilliseconds(100));
            da.FillBehavior = FillBehavior.HoldEnd;
            da.Completed += OnFinishedScrolling;
            _insideContainer.BeginAnimation(Canvas.LeftProperty, da);
        }
        private void ScrollRight()
        {
            if (_isScrolling)
                return;
            else if (!_allowRightScroll)
                return;

            _isScrolling = true;
            double endValue = 0;


            // Moves 20 pixels left, clamped so the last icon stops at the visible edge. With width
            // 100 and 95 of icons, 0 goes to -15, and CheckScrollability then finds 95 - 15 = 80,
            // not above 80, so right scrolling turns off.
            endValue = (Canvas.GetLeft(_insideContainer) - 20);
            if (endValue < (Width - (_calculatedWidth) - 20))
                endValue = Width - (_calculatedWidth) - 20;
            DoubleAnimation da = new DoubleAnimation(endValue, TimeSpan.FromMilliseconds(100));
            da.FillBehavior = FillBehavior.HoldEnd;
            da.Completed += OnFinishedScrolling;
            _insideContainer.BeginAnimation(Canvas.LeftProperty, da);
        }
        private void OnFinishedScrolling(object sender, EventArgs e)
        {
            if (sender is DoubleAnimation)
                (sender as DoubleAnimation).Completed -= OnFinishedScrolling;
            // Re-enables scrolling and recomputes both buttons from the new offset.
            _isScrolling = false;
            CheckScrollability();
        }
        private void ScrollLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ScrollLeft();
            // Marked handled so the click goes no further along the route.
            e.Handled = true;
        }
        private Canvas GetScrollRightButton()
        {
            Canvas can = new Canvas();
            can.Width = 4;
            can.Height = 7;
            can.Background = new VisualBrush(Utilities.CreateBitmapFromResource(ProcessDesignerResources.ScrollToolbarRightIcon));
            can.Opacity = 0.5;
            can.Cursor = Cursors.Hand;
            can.MouseLeftButtonDown += ScrollRight_MouseDown;
            return can;
        }
        private void ScrollRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ScrollRight();
            e.Handled = true;
        }
        #endregion
        private void BuildButtons(Color newColor, Color buttonColor)
        {
            // Earlier lines and buttons are removed first, so calling ChangeColor again replaces
            // them rather than adding duplicates.
            if (Children.Contains(_leftButtonLine))
                Children.Remove(_leftButtonLine);

            if (Children.Contains(_rightButtonLine))
                Children.Remove(_rightButtonLine);

            _leftButtonLine = new Line();
            // The one-pixel divider at x 9, shifted by -1, lands at 8, just before the icons
            // container at 10; both dividers run from 2 to Height - 2.
            _leftButtonLine.X1 = 9;
            _leftButtonLine.X2 = 9;
            _leftButtonLine.Y1 = 2;
            _leftButtonLine.Y2 = (Height - 2);
            _leftButtonLine.Stroke = new SolidColorBrush(newColor);
            _leftButtonLine.StrokeThickness = 1;
            Canvas.SetLeft(_leftButtonLine, -1);
            Children.Add(_leftButtonLine);

            _rightButtonLine = new Line();
            _rightButtonLine.X1 = 9;
            _rightButtonLine.X2 = 9;
            _rightButtonLine.Y1 = 2;
            _rightButtonLine.Y2 = (Height - 2);
            // Both dividers share one brush.
            _rightButtonLine.Stroke = _leftButtonLine.Stroke;
            _rightButtonLine.StrokeThickness = 1;
            Canvas.SetLeft(_rightButtonLine, Width - 8);
            Children.Add(_rightButtonLine);

            if (Children.Contains(_scrollLeftButton))
                Children.Remove(_scrollLeftButton);

            _scrollLeftButton = GetScrollLeftButton();
            Canvas.SetLeft(_scrollLeftButton, 2);
            Canvas.SetTop(_scrollLeftButton, 6);
            Children.Add(_scrollLeftButton);

            if (Children.Contains(_scrollRightButton))
                Children.Remove(_scrollRightButton);

            _scrollRightButton = GetScrollRightButton();
            // Placed 6 pixels in from the right edge; SetWidth moves it again when Width changes.
            Canvas.SetLeft(_scrollRightButton, Width - 6);
            Canvas.SetTop(_scrollRightButton, 6);
            Children.Add(_scrollRightButton);
        }

        /// <summary>
        /// Also rebuilds the scroll buttons, which return to their half-opacity look until the next
        /// CheckScrollability.
        /// </summary>
        internal void ChangeColor(Color newColor, Color buttonsColor)
        {
            _iconsInnerBorder.Stroke = new SolidColorBrush(newColor);
            _topWhiteRect.Stroke = Brushes.White;

            GradientStopCollection c = new GradientStopCollection();
            // The colour stop lies at -1.5, above the 0 to 1 range, so the visible fill runs from
            // a blend of newColor and white down to pure white; the 90 degree angle makes it
            // vertical.
            c.Add(new GradientStop(newColor, -1.5));
            c.Add(new GradientStop(Colors.White, 1));            
            _iconsInnerBorder.Fill = new LinearGradientBrush(c, 90);

            BuildButtons(newColor, buttonsColor);
        }
        # endregion

        #region IDisposable Members

        private bool _isDisposed = false;
        /// <summary>
        /// Finalizer path: Dispose(false) only drops field references; unsubscribing and disposing
        /// tags happen only in Dispose(true).
        /// </summary>
        ~ProcessActivityDesignerToolbarArea()
        {
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            // Calls after the first do nothing.
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_scrollRightButton != null)
                    _scrollRightButton.MouseLeftButtonDown -= ScrollRight_MouseDown;

                if (_scrollLeftButton != null)
                    _scrollLeftButton.MouseLeftButtonDown -= ScrollLeft_MouseDown;

                // A new delegate for the same method and target compares equal, so this removes
                // the handler added in the constructor.
                if (_parentActivityDesigner != null &&
                    _parentActivityDesigner.Activity != null &&
                    _parentActivityDesigner.Activity.WizardDefinition != null)
                    _parentActivityDesigner.Activity.WizardDefinition.AnyItemAdded -= new EventHandler<ItemChangeEventArgs>(
                            WizardDefinition_AnyItemAdded);
                if (_insideContainer != null)
                {
                    // Disposes each icon's WizardData, releasing its wizard and owner references.
                    foreach (Grid g in _insideContainer.Children)
                        if (g.Tag is IDisposable)
                            (g.Tag as IDisposable).Dispose();
                    _insideContainer.Children.Clear();
                }
            }
            // Runs on both paths, leaving every part reference null after disposal.
            _rightButtonLine = null;
            _leftButtonLine = null;
            _iconsInnerBorder = null;
            _topWhiteRect = null;
            _iconsContainer = null;
            _parentActivityDesigner = null;
            _scrollLeftButton = null;
            _scrollRightButton = null;
            _insideContainer = null;
        }
        #endregion
        #region Properties
        public bool IsDisposed
        {
            get
            {
                return this._isDisposed;
            }
        }
        #endregion

        #region Nested Classes
        /// <summary>
        /// Tag payload pairing a property wizard definition with its owner, the activity or the
        /// event whose wizard it came from.
        /// </summary>
        private class WizardData : IDisposable
        {
            IK2Object _parent;
            PropertyWizardDefinition _wizardDef;

            public WizardData(PropertyWizardDefinition propertyWizardDefinition, IK2Object parent)
            {
                _parent = parent;
                _wizardDef = propertyWizardDefinition;
            }

            internal IK2Object Parent
            {
                get { return _parent; }
            }

            internal PropertyWizardDefinition PropertyWizardDefinition
            {
                get { return _wizardDef; }
            }

            /// <summary>
            /// Only the explicit Dispose clears the references; the finalizer path leaves them.
            /// </summary>
            protected void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _parent = null;
                    _wizardDef = null;
                }
            }
            ~WizardData()
            {
                Dispose(false);
            }
            #region IDisposable Members

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion
        }
        #endregion
    }
}
