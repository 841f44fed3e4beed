/*
 * Draws one routed connector between two activities as three stacked strokes of the same polyline,
 * plus an arrowhead and a text label, and then places and sizes itself on its parent Canvas. When
 * the template is applied, Status picks the color set, three Path objects are added and RedrawLine
 * runs. RedrawLine takes its vertices from the Points list if it has any, otherwise from the
 * Coordinates string. DrawLine turns them into geometry relative to a shared top-left corner,
 * startPoint, which UpdateArrow, UpdateLabelLocation and the final Canvas placement all read, so
 * DrawLine must run first. Later Status changes recolor the strokes, and Coordinates changes
 * redraw once the control has loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Browser;
using System.Windows.Controls.Primitives;

namespace SourceCode.Viewflow.Controls.MelneLin
{
    /// <summary>
    /// A connector control whose look comes from the default style keyed on this type. Its drawn
    /// parts are created in code and inserted beneath the template's own children.
    /// </summary>
    public class StudioLine : ViewFlowBase
    {
        private const string PROCESSVIEW = "ProcessView";
        private const string PROCESSDESIGNER = "ProcessDesigner";
        /// <summary>
        /// The 1px top stroke, drawn in InnerColor. UpdateLineColor finds it by position in
        /// LineContainer (index 2), not through this field.
        /// </summary>
        private System.Windows.Shapes.Path _pathInner;
        /// <summary>
        /// The 3px middle stroke, drawn in OuterColor, at index 1 in LineContainer.
        /// </summary>
        private System.Windows.Shapes.Path _pathOuter;
        /// <summary>
        /// The 5px white bottom stroke, at index 0 in LineContainer. It is drawn first, under the
        /// other two.
        /// </summary>
        private System.Windows.Shapes.Path _pathArea;
        private Grid _textContainerPart;
        private Canvas _layoutRootPart;
        private FrameworkElement _arrowNormal;
        /// <summary>
        /// The three arrow gradient stops take ArrowColor, InnerColor, ArrowColor in that order, so
        /// the arrow's middle band matches the inner stroke.
        /// </summary>
        private GradientStop _arrowGradientStop1;
        private GradientStop _arrowGradientStop2;
        private GradientStop _arrowGradientStop3;
        private TextBlock lineText;

        private TextBlock LineText
        {
            get { return lineText; }
            set { lineText = value; }
        }
        private Canvas lineContainer;
        private Canvas LineContainer
        {
            get { return lineContainer; }
            set { lineContainer = value; }
        }
        private Grid TextContainerPart
        {
            get { return _textContainerPart; }
            set { _textContainerPart = value; }
        }
        private Canvas LayoutRootPart
        {
            get { return _layoutRootPart; }
            set { _layoutRootPart = value; }
        }
        private FrameworkElement ArrowNormal
        {
            get { return _arrowNormal; }
            set { _arrowNormal = value; }
        }
        private GradientStop ArrowGradientStop1
        {
            get { return _arrowGradientStop1; }
            set { _arrowGradientStop1 = value; }
        }
        private GradientStop ArrowGradientStop2
        {
            get { return _arrowGradientStop2; }
            set { _arrowGradientStop2 = value; }
        }
        private GradientStop ArrowGradientStop3
        {
            get { return _arrowGradientStop3; }
            set { _arrowGradientStop3 = value; }
        }
        /// <summary>
        /// The top-left corner of the drawn polyline in the parent's coordinates. DrawLine writes
        /// it; arrow, label and Canvas placement read it. All local positions inside the control
        /// are offsets from this point.
        /// </summary>
        Point startPoint;
        Point endPoint;
        /// <summary>
        /// The control's size. The last DrawLine call sets it from the geometry bounds, and
        /// UpdateLabelLocation may then enlarge it to fit the label.
        /// </summary>
        double _containerHeight;
        double _containerWidth;

        /// <summary>
        /// Color sets (inner stroke, outer stroke, arrow) for each line status; GetLineColor copies
        /// one set into the Color dependency properties.
        /// </summary>
        Color _innerNormal = Color.FromArgb(255, 188, 204, 189);
        Color _outerNormal = Color.FromArgb(255, 30, 83, 39);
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

        /// <summary>
        /// Becomes true once the Loaded event fires and never resets. CoordinatesChanged checks it
        /// so that it does not redraw before the template parts exist.
        /// </summary>
        private bool _isLoaded;

        private List<Point> _points;
        /// <summary>
        /// The live vertex list, in the parent's coordinates. When it has any entries, RedrawLine
        /// uses it and ignores Coordinates and the extra offsets. CalculatePoints appends to it.
        /// </summary>
        public List<Point> Points
        {
            get { return _points; }
        }

        public StudioLine()
        {
            // Required to initialize variables
            this.DefaultStyleKey = typeof(StudioLine);
            _points = new List<Point>();
            // The handler removes itself on the first Loaded event. Delegates for the same target
            // and method compare equal, so the new delegate in the removal matches the one added
            // here.
            this.Loaded += new RoutedEventHandler(StudioLine_Loaded);
        }
        void StudioLine_Loaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = true;
            this.Loaded -= new RoutedEventHandler(StudioLine_Loaded);
        }

        #region Properties
        public string StartOrientation
        {
            get { return (string)GetValue(StartOrientationProperty); }
            set { SetValue(StartOrientationProperty, value); }
        }
        public static readonly DependencyProperty StartOrientationProperty =
                DependencyProperty.Register("StartOrientation", typeof(string), typeof(StudioLine), null);



        public string EndOrientation
        {
            get { return (string)GetValue(EndOrientationProperty); }
            set { SetValue(EndOrientationProperty, value); }
        }
        public static readonly DependencyProperty EndOrientationProperty =
                DependencyProperty.Register("EndOrientation", typeof(string), typeof(StudioLine), null);



        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }
        public static readonly DependencyProperty DisplayNameProperty =
                DependencyProperty.Register("DisplayName", typeof(string), typeof(StudioLine), null);


        public string LineName
        {
            get { return (string)GetValue(LineNameProperty); }
            set { SetValue(LineNameProperty, value); }
        }
        public static readonly DependencyProperty LineNameProperty =
                DependencyProperty.Register("LineName", typeof(string), typeof(StudioLine), null);


        public int ID
        {
            get { return (int)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }
        public static readonly DependencyProperty IDProperty =
                DependencyProperty.Register("ID", typeof(int), typeof(StudioLine), null);


        public int InstanceID
        {
            get { return (int)GetValue(InstanceIDProperty); }
            set { SetValue(InstanceIDProperty, value); }
        }
        public static readonly DependencyProperty InstanceIDProperty =
                DependencyProperty.Register("InstanceID", typeof(int), typeof(StudioLine), null);


        public double StartX
        {
            get { return (double)GetValue(StartXProperty); }
            set { SetValue(StartXProperty, value); }
        }
        public static readonly DependencyProperty StartXProperty =
                DependencyProperty.Register("StartX", typeof(double), typeof(StudioLine), null);


        public double EndX
        {
            get { return (double)GetValue(EndXProperty); }
            set { SetValue(EndXProperty, value); }
        }
        public static readonly DependencyProperty EndXProperty =
                DependencyProperty.Register("EndX", typeof(double), typeof(StudioLine), null);


        public double StartY
        {
            get { return (double)GetValue(StartYProperty); }
            set { SetValue(StartYProperty, value); }
        }
        public static readonly DependencyProperty StartYProperty =
                DependencyProperty.Register("StartY", typeof(double), typeof(StudioLine), null);


        public double EndY
        {
            get { return (double)GetValue(EndYProperty); }
            set { SetValue(EndYProperty, value); }
        }
        public static readonly DependencyProperty EndYProperty =
                DependencyProperty.Register("EndY", typeof(double), typeof(StudioLine), null);


        public double LableX
        {
            get { return (double)GetValue(LableXProperty); }
            set { SetValue(LableXProperty, value); }
        }
        public static readonly DependencyProperty LableXProperty =
                DependencyProperty.Register("LableX", typeof(double), typeof(StudioLine), null);


        public double LableY
        {
            get { return (double)GetValue(LableYProperty); }
            set { SetValue(LableYProperty, value); }
        }
        public static readonly DependencyProperty LableYProperty =
                DependencyProperty.Register("LableY", typeof(double), typeof(StudioLine), null);


        public bool LabelMoved
        {
            get { return (bool)GetValue(LabelMovedProperty); }
            set { SetValue(LabelMovedProperty, value); }
        }
        public static readonly DependencyProperty LabelMovedProperty =
                DependencyProperty.Register("LabelMoved", typeof(bool), typeof(StudioLine), null);


        public string Coordinates
        {
            get { return (string)GetValue(CoordinatesProperty); }
            set { SetValue(CoordinatesProperty, value); }
        }
        public static readonly DependencyProperty CoordinatesProperty =
                DependencyProperty.Register("Coordinates", typeof(string), typeof(StudioLine), new PropertyMetadata(CoordinatesChanged));


        public string ArrowRotation
        {
            get { return (string)GetValue(ArrowRotationProperty); }
            set { SetValue(ArrowRotationProperty, value); }
        }
        /// <summary>
        /// One of "Bottom", "Left", "Right" or "Top". It sets the arrowhead's angle and offset.
        /// With "Top" and a ClientSide activity, DrawLine also moves the line's first or last Y.
        /// </summary>
        public static readonly DependencyProperty ArrowRotationProperty =
                DependencyProperty.Register("ArrowRotation", typeof(string), typeof(StudioLine), null);



        public Color InnerColor
        {
            get { return (Color)GetValue(InnerColorProperty); }
            set { SetValue(InnerColorProperty, value); }
        }
        public static readonly DependencyProperty InnerColorProperty =
                DependencyProperty.Register("InnerColor", typeof(Color), typeof(StudioLine), null);




        public Color OuterColor
        {
            get { return (Color)GetValue(OuterColorProperty); }
            set { SetValue(OuterColorProperty, value); }
        }
        public static readonly DependencyProperty OuterColorProperty =
                DependencyProperty.Register("OuterColor", typeof(Color), typeof(StudioLine), null);


        public Color ArrowColor
        {
            get { return (Color)GetValue(ArrowColorProperty); }
            set { SetValue(ArrowColorProperty, value); }
        }
        public static readonly DependencyProperty ArrowColorProperty =
                DependencyProperty.Register("ArrowColor", typeof(Color), typeof(StudioLine), null);


        public string ProcessType
        {
            get { return (string)GetValue(ProcessTypeProperty); }
            set { SetValue(ProcessTypeProperty, value); }
        }
        public static readonly DependencyProperty ProcessTypeProperty =
                DependencyProperty.Register("ProcessType", typeof(string), typeof(StudioLine), null);


        public int Status
        {
            get { return (int)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }
        public static readonly DependencyProperty StatusProperty =
                DependencyProperty.Register("Status", typeof(Int32), typeof(StudioLine), new PropertyMetadata(StatusChanged));


        public string StartActivityType
        {
            get { return (string)GetValue(StartActivityTypeProperty); }
            set { SetValue(StartActivityTypeProperty, value); }
        }
        public static readonly DependencyProperty StartActivityTypeProperty =
                DependencyProperty.Register("StartActivityType", typeof(string), typeof(StudioLine), null);


        public string EndActivityType
        {
            get { return (string)GetValue(EndActivityTypeProperty); }
            set { SetValue(EndActivityTypeProperty, value); }
        }
        public static readonly DependencyProperty EndActivityTypeProperty =
                DependencyProperty.Register("EndActivityType", typeof(string), typeof(StudioLine), null);

        public string StartActivityID
        {
            get { return (string)GetValue(StartActivityIDProperty); }
            set { SetValue(StartActivityIDProperty, value); }
        }
        public static readonly DependencyProperty StartActivityIDProperty =
                DependencyProperty.Register("StartActivityID", typeof(string), typeof(StudioLine), null);


        public string EndActivityID
        {
            get { return (string)GetValue(EndActivityIDProperty); }
            set { SetValue(EndActivityIDProperty, value); }
        }
        public static readonly DependencyProperty EndActivityIDProperty =
                DependencyProperty.Register("EndActivityID", typeof(string), typeof(StudioLine), null);


        public Point StartActivityPoint
        {
            get { return (Point)GetValue(StartActivityPointProperty); }
            set { SetValue(StartActivityPointProperty, value); }
        }
        public static readonly DependencyProperty StartActivityPointProperty =
                DependencyProperty.Register("StartActivityPoint", typeof(Point), typeof(StudioLine), null);


        public Point EndActivityPoint
        {
            get { return (Point)GetValue(EndActivityPointProperty); }
            set { SetValue(EndActivityPointProperty, value); }
        }
        public static readonly DependencyProperty EndActivityPointProperty =
                DependencyProperty.Register("EndActivityPoint", typeof(Point), typeof(StudioLine), null);


        public Line Line
        {
            get { return (Line)GetValue(LineProperty); }
            set { SetValue(LineProperty, value); }
        }
        public static readonly DependencyProperty LineProperty =
                DependencyProperty.Register("Line", typeof(Line), typeof(StudioLine), null);
      
        #endregion
        #region Styling Methods
        /// <summary>
        /// Called when the control is loaded by the UI.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();
                
                // The control takes the full ActualWidth of its parent element. RedrawLine later
                // sets Canvas width and height properties separately.
                this.Width = (double)this.Parent.GetValue(FrameworkElement.ActualWidthProperty);

                LineContainer = GetTemplateChild("LineContainer") as Canvas;
                TextContainerPart = GetTemplateChild("TextContainer") as Grid;
                ArrowNormal = GetTemplateChild("ArrowNormal") as FrameworkElement;
                ArrowGradientStop1 = GetTemplateChild("stop1") as GradientStop;
                ArrowGradientStop2 = GetTemplateChild("stop2") as GradientStop;
                ArrowGradientStop3 = GetTemplateChild("stop3") as GradientStop;
                LayoutRootPart = GetTemplateChild("LayoutRoot") as Canvas;

                // The colors must be chosen before SetArrowColor copies them into the gradient
                // stops.
                GetLineColor();
                SetArrowColor();

                _pathInner = new System.Windows.Shapes.Path();
                _pathOuter = new System.Windows.Shapes.Path();
                _pathArea = new System.Windows.Shapes.Path();

                // Each insert goes to index 0, so the final order is area (0), outer (1), inner
                // (2), ahead of any template children. The white 5px stroke ends up underneath and
                // the 1px inner stroke on top. UpdateLineColor depends on these indexes.
                LineContainer.Children.Insert(0, _pathInner);
                LineContainer.Children.Insert(0, _pathOuter);
                LineContainer.Children.Insert(0, _pathArea);

                // The first draw uses no extra offsets, so the endpoints are exactly the stored
                // coordinates.
                RedrawLine(0, 0);
            }
            catch (Exception exx)
            { throw exx; }
        }

        internal void RedrawLine(double startExtraOffset, double endExtraOffset)
        {
            // Only an empty string collapses the label; a null DisplayName leaves it as it is. The
            // label is never made visible again here.
            if (DisplayName == "")
            {
                TextContainerPart.Visibility = Visibility.Collapsed;
            }

            // The vertex list takes priority. In this branch the start and end offset arguments
            // have no effect.
            if (Points != null && Points.Count > 0)
            {
                StartX = Points[0].X;
                StartY = Points[0].Y;
                EndX = Points[Points.Count - 1].X;
                EndY = Points[Points.Count - 1].Y;

                // The three DrawLine calls use the same points, so each recomputes the same
                // startPoint. The last call (the area path) sets the container size that
                // positioning uses.
                DrawLine(_pathOuter, Points, 3, OuterColor);
                DrawLine(_pathInner, Points, 1, InnerColor);
                DrawLine(_pathArea, Points, 5, Colors.White);

                UpdateArrow(ArrowNormal, ArrowRotation);

                UpdateLabelLocation();

                // The control moves itself to the polyline's top-left corner on the parent Canvas.
                // Everything inside was drawn relative to that corner.
                SetValue(Canvas.LeftProperty, (double)startPoint.X);
                SetValue(Canvas.TopProperty, (double)startPoint.Y);
                SetValue(Canvas.WidthProperty, (double)_containerWidth);
                SetValue(Canvas.HeightProperty, (double)_containerHeight);
                return;
            }


            List<Point> newPoints = new List<Point>();


            // With no Points, Coordinates must hold at least one complete pair, or the indexing
            // below fails.
            newPoints = GetPoints(Coordinates);
            // The offsets shift only the Y of the first and last vertices. For example,
            // "10,20,10,80" with startExtraOffset 5 and endExtraOffset -3 gives (10,25) and
            // (10,77).
            newPoints[0] = new Point(newPoints[0].X, newPoints[0].Y + startExtraOffset);
            newPoints[newPoints.Count - 1] = new Point(newPoints[newPoints.Count - 1].X, newPoints[newPoints.Count - 1].Y + endExtraOffset);

            // The adjusted endpoints are published through StartX/StartY/EndX/EndY, and
            // UpdateArrow uses EndX/EndY to place the arrowhead.
            StartX = newPoints[0].X;
            StartY = newPoints[0].Y;
            EndX = newPoints[newPoints.Count - 1].X;
            EndY = newPoints[newPoints.Count - 1].Y;

            DrawLine(_pathOuter, newPoints, 3, OuterColor);
            DrawLine(_pathInner, newPoints, 1, InnerColor);
            DrawLine(_pathArea, newPoints, 5, Colors.White);


            UpdateArrow(ArrowNormal, ArrowRotation);

            UpdateLabelLocation();

            SetValue(Canvas.LeftProperty, (double)startPoint.X);
            SetValue(Canvas.TopProperty, (double)startPoint.Y);
            SetValue(Canvas.WidthProperty, (double)_containerWidth);
            SetValue(Canvas.HeightProperty, (double)_containerHeight);
        }
        private void SetArrowColor()
        {
            // Only the first stop is checked. Before the template is applied all three are null,
            // and the arrow keeps its template colors.
            if (ArrowGradientStop1 != null)
            {
                ArrowGradientStop1.Color = this.ArrowColor;
                ArrowGradientStop2.Color = this.InnerColor;
                ArrowGradientStop3.Color = this.ArrowColor;
            }
        }
        private void GetLineColor()
        {
            // Status is compared with the eActivityLineStatus values Normal, True, False and
            // Error. Any other number gets the normal colors. Calling this overwrites any colors
            // set on the control directly.
            switch (Status)
            {
                case (int)eActivityLineStatus.Normal:
                    this.InnerColor = _innerNormal;
                    this.OuterColor = _outerNormal;
                    this.ArrowColor = _arrowNormalColor;
                    break;
                case (int)eActivityLineStatus.True:
                    this.InnerColor = _innerTrue;
                    this.OuterColor = _outerTrue;
                    this.ArrowColor = _arrowTrue;
                    break;
                case (int)eActivityLineStatus.False:
                    this.InnerColor = _innerFalse;
                    this.OuterColor = _outerFalse;
                    this.ArrowColor = _arrowFalse;
                    break;
                case (int)eActivityLineStatus.Error:
                    this.InnerColor = _innerError;
                    this.OuterColor = _outerError;
                    this.ArrowColor = _arrowError;
                    break;
                default: // Normal
                    this.InnerColor = _innerNormal;
                    this.OuterColor = _outerNormal;
                    this.ArrowColor = _arrowNormalColor;
                    break;
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Only the template-part references are released here. The three Path fields and the
            // lists keep their values.
            if (disposing)
            {
                LineContainer = null;
                TextContainerPart = null;
                ArrowNormal = null;
                ArrowGradientStop1 = null;
                ArrowGradientStop2 = null;
                ArrowGradientStop3 = null;
                LayoutRootPart = null;
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Reads the string as alternating x and y values: "0,0,50,0,50,40" gives three points. An
        /// odd count of values makes the last i + 1 index go past the array. A value that is not a
        /// number throws from Double.Parse.
        /// </summary>
        private List<Point> GetPoints(string strComma)
        {
            string[] sPoints = strComma.Split(',');

            List<Point> p = new List<Point>();
            // Point is a struct, so reusing one variable still adds an independent copy each time.
            Point point = new Point();

            for (int i = 0; i < sPoints.Length; i = i + 2)
            {
                point.X = Double.Parse(sPoints[i]);
                point.Y = Double.Parse(sPoints[i + 1]);
                p.Add(point);
            }

            return p;
        }
        private void DrawLine(System.Windows.Shapes.Path path, List<Point> points, int lineThickness, Color lineColor)
        {
            Point newPoint = new Point();

            PathGeometry pathGeometry = new PathGeometry();
            PathFigure pathFigure = new PathFigure();
            // startPoint begins at the first vertex and is lowered to any smaller X or Y among the
            // other vertices. Those vertices are compared with 0.5 added, and the first is
            // compared as is.
            startPoint = points.First();

            for (int i = 1; i < points.Count; i++)
            {
                newPoint = new Point();
                newPoint.X = (double)points.ElementAt(i).X + 0.5;
                newPoint.Y = (double)points.ElementAt(i).Y + 0.5;
                if (newPoint.X < (double)startPoint.X)
                {
                    startPoint.X = newPoint.X;
                }
                if (newPoint.Y < (double)startPoint.Y)
                {
                    startPoint.Y = newPoint.Y;
                }
            }
            // Every vertex is shifted by -startPoint and then by +0.5. Example:
            // (100,50),(100,120),(200,120) gives startPoint (100,50) and local points
            // (0.5,0.5),(0.5,70.5),(100.5,70.5), so the bounds are 100 by 70.
            newPoint = points.First();

            if (ArrowRotation == "Top" && StartActivityType == "ClientSide")
            {
                newPoint.X = newPoint.X - (double)startPoint.X + 0.5;
                // Simplified, this Y equals StartActivityPoint.Y + 70 - startPoint.Y + 0.5. The
                // line therefore starts at that fixed depth below the start activity's point,
                // whatever Y the first coordinate had.
                newPoint.Y = newPoint.Y - (double)startPoint.Y + 0.5 - (newPoint.Y - ((double)StartActivityPoint.Y + 70));
            }
            else
            {
                newPoint.X = newPoint.X - (double)startPoint.X + 0.5;
                newPoint.Y = newPoint.Y - (double)startPoint.Y + 0.5;
            }

            pathFigure.StartPoint = newPoint;
            pathFigure.Segments = new PathSegmentCollection();

            pathGeometry.Figures = new PathFigureCollection();

            // Each later vertex becomes a straight LineSegment, so the path is an open polyline
            // with one figure.
            for (int i = 1; i < points.Count; i++)
            {
                newPoint = new Point();

                if (i == points.Count - 1)
                {
                    // In this branch only the last point changes: it ends at EndActivityPoint.Y + 74,
                    // relative to startPoint.
                    if (ArrowRotation == "Top" && EndActivityType == "ClientSide")
                    {
                        newPoint.X = (double)points.ElementAt(i).X - (double)startPoint.X + 0.5;
                        newPoint.Y = (double)EndActivityPoint.Y + 74 - (double)startPoint.Y + 0.5;
                    }
                    else
                    {
                        newPoint.X = (double)points.ElementAt(i).X - (double)startPoint.X + 0.5;
                        newPoint.Y = (double)points.ElementAt(i).Y - (double)startPoint.Y + 0.5;
                    }
                }
                else
                {
                    newPoint.X = (double)points.ElementAt(i).X - (double)startPoint.X + 0.5;
                    newPoint.Y = (double)points.ElementAt(i).Y - (double)startPoint.Y + 0.5;
                }
                LineSegment l = new LineSegment();
                l.Point = newPoint;
                pathFigure.Segments.Add(l);
            }
            pathGeometry.Figures.Add(pathFigure);
            // A new geometry and brush replace the old ones on every call. Repeated redraws do not
            // add figures to the same path.
            path.Data = pathGeometry;

            SolidColorBrush stroke = new SolidColorBrush();
            stroke.Color = lineColor;
            path.Stroke = stroke;
            path.StrokeThickness = (double)lineThickness;

            // The size comes from the geometry bounds, which follow the shifted vertices. For the
            // example above this gives width 100 and height 70.
            _containerHeight = (double)path.Data.Bounds.Height;
            _containerWidth = (double)path.Data.Bounds.Width;
        }
        private void UpdateArrow(FrameworkElement arrow, string arrowRotation)
        {
            RotateTransform r = new RotateTransform();

            // Each case sets an angle and a small offset from the line's end, in local
            // coordinates. Example: "Bottom" with end (200,120) and startPoint (100,50) puts the
            // arrow at Left 96, Top 75, rotated 270. An unmatched value leaves the angle at 0 and
            // the arrow's position as it was.
            switch (arrowRotation)
            {
                case ("Bottom"):
                    r.Angle = 270;
                    arrow.SetValue(Canvas.LeftProperty, (double)EndX - (double)startPoint.X - 4);
                    arrow.SetValue(Canvas.TopProperty, (double)EndY - (double)startPoint.Y + 5);
                    break;
                case ("Left"):
                    r.Angle = 0;
                    arrow.SetValue(Canvas.LeftProperty, (double)EndX - (double)startPoint.X - 4);
                    arrow.SetValue(Canvas.TopProperty, (double)EndY - (double)startPoint.Y - 4);
                    break;
                case ("Right"):
                    r.Angle = 180;
                    arrow.SetValue(Canvas.LeftProperty, (double)EndX - (double)startPoint.X + 4);
                    arrow.SetValue(Canvas.TopProperty, (double)EndY - (double)startPoint.Y + 5);
                    break;
                case ("Top"):
                    r.Angle = 90;
                    arrow.SetValue(Canvas.LeftProperty, (double)EndX - (double)startPoint.X + 5);
                    arrow.SetValue(Canvas.TopProperty, (double)EndY - (double)startPoint.Y - 4);
                    break;
            }
            arrow.RenderTransform = r;
        }
        private void UpdateLabelLocation()
        {
            // Measuring with unlimited space gives the label's natural size, which is used below
            // to grow the container.
            TextContainerPart.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size desiredSize = TextContainerPart.DesiredSize;

            // LableX/LableY are in parent coordinates, so subtracting startPoint keeps the label
            // at the same place on screen when the line's corner moves.
            TextContainerPart.SetValue(Canvas.LeftProperty, (double)LableX - (double)startPoint.X);
            TextContainerPart.SetValue(Canvas.TopProperty, (double)LableY - (double)startPoint.Y);

            //Rotation support
            if (this.Line.LabelRotation != 0)
            {
                if (TextContainerPart.RenderTransform is RotateTransform)
                {
                    RotateTransform r = (RotateTransform)TextContainerPart.RenderTransform;
                    if (r.Angle != this.Line.LabelRotation)
                    {
                        r.Angle = this.Line.LabelRotation;
                    }
                }
                else
                {
                    var r = new RotateTransform();
                    r.Angle = this.Line.LabelRotation;
                    TextContainerPart.RenderTransform = r;
                }
            }

            // The container grows so that the label's right and bottom edges fit, using the
            // unrotated measured size. Example: label Left 90 and width 40 with a 100-wide
            // container gives width 130.
            if (((double)TextContainerPart.GetValue(Canvas.LeftProperty) + desiredSize.Width) > _containerWidth)
            {
                _containerWidth = (double)TextContainerPart.GetValue(Canvas.LeftProperty) + desiredSize.Width;
            }
            if ((double)TextContainerPart.GetValue(Canvas.TopProperty) + desiredSize.Height > _containerHeight)
            {
                _containerHeight = (double)TextContainerPart.GetValue(Canvas.TopProperty) + desiredSize.Height;
            }
        }
        private static void StatusChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            StudioLine c = dobj as StudioLine;

            if (c != null)
            {
                // The colors are picked before the strokes are updated, because UpdateLineColor
                // reads InnerColor and OuterColor.
                c.GetLineColor();
                c.UpdateLineColor();
            }
        }
        private bool IsLoaded { get { return _isLoaded; } }
        private static void CoordinatesChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            StudioLine c = dobj as StudioLine;
            // Before Loaded, changes are only stored. OnApplyTemplate draws from whatever
            // Coordinates holds at that point.
            if (c != null && c.IsLoaded)
            {
                c.RedrawLine(0, 0);
            }
        }
        private void UpdateLineColor()
        {
            SetArrowColor();

            SolidColorBrush innerBrush = new SolidColorBrush();
            SolidColorBrush outerBrush = new SolidColorBrush();

            innerBrush.Color = InnerColor;
            outerBrush.Color = OuterColor;

            // This needs the applied template. The positions 2 and 1 match the insertion order in
            // OnApplyTemplate: inner stroke, then outer. The white area stroke is left unchanged.
            if (LineContainer != null)
            {
                LineContainer.Children.ElementAt(2).SetValue(Shape.StrokeProperty, innerBrush);
                LineContainer.Children.ElementAt(1).SetValue(Shape.StrokeProperty, outerBrush);
            }
        }

        public int GetStartY()
        {
            // Returns the second value of Coordinates, the first point's Y. It must be an integer
            // string for int.Parse.
            return int.Parse(Coordinates.Split(',')[1]);
        }
        public int GetEndY()
        {
            // Returns the last value of Coordinates, the final point's Y, under the same integer
            // requirement.
            string[] pts = Coordinates.Split(',');
            return int.Parse(pts[pts.Length - 1]);
        }
        public void CalculatePoints()
        {
            // Null, empty and odd-length lists add nothing. Each call appends pairs to _points
            // without clearing it, and Convert.ToInt32 throws on values that are not integers.
            if (!string.IsNullOrEmpty(Coordinates))
            {
                string[] pts = Coordinates.Split(',');
                if (pts.Length % 2 == 0)
                {
                    for (int i = 0; i < pts.Length; i = i + 2)
                    {
                        _points.Add(new Point(Convert.ToInt32(pts[i]), Convert.ToInt32(pts[i + 1])));
                    }
                }
            }
        }
        #endregion
    }
}
