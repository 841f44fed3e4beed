/*
 * Draws a process diagram on DisplayCanvas and refreshes it on a timer. LayoutRoot_Loaded fills
 * proc with an ID and server string, stores the nearest ancestor ViewContainer in main, draws once
 * and starts a DispatcherTimer whose Each_Tick calls DrawCanvas. DrawCanvas does work only while
 * main.isLatestInstanceXML is true. Its first such run turns main.LineCol into StudioLine controls
 * and main.ActCol into StudioActivity controls, sharing one _processActivities list between both
 * steps. Every such run then copies the current status onto those controls through UpdateCanvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Linq;
using SourceCode.Viewflow.Controls;
using Line = SourceCode.Viewflow.Controls.Line;
using SourceCode.Viewflow.Controls.MelneLin;

namespace SourceCode.Viewflow.SLViewer
{
    public partial class ProcessView : UserControl
    {
        #region Connector Orientations
        /// <summary>
        /// String forms of connector sides. DrawLines compares LEFT, RIGHT, UP and DOWN against
        /// each line's direction values, and GetConnectorOrientation returns TOP, LEFT, RIGHT or
        /// BOTTOM.
        /// </summary>
        private const string NONE = "None";
        private const string LEFT = "Left";
        private const string TOP = "Top";
        private const string RIGHT = "Right";
        private const string BOTTOM = "Bottom";
        private const string DOWN = "Down";
        private const string UP = "Up";
        #endregion
        


        #region variables

        //public properties
        public ViewContainer Container { get; set; }

        //public fields
        public Process proc = new Process();
        /// <summary>
        /// Raised by SubProcess_Click with this view as sender. It is a public delegate field, so
        /// callers can assign or combine handlers directly.
        /// </summary>
        public EventHandler SubProcessClicked;

        //private fields

        private bool _firstLoad = true;
        /// <summary>
        /// LayoutRoot_Loaded sets the interval and attaches Each_Tick. StopTimer stops the timer,
        /// detaches Each_Tick and sets this field to null.
        /// </summary>
        private DispatcherTimer _myDispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Holds a newly created ViewContainer until LayoutRoot_Loaded replaces it with the nearest
        /// ViewContainer ancestor. That ancestor's ActCol, LineCol, proc and isLatestInstanceXML
        /// drive all drawing.
        /// </summary>
        private ViewContainer main = new ViewContainer();
        /// <summary>
        /// Built once by CreateActivityList and reused by DrawLines, DrawActivities and
        /// GetXYOfActivity. Null means it has not been built yet.
        /// </summary>
        private List<StudioActivity> _processActivities;
        private List<StudioLine> _processLines;
        /// <summary>
        /// Refresh interval in seconds. LayoutRoot_Loaded uses it only when it is above 15;
        /// otherwise the timer runs every 15 seconds.
        /// </summary>
        private int _refreshtime;
        private XDocument iconMap;
        #endregion variables

        #region UserControl Handlers

        public ProcessView()
        {
            InitializeComponent();
        }

        #endregion UserControl Handlers

        #region subroutines

        #region NoSilverlight Implementation

        /// <summary>
        /// Iterates through the workflow activities on the workflow passed in, creates and
        /// configures an activity and add it to the canvas for later processing.
        /// </summary>
        private void DrawActivities()
        {
            try
            {
                // On the first draw DrawLines runs first and has already built the list, so this
                // call only builds it when DrawActivities is called alone. Each activity is then
                // given this view's proc and added after the lines, so activities render above
                // them.
                if (_processActivities == null)
                {
                    CreateActivityList();
                }

                if (_processActivities != null)
                {
                    for (int i = 0; i < _processActivities.Count; i++)
                    {
                        _processActivities[i].Process = this.proc;
                        DisplayCanvas.Children.Add(_processActivities[i]);

                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Iterates through the _processlines collection, places them on the canvas.
        /// </summary>
        private void DrawLines()
        {
            string startActivityName = string.Empty;
            string endActivityName = string.Empty;
            string coords = string.Empty;

            // A new list is created on each call. DrawCanvas clears the canvas before calling this
            // method, so lines are not added twice.
            _processLines = new List<StudioLine>();
            StudioLine newLine;

            try
            {
                if (_processActivities == null)
                {
                    CreateActivityList();
                }

                // Each Line from the container becomes a StudioLine that carries its names, label
                // position, endpoint activity IDs, start point and coordinate string.
                foreach (Line line in main.LineCol)
                {

                    newLine = new StudioLine();
                    newLine.DisplayName = line.DisplayName;
                    newLine.LineName = line.Name;

                    newLine.LableX = line.LableX;
                    newLine.LableY = line.LableY;

                    newLine.StartActivityID = line.StartActivityName;
                    newLine.EndActivityID = line.EndActivityName;


                    newLine.StartX = line.StartX;
                    newLine.StartY = line.StartY;
                    ConnectorInfo connector = new ConnectorInfo();
                    connector.Position = new Point { X = newLine.StartX, Y = newLine.StartY };

                    ConnectorOrientation connectorOrientation = ConnectorOrientation.None;

                    // Left and Right map directly, Up becomes Top and Down becomes Bottom. Any
                    // other value, including Top, Bottom or None, becomes Top.
                    switch (line.StartDirectionMax)
                    {
                        case LEFT:
                            connectorOrientation = ConnectorOrientation.Left;
                            break;

                        case RIGHT:
                            connectorOrientation = ConnectorOrientation.Right;
                            break;

                        case UP:
                            connectorOrientation = ConnectorOrientation.Top;
                            break;

                        case DOWN:
                            connectorOrientation = ConnectorOrientation.Bottom;
                            break;

                        default:
                            connectorOrientation = ConnectorOrientation.Top;
                            break;

                    }

                    connector.Orientation = connectorOrientation;

                    newLine.StartOrientation = connectorOrientation.ToString();


                    // The end direction is mapped the same way. Its result sets both
                    // EndOrientation and ArrowRotation, so the two always match.
                    switch (line.EndDirectionMax)
                    {
                        case LEFT:
                            connectorOrientation = ConnectorOrientation.Left;
                            break;

                        case RIGHT:
                            connectorOrientation = ConnectorOrientation.Right;
                            break;

                        case UP:
                            connectorOrientation = ConnectorOrientation.Top;
                            break;

                        case DOWN:
                            connectorOrientation = ConnectorOrientation.Bottom;
                            break;

                        default:
                            connectorOrientation = ConnectorOrientation.Top;
                            break;

                    }

                    newLine.EndOrientation = connectorOrientation.ToString();
                    newLine.ArrowRotation = connectorOrientation.ToString();

                    newLine.Coordinates = line.Coordinates;
                    newLine.Width = this.Width;
                    newLine.Height = this.Height;

                    //Ensure that we have no coordinates that will intersect with the activity itself.

                    foreach (StudioActivity studioActivity in _processActivities)
                    {
                        // Only lines whose start activity is the start activity are altered, and
                        // the break stops the search at the first match. The second value is
                        // reduced by 6, and if it equals the fourth, both change together.
                        // Example: 50,120,200,120 becomes 50,114,200,114, while 50,120,200,180
                        // becomes 50,114,200,180. A string with fewer than two values is left as
                        // it is, and a non-integer second value makes int.Parse throw
                        // FormatException.
                        if (studioActivity.ID == newLine.StartActivityID && studioActivity.IsStart)
                        {
                            string[] co = newLine.Coordinates.Split(new char[] { ',' });
                            if (co.Length <= 1)
                                break;

                            int firstCoord = int.Parse(co[1]);
                            firstCoord -= 6;

                            if (co.Length > 2)
                            {
                                if (co[1] == co[3])
                                {
                                    co[1] = firstCoord.ToString();
                                    co[3] = firstCoord.ToString();

                                }
                                else
                                {
                                    co[1] = firstCoord.ToString();
                                }
                            }
                            else
                            {
                                co[1] = firstCoord.ToString();
                            }
                            newLine.Coordinates = string.Join(",", co);
                            break;
                        }

                    }
                    // Points are computed from the adjusted string. The source Line is then
                    // attached, and UpdateCanvas later finds matching model lines by that Line's
                    // Name.
                    newLine.CalculatePoints();
                    newLine.Line = line;
                    _processLines.Add(newLine);
                    DisplayCanvas.Children.Add(newLine);

                }


                if (_processLines != null)
                {
                    // This runs only after every line exists, so each activity receives the full
                    // list when it works out its attached lines. Activities whose strip is open
                    // are adjusted afterwards.
                    foreach (StudioActivity studioActivity in _processActivities)
                    {
                        studioActivity.CalculateAttachedLines(_processLines);

                        if (studioActivity.IsActivityStripOpen)
                        {
                            studioActivity.AdjustForActivityStrip();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                newLine = null;
                startActivityName = string.Empty;
                endActivityName = string.Empty;
                coords = string.Empty;

            }
        }

        /// <summary>
        /// Builds one StudioActivity for each Activity in main.ActCol, with one StudioEvent for
        /// each of its events. It sets the position and size from the coordinate string and chooses
        /// how events are shown. Each call replaces any earlier list.
        /// </summary>
        private void CreateActivityList()
        {
            StudioActivity activityControl;
            StudioEvent eventControl;
            List<Point> activityPoints;

            try
            {
                _processActivities = new List<StudioActivity>();
                foreach (Activity activity in main.ActCol)
                {
                    activityControl = new StudioActivity();
                    activity.Proc = this.proc;
                    activityControl.Activity = activity;

                    foreach (Event actEvent in activity.Events)
                    {
                        eventControl = new StudioEvent();
                        eventControl.EventDisplayName = actEvent.Name;
                        eventControl.Website = main._websiteURL;
                        eventControl.IconURL = actEvent.Icon;
                        eventControl.Event = actEvent;
                        activityControl.EventList.Add(eventControl);

                    }

                    activityControl.IsStart = activity.IsStart;
                    // The Guid is written in the braces-and-hyphens "B" form. DrawLines compares
                    // line.StartActivityName with this string, so both must use that form to
                    // match.
                    activityControl.ID = activity.Guid.ToString("B");
                    activityControl.IconURL = activity.Icon;
                    activityControl.ActivityName = activity.Name;
                    activityControl.DisplayName = activity.DisplayName;
                    activityControl.Description = activity.Description;
                    activityControl.Website = main._websiteURL;

                    activityControl.Coordinates = activity.Coordinates;
                    // For an open activity the fourth value is reduced by 22, and the strip flag
                    // is set so that DrawLines calls AdjustForActivityStrip. Example: 10,20,150,90
                    // becomes 10,20,150,68. A string with fewer than four values, or a non-integer
                    // fourth value, throws here.
                    if (activity.IsOpen)
                    {
                        string[] coords = activityControl.Coordinates.Split(new char[] { ',' });
                        coords[3] = Convert.ToString(Convert.ToInt32(coords[3]) - 22);
                        activityControl.Coordinates = string.Format("{0},{1},{2},{3}", coords[0], coords[1], coords[2], coords[3]);
                        activityControl.IsActivityStripOpen = true;
                    }

                    activityPoints = new List<Point>();
                    // The first pair gives the position, and the second pair gives the width and
                    // the name-area height plus 8. Continuing the example, 10,20,150,68 gives X
                    // 10, Y 20, width 150 and SetNameAreaHeight(60).
                    activityPoints = GetPoints(activityControl.Coordinates);

                    activityControl.X = activityPoints[0].X;
                    activityControl.Y = activityPoints[0].Y;
                    activityControl.ActivityWidth = activityPoints[1].X;
                    activityControl.SetNameAreaHeight(activityPoints[1].Y - 8);

                    activityControl.Max = activity.Maximized;
                    // Exactly one branch runs. A maximized activity shows its events, a
                    // non-maximized ordinary activity hides them, and a non-maximized start
                    // activity gets AdjustStartActivity instead.
                    if (activityControl.Max)
                    {
                        activityControl.ShowEvents(false);
                    }
                    else if (!activityControl.IsStart)
                    {
                        activityControl.HideEvents(false);
                    }
                    else
                    {
                        activityControl.AdjustStartActivity();
                    }


                    Canvas.SetLeft(activityControl, activityControl.X);
                    Canvas.SetTop(activityControl, activityControl.Y);


                    activityControl.Type = activity.Type;


                    _processActivities.Add(activityControl);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                eventControl = null;
                activityControl = null;
                activityPoints = null;
            }
        }


        /// <summary>
        /// Returns coords exactly as given; the activity, jump and flag arguments do not change the
        /// result.
        /// </summary>
        private string MoveCoords(StudioActivity activity, string coords, double jump, bool isLineStart, bool isBottomEnd)
        {
            return coords;
        }

        /// <summary>
        /// Returns the x, y, width and height of the activity whose ActivityName matches, in that
        /// order. The array is rewritten on every pass, so the last match wins. With no match, or
        /// an empty list, all four values are 0.
        /// </summary>
        private double[] GetXYOfActivity(string activityName)
        {
            double[] xy = new double[4];
            double x = 0, y = 0, activityWidth = 0, activityHeight = 0;

            try
            {
                for (int i = 0; i < _processActivities.Count; i++)
                {
                    if (activityName == _processActivities[i].ActivityName)
                    {
                        x = _processActivities[i].X;
                        y = _processActivities[i].Y;
                        activityWidth = _processActivities[i].ActivityWidth;
                        activityHeight = _processActivities[i].ActivityHeight;

                    }

                    xy[0] = x;
                    xy[1] = y;
                    xy[2] = activityWidth;
                    xy[3] = activityHeight;


                }

                return xy;
            }
            finally
            {
                xy = null;
                x = 0;
                y = 0;
                activityWidth = 0;
                activityHeight = 0;

            }
        }
        /// <summary>
        /// Splits a comma list into x,y pairs; for example "10,20,150,68" gives (10,20) and
        /// (150,68). Point is a struct, so reusing pt adds a separate copy each time. An odd count
        /// throws IndexOutOfRangeException at the last pair, and non-numeric text throws
        /// FormatException.
        /// </summary>
        private List<Point> GetPoints(string strComma)
        {
            string[] co = strComma.Split(new char[] { ',' });
            double[] coords = new double[co.Length];
            List<Point> points = new List<Point>();
            Point pt = new Point();

            for (int i = 0; i < co.Length; i += 2)
            {
                pt.X = Double.Parse(co[i]);
                pt.Y = Double.Parse(co[i + 1]);
                points.Add(pt);
            }

            return points;
        }


        /// <summary>
        /// Uses the same pairing as GetPoints after turning each plus sign into a comma, so
        /// "10,20+30,40" gives (10,20) and (30,40).
        /// </summary>
        private List<Point> GetPointsNew(string strPlus)
        {
            string[] co = strPlus.Replace("+", ",").Split(new char[] { ',' });
            double[] coords = new double[co.Length];
            List<Point> points = new List<Point>();
            Point pt = new Point();
            for (int i = 0; i < co.Length; i += 2)
            {
                pt.X = Double.Parse(co[i]);
                pt.Y = Double.Parse(co[i + 1]);
                points.Add(pt);
            }

            return points;
        }




        /// <summary>
        /// Classifies a point against an activity's corners, each read as an [x, y] array. It
        /// returns one of the side strings, and the first test that matches wins.
        /// </summary>
        private string GetConnectorOrientation(double[] topLeftXY, double[] bottomLeftXY, double[] topRightXY, double[] bottomRightXY,
            double positionX, double positionY, double activityWidth, double activityHeight)
        {
            string orientation = "";
            //Determine nearest connector

            double halfWidth = activityWidth / 2;
            double halfHeight = activityHeight / 2;

            //top connector
            double topXpos = topLeftXY[0] + halfWidth;
            double topYpos = topLeftXY[1];

            //right connector
            double rightXpos = topRightXY[0];
            double rightYpos = topLeftXY[1] + halfHeight;

            //botttom connector
            double bottomXpos = bottomLeftXY[0];
            double bottomYpos = bottomLeftXY[1];

            //left connector
            double leftXpos = topLeftXY[0];
            double leftYpos = topLeftXY[1] + halfHeight;

            // Example with corners (100,100), (200,100), (100,150), (200,150) and size 100 by 50.
            // The point (150,110) passes the third test and gives Top, and (90,140) first matches
            // the fourth and gives Left. The point (210,140) gives Right, and (150,160) gives
            // Bottom. A point above and left of the top-left corner is Top because that test comes
            // first.
            if (positionX <= topLeftXY[0] && positionY <= topLeftXY[1])
            {
                orientation = TOP;
            }
            else if (positionX <= topLeftXY[0] && positionY <= topRightXY[1])
            {
                orientation = TOP;
            }
            else if (positionX >= leftXpos && positionY <= leftYpos && positionX <= rightXpos && positionY <= rightYpos)
            {
                orientation = TOP;
            }

            else if (positionX <= bottomLeftXY[0] && positionY <= bottomLeftXY[1])
            {
                orientation = LEFT;
            }

            else if (positionX >= topRightXY[0] && positionY <= bottomRightXY[1])
            {
                orientation = RIGHT;
            }

            else if (positionX <= bottomRightXY[0] && positionY > bottomRightXY[1])
            {
                orientation = BOTTOM;
            }

            else if (positionX > bottomRightXY[0] && positionY < bottomRightXY[1])
            {
                orientation = BOTTOM;
            }

            else
            {
                orientation = TOP;
            }


            return orientation;

        }

        #endregion

        #region Generic Library

        /// <summary>Loads a Bitmap (bmp) image from a Base64 encoded string
        /// </summary>
        /// <param name="base64String">A string</param>
        /// <returns>A bitmap image</returns>
        public BitmapImage Base64ToImage(string base64String)
        {
            // A null string returns a BitmapImage with no source set. Invalid Base64 throws
            // FormatException from Convert.FromBase64String.
            BitmapImage bi = new BitmapImage();

            if (base64String != null)
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream(System.Convert.FromBase64String(base64String));
                bi.SetSource(ms);
                ms.Dispose();
            }

            return bi;
        }

        #endregion

        #region Timer Subroutines
        /// <summary>
        /// Later calls find null and do nothing. The handler is removed through a new delegate,
        /// which equals the one added because delegate equality compares target and method.
        /// </summary>
        private void StopTimer()
        {
            if (_myDispatcherTimer != null)
            {
                _myDispatcherTimer.Stop();
                _myDispatcherTimer.Tick -= new EventHandler(Each_Tick);
                _myDispatcherTimer = null;
            }
        }

        /// <summary>
        /// If a redraw throws, the timer is stopped first so the failure does not recur each
        /// interval, and then the exception is rethrown.
        /// </summary>
        public void Each_Tick(object sender, EventArgs e)
        {
            try
            {
                DrawCanvas();
            }
            catch (Exception ex)
            {
                StopTimer();
                throw ex;
            }
        }

        #endregion

        #endregion subroutines

        #region events
        
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            //Populate process object
            if (main.main.subClick == null)
            {
                // This branch runs when main.main.subClick is null. The test reads main before the
                // ancestor search below replaces it, so it looks at the ViewContainer created by
                // the field initializer.
                proc.ID = Container._procInstID;
                proc.K2Server = Container._server;
            }
            else
            {
                proc.ID = main.main.subClick.ProcessID;
                // The sub-process host and port are joined with a colon; for example, host srv
                // with port 1234 gives srv:1234.
                proc.K2Server = main.main.subClick.K2Server + ":" + main.main.subClick.K2ServerPort.ToString();
            }

            iconMap = XDocument.Load("TemplateIconMap.xml");

            //Locate parent ViewContainer so that we can access the file names of CSFlow Object Model
            DependencyObject vc = VisualTreeHelper.GetParent(this);

            // Walks up the visual tree until a ViewContainer is found. If none is found, vc ends
            // as null and so does main, and the DrawCanvas call below then throws
            // NullReferenceException.
            while (vc != null)
            {
                if (vc is ViewContainer)
                    break;

                vc = VisualTreeHelper.GetParent(vc);
            }
          
            main = vc as ViewContainer;

            _myDispatcherTimer.Tick += new EventHandler(Each_Tick);
            // For example, a _refreshtime of 30 gives 30 seconds, while 10 or 0 gives 15.
            if (_refreshtime > 15)
            {
                _myDispatcherTimer.Interval = new TimeSpan(0, 0, 0, _refreshtime, 0);
            }
            else
            {
                _myDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 15, 0);
            }

            DrawCanvas();
            _myDispatcherTimer.Start();
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void SubProcess_Click(object sender, EventArgs e)
        {
            if (SubProcessClicked != null)
            {
                SubProcessClicked(this, new EventArgs());

            }
        }

        #endregion events
        /// <summary>
        /// Clears main.isLatestInstanceXML after acting, so later ticks do nothing until it is set
        /// true again. The first such call clears the canvas and adds lines before activities so
        /// that activities sit above lines. Later calls only refresh status.
        /// </summary>
        private void DrawCanvas()
        {
            if (main.isLatestInstanceXML)
            {
                if (_firstLoad)
                {
                    DisplayCanvas.Children.Clear();
                    DrawLines();
                    DrawActivities();

                    UpdateCanvas();
                    _firstLoad = false;
                }
                else
                {
                    UpdateCanvas();
                }
                main.isLatestInstanceXML = false;
            }
        }
        /// <summary>
        /// Refreshes the header text and breadcrumb, then matches each child by its runtime type
        /// name. StudioLine children are matched to main.LineCol by Name and StudioActivity
        /// children to main.ActCol by Name, and other children are skipped. When several model
        /// items share a name, the last one's values remain.
        /// </summary>
        private void UpdateCanvas()
        {

            try
            {
                main.ProcessName.Text = main.proc.NameAndFolio;
                main.Breadcrumb.Update();

                for (int i = 0; i < DisplayCanvas.Children.Count(); i++)
                {
                    switch (DisplayCanvas.Children.ElementAt(i).GetType().Name)
                    {
                        case "StudioLine":
                            #region Update Line

                            StudioLine lne = DisplayCanvas.Children.ElementAt(i) as StudioLine;
                            {
                                foreach (Line line in main.LineCol.OfType<Line>().Where(s => s.Name == lne.Line.Name))
                                {
                                    lne.Status = line.Status;
                                    lne.SetValue(StudioLine.LineProperty, line);
                                    lne.SetValue(StudioLine.StatusProperty, line.Status);
                                }
                            }


                            #endregion
                            break;
                        case "StudioActivity":
                            #region Update Activity

                            StudioActivity act = DisplayCanvas.Children.ElementAt(i) as StudioActivity;
                            {
                                foreach (Activity activitiy in main.ActCol.OfType<Activity>().Where(s => s.Name == act.Activity.Name))
                                {
                                    #region Handle the EventInError
                                    // EventInError ends true if any event has status 4, because
                                    // the loop stops at the first such event. It reads the events
                                    // of the Activity currently bound to the control, before that
                                    // binding is replaced below. An activity with no events keeps
                                    // its previous value.
                                    if (act.Activity.Events != null && act.Activity.Events.Count() != 0)
                                    {
                                        foreach (Event ev in act.Activity.Events)
                                        {
                                            if (ev.Status == 4)
                                            {
                                                act.SetValue(StudioActivity.EventInErrorProperty, true);
                                                break;
                                            }
                                            else
                                            {
                                                act.SetValue(StudioActivity.EventInErrorProperty, false);
                                            }

                                        }
                                    }
                                    #endregion

                                    #region Handle the instance count
                                    if (act.FindName("InstanceCount") != null)
                                    {
                                        if (((TextBlock)act.FindName("InstanceCount")).Text != activitiy.ActInstances.Count.ToString())
                                        {

                                        };
                                    }
                                    #endregion

                                    // The matched Activity, the container's process and the new
                                    // status are set through dependency properties, and
                                    // UpdateEventStatus then runs on the updated control.
                                    act.SetValue(StudioActivity.ActivityProperty, activitiy);
                                    act.SetValue(StudioActivity.ProcessProperty, main.proc);
                                    act.SetValue(StudioActivity.StatusProperty, activitiy.Status);
                                    act.UpdateEventStatus();

                                }
                            }


                            #endregion
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                StopTimer();
                throw ex;
            }
        }

    }
}
