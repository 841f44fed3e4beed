/*
 * Draws one connector of a process diagram from a Line model. OnApplyTemplate reads the template
 * parts, picks colors from Line.Status, parses Line.Coordinates into points and adds an outer and
 * an inner Path to LineContainer. All geometry is drawn in local coordinates relative to
 * _startPoint, a top-left corner derived from the points. The control is then placed on the parent
 * Canvas at _startPoint and sized to cover both the path and the label. DrawLine stores the
 * direction of the last segment in ArrowRotation, and UpdateArrow reads it to rotate and place the
 * arrow head. Later Status changes only recolor the existing paths.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SourceCode.Viewflow.Controls
{
    public class VFLine : ViewFlowBase
    {
        Path _pathInner;
        Path _pathOuter;
        Path _pathArea;
        
        Grid _textContainerPart;

        Canvas _layoutRootPart;
        FrameworkElement _arrowNormal;
        GradientStop _arrowGradientStop1;
        GradientStop _arrowGradientStop2;
        GradientStop _arrowGradientStop3;

        TextBlock _lineText;
        Canvas _lineContainer;

        /// <summary>
        /// Top-left corner of the line in parent coordinates. DrawLine computes it, and every
        /// point, arrow and label position subtracts it to get local coordinates.
        /// </summary>
        Point _startPoint;
        Point _endPoint;

        /// <summary>
        /// Size the control takes on. It starts as the path geometry bounds from DrawLine, and
        /// UpdateLabelLocation grows it to fit the label.
        /// </summary>
        double _containerHeight;
        double _containerWidth;

        private const string PROCESSVIEW = "ProcessView";
        private const string PROCESSDESIGNER = "ProcessDesigner";

        #region Properties
        
        TextBlock LineText
        {
            get
            {
                return _lineText;
            }
            set
            {
                _lineText = value;
            }
        }
        Canvas LineContainer
        {
            get
            {
                return _lineContainer;
            }
            set
            {
                _lineContainer = value;
            }
        }
        Grid TextContainerPart
        {
            get
            {
                return _textContainerPart;
            }
            set
            {
                _textContainerPart = value;
            }
        }
        Canvas LayoutRootPart
        {
            get
            {
                return _layoutRootPart;
            }
            set
            {
                _layoutRootPart = value;
            }
        }
        FrameworkElement ArrowNormal
        {
            get
            {
                return _arrowNormal;
            }
            set
            {
                _arrowNormal = value;
            }
        }

        GradientStop ArrowGradientStop1
        {
            get
            {
                return _arrowGradientStop1;
            }
            set
            {
                _arrowGradientStop1 = value;
            }
        }
        GradientStop ArrowGradientStop2
        {
            get
            {
                return _arrowGradientStop2;
            }
            set
            {
                _arrowGradientStop2 = value;
            }
        }
        GradientStop ArrowGradientStop3
        {
            get
            {
                return _arrowGradientStop3;
            }
            set
            {
                _arrowGradientStop3 = value;
            }
        }

        #endregion

        #region Dependence Properties

        /// <summary>
        /// Registered without a change callback, so assigning a new Line after the template is
        /// applied does not redraw anything; drawing happens only in OnApplyTemplate.
        /// </summary>
        public static readonly DependencyProperty LineProperty =
            DependencyProperty.Register("Line", typeof(Line), typeof(VFLine), null);

        /// <summary>
        /// Every change runs StatusChanged, which recolors the paths that are already drawn.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
        DependencyProperty.Register("Status", typeof(int), typeof(VFLine), new PropertyMetadata(new PropertyChangedCallback(StatusChanged)));

        /// <summary>
        /// Holds "Top", "Bottom", "Left" or "Right" once DrawLine has run. UpdateArrow maps these
        /// to rotation angles.
        /// </summary>
        public static readonly DependencyProperty ArrowRotationProperty =
        DependencyProperty.Register("ArrowRotation", typeof(string), typeof(VFLine), null);


        public static readonly DependencyProperty InnerColorProperty =
        DependencyProperty.Register("InnerColor", typeof(Color), typeof(VFLine), null);

        public static readonly DependencyProperty OuterColorProperty =
        DependencyProperty.Register("OuterColor", typeof(Color), typeof(VFLine), null);

        public static readonly DependencyProperty ArrowColorProperty =
        DependencyProperty.Register("ArrowColor", typeof(Color), typeof(VFLine), null);

        public static readonly DependencyProperty ProcessTypeProperty =
        DependencyProperty.Register("ProcessType", typeof(string), typeof(VFLine), null);

        /// <summary>
        /// Color sets picked by GetLineColor. Status 0 and any unknown status use the Normal set, 1
        /// uses the True set, 2 the False set and 3 the Error set.
        /// </summary>
        Color _innerNormal = Color.FromArgb(255, 222, 223, 215);
        Color _outerNormal = Color.FromArgb(255, 214, 216, 207);
        Color _arrowNormalColor = Color.FromArgb(255, 184, 185, 179);

        Color _innerTrue = Color.FromArgb(255, 153, 222, 43);
        Color _outerTrue = Color.FromArgb(255, 139, 202, 37);
        Color _arrowTrue = Color.FromArgb(255, 84, 123, 16);

        Color _innerFalse = Color.FromArgb(255, 255, 0, 20);
        Color _outerFalse = Color.FromArgb(255, 232, 0, 18);
        Color _arrowFalse = Color.FromArgb(255, 144, 0, 12);

        Color _innerError = Color.FromArgb(255, 255, 28, 28);
        Color _outerError = Color.FromArgb(255, 196, 14, 32);
        Color _arrowError = Color.FromArgb(255, 144, 0, 12);

        

        public string ArrowRotation
        {
            get
            {
                return (string)GetValue(ArrowRotationProperty);
            }
            set
            {
                SetValue(ArrowRotationProperty, value);
            }
        }

        public Color InnerColor
        {
            get
            {
                return (Color)GetValue(InnerColorProperty);
            }
            set
            {
                SetValue(InnerColorProperty, value);
            }
        }
        public Color OuterColor
        {
            get
            {
                return (Color)GetValue(OuterColorProperty);
            }
            set
            {
                SetValue(OuterColorProperty, value);
            }
        }
        public Color ArrowColor
        {
            get
            {
                return (Color)GetValue(ArrowColorProperty);
            }
            set
            {
                SetValue(ArrowColorProperty, value);
            }
        }
        public string ProcessType
        {
            get
            {
                return (string)GetValue(ProcessTypeProperty);
            }
            set
            {
                SetValue(ProcessTypeProperty, value);
            }
        }
        public Line Line
        {
            get
            {
                return (Line)GetValue(LineProperty);
            }
            set
            {
                SetValue(LineProperty, value);
            }
        }

        public int Status
        {
            get
            {
                return (int)GetValue(StatusProperty);
            }
            set { SetValue(StatusProperty, value); }
        }

        #endregion

        public VFLine()
        {
            this.DefaultStyleKey = typeof(VFLine);
        }

        /// <summary>
        /// Needs Parent and Line to be set and the template to supply LineContainer, DisplayName
        /// and TextContainer, because each is dereferenced below without a null check.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();

                // Provisional width taken from the parent's ActualWidth. It is replaced at the end
                // by _containerWidth once the line and label are measured.
                this.Width = Convert.ToDouble(this.Parent.GetValue(VFLine.ActualWidthProperty));

                LineContainer = GetTemplateChild("LineContainer") as Canvas;
                LineText = GetTemplateChild("DisplayName") as TextBlock;
                TextContainerPart = GetTemplateChild("TextContainer") as Grid;
                ArrowNormal = GetTemplateChild("ArrowNormal") as FrameworkElement;
                
                ArrowGradientStop1 = GetTemplateChild("stop1") as GradientStop;
                ArrowGradientStop2 = GetTemplateChild("stop2") as GradientStop;
                ArrowGradientStop3 = GetTemplateChild("stop3") as GradientStop;
                LayoutRootPart = GetTemplateChild("LayoutRoot") as Canvas;

                LineText.Text = this.Line.DisplayName;

                // Colors come from Line.Status, not from the Status property. They must be set
                // here, before SetArrowColor and DrawLine read them.
                this.GetLineColor(true);
                               
                this.SetArrowColor();
                
                // Only an exact empty string hides the label box; a null DisplayName leaves it
                // visible.
                if (this.Line.DisplayName == "")
                {
                    TextContainerPart.Visibility = Visibility.Collapsed;
                }

                List<Point> points = new List<Point>();
                points = this.GetPoints(this.Line.Coordinates);

                // Outer path first, then inner. UpdateLineColor expects them at LineContainer
                // child indexes 1 and 2, and the thin inner stroke is drawn on top of the wider
                // outer one.
                this.DrawLine(_pathOuter, points, 3, OuterColor);
                this.DrawLine(_pathInner, points, 1, InnerColor);

                // Both steps depend on the _startPoint and ArrowRotation set by DrawLine. The
                // label step may also enlarge the container size applied below.
                this.UpdateArrow(ArrowNormal, ArrowRotation);
                this.UpdateLabelLocation();
                
                // Places the control at the line's top-left corner on the parent Canvas, so the
                // local path coordinates line up with the parent's.
                SetValue(Canvas.LeftProperty, _startPoint.X);
                SetValue(Canvas.TopProperty, _startPoint.Y);
                SetValue(VFLine.WidthProperty, _containerWidth);
                SetValue(VFLine.HeightProperty, _containerHeight);            
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Assumes stop2 and stop3 exist whenever stop1 does. The middle stop takes the inner line
        /// color and the two outer stops take the arrow color.
        /// </summary>
        private void SetArrowColor()
        {
            if (ArrowGradientStop1 != null)
            {
                ArrowGradientStop1.Color = ArrowColor;
                ArrowGradientStop2.Color = InnerColor;
                ArrowGradientStop3.Color = ArrowColor;
            }
        }

        /// <summary>
        /// Maps Line.Status onto the three color dependency properties. Any value outside 0 to 3
        /// falls back to the normal set.
        /// </summary>
        private void GetLineColor(bool p)
        {
            switch (this.Line.Status)
            {
                case 0:
                    InnerColor = _innerNormal;
                    OuterColor = _outerNormal;
                    ArrowColor = _arrowNormalColor;
                    break;

                case 1:
                    InnerColor = _innerTrue;
                    OuterColor = _outerTrue;
                    ArrowColor = _arrowTrue;
                    break;

                case 2:
                    InnerColor = _innerFalse;
                    OuterColor = _outerFalse;
                    ArrowColor = _arrowFalse;
                    break;

                case 3:
                    InnerColor = _innerError;
                    OuterColor = _outerError;
                    ArrowColor = _arrowError;
                    break;

                default:
                    InnerColor = _innerNormal;
                    OuterColor = _outerNormal;
                    ArrowColor = _arrowNormalColor;
                    break;
            }
        }

        /// <summary>
        /// Only drops the references to the template parts; the drawn paths stay in LineContainer.
        /// The finalizer call, with disposing false, clears nothing here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.LineContainer = null;
                this.TextContainerPart = null;
                this.ArrowNormal = null;
                this.ArrowGradientStop1 = null;
                this.ArrowGradientStop2 = null;
                this.ArrowGradientStop3 = null;
                this.LayoutRootPart = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Parses "x1,y1,x2,y2,..." into points; for example, "10,20,10,80" gives (10,20) and
        /// (10,80). An odd element count throws on the missing Y, and a non-number throws
        /// FormatException from double.Parse, which reads with the current culture.
        /// </summary>
        private List<Point> GetPoints(string strComma)
        {
            // Split the array elements out of the comma delimited string
            string[] xypoints = strComma.Split(',');
            List<Point> thePoints = new List<Point>();
            Point p = new Point();
            
            // Build the points by reading the comma delimited elements pair by pair
            for (int i = 0; i < xypoints.Length; i += 2)
            {
                p.X = double.Parse(xypoints[i]);
                p.Y = double.Parse(xypoints[i + 1]);
                
                // Point is a struct, so each Add stores a copy of p's current values.
                thePoints.Add(p);
            }
            
            return thePoints;
        }

        /// <summary>
        /// Builds a new Path, adds it to LineContainer, and as side effects sets ArrowRotation,
        /// _startPoint and the container size. It is called once per stroke, so these values are
        /// recomputed from the same points each time. It needs at least two points, or
        /// ElementAt(Count - 2) throws.
        /// </summary>
        private void DrawLine(Path path, List<Point> points, int lineThickness, Color lineColor)
        {
            Point leftUpPoint = new Point();

            path = new Path();
            PathGeometry myPathGeometry = new PathGeometry();
            PathFigure myPath = new PathFigure();
            // Direction comes from the last segment only. With equal X, a Y that falls toward the
            // end means "Top", because screen Y grows downward: (100,50) to (100,20) gives "Top".
            // Equal X with equal Y falls into "Bottom".
            if (points.ElementAt(points.Count - 2).X == points.Last().X)
            {
                if (points.ElementAt(points.Count - 2).Y > points.Last().Y)
                {
                    this.ArrowRotation = "Top";
                }
                else
                {
                    this.ArrowRotation = "Bottom";
                }
            }
            else if (points.ElementAt(points.Count - 2).X < points.Last().X)
            {
                this.ArrowRotation = "Right";
            }
            else
            {
                this.ArrowRotation = "Left";
            }

            // Becomes the minimum X and Y over the points, with each point after the first shifted
            // by 0.5 before it is compared. For (100,50),(100,20) this gives (100,20.5): 100.5 is
            // not below 100, but 20.5 is below 50.
            _startPoint = points.First();
            for (int i = 1; i < points.Count; i++)
            {
                leftUpPoint = new Point();
                leftUpPoint.X = points.ElementAt(i).X + 0.5;
                leftUpPoint.Y = points.ElementAt(i).Y + 0.5;

                if (leftUpPoint.X < _startPoint.X)
                {
                    _startPoint.X = leftUpPoint.X;
                }

                if (leftUpPoint.Y < _startPoint.Y)
                {
                    _startPoint.Y = leftUpPoint.Y;
                }
            }

            // Converts the first point to local coordinates; in the example, (100,50) becomes
            // (0.5,30).
            leftUpPoint = points.First();
            // In the ClientSide branch the Y terms cancel to StartActivityPoint.Y + 70 -
            // _startPoint.Y + 0.5. The start is therefore pinned 70 below the start activity's
            // point, whatever the first coordinate says.
            if (ArrowRotation == "Top" && this.Line.StartActivityType == "ClientSide")
            {
                leftUpPoint.X = leftUpPoint.X - _startPoint.X + 0.5;
                leftUpPoint.Y = leftUpPoint.Y - _startPoint.Y + 0.5 - (leftUpPoint.Y - (this.Line.StartActivityPoint.Y + 70));
            }
            else
            {
                leftUpPoint.X = leftUpPoint.X - _startPoint.X + 0.5;
                leftUpPoint.Y = leftUpPoint.Y - _startPoint.Y + 0.5;
            }

            myPath.StartPoint = leftUpPoint;
            myPath.Segments = new PathSegmentCollection();
            myPathGeometry.Figures = new PathFigureCollection();
            // Adds one LineSegment per remaining point, each shifted into local coordinates; in
            // the example, (100,20) becomes (0.5,0).
            for (int i = 1; i < points.Count; i++)
            {
                leftUpPoint = new Point();

                if (i == points.Count - 1)
                {
                    if (ArrowRotation == "Top" && this.Line.EndActivityType == "ClientSide")
                    {
                        leftUpPoint.X = points.ElementAt(i).X - _startPoint.X + 0.5;
                        // For an upward line into a ClientSide activity, the end is pinned at
                        // EndActivityPoint.Y + 74. UpdateArrow pins the arrow the same way using 75.
                        leftUpPoint.Y = this.Line.EndActivityPoint.Y + 74 - _startPoint.Y + 0.5;
                    }
                    else
                    {
                        leftUpPoint.X = points.ElementAt(i).X - _startPoint.X + 0.5;
                        leftUpPoint.Y = points.ElementAt(i).Y - _startPoint.Y + 0.5;
                    }
                    
                }
                else
                {
                    leftUpPoint.X = points.ElementAt(i).X - _startPoint.X + 0.5;
                    leftUpPoint.Y = points.ElementAt(i).Y - _startPoint.Y + 0.5;
                }

                LineSegment l1 = new LineSegment();
                l1.Point = leftUpPoint;
                myPath.Segments.Add(l1);
            }

            myPathGeometry.Figures.Add(myPath);
            path.Data = myPathGeometry;
                        
            // Set Path.Stroke and Path.StrokeThickness properties
            SolidColorBrush lineBrush = new SolidColorBrush();
            lineBrush.Color = lineColor;
            path.Stroke = lineBrush;
            path.StrokeThickness = lineThickness;
            // The container size is the geometry's bounds, 0 wide by 30 high for the vertical
            // example. UpdateLabelLocation may enlarge it.
            _containerHeight = path.Data.Bounds.Height;
            _containerWidth = path.Data.Bounds.Width;
            LineContainer.Children.Add(path);
        }

        /// <summary>
        /// Rotates the arrow to the direction (Right 0, Bottom 90, Left 180, Top 270 degrees) and
        /// places it at Line.EndX/EndY in local coordinates, with small per-direction pixel nudges.
        /// Any other direction string leaves the arrow unrotated and unmoved.
        /// </summary>
        private void UpdateArrow(FrameworkElement arrow, string arrowRotation)
        {
            System.Windows.Media.RotateTransform rotateTransform1 = new System.Windows.Media.RotateTransform();
            switch (arrowRotation)
            {
                case "Bottom":
                    rotateTransform1.Angle = 90;
                    arrow.SetValue(Canvas.LeftProperty, Convert.ToDouble(this.Line.EndX - _startPoint.X + 5));
                    arrow.SetValue(Canvas.TopProperty, Convert.ToDouble(this.Line.EndY - _startPoint.Y));
                    break;

                case "Left":
                    rotateTransform1.Angle = 180;
                    arrow.SetValue(Canvas.LeftProperty, Convert.ToDouble(this.Line.EndX - _startPoint.X + 1));
                    arrow.SetValue(Canvas.TopProperty, Convert.ToDouble(this.Line.EndY - _startPoint.Y + 5));
                    break;

                case "Right":
                    rotateTransform1.Angle = 0;
                    arrow.SetValue(Canvas.LeftProperty, Convert.ToDouble(this.Line.EndX - _startPoint.X));
                    arrow.SetValue(Canvas.TopProperty, Convert.ToDouble(this.Line.EndY - _startPoint.Y - 4));
                    break;

                case "Top":
                    rotateTransform1.Angle = 270;
                    // Mirrors the ClientSide end pinning in DrawLine, placing the arrow from the
                    // end activity's point instead of EndY.
                    if (this.Line.EndActivityType == "ClientSide")
                    {
                        arrow.SetValue(Canvas.LeftProperty, Convert.ToDouble(this.Line.EndX - _startPoint.X - 4));
                        arrow.SetValue(Canvas.TopProperty, Convert.ToDouble(this.Line.EndActivityPoint.Y + 75 - _startPoint.Y));
                    }
                    else
                    {
                        arrow.SetValue(Canvas.LeftProperty, Convert.ToDouble(this.Line.EndX - _startPoint.X - 4));
                        arrow.SetValue(Canvas.TopProperty, Convert.ToDouble(this.Line.EndY - _startPoint.Y + 1));
                    }
                    break;
                
                default:
                    break;
            }
            arrow.RenderTransform = rotateTransform1;
        }

        /// <summary>
        /// Sizes the label box and places it at Line.LableX/LableY in local coordinates, then grows
        /// the container so the label fits inside it.
        /// </summary>
        private void UpdateLabelLocation()
        {
            // Wrapping is limited in two cases: the line is nearly level (Y within 10, X more than
            // 30 apart), or the end lies more than 10 below and 30 right of _startPoint. Both
            // cases need an X span over 30, so MaxWidth is above 10; start X 100 with EndX 300
            // gives 180.
            if ((Math.Abs(_startPoint.Y - this.Line.EndY) < 10 && Math.Abs(_startPoint.X - this.Line.EndX) > 30) || (_startPoint.Y + 10 < this.Line.EndY) && ((_startPoint.X + 30 < this.Line.EndX)))
            {
                TextContainerPart.MaxWidth = Math.Abs(_startPoint.X - this.Line.EndX) - 20;
                TextContainerPart.Height = double.NaN;
            }
            else
            {
                TextContainerPart.MaxWidth = double.MaxValue;
                TextContainerPart.Height = double.NaN;
            }
            
            // Measuring with unbounded space makes DesiredSize the label's natural size within
            // MaxWidth, before any layout pass has run.
            TextContainerPart.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size textSize = TextContainerPart.DesiredSize;

            TextContainerPart.SetValue(Canvas.LeftProperty, Convert.ToDouble(this.Line.LableX - _startPoint.X));
            TextContainerPart.SetValue(Canvas.TopProperty, Convert.ToDouble(this.Line.LableY - _startPoint.Y));

            // For example, a label at local Left 40 that is 100 wide, in a container 30 wide,
            // raises the container width to 140.
            if ((double)TextContainerPart.GetValue(Canvas.LeftProperty) + textSize.Width > _containerWidth)
            {
                _containerWidth = (double)TextContainerPart.GetValue(Canvas.LeftProperty) + textSize.Width;
            }

            if ((double)TextContainerPart.GetValue(Canvas.TopProperty) + textSize.Height > _containerHeight)
            {
                _containerHeight = (double)TextContainerPart.GetValue(Canvas.TopProperty) + textSize.Height;
            }
        }

        /// <summary>
        /// Runs on each Status change, but GetLineColor reads Line.Status rather than the new
        /// Status value. Line must therefore be set and already hold the state to show.
        /// </summary>
        private static void StatusChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            VFLine line = dobj as VFLine;

            if (line != null)
            {
                line.GetLineColor(true);
                line.UpdateLineColor(true);
            }
        }
        /// <summary>
        /// Gives both path strokes new brushes. Before the template is applied, LineContainer and
        /// the stops are null, so only the color properties change.
        /// </summary>
        private void UpdateLineColor(bool p)
        {
             this.SetArrowColor();

             var brushInner = new SolidColorBrush();
             var brushOuter = new SolidColorBrush();
             brushInner.Color = InnerColor;
             brushOuter.Color = OuterColor;

             if (LineContainer != null)
             {
                 // Index 1 is the outer path and index 2 the inner, following the order in which
                 // the DrawLine calls in OnApplyTemplate appended them.
                 LineContainer.Children.ElementAt(2).SetValue(Shape.StrokeProperty, brushInner);
                 LineContainer.Children.ElementAt(1).SetValue(Shape.StrokeProperty, brushOuter);
             }
         }
    }
}
