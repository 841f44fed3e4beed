/*
 * Draws a process diagram from the enclosing ViewContainer's LineCol and ActCol as VFLine and
 * VFActivity controls, and keeps their status current on a timer. LayoutRoot_Loaded sets proc's ID
 * and server string, stores the ancestor ViewContainer in main, draws once and starts a
 * DispatcherTimer whose Each_Tick calls DrawCanvas. DrawCanvas works only while
 * main.isLatestInstanceXML is true and clears it afterwards. Its first run builds the controls,
 * and every run calls UpdateCanvas, which matches controls to model items by ID. Each activity's
 * SubProcessClicked is relayed through this view's own SubProcessClicked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Linq;
using SourceCode.Viewflow.Controls;
using Line = SourceCode.Viewflow.Controls.Line;

namespace SourceCode.Viewflow.SLViewer
{
    public partial class WebDesignerView : UserControl
    {
        #region Constructor
        public WebDesignerView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Supplies the process instance ID and server when no sub-process click is recorded.
        /// </summary>
        public ViewContainer Container { get; set; }
        public Process proc = new Process();
        /// <summary>
        /// Seconds between refreshes, used only when above 15; otherwise the timer uses 15 seconds.
        /// </summary>
        private int _refreshtime;

        /// <summary>
        /// Set false after the first full build, so later redraws only update status.
        /// </summary>
        private bool _firstLoad = true;
        private DispatcherTimer _myDispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Replaced in LayoutRoot_Loaded by the nearest ViewContainer ancestor, or by null if there
        /// is none.
        /// </summary>
        private ViewContainer main = new ViewContainer();

        /// <summary>
        /// Raised by SubProcess_Click with the clicking activity as sender.
        /// </summary>
        public EventHandler SubProcessClicked;

        #region NoSilverlight Implementation

        /// <summary>
        /// Iterates through the lines collection and draws the cooresponding lines
        /// </summary>
        private void DrawLines()
        {

            // Each VFLine only wraps its Line, and no coordinates are processed here. Lines are
            // added before activities, so activities render above them.
            VFLine newLine;
            foreach (Line line in main.LineCol)
            {
                newLine = new VFLine();
                newLine.Line = line;
                DisplayCanvas.Children.Add(newLine);
            }
        }

        /// <summary>
        /// Iterates through the ActCol collection and draws the cooresponding activities
        /// </summary>
        private void DrawActivities()
        {
            VFActivity newActivity;

            try
            {
                foreach (Activity activity in main.ActCol)
                {
                    newActivity = new VFActivity();
                    activity.Proc = this.proc;
                    newActivity.Activity = activity;


                    // The start activity gets the StartButtonTemplate resource and the container's
                    // process. The as cast gives a null template if that resource is missing or is
                    // not a ControlTemplate.
                    if (newActivity.Activity.IsStart)
                    {
                        newActivity.Template = Application.Current.Resources["StartButtonTemplate"] as ControlTemplate;
                        newActivity.Process = main.proc;
                    }



                    newActivity.Website = main._websiteURL;

                    newActivity.Status = activity.Status;
                    // Only the first event's status is checked: 4 sets EventInError and any other
                    // value clears it. With no events the default stays.
                    if (newActivity.Activity.Events != null && newActivity.Activity.Events.Count() != 0)
                    {
                        if (newActivity.Activity.Events[0].Status == 4)
                        {
                            newActivity.EventInError = true;
                        }
                        else
                        {
                            newActivity.EventInError = false;
                        }
                    }

                    // Placed at the Activity model's own X and Y, and its SubProcessClicked is
                    // routed to this view's SubProcess_Click.
                    Canvas.SetLeft(newActivity, newActivity.Activity.X);
                    Canvas.SetTop(newActivity, newActivity.Activity.Y);
                    newActivity.SubProcessClicked += new EventHandler(SubProcess_Click);


                    DisplayCanvas.Children.Add(newActivity);
                }

            }
            catch (Exception ex)
            {
                StopTimer();
                throw ex;
            }
        }
        #region Timer Subroutines
        private void StopTimer()
        {
            if (_myDispatcherTimer != null)
            {
                _myDispatcherTimer.Stop();
                _myDispatcherTimer.Tick -= new EventHandler(Each_Tick);
                _myDispatcherTimer = null;
            }
        }
        #endregion

        #endregion

        #region UserControl Handlers

        /// <summary>
        /// Refreshes the header and breadcrumb, then matches each VFLine and VFActivity child to
        /// the container's collections by ID rather than by name. When several items share an ID,
        /// the last one's values remain; other children are skipped.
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
                        case "VFLine":

                            #region Update Line

                            VFLine lne = DisplayCanvas.Children.ElementAt(i) as VFLine;
                            {
                                foreach (Line line in main.LineCol.OfType<Line>().Where(s => s.ID == lne.Line.ID))
                                {
                                    lne.Status = line.Status;
                                    lne.SetValue(VFLine.LineProperty, line);
                                    lne.SetValue(VFLine.StatusProperty, line.Status);
                                }
                            }


                            #endregion
                            break;
                        case "VFActivity":

                            #region Update Activity

                            VFActivity act = DisplayCanvas.Children.ElementAt(i) as VFActivity;
                            {
                                foreach (Activity activitiy in main.ActCol.OfType<Activity>().Where(s => s.ID == act.Activity.ID))
                                {
                                    #region Handle the EventInError
                                    // Uses the same first-event rule as DrawActivities, read from
                                    // the currently bound Activity before it is replaced below.
                                    if (act.Activity.Events != null && act.Activity.Events.Count() != 0)
                                    {
                                        if (act.Activity.Events[0].Status == 4)
                                        {
                                            act.SetValue(VFActivity.EventInErrorProperty, true);
                                        }
                                        else
                                        {
                                            act.SetValue(VFActivity.EventInErrorProperty, false);
                                        }
                                    }
                                    #endregion

                                    #region Handle the instance count
                                    if (act.InstanceCount != null)
                                    {
                                        if (act.InstanceCount.Text != activitiy.ActInstances.Count.ToString())
                                        {

                                        };
                                    }
                                    #endregion

                                    act.SetValue(VFActivity.ActivityProperty, activitiy);
                                    act.SetValue(VFActivity.ProcessProperty, main.proc);
                                    act.SetValue(VFActivity.StatusProperty, activitiy.Status);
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

        /// <summary>
        /// Passes on the original sender, which is the VFActivity whose click was routed here, and
        /// does nothing without a handler.
        /// </summary>
        private void SubProcess_Click(object sender, EventArgs e)
        {
            if (SubProcessClicked != null)
            {
                SubProcessClicked(sender, new EventArgs());
            }
        }

        /// <summary>
        /// Acts only while main.isLatestInstanceXML is true and clears it afterwards. The first
        /// such call clears the canvas and builds lines, then activities; later calls only update
        /// status.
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
        /// A failed redraw stops the timer so it is not retried each interval, and then the
        /// exception is rethrown.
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



        /// <summary>
        /// The sub-process test reads main before the search below replaces it. For a sub-process,
        /// the server string is its host and port joined with a colon.
        /// </summary>
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            //Populate process object
            if (main.main.subClick == null)
            {
                proc.ID = Container._procInstID;
                proc.K2Server = Container._server;
            }
            else
            {
                proc.ID = main.main.subClick.ProcessID;
                proc.K2Server = main.main.subClick.K2Server + ":" + main.main.subClick.K2ServerPort.ToString();
            }


            //Locate parent ViewContainer so that we can access the file names of CSFlow Object Model
            DependencyObject vc = VisualTreeHelper.GetParent(this);

            // If no ancestor is a ViewContainer, main becomes null and the DrawCanvas call below
            // throws NullReferenceException.
            while (vc != null)
            {
                if (vc is ViewContainer)
                    break;

                vc = VisualTreeHelper.GetParent(vc);
            }


            main = vc as ViewContainer;

            _myDispatcherTimer.Tick += new EventHandler(Each_Tick);
            // For example, a _refreshtime of 30 gives 30 seconds, while 0 gives 15.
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

        #endregion events
    }
}
