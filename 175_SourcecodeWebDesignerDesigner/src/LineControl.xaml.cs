/*
 * Draws one connector of the process designer between a source activity and its target, keeps it
 * in step with the model Line it wraps, and lets a dragged activity be dropped onto it to insert,
 * copy or move a step. Drawing runs in stages: Render builds a list of bend points, AdjustLine,
 * AdjustLineXOverlap, AdjustLineYOverlap and AdjustForLongStraightLine can shift those points, and
 * RenderLineFinally writes them into three stacked paths, stores coordinates and path data on the
 * Line, and then places the label, the arrow and the insert button. While the line has no target,
 * an ActivityControl drop box takes the target's place, and selection, keys, zoom and drags are
 * forwarded to it. Handlers on the Line, on its From and To activities and on the selection
 * service are attached in the constructor and in the "To" branch of the property handler, and
 * Dispose removes them. Highlighting and fading run through storyboards whose key frame values are
 * rewritten before each run.
 */
using static Sourcecode.WebDesigner.Designer.MainApplication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class LineControl : UserControl, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop, IDisposable
    {
        /// <summary>
        /// Stroke colors for the inner and outer paths; where they are used, each is rebuilt from
        /// its RGB parts with alpha 0xFF.
        /// </summary>
        Color _innerNormal = Color.FromArgb(0xFF, 0xDE, 0xDF, 0xD7);
        Color _innerHighlight = Color.FromArgb(0xFF, 0x8B, 0xCA, 0x24);
        Color _outerNormal = Color.FromArgb(0xFF, 0xD2, 0xD3, 0xCB);
        Color _outerHighlight = Color.FromArgb(0xFF, 0x85, 0xA6, 0x1B);

        /// <summary>
        /// The model line this control draws; Dispose sets it to null, so members that read it must
        /// not run after disposal.
        /// </summary>
        private Line _line;
        /// <summary>
        /// Drop box standing in for a missing target activity; it is created when To is null or
        /// LinkedLine is cleared, and removed and disposed when a linked line or a target is set.
        /// </summary>
        private ActivityControl _dropBox;
        private DesignerControl _parentControl;
        /// <summary>
        /// Label brush as the markup defines it; DoUnhighlight fades the text back to this color.
        /// </summary>
        private SolidColorBrush _lineTextOriginalColor;
        private double _fadeDest;
        private bool _isDisposed;
        /// <summary>
        /// Opacity written directly to LayoutRoot when the opacity storyboard completes, so the
        /// faded value stays after the storyboard stops.
        /// </summary>
        private double _opacityTarget = 1;

        /// <summary>
        /// Subscribes to the model before the visual tree exists; the To handlers are attached only
        /// when a target is already set, which matches the null check Dispose uses when removing
        /// them.
        /// </summary>
        public LineControl(DesignerControl parentControl, Line line)
        {
            _line = line;
            _parentControl = parentControl;
            _line.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(_line_PropertyChanged);
            _line.From.DestinationSets.ItemAdded += new EventHandler<EventedListItemAddedEventArgs<DestinationSet>>(Destinations_ItemAdded_From);
            _line.From.DestinationSets.ItemRemoved += new EventHandler<EventedListItemRemovedEventArgs<DestinationSet>>(Destinations_ItemRemoved_From);
            _line.From.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(From_PropertyChanged);
            // A line without a target has no To activity to watch; the "To" branch of
            // _line_PropertyChanged attaches these handlers once a target is assigned.
            if (_line.To != null)
            {
                _line.To.DestinationSets.ItemAdded += new EventHandler<EventedListItemAddedEventArgs<DestinationSet>>(Destinations_ItemAdded_To);
                _line.To.DestinationSets.ItemRemoved += new EventHandler<EventedListItemRemovedEventArgs<DestinationSet>>(Destinations_ItemRemoved_To);
                _line.To.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(To_PropertyChanged);
            }
            (_line.Parent as Process).SelectionService.SelectionChanged+=new EventHandler(SelectionService_SelectionChanged);
            // InitializeComponent has to run before the storyboards, key frames and paths below
            // are used, because they come from markup.
            InitializeComponent();
            HighlightAnim.Completed += new EventHandler(HighlightAnim_Completed);
            // All six highlight key frames get the same key time, so strokes, label and arrow
            // parts change color together over MainApplicationControl.HighlighFadeout
            // milliseconds.
            HighlightInnerStroke.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(MainApplicationControl.HighlighFadeout));
            HighlightOuterStroke.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(MainApplicationControl.HighlighFadeout));
            HighlightText.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(MainApplicationControl.HighlighFadeout));
            HighlightArrow1.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(MainApplicationControl.HighlighFadeout));
            HighlightArrow2.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(MainApplicationControl.HighlighFadeout));
            HighlightArrow3.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(MainApplicationControl.HighlighFadeout));

            // _pathArea gets a transparent 13-unit stroke, wider than the 3-unit outer and 1-unit
            // inner strokes; it adds no visible color but gives the line a broader band that can
            // receive mouse input.
            _pathArea.Stroke = new SolidColorBrush(Colors.Transparent);
            _pathArea.StrokeThickness = 13;
            _pathArea.Fill = null;
            // Each path gets a single open figure; Render clears its segments and
            // RenderLineFinally refills them, and AddPoint appends the same point to all three so
            // their shapes stay identical.
            _pathArea.Data = new PathGeometry();
            (_pathArea.Data as PathGeometry).Figures = new PathFigureCollection();
            (_pathArea.Data as PathGeometry).Figures.Add(new PathFigure());
            (_pathArea.Data as PathGeometry).Figures[0].Segments = new PathSegmentCollection();
            (_pathArea.Data as PathGeometry).Figures[0].IsClosed = false;

            _pathOuter.Stroke = new SolidColorBrush(Color.FromArgb(0xFF, _outerNormal.R, _outerNormal.G, _outerNormal.B));
            _pathOuter.StrokeThickness = 3;
            _pathOuter.Fill = null;
            _pathOuter.Data = new PathGeometry();
            (_pathOuter.Data as PathGeometry).Figures = new PathFigureCollection();
            (_pathOuter.Data as PathGeometry).Figures.Add(new PathFigure());
            (_pathOuter.Data as PathGeometry).Figures[0].Segments = new PathSegmentCollection();
            (_pathOuter.Data as PathGeometry).Figures[0].IsClosed = false;

            _pathInner.Stroke = new SolidColorBrush(Color.FromArgb(0xFF, _innerNormal.R, _innerNormal.G, _innerNormal.B));
            _pathInner.StrokeThickness = 1;
            _pathInner.Fill = null;
            _pathInner.Data = new PathGeometry();
            (_pathInner.Data as PathGeometry).Figures = new PathFigureCollection();
            (_pathInner.Data as PathGeometry).Figures.Add(new PathFigure());
            (_pathInner.Data as PathGeometry).Figures[0].Segments = new PathSegmentCollection();
            (_pathInner.Data as PathGeometry).Figures[0].IsClosed = false;

            // Two placeholder segments at the origin keep each figure non-empty until the first
            // real render replaces them.
            AddPoint(new Point(0, 0));
            AddPoint(new Point(0, 0));

            LineText.Text = _line.DisplayName;

            // With no target there is no activity box to end at, so a drop box is created in its
            // place.
            if (_line.To == null)
            {
                _dropBox = new ActivityControl(_parentControl, this);
            }

            Fade.Completed += new EventHandler(Fade_Completed);

            // A line with a LinkedLine does not keep a drop box of its own; the one just created
            // is detached from its Grid parent and disposed.
            if (_line.LinkedLine != null)
            {
                if (_dropBox != null && _dropBox.Parent != null)
                {
                    (_dropBox.Parent as Grid).Children.Remove(_dropBox);
                }

                if (_dropBox != null)
                {
                    _dropBox.Dispose();
                }
                _dropBox = null;
            }

            // Read after InitializeComponent so it holds the foreground set in markup, which
            // DoUnhighlight later restores.
            _lineTextOriginalColor = LineText.Foreground as SolidColorBrush;

            OpacityFadeAnim.Completed += new EventHandler(OpacityFadeAnimation_Completed);
        }

        /// <summary>
        /// Stopping the storyboard releases its hold on Opacity, which would otherwise revert to
        /// the base value; writing _opacityTarget afterwards keeps the faded result.
        /// </summary>
        void OpacityFadeAnimation_Completed(object sender, EventArgs e)
        {
            OpacityFadeAnim.Stop();
            LayoutRoot.Opacity = _opacityTarget;
        }

        /// <summary>
        /// True between mouse enter and leave; while set, UnHighlight returns at once, so a hovered
        /// line keeps its highlight.
        /// </summary>
        bool _isMouseOver = false;

        /// <summary>
        /// Mirrors this line's selection onto the drop box; sender is cast to ISelectionService,
        /// and without a drop box there is nothing to update.
        /// </summary>
        void SelectionService_SelectionChanged(object sender, EventArgs e)
        {
            if (_dropBox != null)
            {
                if ((sender as ISelectionService).Selection.Contains(_line))
                {
                    _dropBox.Select();
                }
                else
                {
                    _dropBox.Deselect();
                }
            }
        }

        /// <summary>
        /// Only a DisplayName change of the target causes a full designer refresh; every other
        /// property name is ignored.
        /// </summary>
        void To_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "DisplayName":
                    MainApplicationControl.Designer.Refresh();
                    break;
            }
        }

        /// <summary>
        /// Any addition or removal in the target's destination sets triggers a full designer
        /// refresh, the same as the handlers for the source below.
        /// </summary>
        void Destinations_ItemRemoved_To(object sender, EventedListItemRemovedEventArgs<DestinationSet> e)
        {
            MainApplicationControl.Designer.Refresh();
        }

        void Destinations_ItemAdded_To(object sender, EventedListItemAddedEventArgs<DestinationSet> e)
        {
            MainApplicationControl.Designer.Refresh();
        }

        void Destinations_ItemRemoved_From(object sender, EventedListItemRemovedEventArgs<DestinationSet> e)
        {
            MainApplicationControl.Designer.Refresh();
        }

        void Destinations_ItemAdded_From(object sender, EventedListItemAddedEventArgs<DestinationSet> e)
        {
            MainApplicationControl.Designer.Refresh();
        }

        /// <summary>
        /// As for the target, only the source's DisplayName change triggers a refresh.
        /// </summary>
        void From_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "DisplayName":
                    MainApplicationControl.Designer.Refresh();
                    break;
            }
        }

        /// <summary>
        /// Stopping after completion drops the animated value the fade storyboard held.
        /// </summary>
        void Fade_Completed(object sender, EventArgs e)
        {
            Fade.Stop();
        }

        /// <summary>
        /// Key frames 0 and 1 both hold from, so the value rests at from until frame 2's time and
        /// then moves to dest; the frame times come from markup.
        /// </summary>
        void DoFade(double from, double dest)
        {
            _fadeDest = dest;
            (FadeOpacity.KeyFrames[0] as SplineDoubleKeyFrame).Value = from;
            (FadeOpacity.KeyFrames[1] as SplineDoubleKeyFrame).Value = from;
            (FadeOpacity.KeyFrames[2] as SplineDoubleKeyFrame).Value = dest;
            Fade.Begin();
        }

        /// <summary>
        /// Reacts to changes on the model line, keyed by property name; names not listed below are
        /// ignored.
        /// </summary>
        void _line_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Setting a LinkedLine removes the drop box from its Grid parent and disposes it;
                // clearing it brings a drop box back when none exists. The parent control is
                // refreshed in both cases.
                case "LinkedLine":
                    if (e.NewValue != null)
                    {
                        if (_dropBox != null && _dropBox.Parent != null)
                        {
                            (_dropBox.Parent as Grid).Children.Remove(_dropBox);
                        }
                        if (_dropBox != null)
                        {
                            _dropBox.Dispose();
                            _dropBox = null;
                        }
                    }
                    else
                    {
                        if (_dropBox == null)
                        {
                            _dropBox = new ActivityControl(_parentControl, this);
                        }
                    }
                    _parentControl.Refresh();
                    break;
                // A change to either label offset or to the LabelMoved flag repositions the label
                // against the current line ends.
                case "LabelOffsetY":
                case "LabelOffsetX":
                case "LabelMoved":
                    UpdateLabelLocation();
                    break;
                case "DisplayName":
                    // The label text follows the model name at once; the new value is cast to
                    // string.
                    LineText.Text = (string)e.NewValue;
                    break;
                case "To":
                    //Remove the eventhandler handling
                    if (e.OldValue != null)
                    {
                        (e.OldValue as Activity).DestinationSets.ItemAdded -= new EventHandler<EventedListItemAddedEventArgs<DestinationSet>>(Destinations_ItemAdded_To);
                        (e.OldValue as Activity).DestinationSets.ItemRemoved -= new EventHandler<EventedListItemRemovedEventArgs<DestinationSet>>(Destinations_ItemRemoved_To);
                        (e.OldValue as Activity).PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(To_PropertyChanged);
                    }

                    //if we've changed the activity that this line goes to (e.NewValue), then we need to change it for all our linked lines as well.
                    if (e.NewValue == null)
                    {
                        // With the target cleared, a drop box takes its place; the old target's
                        // handlers were already detached above.
                        _dropBox = new ActivityControl(_parentControl, this);
                    }
                    else
                    {
                        // When a real target is set, every other line linked to this one, and the
                        // line this one links to, gets the same target activity, so the whole
                        // linked group ends at one place.
                        foreach (Line l in MainApplicationControl.Process.Lines)
                        {
                            if (l != _line)
                            {
                                if (l.LinkedLine == _line || l == _line.LinkedLine)
                                {
                                    l.To = e.NewValue as Activity;
                                }
                            }
                        }
                        // Once a real target exists, the link is cleared and any drop box is
                        // removed from its parent and disposed, before the handlers for the new
                        // target are attached.
                        _line.LinkedLine = null;
                        //Remove drop box
                        if (_dropBox != null && _dropBox.Parent != null)
                        {
                            (_dropBox.Parent as Grid).Children.Remove(_dropBox);
                        }
                        if (_dropBox != null)
                        {
                            _dropBox.Dispose();
                        }
                        _dropBox = null;

                        //Set handler for changes in To
                        _line.To.DestinationSets.ItemAdded += new EventHandler<EventedListItemAddedEventArgs<DestinationSet>>(Destinations_ItemAdded_To);
                        _line.To.DestinationSets.ItemRemoved += new EventHandler<EventedListItemRemovedEventArgs<DestinationSet>>(Destinations_ItemRemoved_To);
                        _line.To.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(To_PropertyChanged);
                    }

                    // The designer is refreshed whether the target was set or cleared, so the
                    // layout and the other lines are redrawn.
                    MainApplicationControl.Designer.Refresh();
                    break;
            }
        }

        /// <summary>
        /// Setting true stops any running highlight animation, highlights this line and raises it
        /// to z-index 10000; setting false unhighlights with clearFixed and force both true and
        /// drops the z-index to 0.
        /// </summary>
        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                _isHighlighted = value;

                if (_isHighlighted)
                {
                    HighlightAnim.Stop();
                    Highlight(true, false);
                    Canvas.SetZIndex(this, 10000);
                }
                else
                {
                    // force makes the fade start even if the line is not flagged as highlighted or
                    // is held fixed; only a hovered line still refuses it, since UnHighlight
                    // checks _isMouseOver first.
                    UnHighlight(true, true);
                    Canvas.SetZIndex(this, 0);
                }
            }
        }

        /// <summary>
        /// Appends one point to all three paths, creating a separate LineSegment for each path so
        /// the three figures never share a segment object.
        /// </summary>
        private void AddPoint(Point p)
        {
            LineSegment ls = new LineSegment();
            ls.Point = p;

            (_pathInner.Data as PathGeometry).Figures[0].Segments.Add(ls);

            ls = new LineSegment();
            ls.Point = p;

            (_pathOuter.Data as PathGeometry).Figures[0].Segments.Add(ls);

            ls = new LineSegment();
            ls.Point = p;

            (_pathArea.Data as PathGeometry).Figures[0].Segments.Add(ls);
        }

        /// <summary>
        /// Places the line's label and saves its position on the model: a label the user moved
        /// keeps its offset from the line end, any other label is placed by rules based on the
        /// line's direction.
        /// </summary>
        private void UpdateLabelLocation()
        {
            // Set by OnDragDropCompleted while it writes several label fields, so the change
            // handlers that call this method do nothing until all fields agree.
            if (_disableLabelLocationUpdate) return;

            // Set around this method's own writes of LabelX and LabelY below, so a call made
            // during those writes returns at once.
            if (_isUpdatingLineLocation) return;

            // The label is made visible and laid out first, so the ActualWidth and ActualHeight
            // read below are current; the setting check at the end hides it again if labels are
            // turned off.
            TextContainer.Visibility = Visibility.Visible;
            UpdateLayout();

            // A label the user dragged keeps its position relative to the line's end point.
            if (_line.LabelMoved)
            {
                // A stored width below 50 is ignored, which matches the 50-unit floor applied
                // while resizing the label.
                if (_line.LabelWidth >= 50)
                {
                    TextContainer.MaxWidth = _line.LabelWidth;
                    TextContainer.Height = double.NaN;
                }
                // long.MinValue marks an offset never computed; it is derived once from the saved
                // absolute position, e.g. LabelX 300 with EndX 250 gives LabelOffsetX 50.
                if (_line.LabelOffsetX == long.MinValue)
                {
                    _line.LabelOffsetX = _line.LabelX - _line.EndX;
                }
                if (_line.LabelOffsetY == long.MinValue)
                {
                    _line.LabelOffsetY = _line.LabelY - _line.EndY;
                }
                // Positioned from the current end point plus the offsets, so the label follows the
                // end of the line when activities move.
                TextContainer.Margin = new Thickness(_line.EndX + _line.LabelOffsetX, _line.EndY + _line.LabelOffsetY, 0, 0);
                UpdateLayout();
                // If the label lands above the designer, its negative vertical offset in designer
                // coordinates is added back, e.g. an offset of -12 moves the label down by 12.
                if (TextContainer.Margin.Top < 0)
                {
                    MatrixTransform transform = (MatrixTransform)TextContainer.TransformToVisual(MainApplicationControl.Designer);
                    if (transform.Matrix.OffsetY < 0)
                    {
                        TextContainer.Margin = new Thickness(_line.EndX + _line.LabelOffsetX, _line.EndY + _line.LabelOffsetY - transform.Matrix.OffsetY, 0, 0);
                    }
                }
                // A top margin below the render root's height is clamped to that height.
                if (TextContainer.Margin.Top > MainApplicationControl.Designer.RenderRoot.ActualHeight)
                {
                    TextContainer.Margin = new Thickness(_line.EndX + _line.LabelOffsetX, MainApplicationControl.Designer.RenderRoot.ActualHeight, 0, 0);
                }
                // The clamped position is written back, so the model holds where the label really
                // sits.
                _line.LabelX = (long)TextContainer.Margin.Left;
                _line.LabelY = (long)TextContainer.Margin.Top;
                // The resize handle is shown for a label that was moved by hand.
                ResizeRectangle.Visibility = Visibility.Visible;
            }
            else
            {
                // The label is capped at the horizontal run less 20 when the line is nearly level
                // (under 10 apart vertically, over 30 horizontally) or runs down and right by more
                // than 10 and 30; otherwise it has no cap. E.g. start (100,200) and end (300,205)
                // give MaxWidth 180.
                if ((Math.Abs(_line.StartY - _line.EndY) < 10 && Math.Abs(_line.StartX - _line.EndX) > 30) || (_line.StartY + 10 < _line.EndY && _line.StartX + 30 < _line.EndX))
                {
                    TextContainer.MaxWidth = Math.Abs(_line.StartX - _line.EndX) - 20;

                }
                else
                {
                    TextContainer.MaxWidth = double.MaxValue;
                }
                // Layout is redone so the measured size below reflects the new MaxWidth.
                UpdateLayout();

                double labelX = 0;
                double labelY = 0;
                // With more than 10 units between the ends horizontally, a rightward line gets its
                // label at the end, and a leftward one gets it centered on the horizontal bend.
                if (Math.Abs(_line.StartX - _line.EndX) > 10)
                {
                    if (_line.StartX < _line.EndX)
                    {
                        // The label's right edge sits 4 units short of the end point.
                        labelX = _line.EndX - TextContainer.ActualWidth - 4;
                        // The condition comes down to a line that drops by more than 10 while its
                        // horizontal run is at most 30; that label is lowered by 15 toward the
                        // end.
                        if (_line.StartY + 10 < _line.EndY && !(_line.StartY + 10 < _line.EndY && _line.StartX + 30 < _line.EndX))
                        {
                            labelY = _line.EndY - TextContainer.ActualHeight + 15;
                        }
                        else
                        {
                            labelY = _line.EndY - TextContainer.ActualHeight;
                        }
                    }
                    else
                    {
                        // Centered on the horizontal midpoint, e.g. start X 400, end X 200 and
                        // label width 60 give 200 + 100 - 30 = 270.
                        labelX = _line.EndX + (_line.StartX - _line.EndX) / 2 - TextContainer.ActualWidth / 2;
                        // When the start is not more than 10 below the end, the label sits above
                        // the bend that Render raises by c_lineBendVerticalOffset; otherwise it
                        // sits below the lowered bend.
                        if (_line.StartY - 10 < _line.EndY)
                        {
                            labelY = _line.StartY - c_lineBendVerticalOffset - TextContainer.ActualHeight;
                        }
                        else
                        {
                            labelY = _line.StartY + c_lineBendVerticalOffset;
                        }
                    }
                }
                else
                {
                    // For a nearly vertical line the label sits left of the line, its right edge 6
                    // past the start X, and 20 units before the end on the side the line comes
                    // from.
                    labelX = _line.StartX + 6 - TextContainer.ActualWidth;
                    if (_line.StartY < _line.EndY)
                    {
                        labelY = _line.EndY - 20 - TextContainer.ActualHeight;
                    }
                    else
                    {
                        labelY = _line.EndY + 20;
                    }
                }

                TextContainer.Margin = new Thickness(labelX, labelY, 0, 0);
                // The flag makes the re-entry guard at the top of this method hold during these
                // two model writes.
                _isUpdatingLineLocation = true;
                _line.LabelX = (long)labelX;
                _line.LabelY = (long)labelY;
                _isUpdatingLineLocation = false;
            }

            // The application setting decides final visibility once the position has been
            // computed.
            if (MainApplicationControl.GetBooleanApplicationSetting("ShowLineLabels"))
            {
                TextContainer.Visibility = Visibility.Visible;
            }
            else
            {
                TextContainer.Visibility = Visibility.Collapsed;
            }
        }

        public ActivityControl DropBox
        {
            get { return _dropBox; }
        }

        /// <summary>
        /// Drag icon that was showing before ReplaceDragIcon swapped it; OnDragLeave restores it,
        /// and while it is non-null OnDragOver does not swap again.
        /// </summary>
        private UserControl _oldDragUserControl;

        /// <summary>
        /// Picks the icon for an activity dragged over the line: a server wizard icon of size s40
        /// when the activity has wizard event XML, otherwise a people icon matching the type of the
        /// activity control's current icon. RuntimeUserIconBig maps to RuntimeUserAngledIcon, and
        /// anything unmatched falls back to UserIconBig.
        /// </summary>
        void ReplaceDragIcon(Activity activity)
        {
            // Saved before the swap so the previous icon can be restored when the drag leaves.
            _oldDragUserControl = Sourcecode.WebDesigner.Designer.Page.MainPage.CurrentDragIcon;
            UserControl newIcon = null;
            if (!string.IsNullOrEmpty(activity.WizardEventXml))
            {
                newIcon = new WizardIcons.ServerWizardIcon(activity.WizardDropImage, ServerWizardIconSizes.s40);
            }
            else
            {
                ActivityControl ctrl = MainApplicationControl.GetActivityControl(activity);
                if (ctrl.Icon.Content is PeopleIcons.UserIconBig)
                {
                    newIcon = new PeopleIcons.UserIconBig();
                }
                else if (ctrl.Icon.Content is PeopleIcons.UserGroupIconBig)
                {
                    newIcon = new PeopleIcons.UserGroupIconBig();
                }
                else if (ctrl.Icon.Content is PeopleIcons.OriginatorIconBig)
                {
                    newIcon = new PeopleIcons.OriginatorIconBig();
                }
                else if (ctrl.Icon.Content is PeopleIcons.RuntimeUserIconBig)
                {
                    newIcon = new PeopleIcons.RuntimeUserAngledIcon();
                }
                else
                {
                    newIcon = new PeopleIcons.UserIconBig();
                }
            }
            Sourcecode.WebDesigner.Designer.Page.MainPage.ReplaceDragDropIcon(newIcon);

        }

        /// <summary>
        /// Returns the drop target for the current drag, or null. A line with a drop box hands the
        /// whole check to it; otherwise only an Activity over a line that has a target counts, and
        /// only while the pointer is strictly inside InsertButtonGrid's width and height.
        /// </summary>
        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop retVal = null;
            if (_dropBox != null)
            {
                retVal = _dropBox.OnDragOver(dragData, e);
            }
            else
            {
                if (dragData is Activity && _line.To != null)
                {
                    Point ctrlLocation = e.GetPosition(InsertButtonGrid);
                    if (ctrlLocation.X > 0 && ctrlLocation.X < InsertButtonGrid.Width
                        && ctrlLocation.Y > 0 && ctrlLocation.Y < InsertButtonGrid.Height)
                    {
                        InsertButtonGrid.Visibility = Visibility.Visible;
                        // copyMode is false while Ctrl is held; in that case the icon is not
                        // swapped when the dragged activity already lies upstream of this line.
                        // Without Ctrl the icon is always swapped.
                        bool copyMode = true;
                        if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                        {
                            copyMode = false;
                        }

                        if (_oldDragUserControl == null)
                        {
                            bool loopCheck = true;
                            if (!copyMode)
                            {
                                if (FindActivity(_line, dragData as Activity))
                                {
                                    loopCheck = false;
                                }
                            }
                            if (loopCheck)
                            {
                                ReplaceDragIcon(dragData as Activity);
                            }
                        }

                        // Reporting this control marks the line itself as the drop target.
                        retVal = this;
                    }
                    else
                    {
                        // Outside the button area the button is hidden and no target is reported.
                        InsertButtonGrid.Visibility = Visibility.Collapsed;
                        retVal = null;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Only Activity data is handled; any other drag data is ignored.
        /// </summary>
        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            if (dragData is Activity)
            {
                DoDropActivity(dragData as Activity, e);
            }
        }

        /// <summary>
        /// Follows incoming lines recursively to find whether the activity lies upstream of this
        /// line. Lines already visited are skipped, so loop-back lines do not recurse forever.
        /// </summary>
        bool FindActivity(Line line, Activity activity)
        {
            // Each search starts with a fresh visited list, so results do not depend on earlier
            // calls.
            return FindActivity(line, activity, new List<Line>());
        }

        private bool FindActivity(Line line, Activity activity, List<Line> visited)
        {
            if (visited.Contains(line))
            {
                return false;
            }
            // Marking the line before recursing means each line is checked at most once, even when
            // reached through several paths.
            visited.Add(line);
            // Trace: with line1 from A to B and line2 from B to C, FindActivity(line2, A) sees
            // From B, follows B's incoming line1, finds From A and returns true.
            if (line.From == activity)
            {
                return true;
            }
            foreach (Line l in line.From.FromLines)
            {
                if (FindActivity(l, activity, visited))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Without Ctrl a drop moves the step. With Ctrl a copy/move menu opens, and its answer is
        /// applied when it closes.
        /// </summary>
        void DoDropActivity(Activity act, MouseEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
            {
                DoCopyOrMove(CopyMoveResults.Move, act);
            }
            else
            {
                RightClickControl rct = new RightClickControl();
                rct.SetCopyMoveOnly();
                Popup p = Page.MainPage.ShowPopup(rct, null, false, e.GetPosition(null));
                // closed is declared before it is assigned, so the anonymous handler can
                // unsubscribe itself from rct.Closed.
                EventHandler closed = null;
                closed = new EventHandler(delegate(object a, EventArgs b)
                    {
                        // The menu's answer is applied when it closes; afterwards the menu is
                        // disposed, the popup shut, the handler removed and the captured
                        // references set to null.
                        DoCopyOrMove(rct.CopyMoveResult, act);
                        rct.Dispose();
                        p.IsOpen = false;
                        rct.Closed -= closed;
                        rct = null;
                        p = null;
                    });
                rct.Closed += closed;
            }
        }

        /// <summary>
        /// Copy picks the first free name "Name1", "Name2", ... by comparing names
        /// case-insensitively, then inserts a copy one level below this line's source. Move is
        /// refused when the step already appears upstream of this line, since moving it would form
        /// a cycle; otherwise it detaches every incoming line, moves the step and its descendants
        /// to the new level, then inserts it.
        /// </summary>
        private void DoCopyOrMove(CopyMoveResults result, Activity sourceActivity)
        {

            switch (result)
            {
                case CopyMoveResults.Copy:
                    // Numbering starts at 1 and each match restarts the scan over all activities,
                    // e.g. for "Review" with "Review1" and "Review2" present the loop settles on
                    // "Review3".
                    int increment = 1;
                    string counterText = sourceActivity.DisplayName + increment;
                    bool nameTaken = true;
                    while (nameTaken)
                    {
                        nameTaken = false;
                        foreach (Activity a in MainApplicationControl.Process.Activities)
                        {
                            if (string.Compare(a.DisplayName, counterText, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                increment++;
                                counterText = sourceActivity.DisplayName + increment;
                                nameTaken = true;
                                break;
                            }
                        }
                    }
                    // The copy is created at one level below this line's source, spliced into this
                    // line by DoInsert, and only then renamed.
                    Activity newActivity = DoInsert(sourceActivity.Copy(_line.From.Level + 1));
                    newActivity.DisplayName = counterText;
                    // A copy with no wizard XML and either no destination sets or an empty first
                    // set gets a default destination icon from its activity control.
                    if (string.IsNullOrEmpty(newActivity.WizardEventXml) && (newActivity.DestinationSets.Count == 0 || newActivity.DestinationSets[0].Destinations.Count == 0))
                    {
                        MainApplicationControl.GetActivityControl(newActivity).CreateDefaultDestinationIcon();
                    }
                    break;
                case CopyMoveResults.Move:
                    // FindActivity starts at this line, so a step that is this line's own source
                    // also counts as upstream and blocks the move.
                    if (FindActivity(_line, sourceActivity)) break;
                    // The loop ends only if setting To to null removes that line from FromLines;
                    // Clear then empties the list in any case.
                    while (sourceActivity.FromLines.Count > 0)
                    {
                        sourceActivity.FromLines[0].To = null;
                    }
                    sourceActivity.FromLines.Clear();

                    // levelAdjust is the shift handed to the descendants, e.g. source at level 2
                    // and a step at level 5 give the step level 3 and an adjustment of -2.
                    Int64 levelAdjust = _line.From.Level + 1 - sourceActivity.Level;
                    Int64 oldLevel = sourceActivity.Level;
                    sourceActivity.Level = _line.From.Level + 1;
                    sourceActivity.UpdateChildLevels(oldLevel, levelAdjust);

                    // DoInsert places the step between this line's source and its old target.
                    Activity newMovedActivity = DoInsert(sourceActivity);
                    if (!newMovedActivity.FromLines.Contains(_line))
                    {
                        newMovedActivity.FromLines.Add(_line);
                    }


                    //Handle linked lines
                    foreach (Line l in MainApplicationControl.Process.Lines)
                    {
                        // Lines linked to this one that have no target of their own now point at
                        // the moved step and are registered as its incoming lines.
                        if (l.To == null && l.LinkedLine == _line)
                        {
                            l.To = newMovedActivity;
                            if (!newMovedActivity.FromLines.Contains(l))
                            {
                                newMovedActivity.FromLines.Add(l);
                            }
                        }
                    }

                    MainApplicationControl.Designer.Refresh();

                    break;
            }
        }

        public Line Line
        {
            get { return _line; }
        }

        /// <summary>
        /// Targets this line at the activity and adds it to the process when it is missing; the
        /// wizard is opened only when showWizard is true, with deleteOnCancel passed through.
        /// </summary>
        public void SetToActivity(Activity activity, bool showWizard, bool deleteOnCancel)
        {
            _line.To = activity;
            if (!(_line.Parent as Process).Activities.Contains(activity))
            {
                (_line.Parent as Process).Activities.Add(activity);
            }
            if (showWizard)
            {
                MainApplicationControl.ShowWizard(activity, true, deleteOnCancel, true);
            }
        }

        /// <summary>
        /// Raises this line above the others and highlights it together with every line linked to
        /// it or that it links to, so a linked group lights up as one. The insert button appears
        /// only for a forward line that has a target.
        /// </summary>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            _isMouseOver = true;
            Canvas.SetZIndex(this, 10000);

            foreach (LineControl lc in _parentControl.LineControls)
            {
                if ((lc.Line.LinkedLine != null && lc.Line.LinkedLine == _line) || (_line.LinkedLine != null && lc.Line == _line.LinkedLine))
                {
                    lc.Highlight(true, false);
                }
            }

            Highlight(true, true);

            if (_line.To != null && !IsBackward)
            {
                InsertButtonGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// _isMouseOver is cleared first, because UnHighlight returns at once while it is set;
        /// linked lines and this one are then unhighlighted with clearFixed true.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            _isMouseOver = false;
            Canvas.SetZIndex(this, 0);

            foreach (LineControl lc in _parentControl.LineControls)
            {
                if ((lc.Line.LinkedLine != null && lc.Line.LinkedLine == _line) || (_line.LinkedLine != null && lc.Line == _line.LinkedLine))
                {
                    lc.UnHighlight(true);
                }
            }

            UnHighlight(true);
            InsertButtonGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// While _keepHighlightFixed is true, an unforced UnHighlight and DoUnhighlight both leave
        /// the highlight in place; _clearFixed, set by UnHighlight, tells DoUnhighlight to drop
        /// that hold first.
        /// </summary>
        private bool _keepHighlightFixed = false;
        bool _clearFixed = false;

        /// <summary>
        /// Callback passed to MainApplicationControl.StartUnhighligh; it loads the normal colors
        /// into the highlight key frames and runs HighlightAnim, so the colors fade back over
        /// HighlighFadeout milliseconds.
        /// </summary>
        private void DoUnhighlight()
        {
            if (_clearFixed)
            {
                _keepHighlightFixed = false;
            }
            if (_keepHighlightFixed)
            {
                return;
            }

            HighlightInnerStroke.Value = Color.FromArgb(0xFF, _innerNormal.R, _innerNormal.G, _innerNormal.B);
            HighlightOuterStroke.Value = Color.FromArgb(0xFF, _outerNormal.R, _outerNormal.G, _outerNormal.B);
            HighlightText.Value = _lineTextOriginalColor.Color;
            HighlightArrow1.Value = Color.FromArgb(0xFF, 0xA2, 0xA3, 0x9d);
            HighlightArrow2.Value = Color.FromArgb(0xFF, 0xDE, 0xDF, 0xD9);
            HighlightArrow3.Value = Color.FromArgb(0xFF, 0xA2, 0xA3, 0xA5);

            HighlightAnim.Begin();
            // The flags are reset after the animation starts, so the next highlight begins from a
            // clear state.
            _keepHighlightFixed = false;
            _clearFixed = false;
            _isHighlighted = false;
        }

        internal void UnHighlight(bool clearFixed)
        {
            UnHighlight(clearFixed, false);
        }

        /// <summary>
        /// Does nothing while the pointer is over the line. Otherwise it acts when the line is
        /// highlighted and not held fixed, or when forced: the fade is started through
        /// MainApplicationControl.StartUnhighligh with DoUnhighlight as callback, and the label is
        /// hidden at once if labels are turned off.
        /// </summary>
        internal void UnHighlight(bool clearFixed, bool force)
        {
            if (_isMouseOver)
            {
                return;
            }
            if ((_isHighlighted && !_keepHighlightFixed) || force)
            {
                _clearFixed = clearFixed;
                MainApplicationControl.StartUnhighligh(this, new OnUnhighlighBegin(DoUnhighlight));

                if (!MainApplicationControl.GetBooleanApplicationSetting("ShowLineLabels"))
                {
                    TextContainer.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Written by the IsHighlighted setter and cleared by DoUnhighlight; UnHighlight reads it
        /// to decide whether a fade is needed.
        /// </summary>
        bool _isHighlighted = false;

        /// <summary>
        /// Key input only matters to the drop box; a line with a target ignores it.
        /// </summary>
        internal void OnKeyDown(KeyEventArgs e)
        {
            if (_dropBox != null)
            {
                _dropBox.OnKeyDown(e);
            }
        }

        bool _isUpdatingLineLocation = false;

        /// <summary>
        /// A press on the label outside the insert button starts a drag of a LineMoveControl
        /// showing the line name, sized 4 larger than the label and offset so the grabbed point
        /// stays under the pointer, e.g. grabbing at (10,5) sets margin (-12,-7,0,0).
        /// </summary>
        private void Text_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pos = e.GetPosition(InsertButtonGrid);
            if (!(pos.X >= 0 &&
                pos.X <= InsertButtonGrid.Width &&
                pos.Y >= 0 &&
                pos.Y <= InsertButtonGrid.Height))
            {
                _dragStart = e.GetPosition(TextContainer);
                LineMoveControl lmc = new LineMoveControl(_line.DisplayName);
                lmc.Width = TextContainer.ActualWidth + 4;
                lmc.Height = TextContainer.ActualHeight + 4;
                lmc.Margin = new Thickness(-_dragStart.X - 2, -_dragStart.Y - 2, 0, 0);
                // OnDragDropCompleted is passed as the completion callback, and e.Handled stops
                // the press from routing further.
                Page.MainPage.PrepareForDragDrop(this, lmc, this, e, OnDragDropCompleted, true);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Pointer position inside the label at press time; it is subtracted on drop so the label's
        /// corner lands where it was held.
        /// </summary>
        Point _dragStart;
        bool _disableLabelLocationUpdate = false;

        /// <summary>
        /// If the designer accepts the drop position, stores label width, absolute position and
        /// offsets from the end point, sets LabelMoved, then places the label once. E.g. a drop at
        /// (320,140) after grabbing at (20,10) with end (250,120) gives a label at (300,130) and
        /// offsets (50,10).
        /// </summary>
        internal void OnDragDropCompleted(MouseEventArgs e)
        {
            if (MainApplicationControl.Designer.CanMoveLineTextToLocation(e))
            {
                // Each model write below may raise a change that calls UpdateLabelLocation; the
                // flag suppresses those calls until every label field is set.
                _disableLabelLocationUpdate = true;
                Point newPoint = e.GetPosition(this);
                double left = newPoint.X - _dragStart.X;
                double top = newPoint.Y - _dragStart.Y;
                _line.LabelWidth = (long)TextContainer.ActualWidth;
                _line.LabelX = (long)left;
                _line.LabelY = (long)top;
                _line.LabelOffsetX = (long)left - _line.EndX;
                _line.LabelOffsetY = (long)top - _line.EndY;
                _line.LabelMoved = true;
                _disableLabelLocationUpdate = false;
                UpdateLabelLocation();
                this.TextContainer.Visibility = Visibility.Visible;
            }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// A second call returns at once because of _isDisposed. It disposes the drop box, removes
        /// the handlers the constructor and the "To" branch attached (using the current To), then
        /// clears _line and _parentControl, after which members that use them cannot run.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;

            if (_dropBox != null)
            {
                _dropBox.Dispose();
                _dropBox = null;
            }

            _line.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(_line_PropertyChanged);
            _line.From.DestinationSets.ItemAdded -= new EventHandler<EventedListItemAddedEventArgs<DestinationSet>>(Destinations_ItemAdded_From);
            _line.From.DestinationSets.ItemRemoved -= new EventHandler<EventedListItemRemovedEventArgs<DestinationSet>>(Destinations_ItemRemoved_From);
            _line.From.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(From_PropertyChanged);
            (_line.Parent as Process).SelectionService.SelectionChanged -= new EventHandler(SelectionService_SelectionChanged);
            if (_line.To != null)
            {
                _line.To.DestinationSets.ItemAdded -= new EventHandler<EventedListItemAddedEventArgs<DestinationSet>>(Destinations_ItemAdded_To);
                _line.To.DestinationSets.ItemRemoved -= new EventHandler<EventedListItemRemovedEventArgs<DestinationSet>>(Destinations_ItemRemoved_To);
                _line.To.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(To_PropertyChanged);
            }

            _line = null;
            _parentControl = null;
        }

        internal void CheckLineHighlights()
        {
            _parentControl.CheckLineHighlights();
        }

        internal void ResetLineZOrders()
        {
            Canvas.SetZIndex(this, 0);
        }

        /// <summary>
        /// Restores the icon saved by ReplaceDragIcon and clears the saved reference, so a later
        /// OnDragOver can swap it again.
        /// </summary>
        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
            if (_oldDragUserControl != null)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ReplaceDragDropIcon(_oldDragUserControl, true);
                _oldDragUserControl = null;
            }
        }

        /// <summary>
        /// Zooming is forwarded to the drop box when one exists; otherwise nothing happens here.
        /// </summary>
        internal void ZoomOut()
        {
            if (_dropBox != null)
            {
                _dropBox.ZoomOut();
            }
        }

        internal void ZoomIn()
        {
            if (_dropBox != null)
            {
                _dropBox.ZoomIn();
            }
        }

        internal void OnZoomMouseLeftDown(MouseButtonEventArgs e)
        {
            _parentControl.OnZoomMouseLeftDown(this, e);
        }

        /// <summary>
        /// A line without a target follows its source's selection: it is added when the source is
        /// selected and removed otherwise. A line with a target is left unchanged.
        /// </summary>
        internal void CheckSelection(Point topLeft, Point bottomRight)
        {
            if (_dropBox != null)
            {
                if (MainApplicationControl.Process.SelectionService.Selection.Contains(_line.From))
                {
                    if (!MainApplicationControl.Process.SelectionService.Selection.Contains(_line))
                    {
                        MainApplicationControl.Process.SelectionService.Add(_line);
                    }
                }
                else
                {
                    MainApplicationControl.Process.SelectionService.Remove(_line);
                }
            }
        }

        /// <summary>
        /// Inserts a new blank activity into this line; the confirmation handler for the insert
        /// button calls this.
        /// </summary>
        private Activity DoInsert()
        {
            return DoInsert(null);
        }

        /// <summary>
        /// Splits this line at its target: the line is retargeted to the inserted activity and a
        /// new line joins that activity to the old target. To must be non-null on entry; the
        /// inserted activity is returned.
        /// </summary>
        private Activity DoInsert(Activity activity)
        {
            // Trace: source at level 2 and target at level 3 leave no free level, so every
            // activity at level 3 or deeper moves one level down and the new step can take level
            // 3.
            if (_line.From.Level == _line.To.Level - 1)
            {
                foreach (Activity a in MainApplicationControl.Process.Activities)
                {
                    if (a.Level >= _line.To.Level) a.Level++;
                }
            }

            Activity linkedActivity = _line.To;
            // The old target drops this line from its incoming lines before To is cleared; the new
            // line is registered with it further down.
            linkedActivity.FromLines.Remove(_line);
            _line.To = null;

            if (activity == null)
            {
                // A blank activity is created one level below the source, with this line passed to
                // its constructor.
                activity = new Activity(MainApplicationControl.Process, _line.From.Level + 1, _line);
            }
            // SetToActivity also adds the activity to the process when it is missing; no wizard is
            // shown here.
            SetToActivity(activity, false, false);

            Line newLine = new Line(activity, linkedActivity);

            // The new line's name starts from the resource text and gains a counter from 1 upward
            // until it differs from every line name, ignoring case, e.g. when the plain text and
            // text1 are taken, text2 is used.
            string sLineDisplayName = Sourcecode.WebDesigner.Designer.Resources.InsertActivity_UnknownActionAndOutcome;

            int increment = 0;
            bool nameTaken = true;
            while (nameTaken)
            {
                nameTaken = false;
                foreach (Line l in MainApplicationControl.Process.Lines)
                {
                    if (l.DisplayName.Equals(sLineDisplayName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        increment++;
                        sLineDisplayName = Sourcecode.WebDesigner.Designer.Resources.InsertActivity_UnknownActionAndOutcome + increment;
                        nameTaken = true;
                        break;
                    }
                }
            }

            newLine.DisplayName = sLineDisplayName;
            // When the new line's first rule is an ActionRule, its selected action is set to the
            // line name.
            if (newLine.Rules.Count > 0)
            {
                if (newLine.Rules[0] is ActionRule)
                {
                    (newLine.Rules[0] as ActionRule).SelectedAction = sLineDisplayName;
                }
            }

            // Each registration is guarded with Contains, so the new line is added at most once to
            // each list.
            if (!linkedActivity.FromLines.Contains(newLine))
            {
                linkedActivity.FromLines.Add(newLine);
            }
            if (!activity.Lines.Contains(newLine))
            {
                activity.Lines.Add(newLine);
            }
            if (!MainApplicationControl.Process.Lines.Contains(newLine))
            {
                MainApplicationControl.Process.Lines.Add(newLine);
            }

            //Check for orphaned activities
            bool levelAdjusted = true;
            // Repeats full passes until nothing changes: each non-start activity with incoming
            // lines but none from exactly one level up moves one level up if a source lies further
            // up than that, otherwise to one below its shallowest source. E.g. level 2 with
            // sources at 4 and 6 becomes 5. Each change restarts the pass because one move can
            // orphan another activity.
            while (levelAdjusted)
            {
                levelAdjusted = false;
                foreach (Activity a in MainApplicationControl.Process.Activities)
                {
                    if (a != MainApplicationControl.Process.StartActivity)
                    {
                        bool inboundFound = false;
                        foreach (Line l in a.FromLines)
                        {
                            if (l.From.Level == a.Level - 1)
                            {
                                inboundFound = true;
                                break;
                            }
                        }
                        if (!inboundFound && a.FromLines.Any())
                        {
                            a.Level = a.FromLines.Any(fl => fl.From.Level < a.Level - 1) ? a.Level - 1 : a.FromLines.Min(fl => fl.From.Level) + 1;
                            levelAdjusted = true;
                            break;
                        }
                    }
                }
            }

            // A single refresh redraws the designer after all level changes.
            MainApplicationControl.Designer.Refresh();

            return activity;
        }

        /// <summary>
        /// Unsubscribes itself from the message box before inserting, so one confirmation inserts
        /// exactly once.
        /// </summary>
        private void YesClickedForInsert(object sender, EventArgs e)
        {
            (sender as MessageBoxControl).YesClicked -= new EventHandler(YesClickedForInsert);
            DoInsert();
        }

        /// <summary>
        /// Activity box size and bend distances; the ActivityControl overload of Render passes
        /// c_activityWidth and c_lineBendHorizontalOffset, while other geometry reads these fields
        /// directly.
        /// </summary>
        private static double c_activityHeight = 53;
        private static double c_activityWidth = 97;
        private static double c_activityLineLeftTouchOffset = 24;
        private static double c_lineBendHorizontalOffset = 65;
        private static double c_lineBendVerticalOffset = 10;



        internal void OnContextMenu(Sourcecode.WebDesigner.Designer.MVC.ContextMenuEventArgs e)
        {

        }

        /// <summary>
        /// Selects the routing in Render: Forward leaves the source's right side, Backward leaves
        /// from the top or bottom near the middle, and UpDown leaves the right side and returns to
        /// the target's right side.
        /// </summary>
        internal enum LineDirections
        {
            Forward = 0,
            Backward = 1,
            UpDown = 2,
        }

        /// <summary>
        /// Converts both activity controls to positions in the designer's render root and hands off
        /// to the point overload; if either control is not in the visual tree it returns early and
        /// leaves _linePoints as it was.
        /// </summary>
        internal void Render(ActivityControl from, ActivityControl to, LineDirections direction)
        {
            if (from.Parent == null || to.Parent == null)
            {
                return;
            }
            MatrixTransform fromTrans = (MatrixTransform)from.TransformToVisual(MainApplicationControl.Designer.RenderRoot);
            MatrixTransform toTrans = (MatrixTransform)to.TransformToVisual(MainApplicationControl.Designer.RenderRoot);

            Point fromPoint = new Point(fromTrans.Matrix.OffsetX, fromTrans.Matrix.OffsetY);
            Point toPoint = new Point(toTrans.Matrix.OffsetX, toTrans.Matrix.OffsetY);

            // For a backward line whose source is below its target, both points move down by each
            // control's bottom section height before the route is computed.
            if (direction == LineDirections.Backward)
            {
                if (fromPoint.Y > toPoint.Y)
                {
                    fromPoint = new Point(fromPoint.X, fromPoint.Y + from.GetBottomSectionHeightForLines());
                    toPoint = new Point(toPoint.X, toPoint.Y + to.GetBottomSectionHeightForLines());
                }
            }

            Render(
                fromPoint,
                toPoint,
                direction,
                c_activityWidth,
                c_lineBendHorizontalOffset);
        }

        /// <summary>
        /// Builds a fresh _linePoints list of bend points and clears the three path figures;
        /// nothing is drawn until RenderLineFinally, so the points can be adjusted in between.
        /// </summary>
        internal void Render(Point fromPoint, Point toPoint, LineDirections direction, double activityWidth, double lineHorizontalBend)
        {
            _linePoints = new List<Point>();

            (_pathInner.Data as PathGeometry).Figures[0].Segments.Clear();
            (_pathOuter.Data as PathGeometry).Figures[0].Segments.Clear();
            (_pathArea.Data as PathGeometry).Figures[0].Segments.Clear();

            Point startPoint = new Point();

            switch (direction)
            {
                // Backward lines start half an activity width plus half the touch offset from the
                // left edge, at the top when the source is above or level with the target and at
                // the bottom otherwise; e.g. X 100 and width 97 give 100 + 48.5 + 12 = 160.5.
                case LineDirections.Backward:
                    if (fromPoint.Y <= toPoint.Y)
                    {
                        startPoint = new Point(fromPoint.X + activityWidth / 2 + c_activityLineLeftTouchOffset / 2, fromPoint.Y);
                    }
                    else
                    {
                        startPoint = new Point(fromPoint.X + activityWidth / 2 + c_activityLineLeftTouchOffset / 2, fromPoint.Y + c_activityHeight);
                    }
                    break;
                // Start at the right edge, halfway down the box, e.g. source at (100,200) with
                // width 97 gives (197,226.5).
                case LineDirections.UpDown:
                    startPoint = new Point(
                        fromPoint.X + activityWidth,
                        fromPoint.Y + c_activityHeight / 2);
                    break;
                case LineDirections.Forward:
                default:
                    startPoint = new Point(
                        fromPoint.X + activityWidth,
                        fromPoint.Y + c_activityHeight / 2);
                    break;

            }

            Point endPoint = new Point();

            switch (direction)
            {
                case LineDirections.Backward:
                    if (fromPoint.Y <= toPoint.Y)
                    {
                        // Backward lines end 5 units above the target's top or 5 below its bottom,
                        // using the same X rule as the start.
                        endPoint = new Point(toPoint.X + c_activityWidth / 2 + c_activityLineLeftTouchOffset / 2, toPoint.Y - 5);
                    }
                    else
                    {
                        endPoint = new Point(toPoint.X + c_activityWidth / 2 + c_activityLineLeftTouchOffset / 2, toPoint.Y + c_activityHeight + 5);
                    }
                    break;
                case LineDirections.UpDown:
                    endPoint = new Point(
                       toPoint.X + activityWidth + 5,
                       toPoint.Y + c_activityHeight / 2);
                    break;
                case LineDirections.Forward:
                default:
                        // Activities within 15 of each other vertically reuse the start's Y so the
                        // line stays level; otherwise the line aims at the target's mid-height.
                        // The end X is 24 in from the target's left edge.
                        if (Math.Abs(fromPoint.Y - toPoint.Y) < 15)
                        {
                            endPoint = new Point(
                                toPoint.X + c_activityLineLeftTouchOffset,
                                startPoint.Y);
                        }
                        else
                        {
                            endPoint = new Point(
                                toPoint.X + c_activityLineLeftTouchOffset,
                                toPoint.Y + c_activityHeight / 2);
                        }
                    break;
            }

            _linePoints.Add(startPoint);
            switch (direction)
            {
                case LineDirections.Backward:
                    // Backward routes rise or drop by c_lineBendVerticalOffset, run across to the
                    // end's X, then meet the end, giving four points.
                    if (fromPoint.Y <= toPoint.Y)
                    {
                        _linePoints.Add(new Point(startPoint.X, startPoint.Y - c_lineBendVerticalOffset));
                        _linePoints.Add(new Point(endPoint.X, startPoint.Y - c_lineBendVerticalOffset));
                    }
                    else
                    {
                        _linePoints.Add(new Point(startPoint.X, startPoint.Y + c_lineBendVerticalOffset));
                        _linePoints.Add(new Point(endPoint.X, startPoint.Y + c_lineBendVerticalOffset));
                    }
                    break;
                case LineDirections.UpDown:
                    // UpDown goes 12 to the right, runs vertically to the end's Y, then
                    // horizontally to the end.
                    _linePoints.Add(new Point(startPoint.X + 12, startPoint.Y));
                    _linePoints.Add(new Point(startPoint.X + 12, endPoint.Y));
                    break;
                case LineDirections.Forward:
                default:
                    // Lines from the start activity bend 17 right of their start; other forward
                    // lines whose ends differ in Y bend lineHorizontalBend before the end, e.g.
                    // end X 400 and a bend of 65 give a vertical run at X 335; level lines have no
                    // bend and just two points.
                    if (_line.From == (_line.Parent as Process).StartActivity)
                    {
                        _linePoints.Add(new Point(startPoint.X + 17, startPoint.Y));
                        _linePoints.Add(new Point(startPoint.X + 17, endPoint.Y));
                    }
                    else if (startPoint.Y != endPoint.Y)
                    {
                        _linePoints.Add(new Point(endPoint.X - lineHorizontalBend, startPoint.Y));
                        _linePoints.Add(new Point(endPoint.X - lineHorizontalBend, endPoint.Y));
                    }
                    break;
            }
            _linePoints.Add(endPoint);
        }

        /// <summary>
        /// Shifts a whole end segment by moving its two points together: along X for North or
        /// South, along Y for East, and not at all for other directions. An East shift at the end
        /// is skipped when the line's first and last points are within 5 vertically, so a level
        /// line is not bent; a start shift is always applied.
        /// </summary>
        internal void AdjustLine(double posAdjust, bool adjustStart, DesignerControl.AdjustDirections direction)
        {
            if (_linePoints.Count > 1)
            {
                // The indices of the two points at the chosen end, e.g. for five points at the
                // end: {4, 3}.
                int[] pointIndexes = new int[] { (adjustStart ? 0 : _linePoints.Count - 1), (adjustStart ? 1 : _linePoints.Count - 2) };
                Point[] adjustPoints = new Point[] { _linePoints[pointIndexes[0]], _linePoints[pointIndexes[1]] };
                switch (direction)
                {
                    case DesignerControl.AdjustDirections.North:
                    case DesignerControl.AdjustDirections.South:
                        adjustPoints[0] = new Point(adjustPoints[0].X + posAdjust, adjustPoints[0].Y);
                        adjustPoints[1] = new Point(adjustPoints[1].X + posAdjust, adjustPoints[1].Y);
                        break;
                    case DesignerControl.AdjustDirections.East:
                        adjustPoints[0] = new Point(adjustPoints[0].X, adjustPoints[0].Y + posAdjust);
                        adjustPoints[1] = new Point(adjustPoints[1].X, adjustPoints[1].Y + posAdjust);
                        break;
                }
                bool isOk = true;
                if (direction == DesignerControl.AdjustDirections.East)
                {
                    if (Math.Abs(_linePoints[0].Y - _linePoints[_linePoints.Count - 1].Y) < 5)
                    {
                        isOk = false;
                    }
                }
                if (adjustStart || isOk)
                {
                    _linePoints[pointIndexes[0]] = adjustPoints[0];
                    _linePoints[pointIndexes[1]] = adjustPoints[1];
                }
            }
        }

        /// <summary>
        /// Working list of route points: Render builds it, the Adjust methods edit it, and
        /// RenderLineFinally consumes it and removes its first entry.
        /// </summary>
        List<Point> _linePoints;

        /// <summary>
        /// Writes the route into the three paths, saves start and end on the model, serializes the
        /// route into PathData, then updates label, arrow and insert button. Fewer than two points,
        /// or no list at all, leaves everything unchanged.
        /// </summary>
        internal void RenderLineFinally()
        {
            if (_linePoints != null && _linePoints.Count > 1)
            {
                (_pathInner.Data as PathGeometry).Figures[0].StartPoint = _linePoints[0];
                (_pathOuter.Data as PathGeometry).Figures[0].StartPoint = _linePoints[0];
                (_pathArea.Data as PathGeometry).Figures[0].StartPoint = _linePoints[0];

                // Coordinates are truncated to long for the model.
                _line.StartX = (long)_linePoints[0].X;
                _line.StartY = (long)_linePoints[0].Y;
                _line.EndX = (long)_linePoints[_linePoints.Count - 1].X;
                _line.EndY = (long)_linePoints[_linePoints.Count - 1].Y;

                // PathData is a flat list of comma-separated integer pairs, e.g. points (10.7,20),
                // (50,20), (50,80) become "10,20,50,20,50,80" once the trailing comma is cut.
                string sPath = (long)_linePoints[0].X + "," + (long)_linePoints[0].Y + ",";
                // The start point becomes the figure's StartPoint rather than a segment; from here
                // on _linePoints no longer contains it.
                _linePoints.RemoveAt(0);

                //Filter out duplicate points
                List<Point> filteredPoints = new List<Point>();
                // A point whose truncated coordinates match any earlier kept point, not only the
                // one before it, is left out of both the drawn segments and PathData.
                foreach (Point p in _linePoints)
                {
                    bool add = true;
                    foreach (Point fp in filteredPoints)
                    {
                        if ((long)fp.X == (long)p.X && (long)fp.Y == (long)p.Y)
                        {
                            add = false;
                            break;
                        }
                    }
                    if (add)
                    {
                        filteredPoints.Add(p);
                        AddPoint(p);
                        sPath += (long)p.X + "," + (long)p.Y + ",";
                    }
                }

                _line.PathData = sPath.Substring(0, sPath.Length - 1);

                // These three read the model coordinates stored above, so they have to run after
                // those writes.
                UpdateLabelLocation();
                UpdateArrows();
                UpdateInsertButtonLocation();
            }
        }

        /// <summary>
        /// Hides the insert button and positions it for a line with a target: centered on the whole
        /// line when at most two points remain in _linePoints (the start was already removed), or
        /// on the last segment of a forward line. A backward line with more points keeps margin
        /// (0,0).
        /// </summary>
        private void UpdateInsertButtonLocation()
        {
            InsertButtonGrid.HorizontalAlignment = HorizontalAlignment.Left;
            InsertButtonGrid.VerticalAlignment = VerticalAlignment.Top;
            InsertButtonGrid.Visibility = Visibility.Collapsed;
            if (_line.To != null)
            {
                double left = 0;
                double top = 0;
                if (_linePoints.Count <= 2)
                {
                    // E.g. start (100,50), end (300,50) and a 20 by 20 button give left 100 + 100
                    // - 10 = 190 and top 50 + 0 - 10 = 40.
                    left = Math.Min(_line.StartX, _line.EndX) + Math.Abs(_line.StartX - _line.EndX) / 2 - InsertButtonGrid.Width / 2;

                    top = Math.Min(_line.StartY, _line.EndY) + Math.Abs(_line.StartY - _line.EndY) / 2 - InsertButtonGrid.Height / 2;
                }
                else
                {
                    if (!IsBackward)
                    {
                        Point pStart = _linePoints[_linePoints.Count - 2];
                        Point pEnd = _linePoints[_linePoints.Count - 1];
                        left = Math.Min(pStart.X, pEnd.X) + Math.Abs(pStart.X - pEnd.X) / 2 - InsertButtonGrid.Width / 2;
                        // Centered on the last point's Y, since forward routing always ends with a
                        // horizontal segment.
                        top = pEnd.Y - InsertButtonGrid.Height / 2;
                    }
                }
                InsertButtonGrid.Margin = new Thickness(left, top, 0, 0);
            }
        }

        /// <summary>
        /// Turns and places the arrowhead from the model's start and end: more than 10 to the right
        /// leaves it unrotated at the end; more than 10 to the left rotates it 90 when the start is
        /// not more than 10 below the end and 270 otherwise; anything else rotates it 180 and
        /// lowers it by 10.
        /// </summary>
        private void UpdateArrows()
        {
            double left = 0;
            double top = 0;

            if (_line.StartX + 10 < _line.EndX)//is forward
            {
                ArrowNormal.RenderTransform = null;
                left = _line.EndX - ArrowNormal.Width + 5;
                top = _line.EndY - ArrowNormal.Height / 2;
            }
            else if (_line.StartX - 10 > _line.EndX)
            {
                RotateTransform rt = new RotateTransform();
                if (_line.StartY - 10 < _line.EndY)
                {
                    rt.Angle = 90;
                    top = _line.EndY - 1;
                    left = _line.EndX - ArrowNormal.Width / 2 + 7.5;
                }
                else
                {
                    rt.Angle = 270;
                    top = _line.EndY;
                    left = _line.EndX - ArrowNormal.Width / 2 - 1.5;
                }
                ArrowNormal.RenderTransform = rt;
            }
            else
            {
                RotateTransform rt = new RotateTransform();
                rt.Angle = 180;
                ArrowNormal.RenderTransform = rt;
                left = _line.EndX - ArrowNormal.Width + 5;
                top = _line.EndY - ArrowNormal.Height / 2 + 10;
            }

            // One unit is added to the top in every case.
            ArrowNormal.Margin = new Thickness(left, top + 1, 0, 0);
        }

        internal bool IsBackward
        {
            get
            {
                // A line is backward when its target is at a shallower level than its source; a
                // target-less linked line is backward when its source is more than one level below
                // the linked line's source, e.g. From level 4 against a linked source at level 2.
                return ((_line.To != null && _line.To.Level < _line.From.Level) ||
                    (_line.To == null && _line.LinkedLine != null && _line.From.Level > _line.LinkedLine.From.Level + 1)
                    );
            }
        }

        /// <summary>
        /// True only when both lines are backward, their starts are within 10 vertically, and their
        /// X spans touch, meaning some endpoint of one lies inside the other's X range.
        /// </summary>
        internal bool YOverlapsWith(LineControl lc)
        {
            if (IsBackward)
            {
                if (lc.IsBackward)
                {
                    if (Math.Abs(_line.StartY - lc.Line.StartY) < 10)
                    {
                        if ((_line.StartX >= Math.Min(lc.Line.StartX, lc.Line.EndX) && _line.StartX <= Math.Max(lc.Line.EndX, lc.Line.StartX))
                            || (lc.Line.StartX >= Math.Min(_line.StartX, _line.EndX) && lc.Line.StartX <= Math.Max(_line.EndX, _line.StartX))
                            || (_line.EndX >= Math.Min(lc.Line.StartX, lc.Line.EndX) && _line.EndX <= Math.Max(lc.Line.EndX, lc.Line.StartX))
                            || (lc.Line.EndX >= Math.Min(_line.StartX, _line.EndX) && lc.Line.EndX <= Math.Max(_line.EndX, _line.StartX)))
                        {

                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The forward counterpart of YOverlapsWith: both lines forward, starts within 10
        /// horizontally, and their Y spans touching.
        /// </summary>
        internal bool XOverlapsWith(LineControl lc)
        {
            if (!IsBackward)
            {
                if (!lc.IsBackward)
                {
                    if (Math.Abs(_line.StartX - lc.Line.StartX) < 10)
                    {
                        if ((_line.StartY >= Math.Min(lc.Line.StartY, lc.Line.EndY) && _line.StartY <= Math.Max(lc.Line.EndY, lc.Line.StartY))
                            || (lc.Line.StartY >= Math.Min(_line.StartY, _line.EndY) && lc.Line.StartY <= Math.Max(_line.EndY, _line.StartY))
                            || (_line.EndY >= Math.Min(lc.Line.StartY, lc.Line.EndY) && _line.EndY <= Math.Max(lc.Line.EndY, lc.Line.StartY))
                            || (lc.Line.EndY >= Math.Min(_line.StartY, _line.EndY) && lc.Line.EndY <= Math.Max(_line.EndY, _line.StartY))
                            )
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Moves only the inner points, so both ends stay attached to their activities; a two-point
        /// line is left unchanged.
        /// </summary>
        internal void AdjustLineYOverlap(double adjustment)
        {
            for (int i = 1; i < _linePoints.Count - 1; i++)
            {
                _linePoints[i] = new Point(_linePoints[i].X, _linePoints[i].Y + adjustment);
            }
        }

        /// <summary>
        /// Same as AdjustLineYOverlap, but shifts the inner points along X.
        /// </summary>
        internal void AdjustLineXOverlap(double adjustment)
        {
            for (int i = 1; i < _linePoints.Count - 1; i++)
            {
                _linePoints[i] = new Point(_linePoints[i].X + adjustment, _linePoints[i].Y);
            }
        }

        /// <summary>
        /// Copies the current route ends into the model; YOverlapsWith and XOverlapsWith read these
        /// model fields rather than _linePoints.
        /// </summary>
        internal void UpdateStartStopLocations()
        {
            _line.StartX = (long)_linePoints[0].X;
            _line.StartY = (long)_linePoints[0].Y;
            _line.EndX = (long)_linePoints[_linePoints.Count - 1].X;
            _line.EndY = (long)_linePoints[_linePoints.Count - 1].Y;
        }

        /// <summary>
        /// Flattens the end of the route: the last two points take the first point's Y. Requires at
        /// least two points.
        /// </summary>
        internal void AdjustForLongStraightLine()
        {
            _linePoints[_linePoints.Count - 1] = new Point(_linePoints[_linePoints.Count - 1].X, _linePoints[0].Y);
            _linePoints[_linePoints.Count - 2] = new Point(_linePoints[_linePoints.Count - 2].X, _linePoints[0].Y);
        }

        /// <summary>
        /// Resizing has two phases: a press sets _mightResize, and moving more than 5 units on
        /// either axis turns it into _isResizing.
        /// </summary>
        bool _mightResize = false;
        bool _isResizing = false;
        Point _resizeStart;

        /// <summary>
        /// Capturing the mouse keeps move and up events coming to the handle even after the pointer
        /// leaves it.
        /// </summary>
        private void ResizeRectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mightResize = true;
            _resizeStart = e.GetPosition(this);
            ResizeRectangle.CaptureMouse();
            e.Handled = true;
        }

        private void ResizeRectangle_MouseMove(object sender, MouseEventArgs e)
        {
            if (_mightResize)
            {
                Point p = e.GetPosition(this);
                if (Math.Abs(p.X - _resizeStart.X) > 5 || Math.Abs(p.Y - _resizeStart.Y) > 5)
                {
                    _isResizing = true;
                    _mightResize = false;
                    // The current width becomes both the cap and _originalSize, the base for later
                    // drag deltas; height returns to automatic and the width floor is 50.
                    TextContainer.MaxWidth = _originalSize = TextContainer.ActualWidth;
                    TextContainer.Height = double.NaN;
                    TextContainer.MinWidth = 50;
                }
            }
            else if (_isResizing)
            {
                ResizeShowRect.Visibility = Visibility.Visible;
                Point p = e.GetPosition(this);
                // E.g. an original width of 120 dragged 30 left gives 90, while a drag of 100 left
                // stops at the floor of 50.
                TextContainer.MaxWidth = Math.Max(50, (_originalSize + (p.X - _resizeStart.X)));
            }
        }

        /// <summary>
        /// Holds the tick count at the last button release on the handle; releases less than 400 ms
        /// apart reset the label to unbounded width.
        /// </summary>
        int _mouseDownTimeStamp = 0;

        private void ResizeRectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The unchecked cast to uint keeps the elapsed time correct when Environment.TickCount
            // wraps around.
            if (unchecked((uint)(Environment.TickCount - _mouseDownTimeStamp)) < 400)
            {
                TextContainer.MaxWidth = double.MaxValue;
                TextContainer.Height = double.NaN;
            }
            if (_isResizing)
            {
                // After a resize, the width is taken from ResizeShowRect's measured width less 4
                // and saved as LabelWidth, which UpdateLabelLocation applies when it is at least
                // 50.
                TextContainer.MaxWidth = ResizeShowRect.ActualWidth - 4;
                _line.LabelWidth = (long)TextContainer.MaxWidth;
            }
            ResizeShowRect.Visibility = Visibility.Collapsed;
            _isResizing = false;
            _mightResize = false;
            ResizeRectangle.ReleaseMouseCapture();
            _mouseDownTimeStamp = Environment.TickCount;
            e.Handled = true;
        }

        double _originalSize;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Asks for confirmation first; YesClickedForInsert then inserts a new blank activity into
        /// this line.
        /// </summary>
        private void InsertButtonGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_InsertActivity, true).YesClicked += new EventHandler(YesClickedForInsert);
            e.Handled = true;
        }

        /// <summary>
        /// The duration is 0 when instantly is set, HighlighFadeout when fading to transparent, and
        /// HighlightRemoveTimeDelay otherwise; the storyboard is restarted, and
        /// OpacityFadeAnimation_Completed keeps the target as a local value when it ends.
        /// </summary>
        internal void StartOpacityFade(double opacity, bool instantly, bool isFadeToTransparent)
        {
            OpacityFadeTarget.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(instantly ? 0 : (isFadeToTransparent ? MainApplicationControl.HighlighFadeout : MainApplicationControl.HighlightRemoveTimeDelay)));
            _opacityTarget = opacity;
            OpacityFadeTarget.Value = opacity;
            OpacityFadeAnim.Stop();
            OpacityFadeAnim.Begin();
        }
    }
}
