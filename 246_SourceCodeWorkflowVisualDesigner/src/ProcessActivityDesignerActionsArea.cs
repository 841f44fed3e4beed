/*
 * Shows the actions of an activity's client event as a strip inside the parent activity designer,
 * with one ProcessActionDesigner per EventAction. The constructor takes its sizes from the
 * ProcessDesigner layout data and builds two rounded border rectangles and an inner container
 * canvas. It paints them through ChangeColor, subscribes to the activity's AnyItemAdded and
 * AnyItemRemoving events, and finds any ClientEvent the activity already has. Those handlers call
 * RefreshLayout whenever that client event or one of its actions is added or removed, and
 * RefreshLayout rebuilds every action designer. In horizontal layout the designers sit in a row
 * inside a clipped container between two arrow buttons. After SetVerticalLayout they are stacked
 * instead, and the strip grows, with a 150 ms animation when actions are visible, before the
 * height change is passed on to the parent designer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Rectangle = System.Windows.Shapes.Rectangle;
using Line = System.Windows.Shapes.Line;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using Point = System.Windows.Point;

namespace SourceCode.Workflow.VisualDesigners
{
    // Inner area of the xxxActivityDesigner taking into account borders
    class ProcessActivityDesignerActionsArea : Canvas, IDisposable
    {
        /// <summary>
        /// Owning designer, which supplies the activity, layout data, MainArea and the height to
        /// adjust. Dispose sets it to null, and OnRefreshLayoutHeightChanged checks for that.
        /// </summary>
        private ProcessActivityDesigner _parentActivityDesigner;

        /// <summary>
        /// True until SetVerticalLayout runs. It decides which branch RefreshLayout and SetWidth
        /// take, and whether BuildButtons draws anything.
        /// </summary>
        protected bool _horizontalLayout;
        /// <summary>
        /// The inner rectangle carries the activity colour stroke. The outer one, drawn first and
        /// offset by one pixel, carries a white stroke and the gradient fill. SetWidth sets their
        /// width; a vertical refresh sets their height.
        /// </summary>
        private Rectangle _iconsInnerBorder;
        private Rectangle _iconsOuterBorder;
        /// <summary>
        /// Each separator is a coloured line paired with a white line one pixel to its right,
        /// giving a highlight edge. BuildButtons recreates all four on every colour change.
        /// </summary>
        protected Line _leftButtonLine;
        protected Line _leftButtonLineWhite;
        protected Line _rightButtonLine;
        protected Line _rightButtonLineWhite;
        /// <summary>
        /// Arrow canvases built by GetScrollLeftButton and GetScrollRightButton; they exist only in
        /// horizontal layout.
        /// </summary>
        protected Canvas _scrollLeftButton;
        protected Canvas _scrollRightButton;
        /// <summary>
        /// Designers for the current actions of _clientEvent, in the same order as the container's
        /// children.
        /// </summary>
        protected List<ProcessActionDesigner> _actionDesigners;
        /// <summary>
        /// Holds the action designers. It sits at left 10 in horizontal layout, leaving room for
        /// the left arrow and its separator, and at left 0 in vertical layout.
        /// </summary>
        protected Canvas _actionDesignersContainer;
        /// <summary>
        /// Null while the activity has no client event; RefreshLayout then returns without doing
        /// anything.
        /// </summary>
        protected ClientEvent _clientEvent;
        /// <summary>
        /// Target height of the running vertical animation, kept for the completion handler.
        /// </summary>
        private double _tmpHeight;
        /// <summary>
        /// Growth of this area in the last vertical refresh, added to the parent designer's height
        /// once the animation ends.
        /// </summary>
        private double _tmpHeightDiff;

        #region Ctor & Initialization

        /// <summary>
        /// Precondition: the parent's ParentDesigner must be a ProcessDesigner, because its
        /// ActivityLayoutData is read straight after the cast. The constructor does not call
        /// RefreshLayout itself.
        /// </summary>
        internal ProcessActivityDesignerActionsArea(ProcessActivityDesigner parentActivityDesigner)
        {
            _horizontalLayout = true;
            _actionDesigners = new List<ProcessActionDesigner>();
            _parentActivityDesigner = parentActivityDesigner;

            ProcessActivityDesignerLayoutData activityLayoutData = (_parentActivityDesigner.ParentDesigner as ProcessDesigner).ActivityLayoutData;

            Height = activityLayoutData.MainAreaLayoutData.ActionsStripHeight;

            // A width of 10 is only a starting value until SetWidth gives the real width.
            _iconsInnerBorder = new Rectangle();
            _iconsInnerBorder.Width = 10;
            _iconsInnerBorder.Height = activityLayoutData.MainAreaLayoutData.ActionsStripHeight;
            _iconsInnerBorder.RadiusX = activityLayoutData.MainAreaLayoutData.ActionsStripRadius;
            _iconsInnerBorder.RadiusY = activityLayoutData.MainAreaLayoutData.ActionsStripRadius;
            _iconsInnerBorder.SnapsToDevicePixels = true;

            _iconsOuterBorder = new Rectangle();
            _iconsOuterBorder.Width = 10;
            _iconsOuterBorder.Height = activityLayoutData.MainAreaLayoutData.ActionsStripHeight;
            _iconsOuterBorder.RadiusX = activityLayoutData.MainAreaLayoutData.ActionsStripRadius;
            _iconsOuterBorder.RadiusY = activityLayoutData.MainAreaLayoutData.ActionsStripRadius;
            _iconsOuterBorder.SnapsToDevicePixels = true;

            // The outer border is shifted by one pixel so its white stroke shows next to the inner
            // coloured stroke.
            SetLeft(_iconsOuterBorder, 1);
            SetTop(_iconsOuterBorder, 1);

            // The order of adding sets the drawing order: the outer border is drawn first, then
            // the inner border, then the action container on top of both.
            Children.Add(_iconsOuterBorder);
            Children.Add(_iconsInnerBorder);

            _actionDesignersContainer = new Canvas();
            SetLeft(_actionDesignersContainer, 10);

            Children.Add(_actionDesignersContainer);

            // Must run after both rectangles exist, because it sets their stroke and fill and then
            // builds the separator lines and arrows.
            ChangeColor(activityLayoutData.DefaultActivityColor, activityLayoutData.DefaultActivityButtonsColor);

            _clientEvent = null;
            // These subscriptions are removed only in Dispose(true); until then the activity keeps
            // a reference to this area.
            _parentActivityDesigner.Activity.AnyItemAdded += new EventHandler<ItemChangeEventArgs>(Activity_AnyItemAdded);
            _parentActivityDesigner.Activity.AnyItemRemoving += new EventHandler<ItemChangeEventArgs>(Activity_AnyItemRemoving);
            // Takes the first ClientEvent in the activity's Events and stops there.
            if (_parentActivityDesigner.HasClientEvent)
            {
                foreach (Authoring.Event _event in _parentActivityDesigner.Activity.Events)
                {
                    if (_event is ClientEvent) // We found it and it's already there.
                    {
                        _clientEvent = _event as ClientEvent;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles removal of items anywhere in the activity. Items are matched by Guid formatted
        /// as braced strings, not by reference.
        /// </summary>
        private void Activity_AnyItemRemoving(object sender, ItemChangeEventArgs e)
        {
            // Are we deleting our clientevent?
            if (e.Item is ClientEvent)
            {
                // The event reports items from anywhere in the activity, so only a ClientEvent
                // whose owner has this activity's Guid resets the strip.
                if (((e.Item as ClientEvent).Activity).Guid.ToString("B") == _parentActivityDesigner.Activity.Guid.ToString("B"))
                {
                    _clientEvent = null;
                    // The designer list and the container are emptied here; with _clientEvent now
                    // null, later refreshes do nothing until a new client event is added.
                    _actionDesigners.Clear();
                    _actionDesignersContainer.Children.Clear();
                }
            }

            // Are we deleting actions from this event?
            if (_clientEvent != null && e.Item is EventAction && (e.Item as EventAction).Event != null)
            {
                if (_clientEvent != null)
                {
                    // Only actions belonging to this area's client event cause a rebuild.
                    if ((e.Item as EventAction).Event.Guid.ToString("B") == _clientEvent.Guid.ToString("B"))
                    {
                        RefreshLayout();
                    }
                }
            }
        }

        /// <summary>
        /// Adopts a newly added client event of this activity, and rebuilds when an action of the
        /// current client event is added.
        /// </summary>
        private void Activity_AnyItemAdded(object sender, ItemChangeEventArgs e)
        {
            // Are we adding clientevent?
            if (e.Item is ClientEvent)
            {
                if (((e.Item as ClientEvent).Activity).Guid.ToString("B") == _parentActivityDesigner.Activity.Guid.ToString("B"))
                {
                    // A newly added client event replaces any earlier one held here.
                    _clientEvent = e.Item as ClientEvent;
                    RefreshLayout();
                }
            }

            // Are we adding action for actionsarea's event?
            if (_clientEvent != null && e.Item is EventAction)
            {
                // An action added with no event yet is not one of this event's actions.
                if ((e.Item as EventAction).Event != null && (e.Item as EventAction).Event.Guid.ToString("B") == _clientEvent.Guid.ToString("B"))
                {
                    RefreshLayout();
                }
            }
        }

        #endregion Ctor & Initialization

        /// <summary>
        /// Disposes and recreates every action designer on each call, so callers must not keep
        /// designers from an earlier refresh. Example in horizontal layout: widths 40 and 30 put
        /// the designers at left 1 and 41. With Width 200 the clip keeps a region 180 wide, so
        /// anything past that is cut off.
        /// </summary>
        protected internal void RefreshLayout()
        {
            if (_clientEvent == null)
                return;

            // Old designers are disposed before the list is cleared, because after the Clear they
            // can no longer be reached.
            foreach (ProcessActionDesigner oldActionDesigner in _actionDesigners)
                oldActionDesigner.Dispose();
            _actionDesigners.Clear();

            if (_horizontalLayout)
            {
                double xPos = 0;
                _actionDesignersContainer.Children.Clear();
                foreach (Authoring.EventAction eventAction in _clientEvent.Actions)
                {
                    ProcessActionDesigner newActionDesigner = new ProcessActionDesigner(_parentActivityDesigner, eventAction, true);

                    SetLeft(newActionDesigner, xPos + 1);
                    SetTop(newActionDesigner, 1);

                    _actionDesignersContainer.Children.Add(newActionDesigner);
                    // _actionDesigners is cleared at the start of each refresh, so it holds only
                    // the designers shown; SetWidth and Dispose walk the whole list.
                    _actionDesigners.Add(newActionDesigner);

                    // Designers are packed with no gap; each one starts where the previous one's
                    // Width ends.
                    xPos += newActionDesigner.Width;
                }
                SetLeft(_actionDesignersContainer, 10);
                // The clip is 20 narrower than the area, leaving the 10-pixel band on each side
                // for the arrows and separator lines.
                _actionDesignersContainer.Clip = new RectangleGeometry(new Rect(0, 0, Width - 20, Height));
            }
            else
            {
                _actionDesignersContainer.Clip = null; // Don't clip when vertical.

                double yPos = 0;
                _actionDesignersContainer.Children.Clear();
                foreach (Authoring.EventAction eventAction in _clientEvent.Actions)
                {
                    // The third argument is false here and true in the horizontal branch.
                    ProcessActionDesigner newActionDesigner = new ProcessActionDesigner(_parentActivityDesigner, eventAction, false);

                    SetLeft(newActionDesigner, 1);
                    SetTop(newActionDesigner, yPos + 1);
                    // Each stacked designer gets a fixed width of Width minus 20, the same margin
                    // the clip uses in horizontal layout.
                    newActionDesigner.UpdateMinMaxWidths(Width - 20, Width - 20);

                    _actionDesignersContainer.Children.Add(newActionDesigner);
                    _actionDesigners.Add(newActionDesigner);

                    yPos += newActionDesigner.Height + 2; // 2 comes from bordersizes: activityDesigner==2(when active)/1(!active), _actionDesignersContainer==1 (+1=4)
                }

                // Taken against the height before any change. Example: two designers 20 high make
                // yPos 44; with Height 24 the difference is 20.
                _tmpHeightDiff = yPos - Height;
                // When actions are visible the growth is animated and the parent is adjusted in
                // the completion handler. Otherwise the heights are set at once and the parent's
                // height is left as it is.
                if (_parentActivityDesigner.MainArea.IsActionsVisible)
                {
                    _tmpHeight = yPos;

                    // HoldEnd keeps yPos as the animated value until OnRefreshLayoutHeightChanged
                    // removes the animations. The border animation object is shared by both
                    // rectangles.
                    DoubleAnimation newHeightAnimation = new DoubleAnimation(yPos, new Duration(TimeSpan.FromMilliseconds(150)), FillBehavior.HoldEnd);
                    DoubleAnimation borderHeightAnimation = new DoubleAnimation(yPos, new Duration(TimeSpan.FromMilliseconds(150)), FillBehavior.HoldEnd);
                    // Only the area's own animation reports completion; the border animations have
                    // the same duration.
                    newHeightAnimation.Completed += new EventHandler(OnRefreshLayoutHeightChanged);
                    this.BeginAnimation(FrameworkElement.HeightProperty, newHeightAnimation);
                    _iconsInnerBorder.BeginAnimation(FrameworkElement.HeightProperty, borderHeightAnimation);
                    _iconsOuterBorder.BeginAnimation(FrameworkElement.HeightProperty, borderHeightAnimation);
                }
                else
                {
                    Height = yPos;
                    _iconsOuterBorder.Height = Height;
                    _iconsInnerBorder.Height = Height;
                }
            }
        }

        /// <summary>
        /// Runs once the height animation ends. It gives the borders _tmpHeight as their local
        /// value before their animations are removed with BeginAnimation(null), so they do not jump
        /// back to the old height. It then grows the parent by _tmpHeightDiff and saves it.
        /// </summary>
        private void OnRefreshLayoutHeightChanged(object sender, EventArgs e)
        {
            // Since the actionsDesigner can be deleted/disposed from with in configwizards etc, We need to check for it before we access it.
            if (_parentActivityDesigner == null)
                return;

            AnimationClock animationClock = (AnimationClock)sender;
            // Removing with a new delegate instance works, because delegates compare equal when
            // their target and method match.
            animationClock.Timeline.Completed -= new EventHandler(OnRefreshLayoutHeightChanged);
            _iconsOuterBorder.Height = _tmpHeight;
            _iconsInnerBorder.Height = _tmpHeight;

            this.BeginAnimation(FrameworkElement.HeightProperty, null);
            _iconsInnerBorder.BeginAnimation(FrameworkElement.HeightProperty, null);
            _iconsOuterBorder.BeginAnimation(FrameworkElement.HeightProperty, null);

            _parentActivityDesigner.Height += _tmpHeightDiff;
            _parentActivityDesigner.SaveHeight();
        }

        #region IsMouseOver
        // Basiclly this one mostly exists to make it easier to read the logic in the xxxActivityDesigner
        // In that file we would ask if MainArea.IsMouseOverOnDrop .. which is really not very intuitive to begin with
        internal bool IsMouseOverOnDrag(Image i, DragEventArgs e)
        {
            // The drag position is measured relative to the image, but tested against this area's
            // size. The bounds are inclusive: with Width 200 and Height 24, the point (200, 0)
            // counts as over and (-1, 5) does not.
            System.Windows.Point relativeDragPosition = e.GetPosition(i);

            if (relativeDragPosition.X >= 0 && relativeDragPosition.X <= Width && relativeDragPosition.Y >= 0 && relativeDragPosition.Y <= Height)
            {
                return true;
            }

            return false;
        }
        #endregion IsMouseOver

        /// <summary>
        /// Keeps the borders, the right-hand separator lines, the right arrow and the clip in step
        /// with a new width. Example: width 200 puts the right arrow at left 194 and clips the
        /// container to 180 wide. In vertical layout it widens every stacked designer instead.
        /// </summary>
        public void SetWidth(double newWidth)
        {
            Width = newWidth;
            _iconsInnerBorder.Width = newWidth;
            _iconsOuterBorder.Width = newWidth;

            SetLeft(_rightButtonLine, Width - 18);
            SetLeft(_rightButtonLineWhite, Width - 17);
            SetLeft(_scrollRightButton, Width - 6);

            if (_horizontalLayout)
            {
                _actionDesignersContainer.Clip = new RectangleGeometry(new Rect(0, 0, newWidth - 20, Height));
            }
            else
            {
                _actionDesignersContainer.Clip = null;
                foreach (ProcessActionDesigner p in _actionDesigners)
                {
                    p.UpdateMinMaxWidths(newWidth - 20, newWidth - 20);
                }
            }
        }

        /// <summary>
        /// Draws three vertical strokes in a 6 by 23 canvas, of length 4, 2 and 0 at x 3, 2 and 1
        /// around y 10, forming a small triangle pointing left. Viewbox and viewport are the same
        /// absolute 6 by 23 rectangle, so the drawing maps one to one.
        /// </summary>
        private Canvas GetScrollLeftButton(Color color)
        {
            Canvas scrollLeftButton = new Canvas { SnapsToDevicePixels = true, Width = 6, Height = 23 };
            var drawingVisual = new DrawingVisual();
            var drawingContext = drawingVisual.RenderOpen();
            var pen = new Pen(new SolidColorBrush(color), 1);
            drawingContext.DrawLine(pen, new Point(3, 8), new Point(3, 12));
            drawingContext.DrawLine(pen, new Point(2, 9), new Point(2, 11));
            drawingContext.DrawLine(pen, new Point(1, 10), new Point(1, 10));
            drawingContext.Close();

            DrawingBrush db = new DrawingBrush(drawingVisual.Drawing);
            db.Viewbox = new Rect(0, 0, 6, 23);
            db.ViewboxUnits = BrushMappingMode.Absolute;
            db.Viewport = new Rect(0, 0, 6, 23);
            db.ViewportUnits = BrushMappingMode.Absolute;
            db.TileMode = TileMode.Tile;
            db.Stretch = Stretch.UniformToFill;
            scrollLeftButton.Background = db;
            return scrollLeftButton;
        }

        /// <summary>
        /// Mirror of GetScrollLeftButton: the strokes shrink from x 1 to x 3, so the triangle
        /// points right.
        /// </summary>
        private Canvas GetScrollRightButton(Color color)
        {
            Canvas scrollRightButton = new Canvas { SnapsToDevicePixels = true, Width = 6, Height = 23 };
            var drawingVisual = new DrawingVisual();
            var drawingContext = drawingVisual.RenderOpen();
            var pen = new Pen(new SolidColorBrush(color), 1);
            drawingContext.DrawLine(pen, new Point(1, 8), new Point(1, 12));
            drawingContext.DrawLine(pen, new Point(2, 9), new Point(2, 11));
            drawingContext.DrawLine(pen, new Point(3, 10), new Point(3, 10));
            drawingContext.Close();

            DrawingBrush db = new DrawingBrush(drawingVisual.Drawing);
            db.Viewbox = new Rect(0, 0, 6, 23);
            db.ViewboxUnits = BrushMappingMode.Absolute;
            db.Viewport = new Rect(0, 0, 6, 23);
            db.ViewportUnits = BrushMappingMode.Absolute;
            db.TileMode = TileMode.Tile;
            db.Stretch = Stretch.UniformToFill;
            scrollRightButton.Background = db;
            return scrollRightButton;
        }

        /// <summary>
        /// Does nothing in vertical layout. Removes the previous lines and arrows before creating
        /// new ones, so repeated ChangeColor calls do not pile up children. Every line is drawn at
        /// X 9 inside its own coordinates, so its effective x is its Left plus 9; for example, the
        /// left coloured line ends up at 8.
        /// </summary>
        private void BuildButtons(Color newColor, Color buttonColor)
        {
            if (_horizontalLayout)
            {
                if (Children.Contains(_leftButtonLine))
                {
                    Children.Remove(_leftButtonLine);
                }
                if (Children.Contains(_leftButtonLineWhite))
                {
                    Children.Remove(_leftButtonLineWhite);
                }
                if (Children.Contains(_rightButtonLine))
                {
                    Children.Remove(_rightButtonLine);
                }
                if (Children.Contains(_rightButtonLineWhite))
                {
                    Children.Remove(_rightButtonLineWhite);
                }

                _leftButtonLine = new Line();
                _leftButtonLine.X1 = 9;
                _leftButtonLine.X2 = 9;

                _leftButtonLine.Y1 = 0;
                // The lines span the Height current when this runs; they are not resized when the
                // height changes later.
                _leftButtonLine.Y2 = Height;
                _leftButtonLine.Stroke = new SolidColorBrush(newColor);
                _leftButtonLine.StrokeThickness = 1;

                SetLeft(_leftButtonLine, -1);
                Children.Add(_leftButtonLine);

                _leftButtonLineWhite = new Line();
                _leftButtonLineWhite.X1 = 9;
                _leftButtonLineWhite.X2 = 9;

                _leftButtonLineWhite.Y1 = 1;
                _leftButtonLineWhite.Y2 = Height - 1;
                _leftButtonLineWhite.Stroke = Brushes.White;
                _leftButtonLineWhite.StrokeThickness = 1;

                SetLeft(_leftButtonLineWhite, 0);
                Children.Add(_leftButtonLineWhite);

                _rightButtonLine = new Line();
                _rightButtonLine.X1 = 9;
                _rightButtonLine.X2 = 9;

                _rightButtonLine.Y1 = 0;
                _rightButtonLine.Y2 = Height;
                // Both coloured separators share one brush instance.
                _rightButtonLine.Stroke = _leftButtonLine.Stroke;
                _rightButtonLine.StrokeThickness = 1;

                SetLeft(_rightButtonLine, Width - 8);
                Children.Add(_rightButtonLine);

                _rightButtonLineWhite = new Line();
                _rightButtonLineWhite.X1 = 9;
                _rightButtonLineWhite.X2 = 9;

                _rightButtonLineWhite.Y1 = 1;
                _rightButtonLineWhite.Y2 = Height - 1;
                _rightButtonLineWhite.Stroke = Brushes.White;
                _rightButtonLineWhite.StrokeThickness = 1;

                SetLeft(_rightButtonLineWhite, Width - 7);
                Children.Add(_rightButtonLineWhite);


                if (Children.Contains(_scrollLeftButton))
                {
                    Children.Remove(_scrollLeftButton);
                }
                // Arrows are rebuilt rather than recoloured, because their colour is baked into
                // the DrawingBrush.
                _scrollLeftButton = GetScrollLeftButton(buttonColor);
                _scrollLeftButton.Cursor = Cursors.Hand;
                SetLeft(_scrollLeftButton, 2);
                SetTop(_scrollLeftButton, 3);
                Children.Add(_scrollLeftButton);

                if (Children.Contains(_scrollRightButton))
                {
                    Children.Remove(_scrollRightButton);
                }
                _scrollRightButton = GetScrollRightButton(buttonColor);
                _scrollRightButton.Cursor = Cursors.Hand;
                SetLeft(_scrollRightButton, Width - 6);
                SetTop(_scrollRightButton, 3);
                Children.Add(_scrollRightButton);
            }
        }

        #region Interface
        /// <summary>
        /// Recolours the strip. With the gradient angle at 90 it runs top to bottom, from white at
        /// offset 0 to the new colour at offset 3. Since the rectangle covers offsets 0 to 1, the
        /// bottom edge is only one third of the way from white to the new colour.
        /// </summary>
        internal void ChangeColor(Color newColor, Color buttonsColor)
        {
            _iconsInnerBorder.Stroke = new SolidColorBrush(newColor);

            _iconsOuterBorder.Stroke = new SolidColorBrush(Colors.White);
            _iconsOuterBorder.Stroke.Opacity = 1.0;

            GradientStopCollection gStops = new GradientStopCollection();
            gStops.Add(new GradientStop(Colors.White, 0));
            gStops.Add(new GradientStop(newColor, 3));
            _iconsOuterBorder.Fill = new LinearGradientBrush(gStops, 90);
            BuildButtons(newColor, buttonsColor);
        }
        #endregion Interface

        #region IDisposable

        /// <summary>
        /// Dispose(false) has no work in its body, so finalization only sets the flag.
        /// </summary>
        ~ProcessActivityDesignerActionsArea()
        {
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            // Repeated calls return at once, so children are disposed and handlers removed only
            // once.
            if (_isDisposed) return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// With disposing true, it disposes the child designers, unhooks the activity events and
        /// drops all references. A pending height animation then returns early, because
        /// _parentActivityDesigner is null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_actionDesigners != null)
                {
                    foreach (ProcessActionDesigner p in _actionDesigners)
                        p.Dispose();
                    _actionDesigners.Clear();
                }

                if (_parentActivityDesigner != null && _parentActivityDesigner.Activity != null)
                {
                    _parentActivityDesigner.Activity.AnyItemAdded -= new EventHandler<ItemChangeEventArgs>(Activity_AnyItemAdded);
                    _parentActivityDesigner.Activity.AnyItemRemoving -= new EventHandler<ItemChangeEventArgs>(Activity_AnyItemRemoving);
                }
                _actionDesignersContainer = null;
                _parentActivityDesigner = null;

                _iconsInnerBorder = null;

                _iconsOuterBorder = null;

                _leftButtonLine = null;
                _leftButtonLineWhite = null;

                _rightButtonLine = null;
                _rightButtonLineWhite = null;

                _scrollLeftButton = null;
                _scrollRightButton = null;

                _scrollLeftButton = null;

                _scrollRightButton = null;

                _iconsInnerBorder = null;
                _clientEvent = null;
                _actionDesigners = null;
            }


        }

        /// <summary>
        /// Set by Dispose or the finalizer and exposed through IsDisposed.
        /// </summary>
        bool _isDisposed = false;

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion

        #region internal Interface
        /// <summary>
        /// Switches to stacked layout; the shown code has no way back. Removes the separators and
        /// arrows. Designers already shown keep their horizontal positions until the next
        /// RefreshLayout.
        /// </summary>
        internal void SetVerticalLayout()
        {
            SetLeft(_actionDesignersContainer, 0);
            _horizontalLayout = false;
            Children.Remove(_leftButtonLine);
            Children.Remove(_leftButtonLineWhite);

            Children.Remove(_rightButtonLine);
            Children.Remove(_rightButtonLineWhite);

            Children.Remove(_scrollLeftButton);
            Children.Remove(_scrollRightButton);
        }
        #endregion internal Interface

        /// <summary>
        /// Returns the live list, not a copy; RefreshLayout replaces its contents, and it is null
        /// after Dispose(true).
        /// </summary>
        internal List<ProcessActionDesigner> ActionDesigners
        {
            get { return _actionDesigners; }
        }
    }
}
