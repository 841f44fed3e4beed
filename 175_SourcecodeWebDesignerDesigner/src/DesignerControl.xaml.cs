/*
 * Draws a process as a left-to-right diagram of activity and line controls, and handles
 * rubber-band selection, drag and drop, hover highlighting and zoom on it. InitializeMVC binds the
 * control to a Process, builds one control per existing line and activity, and subscribes to the
 * model's add and remove events so the control lists stay in step, with each change followed by
 * Refresh. Refresh rebuilds the whole Grid layout in one of two modes chosen by the
 * "CenteredLayout" setting: one column per level, or nested grids that follow the line tree.
 * RenderLines then routes every line, spreads lines that meet at one activity and nudges
 * overlapping ones, and Refresh writes the resulting positions back into the activities. The start
 * activity is drawn by the separate StartActivity element and has no entry in the activity control
 * list, and several methods rely on that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin;
using System.Windows.Controls.Primitives;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class DesignerControl : UserControl, IDragDrop, IDisposable
    {
        /// <summary>
        /// Model bound by InitializeMVC; null before binding and after Dispose, and the mouse, drop
        /// and refresh paths return early or skip work while it is null.
        /// </summary>
        private Process _process;
        /// <summary>
        /// One LineControl per model Line, including lines that leave the start activity; kept in
        /// step by Lines_ItemAdded and Lines_ItemRemoved.
        /// </summary>
        private List<LineControl> _lines;
        /// <summary>
        /// One ActivityControl per activity whose Level is above 0, so GetActivityControl returns
        /// null for the start activity and RenderLines treats a null start control as a line from
        /// StartActivity.
        /// </summary>
        private List<ActivityControl> _activities;
        /// <summary>
        /// Centered layout only: controls that have already been given a row, so a control reached
        /// along several lines keeps the first row it got and is not walked again.
        /// </summary>
        private List<ActivityControl> _centeredActivitiesIndexes;
        /// <summary>
        /// Centered layout only: maps a level to the Grid that holds that level's controls, one
        /// RenderRoot column per level; recreated on every Refresh.
        /// </summary>
        private Dictionary<long, Grid> _colCounts;
        /// <summary>
        /// Relative layout only: root of the nested grid tree, placed in RenderRoot column 1;
        /// emptied and removed at the start of the next Refresh.
        /// </summary>
        private Grid _relativeGrid;
        /// <summary>
        /// Centered layout only: last row index handed out per level, so the first control placed
        /// at a level gets row 0, the next row 1, and so on.
        /// </summary>
        private Dictionary<long, int> _rowIndexes;
        /// <summary>
        /// Relative layout only: controls already placed in the tree, so an activity reached from
        /// two parents appears under the first one only.
        /// </summary>
        private List<ActivityControl> _renderedActivities;

        private bool _isDisposed = false;

        /// <summary>
        /// Armed by a press on empty space; the press turns into a rubber-band drag only once the
        /// pointer moves more than 5 units away.
        /// </summary>
        bool _mightDrag = false;
        /// <summary>
        /// True while the selection rectangle is shown and RenderRoot holds mouse capture.
        /// </summary>
        bool _isDragging = false;
        Point _dragDownPoint;
        /// <summary>
        /// Current zoom scale: ZoomIn sets it back to 1, ZoomOut lowers it by 0.6 but never below
        /// 0.4.
        /// </summary>
        double _zoomValue = 1;
        /// <summary>
        /// Cleared by DisableRefresh so a batch of model changes does not relayout once per change;
        /// EnableRefresh sets it again and refreshes once.
        /// </summary>
        bool _allowRefresh = true;

        public DesignerControl()
        {
            // The layout grids and index maps are created by Refresh, not here, so they stay null
            // until the first refresh that gets past its guards.
            InitializeComponent();
            _lines = new List<LineControl>();
            _activities = new List<ActivityControl>();
        }

        #region Events
        /// <summary>
        /// Picks the element that accepts a drag at the pointer. Line controls are asked first,
        /// then activity controls, but only while the pointer is strictly inside this control (the
        /// edge pixels count as outside); the first non-null answer wins.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            Point p = e.GetPosition(this);

            if (p.X > 0 && p.X < ActualWidth && p.Y > 0 && p.Y < ActualHeight)
            {
                //Check first to see if they are hovering over lines
                foreach (LineControl line in _lines)
                {
                    IDragDrop target = line.OnDragOver(dragData, e);
                    if (target != null)
                        return target;
                }

                foreach (ActivityControl activity in _activities)
                {
                    IDragDrop target = activity.OnDragOver(dragData, e);
                    if (target != null)
                        return target;

                }
            }

            // Otherwise the designer accepts an Activity payload only when the pointer is not over
            // any activity's ClickCanvas, and always accepts a LineControl payload; null means
            // nothing accepts the drop here.
            if (dragData is Activity)
            {
                bool allow = true;
                foreach (ActivityControl activity in _activities)
                {
                    p = e.GetPosition(activity.ClickCanvas);

                    if (p.X > 0 && p.X < activity.ClickCanvas.ActualWidth && p.Y > 0 && p.Y < activity.ClickCanvas.ActualHeight)
                    {
                        allow = false;
                        break;
                    }
                }

                if (allow)
                    return this;
            }
            else if (dragData is LineControl)
                return this;
            return null;
        }

        /// <summary>
        /// Dropping an Activity that already has a control here asks the user, through a yes/no
        /// message, whether to delete it; the wording differs when exactly one line leads into the
        /// activity.
        /// </summary>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
            if (dragData is Activity)
            {
                Activity activity = dragData as Activity;

                foreach (ActivityControl acts in _activities)
                {
                    if (acts.Activity == activity)
                    {
                        var mc = Page.MainPage.ShowMessage(acts.Activity.FromLines.Count == 1 ? Sourcecode.WebDesigner.Designer.Resources.Message_DeleteActivityWithOneParent : Sourcecode.WebDesigner.Designer.Resources.Message_DeleteActivity, true);
                        // The handler is declared as null first so the lambda can refer to itself,
                        // unsubscribe from YesClicked and dispose the message; the control is
                        // deleted only when Yes is clicked.
                        EventHandler del = null;
                        del = (a, b) =>
                        {
                            acts.Delete();
                            mc.YesClicked -= del;
                            mc.Dispose();
                            mc = null;
                            del = null;
                        };
                        mc.YesClicked += del;
                        break;
                    }
                }
                // The selection is cleared at once, before the user has answered the message.
                _process.SelectionService.Clear();
            }
        }

        #endregion

        #region LineHandling
        /// <summary>
        /// Must run before Refresh has anything to draw; Dispose undoes these subscriptions. Line
        /// controls are built before activity controls, but neither creation depends on the other,
        /// and all placement happens in the final Refresh.
        /// </summary>
        internal void InitializeMVC(Process process)
        {
            _process = process;
            _process.ValidationError += _process_ValidationError;
            _process.Activities.ItemAdded += new EventHandler<EventedListItemAddedEventArgs<Activity>>(Activities_ItemAdded);
            _process.Lines.ItemAdded += new EventHandler<EventedListItemAddedEventArgs<Line>>(Lines_ItemAdded);

            _process.Activities.ItemRemoved += new EventHandler<EventedListItemRemovedEventArgs<Activity>>(Activities_ItemRemoved);
            _process.Lines.ItemRemoved += new EventHandler<EventedListItemRemovedEventArgs<Line>>(Lines_ItemRemoved);

            foreach (Line line in _process.Lines)
            {
                AddLine(line);
            }

            foreach (Activity act in _process.Activities)
            {
                // The start activity is skipped because the StartActivity element in the markup
                // draws it.
                if (act != _process.StartActivity)
                    AddActivity(act);
            }

            Refresh();
        }

        void _process_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            Page.MainPage.ShowMessage(e.Message, false);
        }

        /// <summary>
        /// The break is needed because removing from _lines inside the foreach would make the next
        /// enumeration step throw. The drop box sits in a layout grid and the line itself in
        /// ContentContainer, so both are detached before disposal; Refresh runs even when no
        /// control matched.
        /// </summary>
        private void Lines_ItemRemoved(object sender, EventedListItemRemovedEventArgs<Line> e)
        {
            foreach (LineControl lc in _lines)
            {
                if (lc.Line == e.Value)
                {
                    _lines.Remove(lc);
                    if (lc.DropBox != null)
                    {
                        if (lc.DropBox.Parent != null)
                            (lc.DropBox.Parent as Grid).Children.Remove(lc.DropBox);
                    }
                    ContentContainer.Children.Remove(lc);
                    lc.Dispose();
                    break;
                }
            }

            //Force a reorder of Line Lines
            Refresh();
        }

        /// <summary>
        /// Activities at Level 0 or below get no control, which keeps the start activity out of
        /// _activities.
        /// </summary>
        private void AddActivity(Activity activity)
        {
            if (activity.Level > 0)
            {
                String icon = ActivityControl.GetProperIcon(activity);
                ActivityControl ac = new ActivityControl(this, activity, icon);
                _activities.Add(ac);
            }
        }

        /// <summary>
        /// The matching control is disposed and detached from its grid, and the loop must break
        /// because _activities changed inside the foreach; Refresh then closes the gap in the
        /// layout.
        /// </summary>
        private void Activities_ItemRemoved(object sender, EventedListItemRemovedEventArgs<Activity> e)
        {
            foreach (ActivityControl ac in _activities)
            {
                if (ac.Activity == e.Value)
                {
                    _activities.Remove(ac);
                    ac.Dispose();
                    if (ac.Parent != null)
                        (ac.Parent as Grid).Children.Remove(ac);
                    break;
                }
            }
            Refresh();
        }

        /// <summary>
        /// Inserting at index 0 of ContentContainer puts each new line beneath every element
        /// already there. Lines from the start activity get the same kind of control as any other
        /// line.
        /// </summary>
        private void AddLine(Line line)
        {
            line.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(Line_PropertyChanged);

            if (line.From == _process.StartActivity)
            {
                LineControl lc = new LineControl(this, line);
                Point StartPoint = new Point(((Double)StartActivity.GetValue(Canvas.LeftProperty)), ((Double)StartActivity.GetValue(Canvas.TopProperty)));
                StartPoint = new Point(StartPoint.X + 20, StartPoint.Y + 30);
                _lines.Add(lc);
                ContentContainer.Children.Insert(0, lc);
                return;
            }
            LineControl lc2 = new LineControl(this, line);
            _lines.Add(lc2);
            ContentContainer.Children.Insert(0, lc2);
        }

        /// <summary>
        /// A new line can open a new drop box cell, so the whole diagram is laid out again.
        /// </summary>
        private void Lines_ItemAdded(object sender, EventedListItemAddedEventArgs<Line> e)
        {
            AddLine(e.Value);

            //Force a reorder of Line Lines
            Refresh();
        }

        private void Line_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string colName = e.PropertyName;

            switch (colName)
            {
                case "To":
                    break;
                case "From":
                    break;
            }
        }

        /// <summary>
        /// The new control only enters the layout through the Refresh that follows.
        /// </summary>
        private void Activities_ItemAdded(object sender, EventedListItemAddedEventArgs<Activity> e)
        {
            AddActivity(e.Value);
            Refresh();
        }

        /// <summary>
        /// Places a control in the column grid for its level in the centered layout, detaching it
        /// first because an element can have only one parent. Grids for levels 1 through level are
        /// created when missing; RenderRoot starts each Refresh with one 100-unit column for the
        /// start activity and lower levels always exist first, so level i lands in column i.
        /// Example: a first call with level 3 creates grids for levels 1, 2 and 3 in columns 1, 2
        /// and 3, each in a new 150-unit column.
        /// </summary>
        private void AddCenteredActivity(ActivityControl ac, long level)
        {
            if (ac.Parent != null)
            {
                (ac.Parent as Grid).Children.Remove(ac);
            }
            ac.Height = 106.0;
            for (long i = 1L; i <= level; i += 1L)
            {
                if (!this._colCounts.ContainsKey(i))
                {
                    Grid item = new Grid();
                    RenderRoot.Children.Add(item);
                    this._colCounts.Add(i, item);
                    RenderRoot.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
                    item.VerticalAlignment = VerticalAlignment.Center;
                    item.HorizontalAlignment = HorizontalAlignment.Center;
                    Grid.SetColumn(item, RenderRoot.ColumnDefinitions.Count - 1);
                }
            }
            // The Auto row added here only grows the level grid's row count;
            // SetupCenterActivitiesIndexes later decides which row the control uses.
            Grid grid = this._colCounts[level];
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
            ac.VerticalAlignment = VerticalAlignment.Center;
            ac.HorizontalAlignment = HorizontalAlignment.Center;
            Grid.SetRowSpan(ac, 1);
            grid.Children.Add(ac);
        }

        /// <summary>
        /// Walks depth-first from activity along its outgoing lines and gives each reached control
        /// the next free row in its level column, so the top-to-bottom order follows the walk and
        /// not the model's list order. Example: start has lines to level-1 A and then B, and A has
        /// a line to level-2 C; A gets row 0 of level 1, C row 0 of level 2, and B row 1 of level
        /// 1.
        /// </summary>
        private void SetupCenterActivitiesIndexes(Activity activity, Activity parent)
        {
            foreach (Line line in activity.Lines)
            {
                ActivityControl acCenterIndex = null;
                if (line.To == null)
                {
                    // An open line ends at a drop box: the linked line's drop box when it is
                    // merged into another open line, otherwise its own.
                    if (line.LinkedLine != null)
                        acCenterIndex = GetLineControl(line.LinkedLine).DropBox;
                    else
                        acCenterIndex = GetLineControl(line).DropBox;
                }
                else
                {                    
                    // Only lines going to a higher level are followed; lines to the same or a
                    // lower level give no row and stop the walk there.
                    acCenterIndex = line.To.Level > activity.Level ? GetActivityControl(line.To) : null;
                }

                // The Contains check keeps a control reached twice from taking a second row and
                // from being walked again.
                if (acCenterIndex != null && !_centeredActivitiesIndexes.Contains(acCenterIndex))
                {
                    _centeredActivitiesIndexes.Add(acCenterIndex);

                    if (acCenterIndex != null)
                    {
                        int index = 0;
                        // A real activity is counted at its own level; a drop box has no Activity,
                        // so it is counted one level right of the line's source, or at level 1 for
                        // the top-level call, where parent is null.
                        if (acCenterIndex.Activity != null)
                        {
                            if (!_rowIndexes.ContainsKey(acCenterIndex.Activity.Level))                            
                                _rowIndexes.Add(acCenterIndex.Activity.Level, 0);                            
                            else
                                index = _rowIndexes[acCenterIndex.Activity.Level] + 1;
                            _rowIndexes[acCenterIndex.Activity.Level] = index;
                        }
                        else if (parent != null)
                        {
                            if (!_rowIndexes.ContainsKey(activity.Level + 1))
                                _rowIndexes.Add(activity.Level + 1, 0);
                            else
                                index = _rowIndexes[activity.Level + 1] + 1;
                            _rowIndexes[activity.Level + 1] = index;
                        }
                        else
                        {
                            if (!_rowIndexes.ContainsKey(1))
                                _rowIndexes.Add(1, 0);
                            else
                                index = _rowIndexes[1] + 1;
                            _rowIndexes[1] = index;
                        }
                        Grid.SetRow(acCenterIndex, index);
                    }
                    // Recursion continues only through activity targets, never through drop boxes.
                    if (line.To != null && line.To.Level > activity.Level)
                    {
                        SetupCenterActivitiesIndexes(line.To, line.From);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the relative layout as a tree of nested grids. For each line going exactly one
        /// level right, or each open unlinked line's drop box, a new Auto row is added to parent
        /// holding a child grid whose 150-unit column 0 holds the target control and whose Auto
        /// column 1 will hold that target's own children. Lines that skip levels or go backward
        /// create no cell; only RenderLines draws them.
        /// </summary>
        private void RenderRelativeActivity(Activity activity, Grid parent)
        {
            foreach (Line line in activity.Lines)
            {
                ActivityControl acGrid = null;
                if (line.To != null && line.To.Level - 1 == activity.Level)
                    acGrid = GetActivityControl(line.To);
                else if (line.To == null && line.LinkedLine == null && GetLineControl(line) != null)
                    acGrid = GetLineControl(line).DropBox;

                Grid grid = null;
                if (acGrid != null && !_renderedActivities.Contains(acGrid))
                {
                    _renderedActivities.Add(acGrid);

                    grid = new Grid();
                    grid.VerticalAlignment = VerticalAlignment.Stretch;
                    grid.HorizontalAlignment = HorizontalAlignment.Stretch;
                    Grid.SetColumn(grid, 1);
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150, GridUnitType.Pixel) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
                    parent.Children.Add(grid);
                    parent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
                    // The new row is the last one, so siblings stack top to bottom in the order of
                    // activity.Lines.
                    Grid.SetRow(grid, parent.RowDefinitions.Count - 1);

                    if (acGrid.Parent != null)
                        (acGrid.Parent as Grid).Children.Remove(acGrid);
                    acGrid.VerticalAlignment = VerticalAlignment.Center;
                    acGrid.HorizontalAlignment = HorizontalAlignment.Center;
                    acGrid.Height = 106.0;
                    Grid.SetColumn(acGrid, 0);
                    Grid.SetRow(acGrid, 0);

                    grid.Children.Add(acGrid);
                }

                // Recursion fills the child grid's column 1 with the target's own next-level
                // children.
                if (line.To != null && line.To.Level -1 == activity.Level)
                {
                    RenderRelativeActivity(line.To, grid);
                }
                // The control spans every row of its own child grid and is centered vertically, so
                // it sits midway beside its subtree. Example: a target with three children in
                // three rows gets RowSpan 3 and is drawn level with the middle child.
                if (grid != null && acGrid != null && grid.RowDefinitions.Count > 0)
                {
                    Grid.SetRowSpan(acGrid, grid.RowDefinitions.Count);
                }
            }
        }

        /// <summary>
        /// Empties the tree depth-first, always removing index 0 until none is left, so every
        /// control loses its old parent and can be added to a new grid on the next layout.
        /// </summary>
        private void ClearRelativeGrid(Grid grid)
        {
            while (grid.Children.Count > 0)
            {
                FrameworkElement element = grid.Children[0] as FrameworkElement;

                if (element is Grid)
                    ClearRelativeGrid(element as Grid);
                grid.Children.RemoveAt(0);
            }
        }

        /// <summary>
        /// UpdateLayout comes first so the TransformToVisual offsets read below reflect the grids
        /// just built. The steps then run in a fixed order: route every line, spread lines at
        /// shared activities, spread merged lines at shared drop boxes, nudge overlaps, and only
        /// then RenderLineFinally, since each step adjusts geometry that the earlier steps set.
        /// </summary>
        private void RenderLines()
        {
            UpdateLayout();

			//Line Handling
			foreach (LineControl line in _lines)
			{
				ActivityControl start = GetActivityControl(line.Line.From);
				// The end is the target activity's control, the line's own drop box when it is
				// open, or the linked line's drop box when it is merged into another open line.
				ActivityControl end = null;

                if(line.Line.To != null)
                {
                    end = GetActivityControl(line.Line.To);                    
                }
                else if (line.Line.LinkedLine == null)
                {
                    end = line.DropBox;
                }
                else
                {
                    LineControl lineDrop = GetLineControl(line.Line.LinkedLine);
                    if (lineDrop != null)
                        end = lineDrop.DropBox;
                }

				// A line whose end control is missing or not in the visual tree is not routed.
				if (end != null && end.Parent != null)
				{
					LineControl.LineDirections dir = LineControl.LineDirections.Forward;

					// Direction by level: a target at a higher level is Forward, the same level is
					// UpDown, and a lower level is Backward.
					if (line.Line.To != null)
					{
						if (line.Line.To.Level > line.Line.From.Level)
						{
							dir = LineControl.LineDirections.Forward;
						}
						else if (line.Line.From.Level == line.Line.To.Level)
						{
							dir = LineControl.LineDirections.UpDown;
						}
						else
						{
							dir = LineControl.LineDirections.Backward;
						}
					}
					else if (line.Line.LinkedLine != null)
					{
						// A merged line ends at the linked line's drop box, which sits at
						// LinkedLine.From.Level + 1. Example: linked line from level 2 puts the
						// drop box at 3; a merged line from level 3 is UpDown, from level 5
						// Backward, and from level 1 Forward.
						if (line.Line.From.Level > line.Line.LinkedLine.From.Level + 1)
						{
							dir = LineControl.LineDirections.Backward;
						}
						else if (line.Line.From.Level == line.Line.LinkedLine.From.Level + 1)
						{
							dir = LineControl.LineDirections.UpDown;
						}
						else
						{
							dir = LineControl.LineDirections.Forward;
						}
					}
					else
						dir = LineControl.LineDirections.Forward;

					// A null start control means the line leaves the start activity, which has no
					// ActivityControl, so the start point is taken from StartActivity's offset in
					// RenderRoot and the point-based Render overload is used.
					if (start != null)
					{
                        line.Render(start, end, dir);
					}
					else
					{
						MatrixTransform transform = (MatrixTransform)StartActivity.TransformToVisual(RenderRoot);
						MatrixTransform endTransform = (MatrixTransform)end.TransformToVisual(RenderRoot);
                        line.Render(new Point(transform.Matrix.OffsetX, transform.Matrix.OffsetY), new Point(endTransform.Matrix.OffsetX, endTransform.Matrix.OffsetY), dir, 53, 30);
					}
				}
			}

            //Adjust fanout lines
            foreach (Activity activity in _process.Activities)
            {
                // Several outgoing lines get their start points spread on the east side; several
                // incoming lines get their end points spread on the north, south and east sides,
                // each side taking only the lines AdjustLinePositions counts for it.
                if (activity != _process.StartActivity && activity.Lines.Count > 1)
                    AdjustLinePositions(activity, true, AdjustDirections.East, activity.Lines) ;
                if (activity.FromLines.Count > 1)
                {
                    AdjustLinePositions(activity, false, AdjustDirections.North, activity.FromLines);
                    AdjustLinePositions(activity, false, AdjustDirections.South, activity.FromLines);
                    AdjustLinePositions(activity, false, AdjustDirections.East, activity.FromLines);
                }
            }

            //Adjust last line lines
            EventedList<Line> multipleLines = new EventedList<Line>();
            // An open line together with every line linked to it shares one drop box, so their end
            // points are spread on that box like incoming lines; open lines from the start
            // activity are left out.
            foreach(Line line in _process.Lines)
            {
                if (line.To == null && line.From != _process.StartActivity)
                {
                    multipleLines.Clear();
                    multipleLines.Add(line);
                    foreach (Line linedrop in _process.Lines)
                    {
                        if (line != linedrop)
                            if (linedrop.LinkedLine == line)
                                multipleLines.Add(linedrop);
                    }
                    if(multipleLines.Count > 1)
                    {
                        AdjustLinePositions(line.From, false, AdjustDirections.North, multipleLines);
                        AdjustLinePositions(line.From, false, AdjustDirections.South, multipleLines);
                        AdjustLinePositions(line.From, false, AdjustDirections.East, multipleLines);
                    }
                }
            }

			// Overlap nudging runs after spreading so it compares the spread positions.
			AdjustOverlappingLines();

            // Every line is drawn with its final geometry only after all adjustments.
            foreach (LineControl line in _lines)
            {
                line.RenderLineFinally();
            }

        }

        private void AdjustLongStraightLines()
        {
            foreach (Line line in _process.Lines)
            {
                ActivityControl start = GetActivityControl(line.From);
                ActivityControl end = line.To != null ? GetActivityControl(line.To) : 
                                                        line.LinkedLine != null ? GetLineControl(line.LinkedLine).DropBox :
                                                        GetLineControl(line).DropBox;
                if (start != null && end != null)
                {

                    MatrixTransform startTransform = (MatrixTransform)start.TransformToVisual(RenderRoot);
                    MatrixTransform endTransform = (MatrixTransform)end.TransformToVisual(RenderRoot);

                    if ((long)endTransform.Matrix.OffsetY == (long)startTransform.Matrix.OffsetY)
                    {
                        if (endTransform.Matrix.OffsetX - startTransform.Matrix.OffsetX > 150)
                        {
                            GetLineControl(line).AdjustForLongStraightLine();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Start and stop locations are refreshed before comparing. Both passes walk copies of
        /// _lines sorted by StartY and then StartX and test every later line against every earlier
        /// one, so a line that overlaps k earlier lines is shifted k times by 7. Example: three
        /// lines overlapping vertically leave the first unmoved, the second shifted once and the
        /// third twice.
        /// </summary>
        private void AdjustOverlappingLines()
        {
            foreach (LineControl lc in _lines)
            {
                lc.UpdateStartStopLocations();
            }

            double delta = 7;

            List<LineControl> lcs = new List<LineControl>();

            lcs.AddRange(_lines);
            lcs.Sort(new LineControlComparer());
            for (int i = 0; i < lcs.Count; i++)
            {
                LineControl lc1 = lcs[i];
                for (int j = i + 1; j < lcs.Count; j++)
                {
                    LineControl lc2 = lcs[j];
                    if (lc2.YOverlapsWith(lc1))
                    {
                        // Y grows downward, so StartY greater than EndY + 10 means the line climbs
                        // by more than 10; such lines move by +7, all others by -7.
                        if (lc2.Line.StartY > lc2.Line.EndY + 10)
                            lc2.AdjustLineYOverlap(delta);
                        else
                            lc2.AdjustLineYOverlap(-delta);
                    }
                }
            }
            lcs = new List<LineControl>();

            lcs.AddRange(_lines);
            lcs.Sort(new LineControlComparer());
            for (int i = 0; i < lcs.Count; i++)
            {
                LineControl lc1 = lcs[i];
                // Lines leaving the start activity are never moved as lc1 in the X pass, though
                // they can still move as lc2.
                if(lc1.Line.From != _process.StartActivity)
                {
                    for (int j = i + 1; j < lcs.Count; j++)
                    {
                        LineControl lc2 = lcs[j];
                        if (lc2.XOverlapsWith(lc1))
                        {
                            // When lc1 runs downward, lc1 itself moves; otherwise lc2 moves. In
                            // both cases the sign depends on whether StartX is less than EndX +
                            // 10.
                            if (lc1.Line.StartY < lc1.Line.EndY)
                            {
                                if (lc1.Line.StartX < lc1.Line.EndX + 10)
                                    lc1.AdjustLineXOverlap(delta);
                                else
                                    lc1.AdjustLineXOverlap(-delta);

                            }
                            else
                            {
                                if (lc2.Line.StartX < lc2.Line.EndX + 10)
                                    lc2.AdjustLineXOverlap(delta);
                                else
                                    lc2.AdjustLineXOverlap(-delta);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spreads the ends of several lines that meet at act along one side of it. With
        /// adjustStart true the start points move and lines are ordered by the controls at their
        /// far ends; with false the end points move and lines are ordered by their source controls.
        /// Each line counts for a side only when its levels and vertical positions fit that side.
        /// </summary>
        private void AdjustLinePositions(Activity act, bool adjustStart, AdjustDirections adjustDirection, EventedList<Line> lines)
        {
            List<ActivityControl> checkList = new List<ActivityControl>();
            foreach (Line line in lines)
            {
                ActivityControl startAc = GetActivityControl(line.From);
                ActivityControl endAc = null;

                if (line.To == null)
                {
                    if (line.LinkedLine != null)
                    {
                        LineControl lc = GetLineControl(line.LinkedLine);
                        if (lc != null)
                            endAc = lc.DropBox;
                    }
                    else
                    {
                        LineControl lc = GetLineControl(line);
                        if (lc != null)
                            endAc = lc.DropBox;
                    }
                }
                else
                {
                    endAc = GetActivityControl(line.To);
                }

                if (startAc != null && endAc != null && startAc.Parent != null && endAc.Parent != null)
                {
                    MatrixTransform startTransform = (MatrixTransform)startAc.TransformToVisual(RenderRoot);
                    MatrixTransform endTransform = (MatrixTransform)endAc.TransformToVisual(RenderRoot);

                    // Level of the far end: the target's level, or for an open line its drop box
                    // level, which is one right of the linked line's source when merged and one
                    // right of its own source otherwise.
                    long toLevel = line.To != null ? line.To.Level :
                                        line.LinkedLine != null ? line.LinkedLine.From.Level + 1 :
                                        line.From.Level + 1;
                    if (adjustStart)
                    {
                        switch (adjustDirection)
                        {
                            // North takes backward lines whose source is not below the far end,
                            // South takes backward lines whose source is below it, and East takes
                            // forward and same-level lines.
                            case AdjustDirections.North:
                                if (line.From.Level > toLevel && startTransform.Matrix.OffsetY <= endTransform.Matrix.OffsetY)
                                    checkList.Add(endAc);
                                break;
                            case AdjustDirections.East:
                                if (toLevel >= line.From.Level)
                                    checkList.Add(endAc);
                                break;
                            case AdjustDirections.South:
                                if (line.From.Level > toLevel && startTransform.Matrix.OffsetY > endTransform.Matrix.OffsetY)
                                    checkList.Add(endAc);
                                break;
                        }
                    }
                    else
                    {
                        switch (adjustDirection)
                        {
                            case AdjustDirections.North:
                                if (line.From.Level > toLevel && startTransform.Matrix.OffsetY <= endTransform.Matrix.OffsetY)
                                    checkList.Add(startAc);
                                break;
                            case AdjustDirections.East:
                                if (line.From.Level <= toLevel)
                                    checkList.Add(startAc);
                                break;
                            case AdjustDirections.South:
                                if (line.From.Level > toLevel && startTransform.Matrix.OffsetY > endTransform.Matrix.OffsetY)
                                    checkList.Add(startAc);
                                break;
                        }
                    }
                }
            }
            // The side's span, 68 on north or south and 53 on east, is divided evenly among the
            // counted lines.
            double totalDistance = 0;

            switch (adjustDirection)
            {
                case AdjustDirections.North:
                case AdjustDirections.South:
                    totalDistance = 68;
                    break;
                case AdjustDirections.East:
                    totalDistance = 53;
                    break;
            }

            // With no counted line the division gives infinity, but the loop below then has
            // nothing to place.
            double distance = totalDistance / checkList.Count;

            // yOffset is half of one slot, whatever the count.
            double yOffset = checkList.Count % 2 != 0 ? distance / 2 : distance / 2;
                    
            // Controls are ordered by vertical offset, ascending for East and North and descending
            // for South, so slots are handed out in visual order.
            checkList.Sort(new ActivityControlComparer(adjustDirection));

            // Offsets run symmetrically around the middle. Example: East with three lines gives
            // slots of 53/3 ≈ 17.67, c_Yoffset starts at 26.5 - 8.83 = 17.67, and the lines are
            // moved by -17.67, 0 and +17.67; North with two gives slots of 34 and moves of -17 and
            // +17.
            double c_Yoffset = totalDistance / 2.0 - yOffset;
            foreach(ActivityControl ac in checkList)
            {
                // For each ordered control, the first line whose far end (or source, when
                // adjusting ends) is that control takes the next slot.
                foreach (Line l in lines)
                {
                    LineControl end = GetLineControl(l);
                    ActivityControl ac2 = null;
                    if (adjustStart)
                    {
                        if (l.To != null)
                            ac2 = GetActivityControl(l.To);
                        else if (l.LinkedLine != null)
                        {
                            LineControl lc = GetLineControl(l.LinkedLine);
                            if (lc != null)
                                ac2 = lc.DropBox;
                        }
                        else if(end != null)
                            ac2 = (end != null ? end.DropBox : null);
                    }
                    else
                        ac2 = GetActivityControl(l.From);

                    if (end != null && ac2 != null && ac2 == ac)
                    {
                        end.AdjustLine(-c_Yoffset, adjustStart, adjustDirection);
                        c_Yoffset -= distance;
                        break;
                    }
                }
            }
        }

		/// <summary>
		/// Orders lines by StartY and then StartX, or by StartX and then StartY when built with
		/// true; two lines equal in both keys compare as 0.
		/// </summary>
		private class LineControlComparer : IComparer<LineControl>
		{
            bool _compareXFirst = false;
            public LineControlComparer()
            {

            }
            public LineControlComparer(bool compareXFirst)
            {
                _compareXFirst = compareXFirst;
            }
			#region IComparer<LineControl> Members

			public int Compare(LineControl x, LineControl y)
			{
                if(_compareXFirst)
                {
                    int x_xResult = Comparer<double>.Default.Compare(x.Line.StartX, y.Line.StartX);
                    if (x_xResult == 0)
                        return Comparer<double>.Default.Compare(x.Line.StartY, y.Line.StartY);
                    return x_xResult;
                }

				int x_yResult = Comparer<double>.Default.Compare(x.Line.StartY, y.Line.StartY);
				if (x_yResult == 0)
                    return Comparer<double>.Default.Compare(x.Line.StartX, y.Line.StartX);
                return x_yResult;
			}

			#endregion
		}

        /// <summary>
        /// The side of an activity along which AdjustLinePositions spreads line ends.
        /// </summary>
        internal enum AdjustDirections { North, East, South }
        /// <summary>
        /// Compares activity controls by their vertical offset inside the designer's RenderRoot,
        /// reached through MainApplication rather than a passed reference: ascending for East and
        /// North, descending for South. The parameterless constructor uses East.
        /// </summary>
        private class ActivityControlComparer : IComparer<ActivityControl>
        {
            AdjustDirections _direction;
            
            public ActivityControlComparer()
            {
                _direction = AdjustDirections.East;
            }
            public ActivityControlComparer(AdjustDirections direction)
            {
                _direction = direction;
            }
            #region IComparer<ActivityControl> Members

            public int Compare(ActivityControl x, ActivityControl y)
            {
                MatrixTransform startXTransform = (MatrixTransform)x.TransformToVisual(MainApplication.MainApplicationControl.Designer.RenderRoot);
                MatrixTransform startYTransform = (MatrixTransform)y.TransformToVisual(MainApplication.MainApplicationControl.Designer.RenderRoot);

                switch (_direction)
                {
                    case AdjustDirections.East:
                    case AdjustDirections.North:
                        return Comparer<double>.Default.Compare(startXTransform.Matrix.OffsetY, startYTransform.Matrix.OffsetY);
                    case AdjustDirections.South:
                    default:
                        return Comparer<double>.Default.Compare(startYTransform.Matrix.OffsetY, startXTransform.Matrix.OffsetY);
                }
            }

            #endregion
        }

        /// <summary>
        /// Hides the base property so that showing the designer triggers Refresh, which is skipped
        /// while collapsed; this only happens when Visibility is set through a
        /// DesignerControl-typed reference.
        /// </summary>
        public new Visibility Visibility
        {
            get { return base.Visibility; }
            set
            {
                base.Visibility = value;
                if (base.Visibility == Visibility.Visible)
                    Refresh();
            }
        }

        /// <summary>
        /// Rebuilds the whole layout from scratch. It returns without doing anything while refresh
        /// is disabled, the control is collapsed, no process is bound or the process's ToolService
        /// is busy.
        /// </summary>
        public void Refresh()
        {
            if (!_allowRefresh)
                return;

            if (Visibility == Visibility.Collapsed)
                return;

            if (_process == null)
                return;

            if (_process.ToolService.IsBusy)
                return;

            // The old relative tree is emptied first so its controls are free to join the new
            // grids.
            if (_relativeGrid != null)
            {
                ClearRelativeGrid(_relativeGrid);
                RenderRoot.Children.Remove(_relativeGrid);
            }

            foreach (ActivityControl ac in _activities)
            {
                // The name and destination visibility settings are applied to every activity
                // control on each refresh.
                ac.UpdateNameDestVisiblity(MainApplication.MainApplicationControl.GetBooleanApplicationSetting("ShowActivityName"), MainApplication.MainApplicationControl.GetBooleanApplicationSetting("ShowActivityDestinations"));
            }

            VerticalAlignment = VerticalAlignment.Stretch;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            ContentContainer.VerticalAlignment = VerticalAlignment.Stretch;
            ContentContainer.HorizontalAlignment = HorizontalAlignment.Stretch;

            _renderedActivities = new List<ActivityControl>();

            // RenderRoot is reset to a single 100-unit column for the start activity; level
            // columns or the relative grid are added after it.
            RenderRoot.Margin = new Thickness(12, 24, 12, 12);
            RenderRoot.ColumnDefinitions.Clear();
            RenderRoot.RowDefinitions.Clear();
            RenderRoot.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Pixel) });
            RenderRoot.VerticalAlignment = VerticalAlignment.Center;
            RenderRoot.HorizontalAlignment = HorizontalAlignment.Left;

            StartActivity.Height = 106.0;
            StartActivity.VerticalAlignment = VerticalAlignment.Center;
            StartActivity.HorizontalAlignment = HorizontalAlignment.Left;
            (StartActivity.Parent as Panel).Children.Remove(StartActivity);
            RenderRoot.Children.Add(StartActivity);

            // Grids from the previous centered layout are emptied and removed before a new map is
            // started.
            if (_colCounts != null)
            {
                foreach (Grid levelGrid in _colCounts.Values)
                {
                    ClearRelativeGrid(levelGrid);
                    RenderRoot.Children.Remove(levelGrid);
                }
            }
            _colCounts = new Dictionary<long, Grid>();
            Grid.SetColumnSpan(ContentContainer, 2);
            Grid.SetColumnSpan(SelectionRectangle, 2);

            // Centered mode: every activity above level 0 and every open, unlinked line's drop box
            // gets a cell in its level column, and the walk from the start activity then assigns
            // the rows.
            if (MainApplication.MainApplicationControl.GetBooleanApplicationSetting("CenteredLayout"))
            {
                _centeredActivitiesIndexes = new List<ActivityControl>();
                _rowIndexes = new Dictionary<long, int>();

                foreach (Activity activity in _process.Activities)
                {
                    if (activity.Level > 0)
                    {
                        ActivityControl centeredControl = GetActivityControl(activity);
                        if (centeredControl != null)
                            AddCenteredActivity(centeredControl, activity.Level);
                    }

                    foreach (Line line in activity.Lines)
                    {
                        if (line.To == null && line.LinkedLine == null)
                        {
                            LineControl lc = GetLineControl(line);
                            if (lc != null && lc.DropBox != null)
                                AddCenteredActivity(lc.DropBox, line.From.Level + 1);
                        }
                    }
                }

                SetupCenterActivitiesIndexes(_process.StartActivity, null);
            }
            else
            {
                // Relative mode: a second Auto column holds _relativeGrid, whose column 0 is 0
                // wide so the start activity's children sit right next to the start column, while
                // nested grids use a 150-unit column 0 for their own activity.
                RenderRoot.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });

                _relativeGrid = new Grid();
                _relativeGrid.VerticalAlignment = VerticalAlignment.Stretch;
                _relativeGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                _relativeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Pixel) });
                _relativeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
                Grid.SetColumn(_relativeGrid, 1);
                RenderRoot.Children.Add(_relativeGrid);

                RenderRelativeActivity(_process.StartActivity, _relativeGrid);
            }

            // Lines are routed only after all controls have their grid cells.
            RenderLines();

            // Computed positions are written back into the model, truncated to whole units by the
            // cast to long.
            MatrixTransform transform = (MatrixTransform)StartActivity.TransformToVisual(RenderRoot);
            _process.StartActivity.Left = (long)transform.Matrix.OffsetX;
            _process.StartActivity.Top = (long)transform.Matrix.OffsetY;

            // Only controls that are in the visual tree are written back, and an exception for one
            // control skips just that control.
            foreach (ActivityControl positionedControl in _activities)
            {
                try
                {
                    if (positionedControl.Parent != null)
                    {
                        transform = (MatrixTransform)positionedControl.TransformToVisual(RenderRoot);
                        positionedControl.Activity.Left = (long)transform.Matrix.OffsetX;
                        positionedControl.Activity.Top = (long)transform.Matrix.OffsetY;
                    }
                }
                catch
                {
                }
            }

            // The navigator is updated only after the final layout pass, so it sees the new
            // positions.
            UpdateLayout();
            MainApplication.MainApplicationControl.Navigator.Update();
            StartActivity.Visibility = Visibility.Visible;

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Controls bound before loading are laid out once the control is loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_process != null)
                Refresh();
        }

        /// <summary>
        /// Highlights the lines touching the given activity and dims the rest. A drop box has no
        /// Activity, so for it the highlighted lines are the given line, lines linked to it, and
        /// the line it is linked to.
        /// </summary>
        internal void ShowActivityLines(ActivityControl activityControl, LineControl lineControl)
        {
            if (activityControl.Activity != null)
            {
                foreach (var lc in _lines)
                {
                    if (lc.Line.To == activityControl.Activity || lc.Line.From == activityControl.Activity)
                    {
                        lc.IsHighlighted = true;
                    }
                    else
                    {
                        lc.IsHighlighted = false;
                    }
                }
            }
            else
            {
                foreach (var lc in _lines)
                {
                    if (lc.Line == lineControl.Line || lc.Line.LinkedLine == lineControl.Line || lc.Line == lineControl.Line.LinkedLine)
                    {
                        lc.IsHighlighted = true;
                    }
                    else
                    {
                        lc.IsHighlighted = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only lines touching the activity are cleared; other highlights stay as they are.
        /// </summary>
        internal void HideActivityLines(ActivityControl activityControl)
        {
            foreach (var lc in _lines)
            {
                if (lc.Line.To == activityControl.Activity || lc.Line.From == activityControl.Activity)
                {
                    lc.IsHighlighted = false;
                }
            }
        }

        #endregion

        public List<LineControl> LineControls
        {
            get { return _lines;  }
        }

        public bool IsDisposed { get { return _isDisposed; } }
        /// <summary>
        /// Works only when a process is bound; otherwise it just sets the flag. Removing a new
        /// delegate instance still detaches the handler, because delegates for the same method and
        /// target compare equal.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            
            if(_process != null)
            {

                foreach(LineControl lc in _lines)
                {
                    lc.Line.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(Line_PropertyChanged);
                    lc.Dispose();
                }
                foreach (ActivityControl ac in _activities)
                {
                    ac.Dispose();
                }
                _lines.Clear();
                _activities.Clear();

                _process.ValidationError -= _process_ValidationError;
                _process.Activities.ItemAdded -= new EventHandler<EventedListItemAddedEventArgs<Activity>>(Activities_ItemAdded);
                _process.Lines.ItemAdded -= new EventHandler<EventedListItemAddedEventArgs<Line>>(Lines_ItemAdded);

                _process.Activities.ItemRemoved -= new EventHandler<EventedListItemRemovedEventArgs<Activity>>(Activities_ItemRemoved);
                _process.Lines.ItemRemoved -= new EventHandler<EventedListItemRemovedEventArgs<Line>>(Lines_ItemRemoved);
              
                _process = null;
            }
        }

        /// <summary>
        /// Linear search; returns null for the start activity and for any activity without a
        /// control.
        /// </summary>
        internal ActivityControl GetActivityControl(Activity activity)
        {
            foreach (ActivityControl ac in _activities)
            {
                if (ac.Activity == activity)
                    return ac;
            }
            return null;
        }

        /// <summary>
        /// Linear search by Line reference; returns null when no control matches.
        /// </summary>
        internal LineControl GetLineControl(Line line)
        {
            foreach (LineControl lc in _lines)
            {
                if (lc.Line == line)
                    return lc;
            }
            return null;
        }

        /// <summary>
        /// Does nothing while the application is locked. A press over an activity or a drop box is
        /// left to that control; only a press on empty space clears the selection and arms a
        /// possible rubber-band drag.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_process == null)
                return;

            if (!MainApplication.MainApplicationControl.IsLocked)
            {
                MainApplication.MainApplicationControl.CheckNavigatorHide();
				bool isAcitivty = false;
				foreach (ActivityControl ac in _activities)
				{
					if (ac.IsMouseOver(e))
					{
						isAcitivty = true;
						break;
					}
				}

				foreach (LineControl lc in _lines)
				{
					if ((lc.DropBox != null) && lc.DropBox.IsMouseOver(e))
					{
						isAcitivty = true;
						break;
					}
				}

				if (!isAcitivty)
				{
					_process.SelectionService.Clear();
					_mightDrag = true;
					_isDragging = false;

					_dragDownPoint = e.GetPosition(this);
				}
            }
        }

		private double GetMinimum(double d1, double d2)
		{
			return d1 > d2 ? d2 : d1;
		}

		private double GetMaximum(double d1, double d2)
		{
			return d1 > d2 ? d1 : d2;
		}

		/// <summary>
		/// Turns an armed press into a rubber-band drag, updates the rectangle and selection while
		/// dragging, and otherwise highlights line labels under the pointer.
		/// </summary>
		private void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
		{
			if (_mightDrag)
			{
				Point point = e.GetPosition(this);
				// Movement of 5 units or less on both axes still counts as a click. Example: a
				// press at (100,100) followed by a move to (104,103) returns here, while a move to
				// (106,100) starts the drag.
				if (Math.Abs(_dragDownPoint.X - point.X) <= 5 && Math.Abs(_dragDownPoint.Y - point.Y) <= 5)
				{
					return;
				}
				_process.SelectionService.Clear();
				_mightDrag = false;
				_isDragging = true;

				SelectionRectangle.Visibility = Visibility.Visible;
				SelectionRectangle.Margin = new Thickness(_dragDownPoint.X, _dragDownPoint.Y, 0, 0);
				SelectionRectangle.Width = 5;
				SelectionRectangle.Height = 5;

				// RenderRoot captures the mouse so moves and the release keep arriving when the
				// pointer leaves the control.
				RenderRoot.CaptureMouse();
			}
			else
			{
                if (_isDragging)
                {
                    var p = e.GetPosition(this);
                    // The rectangle is built from the smaller corner, so dragging up or left works
                    // as well.
                    SelectionRectangle.Margin = new Thickness(Math.Min(_dragDownPoint.X, p.X), Math.Min(_dragDownPoint.Y, p.Y), 0, 0);
                    SelectionRectangle.Width = Math.Abs(_dragDownPoint.X - p.X);
                    SelectionRectangle.Height = Math.Abs(_dragDownPoint.Y - p.Y);
                    List<ActivityControl> minYList = new List<ActivityControl>();
                    long level = long.MaxValue;
                    foreach (ActivityControl ac in _activities)
                    {
                        var matrix = (MatrixTransform)(ac.TransformToVisual(this));
                        // An activity is selected only when its center lies strictly inside the
                        // rectangle; one whose center leaves the rectangle is removed again.
                        if (matrix.Matrix.OffsetX + ac.ActualWidth / 2 > GetMinimum(_dragDownPoint.X, p.X) &&
                            matrix.Matrix.OffsetY + ac.ActualHeight / 2 > GetMinimum(_dragDownPoint.Y, p.Y) &&
                            matrix.Matrix.OffsetX + ac.ActualWidth / 2 < GetMaximum(_dragDownPoint.X, p.X) &&
                            matrix.Matrix.OffsetY + ac.ActualHeight / 2 < GetMaximum(_dragDownPoint.Y, p.Y))
                        {
                            _process.SelectionService.Add(ac.Activity);
                            // minYList keeps the selected activities at the lowest level seen so
                            // far, restarting whenever a lower level appears.
                            if (ac.Activity.Level < level)
                            {
                                minYList.Clear();
                                minYList.Add(ac);
                                level = ac.Activity.Level;
                            }
                            else if (ac.Activity.Level == level)
                            {
                                minYList.Add(ac);
                            }
                        }
                        else
                        {
                            _process.SelectionService.Remove(ac.Activity);
                        }
                    }

                    Point start = new Point(Math.Min(_dragDownPoint.X, p.X), Math.Min(_dragDownPoint.Y, p.Y));
                    Point end = new Point(Math.Max(_dragDownPoint.X, p.X), Math.Max(_dragDownPoint.Y, p.Y));

                    // Open lines test their own selection against the rectangle.
                    foreach (LineControl lc in _lines)
                    {
                        if(lc.Line.To == null)
                            lc.CheckSelection(start, end);
                    }

                    // Among the lowest-level selected activities only the one vertically closest
                    // to the press point stays; each other one is removed along with everything
                    // reachable from it. Example: level-2 activities at Y 50 and 200 with a press
                    // at Y 60 keep the first (distance 10) and drop the second (distance 140) and
                    // its descendants.
                    while (minYList.Count > 1)
                    {
                        var p0 = minYList[0].TransformToVisual(this).Transform(new Point());
                        var p1 = minYList[1].TransformToVisual(this).Transform(new Point());
                        if (Math.Abs(p0.Y - _dragDownPoint.Y) > Math.Abs(p1.Y - _dragDownPoint.Y))
                        {
                            RemoveFromSelection(minYList[0].Activity);
                            minYList.Remove(minYList[0]);
                        }
                        else
                        {
                            RemoveFromSelection(minYList[1].Activity);
                            minYList.Remove(minYList[1]);
                        }
                    }
                }
                else
                {
                    // Without a drag, a line's label is highlighted while the pointer is inside
                    // its text container and unhighlighted otherwise.
                    foreach (LineControl lc in _lines)
                    {
                        Point p = e.GetPosition(lc.TextContainer);
                        if (p.X >= 0 && p.X <= lc.TextContainer.ActualWidth && p.Y >= 0 && p.Y <= lc.TextContainer.ActualHeight)
                        {
                            lc.Highlight(false, false);
                        }
                        else
                        {
                            lc.UnHighlight(false);
                        }
                    }
                }
			}
		}

		/// <summary>
		/// Recurses along outgoing lines. Each activity is visited once, so a cycle in the process
		/// ends the walk.
		/// </summary>
		private void RemoveFromSelection(Activity activity)
		{
			RemoveFromSelection(activity, new List<Activity>());
		}

		/// <summary>
		/// A null target, as on an open line, ends that branch just like an activity that was
		/// already visited.
		/// </summary>
		private void RemoveFromSelection(Activity activity, List<Activity> visited)
		{
			if (activity == null || visited.Contains(activity))
				return;
			visited.Add(activity);

			if (_process.SelectionService.Selection.Contains(activity))
				_process.SelectionService.Remove(activity);

			foreach (Line l in activity.Lines)
			{
				RemoveFromSelection(l.To, visited);
			}
		}

		/// <summary>
		/// A press that never became a drag clears the selection; capture and the rectangle are
		/// always released.
		/// </summary>
		private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_process == null)
				return;

			if (_mightDrag && !_isDragging)
			{
				_process.SelectionService.Clear();
			}

			RenderRoot.ReleaseMouseCapture();
			SelectionRectangle.Visibility = Visibility.Collapsed;

			if (_isDragging && _process.SelectionService.Selection.Count() >= 1)
			{
				//Show the right click options
				var control = new RightClickControl();
				// After a drag that left at least one item selected, the right-click options open
				// at the pointer; the Closed handler closes the popup, disposes the control and
				// unsubscribes itself.
				Popup p = Page.MainPage.ShowPopup(control, null, false, e.GetPosition(Page.MainPage));
				EventHandler del = null;
				del = (a, b) =>
				{
					p.IsOpen = false;
					control.Dispose();
					control.Closed -= del;
					control = null;
					p = null;
					del = null;
				};
				control.Closed += del;
			}

			_isDragging = false;
			_mightDrag = false;
		}

		/// <summary>
		/// Selects the item under the pointer before the context menu opens. Activities are
		/// hit-tested in page coordinates, and selecting one replaces the selection unless it is
		/// already selected.
		/// </summary>
		internal void OnBeforeContextMenu(Point mousePosition)
		{
			_process.SelectionService.Clear();

            Point scrollerPosition = new Point(10, 74);
			MatrixTransform translateTransform = (MatrixTransform)this.TransformToVisual(Parent as ScrollViewer);

			foreach (ActivityControl ac in _activities)
			{
				MatrixTransform acTransform = (MatrixTransform)ac.TransformToVisual(Page.MainPage);

				if (mousePosition.X > acTransform.Matrix.OffsetX &&
					mousePosition.X < acTransform.Matrix.OffsetX + ac.ActualWidth &&
					mousePosition.Y > acTransform.Matrix.OffsetY &&
					mousePosition.Y < acTransform.Matrix.OffsetY + ac.ActualHeight
					)
				{
					if (!_process.SelectionService.Selection.Contains(ac.Activity))
					{
						_process.SelectionService.Clear();
						_process.SelectionService.Add(ac.Activity);
					}
				}
			}

			foreach (LineControl lc in _lines)
			{
				if(lc.Line.To == null && lc.DropBox != null)
				{
                    MatrixTransform lcTransform = (MatrixTransform)lc.DropBox.TransformToVisual(this);
					
					// For drop boxes the pointer is converted into this control's coordinates by
					// subtracting the fixed (10,74) offset and adding the scroller's current
					// offsets, then compared with the box's bounds.
					if(((-(scrollerPosition.X)) + mousePosition.X + MainApplication.MainApplicationControl.ContentScroller.HorizontalOffset) > lcTransform.Matrix.OffsetX &&
					   (((-(scrollerPosition.X)) + mousePosition.X + MainApplication.MainApplicationControl.ContentScroller.HorizontalOffset) < lcTransform.Matrix.OffsetX + lc.DropBox.ActualWidth) &&
					   (((-(scrollerPosition.Y)) + mousePosition.Y + MainApplication.MainApplicationControl.ContentScroller.VerticalOffset) > lcTransform.Matrix.OffsetY) &&
					   (((-(scrollerPosition.Y)) + mousePosition.Y + MainApplication.MainApplicationControl.ContentScroller.VerticalOffset) < lcTransform.Matrix.OffsetY + lc.DropBox.ActualHeight)
					  )
				    {
				        if (!_process.SelectionService.Selection.Contains(lc.Line))
				        {
				            _process.SelectionService.Clear();
				            _process.SelectionService.Add(lc.Line);
				        }
				    }
				}
			}
		}

		/// <summary>
		/// Every activity and line control receives the key in turn.
		/// </summary>
		internal void OnKeyDown(KeyEventArgs e)
		{
			foreach (ActivityControl ac in this._activities)
			{
				ac.OnKeyDown(e);
			}

			foreach (LineControl lc in this._lines)
			{
				lc.OnKeyDown(e);
			}
		}

		/// <summary>
		/// Any activity control can veto the move; with no activities the move is allowed.
		/// </summary>
		internal bool CanMoveLineTextToLocation(MouseEventArgs e)
		{
			foreach (ActivityControl ac in _activities)
			{
				if (!ac.CanMoveLineTextToLocation(e))
				{
					return false;
				}
			}
			return true;
		}

		internal void CheckLineHighlights()
		{
			foreach (LineControl lc in _lines)
			{
				lc.ResetLineZOrders();
			}
		}

        public void OnDragLeave(Object dragdata, MouseEventArgs e)
        {
        }

		private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
		{
		}
            
        /// <summary>
        /// Always returns to full scale, not one step up; the storyboard animates the scale and
        /// every child control is told as well.
        /// </summary>
        public void ZoomIn()
        {
            _zoomValue = 1.0;
            ((SplineDoubleKeyFrame)ZoomToX.KeyFrames[0]).Value = _zoomValue;
            ((SplineDoubleKeyFrame)ZoomToY.KeyFrames[0]).Value = _zoomValue;
            ZoomTo.Begin();
            foreach(ActivityControl ac in _activities)
            {
                ac.ZoomIn();
            }
            foreach (LineControl lc in _lines)
            {
                lc.ZoomIn();
            }
        }

        /// <summary>
        /// Example: from 1 the first call reaches 0.4 and returns true; the next computes -0.2,
        /// clamps to 0.4 and returns false, yet still restarts the animation and notifies the
        /// children.
        /// </summary>
        public bool ZoomOut()
        {
            bool success = true;
            _zoomValue -= .6;
            if (_zoomValue < .4)
            {
                _zoomValue = .4;
                success = false;
            }
            ((SplineDoubleKeyFrame)ZoomToX.KeyFrames[0]).Value = _zoomValue;
            ((SplineDoubleKeyFrame)ZoomToY.KeyFrames[0]).Value = _zoomValue;
            ZoomTo.Begin();

            foreach (ActivityControl ac in _activities)
            {
                ac.ZoomOut();
            }
            foreach (LineControl lc in _lines)
            {
                lc.ZoomOut();
            }
            return success;
        }

        internal void OnZoomMouseLeftDown(LineControl lineControl, MouseButtonEventArgs e)
        {
            return;
        }

        internal void OnZoomMouseLeftDown(ActivityControl activityControl, MouseButtonEventArgs e)
        {
            return;
        }

        /// <summary>
        /// Drops drag state without touching the rectangle, capture or selection.
        /// </summary>
        internal void CancelDragging()
        {
            _isDragging = false;
            _mightDrag = false;
        }

        private void StartActivity_Click(object sender, RoutedEventArgs e)
        {
            MainApplication.MainApplicationControl.CheckNavigatorHide();
            MainApplication.MainApplicationControl.ShowProcessSettings(false);            
        }

        /// <summary>
        /// Pair with EnableRefresh around a batch of model changes, which then refreshes once.
        /// </summary>
        internal void DisableRefresh()
        {
            _allowRefresh = false;
        }

        internal void EnableRefresh()
        {
            _allowRefresh = true;
            Refresh();
        }

        /// <summary>
        /// Fades the rest of the diagram while hovering, only when the "UseHoverTransparency"
        /// setting is on. The hovered control goes to full opacity, activities connected to it to
        /// 0.6 and all others to 0.3; lines that touch it stay at full opacity with their drop
        /// boxes at 0.6, and the rest drop to 0.3.
        /// </summary>
        internal void HighlightActivity(ActivityControl activityControl)
        {
            if (_process == null)
                return;
            
            double unhighlighted, highlighted;
            highlighted = .6;
            unhighlighted = .3;

            if (!MainApplication.MainApplicationControl.GetBooleanApplicationSetting("UseHoverTransparency"))
                return;
            
            var opacity = unhighlighted;
            List<Line> lines = new List<Line>();

            activityControl.StartOpacityFade(1, true, true);

            // For a real activity, its outgoing and incoming lines are the connected set from the
            // start.
            if (activityControl.Activity != null)
            {
                foreach (var l in activityControl.Activity.Lines)
                {
                    lines.Add(l);
                }
                foreach (var l in activityControl.Activity.FromLines)
                {
                    lines.Add(l);
                }
            }

            foreach (Activity activity in _process.Activities)
            {
                opacity = unhighlighted;

                if (activity != _process.StartActivity)
                {
                    if (activityControl.Activity == null)
                    {
                        foreach (Line line in activity.Lines)
                        {
                            // A hovered drop box has no Activity, so an activity counts as
                            // connected when one of its lines is the drop box's parent line, is
                            // linked to it, is the line it links to, or shares the same linked
                            // line.
                            if (line == activityControl.ParentLine.Line ||
                                line.LinkedLine != null && line.LinkedLine == activityControl.ParentLine.Line ||
                                activityControl.ParentLine.Line.LinkedLine != null && line == activityControl.ParentLine.Line.LinkedLine ||
                                activityControl.ParentLine.Line.LinkedLine != null && line.LinkedLine != null && line.LinkedLine == activityControl.ParentLine.Line.LinkedLine)
                            {
                                opacity = highlighted;
                                if (!lines.Contains(line))
                                    lines.Add(line);
                            }
                        }
                    }
                    else
                    {
                        // A hovered activity connects to each activity with a line into it or a
                        // line coming from it.
                        foreach (var to in activity.Lines)
                        {
                            if (to.To == activityControl.Activity)
                            {
                                opacity = highlighted;
                                if (!lines.Contains(to))
                                    lines.Add(to);
                            }
                        }
                        foreach (var from in activity.FromLines)
                        {
                            if (from.From == activityControl.Activity)
                            {
                                opacity = highlighted;
                                if (!lines.Contains(from))
                                    lines.Add(from);
                            }
                        }
                    }

                    // The hovered control keeps the full opacity it was given above.
                    var ac = GetActivityControl(activity);
                    if (ac != activityControl)
                        ac.StartOpacityFade(opacity, false, true);
                }

                foreach (Line l in _process.Lines)
				{
					LineControl lc = GetLineControl(l);
                    // The hovered drop box and its own parent line are always left at full
                    // opacity.
                    if (lc.DropBox != activityControl &&
                        (activityControl.ParentLine == null || activityControl.ParentLine.Line != l))
                    {
                        if(lines.Contains(l))
                        {
                            lc.StartOpacityFade(1, true, true);
                            if (lc.DropBox != null)
                                lc.DropBox.StartOpacityFade(highlighted, false ,true);
                        }
                        else
                        {
                            lc.StartOpacityFade(unhighlighted, false, true);
                            if (lc.DropBox != null)
                                lc.DropBox.StartOpacityFade(unhighlighted, false, true);
                        }
                    }
					else
						lc.StartOpacityFade(1, true, true);
                }
            }
        }

        /// <summary>
        /// Restores every activity, line and drop box to full opacity; the second argument is true
        /// only when the hover transparency setting is off.
        /// </summary>
        internal void UnhighlightActivity()
        {
            bool animate = false;
            if (!MainApplication.MainApplicationControl.GetBooleanApplicationSetting("UseHoverTransparency"))
                animate = true;
            foreach (ActivityControl ac in _activities)
            {
                ac.StartOpacityFade(1, animate, true);
            }

            foreach (LineControl lc in _lines)
            {
                lc.StartOpacityFade(1, animate, true);

                if (lc.DropBox != null)
                    lc.DropBox.StartOpacityFade(1, animate, true);
            }

        }

    }
}
