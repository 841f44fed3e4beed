/*
 * Draws one workflow line on the process designer canvas from stacked polylines, an arrow, a start
 * connector, a name label, breakpoint marks, status icons and bend buttons, and keeps it in step
 * with the authoring Line and its ProcessViewLineLayoutData. Bind methods attach the line to from
 * and to activity designers, whose move and resize events call UpdateLine. UpdateLine is the
 * redraw that positions every extra and writes render and pinned points back to layout data.
 * Offsets and directions live in two-entry arrays indexed by MaximizedActivity (0) and
 * MinimizedActivity (1). SetK2Line hooks model and layout events and replays stored layout, with
 * _dontUpdateLine holding off redraws meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using SourceCode.Workflow.Authoring;
using System.ComponentModel.Design;
using System.ComponentModel;
using Resources = SourceCode.Workflow.VisualDesigners.Resources;
using System.Windows.Input;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.VisualDesigners
{
  /// <summary>
  /// The items that get drawn onto the canvas for a line.
  /// </summary>
  public class ProcessLineDesigner : BaseLineDesigner
  {
    /// <summary>
    /// Index into the two-entry offset and direction arrays used when an activity's MainArea is
    /// minimized; MaximizedActivity (0) is the other slot, so each array holds one anchor per
    /// display state.
    /// </summary>
    private const int MinimizedActivity = 1;
    private const int MaximizedActivity = 0;

    /// <summary>
    /// Length in pixels of the short stub drawn from the start anchor when the line has no end
    /// activity and is not being dragged; UpdateLine's unbound branch adds or subtracts it along
    /// the start direction.
    /// </summary>
    private readonly double LineTipSize = 10.0;

    /// <summary>
    /// The coloured 3 px stroke; UpdateLine hands its PointCollection to the other three polylines,
    /// so after each redraw all four trace the same path.
    /// </summary>
    private Polyline _line;
    /// <summary>
    /// A 1 px white stroke at 70% opacity drawn above _line, giving the coloured stroke a light
    /// centre stripe.
    /// </summary>
    private Polyline _lineFilling;
    /// <summary>
    /// A 9 px white stroke added to Children first and so painted underneath, widening the
    /// clickable band around the thin line.
    /// </summary>
    private Polyline _lineSelectionArea;
    /// <summary>
    /// 5 px selection highlight that is only in Children while the line is selected; Select inserts
    /// it at index 1, between the wide hit area and _line.
    /// </summary>
    private Polyline _selectedIndicator;

    /// <summary>
    /// Start anchor offsets relative to the from activity's canvas position, one per display state:
    /// index 0 maximized, index 1 minimized.
    /// </summary>
    private Point[] _lineStartPointOffset;
    /// <summary>
    /// End anchor offsets relative to the to activity's canvas position, indexed the same way as
    /// the start offsets.
    /// </summary>
    private Point[] _lineEndPointOffset;
    private ProcessActivityDesigner _fromActivity;
    private ProcessActivityDesigner _toActivity;
    /// <summary>
    /// The end activity before the latest rebind or drag; UpdateLine reads its minimized state, not
    /// _toActivity's, to pick the end slot.
    /// </summary>
    private ProcessActivityDesigner _previousToActivity;
    /// <summary>
    /// Side of the from activity the line leaves from, per display state; the end array below holds
    /// the side it enters the to activity.
    /// </summary>
    private LineStartDirections[] _lineStartDirection;
    private LineStartDirections[] _lineEndDirection;
    /// <summary>
    /// Arrow head at the line end; ChangeColor replaces this Canvas on every colour change, so
    /// click handlers must be attached to the current instance.
    /// </summary>
    private Canvas _lineArrow;
    /// <summary>
    /// 16x16 transparent hit target at the start anchor; a left click on it begins dragging the
    /// line start onto another activity.
    /// </summary>
    private Canvas _lineConnector;
    private SourceCode.Workflow.Authoring.Line _k2Line;
    private bool _isSelected;
    /// <summary>
    /// True while the end is attached to _toActivity with its move and resize events subscribed; it
    /// picks UpdateLine's bound branch.
    /// </summary>
    private bool _isBoundToEndActivity;
    /// <summary>
    /// Starts true so a freshly created line routes its end to the snapped mouse position until
    /// BindToToActivity clears it.
    /// </summary>
    private bool _isDraggingLineEnd;
    private bool _isDraggingLineStart;
    /// <summary>
    /// Snapshot of _isDraggingLineStart taken on mouse up; the next BindToToActivity consumes it to
    /// leave the end where it is after a start drag.
    /// </summary>
    private bool _wasDragginLineStart;
    /// <summary>
    /// True while the start is subscribed to _fromActivity's move and resize events;
    /// SetLineWithNoStartActivity clears it.
    /// </summary>
    private bool _isBoundToStartActivity;
    private ProcessDesigner _parentDesigner;
    private TextLabel _nameEditor;
    private Canvas _breakPoint;
    private Ellipse _breakPointActual;
    private Ellipse _breakPointCurrent;
    /// <summary>
    /// Pinned state mirrored from the layout data's IsLinePinned; UpdateLine resets and recomputes
    /// it through CalculateLineCoordinates.
    /// </summary>
    private bool _isPinned;
    /// <summary>
    /// Re-entrancy guard for the IsPinned setter; while it is true UpdateLine also tears down and
    /// rebuilds the bend buttons.
    /// </summary>
    private bool _pinnedStateChanged;
    /// <summary>
    /// Bend buttons currently shown, in the order their segments are met along _line.Points.
    /// </summary>
    private List<Canvas> _roundButtons;
    /// <summary>
    /// When false, lld_PropertyChanged ignores every layout-data change; UpdateLine clears it while
    /// writing IsLinePinned so that write is not handled again here.
    /// </summary>
    private bool _handleViewChangeEvent;
    /// <summary>
    /// When false, the IsPinned setter skips its redraw; UpdateLine clears it together with
    /// _handleViewChangeEvent.
    /// </summary>
    private bool _updateLineAfterPinChange;
    /// <summary>
    /// Held true while SetK2Line replays stored layout, so each replayed property does not trigger
    /// its own redraw.
    /// </summary>
    private bool _dontUpdateLine;
    private bool _isOverridden;
    private Canvas _overriddenIcon;
    private Canvas _lockedIcon;
    /// <summary>
    /// Set when a Ctrl+click grabs the arrow; read and reset only through PossiblyCopyLine.
    /// </summary>
    private bool _possiblyCopyMe;
    /// <summary>
    /// Mouse position in parent designer coordinates at the moment the arrow was grabbed.
    /// </summary>
    private Point _startDraggingLineEndMousePoint;
    /// <summary>
    /// The line update was disabled from the view instance so we should not update it.
    /// </summary>
    private bool _lineUpdateDisabledFromView;
    /// <summary>
    /// The line add action is running, this flag is set.
    /// </summary>
    private bool _lineIsUpdating;
    /// <summary>
    /// The mouse down location.
    /// </summary>
    private Point _mouseDownLocation;
    /// <summary>
    /// Info for the initial details of the lines for rendering one the canvas for a processview.
    /// </summary>
    private LineStartDirections _tmpStartDir;
    /// <summary>
    /// These values only record what SetInitialLineLayoutData receives; the Initial* properties
    /// hand them back.
    /// </summary>
    private Point _tmpStartOffset;
    private LineStartDirections _tmpEndDir;
    private Point _tmpEndOffset;
    /// <summary>
    /// Bend-button drag state: set on the button's mouse down, cleared on mouse up;
    /// _currentRoundButton restricts moves to the button that was pressed.
    /// </summary>
    private bool _isDraggingRoundButton;
    /// <summary>
    /// Mouse position in this canvas at press time; move events compute the drag distance from it.
    /// </summary>
    private Point _roundButtonMouseLeftDownPoint;
    private Point _roundButtonOriginalLocation;
    private Canvas _currentRoundButton;
    /// <summary>
    /// Whether the update has been temporarily disabled
    /// </summary>
    private bool _isUpdateDisabled;

    /// <summary>
    /// Creates a new line instance.
    /// </summary>
    /// <param name="parentDesigner">The parent designer.</param>
    internal ProcessLineDesigner(ProcessDesigner parentDesigner)
    {
      // Created before ChangeColor runs at the end of the constructor, because ChangeColor walks
      // this list.
      _roundButtons = new List<Canvas>();

      // Layout defaults used for the initial colours applied at the end of the constructor.
      ProcessActivityDesignerLayoutData pald = parentDesigner.ActivityLayoutData;
      _handleViewChangeEvent = true;
      _updateLineAfterPinChange = true;
      _isPinned = false;
      _pinnedStateChanged = false;

      _parentDesigner = parentDesigner;

      _wasDragginLineStart = false;
      // A new line starts in end-dragging mode, so UpdateLine's unbound branch sends the end to
      // the snapped mouse position until an end activity is bound.
      _isDraggingLineEnd = true;
      _isBoundToEndActivity = false;
      _isBoundToStartActivity = false;
      _isSelected = false;
      _isDraggingLineStart = false;
      _k2Line = null;
      _line = new Polyline();
      _line.Points = new PointCollection();
      _line.StrokeThickness = 3;
      _line.SnapsToDevicePixels = true;
      _line.Opacity = 1.0;
      _line.StrokeEndLineCap = PenLineCap.Round;
      _line.StrokeLineJoin = PenLineJoin.Round;
      _line.StrokeStartLineCap = PenLineCap.Square;
      // Every polyline routes a left click to the same handler, so clicks on the stroke, the
      // stripe, the wide band or the highlight behave alike.
      _line.MouseLeftButtonDown += this._lineFilling_MouseLeftButtonDown;

      _lineFilling = new Polyline();
      _lineFilling.Points = new PointCollection();
      _lineFilling.StrokeThickness = 1;
      _lineFilling.SnapsToDevicePixels = true;
      _lineFilling.Opacity = .7;
      _lineFilling.StrokeEndLineCap = PenLineCap.Round;
      _lineFilling.StrokeLineJoin = PenLineJoin.Round;
      _lineFilling.StrokeStartLineCap = PenLineCap.Square;
      _lineFilling.MouseLeftButtonDown += this._lineFilling_MouseLeftButtonDown;

      _lineSelectionArea = new Polyline();
      _lineSelectionArea.Points = new PointCollection();
      _lineSelectionArea.StrokeThickness = 9;
      _lineSelectionArea.SnapsToDevicePixels = true;
      _lineSelectionArea.StrokeEndLineCap = PenLineCap.Round;
      _lineSelectionArea.StrokeLineJoin = PenLineJoin.Round;
      _lineSelectionArea.StrokeStartLineCap = PenLineCap.Square;
      _lineSelectionArea.Stroke = Brushes.White;
      _lineSelectionArea.MouseLeftButtonDown += this._lineFilling_MouseLeftButtonDown;

      _selectedIndicator = new Polyline();
      _selectedIndicator.Points = new PointCollection();
      _selectedIndicator.StrokeThickness = 5;
      _selectedIndicator.SnapsToDevicePixels = true;
      _selectedIndicator.Opacity = .5;
      _selectedIndicator.StrokeEndLineCap = PenLineCap.Round;
      _selectedIndicator.StrokeLineJoin = PenLineJoin.Round;
      _selectedIndicator.StrokeStartLineCap = PenLineCap.Square;
      _selectedIndicator.MouseLeftButtonDown += this._lineFilling_MouseLeftButtonDown;

      _fromActivity = null;
      _toActivity = null;
      _previousToActivity = null;
      // Default anchors leave through the bottom of the from activity and enter through the top of
      // the to activity in both display states; offsets start at (0,0).
      _lineStartDirection = new LineStartDirections[2];
      _lineStartDirection[0] = LineStartDirections.Down;
      _lineStartDirection[1] = LineStartDirections.Down;
      _lineEndDirection = new LineStartDirections[2];
      _lineEndDirection[0] = LineStartDirections.Up;
      _lineEndDirection[1] = LineStartDirections.Up;
      _lineStartPointOffset = new Point[2];
      _lineEndPointOffset = new Point[2];

      // Add order sets paint order: wide hit area underneath, then the coloured stroke, then the
      // white stripe on top.
      this.Children.Add(_lineSelectionArea);
      this.Children.Add(_line);
      this.Children.Add(_lineFilling);

      // Transparent background makes the whole 16x16 box hit-testable, not just drawn pixels.
      _lineConnector = new Canvas();
      _lineConnector.Background = new SolidColorBrush(Colors.Transparent);
      _lineConnector.Width = 16;
      _lineConnector.Height = 16;
      _lineConnector.MouseLeftButtonDown += this._lineConnector_MouseLeftButtonDown;
      _lineConnector.Cursor = Cursors.Hand;
      this.Children.Add(_lineConnector);

      // The label starts empty; SetK2Line later pushes the stored label text through
      // lld_PropertyChanged.
      _nameEditor = new TextLabel("", _parentDesigner.View);
      _nameEditor.LocationChanged += new EventHandler(_nameEditor_LocationChanged);
      _nameEditor.TextChanged += new EventHandler(_nameEditor_TextChanged);

      this.Children.Add(_nameEditor);

      // 20x20 host for the two breakpoint ellipses; the Show and Hide breakpoint methods add and
      // remove them, and UpdateLine positions the host beside the start anchor.
      _breakPoint = new Canvas();
      _breakPoint.Width = 20;
      _breakPoint.Height = 20;
      this.Children.Add(_breakPoint);

      // 10x10 red marker centred in the 20x20 host by the 5 px insets below.
      _breakPointActual = new Ellipse();
      _breakPointActual.Width = 10;
      _breakPointActual.Height = 10;
      _breakPointActual.Stroke = new SolidColorBrush(System.Windows.Media.Colors.DarkRed);
      RadialGradientBrush tmpBreakBrush = new RadialGradientBrush(System.Windows.Media.Colors.Red, System.Windows.Media.Colors.DarkRed);
      tmpBreakBrush.Center = new Point(.3, .3);
      tmpBreakBrush.Opacity = .7;
      _breakPointActual.Fill = tmpBreakBrush;
      Canvas.SetTop(_breakPointActual, 5);
      Canvas.SetLeft(_breakPointActual, 5);

      // Full-size 20x20 ring for the current-break state, shown by ShowBreakpointAsCurrent.
      _breakPointCurrent = new Ellipse();
      _breakPointCurrent.Width = 20;
      _breakPointCurrent.Height = 20;
      _breakPointCurrent.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Yellow);
      _breakPointCurrent.StrokeThickness = 0;
      Canvas.SetTop(_breakPointCurrent, 0);
      Canvas.SetLeft(_breakPointCurrent, 0);

      // Both icons are created here but only enter Children through SetupForCurrentLayer and
      // SetLocked; UpdateLine replaces these starting positions.
      _overriddenIcon = _parentDesigner.GetOverriddenIcon(16);
      Canvas.SetLeft(_overriddenIcon, -8);
      Canvas.SetTop(_overriddenIcon, -5);
      _lockedIcon = _parentDesigner.GetLockedIcon(16);
      Canvas.SetLeft(_lockedIcon, -34);
      Canvas.SetTop(_lockedIcon, -8);

      // This call also creates _lineArrow, which is null until now; _k2Line is still null, so the
      // default selection colour is used.
      this.ChangeColor(pald.DefaultLineColor, pald.DefaultActivitySelectionColor);

      // Reset the ZIndex of the line (it may have changed when I added the arrow to the line).
      Panel.SetZIndex(this, 0);
      // Hidden-lines mode dims the line to 10% opacity rather than removing it.
      if (!_parentDesigner.ProcessView.ShowLines)
      {
        this.Opacity = .1;
      }
    }

    private void _nameEditor_LocationChanged(object sender, EventArgs e)
    {
      // Saves the moved label position as whole pixels (Canvas values are truncated), except while
      // the label is locked to the line.
      if (_k2Line != null && _parentDesigner != null && _parentDesigner.View != null)
      {
        ProcessViewLineLayoutData lldTmp = _parentDesigner.ProcessView.LineLayoutData(_k2Line);
        if (!lldTmp.LabelLocked)
          lldTmp.LabelLocation = new System.Drawing.Point((int)Canvas.GetLeft(_nameEditor), (int)Canvas.GetTop(_nameEditor));
      }
    }

    private void _nameEditor_TextChanged(object sender, EventArgs e)
    {
      if (_parentDesigner == null)
        return;

      // Any failure, including one rethrown after cancelling the transaction, ends in the error
      // display instead of leaving the event handler.
      try
      {
        // Make sure there is no name conflict.
        if (_parentDesigner.DesignerHost == null)
        {
          // Without a designer host there is no undo, so the label goes straight into layout data.
          if (this.UpdateLabel())
          {
            _parentDesigner.ProcessView.LineLayoutData(_k2Line).Label = _nameEditor.Text;
          }
        }
        else
        {
          // With a host, the rename runs inside one transaction so it undoes as one step; the
          // description uses the line's current name and the new text.
          using (DesignerTransaction dt = _parentDesigner.DesignerHost.CreateTransaction(String.Format(ProcessDesignerResources.UndoMessage_RenameLine, _k2Line.Name, _nameEditor.Text)))
          {
            try
            {
              // Trigger an update
              if (this.UpdateLabel())
              {
                _parentDesigner.ProcessView.LineLayoutData(_k2Line).Label = _nameEditor.Text;
                // Commit the data.
                dt.Commit();
              }
              else
              {
                // Discards the transaction when UpdateLabel reports failure, so nothing is
                // recorded.
                dt.Cancel();
              }
            }
            catch
            {
              // Cancels before rethrowing so no transaction is left open; the outer catch then
              // shows the error.
              dt.Cancel();
              throw;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    internal bool IsLabelAttachedToLine
    {
      // Reads LabelLocked from layout data on each call, so it reflects changes made elsewhere; it
      // needs _k2Line to be set.
      get { return _parentDesigner.ProcessView.LineLayoutData(_k2Line).LabelLocked; }
    }

    internal TextLabel TextLabel
    {
      get { return _nameEditor; }
    }

    /// <summary>
    /// This method gets the arrow used for drawing the direction on the line.
    /// </summary>
    /// <param name="color">The color of the arrow to draw.</param>
    /// <returns>A Canvas containing the arrow.</returns>
    internal Canvas GetLineArrow(System.Windows.Media.Color color)
    {
      // Builds a new 8x7 canvas on each call; the transparent background makes the whole box
      // clickable.
      Canvas returnValue = new Canvas();
      returnValue.Width = 8;
      returnValue.Height = 7;
      returnValue.SnapsToDevicePixels = true;
      returnValue.Background = new SolidColorBrush(Colors.Transparent);

      System.Windows.Shapes.Path tmpPath = new System.Windows.Shapes.Path();
      // Borrows the current _line stroke, which is why ChangeColor assigns _line.Stroke before
      // calling this.
      tmpPath.Stroke = this._line.Stroke;
      SolidColorBrush scb = new SolidColorBrush(color);
      scb.Opacity = .3;
      tmpPath.Fill = scb;
      tmpPath.SnapsToDevicePixels = true;

      PathGeometry pg = new PathGeometry();
      PathFigure pf = new PathFigure();
      // Closed triangle (7,0), (7,6), (0,3): a wedge with its tip at the middle of the left side,
      // 30% filled in the given colour.
      pf.StartPoint = new Point(7, 0);
      LineSegment ls = new LineSegment(new Point(7, 6), true);
      pf.Segments.Add(ls);
      ls = new LineSegment(new Point(0, 3), true);
      pf.Segments.Add(ls);
      pg.Figures = new PathFigureCollection();
      pg.Figures.Add(pf);
      pf.IsClosed = true;
      tmpPath.Data = pg;

      returnValue.Children.Add(tmpPath);
      // The fixed 270 degree render turn is combined with the per-direction LayoutTransform that
      // UpdateLine sets.
      returnValue.RenderTransform = new RotateTransform(270);

      return returnValue;
    }

    internal bool IsPinned
    {
      get { return _isPinned; }
      set
      {
        // Don't allow for recursive sets (needed for set ur.)
        if (_pinnedStateChanged)
          return;

        // Don't attempt a state update if the state hasn't changed.
        if (value != _isPinned)
        {
          // The guard stays true through the layout write and the redraw, so any nested set during
          // that window, such as one echoed back through lld_PropertyChanged, returns at once.
          _pinnedStateChanged = true;

          ProcessViewLineLayoutData lld = _parentDesigner.ProcessView.LineLayoutData(_k2Line);
          // Writes layout data only on a real difference, avoiding a redundant change
          // notification.
          if (lld.IsLinePinned != value)
            lld.IsLinePinned = value;
        }

        _isPinned = value;

        // Runs while _pinnedStateChanged is still true, so UpdateLine rebuilds the bend buttons
        // for the new state; UpdateLine clears _updateLineAfterPinChange when it writes
        // IsLinePinned itself, skipping this redraw.
        if (_updateLineAfterPinChange && !_dontUpdateLine)
          this.UpdateLine(false);

        _pinnedStateChanged = false;
      }
    }

    #region Breakpoint Methods

    internal void ShowBreakpoint()
    {
      // The Contains checks make show and hide idempotent, so repeated calls neither add the
      // ellipse twice nor fail on removal.
      if (!_breakPoint.Children.Contains(_breakPointActual))
        _breakPoint.Children.Add(_breakPointActual);
    }

    internal void HideBreakpoint()
    {
      if (_breakPoint.Children.Contains(_breakPointActual))
        _breakPoint.Children.Remove(_breakPointActual);
    }

    internal void ShowBreakpointAsCurrent()
    {
      // Marks this line as the current break location and selects it; Select then colours the
      // highlight yellow because this ring is present.
      if (!_breakPoint.Children.Contains(_breakPointCurrent))
        _breakPoint.Children.Add(_breakPointCurrent);

      // Change the selection to this 
      _parentDesigner.SelectObject(this);
    }

    internal void HideBreakpointAsCurrent()
    {
      if (_breakPoint.Children.Contains(_breakPointCurrent))
        _breakPoint.Children.Remove(_breakPointCurrent);
    }

    #endregion  // Breakpoint Methods


    /// <summary>
    /// Gets whether the line is selected or not.
    /// </summary>
    internal bool IsSelected
    {
      get { return _isSelected; }
    }

    #region LineLayoutData Events and Methods

    /// <summary>
    /// Called when a propertychanged event is thrown for the line layout data.
    /// </summary>
    private void lld_PropertyChanged(object sender, SourceCode.Framework.PropertyChangedEventArgs e)
    {
      try
      {
        // The whole handler is skipped while UpdateLine writes IsLinePinned, so that write is not
        // processed a second time.
        if (_handleViewChangeEvent)
        {
          // Offsets arrive as System.Drawing points and are converted into the matching slot:
          // Maximized to index 0, Minimized to index 1.
          if (e.PropertyName == "StartOffsetMaximized")
          {
            _lineStartPointOffset[0] = Utilities.ConvertToSystemWindowsPoint((System.Drawing.Point)e.NewValue);
          }
          else if (e.PropertyName == "StartOffsetMinimized")
          {
            _lineStartPointOffset[1] = Utilities.ConvertToSystemWindowsPoint((System.Drawing.Point)e.NewValue);
          }
          else if (e.PropertyName == "EndOffsetMaximized")
          {
            _lineEndPointOffset[0] = Utilities.ConvertToSystemWindowsPoint((System.Drawing.Point)e.NewValue);
          }
          else if (e.PropertyName == "EndOffsetMinimized")
          {
            _lineEndPointOffset[1] = Utilities.ConvertToSystemWindowsPoint((System.Drawing.Point)e.NewValue);
          }
          else if (e.PropertyName == "Label")
          {
            // The handler is detached while Text is set, so text coming from layout data does not
            // run _nameEditor_TextChanged and write itself back inside a new undo transaction.
            _nameEditor.TextChanged -= new EventHandler(_nameEditor_TextChanged);
            _nameEditor.Text = (string)e.NewValue;
            _nameEditor.TextChanged += new EventHandler(_nameEditor_TextChanged);
          }
          else if (e.PropertyName == "LabelLocked")
          {
            // false unlocks the label from the line so it can be dragged freely; true docks it
            // again.
            if (!(bool)e.NewValue)
              _nameEditor.UnlockFromParent();
            else
              _nameEditor.LockToParent();
          }
          else if (e.PropertyName == "LabelLocation")
          {
            System.Drawing.Point location = (System.Drawing.Point)e.NewValue;
            // A stored location of (0,0), or with no positive coordinate, is ignored and the label
            // stays put; (-5,10) is applied because Y is positive.
            if (location.X > 0 || location.Y > 0)
            {
              Point p = Utilities.ConvertToSystemWindowsPoint(location);
              Canvas.SetLeft(_nameEditor, p.X);
              Canvas.SetTop(_nameEditor, p.Y);
            }
          }
          else if (e.PropertyName == "LineColor")
          {
            // The one-argument overload keeps the stored selection colour, since it reads that
            // from layout data.
            ChangeColor(Utilities.ConvertToSystemWindowsMediaColor((System.Drawing.Color)e.NewValue));
          }
          else if (e.PropertyName == "LinePinned")
          {
            // Goes through the IsPinned setter, whose guard stops a loop when this change was
            // started by that setter.
            this.IsPinned = (bool)e.NewValue;
          }
          else if (e.PropertyName == "LineRotateAngle")
          {
            _nameEditor.Rotate(Convert.ToDouble(e.NewValue));
          }
          else if (e.PropertyName == "LabelVisible")
          {
            // Visibility is done by adding or removing the editor from Children rather than
            // through its Visibility property.
            if ((bool)e.NewValue)
            {
              if (!this.Children.Contains(_nameEditor))
                this.Children.Add(_nameEditor);
            }
            else
              this.Children.Remove(_nameEditor);
          }

          // Every property name reaching here, matched or not, ends in one redraw unless
          // SetK2Line's replay is running.
          if (!_dontUpdateLine)
            this.UpdateLine(false);
        }
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    #endregion  // LineLayoutData Events and Methods


    private void _lineConnector_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // Makes this line the only selection before the parent designer takes over the start drag.
        _parentDesigner.DeselectAll();
        _parentDesigner.SelectObject(this);

        _isDraggingLineStart = true;
        // Remembers the current end so UpdateLine keeps using that activity's display state for
        // the end slot during the drag.
        _previousToActivity = _toActivity;
        _parentDesigner.StartDraggingLineStart(this);

        // Handle this.
        e.Handled = true;
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    private void _lineFilling_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // A single click selects; any higher click count, such as a double click, opens the label
        // for editing instead.
        if (e.ClickCount == 1)
        {
          // Ctrl+click toggles this line within a multi-selection without touching the others.
          if (_parentDesigner.IsControlCurrentlyPressed)
          {
            if (_isSelected)
              _parentDesigner.DeselectObject(this);
            else
              _parentDesigner.SelectObject(this);
          }
          else
          {
            // A plain click on an already selected line keeps the rest of the selection; on an
            // unselected line the others are cleared first.
            if (!_isSelected)
              _parentDesigner.DeselectAll();

            _parentDesigner.SelectObject(this);
            _nameEditor.UpdateNameAndDescription();
          }
        }
        else
        {
          // Editing starts without changing the current selection.
          _nameEditor.StartEditing();
        }

        // Handle this.
        e.Handled = true;
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// This event gets called when the main area on the to activity gets resized.
    /// </summary>
    /// <param name="sender">N/A</param>
    /// <param name="e">N/A</param>
    private void toMainArea_OnMainAreaResized(object sender, EventArgs e)
    {
      // Resizing can move the activity's edges, so the line is rebuilt from its stored offsets;
      // the from activity's handler below does the same.
      this.UpdateLine(false);
    }

    /// <summary>
    /// This event gets called when the main area on the from activity gets resized.
    /// </summary>
    /// <param name="sender">N/A</param>
    /// <param name="e">N/A</param>
    private void fromMainArea_OnMainAreaResized(object sender, EventArgs e)
    {
      this.UpdateLine(false);
    }

    private void _lineArrow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // Ctrl at press time only flags a possible copy here; the parent designer reads it through
        // PossiblyCopyLine.
        if (_parentDesigner.IsControlCurrentlyPressed)
          _possiblyCopyMe = true;

        _parentDesigner.DeselectAll();
        _parentDesigner.SelectObject(this);
        // Unbinds the end so moving or resizing the old activity no longer redraws the line while
        // the end follows the mouse; the arrow's own handler returns on the next bind.
        if (_isBoundToEndActivity)
        {
          _toActivity.OnActivityMoved -= toActivity_OnActivityMoved;
          _toActivity.MainArea.OnMainAreaResized -= toMainArea_OnMainAreaResized;
          _lineArrow.Cursor = Cursors.Hand;
          _lineArrow.MouseLeftButtonDown -= this._lineArrow_MouseLeftButtonDown;
          _isBoundToEndActivity = false;
        }

        // Keeps the detached activity as the previous end, which UpdateLine uses to choose the end
        // slot.
        _previousToActivity = _toActivity;

        // Recorded in parent designer coordinates, matching the coordinates the drag code works
        // in.
        _startDraggingLineEndMousePoint = e.GetPosition(_parentDesigner);
        _parentDesigner.StartDraggingLineEnd(this);
        _isDraggingLineEnd = true;

        // Handle this.
        e.Handled = true;
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    internal void CopyAndMoveLine()
    {
      this.CopyMe();
    }

    internal Point StartDraggingLineEndMouseDownPosition
    {
      get { return _startDraggingLineEndMousePoint; }
    }

    internal bool PossiblyCopyLine
    {
      get
      {
        return _possiblyCopyMe;
      }
      set
      {
        _possiblyCopyMe = value;
      }
    }

    private void CopyMe()
    {
      // Make a copy of me.
      Authoring.Line line = _k2Line.Clone<Authoring.Line>();
      // The copy gets no name and explicitly keeps this line's start activity; its end is settled
      // by the drag started below.
      line.Name = null;
      line.StartActivity = _k2Line.StartActivity;

      // Add the line.
      _parentDesigner.View.Process.Lines.Add(line);

      // First clone the layout.
      Design.ProcessViewLineLayoutData kvld = _parentDesigner.View.LineLayoutData(_k2Line);
      // Fetches the designer created for the newly added line, then gives the new line this line's
      // layout so it first appears where the original is.
      ProcessLineDesigner plineDes = _parentDesigner.GetProcessLineDesigner(line);

      // Apply the layout data to the new line.
      _parentDesigner.View.ApplyLayoutData(line, kvld);

      // This line is the new line, simple and elegant :)
      _parentDesigner.DeselectAll();
      _parentDesigner.SelectObject(plineDes);
      // Puts the copy into end-drag mode and unbinds its end before the drag starts, so the copy's
      // arrow follows the mouse while the original stays put.
      plineDes.IsDragginLineEnd = true;
      plineDes.CheckCopiedForStartDragging();
      _parentDesigner.StartDraggingLineEnd(plineDes);
    }

    private void CheckCopiedForStartDragging()
    {
      // Same unbinding as the arrow click handler, applied to a copy whose applied layout may have
      // bound its end.
      if (_isBoundToEndActivity)
      {
        _toActivity.OnActivityMoved -= toActivity_OnActivityMoved;
        _toActivity.MainArea.OnMainAreaResized -= toMainArea_OnMainAreaResized;
        _lineArrow.Cursor = Cursors.Hand;
        _lineArrow.MouseLeftButtonDown -= this._lineArrow_MouseLeftButtonDown;
        _isBoundToEndActivity = false;
      }
    }

    internal bool IsDragginLineEnd
    {
      get { return _isDraggingLineEnd; }
      set { _isDraggingLineEnd = value; }
    }

    /// <summary>
    /// This event gets fired when an activity to which we are bound moves.
    /// </summary>
    /// <param name="sender">N/A</param>
    /// <param name="e">N/A</param>
    private void toActivity_OnActivityMoved(object sender, EventArgs e)
    {
      this.UpdateLine(false);
    }

    /// <summary>
    /// This event gets fired when an activity to which we are bound moves.
    /// </summary>
    /// <param name="sender">N/A</param>
    /// <param name="e">N/A</param>
    private void fromActivity_OnActivityMoved(object sender, EventArgs e)
    {
      this.UpdateLine(false);
    }

    #region Updating

    /// <summary>
    /// Called when a propertychanged event is thrown for the K2Line.
    /// </summary>
    private void _k2Line_PropertyChanged(object sender, SourceCode.Framework.PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          // Locked toggles the lock icon and makes the label read-only to match.
          case "Locked":
            {
              this.SetLocked((bool)e.NewValue);
              if ((bool)e.NewValue)
              {
                _nameEditor.IsReadonly = true;
              }
              else
                _nameEditor.IsReadonly = false;
              break;
            }
          case "FinishActivity":
            // A new finish activity is bound with the offsets and directions already stored for
            // both display states, so the anchor point on that activity carries over.
            if (e.NewValue != null)
            {
              Authoring.Activity finishActivity = e.NewValue as Authoring.Activity;
              ProcessActivityDesigner newToActivity = _parentDesigner.GetProcessActivityDesigner(finishActivity);
              this.BindToToActivity(newToActivity, _lineEndPointOffset[0], _lineEndDirection[0], _lineEndPointOffset[1], _lineEndDirection[1]);
            }
            else
            {
              // A cleared finish activity: the old activity's events are dropped before
              // SetLineWithNoEndActivity clears the reference.
              if (_toActivity != null)
              {
                _toActivity.OnActivityMoved -= toActivity_OnActivityMoved;
                _toActivity.MainArea.OnMainAreaResized -= toMainArea_OnMainAreaResized;
              }
              this.SetLineWithNoEndActivity();
            }
            // Redraw first, then write offsets and directions to layout data so the changed
            // binding is kept with the layout.
            UpdateLine(false);
            PersistLayoutData();
            break;
          case "StartActivity":
            // Same handling for the start: rebind with the stored start anchors, or unbind and
            // keep the last start position.
            if (e.NewValue != null)
            {
              Authoring.Activity startActivity = e.NewValue as Authoring.Activity;
              ProcessActivityDesigner newFromActivity = _parentDesigner.GetProcessActivityDesigner(startActivity);
              this.BindToFromActivity(newFromActivity, _lineStartPointOffset[0], _lineStartDirection[0], _lineStartPointOffset[1], _lineStartDirection[1]);
            }
            else
            {
              if (_fromActivity != null)
              {
                _fromActivity.OnActivityMoved -= this.fromActivity_OnActivityMoved;
                _fromActivity.MainArea.OnMainAreaResized -= fromMainArea_OnMainAreaResized;
              }
              this.SetLineWithNoStartActivity();
            }
            UpdateLine(false);
            PersistLayoutData();
            break;
        }
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    private void SetLocked(bool isLocked)
    {
      // Raised before the icon changes so UpdateSpecialIconsLocations, which only works while this
      // flag is set, runs inside the UpdateLine below; UpdateLine's finally clears it again.
      _lineIsUpdating = true;
      if (isLocked)
      {
        if (!this.Children.Contains(_lockedIcon))
          this.Children.Add(_lockedIcon);
      }
      else
      {
        if (this.Children.Contains(_lockedIcon))
          this.Children.Remove(_lockedIcon);
      }
      this.UpdateLine(false);
    }

    internal void UpdateSpecialIconsLocations()
    {
      // Does nothing outside UpdateLine or SetLocked; inside, the overridden icon has just been
      // placed and serves as the reference.
      if (!_lineIsUpdating)
        return;

      // The lock icon takes the overridden icon's Top even when that icon is not in Children,
      // since UpdateLine sets its position either way.
      Canvas.SetTop(_lockedIcon, Canvas.GetTop(_overriddenIcon));

      // Both icons shown: the overridden icon moves 10 px left and the lock sits 18 px right of
      // it; a reference Left of 100 gives 90 and 108.
      if (this.Children.Contains(_lockedIcon) && this.Children.Contains(_overriddenIcon))
      {
        Canvas.SetLeft(_overriddenIcon, Canvas.GetLeft(_overriddenIcon) - 10);
        Canvas.SetLeft(_lockedIcon, Canvas.GetLeft(_overriddenIcon) + 18);
      }
      else if (this.Children.Contains(_lockedIcon))
      {
        // Only the lock shown: it takes the overridden icon's place.
        Canvas.SetLeft(_lockedIcon, Canvas.GetLeft(_overriddenIcon));
      }
    }

    /// <summary>
    /// Marks the line as selected.
    /// </summary>
    internal void Select()
    {
      try
      {
        // A line at the current breakpoint highlights in yellow; otherwise the layout data's
        // selection colour is used, both at 80% opacity.
        if (_breakPoint.Children.Contains(_breakPointCurrent))
        {
          SolidColorBrush bush = new SolidColorBrush(System.Windows.Media.Colors.Yellow);
          _selectedIndicator.Stroke = bush;
          _selectedIndicator.Opacity = .8;
        }
        else
        {
          SolidColorBrush bush = new SolidColorBrush(Utilities.ConvertToSystemWindowsMediaColor(_parentDesigner.ProcessView.LineLayoutData(_k2Line).SelectionColor));
          _selectedIndicator.Opacity = .8;
          _selectedIndicator.Stroke = bush;
        }
        _isSelected = true;

        // Index 1 puts the highlight above the wide hit area and below the coloured stroke and
        // stripe.
        if (!this.Children.Contains(_selectedIndicator))
          this.Children.Insert(1, _selectedIndicator);

        this.BringToFront();
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// Brings the line to the front.
    /// </summary>
    internal void BringToFront()
    {
      // Uses the z-order value the parent designer returns, so the selected line draws above lines
      // with lower values.
      Panel.SetZIndex(this, _parentDesigner.GetNewLineZOrder());
    }

    /// <summary>
    /// Marks the line as not selected.
    /// </summary>
    internal void Deselect()
    {
      try
      {
        // Commits any pending label edit before the line leaves the selection.
        _nameEditor.UpdateNameAndDescription();
        _isSelected = false;

        if (this.Children.Contains(_selectedIndicator))
          this.Children.Remove(_selectedIndicator);
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// Sets this line as a non-primary selected item.
    /// </summary>
    internal void SetAsNonPrimarySelected()
    {
      // Changes the opacity of the highlight brush itself, on top of the 0.8 element opacity
      // Select sets; a later Select or ChangeColor replaces that brush.
      try
      {
        (_selectedIndicator.Stroke as SolidColorBrush).Opacity = .8;
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// Sets this line as a primary selected item.
    /// </summary>
    internal void SetAsPrimarySelected()
    {
      try
      {
        (_selectedIndicator.Stroke as SolidColorBrush).Opacity = 1;
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// Binds this line to a new from activity.
    /// </summary>
    /// <param name="newFromActivity">The from activity on which the line will be bound.</param>
    /// <param name="startPointOffsetMaximized">The start offset point for the maximized activity.</param>
    /// <param name="directionMaximized">The start direction for the maximized activity.</param>
    /// <param name="startPointOffsetMinimized">The start offset point for the minimized activity.</param>
    /// <param name="directionMinimzed">The start direction for the minimized activity.</param>
    internal void BindToFromActivity(ProcessActivityDesigner newFromActivity, Point startPointOffsetMaximized, LineStartDirections directionMaximized, Point startPointOffsetMinimized, LineStartDirections directionMinimzed)
    {
      try
      {
        // A null activity throws, but the catch below only displays it, so the caller sees no
        // exception and the old binding stays.
        if (newFromActivity == null)
          throw new InvalidOperationException();

        // Disable old mouse events
        if (_fromActivity != null)
        {
          // Detaching first, including the connector's click handler, keeps a rebind from doubling
          // the subscriptions.
          _fromActivity.OnActivityMoved -= fromActivity_OnActivityMoved;
          _fromActivity.MainArea.OnMainAreaResized -= fromMainArea_OnMainAreaResized;
          _lineConnector.MouseLeftButtonDown -= this._lineConnector_MouseLeftButtonDown;
        }

        // Update
        _fromActivity = newFromActivity;

        // Enable new mouse events
        _fromActivity.OnActivityMoved += fromActivity_OnActivityMoved;
        _fromActivity.MainArea.OnMainAreaResized += fromMainArea_OnMainAreaResized;

        // Set _lineStartDirection properties.
        _lineStartDirection[MaximizedActivity] = directionMaximized;
        _lineStartDirection[MinimizedActivity] = directionMinimzed;
        // Both display states are stored, so the anchor is right whether the activity is later
        // shown minimized or maximized.
        _lineStartPointOffset[MaximizedActivity] = startPointOffsetMaximized;
        _lineStartPointOffset[MinimizedActivity] = startPointOffsetMinimized;

        // Setup for dragging to new from activity.
        _lineConnector.Cursor = Cursors.Hand;
        // The connector becomes draggable once a start activity is bound.
        _lineConnector.MouseLeftButtonDown += this._lineConnector_MouseLeftButtonDown;
        _isBoundToStartActivity = true;
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// Binds this line to a new to activity.
    /// </summary>
    /// <param name="newToActivity">The to activity instance to which to bind.</param>
    /// <param name="endPointOffsetMaximized">The end offset point for the maximized activity.</param>
    /// <param name="directionMaximized">The end direction for the maximized activity.</param>
    /// <param name="endPointOffsetMinimized">The end offset point for the minimized activity.</param>
    /// <param name="directionMinimized">The end direction for the minimized activity.</param>
    internal void BindToToActivity(ProcessActivityDesigner newToActivity, Point endPointOffsetMaximized, LineStartDirections directionMaximized, Point endPointOffsetMinimized, LineStartDirections directionMinimized)
    {
      try
      {
        // _wasDragginLineStart comes from the last mouse up; when set, the end stays as it is and
        // only the drag flags are cleared.
        if (!_wasDragginLineStart)
        {
          // Binding to nothing is handled as unbinding the end.
          if (newToActivity == null)
          {
            this.SetLineWithNoEndActivity();
            return;
          }
          else
          {
            if (_toActivity != null)
            {
              // The old end becomes the previous end, and handlers on the old activity, the arrow
              // and the layout data are removed so the resubscriptions below do not double them.
              _previousToActivity = _toActivity;
              _toActivity.OnActivityMoved -= toActivity_OnActivityMoved;
              _toActivity.MainArea.OnMainAreaResized -= toMainArea_OnMainAreaResized;
              this._lineArrow.MouseLeftButtonDown -= this._lineArrow_MouseLeftButtonDown;
              if (_k2Line != null)
              {
                ProcessViewLineLayoutData lldTmp = _parentDesigner.ProcessView.LineLayoutData(_k2Line);
                lldTmp.PropertyChanged -= lld_PropertyChanged;
                lldTmp.DisableLineUpdateChanged -= lld_DisableLineUpdateChanged;
              }
            }
            else
            {
              // First binding: previous and current end are the same activity, so UpdateLine's end
              // slot follows this activity's state.
              _previousToActivity = newToActivity;
            }

            _toActivity = newToActivity;
            // Enable new mouse events
            _toActivity.OnActivityMoved += toActivity_OnActivityMoved;
            _toActivity.MainArea.OnMainAreaResized += toMainArea_OnMainAreaResized;
            // Offsets are copied into new Points; index 0 is the maximized state, index 1 the
            // minimized one.
            _lineEndPointOffset[MaximizedActivity] = new Point(endPointOffsetMaximized.X, endPointOffsetMaximized.Y);
            _lineEndPointOffset[MinimizedActivity] = new Point(endPointOffsetMinimized.X, endPointOffsetMinimized.Y);

            // Set _lineEndDirection properties.
            _lineEndDirection[MaximizedActivity] = directionMaximized;
            _lineEndDirection[MinimizedActivity] = directionMinimized;
            _isDraggingLineStart = true;
            this._lineArrow.Cursor = Cursors.Hand;
            _lineArrow.MouseLeftButtonDown += _lineArrow_MouseLeftButtonDown;
            _isBoundToEndActivity = true;
            // Binding ends any drag of either the end or the start.
            _isDraggingLineEnd = false;
            _isDraggingLineStart = false;

            if (_k2Line != null)
            {
              // Layout-data events are resubscribed here because SetLineWithNoEndActivity detaches
              // them while the end is loose.
              ProcessViewLineLayoutData lldTmp = _parentDesigner.ProcessView.LineLayoutData(_k2Line);
              lldTmp.PropertyChanged += lld_PropertyChanged;
              lldTmp.DisableLineUpdateChanged += lld_DisableLineUpdateChanged;
            }
          }
        }
        else
        {
          _isDraggingLineStart = false;
          _wasDragginLineStart = false;
        }

        // The start connector is shown once an end is bound; SetLineWithNoEndActivity removes it
        // again.
        if (!this.Children.Contains(_lineConnector))
          this.Children.Add(_lineConnector);
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    private void lld_DisableLineUpdateChanged(object sender, EventArgs e)
    {
      // Mirrors the layout data's DisableLineUpdate; while true UpdateLine returns at once, and
      // this redraw catches up when it turns false.
      _lineUpdateDisabledFromView = (sender as ProcessViewLineLayoutData).DisableLineUpdate;
      this.UpdateLine(false);
    }

    private void CalcLineLabelLocation()
    {
      bool updateLabelLocation = true;
      // First check to see if it has location.
      if (_k2Line != null && _parentDesigner != null)
      {
        // Check to see if it's been docked first.
        ProcessViewLineLayoutData lld = _parentDesigner.ProcessView.LineLayoutData(_k2Line);
        // A label the user has dragged keeps its stored location and skips automatic placement.
        if (lld.LabelDragged)
        {
          updateLabelLocation = false;
          SetNameEditorPos(lld.LabelLocation.X, lld.LabelLocation.Y);
        }
      }

      if (updateLabelLocation)
      {
        // Set the Name editor position to a new point if it only has one.
        double nameEditorLeft = Canvas.GetLeft(_nameEditor);
        double nameEditorTop = Canvas.GetTop(_nameEditor);
        // Automatic placement only happens while the label has never been positioned, seen as a
        // NaN Left or Top.
        if (double.IsNaN(nameEditorLeft) || double.IsNaN(nameEditorTop))
        {
          if (_toActivity != null && _fromActivity != null)
          {
            double newX;
            double newY;
            double otherX = Canvas.GetLeft(_lineArrow);
            double otherY = Canvas.GetTop(_lineArrow);

            // The start point always uses the maximized offset, whatever state the from activity
            // is in.
            Point startPoint = new Point(Canvas.GetLeft(_fromActivity) + _lineStartPointOffset[MaximizedActivity].X, Canvas.GetTop(_fromActivity) + _lineStartPointOffset[MaximizedActivity].Y);

            // Both branches give the midpoint: start (100,50) with the arrow at (300,250) gives
            // (200,150); an arrow X of 40 gives 40+30=70.
            if (otherX > startPoint.X)
              newX = startPoint.X + (Math.Abs(otherX - startPoint.X) / 2);
            else
              newX = otherX + (Math.Abs(otherX - startPoint.X) / 2);

            if (otherY > startPoint.Y)
              newY = startPoint.Y + (Math.Abs(otherY - startPoint.Y) / 2);
            else
              newY = otherY + (Math.Abs(otherY - startPoint.Y) / 2);

            // Don't set the name editor if it ends up overlapping an activity.
            bool noOverlap = true;
            // If the label's top-left or bottom-right corner would land inside any activity's
            // rectangle, the label is docked to the line instead of placed at the midpoint.
            foreach (ProcessActivityDesigner pad in _parentDesigner.ActivityDesigners)
            {
              System.Drawing.Rectangle activityRec = new System.Drawing.Rectangle((int)Canvas.GetLeft(pad), (int)Canvas.GetTop(pad), (int)pad.Width, (int)pad.Height);
              double x = newX;
              double y = newY;
              double otherx2 = newX + _nameEditor.ActualWidth;
              double othery2 = newY + _nameEditor.ActualHeight;

              if (activityRec.Contains((int)x, (int)y) || activityRec.Contains((int)otherx2, (int)othery2))
              {
                this.DockLineLabel();
                noOverlap = false;
              }
            }

            if (noOverlap)
            {
              Canvas.SetLeft(_nameEditor, newX);
              Canvas.SetTop(_nameEditor, newY);
            }
          }
          else if (_fromActivity != null)
          {
            // With only a start activity there is no midpoint to use, so the label is docked.
            this.DockLineLabel();
          }
        }
      }
    }


    /// <summary>
    /// Updates the line's position and orientation based on the activities to which it should be bound.
    /// </summary>
    /// <param name="isInLineState">If true, the line data will be persisted.</param>
    internal void UpdateLine(bool isInLineState)
    {
      try
      {
        // Either disable flag stops the redraw; the early returns are inside try, so the finally
        // still clears _lineIsUpdating.
        if (_isUpdateDisabled || _lineUpdateDisabledFromView)
          return;

        // Without a from activity there is no anchor, so nothing is drawn.
        if (_fromActivity == null)
          return;

        // Lets UpdateSpecialIconsLocations act during this redraw.
        _lineIsUpdating = true;

        // Compared with the recomputed value at the end to decide whether IsLinePinned must be
        // written back.
        bool oldIsPinned = _isPinned;

        // Make sure that the pin status isn't set when isInLineState is false
        // We can always guarantee that when isInLineState is false, it means that we are NOT 
        // setting the layout data, and simply doing the visual update.
        if (isInLineState == false)
          _isPinned = false;

        // Slot 0 unless the from activity's MainArea is minimized; an expanded activity gives 0, a
        // minimized one 1.
        int iFromActivityIndex = (_fromActivity != null && _fromActivity.MainArea != null && !_fromActivity.MainArea.IsMinimized) || _fromActivity == null ? MaximizedActivity : MinimizedActivity;
        // The end slot follows the previous end activity, so an end being dragged keeps the slot
        // of the activity it came from.
        int iToActivityIndex = (_previousToActivity != null && _previousToActivity.MainArea != null && !_previousToActivity.MainArea.IsMinimized) || _previousToActivity == null ? MaximizedActivity : MinimizedActivity;

        // Start offset relative to the from activity, passed by reference so
        // CalculateLineCoordinates can return an adjusted start.
        Point location = new Point(_lineStartPointOffset[iFromActivityIndex].X, _lineStartPointOffset[iFromActivityIndex].Y);
        LineStartDirections startDirection = _lineStartDirection[iFromActivityIndex];
        LineStartDirections endDirection = _lineEndDirection[iToActivityIndex];
        List<Point> userDefinedPoints = null;

        // Bound end: route between both activities; otherwise draw a stub or follow the mouse.
        if (_isBoundToEndActivity)
        {
          // Absolute end point is the to activity's canvas position plus the end offset; an
          // activity at (400,300) with offset (50,0) gives (450,300).
          Point newMouseLocation = new Point(Canvas.GetLeft(_toActivity) + _lineEndPointOffset[iToActivityIndex].X, Canvas.GetTop(_toActivity) + _lineEndPointOffset[iToActivityIndex].Y);

          // While the start is dragged, the snapped mouse position, adjusted while Alt is held,
          // takes the place of the end point.
          if (_isDraggingLineStart)
            newMouseLocation = _parentDesigner.DesignerGrid.GetSnapPosition(Mouse.GetPosition(_parentDesigner), _parentDesigner.IsAltCurrentlyPressed);

          // Calculate the line's coordinates.
          ProcessDesigner.CalculateLineCoordinates(this, _line.Points, ref location, ref newMouseLocation, _parentDesigner, _fromActivity,
              ref _toActivity, ref startDirection, ref endDirection, _isBoundToEndActivity, _isDraggingLineStart, this._lineConnector, this._lineArrow, isInLineState, ref _isPinned, out userDefinedPoints);

          // Temporarily saving these values
          if (isInLineState)
          {
            // Set the new direction
            _lineEndDirection[iToActivityIndex] = endDirection;
            // Only with isInLineState are the computed directions and offsets stored back into the
            // arrays.
            _lineStartDirection[iFromActivityIndex] = startDirection;
            if (_toActivity != null && !_isDraggingLineStart)
            {
              // Converts the absolute end point back into an offset: end (450,300) on an activity
              // at (400,300) stores (50,0).
              _lineEndPointOffset[iToActivityIndex] = new Point(newMouseLocation.X - Canvas.GetLeft(_toActivity), newMouseLocation.Y - Canvas.GetTop(_toActivity));
              _lineStartPointOffset[iFromActivityIndex] = new Point(location.X, location.Y);
              _lineStartDirection[iFromActivityIndex] = startDirection;
              _lineEndDirection[iToActivityIndex] = endDirection;
            }
            else if (_isDraggingLineStart)
            {
              // Since we are dragging the line start, we need to update the from coordinates based on the mouse position.
              Point newStartLineLocation = Mouse.GetPosition(_parentDesigner);
              // During a start drag the start offset comes from the raw, unsnapped mouse position
              // relative to the from activity.
              _lineStartPointOffset[iFromActivityIndex] = new Point(newStartLineLocation.X - Canvas.GetLeft(_fromActivity), newStartLineLocation.Y - Canvas.GetTop(_fromActivity));
              _lineStartDirection[iFromActivityIndex] = startDirection;
            }
          }

          // The label is placed only after the route, since its midpoint depends on where the
          // arrow ended up.
          this.CalcLineLabelLocation();
        }
        else
        {
          // Unbound and not dragging: a LineTipSize stub from the start anchor with the arrow at
          // its tip.
          if (!_isDraggingLineEnd)
          {
            _line.Points.Clear();
            // Absolute start anchor; each case below then pins one coordinate to the chosen edge
            // and clamps the other 5 px inside the activity.
            Point arrowLocation = new Point(_lineStartPointOffset[iFromActivityIndex].X + Canvas.GetLeft(_fromActivity), _lineStartPointOffset[iFromActivityIndex].Y + Canvas.GetTop(_fromActivity));
            // The connector box sits 4 px up and left of the anchor.
            Canvas.SetLeft(_lineConnector, arrowLocation.X - 4); // Minimum width is 16, shouldn't need to calculate this.
            Canvas.SetTop(_lineConnector, arrowLocation.Y - 4); // Minimum width is 16, shouldn't need to calculate this.

            switch (_lineStartDirection[iFromActivityIndex])
            {

              // Left: the anchor moves 8 px right, Y is clamped to 5 px above the bottom, and the
              // stub runs 10 px left; offset (0,20) on an activity at (100,200) with height 40
              // gives (108,220) to (98,220).
              case LineStartDirections.Left:
                arrowLocation.X += 8;
                if (arrowLocation.Y > Canvas.GetTop(_fromActivity) + _fromActivity.Height - 5)
                  arrowLocation.Y = Canvas.GetTop(_fromActivity) + _fromActivity.Height - 5;
                _line.Points.Add(arrowLocation);
                _line.Points.Add(new Point(arrowLocation.X - LineTipSize, arrowLocation.Y));
                _lineArrow.LayoutTransform = new RotateTransform(90);
                Canvas.SetLeft(_lineArrow, _line.Points[1].X - 9);
                Canvas.SetTop(_lineArrow, _line.Points[1].Y - (_lineArrow.Height / 2) + 8);
                break;

              // Right: X is pinned to the activity's right edge and the stub runs 10 px further
              // right, with the arrow turned 270 degrees.
              case LineStartDirections.Right:
                arrowLocation.X = Canvas.GetLeft(_fromActivity) + _fromActivity.Width;
                if (arrowLocation.Y > Canvas.GetTop(_fromActivity) + _fromActivity.Height - 5)
                  arrowLocation.Y = Canvas.GetTop(_fromActivity) + _fromActivity.Height - 5;
                _line.Points.Add(arrowLocation);
                _line.Points.Add(new Point(arrowLocation.X + LineTipSize, arrowLocation.Y));
                _lineArrow.LayoutTransform = new RotateTransform(270);
                Canvas.SetLeft(_lineArrow, _line.Points[1].X + 1);
                Canvas.SetTop(_lineArrow, _line.Points[1].Y - (_lineArrow.Height / 2) + 7);
                break;

              // Up: the anchor moves 8 px down, X is clamped to 5 px inside the right edge, and
              // the stub runs 10 px upward.
              case LineStartDirections.Up:
                arrowLocation.Y += 8;
                if (arrowLocation.X > Canvas.GetLeft(_fromActivity) + _fromActivity.Width - 5)
                  arrowLocation.X = Canvas.GetLeft(_fromActivity) + _fromActivity.Width - 5;
                _line.Points.Add(arrowLocation);
                _line.Points.Add(new Point(arrowLocation.X, arrowLocation.Y - LineTipSize));
                _lineArrow.LayoutTransform = new RotateTransform(180);
                Canvas.SetLeft(_lineArrow, _line.Points[1].X - (_lineArrow.Width / 2));
                Canvas.SetTop(_lineArrow, _line.Points[1].Y - 1);
                break;

              // Down: Y is pinned to the bottom edge; activity (100,200) sized 120x40 with offset
              // (150,40) clamps X to 215, giving (215,240) to (215,250) and the arrow at
              // (212,259).
              case LineStartDirections.Down:
                arrowLocation.Y = Canvas.GetTop(_fromActivity) + _fromActivity.Height;
                if (arrowLocation.X > Canvas.GetLeft(_fromActivity) + _fromActivity.Width - 5)
                  arrowLocation.X = Canvas.GetLeft(_fromActivity) + _fromActivity.Width - 5;
                _line.Points.Add(arrowLocation);
                _line.Points.Add(new Point(arrowLocation.X, arrowLocation.Y + LineTipSize));
                _lineArrow.LayoutTransform = new RotateTransform(0);
                Canvas.SetLeft(_lineArrow, _line.Points[1].X - (_lineArrow.Width / 2) + 1);
                Canvas.SetTop(_lineArrow, _line.Points[1].Y + 9);
                break;

            }
          }
          else
          {
            // End follows the snapped mouse; CalculateLineCoordinates receives false for bound and
            // start-drag, and can set _toActivity through its by-ref argument.
            Point newPoint = _parentDesigner.DesignerGrid.GetSnapPosition(Mouse.GetPosition(_parentDesigner), _parentDesigner.IsAltCurrentlyPressed);

            // Calculate the line coordinates.
            ProcessDesigner.CalculateLineCoordinates(this, _line.Points, ref location, ref newPoint, _parentDesigner, _fromActivity,
                ref _toActivity, ref startDirection, ref endDirection, false, false, this._lineConnector, this._lineArrow,
                isInLineState, ref _isPinned, out userDefinedPoints);

            // When the route has picked a target activity, the end offset and direction are stored
            // relative to it.
            if (_isDraggingLineEnd && _toActivity != null)
            {
              _lineEndPointOffset[iToActivityIndex] = new Point(newPoint.X - Canvas.GetLeft(_toActivity), newPoint.Y - Canvas.GetTop(_toActivity));
              _lineEndDirection[iToActivityIndex] = endDirection;
            }

            // The possibly adjusted start location and direction are stored back into the from
            // slot.
            _lineStartPointOffset[iFromActivityIndex] = new Point(location.X, location.Y);
            _lineStartDirection[iFromActivityIndex] = startDirection;
          }
        }

        // All four polylines share the same PointCollection instance, so they render one path.
        _lineFilling.Points = _line.Points;
        _lineSelectionArea.Points = _line.Points;
        _selectedIndicator.Points = _line.Points;

        // Only update the label position when is locked and its still connected to a destination activity or when it's locked and is on its own without a destination or start activity.
        if (_fromActivity != null && _k2Line != null && _nameEditor.IsLockedToParent)
        {
          // A label locked to the line is placed beside the start anchor according to the side the
          // line leaves from; during a start drag the by-ref location from the route is used
          // instead of the stored offset.
          switch (_lineStartDirection[iFromActivityIndex])
          {
            // Down: label 25 px below the activity and 10 px right of the anchor, icon 5 px below
            // and 8 px left; activity (100,200) height 40 with anchor X 60 puts the label at
            // (170,265) and the icon at (152,245).
            case LineStartDirections.Down:
              {
                if (_isDraggingLineStart)
                {
                  Canvas.SetTop(_nameEditor, Canvas.GetTop(_fromActivity) + _fromActivity.Height + 25);
                  Canvas.SetLeft(_nameEditor, Canvas.GetLeft(_fromActivity) + (location.X) + 10);
                  Canvas.SetTop(_overriddenIcon, Canvas.GetTop(_fromActivity) + _fromActivity.Height + 5);
                  Canvas.SetLeft(_overriddenIcon, Canvas.GetLeft(_fromActivity) + (location.X) - 8);
                  this.UpdateSpecialIconsLocations();
                }
                else
                {
                  Canvas.SetTop(_nameEditor, Canvas.GetTop(_fromActivity) + _fromActivity.Height + 25);
                  Canvas.SetLeft(_nameEditor, Canvas.GetLeft(_fromActivity) + (_lineStartPointOffset[iFromActivityIndex].X) + 10);
                  Canvas.SetTop(_overriddenIcon, Canvas.GetTop(_fromActivity) + _fromActivity.Height + 5);
                  Canvas.SetLeft(_overriddenIcon, Canvas.GetLeft(_fromActivity) + (_lineStartPointOffset[iFromActivityIndex].X) - 8);
                  this.UpdateSpecialIconsLocations();
                }
                break;
              }
            // Left: label 100 px left of the activity and 25 px above the anchor; the icon is 15
            // px left of the activity, 20 px below the label top.
            case LineStartDirections.Left:
              {
                if (_isDraggingLineStart)
                {
                  Canvas.SetTop(_nameEditor, Canvas.GetTop(_fromActivity) + location.Y - 25);
                  Canvas.SetLeft(_nameEditor, Canvas.GetLeft(_fromActivity) - 100);
                  Canvas.SetTop(_overriddenIcon, Canvas.GetTop(_fromActivity) + (location.Y) - 25 + 20);
                  Canvas.SetLeft(_overriddenIcon, Canvas.GetLeft(_fromActivity) - 15);
                  this.UpdateSpecialIconsLocations();
                }
                else
                {
                  Canvas.SetTop(_nameEditor, Canvas.GetTop(_fromActivity) + (_lineStartPointOffset[iFromActivityIndex].Y) - 25);
                  Canvas.SetLeft(_nameEditor, Canvas.GetLeft(_fromActivity) - 100);
                  Canvas.SetTop(_overriddenIcon, Canvas.GetTop(_fromActivity) + (_lineStartPointOffset[iFromActivityIndex].Y) - 25 + 20);
                  Canvas.SetLeft(_overriddenIcon, Canvas.GetLeft(_fromActivity) - 15);
                  this.UpdateSpecialIconsLocations();
                }
                break;
              }
            // Right: label 25 px beyond the right edge and 25 px above the anchor; the icon is 5
            // px beyond the edge.
            case LineStartDirections.Right:
              {
                if (_isDraggingLineStart)
                {
                  Canvas.SetTop(_nameEditor, Canvas.GetTop(_fromActivity) + (location.Y) - 25);
                  Canvas.SetLeft(_nameEditor, Canvas.GetLeft(_fromActivity) + _fromActivity.Width + 25);
                  Canvas.SetTop(_overriddenIcon, Canvas.GetTop(_fromActivity) + (location.Y) - 25 + 20);
                  Canvas.SetLeft(_overriddenIcon, Canvas.GetLeft(_fromActivity) + _fromActivity.Width + 5);
                  this.UpdateSpecialIconsLocations();
                }
                else
                {
                  Canvas.SetTop(_nameEditor, Canvas.GetTop(_fromActivity) + (_lineStartPointOffset[iFromActivityIndex].Y) - 25);
                  Canvas.SetLeft(_nameEditor, Canvas.GetLeft(_fromActivity) + _fromActivity.Width + 25);
                  Canvas.SetTop(_overriddenIcon, Canvas.GetTop(_fromActivity) + (_lineStartPointOffset[iFromActivityIndex].Y) - 25 + 20);
                  Canvas.SetLeft(_overriddenIcon, Canvas.GetLeft(_fromActivity) + _fromActivity.Width + 5);
                  this.UpdateSpecialIconsLocations();
                }
                break;
              }
            // Up: label 35 px above the activity's top, icon 15 px above, both keyed to the
            // anchor's X.
            case LineStartDirections.Up:
              {
                if (_isDraggingLineStart)
                {
                  Canvas.SetTop(_nameEditor, Canvas.GetTop(_fromActivity) - 35);
                  Canvas.SetLeft(_nameEditor, Canvas.GetLeft(_fromActivity) + (location.X) + 10);
                  Canvas.SetTop(_overriddenIcon, Canvas.GetTop(_fromActivity) - 15);
                  Canvas.SetLeft(_overriddenIcon, Canvas.GetLeft(_fromActivity) + (location.X) - 8);
                  this.UpdateSpecialIconsLocations();
                }
                else
                {
                  Canvas.SetTop(_nameEditor, Canvas.GetTop(_fromActivity) - 35);
                  Canvas.SetLeft(_nameEditor, Canvas.GetLeft(_fromActivity) + (_lineStartPointOffset[iFromActivityIndex].X) + 10);
                  Canvas.SetTop(_overriddenIcon, Canvas.GetTop(_fromActivity) - 15);
                  Canvas.SetLeft(_overriddenIcon, Canvas.GetLeft(_fromActivity) + (_lineStartPointOffset[iFromActivityIndex].X) - 8);
                  this.UpdateSpecialIconsLocations();
                }
                break;
              }
          }
        }

        if (_fromActivity != null)
        {
          // Breakpoint host sits 25 px left of the start anchor, or 25 px right for Right, and 3
          // px below it, or 13 px above for Up.
          switch (_lineStartDirection[iFromActivityIndex])
          {
            case LineStartDirections.Down:
              Canvas.SetLeft(_breakPoint, Canvas.GetLeft(_fromActivity) + _lineStartPointOffset[iFromActivityIndex].X - 25);
              Canvas.SetTop(_breakPoint, Canvas.GetTop(_fromActivity) + _lineStartPointOffset[iFromActivityIndex].Y + 3);
              break;

            case LineStartDirections.Left:
              Canvas.SetLeft(_breakPoint, Canvas.GetLeft(_fromActivity) + _lineStartPointOffset[iFromActivityIndex].X - 25);
              Canvas.SetTop(_breakPoint, Canvas.GetTop(_fromActivity) + _lineStartPointOffset[iFromActivityIndex].Y + 3);
              break;

            case LineStartDirections.Right:
              Canvas.SetLeft(_breakPoint, Canvas.GetLeft(_fromActivity) + _lineStartPointOffset[iFromActivityIndex].X + 25);
              Canvas.SetTop(_breakPoint, Canvas.GetTop(_fromActivity) + _lineStartPointOffset[iFromActivityIndex].Y + 3);
              break;

            case LineStartDirections.Up:
              Canvas.SetLeft(_breakPoint, Canvas.GetLeft(_fromActivity) + _lineStartPointOffset[iFromActivityIndex].X - 25);
              Canvas.SetTop(_breakPoint, Canvas.GetTop(_fromActivity) + _lineStartPointOffset[iFromActivityIndex].Y - 13);
              break;
          }
        }

        #region Handle User Defined Points

        // Bend buttons only exist when the route returned user-defined points; otherwise they are
        // removed in the else branch.
        if (userDefinedPoints != null)
        {
          ProcessActivityDesignerLayoutData pald = _parentDesigner.ActivityLayoutData;

          // If we just toggled the pinned state, recalculate everything
          if (_pinnedStateChanged)
          {
            // A just-toggled pin state discards all buttons so they are rebuilt from the current
            // route.
            foreach (Canvas can in _roundButtons)
              this.Children.Remove(can);

            _roundButtons.Clear();
          }

          // Index of the last button handled; -1 means none yet.
          int linePointIndex = -1;

          // Loops over interior vertices; with 6 points j runs 1 to 3 when the directions differ
          // and 1 to 4 when they match.
          for (int j = 1; j < _line.Points.Count - (_lineStartDirection[iFromActivityIndex] == _lineEndDirection[iToActivityIndex] ? 1 : 2); j++)
          {
            #region If we are pinned, add elements

            // Buttons are created only on a toggle to pinned; with matching directions the first
            // segment gets no button.
            if (_pinnedStateChanged && _isPinned)
            {
              // Some conditions will make the line go in backwards. I couldnt figure out why so i just ignore it.
              if (
                  (_lineStartDirection[iFromActivityIndex] == _lineEndDirection[iToActivityIndex] && j > 1) ||
                    _lineStartDirection[iFromActivityIndex] != _lineEndDirection[iToActivityIndex]
                  )
              {
                Canvas tmpButton = null;
                // With exactly two user points the button records that pair as its segment;
                // otherwise it records vertices j and j+1.
                if (userDefinedPoints.Count == 2)
                  tmpButton = CreateRoundButton(pald.DefaultLineColor, userDefinedPoints[0], userDefinedPoints[1]);
                else
                  tmpButton = CreateRoundButton(pald.DefaultLineColor, _line.Points[j], _line.Points[j + 1]);

                _roundButtons.Add(tmpButton);
                this.Children.Add(tmpButton);
                linePointIndex++;
              }
            }
            else if (!_pinnedStateChanged && linePointIndex + 1 <= _roundButtons.Count - 1)
            {
              // Without a toggle, the existing buttons are reused in order, one per vertex, until
              // the list runs out.
              linePointIndex++;
            }

            #endregion  // If we are pinned, add elements

            // A button is positioned only when this vertex has one.
            if (linePointIndex > -1)
            {
              Canvas roundButton = _roundButtons[linePointIndex];

              // The first interior vertex: the button goes to the midpoint of its neighbours on
              // each axis, or onto the vertex when the next segment is within 2 px on that axis.
              if (j == 1)
              {
                // Zero-length lines get screwy - this is crude, but functional
                if (Math.Abs(_line.Points[j].X - _line.Points[j + 1].X) <= 2.0)
                  Canvas.SetLeft(roundButton, _line.Points[j].X - (roundButton.Width / 2));
                else
                  Canvas.SetLeft(roundButton, ((_line.Points[j - 1].X + _line.Points[j + 1].X) / 2) - (roundButton.Width / 2));

                // Zero-length lines get screwy - this is crude, but functional
                if (Math.Abs(_line.Points[j].Y - _line.Points[j + 1].Y) <= 2.0)
                  Canvas.SetTop(roundButton, _line.Points[j].Y - (roundButton.Height / 2));
                else
                  Canvas.SetTop(roundButton, ((_line.Points[j - 1].Y + _line.Points[j + 1].Y) / 2) - (roundButton.Height / 2));

              }
              else if (j == _line.Points.Count - 3)
              {
                // Zero-length lines get screwy - this is crude, but functional
                if (Math.Abs(_line.Points[j].X - _line.Points[j + 1].X) <= 2.0)
                  Canvas.SetLeft(roundButton, _line.Points[j].X - (roundButton.Width / 2));
                else
                  Canvas.SetLeft(roundButton, ((_line.Points[j].X + _line.Points[j + 2].X) / 2) - (roundButton.Width / 2));

                // Zero-length lines get screwy - this is crude, but functional
                if (Math.Abs(_line.Points[j].Y - _line.Points[j + 1].Y) <= 2.0)
                  Canvas.SetTop(roundButton, _line.Points[j].Y - (roundButton.Height / 2));
                else
                  Canvas.SetTop(roundButton, ((_line.Points[j].Y + _line.Points[j + (_lineStartDirection[iFromActivityIndex] == _lineEndDirection[iToActivityIndex] ? 1 : 2)].Y) / 2) - (roundButton.Height / 2));
              }
              else if (_lineEndDirection[iToActivityIndex] == _lineStartDirection[iFromActivityIndex])
              {
                // Matching directions: the button sits at the midpoint of the segment ending at
                // vertex j.
                Canvas.SetLeft(roundButton, ((_line.Points[j - 1].X + _line.Points[j].X) / 2) - (roundButton.Width / 2));
                Canvas.SetTop(roundButton, ((_line.Points[j - 1].Y + _line.Points[j].Y) / 2) - (roundButton.Height / 2));
              }
              else
              {
                // Otherwise it sits at the midpoint of the segment starting at vertex j.
                Canvas.SetLeft(roundButton, ((_line.Points[j].X + _line.Points[j + 1].X) / 2) - (roundButton.Width / 2));
                Canvas.SetTop(roundButton, ((_line.Points[j].Y + _line.Points[j + 1].Y) / 2) - (roundButton.Height / 2));
              }
            }
          }

          // Check Collisions
          for (int i = 0; i < _roundButtons.Count; i++)
          {
            // Checks buttons against each other and against the line's ends; the first collision
            // unpins the line.
            double thisRoundButtonX = Canvas.GetLeft(_roundButtons[i]);
            double thisRoundButtonY = Canvas.GetTop(_roundButtons[i]);

            foreach (Canvas can in _roundButtons)
            {
              if (can != _roundButtons[i])
              {
                double otherRoundButtonX = Canvas.GetLeft(can);
                double otherRoundButtonY = Canvas.GetTop(can);

                double distX = Math.Abs(thisRoundButtonX - otherRoundButtonX);
                double distY = Math.Abs(thisRoundButtonY - otherRoundButtonY);

                // Another button 2 to 15 px away on X or on Y (exclusive) counts as a collision;
                // aligned buttons within 2 px do not.
                if (distX > 2 && distX < 15)
                {
                  _isPinned = false;
                  break;
                }
                if (distY > 2 && distY < 15)
                {
                  _isPinned = false;
                  break;
                }
              }
            }

            // The first button colliding with the start point, 7 to 12 px away on either axis,
            // also unpins.
            if (i == 0)
            {
              double dx = Math.Abs(thisRoundButtonX - _line.Points[0].X);
              double dy = Math.Abs(thisRoundButtonY - _line.Points[0].Y);

              if (dx > 7 && dx < 12)
              {
                _isPinned = false;
                break;
              }
              if (dy > 7 && dy < 12)
              {
                _isPinned = false;
                break;
              }
            }

            // The last button is checked the same way against the final point.
            if (i == _roundButtons.Count - 1)
            {
              double dx = Math.Abs(thisRoundButtonX - _line.Points[_line.Points.Count - 1].X);
              double dy = Math.Abs(thisRoundButtonY - _line.Points[_line.Points.Count - 1].Y);

              if (dx > 7 && dx < 12)
              {
                _isPinned = false;
                break;
              }
              if (dy > 7 && dy < 12)
              {
                _isPinned = false;
                break;
              }
            }

            // Once a collision is detected, stop checking.
            if (!_isPinned)
              break;
          }

          // If a collision occurred, remove the buttons
          if (!_isPinned)
          {
            // A collision removes every button, leaving the line unpinned.
            foreach (Canvas can in _roundButtons)
              this.Children.Remove(can);

            _roundButtons.Clear();
          }

        }
        else
        {
          // No user points: any buttons left over are removed.
          foreach (Canvas can in _roundButtons)
            this.Children.Remove(can);

          _roundButtons.Clear();
        }

        #endregion // Handle User Defined Points

        if (_k2Line != null)
        {
          // Layout data is refreshed after each redraw so stored points match the screen.
          ProcessViewLineLayoutData lld = _parentDesigner.ProcessView.LineLayoutData(_k2Line);

          if (userDefinedPoints != null)
          {
            // Pinned points are replaced only when the route returned user points, so otherwise
            // the stored ones stay.
            lld.LinePinnedPoints.Clear();
            foreach (Point p in userDefinedPoints)
            {
              lld.LinePinnedPoints.Add(Utilities.ConvertToSystemDrawingPoint(p));
            }
          }

          // Render points are always replaced with the drawn vertices.
          lld.LineRenderPoints.Clear();
          foreach (Point p in _line.Points)
          {
            lld.LineRenderPoints.Add(Utilities.ConvertToSystemDrawingPoint(p));
          }

          if (oldIsPinned != _isPinned)
          {
            // Both flags are cleared around the write so lld_PropertyChanged ignores the echo and
            // the IsPinned setter does not redraw again.
            _handleViewChangeEvent = false;
            _updateLineAfterPinChange = false;

            lld.IsLinePinned = _isPinned;

            _updateLineAfterPinChange = true;
            _handleViewChangeEvent = true;
          }

          // An undragged label on a line with no end sits 15 px below the from activity, aligned
          // with the arrow.
          if (!lld.LabelDragged && _fromActivity != null && _toActivity == null)
          {
            Canvas.SetTop(_nameEditor, Canvas.GetTop(_fromActivity) + _fromActivity.Height + 15);
            Canvas.SetLeft(_nameEditor, Canvas.GetLeft(_lineArrow));
          }
        }
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
      finally
      {
        // Cleared in every case, including the early returns.
        _lineIsUpdating = false;
      }
    }
    #endregion  // Updating

    /// <summary>
    /// Persists the layout data of the line.
    /// </summary>
    internal void PersistLayoutData()
    {
      try
      {
        if (_k2Line != null)
        {
          Design.ProcessViewLineLayoutData tmp = _parentDesigner.ProcessView.LineLayoutData(_k2Line);
          // Directions are converted by name, so each LineStartDirections name needs a same-named
          // ProcessViewLineDirections member or Enum.Parse throws ArgumentException.
          tmp.StartDirectionMaximized = (ProcessViewLineDirections)Enum.Parse(typeof(ProcessViewLineDirections), _lineStartDirection[0].ToString());
          tmp.StartDirectionMinimized = (ProcessViewLineDirections)Enum.Parse(typeof(ProcessViewLineDirections), _lineStartDirection[1].ToString());
          // Offsets are stored relative to their activities; slot 0 maps to the Maximized
          // properties and slot 1 to Minimized.
          tmp.StartOffsetMaximized = Utilities.ConvertToSystemDrawingPoint(_lineStartPointOffset[0]);
          tmp.StartOffsetMinimized = Utilities.ConvertToSystemDrawingPoint(_lineStartPointOffset[1]);
          tmp.EndDirectionMaximized = (ProcessViewLineDirections)Enum.Parse(typeof(ProcessViewLineDirections), _lineEndDirection[0].ToString());
          tmp.EndDirectionMinimized = (ProcessViewLineDirections)Enum.Parse(typeof(ProcessViewLineDirections), _lineEndDirection[1].ToString());
          tmp.EndOffsetMaximized = Utilities.ConvertToSystemDrawingPoint(_lineEndPointOffset[0]);
          tmp.EndOffsetMinimized = Utilities.ConvertToSystemDrawingPoint(_lineEndPointOffset[1]);
        }
      }
      catch
      {
        // Any exception goes to the caller unchanged.
        throw;
      }
    }

    /// <summary>
    /// Update the name editor's position.
    /// </summary>
    internal void UpdateNameEditorPosition()
    {
      // Set the Name editor position to a new point if it only has one.
      double nameEditorLeft = Canvas.GetLeft(_nameEditor);
      double nameEditorTop = Canvas.GetTop(_nameEditor);
      // Same NaN-only midpoint placement as CalcLineLabelLocation, without the overlap test or
      // docking.
      if (Double.IsNaN(nameEditorLeft) || Double.IsNaN(nameEditorTop))
      {
        if (_toActivity != null && _fromActivity != null)
        {
          double newX;
          double newY;
          double otherX = Canvas.GetLeft(_lineArrow);
          double otherY = Canvas.GetTop(_lineArrow);

          Point startPoint = new Point(Canvas.GetLeft(_fromActivity) + _lineStartPointOffset[MaximizedActivity].X, Canvas.GetTop(_fromActivity) + _lineStartPointOffset[MaximizedActivity].Y);

          if (otherX > startPoint.X)
            newX = startPoint.X + (Math.Abs(otherX - startPoint.X) / 2);
          else
            newX = otherX + (Math.Abs(otherX - startPoint.X) / 2);

          if (otherY > startPoint.Y)
            newY = startPoint.Y + (Math.Abs(otherY - startPoint.Y) / 2);
          else
            newY = otherY + (Math.Abs(otherY - startPoint.Y) / 2);

          Canvas.SetLeft(_nameEditor, newX);
          Canvas.SetTop(_nameEditor, newY);
        }
      }
    }

    /// <summary>
    /// Set the name editor's new position.
    /// </summary>
    /// <param name="x">The new X coordinate.</param>
    /// <param name="y">The new Y coordinate.</param>
    internal void SetNameEditorPos(double x, double y)
    {
      // Coordinates are set as given, with no overlap check.
      Canvas.SetLeft(_nameEditor, x);
      Canvas.SetTop(_nameEditor, y);
    }

    /// <summary>
    /// Sets the underlying K2 object.
    /// </summary>
    /// <param name="line">The new K2 line object.</param>
    internal void SetK2Line(SourceCode.Workflow.Authoring.Line line)
    {
      try
      {
        // True on the first call for this designer; used below to select a newly created line.
        bool newActivity = _k2Line == null;

        // A null line throws into the catch below, which only displays it; the designer keeps its
        // previous line.
        if (line == null)
          throw new InvalidOperationException();

        ProcessViewLineLayoutData lldTmp = null;

        // Disable old mouse events
        if (_k2Line != null)
        {
          // Detaches from the previous line and its layout data so a reassigned designer does not
          // react to both.
          _k2Line.PropertyChanged -= new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(_k2Line_PropertyChanged);
          lldTmp = _parentDesigner.ProcessView.LineLayoutData(_k2Line);
          lldTmp.PropertyChanged -= new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(lld_PropertyChanged);
          lldTmp.DisableLineUpdateChanged -= new EventHandler(lld_DisableLineUpdateChanged);
        }

        _k2Line = line;
        // A locked line gets a read-only label; SetLocked further down adds the lock icon.
        if (_k2Line.Locked)
        {
          _nameEditor.IsReadonly = true;
        }
        _k2Line.PropertyChanged += new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(_k2Line_PropertyChanged);

        lldTmp = _parentDesigner.ProcessView.LineLayoutData(_k2Line);
        lldTmp.PropertyChanged += new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(lld_PropertyChanged);
        lldTmp.DisableLineUpdateChanged += new EventHandler(lld_DisableLineUpdateChanged);

        // Set the pinned points.
        if (lldTmp.IsLinePinned)
        {
          // Pinned line: the stored bend points are loaded into _line between a (0,0) first entry
          // and a (0,0) last entry.
          _line.Points.Clear();
          _line.Points.Add(new Point(0, 0));
          foreach (System.Drawing.Point pt in lldTmp.LinePinnedPoints)
          {
            _line.Points.Add(Utilities.ConvertToSystemWindowsPoint(pt));
          }
          _line.Points.Add(new Point(0, 0));
        }

        // Update the line.
        _dontUpdateLine = true;

        // Update only the pinned status right now, since we haven't set up the round buttons yet.
        this.lld_PropertyChanged(this, new SourceCode.Framework.PropertyChangedEventArgs(_k2Line, "LinePinned", lldTmp.IsLinePinned, false));

        // Replays layout through lld_PropertyChanged with redraw held off; LinePinned runs first,
        // and the offsets come from this designer's own arrays rather than from layout data.
        this.lld_PropertyChanged(this, new SourceCode.Framework.PropertyChangedEventArgs(_k2Line, "StartOffsetMaximized", Utilities.ConvertToSystemDrawingPoint(_lineStartPointOffset[MaximizedActivity]), new System.Drawing.Point()));
        this.lld_PropertyChanged(this, new SourceCode.Framework.PropertyChangedEventArgs(_k2Line, "StartOffsetMinimized", Utilities.ConvertToSystemDrawingPoint(_lineStartPointOffset[MinimizedActivity]), new System.Drawing.Point()));
        this.lld_PropertyChanged(this, new SourceCode.Framework.PropertyChangedEventArgs(_k2Line, "EndOffsetMaximized", Utilities.ConvertToSystemDrawingPoint(_lineEndPointOffset[MaximizedActivity]), new System.Drawing.Point()));
        this.lld_PropertyChanged(this, new SourceCode.Framework.PropertyChangedEventArgs(_k2Line, "EndOffsetMinimized", Utilities.ConvertToSystemDrawingPoint(_lineEndPointOffset[MinimizedActivity]), new System.Drawing.Point()));
        this.lld_PropertyChanged(this, new SourceCode.Framework.PropertyChangedEventArgs(_k2Line, "StartDirectionMaximized", _lineStartDirection[MaximizedActivity], null));
        this.lld_PropertyChanged(this, new SourceCode.Framework.PropertyChangedEventArgs(_k2Line, "EndDirectionMaximized", _lineEndDirection[MaximizedActivity], null));
        this.lld_PropertyChanged(this, new SourceCode.Framework.PropertyChangedEventArgs(_k2Line, "StartDirectionMinimized", _lineStartDirection[MinimizedActivity], null));
        this.lld_PropertyChanged(this, new SourceCode.Framework.PropertyChangedEventArgs(_k2Line, "EndDirectionMinimized", _lineEndDirection[MinimizedActivity], null));
        // Label text, lock, location, visibility and rotation come from the stored layout data.
        this.lld_PropertyChanged(this, new SourceCode.Framework.PropertyChangedEventArgs(_k2Line, "Label", lldTmp.Label, null));
        this.lld_PropertyChanged(this, new SourceCode.Framework.PropertyChangedEventArgs(_k2Line, "LabelLocked", lldTmp.LabelLocked, null));
        this.lld_PropertyChanged(this, new SourceCode.Framework.PropertyChangedEventArgs(_k2Line, "LabelLocation", lldTmp.LabelLocation, null));
        this.lld_PropertyChanged(this, new SourceCode.Framework.PropertyChangedEventArgs(_k2Line, "LabelVisible", lldTmp.LabelVisible, null));
        this.lld_PropertyChanged(this, new SourceCode.Framework.PropertyChangedEventArgs(_k2Line, "LineRotateAngle", lldTmp.LineRotateAngle, false));

        ProcessActivityDesignerLayoutData pald = _parentDesigner.ActivityLayoutData;
        // No stored colour: apply and save the defaults so layout data holds an explicit colour
        // from now on.
        if (lldTmp.Color.Equals(System.Drawing.Color.Empty))
        {
          ChangeColor(pald.DefaultLineColor, pald.DefaultActivitySelectionColor);
          SaveColor(pald.DefaultLineColor, pald.DefaultActivitySelectionColor);
        }
        else
          ChangeColor(Utilities.ConvertToSystemWindowsMediaColor(lldTmp.Color));

        // Adds the lock icon for a locked line.
        if (_k2Line != null && _k2Line.Locked)
          this.SetLocked(true);

        // Select since we're just loading the process.
        if (!_parentDesigner.IsReadOnly)
        {
          IDesignerHost dh = _parentDesigner.DesignerHost;
          // Selects a line on its first binding unless the designer is read-only or its host is
          // still loading, so lines loaded with a process stay unselected.
          if (newActivity && (dh == null || (dh != null && !dh.Loading)))
          {
            // Select it.
            _parentDesigner.DeselectAll();
            _parentDesigner.SelectObject(this);
          }
        }

        // One redraw with all replayed state in place.
        _dontUpdateLine = false;
        UpdateLine(false);
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// Call this to fully dispose of the object.
    /// </summary>
    internal void FullyUnbind()
    {
      // Unbind from the K2Object.
      try
      {
        // Detaches layout-data, move and resize handlers; any exception is swallowed so teardown
        // carries on.
        if (_k2Line != null && _parentDesigner != null && _parentDesigner != null && _parentDesigner.ProcessView != null)
        {
          Design.ProcessViewLineLayoutData lld = _parentDesigner.ProcessView.LineLayoutData(_k2Line);
          if (lld != null)
          {
            lld.PropertyChanged -= new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(lld_PropertyChanged);
            lld.DisableLineUpdateChanged -= new EventHandler(lld_DisableLineUpdateChanged);
          }
        }

        // MainArea is null-checked before detaching resize handlers from either activity.
        if (_fromActivity != null)
        {
          _fromActivity.OnActivityMoved -= fromActivity_OnActivityMoved;
          if (_fromActivity.MainArea != null)
            _fromActivity.MainArea.OnMainAreaResized -= fromMainArea_OnMainAreaResized;
        }
        if (_toActivity != null)
        {
          _toActivity.OnActivityMoved -= toActivity_OnActivityMoved;
          if (_toActivity.MainArea != null)
            _toActivity.MainArea.OnMainAreaResized -= toMainArea_OnMainAreaResized;
        }
      }
      catch { }
    }

    /// <summary>
    /// Removes the start activity binding (but retains the last position).
    /// </summary>
    internal void SetLineWithNoStartActivity()
    {
      try
      {
        // Unbind from the current activity
        if (_isBoundToStartActivity)
        {
          // _fromActivity is kept, so UpdateLine still anchors the start at the activity's last
          // position; only the subscriptions are dropped.
          _fromActivity.OnActivityMoved -= fromActivity_OnActivityMoved;
          _fromActivity.MainArea.OnMainAreaResized -= fromMainArea_OnMainAreaResized;
          _isBoundToStartActivity = false;
        }
        else
        {
          // A start that was never bound has its connector made draggable here.
          _lineConnector.Cursor = Cursors.Hand;
          _lineConnector.MouseLeftButtonDown += this._lineConnector_MouseLeftButtonDown;
        }

        _isDraggingLineStart = false;
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }

    /// <summary>
    /// Removes the end activity binding (but retains the last position).
    /// </summary>
    internal void SetLineWithNoEndActivity()
    {
      try
      {
        // Unbind from the current activity
        if (_isBoundToEndActivity)
        {
          // Layout-data handlers are dropped with the activity events; BindToToActivity
          // resubscribes them.
          if (_toActivity != null)
          {
            if (_k2Line != null)
            {
              ProcessViewLineLayoutData lldTmp = _parentDesigner.ProcessView.LineLayoutData(_k2Line);
              lldTmp.PropertyChanged -= new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(lld_PropertyChanged);
              lldTmp.DisableLineUpdateChanged -= new EventHandler(lld_DisableLineUpdateChanged);
            }
            _toActivity.OnActivityMoved -= toActivity_OnActivityMoved;
            _toActivity.MainArea.OnMainAreaResized -= toMainArea_OnMainAreaResized;
          }
          _isBoundToEndActivity = false;
        }
        else
        {
          // A line whose end was never bound gets its arrow made draggable and added to Children
          // here.
          this.SetupLineArrow();
        }

        // With both _isBoundToEndActivity and _isDraggingLineEnd cleared, UpdateLine draws the
        // short stub from the start anchor.
        _toActivity = null;

        if (this.Children.Contains(_lineConnector))
          this.Children.Remove(_lineConnector);

        _isDraggingLineEnd = false;
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }
    #region Event Methods

    /// <summary>
    /// Handles the mouse move event allowing dragging and rotating.
    /// </summary>
    internal void CheckMouseMovement(MouseEventArgs e)
    {
      // Mouse moves go to the label so it can drag or rotate itself.
      _nameEditor.CheckMouseMovement(e);
    }

    /// <summary>
    /// Handles the mouse down event and determines whether the device has been selected or whether dragging
    /// should occur.
    /// </summary>
    internal void CheckMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      if (this.IsMouseOver)
      {
        if (e.ClickCount == 1)
        {
          // A press on the label selects the line; a press elsewhere, on the line or off it,
          // commits any label edit.
          if (_nameEditor.IsMouseOver)
          {
            if (!_isSelected)
              _parentDesigner.DeselectAll();
            _parentDesigner.SelectObject(this);
            e.Handled = true;
          }
          else
          {
            _nameEditor.UpdateNameAndDescription();
          }
        }
      }
      else
      {
        _nameEditor.UpdateNameAndDescription();
      }

      // The label sees every press so it can start its own drag.
      _nameEditor.CheckMouseLeftButtonDown(e);

      // Only ever records true: once the label is dragged, LabelDragged stays set and automatic
      // label placement stops.
      if (_nameEditor.IsDragging && _k2Line != null && _parentDesigner != null)
      {
        ProcessDesigner pdes = _parentDesigner;
        if (pdes.ProcessView != null && pdes.ProcessView.LinesLayoutData != null)
          _parentDesigner.ProcessView.LineLayoutData(_k2Line).LabelDragged = _nameEditor.IsDragging;
      }
    }

    /// <summary>
    /// Handles the mouse up event.
    /// </summary>
    internal void CheckMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      // Hands the start-drag state to _wasDragginLineStart for the next BindToToActivity, then
      // ends it.
      _wasDragginLineStart = _isDraggingLineStart;
      _isDraggingLineStart = false;

      _nameEditor.CheckMouseLeftButtonUp(e);

      // Saves the label position after every release, truncated to whole pixels.
      if (_k2Line != null && _parentDesigner != null)
      {
        ProcessDesigner pdes = _parentDesigner;
        if (pdes.ProcessView != null && pdes.ProcessView.LinesLayoutData != null)
          _parentDesigner.ProcessView.LineLayoutData(_k2Line).LabelLocation = new System.Drawing.Point((int)Canvas.GetLeft(_nameEditor), (int)Canvas.GetTop(_nameEditor));
      }
    }

    /// <summary>
    /// Handles the mouse right button double click event.  Selects the line so the context menu will 
    /// recognize this as the selected device.
    /// </summary>
    internal void CheckMouseRightButtonDown(MouseButtonEventArgs e)
    {
      try
      {
        // A right press on the line or its label selects it, keeping a multi-selection this line
        // already belongs to.
        if (this.IsMouseOver)
        {
          if (!_isSelected)
            _parentDesigner.DeselectAll();
          _parentDesigner.SelectObject(this);
          e.Handled = true;
        }
        else if (_nameEditor.IsMouseOver)
        {
          if (!_isSelected)
            _parentDesigner.DeselectAll();
          _parentDesigner.SelectObject(this);
          e.Handled = true;
        }

        _nameEditor.CheckMouseRightButtonDown(e);
      }
      catch (Exception ex)
      {
        Utilities.DisplayError(ex);
      }
    }
    #endregion
    #region Properties


    /// <summary>
    /// Gets the name editor visual.
    /// </summary>
    internal TextLabel NameEditor
    {
      get { return _nameEditor; }
    }

    /// <summary>
    /// Gets the layout data object.
    /// </summary>
    internal Design.ProcessViewLineLayoutData LayoutData
    {
      get { return _parentDesigner.ProcessView.LineLayoutData(_k2Line); }
    }

    /// <summary>
    /// Gets the K2 Line object.
    /// </summary>
    internal SourceCode.Workflow.Authoring.Line Line
    {
      get { return _k2Line; }
    }

    /// <summary>
    /// Gets the parent designer.
    /// </summary>
    internal ProcessDesigner ParentDesigner
    {
      get { return _parentDesigner; }
    }

    /// <summary>
    /// Gets whether the line is bound to an end activity.
    /// </summary>
    internal bool IsBoundToEndActivity
    {
      get { return _isBoundToEndActivity; }
    }

    /// <summary>
    /// Gets whether the line is bound to a start activity.
    /// </summary>
    internal bool IsBoundToStartActivity
    {
      get { return _isBoundToStartActivity; }
    }

    /// <summary>
    /// Gets the from activity to which the line is bound.
    /// </summary>
    internal ProcessActivityDesigner FromActivity
    {
      get { return _fromActivity; }
    }

    /// <summary>
    /// Gets the to activity to which the line is bound.
    /// </summary>
    internal ProcessActivityDesigner ToActivity
    {
      get { return _toActivity; }
    }

    /// <summary>
    /// Gets the minimized line start direction.
    /// </summary>
    internal LineStartDirections LineStartDirectionMinimized
    {
      get { return _lineStartDirection[MinimizedActivity]; }
    }

    /// <summary>
    /// Gets the maximized line start direction.
    /// </summary>
    internal LineStartDirections LineStartDirectionMaximized
    {
      get { return _lineStartDirection[MaximizedActivity]; }
    }

    /// <summary>
    /// Gets the minimized line end direction.
    /// </summary>
    internal LineStartDirections LineEndDirectionMinimized
    {
      get { return _lineEndDirection[MinimizedActivity]; }
    }

    /// <summary>
    /// Gets the maximized line end direction.
    /// </summary>
    internal LineStartDirections LineEndDirectionMaximized
    {
      get { return _lineEndDirection[MaximizedActivity]; }
    }

    /// <summary>
    /// Gets the minimized line start point offset.
    /// </summary>
    internal System.Windows.Point LineStartPointOffsetMinimized
    {
      get { return _lineStartPointOffset[MinimizedActivity]; }
    }

    /// <summary>
    /// Gets the maximized line start point offset.
    /// </summary>
    internal System.Windows.Point LineStartPointOffsetMaximized
    {
      get { return _lineStartPointOffset[MaximizedActivity]; }
    }

    /// <summary>
    /// Gets the minimized line end point offset.
    /// </summary>
    internal System.Windows.Point LineEndPointOffsetMinimized
    {
      get { return _lineEndPointOffset[MinimizedActivity]; }
      set { _lineEndPointOffset[MinimizedActivity] = value; }
    }

    /// <summary>
    /// Gets the maximized line end point offset.
    /// </summary>
    internal System.Windows.Point LineEndPointOffsetMaximized
    {
      get { return _lineEndPointOffset[MaximizedActivity]; }
      set { _lineEndPointOffset[MaximizedActivity] = value; }
    }

    internal System.Windows.Point GetCurrentLineEndPointOffset()
    {
      // Chooses the slot from _toActivity's current MainArea state; with no end activity the
      // maximized slot is returned.
      return _lineEndPointOffset[_toActivity != null && _toActivity.MainArea.IsMinimized ? MinimizedActivity : MaximizedActivity];
    }

    internal System.Windows.Point GetCurrentLineStartPointOffset()
    {
      // Same choice for the start, based on _fromActivity's current state.
      return _lineStartPointOffset[_fromActivity != null && _fromActivity.MainArea.IsMinimized ? MinimizedActivity : MaximizedActivity];
    }

    internal void SetInitialLineLayoutData(LineStartDirections startDir, System.Windows.Point startOffset, LineStartDirections endDir, System.Windows.Point endOffset)
    {
      // Stores the values for the Initial* properties only; the drawing is not changed.
      _tmpEndDir = endDir;
      _tmpEndOffset = endOffset;
      _tmpStartDir = startDir;
      _tmpStartOffset = startOffset;
    }

    internal LineStartDirections InitialLineStartDirection
    {
      get { return _tmpStartDir; }
    }

    internal System.Windows.Point InitialLineStartOffset
    {
      get { return _tmpStartOffset; }
    }

    internal LineStartDirections InitialLineEndDirection
    {
      get { return _tmpEndDir; }
    }

    internal System.Windows.Point InitialLineEndOffset
    {
      get { return _tmpEndOffset; }
    }

    internal System.Windows.Point MouseDownLocation
    {
      get
      {
        return _mouseDownLocation;
      }
      set
      {
        _mouseDownLocation = value;
      }
    }
    #endregion
    #region DataObject Methods

    /// <summary>
    /// Allow designer to accept drag data.
    /// </summary>
    internal void CheckOnDragOver(System.Windows.DragEventArgs e)
    {
      // Only acts while the pointer is over this line; Copy is offered when the wizard definition
      // accepts the converted data, None otherwise, and the event is handled either way.
      if (this.IsMouseOver)
      {
        // Make sure this line accepts the drag data.
        if (this._k2Line.WizardDefinition != null && this._k2Line.WizardDefinition.CanAcceptDataObject(new SourceCode.Framework.WizardDataObject(Utilities.ConvertDataObjectForWizardDataObject(e.Data))))
          e.Effects = System.Windows.DragDropEffects.Copy;
        else
          e.Effects = System.Windows.DragDropEffects.None;

        e.Handled = true;
      }
    }

    /// <summary>
    /// Allow line to receive drop.
    /// </summary>
    internal void CheckOnDrop(System.Windows.DragEventArgs e)
    {
      // Data goes to the wizard definition when there is one; the drop is consumed even when there
      // is not.
      if (this.IsMouseOver)
      {
        // Have the line continue to act on the drag drop event.
        if (this._k2Line.WizardDefinition != null)
          this._k2Line.WizardDefinition.DataObjectReceived(new SourceCode.Framework.WizardDataObject(Utilities.ConvertDataObjectForWizardDataObject(e.Data)));

        e.Handled = true;
      }
    }
    #endregion
    #region Rendering Methods

    /// <summary>
    /// Changes the color of the line.
    /// </summary>
    /// <param name="newColor">The new color for the line.</param>
    internal void ChangeColor(System.Windows.Media.Color newColor)
    {
      // Keeps the current selection colour: the stored one when a line is set, the layout default
      // otherwise.
      if (_k2Line != null)
      {
        ProcessViewLineLayoutData lld = _parentDesigner.ProcessView.LineLayoutData(_k2Line);
        this.ChangeColor(newColor, Utilities.ConvertToSystemWindowsMediaColor(lld.SelectionColor));
      }
      else
      {
        ProcessActivityDesignerLayoutData pald = _parentDesigner.ActivityLayoutData;
        this.ChangeColor(newColor, pald.DefaultActivitySelectionColor);
      }
    }

    private void SetupLineArrow()
    {
      _lineArrow.Cursor = Cursors.Hand;
      _lineArrow.MouseLeftButtonDown += this._lineArrow_MouseLeftButtonDown;

      if (!this.Children.Contains(_lineArrow))
        this.Children.Add(_lineArrow);
      // Z-index 15 keeps the arrow above children left at the default z-index, so it stays
      // clickable.
      Panel.SetZIndex(_lineArrow, 15);
    }

    internal Canvas CreateRoundButton(Color newColor, Point beforePoint, Point afterPoint)
    {
      // 11x11 button: a solid disc in the line colour under a 70% white disc with a coloured rim.
      Canvas round = new Canvas();
      round.Width = 11;
      round.Height = 11;
      round.Background = Brushes.Transparent;

      Ellipse one = new Ellipse();
      one.Width = round.Width;
      one.Height = round.Height;
      one.Fill = new SolidColorBrush(newColor);
      round.Children.Add(one);

      one = new Ellipse();
      one.Width = round.Width;
      one.Height = round.Height;
      one.Stroke = new SolidColorBrush(newColor);
      SolidColorBrush tmpColor = new SolidColorBrush(System.Windows.Media.Colors.White);
      tmpColor.Opacity = .7;
      one.Fill = tmpColor;
      round.Children.Add(one);

      round.Cursor = Cursors.Hand;
      round.MouseLeftButtonDown += roundButton_MouseLeftButtonDown;
      round.MouseMove += roundButton_MouseMove;
      round.MouseLeftButtonUp += roundButton_MouseLeftButtonUp;

      // Tag starts as [before, after], the end points of the button's segment;
      // roundButton_MouseLeftButtonDown extends it to four entries before any move reads indexes 2
      // and 3.
      round.Tag = new Point[] { beforePoint, afterPoint };

      return round;
    }


    void roundButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      _isDraggingRoundButton = false;
      _currentRoundButton = null;
      // Releases the capture taken on press.
      Mouse.Capture(null);
      e.Handled = true;
    }


    void roundButton_MouseMove(object sender, MouseEventArgs e)
    {
      Canvas sender2 = sender as Canvas;

      // Acts only while the pressed button is being dragged with the left button held.
      if (_isDraggingRoundButton && e.LeftButton == MouseButtonState.Pressed && sender2 == _currentRoundButton)
      {
        // Tag holds [current before, current after, original before, original after]; the
        // originals were frozen at press.
        Point before0 = (sender2.Tag as Point[])[0];
        Point after0 = (sender2.Tag as Point[])[1];
        Point before1 = (sender2.Tag as Point[])[2];
        Point after1 = (sender2.Tag as Point[])[3];

        Point currentMouse = e.GetPosition(this);
        // Drag distance from the press point in this canvas's coordinates.
        double diffX = currentMouse.X - _roundButtonMouseLeftDownPoint.X;
        double diffY = currentMouse.Y - _roundButtonMouseLeftDownPoint.Y;

        // Move the line
        if (before0.X == after0.X)
        {
          // A vertical segment, with equal X at both ends, can only move sideways, so the button
          // follows diffX alone.
          Canvas.SetLeft(sender2, _roundButtonOriginalLocation.X + diffX);

          bool changeBeforeX = false;
          bool changeAfterX = false;

          bool pointChanged = true;
          // Finds the segment's current ends in _line.Points by exact match and moves each to the
          // original X plus diffX; the foreach restarts after every edit and each end moves once;
          // original X 200 dragged 15 px right gives 215.
          while (pointChanged)
          {
            pointChanged = false;
            int i = 0;
            foreach (Point pt in _line.Points)
            {
              if (pt.X == before0.X && pt.Y == before0.Y && !changeBeforeX)
              {
                changeBeforeX = true;
                // The original before X serves for both ends, since a vertical segment's ends
                // share one X.
                before0 = new Point(before1.X + diffX, pt.Y);
                _line.Points[i] = before0;
                pointChanged = true;
                break;
              }

              if (pt.X == after0.X && pt.Y == after0.Y && !changeAfterX)
              {
                changeAfterX = true;
                after0 = new Point(before1.X + diffX, pt.Y);
                _line.Points[i] = after0;
                pointChanged = true;
                break;
              }

              i++;
            }
          }
        }
        else
        {
          // Otherwise the segment is treated as horizontal and moves vertically by diffY with the
          // same matching loop.
          Canvas.SetTop(sender2, _roundButtonOriginalLocation.Y + diffY);

          bool changeBeforeY = false;
          bool changeAfterY = false;

          bool pointChanged = true;
          while (pointChanged)
          {
            pointChanged = false;
            int i = 0;
            foreach (Point pt in _line.Points)
            {
              if (pt.X == before0.X && pt.Y == before0.Y && !changeBeforeY)
              {
                changeBeforeY = true;
                before0 = new Point(pt.X, before1.Y + diffY);
                _line.Points[i] = before0;
                pointChanged = true;
                break;
              }

              if (pt.X == after0.X && pt.Y == after0.Y && !changeAfterY)
              {
                changeAfterY = true;
                after0 = new Point(pt.X, before1.Y + diffY);
                _line.Points[i] = after0;
                pointChanged = true;
                break;
              }

              i++;
            }
          }
        }

        // Update other round buttons.
        foreach (Canvas can in _roundButtons)
        {
          // Other buttons whose original ends coincide with this segment's original ends get their
          // current ends updated, so neighbouring segments stay joined to the moved one.
          if (can != sender2)
          {
            Point testBefore = (can.Tag as Point[])[0];
            Point testAfter = (can.Tag as Point[])[1];
            Point beforeBefore = (can.Tag as Point[])[2];
            Point beforeAfter = (can.Tag as Point[])[3];

            if (beforeBefore.X == before1.X && beforeBefore.Y == before1.Y)
              testBefore = before0;
            if (beforeBefore.X == after1.X && beforeBefore.Y == after1.Y)
              testBefore = after0;

            if (beforeAfter.X == after1.X && beforeAfter.Y == after1.Y)
              testAfter = after0;
            if (beforeAfter.X == before1.X && beforeAfter.Y == before1.Y)
              testAfter = before0;

            can.Tag = new Point[] { testBefore, testAfter, beforeBefore, beforeAfter };
          }
        }

        // Set the tag for this.
        sender2.Tag = new Point[] { before0, after0, before1, after1 };

        // Redraws with the edited points.
        this.UpdateLine(false);

        e.Handled = true;
      }
    }

    void roundButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      Canvas sender2 = sender as Canvas;
      _currentRoundButton = sender2;

      _isDraggingRoundButton = true;
      // Press point and the button's starting position are the base for the drag distance.
      _roundButtonMouseLeftDownPoint = e.GetPosition(this);
      _roundButtonOriginalLocation = new Point(Canvas.GetLeft(sender2), Canvas.GetTop(sender2));

      // Save all of the return values
      foreach (Canvas can in _roundButtons)
      {
        // Freezes every button's current segment as its original, turning each Tag into [before,
        // after, before, after].
        can.Tag = new Point[] { (can.Tag as Point[])[0], (can.Tag as Point[])[1], (can.Tag as Point[])[0], (can.Tag as Point[])[1] };
      }

      // Capture keeps move and up events on this button even when the pointer leaves it.
      Mouse.Capture(sender2);

      e.Handled = true;
    }

    /// <summary>
    /// Changes the color of the line.
    /// </summary>
    /// <param name="newColor">The new color to change the line.</param>
    /// <param name="newSelectionColor">The new selection color.</param>
    internal void ChangeColor(System.Windows.Media.Color newColor, System.Windows.Media.Color newSelectionColor)
    {
      // Temporarily save these values to the control.
      _line.Stroke = new SolidColorBrush(newColor);
      // The stripe stays white whatever the line colour.
      _lineFilling.Stroke = new SolidColorBrush(System.Windows.Media.Colors.White);

      // Update the selection color (don't save it out).
      SolidColorBrush tmpBrush = new SolidColorBrush(newSelectionColor);
      // The selection colour only changes the highlight here; SaveColor is what stores colours.
      _selectedIndicator.Stroke = tmpBrush;

      List<Canvas> newRoundButtons = new List<Canvas>();
      // Bend buttons are recreated in the new colour at their current positions, keeping the first
      // two Tag entries; buttons not in Children are dropped.
      foreach (Canvas can in _roundButtons)
      {
        if (this.Children.Contains(can))
        {
          this.Children.Remove(can);
          Canvas newCan = CreateRoundButton(newColor, (can.Tag as Point[])[0], (can.Tag as Point[])[1]);
          this.Children.Add(newCan);
          Canvas.SetLeft(newCan, Canvas.GetLeft(can));
          Canvas.SetTop(newCan, Canvas.GetTop(can));

          newRoundButtons.Add(newCan);
        }
      }
      // The list is refilled rather than reassigned, so it keeps the same List instance.
      _roundButtons.Clear();
      foreach (Canvas can in newRoundButtons)
      {
        _roundButtons.Add(can);
      }

      // Replace the line arrow.
      if (this.Children.Contains(_lineArrow))
      {
        // The old arrow leaves Children and, when bound, its click handler is detached.
        this.Children.Remove(_lineArrow);
        if (_isBoundToEndActivity)
          _lineArrow.MouseLeftButtonDown -= this._lineArrow_MouseLeftButtonDown;
      }
      // The arrow is rebuilt rather than recoloured, because GetLineArrow bakes the colour and
      // _line's stroke into a new canvas.
      _lineArrow = this.GetLineArrow(newColor);

      // Re-hook up the mouse down event.
      if (_isBoundToEndActivity)
      {
        _lineArrow.Cursor = Cursors.Hand;
        _lineArrow.MouseLeftButtonDown += this._lineArrow_MouseLeftButtonDown;
      }
      this.SetupLineArrow();

    }

    /// <summary>
    /// Saves the color change to the .kprx file.
    /// </summary>
    /// <param name="newColor">The new color value.</param>
    internal void SaveColor(System.Windows.Media.Color newColor)
    {
      // Stores only the line colour; the two-argument overload also stores the selection colour.
      _parentDesigner.ProcessView.LineLayoutData(_k2Line).Color = Utilities.ConvertToSystemDrawingColor(newColor);
    }

    internal void SaveColor(System.Windows.Media.Color newColor, System.Windows.Media.Color newSelectionColor)
    {
      ProcessViewLineLayoutData lld = _parentDesigner.ProcessView.LineLayoutData(_k2Line);
      lld.Color = Utilities.ConvertToSystemDrawingColor(newColor);
      lld.SelectionColor = Utilities.ConvertToSystemDrawingColor(newSelectionColor);
    }

    /// <summary>
    /// Locks the line layout data so the line's label are not dragged.
    /// </summary>
    internal void DockLineLabel()
    {
      // Locks the label to the line and records it, which also stops _nameEditor_LocationChanged
      // from saving label positions.
      _nameEditor.LockToParent();

      _parentDesigner.ProcessView.LineLayoutData(_k2Line).LabelLocked = true;
    }

    internal void RotateLineLabelRight()
    {
      // Turns the label a quarter turn and stores the angle the label reports afterwards rather
      // than the 90 added.
      _nameEditor.Rotate(90);
      _parentDesigner.ProcessView.LineLayoutData(_k2Line).LineRotateAngle = _nameEditor.RotateAngle;
    }

    internal void RotateLineLabelLeft()
    {
      // Same as RotateLineLabelRight with a quarter turn the other way.
      _nameEditor.Rotate(-90);
      _parentDesigner.ProcessView.LineLayoutData(_k2Line).LineRotateAngle = _nameEditor.RotateAngle;
    }

    internal bool UpdateLabel()
    {
      // Commits the editor's name and description and returns the success result that
      // _nameEditor_TextChanged uses to commit or cancel the rename.
      _nameEditor.UpdateNameAndDescription();
      return true;
    }

    internal void EditLabel()
    {
      // Determine whether an auto lock is necessary so we can just drag it off.

      double nameEditorLeft = Canvas.GetLeft(_nameEditor);
      double nameEditorTop = Canvas.GetTop(_nameEditor);
      // Docks the label first if its top-left or bottom-right corner lies inside any activity,
      // then starts editing.
      foreach (ProcessActivityDesigner pad in _parentDesigner.ActivityDesigners)
      {
        System.Drawing.Rectangle activityRec = new System.Drawing.Rectangle((int)Canvas.GetLeft(pad), (int)Canvas.GetTop(pad), (int)pad.Width, (int)pad.Height);
        double x = nameEditorLeft;
        double y = nameEditorTop;
        double x2 = nameEditorLeft + _nameEditor.ActualWidth;
        double y2 = nameEditorTop + _nameEditor.ActualHeight;

        if (activityRec.Contains((int)x, (int)y) || activityRec.Contains((int)x2, (int)y2))
        {
          this.DockLineLabel();
        }
      }

      _nameEditor.StartEditing();
    }

    #endregion
    #region Dispose Methods

    /// <summary>
    /// Gets rid of the visual elements in the canvas.
    /// </summary>
    /// <param name="pnl">The canvas to remove the elements.</param>
    private void ClearPanelElements(Panel pnl)
    {
      if (pnl != null)
      {
        // Disposes children that implement IDisposable before clearing the panel; a null panel is
        // skipped.
        foreach (UIElement element in pnl.Children)
        {
          if (element is IDisposable)
            (element as IDisposable).Dispose();
        }
        pnl.Children.Clear();
      }
    }

    /// <summary>
    /// Disposes the visual of the line.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        #region Get rid of visual children

        // Empties the arrow, connector and overridden icon of their children first.
        ClearPanelElements(_lineArrow);
        ClearPanelElements(_lineConnector);
        ClearPanelElements(_overriddenIcon);

        if (_roundButtons != null)
        {
          // Handlers are detached from each bend button before disposal.
          for (int i = 0; i < _roundButtons.Count; i++)
          {
            _roundButtons[i].MouseLeftButtonDown -= new MouseButtonEventHandler(roundButton_MouseLeftButtonDown);
            _roundButtons[i].MouseLeftButtonUp -= new MouseButtonEventHandler(roundButton_MouseLeftButtonUp);
            _roundButtons[i].MouseMove -= new MouseEventHandler(roundButton_MouseMove);

            IDisposable tmp = _roundButtons[i] as IDisposable;
            if (tmp != null)
              tmp.Dispose();
          }
          _roundButtons.Clear();
        }

        // The label's handlers are detached before disposing it, so it no longer calls into this
        // designer.
        if (_nameEditor != null)
        {
          _nameEditor.LocationChanged -= new EventHandler(_nameEditor_LocationChanged);
          _nameEditor.TextChanged -= new EventHandler(_nameEditor_TextChanged);
          _nameEditor.Dispose();
        }

        #endregion  // Get rid of visual children

        #region Detach Events

        if (_lineSelectionArea != null)
          _lineSelectionArea.MouseLeftButtonDown -= this._lineFilling_MouseLeftButtonDown;

        if (_lineConnector != null)
          _lineConnector.MouseLeftButtonDown -= this._lineConnector_MouseLeftButtonDown;

        if (_line != null)
          _line.MouseLeftButtonDown -= this._lineFilling_MouseLeftButtonDown;

        if (_lineFilling != null)
          _lineFilling.MouseLeftButtonDown -= this._lineFilling_MouseLeftButtonDown;

        if (_lineSelectionArea != null)
          _lineSelectionArea.MouseLeftButtonDown -= this._lineFilling_MouseLeftButtonDown;

        if (_selectedIndicator != null)
          _selectedIndicator.MouseLeftButtonDown -= this._lineFilling_MouseLeftButtonDown;

        if (_lineArrow != null)
          _lineArrow.MouseLeftButtonDown -= this._lineArrow_MouseLeftButtonDown;

        if (_lineConnector != null)
          _lineConnector.MouseLeftButtonDown -= this._lineConnector_MouseLeftButtonDown;

        if (_k2Line != null)
          _k2Line.PropertyChanged -= new EventHandler<SourceCode.Framework.PropertyChangedEventArgs>(_k2Line_PropertyChanged);

        // Drops the layout-data and activity subscriptions.
        FullyUnbind();

        #endregion  // Detach Events

        #region Get rid of references

        // References are cleared so this designer no longer holds the visuals, activities or
        // parent designer.
        _breakPoint = null;
        _breakPointActual = null;
        _breakPointCurrent = null;
        _currentRoundButton = null;
        _k2Line = null;
        _lineEndDirection = null;
        _lineStartDirection = null;
        _line = null;
        _lineFilling = null;
        _lineSelectionArea = null;
        _selectedIndicator = null;
        _lineStartPointOffset = null;
        _lineEndPointOffset = null;

        _fromActivity = null;
        _toActivity = null;
        _previousToActivity = null;

        _overriddenIcon = null;
        _lockedIcon = null;

        _nameEditor = null;
        _lineSelectionArea = null;
        _lineConnector = null;
        _lineArrow = null;
        _roundButtons = null;
        _parentDesigner = null;

        #endregion  // Get rid of references
      }

      // Base disposal runs whether or not disposing is true.
      base.Dispose(disposing);
    }

    #endregion  // Dispose Methods

    #region Special Element Visibility Methods

    internal void SetupForCurrentLayer(bool isOverridden)
    {
      // The overridden icon is added or removed to match the current layer.
      _isOverridden = isOverridden;
      if (_isOverridden)
      {
        if (!this.Children.Contains(_overriddenIcon))
          this.Children.Add(_overriddenIcon);
      }
      else
      {
        if (this.Children.Contains(_overriddenIcon))
          this.Children.Remove(_overriddenIcon);
      }

      // Outside an UpdateLine this positioning call does nothing, so the icons settle on the next
      // redraw.
      UpdateSpecialIconsLocations();
    }

    internal void HideOverriddenForCurrentLayer()
    {
      // Removes the icon without changing _isOverridden.
      if (this.Children.Contains(_overriddenIcon))
        this.Children.Remove(_overriddenIcon);

      UpdateSpecialIconsLocations();
    }

    #endregion  // Special Element Visibility Methods

    internal Point GetTopleft()
    {
      // First drawn vertex, or the origin for an empty line; ToggleNotes uses it to place a new
      // note.
      if (_line.Points.Count > 0)
        return _line.Points[0];
      return new Point(0, 0);
    }

    internal Point GetTopleftForLineLabels()
    {
      // Second drawn vertex, or the origin when the line has fewer than two points.
      if (_line.Points.Count > 1)
        return _line.Points[1];
      return new Point(0, 0);
    }

    internal void ToggleNotes()
    {
      List<TextLabel> notes = _parentDesigner.GetNotesForK2Object(_k2Line);
      // No notes yet: create one at the line's first point with the default note size and scroll
      // it into view.
      if (notes.Count == 0)
      {
        TextLabel tmpNote = _parentDesigner.AddNote(Guid.NewGuid().ToString(), _k2Line.Guid.ToString("B"), VisualDesigners.Resources.NewNote,
          GetTopleft(), Utilities.ConvertToSystemWindowsSize(ProcessViewNoteLayoutData.DefaultSize), true, true);
        if (tmpNote != null)
          tmpNote.BringIntoView();
      }
      else
      {
        // Existing notes: the first note's visibility decides and every note gets the opposite;
        // notes [visible, hidden] both become hidden.
        bool? newVisible = null;
        foreach (TextLabel note in notes)
        {
          ProcessViewNoteLayoutData nld = (note.Tag as ProcessViewNoteLayoutData);
          if (!newVisible.HasValue)
            newVisible = !nld.Visible;
          nld.Visible = newVisible ?? true;
        }
      }
    }

    internal void DisableUpdate(bool disable)
    {
      // While set, UpdateLine returns at once; clearing it does not redraw by itself.
      _isUpdateDisabled = disable;
    }

    internal bool IsWithinSelection(Rect selectionRectangle)
    {
      // Tests vertices only: a segment crossing the rectangle with both ends outside does not
      // count; a line from (0,0) to (100,0) is not within Rect(40,-5,10,10).
      for (int i = 0; i < _line.Points.Count; i++)
      {
        if (selectionRectangle.Contains(_line.Points[i]))
          return true;
      }
      return false;
    }

    internal void HideNotes()
    {
      // Hides every note attached to this line.
      List<TextLabel> notes = _parentDesigner.GetNotesForK2Object(_k2Line);
      foreach (TextLabel note in notes)
      {
        ProcessViewNoteLayoutData nld = (note.Tag as ProcessViewNoteLayoutData);
        nld.Visible = false;
      }
    }

    internal Polyline Polyline
    {
      // The coloured stroke whose PointCollection the other three polylines share.
      get { return _line; }
    }

    internal ProcessActivityDesigner PreviousAttachedActivity
    {
      get { return _previousToActivity; }
    }
  }
}
